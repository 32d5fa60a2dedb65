/*
 * Tests the parameter dispatcher in the test process against a RelayFixture, using the same object
 * type that the host uses. The Ied helper builds a project for one order code, registers a
 * ParameterDataServer, points the IED at the fixture, loads the multipliers from the AD file into
 * the project, and subscribes to the dispatcher's events. Each relay test adds edited parameters,
 * begins a session, runs read or write jobs through Ied.Run (which blocks until the ready event)
 * and ends the session. SettingGroupObjectType counts how often it is asked for setting groups, so
 * a test can show that the dispatcher keeps the answer after the first query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// The IED's object type as far as the parameter dispatcher asks it which functions have setting groups (008's
    /// GetNsosWithSettingGroups). Create emits a subclass that implements IPCMObjectType (its other members throw).
    /// </summary>
    public abstract class SettingGroupObjectType
    {
        /// <summary>
        /// The outer key is the IED node's guid and the inner key a function node's guid; the value
        /// tells whether that function has setting groups.
        /// </summary>
        public readonly Dictionary<Guid, Dictionary<Guid, bool>> WithSettingGroups = new Dictionary<Guid, Dictionary<Guid, bool>>();
        /// <summary>
        /// Incremented on each call, so a test can see how many times the dispatcher went to the
        /// object type.
        /// </summary>
        public int Asked;

        public Dictionary<Guid, Dictionary<Guid, bool>> GetNsosWithSettingGroups(IPCMNavigatorStructureObject nso)
        {
            Asked++;
            return WithSettingGroups;
        }

        public static SettingGroupObjectType Create()
        {
            // The empty type list matches the parameterless constructor, so the emitted subclass
            // can be created with no arguments.
            return (SettingGroupObjectType)Activator.CreateInstance(EmittedObjectType.Implement(typeof(SettingGroupObjectType), Type.EmptyTypes));
        }
    }

    /// <summary>010: the parameter dispatcher that PCM600 gets from the object type, against the relay stand-in.</summary>
    [Collection("Relay")]
    public class ParameterDispatcherTests
    {
        /// <summary>Name of the parameter at a relay register, as the AD file spells it (prefix 4: holding register).</summary>
        private static string P(int register)
        {
            // The register fills three places in the name. For example, P(44151) gives
            // "0,0,44151,0,0,1,44151,1,44151".
            return "0,0," + register + ",0,0,1," + register + ",1," + register;
        }

        /// <summary>An IED of a project with the relay's order code and serial settings, the multipliers of the AD file (as
        /// the object type stores them), a parameter data server, and the dispatcher that the object type hands out.</summary>
        private sealed class Ied
        {
            public readonly ConPackProject Project;
            public readonly ParameterDataServer Parameters = new ParameterDataServer();
            public readonly IPCMParameterDispatcher_v13 Dispatcher;
            /// <summary>
            /// Status and Ready are set by the ready event and read by Run only after the event has
            /// been signalled.
            /// </summary>
            public ParameterJobStatus Status;
            public PCMParameterDescription[] Ready;
            /// <summary>
            /// One entry per status event, holding the index of the parameter it reports; entries
            /// are added under a lock on the list.
            /// </summary>
            public readonly List<int> StatusIndexes = new List<int>();
            /// <summary>
            /// Counted by the SettingGroupChanged handler, which runs when a read changes the
            /// active setting group.
            /// </summary>
            public int SettingGroupChanges;
            /// <summary>
            /// Signalled by the ready event and reset by Run before each job, so a wait cannot be
            /// satisfied by an earlier job.
            /// </summary>
            private readonly ManualResetEvent ready = new ManualResetEvent(false);
            private readonly XmlDocument ad = new XmlDocument();

            public Ied(RelayFixture relay)
            {
                Project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46CA1NH");
                // The project data server and the "ParameterDataServer" service must be in place
                // before the dispatcher is created, because the tests edit parameters through that
                // server.
                Project.Kernel.ProjectDataServer = new ProjectDataServer();
                Project.Kernel.RegisterServiceTool("ParameterDataServer", Parameters);
                // The fixture writes its connection settings into the IED, so the dispatcher's
                // session reaches this relay.
                relay.Configure(Project.Ied);
                ad.Load(ConPackUtilities.GetADFilePath(Project.Ied));
                Hashtable multipliers = new Hashtable();
                // local-name() matches the elements whatever their XML namespace. Each child of a
                // Multiplier Private gives one entry from its Name and value, and Hashtable.Add
                // throws if a name repeats.
                foreach (XmlNode m in ad.SelectNodes("//*[local-name()='Private'][@type='Multiplier']/*"))
                    multipliers.Add(m.Attributes["Name"].Value, Convert.ToDecimal(m.Attributes["value"].Value, CultureInfo.InvariantCulture));
                // The property key is used exactly as spelled here.
                Project.Set("ParamMutliplers", multipliers);

                // The object type is created for this project, and its dispatcher for the IED node
                // is used through the v13 interface that the tests call.
                Dispatcher = (IPCMParameterDispatcher_v13)((IPCMParameterDispatcherBrokerWithIedNso)Rem601Type.Create(Project)).GetParameterDispatcher(Project.Ied);
                // Silent mode is set before any job runs.
                Dispatcher.SilentMode = true;
                // For a job of three parameters the tests expect the indexes 0, 1 and 2, in that
                // order.
                Dispatcher.ParameterJobStatusEvent += delegate(ParameterJobStatus s, PCMParameterDescription[] d, int index, int count) { lock (StatusIndexes) StatusIndexes.Add(index); };
                // Status and descriptions are stored before Set, so they are visible to the
                // waiting Run when WaitOne returns.
                Dispatcher.ParameterJobReadyEvent += delegate(ParameterJobStatus s, PCMParameterDescription[] d) { Status = s; Ready = d; ready.Set(); };
                Dispatcher.SettingGroupChanged += delegate { SettingGroupChanges++; };
            }

            /// <summary>Begins the session as the host does; an order code prompt that no test expects is answered No
            /// (the session is refused and the test fails) instead of waiting forever on the test thread.</summary>
            public void BeginSession()
            {
                // The answer is only in effect inside the using block, around the BeginSession
                // call.
                using (new MessageBoxAnswer(System.Windows.Forms.DialogResult.No)) Dispatcher.BeginSession(Project.Ied);
            }

            /// <summary>The edited parameter of the AD file's parameter, with the value edited in the tool.</summary>
            public IEditedParameter Edited(string name, object value)
            {
                // The parameter is found by its name attribute anywhere in the AD file, whatever
                // its namespace.
                XmlElement p = (XmlElement)ad.SelectSingleNode("//*[local-name()='Parameter'][@name='" + name + "']");
                // The cases attribute is optional and passed as null when absent; the whole
                // parameter element is passed as its type data.
                PST.ParameterData typeData = new PST.ParameterData(p.HasAttribute("cases") ? p.GetAttribute("cases") : null, p.OuterXml, null, Project.Ied);
                IEditedParameter edited = Parameters.AddParameter(Project.Ied, typeData, value);
                // The type data is linked back to the edited parameter that the server created
                // from it.
                typeData.Parameter = edited;
                return edited;
            }

            /// <summary>Runs a job as the host does (names and values in pairs) and waits for its ready event.</summary>
            public string[] Run(bool write, params object[] namesAndValues)
            {
                // Names and values alternate, so the count is half the arguments; with an odd
                // count, integer division leaves out the last name.
                PCMParameterDescription[] d = new PCMParameterDescription[namesAndValues.Length / 2];
                IEditedParameter[] edited = new IEditedParameter[d.Length];
                for (int i = 0; i < d.Length; i++)
                {
                    d[i] = new PCMParameterDescription((string)namesAndValues[2 * i], namesAndValues[2 * i + 1], ParameterJobStatus.Ready);
                    // The text before the first underscore is the parameter name without its
                    // setting-group suffix. For example, P(44142) + "_SG_2" gives P(44142), whose
                    // edited parameter is then looked up.
                    string plain = d[i].Name.Split('_')[0];
                    edited[i] = Parameters.GetEditedParameter(Project.Ied, plain, false);
                }
                // The event is reset and the indexes cleared before the job starts, so only this
                // job's events count.
                ready.Reset();
                StatusIndexes.Clear();
                if (write) Dispatcher.StartParameterWriteJob(d, ParameterJobControl.Default, edited);
                else Dispatcher.StartParameterReadJob(d, ParameterJobControl.Default, edited);
                // If no ready event arrives within 60 seconds, the assertion fails instead of the
                // test waiting forever.
                Assert.True(ready.WaitOne(60000));
                string[] values = new string[Ready.Length];
                // Values are formatted with the invariant culture, so 1.5 is compared as "1.5"
                // whatever the current culture.
                for (int i = 0; i < values.Length; i++) values[i] = Convert.ToString(Ready[i].Value, CultureInfo.InvariantCulture);
                return values;
            }
        }

        [Fact]
        public void SessionNeedsTheRelayOnlineAndOnModbus()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                Ied ied = new Ied(relay);
                ied.BeginSession();
                // A begun session sets the IED's PST-ongoing flag, and EndSession clears it again.
                Assert.True(ConPackUtilities.IsPSTOngoing(ied.Project.Ied));
                ied.Dispatcher.EndSession();
                Assert.False(ConPackUtilities.IsPSTOngoing(ied.Project.Ied));

                relay.Stop();
                // After Stop the relay no longer answers, so beginning a session throws instead of
                // opening one.
                Assert.Throws<BeginSessionCancelledException>(delegate { ied.Dispatcher.BeginSession(ied.Project.Ied); });
            }
            using (RelayFixture relay = new RelayFixture("-iec103"))
            {
                Ied ied = new Ied(relay);
                // The log is cleared first, so the message checked below can only come from this
                // refused session.
                PCMToolMessage.ClearLog();
                Assert.Throws<BeginSessionCancelledException>(delegate { ied.Dispatcher.BeginSession(ied.Project.Ied); });
                Assert.Contains(PCMToolMessage.Log, delegate(PCMToolMessage m) { return m.Message.Contains("IEC 60870-5-103"); });
            }
        }

        [Fact]
        public void ReadJobGivesTheRelaysValuesTimesTheirMultipliers()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                Ied ied = new Ied(relay);
                ied.Edited(P(44140), "1");
                ied.Edited(P(44141), "1.5");
                ied.Edited(P(44142), "40");
                ied.BeginSession();

                // Values of null are passed because a read job takes its values from the relay.
                Assert.Equal(new string[] { "1", "1.5", "40" }, ied.Run(false, P(44140), null, P(44141), null, P(44142), null));
                Assert.Equal(ParameterJobStatus.Finished, ied.Status);
                // One status event for each parameter, with indexes in job order.
                Assert.Equal(new int[] { 0, 1, 2 }, ied.StatusIndexes.ToArray());
                ied.Dispatcher.EndSession();
            }
        }

        [Fact]
        public void WriteJobChangesTheRelaysRegisters()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                Ied ied = new Ied(relay);
                ied.Edited(P(44140), "1");
                ied.Edited(P(44141), "2.5");
                ied.Edited(P(44142), "100");
                ied.BeginSession();

                ied.Run(true, P(44141), "2.5", P(44142), "100");
                Assert.Equal(ParameterJobStatus.Finished, ied.Status);
                // Reading the same registers back after the write shows the relay now holds 2.5
                // and 100.
                Assert.Equal(new string[] { "2.5", "100" }, ied.Run(false, P(44141), null, P(44142), null));
                ied.Dispatcher.EndSession();
            }
        }

        [Fact]
        public void WriteIsRefusedWhenAValueBreaksTheChecksOfTheSettingGroups()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                Ied ied = new Ied(relay);
                ied.Edited(P(44118), "4");
                ied.Edited(P(44120), "5");
                ied.Edited(P(44130), "1");
                ied.Edited(P(44131), "5");
                ied.BeginSession();

                // The edit setting group beyond the number of setting groups; the trip value above the inhibit value.
                Exception e = Assert.ThrowsAny<Exception>(delegate { ied.Run(true, P(44120), "5"); });
                // The error for the first value names the number-of-setting-groups check.
                Assert.Contains("No Of SG", e.Message);
                e = Assert.ThrowsAny<Exception>(delegate { ied.Run(true, P(44131), "5"); });
                Assert.Contains("Setting Group 1", e.Message);

                // The relay still reports 1 and 0 rather than the refused values, so neither write
                // reached it.
                Assert.Equal(new string[] { "1", "0" }, ied.Run(false, P(44120), null, P(44131), null));
                ied.Dispatcher.EndSession();
            }
        }

        [Fact]
        public void HasSettingGroupsAsksTheObjectTypeOfTheIed()
        {
            SettingGroupObjectType objectType = SettingGroupObjectType.Create();
            // The kernel uses the temporary folder as its path; no relay or project is involved in
            // this test.
            PCMKernel kernel = new PCMKernel(System.IO.Path.GetTempPath());
            PCMNavigatorStructure structure = (PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.Substation);
            PCMNavigatorStructureObject ied = structure.Add(kernel, null, new DataStructureObject(DataStructureObjectType.IED), "REM601", (IPCMObjectType)objectType);
            PCMNavigatorStructureObject withGroups = ied.AddChild(DataStructureObjectType.Function, "PHHPTOC1", null);
            PCMNavigatorStructureObject without = ied.AddChild(DataStructureObjectType.Function, "SGCB1", null);
            // Only the IED node's entry is filled, and its functions are keyed by their node
            // guids.
            objectType.WithSettingGroups[ied.GuidValue] = new Dictionary<Guid, bool>();
            objectType.WithSettingGroups[ied.GuidValue][withGroups.GuidValue] = true;
            objectType.WithSettingGroups[ied.GuidValue][without.GuidValue] = false;

            // The dispatcher is built directly on a function node, not obtained from an object
            // type.
            IPCMParameterDispatcher_v13 dispatcher = new ParameterDispatcher.ParameterDispatcher(withGroups);
            Assert.True(dispatcher.HasSettingGroups(withGroups));
            Assert.True(dispatcher.HasSettingGroups(withGroups));
            // Two queries for the same node asked the object type only once, so the dispatcher
            // keeps its answer.
            Assert.Equal(1, objectType.Asked);
            // The function marked false in the same table reports no setting groups.
            Assert.False(dispatcher.HasSettingGroups(without));
        }

        [Fact]
        public void ActiveSettingGroupAndSettingGroupParametersComeFromAndGoToTheRelay()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                Ied ied = new Ied(relay);
                ied.Edited(P(44119), "2");
                ied.Edited(P(44120), "1");
                ied.Edited(P(44140), "1");
                ied.Edited(P(44141), "2.5");
                ied.Edited(P(44142), "60");

                // Before the relay is read, the active setting group is the edited one; reading it from the relay changes it.
                Assert.Equal(2, ied.Dispatcher.GetActiveSettingGroup(ied.Project.Ied));
                ied.BeginSession();
                // Register 44119 holds the active setting group, which the relay reports as 1
                // against the edited 2.
                Assert.Equal(new string[] { "1" }, ied.Run(false, P(44119), null));
                Assert.Equal(1, ied.Dispatcher.GetActiveSettingGroup(ied.Project.Ied));
                // The change from 2 to 1 raised the SettingGroupChanged event exactly once.
                Assert.Equal(1, ied.SettingGroupChanges);

                // A parameter of setting group 2 is written after the relay's edit setting group is set to 2.
                Assert.Equal(new string[] { "2.5", "60" }, ied.Run(true, P(44141), "2.5", P(44142) + "_SG_2", "60"));
                Assert.Equal(ParameterJobStatus.Finished, ied.Status);
                // Reading register 44120 back shows 2, and the setting-group-2 parameter shows 60.
                Assert.Equal(new string[] { "2", "60" }, ied.Run(false, P(44120), null, P(44142), null));
                ied.Dispatcher.EndSession();
            }
        }
    }
}
