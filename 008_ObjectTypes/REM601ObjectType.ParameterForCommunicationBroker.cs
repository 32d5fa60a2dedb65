/*
 * Builds parameter type data for a logical node by reading its function blocks from the product's
 * application design XML file, and returns through an out parameter the directory that holds the
 * matching resource file. The node's FunctionID property is split into block names and revisions.
 * Language and standard directories are then resolved, falling back to English and IEC. Results
 * come from collectedParameters, a cache kept across calls and keyed first by the parent IED's
 * Guid and then by each block's "name_revision" header. On a cache miss the XML is streamed once
 * and every parameter group it holds is cached; the requested blocks are then gathered from the
 * refreshed cache.
 */
#region using

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


using System.Drawing.Design;
using System.ComponentModel;


using System.Xml;
using System.Resources;
using System.IO;
using BOT = DRAVEVIO.PCM.ObjectTypes;

using DRAVEVIO.PCM.ObjectTypes;


using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.COUGAR.ConfigurationWizard;



using DRAVEVIO.PCM.Data.EnumTypes;

using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces;

#endregion

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    /// <summary>
    /// Represents Object Type for REM601 IED.
    /// </summary>
    internal partial class REM601ObjectType : IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IPCMParameterDispatcherBrokerWithIedNso,
                                       IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker, IPCMParameterDispatcherInterfaceVersionBroker,
                                       IPCMParameterForCommunicationBroker, IPCMGetLanguageMappedParameterDataBroker,
                                       IPCMSCLHandler, ISCLTypeDataBroker, ISCLDispatcherBroker,
                                       IPCMMenuForCommunicationBroker, IPCMStructureHooks, IPCMDocumentViewer, IPropertyDescriptorBroker,
                                       IPCMObjectType_v4, IPCMObjectType_v3, IPCMObjectType_v2,
                                       IPCMProjectExplorerControl_v2, IPCMProjectExplorerControl, IPCMObjectType,
                                       IPCMConfigurationWizardBroker, IPCMCommunicationMode_v2, IPCMIedOnlineHelp,
                                       IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization,
                                       IDisposable, IPCMIEDConnectionStatus, IPCMTemplateBroker,
                                       IPCMEventListDispatcherBroker, IPCMEVTCapabilityBroker, IPCMTransactionDispatcherBroker,
                                       IPCMSignalMonitoringDispatcherBroker, IPCMSMTCapabilityBroker,
                                       IPCMDRDispatcherBroker_V2, IPCMDRDispatcherBroker, IPCMProjectHooks
    {
        #region local functions

        #region IPCMParameterForCommunicationBroker Members

        /// <summary>Returns all needed n parameters for this Logical node</summary>
        /// <param name="nso"> The node within the structure for a property indexed name.</param>
        /// <param name="resourceFileDirectory"> The directory where the resource files are located.</param>
        /// <returns> IParameterTypeData[].</returns>
        IParameterTypeData[] IPCMParameterForCommunicationBroker.GetParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            // Created only on the parsing path, after the cache and file checks have passed, and
            // closed once the read loop ends.
            XmlTextReader reader = null;

            string functionID = string.Empty;

            string nodeName = string.Empty;
            string commonHeader = string.Empty;

            string CDName = string.Empty;

            // Several function blocks can share one FunctionID value, joined by this marker, each
            // piece written as name_revision.
            string[] separator = { "|PSTFilterFBRevSeparatorCOM600|" };
            string[] separatedFBNames;

            List<string> functionIDs = new List<string>();
            List<string> functionRevisions = new List<string>();

            string fullpath = string.Empty;
            string language_directory = string.Empty;
            string standard_directory = string.Empty;

            string functionRevision = string.Empty;
            string singleFunctionID = string.Empty;

            
            Guid iedNsoGuid;
            bool productNotSupported = false;

            resourceFileDirectory = string.Empty;

            // The cache is per IED, so every logical node under the same IED reads from and writes
            // to the same inner dictionary.
            iedNsoGuid = GetParentIEDNso(nso).GuidValue;

            // Check and only do if it's Logical Node nso.
            if ((nso.PCMObjectType.Type == DataStructureObjectType.LogicalNode))
            {

            try
            {
                // Both properties are optional; if either is absent, its variable stays empty and
                // the later empty FunctionID check returns null.
                if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                {
                    functionID = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                }
                if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                {
                    functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");
                }
                
                // Check if there are more than 1 function blocks
                if (functionID.Contains(separator[0]))
                {
                    // RemoveEmptyEntries drops empty pieces, so a leading, trailing or doubled
                    // marker adds no blank block name.
                    separatedFBNames = functionID.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    separatedFBNames = new string[] { functionID };
                }

                singleFunctionID = "";
                // The revision is split off at the last underscore, so "X_Y_3" gives name "X_Y"
                // and revision "3". A piece with no underscore gets an empty revision, and its
                // cache key becomes "name_". functionRevision is reassigned here for each piece,
                // so the property value read above is replaced.
                foreach (string s in separatedFBNames)
                {
                    singleFunctionID = s;
                    functionRevision = "";
                    if (s.Contains("_"))
                    {
                        functionRevision = s.Substring(s.LastIndexOf("_") + 1);
                        singleFunctionID = s.Substring(0, s.LastIndexOf("_"));
                    }
                    functionIDs.Add(singleFunctionID);
                    functionRevisions.Add(functionRevision);
                }

                productNotSupported = false;

                // No order code version info means the product is not recognised. The application
                // design folder then comes from appdata_version instead of the ConPack version.
                if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                {
                    // The selection dialog is shown only while appdata_version is still empty, so
                    // the user is asked once and later calls reuse the choice. DoEvents lets the
                    // UI repaint after the modal dialog closes.
                    if (appdata_version == "")
                    {
                        AppDesignSelection form = new AppDesignSelection(nso);
                        form.ShowDialog();
                        appdata_version = form.GetSelectedApplicationDesign();
                        form = null;
                        Application.DoEvents();
                    }
                    productNotSupported = true;
                }

                try
                {
                    // If the description file path cannot be resolved, the method gives up and
                    // returns null instead of parsing.
                    fullpath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                }
                catch
                {
                    productNotSupported = true;
                    fullpath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
                    return null;
                }

                OrderCodeVersionInfo orderCodeVersionInfo = null;
                // If product is supported
                if (!productNotSupported)
                {
                    // Re-queried here because the earlier lookup was only a null test. If it now
                    // returns null, language_directory stays empty and the Directory.Exists check
                    // below triggers the fallback branch.
                    orderCodeVersionInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                    if (orderCodeVersionInfo != null)
                    {
                        language_directory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                    }
                }
                else
                {
                    // Unrecognised products use the user-chosen application design folder as the
                    // version segment of the path.
                    language_directory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                }

                // If language is not supported use English as default
                if (!Directory.Exists(language_directory))
                {
                    // The warning names the requested language. The path is then rebuilt with
                    // "EN", keeping the same version segment as the first attempt.
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    if (!productNotSupported)
                    {
                        if (orderCodeVersionInfo != null)
                        {
                            language_directory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), "Language Support"), "EN");
                        }
                    }
                    else
                    {
                        language_directory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN");
                    }
                }

                // The standard folder sits inside the language folder, e.g. ...\Language
                // Support\EN\<standard>.
                standard_directory = Path.Combine(language_directory, ConPackUtilities.ConPackUtilities.GetStandard(nso));

                if (!Directory.Exists(standard_directory))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    // Replaces only the last path segment with "IEC", keeping the resolved
                    // language folder.
                    standard_directory = Path.Combine(Directory.GetParent(standard_directory).FullName, "IEC");
                }

                if (nso != null)
                {
                    // ConPackUtilities supplies the exact resource file path, which overrides the
                    // directory built above. The file name without ".resources" is kept in
                    // resFileName for the existence check before parsing.
                    standard_directory = ConPackUtilities.ConPackUtilities.GetResourceFilePath(nso);
                    resFileName = Path.GetFileName(standard_directory);
                    resFileName = resFileName.Replace(".resources", "");
                    standard_directory = Path.GetDirectoryName(standard_directory);
                }
                resourceFileDirectory = standard_directory;

                // A FunctionID with no underscore at all carries no revision, so the method
                // returns null without parsing.
                if (functionID.Contains("_"))
                {
                    // Cache hit only if every requested name_revision key is present. The blocks
                    // are then concatenated in FunctionID order, e.g. keys "A_1" and "B_2" return
                    // A's parameters followed by B's.
                    if (collectedParameters.ContainsKey(iedNsoGuid))
                    {
                        List<IParameterTypeData> parameterTypeDatas = new List<IParameterTypeData>();
                        int idx = -1;
                        bool allCollected = true;
                        foreach (string fbname in functionIDs)
                        {
                            idx++;
                            // On the first missing key, the whole cache for this IED is cleared,
                            // not just that block. The method then falls through and re-parses the
                            // file, which refills every header it contains.
                            if (collectedParameters[iedNsoGuid].ContainsKey(fbname + "_" + functionRevisions[idx]))
                            {
                                parameterTypeDatas.AddRange((collectedParameters[iedNsoGuid])[fbname + "_" + functionRevisions[idx]]);
                            }
                            else
                            {
                                // Clear previously added parameters
                                collectedParameters[iedNsoGuid].Clear();
                                allCollected = false;
                                break;
                            }
                        }
                        if (allCollected)
                        {
                            return parameterTypeDatas.ToArray();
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
                    // Any failure while reading properties or resolving paths is reported but not
                    // rethrown; execution continues to the checks below with whatever values were
                    // set.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
            }

            // An empty FunctionID can still reach this point when an exception skipped the returns
            // above.
            if (string.IsNullOrEmpty(functionID)) return null;

            // Parsing needs both the application design XML and the resource file, since the
            // method reports the resource directory to its caller alongside the data.
            if (File.Exists(fullpath) && File.Exists(Path.Combine(standard_directory, resFileName+ ".resources")))
            {

            #region open xml file

            try
            {
                reader = new XmlTextReader(fullpath);
                // Clearing the resolver stops the reader from fetching external DTDs or entities
                // referenced by the file.
                reader.XmlResolver = null;
            }
            catch (Exception e)
            {
                new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + e.Message, Category.Error);
                return null;
            }


                List<IParameterTypeData> tempList = new List<IParameterTypeData>();
                // Elapsed ticks for the parse are added to parameterTypeDataReading, and the loop
                // counters below count reads. These are instance members that outlast this call.
                long start = DateTime.Now.Ticks;
            while (reader.Read())
            {
                parameterLooperCount = parameterLooperCount + 1;

                // Parsing stops at the first Services element of any node type. Everything needed
                // lies before it in the file.
                if (String.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    //scl file part comes, istherefore break the loop
                    break;
                }

                // The text node after a commonSA:Name start tag becomes the current header.
                // Parameter groups found later are cached under it until the next Name element.
                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Name") && reader.NodeType != XmlNodeType.EndElement)
                {
                    reader.Read();
                    commonHeader = reader.Value;
                }

                CDName = commonHeader.Substring(commonHeader.LastIndexOf("_") +1);

                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Node") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Spaces, parentheses, commas and slashes are stripped from the node's name
                    // attribute, e.g. "Ph A (1)" becomes "PhA1".
                    nodeName = reader.GetAttribute("name");
                    if (nodeName.Contains(" ")) nodeName = nodeName.Replace(" ", "");
                    if (nodeName.Contains("(")) nodeName = nodeName.Replace("(", "");
                    if (nodeName.Contains(")")) nodeName = nodeName.Replace(")", "");
                    if (nodeName.Contains(",")) nodeName = nodeName.Replace(",", "");
                    if (nodeName.Contains("/")) nodeName = nodeName.Replace("/", "");

                    // tempList is reused for each Node. Its contents are copied into the cache by
                    // AddRange before the next Node clears it.
                    tempList.Clear();

                    bool parameterStart = false;

                    do
                    {
                        parameterStart = false;

                        parameterInnerLooperCount = parameterInnerLooperCount + 1;

                        // The inner scan for this Node ends at the closing Parameters tag or at
                        // any Object element, so parameters of a following object are not taken
                        // into this group.
                        if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameters") && reader.NodeType == XmlNodeType.EndElement || reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object")) break;

                        if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameter") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            string xmlData = string.Empty;
                            string cases = reader.GetAttribute("cases");

                            // ReadOuterXml already moves the reader past the Parameter element.
                            // Setting parameterStart skips the extra Read in the loop condition,
                            // which would otherwise pass over an adjacent Parameter.
                            xmlData = reader.ReadOuterXml();
                            parameterStart = true;

                            // Each parameter keeps its raw XML and its cases attribute. Its IEC
                            // 61850 name is set equal to its native name.
                            PST.ParameterData pDataType = new PST.ParameterData(cases, xmlData, null, nso);
                            pDataType.IEC61850Name = pDataType.NativeName;

                            // Parameters whose native name IsIPAddress accepts get a dotted
                            // four-part display format.
                            if (IsIPAddress(pDataType.NativeName))
                                pDataType.Format = "##0.##0.##0.##0";

                            tempList.Add(pDataType);
                        }
                    } while (parameterStart || reader.Read());

                    // Groups that share a header are merged, so one header collects the parameters
                    // of every Node listed under it.
                    if (tempList.Count > 0)
                    {
                        if (!collectedParameters.ContainsKey(iedNsoGuid))
                            collectedParameters.Add(iedNsoGuid, new Dictionary<string, List<IParameterTypeData>>());

                        if ((collectedParameters[iedNsoGuid]).ContainsKey(commonHeader))
                        {
                            ((collectedParameters[iedNsoGuid])[commonHeader]).AddRange(tempList);
                        }
                        else
                        {
                            (collectedParameters[iedNsoGuid]).Add(commonHeader, new List<IParameterTypeData>());
                            (collectedParameters[iedNsoGuid])[commonHeader].AddRange(tempList);
                        }
                    }

                }
            }

            // Past this point the reader is not used. The cache now holds every header read before
            // the first Services element.
            reader.Close();

            long elapsed = DateTime.Now.Ticks;
            elapsed -= start;
            parameterTypeDataReading += elapsed;
                List<IParameterTypeData> temp2List = new List<IParameterTypeData>();
                int idx2 = -1;

                // Blocks are assembled in FunctionID order. Unlike the cache-hit path, a missing
                // key is skipped here, so a partial set can still be returned.
                if (collectedParameters.ContainsKey(iedNsoGuid))
                {
                    foreach (string fbname in functionIDs)
                    {
                        idx2++;
                        if (collectedParameters[iedNsoGuid].ContainsKey(fbname + "_" + functionRevisions[idx2]))
                        {
                            temp2List.AddRange((collectedParameters[iedNsoGuid])[fbname + "_" + functionRevisions[idx2]]);
                        }
                    }
                }
                // If none of the requested blocks appeared in the file, control falls through to
                // the final return null.
                if (temp2List.Count > 0)
                {
                    return temp2List.ToArray();
                }

            #endregion
            }
            else
            {
                // Reached when the application design XML or the resource file is missing on disk.
                new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
                return null;
            }
            }
            else
            {
                // Only logical node objects carry function block parameters; other structure
                // objects get null.
                return null;
            }
            return null;
        }

        #endregion


        #endregion
    }
}
