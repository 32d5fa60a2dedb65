/*
 * Builds device configuration data from an exported device file and can then restore its signal
 * wiring from register values read off a live device. PopulateCDSWithPreConfiguration copies the
 * file to a "_temp.xml" sibling, prunes it to the selected blocks, and either imports it or caches
 * its instance data. It then builds hardware modules, functions and logic gates, and either reads
 * live settings or applies preset configurations. ReadSMTParameters looks up register addresses
 * for the IED version in an XML file and reads one register per address. It decodes each value
 * into connections and collects target-to-source lists, so a target fed by several sources gets
 * glue logic in between. The BIfuncsList, BOfuncsList and LEDfuncsList fields are rebuilt on each
 * read, and their sizes decide how each read value is handled.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using System.IO;

using DRAVEVIO.PCM.Data;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.Utilities;
using System.Linq;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Returns false when any step throws, after logging the message at Debug, and true
        /// otherwise. For product COM600 it returns true right after the import, without building
        /// hardware, functions or logic gates and without storing.
        /// </summary>
        public bool PopulateCDSWithPreConfiguration(IPCMNavigatorStructureObject nso, List<string> blockNames,string housingName,            
            string fileLocation, IApplication targetApp,bool store,bool useExtrefs,bool configCall)
        {
            String adFileLocation = null;
            string sOrganizedAdFile = string.Empty;
            string prunedAdFile = string.Empty;

            // Removes duplicate block names while keeping the first occurrence's order, so
            // ["A","B","A"] becomes ["A","B"].
            List<string> selectedOperators = new List<string>();

            foreach (string blockName in blockNames)
            {
                if (!selectedOperators.Contains(blockName))
                {
                    selectedOperators.Add(blockName);
                }
            }

            DateTime startTime = System.DateTime.Now;

            #region Import Data

            try
            {
                if (fileLocation != null)
                {
                    // Drops the last four characters, taken to be the extension, and appends
                    // "_temp.xml", so "C:\dev\x.xml" becomes "C:\dev\x_temp.xml". A path shorter
                    // than four characters makes Substring throw, and the outer catch then returns
                    // false.
                    adFileLocation = fileLocation.Substring(0, fileLocation.Length - 4) + "_temp.xml";
                    // Any earlier copy is deleted first, because File.Copy without overwrite
                    // throws when the destination exists.
                    if (File.Exists(adFileLocation))
                    {
                        File.Delete(adFileLocation);
                    }
                    File.Copy(fileLocation, adFileLocation);
                    // Setting only Archive replaces all other attributes, so a read-only source
                    // does not leave a read-only copy that the later deletes would fail on.
                    File.SetAttributes(adFileLocation, FileAttributes.Archive);
                }

                //adFileLocation contains path of AD File ending with _temp.xml
                if (adFileLocation == null)
                {
                    // With no file supplied, the file path comes from GetADFilePath instead and no
                    // temporary copy exists.
                    sOrganizedAdFile = GetADFilePath(nso);
                }
                else
                {
                    sOrganizedAdFile = adFileLocation;
                }

                // The product ID is compared case-insensitively, so "com600" also takes this
                // shortcut.
                if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    PruneADFile(nso, sOrganizedAdFile, selectedOperators, out prunedAdFile);
                    SetDeviceFilePath(nso, prunedAdFile);
                    ImportToPCM(nso, prunedAdFile);

                    try
                    {
                        // File.Exists returns false for a null path, so nothing is deleted when no
                        // file location was given.
                        if (File.Exists(adFileLocation))
                        {
                            File.Delete(adFileLocation);
                        }
                    }
                    catch
                    {
                        //temp file will not be deleted when it opens in default file reader.
                        //Not a needfull to delete temp files, so silently exit tag not required,
                        //because if file explorer is open with same temp file exception will be thrown
                    }

                    ///This is not required for COM. So return here itself
                    return true;
                }

                // Pruning keeps only the selectedOperators blocks, and later steps work on the
                // pruned file rather than the temporary copy.
                PruneADFile(nso, sOrganizedAdFile, selectedOperators, out prunedAdFile);
                SetDeviceFilePath(nso, prunedAdFile);
                startTime = System.DateTime.Now;
                // In store mode the pruned file is fully imported. Otherwise only its instance
                // data is cached in the "StringHash" property table of the data object.
                if (store)
                {                        
                    ImportToPCM(nso, prunedAdFile);
                    PCMToolMessage mess = new PCMToolMessage("Time taken in Import To PCM" + (DateTime.Now - startTime).ToString(), Category.Debug);
                }
                else
                {
                    // The table and property are created on demand, so the SetPropertyValue call
                    // below always has a target.
                    if (!nso.Dso.HasPropertyTable("StringHash"))
                    {
                        nso.Dso.CreatePropertyTable("StringHash");
                    }
                    if (!nso.Dso.HasProperty("LMIStringHashData", "StringHash"))
                    {
                        ((PropertyBag)nso.Dso.GetPropertyTable("StringHash")).Properties.Add(new PropertySpec("LMIStringHashData", typeof(Dictionary<Guid, List<LMIInstance>>)));
                    }

                    // LMIInstanceList is a field, so this call replaces whatever an earlier call
                    // cached.
                    LMIInstanceList = ReadLMIInstanceData(prunedAdFile); 
                    nso.Dso.SetPropertyValue("LMIStringHashData", "StringHash", LMIInstanceList);
                    // An existing string hash dictionary is reset to empty, so entries from an
                    // earlier load are not kept.
                    if (nso.Dso.HasProperty("LMIStringHash","StringHash"))
                    {
                        nso.Dso.SetPropertyValue("LMIStringHash", "StringHash", new Dictionary<String, uint>());
                    }
                }
                #endregion
                
                #region Create HW Modules
                
                startTime = System.DateTime.Now;                    
                IIED ied;
                // Store mode creates new hardware modules for the housing. Otherwise the existing
                // root IED is taken from the ConfigurationDataServer service.
                if (store)
                {
                    ied = CreateHWModules(nso, selectedOperators, housingName);
                }
                else
                {
                    var iConfigurationDataServer = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
                    ied = iConfigurationDataServer.GetRootIEDObject(nso);
                }
                
                #endregion

                #region Create function
                Dictionary<string, int> primarykeysDict = new Dictionary<string, int>();
                Dictionary<string, string> stringArrayDict = new Dictionary<string, string>();
                Dictionary<string, int> idLinksCountsDict = new Dictionary<string, int>();
                Dictionary<string, int> switchBlockCountsDict = new Dictionary<string, int>();
                List<string> switchBlocksInLAL = new List<string>();
                // These lookups are filled from the original file location, not the pruned copy,
                // and are passed by ref into CreateFunctions.
                FillFunctionInfoFromFile(fileLocation, ref primarykeysDict, ref stringArrayDict, ref idLinksCountsDict, ref switchBlockCountsDict, ref switchBlocksInLAL);

                startTime = System.DateTime.Now;
                IApplication targetApplication = CreateFunctions(nso, selectedOperators, housingName, targetApp, primarykeysDict, stringArrayDict, idLinksCountsDict, switchBlockCountsDict, switchBlocksInLAL);

                PCMToolMessage timeMessage = new PCMToolMessage("Time taken in CreateFunctions" + (DateTime.Now - startTime).ToString(), Category.Debug);
                
                #region CreateLogicGates
                // Logic gates are created after the functions and before settings are applied,
                // since the settings steps connect signals of both.
                CreateLogicFunctions(targetApplication, ied);
                #endregion
                // The isOnlineModeSelected field chooses between reading current settings from the
                // device and applying preset configurations.
                if (isOnlineModeSelected)
                {
                    ///Read current settings of SMT
                    ReadSMTParameters(nso, targetApplication, ied);                        
                }
                else
                {
                    CreatePreConfigurations(nso, targetApplication, ied);
                }
                #endregion

                if(configCall)
                {
                    targetApp = targetApplication;
                }

                #region Delete Temporary created AD File
                // A failed delete is ignored, so an open temporary copy never fails the whole
                // population.
                try
                {
                    ///Delete File
                    if (File.Exists(adFileLocation))
                    {
                        File.Delete(adFileLocation);
                    }
                }
                catch
                {
                    ///Silently Exit because, this is temporary file
                }
                #endregion
                
                #region Save PCMPort in CDS
                startTime = System.DateTime.Now;
                if (store)
                {
                    // Only store mode persists the data store, and the time it takes is traced.
                    StoreCDS(nso);
                    timeMessage = new PCMToolMessage("Time taken in Store CDS" + (DateTime.Now - startTime).ToString(), Category.Debug);
                }
                #endregion

                if (isOnlineModeSelected)
                {
                    // In online mode a parameter read is started after population, and the
                    // modification time is recorded in either mode.
                    startParameterRead(nso);
                }
                RecordModificationTime(nso);
            }
            catch (Exception ex)
            {
                // If an earlier step throws, control jumps here, so the temporary copy is not
                // deleted on this path.
                PCMToolMessage mess = new PCMToolMessage("Populating CDS in ConPackUtilities failed. " + ex.Message, Category.Debug);
                return false;
            }
            return true;
        }

        #endregion

        #region Read072 - SMT Data

        /// <summary>
        /// Returns true only when the device is online and the parameter read succeeds. It returns
        /// false when the device is offline, the read fails, or any step throws. A missing address
        /// file or a missing version node makes Load or ChildNodes throw, and the catch turns that
        /// into false.
        /// </summary>
        public bool ReadSMTParameters(IPCMNavigatorStructureObject nso, IApplication app, IIED ied)
        {
            bool isDeviceOnline = false;
            string stationAddress = string.Empty;
            bool readStatus = false;
            int commHours = 4; //Constant value which hold for all IEDs, since they don't have default CommHours. Only deamon has(1 Hr)                            
            int[] values = null;
            // One register per address means each address maps to a one-element array, and only
            // values[0] is decoded later.
            ushort registers = 1;
            string adcFilePath = string.Empty;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The version filter below narrows the query, so version "2.0" yields
            // /SMTAddresses/BIOAddress[@Version='2.0'].
            string adcPath = @"/SMTAddresses/BIOAddress";
            XmlNode adcNode = null;
            XmlNodeList adcNodeList = null;
            int count = 0;

            // The three lists are fields rebuilt on every call, so addresses from an earlier read
            // never carry over.
            BIfuncsList = new Dictionary<string, string>();
            BOfuncsList = new Dictionary<string, string>();
            LEDfuncsList = new Dictionary<string, string>();

            List<string> gatesToRead = GetLogicGatesToRead();

            try
            {
                // Without the property the station address stays empty, and Convert.ToByte("")
                // later throws FormatException, which returns false.
                if (nso.Dso.HasProperty("Station_Address"))
                {
                    stationAddress = nso.Dso.GetPropertyValue("Station_Address").ToString();
                }

                OrderCodeVersionInfo orderCodeVersionInfo = GetOrderCodeVersionInfo(nso);

                adcPath = adcPath + @"[@Version='" + orderCodeVersionInfo.IED_Version + @"']";

                /// Read Function Block information from SMTRegisterAddress file. 
                /// This file is expected to be in the IED's dll location
                if (nso.Dso.HasProperty("Location"))
                {
                    // The address file is looked up under the object's Location plus
                    // SMT_FILE_PATH. Without Location the path stays empty and Load throws.
                    adcFilePath = nso.Dso.GetPropertyValue("Location").ToString();
                    adcFilePath = Path.Combine(adcFilePath, SMT_FILE_PATH);
                }

                // With XmlResolver set to null, the loaded document cannot pull in external
                // resources.
                doc.XmlResolver = null;
                doc.Load(adcFilePath);
                adcNode = doc.SelectSingleNode(adcPath);
                adcNodeList = adcNode.ChildNodes;

                #region BI, BO, LED function block list
                // Each child node with attributes is sorted into BI, BO or LED by its Type
                // attribute, and other types are skipped here. A repeated FunctionAddr within one
                // type makes Dictionary.Add throw, and a missing attribute throws
                // NullReferenceException; both end in false.
                foreach (XmlNode node in adcNodeList)
                {
                    // Attributes is null for non-element children such as comments, which are
                    // skipped.
                    if (node.Attributes != null)
                    {
                        string funcAddr = node.Attributes["FunctionAddr"].Value;
                        string funcName = node.Attributes["FunctionName"].Value;

                        if (node.Attributes["Type"].Value.Equals(@"BI"))
                        {
                            BIfuncsList.Add(funcAddr, funcName);
                        }
                        else if (node.Attributes["Type"].Value.Equals(@"BO"))
                        {
                            BOfuncsList.Add(funcAddr, funcName);
                        }
                        else if (node.Attributes["Type"].Value.Equals(@"LED"))
                        {
                            LEDfuncsList.Add(funcAddr, funcName);
                        }
                    }
                }
                #endregion

                #region Logic Functions/ Glue logic list

                // Gate addresses are collected only when the IED supports logic gates.
                bool isGlueLogicSupported = IsLogicGateSupported(nso);

                Dictionary<string, Dictionary<string, string>> allLogicGatesFuncAddrMappings = new Dictionary<string, Dictionary<string, string>>();
                if (isGlueLogicSupported)
                {
                    // Each gate name makes a full pass over the address nodes. A gate with no
                    // matching node gets no entry, so later lookups only see gates that exist for
                    // this version.
                    foreach (string gate in gatesToRead)
                    {
                        var nodeLogicFuncAddrMappings = new Dictionary<string, string>();
                        foreach (XmlNode node in adcNodeList)
                        {
                            if (node.Attributes != null && node.Attributes["Type"].Value.Equals(gate))
                            {
                                string funcAddr = node.Attributes["FunctionAddr"].Value;
                                string funcName = node.Attributes["FunctionName"].Value;
                                nodeLogicFuncAddrMappings.Add(funcAddr, funcName);
                            }
                        }
                        if (nodeLogicFuncAddrMappings.Any())
                        {
                            allLogicGatesFuncAddrMappings.Add(gate, nodeLogicFuncAddrMappings);
                        }
                    }
                }
                #endregion

                #region Read from Device

                /// To read data from the real time device
                /// Read from SMT Parameters
                isDeviceOnline = commHelper.IsDeviceOnline(nso, ConnPackDispatcher.SMT).Value;

                // Insertion order here is BI, then BO, then LED, then gate addresses. The
                // position-based split further down relies on that order surviving enumeration and
                // on no address appearing in two lists, because a duplicate is added only once.
                Dictionary<string, int[]> ColParameters = new Dictionary<string, int[]>();

                /// Read only if IED is online
                if (isDeviceOnline)
                {
                    #region Initialization
                    PCMToolMessage traceMsg = new PCMToolMessage("ReadSMT: IED status is true", Category.Debug);
                    // Initialize BIO FunctionName List
                    foreach (string funcAddr in BIfuncsList.Keys)
                    {
                        values = new int[Convert.ToInt32(registers)];
                        if (!ColParameters.ContainsKey(funcAddr))
                        {
                            ColParameters.Add(funcAddr, values);
                        }
                    }

                    foreach (string funcAddr in BOfuncsList.Keys)
                    {
                        values = new int[Convert.ToInt32(registers)];
                        if (!ColParameters.ContainsKey(funcAddr))
                        {
                            ColParameters.Add(funcAddr, values);
                        }
                    }

                    foreach (string funcAddr in LEDfuncsList.Keys)
                    {
                        values = new int[Convert.ToInt32(registers)];
                        if (!ColParameters.ContainsKey(funcAddr))
                        {
                            ColParameters.Add(funcAddr, values);
                        }
                    }

                    if (isGlueLogicSupported)
                    {
                        foreach (var logicNodeFuncAddrMappings in allLogicGatesFuncAddrMappings.Values)
                        {
                            foreach (var funcAddr in logicNodeFuncAddrMappings.Keys)
                            {
                                values = new int[Convert.ToInt32(registers)];
                                if (!ColParameters.ContainsKey(funcAddr))
                                {
                                    ColParameters.Add(funcAddr, values);
                                }
                            }
                        }
                    }
                    #endregion

                    #region Read all SMT settings
                    // One call reads every address, writing each result into the array held in
                    // ColParameters, and reports overall success.
                    readStatus = commHelper.ReadParameter(Convert.ToByte(stationAddress), commHours, registers, ref ColParameters);

                    if (readStatus)
                    {
                        // The target POU and the glue logic block type are fetched once and shared
                        // by every mapping pass below.
                        var logicGateCBFuncManager = GetMagicLogicPou(app);
                        var glueLogicFBType = GetOrLogicFunctionBlockType(nso, ied);

                        Dictionary<IConnectableObject, List<IConnectableObject>> targetToSourceBoConnections = new Dictionary<IConnectableObject, List<IConnectableObject>>();
                        Dictionary<IConnectableObject, List<IConnectableObject>> targetToSourceLedConnections = new Dictionary<IConnectableObject, List<IConnectableObject>>();

                        // Entries are classified by position, not by key. With 3 BI, 2 BO and 4
                        // LED addresses, entries 0–2 are BI, 3–4 are BO, 5–8 are LED, and later
                        // gate entries match no branch.
                        foreach (var funcAddrMapping in ColParameters)
                        {
                            if (count < BIfuncsList.Count)
                            {
                                // BI connections are made at once, while BO and LED sources are
                                // only collected per target so targets with several sources can be
                                // merged.
                                CreateBIConnection(app, ied, funcAddrMapping.Key, funcAddrMapping.Value);
                            }
                            else if (count < (BIfuncsList.Count + BOfuncsList.Count))
                            {
                                GetBoConnections(app, ied, funcAddrMapping.Key, funcAddrMapping.Value, targetToSourceBoConnections);
                            }
                            else if (count < (LEDfuncsList.Count + BIfuncsList.Count + BOfuncsList.Count))
                            {
                                GetLedConnections(app, ied, funcAddrMapping.Key, funcAddrMapping.Value, targetToSourceLedConnections);
                            }
                            count++;
                        }

                        // BO targets are resolved before LED targets, and both before gate
                        // connections.
                        MapSourceAndTargetConnections(nso, ied, app, targetToSourceBoConnections, logicGateCBFuncManager, glueLogicFBType);
                        MapSourceAndTargetConnections(nso, ied, app, targetToSourceLedConnections, logicGateCBFuncManager, glueLogicFBType);

                        if (isGlueLogicSupported)
                        {
                            // The gate pass runs after the BO and LED mappings, using every
                            // function block currently in the application, keyed by instance path.
                            var targetToSourceLogicGateMappings = new Dictionary<IConnectableObject, List<IConnectableObject>>();
                            var newFBs = new Dictionary<string, IFunctionBlock>();
                            GetFBsFromApplication(app, ref newFBs);

                            foreach (var funcAddrMapping in ColParameters)
                            {
                                foreach (var gateLogicFuncAddrMappings in allLogicGatesFuncAddrMappings)
                                {
                                    // A value is decoded once for every gate whose address map
                                    // contains its key.
                                    if (gateLogicFuncAddrMappings.Value.ContainsKey(funcAddrMapping.Key))
                                    {
                                        CreateLogicGateConnection(nso, logicGateCBFuncManager, glueLogicFBType, app, ied, funcAddrMapping.Key, funcAddrMapping.Value, gateLogicFuncAddrMappings.Value, gateLogicFuncAddrMappings.Key, newFBs, targetToSourceLogicGateMappings);
                                    }
                                }
                            }

                            // Gate connections go through the same resolution as BO and LED, so a
                            // gate input fed by several sources also gets glue logic.
                            MapSourceAndTargetConnections(nso, ied, app, targetToSourceLogicGateMappings, logicGateCBFuncManager, glueLogicFBType);
                        }
                    }
                    #endregion
                }
                else
                {
                    PCMToolMessage traceMsg = new PCMToolMessage("ReadSMT: IED status is false", Category.Debug);
                }
                #endregion
                // readStatus stays false when the device is offline, so an offline read returns
                // false without changing connections.
                return readStatus;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Despite the parameter name, each key is a target and its list holds the sources. A
        /// target that already has glue logic gets every source wired into it. A target without
        /// glue logic and with more than one source first gets new glue logic of orBlockType in
        /// targetPou. A target with exactly one source is connected directly. A target with an
        /// empty list is left untouched.
        /// </summary>
        private void MapSourceAndTargetConnections(IPCMNavigatorStructureObject nso, IIED ied, IApplication app, Dictionary<IConnectableObject, List<IConnectableObject>> sourceToTargetMappings, IProgramOrganizationalUnit targetPou, IFunctionBlockType orBlockType)
        {
            if (sourceToTargetMappings == null)
            { return; }

            // The first failing target is logged at Error and ends the loop, so later targets in
            // the same dictionary stay unconnected while the caller carries on.
            try
            {
                foreach (var sourceToTargetMapping in sourceToTargetMappings)
                {
                    var targetConnection = sourceToTargetMapping.Key;
                    string targetInternalTypeName = GetInternalTypeName(targetConnection);
                    PCMToolMessage message = new PCMToolMessage(string.Format("SourceToTargetMappings :: tagetConn={0}", targetInternalTypeName), Category.Debug);
                    var gluelogicInputSignals = GetGlueLogicInputSignals(targetConnection);
                    if (gluelogicInputSignals == null)
                    {
                        message = new PCMToolMessage(string.Format("SourceToTargetMappings :: {0} is not connected to glue logic", targetInternalTypeName), Category.Debug);
                        if (sourceToTargetMapping.Value.Count > 1)
                        {
                            message = new PCMToolMessage(string.Format("SourceToTargetMappings :: {0} connected to more than one signal", targetInternalTypeName), Category.Debug);
                            gluelogicInputSignals = CreateAndGetGlueLogicInputSignals(nso, targetPou, targetConnection, orBlockType);
                            message = new PCMToolMessage(string.Format("SourceToTargetMappings :: new gluelogic created and its output connected to {0} ", targetInternalTypeName), Category.Debug);
                        }
                    }
                    if (gluelogicInputSignals != null)
                    {
                        foreach (var actualTarget in sourceToTargetMapping.Value)
                        {
                            string actualsourceInternalTypeName = GetInternalTypeName(actualTarget);
                            message = new PCMToolMessage(string.Format("SourceToTargetMappings :: {0} mapped to Gluelogic inputs ", actualsourceInternalTypeName), Category.Debug);
                            ConnectToGlueLogicInput(gluelogicInputSignals, actualTarget);
                        }
                    }
                    else
                    {
                        message = new PCMToolMessage(string.Format("SourceToTargetMappings :: {0} is not connected to multiple signals. Its one to one", targetInternalTypeName), Category.Debug);
                        if (sourceToTargetMapping.Value.Count == 1)
                        {
                            string actualsourceInternalTypeName = GetInternalTypeName(sourceToTargetMapping.Value[0]);
                            sourceToTargetMapping.Value[0].Connect(targetConnection);
                            message = new PCMToolMessage(string.Format("SourceToTargetMappings :: {0} is directly connected to {1}", targetInternalTypeName, actualsourceInternalTypeName), Category.Debug);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage strExp = new PCMToolMessage("Error in Mapping source and target connection." + ex, Category.Error);
            }

        }

        /// <summary>
        /// A channel yields its own descriptor's internal type name, and anything else is cast to
        /// ISignal. A null input returns an empty string. An object that is neither a channel nor a
        /// signal throws InvalidCastException, which is logged, and an empty string is returned.
        /// </summary>
        private string GetInternalTypeName(IConnectableObject targetBoConnection)
        {
            string signalname = string.Empty;
            try
            {
                IChannel ch = null;
                if (targetBoConnection is IChannel)
                {
                    ch = targetBoConnection as IChannel;
                }

                if (ch == null)
                {
                    ISignal sg = (ISignal)targetBoConnection;
                    if (sg != null)
                    {
                        signalname = sg.GetTypeDescriptor().InternalTypeName;
                    }
                }
                else
                {
                    signalname = ch.GetTypeDescriptor().InternalTypeName;
                }
            }
            catch (System.Exception ex)
            {
                PCMToolMessage msg = new PCMToolMessage("Error in Getting internal type name:" + ex, Category.Debug);
            }
            return signalname;
        }

        /// <summary>
        /// The initial 20 is always overwritten. The result is one more than the POU's block count,
        /// for example 4 blocks give 5, or 1 when FunctionBlocks is null.
        /// </summary>
        private static int GetAvailableOrLogicInstanceNumber(IProgramOrganizationalUnit targetPou)
        {
            int availableInstanceNumber = 20;
            availableInstanceNumber = (targetPou.FunctionBlocks == null) ? (1) : (targetPou.FunctionBlocks.Count() + 1);
            return availableInstanceNumber;
        }

        /// <summary>
        /// These names must equal the Type attribute values in the address file. A new list is
        /// returned on each call, so callers can change it freely.
        /// </summary>
        private static List<string> GetLogicGatesToRead()
        {
            var logicGates = new List<string>() { @"AND1", @"AND2", @"AND3", @"OR1", @"OR2", @"NOT", @"TON", @"TOF" };
            return logicGates;
        }

        /// <summary>
        /// The register value is turned into a bit string whose set bits mark connected gate
        /// inputs. Hardware output channels are always tried. Function outputs are tried only when
        /// the mapped name does not contain "AIBI.CH".
        /// </summary>
        private void CreateLogicGateConnection(IPCMNavigatorStructureObject nso, IProgramOrganizationalUnit targetPou, IFunctionBlockType orBlockType, IApplication app, IIED ied, string startAddr, int[] values, Dictionary<string, string> logicFuncAddrMappings, string gateToRead, Dictionary<string, IFunctionBlock> newFBs, Dictionary<IConnectableObject, List<IConnectableObject>> sourceToTargetLogicGateMappings)
        {
            // This guard ends the call for addresses not belonging to this gate, although
            // ReadSMTParameters already checks the same key.
            if (!logicFuncAddrMappings.ContainsKey(startAddr))
            {
                return;
            }

            string logicGateRWInputConnection = @"AIBI.CH";

            IHardwareModule[] hwModules = ied.Housing.HardwareModules;
            // Convert.ToString with base 2 gives no leading zeros, so 5 becomes "101" and 0
            // becomes "0".
            string binaryVaues = Convert.ToString(values[0], 2);

            //The binary string is padded with leading zeros so that every input of the gate is accounted for.
            int maxLength = GetMaxLengthForGate(gateToRead);
            // Padding to the gate's input count keeps index positions aligned, so 5 with a length
            // of 4 becomes "0101". A string longer than maxLength is not trimmed, and only its
            // first maxLength characters are examined.
            while (binaryVaues.Length < maxLength)
            {
                binaryVaues = "0" + binaryVaues;
            }

            CreateLogicConnectionWithHarwareModules(nso, targetPou, orBlockType, startAddr, logicFuncAddrMappings, gateToRead, hwModules, maxLength, binaryVaues, newFBs, sourceToTargetLogicGateMappings);

            if (!logicFuncAddrMappings[startAddr].Contains(logicGateRWInputConnection))
            {
                CreateLogicConnectionWithFunctions(nso, targetPou, orBlockType, startAddr, logicFuncAddrMappings, gateToRead, newFBs, maxLength, binaryVaues, sourceToTargetLogicGateMappings);
            }
        }

        /// <summary>
        /// Searches every collected function block for output signals whose internal type name
        /// equals the mapped function name, ignoring case. For each set bit it offers that signal
        /// as a source for the matching gate input on every block. Errors are logged and rethrown,
        /// so ReadSMTParameters returns false.
        /// </summary>
        private void CreateLogicConnectionWithFunctions(IPCMNavigatorStructureObject nso, IProgramOrganizationalUnit targetPou, IFunctionBlockType orBlockType, string startAddr, Dictionary<string, string> logicFuncAddrMappings, string gateToRead, Dictionary<string, IFunctionBlock> newFBs, int maxLength, string binaryValues, Dictionary<IConnectableObject, List<IConnectableObject>> sourceToTargetLogicGateMappings)
        {
            try
            {
                IConnectableObject logicAndInputChannel;
                int index;
                string logicGateInputConnection;

                foreach (var fbInstancePath in newFBs.Keys)
                {
                    var outSignals = newFBs[fbInstancePath].GetSignals(Direction.OUTPUT);
                    foreach (var sg in outSignals)
                    {
                        string internalTypeName = sg.GetTypeDescriptor().InternalTypeName;
                        if (string.Compare(logicFuncAddrMappings[startAddr], internalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            logicAndInputChannel = sg as IConnectableObject;
                            // Bits are scanned from the last character to the first, and
                            // GetInternalTypeNameForGate turns each set position into a gate input
                            // name.
                            for (index = maxLength - 1; index >= 0; index--)
                            {
                                if (string.Compare(binaryValues[index].ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    logicGateInputConnection = GetInternalTypeNameForGate(gateToRead, maxLength, index);
                                    foreach (var targetFuncFb in newFBs.Values)
                                    {
                                        // Every block is tried here, not only gate blocks. Blocks
                                        // without an input of that name record nothing.
                                        ConnectTargetSignalsToGlueLogicFunction(nso, targetPou, orBlockType, targetFuncFb, logicGateInputConnection, logicAndInputChannel, sourceToTargetLogicGateMappings);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage strExp = new PCMToolMessage("Error in restoring connection between functions and logic gates." + ex, Category.Error);
                throw;
            }
        }

        /// <summary>
        /// Looks for output channels, despite the variable name, on every hardware module whose
        /// internal type name matches the mapped name, ignoring case. For each set bit it records
        /// the channel as a source for that gate input. Errors are logged and rethrown.
        /// </summary>
        private void CreateLogicConnectionWithHarwareModules(IPCMNavigatorStructureObject nso, IProgramOrganizationalUnit targetPou, IFunctionBlockType orBlockType, string startAddr, Dictionary<string, string> logicFuncAddrMappings, string gateToRead, IHardwareModule[] hwModules, int maxLength, string binaryValues, Dictionary<string, IFunctionBlock> newFBs, Dictionary<IConnectableObject, List<IConnectableObject>> sourceToTargetLogicGateMappings)
        {

            try
            {
                foreach (IHardwareModule hwModule in hwModules)
                {
                    foreach (IChannel inputChannel in hwModule.GetChannels(Direction.OUTPUT))
                    {
                        if (string.Compare(logicFuncAddrMappings[startAddr], inputChannel.GetTypeDescriptor().InternalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            for (int index = maxLength - 1; index >= 0; index--)
                            {
                                if (string.Compare(binaryValues[index].ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    string logicGateInputConnection = GetInternalTypeNameForGate(gateToRead, maxLength, index);

                                    var inputchannel = inputChannel as IConnectableObject;

                                    foreach (var key in newFBs.Keys)
                                    {
                                        // Only blocks whose instance-path key contains the gate
                                        // name, such as "AND1", receive hardware sources.
                                        if (key.Contains(gateToRead))
                                        {
                                            var targetFuncFb = newFBs[key];
                                            ConnectTargetSignalsToGlueLogicFunction(nso, targetPou, orBlockType, targetFuncFb, logicGateInputConnection, inputchannel, sourceToTargetLogicGateMappings);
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
                PCMToolMessage strExp = new PCMToolMessage("Error in restoring connection between functions and logic gates." + ex, Category.Error);
                throw;
            }
        }

        /// <summary>
        /// Nothing is connected here. Each input signal of fb whose internal type name exactly and
        /// case-sensitively equals the requested name gets the source appended to its list. The
        /// list is created on first use, and MapSourceAndTargetConnections later does the wiring.
        /// </summary>
        private static void ConnectTargetSignalsToGlueLogicFunction(IPCMNavigatorStructureObject nso, IProgramOrganizationalUnit targetPou, IFunctionBlockType orBlockType, IFunctionBlock fb, string logicGateInputConnection, IConnectableObject inputchannel, Dictionary<IConnectableObject, List<IConnectableObject>> sourceToTargetLogicGateMappings)
        {
            IConnectableObject logicGateInputConn;
            var inSignals = fb.GetSignals(Direction.INPUT);
            foreach (var sg in inSignals)
            {
                if (sg.GetTypeDescriptor().InternalTypeName.Equals(logicGateInputConnection))
                {
                    logicGateInputConn = sg as IConnectableObject;
                    var msg = new PCMToolMessage("GlueLogic connection for Logic Gate: " + sg.GetTypeDescriptor().InternalTypeName, Category.Debug);
                    // Several set bits or passes can target the same input, so sources accumulate
                    // in one list. That list size later decides between a direct connection and
                    // glue logic.
                    if (sourceToTargetLogicGateMappings.ContainsKey(logicGateInputConn))
                    {
                        sourceToTargetLogicGateMappings[logicGateInputConn].Add(inputchannel);

                    }
                    else
                    {
                        sourceToTargetLogicGateMappings.Add(logicGateInputConn, new List<IConnectableObject> { inputchannel });
                    }
                }
            }
        }

        #endregion
    }
}
