/*
 * Reads IED configuration data from XML logic files and from a configuration data server, and
 * creates the functions an order code makes mandatory. ReadLMIInstanceData and
 * FillFunctionInfoFromFile parse the logic file into caller-supplied or returned collections.
 * GetFBsFromApplication, AddMultipleFunctionInstances and GetHWsFromHousing flatten function
 * blocks and hardware modules into dictionaries, extending keys so that repeated types stay
 * distinct. CreateMandatoryFunctions assigns the static OrderNumber, which
 * FilterThroughProductsFile later uses through CanFilter. CanFilter refuses to filter while
 * OrderNumber is null, so filtering only happens after OrderNumber has been assigned.
 * IsReadAvailable is the only state guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.ComponentModel;
using System.Threading;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.COUGAR.Utilities;
using System.Windows.Forms;
using System.IO;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public delegate void ConnPackEventHandler(object sender, EventArgs e);

    public partial class ConPackUtilities : IDisposable
    {
        public event ConnPackEventHandler ConnPackEvent;

        private const string AD_FILE_PATH = "ad.xml";
        private const string REF601_FILE_PATH = "REF601_1.0.xml";
        private const string MAGIC_LOGIC_POU_NUMBER = "21aa82fc-e737-4e55-9221-b3abbd8f3659";
        private const string GUID_STORAGE_PATH = "ACT/TempGuidStorage.xml";
        private const string RESOURCE_FILE_PATH = @"Application Designs\Language Support";
        private const string SMT_FILE_PATH = "SMTRegisterAddress.xml";
        private const int IED_Prod_Type_Reg_Addr = 34;
        private CommunicationHelper commHelper;
        /// <summary>
        /// The worker thread and readiness fields are volatile, so a value written on one thread is
        /// seen by other threads without taking a lock.
        /// </summary>
        private IPCMCommonReadWriteEnabled pst = null;
        private Thread pstWorkerThread;
        private volatile bool pstReady = false;
        private volatile IPCMNavigatorStructureObject pstNso = null;
        private OptionSetConfiguration osc;
        private bool isReadAvailable = false;
        private const string LR_STATUS_PARAM_ADDRESS ="289";
        private Dictionary<Guid, List<LMIInstance>> LMIInstanceList;
        private Version _kernelVersion;
        /// <summary>
        /// These function lists are static, so every instance of the class shares them.
        /// </summary>
        private static Dictionary<string, string> BIfuncsList;
        private static Dictionary<string, string> BOfuncsList;
        private static Dictionary<string, string> LEDfuncsList;
        /// <summary>
        /// Shared by all instances. CreateMandatoryFunctions replaces it with a new OrderNumber,
        /// and CanFilter and FilterThroughProductsFile read whichever object it holds at call time.
        /// </summary>
        public static OrderNumber OrderNumber;

        private Hashtable _outputSignalHashTableByOID = new Hashtable();
        /// <summary>
        /// Volatile so a label text written on one thread is seen on another without locking.
        /// </summary>
        private volatile string currentProgressLabelText = "";
        private bool isOnlineModeSelected = true;
        /// <summary>
        /// Guards only isReadAvailable. The other thread-shared fields rely on volatile instead.
        /// </summary>
        private readonly object lockRead = new object();

        /// <summary>
        /// Static with a private setter. Every constructor call assigns a fresh manager, so
        /// creating a new instance replaces the templates seen through all instances.
        /// </summary>
        public static DataTypeTemplatesManager DataTypeTemplates { get; private set; }

        /// <summary>
        /// Static and shared by every instance. The setter stores the given table reference as it
        /// is.
        /// </summary>
        public static Hashtable MenuHashCodeList
        {
            get { return _menuNodeList; }
            set { _menuNodeList = value; }
        }

        public ConPackUtilities()
        {
            DataTypeTemplates = new DataTypeTemplatesManager();
            commHelper = new CommunicationHelper();
        }

        /// <summary>
        /// The getter and setter lock the same object, so a reader on one thread sees the last
        /// value written by another.
        /// </summary>
        public bool IsReadAvailable
        {
            get
            {
                lock (lockRead)
                {
                    return isReadAvailable;
                }
            }
            set
            {
                lock (lockRead)
                {
                    isReadAvailable = value;
                }
            }
        }


        /// <summary>
        /// This method reads the LMI instances from the logic file and groups them by guid
        /// </summary>
        /// <param name="filePath">Logic file for ACT considering as LocalStorage</param>
        private Dictionary<System.Guid, List<LMIInstance>> ReadLMIInstanceData(string filePath)
        {
            // Selects every child element of the Private element whose type is tLMI. Each child
            // becomes one LMIInstance.
            string xpath = "/local:SCL/local:IED/local:Private[@type = 'tLMI']/*";
            string ordIdAttribute = "OrdId";
            string instAttribute = "Inst";
            string hashCodeAttribute = "HashCode";
            string guidAttribute = "guid";
            Dictionary<System.Guid, List<LMIInstance>> masterLMIInstanceList = new Dictionary<Guid, List<LMIInstance>>();
            XmlNodeList nodeList = XMLHandler.GetXPathNodes(filePath, xpath);

            if (nodeList != null)
            {
                foreach (XmlNode xmlNode in nodeList)
                {
                    LMIInstance lmiInst;
                 
                    // The guid attribute must be present and well formed. Otherwise the indexer
                    // yields null or the Guid constructor throws, and the exception leaves this
                    // method.
                    Guid guid = new Guid(xmlNode.Attributes[guidAttribute].Value);

                    // OrdId is optional. When it is absent the instance gets 0 in its place, while
                    // Inst and HashCode are always required.
                    if (xmlNode.Attributes[ordIdAttribute] != null)
                    {
                        // Inst and OrdId are parsed as UInt16, so text above 65535 throws an
                        // OverflowException before the cast to byte.
                        lmiInst = new LMIInstance((byte)UInt16.Parse(xmlNode.Attributes[instAttribute].Value), (byte)UInt16.Parse(xmlNode.Attributes[ordIdAttribute].Value), UInt32.Parse(xmlNode.Attributes[hashCodeAttribute].Value));
             
                    }
                    else
                    {
                        lmiInst = new LMIInstance((byte)UInt16.Parse(xmlNode.Attributes[instAttribute].Value), 0, UInt32.Parse(xmlNode.Attributes[hashCodeAttribute].Value));
                    }

                    List<LMIInstance> lmiList;
                    // Groups instances by guid in document order. For nodes with guids A, B, A the
                    // result is A:[first, third] and B:[second].
                    if (masterLMIInstanceList.ContainsKey(guid))
                    {
                        lmiList = masterLMIInstanceList[guid];
                    }
                    else
                    {
                        lmiList = new List<LMIInstance>();
                        masterLMIInstanceList.Add(guid, lmiList);
                    }
                    lmiList.Add(lmiInst);
                }
            }
            // When the XPath query yields null, an empty dictionary is returned rather than null.
            return masterLMIInstanceList;
        }


        public static List<string> SelectedLanguages
        {
            get { return _selectedLanguages; }
            set { _selectedLanguages = value; }
        }

        /// <summary>
        /// Walks tasks, then POUs, then function blocks, and adds each block to the caller's
        /// dictionary under a key built from its type descriptor. Supported types use
        /// "Name.Instance". Unsupported non-system types use the bare InternalTypeName. Unsupported
        /// system functions use "InternalTypeName_CategoryName". Collisions fall through to
        /// "InternalTypeName.Instance" or to underscore suffixes.
        /// </summary>
        private void GetFBsFromApplication(IApplication app, ref Dictionary<string, IFunctionBlock> newFBs)
        {

            foreach (ITask task in app.Tasks)
            {
                foreach (IProgramOrganizationalUnit pou in task.POUs)
                {
                    foreach (IFunctionBlock fb in pou.FunctionBlocks)
                    {
                        // A supported block whose "Name.Instance" key is free is taken here. A
                        // repeat of that key skips the next branch, because LogicType is
                        // supported, and lands in the "InternalTypeName.Instance" fallback.
                        if (fb.GetTypeDescriptor().LogicType != LogicType.NotSupported
                            && !newFBs.ContainsKey(fb.GetTypeDescriptor().Name + "." + fb.InstanceNumber))
                        {
                            newFBs.Add(fb.GetTypeDescriptor().Name + "." + fb.InstanceNumber, fb);
                        }
                        else if (!newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName)
                        && fb.GetTypeDescriptor().LogicType == LogicType.NotSupported)
                        {
                            // System functions are keyed by category, so two system blocks of one
                            // type and category are told apart only by
                            // AddMultipleFunctionInstances adding "_", "__" and so on.
                            if (fb.GetTypeDescriptor().IsSystemFunction == true)
                            {
                                if (!newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName + "_" + fb.GetTypeDescriptor().CategoryName))
                                {
                                    newFBs.Add(fb.GetTypeDescriptor().InternalTypeName + "_" + fb.GetTypeDescriptor().CategoryName, fb);
                                }
                                else
                                {
                                    AddMultipleFunctionInstances(ref newFBs, fb);
                                }
                            }
                            else
                            {
                                // Only the first unsupported non-system block of a type gets the
                                // bare InternalTypeName key. Later ones find it taken and reach
                                // the branch below.
                                newFBs.Add(fb.GetTypeDescriptor().InternalTypeName, fb);
                            }
                        }
                        else if (!newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName + "." + fb.InstanceNumber))
                        {
                            newFBs.Add(fb.GetTypeDescriptor().InternalTypeName + "." + fb.InstanceNumber, fb);
                        }
                        else
                        {
                            AddMultipleFunctionInstances(ref newFBs, fb);
                        }
                    }
                }
            }
        }

        private IWorksheet_v2 CastWorkSheetTo_v2(IWorksheet castThis)
        {
            // A direct cast, so an object that does not implement IWorksheet_v2 raises
            // InvalidCastException instead of returning null.
            return (IWorksheet_v2)castThis;
        }

        /// <summary>
        /// Loads the logic file and, for the FunctionBlocks tag and then the GOOSEFunctionBlocks
        /// tag, fills the caller's dictionaries. It records worksheet ids, and then per-function
        /// worksheet, visibility, execution order and glue membership. Earlier entries are never
        /// overwritten, so FunctionBlocks data wins over GOOSE data for the same key.
        /// </summary>
        private void FillFunctionInfoFromFile(string logicFileLocation, ref Dictionary<string, int> wrkShtIdList, ref Dictionary<string, string> functionWrkShtInfo, ref Dictionary<string, int> functionVisInfo, ref Dictionary<string, int> functionExecOrderInfo, ref List<string> glueLogicFunctions)
        {
            string fdname = string.Empty;
            string fdId = string.Empty;
            string wrkShtId = string.Empty;
            string wrkSht = string.Empty;
            string wrkShtInfo = "WorkSheetInfo";
            XmlNodeList nodelst = null;
            const string xmlName = "tACT.dravevio.com";
            const string callActType = "CALL";
            const string callNameType = "Name";
            const string callFunType = "Fun";
            const string attrWrkSheetInfo = "WorkSheetInfo";
            const string attrVisibority = "Visibility";
            const string attrExecOrder = "ExecOrder";
            const string attrisGlue = "IsGlue";

            const string tagFunctionsName = "FunctionBlocks";
            const string tagGOOSEFunctionsName = "GOOSEFunctionBlocks";

            int visibility;
            int execOrder;

            const string validate_FD_DOT = ".";

            // WorkSheetInfo holds entries separated by "$#%", each being "name%#$id". For
            // "Main%#$3$#%Aux" the result is Main→3 and Aux→1, where Aux has no id and takes its
            // position index.
            string[] wrkShtInfoDelimiter = { "$#%" };
            string[] wrkShtID_Dlmtr = { "%#$" };

            XmlDocument xDoc = new XmlDocument();
            List<string> tagNames = new List<string>();

            try
            {
                xDoc.Load(logicFileLocation);
                tagNames.Add(tagFunctionsName);
                tagNames.Add(tagGOOSEFunctionsName);
                foreach (string tag in tagNames)
                {

                    if (xDoc.GetElementsByTagName(tag, xmlName) != null && xDoc.GetElementsByTagName(tag, xmlName).Count > 0)
                    {
                        // Only the first element with each tag name in the namespace is read. Any
                        // further ones are ignored.
                        nodelst = xDoc.GetElementsByTagName(tag, xmlName)[0].ChildNodes;
                        // The grandparent of the first child is the element enclosing the tag,
                        // which carries the WorkSheetInfo attribute.
                        if (nodelst.Count > 0 && nodelst[0].ParentNode.ParentNode.Attributes[wrkShtInfo] != null)
                        {
                            string[] tempsht = nodelst[0].ParentNode.ParentNode.Attributes[wrkShtInfo].Value.Split(wrkShtInfoDelimiter, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < tempsht.Length; i++)
                            {
                                if (tempsht[i].Split(wrkShtID_Dlmtr, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                                {
                                    wrkSht = tempsht[i].Split(wrkShtID_Dlmtr, StringSplitOptions.RemoveEmptyEntries)[0];
                                    wrkShtId = tempsht[i].Split(wrkShtID_Dlmtr, StringSplitOptions.RemoveEmptyEntries)[1];
                                }
                                else
                                {
                                    wrkSht = tempsht[i].Split(wrkShtID_Dlmtr, StringSplitOptions.RemoveEmptyEntries)[0];
                                    // The fallback id is the entry's index after empty entries
                                    // were removed by the split.
                                    wrkShtId = i.ToString();
                                }
                                if (!wrkShtIdList.ContainsKey(wrkSht))
                                {
                                    // Int32.Parse throws on a non-numeric id, which reaches the
                                    // catch below and is rethrown.
                                    wrkShtIdList.Add(wrkSht, Int32.Parse(wrkShtId));
                                }
                            }
                        }
                        foreach (XmlNode x in nodelst)
                        {
                            // Only CALL children, matched case-insensitively, carry per-function
                            // data. Other child nodes are skipped.
                            if (String.Compare(x.LocalName, callActType, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // A Name containing a dot, such as "A.1", is used as the key. A
                                // Name without one is replaced by the Fun attribute. A missing
                                // Name attribute throws here.
                                fdname = x.Attributes[callNameType].Value;
                                if (!fdname.Contains(validate_FD_DOT))
                                {
                                    fdname = x.Attributes[callFunType].Value;
                                }

                                if (x.Attributes[attrWrkSheetInfo] != null)
                                {
                                    if (!functionWrkShtInfo.ContainsKey(fdname))
                                    {
                                        wrkSht = x.Attributes[attrWrkSheetInfo].Value;
                                        if (!functionWrkShtInfo.ContainsKey(fdname))
                                        {
                                            functionWrkShtInfo.Add(fdname, wrkSht);
                                        }
                                    }
                                }

                                if (x.Attributes[attrVisibority] != null)
                                {
                                    // Values that are not integers are skipped silently by
                                    // TryParse, unlike worksheet ids, which throw.
                                    if (int.TryParse(x.Attributes[attrVisibority].Value, out visibility))
                                    {
                                        if (!functionVisInfo.ContainsKey(fdname))
                                        {
                                            functionVisInfo.Add(fdname, visibility);
                                        }
                                    }
                                }
                                if (x.Attributes[attrExecOrder] != null)
                                {
                                    if (int.TryParse(x.Attributes[attrExecOrder].Value, out execOrder))
                                    {
                                        if (!functionExecOrderInfo.ContainsKey(fdname))
                                        {
                                            functionExecOrderInfo.Add(fdname, execOrder);
                                        }
                                    }
                                }

                                // IsGlue counts only when it equals "True" ignoring case, so
                                // "true" and "TRUE" qualify and any other text does not.
                                if (x.Attributes[attrisGlue] != null && bool.TrueString.Equals(x.Attributes[attrisGlue].Value,
                                                                                       StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!glueLogicFunctions.Contains(fdname))
                                    {
                                        glueLogicFunctions.Add(fdname);
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure, such as a missing file, malformed XML, a missing attribute or a bad
                // id, creates an error message and rethrows with the original stack. The caller's
                // dictionaries may already be partly filled.
                new PCMToolMessage("Error Occured while fetching the Function's Worksheet, Visibility, Execution Order and Glue Logic information", Category.Error);
                throw;
            }
        }

        /// <summary>
        /// Appends one more underscore per attempt until a free key is found. This always ends,
        /// because the dictionary holds finitely many keys. With "T.1" and "T.1_" taken, the block
        /// is added as "T.1__".
        /// </summary>
        private void AddMultipleFunctionInstances(ref Dictionary<string, IFunctionBlock> newFBs, IFunctionBlock func)
        {
            string addInstance = "_";
            while (true)
            {
                // System functions extend the "InternalTypeName_CategoryName" key, and all others
                // extend "InternalTypeName.Instance", matching the keys GetFBsFromApplication
                // tried first.
                if (func.GetTypeDescriptor().IsSystemFunction == true)
                {
                    if (!newFBs.ContainsKey(func.GetTypeDescriptor().InternalTypeName + "_" + func.GetTypeDescriptor().CategoryName + addInstance))
                    {
                        newFBs.Add(func.GetTypeDescriptor().InternalTypeName + "_" + func.GetTypeDescriptor().CategoryName + addInstance, func);
                        break;
                    }
                }
                else
                {
                    if (!newFBs.ContainsKey(func.GetTypeDescriptor().InternalTypeName + "." + func.InstanceNumber + addInstance))
                    {
                        newFBs.Add(func.GetTypeDescriptor().InternalTypeName + "." + func.InstanceNumber + addInstance, func);
                        break;
                    }
                }
                addInstance += "_";
            }
        }
        
        private Dictionary<string, IHardwareModule> GetHWsFromHousing(IHousing house)
        {
            // Keys are the module's InternalTypeName. A second module of the same type is keyed by
            // the name with its SlotIdentifier appended.
            Dictionary<string, IHardwareModule> hwModuleList = new Dictionary<string, IHardwareModule>();
            // A null housing or a null module collection only creates a FatalCDS message. An empty
            // dictionary is returned and nothing is thrown.
            if (house == null)
            {
                new PCMToolMessage("IED did not have housing!!", Category.FatalCDS);
            }
            else if (house.HardwareModules == null)
            {
                new PCMToolMessage("IED did not have hardware modules!!", Category.FatalCDS);
            }
            else
            {
                foreach (IHardwareModule hwMod in house.HardwareModules)
                {
                    if (!hwModuleList.ContainsKey(hwMod.GetTypeDescriptor().InternalTypeName))
                    {
                        hwModuleList.Add(hwMod.GetTypeDescriptor().InternalTypeName, hwMod);
                    }
                    else if (!hwModuleList.ContainsKey(hwMod.GetTypeDescriptor().InternalTypeName + hwMod.SlotIdentifier))
                    {
                        hwModuleList.Add(hwMod.GetTypeDescriptor().InternalTypeName + hwMod.SlotIdentifier, hwMod);
                    }
                    else
                    {
                        // A third module whose name-plus-slot key is also taken is left out of the
                        // result, and only a message is created.
                        new PCMToolMessage("Same HW was in housing twice!!!!!", Category.FatalCDS);
                    }
                }
            }
            return hwModuleList;
        }

        //Mandatory Function created here
        public void CreateMandatoryFunctions(IPCMNavigatorStructureObject nso)
        {

            // CreateMandatoryFunctions derives mandatory function types from the IED's order code,
            // stores them in the PDS, removes types the IED already has, and creates the rest in
            // the first application.
            List<Dictionary<string, string>> subTypeCVList = null;
            List<Dictionary<string, string>> subTypeOHList = null;
            List<string> subTypeFDList = null;
            List<string> mandatoryFDList = null;
            Dictionary<string, string> lnfdMap = null;
            IFunctionBlock[] iFbs = null;
            IPCMConfigurationDataServer cds = null;
            IApplication[] appList = null;
            IApplication application = null;
            IFunctionBlock fb2Create = null;
            ICDSTypeSystem cDSTypeSystem_ = null;
            ITask taskWithCycleTime = null;
            IProgramOrganizationalUnit mandatoryPOU = null;
            IFunctionBlockType ifbCurrent = null;
            string confContent = string.Empty;
            string confFilePath = string.Empty;
            OptionSetConfiguration onfg = null;
            const string tigerObjName = "Tiger POU";
            const string tigerTaskName = "Tiger task";

            try
            {
                // Runs only when the PDS holds no mandatory function list for this NSO. Once a
                // non-empty list has been stored, later calls skip all of this work.
                if (GetMandatoryFunctionsFromPDS(nso).Count == 0)
                {
                    // Replaces the shared static OrderNumber. It is initialised with product
                    // types, type codes and options, and then given the order code, before the
                    // configuration lookups below use it.
                    OrderNumber = new OrderNumber();
                    OrderNumber.Init_ProductTypes(nso); 
                    OrderNumber.Xml_ReadProductTypeCodes(nso);
                    OrderNumber.InitOptions();
                    OrderNumber.Set(nso.Dso.GetPropertyValue("OrderCode").ToString());

                    onfg = OrderNumber.GetConfiguration_of_OrderCode(nso, nso.Dso.GetPropertyValue("OrderCode").ToString());
                    confFilePath = OrderNumber.GetProdTypeCodeConfigurationModulesFileName(nso, ref onfg);
                    // Of the lists returned here, only mandatoryFDList and lnfdMap are used in
                    // this method.
                    OrderNumber.GetFunctionListFromModulesFile(confFilePath, ref OrderNumber, out subTypeCVList, out subTypeOHList, out subTypeFDList, out mandatoryFDList, out lnfdMap);

                    SaveMandatoryFunctionsToPDS(nso, mandatoryFDList);
                    SaveLNFDMappingsToPDS(nso, lnfdMap);

                    cds = nso.Kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;
                    appList = cds.GetRootIEDObject(nso).Applications;
                    // Removes each type that already exists as a non-system function in any
                    // application, so it is not created twice.
                    foreach (IApplication app in appList)
                    {
                        iFbs = cds.GetRootIEDObject(nso).GetFunctions(app);
                        foreach (IFunctionBlock iFb in iFbs)
                        {
                            if (!iFb.GetTypeDescriptor().IsSystemFunction && mandatoryFDList.Contains(iFb.GetTypeDescriptor().InternalTypeName))
                            {
                                mandatoryFDList.Remove(iFb.GetTypeDescriptor().InternalTypeName);
                            }
                        }
                    }

                    // Types already present as hardware modules are also removed. A null Housing
                    // throws, and that exception ends up in the catch below.
                    foreach (IHardwareModule iHWM in cds.GetRootIEDObject(nso).Housing.HardwareModules)
                    {
                        if (mandatoryFDList.Contains(iHWM.GetTypeDescriptor().InternalTypeName))
                        {
                            mandatoryFDList.Remove(iHWM.GetTypeDescriptor().InternalTypeName);
                        }
                    }

                    fb2Create = null;
                    cDSTypeSystem_ = cds.GetCDSTypeSystem(nso);
                    // All new blocks go into the first application. An empty application list
                    // throws here, and that exception reaches the catch.
                    application = appList[0];
                    // Every function type known to the type system is checked. A block is created
                    // only for types still in the list that have at least one creation rule, and
                    // only the first rule is used.
                    foreach (EnumElement fbTypeEnum in cDSTypeSystem_.TypeData.FunctionTypeEnums.Enums)
                    {
                        ifbCurrent = cDSTypeSystem_.LookupFBTypeDescriptor(fbTypeEnum.Id);
                        if (mandatoryFDList.Contains(ifbCurrent.InternalTypeName) && ifbCurrent.GetCreationRules().Length > 0)
                        {
                            taskWithCycleTime = null;
                            mandatoryPOU = null;
                            foreach (ITask task in application.Tasks)
                            {
                                // Reuses the first task whose cycle time equals the rule's.
                                // Otherwise a new task named tigerTaskName is created with that
                                // cycle time.
                                if (task.CycleTimeMs.Equals(ifbCurrent.GetCreationRules()[0].CycleTimeMs))
                                {
                                    taskWithCycleTime = task;
                                    break;
                                }
                            }
                            if (taskWithCycleTime == null)
                            {
                                taskWithCycleTime = application.CreateTask(tigerTaskName);
                                taskWithCycleTime.CycleTimeMs = ifbCurrent.GetCreationRules()[0].CycleTimeMs;
                            }
                            foreach (IProgramOrganizationalUnit pou in taskWithCycleTime.POUs)
                            {
                                // The POU is matched by name ignoring case, and created when the
                                // task has none with that name.
                                if (pou.Name.Equals(tigerObjName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    mandatoryPOU = pou;
                                    break;
                                }
                            }
                            if (mandatoryPOU == null)
                            {
                                mandatoryPOU = taskWithCycleTime.CreatePOU(tigerObjName);
                            }
                            fb2Create = mandatoryPOU.CreateFunctionBlock(ifbCurrent);
                            // The instance number comes from the first PID entry of the first
                            // rule, and every created block gets execution order 2.
                            fb2Create.InstanceNumber = ifbCurrent.GetCreationRules()[0].GetPIDInstanceList()[0].InstanceNumber;
                            fb2Create.ExecutionOrder = 2;
                            if (!ifbCurrent.IsSystemFunction)
                            {
                                // For non-system functions, when both Debugger and Protocol flags
                                // are set, the XOR clears both. Debugger|Protocol|X becomes X. If
                                // only one of the two flags is set, Visibility is left unchanged.
                                if (((fb2Create.Visibility & PCMDataVisibility.Debugger) == PCMDataVisibility.Debugger)
                                   && ((fb2Create.Visibility & PCMDataVisibility.Protocol) == PCMDataVisibility.Protocol))
                                {
                                    fb2Create.Visibility = fb2Create.Visibility ^ (PCMDataVisibility.Protocol | PCMDataVisibility.Debugger);
                                }
                            }

                        }
                    }
                    // The list still counts types that were not found in the type system or had no
                    // creation rules. Store can therefore run even when no block was created.
                    if (mandatoryFDList.Count > 0)
                    {
                        cds.Store(nso, null);
                    }
                }
            }
            catch
            {
                // Every exception ends here, with only an error message created. The caller is not
                // told that creation failed.
                new PCMToolMessage("Error occured while creating mandatory functions", Category.Error);
            }
        }


        /// <summary>
        /// Replaces the SCL data file with a version filtered for the IED's order code, when
        /// CanFilter allows it.
        /// </summary>
        private void FilterThroughProductsFile(IPCMNavigatorStructureObject nso, ref string sclDataFile)
        {
            string recievedOrderCode = GetOrderCode(nso);
            if (CanFilter(recievedOrderCode))
            {
                string fileToUse = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sclDataFile), System.IO.Path.GetFileName(sclDataFile) + "_mangled.xml");
                try
                {
                    OptionSetConfiguration onfg = OrderNumber.GetConfiguration_of_OrderCode(nso, recievedOrderCode);
                    string confFilePath = OrderNumber.GetProdTypeCodeConfigurationModulesFileName(nso, ref onfg);
                    List<Dictionary<string, string>> subTypeCVList;
                    List<Dictionary<string, string>> subTypeOHList;
                    List<string> subTypeFDList;
                    List<string> mandatoryFDList;
                    Dictionary<string, string> lnfdMap;
                    OrderNumber.GetFunctionListFromModulesFile(confFilePath, ref OrderNumber, out subTypeCVList, out subTypeOHList, out subTypeFDList, out mandatoryFDList, out lnfdMap);

                    if (OrderNumber.CreateSubTypeConfFile(nso, ref subTypeCVList, ref subTypeOHList, ref subTypeFDList, sclDataFile, ref fileToUse))
                    {
                        // The data file is overwritten only when CreateSubTypeConfFile reports
                        // success. Otherwise it is left as it was.
                        System.IO.File.Copy(fileToUse, sclDataFile, true);
                    }
                }
                catch (Exception ex)
                {
                    // A message is created and the exception is then rethrown to the caller. The
                    // temporary file is still removed by the finally block.
                    new PCMToolMessage("Failed to remove unused data: " + ex.Message, Category.FatalCDS);
                    throw ex;
                }
                finally
                {
                    if (System.IO.File.Exists(fileToUse))
                    {
                        System.IO.File.Delete(fileToUse);
                    }
                }
            }
        }

        private bool CanFilter(string orderCode)
        {
            // Filtering needs an order code of at least 18 characters and an assigned OrderNumber.
            // Any other input returns false.
            if (!string.IsNullOrEmpty(orderCode) && orderCode.Length >= 18 && OrderNumber != null)
            {

                // When the second character is 'A' or the code starts with "NB", a final A, B or C
                // disables filtering. A code with 'A' at index 1 ending in 'B' gives false, and
                // one ending in 'D' gives true.
                if (orderCode[1] == 'A' || orderCode.StartsWith("NB"))
                {
                    switch (orderCode.Substring(orderCode.Length - 1))
                    {
                        case "A":
                        case "B":
                        case "C":
                            return false;
                        default:
                            return true;
                    }
                }
                // All other codes are filtered unless they end in XA, XB or XC. For example,
                // "...XB" gives false and "...AB" gives true.
                switch (orderCode.Substring(orderCode.Length - 2))
                {
                    case "XA":
                    case "XB":
                    case "XC":
                        return false;
                    default:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get list of mandatory functions from PDS
        /// </summary>
        /// <param name="nso">IED_NSO</param>
        /// <returns>List of MandatoryFD</returns>
        public static List<string> GetMandatoryFunctionsFromPDS(IPCMNavigatorStructureObject nso)
        {

            const string TigerOrdeOptions = "REF601OrderOptions";
            const string MandatoryFDs = "MandatoryFDs";

            // Despite its name, the separator is '~'.
            const string SEMI_COLON = "~";

            List<string> MandatoryFDList = new List<string>();
            string[] mandatoryFDs = null;

            try
            {
                // A missing property table or property leaves mandatoryFDs null, and an empty list
                // is returned.
                if (nso.Dso.HasPropertyTable(TigerOrdeOptions))
                {
                    if (nso.Dso.HasProperty(MandatoryFDs, TigerOrdeOptions))
                    {
                        mandatoryFDs = nso.Dso.GetPropertyValue(MandatoryFDs, TigerOrdeOptions).ToString().Split(SEMI_COLON.ToCharArray());
                    }
                }

                if (mandatoryFDs != null)
                {
                    for (int index = 0; index < mandatoryFDs.Length; index++)
                    {
                        // Entries that are blank after trimming are dropped, but kept entries are
                        // stored untrimmed. "A~~ B~" yields "A" and " B".
                        if (!mandatoryFDs[index].Trim().Equals(string.Empty))
                        {
                            MandatoryFDList.Add(mandatoryFDs[index]);
                        }
                    }
                }
            }
            catch
            {
                // Exceptions create a message and return whatever was collected, which is an empty
                // list because parsing comes before adding.
                new PCMToolMessage("Error occured while fetching the Mandatory FDs from property", Category.Error);
            }
            return MandatoryFDList;
        }

        /// <summary>
        /// Gets order code.
        /// </summary>
        /// <param name="nso">IED_NSO</param>
        /// <returns>string</returns>
        public static string GetOrderCode(IPCMNavigatorStructureObject nso)
        {
            // The order code is read from the parent IED NSO, not from the given node.
            IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
            string ordCode = string.Empty;
            try
            {
                object tempData = null;

                // When the IED has no OrderCode property, the empty string is returned. CanFilter
                // treats that as not filterable.
                if (iedNso.Dso.HasProperty("OrderCode"))
                {
                    tempData = iedNso.Dso.GetPropertyValue("OrderCode");
                    ordCode = tempData.ToString();
                }

            }
            catch
            {
                new PCMToolMessage("Getting OrderCode for " + iedNso.Caption + " failed. ", Category.FatalCDS);
            }

            return ordCode;
        }
        public static string GetADFilePath1(IPCMNavigatorStructureObject nso)
        {
            // Behaves the same as GetADFilePath(nso). Both pass true to the two-argument overload.
            return GetADFilePath(nso, true);
        }

        /// <summary>
        /// Get AD file path
        /// </summary>
        /// <param name="nso"> IED NSO</param>
        /// <returns>string</returns>
        public static string GetADFilePath(IPCMNavigatorStructureObject nso)
        {
            return GetADFilePath(nso, true);
        }

    }
}
