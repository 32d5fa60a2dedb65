using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.COUGAR.SignalMonitoringDispatcher;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>014: signal monitoring of the relay stand-in (ad.xml *_Monitoring functions, Signals/*/REM601SignalMonitoring.xml,
    /// relay.map): pages, polled values, forcing, offline, IEC 60870-5-103.</summary>
    [Collection("Relay")]
    public class SignalMonitoringTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so these hold only the dispatcher started by
        /// the current test.
        /// </summary>
        private IPCMSignalMonitoringDispatcher_v15 started;
        private PCMNavigatorStructureObject startedIed;

        /// <summary>After each test, pass or fail, the monitoring tool closes: StopSignalMonitoringHandling stops the poll
        /// timer, which would otherwise go on polling through 006's static port in the tests that follow.</summary>
        public void Dispose()
        {
            // started stays null if the test failed before the dispatcher was initialized, and
            // then nothing is stopped.
            if (started != null) started.StopSignalMonitoringHandling(startedIed);
        }

        /// <summary>A configured REM601 (CDS: housing with its modules, PHLPTOC1 in the application) on the relay's line,
        /// and the dispatcher as the object type hands it out, initialized by the monitoring tool.</summary>
        private IPCMSignalMonitoringDispatcher_v15 Monitoring(RelayFixture relay, out PCMNavigatorStructureObject ied)
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            PCMKernel kernel = project.Kernel;
            kernel.ProjectDataServer = new DRAVEVIO.PCM.Data.ProjectDataServer();
            kernel.RegisterToolDescriptor("UMS", new PCMUserManagement());
            ConfigurationDataServer cds = new ConfigurationDataServer();
            kernel.RegisterServiceTool("ConfigurationDataServer", cds);
            // The IED in a bay (a function instance): 003 names its cache of the AD file's data types after it
            ied = ((PCMNavigatorStructureObject)project.Ied.GetParent()).AddChild(DataStructureObjectType.FunctionInstance, "Bay1", null)
                .AddChild(DataStructureObjectType.IED, "REM601", project.Ied.PCMObjectType);
            // These identifying properties are copied so the new IED resolves to the same package
            // and order code as the project's IED.
            foreach (string property in new string[] { "IEDType", "ConPackRevision", "Location", "OrderCode" })
                RelayFixture.Set(ied.Dso, property, project.Ied.Dso.GetPropertyValue(property));
            relay.Configure(ied);

            DRAVEVIO.PCM.COUGAR.CDSDispatcher.CDSTypeDataDispatcher_v3 typeData = new DRAVEVIO.PCM.COUGAR.CDSDispatcher.CDSTypeDataDispatcher_v3();
            // Type data must be initialized before CreateIED, which takes it.
            Assert.True(typeData.InitializeTypeData(ied));
            CDSIED cdsIed = cds.CreateIED(ied, typeData);
            IHousingType housingType = (IHousingType)typeData.HousingTypes["REM601"];
            IHousing housing = cdsIed.CreateHousing(housingType);
            // Every module type of the housing gets a module, so each binary module can get its
            // page.
            foreach (IHardwareModuleType moduleType in housingType.ModuleTypes) housing.CreateHardwareModule(moduleType);
            // Only PHLPTOC1 is instantiated, so the overcurrent page is the only function page. If
            // no type matches, that page is missing.
            foreach (IFunctionBlockType fbType in typeData.FunctionBlockTypes.Values)
                if (fbType.InternalTypeName == "LD0.PHLPTOC1")
                    cdsIed.CreateApplication("Application").CreateTask("Task").CreatePOU("POU").CreateFunctionBlock(fbType);

            IPCMSignalMonitoringDispatcher_v15 dispatcher = new SignalMonitoringDispatcher();
            Assert.True(dispatcher.InitSignalMonitoringHandling(ied));
            // Recorded only after a successful init, so Dispose stops only a started dispatcher.
            started = dispatcher;
            startedIed = ied;
            return dispatcher;
        }

        /// <summary>The monitoring tool's first call: the pages with the values read once.</summary>
        private static Page[] Pages(IPCMSignalMonitoringDispatcher_v15 mon, PCMNavigatorStructureObject ied)
        {
            // The ref arguments start from values unlike the expected ones (basic, offline), so
            // the asserts show that the dispatcher set them.
            Page[] pages = null;
            ValueMode mode = ValueMode.basic;
            int capability = 0;
            bool online = false;
            Assert.True(mon.GetPagesAndDefaultConfiguration(ied, ref pages, ref mode, ref capability, ref online));
            Assert.Equal(new object[] { true, ValueMode.primary }, new object[] { online, mode });
            return pages;
        }

        private static Signal Find(Page[] pages, string name)
        {
            foreach (Page p in pages)
                foreach (Module m in p.Modules)
                    foreach (Channel c in m.Channels)
                        foreach (Signal s in c.Signals)
                            if (s.Name == name) return s;
            // Throwing here names the missing signal, instead of failing later on a null.
            throw new KeyNotFoundException(name);
        }

        private static object[] Values(Page[] pages, params string[] names)
        {
            // Names are searched across all pages in order, so a duplicate name resolves to its
            // first occurrence.
            return Array.ConvertAll(names, n => Find(pages, n).Value);
        }

        [Fact]
        public void PagesAreBuiltFromTheDescriptionWithTheRelaysScaledValues()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                PCMNavigatorStructureObject ied;
                IPCMSignalMonitoringDispatcher_v15 mon = Monitoring(relay, out ied);
                Page[] pages = Pages(mon, ied);

                // One page a module, named from the language file; the functions of the CDS that have *_Monitoring in the AD.
                Assert.Equal(new string[] { "Three-phase non-directional overcurrent protection, low stage", "Binary inputs", "Binary outputs" },
                    Array.ConvertAll(pages, p => p.Name));
                // Registers 512..515 scaled by the CT (53: 250) and Io (55: 100) primaries; inputs 0, 1 and coils 0, 1 as read;
                // 516 under the name of its case that holds for the relay's setting 44140 (1: "Uo", not "Uo_Off").
                Assert.Equal(new object[] { 30.0, 29.5, 30.25, 0.3, 1, 0, 0, 1, 0 }, Values(pages, "IL1", "IL2", "IL3", "Io", "BI1", "BI2", "BO1", "BO2", "Uo"));
                Signal il1 = Find(pages, "IL1");
                Assert.Equal(new object[] { "A", 2, "Phase currents", ChannelType.Analog }, new object[] { il1.Unit, il1.NumberOfDigitsAfterComma, il1.Parent.Name, il1.Parent.Type });
                Signal bo1 = Find(pages, "BO1");
                Assert.Equal(new object[] { ChannelType.OutputBinary, true, false }, new object[] { bo1.Parent.Type, bo1.IsForcingPossible, Find(pages, "BI1").IsForcingPossible });
                Assert.Equal(new string[] { "Off", "On" }, Array.ConvertAll(bo1.SignalPredefinedStates, st => st.Description));
                Assert.Equal(new object[] { System.Drawing.Color.Red, true }, new object[] { bo1.SignalPredefinedStates[1].StateColor, bo1.SignalPredefinedStates[1].ActivateLED });
            }
        }

        [Fact]
        public void ForcedOutputIsWrittenToTheRelayAndSeenInTheNextPoll()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                PCMNavigatorStructureObject ied;
                IPCMSignalMonitoringDispatcher_v15 mon = Monitoring(relay, out ied);
                Page[] pages = Pages(mon, ied);
                UpdatedValuesEventArgs update = null;
                // The event comes from the poll timer. update is written before Set, so it is
                // assigned once WaitOne returns true.
                System.Threading.ManualResetEvent polled = new System.Threading.ManualResetEvent(false);
                mon.OnNewValuesAvailable += delegate(UpdatedValuesEventArgs e) { update = e; polled.Set(); };

                // Forcing is done inside a transaction, which is closed at the end. Dispose stops
                // polling even if an assert fails before that.
                Assert.True(mon.BeginForcingTransaction(ied));
                Signal bo1 = Find(pages, "BO1");
                // Index 1 is "On", as the page test shows.
                bo1.CurrentSignalState = bo1.SignalPredefinedStates[1];
                Signal[] forced = new Signal[] { bo1 };
                Assert.True(mon.ForceMultipleSignalValue(ref forced));
                Assert.True(bo1.IsForced);

                // pages[2] is "Binary outputs", and it is the only module monitored, so
                // update.Modules[0] is that module.
                Assert.True(mon.SetValuesToBeMonitored(pages[2].Modules));
                // A 20-second limit makes a poll that never arrives fail the test instead of
                // hanging it.
                Assert.True(polled.WaitOne(20000));
                Channel[] polledOutputs = update.Modules[0].Channels;
                // BO1 is forced on and BO2 was already 1. Polled values are doubles (1.0), while
                // the first read gives ints, and object equality tells them apart.
                Assert.Equal(new object[] { 1.0, 1.0 }, new object[] { polledOutputs[0].Signals[0].Value, polledOutputs[1].Signals[0].Value });
                Assert.True(mon.EndForcingTransaction(ied));
            }
        }

        [Fact]
        public void RelayThatStopsAnsweringIsReportedOffline()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                PCMNavigatorStructureObject ied;
                IPCMSignalMonitoringDispatcher_v15 mon = Monitoring(relay, out ied);
                int onlineEvents = 0, offlineEvents = 0;
                mon.OnDeviceOnline += delegate { onlineEvents++; };
                mon.OnDeviceOffline += delegate { offlineEvents++; };
                // An empty module array: the calls are made for their online/offline events, not
                // for values.
                Module[] modules = new Module[0];

                Assert.True(mon.GetSignalValues(ref modules));
                relay.Stop();
                // The call still returns true after the relay stops; the loss is reported only
                // through OnDeviceOffline.
                Assert.True(mon.GetSignalValues(ref modules));

                // Exactly one of each, so the second call must not raise another online event.
                Assert.Equal(new int[] { 1, 1 }, new int[] { onlineEvents, offlineEvents });
            }
        }

        [Fact]
        public void Iec103RelayGivesItsValuesThroughGeneralInterrogation()
        {
            using (RelayFixture relay = new RelayFixture("-iec103"))
            {
                PCMNavigatorStructureObject ied;
                IPCMSignalMonitoringDispatcher_v15 mon = Monitoring(relay, out ied);
                Page[] pages = Pages(mon, ied);

                // Signals/IEC103 names no outputs. Measurands scaled by the settings (relay.map "settings"): x 1.2 x 1 x 250 / 4096
                // for the phase currents, x 1.2 x 1 x 100 / 4096 for Io; the inputs' double points 160/16 on, 160/17 off.
                Assert.Equal(new string[] { "Three-phase non-directional overcurrent protection, low stage", "Binary inputs" }, Array.ConvertAll(pages, p => p.Name));
                // For example, IL1: 120 × 1.2 × 1 × 250 / 4096 = 36000 / 4096 ≈ 8.789; Io: 360 /
                // 4096 ≈ 0.0879.
                Assert.Equal(new object[] { 120 * 1.2 * 1 * 250 / 4096, 121 * 1.2 * 1 * 250 / 4096, 3 * 1.2 * 1 * 100 / 4096, 1, 0 }, Values(pages, "IL1", "IL3", "Io", "BI1", "BI2"));
            }
        }
    }
}
