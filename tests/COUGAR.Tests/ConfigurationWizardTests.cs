/*
 * Drives the package's configuration wizard inside the host's wizard dialog for a newly created
 * REM601 IED, pumping Windows Forms messages after each step, and checks what it writes into the
 * IED's properties and configuration data. WizardObjectType gives the IED an object type that
 * hands out the wizard. WizardRun builds the kernel, plant structure, properties and data server,
 * opens the dialog and clicks, types and leaves fields as a user would, while a timer closes
 * message boxes and keeps their texts. The tests cover the offline order-code path, field
 * validation, the station address check, online reading from a relay, a type mismatch and
 * cancelling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using DRAVEVIO.PCM.COUGAR.CDSDispatcher;
using DRAVEVIO.PCM.COUGAR.ConfigurationWizard;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using Microsoft.Win32;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// An object type with a property descriptor that hands the host the package's configuration wizard, as
    /// REM601ObjectType does. Create emits a subclass that implements IPCMObjectType (members this class lacks throw).
    /// </summary>
    public abstract class WizardObjectType : DescriptorObjectType, IPCMConfigurationWizardBroker
    {
        protected WizardObjectType(IPropertyDescriptor descriptor) : base(descriptor) { }

        /// <summary>
        /// Hands out a new wizard instance on each call.
        /// </summary>
        public IPCMConfigurationWizard GetConfigurationWizard() { return new ConfigurationWizard(); }

        /// <summary>
        /// Importing is not supported by this type and throws.
        /// </summary>
        public void ImportConfigurationFromWizard(IPCMNavigatorStructureObject nso, string fileName) { throw new NotSupportedException(); }

        /// <summary>
        /// Hides the base Create; Activator passes the descriptor to the emitted type's
        /// constructor, which takes an IPropertyDescriptor like the one above.
        /// </summary>
        public static new IPCMObjectType Create(IPropertyDescriptor descriptor)
        {
            return (IPCMObjectType)Activator.CreateInstance(EmittedObjectType.Implement(typeof(WizardObjectType), new Type[] { typeof(IPropertyDescriptor) }), descriptor);
        }
    }

    /// <summary>
    /// The host's wizard dialog opened on a new REM601 IED (with the properties and tools that PCM600 gives it),
    /// shown under Xvfb, driven through its buttons and fields. Message boxes are answered and their texts kept.
    /// </summary>
    public class WizardRun : IDisposable
    {
        public readonly PCMKernel Kernel;
        public readonly PCMNavigatorStructureObject Ied;
        public readonly PCMConfigurationWizard Host;
        /// <summary>
        /// Texts of every message box the timer answered, in order, for tests to check with
        /// Assert.Contains.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread and keep firing inside a modal
        /// message box's own loop; that is what lets AnswerMessageBoxes close boxes that would
        /// otherwise block the test.
        /// </summary>
        private readonly Timer messageBoxes = new Timer();

        /// <summary>Plant structure: project, substation, bay, and the new IED in the bay with its (empty) CDS.</summary>
        public WizardRun()
        {
            string packagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnPack");
            // The package is located through this registry value, here pointed at the ConnPack
            // folder under the test's base directory.
            Registry.SetValue(ConPackProject.PackageKey, "Path", packagePath);
            // A fresh folder per run, named with a GUID, so runs share no project data; Dispose
            // deletes it.
            string dataLocation = Path.Combine(Path.GetTempPath(), "cougar-wizard-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataLocation);
            Kernel = new PCMKernel(dataLocation);
            Kernel.RegisterToolDescriptor("UMS", new PCMUserManagement());
            Kernel.RegisterToolDescriptor("Localizer", new IEDConfigurationLocalization());
            PCMNavigatorStructure plant = (PCMNavigatorStructure)Kernel.Navigator.GetStructure(DataStructureType.Plant);
            PCMNavigatorStructureObject project = plant.Add(Kernel, null, new DataStructureObject(DataStructureObjectType.Project), "Project1", null);
            PCMNavigatorStructureObject bay = project.AddChild(DataStructureObjectType.Activity, "Substation1", null).AddChild(DataStructureObjectType.Bay, "Bay1", null);
            // WizardObjectType makes the IED's object type a configuration wizard broker built on
            // the REM601 property descriptors.
            Ied = bay.AddChild(DataStructureObjectType.IED, "REM601", WizardObjectType.Create(new PropertyDescriptorsREM601()));
            Set("IEDType", "REM601");
            Set("ConPackRevision", "1.0");
            Set("Location", packagePath);
            Set("ADFileLocation", Path.Combine(Path.Combine(packagePath, "Application Designs"), "1.0"));
            // This starting order code is what the cancel and mismatch tests expect to find
            // unchanged.
            Set("OrderCode", "REM601BAA46AA1NH");
            // Created as empty strings, so Value returns "" rather than null for them until the
            // wizard writes them.
            foreach (string property in new string[] { "ProductTypeCode", "IEDVariant", "IEDStandard", "ConfigurationFinished", "Communication_Port", "Baud_Rate", "Parity_", "Station_Address" })
                Set(property, "");
            ConfigurationDataServer cds = new ConfigurationDataServer();
            Kernel.RegisterServiceTool("ConfigurationDataServer", cds);
            CDSTypeDataDispatcher_v3 typeData = new CDSTypeDataDispatcher_v3();
            // Type data must initialize before the data server creates the IED from it; the
            // assertion stops the run at once otherwise.
            Assert.True(typeData.InitializeTypeData(Ied));
            cds.CreateIED(Ied, typeData);
            // Polls every 50 ms, and starts before Show so boxes raised while the dialog opens are
            // answered too.
            messageBoxes.Interval = 50;
            messageBoxes.Tick += delegate { AnswerMessageBoxes(); };
            messageBoxes.Start();
            Host = new PCMConfigurationWizard(Ied);
            Host.Show();
            // Processes pending messages so the dialog is shown and laid out before the first
            // click.
            Application.DoEvents();
        }

        public void Set(string property, object value)
        {
            // A missing property gets a spec typed from the value's runtime type, so value must
            // not be null.
            if (!Ied.Dso.HasProperty(property)) Ied.Dso.CreatePropertySpec(new PropertySpec(property, value.GetType()));
            Ied.Dso.SetPropertyValue(property, value);
        }

        public WizardControl Wizard { get { return Host.GetWizardControl(); } }

        /// <summary>
        /// Searches all nested controls by name and takes the first; no match throws.
        /// </summary>
        public T Find<T>(string name) where T : Control { return (T)Host.Controls.Find(name, true)[0]; }

        /// <summary>
        /// Null for a property the IED does not have, e.g. IsConfigWizardCompleted before Finish.
        /// </summary>
        public object Value(string property) { return Ied.Dso.HasProperty(property) ? Ied.Dso.GetPropertyValue(property) : null; }

        public void Click(Button button)
        {
            // A disabled button fails the test here, with its text in the message, rather than a
            // click with no effect.
            Assert.True(button.Enabled, button.Text + " is disabled");
            button.PerformClick();
            Application.DoEvents();
        }

        public void Next() { Click(Wizard.NextButton); }

        /// <summary>The user types a value into a field.</summary>
        public void Type(string field, string text)
        {
            // Setting Text raises TextChanged, which is when the tests see the order code
            // recomputed.
            Find<TextBox>(field).Text = text;
            Application.DoEvents();
        }

        /// <summary>The user leaves a field.</summary>
        public void Leave(Control field)
        {
            // Invokes the protected Control.OnLeave by reflection to raise the Leave event as if
            // focus had moved away, without needing real focus.
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        private void AnswerMessageBoxes()
        {
            // Copies the open forms first, since closing one while enumerating
            // Application.OpenForms would change the collection.
            foreach (Form form in new List<Form>(EnumerateOpenForms()))
            {
                if (form.GetType().Name != "MessageBoxForm") continue;
                // The text comes from a private msgbox_text field when the form type has one,
                // otherwise from the form's title.
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Messages.Add(text != null ? (string)text.GetValue(form) : form.Text);
                // Setting DialogResult on a modal form ends its modal loop, the same as pressing
                // OK.
                form.DialogResult = DialogResult.OK;
            }
        }

        private static IEnumerable<Form> EnumerateOpenForms()
        {
            foreach (Form form in Application.OpenForms) yield return form;
        }

        public void Dispose()
        {
            // The timer is stopped first so no tick runs against a disposed dialog; IO errors
            // while deleting the data folder are ignored.
            messageBoxes.Stop();
            if (!Host.IsDisposed) Host.Dispose();
            try { Directory.Delete(Kernel.PCMDataLocation, true); } catch (IOException) { }
        }
    }

    /// <summary>002: the configuration wizard in the host's wizard dialog (run under xvfb-run; one window at a time).</summary>
    [Collection("Relay")]
    public class ConfigurationWizardTests
    {
        [Fact]
        public void OfflineOrderCodeEnteredFieldByFieldIsGeneratedIntoTheIedAndFinished()
        {
            using (WizardRun run = new WizardRun())
            {
                // Two Next clicks pass the mode page and the serial page to reach the order-code
                // fields.
                run.Next();
                run.Next();
                Assert.Equal("REM601", run.Find<TextBox>("txtRelayName").Text);
                Assert.True(run.Find<ComboBox>("cmbAnalogInputOutput").Items.Contains("F4"));

                // Changing the standard to C and the analog field to F4 turns the starting
                // "REM601BAA46AA1NH" into the code asserted after Next.
                run.Type("txtStandard", "C");
                run.Type("txtAnalogInputOutput", "F4");
                run.Next();

                // version NH sets the serial and application configuration fields (C, B)
                Assert.Equal("REM601CF446CB1NH", run.Value("OrderCode"));
                Assert.Equal("REM601CF446CB1NH", run.Value("ProductTypeCode"));
                Assert.Equal("NH", run.Value("SCLConfVersion"));
                Assert.Equal("CEI", run.Value("IEDVariant"));
                IIED ied = ((ConfigurationDataServer)run.Kernel.GetServiceTool("ConfigurationDataServer")).GetRootIEDObject(run.Ied);
                Assert.Equal("REM601", ied.Housing.Name);
                List<string> functions = new List<string>();
                foreach (IFunctionBlock fb in ied.GetFunctions(ied.Applications[0])) functions.Add(fb.Name);
                Assert.Contains("EFLPTOC", functions);
                // The read-only boxes show the values with a leading space.
                Assert.Equal(" REM601CF446CB1NH", run.Find<TextBox>("txtbxOdrNumber").Text);
                Assert.Equal(" NH", run.Find<TextBox>("txtbxIEDVersn").Text);

                // Finish sets the completion flag and closes the dialog with OK.
                run.Click(run.Wizard.FinishButton);
                Assert.Equal(true, run.Value("IsConfigWizardCompleted"));
                Assert.Equal(DialogResult.OK, run.Host.DialogResult);
            }
        }

        [Fact]
        public void OrderCodeFieldsOutsideTheProductOrItsRulesTurnYellowAndKeepNextOff()
        {
            using (WizardRun run = new WizardRun())
            {
                run.Next();
                run.Next();

                run.Type("txtStandard", "C");
                // Yellow marks a field that breaks the product rules: after standard C the
                // starting analog value AA is rejected and Next stays off until F4 is typed.
                Assert.Equal(Color.Yellow, run.Find<TextBox>("txtAnalogInputOutput").BackColor);
                Assert.False(run.Wizard.NextButton.Enabled);

                run.Type("txtAnalogInputOutput", "F4");
                Assert.True(run.Wizard.NextButton.Enabled);
                Assert.Equal("REM601CF446CB1NH", run.Value("ProductTypeCode"));

                // A letter outside the product's choices turns the standard field yellow and shows
                // "invalid" in its combo box.
                run.Type("txtStandard", "Z");
                Assert.Equal(Color.Yellow, run.Find<TextBox>("txtStandard").BackColor);
                Assert.Equal("invalid", run.Find<ComboBox>("cmbStandard").Text);
                Assert.False(run.Wizard.NextButton.Enabled);
            }
        }

        [Fact]
        public void EmptyStationAddressIsReportedAndSetBackToOne()
        {
            using (WizardRun run = new WizardRun())
            {
                run.Next();
                MaskedTextBox address = run.Find<MaskedTextBox>("mTxtStationAddress");
                // Clearing the box and then leaving it triggers the check, which refills "1" and
                // raises a message box that the timer answers.
                address.Text = "";
                run.Leave(address);
                Assert.Equal("1", address.Text);
                Assert.Contains("Station Address cannot be empty.", run.Messages);
            }
        }

        /// <summary>Online: the serial page's settings (the relay's port added to the list, as the machine would list it).</summary>
        internal static void EnterSerialSettings(WizardRun run, RelayFixture relay)
        {
            run.Find<RadioButton>("OnlineRadioButton").Checked = true;
            run.Next();
            ComboBox port = run.Find<ComboBox>("cmbCommPortCommProtocolPage");
            // SelectedItem only takes an item present in Items, hence the Add before selecting.
            port.Items.Add(relay.Port);
            port.SelectedItem = relay.Port;
            run.Find<ComboBox>("cmbBaudRate").SelectedItem = "19200";
            run.Find<ComboBox>("cmbParity").SelectedItem = "None";
            run.Find<MaskedTextBox>("mTxtStationAddress").Text = "1";
            // Leaving the serial page is the step after which the tests find the order code read
            // from the relay.
            run.Next();
        }

        /// <summary>A copy of the relay's register map with some registers changed.</summary>
        internal static string RelayMap(params string[] fromTo)
        {
            string text = File.ReadAllText(RelayFixture.DefaultMap);
            // Arguments are from/to pairs, applied in order as plain text replacements of every
            // occurrence; an odd count throws on the missing partner.
            for (int i = 0; i < fromTo.Length; i += 2) text = text.Replace(fromTo[i], fromTo[i + 1]);
            // Writes to a new temp file that the caller deletes, as
            // RelayOfAnotherTypeGivesTheMismatchMessage does once the fixture and run are closed.
            string map = Path.GetTempFileName();
            File.WriteAllText(map, text);
            return map;
        }

        [Fact]
        public void OnlineSerialSettingsAreWrittenAndTheOrderCodeIsReadFromTheRelay()
        {
            using (RelayFixture relay = new RelayFixture())
            using (WizardRun run = new WizardRun())
            {
                EnterSerialSettings(run, relay);
                // The serial page's selections land in the IED properties unchanged.
                Assert.Equal(relay.Port, run.Value("Communication_Port"));
                Assert.Equal("19200", run.Value("Baud_Rate"));
                Assert.Equal("None", run.Value("Parity_"));
                Assert.Equal("1", run.Value("Station_Address"));
                // the relay's registers: standard B, analog inputs AA, serial C (time synchronisation), Modbus
                Assert.Equal("REM601BAA46CA1NH", run.Value("OrderCode"));
                // The order-code page's fields show the parts read from the relay.
                Assert.Equal("C", run.Find<TextBox>("txtSerialComm").Text);
                Assert.Equal("AA", run.Find<TextBox>("txtAnalogInputOutput").Text);
                Assert.True(run.Wizard.NextButton.Enabled);
            }
        }

        [Fact]
        public void RelayOfAnotherTypeGivesTheMismatchMessage()
        {
            // Rewrites one holding-register entry of the map so the relay answers as another type;
            // the order code then stays at its starting value and Next stays off.
            string map = RelayMap("holding 34 2", "holding 34 0");
            using (RelayFixture relay = new RelayFixture("", map))
            using (WizardRun run = new WizardRun())
            {
                EnterSerialSettings(run, relay);
                Assert.Contains("The connected IED is of another type than the IED object.", run.Messages);
                Assert.Equal("REM601BAA46AA1NH", run.Value("OrderCode"));
                Assert.False(run.Wizard.NextButton.Enabled);
            }
            File.Delete(map);
        }

        [Fact]
        public void CancelClosesTheWizardWithoutAConfiguration()
        {
            using (WizardRun run = new WizardRun())
            {
                run.Next();
                run.Next();
                run.Click(run.Wizard.CancelButton);
                Assert.Equal(DialogResult.Cancel, run.Host.DialogResult);
                Assert.False(run.Host.Visible);
                // Cancel discards everything: the starting order code remains, the data server
                // holds no application, and Value returns null for the completion flag.
                Assert.Equal("REM601BAA46AA1NH", run.Value("OrderCode"));
                Assert.Empty(((ConfigurationDataServer)run.Kernel.GetServiceTool("ConfigurationDataServer")).GetRootIEDObject(run.Ied).Applications);
                Assert.Null(run.Value("IsConfigWizardCompleted"));
            }
        }
    }
}
