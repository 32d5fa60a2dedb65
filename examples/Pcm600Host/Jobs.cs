// The jobs of the example host: each one a command, each one through the object type's own broker methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;

namespace Pcm600Host
{
    /// <summary>
    /// Each job prints its results to the console. A job casts the object type to the broker
    /// interface it needs, so an object type without that interface makes the job throw
    /// InvalidCastException.
    /// </summary>
    public static class Jobs
    {
        /// <summary>
        /// Returns 0 once the job method has returned and 1 for an unknown name; exceptions from a
        /// job are not caught here.
        /// </summary>
        public static int Run(string job, Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso, string inputFile)
        {
            switch (job)
            {
                case "load": Load(host, objectType, nso); return 0;
                case "wizard": Wizard(host, nso); return 0;
                case "import": Import(host, objectType, nso, inputFile); return 0;
                case "cds": Cds(host, objectType, nso); return 0;
                case "application": Application(host, objectType, nso); return 0;
                case "parameters": Parameters(host, objectType, nso); return 0;
                // The same method serves both jobs: a null file means read only, while a file name
                // adds a write before the read.
                case "parameter-read": ParameterReadWrite(host, objectType, nso, null); return 0;
                case "parameter-write": ParameterReadWrite(host, objectType, nso, inputFile); return 0;
                case "events": Events(objectType, nso); return 0;
                case "records": Records(host, objectType, nso); return 0;
                case "monitor": Monitor(objectType, nso); return 0;
                case "smt": Smt(objectType, nso); return 0;
                case "crw": Crw(host, objectType, nso); return 0;
                case "scl": Scl(host, objectType, nso); return 0;
                case "timesync": TimeSync(objectType, nso); return 0;
                case "documents": Documents(objectType, nso); return 0;
                case "hooks": Hooks(host, objectType, nso); return 0;
            }
            Console.WriteLine("unknown job: " + job);
            return 1;
        }

        /// <summary>the loaded object types, their identity, icon, tools, parents, property grid and product descriptor.</summary>
        public static void Load(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // Walks every object type loaded by the host, not only the one passed in.
            foreach (IPCMObjectType ot in host.ObjectTypes)
            {
                Console.WriteLine("object type " + ot.Name + ": caption '" + ot.Caption + "', description '" + ot.Description + "', group " + ot.Group + ", type " + ot.Type);
                Console.WriteLine("  location " + ot.Location + ", visible " + ot.Visible + ", icon " + ot.Icon.Width + "x" + ot.Icon.Height);
                Console.WriteLine("  object tools: " + string.Join(", ", ot.ObjectTools));
                Console.WriteLine("  parents by name (Communication): " + Join(ot.GetAcceptedParentsByName(DataStructureType.Communication)));
                Console.WriteLine("  parents by type (Plant): " + Join(ot.GetAcceptedParentsByType(DataStructureType.Plant)));
                // Only object types that implement the v4 interface can report the generic tools
                // they don't support.
                if (ot is IPCMObjectType_v4)
                    Console.WriteLine("  non-supported generic tools: " + Join(((IPCMObjectType_v4)ot).GetNonSupportedGenericObjectTools(nso)));
            }
            Console.WriteLine("property grid of " + nso.Caption + ":");
            // The property grid object is read through TypeDescriptor, so exactly the browsable
            // properties, with their category, are listed.
            object grid = ((IPCMObjectType_v2)objectType).GetProperties(nso);
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(grid))
                if (pd.IsBrowsable)
                    Console.WriteLine("  [" + pd.Category + "] " + pd.Name + " = " + pd.GetValue(grid));
            IPropertyDescriptor descriptor = ((IPropertyDescriptorBroker)objectType).GetDescriptor();
            Console.WriteLine("product descriptor: " + descriptor.IedTypeName + ", order code " + descriptor.DefaultOrderCode + ", revision " + descriptor.GetDefaultRevision() + ", version " + descriptor.CurrentVersion + ", product types " + string.Join(", ", descriptor.ProductTypes));
        }

        /// <summary>the structure hook on IED creation has opened the host's wizard dialog; the user drives it.</summary>
        public static void Wizard(Host host, PCMNavigatorStructureObject nso)
        {
            // Looks the IED up by its GUID in the active structure; a null result means it is no
            // longer there.
            IPCMNavigatorStructureObject still = host.Kernel.Navigator.ActiveStructure.GetObject(nso.GuidValue);
            Console.WriteLine("wizard closed; IED " + (still != null ? "kept" : "deleted (the wizard was not finished)"));
            PrintProperties(nso);
            // GetRootIEDObject gives null when the IED has no configuration in the CDS, and then
            // nothing is listed.
            IIED ied = ((ConfigurationDataServer)host.Kernel.GetServiceTool("ConfigurationDataServer")).GetRootIEDObject(nso);
            if (ied != null)
                foreach (IApplication application in ied.Applications)
                    foreach (IFunctionBlock fb in ied.GetFunctions(application))
                        Console.WriteLine("  configuration: " + application.Name + " " + fb.Name + " (" + fb.GetTypeDescriptor().Name + ")");
        }

        /// <summary>import of a configuration file into the IED, as it stands in the system structure below the
        /// serial subnetwork of its protocol (where the SCL import tool of PCM600 works on it).</summary>
        public static void Import(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso, string file)
        {
            PCMNavigatorStructure system = (PCMNavigatorStructure)host.Kernel.Navigator.GetStructure(DataStructureType.System);
            // Builds a system-structure path for the import: a project object on the Dso of the
            // IED's parent with the parent's caption, then the subnetwork below it, then an IED
            // object on the same Dso as nso below that.
            PCMNavigatorStructureObject project = system.Add(host.Kernel, null, ((PCMNavigatorStructureObject)nso.GetParent()).Dso, nso.GetParent().Caption, null);
            PCMNavigatorStructureObject subnetwork = project.AddChild(DataStructureObjectType.ModbusSerialSubnetwork, "Modbus Serial Subnetwork 4.0", null);
            // The property spec is created on the subnetwork's Dso before the value is set on it.
            subnetwork.Dso.CreatePropertySpec(new PropertySpec("ProtocolName", typeof(string)));
            subnetwork.Dso.SetPropertyValue("ProtocolName", "Modbus");
            // The import works on this new system-structure object, not on nso; PrintProperties
            // then shows the properties of that object.
            PCMNavigatorStructureObject ied = system.Add(host.Kernel, subnetwork, nso.Dso, nso.Caption, objectType);
            ((IPCMConfigurationWizardBroker)objectType).ImportConfigurationFromWizard(ied, file);
            Console.WriteLine("imported " + file);
            PrintProperties(ied);
        }

        /// <summary>the CDS type data of the IED: IED type, function block, hardware module, housing types and enums.</summary>
        public static IPCMCDSTypeData Cds(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            IPCMCDSTypeData typeData = ((IPCMCDSTypeDataBroker)objectType).GetCDSTypeData(nso);
            // InitializeTypeData is called before the descriptors and type tables below are read.
            Console.WriteLine("type data initialized: " + typeData.InitializeTypeData(nso));
            if (typeData.IEDTypeDescriptor != null)
                Console.WriteLine("IED type: " + typeData.IEDTypeDescriptor.Name);
            PrintTypes("function block types", typeData.FunctionBlockTypes);
            PrintTypes("hardware module types", typeData.HardwareModuleTypes);
            PrintTypes("housing types", typeData.HousingTypes);
            PrintEnums("function type enums", typeData.FunctionTypeEnums);
            PrintEnums("hardware module type enums", typeData.HwModuleTypeEnums);
            PrintEnums("housing type enums", typeData.HousingTypeEnums);
            return typeData;
        }

        /// <summary>the application read from the relay into the CDS, then written back.</summary>
        public static IApplication Application(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // Shared by Parameters and Scl, which both start by calling this method and treat a
            // null return as "no configuration".
            ConfigurationDataServer cds = (ConfigurationDataServer)host.Kernel.GetServiceTool("ConfigurationDataServer");
            IIED ied = cds.GetRootIEDObject(nso);
            if (ied == null)
            {
                Console.WriteLine("the IED has no configuration in the CDS (the wizard did not generate it)");
                return null;
            }
            // Uses the first application of the IED, or creates one named "Application" when the
            // IED has none.
            IApplication application = ied.Applications.Length > 0 ? ied.Applications[0] : ied.CreateApplication("Application");
            IPCMConfigurationDispatcher dispatcher = ((IPCMCDSDispatcherBroker)objectType).GetPCMConfigurationDispatcher(nso);
            if (ied.Housing != null)
                foreach (IHardwareModule module in ied.Housing.HardwareModules)
                    Console.WriteLine("  module " + module.Name + " (" + module.GetTypeDescriptor().Name + ")");
            // Reads the application from the relay, lists its function blocks with their
            // connections, and then writes the same application back.
            Console.WriteLine("read application from IED: " + dispatcher.ReadApplicationFromIED(nso, application, ied));
            foreach (IFunctionBlock fb in ied.GetFunctions(application))
            {
                List<string> connected = new List<string>();
                // Each connection of an output signal is shown as "signal->target"; a block with
                // no connected outputs prints only its name and type.
                foreach (ISignal signal in fb.GetSignals(Direction.Output))
                    foreach (IConnectableObject target in signal.GetTargetObjects())
                        connected.Add(signal.Name + "->" + target.Name);
                Console.WriteLine("  function block " + fb.Name + " (" + fb.GetTypeDescriptor().Name + ") " + string.Join(" ", connected.ToArray()));
            }
            Console.WriteLine("write application to IED: " + dispatcher.WriteApplicationToIED(nso, application, ied));
            return application;
        }

        /// <summary>parameter type data of each function and the parameter menu of the IED (PST).</summary>
        public static List<IParameterTypeData> Parameters(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // Calling Application first means this job also reads the application from the relay
            // and writes it back.
            IApplication application = Application(host, objectType, nso);
            ConfigurationDataServer cds = (ConfigurationDataServer)host.Kernel.GetServiceTool("ConfigurationDataServer");
            List<IParameterTypeData> all = new List<IParameterTypeData>();
            // Without a configuration, the empty list is returned, and ParameterReadWrite then
            // reads no parameters.
            if (application == null) return all;
            IPCMParameterTypeDataBroker broker = (IPCMParameterTypeDataBroker)objectType;
            foreach (IFunctionBlock fb in cds.GetRootIEDObject(nso).GetFunctions(application))
            {
                // The broker is queried with a function object built for the block, not with the
                // block itself.
                PCMNavigatorStructureObject function = host.CreateFunction(nso, fb);
                IParameterTypeData[] parameters = broker.GetParameters(function);
                Console.WriteLine("function " + function.Caption + ": " + (parameters == null ? 0 : parameters.Length) + " parameters");
                // A null parameter array counts as 0, and the function's menu is then skipped as
                // well.
                if (parameters == null) continue;
                foreach (IParameterTypeData p in parameters)
                {
                    Console.WriteLine("  " + p.NativeName + " '" + p.Caption + "' " + p.Type + " default " + p.DefaultValue + " [" + p.MinimumValue + ".." + p.MaximumValue + "] " + p.Unit);
                    all.Add(p);
                }
                // PST shows the parameter menu of each function
                PrintMenu(broker.GetMenu(function), "  ");
            }
            return all;
        }

        /// <summary>parameters read from the relay (and, with --file name=value lines, written first), setting groups.</summary>
        public static void ParameterReadWrite(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso, string writeFile)
        {
            // The names collected by Parameters make up the read job further down.
            List<IParameterTypeData> typeData = Parameters(host, objectType, nso);
            IPCMParameterDispatcher_v13 dispatcher = (IPCMParameterDispatcher_v13)((IPCMParameterDispatcherBrokerWithIedNso)objectType).GetParameterDispatcher(nso);
            // The job-ready handler sets this flag. Because the lambda captures it, the local
            // lives in a closure object, and WaitFor's ref parameter sees the handler's change.
            bool ready = false;
            dispatcher.ParameterJobReadyEvent += delegate(ParameterJobStatus status, PCMParameterDescription[] description)
            {
                Console.WriteLine("job ready: " + status);
                if (description != null)
                    foreach (PCMParameterDescription d in description)
                        Console.WriteLine("  " + d.Name + " = " + d.Value + " (" + d.Status + ")");
                ready = true;
            };
            // PST follows the job's progress
            dispatcher.ParameterJobStatusEvent += delegate(ParameterJobStatus status, PCMParameterDescription[] description, int index, int count)
            {
                // The index is shown 1-based: index 0 of 5 prints "1/5".
                Console.WriteLine("  progress " + (index + 1) + "/" + count + ": " + status);
            };
            // The session is opened before setting groups are queried or jobs started, and
            // EndSession closes it at the end.
            dispatcher.BeginSession(nso);
            Console.WriteLine("setting groups in use: " + dispatcher.SettingGroupsInUse());
            foreach (IPCMNavigatorStructureObject function in nso.GetAllNodesOnObject())
                Console.WriteLine("  " + function.Caption + " has setting groups: " + dispatcher.HasSettingGroups(function));
            if (writeFile != null)
            {
                List<PCMParameterDescription> writes = new List<PCMParameterDescription>();
                // Each line is split at its first '=' and both sides are trimmed; lines without
                // '=' are skipped. "Operation = on" becomes name "Operation", value "on", and
                // "A=b=c" gives value "b=c".
                foreach (string line in File.ReadAllLines(writeFile))
                    if (line.Contains("="))
                        writes.Add(new PCMParameterDescription(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim(), ParameterJobStatus.Ready));
                // The flag is cleared before each job, so a completion from an earlier job cannot
                // end this wait.
                ready = false;
                dispatcher.StartParameterWriteJob(writes.ToArray(), ParameterJobControl.Default);
                // Returns after the job reports ready or after 60 seconds, whichever comes first;
                // the read job follows in either case.
                WaitFor(ref ready);
            }
            List<PCMParameterDescription> reads = new List<PCMParameterDescription>();
            foreach (IParameterTypeData p in typeData)
                reads.Add(new PCMParameterDescription(p.NativeName));
            ready = false;
            dispatcher.StartParameterReadJob(reads.ToArray(), ParameterJobControl.Default);
            WaitFor(ref ready);
            Console.WriteLine("active setting group: " + dispatcher.GetActiveSettingGroup(nso));
            dispatcher.EndSession();
        }

        /// <summary>the event list of the relay, and the EVT capability.</summary>
        public static void Events(IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            IPCMEVTGUISettings settings = ((IPCMEVTCapabilityBroker)objectType).GetPCMEVTCapability().GetEVTGUISettings();
            Console.WriteLine("EVT settings: cancel " + settings.EnableCancelButton + ", delete all " + settings.EnableDeleteAllBeforeLastRead + ", cyclic " + settings.SetCyclicEventReadingInterval);
            IPCMEventListDispatcher dispatcher = ((IPCMEventListDispatcherBroker)objectType).GetEventListDispatcher(nso);
            int capabilities;
            // The dispatcher reports its capabilities through the out parameter, which is printed
            // as a number.
            Console.WriteLine("init: " + dispatcher.InitEventListHandling(nso, out capabilities) + ", capabilities " + capabilities);
            PCMEventListEntry[] events;
            bool more;
            // The "more" flag from the dispatcher is printed but not acted on; only this one batch
            // of events is read.
            Console.WriteLine("read: " + dispatcher.GetAllEventsFromIED(nso, out events, out more) + ", more " + more);
            if (events != null)
                foreach (PCMEventListEntry e in events)
                    Console.WriteLine("  " + e.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + e.EventType + " " + e.SignalName + " = " + e.SignalValue + " " + e.SignalDescription);
            dispatcher.StopEventListHandling(nso);
        }

        /// <summary>the disturbance records of the relay, uploaded as COMTRADE files.</summary>
        public static void Records(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // Only dispatchers that implement the v2 interface get InitializeDRConn before they
            // are used.
            IPCMDRDispatcher dispatcher = ((IPCMDRDispatcherBroker_V2)objectType).GetDRDispatcher(nso);
            if (dispatcher is IPCMDRDispatcher_v2) ((IPCMDRDispatcher_v2)dispatcher).InitializeDRConn(nso);
            bool more = false;
            // The "more" flag is passed by reference and not read afterwards.
            Console.WriteLine("recordings: " + dispatcher.GetNumberOfRecordings(nso, ref more));
            DataTable table = dispatcher.GetAvailableRecordingsData(nso);
            if (table != null)
                foreach (DataRow row in table.Rows)
                    Console.WriteLine("  " + string.Join(" | ", Array.ConvertAll(row.ItemArray, delegate(object o) { return Convert.ToString(o); })));
            // The folder is PCMDataLocation\DR\<IED GUID>. CreateDirectory does nothing when it
            // already exists, so the listing below also shows files from earlier uploads.
            string folder = Path.Combine(Path.Combine(host.Kernel.PCMDataLocation, "DR"), nso.GuidValue.ToString());
            Directory.CreateDirectory(folder);
            dispatcher.UploadIEDRecordings(nso, folder);
            foreach (string file in Directory.GetFiles(folder))
                Console.WriteLine("  uploaded " + file + " (" + new FileInfo(file).Length + " bytes)");
        }

        /// <summary>signal monitoring and forcing through the object type's dispatcher.</summary>
        public static void Monitor(IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            IPCMSignalMonitoringDispatcher_v15 dispatcher = (IPCMSignalMonitoringDispatcher_v15)((IPCMSignalMonitoringDispatcherBroker)objectType).GetSignalMonitoringDispatcher();
            Console.WriteLine("init: " + dispatcher.InitSignalMonitoringHandling(nso));
            Page[] pages = null;
            ValueMode mode = ValueMode.basic;
            int capability = 0;
            bool online = false;
            // pages stays null if the dispatcher fills none; the loop below treats that as an
            // empty array.
            Console.WriteLine("pages: " + dispatcher.GetPagesAndDefaultConfiguration(nso, ref pages, ref mode, ref capability, ref online) + ", online " + online + ", mode " + mode);
            Signal forceable = null;
            Module[] forceableModules = null;
            foreach (Page page in pages ?? new Page[0])
                foreach (Module module in page.Modules)
                    foreach (Channel channel in module.Channels)
                        foreach (Signal signal in channel.Signals)
                        {
                            Console.WriteLine("  " + page.Name + " / " + channel.Name + " / " + signal.Name + " = " + signal.Value + " " + signal.Unit + (signal.IsForcingPossible ? " (forceable)" : ""));
                            // Keeps only the first forceable signal, together with all modules of
                            // its page, for the forcing test below.
                            if (forceable == null && signal.IsForcingPossible) { forceable = signal; forceableModules = page.Modules; }
                        }
            if (forceable != null)
            {
                // the user forces the output to its other state; the next poll shows it
                bool polled = false;
                // This handler sets the flag that WaitFor polls once monitored values arrive.
                dispatcher.OnNewValuesAvailable += delegate(UpdatedValuesEventArgs e)
                {
                    foreach (Module module in e.Modules)
                        foreach (Channel channel in module.Channels)
                            foreach (Signal signal in channel.Signals)
                                Console.WriteLine("  polled " + signal.Name + " = " + signal.Value + (signal.IsForced ? " (forced)" : ""));
                    polled = true;
                };
                Console.WriteLine("begin forcing: " + dispatcher.BeginForcingTransaction(nso));
                // A current value of 0 selects predefined state 1, and any other value selects
                // state 0. For example, a value of "0" becomes 0.0, which picks
                // SignalPredefinedStates[1].
                forceable.CurrentSignalState = forceable.SignalPredefinedStates[Convert.ToDouble(forceable.Value) == 0 ? 1 : 0];
                // The force call takes the array by reference.
                Signal[] forced = new Signal[] { forceable };
                Console.WriteLine("force " + forceable.Name + " " + forceable.CurrentSignalState.Description + ": " + dispatcher.ForceMultipleSignalValue(ref forced));
                // Registers the page's modules for monitoring; WaitFor then returns on the first
                // callback or after 60 seconds.
                dispatcher.SetValuesToBeMonitored(forceableModules);
                WaitFor(ref polled);
                Console.WriteLine("end forcing: " + dispatcher.EndForcingTransaction(nso));
            }
            dispatcher.StopSignalMonitoringHandling(nso);
        }

        /// <summary>signal matrix grid settings and GDE settings of the IED.</summary>
        public static void Smt(IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            IPCMSMTCapability capability = ((IPCMSMTCapabilityBroker)objectType).PCMCapability();
            foreach (IPCMSMTGridSettings grid in capability.GetSMTGridSettings(nso))
                Console.WriteLine("grid " + grid.GridOrder + " " + grid.GridName + ": " + grid.GridType + ", source " + grid.SourceQuantity + ", target " + grid.TargetQuantity + ", binary " + grid.BinaryGrid);
            if (capability is IPCMGDECapability)
            {
                IPCMGDEGUISettings gde = ((IPCMGDECapability)capability).GetGDEGUISettings(nso);
                Console.WriteLine("GDE: line width " + gde.DefaultLineWidth + ", symbols " + gde.DefaultSymbolStandard + ", pages " + gde.MaxDisplayPageSupported);
            }
        }

        /// <summary>common read and common write transactions, on the IED with the function objects of its configuration
        /// (the write checks their parameters).</summary>
        public static void Crw(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // Builds a function object for each function block, so the transactions can see them.
            // The returned objects are not kept.
            IIED ied = ((ConfigurationDataServer)host.Kernel.GetServiceTool("ConfigurationDataServer")).GetRootIEDObject(nso);
            if (ied != null)
                foreach (IApplication application in ied.Applications)
                    foreach (IFunctionBlock fb in ied.GetFunctions(application))
                        host.CreateFunction(nso, fb);
            ITransactionDispatcher dispatcher = ((IPCMTransactionDispatcherBroker)objectType).GetTransactionDispatcher(nso);
            // Runs the read transaction and then the write transaction.
            foreach (bool write in new bool[] { false, true })
            {
                try
                {
                    ConfigurationDataType[] types = write ? dispatcher.BeginWriteTransaction(nso) : dispatcher.BeginReadTransaction(nso);
                    Console.WriteLine((write ? "common write" : "common read") + ": " + Join(types));
                    // JobReady comes before Commit in both transactions.
                    dispatcher.JobReady(nso);
                    Console.WriteLine("  commit: " + dispatcher.Commit(nso));
                }
                catch (CommonReadWriteException ex)
                {
                    Console.WriteLine((write ? "common write" : "common read") + " stopped: " + ex.Message);
                    dispatcher.CancelTransaction(nso);
                }
            }
        }

        /// <summary>SCL type data for the IEC 61850 tools, and the SCL dispatcher.</summary>
        public static void Scl(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            ISCLTypeData typeData = ((ISCLTypeDataBroker)objectType).GetSCLTypeData(nso);
            FileInfo services = typeData.GetIEDServicesSCL(nso);
            // Three cases are printed: no file, a file that exists with its size, or a file that
            // is named but missing.
            Console.WriteLine("services: " + (services == null ? "(none)" : services.FullName + (services.Exists ? " (" + services.Length + " bytes)" : " (missing)")));
            ISCLDispatcher sclDispatcher = ((ISCLDispatcherBroker)objectType).GetDispatcher();
            Console.WriteLine("SCL dispatcher: " + (sclDispatcher == null ? "(none)" : sclDispatcher.GetType().FullName));
            IApplication application = Application(host, objectType, nso);
            if (application == null) return;
            ConfigurationDataServer cds = (ConfigurationDataServer)host.Kernel.GetServiceTool("ConfigurationDataServer");
            List<string> lnTypes = new List<string>();
            foreach (IFunctionBlock fb in cds.GetRootIEDObject(nso).GetFunctions(application))
            {
                // the IEC 61850 tools: the logical nodes of each function block with their data sets
                foreach (IAccessPointDefinition accessPoint in typeData.GetDataSetLNDefinitions(nso, fb) ?? new List<IAccessPointDefinition>())
                    if (accessPoint is IAccessPointServerDefinition)
                        foreach (ILDeviceDefinition lDevice in ((IAccessPointServerDefinition)accessPoint).LDevices)
                            foreach (ILNDefinition ln in lDevice.LogicalNodes)
                            {
                                List<string> dataSets = new List<string>();
                                foreach (IDataSetDefinition dataSet in ln.DataSets)
                                    dataSets.Add(dataSet.Name + "(" + dataSet.Entries.Count + ")");
                                Console.WriteLine("  " + fb.Name + ": " + accessPoint.Name + "/" + lDevice.Inst + " LN " + ln.TypeID + " " + ln.Instance + (dataSets.Count > 0 ? ", data sets " + string.Join(" ", dataSets.ToArray()) : ""));
                                // Collects each LN type ID once, so that its SCL file is fetched
                                // only once in the loop at the end.
                                if (!lnTypes.Contains(ln.TypeID)) lnTypes.Add(ln.TypeID);
                            }
                // an ExtRef of the IED's SCL names an input by its internal address; the IEC 61850 tools resolve it
                if (typeData is ISCLTypeData_v4)
                    foreach (ISignal signal in fb.GetSignals(Direction.SIGNAL_INPUT))
                    {
                        // The address is made of fixed comma-separated parts, with the signal's
                        // internal type name in fourth place.
                        string intAddr = "LD0,GoCB1,0001," + signal.GetTypeDescriptor().InternalTypeName + ",stVal,0,OR,Dynamic";
                        // Only type data implementing the v4 interface can resolve an internal
                        // address.
                        IConnectableObject input = ((ISCLTypeData_v4)typeData).GetConnectableObject(nso, intAddr, application);
                        Console.WriteLine("    internal address " + intAddr + " -> " + (input == null ? "(none)" : fb.Name + " " + input.Name));
                    }
            }
            foreach (string lnType in lnTypes)
            {
                FileInfo type = typeData.GetLNTypeSCL(nso, lnType);
                Console.WriteLine("LN type " + lnType + ": " + (type == null ? "(none)" : type.Name + " (" + type.Length + " bytes)"));
            }
        }

        /// <summary>the time synchronisation verb writes the relay's clock registers and reads them back.</summary>
        public static void TimeSync(IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // Every verb the object type offers for the IED is listed and clicked, not only the
            // time synchronisation one.
            foreach (PCMVerb verb in objectType.GetVerbs(nso))
            {
                Console.WriteLine("verb: " + verb.Text);
                verb.PerformClick(nso);
            }
            Host.PumpUntilClosed(5000);
        }

        /// <summary>document verbs, template folders, localized strings and supported cultures.</summary>
        public static void Documents(IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            // A document whose path does not exist on disk is still listed, marked "(missing)".
            foreach (PCMDocumentVerb verb in ((IPCMDocumentViewer)objectType).GetDocumentVerbs(nso))
                Console.WriteLine("document: " + verb.Caption + " -> " + verb.DocumentPath + (File.Exists(verb.DocumentPath) ? "" : " (missing)"));
            foreach (string folder in ((IPCMTemplateBroker)objectType).GetTemplateFolders(objectType))
                Console.WriteLine("template folder: " + folder);
            IPCMLocalization_v3 localization = (IPCMLocalization_v3)objectType;
            foreach (PCMCultureInfo culture in localization.GetSupportedCultures())
                Console.WriteLine("supported culture: " + culture.Culture.Name + " " + culture.Terminology);
            // Supported cultures are listed twice: first for the object type in general, then for
            // this IED.
            foreach (PCMCultureInfo culture in localization.GetSupportedCultures(nso))
                Console.WriteLine("supported culture of " + nso.Caption + ": " + culture.Culture.Name + " " + culture.Terminology);
            CultureInfo en = CultureInfo.GetCultureInfo("en-US");
            foreach (string name in new string[] { "PHLPTOC", "TRP_Name", "Setting Group" })
            {
                // Each name is looked up in en-US with IEC terminology, once in general and once
                // for this IED.
                Console.WriteLine("string " + name + " -> '" + localization.GetString(name, en, Terminology.IEC) + "' / IED: '" + localization.GetString(name, en, Terminology.IEC, nso) + "'");
            }
        }

        /// <summary>project and structure hooks, the CDS resync of ACT, and the connection status of the IED.</summary>
        public static void Hooks(Host host, IPCMObjectType objectType, PCMNavigatorStructureObject nso)
        {
            IPCMStructureHooks hooks = (IPCMStructureHooks)objectType;
            // Calls the rename hook with the current caption plus "_renamed" as the new one; this
            // method itself does not change nso.Caption.
            hooks.ObjectCaptionChange(nso, nso.Caption, nso.Caption + "_renamed");
            // The arguments are an empty first string, the property name, and the old and new
            // values.
            hooks.PropertyChange("", "Station_Address", "1", "2", nso);
            Console.WriteLine("structure hooks called; project explorer: delete allowed " + ((IPCMProjectExplorerControl)objectType).IsDeleteAllowed(nso) + ", copy allowed " + ((IPCMProjectExplorerControl)objectType).IsCopyAllowed(nso));
            ((ConfigurationDataServer)host.Kernel.GetServiceTool("ConfigurationDataServer")).ResyncControls(new HostTool("ACT"), nso.GuidValue);
            Console.WriteLine("ACT resync of " + nso.Caption + " sent");
            IPCMIEDConnectionStatus status = (IPCMIEDConnectionStatus)objectType;
            // The boolean status is printed as "online" or "offline".
            Console.WriteLine("connection status: " + (status.GetConnectionStatus(nso) ? "online" : "offline") + ", health " + status.GetIEDHealth(nso));
            foreach (PCMProtocolDefinition_v2 protocol in ((IPCMCommunicationMode_v2)objectType).SupportedProtocols)
                Console.WriteLine("supported protocol: " + protocol.Name + " " + protocol.Version);
            // The project is closed last, after all of the hook and status calls.
            host.CloseProject();
            Console.WriteLine("project closed");
        }

        /// <summary>
        /// Prints each property in the Dso's property table with its current value.
        /// </summary>
        public static void PrintProperties(IPCMNavigatorStructureObject nso)
        {
            foreach (PropertySpec spec in nso.Dso.GetPropertyTable().Properties)
                Console.WriteLine("  " + spec.Name + " = " + nso.Dso.GetPropertyValue(spec.Name));
        }

        /// <summary>
        /// Polls the flag every 50 ms and calls Application.DoEvents each time, so handlers that
        /// need this thread's message loop can run. It gives up after 60 seconds without telling
        /// the caller.
        /// </summary>
        private static void WaitFor(ref bool ready)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!ready && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Lists a Hashtable's values, using the descriptor name where the value is an
        /// ICDSTypeDescriptor and Convert.ToString otherwise, sorted by name. A null table prints a
        /// count of 0.
        /// </summary>
        private static void PrintTypes(string title, Hashtable types)
        {
            List<string> names = new List<string>();
            if (types != null)
                foreach (object type in types.Values)
                    names.Add(type is ICDSTypeDescriptor ? ((ICDSTypeDescriptor)type).Name : Convert.ToString(type));
            names.Sort();
            Console.WriteLine(title + " (" + names.Count + "): " + string.Join(", ", names.ToArray()));
        }

        /// <summary>
        /// Lists the value of each enum element in the order the list gives them; a null list
        /// prints an empty line after the title.
        /// </summary>
        private static void PrintEnums(string title, ITypeEnumList list)
        {
            List<string> values = new List<string>();
            if (list != null)
                foreach (EnumElement e in list.Enums)
                    values.Add(e.Value);
            Console.WriteLine(title + ": " + string.Join(", ", values.ToArray()));
        }

        /// <summary>
        /// Prints the menu tree depth first, indenting two more spaces for each level. A linked
        /// parameter is added after "-&gt;" only when one is set.
        /// </summary>
        private static void PrintMenu(IParameterMenu menu, string indent)
        {
            if (menu == null) return;
            Console.WriteLine(indent + "menu " + menu.Name + " '" + menu.Caption + "'" + (string.IsNullOrEmpty(menu.LinkedParameter) ? "" : " -> " + menu.LinkedParameter));
            if (menu.Menus != null)
                foreach (IParameterMenu child in menu.Menus)
                    PrintMenu(child, indent + "  ");
        }

        /// <summary>
        /// A null array gives "(none)", while an empty array gives an empty string, so the two
        /// cases print differently.
        /// </summary>
        private static string Join(Array items)
        {
            if (items == null) return "(none)";
            List<string> texts = new List<string>();
            foreach (object item in items) texts.Add(Convert.ToString(item));
            return string.Join(", ", texts.ToArray());
        }
    }

    /// <summary>A host tool as the CDS names its originator (e.g. ACT).</summary>
    public class HostTool : IPCMTool
    {
        /// <summary>
        /// Returned unchanged by Name. The Hooks job creates it with "ACT" for the CDS resync.
        /// </summary>
        private readonly string name;

        public HostTool(string name) { this.name = name; }

        public string Name { get { return name; } }
    }
}
