/*
 * Builds function block type descriptions for the system functions of the device object held in
 * iedNso and gives each of them boolean signals. AddSystemFunctions walks sysFunctionsDic and
 * sorts each entry by the third underscore-separated part of its logical name. A Monitoring entry
 * only records an ID pair on the device object. A Settings entry is skipped. Any other entry with
 * at least three parts becomes a FunctionBlockType or a FunctionBlockType_v2, chosen by
 * _IFunctionBlockType_v2. CreateSystemFunctionSignal fills that block with signals, and the block
 * is stored in funcBlocks keyed by its type object ID. Most intermediate values pass through
 * instance fields set just before they are read, so the order of steps matters. After the loop,
 * AddBIOMenuItem copies selected blocks into extra entries, and GetNameSpaceMngr builds an
 * XmlNamespaceManager from a document's root namespaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System.Resources;
using System.Reflection;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System.Text;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using System.Xml;
using System.Xml.XPath;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
   public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
          #region Creation of System Functions, signals.

            /// <summary>
            /// Inputs: sysFunctionsDic maps a function OID to its IEC type name, which is the key
            /// for sysFuncIntTypeNameDic (logical name) and sysFbRevisionDic (version);
            /// sysSignalsDic maps the OID to its signal XML nodes. counter is passed to each new
            /// block and advanced only when a block is kept. protocolSignals loses names claimed by
            /// signals, and gets them back when their block is dropped. Every path returns true;
            /// failures are only reported through PCMToolMessage.
            /// </summary>
            private bool AddSystemFunctions(ref Hashtable funcBlocks, ref int counter, ResourceManager resManager, ref List<string> protocolSignals, Dictionary<Guid, string> sysFunctionsDic, Dictionary<string, string> sysFuncIntTypeNameDic, Dictionary<Guid, List<XmlNode>> sysSignalsDic, Dictionary<string, string> sysFbRevisionDic)
            {
                string[] arrTypeName = null;
                string[] arrStructPath = null;

                string IECTypename = string.Empty;

                // Logical names are split on '_'; for example "A_B_Monitoring" gives
                // ["A","B","Monitoring"], and the third element decides which branch below handles
                // the function.
                char[] charSeparators = new char[] { '_' };
                char[] carSeparators = new char[] { '\\' };
                string structRoot = string.Empty;

                string orderCode = string.Empty;
                // This flag only gates the serial-port renaming near the end of the loop; it is
                // cleared when the order code has 'A' at index 1 and 'N' at index 8.
                bool isOther_gridVisibility = true;
                if (iedNso.Dso.HasProperty("OrderCode"))
                {
                    orderCode = iedNso.Dso.GetPropertyValue("OrderCode").ToString();
                    // Only the empty string is excluded here, so the indexes 1 and 8 are read on
                    // any non-empty order code.
                    if (orderCode != string.Empty && orderCode[1] == 'A' && orderCode[8] == 'N')
                        isOther_gridVisibility = false;
                }
                List<XmlNode> funcSignals = new List<XmlNode>();

                string coreFunctionTypeName = string.Empty;

                // NameGuidPairs is read once before the loop and is later split as ':'-separated
                // entries of the form "name,value".
                string guidPairsString = string.Empty;
                if (iedNso.Dso.HasProperty("NameGuidPairs") &&
                    iedNso.Dso.GetPropertyValue("NameGuidPairs") != null)
                    guidPairsString = iedNso.Dso.GetPropertyValue("NameGuidPairs").ToString();

                // Holds the cleaned IEC type names of blocks already put in funcBlocks, so that a
                // second function with the same name is dropped even when its OID differs.
                List<string> funcNamesAdded = new List<string>();
                // Filled by CreateSystemFunctionSignal with the protocol signal names it removed
                // for the current function, so they can be handed back if that function's block is
                // not kept.
                List<string> removedNames = new List<string>();//  this variable is used for excluding the signal name into the Protocol Signals

                // Set true only when the block is registered as a hardware module type; such a
                // block is then hidden.
                bool isFunctionsEmpty = false;
                XmlTextReader xmlReader = null;
                // Context for parsing a signal container's inner XML as an element fragment when
                // checking for parameters.
                XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);

                string structName = string.Empty;

                try
                {
                    foreach (KeyValuePair<Guid, string> kp in sysFunctionsDic)
                    {
                        // Cleared for each function so that names removed for an earlier function
                        // are not returned to protocolSignals a second time.
                        removedNames.Clear();
                        _fbVersion = "A";
                        IECTypename = kp.Value;
                        // A type name missing from sysFuncIntTypeNameDic or sysFbRevisionDic
                        // throws here; the outer catch then ends the whole loop, and later
                        // functions are not added.
                        string logicalName = sysFuncIntTypeNameDic[kp.Value];
                        arrTypeName = logicalName.Split(charSeparators);
                        _fbVersion = sysFbRevisionDic[kp.Value];
                        // A function with no entry in sysSignalsDic gets an empty list, so it gets
                        // no signals and its parameter check leaves hasParams false.
                        if (sysSignalsDic.ContainsKey(kp.Key))
                        {
                            funcSignals = sysSignalsDic[kp.Key];
                        }
                        else
                        {
                            funcSignals = new List<XmlNode>();
                        }
                        // Monitoring functions build no block; they only link the function OID to
                        // a value found in NameGuidPairs under the logical name "part0.part1".
                        if (arrTypeName.Length > 2 && string.Compare(arrTypeName[2], CommonConstants.Monitoring, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            string logName = string.Empty;
                            logName = arrTypeName[0] + CommonConstants.Dot + arrTypeName[1];
                            coreFunctionTypeName = logName;
                            // _funcOID supplies the first half of the pair that is written below.
                            this._funcOID = kp.Key;

                            // The guidPairs property is created on first use so that the
                            // Get/SetPropertyValue calls below have a target.
                            if (!iedNso.Dso.HasProperty("guidPairs"))
                                iedNso.Dso.CreatePropertySpec(new PropertySpec("guidPairs", typeof(string)));

                            // The Contains test on the whole string is a cheap pre-check; the loop
                            // then finds the first entry that contains the name.
                            if (!string.IsNullOrEmpty(guidPairsString) && guidPairsString.Contains(coreFunctionTypeName))
                            {
                                string[] guidPairs = guidPairsString.Split(':');
                                for (int pairIndex = 0; pairIndex < guidPairs.Length; pairIndex++)
                                {
                                    if (guidPairs[pairIndex].Contains(coreFunctionTypeName))
                                    {
                                        // Example: entry "A.B,xyz" gives pairParts[1] = "xyz" and
                                        // newPair = "<function OID>,xyz", so the name is swapped
                                        // for the OID.
                                        string[] pairParts = guidPairs[pairIndex].Split(',');
                                        string newPair = _funcOID + "," + pairParts[1];
                                        string storedPairs = string.Empty;
                                        if (iedNso.Dso.GetPropertyValue("guidPairs") != null)
                                            storedPairs = iedNso.Dso.GetPropertyValue("guidPairs").ToString();

                                        // Stored pairs are joined with ':' like the source string,
                                        // and a pair already present is not appended again, so
                                        // repeated runs do not grow the list.
                                        if (string.IsNullOrEmpty(storedPairs))
                                            iedNso.Dso.SetPropertyValue("guidPairs", newPair);
                                        else if (!storedPairs.Contains(newPair))
                                            iedNso.Dso.SetPropertyValue("guidPairs", storedPairs + ":" + newPair);
                                        // Only the first matching entry is used, even if later
                                        // entries also contain the name.
                                        break;
                                    }
                                }
                            }
                        }
                        else if (arrTypeName.Length > 2 && string.Compare(arrTypeName[2], CommonConstants.Settings, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {

                        }
                        else if (arrTypeName.Length > 2)
                        {
                            // Reached for names with three or more parts whose third part is
                            // neither Monitoring nor Settings; names with fewer parts match no
                            // branch and are ignored.
                            this._logicType = LogicType.Undefined;
                            // Two specific second parts are only Hidden; every other system
                            // function is also flagged for Branding and Graphs.
                            if (arrTypeName[1] == CommonConstants.AIBIGGIO1 || arrTypeName[1] == CommonConstants.BOGGIO1)
                                this._pcmDataVisibility = PCMDataVisibility.Hidden;
                            else
                                this._pcmDataVisibility = PCMDataVisibility.Hidden | PCMDataVisibility.Branding | PCMDataVisibility.Graphs;

                            this._isSystemFunc = true;
                            bool hasParams = false;
                            structRoot = string.Empty;
                            string fnBlockParameterType = string.Empty;
                            string fnBlockProcessType = string.Empty;

                            // Three lookups keyed by the raw IEC type name give the display name,
                            // the ANSI parameter type and the IEC process type; each falls back to
                            // the raw name.
                            if (_nameMappings.ContainsKey(IECTypename) == true)
                                this._fnBlockName = _nameMappings[IECTypename];
                            else
                                this._fnBlockName = IECTypename;

                            fnBlockParameterType = string.Empty;
                            fnBlockProcessType = this._fnBlockName;

                            if (_nameMappings_ansi.ContainsKey(IECTypename) == true)
                                fnBlockParameterType = _nameMappings_ansi[IECTypename];
                            else
                                fnBlockParameterType = IECTypename;

                            if (_nameMappings_iec.ContainsKey(IECTypename) == true)
                                fnBlockProcessType = _nameMappings_iec[IECTypename];
                            else
                                fnBlockProcessType = IECTypename;

                            // Example: the logical name "A_B_C__" splits to ["A","B","C","",""],
                            // which joins back to "A_B_C__"; that ends with "_" and contains "__",
                            // so the block is hidden.
                            if (string.Join(CommonConstants.Underscore, arrTypeName).EndsWith("_") && string.Join(CommonConstants.Underscore, arrTypeName).Contains("__"))
                                this._pcmDataVisibility = PCMDataVisibility.Hidden;

                            // The third part is compared against Tests without regard to case; a
                            // match hides the block.
                            if (string.Compare(arrTypeName[2], CommonConstants.Tests, StringComparison.InvariantCultureIgnoreCase) == 0)
                                this._pcmDataVisibility = PCMDataVisibility.Hidden;

                            // The category defaults to the third part. A mapped category is tried
                            // as a resource key, then as a lowercase resource key, and finally
                            // used as plain text.
                            this._fnBlockCategory = arrTypeName[2];
                            if (_namesToCategories.ContainsKey(IECTypename) && !string.IsNullOrEmpty(_namesToCategories[IECTypename]))
                            {
                                if (!string.IsNullOrEmpty(resManager.GetString(_namesToCategories[IECTypename])))
                                    this._fnBlockCategory = resManager.GetString(_namesToCategories[IECTypename]);
                                else if (!string.IsNullOrEmpty(resManager.GetString(_namesToCategories[IECTypename].ToLowerInvariant())))
                                    this._fnBlockCategory = resManager.GetString(_namesToCategories[IECTypename].ToLowerInvariant());
                                else
                                    this._fnBlockCategory = _namesToCategories[IECTypename];
                            }

                            // The structure root comes from _namesToStructures. If it is absent or
                            // empty, the category is used, or "Other" when the category is empty
                            // too.
                            if (_namesToStructures.ContainsKey(IECTypename))
                                structRoot = _namesToStructures[IECTypename];

                            string logName = string.Empty;
                            logName = arrTypeName[0] + CommonConstants.Dot + arrTypeName[1];

                            this._fnBlockDescription = string.Empty;
                            if (_descMappings.ContainsKey(IECTypename) == true)
                                this._fnBlockDescription = _descMappings[IECTypename];
                            // A missing or empty description falls back to the dotted logical
                            // name, for example "A.B".
                            if (string.IsNullOrEmpty(this._fnBlockDescription))
                            {

                                this._fnBlockDescription = logName;
                            }

                            coreFunctionTypeName = logName;
                            this._funcOID = kp.Key;
                            // With one instance, the instance list below takes the single-instance
                            // branch and asks GetFbInstNo for the number encoded in the logical
                            // name.
                            this._maxNoInstances = 1;

                            carSeparators = new char[] { '\\' };

                            if (string.IsNullOrEmpty(structRoot))
                            {
                                if (!string.IsNullOrEmpty(_fnBlockCategory))
                                {
                                    structRoot = _fnBlockCategory;
                                }
                                else
                                {
                                    structRoot = "Other";
                                }
                            }
                            if (string.IsNullOrEmpty(structRoot))
                            {
                                if (!string.IsNullOrEmpty(_fnBlockCategory))
                                {
                                    structRoot = _fnBlockCategory;
                                }
                                else
                                {
                                    structRoot = "Other";
                                }
                            }


                            // The last backslash segment, localised when a resource of that name
                            // exists, is compared with the block name. Example: "X\\Y\\Name" with
                            // block "Name" becomes "X\\Y", so the block does not sit in a folder
                            // of its own name. A one-segment path is kept, because its parent part
                            // is empty.
                            arrStructPath = structRoot.Split(carSeparators);
                            if (arrStructPath.Length > 0)
                                structName = arrStructPath[arrStructPath.Length - 1];

                            if (resManager.GetString(structName) != null)
                                structName = resManager.GetString(structName);

                            if (arrStructPath.Length > 0 && string.Compare(structName, _fnBlockName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                if (!string.IsNullOrEmpty(String.Join("\\", arrStructPath, 0, arrStructPath.Length - 1)))
                                {
                                    // Remove last part of the structure path
                                    structRoot = String.Join("\\", arrStructPath, 0, arrStructPath.Length - 1);
                                }

                            }

                            // The final path is passed through GetNumberedStructurePath together
                            // with the block name before the block is created.
                            structRoot = GetNumberedStructurePath(structRoot, _fnBlockName);

                            FunctionBlockType func = null;
                            FunctionBlockType_v2 func_v2 = null;
                            // Exactly one of func and func_v2 is created. Every later step
                            // branches on the same flag to pick the non-null one; the v2 type also
                            // receives the ANSI and IEC names.
                            if (_IFunctionBlockType_v2)
                            {
                                func_v2 = new FunctionBlockType_v2(_funcOID, _fnBlockName, _fnBlockDescription, this, _fnBlockCategory,
                                 _maxNoInstances, counter, _fbVersion, _isSystemFunc, _logicType, structRoot, _pcmDataVisibility, logName, false,
                                 fnBlockParameterType,  //PSC_Motor
                                 fnBlockProcessType);  //CB202_Spring_Charging_Motor
                            }
                            else
                            {
                                func = new FunctionBlockType(_funcOID, _fnBlockName, _fnBlockDescription, this, _fnBlockCategory,
                                  _maxNoInstances, counter, _fbVersion, _isSystemFunc, _logicType, structRoot, _pcmDataVisibility,logName, false);
                            }

                            // Every system function gets an event-driven creation rule with a 3.0
                            // cycle time, or 2.5 when IsACTAvailable reports true for the device.
                            _timeDriven = false;
                            _cycleTime = 3.0; // Default value for other IEDs
                            if (ConPackUtilities.ConPackUtilities.IsACTAvailable(iedNso))
                            {
                                _cycleTime = 2.5; // Default value for REx640		
                            }

                            // With more than one instance the numbers run from 0 to max-1; with
                            // exactly one, the single number comes from the logical name; with
                            // zero, the list stays empty.
                            List<int> instances = new List<int>();
                            if (_maxNoInstances > 1)
                            {
                                for (int i = 0; i < _maxNoInstances; i++)
                                {
                                    instances.Add(i);
                                }
                            }
                            else if (_maxNoInstances > 0)
                            {
                                instances.Add(ConPackUtilities.ConPackUtilities.GetFbInstNo(logName));
                            }

                            // The execution order is kept as the string "2" and converted to the
                            // integer 2 for the instance entry.
                            _executionOrders = "2";
                            CreationRule creationRule = new CreationRule(_cycleTime, _timeDriven, _maxNoInstances);
                            creationRule.AddPidFNInstance(instances, Convert.ToInt32(_executionOrders), false);
                            if (_IFunctionBlockType_v2)
                            {
                                func_v2.AddCreationRule(creationRule);
                            }
                            else
                            {
                                func.AddCreationRule(creationRule);
                            }


                            // The counter is reset per function, so the display order of each
                            // block's signals starts at 1.
                            signalTypeCounter = 0;

                            if (_IFunctionBlockType_v2)
                            {
                                // XML comment nodes in the signal list are skipped; every other
                                // node is turned into a boolean signal and attached to the block.
                                foreach (XmlNode node in funcSignals)
                                {
                                    if (node.NodeType != XmlNodeType.Comment)
                                               CreateSystemFunctionSignal(ref func_v2, resManager, node, detailedSignalDescMappings, ref protocolSignals, ref removedNames);
                                }
                            }
                            else
                            {
                                foreach (XmlNode node in funcSignals)
                                {
                                    if (node.NodeType != XmlNodeType.Comment)
                                                   CreateSystemFunctionSignal(ref func, resManager, node, detailedSignalDescMappings, ref protocolSignals, ref removedNames);
                                }
                            }

                            isFunctionsEmpty = false;
                            try
                            {
                                // Spaces, parentheses, commas and slashes are stripped, so "Foo
                                // (A/B)" becomes "FooAB". Only this cleaned name is used for the
                                // duplicate check. The block itself was already built from the raw
                                // name.
                                if (IECTypename.Contains(" "))
                                {
                                    IECTypename = IECTypename.Replace(" ", string.Empty);
                                }
                                if (IECTypename.Contains("("))
                                {
                                    IECTypename = IECTypename.Replace("(", string.Empty);
                                }
                                if (IECTypename.Contains(")"))
                                {
                                    IECTypename = IECTypename.Replace(")", string.Empty);
                                }
                                if (IECTypename.Contains(","))
                                {
                                    IECTypename = IECTypename.Replace(",", string.Empty);
                                }
                                if (IECTypename.Contains("/"))
                                {
                                    IECTypename = IECTypename.Replace("/", string.Empty);
                                }
                                // The hardware module type list is loaded through
                                // GetHwModuleTypeEnums when the field is null. An index above -1
                                // means the function OID is a hardware module type.
                                if(_hwModuleTypeEnums == null)
                                {
                                    _fnBlockType = GetHwModuleTypeEnums().GetIndex(_funcOID);
                                }
                                else
                                {
                                    _fnBlockType = _hwModuleTypeEnums.GetIndex(_funcOID);

                                }
                                if (_fnBlockType > -1)
                                {

                                    if (_IFunctionBlockType_v2)
                                    {
                                        // A hardware block is registered once per OID, unless its
                                        // internal type name is in _invalidHWList.
                                        // lnHWModuleMapping keeps the first OID seen for each
                                        // internal type name.
                                        if (!_hwModuleFunctionTypes.ContainsKey(func_v2.TypeObjectId.ToString()) && !_invalidHWList.Contains(func_v2.InternalTypeName))
                                        {
                                            _hwModuleFunctionTypes.Add(func_v2.TypeObjectId.ToString(), func_v2);
                                            isFunctionsEmpty = true;// Ignore function which doesn't have signal and should not be removed from new project
                                            if (!lnHWModuleMapping.ContainsKey(func_v2.InternalTypeName))
                                            {
                                                lnHWModuleMapping.Add(func_v2.InternalTypeName,
                                                                      func_v2.TypeObjectId);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!_hwModuleFunctionTypes.ContainsKey(func.TypeObjectId.ToString()) && !_invalidHWList.Contains(func.InternalTypeName))
                                        {
                                            _hwModuleFunctionTypes.Add(func.TypeObjectId.ToString(), func);
                                            isFunctionsEmpty = true;// Ignore function which doesn't have signal and should not be removed from new project
                                            if (!lnHWModuleMapping.ContainsKey(func.InternalTypeName))
                                            {
                                                lnHWModuleMapping.Add(func.InternalTypeName,
                                                                      func.TypeObjectId);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure in the hardware lookup is only logged; the block still
                                // goes on to the parameter check and to funcBlocks.
                                new PCMToolMessage("Getting HW block type failed. " +
                                    e.Message, Utility.Logging.Category.Error);
                            }

                            try
                            {
                                // The parent of the first signal node is parsed as an element
                                // fragment. Scanning stops at the closing Parameters element. The
                                // first commonSA:Access start element whose text lacks "Hmi" marks
                                // the function as having parameters.
                                if (funcSignals.Count > 0)
                                {
                                    xmlReader = new
                                    System.Xml.XmlTextReader(funcSignals[0].ParentNode.InnerXml, XmlNodeType.Element, context);

                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.LocalName.Equals("Parameters"))
                                        {
                                            //Early Exit as no Access element found so no need to continue procesing
                                            break;
                                        }
                                        if (xmlReader.Prefix.Equals("commonSA") && xmlReader.LocalName.Equals("Access")
                                            && xmlReader.NodeType != XmlNodeType.EndElement
                                            )
                                        {
                                            // This Read moves from the Access start tag to its
                                            // text node, whose Value is then tested.
                                            xmlReader.Read();
                                            if (!xmlReader.Value.Contains("Hmi"))
                                            {
                                                hasParams = true;
                                                break;
                                            }
                                        }
                                    }
                                    xmlReader = null;
                                }
                            }
                            catch (Exception exp)
                            {
                                new PCMToolMessage("Couldn't determine if function "
                                    + this._fnBlockName + " had parameters." + exp.Message, Utility.Logging.Category.Error);
                            }

                            // Visibility overrides apply in order: Branding when there are no
                            // parameters, then Hidden for hardware blocks, then Graphs for the
                            // serial-port block, each overwriting the one before.
                            if (_IFunctionBlockType_v2)
                            {
                                if (!hasParams)
                                {
                                    func_v2.Visibility = PCMDataVisibility.Branding;

                                }
                               
                                if (isFunctionsEmpty)
                                {
                                    func_v2.Visibility = PCMDataVisibility.Hidden;

                                }
                                // That one internal type under a STD_Configuration path is shown
                                // as graphs when isOther_gridVisibility holds. It is renamed from
                                // the SERIAL_PORTS resource, or "Serial Ports" when no resource
                                // exists.
                                if (isOther_gridVisibility && func_v2.InternalTypeName == "LD0.XGGIO90" && func_v2.StructurePath.StartsWith("STD_Configuration"))
                                {
                                    func_v2.Visibility = PCMDataVisibility.Graphs;
                                    func_v2.Name = resManager.GetString("SERIAL_PORTS") ?? "Serial Ports";
                                }
                                // A block is kept only if both its OID and its cleaned name are
                                // new. A name seen before drops the block silently, while a
                                // repeated OID also logs an error. Either way the protocol signal
                                // names it claimed go back to protocolSignals.
                                if (!funcBlocks.ContainsKey(func_v2.TypeObjectId.ToString()))
                                {
                                    if (!funcNamesAdded.Contains(IECTypename))
                                    {
                                        funcBlocks.Add(func_v2.TypeObjectId.ToString(), func_v2);
                                        funcNamesAdded.Add(IECTypename);
                                        // counter advances only for kept blocks, so kept blocks
                                        // receive consecutive counter values at construction.
                                        counter += 1;
                                    }
                                    else
                                    {
                                        if (removedNames.Count > 0)
                                            protocolSignals.AddRange(removedNames);
                                    }
                                }
                                else
                                {
                                    protocolSignals.AddRange(removedNames);
                                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Two functions had the same name: " + func_v2.Name, Utility.Logging.Category.Error);
                                }
                            }
                            else
                            {
                                if (!hasParams)
                                {
                                    func.Visibility = PCMDataVisibility.Branding;
                                }
                              

                                if (isFunctionsEmpty)
                                {
                                    func.Visibility = PCMDataVisibility.Hidden;
                                }
                                if (isOther_gridVisibility && func.InternalTypeName == "LD0.XGGIO90" && func.StructurePath.StartsWith("STD_Configuration"))
                                {
                                    func.Visibility = PCMDataVisibility.Graphs;
                                    func.Name = resManager.GetString("SERIAL_PORTS") ?? "Serial Ports";
                                }


                                // Same keep rules as the v2 branch: the OID key is checked first,
                                // then the cleaned IEC type name.
                                if (!funcBlocks.ContainsKey(func.TypeObjectId.ToString()))
                                {// System could have two different function with the same name
                                    if (!funcNamesAdded.Contains(IECTypename))
                                    {
                                        funcBlocks.Add(func.TypeObjectId.ToString(), func);
                                        funcNamesAdded.Add(IECTypename);
                                        counter += 1;
                                    }
                                    else
                                    {
                                        if (removedNames.Count > 0)
                                            protocolSignals.AddRange(removedNames);
                                    }
                                }
                                else
                                {
                                    protocolSignals.AddRange(removedNames);
                                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Two functions had the same name: " + func.Name, Utility.Logging.Category.Error);
                                }
                            }
                        }
                    }

                    // Each pair of keys names a source block and the ID derived from it by
                    // replacing the last character with 'b', as AddBIOMenuItem does. The extra
                    // entry is added only when the source exists and the derived key is still
                    // free. Only the third call passes true.
                    if (!funcBlocks.ContainsKey("fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b") &&
                        funcBlocks.ContainsKey("fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a"))
                    {
                        AddBIOMenuItem((FunctionBlockType_v2)funcBlocks["fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a"], false, ref funcBlocks, resManager);
                    }
                    if (!funcBlocks.ContainsKey("c7ee2203-c65b-48e1-af21-051aa98faa5b") &&
                        funcBlocks.ContainsKey("c7ee2203-c65b-48e1-af21-051aa98faa5c"))
                    {
                        AddBIOMenuItem((FunctionBlockType_v2)funcBlocks["c7ee2203-c65b-48e1-af21-051aa98faa5c"], false, ref funcBlocks, resManager);
                    }
                    if (!funcBlocks.ContainsKey("d5463fda-20ce-41b2-8709-d64ef1dcff2b") &&
                        funcBlocks.ContainsKey("d5463fda-20ce-41b2-8709-d64ef1dcff26"))
                    {
                        AddBIOMenuItem((FunctionBlockType_v2)funcBlocks["d5463fda-20ce-41b2-8709-d64ef1dcff26"], true, ref funcBlocks, resManager);
                    }
                }
                catch
                {
                    // Any exception escaping the loop ends processing; the blocks already in
                    // funcBlocks stay there, and the method still returns true.
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Add SystemFunctions Errors", Utility.Logging.Category.Error);
                }

                return true;
            }

            /// <summary>
            /// Builds one boolean input signal for a FunctionBlockType from a signal node's name
            /// attribute. The description comes from signalDescMappings when it is non-empty, and
            /// the display name from detailedSignalNameMappings; both fall back to the raw name.
            /// The shared signal fields are overwritten on each call, so the caller's counter reset
            /// and loop order decide the display order.
            /// </summary>
            private void CreateSystemFunctionSignal(ref FunctionBlockType func, ResourceManager resManager, XmlNode signalNode, Dictionary<string, string> signalDescMappings, ref List<string> protocolSignals, ref List<string> removedProtocolSignals)
            {
                string systemSignalName = string.Empty;

                // A node without a name attribute throws here; the exception reaches the caller's
                // outer catch.
                systemSignalName = signalNode.Attributes["name"].Value;
                if (signalDescMappings.ContainsKey(systemSignalName) && !string.IsNullOrEmpty(signalDescMappings[systemSignalName]))
                    _description = signalDescMappings[systemSignalName];
                else
                    _description = systemSignalName;
                if (detailedSignalNameMappings.ContainsKey(systemSignalName))
                    _name = detailedSignalNameMappings[systemSignalName];
                else
                    _name = systemSignalName;

                // All system signals share the same shape: boolean, input direction, default "1",
                // not mandatory, and no quantity.
                _dataType = (int)CDSDataType.Boolean;//bool

                signalTypeCounter++;
                // Display order is 1, 2, 3 and so on, in the order of the nodes in the function's
                // signal list.
                _displayOrder = signalTypeCounter;
                _formatCaption = "System signal";
                _unitType = 0x01;
                _visibility = 0x01;

                _type = 0x01;

                _defaultValue = "1";
                _isConnectionMandatory = false;
                _allowedDataTypes = new int[1] { (int)CDSDataType.Boolean };
                _signalQuantity = Quantity.NoQuantity;
                _signalPcmDataVisibility = PCMDataVisibility.ManualCreatable;
                _signalDirection = Direction.input_direction;

                // The GUID key joins the internal type name, the signal name, DoubleDash and the
                // direction, for example "A.B" + "Sig" + DoubleDash + "input_direction", so the
                // same signal on the same type maps to the same key.
                _signalObjOid = StoreGuid(signalNode, ((FunctionBlockType)func).InternalTypeName + systemSignalName + CommonConstants.DoubleDash + _signalDirection.ToString(), false);

                // Apostrophes are removed from the display name and the description after the GUID
                // key is built, so the key still uses the raw signal name.
                if (_name.Contains("'"))
                    _name = _name.Replace("'", string.Empty);
                if (_description.Contains("'"))
                    _description = _description.Replace("'", string.Empty);
                // Removing SF for which UI doesn't exist for protocol signal
                if (protocolSignals.Contains(systemSignalName))
                {

                    // A signal that is also a protocol signal is taken out of protocolSignals and
                    // recorded, so AddSystemFunctions can return it if this function's block is
                    // dropped.
                    protocolSignals.Remove(systemSignalName);
                    removedProtocolSignals.Add(systemSignalName);

                }
                else if ((_signalPcmDataVisibility & PCMDataVisibility.Branding) != 0)
                {
                    // The subtraction clears the Branding bit only because the test above found it
                    // set.
                    _signalPcmDataVisibility -= (int)PCMDataVisibility.Branding;
                }
                ISignalType signal = new DRAVEVIO.PCM.COUGAR.CDSDispatcher.Signal(_signalObjOid, _name, _description, _dataType, _displayOrder,_formatCaption, _type,  _unitType, _visibility, this, _defaultValue,
                    _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, systemSignalName, false);
                ((FunctionBlockType)func).AddSignal(signal);
            }
            /// <summary>
            /// The v2 variant differs from the v1 one in three ways. A description is accepted when
            /// it is non-null, even if empty. A missing description or name is logged as an error.
            /// When _ISignalType_v3 holds, it builds a Signal_v3 that also carries whatever
            /// _udnNameRef and _gridVisibility currently hold on the instance.
            /// </summary>
            private void CreateSystemFunctionSignal(ref FunctionBlockType_v2 func_v2, ResourceManager resManager, XmlNode signalNode, Dictionary<string, string> signalDescMappings, 
                            ref List<string> protocolSignals, ref List<string> removedProtocolSignals)
            {
                string systemSignalName = string.Empty;

                systemSignalName = signalNode.Attributes["name"].Value;
                if (signalDescMappings.ContainsKey(systemSignalName) && signalDescMappings[systemSignalName] != null)
                     _description = signalDescMappings[systemSignalName];
                else
                {
                    // Each fallback to the raw signal name is logged, so gaps in the description
                    // and name mappings show up as errors.
                    new PCMToolMessage(systemSignalName + " --> Missing desc", Utility.Logging.Category.Error);
                    _description = systemSignalName;
                }
                if (detailedSignalNameMappings.ContainsKey(systemSignalName) && !string.IsNullOrEmpty(detailedSignalNameMappings[systemSignalName]))
                {
                    _name = detailedSignalNameMappings[systemSignalName];
                }
                else
                {
                    new PCMToolMessage(systemSignalName + " --> Missing name", Utility.Logging.Category.Error);
                    _name = systemSignalName;
                }
                _dataType = (int)CDSDataType.Boolean;//bool

                signalTypeCounter++;
                _displayOrder = signalTypeCounter;
                _formatCaption = "System signal";
                _unitType = 0x01;
                _visibility = 0x01;

                _type = 0x01;

                _defaultValue = "1";
                _isConnectionMandatory = false;
                _allowedDataTypes = new int[1] { (int)CDSDataType.Boolean };
                _signalQuantity = Quantity.NoQuantity;
                _signalPcmDataVisibility = PCMDataVisibility.ManualCreatable;
                _signalDirection = Direction.input_direction;

                // Same GUID key scheme as the v1 overload, so switching between block types keeps
                // signal IDs stable for the same internal type and signal name.
                _signalObjOid = StoreGuid(signalNode, func_v2.InternalTypeName + systemSignalName + CommonConstants.DoubleDash + _signalDirection.ToString(), false);


                if (_name.Contains("'"))
                    _name = _name.Replace("'", string.Empty);
                if (_description.Contains("'"))
                    _description = _description.Replace("'", string.Empty);
                // Removing SF for which UI doesn't exist for protocol signal
                if (protocolSignals.Contains(systemSignalName))
                {
                    // As in the v1 overload, claimed protocol signal names are moved into the
                    // caller's per-function list.
                    protocolSignals.Remove(systemSignalName);
                    removedProtocolSignals.Add(systemSignalName);
                }
                else if ((_signalPcmDataVisibility & PCMDataVisibility.Branding) != 0)
                {
                    _signalPcmDataVisibility -= (int)PCMDataVisibility.Branding;
                }
                // Both signal kinds are built from the field values set above; only the v3 kind
                // receives the two extra fields.
                if (_ISignalType_v3)
                {
                    ISignalType_v3 signal = new DRAVEVIO.PCM.COUGAR.CDSDispatcher.Signal_v3(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption,_type, _unitType, _visibility, this, _defaultValue,
                    _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, systemSignalName, false, _udnNameRef, _gridVisibility);
                    func_v2.AddSignal(signal);
                }
                else
                {
                    ISignalType signal = new DRAVEVIO.PCM.COUGAR.CDSDispatcher.Signal(_signalObjOid, _name, _description, _dataType, _displayOrder,_formatCaption, _type,  _unitType, _visibility, this, _defaultValue,
                    _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, systemSignalName, false);
                    func_v2.AddSignal(signal);
                }
            }

            /// <summary>
            /// Adds a copy of fnBlock under the binary output values folder of the monitoring
            /// structure. The copy keeps the source's name, description, version, visibility,
            /// internal type name and creation rules, but gets a new object ID. Returns false after
            /// logging if any step throws, including Add on a key already in funcBlocks.
            /// </summary>
            private bool AddBIOMenuItem(FunctionBlockType fnBlock, bool isXBGGIO110, ref Hashtable funcBlocks, ResourceManager resManager)
            {
                string structurePath = string.Empty;
                try
                {
                    // The source ID's string form has its last character replaced by 'b'; that
                    // string is passed to StoreGuid as the ID text for the new block.
                    string extraBIOFnObjID = fnBlock.TypeObjectId.ToString().Substring(0, fnBlock.TypeObjectId.ToString().Length - 1) + "b";

                    Guid funcOID = Guid.Empty;
                    // Example with internal name "P.Q123": true gives the key
                    // "ExtraQ123OutputFunction" from the part after the first dot, and false gives
                    // "ExtraX123OutputFunction" from the last three characters.
                    if (isXBGGIO110)
                        funcOID = (StoreGuid("Extra" + fnBlock.InternalTypeName.Split('.')[1] + "OutputFunction", true, extraBIOFnObjID));
                    else
                        funcOID = (StoreGuid("ExtraX" + fnBlock.InternalTypeName.Substring(fnBlock.InternalTypeName.Length - 3) + "OutputFunction", true, extraBIOFnObjID));

                    // The path is "STD_Monitoring" followed by the localised I/O status and binary
                    // output values resource strings, joined with backslashes, then numbered for
                    // the block name.
                    structurePath = "STD_Monitoring\\" + resManager.GetString("STD_I/O_status") + "\\" + resManager.GetString("STD_Binary_output_values");
                    structurePath = GetNumberedStructurePath(structurePath, fnBlock.Name);
                    FunctionBlockType func = new FunctionBlockType(funcOID, fnBlock.Name, fnBlock.Description, this,
                     resManager.GetString("STD_Binary_output_values"), fnBlock.MaxNumberOfInstances, fnBlock.Type, fnBlock.Version,
                     fnBlock.IsSystemFunction, fnBlock.LogicType, structurePath, fnBlock.Visibility, fnBlock.InternalTypeName, false);

                    // The copy receives the source's own creation rule objects, cast to
                    // CreationRule, not new rules.
                    foreach (IFBCreationRule icReationRule in fnBlock.GetCreationRules())
                    {
                        func.AddCreationRule((CreationRule)icReationRule);
                    }

                    funcBlocks.Add(func.TypeObjectId.ToString(), func);

                }
                catch (Exception exception)
                {
                    new PCMToolMessage("Creating menu item for extra BIO outputs failed." + exception.Message, Utility.Logging.Category.Error);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Same as the FunctionBlockType overload, but builds a FunctionBlockType_v2 and also
            /// copies the ANSI and IEC names. This is the overload that AddSystemFunctions calls,
            /// after casting the stored block.
            /// </summary>
            private bool AddBIOMenuItem(FunctionBlockType_v2 fnBlock_v2, bool isXBGGIO110, ref Hashtable funcBlocks, ResourceManager resManager)
            {
                string structurePath = string.Empty;
                try
                {
                    // The derived ID string matches the key AddSystemFunctions checks before
                    // calling, so each extra entry is created at most once per funcBlocks.
                    string extraBIOFnObjID = fnBlock_v2.TypeObjectId.ToString().Substring(0, fnBlock_v2.TypeObjectId.ToString().Length - 1) + "b";

                    Guid funcOID = Guid.Empty;
                    if (isXBGGIO110)
                        funcOID = (StoreGuid("Extra" + fnBlock_v2.InternalTypeName.Split('.')[1] + "OutputFunction", true, extraBIOFnObjID));
                    else
                        funcOID = (StoreGuid("ExtraX" + fnBlock_v2.InternalTypeName.Substring(fnBlock_v2.InternalTypeName.Length - 3) + "OutputFunction", true, extraBIOFnObjID));

                    structurePath = "STD_Monitoring\\" + resManager.GetString("STD_I/O_status") + "\\" + resManager.GetString("STD_Binary_output_values");
                    structurePath = GetNumberedStructurePath(structurePath, fnBlock_v2.Name);
                    FunctionBlockType_v2 func_v2 = new FunctionBlockType_v2(funcOID, fnBlock_v2.Name, fnBlock_v2.Description, this,
                                 resManager.GetString("STD_Binary_output_values"), fnBlock_v2.MaxNumberOfInstances, fnBlock_v2.Type,
                                 fnBlock_v2.Version, fnBlock_v2.IsSystemFunction, fnBlock_v2.LogicType, structurePath, fnBlock_v2.Visibility,
                                 fnBlock_v2.InternalTypeName, false, fnBlock_v2.ANSIName, fnBlock_v2.IECName);
                    foreach (IFBCreationRule icReationRule in fnBlock_v2.GetCreationRules())
                    {
                        func_v2.AddCreationRule((CreationRule)icReationRule);
                    }

                    // Add throws if the key already exists; the catch below turns that into a
                    // logged error and a false return.
                    funcBlocks.Add(func_v2.TypeObjectId.ToString(), func_v2);
                }
                catch (Exception exception)
                {
                    new PCMToolMessage("Creating menu item for extra BIO outputs failed." + exception.Message, Utility.Logging.Category.Error);
                    return false;
                }

                return true;
            }
            #endregion
            #region common members

            /// <summary>
            /// Returns null when the document or its root element is null. Otherwise it maps each
            /// namespace in scope on the root element into a new manager tied to the document's
            /// name table. A default namespace is registered under the prefix "local", so XPath
            /// queries can address its elements as "local:Name".
            /// </summary>
            private XmlNamespaceManager GetNameSpaceMngr(XmlDocument xDoc)
            {
                string nsPrefix = "local";
                string xPrefix = string.Empty;
                string nsName = string.Empty;
                string locNsPrefix = string.Empty;
                XmlNamespaceManager namespaceMngr = null;

                if (xDoc != null)
                {
                    if (xDoc.DocumentElement != null)
                    {
                        // The navigator starts on the root element, because namespace nodes can be
                        // reached only from an element.
                        XPathNavigator nav = xDoc.DocumentElement.CreateNavigator();
                        namespaceMngr = new XmlNamespaceManager(xDoc.NameTable);

                        // Namespaces whose names start with "xml" are skipped, including the
                        // built-in xml prefix that the namespace walk also returns.
                        while (nav.MoveToFirstNamespace())
                        {
                            if (!nav.Name.StartsWith("xml"))
                            {
                                if (nav.Name == "")//default namespace
                                {
                                    nsName = nsPrefix;
                                    xPrefix = nsPrefix;
                                    xPrefix = xPrefix + ":";
                                    locNsPrefix = nav.Value;
                                }
                                else
                                {
                                    nsName = nav.Name;
                                }
                                namespaceMngr.AddNamespace(nsName, nav.Value);
                            }
                            // The inner loop visits the remaining namespaces. Afterwards the
                            // navigator sits on a namespace node, where MoveToFirstNamespace
                            // returns false, so the outer loop body runs at most once.
                            while (nav.MoveToNextNamespace())
                            {
                                if (!nav.Name.StartsWith("xml"))
                                {
                                    if (nav.Name == "")//default namespace
                                    {
                                        nsName = nsPrefix;
                                        xPrefix = nsPrefix;
                                        xPrefix = xPrefix + ":";
                                        locNsPrefix = nav.Value;
                                    }
                                    else
                                    {
                                        nsName = nav.Name;
                                    }
                                    namespaceMngr.AddNamespace(nsName, nav.Value);
                                }
                            }

                        }
                    }
                }

                // The manager is returned even when the root declares no namespaces; it then holds
                // only its default entries.
                return namespaceMngr;
            }
            #endregion
        }
}
