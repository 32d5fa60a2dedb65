/*
 * Builds the parameter type data for a function-block node of an IED. It reads parameter
 * definitions from an XML description file and resolves their texts through a file-based resource
 * set for the project's language and standard. The node's FunctionID is split into
 * block-id/version pairs. The IED variant and application design are settled, with a selection
 * dialog when no order-code data exists. The language directory falls back to EN and the standard
 * directory to IEC when missing. Parsed results are cached in collectedParameters per IED guid and
 * revision key, so a later call for the same blocks can answer from the cache without reparsing
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Resources;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    internal partial class REM601ObjectType : IPCMCDSDispatcherBroker, 
                                    IPCMCDSTypeDataBroker,
                                    IPCMParameterDispatcherBrokerWithIedNso,
                                    IPCMParameterTypeDataBroker, 
                                    IPCMParameterTypeDataInterfaceVersionBroker,
                                    IPCMParameterDispatcherInterfaceVersionBroker,
                                    IPCMParameterForCommunicationBroker, 
                                    IPCMGetLanguageMappedParameterDataBroker,
                                    IPCMSCLHandler, 
                                    ISCLTypeDataBroker, 
                                    ISCLDispatcherBroker, 
                                    IPCMMenuForCommunicationBroker, 
                                    IPCMStructureHooks,
                                    IPCMDocumentViewer,
                                    IPropertyDescriptorBroker,
                                    IPCMObjectType_v4, IPCMObjectType_v3, IPCMObjectType_v2, IPCMObjectType, 
                                    IPCMProjectExplorerControl_v2, IPCMProjectExplorerControl, 
                                    IPCMConfigurationWizardBroker, 
                                    IPCMCommunicationMode_v2,  
                                    IPCMIedOnlineHelp, 
                                    IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization, 
                                    IDisposable,
                                    IPCMIEDConnectionStatus, 
                                    IPCMTemplateBroker,

                                    IPCMEventListDispatcherBroker,

                                    IPCMEVTCapabilityBroker,
                                    IPCMTransactionDispatcherBroker,
                                    IPCMSignalMonitoringDispatcherBroker,
                                    IPCMSMTCapabilityBroker,
                                    IPCMDRDispatcherBroker_V2,
                                    IPCMDRDispatcherBroker,

                                    IPCMProjectHooks
    {
        // Returns null for nodes that are not IED function objects, when FunctionID is empty or
        // has no underscore, when the description or resource file is missing, or when nothing
        // matched; resourceFileDirectory receives the resource file's directory once it is
        // resolved.
        IParameterTypeData[] IPCMGetLanguageMappedParameterDataBroker.GetLanguageMappedParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            //guid is being passed here currently representing the whole IED
            XmlTextReader xReader = null;
            ResourceManager resManager = null;
            string functionID = string.Empty;
            string funcRev = string.Empty;
            string lnName = string.Empty;
            string lnPrefix = string.Empty;
            string cdcRev = string.Empty;
            // Separator between several profile ids packed into one FunctionID value; it is
            // matched as a whole string, not as single characters.
            string[] orgProfileFilters = new string[1] { "|PSTFilterFBRevSeparatorCOM600|" };
            string[] profileFilters;
            List<string> fBIDs = new List<string>();
            List<string> fBVersions = new List<string>();
            string fBID = string.Empty;
            string fbVerAndHex = string.Empty;
            #region IPCMGetLanguageMappedParameterDataBroker
            string path = string.Empty;
            string lnsPath = string.Empty;
            resourceFileDirectory = string.Empty;
            IPCMNavigatorStructureObject iedNSO = null;
            System.Collections.ArrayList returnDataArray = new System.Collections.ArrayList();

            // The cache key is the parent IED's guid, so all function nodes of one IED share one
            // cache entry in collectedParameters.
            Guid guid = GetParentIEDNso(nso).GuidValue;
            // Only function-block nodes carry the FunctionID property this method needs; every
            // other node type falls to the else branch and gets null.
            if (nso.PCMObjectType.Type == DataStructureObjectType.PCM_IEDFunctionObjectType)
            {
                try
                {
                    // Properties are read only when present, so a missing FunctionID leaves the
                    // empty string, which later causes a null result.
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                    {
                        functionID = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                    }
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                    {
                        funcRev = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");
                    }
                    string[] strToSplit;
                    // Example: "A_1|PSTFilterFBRevSeparatorCOM600|B_2" gives the pieces "A_1" and
                    // "B_2"; RemoveEmptyEntries drops empty pieces from leading, trailing or
                    // doubled separators.
                    if (functionID.Contains(orgProfileFilters[0]))
                    {
                        strToSplit = functionID.Split(orgProfileFilters, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        strToSplit = new string[1] { functionID };
                    }

                    string tempFunctionID = "";
                    // Each piece is split at its last underscore into a block id and a version,
                    // kept at matching indexes in fBIDs and fBVersions. For example, "XYZ_2_0A"
                    // becomes id "XYZ_2" and version "0A". A piece without an underscore keeps its
                    // full text as the id with an empty version.
                    foreach (string profileConfigId in strToSplit)
                    {
                        tempFunctionID = profileConfigId;
                        fbVerAndHex = "";
                        if (profileConfigId.Contains("_"))
                        {
                            fbVerAndHex = (profileConfigId.Substring(profileConfigId.LastIndexOf("_") + 1));
                            tempFunctionID = profileConfigId.Substring(0, profileConfigId.LastIndexOf("_"));
                        }
                        fBIDs.Add(tempFunctionID);
                        fBVersions.Add(fbVerAndHex);
                    }
                    #region "Check for CEI Variant (set in COM600 config / Online for COM600?)"
                    // The IED node is needed both to decide the variant and to store IEDVariant
                    // and SCLConfigVersion on its data object.
                    iedNSO = ConPackUtilities.ConPackUtilities.GetParentIEDNso(nso);
                    bool useOnlineDesign = false;
                    // Check if in offline mode
                    if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(iedNSO) == null
                        && ConPackUtilities.ConPackUtilities.OrderNumber == null)
                    {
                        // appdata_version is shared state: once a design was chosen, later calls
                        // reuse it and the dialog is not shown again.
                        if (appdata_version == "")
                        {
                            // The dialog is modal; Application.DoEvents afterwards lets pending UI
                            // messages run before processing continues.
                            ConPackUtilities.AppDesignSelection appDsb = new ConPackUtilities.AppDesignSelection(nso);
                            appDsb.ShowDialog();
                            appdata_version = appDsb.GetSelectedApplicationDesign();
                            appDsb = null;
                            Application.DoEvents();
                            // The selection is expected as "design,variant": the part after the
                            // first comma becomes IEDVariant and the part before it becomes
                            // appdata_version. A result without a comma throws here and lands in
                            // the outer catch.
                            IEDVariant = appdata_version.Split(',')[1].ToString();
                            appdata_version = appdata_version.Split(',')[0].ToString();
                            if (iedNSO != null 
                                && iedNSO.Dso.DataStructureObjectType == DataStructureObjectType.PCM_IEDObjectType
                                && iedNSO.Dso.HasProperty("IEDVariant"))
                            {
                                iedNSO.Dso.SetPropertyValue("IEDVariant", IEDVariant);
                            }
                        }
                        // Setting this flag makes the language path below use appdata_version
                        // instead of the ConPack version from the order code.
                        useOnlineDesign = true;
                    }
                    // Check for IEC column in Online Mode
                    else if ((iedNSO.Dso.HasProperty("OrderCode"))
                        && (0 == string.Compare(iedNSO.Dso.GetPropertyValue("OrderCode").ToString().Substring(6,1), "J", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The variant is CEI when the seventh character (index 6) of OrderCode is
                        // "J", ignoring case. An order code shorter than seven characters throws,
                        // and the outer catch reports invalidProperties.
                        IEDVariant = "CEI";
                        if (iedNSO != null
                            && iedNSO.Dso.DataStructureObjectType == DataStructureObjectType.PCM_IEDObjectType
                            && iedNSO.Dso.HasProperty("IEDVariant"))
                        {
                            iedNSO.Dso.SetPropertyValue("IEDVariant", IEDVariant);
                        }
                    }
                    #endregion
                    try
                    {
                        // The current SCLConfVersion is written to the IED before the
                        // description-file path is looked up.
                        if (iedNSO.Dso.HasProperty("SCLConfigVersion"))
                        {
                            iedNSO.Dso.SetPropertyValue("SCLConfigVersion", SCLConfVersion);
                        }
                        // If GetADFilePath throws, the catch below returns null at once, so no
                        // parsing happens without a description-file path.
                        path = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                    }
                    catch
                    {
                        useOnlineDesign = true;
                        path = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
                        return null;
                    }

                    ConPackUtilities.OrderCodeVersionInfo iedVi = null;
                    // The language directory is description directory, then version, then
                    // "Language Support", then the language. In this branch the version comes from
                    // the order-code info, and the path stays empty if that info is null.
                    if (!useOnlineDesign)
                    {
                        iedVi = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                        if (iedVi != null)
                        {
                            lnsPath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso),
                                iedVi.ConPack_Version), "Language Support");
                            lnsPath = Path.Combine(lnsPath, ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                        }
                    }
                    else
                    {
                        lnsPath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso),
                            appdata_version), "Language Support");
                        lnsPath = Path.Combine(lnsPath, ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                    }

                    // A missing language directory is reported as information only, and the path
                    // is rebuilt with "EN" in place of the language.
                    if (Directory.Exists(lnsPath) == false)
                    {
                        new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " +
                                        ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " +
                                        resourceManager.GetString("defaulting"),
                                        Category.Information, "", nso.Caption);
                        if (!useOnlineDesign)
                        {
                            if (iedVi != null)
                            {
                                lnsPath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso),
                                    iedVi.ConPack_Version), "Language Support");
                                lnsPath = Path.Combine(lnsPath, "EN");
                            }
                        }
                        else
                        {
                            lnsPath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso),
                                appdata_version), "Language Support");
                            lnsPath = Path.Combine(lnsPath, "EN");
                        }

                    }


                    // The standard name adds one more directory level below the language
                    // directory.
                    lnsPath = Path.Combine(lnsPath, ConPackUtilities.ConPackUtilities.GetStandard(nso));

                    if (Directory.Exists(lnsPath) == false)
                    {
                        new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + 
                                        ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " +
                                        resourceManager.GetString("defaulting"),
                                        Category.Information, "", nso.Caption);

                        // Falls back to a sibling "IEC" directory under the same language
                        // directory.
                        lnsPath = Path.Combine(Directory.GetParent(lnsPath).FullName, "IEC");

                    }
                    if (nso != null)
                    {
                        // The resource file path from ConPackUtilities sets the directory actually
                        // used. resFileName keeps the base name without ".resources", because
                        // CreateFileBasedResourceManager expects a base name and a directory.
                        lnsPath = ConPackUtilities.ConPackUtilities.GetResourceFilePath(nso);
                        resFileName = Path.GetFileName(lnsPath);
                        resFileName = resFileName.Replace(".resources", "");
                        lnsPath = Path.GetDirectoryName(lnsPath);
                        
                    }

                    // The out parameter is assigned here, so a later return still reports the
                    // directory found.
                    resourceFileDirectory = lnsPath;

                    // Cache lookups and the parse both key on "id_version", which exists only when
                    // FunctionID contains an underscore; otherwise null is returned.
                    if (functionID.Contains("_"))
                    {
                            // The cache answers only if every block id/version pair is present for
                            // this IED. The first missing key clears that IED's whole cache and
                            // falls through to a full reparse of the description file.
                            if (collectedParameters.ContainsKey(guid))
                            {
                                newCollection = new List<IParameterTypeData>();
                                int fBIDsCount = -1;
                                bool keyNotFound = true;
                                foreach (string fBIDStr in fBIDs)
                                {
                                    fBIDsCount++;
                                    // fBIDs and fBVersions share indexes, so id + "_" + version
                                    // rebuilds the original piece. For example, "XYZ_2" and "0A"
                                    // give "XYZ_2_0A", which must equal a revision name read from
                                    // the XML.
                                    if (collectedParameters[guid].ContainsKey(fBIDStr + "_" + fBVersions[fBIDsCount]))
                                    {
                                        newCollection.AddRange(collectedParameters[guid][fBIDStr + "_" + fBVersions[fBIDsCount]]);
                                    }
                                    else
                                    {
                                        collectedParameters[guid].Clear();
                                        keyNotFound = false;
                                        break;
                                    }
                                }
                                // Reached only when the loop finished without a miss, so the
                                // cached lists are concatenated in FunctionID order.
                                if (keyNotFound)
                                {
                                    return newCollection.ToArray();
                                }
                            }
                    }
                    else
                    {
                        return null;
                    }

                }
                catch
                {
                    // Any failure in the block above is reported, and execution continues. With an
                    // empty path or resource name, the file check below fails and reports
                    // invalidPath.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"),
                                   Category.Exception);
                }

                // Without a FunctionID there is nothing to match revision keys against.
                if (String.IsNullOrEmpty(functionID))
                {
                    return null;
                }

                // Both the XML description file and the .resources file must exist before any
                // parsing starts.
                if (File.Exists(path) && File.Exists(Path.Combine(lnsPath, resFileName + ".resources")))
                {
                    try
                    {
                        xReader = new XmlTextReader(path);
                        // A null XmlResolver stops the reader from resolving external DTDs or
                        // entities while loading the file.
                        xReader.XmlResolver = null;
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message,
                                       Category.Exception);
                        return null;
                    }
                    try
                    {
                        // The file-based resource manager reads resFileName.resources from
                        // lnsPath, with no custom resource set type.
                        resManager = ResourceManager.CreateFileBasedResourceManager(resFileName, lnsPath, null);
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + ex.Message,
                                       Category.Exception);
                        return null;
                    }
                    List<IParameterTypeData> parameterTypeData = new List<IParameterTypeData>();
                    #region First Loop


                    // Timing starts only once both reader and resources are open; the elapsed
                    // ticks are added to parameterTypeDataReading after the loop.
                    if (resManager == null)
                    {
                        return null;
                    }
                    DateTime dt1 = DateTime.Now;


                    // Reads the document node by node until the first node whose local name is
                    // "Services", ignoring case; everything after that node is never read.
                    while (xReader.Read())
                    {
                        parameterLooperCount++;
                        if (String.Compare(xReader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            break;
                        }
                        // The text node after a commonSA:Name start tag holds the revision name
                        // that becomes the cache key for the parameters that follow.
                        if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Name")
                            && xReader.NodeType != XmlNodeType.EndElement)
                        {
                            xReader.Read();
                            cdcRev = xReader.Value;

                        }
                        fbVerAndHex = cdcRev.Substring(cdcRev.LastIndexOf("_") + 1);

                        // Each commonSA:Node start tag begins a new logical node, whose parameters
                        // are collected afresh into parameterTypeData.
                        if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Node")
                        && xReader.NodeType != XmlNodeType.EndElement)
                        {
                            lnName = xReader.GetAttribute("name");

                            //Replacing spaces, parentheses, commas and slashes in LNName
                            if (lnName.Contains(" "))
                            {
                                lnName = lnName.Replace(" ", "");
                            }
                            if (lnName.Contains("("))
                            {
                                lnName = lnName.Replace("(", "");
                            }
                            if (lnName.Contains(")"))
                            {
                                lnName = lnName.Replace(")", "");
                            }

                            if (lnName.Contains(","))
                            {
                                lnName = lnName.Replace(",", "");
                            }

                            if (lnName.Contains("/"))
                            {
                                lnName = lnName.Replace("/", "");
                            }
                            // The list is reused for each logical node, and its contents are
                            // copied into the cache with AddRange before the next clear.
                            parameterTypeData.Clear();
                            #region LogicalNodeDetails
                            bool isDataFound = false;
                            // The inner loop walks the node's content until the closing
                            // commonSA:Parameters tag or any commonSA:Object node. When a
                            // Parameter was consumed, the loop condition skips xReader.Read(),
                            // because ReadInnerXml has already moved the reader to the following
                            // node. Reading again would skip a sibling Parameter.
                            do
                            {
                                isDataFound = false;
                                parameterInnerLooperCount++;
                                if ((xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Parameters")
                                && xReader.NodeType == XmlNodeType.EndElement)
                                || xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Object"))
                                {
                                    break;
                                }
                                if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Parameter")
                                    && xReader.NodeType != XmlNodeType.EndElement)
                                {
                                    isDataFound = true;
                                    xReaderLNParameters = string.Empty;
                                    xReader.GetAttribute(0);//Init Param Index
                                    string cases = xReader.GetAttribute("cases");
                                    // ReadInnerXml returns the element's inner markup and advances
                                    // past its end tag. That markup, the "cases" attribute, the
                                    // resource manager and the node are handed to
                                    // PST.ParameterData to build one entry.
                                    xReaderLNParameters = xReader.ReadInnerXml();
                                    parameterTypeData.Add(new PST.ParameterData(cases,
                                                                              xReaderLNParameters,
                                                                              resManager,
                                                                              nso));


                                }

                            } while (isDataFound ||
                                     xReader.Read());
                            // Parameters are stored under the most recent revision name. A
                            // revision appearing in several logical nodes collects all their
                            // parameters in one list.
                            if (parameterTypeData.Count > 0)
                            {
                                if (!collectedParameters.ContainsKey(guid))
                                {
                                    collectedParameters.Add(guid, new Dictionary<string, List<IParameterTypeData>>());
                                }
                                if (collectedParameters[guid].ContainsKey(cdcRev))
                                {
                                    collectedParameters[guid][cdcRev].AddRange(parameterTypeData);
                                }
                                else
                                {
                                    collectedParameters[guid].Add(cdcRev, new List<IParameterTypeData>());
                                    collectedParameters[guid][cdcRev].AddRange(parameterTypeData);
                                }
                            }

                            #endregion
                        }
                    }
                    // The reader is closed and the resource manager released before the cache is
                    // queried, so only cached lists are used below.
                    resManager = null;
                    xReader.Close();
                    #region Access Time
                    // Elapsed time is measured in DateTime ticks (100 ns each) and accumulated
                    // across calls in parameterTypeDataReading.
                    long accessTime;
                    accessTime = System.DateTime.Now.Ticks;
                    accessTime -= dt1.Ticks;

                    parameterTypeDataReading += accessTime;
                    #endregion
                    #endregion
                    // Same lookup as the cache path above, except that missing id/version keys are
                    // simply skipped instead of clearing the cache.
                    newCollection = new List<IParameterTypeData>();

                    int fBIDsCount1 = -1;
                    if (collectedParameters.ContainsKey(guid))
                    {
                        foreach (string fBIDStr in fBIDs)
                        {
                            fBIDsCount1++;
                            if (collectedParameters[guid].ContainsKey(fBIDStr + "_" + fBVersions[fBIDsCount1]))
                            {
                                newCollection.AddRange(collectedParameters[guid][fBIDStr + "_" + fBVersions[fBIDsCount1]]);
                            }
                        }
                    }
                    // An empty result falls through to the final return null instead of returning
                    // an empty array.
                    if (newCollection.Count > 0)
                    {
                        return newCollection.ToArray();
                    }
                }
                else
                {
                    // Reported when the description file or the resource file does not exist at
                    // the resolved paths.
                    new PCMToolMessage(resourceManager.GetString("invalidPath"),
                         Category.Exception);
                    return null;
                }
            }
            else
            {
                return null;
            }
            #endregion
            // Reached when parsing ran but no requested block revision yielded any parameters.
            return null;
        }
    }
}
