/*
 * Builds the parameter menu for an IED navigator object by pulling function-block fragments out of
 * an application description XML and pairing them with a localized .resources file. The method
 * reads the function identifiers from the object's properties, then finds the description file and
 * a resource directory for language and standard, falling back along the way. It then scans the
 * description file once per function part, collecting a FUNCTION object's Name, Node and Menu
 * elements and the matching FUNCTIONGROUP element. Finally it stitches these into one XML fragment
 * and passes it with a file-based ResourceManager to PST.MenuBuilder. Instance fields such as
 * appdata_version, the loop counters and the timing totals are shared with the rest of the class
 * and updated here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using PCMInterfaces = DRAVEVIO.PCM.PCMInterfaces;
using ParameterDataServer = DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using CDSInterfaces = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using Logging = DRAVEVIO.PCM.Utility.Logging;
using Exceptions = DRAVEVIO.PCM.Utility.Exceptions;
using ConPackUtilities = DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using PackUtils = DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using PCMDocumentViewer = DRAVEVIO.PCM.PCMInterfaces.Tools;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    internal partial class REM601ObjectType :
        PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker,
        PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker,
        PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso,
        ParameterDataServer.IPCMParameterTypeDataBroker,
        ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker,
        PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker,
        DRAVEVIO.PCM.ObjectTypes.IPCMParameterForCommunicationBroker,
        DRAVEVIO.PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker,
        PCMInterfaces.IPCMSCLHandler,
        PCMInterfaces.Connectivity.ISCLTypeDataBroker,
        PCMInterfaces.Connectivity.ISCLDispatcherBroker,
        DRAVEVIO.PCM.ObjectTypes.IPCMMenuForCommunicationBroker,
        PCMInterfaces.IPCMStructureHooks,
        PCMInterfaces.Tools.IPCMDocumentViewer,
        IPropertyDescriptorBroker,
        PCMInterfaces.IPCMObjectType_v4,
        PCMInterfaces.IPCMObjectType_v3,
        PCMInterfaces.IPCMObjectType_v2,
        PCMInterfaces.IPCMProjectExplorerControl_v2,
        PCMInterfaces.IPCMProjectExplorerControl,
        PCMInterfaces.IPCMObjectType,
        DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker,
        PCMInterfaces.Communication.IPCMCommunicationMode_v2,
        PCMInterfaces.IPCMIedOnlineHelp,
        PCMInterfaces.IPCMLocalization_v3,
        PCMInterfaces.IPCMLocalization_v2,
        PCMInterfaces.IPCMLocalization,
        IDisposable,
        PCMInterfaces.Communication.IPCMIEDConnectionStatus,
        PCMInterfaces.IPCMTemplateBroker,
        PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker,
        PCMInterfaces.Tools.EVTCapabilityInterface.IPCMEVTCapabilityBroker,
        PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker,
        PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker,
        PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker,
        PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker_V2,
        PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker,
        PCMInterfaces.IPCMProjectHooks
    {

        // Returns null on every failure path, after raising a tool message on most of them;
        // resourceFileDirectory is filled before the function-id check, so callers may receive a
        // directory even when the menu is null.
        public PCMInterfaces.Data.ParameterDataServer.IParameterMenu GetLanguageMappedMenusForLNs(PCMInterfaces.IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            // Receives the assembled fragment through LoadXml once scanning succeeds, and is the
            // document handed to MenuBuilder.
            XmlDocument adDoc = new XmlDocument();
            ResourceManager menuResourceManager = null;
            XmlTextReader adReader = null;
            // FB starts as the raw FunctionID property, but during scanning it is reused for each
            // candidate Node name and group Name; after the pre-scan it no longer holds the
            // property value.
            string FB = "";
            string FB1 = "";
            // NodeString1 holds the outer XML of the current FUNCTION or FUNCTIONGROUP object;
            // NodeString2 keeps the first matching Node element, which becomes part of the final
            // fragment.
            string NodeString1 = "";
            string NodeString2 = "";
            // Keeps the outer XML of the Name element read on first match, for example
            // "<commonSA:Name>FX_B</commonSA:Name>", and it is placed first inside the rebuilt
            // Function object.
            string tempNodestring = "";
            // MenuString1 concatenates every matching Menu element across all function parts;
            // MenuString2 is an opening Menu tag that wraps them when more than one was found.
            string MenuString1 = "";
            string MenuString2 = "";
            // Stores the whole FUNCTIONGROUP object that belongs to the matched function; it is
            // appended after the rebuilt Function object.
            string FixMenusStringL = "";
            // Counts collected Menu elements; a value above one makes the assembly step add the
            // wrapping Menu element.
            int FPCount = 0;
            // Set when a FUNCTION's Node has been captured, which enables the FUNCTIONGROUP search
            // on the outer reader; cleared once the group is found.
            bool flag = false;
            string FPRevNo = "";
            // Multi-function identifiers are joined by this separator string; it is passed to
            // Split as an array because the string overload needs a string[].
            string[] substrings = { "|PSTFilterFBRevSeparatorCOM600|" };
            // Parallel lists: index i in TempFBparts is the function name and the same index in
            // TempFBRparts is its revision, possibly empty.
            List<string> TempFBparts = new List<string>();
            List<string> TempFBRparts = new List<string>();
            // These gates decide whether the standard binary input or binary output value menus
            // are removed from the loaded fragment after duplicate handling.
            bool flag_BI = false;
            bool flag_BO = false;
            // Assigned up front so every early return leaves the out parameter as an empty string
            // rather than unset.
            resourceFileDirectory = "";
            // Only IED data structure objects carry the function properties this method reads;
            // other kinds get an informational message and null.
            if (nso.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.dstIed)
            {
                new Exceptions.PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Logging.Category.Info);
                return null;
            }

            try
            {
                // Missing properties leave FB empty, which later makes the method return null once
                // the resource directory is known.
                if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                {
                    FB = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                }
                if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                {
                    FB1 = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");
                }

                string[] FBparts;
                // Splits "FX_12|PSTFilterFBRevSeparatorCOM600|FY_3" into "FX_12" and "FY_3",
                // dropping empty pieces; without the separator the whole value is one part.
                if (FB.Contains(substrings[0]))
                {
                    FBparts = FB.Split(substrings, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    FBparts = new string[] { FB };
                }

                string FBname = "";
                foreach (string F in FBparts)
                {
                    FBname = F;
                    FPRevNo = "";
                    // Splitting at the last underscore keeps underscores inside the name:
                    // "MY_FB_B" gives name "MY_FB" and revision "B", while "MYFB" gives name
                    // "MYFB" and an empty revision.
                    if (F.Contains("_"))
                    {
                        FPRevNo = F.Substring(F.LastIndexOf("_") + 1);
                        FBname = F.Substring(0, F.LastIndexOf("_"));
                    }
                    TempFBparts.Add(FBname);
                    TempFBRparts.Add(FPRevNo);
                }

            }
            catch
            {
                // A failure here is reported but not rethrown; processing continues with whatever
                // parts were already added to the lists.
                new Exceptions.PCMToolMessage(resourceManager.GetString("invalidProperties"), Logging.Category.Error);
            }
            {
                string descriptionFilePath = "";
                {
                    bool Defaultmode = false;
                    {
                        // A null order-code version means the device's version cannot be
                        // determined, so the method switches to default mode and relies on the
                        // application design version instead.
                        PackUtils.OrderCodeVersionInfo orderCodeVersion = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                        if (orderCodeVersion == null)
                        {
                            // popup for application version
                            if (appdata_version == "")
                            {
                                // The selection dialog is shown only while appdata_version is
                                // empty; the chosen value is stored on the instance, so later
                                // calls reuse it without asking again.
                                PackUtils.AppDesignSelection appDesignSelect = new ConPackUtilities.AppDesignSelection(nso);
                                appDesignSelect.ShowDialog();
                                appdata_version = appDesignSelect.GetSelectedApplicationDesign();
                                appDesignSelect = null;
                                // Lets pending window messages run after the modal dialog closes
                                // before file work continues on the UI thread.
                                System.Windows.Forms.Application.DoEvents();
                            }
                            Defaultmode = true;
                        }
                        try
                        {
                            // Any exception from locating the description file switches to default
                            // mode and builds the fallback path below.
                            descriptionFilePath = DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities.GetADFilePath(nso);

                        }
                        catch
                        {
                            Defaultmode = true;
                            // Fallback example: description directory "D" and appdata_version "V"
                            // give "D/V/pc00_complete.xml".
                            descriptionFilePath = Path.Combine((Path.Combine(GetDescriptionFileDirectory(nso), appdata_version)), "pc00_complete.xml"); ;
                        }
                        {
                            string resourceDir = "";
                            {
                                PackUtils.OrderCodeVersionInfo orderCodeVersionInfo = null;
                                // In normal mode the resource folder is keyed by the order code's
                                // ConPack_Version, in default mode by appdata_version; both end
                                // with "Language Support/<language>".
                                if (Defaultmode != true)
                                {
                                    orderCodeVersionInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                                    if (orderCodeVersionInfo != null)
                                        resourceDir = Path.Combine((Path.Combine((Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version)), "Language Support")), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                                }
                                else
                                    resourceDir = Path.Combine((Path.Combine((Path.Combine(GetDescriptionFileDirectory(nso), appdata_version)), "Language Support")), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                                // A missing language folder is reported as informational and
                                // replaced by the "EN" folder under the same version.
                                if (!Directory.Exists(resourceDir))
                                {
                                    //temporary language missing handling
                                    new Exceptions.PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Logging.Category.Info, "", nso.Caption);
                                    if (Defaultmode != true)
                                    {
                                        if (orderCodeVersionInfo != null)
                                            resourceDir = Path.Combine((Path.Combine((Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version)), "Language Support")), "EN");
                                    }
                                    else
                                        resourceDir = Path.Combine((Path.Combine((Path.Combine(GetDescriptionFileDirectory(nso), appdata_version)), "Language Support")), "EN");
                                }
                                // The resource folder is further divided by standard, so the final
                                // path has the form ".../Language Support/<language>/<standard>".
                                resourceDir = Path.Combine(resourceDir, ConPackUtilities.ConPackUtilities.GetStandard(nso));
                                // If the resource file is absent for that standard, the sibling
                                // "IEC" folder is used; for example ".../Language Support/DE/S1"
                                // becomes ".../Language Support/DE/IEC".
                                if (!File.Exists(Path.Combine(resourceDir, AD_RES_PATH + ".resources")))
                                {
                                    new Exceptions.PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Logging.Category.Info, "", nso.Caption);
                                    resourceDir = Path.Combine(Directory.GetParent(resourceDir).FullName, "IEC");
                                }
                                // Exposed before the FB check so the caller learns the chosen
                                // directory even when no menu can be built.
                                resourceFileDirectory = resourceDir;
                                // Without a function identifier there is nothing to match in the
                                // description file.
                                if (string.IsNullOrEmpty(FB))
                                {
                                    return null;
                                }
                                //to load the function block menu from given xml and resources
                                {
                                    {
                                        {
                                            {
                                                {
                                                    {

                                                        // Both the description XML and the resource file
                                                        // must exist; otherwise only an error message is
                                                        // raised and the null resource manager later causes
                                                        // a null return.
                                                        if (File.Exists(descriptionFilePath) && File.Exists(Path.Combine(resourceDir, AD_RES_PATH + ".resources")))
                                                        {

                                                            // Collects the final fragment text before it is
                                                            // loaded into adDoc.
                                                            string appendedNode = "";
                                                            // nodeFlag and menuFlag are not reset between
                                                            // function parts, so the Node and the FUNCTIONGROUP
                                                            // are captured only from the first match, while
                                                            // later parts can still add Menu elements.
                                                            bool nodeFlag = false;
                                                            bool menuFlag = false;
                                                            // Name text of the FUNCTION object currently being
                                                            // examined; reset whenever an object is rejected.
                                                            string nodeName = "";
                                                            XmlTextReader textReader = null;
                                                            DateTime TimerStart_03 = DateTime.Now;
                                                            // Starts at -1 and is incremented at the top of each
                                                            // pass, so it indexes TempFBRparts in step with the
                                                            // current fbn.
                                                            int iFb = -1;
                                                            // Each function part opens a new reader on the
                                                            // description file and scans it from the beginning.
                                                            foreach (string fbn in TempFBparts)
                                                            {
                                                                try
                                                                {
                                                                    iFb++;
                                                                    // Parser context used to read each extracted
                                                                    // object's outer XML as a standalone element
                                                                    // fragment.
                                                                    XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
                                                                    textReader = null;
                                                                    // XmlResolver is set to null so external references
                                                                    // such as a DTD are not fetched while reading.
                                                                    adReader = new XmlTextReader(descriptionFilePath);
                                                                    adReader.XmlResolver = null;
                                                                    nodeName = "";
                                                                    bool readerJump = false;
                                                                    // ReadOuterXml already leaves the reader on the
                                                                    // following node, so readerJump skips one Read to
                                                                    // avoid stepping over that node.
                                                                    while (readerJump || adReader.Read())
                                                                    {
                                                                        readerJump = false;
                                                                        // Instance counter of outer-loop iterations, kept
                                                                        // across calls.
                                                                        menuLooperCount++;
                                                                        // Scanning stops at the first node named "Services"
                                                                        // in any case; function objects after it are never
                                                                        // examined.
                                                                        if (string.Compare(adReader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                                            break;
                                                                        // Only start tags of commonSA:Object with type
                                                                        // "FUNCTION" (case-insensitive) begin a candidate
                                                                        // function.
                                                                        if (adReader.Prefix.Equals("commonSA") && adReader.LocalName.Equals("Object") && adReader.NodeType != XmlNodeType.EndElement && string.Compare(adReader.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                                        {
                                                                            NodeString1 = "";
                                                                            // The whole object is copied out so it can be walked
                                                                            // with a separate reader without losing the outer
                                                                            // reader's position.
                                                                            NodeString1 = adReader.ReadOuterXml();
                                                                            readerJump = true;
                                                                            textReader = new XmlTextReader(NodeString1, XmlNodeType.Element, context);

                                                                            bool jumpTextReader = false;
                                                                            // jumpTextReader plays the same role as readerJump
                                                                            // for the inner reader after ReadOuterXml.
                                                                            while (jumpTextReader || textReader.Read())
                                                                            {
                                                                                jumpTextReader = false;
                                                                                // Instance counter of inner-loop iterations, kept
                                                                                // across calls.
                                                                                menuInnerLooperCount++;
                                                                                // A Name start tag sets nodeName, which decides
                                                                                // whether the object belongs to the current function
                                                                                // part.
                                                                                if (textReader.Prefix.Equals("commonSA") && textReader.LocalName.Equals("Name") && textReader.NodeType != XmlNodeType.EndElement)
                                                                                {
                                                                                    if (!nodeFlag)
                                                                                    {
                                                                                        // First match path: the text between the first ">"
                                                                                        // and the last "<" is taken, so
                                                                                        // "<commonSA:Name>FX_B</commonSA:Name>" yields
                                                                                        // "FX_B", and the full element is kept in
                                                                                        // tempNodestring.
                                                                                        tempNodestring = textReader.ReadOuterXml();
                                                                                        jumpTextReader = true;
                                                                                        nodeName = tempNodestring.Substring(tempNodestring.IndexOf(">") + 1, (tempNodestring.LastIndexOf("<") - tempNodestring.IndexOf(">") - 1));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Once a Node has been captured, the name is read
                                                                                        // from the following text node instead, and
                                                                                        // tempNodestring keeps the first function's Name
                                                                                        // element.
                                                                                        textReader.Read();
                                                                                        nodeName = textReader.Value;
                                                                                    }
                                                                                }
                                                                                // An empty revision makes EndsWith true for any
                                                                                // name, so a function part without a revision
                                                                                // accepts every FUNCTION object's Name.
                                                                                if (nodeName.EndsWith(TempFBRparts[iFb]))
                                                                                {
                                                                                    // Only start tags of commonSA:Node qualify; any
                                                                                    // other node just continues the inner scan.
                                                                                    if (!textReader.Prefix.Equals("commonSA"))
                                                                                    { continue; }
                                                                                    if (!textReader.LocalName.Equals("Node"))
                                                                                    { continue; }
                                                                                    if (textReader.NodeType == XmlNodeType.EndElement)
                                                                                    { continue; }
                                                                                    if (!nodeFlag)
                                                                                    {
                                                                                        FB = textReader.GetAttribute("name");
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        FB = textReader.GetAttribute("name");
                                                                                    }
                                                                                    // The Node name is normalized before comparison: "Ab
                                                                                    // (c/d), e" becomes "Abcde" after removing spaces,
                                                                                    // parentheses, commas and slashes.
                                                                                    if (FB.Contains(" "))
                                                                                    {
                                                                                        FB = FB.Replace(" ", "");
                                                                                    }
                                                                                    if (FB.Contains("("))
                                                                                    {
                                                                                        FB = FB.Replace("(", "");
                                                                                    }
                                                                                    if (FB.Contains(")"))
                                                                                    {
                                                                                        FB = FB.Replace(")", "");
                                                                                    }
                                                                                    if (FB.Contains(","))
                                                                                    {
                                                                                        FB = FB.Replace(",", "");
                                                                                    }
                                                                                    if (FB.Contains("/"))
                                                                                    {
                                                                                        FB = FB.Replace("/", "");
                                                                                    }

                                                                                    // The object is accepted when the normalized Node
                                                                                    // name equals the function name or when the Name
                                                                                    // equals "<name>_<revision>", both case-insensitive;
                                                                                    // otherwise the inner scan ends and the outer reader
                                                                                    // moves on.
                                                                                    if (!((string.Compare(FB, fbn, StringComparison.InvariantCultureIgnoreCase) == 0) || (string.Compare(nodeName, fbn + "_" + TempFBRparts[iFb], StringComparison.InvariantCultureIgnoreCase) == 0)))
                                                                                        break;

                                                                                    bool jumpReaderFlag = false;
                                                                                    // Walks from the matching Node to the end of the
                                                                                    // object, collecting the Node once and every Menu
                                                                                    // element in it.
                                                                                    do
                                                                                    {
                                                                                        jumpReaderFlag = false;

                                                                                        // The end tag of the enclosing Object marks the end
                                                                                        // of this function's content.
                                                                                        if (textReader.NodeType == XmlNodeType.EndElement)
                                                                                        {
                                                                                            if (textReader.LocalName.Equals("Object"))
                                                                                            {
                                                                                                break;
                                                                                            }
                                                                                        }


                                                                                        if (textReader.NodeType != XmlNodeType.EndElement && textReader.NodeType != XmlNodeType.Comment)
                                                                                        {
                                                                                            // The Node is captured only when no Node has been
                                                                                            // captured yet; this also enables the FUNCTIONGROUP
                                                                                            // search through flag.
                                                                                            if (!nodeFlag && textReader.Prefix.Equals("commonSA") && textReader.LocalName.Equals("Node") && textReader.NodeType != XmlNodeType.EndElement)
                                                                                            {
                                                                                                NodeString2 = textReader.ReadOuterXml();
                                                                                                jumpReaderFlag = true;
                                                                                                nodeFlag = true;
                                                                                                flag = true;
                                                                                            }


                                                                                            // Every Menu start tag reached is appended to
                                                                                            // MenuString1, so menus from several function parts
                                                                                            // accumulate in one string.
                                                                                            if (textReader.Prefix.Equals("commonSA") && textReader.LocalName.Equals("Menu") && textReader.NodeType != XmlNodeType.EndElement)
                                                                                            {
                                                                                                MenuString1 = MenuString1 + textReader.ReadOuterXml();
                                                                                                jumpReaderFlag = true;
                                                                                                FPCount++;
                                                                                            }



                                                                                        }
                                                                                    } while (jumpReaderFlag || textReader.Read());
                                                                                    // After one accepted object the inner loop ends; the
                                                                                    // outer reader continues from where ReadOuterXml
                                                                                    // left it.
                                                                                    break;
                                                                                }
                                                                                // A Name that is known but does not end with the
                                                                                // revision rejects the object, and nodeName is
                                                                                // cleared so the next object starts fresh.
                                                                                if (!string.IsNullOrEmpty(nodeName))
                                                                                {
                                                                                    nodeName = "";
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (flag == true)
                                                                        {
                                                                            // After a Node is captured, the outer reader looks
                                                                            // for the FUNCTIONGROUP that belongs to it; once one
                                                                            // is stored, menuFlag stops further searches.
                                                                            if (!menuFlag)
                                                                            {
                                                                                if (adReader.Prefix.Equals("commonSA"))
                                                                                {
                                                                                    if (adReader.LocalName.Equals("Object"))
                                                                                    {
                                                                                        if (adReader.NodeType != XmlNodeType.EndElement)
                                                                                        {
                                                                                            // Only start tags of commonSA:Object with type
                                                                                            // "FUNCTIONGROUP" are examined here.
                                                                                            if (string.Compare(adReader.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                                                            {
                                                                                                NodeString1 = adReader.ReadOuterXml();
                                                                                                readerJump = true;
                                                                                                textReader = new XmlTextReader(NodeString1, XmlNodeType.Element, context);
                                                                                                // Reads the group's own fragment until its first
                                                                                                // Name element settles whether the group belongs to
                                                                                                // the captured function.
                                                                                                while (textReader.Read())
                                                                                                {
                                                                                                    if (textReader.Prefix.Equals("commonSA") && textReader.LocalName.Equals("Name") && textReader.NodeType != XmlNodeType.EndElement)
                                                                                                    {
                                                                                                        textReader.Read();
                                                                                                        // FB now holds the group's Name text, which is
                                                                                                        // compared with the function's Name.
                                                                                                        FB = textReader.Value;

                                                                                                        // The group is accepted when its Name equals the
                                                                                                        // function's Name, or when the function's Name
                                                                                                        // equals "<name>_<revision>" for the current part.
                                                                                                        if (!((string.Compare(FB, nodeName, StringComparison.InvariantCultureIgnoreCase) == 0) || (string.Compare(nodeName, fbn + "_" + TempFBRparts[iFb], StringComparison.InvariantCultureIgnoreCase) == 0)))
                                                                                                            break;

                                                                                                        // The whole group XML is kept; clearing flag and
                                                                                                        // setting menuFlag prevents later groups from
                                                                                                        // replacing it.
                                                                                                        FixMenusStringL = NodeString1;
                                                                                                        menuFlag = true;
                                                                                                        flag = false;

                                                                                                        do
                                                                                                        {
                                                                                                            if (textReader.Prefix.Equals("commonSA") && textReader.LocalName.Equals("Node") && textReader.NodeType != XmlNodeType.EndElement)
                                                                                                            {
                                                                                                                // The first Node in the group supplies the id and
                                                                                                                // name of the wrapper Menu tag, for example id "G1"
                                                                                                                // and name "Grp" give <commonSA:Menu id="G1"
                                                                                                                // name="Grp">.
                                                                                                                MenuString2 = "<commonSA:Menu id=\"" + textReader.GetAttribute("id") + "\" name=\"" + textReader.GetAttribute("name") + "\">";
                                                                                                                break;
                                                                                                            }

                                                                                                        } while (textReader.Read());
                                                                                                        // Only the first Name of the group is evaluated,
                                                                                                        // whether it matched or not.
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
                                                                catch
                                                                {
                                                                    // Any exception during scanning, including malformed
                                                                    // XML, is reported as an invalid XML file and ends
                                                                    // the method with null.
                                                                    new Exceptions.PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Logging.Category.Error);
                                                                    return null;
                                                                }
                                                            }
                                                            // The scan duration in ticks is added to the
                                                            // instance total menuTypeDataReading.
                                                            DateTime TimerEnd_03 = DateTime.Now;
                                                            long timer_03 = TimerEnd_03.Ticks;
                                                            timer_03 = timer_03 - TimerStart_03.Ticks;
                                                            menuTypeDataReading += timer_03;
                                                            try
                                                            {
                                                                // All four captured pieces must be present; if any
                                                                // is empty the fragment stays empty and the method
                                                                // returns null below.
                                                                if (!string.IsNullOrEmpty(FixMenusStringL) && !string.IsNullOrEmpty(MenuString1) && !string.IsNullOrEmpty(tempNodestring) && !string.IsNullOrEmpty(NodeString2))
                                                                {
                                                                    // Assembled order: Name element, Node element, then
                                                                    // the menus, all inside a Function object, followed
                                                                    // by the whole FUNCTIONGROUP.
                                                                    appendedNode = tempNodestring + "\n";
                                                                    appendedNode = appendedNode + NodeString2 + "\n";
                                                                    // With two or more menus, they are nested inside the
                                                                    // wrapper Menu built from the group; with a single
                                                                    // menu it is placed directly after the Node.
                                                                    if (FPCount > 1)
                                                                    {
                                                                        appendedNode = appendedNode + MenuString2 + "\n";
                                                                    }
                                                                    appendedNode += MenuString1;
                                                                    if (FPCount > 1)
                                                                    {
                                                                        appendedNode += "</commonSA:Menu>";
                                                                    }
                                                                    // The rebuilt object carries only the type attribute
                                                                    // "Function"; the original object's other attributes
                                                                    // are not kept.
                                                                    appendedNode = appendedNode.Insert(0, "<commonSA:Object type=\"Function\">");
                                                                    appendedNode += "</commonSA:Object>\n";
                                                                    // The FUNCTIONGROUP becomes a sibling of the rebuilt
                                                                    // Function object, not a child.
                                                                    appendedNode += FixMenusStringL;
                                                                }

                                                                if (appendedNode != "" && nodeFlag != false && menuFlag != false)
                                                                {
                                                                    // A single root is required because the fragment has
                                                                    // two top-level objects, and it declares the
                                                                    // commonSA prefix so the prefixed elements parse.
                                                                    appendedNode = appendedNode.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");
                                                                    appendedNode += "</XMLFrag>";
                                                                    // LoadXml throws on malformed text; the surrounding
                                                                    // catch turns that into an invalid XML message and
                                                                    // null.
                                                                    adDoc.LoadXml(appendedNode);

                                                                    //added to remove the duplicate pairs for menus
                                                                    FixMultipleMenus(ref adDoc);

                                                                    //added to remove unwanted signals for FB
                                                                    if (flag_BI)
                                                                    {
                                                                        // Only the first menu with that id is removed; later
                                                                        // duplicates, if any, remain.
                                                                        XmlNodeList nodePre = ConPackUtilities.XMLHandler.GetXPathNodes(adDoc, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                                                                        if (nodePre.Count > 0)
                                                                        {
                                                                            nodePre[0].ParentNode.RemoveChild(nodePre[0]);
                                                                        }
                                                                    }
                                                                    if (flag_BO)
                                                                    {
                                                                        XmlNodeList nodePre = ConPackUtilities.XMLHandler.GetXPathNodes(adDoc, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                                                                        if (nodePre.Count > 0)
                                                                        {
                                                                            nodePre[0].ParentNode.RemoveChild(nodePre[0]);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Reached when the fragment is empty or when no Node
                                                                    // or no group was captured.
                                                                    return null;
                                                                }
                                                                appendedNode = "";
                                                                // Both readers are closed only on this successful
                                                                // path.
                                                                adReader.Close();
                                                                textReader.Close();
                                                            }
                                                            catch
                                                            {
                                                                new Exceptions.PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Logging.Category.Error);
                                                                return null;
                                                            }
                                                            try
                                                            {
                                                                // Loads "<AD_RES_PATH>.resources" from the chosen
                                                                // resource directory; failure to create it ends the
                                                                // method with null.
                                                                menuResourceManager = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, resourceDir, null);
                                                            }
                                                            catch
                                                            {
                                                                new Exceptions.PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Logging.Category.Error);
                                                                return null;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Only a message is raised; the method continues to
                                                            // the null check below, which returns null because
                                                            // no resource manager was created.
                                                            new Exceptions.PCMToolMessage(resourceManager.GetString("invalidPath"), Logging.Category.Error);
                                                        }
                                                        if (menuResourceManager == null)
                                                        {
                                                            return null;
                                                        }
                                                        // MenuBuilder turns the fragment's elements into an
                                                        // IParameterMenu, resolving texts through
                                                        // menuResourceManager.
                                                        PST.MenuBuilder menubuild = new PST.MenuBuilder();
                                                        DateTime TimerStart = DateTime.Now;
                                                        PCMInterfaces.Data.ParameterDataServer.IParameterMenu m = menubuild.GetMenu(adDoc, menuResourceManager);
                                                        long TimerEnd = DateTime.Now.Ticks;
                                                        TimerEnd = TimerEnd - TimerStart.Ticks;
                                                        // Build time in ticks is added to the instance total
                                                        // menubuilder.
                                                        menubuilder += TimerEnd;
                                                        // The result is cast to the concrete
                                                        // PST.ParameterMenu; an empty caption (but not a
                                                        // null one) is replaced by the navigator object's
                                                        // caption.
                                                        if (((PST.ParameterMenu)m).Caption != null && (((PST.ParameterMenu)m).Caption == ""))
                                                        {
                                                            ((PST.ParameterMenu)m).Caption = nso.Caption;
                                                        }
                                                        // Local references are dropped before returning; the
                                                        // returned menu is the only object handed back to
                                                        // the caller.
                                                        menuResourceManager = null;
                                                        adDoc = null;
                                                        return m;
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

        }//GetLanguageMappedMenusForLNs END
    }//class REM601ObjectType END

}//namespace END
