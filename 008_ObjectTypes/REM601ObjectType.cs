/*
 * Implements the REM601 IED object type that the PCM600 framework asks for allowed parents, tools,
 * properties and structure-hook handling. The constructor stores the name, family, folder and
 * culture and builds the icon path. GetMenusForLNs builds the parameter menu: it reads function
 * IDs from the object's property table, works out the application-design file and the resource
 * directory, then scans the XML for matching FUNCTION objects and one FUNCTIONGROUP and passes the
 * joined fragment to the menu builder. Some fields carry state between calls: appdata_version
 * keeps the user's design choice, resFileName is set by GetMenusForLNs, and GetMemberObjectType
 * and ObjectCreate record the nso and kernel that other code reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Drawing;
using System.Text;

using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.COUGAR.TransactionDispatcher;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

using DRAVEVIO.PCM.PCMConfigurationWizard;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    /// <summary>
    /// Class ObjectType is the most central class in the PCM_ObjectType projects.
    /// It has several interfaces to offer all the data the PCM600 need from the
    /// object types, and is itselft a event receiving class as well, being triggered
    /// by events from the PCM600 Framework.
    /// </summary>
    internal partial class REM601ObjectType : IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker,
                                               IPCMParameterDispatcherBrokerWithIedNso,
                                               IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker,
                                               IPCMParameterDispatcherInterfaceVersionBroker,
                                               IPCMParameterForCommunicationBroker,
                                               IPCMGetLanguageMappedParameterDataBroker,
                                               IPCMSCLHandler, ISCLTypeDataBroker, ISCLDispatcherBroker,
                                               IPCMMenuForCommunicationBroker,
                                               IPCMStructureHooks, IPCMDocumentViewer, IPropertyDescriptorBroker
    {
        /// <summary>
        /// State shared across the framework's calls on this one object-type instance; several
        /// fields below hold the defaults shown in the property descriptors.
        /// </summary>
        private string paramResDir = string.Empty;
        /// <summary>
        /// Base name of the resource file without ".resources"; GetMenusForLNs sets it and uses it
        /// in its file-exists check.
        /// </summary>
        private string resFileName = string.Empty;
        private List<string> sgParameterNames = new List<string>();
        private Dictionary<Guid, Dictionary<string, List<IParameterTypeData>>> collectedParameters = new Dictionary<Guid, Dictionary<string, List<IParameterTypeData>>>();
        private Dictionary<Guid, Dictionary<Guid, bool>> nsosWithSGs = new Dictionary<Guid, Dictionary<Guid, bool>>();
        private Hashtable ht_ad_type_data = new Hashtable();
        /// <summary>
        /// Application-design version picked in the AppDesignSelection dialog; once it is non-empty
        /// the dialog is not shown again for this instance.
        /// </summary>
        private string appdata_version = string.Empty;
        private string IEDVariant = string.Empty;
        /// <summary>
        /// Default SCL configuration version letter.
        /// </summary>
        private string SCLConfVersion = "B";
        private List<IParameterTypeData> newCollection = new List<IParameterTypeData>();
        protected internal string _name = string.Empty;
        private string _REM601Location = string.Empty;
        protected internal string _iedfamily = string.Empty;
        private string _iedFolder = string.Empty;
        private string productTypeCodeREM601 = string.Empty;
        private Hashtable _dataObjectList = new Hashtable();
        protected internal string _ipAddress = string.Empty;
        private string _ipGateway = "192.0.0.1";
        private string _ipSubnet = "255.255.255.0";
        private string AD_RES_PATH = "ad";
        protected internal string _cultureName = string.Empty;
        protected internal string _icon = string.Empty;
        private Import import = new Import();
        private bool _parentControlByTypeEnabled = true;
        private bool _parentControlByNameEnabled = true;
        private bool _visible = true;
        private string _sclFilePath = string.Empty;
        private Dictionary<int, string> _sldStrings = new Dictionary<int, string>();
        private Dictionary<Guid, string> _gdeStringHash = new Dictionary<Guid, string>();
        /// <summary>
        /// Evaluated when the instance is created; C# field initializers can't use instance
        /// members, so resourceManager must be static here.
        /// </summary>
        private string REM601Type = resourceManager.GetString("IedType").ToString();
        /// <summary>
        /// Serial-link defaults for a new REM601: revision A, COM1, 19200 baud, odd parity, and an
        /// empty station address.
        /// </summary>
        private PropertyDescriptorsREM601.REM601Revision revisionREM601 = PropertyDescriptorsREM601.REM601Revision.A;
        private PropertyDescriptorsREM601.REM601ComPort comPortREM601 = PropertyDescriptorsREM601.REM601ComPort.COM1;
        private string baudRateREM601 = "19200";
        private PropertyDescriptorsREM601.REM601Parity parityREM601 = PropertyDescriptorsREM601.REM601Parity.Odd;
        private string stationAddressREM601 = string.Empty;
        private string iedStandard = string.Empty;
        private Dictionary<Guid, XmlDocument> ad_type_data_documents = new Dictionary<Guid, XmlDocument>();
        private Dictionary<Guid, XmlDocument> ad_documents = new Dictionary<Guid, XmlDocument>();

        /// <summary>
        /// Stores the identity and location values as given; the IP address always starts as
        /// loopback.
        /// </summary>
        public REM601ObjectType(string Name, string iedFolder, string REM601Path, string IEDFamily, string Icon, string currentCulture)
        {
            _name = Name;
            _REM601Location = REM601Path;
            _iedfamily = IEDFamily;
            _iedFolder = iedFolder;
            // Nests three Path.Combine calls, so root "R", folder "F1" and icon "i.ico" give
            // "R\IEDs\F1\i.ico".
            _icon = Path.Combine(Path.Combine(Path.Combine(REM601Path, "IEDs"), iedFolder), Icon);
            _ipAddress = "127.0.0.1";
            _cultureName = currentCulture;
        }

        /// <summary>
        /// Browsable(false) keeps this property out of a PropertyGrid, but
        /// TypeDescriptor.GetProperties(this) still returns it.
        /// </summary>
        [Browsable(false)]
        public string IEDFolder
        {
            get { return _iedFolder; }
        }

        [Browsable(false)]
        public string SclFilePath
        {
            get { return _sclFilePath; }
            set { _sclFilePath = value; }
        }

        /// <summary>
        /// Returns the same one-element list for every nso, so the generic "ICE" tool is never
        /// offered for this type.
        /// </summary>
        public string[] GetNonSupportedGenericObjectTools(IPCMNavigatorStructureObject nso)
        {
            return new string[] { "ICE" };
        }

        /// <summary>
        /// The nso is ignored; every object of this type gets the same ObjectTools array.
        /// </summary>
        public string[] GetObjectTools(IPCMNavigatorStructureObject nso)
        {
            return ObjectTools;
        }

        /// <summary>
        /// Explicit implementation, so it can share the name and parameter list of the public
        /// GetProperties below; callers through IPCMObjectType_v2 get propertyHandler, other
        /// callers get the TypeDescriptor collection.
        /// </summary>
        object IPCMObjectType_v2.GetProperties(IPCMNavigatorStructureObject nso)
        {
            return propertyHandler;
        }

        /// <summary>
        /// Parent types accepted by caption: three Modbus serial subnetwork names in the
        /// communication structure and three plant names otherwise; any other structure type gives
        /// null.
        /// </summary>
        public string[] GetAcceptedParentsByName(DataStructureType dst)
        {
            if (dst == DataStructureType.Communication)
            {
                return new string[] { "Modbus Serial Subnetwork 4.0", "Modbus Serial Subnetwork 3.5", "Modbus Serial Subnetwork 3.4" };
            }
            if (dst == DataStructureType.Plant)
            {
                return new string[] { "IEC61850 Subnetwork", "Bay", "IEDGroup" };
            }
            return null;
        }

        /// <summary>
        /// Type-based counterpart of the name list: the communication structure takes a Modbus
        /// serial subnetwork, and the plant structure takes a Bay or IEDGroup.
        /// </summary>
        public DataStructureObjectType[] GetAcceptedParentsByType(DataStructureType dst)
        {
            if (dst == DataStructureType.Communication)
            {
                return new DataStructureObjectType[] { DataStructureObjectType.ModbusSerialSubnetwork };
            }
            if (dst == DataStructureType.Plant)
            {
                return new DataStructureObjectType[] { DataStructureObjectType.Bay, DataStructureObjectType.IEDGroup };
            }
            return null;
        }

        /// <summary>
        /// Besides returning "IED", stores the nso in _iedNso, so other members that read _iedNso
        /// see the last nso passed here.
        /// </summary>
        public string GetMemberObjectType(IPCMNavigatorStructureObject nso)
        {
            _iedNso = nso;
            return "IED";
        }

        public PropertyDescriptorCollection GetProperties(IPCMNavigatorStructureObject nso)
        {
            return TypeDescriptor.GetProperties(this);
        }

        #region IPCMMenuForCommunicationBroker Members

        /// <summary>
        /// Builds the parameter menu for a protection-relay nso. It splits the FunctionID property
        /// into function names and revision suffixes, then finds the AD file and the resource
        /// directory. It scans the AD XML once per function, collecting the first function's Name
        /// and Node and every matching Menu, plus one FUNCTIONGROUP, and hands the assembled
        /// document to MenuBuilder. The resource directory goes out even when the result is null.
        /// Any other kind of nso gives a warning and null.
        /// </summary>
        public IParameterMenu GetMenusForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            XmlDocument adDoc = new XmlDocument();
            string allLNsDoc = string.Empty;
            XmlTextReader reader = null;
            string functionTypeProp = string.Empty;
            string functionTypeRev = string.Empty;
            string lnId = string.Empty;
            string objId = string.Empty;
            string menuName = string.Empty;
            string node = string.Empty;
            string tag = string.Empty;
            bool returnNull = false;

            // Separator between several function entries inside one FunctionID value.
            string[] stringSep = { "|PSTFilterFBRevSeparatorCOM600|" };
            string[] functionTypes;

            // These two lists run in parallel: index i of lnTypes is the function name and index i
            // of failureValues is its revision suffix.
            List<string> lnTypes = new List<string>();
            List<string> failureValues = new List<string>();

            resourceFileDirectory = string.Empty;

            if (nso.Dso.DataStructureObjectType == DataStructureObjectType.ProtectionRelay)
            {                
                try                
                {
                    // If FunctionID is missing, functionTypeProp stays empty; the split below
                    // yields one empty entry, and the method later returns null at the empty-ID
                    // check.
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                        functionTypeProp = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                        functionTypeRev = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");                    

                    if (functionTypeProp.Contains(stringSep[0]))
                    {
                        functionTypes = functionTypeProp.Split(stringSep, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        functionTypes = new string[] { functionTypeProp };
                    }
                    string fType;
                    foreach (string func in functionTypes)
                    {
                        fType = func;
                        string rev = "";
                        // Splits at the last underscore, so "ABC_X_2" gives type "ABC_X" and
                        // suffix "2"; an entry with no underscore gets an empty suffix.
                        if (func.Contains("_"))
                        {
                            rev = func.Substring(func.LastIndexOf("_") + 1);
                            fType = func.Substring(0, func.LastIndexOf("_"));
                        }
                        lnTypes.Add(fType);
                        failureValues.Add(rev);
                    }
                }
                catch
                {
                    // A failed cast or property read only posts an error; processing continues
                    // with whatever was parsed before the failure.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
                }

                //Find right directory
                string adFilePath = string.Empty;
                bool noSelection = false;
                // Without order-code version info, the design version must come from the user; the
                // dialog appears only while appdata_version is still empty.
                if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                {
                    if (appdata_version == "")
                    {
                        AppDesignSelection ads = new AppDesignSelection(nso);
                        ads.ShowDialog();
                        appdata_version = ads.GetSelectedApplicationDesign();
                        ads = null;
                        // Processes pending window messages after the modal dialog closes, before
                        // the file work below.
                        Application.DoEvents();
                    }
                    // noSelection makes the language paths below use appdata_version instead of
                    // the ConPack version.
                    noSelection = true;
                }

                try
                {
                    // The selected application design.
                    adFilePath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                }
                catch
                {
                    // If the AD file path can't be resolved, the method returns null and no menu
                    // is built.
                    noSelection = true;
                    adFilePath = Path.Combine(
                                    Path.Combine(GetDescriptionFileDirectory(nso), appdata_version),
                                    "pc00_complete.xml");

                    return null;
                }

                // Language directory is <description dir>\<version>\Language Support\<language>;
                // if version info is missing while noSelection is false, it stays empty.
                string strLangSupDir = "";
                OrderCodeVersionInfo ocvi = null;
                if (!noSelection)
                {
                    ocvi = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                    if (ocvi != null)
                    {
                        strLangSupDir = Path.Combine(
                            Path.Combine(
                                Path.Combine(GetDescriptionFileDirectory(nso),
                                ocvi.ConPack_Version), "Language Support"),
                                ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                    }
                }
                else
                {
                    strLangSupDir = Path.Combine(
                        Path.Combine(
                            Path.Combine(GetDescriptionFileDirectory(nso),
                            appdata_version), "Language Support"),
                            ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                }

                // A missing language folder leads to a warning and the English folder under the
                // same version.
                if (!Directory.Exists(strLangSupDir))
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    if (!noSelection)
                    {
                        if (ocvi != null)
                        {
                            strLangSupDir = Path.Combine(
                                Path.Combine(
                                    Path.Combine(GetDescriptionFileDirectory(nso),
                                    ocvi.ConPack_Version), "Language Support"), "EN");
                        }
                    }
                    else
                    {
                        strLangSupDir = Path.Combine(
                            Path.Combine(
                                Path.Combine(GetDescriptionFileDirectory(nso),
                                appdata_version), "Language Support"), "EN");
                    }
                }

                // Adds the standard's subfolder; if no ad.resources exists there, the sibling
                // "IEC" folder is used instead.
                strLangSupDir = Path.Combine(strLangSupDir, ConPackUtilities.ConPackUtilities.GetStandard(nso));
                if (!File.Exists(Path.Combine(strLangSupDir, AD_RES_PATH + ".resources")))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " +
                        ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"),
                        Category.Warning, "", nso.Caption);
                    strLangSupDir = Path.Combine(Directory.GetParent(strLangSupDir).FullName, "IEC");
                }                

                // The directory and base name returned come from GetResourceFilePath and replace
                // the path built above, so that path serves only the warnings;
                // "...\IEC\ad.resources" gives resFileName "ad" and directory "...\IEC".
                if (nso != null)
                {
                    // Now for real...
                    strLangSupDir = ConPackUtilities.ConPackUtilities.GetResourceFilePath(nso);
                    resFileName = Path.GetFileName(strLangSupDir);
                    resFileName = resFileName.Replace(".resources", ""); // Need only base name.                 
                    strLangSupDir = Path.GetDirectoryName(strLangSupDir);
                }

                // Set before the early returns below, so callers get the directory even when the
                // menu is null.
                resourceFileDirectory = strLangSupDir;

                if (string.IsNullOrEmpty(functionTypeProp)) { return null; }

                // Both the AD file and the resource file must exist; otherwise only an error is
                // posted and the empty adDoc still goes to the menu builder below.
                if (File.Exists(adFilePath) && File.Exists(Path.Combine(strLangSupDir, resFileName + ".resources")))
                {
                    string sMenu = string.Empty;
                    string menus = string.Empty;
                    int menuCount = 0;
                    bool foundMenuFirst = false;
                    bool functionObjectFound = false;
                    string currentLogicalNode = string.Empty;
                    XmlTextReader inner = null;
                    // Start time for the ticks added to menuTypeDataReading after the scan.
                    DateTime beforeMenuTypeDataReading = DateTime.Now;
                    // Starts at -1 and is incremented first, so it equals the current function's
                    // index into failureValues.
                    int failIndex = -1;
                    // Each function gets its own fresh reader, so the whole AD file is scanned
                    // from the top once per function; tag, sMenu, menus and the found flags build
                    // up across all passes.
                    foreach (string func in lnTypes)
                    {
                        try
                        {
                            failIndex++;
                            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
                            inner = null;
                            reader = new XmlTextReader(adFilePath);
                            currentLogicalNode = string.Empty;
                            bool endOfFile = false;

                            // endOfFile means the reader was already advanced by ReadOuterXml;
                            // calling Read again in that case would skip the node that follows a
                            // consumed element.
                            while (endOfFile || reader.Read())
                            {
                                endOfFile = false;
                                menuLooperCount++;
                                // The scan ends at the first element named Services, whatever its
                                // prefix or case.
                                if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0) { break; }

                                // Start tag of a commonSA:Object whose type is FUNCTION in any
                                // letter case.
                                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object")
                                    && reader.NodeType != XmlNodeType.EndElement
                                    && string.Compare(reader.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    objId = string.Empty;
                                    // Copies the whole FUNCTION element out as a string and parses
                                    // it with a separate reader, leaving the outer reader just
                                    // past the element.
                                    objId = reader.ReadOuterXml();
                                    endOfFile = true;
                                    inner = new XmlTextReader(objId, XmlNodeType.Element, context);
                                    // dontRead plays the same role for the inner reader that
                                    // endOfFile plays for the outer one.
                                    bool dontRead = false;
                                    bool functionHandled = false;
                                    while (true)
                                    {
                                        if (!dontRead && !inner.Read()) { functionHandled = true; break; }
                                        dontRead = false;
                                        menuInnerLooperCount++;
                                        if (inner.Prefix.Equals("commonSA") && inner.LocalName.Equals("Name")
                                            && inner.NodeType != XmlNodeType.EndElement)
                                        {
                                            // The first Name is captured whole as tag, because it
                                            // becomes the Name of the combined Function element;
                                            // later Names are read only as text.
                                            if (!foundMenuFirst)
                                            {
                                                tag = inner.ReadOuterXml();
                                                dontRead = true;
                                                // Takes the text between the first '>' and the last
                                                // '<', so "<commonSA:Name>F_2</commonSA:Name>" gives
                                                // "F_2".
                                                currentLogicalNode = tag.Substring(tag.IndexOf(">") + 1,
                                                    tag.LastIndexOf("<") - tag.IndexOf(">") - 1);
                                            }
                                            else
                                            {
                                                inner.Read();
                                                currentLogicalNode = inner.Value;
                                            }
                                        }
                                        // Only functions whose name ends with the wanted suffix
                                        // are searched for a Node; an empty suffix matches every
                                        // name.
                                        if (currentLogicalNode.EndsWith(failureValues[failIndex]))
                                        {
                                            if (!inner.Prefix.Equals("commonSA")) { continue; }
                                            if (!inner.LocalName.Equals("Node")) { continue; }
                                            if (inner.NodeType == XmlNodeType.EndElement) { continue; }

                                            // Removes spaces, parentheses, commas and slashes from
                                            // the Node's name attribute before comparing, so "PH
                                            // (LPT)" becomes "PHLPT".
                                            lnId = inner.GetAttribute("name");

                                            if (lnId.Contains(" ")) lnId = lnId.Replace(" ", "");
                                            if (lnId.Contains("(")) lnId = lnId.Replace("(", "");
                                            if (lnId.Contains(")")) lnId = lnId.Replace(")", "");
                                            if (lnId.Contains(",")) lnId = lnId.Replace(",", "");
                                            if (lnId.Contains("/")) lnId = lnId.Replace("/", "");

                                            functionHandled = true;
                                            // A FUNCTION object is taken if its cleaned Node name
                                            // equals the function type, or if its Name equals type
                                            // + "_" + suffix, both compared without case;
                                            // otherwise it is skipped.
                                            if (string.Compare(lnId, func, StringComparison.InvariantCultureIgnoreCase) != 0)
                                            {
                                                if (string.Compare(currentLogicalNode, func + "_" + failureValues[failIndex], StringComparison.InvariantCultureIgnoreCase) != 0)
                                                {
                                                    break;
                                                }
                                            }

                                            bool readAgain;
                                            // Collects until the end of this Object element: the
                                            // first Node seen in the whole run goes to sMenu, and
                                            // every Menu is appended to menus; readAgain avoids an
                                            // extra Read after ReadOuterXml has already advanced.
                                            do
                                            {
                                                readAgain = false;
                                                if (inner.NodeType == XmlNodeType.EndElement)
                                                {
                                                    if (inner.LocalName.Equals("Object"))
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (inner.NodeType != XmlNodeType.EndElement && inner.NodeType != XmlNodeType.Comment)
                                                {
                                                    if (!foundMenuFirst && inner.Prefix.Equals("commonSA") && inner.LocalName.Equals("Node")
                                                        && inner.NodeType != XmlNodeType.EndElement)
                                                    {
                                                        sMenu = inner.ReadOuterXml();
                                                        readAgain = true;
                                                        foundMenuFirst = true;
                                                        functionObjectFound = true;
                                                    }
                                                    if (inner.Prefix.Equals("commonSA") && inner.LocalName.Equals("Menu")
                                                        && inner.NodeType != XmlNodeType.EndElement)
                                                    {
                                                        menus += inner.ReadOuterXml();
                                                        readAgain = true;
                                                        menuCount++;
                                                    }
                                                }
                                            } while (readAgain || inner.Read());
                                            // After collecting one object, the inner reader is
                                            // dropped and the outer scan carries on, so later
                                            // matching FUNCTION objects can add more menus.
                                            break;
                                        }
                                        // A Name that doesn't end with the suffix ends this object
                                        // at once.
                                        if (!string.IsNullOrEmpty(currentLogicalNode))
                                        {
                                            break;
                                        }
                                    }
                                    // When an object was left without reaching its Node, the
                                    // stored name is cleared so it can't affect the next object.
                                    if (!functionHandled)
                                    {
                                        currentLogicalNode = string.Empty;
                                    }
                                }
                                else if (functionObjectFound)
                                {
                                    // Runs only after the first Node has been found, and only
                                    // until one FUNCTIONGROUP has been taken; returnNull turns
                                    // true once a group is stored.
                                    if (!returnNull)
                                    {
                                        if (reader.Prefix.Equals("commonSA"))
                                        {
                                            if (reader.LocalName.Equals("Object"))
                                            {
                                                if (reader.NodeType != XmlNodeType.EndElement)
                                                {
                                                    if (string.Compare(reader.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                    {
                                                        objId = reader.ReadOuterXml();
                                                        endOfFile = true;
                                                        inner = new XmlTextReader(objId, XmlNodeType.Element, context);
                                                        while (inner.Read())
                                                        {
                                                            if (inner.Prefix.Equals("commonSA") && inner.LocalName.Equals("Name")
                                                                && inner.NodeType != XmlNodeType.EndElement)
                                                            {
                                                                // The group's first Name text is matched against the
                                                                // function with the same rules used for FUNCTION
                                                                // objects.
                                                                inner.Read();
                                                                lnId = inner.Value;
                                                                if (string.Compare(lnId, func, StringComparison.InvariantCultureIgnoreCase) != 0)
                                                                {
                                                                    if (string.Compare(currentLogicalNode, func + "_" + failureValues[failIndex], StringComparison.InvariantCultureIgnoreCase) != 0)
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                                // Keeps the whole FUNCTIONGROUP XML for the end of
                                                                // the fragment; functionObjectFound is cleared, so
                                                                // no further group is taken in this or later passes.
                                                                node = objId;
                                                                returnNull = true;
                                                                functionObjectFound = false;
                                                                while (true)
                                                                {
                                                                    if (inner.Prefix.Equals("commonSA") && inner.LocalName.Equals("Node")
                                                                       && inner.NodeType != XmlNodeType.EndElement)
                                                                    {
                                                                        // Opening tag that wraps the menus when there are
                                                                        // several, named after the group's first Node; the
                                                                        // closing tag is added during assembly.
                                                                        menuName = "<commonSA:Menu id=\"" + inner.GetAttribute("id") +
                                                                            "\" name=\"" + inner.GetAttribute("name") + "\">";
                                                                        break;
                                                                    }
                                                                    if (!inner.Read()) { break; }
                                                                }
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
                            // Any XML or read error during the scan of any function gives an error
                            // message and null.
                            new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Error);
                            return null;
                        }
                    }

                    try
                    {
                        // DateTime ticks are 100-nanosecond units; the scan time is added to the
                        // menuTypeDataReading total.
                        DateTime afterMenuTypeDataReading = DateTime.Now;
                        long sec = afterMenuTypeDataReading.Ticks;
                        sec -= beforeMenuTypeDataReading.Ticks;
                        menuTypeDataReading += sec;

                        // Assembles <commonSA:Object type="Function"> with Name, first Node, menus
                        // and closing tag, followed by the FUNCTIONGROUP; all four parts must be
                        // non-empty.
                        if (!string.IsNullOrEmpty(node) && !string.IsNullOrEmpty(menus) && !string.IsNullOrEmpty(tag) && !string.IsNullOrEmpty(sMenu))
                        {
                            allLNsDoc = tag + "\n";
                            allLNsDoc = allLNsDoc + sMenu + "\n";
                            // Wraps only when more than one Menu was collected, so three menus sit
                            // under one group Menu while a single menu is inserted directly.
                            if (menuCount > 1) { allLNsDoc = allLNsDoc + menuName + "\n"; }
                            allLNsDoc = allLNsDoc + menus;                            
                            if (menuCount > 1) { allLNsDoc = allLNsDoc + "</commonSA:Menu>"; }
                            allLNsDoc = allLNsDoc.Insert(0, "<commonSA:Object type=\"Function\">");
                            allLNsDoc = allLNsDoc + "</commonSA:Object>\n";
                            allLNsDoc = allLNsDoc + node;
                        }

                        // Needs the assembled text, a found Node and a stored group; otherwise the
                        // result is null.
                        if (allLNsDoc != "" && foundMenuFirst != false && returnNull != false)
                        {
                            // The Function element and the group are siblings, so they get one
                            // root element that also binds the commonSA prefix, making the text
                            // loadable as a document.
                            allLNsDoc = allLNsDoc.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");
                            allLNsDoc = allLNsDoc + "</XMLFrag>";
                            adDoc.LoadXml(allLNsDoc);
                            FixMultipleMenus(ref adDoc);
                        }
                        else { return null; }

                        allLNsDoc = string.Empty;
                        // Only the readers from the last pass are closed here.
                        reader.Close();
                        inner.Close();
                    }
                    catch
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Error);
                        return null;                        
                    }
                }
                else
                {
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
                }

                // Create a menu builder and extract menu from the document object.
                PST.MenuBuilder mb = new PST.MenuBuilder();

                // I don't know why there isn't a IParameterMenu that has a common interface or something like that         
                DateTime dtMenuBuilderStart = DateTime.Now;
                // Builds the menu from the document; when the file check failed, adDoc is still
                // empty at this point. Elapsed ticks are added to the menubuilder total.
                IParameterMenu ipm = mb.GetMenu(adDoc, null);
                long secs = DateTime.Now.Ticks;
                secs -= dtMenuBuilderStart.Ticks;
                menubuilder += secs;

                // Assumes the concrete PST.ParameterMenu type; an empty caption, but not a null
                // one, is replaced by the nso's caption.
                if (((PST.ParameterMenu)ipm).Caption != null && ((PST.ParameterMenu)ipm).Caption == "")
                {
                    ((PST.ParameterMenu)ipm).Caption = nso.Caption;
                }
    
                adDoc = null;
                return ipm;
            }

            // Reached for any nso whose structure object is not a ProtectionRelay.
            new PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Category.Warning);
            return null;
        }
        #endregion

        #region IPCMStructureHooks Members
        /// <summary>
        /// Caption changes, copies, deletes, inserts, moves and property changes need no
        /// REM601-specific handling; these hooks accept every phase and do nothing.
        /// </summary>
        public void ObjectCaptionChange(IPCMNavigatorStructureObject selectedNso, string currentCaption, string newCaption)
        {
        }

        public void ObjectCopy(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject newParentNso, IPCMNavigatorStructureObject newNso, HookPhase phase)
        {
        }

        /// <summary>
        /// The AfterCommit phase stores the parent's kernel; the AfterModifiedHierarchy branch
        /// reads _kernel, so it depends on a kernel having been stored beforehand.
        /// </summary>
        public void ObjectCreate(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject newNso, HookPhase phase)
        {
            if (phase == HookPhase.AfterCommit)
            {
                _kernel = parentNso.Kernel;
            }
            else if (phase == HookPhase.AfterModifiedHierarchy)
            {
                IPCMUserManagement ums = (IPCMUserManagement)_kernel.GetToolDescriptorInstance("UMS");
                // The communication wizard opens only if user management allows wizards and the
                // parent kernel's product ID is not "COM600" in any letter case; it is called
                // directly with a null sender and event args wrapping the new nso.
                if (ums.ShowWizards && (string.Compare((string)parentNso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) != 0))//not show for COM600
                    objectTypeCommunicationWizard_Click(null, new PCMVerbEventArgs(newNso));//Wizard
            }

        }
        /// <summary>
        /// Parameter-change callback with an empty body; changes reported through it have no effect
        /// here.
        /// </summary>
        private void _pds_parameterChanged(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string computerName)
        {
        }

        public void ObjectDelete(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject sentencedToDeathNso, HookPhase phase)
        {
        }

        public void ObjectInsert(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject targetParentNso, IPCMNavigatorStructureObject insertNso, HookPhase phase)
        {
        }

        public void ObjectMove(IPCMNavigatorStructureObject toBeMovedNso, IPCMNavigatorStructureObject sourceParentNso, IPCMNavigatorStructureObject targetParentNso, HookPhase phase)
        {
        }

        public void PropertyChange(string propertyTableName, string propertyName, object oldPropertyValue, object newPropertyValue, IPCMNavigatorStructureObject selectedNso)
        {
        }
        #endregion
    }
}
