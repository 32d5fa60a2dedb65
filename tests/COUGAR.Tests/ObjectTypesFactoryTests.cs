using System;
using System.IO;
using System.Reflection;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// An object type as the factory creates it: the six constructor arguments are kept. The factory test emits a
    /// subclass that implements IPCMObjectType (every member throws), so that it follows the interface as it grows.
    /// </summary>
    public abstract class RecordedObjectType
    {
        /// <summary>
        /// Kept in constructor order: name, IED folder, location, family, icon, culture.
        /// </summary>
        public readonly string[] Arguments;

        protected RecordedObjectType(string name, string iedFolder, string location, string family, string icon, string culture)
        {
            Arguments = new string[] { name, iedFolder, location, family, icon, culture };
        }
    }

    /// <summary>009: the factory reads ConnPackConfigV01.xml two folders above its assembly and creates the object types.</summary>
    public class ObjectTypesFactoryTests
    {
        /// <summary>
        /// Six string parameters, matching RecordedObjectType's constructor, which the factory
        /// calls with six arguments. It is emitted once and shared by every entry of the config.
        /// </summary>
        private static readonly Type Emitted = EmittedObjectType.Implement(typeof(RecordedObjectType), new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) });

        /// <summary>Places a copy of the factory in root/Bin/Factory, writes the config file in root, and loads the copy.</summary>
        private static IPCMObjectTypeFactory FactoryInPackage(string root, string config)
        {
            // Bin/Factory is two folders below root, so the factory, which looks two folders above
            // its assembly, finds root's config file.
            string bin = Path.Combine(Path.Combine(root, "Bin"), "Factory");
            Directory.CreateDirectory(bin);
            string dll = Path.Combine(bin, "DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.dll");
            // The factory's own location decides where it looks, so it is copied into the package
            // and loaded by that path. File.Copy throws if the file exists, which is why each test
            // uses a fresh root.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.dll"), dll);
            File.WriteAllText(Path.Combine(root, "ConnPackConfigV01.xml"), config);
            return (IPCMObjectTypeFactory)Assembly.LoadFile(dll).CreateInstance("DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.COUGARObjectTypeFactory");
        }

        private static string Details(string type, string assembly)
        {
            // AssemblyName carries "assembly,type". Every entry therefore names the emitted class,
            // while Type gives the object type name.
            return "<AssemblyDetails Type=\"" + type + "\" AssemblyName=\"" + assembly + "," + Emitted.FullName + "\" AssemblyVersion=\"0.0.0.0\" Culture=\"neutral\" PublicKeyToken=\"null\"/>";
        }

        [Fact]
        public void ObjectTypesAreCreatedFromTheConfigFileUntilOneFails()
        {
            // A GUID keeps each run's package root apart from earlier ones.
            string root = Path.Combine(Path.GetTempPath(), "cougar-pkg-" + Guid.NewGuid().ToString("N"));
            string config = "<ConnPackConfig><SupportedIEDs>" +
                "<Family Name=\"REx601\"><IED Name=\"REM601\" Path=\"REM601\" Icon=\"REM601.ico\"/><IED Name=\"REF601\" Path=\"REF601\" Icon=\"REF601.ico\"/>" +
                "<IED Name=\"REJ601\" Path=\"REJ601\" Icon=\"REJ601.ico\"/></Family></SupportedIEDs><ObjectTypes>" +
                Details("REM601", Emitted.Assembly.GetName().Name) + Details("REF601", Emitted.Assembly.GetName().Name) + Details("REJ601", "NoSuchAssembly") +
                "</ObjectTypes></ConnPackConfig>";

            IPCMObjectType[] types = FactoryInPackage(root, config).GetObjectTypes();

            // The entry with NoSuchAssembly is not created; only the two loadable ones come back,
            // and a warning is logged for it.
            Assert.Equal(2, types.Length);
            string[] args = ((RecordedObjectType)(object)types[1]).Arguments;
            // For REF601 the location is the package root, the family comes from the enclosing
            // Family element, and the culture is the test thread's current culture.
            Assert.Equal(new string[] { "REF601", "REF601", root, "REx601", "REF601.ico", System.Threading.Thread.CurrentThread.CurrentCulture.Name }, args);
            Assert.Contains(PCMToolMessage.Log, delegate(PCMToolMessage m) { return m.Message == "Could not load REJ601 Object Type" && m.Category == Category.Warning; });
        }
    }
}
