/*
 * Builds type catalogues from XML definition files in the folder held in _typeDefPath, and
 * resolves GUIDs for function and signal names. Most enum getters read every
 * /EnumDefinition/EnumNode of one file into a new TypeEnum, so each call re-reads its file and
 * returns a fresh list. GetHousingTypes builds on GetHwModuleTypeEnums, which also refills
 * hwModuleTypeDic as a side effect. GetHousingTypes attaches module types only when
 * _hardwareModuleTypes is already filled. The two StoreGuid overloads share tempGuidDic, the xDoc
 * lookup document and the CMTGuids property on iedNso.Dso, so iedNso must be set before either is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using Microsoft.Win32;
using System.IO;
using System.Xml;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public partial class CDSTypeDataDispatcher : PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData
    {
        #region IPCMCDSTypeData Members

        #region Housing Types

        /// <summary>
        /// Builds a table keyed by housing Name from each HousingVariant in HousingTypes.xml, with
        /// supported module types and slot rules attached. Every attribute read here except a
        /// slot's Name is required. A missing one makes .Value throw NullReferenceException. A
        /// malformed number, boolean or GUID throws from Convert or the Guid constructor. Either
        /// way the whole build ends with no table returned.
        /// </summary>
        private Hashtable GetHousingTypes()
        {
            // Hashtable.Add at the end of each pass throws ArgumentException if two variants share
            // a Name, so names must be unique within the file.
            Hashtable myhousingTypes = new Hashtable();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "HousingTypes.xml");

            // The path is absolute, so only HousingVariant elements under
            // HWT/HWConfig/HousingVariants from the document root are read.
            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/HWT/HWConfig/HousingVariants/HousingVariant");

            foreach (XmlNode xNode in xNodes)
            {
                // Pick out the attribute values...
                string disFrontBitmap = xNode.Attributes["FrontBitmap"].Value;
                string disRearBitmap = xNode.Attributes["RearBitmap"].Value;
                // Convert.ToBoolean accepts only True or False in any letter case, with
                // surrounding white space. A value such as 1 or yes throws FormatException.
                bool disContiguous = System.Convert.ToBoolean(xNode.Attributes["Contiguous"].Value);
                int disNoOfSlots = System.Convert.ToInt32(xNode.Attributes["NoOfSlots"].Value);
                int disType = System.Convert.ToInt32(xNode.Attributes["Type"].Value);
                string disDescription = xNode.Attributes["Description"].Value;
                string disName = xNode.Attributes["Name"].Value;
                // The Guid constructor accepts the standard textual GUID forms; any other text
                // throws FormatException and stops the build.
                System.Guid disTypeId = new Guid(xNode.Attributes["TypeId"].Value);

                // ..and create the housing type.
                HousingType tempHousingType = new HousingType(disFrontBitmap, disRearBitmap, disContiguous, disNoOfSlots,
                    disType, disDescription, disName, this, disTypeId, string.Empty, false);

                // Add all the hw types which are supported by the housing type.

                string[] supportedHwTypes = xNode.Attributes["SupportedHW"].Value.Split(',');
                // This is called once per housing variant, so HWModuleTypes.xml is re-read and
                // hwModuleTypeDic is cleared and refilled on every pass of the outer loop.
                // GetObjectId turns each supported index into the key looked up in
                // _hardwareModuleTypes.
                ITypeEnumList tempHwModuleTypeEnums = GetHwModuleTypeEnums();
                // SupportedHW is a comma-separated list of module indexes. Convert.ToInt32
                // tolerates a space after a comma, so "1, 4" yields 1 and 4. An empty entry, as in
                // "1,,4", throws FormatException.
                foreach (string ssHwType in supportedHwTypes)
                {
                    // A Hashtable returns null for an absent key, so an index with no loaded
                    // module type is skipped instead of throwing. Entries are found only if
                    // _hardwareModuleTypes was filled before this method ran.
                    if (_hardwareModuleTypes[tempHwModuleTypeEnums.GetObjectId(System.Convert.ToInt32(ssHwType))] != null)
                        tempHousingType.AddModuleType((IHardwareModuleType)_hardwareModuleTypes[tempHwModuleTypeEnums.GetObjectId(System.Convert.ToInt32(ssHwType))]);
                }

                // Add housing configurations
                XmlNodeList slots = xNode.SelectNodes("SlotRules/Slot");
                // Each Slot becomes a SlotConfigurationDescriptor carrying the housing Name as its
                // last argument. FixedPosition, CardGroup, CardType, Optional, No and TypeId are
                // required on every slot.
                foreach (XmlNode slotrule in slots)
                {
                    // The two branches differ only in the slot name argument, which defaults to
                    // "Undefined". The null test must come first because reading .Value from an
                    // absent attribute throws.
                    if (slotrule.Attributes["Name"] == null) tempHousingType.AddHousingConfiguration(new SlotConfigurationDescriptor(Convert.ToBoolean(slotrule.Attributes["FixedPosition"].Value), Convert.ToInt32(slotrule.Attributes["CardGroup"].Value), Convert.ToInt32(slotrule.Attributes["CardType"].Value), Convert.ToBoolean(slotrule.Attributes["Optional"].Value), Convert.ToInt32(slotrule.Attributes["No"].Value), this, new Guid(slotrule.Attributes["TypeId"].Value), "Undefined", disName));
                    else tempHousingType.AddHousingConfiguration(new SlotConfigurationDescriptor(Convert.ToBoolean(slotrule.Attributes["FixedPosition"].Value), Convert.ToInt32(slotrule.Attributes["CardGroup"].Value), Convert.ToInt32(slotrule.Attributes["CardType"].Value), Convert.ToBoolean(slotrule.Attributes["Optional"].Value), Convert.ToInt32(slotrule.Attributes["No"].Value), this, new Guid(slotrule.Attributes["TypeId"].Value), slotrule.Attributes["Name"].Value, disName));
                }

                // Add the hardware to the list of housing types
                myhousingTypes.Add(disName, tempHousingType);

            }
            // When the node list is empty the loop never runs, and an empty table is returned
            // rather than null.
            return myhousingTypes;
        }

        #endregion

        #region Analog Input Types

        /// <summary>
        /// Reads AnalogInputTypes.xml. Each EnumNode supplies TypeId as the element's GUID, Index
        /// as its integer and Value as its text, and elements are added in document order.
        /// </summary>
        public ITypeEnumList GetAnalogInputTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "AnalogInputTypes.xml");

            // The path is absolute, so only EnumNode children of a root element named
            // EnumDefinition are read; nodes nested deeper are ignored.
            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                // All three attributes are required. A missing one throws NullReferenceException,
                // and a non-integer Index throws FormatException. Either error aborts the read and
                // no partial list is returned.
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value),
                        Convert.ToInt32(xNode.Attributes["Index"].Value),
                        xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }

        #endregion

        #region Channel Type

        /// <summary>
        /// Reads ChannelTypes.xml with the same EnumNode layout and required attributes as the
        /// analog input list.
        /// </summary>
        public ITypeEnumList GetChannelTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "ChannelTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }

        #endregion

        #region Connection Type

        /// <summary>
        /// Reads ConnectionTypes.xml with the same EnumNode layout; a file with no matching nodes
        /// gives an empty list.
        /// </summary>
        public ITypeEnumList GetConnectionTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "ConnectionTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }
        #endregion

        #region Data Type

        /// <summary>
        /// Reads DataTypes.xml with the same EnumNode layout. The Index values are kept as read, so
        /// they are not renumbered.
        /// </summary>
        public ITypeEnumList GetDataTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "DataTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }
        #endregion

        #region Device Type

        /// <summary>
        /// Reads DeviceTypes.xml with the same EnumNode layout, adding elements in the order they
        /// appear in the file.
        /// </summary>
        public ITypeEnumList GetDeviceTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "DeviceTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }
        #endregion

        #region Display Colour

        /// <summary>
        /// Reads ColourTypes.xml with the same EnumNode layout; a file with no EnumNode elements
        /// gives an empty list.
        /// </summary>
        public ITypeEnumList GetColourTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "ColourTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }

        #endregion

        #region Display Node Type

        /// <summary>
        /// Stub.
        /// Returns an empty list.
        /// </summary>
        /// <returns>An empty list.</returns>
        public ITypeEnumList GetDisplayNodeTypeEnums()
        {
            return new TypeEnum();
        }

        #endregion

        #region Display Page Type

        /// <summary>
        /// Stub.
        /// Returns an empty list.
        /// </summary>
        /// <returns>An empty list.</returns>
        public ITypeEnumList GetDisplayPageTypeEnums()
        {
            return new TypeEnum();
        }

        #endregion 

        /// <summary>
        /// Returns the Hashtable instance held in _displayNodeTypes itself, so any change a caller
        /// makes to it is seen by every later reader of this property.
        /// </summary>
        public Hashtable DisplayNodeTypes
        {
            get
            {
                return this._displayNodeTypes;
            }
        }

        private Hashtable GetDisplayNodeTypes()
        {
            Hashtable myDisplayNodeTypes = new Hashtable();

            return myDisplayNodeTypes;
        }

        /// <summary>
        /// Maps each LHMINodeType to a short code string, with several node types sharing one code.
        /// Types with no code return an empty string; "" and string.Empty are the same value.
        /// </summary>
        private string Get61850NodeType(LHMINodeType nodeType)
        {
            switch (nodeType)
            {
                case LHMINodeType.Bay:
                    return string.Empty;

                case LHMINodeType.CircuitBreaker:
                    return "";

                case LHMINodeType.ControlUnit:
                    return "IFL";

                case LHMINodeType.Converter:
                    return "IFL";

                case LHMINodeType.Disconnecter:
                    return "DIS";

                case LHMINodeType.Emanating:
                    return "CBR";

                case LHMINodeType.GBox:
                    return "CTR";

                case LHMINodeType.GCircuitBreaker:
                    return "VTR";

                case LHMINodeType.GCondAndSep:
                    return "CAP";

                case LHMINodeType.Generator:
                    return string.Empty;

                case LHMINodeType.GEquipment:
                    return "GEN";

                case LHMINodeType.Group:
                    return string.Empty;

                case LHMINodeType.List:
                    return string.Empty;

                case LHMINodeType.Manual:
                    return string.Empty;

                case LHMINodeType.Message:
                    return string.Empty;

                case LHMINodeType.Meter:
                    return "REA";

                case LHMINodeType.Motor:
                    return "MOT";

                case LHMINodeType.Other:
                    return "PTW";

                case LHMINodeType.PotentialTransformer:
                    return "PTW";

                case LHMINodeType.PowerProtection:
                    return "PTW";

                case LHMINodeType.RectAndBatCharger:
                    return "IFL";

                case LHMINodeType.ReplicaGroup:
                    return "IFL";

                case LHMINodeType.Replicator:
                    return "IFL";

                case LHMINodeType.Resistor:
                    return "CBR";

                case LHMINodeType.ResonanceCoil:
                    return "PTW";

                case LHMINodeType.RestLocation:
                    return string.Empty;

                case LHMINodeType.ShortCircuitLocation:
                    return "DIS";

                case LHMINodeType.Shunt:
                    return "CBR";

                case LHMINodeType.SpecialConnection:
                    return "DIS";

                case LHMINodeType.Switch:
                    return "FUS";

                case LHMINodeType.SymbolMessage:
                    return string.Empty;

                case LHMINodeType.Synchronous:
                    return string.Empty;

                case LHMINodeType.Symbol:
                    return string.Empty;

                case LHMINodeType.TypeGroup:
                    return "DIS";

                case LHMINodeType.TypeToLinkToType:
                    return "DIS";

                case LHMINodeType.TypeToPositionInType:
                    return "CBR";

                case LHMINodeType.UnconnectedLocation:
                    return "CBR";

                case LHMINodeType.Winding:
                    return string.Empty;

                case LHMINodeType.Document:
                    return string.Empty;

                case LHMINodeType.PowerTransformerEquipment:
                    return string.Empty;

                case LHMINodeType.PowerTransformer:
                    return string.Empty;

                case LHMINodeType.Sector:
                    return string.Empty;

                case LHMINodeType.Protection:
                    return "PTW";

                case LHMINodeType.CurrentTransformer:
                    return string.Empty;

                case LHMINodeType.Undefined:
                    return "PTW";

                case LHMINodeType.VoltageTransformer:
                    return string.Empty;

                // The default case is reached only by values outside the listed members, such as
                // an integer cast to LHMINodeType, and also gives an empty string.
                default:
                    return string.Empty;
            }
        }

        #region Font Size

        public ITypeEnumList GetFontSizeEnums()
        {
	        return new TypeEnum();
        }

        #endregion

        #region Function Category Type

        /// <summary>
        /// Reads FunctionCategoryTypes.xml with the same EnumNode layout and required attributes as
        /// the other XML-backed lists.
        /// </summary>
        public ITypeEnumList GetFunctionCatEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "FunctionCategoryTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }

        #endregion

        #region Function Type

        /// <summary>
        /// Builds the function type list from the loaded function block types rather than from an
        /// XML file. The elements follow the Hashtable's enumeration order, which is not insertion
        /// order.
        /// </summary>
        public ITypeEnumList GetFunctionTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            // Make sure we have loaded the function block types.
            if (this._functionBlockTypes == null || this._functionBlockTypes.Count < 1)
            {
                // The table is loaded only when it is null or empty. Any exception from
                // GetFunctionBlocks is swallowed, so the method carries on with whatever the table
                // then holds.
                try
                {
                    this.GetFunctionBlocks();
                }
                catch
                {
                }
            }
            // The flag chooses which interface each table value is cast to. Because foreach casts
            // explicitly, a value that does not implement the chosen interface throws
            // InvalidCastException.
            if (_IFunctionBlockType_v2)
            {
                PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement;
                int cnt = 0;
                foreach (PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType_v2 fblockType in _functionBlockTypes.Values)
                {
                    // Each block type gives TypeObjectId as the element GUID, Type as its integer
                    // index and Name as its text.
                    tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement(fblockType.TypeObjectId, fblockType.Type, fblockType.Name);
                    tempEnums.AddElement(tempElement);

                    cnt++;
                }
            }
            else
            {
                PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement;
                int cnt = 0;
                foreach (IFunctionBlockType fblockType in _functionBlockTypes.Values)
                {
                    tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement(fblockType.TypeObjectId,
                        fblockType.Type, fblockType.Name);

                    tempEnums.AddElement(tempElement);
    
                    cnt++;
                }
            }
            

            return tempEnums;
        }
        #endregion

        #region HardwareModuleType

        /// <summary>
        /// Reads HWModuleTypes.xml. As a side effect it rebuilds hwModuleTypeDic, mapping Index to
        /// the FBPaths text for each node that carries FBPaths.
        /// </summary>
        public ITypeEnumList GetHwModuleTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "HWModuleTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");
            // Clearing before the loop makes the dictionary hold only the latest read. Each call,
            // including those made from GetHousingTypes, therefore replaces the paths from earlier
            // reads.
            hwModuleTypeDic.Clear();
            // Any exception, such as a missing attribute or a bad Index, ends the loop silently.
            // The list and dictionary keep only what was added before the failing step. For
            // example, if the third node lacks TypeId, two elements are returned.
            try
            {
                foreach (XmlNode xNode in xNodes)
                {

                    DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                        (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                    tempEnums.AddElement(tempElement);

                    // FBPaths is optional; a node without it still gets a list element but no
                    // dictionary entry.
                    if (xNode.Attributes["FBPaths"] != null)
                    {
                        // Index is parsed again from the same attribute, so each dictionary key
                        // equals the index of the element added just above.
                        hwModuleTypeDic.Add(Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["FBPaths"].Value);
                    }
                }
            }
            catch (Exception)
            { }
            return tempEnums;
        }

        #endregion

        #region Label Position

        public ITypeEnumList GetLabelPositionTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            return tempEnums;
        }

        #endregion

        #region Led Mode

        public ITypeEnumList GetLedModeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            return tempEnums;
        }

        #endregion

        #region Signal Type

        /// <summary>
        /// Reads SignalTypes.xml with the same EnumNode layout and required attributes.
        /// </summary>
        public ITypeEnumList GetSignalTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "SignalTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }
            return tempEnums;
        }

        #endregion

        #region Transformer Type

        /// <summary>
        /// Reads TransformerTypes.xml with the same EnumNode layout and required attributes.
        /// </summary>
        public ITypeEnumList GetTransformerTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "TransformerTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }


        #endregion

        #region Display Type

        public ITypeEnumList GetDisplayTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            return tempEnums;
        }

        #endregion

        #region Variable Type
        /// <summary>
        /// Reads VariableTypes.xml with the same EnumNode layout and required attributes.
        /// </summary>
        public ITypeEnumList GetVariableTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();
            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "VariableTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }
        #endregion

        #region Unit Type
        /// <summary>
        /// Reads UnitTypes.xml with the same EnumNode layout and required attributes.
        /// </summary>
        public ITypeEnumList GetUnitTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "UnitTypes.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }
        #endregion

        #region Housing Type
        /// <summary>
        /// Reads HousingTypeEnums.xml, a file separate from the HousingTypes.xml read by
        /// GetHousingTypes, with the same EnumNode layout.
        /// </summary>
        public ITypeEnumList GetHousingTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "HousingTypeEnums.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }
            return tempEnums;
        }
        #endregion

        #region HWModuleGroup

        /// <summary>
        /// Reads HWModuleGroupEnums.xml with the same EnumNode layout and required attributes.
        /// </summary>
        public ITypeEnumList GetHWModuleGroupEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            string directoryPath = System.IO.Path.Combine(this._typeDefPath, "HWModuleGroupEnums.xml");

            XmlNodeList xNodes = XMLHandler.GetXPathNodes(directoryPath, "/EnumDefinition/EnumNode");

            foreach (XmlNode xNode in xNodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.EnumElement tempElement = new PCMInterfaces.CDSInterfaces.TypeData.EnumElement
                    (new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);

                tempEnums.AddElement(tempElement);
            }

            return tempEnums;
        }

        #endregion

        #region DisplayFontTypeEnums

        private ITypeEnumList GetDisplayFontTypeEnums()
        {
            TypeEnum tempEnums = new TypeEnum();

            return tempEnums;
        }

        #endregion

        #endregion IPCMCDSTypeData Members

        #region Helper methods

        /// <summary>
        /// Read the symbol fromthe file, and return the appropriate symbol guid
        /// </summary>
        /// <param name="fbt">The function block type to get symbol from.</param>
        /// <param name="s">The symbol standard that is to be used.</param>
        /// <returns>The guid for the symbol. Empty guid is returned if the symbol is not defined for the specified
        /// symbol standard.</returns>
        public System.Guid GetSymbolGuid(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType fbt, PCMInterfaces.Connectivity.CDS.ACTSymbolStandard s)
        {
            return System.Guid.Empty;
        }

        public System.Guid GetSymbolGuid(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType_v2 fbt, PCMInterfaces.Connectivity.CDS.ACTSymbolStandard s)
        {
            return System.Guid.Empty;
        }

        /// <summary>
        /// Reads the Path value under a fixed key in HKEY_LOCAL_MACHINE. Registry.GetValue returns
        /// null when the key is absent, and null is also the default passed for a missing value. In
        /// either case ToString then throws NullReferenceException.
        /// </summary>
        private string GetConPackRootDirectory(PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            string result = string.Empty;

            result = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1", "Path", null).ToString();

            return result;
        }

        #region StoreGuid

        /// <summary>
        /// Resolves the GUID for a function or signal name, trying sources in order. They are the
        /// node's guid attribute, an entry stored in the CMTGuids property, the tempGuidDic cache,
        /// a match in xDoc, and finally a new random GUID. Except in the attribute case, the result
        /// is recorded in CMTGuids so later calls for the same name return the same GUID.
        /// </summary>
        private Guid StoreGuid(XmlNode xNode, string nodeName, bool isFunction)
        {
            Guid guid = Guid.Empty;
            // Spaces, parentheses, commas and slashes are removed so names compare in one normal
            // form. For example, "Trip (A/B), L1" becomes "TripABL1". Removing commas also matters
            // because CMTGuids stores each entry as name,guid and splits on the comma.
            string hdrName = nodeName;

            if (hdrName.Contains(" "))
            {
                hdrName = hdrName.Replace(" ", string.Empty);
            }
            if (hdrName.Contains("("))
            {
                hdrName = hdrName.Replace("(", string.Empty);
            }
            if (hdrName.Contains(")"))
            {
                hdrName = hdrName.Replace(")", string.Empty);
            }
            if (hdrName.Contains(","))
            {
                hdrName = hdrName.Replace(",", string.Empty);
            }
            if (hdrName.Contains("/"))
            {
                hdrName = hdrName.Replace("/", string.Empty);
            }

            // A guid attribute takes precedence over every stored or looked-up value. It is only
            // cached in tempGuidDic and is never written to CMTGuids.
            if (xNode.Attributes["guid"] != null)
            {
                string csvGuidString = xNode.Attributes["guid"].Value;
                // For a value ending in -cloned, the 7-character suffix is cut and the last hex
                // digit is replaced. A final lowercase a becomes b; any other final character,
                // including uppercase A, becomes a, because EndsWith is case-sensitive. For
                // example, "0f8fad5b-d9cb-469f-a165-70867728950e-cloned" gives
                // "0f8fad5b-d9cb-469f-a165-70867728950a".
                if (csvGuidString.EndsWith("-cloned"))
                {
                    csvGuidString = csvGuidString.Remove(csvGuidString.Length - 7);
                    if (csvGuidString.EndsWith("a"))
                    {
                        csvGuidString = csvGuidString.Remove(csvGuidString.Length - 1);
                        csvGuidString = csvGuidString.Insert(csvGuidString.Length, "b");
                    }
                    else
                    {
                        csvGuidString = csvGuidString.Remove(csvGuidString.Length - 1);
                        csvGuidString = csvGuidString.Insert(csvGuidString.Length, "a");
                    }
                }
                // Parsing throws FormatException if the attribute text is not a valid GUID after
                // this adjustment.
                guid = new Guid(csvGuidString);
                // The first GUID cached for a name is kept. A later node with the same normalized
                // name does not replace it, though that call still returns its own attribute
                // value.
                if (!tempGuidDic.ContainsKey(hdrName))
                {
                    tempGuidDic.Add(hdrName, guid);
                }
            }
            else
            {
                // The string property is created on first use so the value written at the end of
                // this branch has a property to go into.
                if (!iedNso.Dso.HasProperty("CMTGuids"))
                {
                    iedNso.Dso.CreatePropertySpec(new PropertySpec("CMTGuids", typeof(string)));
                }
                if (iedNso.Dso.GetPropertyValue("CMTGuids") != null)
                {
                    // CMTGuids holds entries of the form name,guid joined by colons. The Contains
                    // test is only a quick filter; the exact match is on the text before each
                    // comma, so "Close" does not match an entry named "CloseA".
                    string val = iedNso.Dso.GetPropertyValue("CMTGuids").ToString();
                    if (val.Contains(hdrName))
                    {
                        string[] funcs = val.Split(':');
                        for (int i = 0; i < funcs.Length; i++)
                        {
                            if (funcs[i].Split(',')[0] == hdrName)
                            {
                                // The text after the comma is parsed; a malformed stored GUID
                                // throws FormatException here.
                                guid = new Guid(funcs[i].Split(',')[1]);
                                break;
                            }
                        }
                    }
                }
                // The in-memory cache and then xDoc are consulted only when the stored list has no
                // entry for the name.
                if (guid.CompareTo(Guid.Empty) == 0)
                {
                    if (tempGuidDic.ContainsKey(hdrName))
                    {
                        guid = tempGuidDic[hdrName];
                    }
                    else
                    {
                        System.Xml.XmlNodeList Guidlist;

                        if (isFunction)
                        {
                            // ToXPathLiteral quotes the name so that a name containing quote
                            // characters still forms a valid predicate; for example, it's becomes
                            // [@name = "it's"].
                            Guidlist = XMLHandler.GetXPathNodes(xDoc, "/Tempo/Functions/Func[@name = " + ToXPathLiteral(hdrName) + "]");
                        }
                        else
                        {
                            Guidlist = XMLHandler.GetXPathNodes(xDoc, "/Tempo/Signals/Sig[@name = " + ToXPathLiteral(hdrName) + "]");
                        }

                        // With no match, a random GUID is created. It stays stable for the name
                        // only because it is cached and written to CMTGuids below. Otherwise the
                        // first match's inner text is parsed and any further matches are ignored.
                        if (Guidlist.Count == 0)
                        {
                            guid = Guid.NewGuid();
                        }
                        else
                        {
                            guid = new Guid(Guidlist[0].InnerText);
                        }
                        if (!tempGuidDic.ContainsKey(hdrName))
                        {
                            tempGuidDic.Add(hdrName, guid);
                        }
                    }

                    // Guid.ToString gives the hyphenated 36-character form, so each entry is the
                    // name, a comma and that text.
                    string cmtgud = hdrName + "," + guid.ToString();
                    string hdrlist = string.Empty;
                    if (iedNso.Dso.GetPropertyValue("CMTGuids") != null)
                    {
                        hdrlist = iedNso.Dso.GetPropertyValue("CMTGuids").ToString();
                    }
                    // An empty list takes the entry as is. Otherwise the entry is appended after a
                    // colon, unless the exact name,guid text is already present, which keeps
                    // repeated calls from growing the property.
                    if (String.IsNullOrEmpty(hdrlist))
                    {
                        hdrlist = cmtgud;
                    }
                    else if (!hdrlist.Contains(cmtgud))
                    {
                        hdrlist = hdrlist + ":" + cmtgud;
                    }

                    // Writing the list back makes the name-to-GUID choice persist on iedNso.Dso,
                    // so a later call finds it in the stored-list step.
                    iedNso.Dso.SetPropertyValue("CMTGuids", hdrlist);
                }
            }

            return guid;
        }

        /// <summary>
        /// Resolves a name through the stored list, the cache and xDoc, as the node-based overload
        /// does when no guid attribute is present. When xDoc has no match, the GUID is parsed from
        /// guidString rather than generated, so the caller supplies the fallback value.
        /// </summary>
        private Guid StoreGuid(string nodeName, bool isFunction, string guidString)
        {
            Guid guid = Guid.Empty;
            string hdrName = nodeName;

            if (hdrName.Contains(" "))
            {
                hdrName = hdrName.Replace(" ", string.Empty);
            }
            if (hdrName.Contains("("))
            {
                hdrName = hdrName.Replace("(", string.Empty);
            }
            if (hdrName.Contains(")"))
            {
                hdrName = hdrName.Replace(")", string.Empty);
            }
            if (hdrName.Contains(","))
            {
                hdrName = hdrName.Replace(",", string.Empty);
            }
            if (hdrName.Contains("/"))
            {
                hdrName = hdrName.Replace("/", string.Empty);
            }

            if (!iedNso.Dso.HasProperty("CMTGuids"))
            {
                iedNso.Dso.CreatePropertySpec(new PropertySpec("CMTGuids", typeof(string)));
            }
            if (iedNso.Dso.GetPropertyValue("CMTGuids") != null)
            {
                string val = iedNso.Dso.GetPropertyValue("CMTGuids").ToString();
                if (val.Contains(hdrName))
                {
                    string[] funcs = val.Split(':');
                    for (int i = 0; i < funcs.Length; i++)
                    {
                        if (funcs[i].Split(',')[0] == hdrName)
                        {
                            guid = new Guid(funcs[i].Split(',')[1]);
                            break;
                        }
                    }
                }
            }
            if (guid.CompareTo(Guid.Empty) == 0)
            {
                if (tempGuidDic.ContainsKey(hdrName))
                {
                    guid = tempGuidDic[hdrName];
                }
                else
                {
                    System.Xml.XmlNodeList Guidlist;

                    if (isFunction)
                    {
                        Guidlist = XMLHandler.GetXPathNodes(xDoc, "/Tempo/Functions/Func[@name = " + ToXPathLiteral(hdrName) + "]");
                    }
                    else
                    {
                        Guidlist = XMLHandler.GetXPathNodes(xDoc, "/Tempo/Signals/Sig[@name = " + ToXPathLiteral(hdrName) + "]");
                    }

                    if (Guidlist.Count == 0)
                    {
                        // guidString is used only when the stored list, the cache and xDoc all
                        // lack the name. Null throws ArgumentNullException and malformed text
                        // throws FormatException.
                        guid = new Guid(guidString);
                    }
                    else
                    {
                        guid = new Guid(Guidlist[0].InnerText);
                    }
                    if (!tempGuidDic.ContainsKey(hdrName))
                    {
                        tempGuidDic.Add(hdrName, guid);
                    }
                }

                string cmtgud = hdrName + "," + guid.ToString();
                string hdrlist = string.Empty;
                if (iedNso.Dso.GetPropertyValue("CMTGuids") != null)
                {
                    hdrlist = iedNso.Dso.GetPropertyValue("CMTGuids").ToString();
                }
                if (String.IsNullOrEmpty(hdrlist))
                {
                    hdrlist = cmtgud;
                }
                else if (!hdrlist.Contains(cmtgud))
                {
                    hdrlist = hdrlist + ":" + cmtgud;
                }

                iedNso.Dso.SetPropertyValue("CMTGuids", hdrlist);
            }

            return guid;
        }

        /// <summary>
        /// Quotes a value as an XPath string literal, also when it holds quote characters.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // XPath 1.0 literals have no escape character, so the value is wrapped in whichever
            // quote it does not contain. For example, abc gives 'abc' and it's gives "it's".
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            // When the value holds both quote kinds, it is split at each apostrophe and rebuilt
            // with concat, with the apostrophe passed as "'". For example, a'b"c becomes
            // concat('a', "'", 'b"c').
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
        #endregion
        #endregion Helper methods

        /// <summary>
        /// Maps a numeric data type code to a one-element array of IEC 61850 data types. For
        /// example, 6 returns an array holding Float32.
        /// </summary>
        public PCMInterfaces.IEC61850Interfaces.IEC61850DataType[] TranslateAFLDatatypeTo61850(int AFLDatatype)
        {
            List<PCMInterfaces.IEC61850Interfaces.IEC61850DataType> retArr = new List<PCMInterfaces.IEC61850Interfaces.IEC61850DataType>();
            switch (AFLDatatype)
            {
                case 1: // BOOL
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Boolean);
                    break;
                // The BCD and BYTE codes both map to Integer8, so the mapping cannot be reversed
                // for those two codes.
                case 2: // BCD
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Integer8);
                    break;
                case 3: // BYTE
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Integer8);
                    break;
                case 4:	// INT
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Integer32);
                    break;

                case 5:	//UNS32
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Unsigned32);
                    break;

                case 6: //REAL
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Float32);
                    break;

                case 7:	// WORD
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Integer16);
                    break;

                case 8:	//TIME
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.BinaryTime6);
                    break;

                case 12://STRING
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.VisibleString);
                    break;
                // Any code not listed, such as 0 or 9 to 11, yields Invalid rather than throwing.
                default:
                    retArr.Add(PCMInterfaces.IEC61850Interfaces.IEC61850DataType.Invalid);
                    break;
            }
            // Every case adds exactly one value, so the returned array always has length one.
            return retArr.ToArray();
        }
    }
}
