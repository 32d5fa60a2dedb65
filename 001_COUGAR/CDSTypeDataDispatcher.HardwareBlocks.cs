/*
 * Builds the hardware-module type descriptors for an IED from its SCL-shaped device configuration
 * file, plus an IED type descriptor and two empty type tables. GetHardWareBlocks indexes the
 * file's LDevice/LN structure, reads the FB entries under the private 'tACT' element and maps each
 * FB GUID through the association table that GetHWAssociatedFBList loads from HWModuleTypes.xml.
 * Each FB that resolves to a known hardware type becomes a HardwareModule with one creation rule
 * and one channel per IN/OUT child. CreateChannelType builds each channel, using GetSignalName to
 * look for the signal path inside the matching LN's DOI tree. Most intermediate values travel
 * through instance fields such as _fnBlockName, _funcOID, _name and _description, so each one has
 * to be assigned before the call that reads it.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    /// <summary>
    /// This class stores all the type information for an  IED as defined in connectivity pack.
    /// All type data information is stored in a <b>Dictionary</b> in XML format otherwise called as the <b> TypestoreXML</b>
    /// <h1> Platform requirement </h1>
    /// Specific connectivity packs may populate the objects in the <b> TypestoreXML</b> directly by iterating through the definition file.
    /// Alternatively, they may require a <c> platform specific type dispatcher </c> to intercept the functionality.
    /// <h1> Type store requirement </h1>
    /// The type store requires that the Ied type data be readily available as objects when the Ied instance in the Navigator structure is created.
    /// This is required so that regardless of if an Ied instance is offline or online can the Icon paths be generated in IEDObject  if the type data is available at this time.
    /// <h1> Connectivity pack requirement </h1>
    /// Concretely, this class & its derivates serve to access (through method parameters) and populate (through return values) the TypestoreXml.
    /// </summary>
    public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
        #region Hardware Block Methods

        /// <summary>
        /// Gets the IED hardware block GUID & Type Information
        /// </summary>
        /// <returns>Dictionary containing IED hardware block GUIDs.</returns>
        private Hashtable GetHardWareBlocks(IPCMNavigatorStructureObject nso)
        {
            //List of hw blocks
            Hashtable hwBlockList = new Hashtable();

            // The start time is taken here so the closing log message can report the elapsed time
            // in milliseconds.
            DateTime tempTime = DateTime.Now;
            new PCMToolMessage("Started to collect HW blocks.", Category.EVENTLOG, "CDSTypeDataDispatcherTiger", nso.Caption);

            try
            {
                string bitMapFile = string.Empty;
                string bitMapFileBO = string.Empty;
                string logoPath = string.Empty;

                // The bitmap paths below are built from the parent folder of _typeDefPath, so that
                // path is resolved through GetLocation first when it is still empty.
                if (string.IsNullOrEmpty(_typeDefPath))
                    GetLocation(nso);

                // The image at this path is tiled once per OUT signal (signalNumber) and becomes
                // the module's HwModuleBitmapBinaryInputs.
                bitMapFile = Path.Combine(Directory.GetParent(_typeDefPath).FullName, BIBITMAP_PATH);
               
                // BO.bmp sits in the same folder, and it is tiled once per IN signal
                // (channelNumber) to build HwModuleBitmapBinaryOutputs.
                bitMapFileBO = Path.Combine(Directory.GetParent(_typeDefPath).FullName, "BO.bmp");
                // logoPath is still the empty string here, so every HardwareModule created below
                // receives an empty bitmap path.
                _fnBitMapFile = logoPath;

                //we give this function type value
                int fnToFbTypeCounter = 0;

                // All XPath queries in this method read the device configuration file at
                // _deviceConfFilePath.
                string configFile = _deviceConfFilePath;
                XmlNodeList hwNodeList, instNodes, lnNodes;
                // Keys are prefix + lnClass + inst of each LDevice child, and each value is the
                // inst of its LDevice. When the same key appears more than once, the first LDevice
                // found keeps it.
                Hashtable hwPrefixInst = new Hashtable();
                // Keys have the form "LDeviceInst.prefixLnClassInst". For example, LDevice inst
                // "LD0" with an LN of empty prefix, lnClass "PTOC" and inst "1" gives "LD0.PTOC1".
                // Each value is the LN XmlNode itself.
                Hashtable lnHashTable = new Hashtable();
                // channelNumber counts the IN children of the current FB and signalNumber counts
                // its OUT children. Both are reset for each module and set how many tiles each
                // bitmap gets.
                int channelNumber = 0;
                int signalNumber = 0;
                int fnTypeIndex = 0;
                int chNo = 1;
                string channelPidInstNo = string.Empty;
                bool isHardwareChannel = false;

                //resource file for function
                try
                {
                    // The empty catch below swallows any failure here, so a missing or unreadable
                    // resource folder never stops the collection of blocks.
                    ResourceManager resMgr = ResourceManager.CreateFileBasedResourceManager("ad", System.IO.Path.GetDirectoryName(_resourceFilePath), null);
                    // When the IEC or ANSI resource file does not exist, its path falls back to
                    // the general _resourceFilePath.
                    if (!File.Exists(_resourceFilePath_IEC))
                        _resourceFilePath_IEC = _resourceFilePath;
                    if (!File.Exists(_resourceFilePath_ANSI))
                        _resourceFilePath_ANSI = _resourceFilePath;

                    resMgr = ResourceManager.CreateFileBasedResourceManager("ad", System.IO.Path.GetDirectoryName(_resourceFilePath_ANSI), null);
                    resMgr = ResourceManager.CreateFileBasedResourceManager("ad", System.IO.Path.GetDirectoryName(_resourceFilePath_IEC), null);
                }
                catch
                {
                }

                //resource file for binary functions as well as information name mappings
                try
                {
                    // The function GUID to type name mapping is loaded for this NSO. Any failure
                    // is ignored, so the method goes on without it.
                    ConPackUtilities.ConPackUtilities.GetFunctionGuidToTypeNameMapping(nso);
                }
                catch
                {
                }

                // Selects every child element of the IED's private 'tACT' element. Only the ones
                // named FB are handled in the node loop below.
                string privateNodeXPath = "/SCL/IED/Private[@type = 'tACT']/*";
                hwNodeList = XMLHandler.GetXPathNodes(configFile, privateNodeXPath);
                // Every LDevice in the file must carry an inst attribute, because the loop below
                // reads it without a null check.
                instNodes = XMLHandler.GetXPathNodes(configFile, "/SCL/IED/AccessPoint/Server/LDevice");
                string prefix = string.Empty;
                string lnClass = string.Empty;
                string inst = string.Empty;

                // Builds the hwPrefixInst index from the direct children of each LDevice. A
                // missing prefix, lnClass or inst attribute counts as an empty string.
                foreach (XmlNode node in instNodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Text and comment children have no attribute collection (Attributes is
                        // null), so they are skipped.
                        if (childNode.Attributes != null)
                        {
                            prefix = string.Empty;
                            lnClass = string.Empty;
                            inst = string.Empty;
                            if (childNode.Attributes["prefix"] != null)
                                prefix = childNode.Attributes["prefix"].Value;

                            if (childNode.Attributes["lnClass"] != null)
                                lnClass = childNode.Attributes["lnClass"].Value;

                            if (childNode.Attributes["inst"] != null)
                                inst = childNode.Attributes["inst"].Value;
                            if (!hwPrefixInst.Contains(prefix + lnClass + inst))
                                hwPrefixInst.Add(prefix + lnClass + inst, node.Attributes["inst"].Value);
                        }
                    }
                }
                // Every LN must carry lnClass and inst, and so must its parent LDevice carry inst;
                // otherwise the key built below throws and the whole collection fails.
                lnNodes = XMLHandler.GetXPathNodes(configFile, "/SCL/IED/AccessPoint/Server/LDevice/LN");

                string lnNodesName = string.Empty;
                string lnPrefixValue = string.Empty;
                foreach (XmlNode lnNode in lnNodes)
                {
                    lnPrefixValue = string.Empty;
                    if (lnNode.Attributes["prefix"] != null)
                        lnPrefixValue = lnNode.Attributes["prefix"].Value;

                    lnNodesName = lnNode.ParentNode.Attributes["inst"].Value + "." + lnPrefixValue + lnNode.Attributes["lnClass"].Value + lnNode.Attributes["inst"].Value;
                    // When the same LD-qualified name appears more than once, the first LN wins.
                    if (!lnHashTable.ContainsKey(lnNodesName))
                        lnHashTable.Add(lnNodesName, lnNode);
                }

                // Create hardware module for each ACT function
                {

                    //Get the Association GUIDs from OEM
                    Dictionary<Guid, Guid> originalOemGuids = new Dictionary<Guid, Guid>();
                    // Maps each FB GUID listed in HWModuleTypes.xml (its FBPaths) to the hardware
                    // type id (TypeId) that the modules below are created with.
                    originalOemGuids = GetHWAssociatedFBList(_typeDefPath, @"HWModuleTypes.xml");

                    #region Node Loop
                    // Each FB becomes at most one HardwareModule. FBs can be dropped by the
                    // association check, by an unknown type index, or by not being a hardware
                    // channel.
                    foreach (XmlNode hwModuleNode in hwNodeList)
                    {
                        if (string.Compare(hwModuleNode.LocalName, "FB", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            channelPidInstNo = string.Empty;
                            isHardwareChannel = false;

                            /// Fetch Function Block name
                            if (hwModuleNode.Attributes[FunctionIdentifier] != null)
                            {
                                // A FunctionIdentifier value such as "LD0.PTOC1" is looked up as
                                // "LD0_PTOC1_Information" in _nameMappings. Without a mapping, the
                                // FB's Name attribute is used instead.
                                _fnBlockName = hwModuleNode.Attributes[FunctionIdentifier].Value;
                                if (_nameMappings.ContainsKey(_fnBlockName.Replace(".", "_") + "_Information"))
                                {
                                    _fnBlockName = _nameMappings[_fnBlockName.Replace(".", "_") + "_Information"];
                                }
                                else
                                {
                                    _fnBlockName = hwModuleNode.Attributes["Name"].Value;
                                }
                            }
                            else
                            {
                                _fnBlockName = hwModuleNode.Attributes["Name"].Value;
                            }

                            /// Fetch Function Description name
                            if (hwModuleNode.Attributes[FunctionIdentifier] != null && lnHashTable[hwModuleNode.Attributes[FunctionIdentifier].Value] != null)
                                _fnBlockDescription = ((XmlNode)lnHashTable[hwModuleNode.Attributes[FunctionIdentifier].Value]).Attributes["desc"].Value;
                            else
                                _fnBlockDescription = "Logic function";

                            // channelPidInstNo is the FunctionIdentifier when present and the
                            // block name otherwise. The description chosen just above is the
                            // matching LN's desc attribute, or "Logic function" when no LN
                            // matches.
                            if (hwModuleNode.Attributes[FunctionIdentifier] != null)
                                channelPidInstNo = hwModuleNode.Attributes[FunctionIdentifier].Value;
                            else
                                channelPidInstNo = _fnBlockName;

                            /// Fetch Function Block version
                            _fbVersion = "A";
                            // Without an fbRevision attribute, the version defaults to "A".
                            if (hwModuleNode.Attributes["fbRevision"] != null)
                                _fbVersion = hwModuleNode.Attributes["fbRevision"].Value;

                            /// Fetch Function Block OID
                            try
                            {
                                // Because _funcOID is a field, an FB without a guid attribute is
                                // checked against the association table with the GUID left from
                                // earlier.
                                if (hwModuleNode.Attributes["guid"] != null)
                                    _funcOID = new Guid(hwModuleNode.Attributes["guid"].Value);

                                // Check if the OEM Guid needs to be changed using Association Nodes.
                                if (!originalOemGuids.ContainsKey(_funcOID))
                                {
                                    // FBs whose GUID is not in HWModuleTypes.xml are skipped
                                    // entirely. This continue leaves the try and moves straight on
                                    // to the next node.
                                    continue;
                                }
                                // From here on, _funcOID holds the associated hardware type id,
                                // not the GUID written on the FB.
                                _funcOID = originalOemGuids[_funcOID];

                                //if we have already obtained hw block type enums, we dont need to check XML again
                                if (_hwModuleTypeEnums == null)
                                {
                                    // When the _hwModuleTypeEnums field is null, the list comes
                                    // from GetHwModuleTypeEnums into a local variable; otherwise
                                    // the stored list answers the lookup.
                                    ITypeEnumList _hwTypeEnum = GetHwModuleTypeEnums();
                                    _fnBlockType = _hwTypeEnum.GetIndex(_funcOID);

                                }
                                else
                                {
                                    _fnBlockType = _hwModuleTypeEnums.GetIndex(_funcOID);
                                }


                            }
                            catch (Exception ex)
                            {
                                // A malformed GUID or a failed lookup is only logged, and
                                // processing continues with whatever _fnBlockType currently holds.
                                new PCMToolMessage("Getting HW block type failed. " + ex.Message, Category.EVENTLOG);
                            }

                            // An index of -1 means the type list does not know this GUID, and the
                            // FB is not turned into a module.
                            if (_fnBlockType != -1)
                            {
                                // These module attributes are reset for each FB. Only the version
                                // can change afterwards, taken from _hwModuleFunctionTypes keyed
                                // by the GUID's string form.
                                _hwModuleVersion = string.Empty;
                                _hwModuleFuncType = null;
                                _hwModuleGroup = HWModuleGroup.NONE;
                                _hwModuleVariant = "A";

                                if (_hwModuleFunctionTypes.ContainsKey(_funcOID.ToString()))
                                {
                                    _hwModuleVersion = _hwModuleFunctionTypes[_funcOID.ToString()].Version;
                                }

                                // Every module gets channel number 1 (chNo) and type index 0
                                // (fnTypeIndex), because neither value changes inside this loop.
                                HardwareModule _hwModuleDesc = new HardwareModule(_funcOID, _fnBlockName, _fnBitMapFile, _fnBlockDescription, this,
                                                    _fnBlockType, fnTypeIndex, chNo, _hwModuleVersion, _hwModuleFuncType, _hwModuleGroup, _hwModuleVariant, channelPidInstNo, true, "", "");

                                _timeDriven = false;
                                _cycleTime = 3;
                                // The ACT check uses the iedNso field, not the nso parameter. When
                                // ACT is available, the cycle time drops from 3 to 2.5.
                                if (ConPackUtilities.ConPackUtilities.IsACTAvailable(iedNso))
                                {
                                    _cycleTime = 2.5;
                                }

                                CreationRule ActCR;
                                // The Max attribute is required. If it is missing or not numeric,
                                // the exception reaches the outer catch and aborts the whole
                                // collection.
                                _maxNoInstances = Convert.ToInt32(hwModuleNode.Attributes["Max"].Value);
                                List<int> instances = new List<int>();

                                // Max greater than 1 lists every index, so Max = 3 gives [0, 1,
                                // 2]. Max = 1 gives the single instance number that GetFbInstNo
                                // derives from channelPidInstNo. Max of 0 or less leaves the list
                                // empty.
                                if (_maxNoInstances > 1)
                                {
                                    for (int index = 0; index < _maxNoInstances; index++)
                                    {
                                        instances.Add(index);
                                    }
                                }
                                else if (_maxNoInstances > 0)
                                {
                                    instances.Add(ConPackUtilities.ConPackUtilities.GetFbInstNo(channelPidInstNo));
                                }

                                // The execution order is kept as the string "2" and converted to
                                // the integer 2 when the instances are registered on the rule.
                                _executionOrders = "2";
                                ActCR = new CreationRule(_cycleTime, _timeDriven, _maxNoInstances);
                                ActCR.AddPidFNInstance(instances, Convert.ToInt32(_executionOrders), false);
                                _hwModuleDesc.AddCreationRule(ActCR);

                                channelNumber = 0;
                                signalNumber = 0;

                                // Channel counters are reset per module, and only non-comment IN
                                // and OUT children produce channels. Other element names are
                                // passed over.
                                foreach (XmlNode signalNode in hwModuleNode.ChildNodes)
                                {
                                    if (signalNode.NodeType != XmlNodeType.Comment)
                                    {
                                        // isHardwareChannel is only set inside this loop. An FB
                                        // flagged IsHardware but with no non-comment children
                                        // therefore never reaches hwBlockList.
                                        if (hwModuleNode.Attributes["IsHardware"] != null &&
                                            string.Compare(hwModuleNode.Attributes["IsHardware"].Value, "YES", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            isHardwareChannel = true;
                                        }


                                        // The LN key defaults to the FB's FunctionIdentifier. When
                                        // the signal has text, the first two dot-separated parts
                                        // are used instead, so "LD0.PTOC1.Op.general" gives
                                        // "LD0.PTOC1". Non-empty text therefore needs at least one
                                        // dot, or string.Join throws.
                                        string lnNodeValue = string.Empty;
                                        if (hwModuleNode.Attributes[FunctionIdentifier] != null)
                                            lnNodeValue = hwModuleNode.Attributes[FunctionIdentifier].Value;
                                        if (!signalNode.InnerText.Equals(string.Empty))
                                            lnNodeValue = string.Join(".", signalNode.InnerText.Split(new char[] { '.' }), 0, 2);
                                        // IN signals are created with type 0, which
                                        // CreateChannelType turns into an OUTGOING channel added
                                        // through AddOutputChannel.
                                        if (string.Compare(signalNode.LocalName, "IN", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            // The LN node is passed only when the FB has a
                                            // FunctionIdentifier and the key exists in
                                            // lnHashTable. Otherwise null makes CreateChannelType
                                            // build a plain logic channel.
                                            if (hwModuleNode.Attributes[FunctionIdentifier] != null && lnHashTable[lnNodeValue] != null)
                                                CreateChannelType("Inputs", 0, ref _hwModuleDesc, signalNode, (XmlNode)lnHashTable[lnNodeValue], hwModuleNode.Attributes["Name"].Value);
                                            else
                                                CreateChannelType("Inputs", 0, ref _hwModuleDesc, signalNode, null, hwModuleNode.Attributes["Name"].Value);
                                            channelNumber++;
                                        }
                                        else if (string.Compare(signalNode.LocalName, "OUT", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            // OUT signals are created with type 1, which becomes
                                            // an INCOMING channel added through AddInputChannel.
                                            if (hwModuleNode.Attributes[FunctionIdentifier] != null && lnHashTable[lnNodeValue] != null)
                                                CreateChannelType("Outputs", 1, ref _hwModuleDesc, signalNode, (XmlNode)lnHashTable[lnNodeValue], hwModuleNode.Attributes["Name"].Value);
                                            else
                                                CreateChannelType("Outputs", 1, ref _hwModuleDesc, signalNode, null, hwModuleNode.Attributes["Name"].Value);
                                            signalNumber++;
                                        }
                                    }
                                }

                                if (_fnBlockType > -1)
                                {
                                    if (isHardwareChannel)
                                    {
                                        // The block whose PID is "LD0.LEDGGIO1" gets no bitmaps,
                                        // but it is still added to hwBlockList below.
                                        if (string.Compare(channelPidInstNo, "LD0.LEDGGIO1", StringComparison.InvariantCultureIgnoreCase) != 0)
                                        {
                                            if (signalNumber > 0)
                                            {
                                                //Read the BI image file and resize acc to #. of channels								
                                                System.Drawing.Image binImage = System.Drawing.Image.FromFile(bitMapFile);
                                                // The source image is tiled once per signal, each
                                                // tile 50 px wide. For example, 3 signals give a 150
                                                // px wide bitmap, with the image drawn at x = 0, 50
                                                // and 100 and stretched to the full height.
                                                System.Drawing.Bitmap binImageResized = new System.Drawing.Bitmap(50 * signalNumber, binImage.Height);
                                                System.Drawing.Graphics binImageGraph = System.Drawing.Graphics.FromImage(
                                                binImageResized);
                                                for (int loopCount = 0; loopCount < signalNumber; loopCount++)
                                                {
                                                    binImageGraph.DrawImage(binImage, loopCount * 50, 0, 50, binImageResized.Height);
                                                }

                                                binImageGraph.Save();
                                                _hwModuleDesc.HwModuleBitmapBinaryInputs = binImageResized;
                                            }

                                            // Image.FromFile throws when BO.bmp (or the BI image
                                            // above) is missing, and that exception aborts the
                                            // whole collection through the outer catch.
                                            if (channelNumber > 0)
                                            {
                                                //Read BO bitmap file and save it after resizing									
                                                System.Drawing.Image binOutImage = System.Drawing.Image.FromFile(bitMapFileBO);
                                                System.Drawing.Bitmap binOutImageResized = new System.Drawing.Bitmap(50 * channelNumber, binOutImage.Height);
                                                System.Drawing.Graphics binOutImageGraph = System.Drawing.Graphics.FromImage(binOutImageResized);
                                                for (int loopCount = 0; loopCount < channelNumber; loopCount++)
                                                {
                                                    binOutImageGraph.DrawImage(binOutImage, loopCount * 50, 0, 50, binOutImageResized.Height);
                                                }

                                                binOutImageGraph.Save();
                                                _hwModuleDesc.HwModuleBitmapBinaryOutputs = binOutImageResized;
                                            }
                                        }

                                        //set the function type using the guid
                                        if (_hwModuleFunctionTypes.ContainsKey(_funcOID.ToString()))
                                        {
                                            _hwModuleDesc.FunctionType = _hwModuleFunctionTypes[_funcOID.ToString()];
                                        }

                                        // The first module for a type id is stored as it is. A
                                        // later FB that maps to the same type id takes over all
                                        // channels of the stored module, appended after its own,
                                        // and then replaces it.
                                        if (!hwBlockList.Contains(_funcOID))
                                        {
                                            hwBlockList.Add(_funcOID, _hwModuleDesc);
                                            fnToFbTypeCounter++;
                                        }
                                        else
                                        {
                                            // Analog and binary channels of the earlier module are
                                            // merged into the new one by direction: input lists go
                                            // through AddInputChannel and output lists through
                                            // AddOutputChannel.
                                            foreach (IChannelType tempChannelType in ((IHardwareModuleType)hwBlockList[_funcOID]).AnalogInputChannelTypeDescriptors)
                                            {
                                                _hwModuleDesc.AddInputChannel(tempChannelType);
                                            }
                                            foreach (IChannelType tempChannelType in ((IHardwareModuleType)hwBlockList[_funcOID]).AnalogOutputChannelTypeDescriptors)
                                            {
                                                _hwModuleDesc.AddOutputChannel(tempChannelType);
                                            }
                                            foreach (IChannelType tempChannelType in ((IHardwareModuleType)hwBlockList[_funcOID]).BinaryInputChannelTypeDescriptors)
                                            {
                                                _hwModuleDesc.AddInputChannel(tempChannelType);
                                            }
                                            foreach (IChannelType tempChannelType in ((IHardwareModuleType)hwBlockList[_funcOID]).BinaryOutputChannelTypeDescriptors)
                                            {
                                                _hwModuleDesc.AddOutputChannel(tempChannelType);
                                            }
                                            hwBlockList.Remove(_funcOID);
                                            hwBlockList.Add(_funcOID, _hwModuleDesc);

                                        }

                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try reaches the caller, so one malformed FB aborts the
                // whole collection and no partial table is returned.
                throw ex;
            }
            new PCMToolMessage("Loaded all Hardware modules successfully", Category.EVENTLOG);
            DateTime tempTime1 = DateTime.Now;
            // One tick is 100 ns, so dividing by 10,000 gives milliseconds; for example,
            // 25,000,000 ticks are logged as 2500 ms.
            long elapsedTicks = tempTime1.Ticks - tempTime.Ticks;
            elapsedTicks /= 10000;
            new PCMToolMessage("Finished collecting hardware blocks. Took time " + elapsedTicks + "ms.",
                                       Category.EVENTLOG,
                "CDSTypeDataDispatcherTiger", nso.Caption);
            // The table maps each hardware type id to its HardwareModule, and holds one entry per
            // distinct type id.
            return hwBlockList;
        }

            /// <summary>
            /// Reads every /EnumDefinition/EnumNode of the file at rootDir/fileName and maps its
            /// FBPaths GUID to its TypeId GUID. Each node needs both attributes as valid GUID text,
            /// or the Guid constructor throws. When an FBPaths GUID repeats, the first TypeId is
            /// kept.
            /// </summary>
            public static Dictionary<Guid, Guid> GetHWAssociatedFBList(string rootDir, string fileName)
        {
            Dictionary<Guid, Guid> list = new Dictionary<Guid, Guid>();
            string fileLocation = Path.Combine(rootDir, fileName);
            XmlNodeList xmlNodeList = XMLHandler.GetXPathNodes(fileLocation, @"/EnumDefinition/EnumNode");
            foreach (XmlNode tempNode in xmlNodeList)
            {
                Guid guid = new Guid(tempNode.Attributes["TypeId"].Value);
                Guid value = new Guid(tempNode.Attributes["FBPaths"].Value);
                if (!list.ContainsKey(value))
                {
                    list.Add(value, guid);
                }
            }
            return list;
        }

        /// <summary>
        /// Fetch the pin name
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="signal"></param>
        /// <param name="lnSignal"></param>
        /// <returns></returns>
        private bool GetSignalName(XmlNode parentNode, string signal, string lnSignal)
        {
            // Walks the DOI subtree depth first and builds a dotted path onto the prefix,
            // returning true when a leaf path equals signal case-insensitively. For example,
            // "LD0.PTOC1." + DOI "Op" + "." + leaf "general" gives "LD0.PTOC1.Op.general". Each
            // call copies the prefix into its own builder, so sibling branches never see each
            // other's names.
            StringBuilder lnSignalInner = new StringBuilder(lnSignal);

            // A node named "private" stops that branch with false.
            try
            {
                //reached the pin
                if (string.Compare(parentNode.Name, "private", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    //discard DAI node
                    if (parentNode.HasChildNodes && string.Compare(parentNode.Name, "dai", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        // Inner nodes other than DAI add their name and a dot, then search their
                        // children. Each node on this path needs a name attribute.
                        lnSignalInner.Append(parentNode.Attributes["name"].Value);
                        lnSignalInner.Append(".");

                        //signal found in this or the child
                        foreach (XmlNode node in parentNode.ChildNodes)
                        {
                            // The first child branch that matches ends the search, so later
                            // siblings are not visited.
                            if (GetSignalName(node, signal, lnSignalInner.ToString()))
                                return true;
                        }
                    }
                    else
                    {
                        // Leaves and DAI nodes close the path with their own name and are compared
                        // without descending further.
                        lnSignalInner.Append(parentNode.Attributes["name"].Value);

                        if (string.Compare(lnSignalInner.ToString(), signal, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// Adds one channel for signalNode to hwBlock. Type 0 makes an OUTGOING output channel and
        /// type 1 an INCOMING input channel, and the channel id comes from StoreGuid keyed by
        /// signal text, direction and "HW". With an LN node there are two cases: a signal found in
        /// a DOI gets a caption built from that DOI, and a signal not found becomes a logic
        /// channel, except for IED "REF" on connectivity pack 1.0 or 1.1, where nothing is added.
        /// Without an LN node, it always becomes a logic channel.
        /// </summary>
        private void CreateChannelType(string SignalTypes, int type, ref HardwareModule hwBlock, XmlNode signalNode, XmlNode lnNode, string actBlockName)
        {
            string signalText = string.Empty;

            if (lnNode != null)
            {
                #region Find DOI in LN node
                // The search prefix has the form "LDeviceInst.prefixLnClassInst.", for example
                // "LD0.PTOC1.", which is the same LN naming that lnHashTable uses.
                StringBuilder signalPath = new StringBuilder();
                // "LDInst" + "." + "LNPrefix" + "LNClass" + "LNInst" + "."
                signalPath.Append(lnNode.ParentNode.Attributes["inst"].Value);
                signalPath.Append(".");
                string tmp1;
                tmp1 = "";
                if (lnNode.Attributes["prefix"] != null && (!string.IsNullOrEmpty(lnNode.Attributes["prefix"].Value)))
                {
                    tmp1 = lnNode.Attributes["prefix"].Value;
                }
                signalPath.Append(tmp1);
                signalPath.Append(lnNode.Attributes["lnClass"].Value);
                signalPath.Append(lnNode.Attributes["inst"].Value);
                signalPath.Append(".");

                XmlNode doiNodeLoc = null;
                XmlNode signalNodeLoc = null;

                string[] nameParts = signalNode.InnerText.Split(new char[] { '.' });
                string name = nameParts.Length > 2 ? nameParts[2] : string.Empty;
                bool found = false;


                // Each DOI child of the LN is searched in turn until one contains the full signal
                // path. doiNodeLoc and signalNodeLoc then point to the same DOI.
                foreach (XmlNode node in lnNode.ChildNodes)
                {
                    if (node.Name.Equals("DOI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        doiNodeLoc = node;
                        found = GetSignalName(node, signalNode.InnerText, signalPath.ToString());

                        if (found)
                        {
                            signalNodeLoc = node;
                            break;
                        }
                    }
                }
                #endregion

                // found signal in the Logical node
                if (found)
                {
                    #region found signal in the Logical node

                    // The Name attribute is used unless detailedSignalNameMappings holds a
                    // non-empty name for the signal text. The description follows the same rule,
                    // starting from the raw signal text.
                    _name = signalNode.Attributes["Name"].Value;
                    if (detailedSignalNameMappings.ContainsKey(signalNode.InnerText) && !string.IsNullOrEmpty(detailedSignalNameMappings[signalNode.InnerText]))
                    {
                        _name = detailedSignalNameMappings[signalNode.InnerText];
                    }

                    _description = signalNode.InnerText;
                    if (detailedSignalDescMappings.ContainsKey(signalNode.InnerText) && !string.IsNullOrEmpty(detailedSignalDescMappings[signalNode.InnerText]))
                    {
                        _description = detailedSignalDescMappings[signalNode.InnerText];
                    }

                    signalText = signalNode.InnerText;
                    _dataType = 1; //Integer
                    signalTypeCounter++;
                    // Pin must be an integer string; it becomes the channel's display order.
                    _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);

                    //parent desc + child name
                    if (doiNodeLoc.Attributes["desc"] != null)
                    {
                        // The caption is the DOI's desc followed by its name, for example
                        // "Operate, Op", or just the name when the DOI has no desc.
                        _formatCaption = doiNodeLoc.Attributes["desc"].Value + ", " + signalNodeLoc.Attributes["name"].Value;
                    }
                    else
                    {
                        _formatCaption = signalNodeLoc.Attributes["name"].Value;
                    }

                    _unitType = 1;
                    _visibility = 1;
                    _type = type;

                    // In this branch the Default attribute is required; only the branch without an
                    // LN node supplies a fallback value.
                    _defaultValue = signalNode.Attributes["Default"].Value;
                    if (_type == 0)
                    {
                        _signalDirection = Direction.OUTGOING;
                    }
                    else
                    {
                        _signalDirection = Direction.INCOMING;
                    }

                    // FetchSignalDetails supplies the data type that the Channel receives, which
                    // replaces the integer 1 assigned above.
                    FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);
                    // The stored GUID is keyed by signal text + "--" + direction + "HW", so the
                    // same signal used in both directions gets two distinct ids.
                    _signalObjOid = StoreGuid(signalNode, signalText + "--" + _signalDirection.ToString() + "HW", false);

                    _transformerType = 1;
                    // The order number comes from the channel-to-symbol mapping for this GUID, and
                    // is 0 when the GUID is not mapped.
                    int orderNumber = GetChannelToSymbolIdMapping().ContainsKey(_signalObjOid) ? GetChannelToSymbolIdMapping()[_signalObjOid] : 0;
                    IChannelType tempAnalog = new Channel(_signalObjOid, _name, _description, this,
                       _displayOrder, type, _transformerType, _type, _dataType, _unitType, _allowedDataTypes, _signalDirection, _signalQuantity, signalText, false, orderNumber);
                    if (type == 1)
                    {
                        hwBlock.AddInputChannel(tempAnalog);
                    }
                    else
                    {
                        hwBlock.AddOutputChannel(tempAnalog);
                    }
                    #endregion
                }

                // Unmatched signals become logic channels, except for an IED named "REF" with
                // connectivity pack version "1.0" or "1.1", where the signal gets no channel at
                // all.
                if (!found && !(string.Compare(iedName, "REF", StringComparison.InvariantCultureIgnoreCase) == 0 && (
                                string.Compare(_connpackVersion, "1.1", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                string.Compare(_connpackVersion, "1.0", StringComparison.InvariantCultureIgnoreCase) == 0)))
                {
                    #region Add logic channel

                    _name = signalNode.Attributes["Name"].Value;
                    if (detailedSignalNameMappings.ContainsKey(signalNode.InnerText) && !string.IsNullOrEmpty(detailedSignalNameMappings[signalNode.InnerText]))
                    {
                        _name = detailedSignalNameMappings[signalNode.InnerText];
                    }

                    _description = signalNode.InnerText;
                    if (detailedSignalDescMappings.ContainsKey(signalNode.InnerText) && !string.IsNullOrEmpty(detailedSignalDescMappings[signalNode.InnerText]))
                    {
                        _description = detailedSignalDescMappings[signalNode.InnerText];
                    }

                    // The empty-string guard lets the apostrophe check below run without a null
                    // description.
                    if (_description == null)
                    {
                        _description = string.Empty;
                    }

                    signalText = signalNode.InnerText;
                    _dataType = 1; //Integer
                    signalTypeCounter++;
                    _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                    _formatCaption = _description;
                    _unitType = 1;
                    _visibility = 1;
                    _type = type;
                    // Default is read without a null check here too, so a missing attribute
                    // throws.
                    _defaultValue = signalNode.Attributes["Default"].Value;
                    _isConnectionMandatory = false;

                    if (_type == 0)
                    {
                        _signalDirection = Direction.OUTGOING;
                    }
                    else
                    {
                        _signalDirection = Direction.INCOMING;
                    }

                    FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);
                    _signalObjOid = StoreGuid(signalNode, signalText + "--" + _signalDirection.ToString() + "HW", false);

                    _transformerType = 1;
                    int orderNumber = GetChannelToSymbolIdMapping().ContainsKey(_signalObjOid) ? GetChannelToSymbolIdMapping()[_signalObjOid] : 0;
                    // Apostrophes are stripped from the name and description only in this branch;
                    // for example, "Trip 'A'" becomes "Trip A".
                    if (_name.Contains("'"))
                        _name = _name.Replace("'", string.Empty);
                    if (_description.Contains("'"))
                        _description = _description.Replace("'", string.Empty);

                    IChannelType tempAnalog = new Channel(_signalObjOid, _name, _description, this,
                       _displayOrder, type, _transformerType, _type, _dataType, _unitType, _allowedDataTypes, _signalDirection, _signalQuantity, signalText, false, orderNumber);


                    if (type == 1)
                    {
                        hwBlock.AddInputChannel(tempAnalog);
                    }
                    else
                    {
                        hwBlock.AddOutputChannel(tempAnalog);
                    }
                    #endregion
                }
            }
            else
            {
                #region Add Signal as logic channel
                //there is no LN node
                _name = signalNode.Attributes["Name"].Value;
                // An exclamation mark in the pin name is spelled out, so "!BLOCK" becomes
                // "NOTBLOCK".
                if (_name.Contains("!"))
                {
                    _name = _name.Replace("!", "NOT");
                }

                // Unlike the LN branches, the mapped name and description replace the defaults
                // even when the mapped value is empty.
                if (detailedSignalNameMappings.ContainsKey(signalNode.InnerText))
                {
                    _name = detailedSignalNameMappings[signalNode.InnerText];
                }

                // Signals without text are described by name and pin, for example "AND.3". The pin
                // then also serves as the signal text used in the GUID key.
                if (string.IsNullOrEmpty(signalNode.InnerText))
                {

                    _description = signalNode.Attributes["Name"].Value + "." + signalNode.Attributes["Pin"].Value;

                }
                else
                {
                    _description = signalNode.InnerText;
                }

                if (detailedSignalDescMappings.ContainsKey(signalNode.InnerText))
                {
                    _description = detailedSignalDescMappings[signalNode.InnerText];
                }

                if (string.IsNullOrEmpty(signalNode.InnerText))
                {
                    signalText = signalNode.Attributes["Pin"].Value;
                }
                else
                {
                    signalText = signalNode.InnerText;
                }

                _dataType = 1; //Integer
                signalTypeCounter++;
                _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                _formatCaption = "Logic Channel";
                _unitType = 1;
                _visibility = 1;
                _type = type;
                // A missing Default attribute defaults to "1" in this branch only.
                if (signalNode.Attributes["Default"] != null)
                {
                    _defaultValue = signalNode.Attributes["Default"].Value;
                }
                else
                {
                    _defaultValue = "1";
                }

                // The GUID key uses the same direction rule as the assignment that follows, so it
                // matches the direction the channel is created with.
                _signalObjOid = StoreGuid(signalNode, signalText + "--" + (_type == 0 ? Direction.OUTGOING : Direction.INCOMING).ToString() + "HW", false);

                if (_type == 0)
                {
                    _signalDirection = Direction.OUTGOING;
                }
                else
                {
                    _signalDirection = Direction.INCOMING;
                }

                FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);

                _transformerType = 1;
                int orderNumber = GetChannelToSymbolIdMapping().ContainsKey(_signalObjOid) ? GetChannelToSymbolIdMapping()[_signalObjOid] : 0;
                IChannelType tempAnalog = new Channel(_signalObjOid, _name, _description, this,
                   _displayOrder, type, _transformerType, _type, _dataType, _unitType, _allowedDataTypes, _signalDirection, _signalQuantity, signalText, false, orderNumber);

                if (type == 1)
                {
                    hwBlock.AddInputChannel(tempAnalog);
                }
                else
                {
                    hwBlock.AddOutputChannel(tempAnalog);
                }
                #endregion
            }
        }

        #endregion

        #region GetVariableTypes

        /// <summary>
        /// A new empty table is returned on every call; no variable types are produced.
        /// </summary>
        private Hashtable GetVariableTypes()
        {
            //since we do not need channels in signal engineering, we dont need variables so far
            Hashtable varTypeList = new Hashtable();

            return varTypeList;
        }

        #endregion

        #region GetIEDTypeDescriptor
        /// <summary>
        /// Get the Ied Type Descriptor for the IED NSO from the device type definitions.
        /// </summary>
        /// <returns>IED Type description</returns>
        private IIEDType GetIEDTypeDescriptor(IPCMNavigatorStructureObject nso)
        {
            // The IED type id is looked up in DeviceTypes.xml, found directly in _typeDefPath,
            // while the bitmap path is built from that folder's parent. The EnumNode whose Value
            // matches the NSO's object type name case-insensitively supplies the id and the _type
            // index. The loop does not break, so the last match wins.
            IIEDType iedTypeDesc;
            XmlNodeList typeEnumList;

            string bitMapFileName = string.Empty;
            string objectType = string.Empty;
            // The id starts as a random GUID, so an unmatched type still gets an IEDType, just
            // with an id that changes on every call.
            Guid objectTypeId = Guid.NewGuid();
            bool guidFetched = false;

            if (string.IsNullOrEmpty(_typeDefPath))
                GetLocation(nso);

            // Without an IEDType property, objectType stays empty and the bitmap path ends in just
            // ".bmp".
            if (nso.Dso.HasProperty("IEDType"))
                objectType = nso.Dso.GetPropertyValue("IEDType").ToString();

            bitMapFileName = Path.Combine(Directory.GetParent(_typeDefPath).FullName, objectType + ".bmp");

            //Type Definition XML file named DeviceTypes
            string typeDefinitionFile = Path.Combine(_typeDefPath, @"DeviceTypes.xml");

            //Type Enum List to retrieve Type Id
            typeEnumList = XMLHandler.GetXPathNodes(typeDefinitionFile, "/EnumDefinition/EnumNode");
            foreach (XmlNode enumNode in typeEnumList)
            {
                if (string.Compare(enumNode.Attributes["Value"].Value, nso.PCMObjectType.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    //found the node
                    objectTypeId = new Guid(enumNode.Attributes["TypeId"].Value);
                    // Index is parsed with the invariant culture. When nothing matches, _type
                    // keeps the value it held before this call.
                    _type = Convert.ToInt32(enumNode.Attributes["Index"].Value, CultureInfo.InvariantCulture);
                    guidFetched = true;
                }
            }

            if (!guidFetched)
            {
                new PCMToolMessage("Could not find type id for " + nso.PCMObjectType.Name + ".", Category.EVENTLOG);
                new PCMToolMessage("Created random Guid: " + objectTypeId.ToString(), Category.EVENTLOG);
            }

            _description = nso.PCMObjectType.Description;
            _name = nso.PCMObjectType.Name;

            // Name and description come from the NSO's object type. Both are stored in the shared
            // _name and _description fields before the IEDType is built from them.
            iedTypeDesc = new IEDType(objectTypeId, _type, _name, _description, this,
                          bitMapFileName, "", false);
            // _executionOrderCapability is set to 4 as a side effect of building the IED
            // descriptor.
            _executionOrderCapability = 4;

            return iedTypeDesc;
        }
        #endregion

        #region GetDisplayTypes()
        /// <summary>
        /// Get the Display types
        /// </summary>
        /// <returns>Dictionary of Display Types</returns>
        private Hashtable GetDisplayTypes()
        {
            // A new empty table is returned on every call; no display types are produced.
            Hashtable tempDispTypeList = new Hashtable();

            return tempDispTypeList;
        }
        #endregion
    }
}
