/*
 * A wizard dialog that configures one device object by offering a fixed set of pages and filling
 * its composition-code data from product-type XML files. The constructor reads the package path
 * from the registry and builds the controls. SetWizardControl wires the host's Next, Back, Finish
 * and Cancel events, and SetTargetObject stores the target object and resolves the help file.
 * GetWizardPages then builds the page list, and it depends on the target object already being set.
 * ProcessXML loads the shared OrderNumber data first and then this class's own XmlDocument. It
 * fills the per-field code dictionaries and description arrays that the composition controls use.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;
using Microsoft.Win32;
using Microsoft.VisualBasic;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    public partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard
    {
        #region Constants And Readonly Variables

        private const string IED_601_SERIES = "601";
        private const string HELP_FILE_PATH = "Documents";
        private const string HELP_FILE_NAME = "IED Configuration Wizard REx615.chm";
        /// <summary>
        /// The constructor reads the "Path" value under this key into ConnectivityPackagePath,
        /// which is the base folder for the help files and the product-type XML files.
        /// </summary>
        private const string RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1";
        private const string DEFAULT_IED_NAME = "REF601";
        private const string DEFAULT_IED_NAME2 = "BAY1";

        #endregion

        #region Fields

        /// <summary>
        /// Each entry names an XML file "&lt;entry&gt;.xml" under the package path.
        /// Xml_ReadProductTypeCodes replaces this array with the list held by the shared
        /// OrderNumber before loading anything.
        /// </summary>
        private string[] v_ProductTypes = new string[] { "REF601_1.0" };
        private string t_CurrentProductType = "";
        private List<ProductTypeCodeData> l_ProductTypeCodes;
        private Hashtable h_resources = null;
        /// <summary>
        /// Returns the static instance on ConPackUtilities, so every wizard instance reads and
        /// changes the same order-number state.
        /// </summary>
        private OrderNumber OrderNumber { get { return ConPackUtilities.ConPackUtilities.OrderNumber; } }

        /// <summary>
        /// Xml_ReadProductTypeCodes replaces this document and reloads it for each product type, so
        /// afterwards it holds the last file loaded. The composition-code readers and the default
        /// code in ProcessXML all query that last file.
        /// </summary>
        public XmlDocument xDoc = new XmlDocument();
        /// <summary>
        /// Version filter for the XPath queries: only option nodes whose Version attribute equals
        /// this value or "*" are selected.
        /// </summary>
        private string CompositionCodeVersion = "A";
        private readonly int CompositionrCodeLength = 16;

        private string DefaultCompostionCode;
        private Boolean[] ValidCompositionCodeFields;
        private Boolean ConfGenerationCancelOperation;

        private string sIED;

        private string actualType;

        private string[] asIED_arr = new string[0];
        private string[] asStandard_arr = new string[0];
        private string[] asAnalogInputsOutputs_arr = new string[0];
        private string[] asBinaryInputsOutputs_arr = new string[0];
        private string[] asSerialComm_arr = new string[0];
        private string[] asCommProtocol_arr = new string[0];
        private string[] asPowerSupply_arr = new string[0];
        private string[] asReserved_arr = new string[0];
        private string[] asVersion_arr = new string[0];

        /// <summary>
        /// Filled by ProcessXML, one array per Digit group, with the name attribute of every option
        /// in document order.
        /// </summary>
        private string[] asStandardDescriptions = new string[0];
        private string[] asAnalogInputsOutputsDescriptions = new string[0];
        private string[] asBinaryInputsOutputsDescriptions = new string[0];
        private string[] asSerialCommDescriptions = new string[0];
        private string[] asCommProtocolDescriptions = new string[0];
        private string[] asPowerSupplyDescriptions = new string[0];
        private string[] asReservedDescriptions = new string[0];
        private string[] asVersionDescriptions = new string[0];

        private Dictionary<string, string> AnalogInputs_Hashtable = new Dictionary<string, string>();
        private Dictionary<string, string> BinaryInputsOutputs_Hashtable = new Dictionary<string, string>();

        private string actualCompCodeFromIED = string.Empty;
        private string PCMDataLocation = "";

        private int numOfCommunicationWizardPages;

        Stack BackIndex;

        private string ConnectivityPackagePath = string.Empty;
        private string ConPackRootPath = "";
        private string timeOut = "";
        private string communicationFailed = "";
        private string onGoingOperation = "";
        private bool _isScanGenClick = true;

        private IPCMNavigatorStructureObject nso;
        /// <summary>
        /// Both offset arrays are created zero-filled only in the four-page layout of
        /// InitializeWizardPageArray; in the two-page layout they stay null.
        /// </summary>
        private int[] WizardPageOnlineOffsetValues;
        private int[] WizardPageOfflineOffsetValues;

        Dictionary<string, string> _dicVersions = new Dictionary<string,string>();
        /// <summary>
        /// Filled by Xml_ReadProductTypeCodes and keyed by code, with the option name as the value.
        /// They are reassigned for each product-type file, so the values from the last file remain.
        /// </summary>
        Dictionary<string, string> aIED = new Dictionary<string, string>();
        Dictionary<string, string> aStandard = new Dictionary<string, string>();
        Dictionary<string, string> aAnalogInputsOutputs = new Dictionary<string, string>();
        Dictionary<string, string> aBinaryInputsOutputs = new Dictionary<string, string>();
        Dictionary<string, string> aSerialComm = new Dictionary<string, string>();
        Dictionary<string, string> aCommProtocol = new Dictionary<string, string>();
        Dictionary<string, string> aPowerSupply = new Dictionary<string, string>();
        Dictionary<string, string> aReserved = new Dictionary<string, string>();
        Dictionary<string, string> aVersion = new Dictionary<string, string>();

        /// <summary>
        /// Lookup from a two-character code to its communication display text; several codes map to
        /// the same text.
        /// </summary>
        Dictionary<string, string> communicationOptions = new Dictionary<string, string>() 
        { 
            { "XE", "RS485 + MODBUS RTU"},
            { "XF", "RS485 + MODBUS RTU"},
            { "XG", "RS485 + MODBUS RTU"},
            { "NH", "RS485+MODBUS+IEC103 RTU"},
            { "BH", "RS485+MODBUS+IEC103 RTU"},
            { "NI", "RS485 + MODBUS RTU"},
            { "BI", "RS485 + MODBUS RTU"}
        };

        private IPCMConfigurationWizard communicationWizard;
        private Crownwood.DotNetMagic.Controls.WizardPage[] wizardPages;
        private Crownwood.DotNetMagic.Controls.WizardPage[] importedWizardPages;
        /// <summary>
        /// Marked volatile so that a thread reading these references sees the latest reference
        /// another thread assigned.
        /// </summary>
        private volatile DRAVEVIO.PCM.PCMInterfaces.Communication.PCMParameterDescription[] jobDesc;
        private volatile DRAVEVIO.PCM.PCMInterfaces.Communication.ParameterJobStatus jobStatus;
        private IPCMConfigurationWizardControl parentWizard;
        ProgressIndication progress;
        /// <summary>
        /// Created unsignaled in Init, so each SetTargetObject call replaces it with a fresh event.
        /// </summary>
        private ManualResetEvent mre;
        private ConPackUtilities.ConPackUtilities conpackUtilities;
        private bool onlinePathSelected;
        bool stnAdrCallFrmNxtClck = true;
        private DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();

        #endregion

        private HelpProvider helpProvider1;
        private GroupBox groupBox1;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private OpenFileDialog ADopenFileDialog;
        private TextBox adFileNameTextBox;
        private PrintPreviewDialog printPreviewDialog1;
        private Label TestResultLabel;
        private Form ThisForm;
        private CommunicationHelper commHelper;
        private bool isCompositionCodeGeneratedAtleastOnce;
        private bool isScanSuccessfullAtleastOnce;
        private bool _scanButtonEnabled;
        private bool _isVersionEditable;
        private bool _isStandardEditable;
        private Crownwood.DotNetMagic.Controls.WizardPage OnlineOfflinePage;
        private GroupBox ConfigurationModeGroupBox;
        private Label label1;
        private RadioButton OnlineRadioButton;
        private RadioButton OfflineRadioButton;
        private Crownwood.DotNetMagic.Controls.WizardPage ProductTypeCodePage;
        private Label lbl_titl_bu;
        private Label lbl_titl_ptc;
        private Label lbl_titl_oc;
        private Label lbl_titl_fun;
        private RichTextBox rxtProdTypeCode;
        private ComboBox cmbBasicUnit;
        private DataGridView dgvOptCodes;
        private DataGridViewTextBoxColumn OptCodeDesc;
        private DataGridViewTextBoxColumn OptCode;
        private Button btn_Generate;
        private bool isInValid=false;
        private Crownwood.DotNetMagic.Controls.WizardPage CompositionSelectionPage;
        private Label lblNote;
        private Crownwood.DotNetMagic.Controls.WizardPage GenerateConfPage;
        private Label GenerateLabel;
        private Button GenerateButton;
        private Crownwood.DotNetMagic.Controls.WizardPage FinishPage;
        private System.ComponentModel.IContainer components;
        private Crownwood.DotNetMagic.Controls.WizardPage TestCommunicationPage;
        private Button testCommButton;
        private Label testCommLabel;
        private Label label2;
        private System.ComponentModel.Container txtContextMenuComponents;
        private ContextMenuStrip txtContextMenuStrip;
        private ToolStripMenuItem txtCopyStripMenuItem;
        private ToolStripMenuItem txtPasteStripMenuItem;
        private System.ComponentModel.Container cmbContextMenuComponents;
        private ContextMenuStrip cmbContextMenuStrip;
        private ToolStripMenuItem cmbCopyStripMenuItem;
        private ToolStripMenuItem cmbPasteStripMenuItem;
        private Label lblRL2;
        private Label lblRL1;
        private Label lblSensorRating;
        private ComboBox cmbRL2;
        private ComboBox cmbRL1;
        private GroupBox grpIEDComposition;
        private GroupBox grpConfiguration;
        private Label lblBasicConfUpload;
        private ComboBox cmbBasicConfUpload;
        private ContextMenuStrip cmsEmpty;
        private Label lblIEDVariant;
        private ComboBox cmbStandard;       
        private WTextBox txtRelayName;      
        private Label label3;
        private WTextBox txtStandard;
        private WTextBox txtCommProtocol;
        private WTextBox txtSerialComm;
        private WTextBox txtBinaryInputOutput;
        private WTextBox txtPowerSupply;
        private WTextBox txtVersion;
        private ComboBox cmbAnalogInputOutput;
        private Label lblAnalogInputOutput;
        private Label lblSerialComm;
        private ComboBox cmbBinaryInputOutput;
        private Label lblBinaryInputOutput;
        private ComboBox cmbPowerSupply;
        private Label lblPowerSupply;
        private ComboBox cmbCommProtocol;
        private Label lblCommProtocol;
        private ComboBox cmbSerialComm;
        private ComboBox cmbVersion;
        private Label lblVersion;
        private WTextBox txtAnalogInputOutput;
        private Label lblVersionVal;
        private Label lblPowerSupplyVal;
        private Label lblCommProtocolVal;
        private Label lblSerialCommVal;
        private Label lblBinaryInputOutputVal;
        private Label lblAnalogInputOutputVal;
        private Label lblStandardVal;
        private Label lbl_ocFuncs;
        private ComboBox cmbIED;
        private Label lblIED;
        private Crownwood.DotNetMagic.Controls.WizardPage CommunicationProtocolPage;
        private GroupBox groupBox2;
        private ComboBox cmbCommPortCommProtocolPage;
        private Label lblCommPortCommProtocolPage;
        private ComboBox cmbBaudRate;
        private Label lblBaudRate;
        private ComboBox cmbParity;
        private Label lblParity;
        private Label lblStationAddress;
        private MaskedTextBox mTxtStationAddress;
        private Label lblIEDVal;
        private Label lblIEDVersn;
        private Label lblIEDType;
        private TextBox txtbxIEDType;
        private Label LblOdrNumber;
        private Label lblStnAddr;
        private TextBox txtbxOdrNumber;
        private TextBox txtbxStnAddr;
        private TextBox txtbxIEDVersn;

        /// <summary>
        /// Reads the localized timeout and error texts before the controls are built.
        /// Registry.GetValue returns null when the key is missing, and with a null default it also
        /// returns null when the value is missing. In either case the ToString call throws, so
        /// construction requires the registry entry. The communication sub-wizard is created last;
        /// SetWizardControl and SetTargetObject forward to it.
        /// </summary>
        public ConfigurationWizard()
        {
            this.conpackUtilities = new ConPackUtilities.ConPackUtilities();
            this.commHelper = new CommunicationHelper();
            this.timeOut = resourceManager.GetString("timeout");
            this.communicationFailed = resourceManager.GetString("communicationError");
            this.BackIndex = new Stack();
            this.ConnectivityPackagePath = Registry.GetValue(RegPath, "Path", null).ToString();
            InitializeComponent();
            InitializeOrderCodeCtrl_locations();
            this.communicationWizard = new CommunicationConfigWizard();
            this.ThisForm = this;
        }

        /// <summary>
        /// Container components are released only for an explicit dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The target must be non-null, because its Kernel and the communication sub-wizard are
        /// used before the null check below. parentWizard is written to, so SetWizardControl has to
        /// run first. Init runs last because it needs nso for the help path.
        /// </summary>
        public void SetTargetObject(IPCMNavigatorStructureObject nso)
        {
            sIED = "";
            this.nso = nso;
            this.PCMDataLocation = this.nso.Kernel.PCMDataLocation;
            this.communicationWizard.SetTargetObject(nso);
              // sIED keeps the empty string when the object has no IEDType property.
              if (nso != null && nso.Dso.HasProperty("IEDType"))
                sIED = nso.Dso.GetPropertyValue("IEDType").ToString();
              if (this.nso.PCMObjectType.Name != null)
              {
                  // The chained assignment gives both this wizard's control and the host control
                  // the same title: the object type name followed by a localized suffix.
                  this.wizardControl.Title = parentWizard.Title = this.nso.PCMObjectType.Name + " " + resourceManager.GetString("configurationWizard");
              }
            // Initialize Other Items
            this.Init();
        }

        /// <summary>
        /// Needs SetTargetObject first, since InitializeWizardPageArray reads nso.Kernel. Calling
        /// it again rebuilds the array and replaces the control's pages instead of appending to
        /// them.
        /// </summary>
        public WizardPage[] GetWizardPages()
        {
            InitializeComponent_resources();
            this.InitializeWizardPageArray();
            this.AddWizardPagesToWizardControl();
            return this.wizardPages;
        }

        /// <summary>
        /// Each call adds another subscription to the host events, so calling it twice would run
        /// every handler twice. The same host is passed to the communication sub-wizard, and the
        /// Finish button starts hidden.
        /// </summary>
        public void SetWizardControl(IPCMConfigurationWizardControl wizardControl)
        {
            this.parentWizard = wizardControl;

            this.parentWizard.NextClick += new System.ComponentModel.CancelEventHandler(this.wizardControl_NextClick);
            this.parentWizard.BackClick += new System.ComponentModel.CancelEventHandler(this.wizardControl_BackClick);
            this.parentWizard.FinishClick += new System.EventHandler(this.wizardControl_FinishClick);
            this.parentWizard.CancelClick += new System.EventHandler(this.wizardControl_CancelClick);

            this.communicationWizard.SetWizardControl(parentWizard);
            this.parentWizard.ShowFinishButton = Crownwood.DotNetMagic.Controls.Status.No;
        }

        /// <summary>
        /// The root path keeps all split segments except the last two. For example, "C:\A\B\C\"
        /// splits on the platform separator into five parts ("C:", "A", "B", "C", ""), and joining
        /// the first three gives "C:\A\B". Without the trailing separator the result is one level
        /// higher, "C:\A".
        /// </summary>
        private void Init()
        {
            //Parse the ConnectivityPackagePath for ConnectivityPackageRoot access
            String str = Path.DirectorySeparatorChar.ToString();
            char[] delimiter = str.ToCharArray();
            string[] split = null;
            split = ConnectivityPackagePath.Split(delimiter);
            if (split.Length > 0)
            {
                ConPackRootPath = String.Join(str, split, 0, split.Length - 2);
            }

            mre = new ManualResetEvent(false);

            string HelpPath = "";
            try
            {
                if (nso != null)
                {
                    // The help file is tried in this order: language with the object's standard,
                    // then language with "IEC", then "EN" with the standard, then "EN" with "IEC".
                    // The last candidate is kept even if it does not exist, and with a null nso
                    // the help namespace becomes the empty string.
                    HelpPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.ConnectivityPackagePath, HELP_FILE_PATH), ConPackUtilities.ConPackUtilities.GetLanguage(this.nso)), ConPackUtilities.ConPackUtilities.GetStandard(this.nso)), HELP_FILE_NAME);
                    if (!File.Exists(HelpPath))
                    {
                        HelpPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.ConnectivityPackagePath, HELP_FILE_PATH), ConPackUtilities.ConPackUtilities.GetLanguage(this.nso)), "IEC"), HELP_FILE_NAME);
                        if (!File.Exists(HelpPath))
                        {
                            HelpPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.ConnectivityPackagePath, HELP_FILE_PATH), "EN"), ConPackUtilities.ConPackUtilities.GetStandard(this.nso)), HELP_FILE_NAME);
                        }
                        if (!File.Exists(HelpPath))
                        {
                            HelpPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.ConnectivityPackagePath, HELP_FILE_PATH), "EN"), "IEC"), HELP_FILE_NAME);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the path creates an error-category PCMToolMessage and
                // is rethrown with the localized text, keeping the original exception as the inner
                // one.
                new PCMToolMessage(resourceManager.GetString("noLocalization"), Category.Error);
                throw new Exception(resourceManager.GetString("noLocalization"), ex);
            }
            helpProvider1.HelpNamespace = HelpPath;
        }

        /// <summary>
        /// In this method a definition of wizardPages is done.
        /// </summary>
        private void InitializeWizardPageArray()
        {
            if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                this.numOfCommunicationWizardPages = 4;

            if (this.numOfCommunicationWizardPages == 0)
            {
                this.wizardPages = new WizardPage[2];
                this.wizardPages[0] = CompositionSelectionPage;
                this.wizardPages[1] = FinishPage;
            }
            else
            {
                this.wizardPages = new WizardPage[4];
                this.wizardPages[0] = OnlineOfflinePage;
                // Places the online/offline page at a fixed location inside the control.
                this.wizardPages[0].Location = new Point(429, 100);
                this.wizardPages[1] = this.CommunicationProtocolPage;
                this.wizardPages[2] = CompositionSelectionPage;
                this.wizardPages[3] = FinishPage;

                WizardPageOnlineOffsetValues = new int[this.wizardPages.Length];
                for (int i = 0; i < WizardPageOnlineOffsetValues.Length; i++)
                    WizardPageOnlineOffsetValues[i] = 0;

                WizardPageOfflineOffsetValues = new int[this.wizardPages.Length];
                for (int i = 0; i < WizardPageOfflineOffsetValues.Length; i++)
                    WizardPageOfflineOffsetValues[i] = 0;
            }
        }

        private void AddWizardPagesToWizardControl()
        {
            // Clearing first makes repeated calls replace the pages rather than add to them; the
            // first page is then selected.
            this.wizardControl.WizardPages.Clear();
            this.wizardControl.WizardPages.AddRange(this.wizardPages);

            wizardControl.SelectedIndex = 0;
        }       

        #region Read Product Type Codes XML

        /// <summary>
        /// Setting XmlResolver to null keeps Load from resolving external resources such as DTDs.
        /// Each XPath picks a Digit by its Location attribute, and some Locations span two
        /// positions, such as '4+5'. Any failure, such as a missing file, node or attribute, ends
        /// the loop and shows a message box with the exception text. Dictionaries already assigned
        /// keep the values they had.
        /// </summary>
        private void Xml_ReadProductTypeCodes()
        {
            string xmlFilePath = "";
            xDoc = new XmlDocument();
            xDoc.XmlResolver = null;

            try
            {
                v_ProductTypes = ConPackUtilities.ConPackUtilities.OrderNumber.v_ProductTypes;

                foreach (string s in v_ProductTypes)
                {
                    xmlFilePath = Path.Combine(ConnectivityPackagePath, s + ".xml");
                    xDoc.Load(xmlFilePath);

                    // Basic units use the BasicUnitCode and Name attributes, while the digit
                    // options use value and name.
                    aIED = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/BasicUnits", new string[] { "BasicUnitCode", "Name" });
                    aStandard = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '1']", new string[] { "value", "name" });
                    aAnalogInputsOutputs = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '2+3']", new string[] { "value", "name" });
                    aBinaryInputsOutputs = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '4+5']", new string[] { "value", "name" });
                    aSerialComm = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '6']", new string[] { "value", "name" });
                    aCommProtocol = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '7']", new string[] { "value", "name" });
                    aPowerSupply = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '8']", new string[] { "value", "name" });
                    aVersion = xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '9']", new string[] { "value", "name" });
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(resourceManager.GetString("prodTypeKeyDataInitFailure") + " " + ex.Message);
            }

        }

        #endregion

        #region General Utility Methods

        /// <summary>
        /// Stores the version as "&lt;item&gt;.&lt;service pack&gt;"; for example, "A" and "B" give
        /// "A.B". The property spec is created first when missing, and any exception is swallowed,
        /// so the caller never learns of a failure.
        /// </summary>
        private void SetIEDversion(string strItem, string strServicePack)
        {
            try
            {
                if (!this.nso.Dso.HasProperty("IEDVersion"))
                {
                    this.nso.Dso.CreatePropertySpec(new PropertySpec("IEDVersion", typeof(String)));
                }
                this.nso.Dso.SetPropertyValue("IEDVersion", strItem + "." + strServicePack);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies every entry of a .resources file into a Hashtable. If the file is not found the
        /// method reports it and returns null, because the reader throws before ht is created.
        /// Other exceptions, including a duplicate key from Hashtable.Add, propagate. The finally
        /// block still closes the reader.
        /// </summary>
        private Hashtable ReadResources(string path)
        {
            IResourceReader reader = null;
            Hashtable ht = null;
            try
            {
                reader = new ResourceReader(path);
                System.Collections.IDictionaryEnumerator enu = reader.GetEnumerator();

                ht = new Hashtable();
                while (enu.MoveNext())
                {
                    ht.Add(enu.Key, enu.Value);
                }
            }
            catch (System.IO.FileNotFoundException e)
            {
                new PCMToolMessage(e.Message, Category.Error);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return ht;
        }

        private string[] Xml_ReadCompositionCode_Options(string id)
        {
            string xPath = "//ProductTypeCode/OrderCodes/Digit[@Group='" + id + "']/*[@Version='" + this.CompositionCodeVersion + "' or @Version='*']";           
            List<string> rtnOptions = new List<string>();
            XmlNodeList nodes = xDoc.SelectNodes(xPath);
            foreach (XmlNode theNode in nodes)
            {
                if (theNode.Attributes["Id"] != null)
                {
                    rtnOptions.Add(theNode.Attributes["Id"].Value.ToString());
                }
            }
            return rtnOptions.ToArray();
        }

        /// <summary>
        /// Unlike the option and code readers, no Version filter applies here: the name of every
        /// child of the group is returned, whatever its version.
        /// </summary>
        private string[] Xml_ReadCompositionCode_Descriptions(string id)
        {
            string xPath = "//ProductTypeCode/OrderCodes/Digit[@Group='" + id + "']";
            List<string> rtnOptions = new List<string>();
            XmlNodeList nodes = xDoc.SelectNodes(xPath);

            foreach (XmlNode ndGroup in nodes)
            {
                if (ndGroup.ChildNodes != null)
                {
                    foreach (XmlNode ndOption in ndGroup.ChildNodes)
                    {
                        if (ndOption.Attributes["name"] != null)
                            rtnOptions.Add(ndOption.Attributes["name"].Value);
                    }
                }
            }

            return rtnOptions.ToArray();
        }

        /// <summary>
        /// Uses the same version-filtered query as the option reader but returns the OptionCode
        /// attribute, again skipping nodes that lack it.
        /// </summary>
        private string[] Xml_ReadCompositionCode_ProductTypeCodes(string id)
        {
            string xPath = "//ProductTypeCode/OrderCodes/Digit[@Group='" + id + "']/*[@Version='" + this.CompositionCodeVersion + "' or @Version='*']";
            List<string> rtnOptions = new List<string>();
            XmlNodeList nodes = xDoc.SelectNodes(xPath);
            foreach (XmlNode theNode in nodes)
            {
                if (theNode.Attributes["OptionCode"] != null)
                {
                    rtnOptions.Add(theNode.Attributes["OptionCode"].Value.ToString());
                }
            }
            return rtnOptions.ToArray();
        }

        /// <summary>
        /// Here id is an element name under ValidOrderCodes, not a Group attribute. The text
        /// content of each version-matching child is returned as one rule string.
        /// </summary>
        private List<string> Xml_ReadCompositionCode_Rules(string id)
        {
            string xPath = "//ProductTypeCode/ValidOrderCodes/" + id + "/*[@Version='" + this.CompositionCodeVersion + "' or @Version='*']";
            List<string> rtnOptions = new List<string>();
            XmlNodeList nodes = xDoc.SelectNodes(xPath);
            foreach (XmlNode ValidNode in nodes)
            {
                if (ValidNode.InnerText != null)
                {
                    rtnOptions.Add(ValidNode.InnerText);
                }
            }
            return rtnOptions;
        }

        #endregion

        #region Setup Data

        /// <summary>
        /// The order matters. Init_ProductTypes must fill the shared product-type list before
        /// Xml_ReadProductTypeCodes copies it, and the description reads then query xDoc as left by
        /// that load. The "Communication" group feeds the serial-communication descriptions, and
        /// "Application_Configuration" feeds the protocol descriptions.
        /// </summary>
        private void ProcessXML()
        {
            ConPackUtilities.ConPackUtilities.OrderNumber.Init_ProductTypes(nso);
            ConPackUtilities.ConPackUtilities.OrderNumber.Xml_LoadProductTypeCodesDoc(nso, ConnectivityPackagePath);
            ConPackUtilities.ConPackUtilities.OrderNumber.Xml_ReadOrderCode_Versions();
            this.Xml_ReadProductTypeCodes();

            this.asStandardDescriptions = this.Xml_ReadCompositionCode_Descriptions("Standard");
            this.asAnalogInputsOutputsDescriptions = this.Xml_ReadCompositionCode_Descriptions("Analog_Inputs_Outputs");
            this.asBinaryInputsOutputsDescriptions = this.Xml_ReadCompositionCode_Descriptions("Binary_Inputs_Outputs");
            this.asSerialCommDescriptions = this.Xml_ReadCompositionCode_Descriptions("Communication");
            this.asCommProtocolDescriptions = this.Xml_ReadCompositionCode_Descriptions("Application_Configuration");
            this.asPowerSupplyDescriptions = this.Xml_ReadCompositionCode_Descriptions("Power_Supply");
            this.asReservedDescriptions = this.Xml_ReadCompositionCode_Descriptions("Reserved");
            this.asVersionDescriptions = this.Xml_ReadCompositionCode_Descriptions("Version");

            // The default composition code is the OrderCode attribute of the Default element.
            this.DefaultCompostionCode = this.xml_ReadOrderCodes(ref this.xDoc, "/ProductTypeCode/Default", "OrderCode");
            // The controls are filled only when no composition code has been generated yet, so a
            // rerun keeps a code the user already produced.
            if (!this.isCompositionCodeGeneratedAtleastOnce)
            PopulateCompositionCodeControls();
        }

        /// <summary>
        /// Builds a dictionary from the children of the single node at xPath, using attribs[0] as
        /// the key and attribs[1] as the value. When a key repeats the first child wins: children
        /// with value "N" named "P" and then "Q" give {"N": "P"}. A missing node, or a child
        /// lacking either attribute, throws a NullReferenceException.
        /// </summary>
        private Dictionary<string, string> xml_ReadOrderCodes(ref XmlDocument xDoc, string xPath, string[] attribs)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            XmlNode node = xDoc.SelectSingleNode(xPath);
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Attributes[attribs[0].ToString()].Value.ToString() !=null && !dic.ContainsKey(n.Attributes[attribs[0].ToString()].Value.ToString()))
                {
                dic.Add(n.Attributes[attribs[0].ToString()].Value.ToString(), n.Attributes[attribs[1].ToString()].Value.ToString());
                }
            }
            return dic;
        }

        /// <summary>
        /// Returns the named attribute of the single node at xPath. It throws a
        /// NullReferenceException when the node or the attribute is missing rather than returning
        /// the empty string.
        /// </summary>
        private string xml_ReadOrderCodes(ref XmlDocument xDoc, string xPath, string attribute)
        {
            string res = string.Empty;
            XmlNode node = xDoc.SelectSingleNode(xPath);
            if (node.Attributes[attribute].Value.ToString() != null)
            {
                res = node.Attributes[attribute].Value.ToString();
            }
            return res;
        }
        #endregion
    }
}
