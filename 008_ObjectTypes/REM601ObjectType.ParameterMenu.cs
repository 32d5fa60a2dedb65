using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Resources;
using System.IO;
using System.Windows.Forms;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces ;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;

using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;


using System.Xml.XPath;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    internal partial class REM601ObjectType : IPCMProjectHooks
                     ,IDisposable
                     ,IPCMObjectType           // DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMObjectType_v2        // DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v2 (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMObjectType_v3        // DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v3 (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMObjectType_v4        // DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v4 (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMTemplateBroker       // DRAVEVIO.PCM.PCMInterfaces.IPCMTemplateBroker (DRAVEVIO.PCM.PCMInterfaces.dll)

                     ,IPropertyDescriptorBroker


                     ,IPCMProjectExplorerControl    // DRAVEVIO.PCM.PCMInterfaces.IPCMProjectExplorerControl (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMProjectExplorerControl_v2 // DRAVEVIO.PCM.PCMInterfaces.IPCMProjectExplorerControl_v2 (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMStructureHooks            // DRAVEVIO.PCM.PCMInterfaces.IPCMStructureHooks (DRAVEVIO.PCM.PCMInterfaces.dll)

                     ,IPCMIedOnlineHelp                // DRAVEVIO.PCM.PCMInterfaces.IPCMIedOnlineHelp (DRAVEVIO.PCM.PCMInterfaces.dll)

                     ,IPCMLocalization_v2              // DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v2 (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMLocalization_v3              // DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v3 (DRAVEVIO.PCM.PCMInterfaces.dll)
                     ,IPCMLocalization                 // DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization (DRAVEVIO.PCM.PCMInterfaces.dll)

                     ,ISCLTypeDataBroker               // DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker
                     ,ISCLDispatcherBroker             // DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker
                     ,IPCMSCLHandler                   // DRAVEVIO.PCM.PCMInterfaces.IPCMSCLHandler


                     ,IPCMParameterTypeDataBroker              // DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataBroker
                     
                     ,IPCMParameterTypeDataInterfaceVersionBroker // DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker

                     ,IPCMParameterDispatcherBrokerWithIedNso  // DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso
                     ,IPCMParameterDispatcherInterfaceVersionBroker // DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker

                     ,IPCMParameterForCommunicationBroker       // DRAVEVIO.PCM.ObjectTypes.IPCMParameterForCommunicationBroker
                                                                               
                     ,IPCMGetLanguageMappedParameterDataBroker  // DRAVEVIO.PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker
                     ,IPCMCommunicationMode_v2                  // DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2
                     ,IPCMIEDConnectionStatus                   // DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMIEDConnectionStatus

                     ,IPCMMenuForCommunicationBroker                  // DRAVEVIO.PCM.ObjectTypes.IPCMMenuForCommunicationBroker

                     ,IPCMCDSDispatcherBroker                   // DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker
                     ,IPCMCDSTypeDataBroker                     // DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker
                     
                     ,IPCMConfigurationWizardBroker      // DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker

                     ,IPCMDocumentViewer         // DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer

                     ,IPCMTransactionDispatcherBroker // DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker
                     ,IPCMEventListDispatcherBroker      // DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker
                     ,IPCMEVTCapabilityBroker            // DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface.IPCMEVTCapabilityBroker
                     ,IPCMSignalMonitoringDispatcherBroker // DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker
                     ,IPCMSMTCapabilityBroker               // DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker
                     ,IPCMDRDispatcherBroker_V2
                     ,IPCMDRDispatcherBroker
    {
        #region IPCMObjectType Members

        // Returns null when the node is the wrong type, has no FunctionID, or a file is missing or
        // unreadable, and also when no complete fragment could be assembled. On success it returns
        // the result of AddSettingGroupParameterMenus, or the bare menu from MenuBuilder if that
        // call throws. Every exit after the scan sees fresh local state, because the scan flags
        // are reset near the start of the try block.
        public IParameterMenu GetMenu(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            #region Declarations

            // Ends up as a type name with dots turned into underscores; any text after the last
            // '+' is moved out into subfunctionId.
            string functionId = string.Empty;
            string functionRevision = string.Empty;
            string functionName = string.Empty;

            // Stays empty when the id has no '+'. Because every string ends with the empty string,
            // an empty value lets the scan accept the first Name it meets.
            string subfunctionId = String.Empty;

            // Holds the name attribute of the function's Node, with spaces, brackets, commas and
            // slashes stripped so it can be compared with functionId.
            string rootfunctionName = String.Empty;

            // Holds the full path of the description file, not a folder: File.Exists is tested
            // against it before reading.
            string descriptionFileDir = string.Empty;

            // Filled by LoadXml only when a complete fragment was assembled; it is the input to
            // MenuBuilder.
            XmlDocument xmlDoc = new XmlDocument();

            // Stays null unless both files exist and the resource manager is created; a null here
            // makes the method return null before menu building.
            ResourceManager rm = null;

            XmlTextReader reader = null;

            // Receives the outer XML of the Object element currently being examined, whether
            // FUNCTION or FUNCTIONGROUP.
            string fbCaption = string.Empty;
            // Menu elements of the matched function, concatenated as raw XML text in document
            // order.
            string menus = string.Empty;
            // Outer XML of the first Node met inside the matched function; it is placed between
            // the Name and the menus in the fragment.
            string commonSAFrag = string.Empty;
            // Whole FUNCTIONGROUP object accepted for this function; it is appended after the
            // closing Function object in the fragment.
            string functionGroup = string.Empty;
            // Opening commonSA:Menu tag built from the group's first Node. It is used to wrap the
            // menus only when more than one was collected.
            string menuHeader = string.Empty;
            string name = string.Empty;
            // Count of collected Menu elements; a value above 1 triggers the wrapping with
            // menuHeader.
            int numberOfMenus = 0;
            // Set once the function's Node is captured; only then does the outer scan start
            // looking for FUNCTIONGROUP objects.
            bool functionGroupFound = false;
            // After the first Name and Node are captured, later Name elements are read as plain
            // text and no further Node is stored.
            bool partialFileCreated = false;
            string strSubFuncName = string.Empty;
            // These two flags come from the GUID remapping below. Each one later removes one
            // specific menu from the assembled document.
            bool changeVersion_5xb = false;
            bool changeVersion_5xc = false;

            #endregion Declarations

            // PCM600 1.2 Hängslen och livrem
            if (ConPackUtilities.ConPackUtilities.GetParentNso(nso, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.pcmDataStructureIEDObjectType).Dso.HasProperty("guidPairs"))
            {
                // IED nodes that carry a guidPairs property are handled entirely by the GUID-based
                // builder, and none of the parsing below runs for them.
                return this.GetMenuUsingGuid(nso);
            }

            // Check if NSO is of type LOGICFB
            if ((UInt16)nso.PCMObjectType.Type == (UInt16)DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.pcmDataStructureSubSubFunctionObjectType ||
                (UInt16)nso.PCMObjectType.Type == (UInt16)1040 /* LOGIC_DEVICE */)
            {
                #region Extract the Function Variables
                // Only the sub-sub-function type and raw type value 1040 reach this block; any
                // other node type falls through to the warning at the end. Any exception here is
                // reported as invalidProperties and leaves functionId as last assigned.
                try
                {
                    #region FunctionID
                    // A missing property leaves the empty default. A non-string value throws
                    // InvalidCastException, which the outer catch turns into an error message.
                    if (nso.Dso.HasProperty("FunctionID"))
                    {
                        functionId = (string)nso.Dso.GetPropertyValue("FunctionID");
                    }
                    #endregion

                    #region FunctionRevision
                    if (nso.Dso.HasProperty("FunctionRevision"))
                    {
                        functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision");
                    }
                    #endregion

                    // Failures during GUID conversion are swallowed, so functionId keeps whatever
                    // text it held last, possibly the remapped GUID string.
                    try
                    {
                        DateTime timeSt = System.DateTime.Now;

                        #region if the function id contains a '-' it means that the new version of the description file must be used
                        // A '-' marks the id as a GUID string; it is replaced by the type name
                        // that GetTypeNameWithGuid finds for the IED and revision.
                        if (functionId.Contains("-"))
                        {
                            #region Switching of versions due data in files is different/wrong
                            // Two GUID pairs are handled the same way. The first GUID of a pair is
                            // rewritten to the second and flagged 5xb. The second GUID, when met
                            // directly, is flagged 5xc. The comparison ignores case.
                            if (string.Compare(functionId, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionId = "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a";
                                changeVersion_5xb = true;
                            } else if (string.Compare(functionId, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                changeVersion_5xc = true;
                            }
                            else if (string.Compare(functionId, "c7ee2203-c65b-48e1-af21-051aa98faa5b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionId = "c7ee2203-c65b-48e1-af21-051aa98faa5c";
                                changeVersion_5xb = true;
                            } else if (string.Compare(functionId, "c7ee2203-c65b-48e1-af21-051aa98faa5c", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                changeVersion_5xc = true;
                            }

                            // A string with '-' that is not a valid GUID throws FormatException
                            // here; the empty catch leaves functionId unchanged.
                            Guid func = new Guid(functionId);
                            #endregion

                            functionId = ConPackUtilities.ConPackUtilities.GetTypeNameWithGuid(func, GetParentIEDNso(nso), true, functionRevision);
                        }
                        #endregion

                        #region Time Check
                        DateTime timeEnd = System.DateTime.Now;
                        // DateTime ticks are 100 ns units, so this adds the elapsed time of the
                        // conversion in those units to a running total.
                        _fileReadTime += timeEnd.Ticks - timeSt.Ticks;
                        #endregion
                    }
                    catch
                    {
                    }

                    // If it is a LogicFBType
                    if (functionId.Contains(".") && !functionId.Contains("DNP3.0"))
                    {
                        // For example "A.B" becomes "A_B". Ids containing "DNP3.0" keep all their
                        // dots.
                        functionId = functionId.Replace(".", "_");
                    }
                    if (functionId.Contains("+"))
                    {
                        // Splits at the last '+': "F+S" gives functionId "F" and subfunctionId
                        // "S", while "A+B+C" gives "A+B" and "C".
                        subfunctionId = functionId.Substring(functionId.LastIndexOf("+") + 1);
                        functionId = functionId.Substring(0, functionId.LastIndexOf("+"));
                    }
                }
                catch
                {
                    // The message object is constructed and not kept. Execution continues, and the
                    // empty-id check below usually ends the call.
                    PCMToolMessage msg = new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
                }//eo Extract the Function Variables
                #endregion

                if (string.IsNullOrEmpty(functionId))
                {
                    // Without a function id nothing in the description file can be matched.
                    return null;
                }

                #region Extract Parameter Context Information

                #region get xml file path
                // Location of the description file for this node; its existence is tested together
                // with the resource file before parsing.
                descriptionFileDir = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                #endregion //get xml file path

                #region select the ad file resource path to use depending on current settings
                //use the default language
                string colLanSupDir = "";

                #region SettingFile
                // When no order-code info is found, colLanSupDir stays empty. The existence check
                // then fails and warns, no fallback is built, and combining with the standard
                // later yields just the standard name as a relative path.
                OrderCodeVersionInfo occ = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);

                if (occ != null)
                {
                    // Result shape: <description dir>\<ConPack_Version>\Language Support\<language
                    // of the node>.
                    colLanSupDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), occ.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                }
                #endregion

                if (!Directory.Exists(colLanSupDir))
                {
                    // When the language folder is missing the user is warned and the English
                    // folder is used instead. That folder's existence is not checked again here.
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);

                    if (occ != null)
                    {
                        colLanSupDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), occ.ConPack_Version), "Language Support"), "EN");
                    }
                }

                // Resources are further split by standard; the standard's folder name is appended
                // to the language folder.
                colLanSupDir = Path.Combine(colLanSupDir, ConPackUtilities.ConPackUtilities.GetStandard(nso));

                // Falls back to a sibling "IEC" folder when the standard has no resource file. For
                // example ...\Language Support\EN\X becomes ...\Language Support\EN\IEC. The
                // fallback is only tested by the combined check further down.
                if (!File.Exists(Path.Combine(colLanSupDir, AD_RES_PATH + ".resources")))
                {

                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);

                    colLanSupDir = Path.Combine(Directory.GetParent(colLanSupDir).FullName, "IEC");
                }
                #endregion //select the ad file resource path to use depending on current settings


                //Check if the file and folder exist
                if (File.Exists(descriptionFileDir) &&
                    File.Exists(Path.Combine(colLanSupDir, AD_RES_PATH + ".resources")))
                {
                    #region Extract the Common SA fragment and PTMC
                    // Any exception in the scan, such as malformed XML, a missing attribute or a
                    // failed Substring, is reported as invalidXMLFile and ends the call with null.
                    try
                    {
                        // Shared by every fragment reader; XmlTextReader(string,
                        // XmlNodeType.Element, context) parses a copied element string as a
                        // standalone element.
                        XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
                        XmlTextReader menuBuilderReader = null;
                        reader = new XmlTextReader(descriptionFileDir);
                        // With a null resolver, external DTDs and entities referenced by the file
                        // are not fetched.
                        reader.XmlResolver = null;
                        string xmlFragment = string.Empty;
                        partialFileCreated = false;
                        bool functionGroupCreated = false;
                        strSubFuncName = string.Empty;
                        name = string.Empty;
                        commonSAFrag = string.Empty;
                        DateTime timer = System.DateTime.Now;
                        bool skipRead = false;

                        #region while !reader.EOF
                        // ReadOuterXml already leaves the reader on the node after the element it
                        // consumed. Calling Read again would skip that node, which may itself be
                        // the next Object, so skipRead suppresses one Read.
                        while (skipRead || reader.Read())
                        {
                            skipRead = false;
                            _menuLooperCount++;
                            #region no More Services this is the End
                            // The scan ends at the first node named Services, start or end tag,
                            // ignoring case; anything after it is never read.
                            if (String.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                                break; // End of desc file
                            #endregion

                            #region if function
                            // Matches start tags of commonSA:Object whose type attribute is
                            // FUNCTION, ignoring case.
                            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object") && reader.NodeType != XmlNodeType.EndElement &&
                                        String.Compare(reader.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                fbCaption = "";
                                // Consumes the whole Object subtree from the outer reader and
                                // keeps it as text for the inner reader.
                                fbCaption = reader.ReadOuterXml();
                                skipRead = true;

                                // The inner reader walks the copy, so breaking out of it early
                                // never disturbs the position of the outer reader.
                                menuBuilderReader = new XmlTextReader(fbCaption, XmlNodeType.Element, context);

                                bool bSkipRead_In = false;
                                #region while (menuBuilderReader.Read())
                                // Same pattern as the outer loop: bSkipRead_In skips one Read
                                // after a ReadOuterXml has already advanced the reader.
                                while (true)
                                {
                                    if (bSkipRead_In == false)
                                    {
                                        if (menuBuilderReader.Read() == false)
                                            break;
                                    }
                                    bSkipRead_In = false;
                                    _menuInnerLooperCount++;

                                    if (menuBuilderReader.Prefix.Equals("commonSA") && menuBuilderReader.LocalName.Equals("Name") && menuBuilderReader.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (!partialFileCreated)
                                        {
                                            // The whole Name element is kept for the fragment, and
                                            // its text is cut out between the first '>' and the
                                            // last '<'. For example
                                            // "<commonSA:Name>F_1</commonSA:Name>" yields "F_1".
                                            name = menuBuilderReader.ReadOuterXml();
                                            bSkipRead_In = true;
                                            strSubFuncName = name.Substring(name.IndexOf(">") + 1, name.LastIndexOf("<") - name.IndexOf(">") - 1);
                                        }
                                        else
                                        {
                                            // Moves onto the Name's text child so Value returns
                                            // the name itself.
                                            menuBuilderReader.Read();
                                            strSubFuncName = menuBuilderReader.Value;
                                        }
                                    }

                                    // A name matches when it ends with the sub-function id, for
                                    // example "F_1" with subfunctionId "1". Before any Name is
                                    // seen strSubFuncName is empty and matches only an empty
                                    // subfunctionId.
                                    if (strSubFuncName.EndsWith(subfunctionId))
                                    {

                                        #region if the subFunction was found get the Name and CommonSA "Node"
                                        if (menuBuilderReader.Prefix.Equals("commonSA")
                                            && menuBuilderReader.LocalName.Equals("Node")
                                            && menuBuilderReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            // GetAttribute returns null when name is absent; the
                                            // Contains call then throws and the outer catch
                                            // reports invalidXMLFile.
                                            rootfunctionName = menuBuilderReader.GetAttribute("name");

                                            // For example a name of "My Func (A,B)/x" becomes
                                            // "MyFuncABx" after the replacements, ready for the
                                            // case-insensitive comparison below.
                                            if (rootfunctionName.Contains(" "))
                                            {
                                                rootfunctionName = rootfunctionName.Replace(" ", "");
                                            }
                                            if (rootfunctionName.Contains("("))
                                            {
                                                rootfunctionName = rootfunctionName.Replace("(", "");
                                            }
                                            if (rootfunctionName.Contains(")"))
                                            {
                                                rootfunctionName = rootfunctionName.Replace(")", "");
                                            }
                                            if (rootfunctionName.Contains(","))
                                            {
                                                rootfunctionName = rootfunctionName.Replace(",", "");
                                            }
                                            if (rootfunctionName.Contains("/"))
                                            {
                                                rootfunctionName = rootfunctionName.Replace("/", "");
                                            }

                                            // The Node is accepted if either its cleaned name
                                            // equals functionId or the Name equals
                                            // functionId_subfunctionId. Otherwise the rest of this
                                            // Object is ignored and the outer scan moves on.
                                            if (String.Compare(rootfunctionName, functionId, StringComparison.InvariantCultureIgnoreCase) != 0 &&
                                            String.Compare(strSubFuncName, functionId + "_" + subfunctionId, StringComparison.InvariantCultureIgnoreCase) != 0)
                                                break; // This is not what we are looking for

                                            // Target is found - Build Menu Recurse
                                            bool skipInnerRead = false;
                                            // Collects from the matching Node to the closing
                                            // Object tag; skipInnerRead again avoids losing the
                                            // node that ReadOuterXml stopped on.
                                            do
                                            {
                                                skipInnerRead = false;

                                                if (
                                                menuBuilderReader.NodeType == XmlNodeType.EndElement
                                                && menuBuilderReader.LocalName.Equals("Object")
                                                )
                                                    break;

                                                if (
                                                    menuBuilderReader.NodeType != XmlNodeType.EndElement
                                                    && menuBuilderReader.NodeType != XmlNodeType.Comment
                                                    )
                                                {
                                                    #region if is a "Node" and there are no signals in the selected PTMC subFunction
                                                    // Stores only the first Node in this call and raises
                                                    // both flags. functionGroupFound is what lets the
                                                    // outer loop start searching for the FUNCTIONGROUP.
                                                    if (
                                                            !partialFileCreated
                                                            && menuBuilderReader.Prefix.Equals("commonSA")
                                                            && menuBuilderReader.LocalName.Equals("Node")
                                                            && menuBuilderReader.NodeType != XmlNodeType.EndElement
                                                        )
                                                    {
                                                        commonSAFrag = menuBuilderReader.ReadOuterXml();
                                                        skipInnerRead = true;
                                                        partialFileCreated = true;
                                                        functionGroupFound = true;
                                                    }
                                                    #endregion

                                                    #region else if it is a Menu
                                                    // This is a separate test, not an else branch. After
                                                    // the Node above is consumed the reader may already
                                                    // sit on a Menu, and that Menu is caught in the same
                                                    // pass.
                                                    if (
                                                        menuBuilderReader.Prefix.Equals("commonSA")
                                                        && menuBuilderReader.LocalName.Equals("Menu")
                                                        && menuBuilderReader.NodeType != XmlNodeType.EndElement
                                                        )
                                                    {

                                                        // Menus are appended as raw text and counted so the
                                                        // fragment builder knows whether a wrapping Menu is
                                                        // needed.
                                                        menus = menus + menuBuilderReader.ReadOuterXml();
                                                        skipInnerRead = true;
                                                        numberOfMenus++;
                                                    }
                                                    #endregion
                                                    
                                                }
                                            } while (skipInnerRead || menuBuilderReader.Read());

                                            // All sequentially done, return Node;
                                            break;
                                        }
                                        #endregion

                                    }//eo if the subFunction was found
                                    #region if the subFunction is to be found in the SCL section
                                    else if (!string.IsNullOrEmpty(strSubFuncName))
                                    {
                                        // The Name did not end with the sub-function id, so the
                                        // name is cleared and this Object is dropped.
                                        strSubFuncName = string.Empty;
                                        break;
                                    }
                                    #endregion

                                }//eo while(XmlReader.Read())
                                #endregion

                            }
                            #endregion
                            #region if not a subFunction check if a functionGroup exists
                            else if (functionGroupFound)
                            {
                                // Once one group has been accepted, later FUNCTIONGROUP objects
                                // are ignored for the rest of the scan.
                                if (!functionGroupCreated)
                                {
                                    if (reader.Prefix.Equals("commonSA"))
                                    {
                                        if (reader.LocalName.Equals("Object"))
                                        {
                                            if (reader.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (String.Compare(reader.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                {

                                                    // The whole group is copied out as text and the
                                                    // outer reader moves past it, so skipRead is set as
                                                    // in the FUNCTION branch.
                                                    fbCaption = reader.ReadOuterXml();

                                                    skipRead = true;

                                                    menuBuilderReader = new XmlTextReader(fbCaption, XmlNodeType.Element, context);
                                                    while (menuBuilderReader.Read())
                                                    {
                                                        if (menuBuilderReader.Prefix.Equals("commonSA") &&
                                                            menuBuilderReader.LocalName.Equals("Name") &&
                                                            menuBuilderReader.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            menuBuilderReader.Read();
                                                            functionName = menuBuilderReader.Value;
                                                            // The group is accepted when its Name equals the
                                                            // function's Name, ignoring case, or when the
                                                            // function's Name equals functionId_subfunctionId.
                                                            // Otherwise the next group is examined.
                                                            if (String.Compare(functionName, strSubFuncName, StringComparison.InvariantCultureIgnoreCase) != 0 &&
                                                            String.Compare(strSubFuncName, functionId + "_" + subfunctionId, StringComparison.InvariantCultureIgnoreCase) != 0)
                                                                break; // This is not the file we are looking for

                                                            // Target is found - Build Menu Recurse
                                                            functionGroup = fbCaption;
                                                            // Setting the first flag stops further group
                                                            // matching. Clearing the second keeps the FUNCTION
                                                            // branch from re-entering the group search with
                                                            // stale state.
                                                            functionGroupCreated = true;
                                                            functionGroupFound = false;

                                                            while (menuBuilderReader.Read())
                                                            {

                                                                if (
                                                                    menuBuilderReader.Prefix.Equals("commonSA")
                                                                    && menuBuilderReader.LocalName.Equals("Node")
                                                                    && menuBuilderReader.NodeType != XmlNodeType.EndElement
                                                                    )
                                                                {
                                                                    // Built from the group's first Node; a missing
                                                                    // attribute concatenates as an empty string, giving
                                                                    // for example id="".
                                                                    menuHeader =
                                                                        "<commonSA:Menu id=\""
                                                                        + menuBuilderReader.GetAttribute("id")
                                                                        + "\" name=\""
                                                                        + menuBuilderReader.GetAttribute("name")
                                                                        + "\">";
                                                                    break;
                                                                }
                                                            }

                                                            // Leaves the group reader once the header is built,
                                                            // whether or not a Node was found.
                                                            break;
                                                        }
                                                    }
                                                }//eo if( String.Compare( reader.GetAttribute("type"), "FUNCTIONGROUP", true )

                                            }//eo if res.XmlReader.NodeType != XmlNodeType.EndElement
                                        }//eo if(reader.Prefix.Equals( "commonSA" )&& reader.LocalName.Equals("Object") )
                                    }//eo if(reader.Prefix.Equals( "commonSA" ) )
                                }
                            }
                            #endregion
                        }//eo while(reader.EOF)
                        #endregion

                        System.DateTime timerEnd = System.DateTime.Now;
                        long diff = timerEnd.Ticks - timer.Ticks;
                        // Adds the scan's duration in ticks to a running total kept across calls.
                        _menuTypeDataReading += diff;

                        #region create description File
                        // All four pieces must be present. If any is missing, xmlFragment stays
                        // empty and the check below returns null.
                        if (!String.IsNullOrEmpty(functionGroup) && !String.IsNullOrEmpty(menus) &&
                                !String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(commonSAFrag))
                        {

                            // With three menus the result is: Function object holding Name, Node,
                            // and menuHeader wrapping M1M2M3, followed by the group object. With
                            // one menu the wrapper is left out and the single Menu follows the
                            // Node directly.
                            xmlFragment = name + "\n";
                            xmlFragment = xmlFragment + commonSAFrag + "\n";
                            if (numberOfMenus > 1)
                            {
                                xmlFragment = xmlFragment + menuHeader + "\n";
                            }
                            xmlFragment += menus;
                            if (numberOfMenus > 1)
                            {
                                xmlFragment += "</commonSA:Menu>";
                            }
                            xmlFragment = xmlFragment.Insert(0, "<commonSA:Object type=\"Function\">");
                            xmlFragment += "</commonSA:Object>\n";
                            xmlFragment += functionGroup;
                        }
                        #endregion

                        #region validate xml file and remove unwanted menus

                        // The flags confirm that both the function part and the group part were
                        // really captured in this pass.
                        if (xmlFragment != "" && partialFileCreated != false && functionGroupCreated != false)
                        {
                            // LoadXml needs a single root, and the fragment has two top-level
                            // Objects. The root also declares the commonSA prefix so the copied
                            // elements parse.
                            xmlFragment = xmlFragment.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.vendor.example\">");
                            xmlFragment = xmlFragment + "</XMLFrag>";

                            #region load XML-fragment to xmlDoc
                            xmlDoc.LoadXml(xmlFragment);
                            #endregion

                            #region Fix for multiple XCBR menus
                            // Applied to the loaded document before the version pruning. Passing
                            // by ref lets it replace the document instance itself.
                            FixMultipleMenus(ref xmlDoc);
                            #endregion

                            #region temporary fix to remove unwanted menus
                            // Select the menu
                            if (changeVersion_5xb) // remove menu not applicable for this version of REF54_xC
                            {
                                // Only the first Menu with this id is removed, and only when the
                                // 5xb flag was set by the GUID remapping.
                                XmlNodeList xnlMenuNode = ConPackUtilities.XMLHandler.GetXPathNodes(xmlDoc, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                                if (xnlMenuNode.Count > 0)
                                    xnlMenuNode[0].ParentNode.RemoveChild(xnlMenuNode[0]);
                            }
                            // Mirrors the step above for the 5xc flag, removing the first Menu
                            // with the other id.
                            if (changeVersion_5xc) // remove menu not applicable for this version of REF54_xB
                            {
                                XmlNodeList xnlMenuNode = ConPackUtilities.XMLHandler.GetXPathNodes(xmlDoc, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                                if (xnlMenuNode.Count > 0)
                                    xnlMenuNode[0].ParentNode.RemoveChild(xnlMenuNode[0]);
                            }
                            #endregion
                        }
                        else
                            return null;
                        #endregion

                        // The fragment text is no longer needed once it has been loaded into
                        // xmlDoc.
                        xmlFragment = string.Empty;

                        // The readers are closed on the success path, before the resource manager
                        // is opened.
                        reader.Close(); // close desc file
                        menuBuilderReader.Close();

                    } //eo try
                    #region catch
                    catch
                    {
                        // Parsing and assembly failures of every kind end here with a single
                        // generic message.
                        PCMToolMessage msg = new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Error);
                        return null;
                    }
                    #endregion
                    #endregion //Extract the Common SA fragment and PTMC

                    #region Open the ResourceManager
                    try
                    {
                            // Looks for "<AD_RES_PATH>.resources", plus culture-specific variants,
                            // inside the folder chosen above. A null set type selects the default
                            // ResourceSet.
                            rm = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH,
                                colLanSupDir, null);
                    }
                    #region catch
                    catch
                    {
                        PCMToolMessage msg = new PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Category.Error);
                        return null;
                    }
                    #endregion
                    #endregion //Open the ResourceManager

                }//eo if the description file and resource exist
                else
                {
                    /// Ouch, someone did not have the correct path to the AD file and 
                    /// associated resource. File not found...
                    PCMToolMessage msg = new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
                }//eo else not found

                #endregion //Extract Parameter Context Information

                #region build the Parameter Menu and retrieve all source data

                PST.ParameterMenu pm;

                // rm is null when either file was missing, so nothing can be localized and null is
                // returned.
                if (rm != null)
                {
                    #region Build the parameter menu
                    PST.MenuBuilder MB = new PST.MenuBuilder();
                    #region Start Timer
                    DateTime timer2 = DateTime.Now;
                    #endregion
                    // MenuBuilder resolves the menu XML against the resources; the cast assumes it
                    // returns a PST.ParameterMenu.
                    pm = (PST.ParameterMenu)MB.GetMenu(xmlDoc, rm);
                    long diff = DateTime.Now.Ticks - timer2.Ticks;
                    _menubuilder += diff;
                    // Only an empty caption is replaced by the node's caption; a null caption is
                    // left as it is.
                    if (pm.Caption != null)
                    {
                        if (pm.Caption == "")
                        {
                            pm.Caption = nso.Caption;
                        }
                    }
                    
                    // The references are dropped once the menu is built; they are not used again
                    // in this call.
                    rm = null;
                    xmlDoc = null;
                    #endregion //Build the parameter menu
                }
                else
                {
                    return null;
                }
                #endregion

                bool success = true;
                IParameterMenu pmTemp = null;
                try
                {
                    // The setting-group step receives the id in its '+' form when a sub-function
                    // exists, plus the IED node's GUID.
                    if (String.IsNullOrEmpty(subfunctionId))
                    {
                        pmTemp = AddSettingGroupParameterMenus(pm, nso, functionId, functionRevision, GetParentIEDNso(nso).GuidValue);
                    }
                    else
                    {
                        // Rejoins the parts, so "F" and "S" are passed as "F+S". The dots were
                        // already turned into underscores above.
                        pmTemp = AddSettingGroupParameterMenus(pm, nso, functionId + "+" + subfunctionId, functionRevision, GetParentIEDNso(nso).GuidValue);
                    }
                }
                catch
                {
                    // Any exception here falls back to the menu without setting groups rather than
                    // failing the whole call.
                    success = false;
                }

                if (success)
                {
                    // pmTemp is returned even when the call returned null without throwing.
                    return pmTemp;
                }
                else
                {
                    return pm;
                }

            }//eo if node type is LOGIC FB


            // Inform user that the Tool failed to read any structure from the AD_File.
            new PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Category.Warning);
            // Reached for every node type other than the two accepted above.
            return null;
        }

        // Resolves the CDS object with the node's GUID through the IED's ConfigurationDataServer.
        // Returns null when the object is not an IFunctionBlock.
        private IFunctionBlock FetchLogicFBFromCDS(IPCMNavigatorStructureObject nso )
        {
            System.Guid guid = nso.GuidValue;

            IFunctionBlock logicFB;

            IPCMConfigurationDataServer cds = GetParentIEDNso(nso).Kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;
            // The root IED object is requested before the lookup; its return value is not used.
            cds.GetRootIEDObject(GetParentIEDNso(nso));
            ICDSObject obj = cds.LookupCDSObject(GetParentIEDNso(nso), guid);
            logicFB = obj as IFunctionBlock;

            return logicFB;
        }

        // Prunes menu XML so that leaf items link only to the allowed DO numbers, and removes any
        // menu left empty by the pruning.
        private void RemoveUnwantedParameters(XmlNodeList xnlMenuNodes, List<byte> InstNum)
        {
            XmlNode xnCurrentMenuNode = null;

            // Walks backwards because ChildNodes is live: removing a node shifts the indices of
            // later siblings, not earlier ones.
            for (int i = xnlMenuNodes.Count - 1; i >= 0; i--)
            {
                xnCurrentMenuNode = xnlMenuNodes[i];
                // A node whose first child is an element is treated as a menu and recursed into.
                // Nodes whose first child is text, or that have no children, are checked as leaf
                // items.
                if (xnCurrentMenuNode.HasChildNodes && xnCurrentMenuNode.ChildNodes.Count > 0 && xnCurrentMenuNode.ChildNodes[0].NodeType == XmlNodeType.Element)
                {
                    //Recurse
                    RemoveUnwantedParameters(xnCurrentMenuNode.ChildNodes, InstNum);

                    // If node is empty, remove it
                    if (xnCurrentMenuNode.ChildNodes.Count == 0)
                    {
                        xnCurrentMenuNode.ParentNode.RemoveChild(xnCurrentMenuNode);
                    }
                }
                else
                {
                    if (xnCurrentMenuNode.NodeType == XmlNodeType.Element && xnCurrentMenuNode.Attributes["link"] != null)
                    {
                        // GetDONumber parses the link's trailing number. The cast to byte means
                        // only values up to 255 keep their meaning in the list test.
                        if (!InstNum.Contains((byte)GetDONumber(xnCurrentMenuNode.Attributes["link"].Value)))
                        {
                            // Then remove this one
                            xnCurrentMenuNode.ParentNode.RemoveChild(xnCurrentMenuNode);
                        }
                    }
                }
            }
        }

        // Flattens the menu tree above the first link leaf found, scanning from the end. For a
        // link leaf L in M1, M1 in M2, and M2 in M3, L ends up directly under M3 and both M1 and
        // M2 are removed. Returns 0 when nothing was moved at this level.
        private int RemoveUnWantedParents(XmlNodeList xnlMenuNodes)
        {
            XmlNode xnCurrentMenuNode = null;
            int nrEditedEndTags = 0;

            for (int i = xnlMenuNodes.Count - 1; i >= 0; i--)
            {
                xnCurrentMenuNode = xnlMenuNodes[i];
                if (xnCurrentMenuNode.HasChildNodes && xnCurrentMenuNode.ChildNodes.Count > 0 && xnCurrentMenuNode.ChildNodes[0].NodeType == XmlNodeType.Element)
                {
                    //Recurse
                    nrEditedEndTags = RemoveUnWantedParents(xnCurrentMenuNode.ChildNodes);

                    if (nrEditedEndTags != 0)
                    {
                        // AppendChild moves the first child to the grandparent. Any other children
                        // go away with the removed node.
                        xnCurrentMenuNode.ParentNode.AppendChild(xnCurrentMenuNode.ChildNodes[0]);
                        xnCurrentMenuNode.ParentNode.RemoveChild(xnCurrentMenuNode);

                        // The count falls by one per level: 2 at the leaf, 1 after M1 is removed,
                        // 0 after M2, so flattening stops after two levels.
                        return --nrEditedEndTags;
                    }
                }
                else
                {
                    if (xnCurrentMenuNode.NodeType == XmlNodeType.Element && xnCurrentMenuNode.Attributes["link"] != null)
                    {
                        // Returning at once stops the scan of the remaining siblings at this
                        // level.
                        return 2; // Min 2 end tags must be edited
                    }
                }
            }

            return 0;
        }

        // Returns the integer at the end of the third dot-separated part of a link. For example
        // ".Out_12" gives 12.
        private int GetDONumber(string signal)
        {

            //MyLD_DO1.RTRK1TCCS805.Out_1
            string sRegString = signal;


            string[] splitS;
            int res = 0;
            int i;
            bool done;
            char[] signalSplitterChars = new char[] { '.' };
            splitS = sRegString.Split(signalSplitterChars);

            // A link with fewer than three dot-separated parts throws IndexOutOfRangeException
            // here.
            i = splitS[2].Length;
            done = true;
            // Grows the suffix leftwards while it still parses. For "Out_12", "2" and "12" parse
            // and "_12" fails, leaving i at the underscore. Because TryParse accepts a sign,
            // "Out-1" yields -1.
            while (done && i >= 0)
            {
                i--;
                if (i >= 0)
                {
                    done = int.TryParse(splitS[2].Substring(i), out res);
                }
            }
            // Parses the longest numeric suffix. A part with no trailing digits leaves an empty
            // string, which throws FormatException.
            res = int.Parse(splitS[2].Substring(i + 1));
            return res;

        }

        // True only when the node's FunctionID, parsed as a GUID, is in the list cached for its
        // IED; an uncached IED gives false.
        private bool CheckLogicFBWithParameters(IPCMNavigatorStructureObject nso, string paramDescFile)
        {
            IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
            // A FunctionID that is not in GUID format throws FormatException from the Guid
            // constructor.
            Guid logicFBId = new System.Guid(nso.Dso.GetPropertyValue("FunctionID").ToString());

            if (collectedLogicFBWithParameters.ContainsKey(iedNso.GuidValue))
            {
                if (collectedLogicFBWithParameters[iedNso.GuidValue].Contains(logicFBId))
                {
                    return true;
                }
            }
            return false;
        }

        // Fills the per-IED caches from the parameter description file: the GUIDs of FB elements
        // with Once61850 = 'TRUE', and the LN names of those that reference more than one CommonSA
        // item.
        private void CollectFBWithParameters(IPCMNavigatorStructureObject nso, string paramDescFile)
        {
            string xpath = "/local:SCL/local:IED/local:Private/tACT:FBList/tACT:FB[@Once61850 = 'TRUE']";
            XmlNodeList xnl = ConPackUtilities.XMLHandler.GetXPathNodes(paramDescFile, xpath);
            IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
            List<Guid> logicFBWithParameterIDs = new List<Guid>();
            List<string> logicLEDWithParameterIDs = new List<string>();
            foreach (XmlNode xn in xnl)
            {
                // A missing guid or CommonSAReference attribute throws NullReferenceException.
                // Duplicate GUIDs are added only once.
                Guid nsoId = new Guid(xn.Attributes["guid"].Value);
                if (!logicFBWithParameterIDs.Contains(nsoId))
                {
                    logicFBWithParameterIDs.Add(nsoId);
                }
                string commonSAReference = xn.Attributes["CommonSAReference"].Value;
                // More than one comma-separated reference means the block spans several parts, so
                // the names of its LN children are collected; these names may repeat.
                if (commonSAReference.Split(new char[] { ',' }).Length > 1)
                {
                    foreach (XmlNode LD in xn.ChildNodes)
                    {
                        if (String.Compare(LD.LocalName, "LN", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            logicLEDWithParameterIDs.Add(LD.Attributes["Name"].Value);
                        }
                    }
                }
            }

            // The first list stored for an IED is kept; later calls for the same IED do not
            // refresh it.
            if (!collectedLogicFBWithParameters.ContainsKey(iedNso.GuidValue))
            {
                collectedLogicFBWithParameters.Add(iedNso.GuidValue, logicFBWithParameterIDs);
            }

            // The LN list goes into a dictionary held on ConPackUtilities, shared with code
            // outside this class and keyed by the IED GUID.
            if (!ConPackUtilities.ConPackUtilities.collectedLEDWithParameters.ContainsKey(iedNso.GuidValue))
            {
                ConPackUtilities.ConPackUtilities.collectedLEDWithParameters.Add(iedNso.GuidValue, logicLEDWithParameterIDs);
            }
        }
        #endregion IPCMObjectType Members


        #region IPCMParameterDispatcherBrokerWithIedNso Members

        // Returns parameter type data only for IEDs with a guidPairs property, via
        // GetParametersUsingGuid; for every other IED it returns null.
        public IParameterTypeData[] GetParameters(IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject iedPCMNSO = GetParentIEDNso(nso); // For IED NSO

            // PCM600 1.2 Hängslen och livrem
            if (ConPackUtilities.ConPackUtilities.GetParentNso(iedPCMNSO, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.pcmDataStructureIEDObjectType).Dso.HasProperty("guidPairs"))
            {
                // The GUID-based path is the only one that supplies parameter data here.
                return this.GetParametersUsingGuid(nso);
            }

            return null;
        }

        #endregion
    }//eof public class REM601ObjectType


}//eof namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
