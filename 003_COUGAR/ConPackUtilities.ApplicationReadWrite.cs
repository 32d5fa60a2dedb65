/*
 * Moves a device application between a device configuration file and the configuration data store,
 * and filters module lists by composition code. GetCompositionCodeSpecificModules matches the
 * object's OrderCode against masks in an XML file. ReadApplicationFromIEDToCDS gathers function
 * blocks and hardware modules and rebuilds them in a target application. CreateConnectionsWithTACT
 * resolves dotted link names to signals and channels through GetMatchingSignal, GetMatchingChannel
 * and GetStreamLined_IedActSignalName. WriteApplicationFromCDSToFile merges the BI, BO, LED and
 * logic-gate address tables into one address-to-value table and hands it to WriteSMTFunctions.
 * Both read and write first store the kernel version in the shared _kernelVersion field.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.COUGAR.Utilities;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;




namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        /// <summary>
        /// Gets the CompositionCode specific modules.
        /// </summary>
        /// <param name="nso">INavigationStructureObject for which specific modules are requested for.</param>
        /// <param name="fileLocation">The location of the ICD file.</param>
        public static List<string> GetCompositionCodeSpecificModules(IPCMNavigatorStructureObject nso, string fileLocation)
        {
            string xPath = string.Empty;
            string hmiXPath = string.Empty;
            string compCode = string.Empty;
            List<string> modules = new List<string>();
            List<string> temp = new List<string>();
            XmlNodeList nodeList = null;
            Regex regEx = null;

            // A null navigator object throws before the file is opened, so callers must always
            // pass one.
            if (nso != null)
            {
                // Selects every PRODUCT element under the xml root whose type attribute equals the
                // navigator object's type name. Several elements may match, and each is checked
                // against its own mask below.
                xPath = "//xml/PRODUCT[@type = '" + nso.PCMObjectType.Name.ToString() + "']";
            }
            else
            {
                throw new Exception("Invalid nso");
            }

            // The composition code comes from the OrderCode property. An object without that
            // property throws, because the masks and the variant character below both need the
            // code.
            if (nso.Dso.HasProperty("OrderCode"))
            {
                compCode = nso.Dso.GetPropertyValue("OrderCode").ToString();
            }
            else
            {
                throw new Exception("Can not find the CompositionCode from nso");
            }

            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external DTDs or entities while the
            // file loads.
            xDoc.XmlResolver = null;
            xDoc.Load(fileLocation);
            nodeList = xDoc.SelectNodes(xPath);
            List<Regex> regexMasks = new List<Regex>();


            foreach (XmlNode parent in nodeList)
            {
                if (parent.Attributes["CompositionCodeMask"] != null)
                {
                    var localCompCode = parent.Attributes["CompositionCodeMask"].Value.ToString();
                    // Turns the mask into an anchored pattern. Regex.Escape leaves "#" as "\#",
                    // which becomes ".?", so each "#" matches zero or one character of any kind.
                    // For example, mask "AB#D" gives "^AB.?D$", which matches "ABXD" and also
                    // "ABD".
                    var pattern = "^" + Regex.Escape(localCompCode).Replace("\\#", ".?") + "$";
                    regEx = new Regex(pattern);

                    // The code is upper-cased but the mask is not, so the match is case-sensitive
                    // against upper-case mask letters. Every matching PRODUCT adds its children,
                    // so the same name can appear more than once.
                    if (regEx.IsMatch(compCode.ToUpper()))
                    {
                        foreach (XmlNode node in parent.ChildNodes)
                        {
                            // Comment nodes are skipped before their attributes are read, because
                            // XmlNode.Attributes is null for them. Children without a name
                            // attribute are ignored.
                            if (node.NodeType != XmlNodeType.Comment && node.Attributes["name"] != null)
                            {
                                modules.Add(node.Attributes["name"].Value.ToString());
                            }
                        }
                    }
                }
            }
            nodeList = null;
            // The character at index 12 (the 13th) of the code picks which "Application
            // Configuration" variant stays. For example, "B" keeps B and removes C and D. A code
            // shorter than 13 characters throws ArgumentOutOfRangeException here. The raw code is
            // compared, so a lower-case letter or any other character leaves the list unchanged.
            // List.Remove drops only the first occurrence of a name.
            if (compCode.Substring(12, 1).Equals("B"))
            {
                modules.Remove("Application Configuration C");
                modules.Remove("Application Configuration D");
            }
            else if (compCode.Substring(12, 1).Equals("C"))
            {
                modules.Remove("Application Configuration B");
                modules.Remove("Application Configuration D");
            }
            else if (compCode.Substring(12, 1).Equals("D"))
            {
                modules.Remove("Application Configuration B");
                modules.Remove("Application Configuration C");
            }
            return modules;
        }

        /// <summary>
        /// Performs the function reading from IED to CDS
        /// </summary>
        public bool ReadApplicationFromIEDToCDS(string fileName, IIED currentIED, IApplication targetApp, Boolean populateDone, Boolean useExtRefs, IPCMNavigatorStructureObject nso, List<string> conversionFunctions)
        {
            List<ExtRefObject> linkFromList = new List<ExtRefObject>();
            List<ExtRefObject> linkToList = new List<ExtRefObject>();
            Dictionary<string, IFunctionBlock> loadedFBs = new Dictionary<string, IFunctionBlock>();
            Dictionary<string, IFunctionBlock> allLogicFunctions = new Dictionary<string, IFunctionBlock>();
            Dictionary<string, IHardwareModule> loadedHWs = new Dictionary<string, IHardwareModule>();
            Dictionary<string, IFunctionBlock> logicBlockCheck = new Dictionary<string, IFunctionBlock>();
            Dictionary<string, List<string>> linkedFunctions = new Dictionary<string, List<string>>();
            bool retValue = false;

            // dtTemp holds the start ticks for the interval timing logged below.
            DateTime dtNow = new DateTime();
            Int64 dtTemp = 0;
            dtTemp = DateTime.Now.Ticks;
            dtNow = DateTime.Now;
            Int64 ticksTotal = dtNow.Ticks;
            new PCMToolMessage("TIME CONSUMPTION: Starting Reading Application from device file to CDS.");

            // Stores the kernel version in an instance field, where later calls on this object can
            // read it.
            this._kernelVersion = nso.Kernel.PCMFrameVersion;

            // Without external references, only the target application's function blocks are
            // loaded. With them, or when no target is given, the blocks of every application on
            // the device are merged into loadedFBs.
            if (!useExtRefs && targetApp != null)
            {
                GetFBsFromApplication(targetApp, ref loadedFBs, conversionFunctions);
            }
            else
            {
                foreach (IApplication app in currentIED.Applications)
                {
                    GetFBsFromApplication(app, ref loadedFBs, conversionFunctions);
                }
            }
            loadedHWs = GetHWsFromHousing(currentIED.Housing);


            // With external references, every connected output channel on every module is detached
            // from each of its source objects. The outputs are therefore unlinked before function
            // blocks are created in the target.
            if (useExtRefs)
            {
                foreach (IHardwareModule chlHW in loadedHWs.Values)
                {
                    IChannel[] chlObjects = chlHW.GetChannels(Direction.Output);

                    foreach (IChannel output in chlObjects)
                    {
                        if ((output as IConnectableObject).IsConnected())
                        {
                            IConnectableObject[] hwLinksTo = (output as IConnectableObject).GetSourceObjects();

                            foreach (IConnectableObject func in hwLinksTo)
                            {
                                func.Disconnect(output as IConnectableObject);
                            }
                        }
                    }
                }
            }
            Dictionary<string, int> logicFbOrder = new Dictionary<string, int>();

            dtNow = DateTime.Now;
            // Gives the elapsed milliseconds since dtTemp. For example, 25,000,000 ticks divided
            // by 10,000 ticks per millisecond gives 2500 ms. dtTemp is then reset to start the
            // next interval.
            Int64 reTicksTotal = (dtNow.Ticks - dtTemp) / TimeSpan.TicksPerMillisecond;
            dtTemp = DateTime.Now.Ticks;
            new PCMToolMessage("TIME CONSUMPTION: Collectiong connections and functions from file ready. Took " + reTicksTotal + "ms.");

            if (targetApp != null)
            {
                // Creating the blocks also fills logicFbOrder by reference. This step runs outside
                // the try, so its exceptions reach the caller.
                CreateFBsToNewTargetApp(loadedFBs, targetApp, conversionFunctions, ref logicFbOrder, useExtRefs);
				// A failure in logic-function creation or the SMT read is only logged, and
				// retValue stays false. The method therefore returns true only when
				// ReadSMTParameters succeeds.
				try
                {
                    //Create all logic functions from the dictionary formed by Read application.
                    CreateLogicFunctions(targetApp, currentIED);
                    
                    //Read SMT parameters
                    retValue = ReadSMTParameters(nso, targetApp, currentIED);
                }
                catch (Exception e)
                {
                    new PCMToolMessage("Cleaning the old application failed. " + e.Message);
                }
            }
            else
            {
                // With no target application, non-system blocks are indexed in a local dictionary,
                // and the method returns false. The first block of a type is keyed by its type
                // name, and a later one by type name plus instance number. For example, two AND
                // blocks numbered 1 and 2 give "AND" and "AND2". A block whose combined key is
                // already taken is skipped.
                foreach (string fbName in loadedFBs.Keys)
                {
                    if (!loadedFBs[fbName].GetTypeDescriptor().IsSystemFunction)
                    {
                        if (!allLogicFunctions.ContainsKey(loadedFBs[fbName].GetTypeDescriptor().InternalTypeName))
                        {
                            allLogicFunctions.Add(loadedFBs[fbName].GetTypeDescriptor().InternalTypeName, loadedFBs[fbName]);
                        }
                        else if (!allLogicFunctions.ContainsKey(loadedFBs[fbName].GetTypeDescriptor().InternalTypeName + loadedFBs[fbName].InstanceNumber))
                        {
                            allLogicFunctions.Add(loadedFBs[fbName].GetTypeDescriptor().InternalTypeName + loadedFBs[fbName].InstanceNumber, loadedFBs[fbName]);
                        }
                    }
                }
            }

            return retValue;
        }
        /// <summary>
        /// Resolves each link from a source name to its list of target names into connectable
        /// objects, and collects them in the local connection and event-voter maps. It returns true
        /// unless a link throws, which aborts the remaining links.
        /// </summary>
        private bool CreateConnectionsWithTACT(Dictionary<string, List<string>> links, Dictionary<string, IFunctionBlock> oldFBs, Dictionary<string, IHardwareModule> oldHWs, List<string> conversionFunctions)
        {
            List<string> allFunctions = new List<string>();
            List<string> missingFunctions = new List<string>();
            List<string> targetOC = new List<string>();
            List<string> targetEvints = new List<string>();
            Dictionary<IConnectableObject, List<IConnectableObject>> connections = new Dictionary<IConnectableObject, List<IConnectableObject>>();
            Dictionary<IConnectableObject, List<IConnectableObject>> eventConnections = new Dictionary<IConnectableObject, List<IConnectableObject>>();
            Dictionary<string, Dictionary<string, string>> eventVoters = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, IConnectableObject> addedEventSources = new Dictionary<string, IConnectableObject>();
            string sourceFBName = string.Empty;
            string targetFBName = string.Empty;
            string sourceSignalName = string.Empty;
            string targetSignalName = string.Empty;
            IConnectableObject sourceObject = null;
            IConnectableObject targetObject = null;
            char[] chars = new char[] { '.' };

            foreach (string link in links.Keys)
            {
                try
                {
                    // The function name is the first two dot-separated segments. For example,
                    // "AND.1.IIN1" gives "AND.1". A name with fewer than two segments throws, and
                    // the catch below wraps that error with the link.
                    sourceFBName = string.Join(".", link.Split(chars), 0, 2);
                    sourceSignalName = link;
                    string sourceSignalWithoutIO = GetStreamLined_IedActSignalName(link);

                    foreach (string value in links[link])
                    {
                        targetFBName = string.Join(".", value.Split(chars), 0, 2);
                        targetSignalName = value;
                        string targetSignalWithoutIO = GetStreamLined_IedActSignalName(value);

                        if (!allFunctions.Contains(sourceFBName))
                            allFunctions.Add(sourceFBName);
                        if (!allFunctions.Contains(targetFBName))
                            allFunctions.Add(targetFBName);

                        sourceObject = null;
                        targetObject = null;

                        // Source names are looked up among input signals and target names among
                        // output signals.
                        if (oldFBs.ContainsKey(sourceFBName))
                        {
                            sourceObject = GetMatchingSignal(oldFBs[sourceFBName], Direction.Input, sourceSignalWithoutIO, sourceSignalName, conversionFunctions);
                        }
                        if (oldFBs.ContainsKey(targetFBName))
                        {
                            targetObject = GetMatchingSignal(oldFBs[targetFBName], Direction.Output, targetSignalWithoutIO, targetSignalName, conversionFunctions);
                            // If the exact block has no match, every block whose key contains the
                            // target name is tried. For example, "AND.1" also reaches "AND.10".
                            // The first hit is used.
                            if (targetObject == null)
                            {
                                foreach (string fb in oldFBs.Keys)
                                {
                                    if (fb.Contains(targetFBName))
                                    {
                                        targetObject = GetMatchingSignal(oldFBs[fb], Direction.Output, targetSignalWithoutIO, targetSignalName, conversionFunctions);
                                        if (targetObject != null)
                                            break;
                                    }
                                }
                            }
                        }

                        // A hardware module with the source name replaces any function-block match
                        // with one of its input channels.
                        if (oldHWs.ContainsKey(sourceFBName))
                        {
                            sourceObject = GetMatchingChannel(oldHWs[sourceFBName], Direction.Input, sourceSignalName);
                        }
                        if (oldHWs.ContainsKey(targetFBName))
                        {
                            // The target becomes an output channel of the module when either side
                            // is unresolved or the source's runtime type is named "Signal".
                            // Otherwise the function-block match is kept.
                            if (sourceObject == null || targetObject == null || String.Compare(sourceObject.GetType().Name, "Signal", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                targetObject = GetMatchingChannel(oldHWs[targetFBName], Direction.Output, targetSignalName);
                            }
                        }

                        // When the source name is neither a known block nor a module, all blocks
                        // and then all modules are searched. The first match in dictionary order
                        // wins.
                        if (sourceObject == null && !oldFBs.ContainsKey(sourceFBName) && !oldHWs.ContainsKey(sourceFBName))
                        {
                            foreach (IFunctionBlock tempFB in oldFBs.Values)
                            {
                                sourceObject = GetMatchingSignal(tempFB, Direction.Input, sourceSignalWithoutIO, sourceSignalName, conversionFunctions);
                                if (sourceObject != null)
                                    break;
                            }

                            if (sourceObject == null)
                            {
                                if (sourceObject == null || targetObject == null || String.Compare(targetObject.GetType().Name, "Signal", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    foreach (IHardwareModule tempHW in oldHWs.Values)
                                    {
                                        sourceObject = GetMatchingChannel(tempHW, Direction.Input, sourceSignalName);
                                        if (sourceObject != null)
                                            break;
                                    }
                                }
                            }
                        }
                        // Applies the same fallback search to an unknown target name. Blocks are
                        // searched before hardware modules.
                        if (targetObject == null && !oldFBs.ContainsKey(targetFBName) && !oldHWs.ContainsKey(targetFBName))
                        {
                            foreach (IFunctionBlock tempFB in oldFBs.Values)
                            {
                                targetObject = GetMatchingSignal(tempFB, Direction.Output, targetSignalWithoutIO, targetSignalName, conversionFunctions);
                                if (targetObject != null)
                                    break;
                            }

                            if (targetObject == null)
                            {
                                if (sourceObject == null || targetObject == null || String.Compare(sourceObject.GetType().Name, "Signal", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    foreach (IHardwareModule tempHW in oldHWs.Values)
                                    {
                                        targetObject = GetMatchingChannel(tempHW, Direction.Output, targetSignalName);
                                        if (targetObject != null)
                                            break;
                                    }
                                }
                            }
                        }

                        // Connections are grouped by source object, and each resolved pair appends
                        // its target, so repeats are kept. The event-voter map records each source
                        // once per target name, with the value "OR".
                        if (sourceObject != null && targetObject != null)
                        {
                            if (connections.ContainsKey(sourceObject))
                            {
                                connections[sourceObject].Add(targetObject);
                            }
                            else
                            {
                                connections.Add(sourceObject, new List<IConnectableObject>());
                                connections[sourceObject].Add(targetObject);
                            }

                            if (eventVoters.ContainsKey(targetSignalName))
                            {
                                if (!eventVoters[targetSignalName].ContainsKey(sourceSignalName))
                                    eventVoters[targetSignalName].Add(sourceSignalName, "OR");
                            }
                            else
                            {
                                eventVoters.Add(targetSignalName, new Dictionary<string, string>());
                                eventVoters[targetSignalName] = new Dictionary<string, string>();
                                eventVoters[targetSignalName].Add(sourceSignalName, "OR");
                            }
                            targetOC.Add(targetSignalName);
                        }
                        else if (targetObject == null)
                        {
                            if (!oldFBs.ContainsKey(sourceFBName) && !oldHWs.ContainsKey(sourceFBName) && !missingFunctions.Contains(sourceFBName))
                            {
                                missingFunctions.Add(sourceFBName);
                                new PCMToolMessage("FunctionBlock or HWModule " + sourceFBName + " had connections but it did not exist in application!");
                            }
                            if (!oldFBs.ContainsKey(targetFBName) && !oldHWs.ContainsKey(targetFBName) && !missingFunctions.Contains(targetFBName))
                            {
                                missingFunctions.Add(targetFBName);
                                new PCMToolMessage("FunctionBlock or HWModule " + targetFBName + " had connections but it did not exist in application!");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs the failing link and rethrows with the link as the message, keeping the
                    // original as the inner exception.
                    new PCMToolMessage("CreateConnectionsWithTACT error: " + link);
                    throw new Exception(link, e);
                }
            }

            return true;
        }
        /// <summary>
        /// Returns the first signal in the given direction that matches, or null if none does.
        /// Signals with an empty internal name are never matched.
        /// </summary>
        private IConnectableObject GetMatchingSignal(IFunctionBlock fb, Direction sigDirection, string signalWithoutIO, string signalName, List<string> conversionFunctions)
        {
            string dot = ".";

            foreach (ISignal sig in fb.GetSignals(sigDirection))
            {
                //Bellow check is only for XIO signals which IEDFileReading does not work with at all.
                if (fb.GetTypeDescriptor().LogicType != LogicType.None || conversionFunctions.Contains(fb.GetTypeDescriptor().InternalTypeName))
                {
                    if (!String.IsNullOrEmpty(sig.GetTypeDescriptor().InternalTypeName))
                    {
                        string sigInternalName = sig.GetTypeDescriptor().InternalTypeName;

                        if (String.Compare(fb.GetTypeDescriptor().InternalTypeName + dot + fb.InstanceNumber + dot + sigInternalName, signalWithoutIO, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return sig as IConnectableObject;
                        }
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(sig.GetTypeDescriptor().InternalTypeName))
                    {
                        if (String.Compare(sig.GetTypeDescriptor().InternalTypeName, signalName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return sig as IConnectableObject;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first channel in the given direction whose internal name equals the full
        /// name, ignoring case. It returns null when none matches, and channels with empty names
        /// are skipped.
        /// </summary>
        private IConnectableObject GetMatchingChannel(IHardwareModule hw, Direction sigDirection, string chlName)
        {
            foreach (IChannel chl in hw.GetChannels(sigDirection))
            {
                if (!String.IsNullOrEmpty(chl.GetTypeDescriptor().InternalTypeName))
                {
                    if (String.Compare(chl.GetTypeDescriptor().InternalTypeName, chlName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return chl as IConnectableObject;
                    }
                }
            }
            return null;
        }
        private static string GetStreamLined_IedActSignalName(string s)
        {
            int pos = s.LastIndexOf(".") + 1;
            return s.Substring(0, pos) + s.Substring(pos + ("IO".IndexOf(s.Substring(pos, 1)) + 2) / 2);
        }

        /// <summary>
        /// Perform the function writing from CDS to IED
        /// </summary>
        public bool WriteApplicationFromCDSToFile(IIED currentIED, string typeDataFile, string targetFile, IPCMNavigatorStructureObject nso)
        {
            List<ExtRefObject> linkFromList = new List<ExtRefObject>();
            List<ExtRefObject> linkToList = new List<ExtRefObject>();
            List<ExtRefObject> setFromList = new List<ExtRefObject>();
            List<ExtRefObject> setToList = new List<ExtRefObject>();
            List<string> conversionFunctions = new List<string>();

            Dictionary<string, IFunctionBlock> loadedFBs = new Dictionary<string, IFunctionBlock>();
            Dictionary<string, IHardwareModule> loadedHWs = new Dictionary<string, IHardwareModule>();
            Dictionary<string, string> writingDictionary = new Dictionary<string, string>();
            Dictionary<string, int> logicFbOrder = new Dictionary<string, int>();
            Dictionary<string, string> logicFBtypeIntList = new Dictionary<string, string>();
            Dictionary<string, int> templatesPosition = new Dictionary<string, int>();
            Dictionary<string, int> templatesUsed = new Dictionary<string, int>();
            List<string> templatesToBeWritten = new List<string>();
            Dictionary<string, string> setParams = new Dictionary<string, string>();
            Dictionary<string, string> controlSourceScope = new Dictionary<string, string>();
            Dictionary<string, List<Dictionary<string, List<string>>>> templateFBToHWAddressDict = new Dictionary<string, List<Dictionary<string, List<string>>>>();

            _kernelVersion = nso.Kernel.PCMFrameVersion;

            XmlNodeList taskAndFDmapping = null;
            Dictionary<double, Dictionary<string, List<string>>> oCTaskMapping = new Dictionary<double, Dictionary<string, List<string>>>();
            Dictionary<string, string> octaskDict = new Dictionary<string, string>();

            try
            {
                // Conversion function names and the tACT task mapping both come from the type data
                // file. GetTaskFDMapping also fills octaskDict by reference.
                conversionFunctions = GetConversionFunctions(typeDataFile);

                taskAndFDmapping = XMLHandler.GetXPathNodes(typeDataFile, @"/local:SCL/local:IED/local:Private[@type = 'tACT']/tACT:FB");
                oCTaskMapping = GetTaskFDMapping(nso, taskAndFDmapping, ref octaskDict);

                // For each application, its blocks are added to loadedFBs. Its order, template,
                // parameter and control-source details are also accumulated by reference across
                // applications.
                foreach (IApplication app in currentIED.Applications)
                {
                    GetFBsFromApplication(app, ref loadedFBs, conversionFunctions);
                    FillFunctionsInfoFromApp(app, oCTaskMapping, ref logicFbOrder, ref logicFBtypeIntList, ref templatesPosition, ref templatesUsed, ref templatesToBeWritten, ref setParams, ref controlSourceScope, ref templateFBToHWAddressDict);
                }

                Dictionary<string, string> combinedWritingDictionary = new Dictionary<string, string>();

                // BI functions
                Dictionary<string, string> biWritingDictionary = BuildBIForWrite(nso, currentIED);
                Dictionary<string, string> boWritingDictionary = BuildBOForWrite(nso, currentIED, loadedFBs);
                Dictionary<string, string> ledWritingDictionary = BuildLEDforWrite(nso, currentIED, loadedFBs);

                // Merging uses Dictionary.Add, so an address that appears in two tables throws
                // ArgumentException. The outer catch turns that into a logged message and a false
                // result.
                foreach (KeyValuePair<string,string> vp in biWritingDictionary)
                {
                    new PCMToolMessage(String.Format("Address:{0}, DataValue:{1}", vp.Key, vp.Value));
                    combinedWritingDictionary.Add(vp.Key, vp.Value);
                }

                foreach (KeyValuePair<string, string> vp in boWritingDictionary)
                {
                    new PCMToolMessage(String.Format("Address:{0}, DataValue:{1}", vp.Key, vp.Value));
                    combinedWritingDictionary.Add(vp.Key, vp.Value);
                }

                foreach (KeyValuePair<string, string> vp in ledWritingDictionary)
                {
                    new PCMToolMessage(String.Format("Address:{0}, DataValue:{1}", vp.Key, vp.Value));
                    combinedWritingDictionary.Add(vp.Key, vp.Value);
                }

                // Logic-gate tables are added only when the device supports them, with one table
                // for each function name from GetLogicGatesToRead.
                if (IsLogicGateSupported(nso))
                {
                    List<string> logicGatesToRead = GetLogicGatesToRead();
                    foreach (string functionName in logicGatesToRead)
                    {
                        Dictionary<string, string> logicGateDictionary = BuildLogicGatesForWrite(nso, currentIED, loadedFBs, functionName);

                        foreach (KeyValuePair<string, string> vp in logicGateDictionary)
                        {
                            new PCMToolMessage(String.Format("Address:{0}, DataValue:{1}", vp.Key, vp.Value));
                            combinedWritingDictionary.Add(vp.Key, vp.Value);
                        }
                    }
                }

                // The merged table is logged again in full before it is passed to
                // WriteSMTFunctions, whose result becomes the return value.
                foreach (KeyValuePair<string, string> vp in combinedWritingDictionary)
                {
                    new PCMToolMessage(String.Format("Address:{0}, DataValue:{1}", vp.Key, vp.Value));
                }
                return WriteSMTFunctions(nso, combinedWritingDictionary);
            }
            catch (Exception e)
            {
                // Any failure in reading the type data, building the tables or writing is logged
                // with its message and reported as false.
                new PCMToolMessage("Exception when writing from DS to IED. " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Builds the write list for BI function blocks
        /// </summary>
        private Dictionary<string, string> BuildBIForWrite(IPCMNavigatorStructureObject nso, IIED currentIED)
        {
            Dictionary<string, IConnectableObject> oMappingHWandFU = new Dictionary<string, IConnectableObject>();
            IHardwareModule[] modules = currentIED.Housing.HardwareModules;
            string tempModuleName = string.Empty;
            Dictionary<string, string> writeTable = new Dictionary<string, string>();
            string[] data;
            string Init = "0000";
            // BIfuncsList is a shared field that is replaced on each call. It maps a signal name
            // to its address, and the write table is keyed by those addresses.
            BIfuncsList= new Dictionary<string, string>();

            SMTXmlHandling(nso, ref BIfuncsList,"BI");

            foreach (string s in BIfuncsList.Keys)
            {
                // Every listed address starts as "0000", so signals without a linked channel are
                // still written.
                writeTable.Add(BIfuncsList[s], Init);
            }

            foreach (IHardwareModule module in modules)
            {
                foreach (IChannel obj in module.GetChannels(Direction.OUT))
                {
                    // Output channels are collected across all modules by internal name. Only the
                    // first channel with a given name is kept.
                    if (!oMappingHWandFU.ContainsKey(((ICDSTypeDescriptor)obj.GetTypeDescriptor()).InternalTypeName))
                        oMappingHWandFU.Add(((ICDSTypeDescriptor)obj.GetTypeDescriptor()).InternalTypeName, obj as IConnectableObject);
                }
            }

            foreach (string chl in oMappingHWandFU.Keys)
            {
                string address;

                if (oMappingHWandFU[chl].GetTargetObjects() != null)
                {
                    foreach (IConnectableObject signal in oMappingHWandFU[chl].GetTargetObjects())
                    {
                        data = new string[] { "0", "0", "0", "0" };
                        address = string.Empty;
                        string sigName = ((ICDSTypeDescriptor)(signal as ISignal).GetTypeDescriptor()).InternalTypeName;
                        // The channel number is the digit at index 7 (the 8th character) of the
                        // channel's name. data[4 - n] marks it, so 1 gives "0001" and 4 gives
                        // "1000". A non-digit throws FormatException, and a number outside 1 to 4
                        // throws IndexOutOfRangeException.
                        int chlNr = Convert.ToInt32(((ICDSTypeDescriptor)(oMappingHWandFU[chl] as IChannel).GetTypeDescriptor()).InternalTypeName.Substring(7, 1));
                        data[4 - chlNr] = "1";

                        for (int i = 0; i < 4; i++)
                        {
                            address += data[i];
                        }
                        // Signals missing from the BI list are ignored. When several channels link
                        // to the same signal, the last one overwrites the value instead of
                        // combining with it.
                        if (BIfuncsList.ContainsKey(sigName))
                            writeTable[BIfuncsList[sigName]] = address;
                    }
                } //end foreach oMapping[chl]
            } //end foreach chl

            return writeTable;
        }
    }
}
