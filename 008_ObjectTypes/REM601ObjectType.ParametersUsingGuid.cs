/*
 * Builds and caches the parameter lists of a device's functions from its AD description file, and
 * supplies related lookups for the REM601 object type. GetParametersUsingGuid checks
 * collectedParameters first. On a miss it picks a language and standard resource folder, reads
 * multiplier values with XPath, and then streams the AD file with an XmlTextReader. Each Parameter
 * element becomes a PST.ParameterData, filed per device GUID and per function GUID. One parse
 * fills the cache for every function in the file, and the multipliers it finds are stored on the
 * IED object. GetNsosWithSettingGroups and GetFunctionChilds walk the navigator tree to call
 * GetMenu on function objects, and the remaining methods return fixed interface versions or a new
 * dispatcher.
 */
namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
    using DRAVEVIO.PCM.Data;
    using DRAVEVIO.PCM.Data.EnumTypes;
    using DRAVEVIO.PCM.ObjectTypes;
    using DRAVEVIO.PCM.PCMConfigurationWizard;
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Communication;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
    using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
    using DRAVEVIO.PCM.PCMInterfaces.Tools;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
    using DRAVEVIO.PCM.Utility.Exceptions;
    using DRAVEVIO.PCM.Utility.Logging;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    internal partial class REM601ObjectType : IPCMEventListDispatcherBroker, IPCMEVTCapabilityBroker, IPCMTransactionDispatcherBroker, IPCMSignalMonitoringDispatcherBroker, IPCMSMTCapabilityBroker, IPCMDRDispatcherBroker_V2, IPCMDRDispatcherBroker, IPCMIEDConnectionStatus, IPCMLocalization, IPCMLocalization_v2, IPCMLocalization_v3, IPCMIedOnlineHelp, IPCMObjectType, IPCMCommunicationMode_v2, IPCMConfigurationWizardBroker, IPCMProjectExplorerControl, IPCMProjectExplorerControl_v2, IPCMObjectType_v2, IPCMObjectType_v3, IPCMObjectType_v4, IPropertyDescriptorBroker, IPCMDocumentViewer, IPCMStructureHooks, IPCMSCLHandler, IPCMMenuForCommunicationBroker, ISCLDispatcherBroker, ISCLTypeDataBroker, IPCMParameterForCommunicationBroker, IPCMGetLanguageMappedParameterDataBroker, IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker, IPCMParameterDispatcherInterfaceVersionBroker, IPCMProjectHooks, IPCMTemplateBroker, IPCMParameterDispatcherBrokerWithIedNso, IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IDisposable
    {
        #region privapublic methods

        /// <summary>
        /// Returns the parameters of one Function or LogicFunction object, keyed by its FunctionID
        /// property, or null when the object is another type, the ID is missing, the files are
        /// absent or any parse step fails. The returned array is a copy of the cached list, so
        /// callers cannot change the cache through it.
        /// </summary>
        public IParameterTypeData[] GetParametersUsingGuid(IPCMNavigatorStructureObject nso)
        {
            XmlTextReader xmlTextReader = null;
            ResourceManager rm = null;
            XmlDocument xmlDocument = null;
            XmlNodeList nodes = null;
            string functionGuid = string.Empty;
            string parameterValue = string.Empty;
            string functionGuidInAD = string.Empty;
            string iec61850Name = string.Empty;
            String nsoName = string.Empty;
            Guid devicenso;
            string originalValue = string.Empty;
            bool isNodeProcessed = false;
            // Holds the cases attribute of the current Parameter element; it becomes null when the
            // attribute is absent.
            string cases = "0";
            OrderCodeVersionInfo orderCodeVersionInfo = null;
            string path = string.Empty;
            string resourcePath = string.Empty;
            // True while the current AD Node is one of the three GUIDs that get a companion list;
            // it is only reassigned when the monitoring-menu fix applies, so otherwise it stays
            // false.
            bool re = false;
            bool isRequiredToFixMonitoringMenu = true;
            // Collects native name to multiplier pairs across the whole parse; at the end it is
            // written to the IED object.
            Hashtable paramMultiplers = new Hashtable();
            string functionElementNum = string.Empty;
            string level4guid = string.Empty;
            // Defaults to 3 when the IED has no ConPackRevision property, which keeps level4guid
            // empty.
            int revisionNumber = 3;
            IPCMNavigatorStructureObject iednso = GetParentIEDNso(nso);
            devicenso = iednso.GuidValue;
            // The main per-Node list, plus a second list for the SPCSO parameters that go under
            // functionElementNum.
            List<IParameterTypeData> paramsData = new List<IParameterTypeData>();
            List<IParameterTypeData> paramsData1 = new List<IParameterTypeData>();

            // Only function-type objects have parameters here; every other object type falls
            // through to the null at the end.
            if (nso.PCMObjectType.Type == DataStructureObjectType.Function || nso.PCMObjectType.Type == DataStructureObjectType.LogicFunction)
            {
                try
                {
                    if (nso.Dso.HasProperty("FunctionID"))
                        functionGuid = (string)nso.Dso.GetPropertyValue("FunctionID");
                    if (iednso.Dso.HasProperty("ConPackRevision"))
                        revisionNumber = int.Parse(iednso.Dso.GetPropertyValue("ConPackRevision").ToString().Split('.')[0]);
                    if (revisionNumber < 3 && String.Compare(functionGuid, "0a60e4a7-17be-4af0-aec9-66fb493a06c6", StringComparison.InvariantCultureIgnoreCase) == 0)
                        level4guid = "d487d9ed-aff5-4305-9986-59066d538113"; // Def Inverse ptoc1xInv4 use existing ptoc4type_multi
                    DateTime s = DateTime.Now;
                    long readStartAt = DateTime.Now.Ticks;
                    readStartAt = readStartAt - s.Ticks;
                    _fileReadTime += readStartAt;
                    // Once any function of this device has been cached, the AD file is never
                    // parsed again for it. A function absent from that cache therefore returns
                    // null instead of triggering a new read.
                    if (collectedParameters.ContainsKey(devicenso))
                    {
                        if (collectedParameters[devicenso].ContainsKey(functionGuid))
                        {
                            return collectedParameters[devicenso][functionGuid].ToArray();
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch
                {
                    // Any failure in the block above is only reported. Execution continues, and an
                    // empty functionGuid then ends the call at the next check.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Message);
                }
                if (String.IsNullOrEmpty(functionGuid)) { return null; }
                path = ConPackUtilities.GetADFilePath(nso);
                orderCodeVersionInfo = ConPackUtilities.GetOrderCodeVersionInfo(nso);
                if (orderCodeVersionInfo != null)
                {
                    // The folder is <description dir>/<ConPack_Version>/Language
                    // Support/<language>. Without order code info it stays empty, which fails the
                    // existence check that follows.
                    resourcePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), "Language Support"), ConPackUtilities.GetLanguage(nso));
                }
                if (!Directory.Exists(resourcePath))
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    if (orderCodeVersionInfo != null)
                    {
                        // Falls back to the English folder. When orderCodeVersionInfo is null,
                        // resourcePath stays empty and only the standard name is appended below.
                        resourcePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), "Language Support"), "EN");

                    }
                }
                resourcePath = Path.Combine(resourcePath, ConPackUtilities.GetStandard(nso));
                if (!Directory.Exists(resourcePath))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    // Swaps the missing standard folder for the sibling "IEC" folder under the
                    // same language folder.
                    resourcePath = Path.Combine((Directory.GetParent(resourcePath)).FullName, "IEC");
                }
                // If the system version is greater than 9, the monitoring menu already contains the text in AD file.
                isRequiredToFixMonitoringMenu = ConPackUtilities.IsRequiredToFixMonitoringMenu(GetParentIEDNso(nso));
                // Both the AD file and <resourcePath>/<AD_RES_PATH>.resources must exist;
                // otherwise the invalidPath message is raised and null is returned.
                if (File.Exists(path) && File.Exists(Path.Combine(resourcePath, AD_RES_PATH + ".resources")))
                {
                    DateTime recreateStart = DateTime.Now;
                    try
                    {

                        //to use XPath
                        xmlDocument = new XmlDocument();
                        // The full DOM is loaded only to collect the Multiplier Private nodes. It
                        // is released right away, and the streaming reader below does the rest of
                        // the parsing.
                        xmlDocument.Load(path);
                        string xpath = "/SCL/IED/Private[@type = 'Multiplier']";
                        nodes = XMLHandler.GetXPathNodes(xmlDocument, xpath);
                        xmlDocument = null;

                        xmlTextReader = new XmlTextReader(path);

                    }
                    catch (Exception ex)
                    {
                        new PCMToolException(resourceManager.GetString("invalidXMLFile") + ex.Message);
                        return null;
                    }
                    try
                    {
                        try
                        {
                            // Loads the binary .resources file from resourcePath with the default
                            // ResourceSet; ParameterData uses it to look up texts.
                            rm = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, resourcePath, null);
                        }
                        catch (Exception ex)
                        {
                            new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + ex.Message, Category.Message);
                            return null;
                        }
                        using (xmlTextReader = new XmlTextReader(path))
                        {
                            // Reads forward through the whole AD file, so every function block is
                            // parsed and cached in one pass, not just the requested one.
                            while (xmlTextReader.Read())
                            {
                                _parameterLooperCount++;
                                // The first node named Services, start or end element, ends the
                                // scan; nothing after it is read.
                                if (String.Compare(xmlTextReader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    break;
                                if (xmlTextReader.Prefix.Equals("commonSA") && xmlTextReader.LocalName.Equals("Name") && xmlTextReader.NodeType != XmlNodeType.EndElement)
                                {
                                    // Steps onto the text node inside Name. The last
                                    // underscore-separated part becomes iec61850Name, for example
                                    // "Function1_Settings" gives "Settings"; a name with no
                                    // underscore is kept whole.
                                    xmlTextReader.Read();
                                    nsoName = xmlTextReader.Value;
                                    iec61850Name = nsoName.Substring(nsoName.LastIndexOf("_") + 1);
                                }
                                // Each commonSA:Node start element begins one function block,
                                // which the inner loop below consumes.
                                if (xmlTextReader.Prefix.Equals("commonSA") && xmlTextReader.LocalName.Equals("Node") && xmlTextReader.NodeType != XmlNodeType.EndElement)
                                {
                                    if (xmlTextReader.GetAttribute("guid") != null)
                                    {
                                        // The GUID is lowercased so it matches the lowercase cache
                                        // keys. A Node without a guid attribute keeps the previous
                                        // Node's functionGuidInAD and re.
                                        functionGuidInAD = xmlTextReader.GetAttribute("guid").ToLower();
                                        if (isRequiredToFixMonitoringMenu)
                                        {
                                            // For these three AD GUIDs, SPCSO parameters are split
                                            // off under a fixed companion key, functionElementNum,
                                            // instead of the Node's own GUID.
                                            if (String.Compare(functionGuidInAD, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                re = true;
                                                functionElementNum = "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b";
                                            }
                                            else if (String.Compare(functionGuidInAD, "c7ee2203-c65b-48e1-af21-051aa98faa5c", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                re = true;
                                                functionElementNum = "c7ee2203-c65b-48e1-af21-051aa98faa5b";
                                            }
                                            else if (String.Compare(functionGuidInAD, "d5463fda-20ce-41b2-8709-d64ef1dcff26", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                re = true;
                                                functionElementNum = "d5463fda-20ce-41b2-8709-d64ef1dcff2b";
                                            }
                                            else
                                                re = false;
                                        }
                                    }
                                    // With Tiger, all the function blocks becomes multi instance and hence, no more settings matter. We need to retrieve these msg.
                                    // Construct the way like RES670.
                                    // Original Settings: Function1_Settings, Function1_Measurements, Function2_Settings, Function2_Measurements                                
                                    // Settings: Function1_Settings, Function2_Settings,                             Measurements: Function1_Measurements, Function_Measurements
                                    if (!String.IsNullOrEmpty(iec61850Name) && String.Compare(iec61850Name, "Settings", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        // Remapping happens only for a block whose last Name ended
                                        // in "Settings". The guidPairs property is read from the
                                        // parent IED object, despite the variable name.
                                        parameterValue = string.Empty;
                                        IPCMNavigatorStructureObject funcNso = ConPackUtilities.GetParentNso(nso, DataStructureObjectType.IED);
                                        if (funcNso != null)
                                        {
                                            if (funcNso.Dso.HasProperty("guidPairs") && funcNso.Dso.GetPropertyValue("guidPairs") != null)
                                            {
                                                parameterValue = funcNso.Dso.GetPropertyValue("guidPairs").ToString();
                                                // guidPairs holds ':'-separated entries of the form
                                                // "guid,guid". For "a,b:c,d" with functionGuidInAD
                                                // "c", the entry "c,d" is found and the key becomes
                                                // "d".
                                                if (!String.IsNullOrEmpty(parameterValue) && parameterValue.Contains(functionGuidInAD + ","))
                                                {
                                                    // Tiger FunctioGuids
                                                    string[] FunctioGuids = parameterValue.Split(':');
                                                    for (int ind = 0; ind < FunctioGuids.Length; ind++)
                                                    {
                                                        if (FunctioGuids[ind].Contains(functionGuidInAD))
                                                        {
                                                            string[] SettingGuid = FunctioGuids[ind].Split(',');
                                                            functionGuidInAD = SettingGuid[1].ToLower();
                                                            // Clearing the name stops later Nodes from being
                                                            // remapped until a new Name element is read.
                                                            iec61850Name = string.Empty;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The lists are reused for each Node. Clearing them is safe
                                    // because AddRange below copies the elements into the cache
                                    // lists.
                                    paramsData.Clear();
                                    paramsData1.Clear();
                                    // No need to move the pointer. remove the moveNext.
                                    isNodeProcessed = false;
                                    // Starts on the Node element itself, so the first pass only
                                    // checks the stop condition before reading on.
                                    do
                                    {
                                        isNodeProcessed = false;
                                        _parameterInnerLooperCount++;
                                        // if the Inner Node == Parameters, it means it is end of processing for current Function. break out and move to the next node 
                                        if (xmlTextReader.Prefix.Equals("commonSA") && xmlTextReader.LocalName.Equals("Parameters") && xmlTextReader.NodeType == XmlNodeType.EndElement || xmlTextReader.Prefix.Equals("commonSA") && xmlTextReader.LocalName.Equals("Object"))
                                            break;

                                        if (xmlTextReader.Prefix.Equals("commonSA") && xmlTextReader.LocalName.Equals("Parameter") && xmlTextReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            cases = xmlTextReader.GetAttribute("cases");
                                            // ReadOuterXml returns the whole Parameter element and
                                            // leaves the reader on the next node. isNodeProcessed
                                            // then skips the extra Read in the loop condition, so
                                            // no node is lost.
                                            originalValue = xmlTextReader.ReadOuterXml();
                                            isNodeProcessed = true;
                                            parameterValue = string.Empty;
                                            string multiplerNativeName = string.Empty;
                                            decimal multiply = new decimal(1);
                                            // A plain text replace: only the exact form unit="°C"
                                            // gains the absolutetemperature conversion attribute.
                                            originalValue = originalValue.Replace("unit=\"°C\"", "unit=\"°C\" unitConversion=\"absolutetemperature\"");
                                            if (originalValue.Contains("Parameter name"))
                                            {
                                                // Takes the text between the first pair of quotes
                                                // after "Parameter name". For <commonSA:Parameter
                                                // name="X.Y" ...> this gives X.Y.
                                                int nameStart = originalValue.IndexOf('"', originalValue.IndexOf("Parameter name", StringComparison.Ordinal)) + 1;
                                                multiplerNativeName = originalValue.Substring(nameStart, originalValue.IndexOf('"', nameStart) - nameStart);
                                                // Searches the Multiplier children by Name, ignoring
                                                // case, and parses the value with invariant culture.
                                                // If nothing matches, the multiplier stays 1.
                                                // Hashtable.Add throws on a repeated name, and the
                                                // outer catch turns that into a null result.
                                                foreach (XmlNode node in nodes)
                                                {
                                                    foreach (XmlNode childNode in node.ChildNodes)
                                                    {
                                                        if (string.Equals(childNode.Attributes["Name"].Value.ToString(), multiplerNativeName, StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            multiply = Convert.ToDecimal(childNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                                                            paramMultiplers.Add(multiplerNativeName, multiply);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            PST.ParameterData p = null;
                                            p = new PST.ParameterData(cases, originalValue, rm, nso, multiply);
                                            // For the active setting group parameter, a NumOfSG
                                            // parameter is built whose value is ActSG's maximum.
                                            // It has a fresh GUID on every parse and is added
                                            // ahead of ActSG itself.
                                            if (String.Compare(p.NativeName, "LD0.LLN0.SGCB.ActSG", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                string maxvalue = (p.MaximumValue).ToString();
                                                Guid newguid= Guid.NewGuid();
                                                string datatosend = "<commonSA:Parameter name=\"LD0.LLN0.SGCB.NumOfSG\" guid=\"" + newguid.ToString() + "\" xmlns:commonSA=\"commonSA.dravevio.com\"><commonSA:Value>" + maxvalue + "</commonSA:Value></commonSA:Parameter>";
                                                PST.ParameterData p1 = null;
                                                p1 = new PST.ParameterData("0", datatosend, rm, nso);
                                                paramsData.Add(p1);
                                            }
                                            // From here on, the Ind and SPCSO checks test the
                                            // native name, because IEC61850Name is overwritten
                                            // with it.
                                            p.IEC61850Name = p.NativeName;
                                            if (IsIPAddress(p.NativeName))
                                            {
                                                // Gives the six IP address parameters a dotted
                                                // four-part display mask.
                                                p.Format = "##0.##0.##0.##0";
                                            }
                                            // Disturbance recorder parameters always stay in the
                                            // main list, even for the three split GUIDs.
                                            if (p.Category == ParameterFunction.Disturbance_Recorder)
                                            {
                                                paramsData.Add(p);
                                            }
                                            else
                                            {
                                                // For the split GUIDs, names containing Ind go to
                                                // the main list, names containing SPCSO go to the
                                                // companion list, and all others go to the main
                                                // list.
                                                if (re)
                                                {
                                                    if (p.IEC61850Name.Contains("Ind"))
                                                    {
                                                        paramsData.Add(p);
                                                    }
                                                    else if (p.IEC61850Name.Contains("SPCSO"))
                                                    {
                                                        paramsData1.Add(p);
                                                    }
                                                    else
                                                    {
                                                        // Include LEDs ALL, PICKUP, TRIP 
                                                        paramsData.Add(p);
                                                    }
                                                }
                                                else
                                                {
                                                    paramsData.Add(p);
                                                }
                                            }
                                        }
                                    }
                                    while (isNodeProcessed || xmlTextReader.Read());
                                    if (paramsData.Count > 0)
                                    {
                                        if (!collectedParameters.ContainsKey(devicenso))
                                        {
                                            collectedParameters.Add(devicenso, new Dictionary<string, List<IParameterTypeData>>());
                                        }
                                        // The parameters go under the requested functionGuid when
                                        // the Node's GUID equals level4guid. Because both strings
                                        // are empty unless set, a Node read before any guid
                                        // attribute also lands under functionGuid.
                                        if (level4guid.Equals(functionGuidInAD) && !collectedParameters[devicenso].ContainsKey(functionGuid))
                                        {
                                            collectedParameters[devicenso].Add(functionGuid, new List<IParameterTypeData>());
                                        }
                                        else if (!collectedParameters[devicenso].ContainsKey(functionGuidInAD))
                                        {
                                            collectedParameters[devicenso].Add(functionGuidInAD, new List<IParameterTypeData>());
                                        }
                                        if (level4guid.Equals(functionGuidInAD))
                                        {
                                            collectedParameters[devicenso][functionGuid].AddRange(paramsData);
                                        }
                                        else
                                        {
                                            collectedParameters[devicenso][functionGuidInAD].AddRange(paramsData);
                                        }
                                    }
                                    if (paramsData1.Count > 0)
                                    {
                                        // Companion SPCSO parameters accumulate under
                                        // functionElementNum in the same device dictionary.
                                        if (!collectedParameters[devicenso].ContainsKey(functionElementNum))
                                        {
                                            collectedParameters[devicenso].Add(functionElementNum, new List<IParameterTypeData>());
                                        }
                                        collectedParameters[devicenso][functionElementNum].AddRange(paramsData1);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message, Category.Message);
                        return null;
                    }
                    finally
                    {
                        // Only the reference is dropped; the resource manager is not otherwise
                        // released here.
                        rm = null;
                    }

                    // Adds the elapsed ticks of the parse to the running _parameterTypeDataReading
                    // total.
                    long recreationStartAt = DateTime.Now.Ticks;
                    recreationStartAt = recreationStartAt - recreateStart.Ticks;
                    _parameterTypeDataReading += recreationStartAt;
                    // The IED's ParamMutliplers property is replaced with this parse's table, and
                    // its spec is created first when the property is missing.
                    if (iednso.Dso.DataStructureObjectType == DataStructureObjectType.IED)
                    {
                        if (!iednso.Dso.HasProperty("ParamMutliplers"))
                        {
                            iednso.Dso.CreatePropertySpec(new PropertySpec("ParamMutliplers", typeof(Hashtable)));
                            iednso.Dso.SetPropertyValue("ParamMutliplers", paramMultiplers);
                        }
                        else
                        {
                            iednso.Dso.SetPropertyValue("ParamMutliplers", paramMultiplers);
                        }
                    }
                    // After a successful parse, the requested function's cached list is returned.
                    // A function not found in the file falls through to null.
                    if (collectedParameters.ContainsKey(devicenso) && collectedParameters[devicenso].ContainsKey(functionGuid))
                        return collectedParameters[devicenso][functionGuid].ToArray();
                }
                else
                {
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Message);
                    return null;
                }

            }
            else
                return null;
            
            return null;
        }

       /// <summary>
       /// Exact, case-sensitive match against the six NamPlt IP-related native names; any other
       /// name returns false.
       /// </summary>
       public virtual bool IsIPAddress(string nativeName)
        {
           switch (nativeName)
             {
                case "LD0.LLN0.NamPlt.eIp":
                case "LD0.LLN0.NamPlt.eIpSubNet":
                case "LD0.LLN0.NamPlt.eIpFront":
                case "LD0.LLN0.NamPlt.eIpSNTPpri":
                case "LD0.LLN0.NamPlt.eIpSNTPsec":
                case "LD0.LLN0.NamPlt.eIpGateWay":
                    return true;
                default:
                   return false;
             }
       }

       #region multiple FBs

       /// <summary>
       /// Returns a new list, in the original order, of the parameters whose IEC61850Name yields
       /// instanceNum through GetDONumber; an empty input gives an empty list.
       /// </summary>
       private List<IParameterTypeData> FetchLogicFBParameters(List<IParameterTypeData> parameterArray, int instanceNum)
        {
            List<IParameterTypeData> logiclist = new List<IParameterTypeData>();
            foreach (IParameterTypeData p in parameterArray)
            {
                if (GetDONumber(p.IEC61850Name) == instanceNum)
                {
                    logiclist.Add(p);
                }
            }
            return logiclist;
        }


        #endregion

        #region Explicitly used for further processing when function level SettingGroup 
        /// <summary>
        /// Gets the NSOs with setting groups.
        /// </summary>
        /// <param name="nso">The NSO.</param>
        /// <returns>possible setting groups to combine with parameters</returns>
        public Dictionary<Guid, Dictionary<Guid, Boolean>> GetNsosWithSettingGroups(IPCMNavigatorStructureObject nso)
        {
            try
            {
                // A miss for either this device or this object triggers a walk of all function
                // objects beneath nso, calling GetMenu on each.
                Guid devicenso = GetParentIEDNso(nso).GuidValue;
                if( !nsosWithSGs.ContainsKey(devicenso) || !nsosWithSGs[devicenso].ContainsKey(nso.GuidValue) )
                {
                    new PCMToolMessage("Tiger object: The SGHash was not initialized yet!! Have to do some XML reading " , Category.Warning, "", nso.Caption);
                    ArrayList functionsOralllogic = new ArrayList();
                    functionsOralllogic.AddRange(GetFunctionChilds(nso));
                    DateTime menuForCommunicationphase1Start = DateTime.Now;
                    foreach ( IPCMNavigatorStructureObject nsoo in functionsOralllogic )
                    {
                        GetMenu(nsoo);
                    }
                    long mencomstart = DateTime.Now.Ticks;
                    mencomstart = mencomstart - menuForCommunicationphase1Start.Ticks;
                    // Adds the ticks spent in those GetMenu calls to extraMenuBuilding.
                    extraMenuBuilding += mencomstart;
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported. nsosWithSGs is returned either way, as it stands after
                // any GetMenu calls.
                new PCMToolException(ex);
            }
            return nsosWithSGs;
        }
        #endregion


        /// <summary>
        /// Gets the function Childs.
        /// </summary>
        /// <param name="nso">The NSO.</param>
        /// <returns></returns>
        private ArrayList GetFunctionChilds(IPCMNavigatorStructureObject nso)
        {
            ArrayList children = new ArrayList();
            // A Function by Dso type or a LogicFunction by object type is collected without
            // looking at its children. Any other object is searched recursively, and a leaf that
            // is neither adds nothing.
            if ((nso.Dso.DataStructureObjectType == DataStructureObjectType.Function) || (nso.PCMObjectType.Type == DataStructureObjectType.LogicFunction))
            {
                children.Add(nso);
            }
            else
            {
                if (nso.GetAllNodesOnObject().Length > 0)
                {
                    foreach (IPCMNavigatorStructureObject obj in nso.GetAllNodesOnObject())
                    {
                        children.AddRange(GetFunctionChilds(obj));
                    }
                }
            }
            return children;
        }




       /// <summary>
       /// Gets the selected interface version.
       /// </summary>
       /// <param name="nso">The NSO.</param>
       /// <returns></returns>
       public ParameterTypeDataInterfaceVersion GetSelectedInterfaceVersion(IPCMNavigatorStructureObject nso)
       {
           // Always Version3, whatever object is passed.
           return ParameterTypeDataInterfaceVersion.Version3;
       }

       /// <summary>
       /// Gets the parameter dispatcher.
       /// </summary>
       /// <param name="nso">The NSO.</param>
       /// <returns></returns>
       public IPCMParameterDispatcher GetParameterDispatcher(IPCMNavigatorStructureObject nso)
       {
           // A new dispatcher is created for the given object on every call.
           return new ParameterDispatcher.ParameterDispatcher(nso);
       }

       /// <summary>
       /// Gets the selected IPCM parameter dispatcher interface version.
       /// </summary>
       /// <returns></returns>
       public IPCMParameterDispatcherInterfaceVersion GetSelectedIPCMParameterDispatcherInterfaceVersion()
       {
           // Always Version3.
           return IPCMParameterDispatcherInterfaceVersion.Version3;
       }
       #endregion
    }
}
