/*
 * Builds an IED's configuration data through the configuration data server: hardware modules in a
 * housing, an application with a task, worksheets and function blocks, and glue logic blocks wired
 * to hardware input channels. CreateHWModules replaces the housing and creates the requested
 * modules. CreateFunctions creates or reuses an application and fills its task with blocks chosen
 * from the type system. CreateLogicFunctions reads the housing's input channels and a POU that
 * CreateFunctions creates, so both must run before it. StoreCDS persists the result, and
 * IsACTAvailable checks the frame and order code versions; the creation methods log failures as
 * events and rethrow them with a localized text.
 */
namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{ 
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using System.Resources;

    using System.Data;

    using DRAVEVIO.PCM;
    using DRAVEVIO.PCM.Utility;
    using DRAVEVIO.PCM.Utility.Exceptions;
    using DRAVEVIO.PCM.Utility.Logging;
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Data;
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
    using DRAVEVIO.PCM.COUGAR.Utilities;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;


    public partial class ConPackUtilities : IDisposable
    {
        /// <summary>
        /// Returns the application holding the created blocks. Block names select types, and the
        /// four dictionaries, all keyed by block name except wrkShtIdList (worksheet name to id),
        /// supply worksheet, visibility and execution order overrides. Any failure inside,
        /// including a failed application creation, is logged and replaced by a generic localized
        /// "funcCreateFailed" exception.
        /// </summary>
        private IApplication CreateFunctions(IPCMNavigatorStructureObject nso, List<string> blockNames, string appName, IApplication targetApp,
            Dictionary<string, int> wrkShtIdList, Dictionary<string, string> functionWrkShtInfo, Dictionary<string, int> functionVisInfo, Dictionary<string, int> functionExecOrderInfo, List<string> glueLogicFunctions)
        {
            List<string> errorInfoList = new List<string>();
            // Used only to turn LMI hash codes into block names read from the language file picked
            // below.
            DRAVEVIO.PCM.COUGAR.Utilities.LanguageBinaryConverter stringBinaryConverter = new DRAVEVIO.PCM.COUGAR.Utilities.LanguageBinaryConverter();
            IApplication app;
            IWorksheet workSheet;
            ITask task;
            IProgramOrganizationalUnit pou;
            IWorksheet worksheetToUpdate;
            // -1 means "no instance number found" and leaves the block's own instance number
            // untouched.
            int fbInstNo = -1;
            string mandatoryFbs = string.Empty;
            string langFileName = string.Empty;
            string[] mandatoryFbsArray = null;
            string langFileDecrypted = string.Empty;

            // Exactly one selected language reads names from english.bin in the temp directory;
            // any other count reads them from local.bin.
            if (SelectedLanguages.Count == 1)
            {
                langFileName = Path.Combine(GetTempDirPath(nso), "english.bin");
            }
            else
            {
                langFileName = Path.Combine(GetTempDirPath(nso), "local.bin");
            }
            
            try
            {
                IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
                IIED ied = cds.GetRootIEDObject(nso);
                ICDSTypeSystem typeSystem = cds.GetCDSTypeSystem(nso);

                IApplication[] applications = ied.Applications;
                // The property is a comma-separated list of function type names. The entries are
                // not trimmed, so "A, B" yields "A" and " B", and only exact case-insensitive
                // matches count later.
                if (nso.Dso.HasProperty("MandatoryFBs"))
                {
                    mandatoryFbs = nso.Dso.GetPropertyValue("MandatoryFBs").ToString();
                    mandatoryFbsArray = mandatoryFbs.Split(',');
                }

                // With no target, every existing application is removed and a fresh one named
                // appName is created. With a target, it is reused as it is, keeping its existing
                // content.
                if (targetApp == null)
                {
                    if (applications != null)
                    {
                        foreach (IApplication applToRemove in applications)
                        {
                            ied.RemoveApplication(applToRemove);
                        }
                    }

                    if (targetApp == null)
                    {
                        app = ied.CreateApplication(appName);
                    }
                    else
                    {
                        app = targetApp;
                    }
                }
                else
                {
                    app = targetApp;
                }

                // This throw is inside the try, so callers see the generic "funcCreateFailed" text
                // rather than this message.
                if (app == null)
                    throw new Exception(localizationResourceManager.GetString("createApplFailed") + appName);

                // The first POU receives every function block created below. The second POU, named
                // by MAGIC_LOGIC_POU_NUMBER, is looked up by that name in CreateLogicFunctions,
                // which throws if it is missing.
                task = app.CreateTask("REF601 task");
                pou = task.CreatePOU("REF601 POU");

                task.CreatePOU(MAGIC_LOGIC_POU_NUMBER);

                // The entry with id 0 reuses and renames the application's first worksheet if one
                // exists. Every other entry creates a new worksheet, so the ids are expected to
                // match positions in app.Worksheets, which is how blocks are placed further down.
                if (wrkShtIdList.Count > 0)
                {
                    foreach(KeyValuePair<string,int> wrkShtId in wrkShtIdList)
                    {
                        if (wrkShtId.Value == 0)
                        {
                            if (app.Worksheets.Length > 0)
                            {
                                app.Worksheets[0].Name = wrkShtId.Key;
                                worksheetToUpdate = app.Worksheets[0];
                            }
                            else
                            {
                                worksheetToUpdate = app.CreateWorksheet(wrkShtId.Key);
                            }
                        }
                        else
                        {
                            worksheetToUpdate = app.CreateWorksheet(wrkShtId.Key);
                        }

                        // && binds tighter than ||, so this means frame version 2.3 or later: 2.3
                        // and 3.0 pass, 2.2 does not.
                        if (nso.Kernel.PCMFrameVersion.Major == 2 && nso.Kernel.PCMFrameVersion.Minor >= 3 || nso.Kernel.PCMFrameVersion.Major > 2)
                        {
                            worksheetToUpdate = SetWorkSheetOrder(worksheetToUpdate, wrkShtIdList, wrkShtId);
                        }
                    }
                }

                {
                    // Types are matched in two ways. A type whose InternalTypeName appears in
                    // blockNames is filed under that name. A logic type matches an entry of the
                    // form "Name.number" whose part before the dot equals the type's Name, and is
                    // filed under the full entry. Types whose Name starts with "CMT_" are never
                    // considered.
                    ITypeEnumList functionBlockTypesEnumList = typeSystem.TypeData.FunctionTypeEnums;
                    {
                        IFunctionBlock fb = null;
                        {
                            Dictionary<string, List<IFunctionBlockType>> filteredFBList = new Dictionary<string, List<IFunctionBlockType>>();
                            {
                                List<IFunctionBlockType> filteredFBTypes = new List<IFunctionBlockType>();
                                {
                                    foreach (EnumElement element in functionBlockTypesEnumList.Enums)
                                    {
                                        // Function types are looked up by the enum element's Id,
                                        // while the housing, display and module lookups below use
                                        // Value or Index.
                                        IFunctionBlockType functionType = (IFunctionBlockType)typeSystem.LookupFBTypeDescriptor(element.Id);
                                        if (!functionType.Name.StartsWith("CMT_"))
                                        {
                                            
                                            if (blockNames.Contains(functionType.InternalTypeName))
                                            {
                                                filteredFBTypes.Add(functionType);

                                                    if (filteredFBList.ContainsKey(functionType.InternalTypeName))
                                                    {
                                                        filteredFBList[functionType.InternalTypeName].Add(functionType);
                                                    }
                                                    else
                                                    {
                                                        filteredFBList.Add(functionType.InternalTypeName, new List<IFunctionBlockType>());
                                                        filteredFBList[functionType.InternalTypeName].Add(functionType);
                                                    }
                                            }

                                            if (functionType.LogicType != LogicType.NONE)
                                            {
                                                {
                                                    foreach (string s in blockNames)
                                                    {
                                                        // Example: entry "and.3" matches a logic type named
                                                        // "AND", since the comparison ignores case, and is
                                                        // stored under the key "and.3".
                                                        if (s.Contains(".") && string.Compare(functionType.Name, (s.Substring(0, s.IndexOf("."))), StringComparison.InvariantCultureIgnoreCase) == 0)
                                                        {
                                                            filteredFBTypes.Add(functionType);
                                                            if (filteredFBList.ContainsKey(s))
                                                            {
                                                                filteredFBList[s].Add(functionType);
                                                            }
                                                            else
                                                            {
                                                                filteredFBList.Add(s, new List<IFunctionBlockType>());
                                                                filteredFBList[s].Add(functionType);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Iterating blockNames rather than the dictionary makes
                                    // creation follow the caller's order. Names without a matching
                                    // type are skipped. A name listed twice creates its blocks
                                    // twice, and a key holding several types creates one block per
                                    // type.
                                    foreach (string s in blockNames)
                                    {
                                        if (filteredFBList.ContainsKey(s))
                                        {
                                            foreach (IFunctionBlockType functionType in filteredFBList[s])
                                            {
                                                if (functionType != null)
                                                {
                                                    fbInstNo = -1;
                                                    if (functionType.LogicType != LogicType.NONE)
                                                    {
                                                        if (functionType != null)
                                                        {
                                                            // For logic types the instance number is the text
                                                            // after the first dot, e.g. "and.3" gives 3. A key
                                                            // with no dot gives IndexOf -1, so the whole key is
                                                            // parsed and a non-numeric key throws, ending the
                                                            // method.
                                                            fbInstNo = Convert.ToInt32(s.Substring(s.IndexOf(".")+1));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // If GetFbInstNo throws, the error is ignored and
                                                            // fbInstNo stays -1.
                                                            fbInstNo = GetFbInstNo(s);
                                                        }
                                                        catch { }
                                                    }

                                                    // The task's timing is copied from the first
                                                    // creation rule of each type reached, so the task
                                                    // ends up with the values of the last type
                                                    // processed. This runs before creation, so it
                                                    // applies even when CreateFunctionBlock then fails
                                                    // for that type.
                                                    if (task.IsTimeDriven != functionType.GetCreationRules()[0].IsTimeDriven)
                                                    {
                                                        task.IsTimeDriven = functionType.GetCreationRules()[0].IsTimeDriven;
                                                    }
                                                    if (task.CycleTimeMs != functionType.GetCreationRules()[0].CycleTimeMs)
                                                    {
                                                        task.CycleTimeMs = functionType.GetCreationRules()[0].CycleTimeMs;
                                                    }
                                                    // A type the POU refuses is logged with its category
                                                    // and object id, and the loop moves to the next type
                                                    // without setting anything else.
                                                    try
                                                    {
                                                        fb = pou.CreateFunctionBlock(functionType);
                                                    }
                                                    catch
                                                    {
                                                        
                                                        new PCMToolMessage("Wrong guid: " + s + " : " + functionType.CategoryName + ": " + functionType.TypeObjectId, Category.Event);
                                                        continue;
                                                    }
                                                    if (fbInstNo > -1)
                                                    {
                                                        fb.InstanceNumber = fbInstNo;                                                    
                                                    }

                                                    // Blocks without an entry in functionExecOrderInfo
                                                    // get execution order 2, the same value the glue
                                                    // logic blocks receive.
                                                    if (functionExecOrderInfo.ContainsKey(s))
                                                    {
                                                            fb.ExecutionOrder = functionExecOrderInfo[s];

                                                    }
                                                    else
                                                        fb.ExecutionOrder = 2;

                                                    // Only name-editable types get a name from LMI data,
                                                    // and only from an instance whose number equals this
                                                    // block's instance number cast to byte. If several
                                                    // instances match, the last one's name is kept.
                                                    if (LMIInstanceList != null && functionType.IsNameEditable && LMIInstanceList.ContainsKey(functionType.TypeObjectId))
                                                    {
                                                        foreach (LMIInstance lmiInstance in LMIInstanceList[functionType.TypeObjectId])
                                                        {
                                                            if (lmiInstance.InstanceNum == (byte)fbInstNo)
                                                            {
                                                                fb.Name = stringBinaryConverter.GetStringFromStringHash(langFileName,lmiInstance.HashCode.ToString(), langFileDecrypted);
                                                            }
                                                        }
                                                    }

                                                    // In debug mode, the block and each of its signals
                                                    // show their type's description and internal type
                                                    // name, so the configuration shows which type
                                                    // produced each element.
                                                    if (nso.Kernel.DebugModeEnabled)
                                                    {
                                                        fb.Description = functionType.Description;
                                                        fb.Comment = functionType.InternalTypeName;

                                                        foreach (ISignal signal in fb.GetSignals(Direction.INPUT_OUTPUT))
                                                        {
                                                            signal.Description = signal.GetTypeDescriptor().Description;
                                                            signal.Comment = signal.GetTypeDescriptor().InternalTypeName;
                                                        }
                                                    }

                                                    // System function blocks stay in the POU, but
                                                    // clearing fb means they are not placed on a
                                                    // worksheet and get no visibility changes.
                                                    if (functionType.IsSystemFunction)
                                                    {
                                                        fb = null;
                                                    }

                                                    workSheet = null;

                                                    // A block listed in functionWrkShtInfo goes to the
                                                    // worksheet whose name maps to an id in
                                                    // wrkShtIdList, and that id is used directly as an
                                                    // index into app.Worksheets. Any other block goes to
                                                    // the first worksheet.
                                                    if (functionWrkShtInfo.ContainsKey(s) && !functionType.IsSystemFunction)
                                                    {
                                                        workSheet = app.Worksheets[wrkShtIdList[functionWrkShtInfo[s]]];
                                                    }
                                                    else if (!functionType.IsSystemFunction)
                                                    {
                                                        workSheet = app.Worksheets[0];
                                                    }

                                                    if (!functionType.IsSystemFunction && fb != null)
                                                    {
                                                        ((IConnectableObject)workSheet).Connect((IConnectableObject)fb);
                                                        //overwrite visibility values
                                                        foreach (string functionName in mandatoryFbsArray ?? new string[0])
                                                        {
                                                            // For a function listed in MandatoryFBs whose
                                                            // visibility has both ENGINEERING_MODE and
                                                            // DISPLAY_MODE set, the XOR clears exactly those two
                                                            // bits. For example, ENGINEERING_MODE | DISPLAY_MODE
                                                            // | X becomes X. An entry in functionVisInfo below
                                                            // still replaces the whole value afterwards.
                                                            if (string.Compare(functionName, functionType.Name, StringComparison.InvariantCultureIgnoreCase) == 0 && ((fb.Visibility & PCMDataVisibility.ENGINEERING_MODE) == PCMDataVisibility.ENGINEERING_MODE) && ((fb.Visibility & PCMDataVisibility.DISPLAY_MODE) == PCMDataVisibility.DISPLAY_MODE))
                                                            {
                                                                fb.Visibility = fb.Visibility ^ (PCMDataVisibility.ENGINEERING_MODE | PCMDataVisibility.DISPLAY_MODE);
                                                                break;
                                                            }
                                                        }

                                                        if (functionVisInfo.ContainsKey(s))
                                                            fb.Visibility = (PCMDataVisibility)functionVisInfo[s];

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
            catch (Exception ex)
            {
                // The original exception is only logged, and the rethrown one carries just the
                // localized text.
                new PCMToolMessage("Creating function blocks failed! " + ex.Message, Category.Event);
                throw new Exception(localizationResourceManager.GetString("funcCreateFailed"));
            }

            return app;
        }

//start of glue logic

        private void CreateLogicFunctions(IApplication app, IIED ied)
        {
            // Needs the IED to have a housing already, which CreateHWModules provides.
            IHardwareModule[] hwModules = ied.Housing.HardwareModules;
            List<IConnectableObject> logicInputs = new List<IConnectableObject>();

            // First throws if the type data has no function block type with LogicType LOGIC_INPUT,
            // so no channel is disconnected in that case.
            IFunctionBlockType logicFBType = ied.GetTypeDescriptor().TypeData.FunctionBlockTypes.Values.Cast<IFunctionBlockType>().First(ft => ft.LogicType == LogicType.LOGIC_INPUT);

            // Every input channel of every module is collected and stripped of its existing
            // connections. The new logic blocks are then the only thing driving these channels.
            foreach (IHardwareModule hwModule in hwModules)
            {
                foreach (IChannel channel in hwModule.GetChannels(Direction.IN))
                {
                    logicInputs.Add(channel as IConnectableObject);
                    if ((channel as IConnectableObject).IsConnected())
                    {
                        (channel as IConnectableObject).DisconnectAll();
                    }
                }
            }

            IFunctionBlock logicFB;
            List<string> logicGates = GetLogicGatesToRead();

            {
            // GetFBsFromApplication fills a name-keyed map of the application's blocks. Every
            // block whose key contains any logic gate name from GetLogicGatesToRead has all its
            // input signals disconnected. Matching is by substring, so one block can match more
            // than one gate name.
            Dictionary<string,IFunctionBlock> fbList = new Dictionary<string,IFunctionBlock>();
            GetFBsFromApplication(app, ref fbList);
            
            foreach (string logicGate in logicGates)
            {
                foreach (KeyValuePair<string, IFunctionBlock> fbInfo in fbList)
                {
                    if (fbInfo.Key.Contains(logicGate))
                    {
                        foreach (ISignal signal in fbInfo.Value.GetSignals(Direction.IN))
                        {
                            if ((signal as IConnectableObject).IsConnected())
                                (signal as IConnectableObject).DisconnectAll();
                        }
                    }
                }
            }
            }

            // In online mode the channels and gate inputs stay disconnected and no logic input
            // blocks are created.
            if(!isOnlineModeSelected)
            {
                // Uses the first task and the POU CreateFunctions created under
                // MAGIC_LOGIC_POU_NUMBER; First throws if it is absent.
                IProgramOrganizationalUnit magicLogicPOU = app.Tasks[0].POUs.First(pou => pou.Name.Equals(MAGIC_LOGIC_POU_NUMBER));
                int instanceNumber = 1;
                // Creates one logic input block per collected channel, numbered from 1 in channel
                // order. Each block's first output is wired to its channel. For example, modules
                // with 4 and 2 inputs give blocks 1 to 6.
                foreach (IConnectableObject logicInput in logicInputs)
                {
                    logicFB = magicLogicPOU.CreateFunctionBlock(logicFBType);
                    logicFB.InstanceNumber = instanceNumber;
                    logicFB.ExecutionOrder = 2;
                    (logicFB.GetSignals(Direction.OUT)[0] as IConnectableObject).Connect(logicInput);
                    instanceNumber++;
                }
            }
        }

//end of glue logic

        public static IIED CreateHWModules(IPCMNavigatorStructureObject nso, List<string> hwModuleNames, string housingName)
        {
            // Static, unlike the other creation methods. The IED it returns is the root object
            // used by the rest of the configuration.
            IIED ied;

            try
            {
                IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");

                // Logs the start time and how long loading the root IED object takes.
                DateTime saStartTime = System.DateTime.Now;
                new PCMToolMessage("Loading Type Data" + saStartTime.Hour.ToString() +"H " + saStartTime.Minute.ToString() + "M " + saStartTime.Second.ToString() + "s " + saStartTime.Millisecond.ToString() + "ms", Category.Event);

                ied = cds.GetRootIEDObject(nso);

                new PCMToolMessage("Time taken to Loading Type Data - CreateHW" + (System.DateTime.Now - saStartTime).ToString(), Category.Event);

                ICDSTypeSystem typeSystem = cds.GetCDSTypeSystem(nso);
                ITypeEnumList housingTypesEnumList = typeSystem.TypeData.HousingTypeEnums;
                ITypeEnumList displayTypesEnumList = typeSystem.TypeData.DisplayTypeEnums;

                // Any existing housing is removed first, so modules from a previous run never
                // survive a new call.
                IHousing housing = null;
                if (ied.Housing != null)
                {
                    ied.RemoveHousing(ied.Housing);
                }

                {
                    // Creates the first housing type whose Name equals housingName, ignoring case.
                    // The ied.Housing check stays true until that creation, after which the loop
                    // breaks.
                    foreach (EnumElement element in housingTypesEnumList.Enums)
                    {
                        IHousingType housingType;
                        if (ied.Housing == null)
                        {
                            housingType = typeSystem.LookupHousingTypeDescriptor(element.Value);
                            if (string.Compare(housingType.Name, housingName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                housing = ied.CreateHousing(housingType);
                                break;
                            }
                        }
                    }
                }

                // No matching housing ends the method with the localized "noWantedHousing" text,
                // which the outer catch then replaces with "hwModuleCreateFailed".
                if (ied.Housing == null)
                {
                    new PCMToolMessage("Could not find the wanted housing for selected IEDs typedata. " + housingName, Category.Event);
                    throw new Exception(localizationResourceManager.GetString("noWantedHousing"));
                }
                else
                {
                    housing = ied.Housing;
                }

                {
                    // A display of type "Small" is added only when the IED has none, so an
                    // existing display is kept as it is.
                    foreach (EnumElement element in displayTypesEnumList.Enums)
                    {
                        IDisplayType displayType;
                        if (ied.LHMIDisplay == null)
                        {
                            displayType = typeSystem.LookupDisplayTypeDescriptor(element.Value);
                            if (string.Compare(displayType.Name, "Small", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                ied.CreateDisplay(displayType);
                                break;
                            }
                        }
                    }
                }


                IHardwareModuleType hwModuleType;
                IHardwareModule hwModule;

                {
                    ITypeEnumList hwModuleTypesEnumList = typeSystem.TypeData.HwModuleTypeEnums;
                    foreach (EnumElement element in hwModuleTypesEnumList.Enums)
                    {
                        hwModuleType = typeSystem.LookupHwModTypeDescriptor(element.Index);

                        if (hwModuleType != null)
                        {
                            // A module type matches on its full InternalTypeName, or on the part
                            // of InternalTypeName after the position of the first dot in Name. If
                            // Name has no dot, IndexOf gives -1, so the substring starts at 0 and
                            // both checks compare the same full name.
                            if(hwModuleNames.Contains(hwModuleType.InternalTypeName) || hwModuleNames.Contains(hwModuleType.InternalTypeName.Substring(hwModuleType.Name.IndexOf(".") + 1)))
                            {
                                hwModule = housing.CreateHardwareModule(hwModuleType);
                                // Each created module's slot identifier is set from its type's
                                // Type value.
                                hwModule.SlotIdentifier = hwModuleType.Type;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The original exception is only logged, and callers receive the localized
                // "hwModuleCreateFailed" message.
                new PCMToolMessage("Creating hardware modules failed! " + ex.Message, Category.Event);
                throw new Exception(localizationResourceManager.GetString("hwModuleCreateFailed"));
            }

            return ied;
        }

        /// <summary>
        /// Persists the configuration data through the server's Store method. Any exception is
        /// swallowed and reported only as false.
        /// </summary>
        public bool StoreCDS(IPCMNavigatorStructureObject nso)
        {
            try
            {
                IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
                cds.Store(nso, null);
            }
            catch
            {
                return false;
            }
            
            return true;            
        }

        /// <summary>
        /// Returns true only when the frame version is 2.3 or later (same check as in
        /// CreateFunctions) and the order code version is none of the six values listed. Older
        /// frames always return false.
        /// </summary>
        public static bool IsACTAvailable(IPCMNavigatorStructureObject nso)
        {
            ///get version id
            string strPcmArchiveVersion = string.Empty;
            //can be XA, XB, XC, A, B, C

            if (nso.Kernel.PCMFrameVersion.Major == 2 && nso.Kernel.PCMFrameVersion.Minor >= 3 || nso.Kernel.PCMFrameVersion.Major > 2)
            {
                // A failing order code lookup is ignored; the variable keeps its initial value and
                // goes through the same comparison.
                try
                {
                    strPcmArchiveVersion = GetOrderCodeVersion(nso);
                }
                catch { }

                if (!strPcmArchiveVersion.Equals("XA", StringComparison.InvariantCultureIgnoreCase)
                  && !strPcmArchiveVersion.Equals("XB", StringComparison.InvariantCultureIgnoreCase)
                  && !strPcmArchiveVersion.Equals("XC", StringComparison.InvariantCultureIgnoreCase)
                  && !strPcmArchiveVersion.Equals("A", StringComparison.InvariantCultureIgnoreCase)
                  && !strPcmArchiveVersion.Equals("B", StringComparison.InvariantCultureIgnoreCase)
                  && !strPcmArchiveVersion.Equals("C", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }             
            return false;
        }
    }
}  
