/*
 * Builds a language-mapped parameter menu tree for an IED navigator object by combining pieces of
 * an XML description file with a file-based string resource set. The FunctionID property is split
 * into logical node names and suffixes, and the description file is scanned once per name. Each
 * scan collects the matching FUNCTION object's Name, first Node and Menu elements, and the
 * FUNCTIONGROUP object that follows it. The collected strings are wrapped into one XML document,
 * passed through FixMultipleMenus and handed with a ResourceManager to PST.MenuBuilder, which
 * returns the menu. Class fields carry state across calls: appdata_version keeps a design chosen
 * in a dialog, resFileName holds the resource base name, and counters accumulate loop passes and
 * elapsed ticks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using Logging = DRAVEVIO.PCM.Utility.Logging;
using PCMD = DRAVEVIO.PCM.Data.EnumTypes;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using Microsoft.Win32;
using DRAVEVIO.PCM.PCMConfigurationWizard;
namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    /// <summary>
    /// REM601 ObjectType. Implemnts the following interfaces:
    ///
    /// Project Tools Programming Interface: interfaces for exchanging data with IED tools (eg. Parameter Setting Tool, Signal matrix Tool) 
    /// -----------------------------------------------------
    /// IPCMCDSDispatcherBroker                        Access to the CDS Dispatcher
    /// IPCMCDSTypeDataBroker                          Access to the CDS Type Data
    /// IPCMParameterDispatcherBrokerWithIedNso        Access to the PST Dispatcher
    /// IPCMParameterTypeDataBroker                    Access to the PST Type Data
    /// IPCMParameterTypeDataInterfaceVersionBroker    Access to the Parameter Version Information
    /// IPCMParameterDispatcherInterfaceVersionBroker  Access to the PST Dispatcher Version Information
    /// IPCMSCLHandler                                 Provides access to Substation Configuration Language File (SCL)
    /// IPCMStructureHooks                             Provides hooks for actions related to the project structure
    ///
    /// User Interface: Interfaces for providing native looking user interface elements to the host application
    /// -----------------------------------------------------
    /// IPCMDocumentViewer                  Document Viewer
    /// IPropertyDescriptorBroker           Property Values View Section
    /// 
    /// Project Management: Interfaces for project management tasks
    /// -----------------------------------------------------
    /// IPCMObjectType                      Object Type (naming, icon++)
    /// IPCMTemplateBroker                  Project Templates
    /// IPCMIedOnlineHelp                   IED Online Help
    /// </summary>
    partial class REM601ObjectType :
                       //Access CDS Dispatcher
                       IPCMCDSDispatcherBroker,
                       //Access CDS Type Data
                       IPCMCDSTypeDataBroker,
                       //COM600 specific interfaces
                       DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso,       //Access PST Dispatcher
                       IPCMParameterTypeDataBroker,
                       IPCMParameterTypeDataInterfaceVersionBroker,
                       DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker,
                       IPCMParameterForCommunicationBroker,
                       IPCMGetLanguageMappedParameterDataBroker,
                       IPCMSCLHandler,
                       ISCLTypeDataBroker,
                       ISCLDispatcherBroker,
                       IPCMMenuForCommunicationBroker,  //Access message data from description file
                       IPCMStructureHooks,
                       IPCMDocumentViewer,
                       IPropertyDescriptorBroker,  //Access in order to show in PCM600 property dialog
                       IPCMObjectType_v4, // inherits IPCMObjectType_v3
                       IPCMProjectExplorerControl_v2,
                       IPCMConfigurationWizardBroker,
                       IPCMCommunicationMode_v2,
                       IPCMIedOnlineHelp,
                       IPCMLocalization_v3,
                       IDisposable, IPCMIEDConnectionStatus,
                       IPCMTemplateBroker,
                       //PCM tools
                       IPCMEventListDispatcherBroker, IPCMEVTCapabilityBroker, IPCMTransactionDispatcherBroker, IPCMSignalMonitoringDispatcherBroker, IPCMSMTCapabilityBroker, IPCMDRDispatcherBroker_V2, IPCMDRDispatcherBroker
    {
        // Returns null for non-IED objects, an empty FunctionID, missing files, unreadable XML or
        // incomplete fragments, usually after a PCMToolMessage. resourceFileDirectory is assigned
        // before any return, so it is always set: it stays empty until the resource folder is
        // resolved and holds that folder afterwards.
        IParameterMenu IPCMGetLanguageMappedParameterDataBroker.GetLanguageMappedMenusForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            // Filled by LoadXml only after all fragments are assembled; every path that reaches
            // MenuBuilder has loaded it.
            XmlDocument xmlDocument = new XmlDocument();
            // Stays null, and the method then returns null, unless both the description file and
            // the resource file exist and the ResourceManager is created without an exception.
            System.Resources.ResourceManager resMan = null;
            // Outer reader over the whole description file; a new one is opened for each logical
            // node name, so every name rescans the file from the start.
            XmlTextReader reader = null;
            string functionRevision = string.Empty;
            string FunctionID = string.Empty;
            // Outer XML of the Object element currently under inspection; parsing it with a second
            // reader lets the outer reader continue after that element.
            string infragment = string.Empty;
            // Outer XML of the first Node element in an accepted FUNCTION object; it is captured
            // once per call and then reused for all names.
            string logicalNodeDescription = string.Empty;
            // Outer XML of a FUNCTION object's Name element; it becomes the first piece of the
            // assembled fragment.
            string stringAfterChange = string.Empty;
            string actualLogicalNodeAttribute = string.Empty;
            string parentPath = string.Empty;
            // Whole XML of the accepted FUNCTIONGROUP object, appended after the Function object
            // in the assembled text.
            string FunctionFragment = string.Empty;
            // Concatenation of every Menu element taken from accepted objects, across all logical
            // node names, in document order.
            string menuFrag = string.Empty;
            // Number of Menu elements collected; when it is more than one, they are wrapped in a
            // parent Menu built from the FUNCTIONGROUP's first Node.
            int totalMenus = 0;
            // Becomes true once the first Node description is captured and stays true for the
            // remaining names. From then on Name elements are read through their text node, and
            // later Nodes are no longer stored as the description.
            bool isLogicalNodeObjectAvailable = false;
            string instanceOfLN = "";
            string orderCodeAndVersionID = "";
            // Separator between several entries packed into one FunctionID value.
            string[] splitter = { "|PSTFilterFBRevSeparatorCOM600|" };
            string[] logicalNodeIds = null;
            // LNList and instanceList are parallel: index i of each comes from the same FunctionID
            // entry, and the scan's counter uses the position in LNList to index instanceList.
            List<string> LNList = new List<string>();
            List<string> instanceList = new List<string>();
            bool skipInputValues = false;
            bool skipOutputValues = false;

            resourceFileDirectory = "";
            
            // Only IED data structure objects are handled; any other kind gets an error message
            // and a null menu.
            if (nso.Dso.DataStructureObjectType == PCMD.DataStructureObjectType.IED)
            {
                try
                {
                    // Both properties are optional; a missing one leaves the empty string in
                    // place.
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                        FunctionID = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                        functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");

                    // Example: 'A_1|PSTFilterFBRevSeparatorCOM600|B_2' splits into 'A_1' and
                    // 'B_2'; RemoveEmptyEntries drops empty pieces caused by doubled or trailing
                    // separators.
                    if (FunctionID.Contains(splitter[0]))
                    {
                        logicalNodeIds = FunctionID.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                    }
                    else
                    {
                        // A single entry becomes a one-element array; an empty FunctionID gives
                        // one empty entry, and the method later returns null for it.
                        logicalNodeIds = new string[] { FunctionID };
                    }
                    foreach (string ln in logicalNodeIds)
                    {
                        instanceOfLN = ln;
                        orderCodeAndVersionID = "";

                        // Splits at the last underscore: 'ABC_2' gives name 'ABC' and suffix '2',
                        // and 'A_B_3' gives 'A_B' and '3'. An entry without an underscore keeps
                        // its whole text as the name with an empty suffix.
                        if (ln.Contains("_"))
                        {

                            orderCodeAndVersionID = ln.Substring(ln.LastIndexOf("_") + 1);
                            instanceOfLN = ln.Substring(0, ln.LastIndexOf("_"));
                        }
                        LNList.Add(instanceOfLN);
                        instanceList.Add(orderCodeAndVersionID);
                    }
                    
                }
                catch
                {
                    // Any exception while reading the properties or splitting them is only
                    // reported as a warning. Processing continues with whatever entries were added
                    // to the lists before the failure.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Logging.Category.Warning);
                }
                string adFilePath = "";
                // Selects whether the language folder is built from the order code version info or
                // from appdata_version.
                bool isAppdataSelected = false;
                // Without order code version info, the version folder has to come from
                // appdata_version.
                if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                {
                    // The selection dialog is shown only while appdata_version is empty; the
                    // chosen design stays in the field and is reused by later calls.
                    if (appdata_version == "")
                    {
                        DRAVEVIO.PCM.COUGAR.ConPackUtilities.AppDesignSelection appDesignSelection = new DRAVEVIO.PCM.COUGAR.ConPackUtilities.AppDesignSelection(nso);
                        appDesignSelection.ShowDialog();
                        appdata_version = appDesignSelection.GetSelectedApplicationDesign();
                        appDesignSelection = null;
                        // Processes pending window messages after the modal dialog returns, before
                        // the method continues.
                        Application.DoEvents();
                    }
                    isAppdataSelected = true;
                }
                try
                {
                    
                        // A failure to resolve the description file path ends the method with null
                        // and no message.
                        adFilePath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                   
                }
                catch
                {
                    return null;
                }
                string basePath = string.Empty;
                DRAVEVIO.PCM.COUGAR.ConPackUtilities.OrderCodeVersionInfo info = null;
                // ConPack_Version
                if (!isAppdataSelected)
                {
                    // The version info is fetched again here; if it is null, basePath stays empty.
                    info = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                    if (info != null)
                    {
                        //<Description files>\<ConPack version>\Language Support\<Language Version>
                        basePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), info.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                    }
                }
                else
                {
                    //Code for the App Data behaviour
                    basePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                }
                // Example: if the 'DE' folder does not exist under the version's Language Support
                // folder, an error naming the language is logged and the path switches to the 'EN'
                // folder of the same version.
                if (!Directory.Exists(basePath))
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Logging.Category.Error, "", nso.Caption);
                    if (!isAppdataSelected)
                    {
                        if (info != null)
                        {
                            basePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), info.ConPack_Version), "Language Support"), "EN");
                        }
                    }
                    else
                    {
                        //Code for the App Data behaviour
                        basePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN");
                    }
                }
                // The value from GetStandard names a subfolder; if that subfolder lacks the
                // AD_RES_PATH resources file, the sibling 'IEC' folder is used instead.
                basePath = System.IO.Path.Combine(basePath, DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities.GetStandard(nso));
                if (!File.Exists(Path.Combine(basePath, AD_RES_PATH + ".resources")))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Logging.Category.Error, "", nso.Caption);
                    basePath = System.IO.Path.Combine(Directory.GetParent(basePath).FullName, "IEC");
                }
                // basePath and the resFileName field are then taken from GetResourceFilePath.
                // Example: for a path ending in 'X.resources', the containing directory becomes
                // basePath and 'X' becomes resFileName, the base name form
                // CreateFileBasedResourceManager expects.
                if (nso != null)
                {
                    basePath = ConPackUtilities.ConPackUtilities.GetResourceFilePath(nso);
                    resFileName = Path.GetFileName(basePath);
                    resFileName = resFileName.Replace(".resources", "");
                    basePath = Path.GetDirectoryName(basePath);

                }
                // Set before the FunctionID check, so the caller receives the resource folder even
                // when no menu is built.
                resourceFileDirectory = basePath;
                if (String.IsNullOrEmpty(FunctionID))
                {
                    return null;
                }
                // Both the description file and resFileName plus '.resources' must exist;
                // otherwise an invalidPath warning is logged, resMan stays null and the method
                // returns null.
                if (File.Exists(adFilePath) && File.Exists(Path.Combine(basePath, resFileName + ".resources")))
                {
                    {
                        // Accumulates the assembled XML text; cleared once it has been loaded into
                        // xmlDocument.
                        string menuTemplateName = string.Empty;
                        // Set when a Node description is captured; it makes the outer scan examine
                        // later non-FUNCTION objects for a FUNCTIONGROUP, and is cleared when one
                        // is accepted.
                        bool IsToAppendAtEnd = false;
                        // Set once a FUNCTIONGROUP fragment is accepted, so only one group is
                        // stored for the whole call.
                        bool currMenuAppendFlag = false;
                        // Text of the current FUNCTION object's Name element; it is compared with
                        // the suffix, with LN plus '_' plus suffix, and with FUNCTIONGROUP names.
                        string logicalNodeName = string.Empty;
                        // Parser context used whenever an extracted Object fragment is read as
                        // element content by reader2.
                        XmlParserContext context;
                        XmlTextReader reader2 = null;
                        DateTime start = DateTime.Now;
                        // Starts at -1 and is incremented first in each iteration, so it equals
                        // the index of LN in LNList and selects the matching suffix.
                        int counter = -1;
                        // True when ReadOuterXml has already moved the outer reader to the next
                        // node, so that node is inspected without calling Read again.
                        bool skipboolean = false;
                        // Same role as skipboolean for reader2 after the Name element is consumed
                        // by ReadOuterXml.
                        bool gotOutputValues = false;
                        // Same role inside the packet loop: after ReadOuterXml on a Node or Menu,
                        // the loop condition skips Read.
                        bool isPacketTerminated = false;

                        //Either save the actual LN Attribute to get the LN object or navigate through the XMLfile till it is matching to get the LN packets
                        foreach (string LN in LNList)
                        {
                            try
                            {
                                counter++;
                                context = new XmlParserContext(null, null, null, XmlSpace.None);
                                reader2 = null;
                                reader = new XmlTextReader(adFilePath);
                                // With no resolver, external resources such as a DTD are not
                                // fetched while the file is read.
                                reader.XmlResolver = null;
                                logicalNodeName = string.Empty;
                                skipboolean= false; // read next or not.
                                while (skipboolean || reader.Read())
                                {
                                    skipboolean = false;
                                    // Counts outer loop passes in a class field that keeps growing
                                    // across calls.
                                    menuLooperCount++;
                                    // Scanning stops at the first node named Services, whatever
                                    // its prefix or node type, so objects after it are never
                                    // examined.
                                    if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        break;
                                    // "Object" element is a child of "commonSA:Description". Hence reader is searched for "Object" element of type "FUNCTION"
                                    if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object") && reader.NodeType != XmlNodeType.EndElement)
                                    {
                                        // Only FUNCTION objects supply the Name, Node and Menu
                                        // elements; other Object types go to the FUNCTIONGROUP
                                        // branch below.
                                        if (string.Compare(reader.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            infragment = "";
                                            // ReadOuterXml consumes the whole element and leaves
                                            // the outer reader on the following node, which is why
                                            // skipboolean is set.
                                            infragment = reader.ReadOuterXml();
                                            skipboolean = true;
                                            reader2 = new XmlTextReader(infragment, XmlNodeType.Element, context);

                                            gotOutputValues = false; // this makes sure that for each encouter of object(FUNCTION) resets the boolean values.
                                            // Inner loop over one fragment. It ends at the
                                            // fragment's end, when a Name was seen but the suffix
                                            // did not match, when the Node name check fails, or
                                            // after a matching Node has been processed.
                                            while (true)
                                            {
                                                
                                                if (!gotOutputValues)
                                                {
                                                    if (!reader2.Read())
                                                        break;
                                                }
                                                gotOutputValues = false;
                                                // Counts inner loop passes in a class field across
                                                // calls.
                                                menuInnerLooperCount++;
                                                //This part is to get the actual ln attribute"
                                                if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Name") && reader2.NodeType != XmlNodeType.EndElement)
                                                {
                                                    if (!isLogicalNodeObjectAvailable)
                                                    {
                                                        // Example: '<commonSA:Name>ABC_2</commonSA:Name>'
                                                        // gives logicalNodeName 'ABC_2', the text between
                                                        // the first '>' and the last '<'. Because reader2
                                                        // has already moved past the element,
                                                        // gotOutputValues prevents the next Read.
                                                        stringAfterChange = reader2.ReadOuterXml();
                                                        gotOutputValues = true;
                                                        logicalNodeName = stringAfterChange.Substring(stringAfterChange.IndexOf(">") + 1, stringAfterChange.LastIndexOf("<") - stringAfterChange.IndexOf(">") - 1);
                                                    }
                                                    else
                                                    {
                                                        // Moves onto the Name's text node and takes its
                                                        // value; stringAfterChange keeps the Name XML of the
                                                        // object whose Node was captured.
                                                        reader2.Read();
                                                        logicalNodeName = reader2.Value;
                                                    }
                                                }
                                                // An empty suffix matches every name, including the
                                                // empty name before any Name element is seen, so for
                                                // entries without an underscore only the Node checks
                                                // below decide.
                                                if (logicalNodeName.EndsWith(instanceList[counter]))
                                                {
                                                    // After a suffix match, nodes are skipped until
                                                    // reader2 is on a commonSA:Node start tag.
                                                    if (!reader2.Prefix.Equals("commonSA"))
                                                        continue;
                                                    if (!reader2.LocalName.Equals("Node"))
                                                        continue;
                                                    if (reader2.NodeType == XmlNodeType.EndElement)
                                                        continue;
                                                    if (!isLogicalNodeObjectAvailable)
                                                    {
                                                        actualLogicalNodeAttribute = reader2.GetAttribute("name");
                                                    }
                                                    else
                                                    {
                                                        actualLogicalNodeAttribute = reader2.GetAttribute("name");
                                                    }
                                                    // Spaces, parentheses, commas and slashes are
                                                    // removed so the Node name can be compared with the
                                                    // LN entry. Example: 'Ab (C/D), E' becomes 'AbCDE'.
                                                    if (actualLogicalNodeAttribute.Contains(" "))
                                                    {
                                                        actualLogicalNodeAttribute = actualLogicalNodeAttribute.Replace(" ", "");
                                                    }
                                                    if (actualLogicalNodeAttribute.Contains("("))
                                                    {
                                                        actualLogicalNodeAttribute = actualLogicalNodeAttribute.Replace("(", "");
                                                    }
                                                    if (actualLogicalNodeAttribute.Contains(")"))
                                                    {
                                                        actualLogicalNodeAttribute = actualLogicalNodeAttribute.Replace(")", "");
                                                    }
                                                    if (actualLogicalNodeAttribute.Contains(","))
                                                    {
                                                        actualLogicalNodeAttribute = actualLogicalNodeAttribute.Replace(",", "");
                                                    }
                                                    if (actualLogicalNodeAttribute.Contains("/"))
                                                    {
                                                        actualLogicalNodeAttribute = actualLogicalNodeAttribute.Replace("/", "");
                                                    }


                                                    // The object is accepted when the cleaned Node name
                                                    // equals LN, or when the Name text equals LN plus
                                                    // '_' plus the suffix, both ignoring case. Example:
                                                    // LN 'ABC' with suffix '2' accepts Name 'ABC_2'
                                                    // whatever the Node is called; otherwise the inner
                                                    // loop ends and scanning moves on.
                                                    if (String.Compare(actualLogicalNodeAttribute,LN, StringComparison.InvariantCultureIgnoreCase) != 0)
                                                    {
                                                        if (String.Compare(logicalNodeName, LN+"_" +instanceList[counter], StringComparison.InvariantCultureIgnoreCase) != 0)
                                                        {

                                                            break;
                                                        }
                                                    }

                                                    isPacketTerminated = false;
                                                    // Walks the rest of the fragment from the matching
                                                    // Node up to the Object end tag or the end of input.
                                                    // It takes the first Node as the description when
                                                    // none is stored yet, and it collects every Menu it
                                                    // meets.
                                                    do
                                                    {
                                                        isPacketTerminated = false;
                                                        // An Object end tag stops the walk so that content
                                                        // beyond the function object is never collected.
                                                        if (reader2.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            if (reader2.LocalName.Equals("Object"))
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        if ((reader2.NodeType != XmlNodeType.EndElement) && (reader2.NodeType != XmlNodeType.Comment))
                                                        {

                                                            //get logical node description
                                                            // Logical Node description and Menu description are childs of the Object(Type="FUNCITON") element. So check if reader is positioned at Description element and store it in case of logical node description and Menu element for Menu packets.
                                                            if (!isLogicalNodeObjectAvailable && reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Node") && reader2.NodeType != XmlNodeType.EndElement)
                                                            {

                                                                // ReadOuterXml leaves reader2 on the next node,
                                                                // which is checked for a Menu in the same pass
                                                                // before any further Read.
                                                                logicalNodeDescription = reader2.ReadOuterXml();
                                                                isPacketTerminated = true;
                                                                isLogicalNodeObjectAvailable = true;
                                                                // From now on the outer scan checks non-FUNCTION
                                                                // objects for the FUNCTIONGROUP to append.
                                                                IsToAppendAtEnd = true;
                                                            }

                                                            if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Menu") && reader2.NodeType != XmlNodeType.EndElement)
                                                            {
                                                                // Menus from every accepted object and every name
                                                                // are appended in the order they appear.
                                                                menuFrag += reader2.ReadOuterXml();
                                                                isPacketTerminated = true;
                                                                totalMenus++;
                                                            }
                                                        }
                                                    } while (isPacketTerminated ? true : reader2.Read());
                                                    // Only one matching Node is processed per FUNCTION
                                                    // object.
                                                    break;

                                                }
                                                // A Name was seen but its suffix did not match, so
                                                // this object is abandoned and the name cleared
                                                // before the outer scan continues.
                                                if (!string.IsNullOrEmpty(logicalNodeName))
                                                {
                                                    logicalNodeName = "";
                                                    break;
                                                }
                                            }
                                        }
                                        else if (IsToAppendAtEnd)
                                        {
                                            // FUNCTIONGROUP objects are examined one after another
                                            // until one is accepted; after that, later groups are
                                            // ignored for the rest of the call.
                                            if (!currMenuAppendFlag)
                                            {
                                                if (reader.Prefix.Equals("commonSA"))
                                                {
                                                    if (reader.LocalName.Equals("Object"))
                                                    {
                                                        if (reader.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            if (string.Compare(reader.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                            {
                                                                infragment = "";
                                                                // As with FUNCTION objects, the group is consumed
                                                                // whole and the outer reader must not Read again.
                                                                infragment = reader.ReadOuterXml();
                                                                skipboolean = true;
                                                                reader2 = new XmlTextReader(infragment, XmlNodeType.Element, context);
                                                                while (reader2.Read())
                                                                {
                                                                    if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Name") && reader2.NodeType != XmlNodeType.EndElement)
                                                                    {
                                                                        // Read moves onto the Name's text node, whose value
                                                                        // is the group name.
                                                                        reader2.Read();
                                                                        actualLogicalNodeAttribute = reader2.Value;

                                                                        // The group is accepted when its Name equals
                                                                        // logicalNodeName, or when logicalNodeName equals LN
                                                                        // plus '_' plus the suffix, ignoring case; a
                                                                        // rejected group leaves IsToAppendAtEnd set, so a
                                                                        // later group can still be taken.
                                                                        if (string.Compare(actualLogicalNodeAttribute, logicalNodeName, StringComparison.InvariantCultureIgnoreCase) != 0)
                                                                        {
                                                                            if (String.Compare(logicalNodeName, LN + "_" + instanceList[counter], StringComparison.InvariantCultureIgnoreCase) != 0)
                                                                            {

                                                                                break;
                                                                            }
                                                                        }
                                                                        // The entire group XML is kept so it can follow the
                                                                        // Function object in the assembled text.
                                                                        FunctionFragment = infragment;
                                                                        currMenuAppendFlag = true;
                                                                        IsToAppendAtEnd = false;
                                                                        // Searches forward for the group's first Node; its
                                                                        // id and name become the opening Menu tag. Example:
                                                                        // id 'M1' and name 'Settings' give '<commonSA:Menu
                                                                        // id="M1" name="Settings">'.
                                                                        do
                                                                        {
                                                                            if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Node") && reader2.NodeType != XmlNodeType.EndElement)
                                                                            {
                                                                                parentPath = "<commonSA:Menu id=\"" + reader2.GetAttribute("id") + "\" name=\"" + reader2.GetAttribute("name") + "\">";
                                                                                break;
                                                                            }
                                                                        } while (reader2.Read());
                                                                        break;
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }

                                    }
                                }
                            }
                            catch
                            {
                                // Any exception while reading the description file logs
                                // invalidXMLFile and returns null, dropping everything collected
                                // for earlier names.
                                new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Logging.Category.Warning);
                                return null;
                            }
                        }
                        DateTime end = DateTime.Now;
                        // Elapsed ticks of the whole scan are added to the menuTypeDataReading
                        // field.
                        menuTypeDataReading += end.Ticks - start.Ticks;
                        try
                        {
                            // All four pieces are required; if any is missing, menuTemplateName
                            // stays empty and the check below returns null.
                            if ((!String.IsNullOrEmpty(FunctionFragment)) && (!String.IsNullOrEmpty(menuFrag)) && (!String.IsNullOrEmpty(stringAfterChange)) && (!String.IsNullOrEmpty(logicalNodeDescription)))
                            {
                                // Resulting order: an Object of type 'Function' holding the Name
                                // XML, the Node description and the menus, followed by the
                                // FUNCTIONGROUP XML.
                                menuTemplateName = stringAfterChange + "\n";
                                menuTemplateName = menuTemplateName + logicalNodeDescription + "\n";
                                // Example: with totalMenus 3, the three Menu elements become
                                // children of the Menu opened by parentPath and closed below; a
                                // single Menu is left unwrapped.
                                if (totalMenus > 1)
                                {
                                    menuTemplateName = menuTemplateName + parentPath + "\n";//<commonSA:Menu id="STD_Config_parama" name="Settings">
                                }
                                menuTemplateName += menuFrag;
                                if (totalMenus > 1)
                                {
                                    menuTemplateName += "</commonSA:Menu>";//Menu packet end
                                }
                                menuTemplateName = menuTemplateName.Insert(0, "<commonSA:Object type=\"Function\">");
                                menuTemplateName += "</commonSA:Object>\n";
                                menuTemplateName += FunctionFragment;//Function descriptions starts with <commonSA:Object type="FUNCTIONGROUP">
                            }
                            // A description must have been captured and a FUNCTIONGROUP accepted;
                            // otherwise null is returned.
                            if ((menuTemplateName != "") && (isLogicalNodeObjectAvailable != false) && (currMenuAppendFlag != false))
                            {
                                // The Function object and the FUNCTIONGROUP are siblings, so
                                // LoadXml needs one enclosing root, which also declares the
                                // commonSA namespace the fragments' prefixes use.
                                menuTemplateName = menuTemplateName.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");//have the surrouding tag for [param with multiple parents]
                                menuTemplateName += "</XMLFrag>";
                                xmlDocument.LoadXml(menuTemplateName);
                                // FixMultipleMenus receives the document by ref, so it can edit it
                                // or replace the instance before the removals below.
                                FixMultipleMenus(ref xmlDocument);
                                if (skipInputValues)
                                {
                                    // Only the first menu with this id is removed, together with
                                    // its children.
                                    XmlNodeList xnList = DRAVEVIO.PCM.COUGAR.ConPackUtilities.XMLHandler.GetXPathNodes(xmlDocument, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                                    if (xnList.Count > 0)
                                        xnList[0].ParentNode.RemoveChild(xnList[0]);
                                }
                                if (skipOutputValues)
                                {
                                    // Same removal for the output values menu, again limited to
                                    // the first match.
                                    XmlNodeList xnList = DRAVEVIO.PCM.COUGAR.ConPackUtilities.XMLHandler.GetXPathNodes(xmlDocument, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                                    if (xnList.Count > 0)
                                        xnList[0].ParentNode.RemoveChild(xnList[0]);
                                }
                            }
                            else
                            {
                                return null;
                            }
                            menuTemplateName = "";
                            reader.Close();
                            reader2.Close();
                        }
                        catch
                        {
                            new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Logging.Category.Warning);
                            return null;
                        }
                        try
                        {
                            // Looks for resFileName plus '.resources' inside basePath, the same
                            // file whose existence was checked earlier; a null set type selects
                            // the default ResourceSet.
                            resMan = System.Resources.ResourceManager.CreateFileBasedResourceManager(resFileName, basePath, null);
                        }
                        catch
                        {
                            new PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Logging.Category.Warning);
                            return null;
                        }
                    }
                }
                else
                {
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Logging.Category.Warning);
                }
                // resMan is null when the file check failed, because that branch only logs a
                // warning.
                if (resMan == null)
                {
                    return null;
                }
                PST.MenuBuilder menuBuilder = new PST.MenuBuilder();

                // Read the strings corresponding to that language and use the tool to form the parameter tree.

                DateTime menustart = DateTime.Now;
                // MenuBuilder turns the assembled XML into the menu tree, taking display strings
                // for the language from resMan; its elapsed ticks are added to the menubuilder
                // field.
                IParameterMenu rootMenu = menuBuilder.GetMenu(xmlDocument, resMan);
                long menuend = DateTime.Now.Ticks;
                menuend -= menustart.Ticks;
                menubuilder += menuend;
                // An empty root caption, but not a null one, is replaced with the navigator
                // object's caption; the cast throws if GetMenu returns a type other than
                // PST.ParameterMenu.
                if (((PST.ParameterMenu)rootMenu).Caption != null && ((PST.ParameterMenu)rootMenu).Caption == "")
                {
                    ((PST.ParameterMenu)rootMenu).Caption = nso.Caption;
                }

                resMan = null;
                xmlDocument = null;
                return rootMenu;
            }
            else
            {
                // Non-IED objects are reported as errors and get no menu; resourceFileDirectory
                // stays empty.
                new PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Logging.Category.Error);
                return null;
            }
        }
    }
}
