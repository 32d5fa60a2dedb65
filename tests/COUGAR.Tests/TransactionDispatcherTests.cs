using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DRAVEVIO.PCM.COUGAR.CDSDispatcher;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.COUGAR.TransactionDispatcher;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// PCM600's main window (the owner of the package's message boxes), and the user who answers the message boxes that
    /// the package shows on this thread (a Windows Forms timer, so under xvfb-run); their texts are kept.
    /// </summary>
    public sealed class MessageBoxAnswer : IDisposable
    {
        /// <summary>
        /// Filled by the timer in the order the boxes are found; tests compare it with the exact
        /// prompts they expect.
        /// </summary>
        public readonly List<string> Texts = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks on the thread that created it, through that thread's message
        /// loop, which a modal message box keeps running; so ticks still arrive while the package
        /// is blocked inside its message box call on this thread.
        /// </summary>
        private readonly Timer timer = new Timer();
        private readonly Form mainWindow = new Form();

        public MessageBoxAnswer(DialogResult answer)
        {
            mainWindow.Show();
            // At 50 ms each box is answered within about one interval of opening.
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // Copied into a list first, because answering a box closes it, and that would
                // change Application.OpenForms while it is being enumerated.
                foreach (Form form in new List<Form>(OpenForms()))
                {
                    // Matched by the runtime's internal form type name, so only message boxes are
                    // answered; the main window and any other forms stay open.
                    if (form.GetType().Name != "MessageBoxForm") continue;
                    // The box's text is read from a private field by reflection; where that field
                    // does not exist, the form's caption is recorded instead.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Texts.Add(text != null ? (string)text.GetValue(form) : form.Text);
                    // Setting DialogResult on a modally shown form closes it, and the package's
                    // message box call returns this answer.
                    form.DialogResult = answer;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Application.OpenForms is a non-generic collection; yielding its items as Form lets the
        /// tick copy them into a List&lt;Form&gt;.
        /// </summary>
        private static IEnumerable<Form> OpenForms()
        {
            foreach (Form form in Application.OpenForms) yield return form;
        }

        public void Dispose()
        {
            // Stopped before the window is disposed, so no later tick answers boxes shown in other
            // tests.
            timer.Stop();
            timer.Dispose();
            mainWindow.Dispose();
        }
    }

    /// <summary>016: common read and common write transactions of an IED with the relay stand-in (run under xvfb-run).</summary>
    [Collection("Relay")]
    public class TransactionDispatcherTests
    {
        /// <summary>The order code that the relay stand-in gives with version 02.20.</summary>
        private const string RelayOrderCode = "REM601BAA46CA1NH";

        /// <summary>The default register map with the software version (register 40, hex HHDD) and the local/remote state (289).</summary>
        private static string Map(string version, int remote)
        {
            // The file name depends only on the two arguments, so calls with the same version and
            // remote value write the same temp file.
            string map = Path.Combine(Path.GetTempPath(), "crw-" + version + "-" + remote + ".map");
            // The (?m) option makes ^ match at each line start, so only the value on the line
            // beginning with "holding 40" is replaced; a map without such a line passes through
            // unchanged.
            string text = Regex.Replace(File.ReadAllText(RelayFixture.DefaultMap), @"(?m)^holding 40 \S+", "holding 40 " + version);
            // Example: Map("0x0214", 0) writes "holding 40 0x0214" and "inreg 289 0", which is
            // version 02.20 with the relay in local mode.
            File.WriteAllText(map, Regex.Replace(text, @"(?m)^inreg 289 \S+", "inreg 289 " + remote));
            return map;
        }

        private static ConPackProject Project(RelayFixture relay, string orderCode)
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), orderCode);
            relay.Configure(project.Ied);
            return project;
        }

        private static string CrwOngoing(ConPackProject project)
        {
            // Read from the COUGER_CONF category; the tests expect the text "True" while a read is
            // open and "False" after Commit.
            return (string)project.Ied.Dso.GetPropertyValue("CRWONGOING", "COUGER_CONF");
        }

        /// <summary>
        /// The host's tools that a common write checks: the CDS of the IED (from the package's CDS type data: its housing,
        /// no application) and the blocking logic parameters of the active setting group, each set to a value that blocks no gate.
        /// </summary>
        private static void AddWriteChecks(ConPackProject project)
        {
            ConfigurationDataServer cds = new ConfigurationDataServer();
            project.Kernel.RegisterToolDescriptor("UMS", new PCMUserManagement());
            project.Kernel.RegisterToolDescriptor("Localizer", new IEDConfigurationLocalization());
            project.Kernel.RegisterServiceTool("ConfigurationDataServer", cds);
            CDSTypeDataDispatcher_v3 typeData = new CDSTypeDataDispatcher_v3();
            Assert.True(typeData.InitializeTypeData(project.Ied));
            cds.CreateIED(project.Ied, typeData).CreateHousing((IHousingType)typeData.HousingTypes["REM601"]);

            ParameterDataServer pds = new ParameterDataServer();
            project.Kernel.RegisterServiceTool("ParameterDataServer", pds);
            foreach (string name in ConPackUtilities.GetParametersBlockingLogic())
            {
                string fragment = "<commonSA:Parameter name=\"" + name + "\" xmlns:commonSA=\"commonSA.dravevio.com\"><commonSA:Value>1</commonSA:Value></commonSA:Parameter>";
                pds.AddParameter(project.Ied, new PST.ParameterData("0", fragment, null, project.Ied), "1");
            }
        }

        [Fact]
        public void CommonReadGivesTheDataTypesOfTheRelaysVersion()
        {
            // Version 0x020A (02.10) with the relay in remote: the read offers both HWW200 and
            // SCL.
            using (RelayFixture relay = new RelayFixture("", Map("0x020A", 1)))
            {
                ConPackProject project = Project(relay, RelayOrderCode);
                // The project's order code is set from GetOrderCodeFromIED before the read, so the
                // read has no mismatch to prompt about.
                project.Set("OrderCode", ConPackUtilities.GetOrderCodeFromIED(project.Ied));
                // This dispatcher comes through the object type's broker; the second block builds
                // a TransactionDispatcher directly.
                ITransactionDispatcher dispatcher = ((IPCMTransactionDispatcherBroker)Rem601Type.Create(project)).GetTransactionDispatcher(project.Ied);

                using (new MessageBoxAnswer(DialogResult.No))   // an unexpected order code prompt fails the test instead of hanging it
                    Assert.Equal(new ConfigurationDataType[] { ConfigurationDataType.HWW200, ConfigurationDataType.SCL }, dispatcher.BeginReadTransaction(project.Ied));
                // CRWONGOING stays "True" from BeginReadTransaction until Commit resets it.
                Assert.Equal("True", CrwOngoing(project));
                Assert.True(dispatcher.Commit(project.Ied));
                Assert.Equal("False", CrwOngoing(project));
            }
            using (RelayFixture relay = new RelayFixture("", Map("0x0200", 1)))
            {
                ConPackProject project = Project(relay, RelayOrderCode);
                project.Set("OrderCode", ConPackUtilities.GetOrderCodeFromIED(project.Ied));
                // Version 0x0200 offers only HWW200, without SCL.
                using (new MessageBoxAnswer(DialogResult.No))
                    Assert.Equal(new ConfigurationDataType[] { ConfigurationDataType.HWW200 }, new TransactionDispatcher().BeginReadTransaction(project.Ied));
            }
        }

        [Fact]
        public void OrderCodeMismatchAsksWhetherToProceed()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // This order code differs from RelayOrderCode ("AA1NH" against "CA1NH"), so the
                // read prompts before going on.
                ConPackProject project = Project(relay, "REM601BAA46AA1NH");
                using (MessageBoxAnswer no = new MessageBoxAnswer(DialogResult.No))
                {
                    // Answering No makes the read throw instead of returning data types; the
                    // single prompt's text is what gets recorded.
                    CommonReadWriteException e = Assert.Throws<CommonReadWriteException>(() => new TransactionDispatcher().BeginReadTransaction(project.Ied));
                    Assert.Equal("Order code mismatch and hence cannot perform Common Read operation.", e.Message);
                    Assert.Equal(new string[] { "Order code mismatch. Do you want to proceed?" }, no.Texts.ToArray());
                }
                using (MessageBoxAnswer yes = new MessageBoxAnswer(DialogResult.Yes))
                {
                    // Answering Yes lets the same read go on and return two data types, after
                    // exactly one prompt.
                    Assert.Equal(2, new TransactionDispatcher().BeginReadTransaction(project.Ied).Length);
                    Assert.Single(yes.Texts);
                }
            }
        }

        [Fact]
        public void RelayOnIec103IsRefused()
        {
            using (RelayFixture relay = new RelayFixture("-iec103"))
            {
                ConPackProject project = Project(relay, RelayOrderCode);
                // No MessageBoxAnswer is set up here, because the read is expected to throw before
                // showing any prompt.
                CommonReadWriteException e = Assert.Throws<CommonReadWriteException>(() => new TransactionDispatcher().BeginReadTransaction(project.Ied));
                Assert.Equal("IEC103 not supported for reading configuration file from Device.", e.Message);
            }
        }

        [Fact]
        public void CommonWritePassesInRemoteAndIsRefusedInLocal()
        {
            // Version 02.20: the local/remote check applies (it is skipped for 02.0 and 02.10).
            using (RelayFixture relay = new RelayFixture("", Map("0x0214", 1)))
            {
                ConPackProject project = Project(relay, RelayOrderCode);
                // Write tests need these services and the read tests do not.
                AddWriteChecks(project);

                using (new MessageBoxAnswer(DialogResult.No))
                    Assert.Equal(new ConfigurationDataType[] { ConfigurationDataType.HWW200, ConfigurationDataType.SCL }, new TransactionDispatcher().BeginWriteTransaction(project.Ied));
                // A passed write check leaves both isCRWGoingOn and IsLrSupported true on the IED.
                Assert.Equal(true, project.Ied.Dso.GetPropertyValue("isCRWGoingOn"));
                Assert.Equal(true, project.Ied.Dso.GetPropertyValue("IsLrSupported"));
            }
            // Same version, but inreg 289 set to 0, so the relay reports local mode.
            using (RelayFixture relay = new RelayFixture("", Map("0x0214", 0)))
            {
                ConPackProject project = Project(relay, RelayOrderCode);
                AddWriteChecks(project);

                CommonReadWriteException e;
                using (new MessageBoxAnswer(DialogResult.No))
                    e = Assert.Throws<CommonReadWriteException>(() => new TransactionDispatcher().BeginWriteTransaction(project.Ied));
                // StartsWith is used because the message may continue after this sentence.
                Assert.StartsWith("IED is in Local mode, cannot proceed to Write.", e.Message);
            }
        }
    }
}
