/*
 * Builds the settings of one signal-matrix grid from an XML grid node and then exposes them
 * read-only through IPCMSMTGridSettings. The constructor runs three steps in order: the grid type
 * from the node's name attribute, the named GridProperty values under GridProperties, and the
 * SourceModules and TargetModules nodes. The module step uses FetchModuleInfo, which calls three
 * parsers for quantity, GOOSE data types and module types. Any value the XML does not supply keeps
 * its field initializer. Each step catches any exception, creates a PCMToolMessage from a resource
 * string, and rethrows, so malformed XML aborts construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using System.Resources;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.COUGAR.SMTCapabilityDispatcher
{
    /// <summary>
    /// Fields are written only during construction; the public members are getters, and a few of
    /// them return fixed values instead of fields.
    /// </summary>
    internal class RE_601_SMTGridSettings : IPCMSMTGridSettings
    {
        //Variables
        private int gridVisibility;
        private int gridOrder = 70;
        /// <summary>
        /// Kept as the name unless a CaptionId property is present.
        /// </summary>
        private string gridName = "Extra Grid";
        /// <summary>
        /// Remains ExtraGrid when the name attribute matches no SMTGridType name.
        /// </summary>
        private SMTGridType gridType = SMTGridType.ExtraGrid;
        private List<Type> sourceModuleTypes = new List<Type>();
        private List<Type> targetModuleTypes = new List<Type>();
        /// <summary>
        /// Stays empty unless the SourceModules node carries a GOOSEDataTypes attribute.
        /// </summary>
        private List<IEC61850DataType> sourceGooseDataTypes = new List<IEC61850DataType>();
        private bool sourceObjectsAsRows;
        private bool allowConnectToSelf;
        /// <summary>
        /// A fresh Guid per instance unless an Id property supplies one, so two grids without Id
        /// get different IDs.
        /// </summary>
        private Guid gridID = Guid.NewGuid();
        private bool isBinaryGrid = true;
        /// <summary>
        /// Both quantities stay Single unless the matching modules node has a quantity attribute.
        /// </summary>
        private Quantity sourceQuantity = Quantity.Single;
        private Quantity targetQuantity = Quantity.Single;
        private System.Resources.ResourceManager resourceManager;
        /// <summary>
        /// Defaults to the host's SignalName mode until a DisplayMode property overrides it.
        /// </summary>
        private SMTItemTextToDisplay displayMode = SMTMatrixConstants.ApplicationDefaultDisplayMode;
        private bool isGlueEnabled = true;
        private bool isInvFuncEnabled = true;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gridInfo">XML Note consisting of grid information</param>
        public RE_601_SMTGridSettings(XmlNode gridInfo, int gridOrder, System.Resources.ResourceManager resourceManager)
        {
            // Set the grid order 
            this.gridOrder = gridOrder;
            // Must be stored before the parsing calls below, because the CaptionId lookup and
            // every catch block read it.
            this.resourceManager = resourceManager;

            // For every SMT grid grid in xml setting provide mask settings
            SetGridType(gridInfo);

            //Set the Grid Properties
            SetGridProperties(gridInfo.SelectSingleNode(SMTCapabilityConstants.ChildNodeQuery + SMTCapabilityConstants.SMTGridPropertiesNodeName));
            
            //Set the source and target module Information
            SetSourceandTargetModulesInfo(gridInfo);
            
            
            return;
        }

        /// <summary>
        /// Setting the grid type from the name attribute of the grid
        /// </summary>
        /// <param name="gridInfo">Information about the particular grid</param>
        private void SetGridType(XmlNode gridInfo)
        {
            // A missing name attribute makes the indexer return null, and .Value then throws; that
            // lands in the catch block and is rethrown.
            string gridTypeFromXML = string.Empty;

            try
            {
                gridTypeFromXML = gridInfo.Attributes[SMTCapabilityConstants.NameAttribute].Value;

                // parse the enum values 
                foreach (string eachEnumValue in Enum.GetNames(typeof(SMTGridType)))
                {
                    // Compares without regard to case against each enum name, so "goose" selects
                    // SMTGridType.GOOSE; Enum.Parse then receives the exact enum spelling.
                    if (eachEnumValue.Equals(gridTypeFromXML, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.gridType = (SMTGridType)Enum.Parse(typeof(SMTGridType), eachEnumValue);
                        break;
                    }
                }
            }
            catch
            {
                // The message is created from the resource text, and the bare throw rethrows the
                // original exception with its stack trace intact.
                new PCMToolMessage(this.resourceManager.GetString("SMTCapability_ErrorGridType"), Category.ToolProcessingError);
                throw;
            }
        }


        /// <summary>
        /// Setting the grid properties from SMT Capability setting to GridProperties instance
        /// </summary>
        /// <param name="gridProperties">Grid Properties information from Capability XML</param>
        private void SetGridProperties(XmlNode gridProperties)
        {
            string tempLiteral = string.Empty;

            // If the grid node has no GridProperties child, gridProperties is null and SelectNodes
            // throws here, so the error is reported through the catch block below.
            try
            {

                // Only direct GridProperty children are read; each one must carry a name attribute
                // or the .Value access throws.
                foreach (XmlNode gridProperty in gridProperties.SelectNodes(SMTCapabilityConstants.ChildNodeQuery + SMTCapabilityConstants.GridPropertyNode))
                {
                    tempLiteral = gridProperty.Attributes[SMTCapabilityConstants.NameAttribute].Value;

                    // The match is exact and case-sensitive; unknown property names are ignored,
                    // and a repeated name means the later value wins.
                    switch (tempLiteral)
                    {
                        case SMTCapabilityConstants.PropertyCaptionId:
                            // InnerText is a resource key, not the caption itself;
                            // ResourceManager.GetString returns null when the key is not found,
                            // which would become the grid name.
                            this.gridName = this.resourceManager.GetString(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyVisibility:
                            // Int32.Parse throws on non-numeric or empty text, which aborts
                            // construction.
                            this.gridVisibility = Int32.Parse(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyGridId:
                            // The Guid constructor throws on text that is not a recognised GUID
                            // format.
                            this.gridID = new Guid(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyIsBinGrid:
                            // Boolean.Parse accepts only "true" or "false" in any letter case, so
                            // values such as "1" or "yes" throw.
                            this.isBinaryGrid = Boolean.Parse(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyIsSourceRow:
                            this.sourceObjectsAsRows = Boolean.Parse(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyAllConnToSelf:
                            this.allowConnectToSelf = Boolean.Parse(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyDisplayMode:
                            // The integer is cast without range checking: "2" gives
                            // SignalNameAndUserDefinedName, while "7" yields an unnamed enum
                            // value.
                            this.displayMode = (SMTItemTextToDisplay)(Int32.Parse(gridProperty.InnerText));
                            break;

                        case SMTCapabilityConstants.PropertyGlueLogicEnabled:
                            this.isGlueEnabled = Boolean.Parse(gridProperty.InnerText);
                            break;

                        case SMTCapabilityConstants.PropertyInvFuncEnabled:
                            this.isInvFuncEnabled = Boolean.Parse(gridProperty.InnerText);
                            break;

                        default:
                            break;
                    }
                }

            }
            catch
            {
                new PCMToolMessage(this.resourceManager.GetString("SMTCapability_ErrorSetGridProperties"), Category.ToolProcessingError);
                throw;
            }
        }


        /// <summary>
        /// This methods fetches the grid source module and target module info from the setting
        /// </summary>
        /// <param name="gridInfo">Information about the particular grid</param>
        private void SetSourceandTargetModulesInfo(XmlNode gridInfo)
        {
            try
            {
                // Target modules are parsed through the same helper, which needs a ref list; any
                // GOOSEDataTypes on the target node lands in this local and is discarded.
                List<IEC61850DataType> dummyList = null;
                //Set Source Module Settings

                FetchModuleInfo(gridInfo.SelectSingleNode(SMTCapabilityConstants.ChildNodeQuery + SMTCapabilityConstants.SourceModulesNode), ref sourceModuleTypes, ref sourceQuantity, ref sourceGooseDataTypes);

                //Set Target Module Settings
                FetchModuleInfo(gridInfo.SelectSingleNode(SMTCapabilityConstants.ChildNodeQuery + SMTCapabilityConstants.TargetModulesNode), ref targetModuleTypes, ref targetQuantity, ref dummyList);
            }
            catch
            {
                new PCMToolMessage(this.resourceManager.GetString("SMTCapability_ErrorFetchModules"), Category.ToolProcessingError);
                throw;
            }
        }

        /// <summary>
        /// Parameters are passed by ref so each value is replaced only when its attribute or child
        /// nodes exist; otherwise the caller's field keeps its initializer.
        /// </summary>
        private void FetchModuleInfo(XmlNode modulesList, ref List<Type> moduleTypes, ref Quantity moduleQuantity, ref List<IEC61850DataType> moduleGOOSEDataTypesList)
        {
            //Get Source Quantity
            if (modulesList.Attributes[SMTCapabilityConstants.QuantityAttribute] != null)
                moduleQuantity = FetchModuleQuantity(modulesList.Attributes[SMTCapabilityConstants.QuantityAttribute].Value);

            //If Source Module List has GOOSEDataTypes
            if (modulesList.Attributes[SMTCapabilityConstants.GOOSEDataTypesAttribute] != null)
                moduleGOOSEDataTypesList = FetchModuleGOOSEDataTypes(modulesList.Attributes[SMTCapabilityConstants.GOOSEDataTypesAttribute].Value);

            //Fetch Module Types
            if (modulesList.HasChildNodes)
                moduleTypes = FetchModuleTypes(modulesList);
        }

        /// <summary>
        /// Method to get the Module Types
        /// </summary>
        /// <param name="modulesList">Xml Node Consisting of Module Types</param>
        /// <returns>Return List of Module Types</returns>
        private List<Type> FetchModuleTypes(XmlNode modulesList)
        {
            List<Type> moduleTypes = new List<Type>();
            
            try
            {
                // Only direct Module children with a name attribute count; the trimmed name must
                // match one of the four constants exactly, and other names are skipped.
                foreach (XmlNode module in modulesList.SelectNodes(SMTCapabilityConstants.ChildNodeQuery + SMTCapabilityConstants.ModuleNode))
                {
                    if (module.Attributes[SMTCapabilityConstants.NameAttribute] != null)
                    {
                        switch (module.Attributes[SMTCapabilityConstants.NameAttribute].Value.Trim())
                        {
                            case SMTCapabilityConstants.GOOSERCVModule:
                                // A repeated module name adds the same interface type again,
                                // because nothing checks for duplicates.
                                moduleTypes.Add(typeof(IGooseReceiveLogicalDevice));
                                break;

                            case SMTCapabilityConstants.HardwareModule:
                                moduleTypes.Add(typeof(IHardwareModule));
                                break;

                            case SMTCapabilityConstants.FuncModule:
                                moduleTypes.Add(typeof(IFunctionBlock));
                                break;
                                
                            case SMTCapabilityConstants.DisplayModule:
                                moduleTypes.Add(typeof(IDisplay));
                                break;

                            default:
                                break;
                        }
                    }
                }

            }
            catch
            {
                new PCMToolMessage(this.resourceManager.GetString("SMTCapability_ErrorFetchModuleType"), Category.ToolProcessingError);
                throw;
            }
            return moduleTypes;
        }

        /// <summary>
        /// Method to get GOOSE Data Types
        /// </summary>
        /// <param name="moduleGooseTypes">IEC 61850 GOOSE Data Types in String Format</param>
        /// <returns>Returns IEC 61850 GOOSE Data Types in List Format</returns>
        private List<IEC61850DataType> FetchModuleGOOSEDataTypes(string moduleGooseTypes)
        {
            List<IEC61850DataType> goooseDataTypesList = new List<IEC61850DataType>();
            
            try
            {
                // The attribute holds values separated by '|'; an empty attribute yields one empty
                // token that matches nothing, giving an empty list.
                string[] dataTypes = moduleGooseTypes.Split('|');

                foreach (string eachDataType in dataTypes)
                {
                    foreach (string eachEnumValue in Enum.GetNames(typeof(IEC61850DataType)))
                    {
                        // Tokens are trimmed and matched without regard to case; unrecognised
                        // tokens are dropped and repeated ones are added again.
                        if (eachEnumValue.Equals(eachDataType.Trim(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            goooseDataTypesList.Add((IEC61850DataType)Enum.Parse(typeof(IEC61850DataType), eachEnumValue));
                            break;
                        }
                    }
                }
            }
            catch
            {
                new PCMToolMessage(this.resourceManager.GetString("SMTCapability_ErrorFetchGOOSEDataTypes"), Category.ToolProcessingError);
                throw;
            }
            return goooseDataTypesList;
        }
        
        /// <summary>
        /// Method to Get Module Quantity
        /// </summary>
        /// <param name="moduleQuantities">Module quantities separated by '|'</param>
        /// <returns>Returns the combined module quantity</returns>
        private Quantity FetchModuleQuantity(string moduleQuantities)
        {
            bool isSingleQty = false;
            // The result starts seeded with Single so that every matched value can be ORed into
            // it.
            Quantity modQty = Quantity.Single;

            try
            {
                string[] quantities = moduleQuantities.Split('|');

                // parse the enum values 
                foreach (string eachQty in quantities)
                {
                    // Both breaks below leave only this inner enum-name loop; the outer loop
                    // continues with the next token.
                    foreach (string eachEnumValue in Enum.GetNames(typeof(Quantity)))
                    {
                        if (eachEnumValue.Equals(eachQty.Trim(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // bitwise or the string
                            modQty = modQty | (Quantity)Enum.Parse(typeof(Quantity), eachEnumValue);

                            // Records whether Single was listed explicitly, which decides whether
                            // the seed must be removed afterwards.
                            if (((Quantity)Enum.Parse(typeof(Quantity), eachEnumValue)) == Quantity.Single)
                            {
                                isSingleQty = true;
                                break;
                            }

                            break;
                        }
                    }
                }  // foreach

                // When Single was never listed, its integer value is subtracted from the OR to
                // take the seed out. With no recognised token at all, the result is Single minus
                // Single, which is 0 cast to Quantity.
                if (!isSingleQty)
                {
                    int intModQty = (int)modQty;
                    int intSingleQty = (int)Quantity.Single;
                    modQty = (Quantity)((((intModQty) - ((intSingleQty)))));
                }
            }
            catch
            {
                new PCMToolMessage(this.resourceManager.GetString("SMTCapability_ErrorFetchModQuantity"), Category.ToolProcessingError);
                throw;
            }

            // A malformed input does not throw here; unrecognised parts are silently ignored.
            return (modQty);
        }
        

        /// <summary>
        /// Accessor to to get the Connection to Self is allowed
        /// </summary>
        public bool AllowConnectionToSelf
        {
            get { return allowConnectToSelf; }
        }


        /// <summary>
        /// Accessor to get Binary Grid Flag
        /// </summary>
        public bool BinaryGrid
        {
            get { return isBinaryGrid; }
        }


        /// <summary>
        /// Display Mode
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.SMTItemTextToDisplay DisplayMode
        {
            get { return displayMode; }
        }


        /// <summary>
        /// GetInfo to Glue Logic Enabled
        /// </summary>
        public bool GlueLogicEnabled
        {
            get { return isGlueEnabled; }
        }


        /// <summary>
        /// Grid ID
        /// </summary>
        public Guid GridID
        {
            get { return gridID; }
        }


        /// <summary>
        /// Grid Name
        /// </summary>
        public string GridName
        {
            get { return gridName; }
        }


        /// <summary>
        /// Grid order
        /// </summary>
        public int GridOrder
        {
            get { return gridOrder; }
        }


        /// <summary>
        /// Get Type
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.SMTGridType GridType
        {
            get { return gridType; }
        }


        /// <summary>
        /// Grid Visibility
        /// </summary>
        public int GridVisibility
        {
            get { return gridVisibility; }
        }

        
        /// <summary>
        /// Help Keyword
        /// </summary>
        public string HelpKeyword
        {
            // No help keyword is read from XML; this always returns an empty string.
            get { return string.Empty; }
        }
        

        /// <summary>
        /// Inverter Functionality Supported
        /// </summary>
        public bool InverterFunctionalitySupported
        {
            get { return isInvFuncEnabled; }
        }
        

        public bool NotifyOnExistingConnection
        {
            // Fixed at true for every grid, independent of the XML.
            get { return true; }
        }
        

        /// <summary>
        /// Resize Columns
        /// </summary>
        public bool ResizeColumns
        {
            // Column and row resizing are fixed at false and are not configurable from XML.
            get { return false; }
        }


        /// <summary>
        /// Resize Rows
        /// </summary>
        public bool ResizeRows
        {
            get { return false; }
        }

        /// <summary>
        /// Source Module Type
        /// </summary>
        public List<Type> SourceModuleTypes
        {
            // Returns the internal list itself, so a caller that modifies it changes this
            // instance's settings.
            get { return sourceModuleTypes; }
        }

        /// <summary>
        /// Source Module GOOSE Data Types
        /// </summary>
        public List<IEC61850DataType> SourceGooseDataTypes
        {
            // Holds only the types parsed from the SourceModules node; target-side GOOSE types are
            // never kept.
            get { return sourceGooseDataTypes; }
        }

        /// <summary>
        /// Source Objects as Rows
        /// </summary>
        public bool SourceObjectsAsRows
        {
            get { return sourceObjectsAsRows; }
        }

        /// <summary>
        /// Source Quantity
        /// </summary>
        public Quantity SourceQuantity
        {
            // Either the combined value from FetchModuleQuantity or Single when the quantity
            // attribute is absent.
            get { return sourceQuantity; }
        }

        /// <summary>
        /// Target Module Type
        /// </summary>
        public List<Type> TargetModuleTypes
        {
            // Empty when the TargetModules node has no recognised Module children.
            get { return targetModuleTypes; }
        }

        /// <summary>
        /// Target Quantity
        /// </summary>
        public Quantity TargetQuantity
        {
            get { return targetQuantity; }
        }
    }
}
