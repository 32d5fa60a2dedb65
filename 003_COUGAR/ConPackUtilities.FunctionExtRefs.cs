/*
 * Builds configuration data for an application's function blocks. It reads function addresses from
 * an SMT XML file and assembles a filtered tACT Private element. It also collects per-block
 * worksheet, visibility, execution order, execution group and signal override data, and maps task
 * cycle times to execution groups and the function names in them. Finally it turns output-signal
 * connections into ExtRefObject source/destination pairs. FillFunctionsInfoFromApp takes a mapping
 * of the shape GetTaskFDMapping returns, so that mapping has to exist before the fill. Most
 * results go into caller-owned collections passed by ref, and the first value seen for a key is
 * kept.
 */
using DRAVEVIO.PCM.PCMInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.Utilities;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// The SCT Utilities class collections all utility functions that are necessary for the 
    /// SCT
    /// </summary>
    public partial class ConPackUtilities : IDisposable
    {
        /// <summary>
        /// Fills funcsList with FunctionName to FunctionAddr pairs from the SMT file under the
        /// structure object's Location. Only entries of the given type under the BIOAddress node
        /// whose Version matches the order code's IED version are used.
        /// </summary>
        private void SMTXmlHandling( IPCMNavigatorStructureObject nso, ref Dictionary<string, string> funcsList, string type)
        {
            string filePath = string.Empty;

            // The caller's dictionary is replaced, not cleared, so the caller gets a fresh and
            // possibly empty map even when the method returns early.
            funcsList = new Dictionary<string, string>();
            //Location of SMT file
            if (nso.Dso.HasProperty("Location"))
            {
                filePath = nso.Dso.GetPropertyValue("Location").ToString();
                filePath = Path.Combine(filePath, SMT_FILE_PATH);
            }
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities named in the
            // file.
            xDoc.XmlResolver = null;

            string xpath = "/SMTAddresses/BIOAddress";
            XmlNode searchNode = null;
            XmlNodeList searchNodes = null;
            OrderCodeVersionInfo OrderInfo = GetOrderCodeVersionInfo(nso);
            // For an IED version of 2.0 the query becomes
            // /SMTAddresses/BIOAddress[@Version='2.0'].
            xpath = xpath + "[@Version=" + "'" + OrderInfo.IED_Version + "'" + "]";
            xDoc.Load(filePath);
            // SelectSingleNode keeps only the first matching BIOAddress; later nodes with the same
            // version are ignored.
            searchNode = xDoc.SelectSingleNode(xpath);
            if (searchNode == null)
            {
                // No node for this version leaves funcsList empty.
                return;
            }
            searchNodes = searchNode.ChildNodes;

            foreach (XmlNode node in searchNodes)
            {
                // Text and comment children have no attribute collection and are skipped this way.
                if (node.Attributes != null)
                {
                    // The type match is ordinal and case-sensitive, and each element child is
                    // expected to carry Type, FunctionName and FunctionAddr.
                    if (node.Attributes["Type"].Value.Equals(type))
                    {
                        // Dictionary.Add throws if two children of the same type share a
                        // FunctionName.
                        funcsList.Add(node.Attributes["FunctionName"].Value, node.Attributes["FunctionAddr"].Value);
                    }
                }
            }
        }
        /// <summary>
        /// Copies the first tACT Private element from the type data file into xDoc. It keeps only
        /// the children whose FD is in fBlockNames, plus children with no FD attribute, and empties
        /// a trailing LOGIC child. Every path returns false.
        /// </summary>
        private bool AddtACTFBs(ref XmlDocument xDoc, List<string> fBlockNames, string typeDataFile)
        {
            XmlNode actNode;
            XmlNode actFBNode;
            XmlAttribute attnode;
            List<XmlNode> nodesDel = new List<XmlNode>();
            string searchXpath = "/SCL/IED/Private[@type = 'tACT']";

            // Only the first node found by the XPath query is used; the query must find at least
            // one node.
            actNode = XMLHandler.GetXPathNodes(typeDataFile, searchXpath)[0];
            // The copy is created with the source's prefix and local name but with a null
            // namespace URI, and only the source's first attribute is carried over.
            actFBNode = xDoc.CreateElement(actNode.Prefix, actNode.LocalName, null);
            attnode = xDoc.CreateAttribute(actNode.Attributes[0].Prefix, actNode.Attributes[0].LocalName, actNode.Attributes[0].NamespaceURI);
            attnode.Value = actNode.Attributes[0].Value;
            // Setting InnerXml reparses the source children into the new element, so later
            // removals do not touch the type data file's nodes.
            actFBNode.InnerXml = actNode.InnerXml;

            if (string.Compare(actFBNode.LastChild.LocalName, "LOGIC", System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // RemoveAll drops both the children and the attributes of the LOGIC element,
                // leaving it empty.
                actFBNode.LastChild.RemoveAll();
            };

            actFBNode.Attributes.Append(attnode);

            // Removals are gathered in nodesDel first, because removing children while enumerating
            // ChildNodes would disturb the iteration.
            foreach (XmlNode act in actFBNode.ChildNodes)
            {
                if (act.Attributes["FD"] != null)
                {

                    // For example, with fBlockNames holding only A, a child with FD="B" is removed
                    // and one with FD="A" stays.
                    if (!fBlockNames.Contains(act.Attributes["FD"].Value))
                    {
                        nodesDel.Add(act);
                    }
                }
            }
            foreach (XmlNode node in nodesDel)
            {
                actFBNode.RemoveChild(node);
            }

            // Appended directly to the document, so xDoc must not already have a root element,
            // since XmlDocument allows only one.
            xDoc.AppendChild(actFBNode);

            return false;
        }
        /// <summary>
        /// Walks every worksheet and every non-system function block of the application. It records
        /// the worksheet order, and for each block a unique key with its worksheet, visibility,
        /// execution order, glue-logic membership, user name, execution group and signal overrides.
        /// Per-block entries keep the first value seen for a key.
        /// </summary>
        private void FillFunctionsInfoFromApp(IApplication app, Dictionary<double, Dictionary<string, List<string>>> taskFDMappings, ref Dictionary<string, int> wrkShtInfo, ref Dictionary<string, string> functionWrkShtInfo, ref Dictionary<string, int> functionVisInfo, ref Dictionary<string, int> functionExecOrderInfo, ref List<string> glueLogicFunctions, ref Dictionary<string, string> functionUserDefinedNameInfo, ref Dictionary<string, string> functionExecGroupInfo, ref Dictionary<string, List<Dictionary<string, List<string>>>> signalInfo)
        {
            string tempKey = string.Empty;
            string tempinternalTypeName = string.Empty;
            Dictionary<string, List<string>> taskFDMapping = null;

            // The kernel version decides the worksheet order: 2.7 or lower in both parts uses the
            // loop index, while 2.8 or 3.0 reads WorksheetOrder through wrkShtInfo_Add.
            for (int i = 0; i < app.Worksheets.Length; i++)
            {
                if ((_kernelVersion.Major <= 2) && (_kernelVersion.Minor <= 7))
                {
                    // Worksheet names go in without a duplicate check, so a repeated name makes
                    // Add throw.
                    wrkShtInfo.Add(app.Worksheets[i].Name, i);
                }
                else
                {
                    wrkShtInfo_Add(ref wrkShtInfo, ref app, i);
                }
                foreach (IFunctionBlock fb in app.Worksheets[i].FunctionBlocks)
                {
                    if (!fb.GetTypeDescriptor().IsSystemFunction)
                    {
                        // A dotted internal type name is used as the key itself, with the instance
                        // number appended only when it differs from GetFbInstNo for that name; for
                        // example, A.B with instance 2 becomes A.B.2 when the two differ.
                        if (fb.GetTypeDescriptor().InternalTypeName.Contains("."))
                        {
                            tempKey = fb.GetTypeDescriptor().InternalTypeName;
                            tempinternalTypeName = tempKey;
                            if (fb.InstanceNumber != GetFbInstNo(tempKey))
                            {
                                tempKey = string.Concat(tempKey, ".", fb.InstanceNumber);
                            }
                        }
                        else
                        {
                            // Without a dot the key is type name plus instance, for example X.1,
                            // and the plain type name is what execution-group lookup matches.
                            tempKey = fb.GetTypeDescriptor().Name + "." + fb.InstanceNumber;
                            tempinternalTypeName = fb.GetTypeDescriptor().Name;
                        }
                        if (!functionWrkShtInfo.ContainsKey(tempKey))
                        {
                            functionWrkShtInfo.Add(tempKey, app.Worksheets[i].Name);
                        }
                        if (!functionVisInfo.ContainsKey(tempKey))
                        {
                            functionVisInfo.Add(tempKey, (int)fb.Visibility);
                        }
                        if (!functionExecOrderInfo.ContainsKey(tempKey))
                        {
                            functionExecOrderInfo.Add(tempKey, fb.ExecutionOrder);
                        }
                        // Blocks in the POU whose name equals MAGIC_LOGIC_POU_NUMBER, compared
                        // case-insensitively, are listed once as glue logic.
                        if (fb.POU.Name.Equals(MAGIC_LOGIC_POU_NUMBER, System.StringComparison.InvariantCultureIgnoreCase) && !glueLogicFunctions.Contains(tempKey))
                        {
                            glueLogicFunctions.Add(tempKey);
                        }
                        if (!functionUserDefinedNameInfo.ContainsKey(tempKey))
                        {
                            functionUserDefinedNameInfo.Add(tempKey, fb.Name);
                        }
                        // The group is looked up by the block's task cycle time; the first group
                        // in enumeration order whose function list holds the type name wins, and
                        // no match leaves the block without a group.
                        if (!functionExecGroupInfo.ContainsKey(tempKey) && taskFDMappings.ContainsKey(fb.POU.Task.CycleTimeMs))
                        {
                            taskFDMapping = taskFDMappings[fb.POU.Task.CycleTimeMs];
                            foreach (KeyValuePair<string, List<string>> key in taskFDMapping)
                            {
                                if (key.Value.Contains(tempinternalTypeName))
                                {
                                    functionExecGroupInfo.Add(tempKey, key.Key);
                                    break;
                                }
                            }
                        }
                        if (!signalInfo.ContainsKey(tempKey))
                        {
                            List<Dictionary<string, List<string>>> sigInfo = new List<Dictionary<string, List<string>>>();
                            // The list is registered before it is filled; since List is a
                            // reference type, FillSignalInfoFromFunction's additions appear in
                            // signalInfo.
                            signalInfo.Add(tempKey, sigInfo);
                            FillSignalInfoFromFunction(fb, ref sigInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a worksheet's WorksheetOrder from its v2 view instead of its position in the
        /// array; a duplicate name throws.
        /// </summary>
        private void wrkShtInfo_Add(ref Dictionary<string, int> wrkShtInfo, ref IApplication app, int index)
        {
            wrkShtInfo.Add(app.Worksheets[index].Name, CastWorkSheetTo_v2(app.Worksheets[index]).WorksheetOrder);
        }
        /// <summary>
        /// Appends two dictionaries to signalInfo, inputs at index 0 and outputs at index 1. Each
        /// maps a signal's internal type name to three strings: changed visibility, changed name
        /// and inversion flag. An empty string means the signal keeps its type default.
        /// </summary>
        private void FillSignalInfoFromFunction(IFunctionBlock fb, ref List<Dictionary<string, List<string>>> signalInfo)
        {
            string internalTypeName = string.Empty;
            string visibility = string.Empty;
            string userDefinedName = string.Empty;
            string isInverted = string.Empty;
            Direction direction = Direction.Input;
            bool hasSignals = false;
            for (int i = 0; i < 2; i++)
            {
                // Both dictionaries are appended even when a direction has no signals, so callers
                // can always index 0 and 1.
                signalInfo.Add(new Dictionary<string, List<string>>());
                if (i == 1)
                {
                    direction = Direction.Output;
                }
                foreach (ISignal actSignal in fb.GetSignals(direction))
                {
                    internalTypeName = actSignal.GetTypeDescriptor().InternalTypeName;
                    visibility = string.Empty;
                    userDefinedName = string.Empty;
                    isInverted = string.Empty;

                    hasSignals = false;

                    // Visibility is stored as the enum's integer text only when the instance
                    // differs from the type descriptor.
                    if (!actSignal.Visibility.Equals(actSignal.GetTypeDescriptor().Visibility))
                    {
                        visibility = ((int)actSignal.Visibility).ToString();
                        hasSignals = true;
                    }
                    // The name comparison is culture-sensitive but case-sensitive, so a change in
                    // case alone counts as a user-defined name.
                    if (!actSignal.Name.Equals(actSignal.GetTypeDescriptor().Name, System.StringComparison.InvariantCulture))
                    {
                        userDefinedName = actSignal.Name;
                        hasSignals = true;
                    }
                    // This is the opposite of the worksheet-order test: on 2.8 or 3.0 every signal
                    // is recorded, even with no changes, because the inversion flag is always
                    // written.
                    if ((_kernelVersion.Major > 2) || (_kernelVersion.Minor > 7))
                    {
                        isInverted = FetchSignalInversionInfo(actSignal);
                        hasSignals = true;
                    }

                    // If two signals share an internal type name, the first one recorded keeps its
                    // entry.
                    if (!signalInfo[i].ContainsKey(internalTypeName))
                    {
                        if (hasSignals)
                        {
                            signalInfo[i].Add(internalTypeName, new List<string>(3));
                            signalInfo[i][internalTypeName].Add(visibility);
                            signalInfo[i][internalTypeName].Add(userDefinedName);
                            signalInfo[i][internalTypeName].Add(isInverted);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns True only for an ISignal_v3 that reports inversion; older signal interfaces and
        /// non-inverted signals give an empty string.
        /// </summary>
        private string FetchSignalInversionInfo(ISignal sig)
        {
            if ((sig is DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal_v3) &&
                (((DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal_v3)sig).IsInverted))
            {
                return bool.TrueString;
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds cycle time to execution group to function names. It reads execution groups from
        /// the ACT directory next to the description file, then places each ACT function block
        /// under the groups listed in its comma-separated EGD attribute.
        /// </summary>
        public Dictionary<double, Dictionary<string, List<string>>> GetTaskFDMapping(IPCMNavigatorStructureObject nso, XmlNodeList actFBs, ref Dictionary<string, string> appIdParentAppIdMapping)
        {
            Dictionary<string, double> functionExecGroup = new Dictionary<string, double>();
            Dictionary<double, Dictionary<string, List<string>>> taskFDMappings = new Dictionary<double, Dictionary<string, List<string>>>();
            string sclPath = string.Empty;
            string egdAttributeName = "EGD";
            string fdAttributeName = "FD";
            string nameAttributeName = "Name";
            string[] egdNames = null;
            char splitDelimiter = ',';
            string wildCard = "*";
            string attributeName = string.Empty;

            // The directory part of the description file location is combined with ACT to form the
            // folder GetExecutionGroups reads.
            sclPath = Path.Combine(Path.GetDirectoryName(GetDescriptionFileDirectory(nso)), "ACT");
            // The result maps each execution group name to its cycle time, and
            // appIdParentAppIdMapping is filled by the same call.
            functionExecGroup = GetExecutionGroups(sclPath, ref appIdParentAppIdMapping);
            foreach (KeyValuePair<string, double> keys in functionExecGroup)
            {
                if (!taskFDMappings.ContainsKey(keys.Value))
                {
                    taskFDMappings.Add(keys.Value, new Dictionary<string, List<string>>());
                }
                // Every known group starts with an empty list, so groups with no functions still
                // appear under their cycle time.
                taskFDMappings[keys.Value].Add(keys.Key, new List<string>());
            }
            foreach (XmlNode actFB in actFBs)
            {
                if (actFB.Attributes[egdAttributeName] != null)
                {
                    // Names must match group names exactly; the split does not trim, so a space
                    // after a comma stays part of the name.
                    egdNames = actFB.Attributes[egdAttributeName].Value.Split(splitDelimiter);
                    foreach (string egdName in egdNames)
                    {
                        if (actFB.Attributes[fdAttributeName] != null)
                        {
                            // The FD attribute names the function when present; otherwise Name is
                            // used, and a block with neither makes this throw.
                            attributeName = actFB.Attributes[fdAttributeName].Value;
                        }
                        else
                        {
                            attributeName = actFB.Attributes[nameAttributeName].Value;
                        }

                        // Unknown group names that are not the wildcard are ignored.
                        if (functionExecGroup.ContainsKey(egdName))
                        {
                            taskFDMappings[functionExecGroup[egdName]][egdName].Add(attributeName);
                        }
                        else if (egdName.Equals(wildCard, System.StringComparison.InvariantCulture))
                        {
                            // The wildcard adds the function to every group; for example, groups
                            // G1 at 10 ms and G2 at 100 ms each get it under their own cycle time.
                            foreach (KeyValuePair<string, double> appIdexecGroup in functionExecGroup)
                            {
                                taskFDMappings[functionExecGroup[appIdexecGroup.Key]][appIdexecGroup.Key].Add(attributeName);
                            }
                        }
                    }
                }
            }
            return taskFDMappings;
        }
        /// <summary>
        /// Turns output connections of the new function blocks into source/destination reference
        /// pairs that name the signals and the logic operator between them. A given source and
        /// destination type name pair yields only one pair.
        /// </summary>
        private List<ExtRefObject> GetExtRefsFromFBs(Dictionary<string, IFunctionBlock> newFBs, IPCMNavigatorStructureObject nso, List<string> conversionFunctions)
        {
            List<ExtRefObject> extRefObjects = new List<ExtRefObject>();
            string extRefDesAddr = "";
            List<IConnectableObject> targets = new List<IConnectableObject>();
            ExtRefSignal srcRefSig = null;
            ExtRefSignal desRefSig = null;
            string dOutValue = "OR";
            bool isInv = false;
            bool isInvSrc = false;
            string refType = "Dynamic";
            List<ISignal> srciSigList = new List<ISignal>();
            Dictionary<string, List<string>> internalTypeNames = new Dictionary<string, List<string>>();
            Dictionary<IConnectableObject, List<string>> targetMappings = new Dictionary<IConnectableObject, List<string>>();
            string sclTechKeyAttributeName = "SCLTechnicalKey";
            string variantData = "Tiger";
            // The SCLTechnicalKey property, when present, replaces the Tiger default passed to
            // every ExtRefSignal.
            if (nso.Dso.HasProperty(sclTechKeyAttributeName))
            {
                variantData = nso.Dso.GetPropertyValue(sclTechKeyAttributeName).ToString();
            }
            foreach (IFunctionBlock actFB in newFBs.Values)
            {
                bool isConvertionFunc = conversionFunctions.Contains(actFB.Name);

                foreach (ISignal signal in actFB.GetSignals(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output))
                {
                    if (signal.IsConnected() && (signal.GetTargetObjects() != null))
                    {
                        foreach (IConnectableObject target in signal.GetTargetObjects())
                        {
                            extRefDesAddr = "";
                            srcRefSig = null;
                            // Each target is handled as a one-element list, and the per-target
                            // state is reset here so nothing carries over from the previous
                            // target.
                            targets = new List<IConnectableObject> { target };
                            isInv = false;
                            isInvSrc = false;
                            targetMappings.Clear();
                            refType = "Dynamic";

                            extRefDesAddr = signal.GetTypeDescriptor().InternalTypeName;

                            // The runtime class name Signal separates plain signals from other
                            // connectable objects; a source signal on a block with logic is marked
                            // so that no reference is made for it below.
                            if ((string.Compare(signal.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0) && (signal.FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic))
                            {
                                isInvSrc = true;
                            }
                            dOutValue = "OR";

                            // When the target is a signal on a logic block, the operator comes
                            // from that block: NOT flips the inversion and keeps OR, any other
                            // logic gives its uppercase name.
                            if (string.Compare(target.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                if (((ISignal)target).FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic)
                                {
                                    if (((ISignal)target).FBlock.GetTypeDescriptor().LogicType == LogicType.NOT)
                                    {
                                        isInv = !isInv;
                                    }
                                    else
                                    {
                                        dOutValue = ((ISignal)target).FBlock.GetTypeDescriptor().LogicType.ToString().ToUpperInvariant();
                                    }
                                }
                                else if (isConvertionFunc)
                                {
                                    dOutValue = ((DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ICDSObject)actFB).Name;
                                }
                                srciSigList.Clear();
                                // The inversion state and the leading ! are kept in step, so a NOT
                                // target gives !OR and a non-inverted value loses any leading !.
                                if (isInv && !dOutValue.StartsWith("!"))
                                {
                                    dOutValue = "!" + dOutValue;
                                }
                                else if (!isInv && dOutValue.StartsWith("!"))
                                {
                                    dOutValue = dOutValue.Substring(1);
                                }
                            }
                            else if (string.Compare(signal.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // With a non-signal target, a logic source block supplies the
                                // operator instead, and NOT also sets inversion.
                                if (signal.FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic)
                                {
                                    dOutValue = signal.FBlock.GetTypeDescriptor().LogicType.ToString().ToUpperInvariant();

                                    if (signal.FBlock.GetTypeDescriptor().LogicType == LogicType.NOT)
                                    {
                                        isInv = !isInv;
                                    }

                                }
                            }

                            // Only connections from non-logic sources on blocks that are not
                            // conversion functions produce references.
                            if ((!isInvSrc) && (!isConvertionFunc))
                            {
                                foreach (IConnectableObject mapping in targets)
                                {
                                    refType = "Dynamic";
                                    string intType = "";

                                    string desValue = dOutValue;

                                    if (string.Compare(mapping.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        intType = ((ISignal)mapping).GetTypeDescriptor().InternalTypeName;

                                        // A target signal whose type is Hidden gets a Static
                                        // reference instead of Dynamic.
                                        if (((ISignal)mapping).GetTypeDescriptor().Visibility == DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.PCMDataVisibility.Hidden)
                                        {
                                            refType = "Static";
                                        }

                                    }
                                    else
                                    {
                                        // Any target whose class name is not Signal is treated as
                                        // an IChannel.
                                        intType = ((IChannel)mapping).GetTypeDescriptor().InternalTypeName;
                                    }

                                    if (targetMappings.ContainsKey(mapping))
                                    {
                                        desValue = targetMappings[mapping][0];
                                        if (targetMappings[mapping].Count > 1)
                                        {
                                            targetMappings[mapping].Remove(desValue);
                                        }
                                    }

                                    // Both references use the same comma-separated layout: fixed
                                    // prefix, internal type name, A, 0, uppercase operator and
                                    // reference type.
                                    srcRefSig = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + extRefDesAddr + ",A,0," + dOutValue.ToUpperInvariant() + "," + refType, variantData);
                                    if (isConvertionFunc)
                                    {
                                        dOutValue = ((ISignal)mapping).GetTypeDescriptor().InternalTypeName;
                                    }
                                    desRefSig = null;
                                    {
                                        desRefSig = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + intType + ",A,0," + dOutValue.ToUpperInvariant() + "," + refType, variantData);
                                    }
                                    ExtRefObject extRef = new ExtRefObject(srcRefSig, desRefSig);
                                    if (!isConvertionFunc)
                                    {
                                        // internalTypeNames maps each source type name to the
                                        // destination type names already paired with it; for
                                        // example, OUT to X.IN is kept once even if several blocks
                                        // make that connection.
                                        if (!internalTypeNames.ContainsKey(extRefDesAddr))
                                        {
                                            extRefObjects.Add(extRef);
                                            internalTypeNames.Add(extRefDesAddr, new List<string>());
                                            internalTypeNames[extRefDesAddr].Add(intType);
                                        }
                                        else if (!internalTypeNames[extRefDesAddr].Contains(intType))
                                        {
                                            extRefObjects.Add(extRef);
                                            internalTypeNames[extRefDesAddr].Add(intType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return extRefObjects;
        }
        /// <summary>
        /// Like GetExtRefsFromFBs, but it keeps connections that start on logic blocks or
        /// conversion functions and qualifies short names with block type and instance. It also
        /// records execution orders on both references.
        /// </summary>
        private List<ExtRefObject> GetExtRefsWithLogicsFromFBs(Dictionary<string, IFunctionBlock> newFBs, IPCMNavigatorStructureObject nso, List<string> conversionFunctions)
        {
            List<ExtRefObject> extRefObjects = new List<ExtRefObject>();
            string desRefFBType = string.Empty;
            string srcRefFbType = string.Empty;
            ExtRefSignal srcRefSig = null;
            ExtRefSignal desRefSig = null;
            int srcExecutionOrder = 0;
            int desExecutionOrder = 0;
            string dOutValue = "OR";
            Dictionary<string, List<string>> internalTypeNames = new Dictionary<string, List<string>>();
            string[] desRefFBTypeHierarchy;
            char[] splitDelimiter = { '.' };
            string sclTechKeyAttributeName = "SCLTechnicalKey";
            string variantData = "Tiger";
            if (nso.Dso.HasProperty(sclTechKeyAttributeName))
            {
                variantData = nso.Dso.GetPropertyValue(sclTechKeyAttributeName).ToString();
            }
            foreach (IFunctionBlock actFB in newFBs.Values)
            {
                double srcTaskCycleTime = actFB.POU.Task.CycleTimeMs;
                // Here conversion functions are matched by the block's internal type name, not by
                // its Name.
                bool isConvertionFunc = conversionFunctions.Contains(actFB.GetTypeDescriptor().InternalTypeName);

                foreach (ISignal actSignal in actFB.GetSignals(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output))
                {
                    if (actSignal.IsConnected() && (actSignal.GetTargetObjects() != null))
                    {
                        foreach (IConnectableObject targetObj in actSignal.GetTargetObjects())
                        {
                            srcExecutionOrder = 0;
                            desExecutionOrder = 0;
                            srcRefFbType = string.Empty;
                            srcRefSig = null;

                            srcRefFbType = actSignal.GetTypeDescriptor().InternalTypeName;
                            dOutValue = "OR";
                            srcExecutionOrder = actSignal.FBlock.ExecutionOrder;
                            double targetCycleTime = actSignal.FBlock.POU.Task.CycleTimeMs;
                            int instanceNumber = actSignal.FBlock.InstanceNumber;
                            desRefFBTypeHierarchy = srcRefFbType.Split(splitDelimiter);
                            // A name with fewer than four dot-separated parts, from a logic or
                            // conversion block, is qualified; for example, type X with instance 3
                            // and signal Y becomes X.3.Y, and the operator becomes the logic type
                            // or the block's name.
                            if (desRefFBTypeHierarchy.Length < 4)
                            {
                                if ((actSignal.FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic) || isConvertionFunc)
                                {
                                    dOutValue = actSignal.FBlock.GetTypeDescriptor().LogicType.ToString();
                                    if (isConvertionFunc)
                                    {
                                        dOutValue = actFB.Name;
                                    }
                                    srcRefFbType = actSignal.FBlock.GetTypeDescriptor().InternalTypeName + "." + actSignal.FBlock.InstanceNumber + "." + actSignal.GetTypeDescriptor().InternalTypeName;
                                    // A Comment of exactly ! marks the signal as inverted and
                                    // prefixes the operator.
                                    if (string.Compare(actSignal.Comment, "!", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        dOutValue = "!" + dOutValue;
                                    }
                                }
                            }
                            if (string.Compare(targetObj.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                desRefFBType = ((ISignal)targetObj).GetTypeDescriptor().InternalTypeName;
                                desExecutionOrder = ((ISignal)targetObj).FBlock.ExecutionOrder;
                                double sourceCycleTime = ((ISignal)targetObj).FBlock.POU.Task.CycleTimeMs;
                                int targetInstanceNumber = ((ISignal)targetObj).FBlock.InstanceNumber;

                                // The same qualification is applied to a target signal, and its
                                // operator replaces the one taken from the source.
                                desRefFBTypeHierarchy = desRefFBType.Split(splitDelimiter);
                                if (desRefFBTypeHierarchy.Length < 4)
                                {
                                    if ((((ISignal)targetObj).FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic) || isConvertionFunc)
                                    {
                                        dOutValue = ((ISignal)targetObj).FBlock.GetTypeDescriptor().LogicType.ToString().ToUpperInvariant();
                                        if (isConvertionFunc)
                                        {
                                            dOutValue = actFB.Name;
                                        }
                                        desRefFBType = ((ISignal)targetObj).FBlock.GetTypeDescriptor().InternalTypeName + "." + ((ISignal)targetObj).FBlock.InstanceNumber + "." + ((ISignal)targetObj).GetTypeDescriptor().InternalTypeName;
                                        if (string.Compare(((ISignal)targetObj).Comment, "!", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            dOutValue = "!" + dOutValue;
                                        }
                                    }
                                }
                                // A target name with no dot at all is always qualified, even when
                                // its block has no logic.
                                if (!desRefFBType.Contains("."))
                                {
                                    desRefFBType = ((ISignal)targetObj).FBlock.GetTypeDescriptor().InternalTypeName + "." + ((ISignal)targetObj).FBlock.InstanceNumber + "." + ((ISignal)targetObj).GetTypeDescriptor().InternalTypeName;
                                }
                            }
                            else
                            {
                                // For channel targets the operator comes from a logic source
                                // block, and the destination execution order is taken from the
                                // source block.
                                if (string.Compare(actSignal.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    if (actSignal.FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic)
                                    {
                                        dOutValue = actSignal.FBlock.GetTypeDescriptor().LogicType.ToString().ToUpperInvariant();
                                    }
                                    desExecutionOrder = actSignal.FBlock.ExecutionOrder;
                                }
                                desRefFBType = ((IChannel)targetObj).GetTypeDescriptor().InternalTypeName;
                                double channelCycleTime = ((IChannel)targetObj).HWModule.GetTypeDescriptor().FunctionType.GetCreationRules()[0].CycleTimeMs;
                                int channelInstanceNumber = ((IChannel)targetObj).HWModule.GetTypeDescriptor().FunctionType.GetCreationRules()[0].GetPIDInstanceList()[0].InstanceNumber;
                                if (string.Compare(((ISignal)actSignal).Comment, "!", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    dOutValue = "!" + dOutValue;
                                }
                            }
                            // Both references carry the uppercase operator and are always Dynamic
                            // here.
                            srcRefSig = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + srcRefFbType + ",A,0," + dOutValue.ToUpperInvariant() + "," + "Dynamic", variantData);
                            srcRefSig.ExecutionOrder = srcExecutionOrder;
                            desRefSig = null;
                            {
                                desRefSig = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + desRefFBType + ",A,0," + dOutValue.ToUpperInvariant() + "," + "Dynamic", variantData);
                            }
                            desRefSig.ExecutionOrder = desExecutionOrder;
                            ExtRefObject extRef = new ExtRefObject(srcRefSig, desRefSig);
                            // Only conversion functions and logic sources are kept; a source and
                            // destination pair already seen is skipped.
                            if (isConvertionFunc || actSignal.FBlock.GetTypeDescriptor().LogicType != LogicType.NoLogic)
                            {
                                if (!internalTypeNames.ContainsKey(srcRefFbType))
                                {
                                    extRefObjects.Add(extRef);
                                    internalTypeNames.Add(srcRefFbType, new List<string>());
                                    internalTypeNames[srcRefFbType].Add(desRefFBType);
                                }
                                else if (!internalTypeNames[srcRefFbType].Contains(desRefFBType))
                                {
                                    extRefObjects.Add(extRef);
                                    internalTypeNames[srcRefFbType].Add(desRefFBType);
                                }
                            }
                        }
                    }
                }
            }
            return extRefObjects;
        }
    }
}
