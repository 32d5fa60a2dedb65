namespace DRAVEVIO.PCM.COUGAR.SMTCapabilityDispatcher
{
    /// <summary>
    /// Every member is a compile-time const, so code in other assemblies compiles the values in and
    /// must be rebuilt when one changes. XML names match case-sensitively. Lower-case "major",
    /// "minor", "name" and "quantity" are therefore different names from the PascalCase element
    /// names, and changing the case or spelling of any value changes what it matches. This also
    /// holds for keys whose text differs from the member name, such as PropertyGridId ("Id") and
    /// PropertyInvFuncEnabled ("InvertorFunctionEnabled"). ChildNodeQuery is the XPath child axis
    /// prefix: ChildNodeQuery + SMTGridNodeName gives "child::Grid", which selects only the direct
    /// Grid children of the context node.
    /// </summary>
    public class SMTCapabilityConstants
    {
        #region Constants
        /// <summary>
        /// Name of the GOOSE Receive module
        /// </summary>
        public const string GOOSERCVModule = "GooseReceiveLogicalDevice";
        /// <summary>
        /// Name of the Hardware module
        /// </summary>
        public const string HardwareModule = "HardwareModule";
        /// <summary>
        /// Name of the Function module
        /// </summary>
        public const string FuncModule = "FunctionBlock";
        /// <summary>
        /// Name of the Display module
        /// </summary>
        public const string DisplayModule = "Display";
        /// <summary>
        /// Property Name for Caption ID
        /// </summary>
        public const string PropertyCaptionId = "CaptionId";
        /// <summary>
        /// Property Name for Visiblility
        /// </summary>
        public const string PropertyVisibility = "Visibility";
        /// <summary>
        /// Property Name for  Grid ID
        /// </summary>
        public const string PropertyGridId = "Id";
        /// <summary>
        /// Property Name for Binary Grid flag
        /// </summary>
        public const string PropertyIsBinGrid = "IsBinaryGrid";
        /// <summary>
        /// Property Name for Source Row flag
        /// </summary>
        public const string PropertyIsSourceRow = "IsSourceRow";
        /// <summary>
        /// Property Name for Connect to self flag
        /// </summary>
        public const string PropertyAllConnToSelf = "AllowConnectToSelf";
        /// <summary>
        /// Property Name for Display Mode
        /// </summary>
        public const string PropertyDisplayMode = "DisplayMode";
        /// <summary>
        /// Property Name for Glue Logic Enabled
        /// </summary>
        public const string PropertyGlueLogicEnabled = "GlueLogicEnabled";
        /// <summary>
        /// Property Name for Inverter Model enabled
        /// </summary>
        public const string PropertyInvFuncEnabled = "InvertorFunctionEnabled";
        /// <summary>
        /// SMT Grids Node Name
        /// </summary>
        public const string SMTGridsNodeName = "SupportedSMTGrids";
        /// <summary>
        /// Grid Node Name
        /// </summary>
        public const string SMTGridNodeName = "Grid";
        /// <summary>
        /// Grid Properties Node Name
        /// </summary>
        public const string SMTGridPropertiesNodeName = "GridProperties";
        /// <summary>
        /// Node Name for IEDCapability versions
        /// </summary>
        public const string IEDcapabilityVersionNode = "Version";
        /// <summary>
        /// Grid Propertyu Node
        /// </summary>
        public const string GridPropertyNode = "GridProperty";
        /// <summary>
        /// Source Modules Node
        /// </summary>
        public const string SourceModulesNode = "SourceModules";
        /// <summary>
        /// Target Modules Node Name
        /// </summary>
        public const string TargetModulesNode = "TargetModules";
        /// <summary>
        /// Module Node Name
        /// </summary>
        public const string ModuleNode = "Module";
        /// <summary>
        /// IEDCapability Major Version Attrb
        /// </summary>
        public const string IEDCapabilityMajVersionAttr = "major";
        /// <summary>
        /// IEDCapability Minor Version Attrb
        /// </summary>
        public const string IEDCapabilityMinVersionAttr = "minor";
        /// <summary>
        /// Symbol to identify child node specified XML query
        /// </summary>
        public const string ChildNodeQuery = "child::";
        /// <summary>
        /// Name Attribute to be used as part of XML query
        /// </summary>
        public const string NameAttribute = "name";
        /// <summary>
        /// Quantity Attribute to be used as part of XML query
        /// </summary>
        public const string QuantityAttribute = "quantity";
        /// <summary>
        /// GOOSE Data Types Attribute to be used as part of XML query
        /// </summary>
        public const string GOOSEDataTypesAttribute = "GOOSEDataTypes";
        #region Constants
        /// <summary>
        /// File name for the IEDCapability.xml
        /// </summary>
        public const string CapabilityFileName = @"RE_601_IEDCapability.xml";
        /// <summary>
        /// ACT Folder Name
        /// </summary>
        public const string ACTFolderName = "ACT";
        #endregion
        #endregion
    }
}
