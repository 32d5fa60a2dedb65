// Example host: does PCM600's part and no more. It registers the package path in Mono's registry, loads the
// object type factory (009) from the built package, creates a project with an IED of the loaded object type and
// runs one job a command through the object type's own broker methods, printing what comes back.
//   mono Pcm600Host.exe <job> [--port <device>] [--baud <rate>] [--parity <None|Even|Odd>] [--address <n>]
//                             [--ied <file of key=value lines>] [--file <input file>] [--auto [--cancel]]
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace Pcm600Host
{
    /// <summary>What PCM600 does for the package: registry, factory, project, IED, and one job a command.</summary>
    public class Host
    {
        public const string PackageKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1";
        public const string DocumentationKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\Connpack Documentation\REx601\1.1";
        public const string FactoryAssembly = "DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.dll";
        public const string FactoryType = "DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.COUGARObjectTypeFactory";

        private readonly Dictionary<string, string> iedProperties;
        private string binDirectory;
        private string packageRoot;
        private string factoryLocation;
        private PCMKernel kernel;
        private ProjectDataServer projectDataServer;
        private PCMUserManagement userManagement;
        private IPCMObjectType[] objectTypes = new IPCMObjectType[0];
        private PCMNavigatorStructureObject projectNso;
        private PCMNavigatorStructureObject iedNso;
        private readonly IPCMObjectType functionObjectType = new HostObjectType("Function", DataStructureObjectType.Function);

        public Host(Dictionary<string, string> iedProperties)
        {
            this.iedProperties = iedProperties;
        }

        public string PackageRoot { get { return packageRoot; } }
        public string FactoryLocation { get { return factoryLocation; } }
        public PCMKernel Kernel { get { return kernel; } }
        public IPCMObjectType[] ObjectTypes { get { return objectTypes; } }
        public PCMNavigatorStructureObject IedNso { get { return iedNso; } }
        public PCMUserManagement UserManagement { get { return userManagement; } }

        /// <summary>The package's assemblies are in binDirectory (PCMFrame/Bin); its root, two folders above, is registered
        /// as the package path and as the path of its documents, as the installer does.</summary>
        public void RegisterPackage(string binDirectory)
        {
            this.binDirectory = binDirectory;
            packageRoot = Path.GetDirectoryName(Path.GetDirectoryName(binDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            Registry.SetValue(PackageKey, "Path", packageRoot);
            Registry.SetValue(DocumentationKey, "DocumentPath", packageRoot);
        }

        /// <summary>Loads the factory from the package and asks it for the object types.</summary>
        public IPCMObjectType[] LoadPackage()
        {
            Assembly factoryAssembly = Assembly.LoadFile(Path.Combine(binDirectory, FactoryAssembly));
            factoryLocation = factoryAssembly.Location;
            IPCMObjectTypeFactory factory = (IPCMObjectTypeFactory)factoryAssembly.CreateInstance(FactoryType);
            objectTypes = factory.GetObjectTypes();
            return objectTypes;
        }

        /// <summary>Starts the kernel with its services and initializes each object type.</summary>
        public void StartKernel(string dataLocation)
        {
            Directory.CreateDirectory(dataLocation);
            kernel = new PCMKernel(dataLocation);
            projectDataServer = new ProjectDataServer();
            kernel.ProjectDataServer = projectDataServer;
            kernel.RegisterServiceTool("ConfigurationDataServer", new ConfigurationDataServer());
            kernel.RegisterServiceTool("ParameterDataServer", new ParameterDataServer());
            userManagement = new PCMUserManagement();
            userManagement.ShowWizards = false;
            kernel.RegisterToolDescriptor("UMS", userManagement);
            kernel.RegisterToolDescriptor("Localizer", new IEDConfigurationLocalization());
            kernel.RegisterToolDescriptor("PST", new DRAVEVIO.PCM.PCMInterfaces.Tools.PST.ParameterSettingTool());
            kernel.RegisterToolDescriptor("SCLImport", new SCLImport());
            foreach (IPCMObjectType objectType in objectTypes)
            {
                objectType.Initialize(kernel);
                kernel.RegisterObjectType(objectType.Name, objectType);
            }
        }

        /// <summary>Opens a project: a root in each structure, then the project hooks and events.</summary>
        public void OpenProject(string projectName)
        {
            PCMNavigatorStructure tool = (PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.PCMTool);
            projectNso = tool.Add(kernel, null, new DataStructureObject(DataStructureObjectType.Project), projectName, null);
            PCMNavigatorStructure tree = (PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.PwstNavigatorTree);
            tree.Add(kernel, null, projectNso.Dso, projectName, null);
            ((PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.Substation)).Add(kernel, null, projectNso.Dso, projectName, null);
            projectDataServer.OpenProject(projectName);
            foreach (IPCMObjectType objectType in objectTypes)
                if (objectType is IPCMProjectHooks)
                    ((IPCMProjectHooks)objectType).ProjectOpen(kernel.PCMDataLocation, projectName, projectNso.GuidValue.ToString(), HookPhase.Post);
        }

        /// <summary>Creates an IED of the object type under the project, as the project explorer does: the Dso gets the
        /// object type's properties, the IED properties of the command line override them, then the structure hooks run.
        /// The configuration data server loads the IED's CDS on first use, once it has its order code.</summary>
        public PCMNavigatorStructureObject CreateIed(IPCMObjectType objectType, string caption)
        {
            DataStructureObject dso = new DataStructureObject(objectType.Type);
            iedNso = projectNso.Structure.Add(kernel, projectNso, dso, caption, objectType);
            ((PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.PwstNavigatorTree)).Add(kernel, kernel.Navigator.GetStructure(DataStructureType.PwstNavigatorTree).GetRoot(), dso, caption, objectType);
            // the plant structure, where the communication of the package finds the IED
            ((PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.Substation)).Add(kernel, kernel.Navigator.GetStructure(DataStructureType.Substation).GetRoot(), dso, caption, objectType);
            // PCM600's own properties of an IED: its name, description and SCL technical key
            foreach (string property in new string[] { "Name", "Description", "SCLTechnicalKey" })
            {
                dso.CreatePropertySpec(new PropertySpec(property, typeof(string)));
                dso.SetPropertyValue(property, property == "Description" ? objectType.Description : caption);
            }
            if (objectType is IPCMObjectType_v2)
            {
                object properties = ((IPCMObjectType_v2)objectType).GetProperties(iedNso);
                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(properties))
                {
                    dso.CreatePropertySpec(new PropertySpec(pd.Name, pd.PropertyType));
                    dso.SetPropertyValue(pd.Name, pd.GetValue(properties));
                }
            }
            foreach (KeyValuePair<string, string> property in iedProperties)
            {
                dso.CreatePropertySpec(new PropertySpec(property.Key, typeof(string)));
                dso.SetPropertyValue(property.Key, property.Value);
            }
            if (objectType is IPCMObjectType_v2)
                ((IPCMObjectType_v2)objectType).InitializePropertyAttributes(dso, objectType);
            if (objectType is IPCMStructureHooks)
            {
                ((IPCMStructureHooks)objectType).ObjectCreate(projectNso, iedNso, HookPhase.AfterCommit);
                ((IPCMStructureHooks)objectType).ObjectCreate(projectNso, iedNso, HookPhase.AfterModifiedHierarchy);
            }
            return iedNso;
        }

        /// <summary>The plant structure object of a function of the IED's application, as PCM600 creates it from the CDS:
        /// a Function object whose FunctionID is the guid of the function block type, with its parameters in the
        /// parameter data server.</summary>
        public PCMNavigatorStructureObject CreateFunction(PCMNavigatorStructureObject ied, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IFunctionBlock functionBlock)
        {
            PCMNavigatorStructureObject function = ied.AddChild(DataStructureObjectType.Function, functionBlock.Name, functionObjectType);
            function.Dso.CreatePropertySpec(new PropertySpec("FunctionID", typeof(string)));
            function.Dso.SetPropertyValue("FunctionID", functionBlock.GetTypeDescriptor().TypeObjectId.ToString());
            ((ConfigurationDataServer)kernel.GetServiceTool("ConfigurationDataServer")).AddCDSObject(ied, function.GuidValue, functionBlock);
            // the function's parameters with their default values, which the parameter tools and the checks of the package read
            IParameterTypeData[] parameters = ((IPCMParameterTypeDataBroker)ied.PCMObjectType).GetParameters(function);
            foreach (IParameterTypeData parameter in parameters ?? new IParameterTypeData[0])
                ((ParameterDataServer)kernel.GetServiceTool("ParameterDataServer")).AddParameter(function, parameter, parameter.DefaultValue);
            return function;
        }

        public void CloseProject()
        {
            foreach (IPCMObjectType objectType in objectTypes)
                if (objectType is IPCMProjectHooks)
                    ((IPCMProjectHooks)objectType).ProjectClose(kernel.PCMDataLocation, projectNso.Caption, projectNso.GuidValue.ToString(), HookPhase.Post);
            projectDataServer.CloseProject();
        }

        /// <summary>Runs Windows Forms messages until no window of the job is open.</summary>
        public static void PumpUntilClosed(int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            } while (VisibleForms() > 0 && DateTime.Now < end);
        }

        private static int VisibleForms()
        {
            int visible = 0;
            foreach (Form form in Application.OpenForms)
                if (form.Visible) visible++;
            return visible;
        }
    }

    /// <summary>The host's own object type of the objects it creates below an IED (functions).</summary>
    public class HostObjectType : IPCMObjectType
    {
        private readonly string name;
        private readonly DataStructureObjectType type;

        public HostObjectType(string name, DataStructureObjectType type)
        {
            this.name = name;
            this.type = type;
        }

        public string Name { get { return name; } }
        public string Caption { get { return name; } }
        public string Description { get { return name; } }
        public DataStructureObjectType Type { get { return type; } }
        public string Location { get { return ""; } }
        public string Group { get { return ""; } }
        public System.Drawing.Image Icon { get { return new System.Drawing.Bitmap(16, 16); } }
        public bool Visible { get { return true; } }
        public bool ParentControlByNameEnabled { get { return false; } }
        public bool ParentControlByTypeEnabled { get { return false; } }
        public string[] ObjectTools { get { return new string[0]; } }
        public void Initialize(IPCMKernel kernel) { }
        public PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso) { return new PCMVerbCollection(); }
        public string[] GetAcceptedParentsByName(DataStructureType dst) { return null; }
        public DataStructureObjectType[] GetAcceptedParentsByType(DataStructureType dst) { return null; }
    }

    public class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Pcm600Host <job> [--port <device>] [--baud <rate>] [--parity <None|Even|Odd>] [--address <n>] [--ied <file>] [--file <input>] [--auto [--cancel]]");
                Console.WriteLine("jobs: load wizard import cds application parameters parameter-read parameter-write events records monitor smt crw scl timesync documents hooks");
                return 1;
            }
            string job = args[0];
            string inputFile = null;
            bool auto = false;
            Dictionary<string, string> ied = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--auto") { auto = true; continue; }
                if (a == "--cancel") { DialogAnswerer.FinishWizard = false; continue; }
                if (i + 1 >= args.Length) break;
                string v = args[++i];
                if (a == "--port") ied["Communication_Port"] = v;
                else if (a == "--baud") ied["Baud_Rate"] = v;
                else if (a == "--parity") ied["Parity_"] = v;
                else if (a == "--address") ied["Station_Address"] = v;
                else if (a == "--file") inputFile = Path.GetFullPath(v);
                else if (a == "--ied")
                    foreach (string line in File.ReadAllLines(v))
                        if (line.Contains("=") && !line.StartsWith("#"))
                        {
                            string key = line.Substring(0, line.IndexOf('=')).Trim();
                            string value = line.Substring(line.IndexOf('=') + 1).Trim();
                            if (key.StartsWith("wizard.")) DialogAnswerer.Inputs[key.Substring(7)] = value;
                            else ied[key] = value;
                        }
            }
            if (auto) DialogAnswerer.Start();

            Host host = new Host(ied);
            host.RegisterPackage(AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("package root: " + host.PackageRoot);
            host.LoadPackage();
            Console.WriteLine("factory: " + host.FactoryLocation);
            if (host.ObjectTypes.Length == 0)
            {
                Console.WriteLine("the factory loaded no object type");
                PrintLog();
                return 2;
            }
            host.StartKernel(Path.Combine(Path.GetTempPath(), "Pcm600Host"));
            host.OpenProject("Project1");
            IPCMObjectType objectType = host.ObjectTypes[0];
            // the tools that work on the IED's configuration need it configured: the wizard runs on creation
            host.UserManagement.ShowWizards = Array.IndexOf(new string[] { "wizard", "application", "parameters", "parameter-read", "parameter-write", "crw", "scl", "monitor" }, job) >= 0;
            PCMNavigatorStructureObject nso = host.CreateIed(objectType, objectType.Name + "_1");
            Console.WriteLine("IED: " + nso.Caption + " (" + objectType.Name + ")");
            if (host.UserManagement.ShowWizards)
                Host.PumpUntilClosed(10 * 60 * 1000);

            int result;
            try
            {
                result = Jobs.Run(job, host, objectType, nso, inputFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("job " + job + " failed: " + ex);
                result = 3;
            }
            PrintLog();
            return result;
        }

        /// <summary>The tool messages that the package wrote while the job ran.</summary>
        public static void PrintLog()
        {
            foreach (PCMToolMessage message in PCMToolMessage.Log)
                Console.WriteLine("  [log] " + message.Category + ": " + message.Message);
            PCMToolMessage.ClearLog();
        }
    }

    /// <summary>With --auto, the host plays the user: it takes the wizard's defaults, answers message boxes and closes the
    /// other windows that stay open, printing what they said.</summary>
    public static class DialogAnswerer
    {
        private static Timer timer;
        private static bool busy;

        /// <summary>Whether the user finishes the wizard (else cancels it).</summary>
        public static bool FinishWizard = true;

        /// <summary>What the user types into the wizard's fields (field name, text): the "wizard." lines of --ied.</summary>
        public static readonly Dictionary<string, string> Inputs = new Dictionary<string, string>();

        /// <summary>The texts of the windows answered or closed so far, and the wizard buttons pressed.</summary>
        public static readonly List<string> Seen = new List<string>();

        public static void Start()
        {
            if (timer != null) return;
            timer = new Timer();
            timer.Interval = 500;
            timer.Tick += delegate(object sender, EventArgs e)
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    if (form is DRAVEVIO.PCM.PCMConfigurationWizard.PCMConfigurationWizard)
                    {
                        if (busy) continue;
                        // the user takes the wizard's defaults: Next while it can, then Finish
                        Crownwood.DotNetMagic.Controls.WizardControl wizard = ((DRAVEVIO.PCM.PCMConfigurationWizard.PCMConfigurationWizard)form).GetWizardControl();
                        if (wizard == null || !form.Visible) continue;
                        bool typed = false;
                        foreach (KeyValuePair<string, string> input in Inputs)
                            foreach (Control field in form.Controls.Find(input.Key, true))
                                if (field.Visible && field.Enabled && Enter(field, input.Value))
                                {
                                    Console.WriteLine("  [wizard] " + input.Key + " = " + input.Value);
                                    typed = true;
                                }
                        if (typed) continue;
                        Button button = wizard.NextButton.Visible && wizard.NextButton.Enabled ? wizard.NextButton : wizard.FinishButton;
                        if (!button.Visible || !button.Enabled || !FinishWizard) button = wizard.CancelButton;
                        Seen.Add(wizard.Title + ": " + button.Text);
                        Console.WriteLine("  [wizard] " + wizard.Title + ": " + button.Text);
                        busy = true;
                        try { button.PerformClick(); }
                        finally { busy = false; }
                        continue;
                    }
                    if (!form.Visible) continue;
                    Seen.Add(Texts(form));
                    Console.WriteLine("  [window] " + form.Text + ": " + Texts(form));
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                }
            };
            timer.Start();
        }

        /// <summary>The user enters a value into a field (checks a radio button, picks an item); false when it is there already.</summary>
        private static bool Enter(Control field, string value)
        {
            if (field is RadioButton)
            {
                if (((RadioButton)field).Checked == (value == "true")) return false;
                ((RadioButton)field).Checked = value == "true";
                return true;
            }
            if (field is ComboBox)
            {
                ComboBox list = (ComboBox)field;
                if (list.SelectedItem != null && list.SelectedItem.ToString() == value) return false;
                if (!list.Items.Contains(value)) list.Items.Add(value);
                list.SelectedItem = value;
                return true;
            }
            if (field.Text == value) return false;
            field.Text = value;
            return true;
        }

        private static string Texts(Control control)
        {
            FieldInfo drawnText = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string texts = drawnText != null ? drawnText.GetValue(control) + " " : "";
            foreach (Control child in control.Controls)
            {
                if (child is Label || child is TextBox) texts += child.Text + " ";
                texts += Texts(child);
            }
            return texts.Trim();
        }
    }
}
