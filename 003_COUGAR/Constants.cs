using System.Diagnostics.CodeAnalysis;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// Folder paths here begin with a backslash so they can be appended straight to a base
    /// directory string; for example, base + MenuFolder gives base\Input Files\Menu.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// The menu folder
        /// </summary>
        public const string MenuFolder = @"\" + "Input Files" + @"\" + "Menu";
        /// <summary>
        /// The check list folder
        /// </summary>
        public const string CheckListFolder = @"\" + "Input Files" + @"\" + "CheckList";
        /// <summary>
        /// The language folder
        /// </summary>
        public const string LanguageFolder = @"\" + "Input Files" + @"\" + "Language";
        /// <summary>
        /// The resource folder
        /// </summary>
        public const string ResourceFolder = @"\" + "Input Files" + @"\" + "Resource";
        /// <summary>
        /// The configuration folder
        /// </summary>
        public const string ConfigFolder = @"\" + "Input Files" + @"\" + "ad";
        /// <summary>
        /// The basic configuration folder
        /// </summary>
        public const string BasicConfigurationFolder = @"\" + "Input Files" + @"\" + "Basic Configuration";
        /// <summary>
        /// The template folder
        /// </summary>
        public const string TemplateFolder = @"\" + "Input Files" + @"\" + "Template";
        /// <summary>
        /// The documentation folder
        /// </summary>
        public const string DocumentationFolder = @"Input Files\Documentation";
        /// <summary>
        /// The fi con pack imported cid
        /// </summary>
        public const string FIConPackImportedCID = @"FIConPackImportedCID";
        /// <summary>
        /// Registry Path
        /// </summary>
        public const string RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1";

        /// <summary>
        /// This is a full key path that includes the hive name, the form taken by
        /// Registry.GetValue. Unlike RegPath, it has no version subkey.
        /// </summary>
        public const string RegPathForPCM = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\PCM600";

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "Cannot change because this is used for all languages, not only C#")]
        public const string FontDefinationFolder = @"\" + "FontDefinitions";

        public const string IEDUSERNAME = "ADMINISTRATOR";

        public const string IEDPASSWORD = "<IED_PASSWORD>";

        /// <summary>
        /// It has a backslash on both ends so it can sit between a base directory and a file name
        /// without adding separators.
        /// </summary>
        public const string APPLICATION_DESIGNS_PATH = @"\Application Designs\";
    }
}
