/*
 * Loads a device's parameter definitions and parameter menus from its application description XML
 * and file-based resource files, and supplies SCL type data for the same device tree.
 * GetLanguageMappedParametersForLNs resolves a resource directory for the language and standard,
 * then scans the description XML once. It groups parameters under the commonSA Name that precedes
 * them in collectedParameters, keyed by the parent IED's Guid, so later calls for that IED can be
 * answered from the cache. GetMenuUsingGuid builds a menu from a cached parameter XML file with
 * PST.MenuBuilder and extends it through AddSettingGroupParameterMenus. GetSCLTypeData keeps one
 * XmlDocument per object Guid and chooses an SCLTypeData variant from the frame version, while
 * GetParentIEDNso finds the enclosing IED for all of these paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.ObjectTypes;

using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    internal partial class REM601ObjectType: IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IPCMParameterDispatcherBrokerWithIedNso, IPCMParameterTypeDataBroker,
        IPCMParameterTypeDataInterfaceVersionBroker, IPCMParameterDispatcherInterfaceVersionBroker, IPCMParameterForCommunicationBroker, IPCMGetLanguageMappedParameterDataBroker, IPCMSCLHandler,
        ISCLTypeDataBroker, ISCLDispatcherBroker, IPCMMenuForCommunicationBroker, IPCMStructureHooks, DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer, IPropertyDescriptorBroker,
        IPCMObjectType_v4, IPCMObjectType_v3, IPCMObjectType_v2, IPCMProjectExplorerControl_v2, IPCMProjectExplorerControl, IPCMObjectType,
        DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker, DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2, IPCMIedOnlineHelp, IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization, IDisposable,
        DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMIEDConnectionStatus, IPCMTemplateBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface.IPCMEVTCapabilityBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker_V2, DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker, IPCMProjectHooks
    {
        #region IPCMLanguageMappedParameterDataBroker Members

        // Returns the parameters of an LN navigator object and sets resourceFileDirectory to the
        // folder the resources were taken from; any other object type gets null. FunctionID may
        // list several functions, each ending in a revision after its last underscore, and the
        // result joins their parameter lists in the order the functions appear.
        public IParameterTypeData[] GetLanguageMappedParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            XmlTextReader reader = null;
            ResourceManager rm = null;
            string fnIdPropVal = "";
            string curName = "";
            string lnName = "";
            string sResFilePath = "";
            string adFilePath = "";

            // Cache key for collectedParameters; every LN under the same IED shares one dictionary
            // of parameter lists.
            Guid tParKey = GetParentIEDNso(nso).GuidValue;

            // Marks the boundary between function entries inside one FunctionID value.
            String[] filterFBSeparator = new String[] { "|PSTFilterFBRevSeparatorCOM600|" };
            List<String> fnIdSplit = new List<String>();
            List<String> fnRevSplit = new List<String>();
            String tempFnId = "";
            String tempFnRev = "";
            // The out parameter is assigned up front, so it stays empty whenever the method leaves
            // before a resource directory is resolved.
            resourceFileDirectory = "";

            if (nso.PCMObjectType.Type == DataStructureObjectType.LN)
            {
                try
                {
                    // Read from the named property table only; when the property is absent,
                    // fnIdPropVal stays empty and the method later returns null.
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable")) fnIdPropVal = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable")) { string dummy = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"); }

                    String[] fnIdSplitArray;
                    // Example: "A_1|PSTFilterFBRevSeparatorCOM600|B_2" splits into "A_1" and
                    // "B_2", while a value without the separator, even an empty one, becomes a
                    // single entry.
                    if (fnIdPropVal.Contains(filterFBSeparator[0])) { fnIdSplitArray = fnIdPropVal.Split(filterFBSeparator, StringSplitOptions.RemoveEmptyEntries); }
                    else { fnIdSplitArray = new String[] { fnIdPropVal }; }

                    tempFnId = "";
                    foreach (String fnWithRevision in fnIdSplitArray)
                    {
                        tempFnId = fnWithRevision;
                        tempFnRev = "";
                        // The split is made at the last underscore so ids may contain underscores
                        // themselves: "FN_X_3" gives id "FN_X" and revision "3", and a value with
                        // no underscore gives revision "". fnIdSplit and fnRevSplit stay
                        // index-aligned, and later lookups rebuild the key as id + "_" + revision.
                        if (fnWithRevision.Contains("_"))
                        {
                            tempFnRev = fnWithRevision.Substring(fnWithRevision.LastIndexOf("_") + 1);
                            tempFnId = fnWithRevision.Substring(0, fnWithRevision.LastIndexOf("_"));
                        }
                        fnIdSplit.Add(tempFnId);
                        fnRevSplit.Add(tempFnRev);
                    }

                    bool autoAttachAppDesignSelectionDialog = false;
                    // Without order code information the application design version comes from a
                    // modal dialog. The dialog is shown only while appdata_version is empty, and
                    // the choice is kept in that field for later calls. The flag then routes every
                    // path below through appdata_version instead of the ConPack version.
                    if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                    {
                        if (appdata_version == "")
                        {
                            AppDesignSelection appDesignSelectionDialog = new AppDesignSelection(nso);
                            appDesignSelectionDialog.ShowDialog();
                            appdata_version = appDesignSelectionDialog.GetSelectedApplicationDesign();
                            appDesignSelectionDialog = null;
                            // Lets pending window messages be processed once the modal dialog has
                            // closed.
                            Application.DoEvents();
                        }
                        autoAttachAppDesignSelectionDialog = true;
                    }

                    try
                    {
                        adFilePath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                    }
                    catch
                    {
                        // If the description file path cannot be resolved, pc00_complete.xml under
                        // the description directory and appdata_version is used, and the
                        // appdata_version route is forced for the resource path too.
                        autoAttachAppDesignSelectionDialog = true;
                        adFilePath = System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), this.appdata_version), "pc00_complete.xml");
                    }

                    OrderCodeVersionInfo orderInfo = null;
                    // access the description files directory from the installation information if no application design version is selected.
                    if (!autoAttachAppDesignSelectionDialog)
                    {
                        orderInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                        if (orderInfo != null)
                            sResFilePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderInfo.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                    }
                    else
                        sResFilePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), this.appdata_version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                    // Language fallback: when no folder exists for the current language, a
                    // notification is raised and the "EN" folder under the same version is used.
                    if (!Directory.Exists(sResFilePath))
                    {
                        new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Notification, "", nso.Caption);
                        if (!autoAttachAppDesignSelectionDialog)
                        {
                            if (orderInfo != null)
                                sResFilePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderInfo.ConPack_Version), "Language Support"), "EN");
                        }
                        else
                            sResFilePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), this.appdata_version), "Language Support"), "EN");
                    }
                    // Appends the standard subfolder. If that folder is missing it is swapped for
                    // a sibling "IEC" folder, e.g. ...\Language Support\DE\X becomes ...\Language
                    // Support\DE\IEC.
                    sResFilePath = System.IO.Path.Combine(sResFilePath, ConPackUtilities.ConPackUtilities.GetStandard(nso));
                    if (!(Directory.Exists(sResFilePath)))
                    {
                        new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Notification, "", nso.Caption);
                        sResFilePath = System.IO.Path.Combine(Directory.GetParent(sResFilePath).FullName, "IEC");
                    }

                    // Published to the caller before the cache check, so a cached answer still
                    // reports the directory.
                    resourceFileDirectory = sResFilePath;

                    // A FunctionID without any underscore carries no revision and ends the call
                    // with null. Otherwise the cache is checked first, and every function key must
                    // be present for a cached answer.
                    if (fnIdPropVal.Contains("_"))
                    {
                        if (collectedParameters.ContainsKey(tParKey))
                        {
                            List<IParameterTypeData> collectedParametersForCalls = new List<IParameterTypeData>();
                            int ii = -1;
                            bool foundAllParameters = true;
                            foreach (String fnId in fnIdSplit)
                            {
                                ii++;
                                if (collectedParameters[tParKey].ContainsKey(fnId + "_" + fnRevSplit[ii]))
                                {
                                    collectedParametersForCalls.AddRange(collectedParameters[tParKey][fnId + "_" + fnRevSplit[ii]]);
                                }
                                else
                                {
                                    // On the first missing key the whole dictionary for this IED
                                    // is cleared before the XML is reread. Without this, the
                                    // rescan below would append to existing lists a second time,
                                    // because a repeated curName adds to its list instead of
                                    // replacing it.
                                    collectedParameters[tParKey].Clear();
                                    foundAllParameters = false;
                                    break;
                                }
                            }
                            if (foundAllParameters == true)
                                return collectedParametersForCalls.ToArray();
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    // Any exception in the block above is reported as a warning, and the method
                    // goes on with whatever values had been set by then.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Warning);
                }
                if (string.IsNullOrEmpty(fnIdPropVal)) return null;

                // Both the description XML and the AD_RES_PATH.resources file in the chosen
                // directory must exist, or an invalidPath warning is raised and null returned.
                if (System.IO.File.Exists(adFilePath) && System.IO.File.Exists(System.IO.Path.Combine(sResFilePath, AD_RES_PATH + ".resources")))
                {
                    try
                    {
                        reader = new XmlTextReader(adFilePath);
                        // With no resolver, external DTDs and entities referenced by the XML are
                        // not fetched.
                        reader.XmlResolver = null;
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message, Category.Warning);
                        return null;
                    }
                    try
                    {
                        // Looks up AD_RES_PATH.resources in sResFilePath; the null argument means
                        // the default ResourceSet type is used.
                        rm = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, sResFilePath, null);
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + ex.Message, Category.Warning);
                        return null;
                    }

                    List<IParameterTypeData> temp = new List<IParameterTypeData>();
                    if (rm == null)
                        return null;
                    // Elapsed ticks for the scan are added to parameterTypeDataReading once the
                    // reader is closed.
                    long now = DateTime.Now.Ticks;
                    // The scan stops at the first element named Services, compared
                    // case-insensitively, so only content before it is considered.
                    while (reader.Read())
                    {
                        parameterLooperCount++;
                        if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0) break;
                        // The text of a commonSA:Name element becomes curName, the key for the
                        // parameters that follow; it has the same id_revision form that the
                        // lookups rebuild.
                        if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Name") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            reader.Read();
                            curName = reader.Value;
                        }
                        lnName = curName.Substring(curName.LastIndexOf("_") + 1);
                        if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Node") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            String nodeName = reader.GetAttribute("name");
                            if (nodeName.Contains(" ")) nodeName = nodeName.Replace(" ", "");
                            if (nodeName.Contains("(")) nodeName = nodeName.Replace("(", "");
                            if (nodeName.Contains(")")) nodeName = nodeName.Replace(")", "");
                            if (nodeName.Contains(",")) nodeName = nodeName.Replace(",", "");
                            if (nodeName.Contains("/")) nodeName = nodeName.Replace("/", "");
                            // Each commonSA:Node starts a fresh group; temp is reused, so its
                            // parameters are copied into the cache below before the next node
                            // clears it.
                            temp.Clear();
                            bool continueFlag = false;
                            // Reads until the end tag of commonSA:Parameters or any
                            // commonSA:Object node. ReadOuterXml already moves the reader past the
                            // Parameter element, so continueFlag short-circuits the || and skips
                            // reader.Read(). Without it the node right after each parameter would
                            // be skipped.
                            do
                            {
                                continueFlag = false;
                                parameterInnerLooperCount++;
                                if (((reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameters") && reader.NodeType == XmlNodeType.EndElement)) || (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object")))
                                    break;
                                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameter") && reader.NodeType != XmlNodeType.EndElement)
                                {
                                    String cases = reader.GetAttribute("cases");
                                    String xml = reader.ReadOuterXml();
                                    continueFlag = true;
                                    // Each parameter is built from its cases attribute, its full
                                    // element markup, the resource manager for texts, and the
                                    // navigator object.
                                    PST.ParameterData parData = new PST.ParameterData(cases, xml, rm, nso);
                                    parData.IEC61850Name = parData.NativeName;
                                    // Parameters whose native name IsIPAddress accepts get a
                                    // dotted four-part numeric format mask.
                                    if (IsIPAddress(parData.NativeName))
                                    {
                                        parData.Format = "##0.##0.##0.##0";
                                    }
                                    temp.Add(parData);
                                }
                            }
                            while (continueFlag || reader.Read());

                            // Groups that held no parameters are not cached. A name seen again
                            // appends its parameters to the existing list, which is why the cache
                            // is cleared before a rescan.
                            if (temp.Count > 0)
                            {
                                if (collectedParameters.ContainsKey(tParKey) == false)
                                {
                                    collectedParameters.Add(tParKey, new Dictionary<String, List<IParameterTypeData>>());
                                }
                                if (collectedParameters[tParKey].ContainsKey(curName))
                                {
                                    collectedParameters[tParKey][curName].AddRange(temp);
                                }
                                else
                                {
                                    collectedParameters[tParKey].Add(curName, new List<IParameterTypeData>());
                                    collectedParameters[tParKey][curName].AddRange(temp);
                                }
                            }
                        }
                    }
                    // The reader is closed only on this path, after the whole scan has finished.
                    rm = null;
                    reader.Close();
                    long timetot = DateTime.Now.Ticks;
                    timetot -= now;
                    parameterTypeDataReading += timetot;

                    // After the rescan, functions still missing from the cache are skipped instead
                    // of failing. If none matched, control falls through to the final null.
                    List<IParameterTypeData> collectedParametersForCalls_NoCheck = new List<IParameterTypeData>();
                    int index = -1;
                    if (collectedParameters.ContainsKey(tParKey))
                    {
                        foreach (String fnId in fnIdSplit)
                        {
                            index++;
                            if (collectedParameters[tParKey].ContainsKey(fnId + "_" + fnRevSplit[index]))
                            {
                                collectedParametersForCalls_NoCheck.AddRange(collectedParameters[tParKey][fnId + "_" + fnRevSplit[index]]);
                            }
                        }
                    }
                    if (collectedParametersForCalls_NoCheck.Count > 0)
                        return collectedParametersForCalls_NoCheck.ToArray();
                }
                else
                {
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Warning);
                    return null;
                }
            }
            else
            {
                return null;
            }
            return null;
        }
        #endregion

        #region IPCMParameterMenuBroker Members

        // This control gets/updates the menu corresponding to the FunctionID and FunctionRevision values fetched from the nso.
        public IParameterMenu GetMenuUsingGuid(IPCMNavigatorStructureObject nso)
        {
            // Only bay control and bay protection objects are handled; any other type gets a
            // notification and null. The stopwatch times the whole call for the duration message
            // at the end.
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            XmlDocument xDoc = new XmlDocument();
            ResourceManager rm = null;
            String fnIdPropVal = String.Empty;
            String fnRevPropVal = String.Empty;
            String lnName = String.Empty;

            // These flags mark which standard binary menu is removed from the loaded document
            // further down.
            bool deleteModels = false;
            bool deleteModels2 = false;

            if (nso.PCMObjectType.Type == DataStructureObjectType.BayCntrl || nso.PCMObjectType.Type == DataStructureObjectType.BayProt)
            {
                try
                {
                    if (nso.Dso.HasProperty("FunctionID")) fnIdPropVal = (string)nso.Dso.GetPropertyValue("FunctionID");
                    if (nso.Dso.HasProperty("FunctionRevision")) fnRevPropVal = (string)nso.Dso.GetPropertyValue("FunctionRevision");
                    // Applies only to FunctionID values in Guid form, and only when
                    // IsRequiredToFixMonitoringMenu holds for the parent IED. Two ids are replaced
                    // by a partner id and set deleteModels, which drops the binary input menu.
                    // Those partner ids, when found directly, set deleteModels2, which drops the
                    // binary output menu. Matching ignores case.
                    if (fnIdPropVal.Contains("-") && ConPackUtilities.ConPackUtilities.IsRequiredToFixMonitoringMenu(GetParentIEDNso(nso)))
                    {
                        if (String.Compare(fnIdPropVal, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            fnIdPropVal = "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a";
                            deleteModels = true;
                        }
                        else if (String.Compare(fnIdPropVal, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            deleteModels2 = true;
                        }
                        else if (String.Compare(fnIdPropVal, "c7ee2203-c65b-48e1-af21-051aa98faa5b", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            fnIdPropVal = "c7ee2203-c65b-48e1-af21-051aa98faa5c";
                            deleteModels = true;
                        }
                        else if (String.Compare(fnIdPropVal, "c7ee2203-c65b-48e1-af21-051aa98faa5c", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            deleteModels2 = true;
                        }
                    }
                }
                catch
                {
                    // A failed property read is reported; fnIdPropVal keeps its prior value, and
                    // an empty one ends the call with null below.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Warning);
                }

                if (string.IsNullOrEmpty(fnIdPropVal)) return null;

                // Despite its name, this holds the application description file path; it is only
                // checked for existence, while the menu itself is read from the cache file.
                lnName = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                string sResFilePath = String.Empty;


                // Resource path resolution mirrors the LN method but has no appdata_version route.
                // Without order information the path stays empty until the standard segment is
                // appended.
                OrderCodeVersionInfo orderInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                if (orderInfo != null)
                    sResFilePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderInfo.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                if (!Directory.Exists(sResFilePath))
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Notification, "", nso.Caption);

                    if (orderInfo != null)
                        sResFilePath = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderInfo.ConPack_Version), "Language Support"), "EN");
                }
                sResFilePath = System.IO.Path.Combine(sResFilePath, ConPackUtilities.ConPackUtilities.GetStandard(nso));
                // Unlike the LN method, this fallback to the sibling "IEC" folder is triggered by
                // a missing .resources file, not a missing directory.
                if (!(System.IO.File.Exists(System.IO.Path.Combine(sResFilePath, AD_RES_PATH + ".resources"))))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Notification, "", nso.Caption);
                    sResFilePath = System.IO.Path.Combine(Directory.GetParent(sResFilePath).FullName, "IEC");
                }

                if (System.IO.File.Exists(lnName) && System.IO.File.Exists(System.IO.Path.Combine(sResFilePath, AD_RES_PATH + ".resources")))
                {
                    string xmlCacheFile;
                    // The parameter XML comes from the cache manager for this object, and an empty
                    // cache path ends the call with null.
                    PSTCacheManager cacheManager = new PSTCacheManager(nso);
                    xmlCacheFile = cacheManager.GetParameterCacheFilepath();

                    if (xmlCacheFile == string.Empty)
                    {
                        return null;
                    }
                    xDoc.XmlResolver = null;
                    xDoc.Load(xmlCacheFile);

                    // The document is passed by reference to FixMultipleMenus before the menu
                    // removals below.
                    FixMultipleMenus(ref xDoc);

                    if (deleteModels == true)
                    {
                        // Only the first matching menu element is removed.
                        XmlNodeList node1 = XMLHandler.GetXPathNodes(xDoc, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                        if (node1.Count > 0)
                        {
                            node1[0].ParentNode.RemoveChild(node1[0]);
                        }
                    }

                    if (deleteModels2 == true)
                    {
                        XmlNodeList node2 = XMLHandler.GetXPathNodes(xDoc, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                        if (node2.Count > 0)
                        {
                            node2[0].ParentNode.RemoveChild(node2[0]);
                        }
                    }

                    try
                    {
                        rm = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, sResFilePath, null);
                    }
                    catch
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Category.Warning);
                        return null;
                    }
                }
                else
                {
                    // Reaching this branch leaves rm null, so the check below returns null after
                    // the warning.
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Warning);
                }

                if (rm == null)
                    return null;

                PST.MenuBuilder mBuilder = new PST.MenuBuilder();
                DateTime start = DateTime.Now;
                // Builder time in ticks is added to _menubuilder.
                PST.ParameterMenu parMenu = (PST.ParameterMenu)mBuilder.GetMenu(xDoc, rm);
                long timetot2 = DateTime.Now.Ticks;
                timetot2 -= start.Ticks;
                _menubuilder += timetot2;

                // An empty caption is replaced with the object's caption; a null caption is left
                // as it is.
                if (parMenu.Caption != null && parMenu.Caption == "")
                {
                    parMenu.Caption = nso.Caption;
                }
                bool success = true;

                IParameterMenu retMenu = null;
                try
                {
                    // Receives the possibly substituted function id, the revision and the parent
                    // IED's Guid. If it throws, the unextended menu built above is returned
                    // instead.
                    retMenu = AddSettingGroupParameterMenus(parMenu, nso, fnIdPropVal, fnRevPropVal, GetParentIEDNso(nso).GuidValue);
                }
                catch
                {
                    success = false;
                }

                sw.Stop();
                new PCMToolMessage("GetMenuUsingGuid, duration: " + sw.ElapsedMilliseconds.ToString() + " ms.", Category.Notification);

                if (success)
                    return retMenu;
                else
                    return parMenu;
            }
            // Reached only when the object is neither a bay control nor a bay protection type.
            new PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Category.Notification);
            return null;
        }

        #endregion

        #region SCL Handling
        public void ExportSCL(IPCMNavigatorStructureObject nso, string fileName, Boolean includePrivateSectionsInExport)
        {
            // Exporting of SCL files is not handled by this type definitiion
        }

        public void ExportSCL(IPCMNavigatorStructureObject nso, string fileName)
        {
            // Exporting of SCL files is not handled by this type definition
        }

        public void ExportSCL(IPCMNavigatorStructureObject nso)
        {
            // Exporting of SCL files is not handled by this type definition
        }

        public void ImportSCL(IPCMNavigatorStructureObject nso, string fileName)
        {
            // Importing of SCL files is not handled by this type definition
        }

        public void ImportSCL(IPCMNavigatorStructureObject nso)
        {
            // Importing of SCL files is not handled by this type definition
        }
        #endregion

        private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            // Walks up from the given object, which is returned itself if it is an IED. Reaching
            // the root or a PDv ancestor first yields null, and so does any exception raised
            // during the walk.
            IPCMNavigatorStructureObject tSearchNso = selectedNso;

            try
            {
                while (tSearchNso.Dso.DataStructureObjectType != DataStructureObjectType.IED)
                {
                    tSearchNso = tSearchNso.GetParent();
                    if (tSearchNso == null || tSearchNso.Dso.DataStructureObjectType == DataStructureObjectType.PDv)
                    {
                        tSearchNso = null;
                        break;
                    }
                }
            }
            catch
            {
                tSearchNso = null;
            }

            return tSearchNso;
        }

        #region ISCLDispatcherBroker Members

        public DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcher GetDispatcher()
        {
            // A new dispatcher instance is created on each call.
            return new DRAVEVIO.PCM.COUGAR.SCLDispatcher.SCLDispatcher();
        }

        #endregion

        #region ISCLTypeDataBroker Members

        // Recursively deletes every recorded temporary folder and ignores errors. Because the try
        // encloses the loop, one failure stops the remaining deletions. The list is then set to
        // null, and GetSCLTypeData assigns a fresh one right after calling this.
        private void DeleteSCLDispatcherTempFiles()
        {
            try
            {
                foreach (String folder in l_SclDispTempFolders)
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
            catch { }
            l_SclDispTempFolders = null;
        }

        public ISCLTypeData GetSCLTypeData(IPCMNavigatorStructureObject nso)
        {
            string filePath = "";
            // Get database name from IED
            // strip extension
            // asign extension type
            try
            {
                // The SCL file name is the PCM database file name with an .scl extension, e.g.
                // ...\Bay1.db gives Bay1.scl, and it is looked for in the description directory.
                // If it is absent there, the parent IED's application description file is used
                // instead.
                filePath = Path.GetFileNameWithoutExtension(ConPackUtilities.ConPackUtilities.GetPCMDataBaseFilePath(GetParentIEDNso(nso))) + ".scl";
            }
            catch
            {
                // Not possible
            }
            if (string.IsNullOrEmpty(filePath) || !File.Exists(Path.Combine(GetDescriptionFileDirectory(nso), filePath)))
            {
                filePath = ConPackUtilities.ConPackUtilities.GetADFilePath(GetParentIEDNso(nso));
            }
            else
            {
                filePath = Path.Combine(GetDescriptionFileDirectory(nso), filePath);
            }
            // Records the chosen file path for this object's Guid, overwriting any earlier entry.
            if (!ht_ad_type_data.ContainsKey(nso.GuidValue))
            {
                ht_ad_type_data.Add(nso.GuidValue, filePath);
            }
            else
            {
                ht_ad_type_data[nso.GuidValue] = filePath;
            }

            // Move up to IED or PDv if the object is not there
            IPCMNavigatorStructureObject tSearchNso = nso;
            // Returns null when a PDv ancestor is reached before an IED, so no type data is
            // produced for such objects.
            while (tSearchNso.Dso.DataStructureObjectType != DataStructureObjectType.IED)
            {
                tSearchNso = tSearchNso.GetParent();

                if (tSearchNso.Dso.DataStructureObjectType == DataStructureObjectType.PDv)
                {
                    return null;
                }
            }

            if (ad_type_data_documents == null)
            {
                ad_type_data_documents = new Dictionary<Guid, XmlDocument>();
            }

            // Add entry to hashtable for this instance
            if (!ad_type_data_documents.ContainsKey(nso.GuidValue))
            {
                ad_type_data_documents.Add(nso.GuidValue, null);
            }

            // If the document belonging to this instance isn't loaded or is invalid
            if (ad_type_data_documents[nso.GuidValue] != null)
            {
                // A cached document is kept only if the last segment of its base URI matches the
                // last segment of filePath after upper-casing and trimming. For example,
                // C:\A\dev.SCL and D:\B\Dev.scl both give DEV.SCL, so the directory is not
                // compared. The two placeholder names differ, so a missing segment never counts as
                // a match.
                string[] document_nameparts = new Uri(ad_type_data_documents[nso.GuidValue].BaseURI).LocalPath.Split('\\');
                string document_name = "t_conf_1";
                string file_name = "t_conf_2";
                if (document_nameparts.Length > 0)
                {
                    document_name = document_nameparts[document_nameparts.Length - 1].ToUpperInvariant().Trim();
                }
                string[] file_nameparts = filePath.Split('\\');
                if (file_nameparts.Length > 0)
                {
                    file_name = file_nameparts[file_nameparts.Length - 1].ToUpperInvariant().Trim();
                }

                if (document_name != file_name)
                {
                    ad_type_data_documents[nso.GuidValue] = null;
                }
            }

            if (ad_type_data_documents[nso.GuidValue] == null)
            {
                // Whitespace is dropped and no resolver is set. A load failure shows a message box
                // and returns null.
                ad_type_data_documents[nso.GuidValue] = new XmlDocument();
                ad_type_data_documents[nso.GuidValue].PreserveWhitespace = false;
                ad_type_data_documents[nso.GuidValue].XmlResolver = null;

                try
                {
                    ad_type_data_documents[nso.GuidValue].Load(filePath);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("SCLTypeData::GetData - Could not load the SCL file." + Environment.NewLine + filePath);
                    return null;
                }

                // Cleanup all temporary SCLDispatcher folders
                DeleteSCLDispatcherTempFiles();
                l_SclDispTempFolders = new List<String>();
            }

            // Version 2.4, any major above 2, or 2.8 and later selects SCLTypeData_4. Any other
            // non-null version except 2.0 selects SCLTypeData_2, and 2.0 or a null version gets
            // the base SCLTypeData. Examples: 3.0 gives V4, 2.6 gives V2, 2.0 gives the base type.
            Version nsoVersion = nso.Kernel.PCMFrameVersion;
            if (nsoVersion != null && (nsoVersion.Major == 2 && nsoVersion.Minor == 4 || //Version -trial period of calculator and logic
                (nsoVersion.Major > 2 || (nsoVersion.Major >= 2 && nsoVersion.Minor >= 8)))) // There are changes in SCL api since 2.0
            {
                return GetV4SCLTypeData(nso);
            }
            else if (nsoVersion != null && !(nsoVersion.Major == 2 && nsoVersion.Minor == 0)) // Version with changes in SCL api (Selected FCD)
            {
                return GetV2SCLTypeData(nso);
            }

            return new SCLDispatcher.SCLTypeData(nso, ref l_SclDispTempFolders, ad_type_data_documents[nso.GuidValue]);
        }

        private ISCLTypeData GetV2SCLTypeData(IPCMNavigatorStructureObject nso)
        {
            // Relies on ad_type_data_documents already holding this object's document, which
            // GetSCLTypeData ensures before calling.
            return new SCLDispatcher.SCLTypeData_2(nso, ref l_SclDispTempFolders, ad_type_data_documents[nso.GuidValue]);
        }

        private ISCLTypeData GetV4SCLTypeData(IPCMNavigatorStructureObject nso)
        {
            // Same precondition as GetV2SCLTypeData: the document for this Guid must already be
            // loaded.
            return new SCLDispatcher.SCLTypeData_4(nso, ref l_SclDispTempFolders, ad_type_data_documents[nso.GuidValue]);
        }

        #endregion
    }
}
