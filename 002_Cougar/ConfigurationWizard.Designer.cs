using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;
using System.Resources;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;



namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    /// <summary>
    /// This class implements the Configuration Wizard for the
    /// interface IPCMConfigurationWizard
    /// </summary>
    public        partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationWizard));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.OnlineOfflinePage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.label1 = new System.Windows.Forms.Label();
            this.ConfigurationModeGroupBox = new System.Windows.Forms.GroupBox();
            this.OfflineRadioButton = new System.Windows.Forms.RadioButton();
            this.OnlineRadioButton = new System.Windows.Forms.RadioButton();
            this.ProductTypeCodePage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.lbl_titl_ptc = new System.Windows.Forms.Label();
            this.lbl_titl_bu = new System.Windows.Forms.Label();
            this.lbl_titl_oc = new System.Windows.Forms.Label();
            this.lbl_titl_fun = new System.Windows.Forms.Label();
            this.rxtProdTypeCode = new System.Windows.Forms.RichTextBox();
            this.cmbBasicUnit = new System.Windows.Forms.ComboBox();
            this.dgvOptCodes = new System.Windows.Forms.DataGridView();
            this.OptCodeDesc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.OptCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btn_Generate = new System.Windows.Forms.Button();
            this.CompositionSelectionPage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.txtAnalogInputOutput = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.txtVersion = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.txtPowerSupply = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.txtCommProtocol = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.txtSerialComm = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.txtBinaryInputOutput = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.txtStandard = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.grpConfiguration = new System.Windows.Forms.GroupBox();
            this.lblBasicConfUpload = new System.Windows.Forms.Label();
            this.cmbBasicConfUpload = new System.Windows.Forms.ComboBox();
            this.lblRL2 = new System.Windows.Forms.Label();
            this.grpIEDComposition = new System.Windows.Forms.GroupBox();
            this.lblIEDVal = new System.Windows.Forms.Label();
            this.cmbIED = new System.Windows.Forms.ComboBox();
            this.lblIED = new System.Windows.Forms.Label();
            this.lblVersionVal = new System.Windows.Forms.Label();
            this.lblPowerSupplyVal = new System.Windows.Forms.Label();
            this.lblCommProtocolVal = new System.Windows.Forms.Label();
            this.lblSerialCommVal = new System.Windows.Forms.Label();
            this.lblBinaryInputOutputVal = new System.Windows.Forms.Label();
            this.lblAnalogInputOutputVal = new System.Windows.Forms.Label();
            this.lblStandardVal = new System.Windows.Forms.Label();
            this.cmbVersion = new System.Windows.Forms.ComboBox();
            this.lblVersion = new System.Windows.Forms.Label();
            this.cmbPowerSupply = new System.Windows.Forms.ComboBox();
            this.lblPowerSupply = new System.Windows.Forms.Label();
            this.cmbCommProtocol = new System.Windows.Forms.ComboBox();
            this.lblCommProtocol = new System.Windows.Forms.Label();
            this.cmbSerialComm = new System.Windows.Forms.ComboBox();
            this.lblSerialComm = new System.Windows.Forms.Label();
            this.cmbBinaryInputOutput = new System.Windows.Forms.ComboBox();
            this.lblBinaryInputOutput = new System.Windows.Forms.Label();
            this.cmbAnalogInputOutput = new System.Windows.Forms.ComboBox();
            this.lblAnalogInputOutput = new System.Windows.Forms.Label();
            this.lblIEDVariant = new System.Windows.Forms.Label();
            this.cmbStandard = new System.Windows.Forms.ComboBox();
            this.lblRL1 = new System.Windows.Forms.Label();
            this.lblSensorRating = new System.Windows.Forms.Label();
            this.cmbRL2 = new System.Windows.Forms.ComboBox();
            this.cmbRL1 = new System.Windows.Forms.ComboBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.lbl_ocFuncs = new System.Windows.Forms.Label();
            this.txtRelayName = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.WTextBox();
            this.GenerateConfPage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.FinishPage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.txtbxOdrNumber = new System.Windows.Forms.TextBox();
            this.txtbxStnAddr = new System.Windows.Forms.TextBox();
            this.txtbxIEDVersn = new System.Windows.Forms.TextBox();
            this.txtbxIEDType = new System.Windows.Forms.TextBox();
            this.LblOdrNumber = new System.Windows.Forms.Label();
            this.lblStnAddr = new System.Windows.Forms.Label();
            this.lblIEDVersn = new System.Windows.Forms.Label();
            this.lblIEDType = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TestCommunicationPage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.TestResultLabel = new System.Windows.Forms.Label();
            this.testCommLabel = new System.Windows.Forms.Label();
            this.testCommButton = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.cmsEmpty = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ADopenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.CommunicationProtocolPage = new Crownwood.DotNetMagic.Controls.WizardPage();
            this.cmbParity = new System.Windows.Forms.ComboBox();
            this.lblParity = new System.Windows.Forms.Label();
            this.cmbBaudRate = new System.Windows.Forms.ComboBox();
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.cmbCommPortCommProtocolPage = new System.Windows.Forms.ComboBox();
            this.lblCommPortCommProtocolPage = new System.Windows.Forms.Label();
            this.mTxtStationAddress = new System.Windows.Forms.MaskedTextBox();
            this.lblStationAddress = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.adFileNameTextBox = new System.Windows.Forms.TextBox();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.GenerateButton = new System.Windows.Forms.Button();
            this.GenerateLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.OnlineOfflinePage.SuspendLayout();
            this.ConfigurationModeGroupBox.SuspendLayout();
            this.ProductTypeCodePage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOptCodes)).BeginInit();
            this.CompositionSelectionPage.SuspendLayout();
            this.grpConfiguration.SuspendLayout();
            this.grpIEDComposition.SuspendLayout();
            this.GenerateConfPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.FinishPage.SuspendLayout();
            this.TestCommunicationPage.SuspendLayout();
            this.CommunicationProtocolPage.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtContextMenuStrip
            // 
            this.txtContextMenuComponents = new System.ComponentModel.Container();
            this.txtContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(txtContextMenuComponents);
            this.txtCopyStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.txtPasteStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // cmbContextMenuStrip
            // 
            this.cmbContextMenuComponents = new System.ComponentModel.Container();
            this.cmbContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(cmbContextMenuComponents);
            this.cmbCopyStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmbPasteStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // wizardControl
            // 
            this.wizardControl.HeaderPanel.BackColor = System.Drawing.SystemColors.Window;
            this.wizardControl.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.wizardControl.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.wizardControl.HeaderPanel.Name = "_panelTop";
            this.wizardControl.HeaderPanel.Size = new System.Drawing.Size(455, 0);
            this.wizardControl.HeaderPanel.TabIndex = 1;
            this.helpProvider1.SetHelpKeyword(this.wizardControl, "DRAVEVIO.FI.ConfigurationWizard.IEDConfigurationWizard.html");
            this.helpProvider1.SetHelpNavigator(this.wizardControl, System.Windows.Forms.HelpNavigator.Topic);
            this.wizardControl.SelectedIndex = 0;
            this.helpProvider1.SetShowHelp(this.wizardControl, true);
            this.wizardControl.Size = new System.Drawing.Size(455, 418);
            this.wizardControl.Title = "REF601 Configuration Wizard";
            this.wizardControl.TrailerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.wizardControl.TrailerPanel.Location = new System.Drawing.Point(0, 371);
            this.wizardControl.TrailerPanel.Name = "_panelBottom";
            this.wizardControl.TrailerPanel.Size = new System.Drawing.Size(455, 47);
            this.wizardControl.TrailerPanel.TabIndex = 2;
            this.wizardControl.WizardPages.AddRange(new Crownwood.DotNetMagic.Controls.WizardPage[] {
            this.CompositionSelectionPage,
            this.CommunicationProtocolPage,
            this.OnlineOfflinePage,
            this.FinishPage,
            this.GenerateConfPage,
            this.ProductTypeCodePage,
            this.TestCommunicationPage});
            this.wizardControl.CancelClick += new System.EventHandler(this.wizardControl_CancelClick);
            // 
            // OnlineOfflinePage
            // 
            this.OnlineOfflinePage.CaptionTitle = "Configuration mode selection page";
            this.OnlineOfflinePage.Controls.Add(this.label1);
            this.OnlineOfflinePage.Controls.Add(this.ConfigurationModeGroupBox);
            this.OnlineOfflinePage.FullPage = false;
            this.helpProvider1.SetHelpKeyword(this.OnlineOfflinePage, "DRAVEVIO.FI.ConfigurationWizard.SelectingOnlineOrOfflineMode.html");
            this.helpProvider1.SetHelpNavigator(this.OnlineOfflinePage, System.Windows.Forms.HelpNavigator.Topic);
            this.OnlineOfflinePage.InactiveBackColor = System.Drawing.Color.Empty;
            this.OnlineOfflinePage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.OnlineOfflinePage.InactiveTextColor = System.Drawing.Color.Empty;
            this.OnlineOfflinePage.Location = new System.Drawing.Point(0, 0);
            this.OnlineOfflinePage.Name = "OnlineOfflinePage";
            this.OnlineOfflinePage.SelectBackColor = System.Drawing.Color.Empty;
            this.OnlineOfflinePage.Selected = false;
            this.OnlineOfflinePage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.OnlineOfflinePage.SelectTextColor = System.Drawing.Color.Empty;
            this.helpProvider1.SetShowHelp(this.OnlineOfflinePage, true);
            this.OnlineOfflinePage.Size = new System.Drawing.Size(455, 371);
            this.OnlineOfflinePage.SubTitle = "Configuration mode selection page";
            this.OnlineOfflinePage.TabIndex = 3;
            this.OnlineOfflinePage.Title = "Configuration mode selection page";
            this.OnlineOfflinePage.ToolTip = "Page";
            this.OnlineOfflinePage.Visible = false;
            this.OnlineOfflinePage.Enter += new System.EventHandler(this.OnlineOfflinePage_Enter);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(455, 283);
            this.label1.TabIndex = 1;
            this.label1.Text = "This wizard helps you to create configuration for your IED. Configuration wizard sets the basic hardware and communication properties. The configuration can be made either online or offline.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ConfigurationModeGroupBox
            // 
            this.ConfigurationModeGroupBox.Controls.Add(this.OfflineRadioButton);
            this.ConfigurationModeGroupBox.Controls.Add(this.OnlineRadioButton);
            this.ConfigurationModeGroupBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ConfigurationModeGroupBox.Location = new System.Drawing.Point(0, 283);
            this.ConfigurationModeGroupBox.Name = "ConfigurationModeGroupBox";
            this.ConfigurationModeGroupBox.Size = new System.Drawing.Size(455, 88);
            this.ConfigurationModeGroupBox.TabIndex = 0;
            this.ConfigurationModeGroupBox.TabStop = false;
            this.ConfigurationModeGroupBox.Text = "Configuration mode";
            // 
            // OfflineRadioButton
            // 
            this.OfflineRadioButton.Checked = true;
            this.helpProvider1.SetHelpKeyword(this.OfflineRadioButton, "DRAVEVIO.FI.ConfigurationWizard.SelectingOnlineOrOfflineMode.html");
            this.helpProvider1.SetHelpNavigator(this.OfflineRadioButton, System.Windows.Forms.HelpNavigator.Topic);
            this.OfflineRadioButton.Location = new System.Drawing.Point(8, 56);
            this.OfflineRadioButton.Name = "OfflineRadioButton";
            this.helpProvider1.SetShowHelp(this.OfflineRadioButton, true);
            this.OfflineRadioButton.Size = new System.Drawing.Size(144, 24);
            this.OfflineRadioButton.TabIndex = 1;
            this.OfflineRadioButton.TabStop = true;
            this.OfflineRadioButton.Text = "Offline configuration";
            this.OfflineRadioButton.CheckedChanged += new System.EventHandler(this.OfflineRadioButton_CheckedChanged);
            // 
            // OnlineRadioButton
            // 
            this.helpProvider1.SetHelpKeyword(this.OnlineRadioButton, "DRAVEVIO.FI.ConfigurationWizard.SelectingOnlineOrOfflineMode.html");
            this.helpProvider1.SetHelpNavigator(this.OnlineRadioButton, System.Windows.Forms.HelpNavigator.Topic);
            this.OnlineRadioButton.Location = new System.Drawing.Point(8, 24);
            this.OnlineRadioButton.Name = "OnlineRadioButton";
            this.helpProvider1.SetShowHelp(this.OnlineRadioButton, true);
            this.OnlineRadioButton.Size = new System.Drawing.Size(144, 24);
            this.OnlineRadioButton.TabIndex = 0;
            this.OnlineRadioButton.Text = "Online configuration";
            this.OnlineRadioButton.CheckedChanged += new System.EventHandler(this.OnlineRadioButton_CheckedChanged);
            // 
            // ProductTypeCodePage
            // 
            this.ProductTypeCodePage.CaptionTitle = "Product Type Code selection page";
            this.ProductTypeCodePage.Controls.Add(this.lbl_titl_ptc);
            this.ProductTypeCodePage.Controls.Add(this.lbl_titl_bu);
            this.ProductTypeCodePage.Controls.Add(this.lbl_titl_oc);
            this.ProductTypeCodePage.Controls.Add(this.lbl_titl_fun);
            this.ProductTypeCodePage.Controls.Add(this.rxtProdTypeCode);
            this.ProductTypeCodePage.Controls.Add(this.cmbBasicUnit);
            this.ProductTypeCodePage.Controls.Add(this.dgvOptCodes);
            this.ProductTypeCodePage.Controls.Add(this.btn_Generate);
            this.ProductTypeCodePage.FullPage = false;
            this.helpProvider1.SetHelpKeyword(this.ProductTypeCodePage, "DRAVEVIO.FI.ConfigurationWizard.ProductTypeCodeSelection.html");
            this.helpProvider1.SetHelpNavigator(this.ProductTypeCodePage, System.Windows.Forms.HelpNavigator.Topic);
            this.ProductTypeCodePage.InactiveBackColor = System.Drawing.Color.Empty;
            this.ProductTypeCodePage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.ProductTypeCodePage.InactiveTextColor = System.Drawing.Color.Empty;
            this.ProductTypeCodePage.Location = new System.Drawing.Point(0, 0);
            this.ProductTypeCodePage.Name = "ProductTypeCodePage";
            this.ProductTypeCodePage.SelectBackColor = System.Drawing.Color.Empty;
            this.ProductTypeCodePage.Selected = false;
            this.ProductTypeCodePage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.ProductTypeCodePage.SelectTextColor = System.Drawing.Color.Empty;
            this.helpProvider1.SetShowHelp(this.ProductTypeCodePage, true);
            this.ProductTypeCodePage.Size = new System.Drawing.Size(455, 371);
            this.ProductTypeCodePage.SubTitle = "Product Type Code selection";
            this.ProductTypeCodePage.TabIndex = 4;
            this.ProductTypeCodePage.ToolTip = "Page";
            this.ProductTypeCodePage.Visible = false;
            this.ProductTypeCodePage.Enter += new System.EventHandler(this.ProductTypeCodePage_Enter);
            // 
            // lbl_titl_ptc
            // 
            this.lbl_titl_ptc.AutoSize = true;
            this.lbl_titl_ptc.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_titl_ptc.Location = new System.Drawing.Point(9, 15);
            this.lbl_titl_ptc.Name = "lbl_titl_ptc";
            this.lbl_titl_ptc.Size = new System.Drawing.Size(102, 13);
            this.lbl_titl_ptc.TabIndex = 13;
            this.lbl_titl_ptc.Text = "Product Type Code:";
            // 
            // lbl_titl_bu
            // 
            this.lbl_titl_bu.AutoSize = true;
            this.lbl_titl_bu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_titl_bu.Location = new System.Drawing.Point(12, 90);
            this.lbl_titl_bu.Name = "lbl_titl_bu";
            this.lbl_titl_bu.Size = new System.Drawing.Size(58, 13);
            this.lbl_titl_bu.TabIndex = 9;
            this.lbl_titl_bu.Text = "Basic Unit:";
            // 
            // lbl_titl_oc
            // 
            this.lbl_titl_oc.AutoSize = true;
            this.lbl_titl_oc.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_titl_oc.Location = new System.Drawing.Point(12, 142);
            this.lbl_titl_oc.Name = "lbl_titl_oc";
            this.lbl_titl_oc.Size = new System.Drawing.Size(74, 13);
            this.lbl_titl_oc.TabIndex = 8;
            this.lbl_titl_oc.Text = "Option Codes:";
            // 
            // lbl_titl_fun
            // 
            this.lbl_titl_fun.AutoSize = true;
            this.lbl_titl_fun.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_titl_fun.Location = new System.Drawing.Point(288, 142);
            this.lbl_titl_fun.Name = "lbl_titl_fun";
            this.lbl_titl_fun.Size = new System.Drawing.Size(56, 13);
            this.lbl_titl_fun.TabIndex = 11;
            this.lbl_titl_fun.Text = "Functions:";
            // 
            // rxtProdTypeCode
            // 
            this.rxtProdTypeCode.BackColor = System.Drawing.SystemColors.Window;
            this.rxtProdTypeCode.Location = new System.Drawing.Point(12, 31);
            this.rxtProdTypeCode.Name = "rxtProdTypeCode";
            this.rxtProdTypeCode.Size = new System.Drawing.Size(570, 46);
            this.rxtProdTypeCode.TabIndex = 0;
            this.rxtProdTypeCode.Text = "Generating Composition Code ready";
            this.rxtProdTypeCode.SelectionChanged += new System.EventHandler(this.rxtProdTypeCode_SelectionChanged);
            this.rxtProdTypeCode.TextChanged += new System.EventHandler(this.rxtProdTypeCode_TextChanged);
            this.rxtProdTypeCode.Enter += new System.EventHandler(this.rxtProdTypeCode_Enter);
            this.rxtProdTypeCode.Leave += new System.EventHandler(this.rxtProdTypeCode_Leave);
            // 
            // cmbBasicUnit
            // 
            this.cmbBasicUnit.FormattingEnabled = true;
            this.cmbBasicUnit.Location = new System.Drawing.Point(12, 109);
            this.cmbBasicUnit.Name = "cmbBasicUnit";
            this.cmbBasicUnit.Size = new System.Drawing.Size(260, 23);
            this.cmbBasicUnit.TabIndex = 1;
            this.cmbBasicUnit.SelectedIndexChanged += new System.EventHandler(this.cmbBasicUnit_SelectedIndexChanged);
            this.cmbBasicUnit.Enter += new System.EventHandler(this.cmbBasicUnit_Enter);
            // 
            // dgvOptCodes
            // 
            this.dgvOptCodes.AllowUserToAddRows = false;
            this.dgvOptCodes.AllowUserToDeleteRows = false;
            this.dgvOptCodes.AllowUserToResizeRows = false;
            this.dgvOptCodes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvOptCodes.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvOptCodes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOptCodes.ColumnHeadersVisible = false;
            this.dgvOptCodes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.OptCodeDesc,
            this.OptCode});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvOptCodes.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgvOptCodes.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvOptCodes.Location = new System.Drawing.Point(15, 158);
            this.dgvOptCodes.MultiSelect = false;
            this.dgvOptCodes.Name = "dgvOptCodes";
            this.dgvOptCodes.RowHeadersVisible = false;
            this.dgvOptCodes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvOptCodes.Size = new System.Drawing.Size(257, 224);
            this.dgvOptCodes.TabIndex = 2;
            this.dgvOptCodes.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvOptCodes_CellClick);
            this.dgvOptCodes.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvOptCodes_EditingControlShowing);
            this.dgvOptCodes.SelectionChanged += new System.EventHandler(this.dgvOptCodes_SelectionChanged);
            // 
            // OptCodeDesc
            // 
            this.OptCodeDesc.FillWeight = 113.7056F;
            this.OptCodeDesc.HeaderText = "OptCodeDesc";
            this.OptCodeDesc.Name = "OptCodeDesc";
            this.OptCodeDesc.ReadOnly = true;
            // 
            // OptCode
            // 
            this.OptCode.FillWeight = 86.29442F;
            this.OptCode.HeaderText = "OptCode";
            this.OptCode.Name = "OptCode";
            // 
            // btn_Generate
            // 
            this.btn_Generate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Generate.Location = new System.Drawing.Point(507, 103);
            this.btn_Generate.Name = "btn_Generate";
            this.btn_Generate.Size = new System.Drawing.Size(75, 24);
            this.btn_Generate.TabIndex = 3;
            this.btn_Generate.Text = "Generate";
            this.btn_Generate.UseVisualStyleBackColor = true;
            this.btn_Generate.Enter += new System.EventHandler(this.btn_Generate_Enter);
            // 
            // CompositionSelectionPage
            // 
            this.CompositionSelectionPage.CaptionTitle = "Order Code selection page";
            this.CompositionSelectionPage.Controls.Add(this.txtAnalogInputOutput);
            this.CompositionSelectionPage.Controls.Add(this.txtVersion);
            this.CompositionSelectionPage.Controls.Add(this.txtPowerSupply);
            this.CompositionSelectionPage.Controls.Add(this.txtCommProtocol);
            this.CompositionSelectionPage.Controls.Add(this.txtSerialComm);
            this.CompositionSelectionPage.Controls.Add(this.txtBinaryInputOutput);
            this.CompositionSelectionPage.Controls.Add(this.txtStandard);
            this.CompositionSelectionPage.Controls.Add(this.label3);
            this.CompositionSelectionPage.Controls.Add(this.grpConfiguration);
            this.CompositionSelectionPage.Controls.Add(this.lblRL2);
            this.CompositionSelectionPage.Controls.Add(this.grpIEDComposition);
            this.CompositionSelectionPage.Controls.Add(this.lblRL1);
            this.CompositionSelectionPage.Controls.Add(this.lblSensorRating);
            this.CompositionSelectionPage.Controls.Add(this.cmbRL2);
            this.CompositionSelectionPage.Controls.Add(this.cmbRL1);
            this.CompositionSelectionPage.Controls.Add(this.lblNote);
            this.CompositionSelectionPage.Controls.Add(this.lbl_ocFuncs);
            this.CompositionSelectionPage.Controls.Add(this.txtRelayName);
            this.CompositionSelectionPage.FullPage = false;
            this.helpProvider1.SetHelpKeyword(this.CompositionSelectionPage, "DRAVEVIO.FI.ConfigurationWizard.SpecifyingHardwareConfiguration.html");
            this.helpProvider1.SetHelpNavigator(this.CompositionSelectionPage, System.Windows.Forms.HelpNavigator.Topic);
            this.CompositionSelectionPage.InactiveBackColor = System.Drawing.Color.Empty;
            this.CompositionSelectionPage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.CompositionSelectionPage.InactiveTextColor = System.Drawing.Color.Empty;
            this.CompositionSelectionPage.Location = new System.Drawing.Point(0, 0);
            this.CompositionSelectionPage.Name = "CompositionSelectionPage";
            this.CompositionSelectionPage.SelectBackColor = System.Drawing.Color.Empty;
            this.CompositionSelectionPage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.CompositionSelectionPage.SelectTextColor = System.Drawing.Color.Empty;
            this.helpProvider1.SetShowHelp(this.CompositionSelectionPage, true);
            this.CompositionSelectionPage.Size = new System.Drawing.Size(455, 371);
            this.CompositionSelectionPage.SubTitle = "Order Code Selection";
            this.CompositionSelectionPage.TabIndex = 4;
            this.CompositionSelectionPage.ToolTip = "Page";
            this.CompositionSelectionPage.Visible = false;
            this.CompositionSelectionPage.PropertyChanged += new Crownwood.DotNetMagic.Controls.TabPage.PropChangeHandler(CompositionSelectionPage_PropertyChanged);
            this.CompositionSelectionPage.Enter += new System.EventHandler(this.CompositionCodePage_Enter);
            // 
            // txtContextMenuStrip
            // 
            this.txtContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.txtCopyStripMenuItem,
            this.txtPasteStripMenuItem});
            this.txtContextMenuStrip.Name = "txtContextMenuStrip";
            this.txtCopyStripMenuItem.Name = "txtCopyStripMenuItem";
            this.txtCopyStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
            this.txtCopyStripMenuItem.Text = "Copy";
            this.txtCopyStripMenuItem.Click += new System.EventHandler(txtCopyStripMenuItem_click);
            this.txtPasteStripMenuItem.Name = "txtPasteStripMenuItem";
            this.txtPasteStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control;
            this.txtPasteStripMenuItem.Text = "Paste";
            this.txtPasteStripMenuItem.Click += new System.EventHandler(txtPasteStripMenuItem_click);
            // 
            // cmbContextMenuStrip
            // 
            this.cmbContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmbCopyStripMenuItem,
            this.cmbPasteStripMenuItem});
            this.cmbContextMenuStrip.Name = "cmbContextMenuStrip";
            this.cmbContextMenuStrip.Size = new System.Drawing.Size(145, 48);
            this.cmbCopyStripMenuItem.Name = "cmbCopyStripMenuItem";
            this.cmbCopyStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
            this.cmbCopyStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.cmbCopyStripMenuItem.Text = "Copy";
            this.cmbCopyStripMenuItem.Click += new System.EventHandler(cmbCopyStripMenuItem_click);
            this.cmbPasteStripMenuItem.Name = "cmbPasteStripMenuItem";
            this.cmbPasteStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control;
            this.cmbPasteStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.cmbPasteStripMenuItem.Text = "Paste";
            this.cmbPasteStripMenuItem.Click += new System.EventHandler(cmbPasteStripMenuItem_click);
            // 
            // txtAnalogInputOutput
            // 
            this.txtAnalogInputOutput.Location = new System.Drawing.Point(198, 18);
            this.txtAnalogInputOutput.Name = "txtAnalogInputOutput";
            this.txtAnalogInputOutput.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtAnalogInputOutput.Size = new System.Drawing.Size(29, 23);
            this.txtAnalogInputOutput.TabIndex = 3;
            this.txtAnalogInputOutput.Text = "A4";
            this.txtAnalogInputOutput.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtAnalogInputOutput.TextChanged += new System.EventHandler(this.txtAnalogInputOutput_TextChanged);
            this.txtAnalogInputOutput.ContextMenuStrip = txtContextMenuStrip;
            // 
            // txtVersion
            // 
            this.txtVersion.Location = new System.Drawing.Point(357, 18);
            this.txtVersion.Name = "txtVersion";
            this.txtVersion.Size = new System.Drawing.Size(29, 23);
            this.txtVersion.TabIndex = 8;
            this.txtVersion.Text = "XE";
            this.txtVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtVersion.TextChanged += new System.EventHandler(this.txtVersion_TextChanged);
            this.txtVersion.ContextMenuStrip = txtContextMenuStrip;
            // 
            // txtPowerSupply
            // 
            this.txtPowerSupply.Enabled = false;
            this.txtPowerSupply.Location = new System.Drawing.Point(328, 18);
            this.txtPowerSupply.Name = "txtPowerSupply";
            this.txtPowerSupply.ReadOnly = true;
            this.txtPowerSupply.Size = new System.Drawing.Size(22, 23);
            this.txtPowerSupply.TabIndex = 7;
            this.txtPowerSupply.Text = "1";
            this.txtPowerSupply.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtPowerSupply.ContextMenuStrip = txtContextMenuStrip;
            // 
            // txtCommProtocol
            // 
            this.txtCommProtocol.BackColor = System.Drawing.SystemColors.Window;
            this.txtCommProtocol.Location = new System.Drawing.Point(299, 18);
            this.txtCommProtocol.Name = "txtCommProtocol";
            this.txtCommProtocol.Size = new System.Drawing.Size(22, 23);
            this.txtCommProtocol.TabIndex = 6;
            this.txtCommProtocol.Text = "X";
            this.txtCommProtocol.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtCommProtocol.TextChanged += new System.EventHandler(this.txtCommProtocol_TextChanged);
            this.txtCommProtocol.ContextMenuStrip = txtContextMenuStrip;
            // 
            // txtSerialComm
            // 
            this.txtSerialComm.Enabled = false;
            this.txtSerialComm.Location = new System.Drawing.Point(270, 18);
            this.txtSerialComm.Name = "txtSerialComm";
            this.txtSerialComm.ReadOnly = true;
            this.txtSerialComm.Size = new System.Drawing.Size(22, 23);
            this.txtSerialComm.TabIndex = 5;
            this.txtSerialComm.Text = "B";
            this.txtSerialComm.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtSerialComm.ContextMenuStrip = txtContextMenuStrip;
            // 
            // txtBinaryInputOutput
            // 
            this.txtBinaryInputOutput.Location = new System.Drawing.Point(234, 18);
            this.txtBinaryInputOutput.Name = "txtBinaryInputOutput";
            this.txtBinaryInputOutput.Size = new System.Drawing.Size(29, 23);
            this.txtBinaryInputOutput.TabIndex = 4;
            this.txtBinaryInputOutput.Text = "26";
            this.txtBinaryInputOutput.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtBinaryInputOutput.TextChanged += new System.EventHandler(this.txtBinaryInputOutput_TextChanged);
            this.txtBinaryInputOutput.ContextMenuStrip = txtContextMenuStrip;
            // 
            // txtStandard
            // 
            this.txtStandard.Location = new System.Drawing.Point(169, 18);
            this.txtStandard.Name = "txtStandard";
            this.txtStandard.Size = new System.Drawing.Size(22, 23);
            this.txtStandard.TabIndex = 2;
            this.txtStandard.Text = "B";
            this.txtStandard.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtStandard.TextChanged += new System.EventHandler(this.txtStandard_TextChanged);
            this.txtStandard.ContextMenuStrip = txtContextMenuStrip;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 15);
            this.label3.TabIndex = 76;
            this.label3.Text = "Order Code:";
            // 
            // grpConfiguration
            // 
            this.grpConfiguration.Controls.Add(this.lblBasicConfUpload);
            this.grpConfiguration.Controls.Add(this.cmbBasicConfUpload);
            this.grpConfiguration.Enabled = false;
            this.grpConfiguration.Location = new System.Drawing.Point(10, 522);
            this.grpConfiguration.Name = "grpConfiguration";
            this.grpConfiguration.Size = new System.Drawing.Size(534, 56);
            this.grpConfiguration.TabIndex = 73;
            this.grpConfiguration.TabStop = false;
            this.grpConfiguration.Text = "Configuration";
            this.grpConfiguration.Visible = false;
            // 
            // lblBasicConfUpload
            // 
            this.lblBasicConfUpload.AutoSize = true;
            this.lblBasicConfUpload.Location = new System.Drawing.Point(14, 23);
            this.lblBasicConfUpload.Name = "lblBasicConfUpload";
            this.lblBasicConfUpload.Size = new System.Drawing.Size(152, 15);
            this.lblBasicConfUpload.TabIndex = 34;
            this.lblBasicConfUpload.Text = "Basic Configuration Upload";
            // 
            // cmbBasicConfUpload
            // 
            this.cmbBasicConfUpload.FormattingEnabled = true;
            this.cmbBasicConfUpload.Items.AddRange(new object[] {
            "YES",
            "NO"});
            this.cmbBasicConfUpload.Location = new System.Drawing.Point(158, 20);
            this.cmbBasicConfUpload.Name = "cmbBasicConfUpload";
            this.cmbBasicConfUpload.Size = new System.Drawing.Size(123, 23);
            this.cmbBasicConfUpload.TabIndex = 24;
            this.cmbBasicConfUpload.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbBasicConfUpload_KeyPress);
            // 
            // lblRL2
            // 
            this.lblRL2.AutoSize = true;
            this.lblRL2.Location = new System.Drawing.Point(16, 506);
            this.lblRL2.Name = "lblRL2";
            this.lblRL2.Size = new System.Drawing.Size(26, 15);
            this.lblRL2.TabIndex = 32;
            this.lblRL2.Text = "RL2";
            this.lblRL2.Visible = false;
            // 
            // grpIEDComposition
            // 
            this.grpIEDComposition.Controls.Add(this.lblIEDVal);
            this.grpIEDComposition.Controls.Add(this.cmbIED);
            this.grpIEDComposition.Controls.Add(this.lblIED);
            this.grpIEDComposition.Controls.Add(this.lblVersionVal);
            this.grpIEDComposition.Controls.Add(this.lblPowerSupplyVal);
            this.grpIEDComposition.Controls.Add(this.lblCommProtocolVal);
            this.grpIEDComposition.Controls.Add(this.lblSerialCommVal);
            this.grpIEDComposition.Controls.Add(this.lblBinaryInputOutputVal);
            this.grpIEDComposition.Controls.Add(this.lblAnalogInputOutputVal);
            this.grpIEDComposition.Controls.Add(this.lblStandardVal);
            this.grpIEDComposition.Controls.Add(this.cmbVersion);
            this.grpIEDComposition.Controls.Add(this.lblVersion);
            this.grpIEDComposition.Controls.Add(this.cmbPowerSupply);
            this.grpIEDComposition.Controls.Add(this.lblPowerSupply);
            this.grpIEDComposition.Controls.Add(this.cmbCommProtocol);
            this.grpIEDComposition.Controls.Add(this.lblCommProtocol);
            this.grpIEDComposition.Controls.Add(this.cmbSerialComm);
            this.grpIEDComposition.Controls.Add(this.lblSerialComm);
            this.grpIEDComposition.Controls.Add(this.cmbBinaryInputOutput);
            this.grpIEDComposition.Controls.Add(this.lblBinaryInputOutput);
            this.grpIEDComposition.Controls.Add(this.cmbAnalogInputOutput);
            this.grpIEDComposition.Controls.Add(this.lblAnalogInputOutput);
            this.grpIEDComposition.Controls.Add(this.lblIEDVariant);
            this.grpIEDComposition.Controls.Add(this.cmbStandard);
            this.grpIEDComposition.Location = new System.Drawing.Point(0, 58);
            this.grpIEDComposition.Name = "grpIEDComposition";
            this.grpIEDComposition.Size = new System.Drawing.Size(470, 299);
            this.grpIEDComposition.TabIndex = 70;
            this.grpIEDComposition.TabStop = false;
            this.grpIEDComposition.Text = "Order Code Selection";
            // 
            // lblIEDVal
            // 
            this.lblIEDVal.AutoSize = true;
            this.lblIEDVal.Location = new System.Drawing.Point(296, 27);
            this.lblIEDVal.Name = "lblIEDVal";
            this.lblIEDVal.Size = new System.Drawing.Size(131, 15);
            this.lblIEDVal.TabIndex = 85;
            this.lblIEDVal.Text = "Feeder Protection Relay";
            // 
            // cmbIED
            // 
            this.cmbIED.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIED.FormattingEnabled = true;
            this.cmbIED.Items.AddRange(new object[] {
            DEFAULT_IED_NAME});
            this.cmbIED.Location = new System.Drawing.Point(198, 24);
            this.cmbIED.Name = "cmbIED";
            this.cmbIED.Size = new System.Drawing.Size(67, 23);
            this.cmbIED.TabIndex = 9;
            this.cmbIED.SelectedIndexChanged += new System.EventHandler(this.cmbIED_SelectedIndexChanged);
            this.cmbIED.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblIED
            // 
            this.lblIED.AutoSize = true;
            this.lblIED.Location = new System.Drawing.Point(23, 27);
            this.lblIED.Name = "lblIED";
            this.lblIED.Size = new System.Drawing.Size(52, 15);
            this.lblIED.TabIndex = 82;
            this.lblIED.Text = "Product:";
            // 
            // lblVersionVal
            // 
            this.lblVersionVal.AutoSize = true;
            this.lblVersionVal.Location = new System.Drawing.Point(296, 258);
            this.lblVersionVal.Name = "lblVersionVal";
            this.lblVersionVal.Size = new System.Drawing.Size(86, 15);
            this.lblVersionVal.TabIndex = 81;
            this.lblVersionVal.Text = "Version 1.0 SP1";
            // 
            // lblPowerSupplyVal
            // 
            this.lblPowerSupplyVal.AutoSize = true;
            this.lblPowerSupplyVal.Location = new System.Drawing.Point(296, 225);
            this.lblPowerSupplyVal.Name = "lblPowerSupplyVal";
            this.lblPowerSupplyVal.Size = new System.Drawing.Size(74, 15);
            this.lblPowerSupplyVal.TabIndex = 79;
            this.lblPowerSupplyVal.Text = "24 - 240V AC";
            // 
            // lblCommProtocolVal
            // 
            this.lblCommProtocolVal.AutoSize = true;
            this.lblCommProtocolVal.Location = new System.Drawing.Point(296, 192);
            this.lblCommProtocolVal.Name = "lblCommProtocolVal";
            this.lblCommProtocolVal.Size = new System.Drawing.Size(70, 15);
            this.lblCommProtocolVal.TabIndex = 78;
            this.lblCommProtocolVal.Text = "Not defined";
            // 
            // lblSerialCommVal
            // 
            this.lblSerialCommVal.AutoSize = true;
            this.lblSerialCommVal.Location = new System.Drawing.Point(296, 159);
            this.lblSerialCommVal.Name = "lblSerialCommVal";
            this.lblSerialCommVal.Size = new System.Drawing.Size(143, 15);
            this.lblSerialCommVal.TabIndex = 77;
            this.lblSerialCommVal.Text = "with RS485/MODBUS RTU";
            // 
            // lblBinaryInputOutputVal
            // 
            this.lblBinaryInputOutputVal.AutoSize = true;
            this.lblBinaryInputOutputVal.Location = new System.Drawing.Point(296, 126);
            this.lblBinaryInputOutputVal.Name = "lblBinaryInputOutputVal";
            this.lblBinaryInputOutputVal.Size = new System.Drawing.Size(65, 15);
            this.lblBinaryInputOutputVal.TabIndex = 76;
            this.lblBinaryInputOutputVal.Text = "4 BI + 6 BO";
            // 
            // lblAnalogInputOutputVal
            // 
            this.lblAnalogInputOutputVal.AutoSize = true;
            this.lblAnalogInputOutputVal.Location = new System.Drawing.Point(296, 93);
            this.lblAnalogInputOutputVal.Name = "lblAnalogInputOutputVal";
            this.lblAnalogInputOutputVal.Size = new System.Drawing.Size(133, 15);
            this.lblAnalogInputOutputVal.TabIndex = 75;
            this.lblAnalogInputOutputVal.Text = "3 sensor and ground CT";
            // 
            // lblStandardVal
            // 
            this.lblStandardVal.AutoSize = true;
            this.lblStandardVal.Location = new System.Drawing.Point(296, 60);
            this.lblStandardVal.Name = "lblStandardVal";
            this.lblStandardVal.Size = new System.Drawing.Size(24, 15);
            this.lblStandardVal.TabIndex = 74;
            this.lblStandardVal.Text = "IEC";
            // 
            // cmbVersion
            // 
            this.cmbVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbVersion.FormattingEnabled = true;
            this.cmbVersion.Items.AddRange(new object[] {
            "B",
            "E"});
            this.cmbVersion.Location = new System.Drawing.Point(198, 250);
            this.cmbVersion.Name = "cmbVersion";
            this.cmbVersion.Size = new System.Drawing.Size(67, 23);
            this.cmbVersion.TabIndex = 16;
            this.cmbVersion.SelectedIndexChanged += new System.EventHandler(this.cmbVersion_SelectedIndexChanged);
            this.cmbVersion.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cmbVersion_MouseClick);
            this.cmbVersion.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(25, 258);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(49, 15);
            this.lblVersion.TabIndex = 72;
            this.lblVersion.Text = "Version:";
            // 
            // cmbPowerSupply
            // 
            this.cmbPowerSupply.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPowerSupply.FormattingEnabled = true;
            this.cmbPowerSupply.Items.AddRange(new object[] {
            "1"});
            this.cmbPowerSupply.Location = new System.Drawing.Point(198, 216);
            this.cmbPowerSupply.Name = "cmbPowerSupply";
            this.cmbPowerSupply.Size = new System.Drawing.Size(67, 23);
            this.cmbPowerSupply.TabIndex = 15;
            this.cmbPowerSupply.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblPowerSupply
            // 
            this.lblPowerSupply.AutoSize = true;
            this.lblPowerSupply.Location = new System.Drawing.Point(23, 225);
            this.lblPowerSupply.Name = "lblPowerSupply";
            this.lblPowerSupply.Size = new System.Drawing.Size(81, 15);
            this.lblPowerSupply.TabIndex = 68;
            this.lblPowerSupply.Text = "Power supply:";
            // 
            // cmbCommProtocol
            // 
            this.cmbCommProtocol.BackColor = System.Drawing.SystemColors.Window;
            this.cmbCommProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCommProtocol.FormattingEnabled = true;
            this.cmbCommProtocol.Items.AddRange(new object[] {
            "A",
            "N"});
            this.cmbCommProtocol.Location = new System.Drawing.Point(198, 184);
            this.cmbCommProtocol.Name = "cmbCommProtocol";
            this.cmbCommProtocol.Size = new System.Drawing.Size(67, 23);
            this.cmbCommProtocol.TabIndex = 14;
            this.cmbCommProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbCommProtocol_SelectedIndexChanged);
            this.cmbCommProtocol.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cmbCommProtocol_MouseClick);
            this.cmbCommProtocol.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblCommProtocol
            // 
            this.lblCommProtocol.AutoSize = true;
            this.lblCommProtocol.Location = new System.Drawing.Point(23, 192);
            this.lblCommProtocol.Name = "lblCommProtocol";
            this.lblCommProtocol.Size = new System.Drawing.Size(148, 15);
            this.lblCommProtocol.TabIndex = 66;
            this.lblCommProtocol.Text = "Application Configuration:";
            // 
            // cmbSerialComm
            // 
            this.cmbSerialComm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSerialComm.FormattingEnabled = true;
            this.cmbSerialComm.Items.AddRange(new object[] {
            "A",
            "N"});
            this.cmbSerialComm.Location = new System.Drawing.Point(198, 152);
            this.cmbSerialComm.Name = "cmbSerialComm";
            this.cmbSerialComm.Size = new System.Drawing.Size(67, 23);
            this.cmbSerialComm.TabIndex = 13;
            this.cmbSerialComm.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblSerialComm
            // 
            this.lblSerialComm.AutoSize = true;
            this.lblSerialComm.Location = new System.Drawing.Point(23, 159);
            this.lblSerialComm.Name = "lblSerialComm";
            this.lblSerialComm.Size = new System.Drawing.Size(97, 15);
            this.lblSerialComm.TabIndex = 64;
            this.lblSerialComm.Text = "Communication:";
            // 
            // cmbBinaryInputOutput
            // 
            this.cmbBinaryInputOutput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBinaryInputOutput.FormattingEnabled = true;
            this.cmbBinaryInputOutput.Items.AddRange(new object[] {
            "46"});
            this.cmbBinaryInputOutput.Location = new System.Drawing.Point(198, 120);
            this.cmbBinaryInputOutput.Name = "cmbBinaryInputOutput";
            this.cmbBinaryInputOutput.Size = new System.Drawing.Size(67, 23);
            this.cmbBinaryInputOutput.TabIndex = 12;
            this.cmbBinaryInputOutput.SelectedIndexChanged += new System.EventHandler(this.cmbBinaryInputOutput_SelectedIndexChanged);
            this.cmbBinaryInputOutput.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cmbBinaryInputOutput_MouseClick);
            this.cmbBinaryInputOutput.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblBinaryInputOutput
            // 
            this.lblBinaryInputOutput.AutoSize = true;
            this.lblBinaryInputOutput.Location = new System.Drawing.Point(23, 126);
            this.lblBinaryInputOutput.Name = "lblBinaryInputOutput";
            this.lblBinaryInputOutput.Size = new System.Drawing.Size(126, 15);
            this.lblBinaryInputOutput.TabIndex = 62;
            this.lblBinaryInputOutput.Text = "Binary inputs, outputs:";
            // 
            // cmbAnalogInputOutput
            // 
            this.cmbAnalogInputOutput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAnalogInputOutput.FormattingEnabled = true;
            this.cmbAnalogInputOutput.Items.AddRange(new object[] {
            "AA"});
            this.cmbAnalogInputOutput.Location = new System.Drawing.Point(198, 88);
            this.cmbAnalogInputOutput.Name = "cmbAnalogInputOutput";
            this.cmbAnalogInputOutput.Size = new System.Drawing.Size(67, 23);
            this.cmbAnalogInputOutput.TabIndex = 11;
            this.cmbAnalogInputOutput.SelectedIndexChanged += new System.EventHandler(this.cmbAnalogInputOutput_SelectedIndexChanged);
            this.cmbAnalogInputOutput.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cmbAnalogInputOutput_MouseClick);
            this.cmbAnalogInputOutput.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblAnalogInputOutput
            // 
            this.lblAnalogInputOutput.AutoSize = true;
            this.lblAnalogInputOutput.Location = new System.Drawing.Point(23, 93);
            this.lblAnalogInputOutput.Name = "lblAnalogInputOutput";
            this.lblAnalogInputOutput.Size = new System.Drawing.Size(131, 15);
            this.lblAnalogInputOutput.TabIndex = 60;
            this.lblAnalogInputOutput.Text = "Analog inputs, outputs:";
            // 
            // lblIEDVariant
            // 
            this.lblIEDVariant.AutoSize = true;
            this.lblIEDVariant.Location = new System.Drawing.Point(23, 60);
            this.lblIEDVariant.Name = "lblIEDVariant";
            this.lblIEDVariant.Size = new System.Drawing.Size(57, 15);
            this.lblIEDVariant.TabIndex = 59;
            this.lblIEDVariant.Text = "Standard:";
            // 
            // cmbStandard
            // 
            this.cmbStandard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStandard.FormattingEnabled = true;
            this.cmbStandard.Items.AddRange(new object[] {
            "B",
            "J"});
            this.cmbStandard.Location = new System.Drawing.Point(198, 56);
            this.cmbStandard.Name = "cmbStandard";
            this.cmbStandard.Size = new System.Drawing.Size(67, 23);
            this.cmbStandard.TabIndex = 10;
            this.cmbStandard.SelectedIndexChanged += new System.EventHandler(this.cmbStandard_SelectedIndexChanged);
            this.cmbStandard.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cmbStandard_MouseClick);
            this.cmbStandard.ContextMenuStrip = cmbContextMenuStrip;
            // 
            // lblRL1
            // 
            this.lblRL1.AutoSize = true;
            this.lblRL1.Location = new System.Drawing.Point(12, 493);
            this.lblRL1.Name = "lblRL1";
            this.lblRL1.Size = new System.Drawing.Size(26, 15);
            this.lblRL1.TabIndex = 31;
            this.lblRL1.Text = "RL1";
            this.lblRL1.Visible = false;
            // 
            // lblSensorRating
            // 
            this.lblSensorRating.AutoSize = true;
            this.lblSensorRating.Location = new System.Drawing.Point(3, 480);
            this.lblSensorRating.Name = "lblSensorRating";
            this.lblSensorRating.Size = new System.Drawing.Size(79, 15);
            this.lblSensorRating.TabIndex = 28;
            this.lblSensorRating.Text = "Sensor Rating";
            this.lblSensorRating.Visible = false;
            // 
            // cmbRL2
            // 
            this.cmbRL2.FormattingEnabled = true;
            this.cmbRL2.Items.AddRange(new object[] {
            "YES",
            "NO"});
            this.cmbRL2.Location = new System.Drawing.Point(157, 503);
            this.cmbRL2.Name = "cmbRL2";
            this.cmbRL2.Size = new System.Drawing.Size(123, 23);
            this.cmbRL2.TabIndex = 23;
            this.cmbRL2.Visible = false;
            this.cmbRL2.SelectedIndexChanged += new System.EventHandler(this.cmbRL2_SelectedIndexChanged);
            // 
            // cmbRL1
            // 
            this.cmbRL1.FormattingEnabled = true;
            this.cmbRL1.Items.AddRange(new object[] {
            "YES",
            "NO"});
            this.cmbRL1.Location = new System.Drawing.Point(157, 485);
            this.cmbRL1.Name = "cmbRL1";
            this.cmbRL1.Size = new System.Drawing.Size(123, 23);
            this.cmbRL1.TabIndex = 22;
            this.cmbRL1.Visible = false;
            this.cmbRL1.SelectedIndexChanged += new System.EventHandler(this.cmbRL1_SelectedIndexChanged);
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(2, 4);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(0, 15);
            this.lblNote.TabIndex = 70;
            this.lblNote.Visible = false;
            // 
            // lbl_ocFuncs
            // 
            this.lbl_ocFuncs.Location = new System.Drawing.Point(357, 243);
            this.lbl_ocFuncs.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.lbl_ocFuncs.MaximumSize = new System.Drawing.Size(350, 200);
            this.lbl_ocFuncs.Name = "lbl_ocFuncs";
            this.lbl_ocFuncs.Size = new System.Drawing.Size(291, 173);
            this.lbl_ocFuncs.TabIndex = 84;
            // 
            // txtRelayName
            // 
            this.txtRelayName.Enabled = false;
            this.txtRelayName.Location = new System.Drawing.Point(115, 18);
            this.txtRelayName.Name = "txtRelayName";
            this.txtRelayName.ReadOnly = true;
            this.txtRelayName.Size = new System.Drawing.Size(47, 23);
            this.txtRelayName.TabIndex = 1;
            this.txtRelayName.Text = DEFAULT_IED_NAME;
            this.txtRelayName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtRelayName.ContextMenuStrip = txtContextMenuStrip;
            // 
            // cmsEmpty
            // 
            this.cmsEmpty.Name = "cmsEmpty";
            this.cmsEmpty.Size = new System.Drawing.Size(61, 4);
            // 
            // GenerateConfPage
            // 
            this.GenerateConfPage.CaptionTitle = "Generate configuration page";
            this.GenerateConfPage.Controls.Add(this.groupBox1);
            this.GenerateConfPage.Controls.Add(this.GenerateButton);
            this.GenerateConfPage.Controls.Add(this.GenerateLabel);
            this.GenerateConfPage.FullPage = false;
            this.helpProvider1.SetHelpKeyword(this.GenerateConfPage, "DRAVEVIO.FI.ConfigurationWizard.GeneratingConfiguration.html");
            this.helpProvider1.SetHelpNavigator(this.GenerateConfPage, System.Windows.Forms.HelpNavigator.Topic);
            this.GenerateConfPage.InactiveBackColor = System.Drawing.Color.Empty;
            this.GenerateConfPage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.GenerateConfPage.InactiveTextColor = System.Drawing.Color.Empty;
            this.GenerateConfPage.Location = new System.Drawing.Point(0, 0);
            this.GenerateConfPage.Name = "GenerateConfPage";
            this.GenerateConfPage.SelectBackColor = System.Drawing.Color.Empty;
            this.GenerateConfPage.Selected = false;
            this.GenerateConfPage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.GenerateConfPage.SelectTextColor = System.Drawing.Color.Empty;
            this.helpProvider1.SetShowHelp(this.GenerateConfPage, true);
            this.GenerateConfPage.Size = new System.Drawing.Size(455, 371);
            this.GenerateConfPage.SubTitle = "Generate configuration page";
            this.GenerateConfPage.TabIndex = 4;
            this.GenerateConfPage.ToolTip = "Page";
            this.GenerateConfPage.Visible = false;
            this.GenerateConfPage.Enter += new System.EventHandler(this.GenerateConfPage_Enter);
            // 
            // FinishPage
            // 
            this.FinishPage.AutoScroll = true;
            this.FinishPage.CaptionTitle = "Setup complete";
            this.FinishPage.Controls.Add(this.txtbxOdrNumber);
            this.FinishPage.Controls.Add(this.txtbxStnAddr);
            this.FinishPage.Controls.Add(this.txtbxIEDVersn);
            this.FinishPage.Controls.Add(this.txtbxIEDType);
            this.FinishPage.Controls.Add(this.LblOdrNumber);
            this.FinishPage.Controls.Add(this.lblStnAddr);
            this.FinishPage.Controls.Add(this.lblIEDVersn);
            this.FinishPage.Controls.Add(this.lblIEDType);
            this.FinishPage.Controls.Add(this.label2);
            this.FinishPage.FullPage = false;
            this.helpProvider1.SetHelpKeyword(this.FinishPage, "DRAVEVIO.FI.ConfigurationWizard.CompletingTheSetup.html");
            this.helpProvider1.SetHelpNavigator(this.FinishPage, System.Windows.Forms.HelpNavigator.Topic);
            this.FinishPage.InactiveBackColor = System.Drawing.Color.Empty;
            this.FinishPage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.FinishPage.InactiveTextColor = System.Drawing.Color.Empty;
            this.FinishPage.Location = new System.Drawing.Point(0, 0);
            this.FinishPage.Name = "FinishPage";
            this.FinishPage.SelectBackColor = System.Drawing.Color.Empty;
            this.FinishPage.Selected = false;
            this.FinishPage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.FinishPage.SelectTextColor = System.Drawing.Color.Empty;
            this.helpProvider1.SetShowHelp(this.FinishPage, true);
            this.FinishPage.Size = new System.Drawing.Size(455, 371);
            this.FinishPage.SubTitle = "Setup complete";
            this.FinishPage.TabIndex = 5;
            this.FinishPage.ToolTip = "Page";
            this.FinishPage.Visible = false;
            this.FinishPage.Enter += new System.EventHandler(this.FinishPage_Enter);
            // 
            // txtbxOdrNumber
            // 
            this.txtbxOdrNumber.BackColor = System.Drawing.SystemColors.Control;
            this.txtbxOdrNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtbxOdrNumber.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtbxOdrNumber.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtbxOdrNumber.Location = new System.Drawing.Point(214, 222);
            this.txtbxOdrNumber.Name = "txtbxOdrNumber";
            this.txtbxOdrNumber.ReadOnly = true;
            this.txtbxOdrNumber.Size = new System.Drawing.Size(187, 23);
            this.txtbxOdrNumber.TabIndex = 8;
            // 
            // txtbxStnAddr
            // 
            this.txtbxStnAddr.BackColor = System.Drawing.SystemColors.Control;
            this.txtbxStnAddr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtbxStnAddr.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtbxStnAddr.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtbxStnAddr.Location = new System.Drawing.Point(214, 176);
            this.txtbxStnAddr.Name = "txtbxStnAddr";
            this.txtbxStnAddr.ReadOnly = true;
            this.txtbxStnAddr.Size = new System.Drawing.Size(187, 23);
            this.txtbxStnAddr.TabIndex = 7;
            // 
            // txtbxIEDVersn
            // 
            this.txtbxIEDVersn.BackColor = System.Drawing.SystemColors.Control;
            this.txtbxIEDVersn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtbxIEDVersn.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtbxIEDVersn.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtbxIEDVersn.Location = new System.Drawing.Point(214, 130);
            this.txtbxIEDVersn.Name = "txtbxIEDVersn";
            this.txtbxIEDVersn.ReadOnly = true;
            this.txtbxIEDVersn.Size = new System.Drawing.Size(187, 23);
            this.txtbxIEDVersn.TabIndex = 6;
            // 
            // txtbxIEDType
            // 
            this.txtbxIEDType.BackColor = System.Drawing.SystemColors.Control;
            this.txtbxIEDType.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtbxIEDType.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtbxIEDType.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtbxIEDType.Location = new System.Drawing.Point(214, 84);
            this.txtbxIEDType.Name = "txtbxIEDType";
            this.txtbxIEDType.ReadOnly = true;
            this.txtbxIEDType.Size = new System.Drawing.Size(187, 23);
            this.txtbxIEDType.TabIndex = 5;
            // 
            // LblOdrNumber
            // 
            this.LblOdrNumber.AutoSize = true;
            this.LblOdrNumber.Location = new System.Drawing.Point(43, 224);
            this.LblOdrNumber.Name = "LblOdrNumber";
            this.LblOdrNumber.Size = new System.Drawing.Size(84, 15);
            this.LblOdrNumber.TabIndex = 4;
            this.LblOdrNumber.Text = "Order Number";
            // 
            // lblStnAddr
            // 
            this.lblStnAddr.AutoSize = true;
            this.lblStnAddr.Location = new System.Drawing.Point(43, 178);
            this.lblStnAddr.Name = "lblStnAddr";
            this.lblStnAddr.Size = new System.Drawing.Size(123, 15);
            this.lblStnAddr.TabIndex = 3;
            this.lblStnAddr.Text = "Station Address of IED";
            // 
            // lblIEDVersn
            // 
            this.lblIEDVersn.AutoSize = true;
            this.lblIEDVersn.Location = new System.Drawing.Point(43, 132);
            this.lblIEDVersn.Name = "lblIEDVersn";
            this.lblIEDVersn.Size = new System.Drawing.Size(66, 15);
            this.lblIEDVersn.TabIndex = 2;
            this.lblIEDVersn.Text = "IED Version";
            // 
            // lblIEDType
            // 
            this.lblIEDType.AutoSize = true;
            this.lblIEDType.Location = new System.Drawing.Point(43, 86);
            this.lblIEDType.Name = "lblIEDType";
            this.lblIEDType.Size = new System.Drawing.Size(53, 15);
            this.lblIEDType.TabIndex = 1;
            this.lblIEDType.Text = "IED Type";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(46, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(373, 32);
            this.label2.TabIndex = 0;
            this.label2.Text = "Setup is complete with Configuration as below.\r\n";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TestCommunicationPage
            // 
            this.TestCommunicationPage.CaptionTitle = "Test communication page";
            this.TestCommunicationPage.Controls.Add(this.TestResultLabel);
            this.TestCommunicationPage.Controls.Add(this.testCommLabel);
            this.TestCommunicationPage.Controls.Add(this.testCommButton);
            this.TestCommunicationPage.FullPage = false;
            this.helpProvider1.SetHelpKeyword(this.TestCommunicationPage, "DRAVEVIO.FI.ConfigurationWizard.TestingCommunication.html");
            this.helpProvider1.SetHelpNavigator(this.TestCommunicationPage, System.Windows.Forms.HelpNavigator.Topic);
            this.TestCommunicationPage.InactiveBackColor = System.Drawing.Color.Empty;
            this.TestCommunicationPage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.TestCommunicationPage.InactiveTextColor = System.Drawing.Color.Empty;
            this.TestCommunicationPage.Location = new System.Drawing.Point(0, 0);
            this.TestCommunicationPage.Name = "TestCommunicationPage";
            this.TestCommunicationPage.SelectBackColor = System.Drawing.Color.Empty;
            this.TestCommunicationPage.Selected = false;
            this.TestCommunicationPage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.TestCommunicationPage.SelectTextColor = System.Drawing.Color.Empty;
            this.helpProvider1.SetShowHelp(this.TestCommunicationPage, true);
            this.TestCommunicationPage.Size = new System.Drawing.Size(455, 371);
            this.TestCommunicationPage.SubTitle = "Test communication page";
            this.TestCommunicationPage.TabIndex = 6;
            this.TestCommunicationPage.ToolTip = "Page";
            this.TestCommunicationPage.Visible = false;
            this.TestCommunicationPage.Enter += new System.EventHandler(this.TestCommunicationPage_Enter);
            // 
            // TestResultLabel
            // 
            this.TestResultLabel.Location = new System.Drawing.Point(88, 168);
            this.TestResultLabel.Name = "TestResultLabel";
            this.TestResultLabel.Size = new System.Drawing.Size(272, 40);
            this.TestResultLabel.TabIndex = 2;
            this.TestResultLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // testCommLabel
            // 
            this.testCommLabel.Location = new System.Drawing.Point(88, 116);
            this.testCommLabel.Name = "testCommLabel";
            this.testCommLabel.Size = new System.Drawing.Size(192, 23);
            this.testCommLabel.TabIndex = 1;
            this.testCommLabel.Text = "Test communication";
            this.testCommLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // testCommButton
            // 
            this.helpProvider1.SetHelpKeyword(this.testCommButton, "DRAVEVIO.FI.ConfigurationWizard.TestingCommunication.html");
            this.helpProvider1.SetHelpNavigator(this.testCommButton, System.Windows.Forms.HelpNavigator.Topic);
            this.testCommButton.Location = new System.Drawing.Point(304, 116);
            this.testCommButton.Name = "testCommButton";
            this.helpProvider1.SetShowHelp(this.testCommButton, true);
            this.testCommButton.Size = new System.Drawing.Size(75, 23);
            this.testCommButton.TabIndex = 0;
            this.testCommButton.Text = "Test";
            this.testCommButton.Click += new System.EventHandler(this.testCommButton_Click);
            // 
            // ADopenFileDialog
            // 
            this.ADopenFileDialog.FileName = "openFileDialog1";
            // 
            // printPreviewDialog1
            // 
            this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
            this.printPreviewDialog1.Enabled = true;
            this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
            this.printPreviewDialog1.Name = "printPreviewDialog1";
            this.printPreviewDialog1.Visible = false;
            // 
            // CommunicationProtocolPage
            // 
            this.CommunicationProtocolPage.AutoScroll = true;
            this.CommunicationProtocolPage.CaptionTitle = "Communication Protocol page";
            this.CommunicationProtocolPage.Controls.Add(this.groupBox2);
            this.CommunicationProtocolPage.FullPage = false;
            this.CommunicationProtocolPage.InactiveBackColor = System.Drawing.Color.Empty;
            this.CommunicationProtocolPage.InactiveTextBackColor = System.Drawing.Color.Empty;
            this.CommunicationProtocolPage.InactiveTextColor = System.Drawing.Color.Empty;
            this.CommunicationProtocolPage.Location = new System.Drawing.Point(0, 0);
            this.CommunicationProtocolPage.Name = "CommunicationProtocolPage";
            this.CommunicationProtocolPage.SelectBackColor = System.Drawing.Color.Empty;
            this.CommunicationProtocolPage.Selected = false;
            this.CommunicationProtocolPage.SelectTextBackColor = System.Drawing.Color.Empty;
            this.CommunicationProtocolPage.SelectTextColor = System.Drawing.Color.Empty;
            this.CommunicationProtocolPage.Size = new System.Drawing.Size(455, 371);
            this.CommunicationProtocolPage.SubTitle = "Communication Protocol";
            this.CommunicationProtocolPage.TabIndex = 7;
            this.CommunicationProtocolPage.ToolTip = "Page";
            this.CommunicationProtocolPage.Visible = false;
            this.CommunicationProtocolPage.Enter += new System.EventHandler(this.CommunicationProtocolPage_Enter);
            // 
            // cmbParity
            // 
            this.cmbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParity.FormattingEnabled = true;
            this.cmbParity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even"});
            this.cmbParity.Location = new System.Drawing.Point(268, 77);
            this.cmbParity.Name = "cmbParity";
            this.cmbParity.Size = new System.Drawing.Size(111, 23);
            this.cmbParity.TabIndex = 5;
            // 
            // lblParity
            // 
            this.lblParity.AutoSize = true;
            this.lblParity.Location = new System.Drawing.Point(6, 80);
            this.lblParity.Name = "lblParity";
            this.lblParity.Size = new System.Drawing.Size(40, 15);
            this.lblParity.TabIndex = 4;
            this.lblParity.Text = "Parity:";
            // 
            // cmbBaudRate
            // 
            this.cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaudRate.FormattingEnabled = true;
            this.cmbBaudRate.Items.AddRange(new object[] {
            "2400",
            "4800",
            "9600",
            "19200",
            "38400"});
            this.cmbBaudRate.Location = new System.Drawing.Point(268, 50);
            this.cmbBaudRate.Name = "cmbBaudRate";
            this.cmbBaudRate.Size = new System.Drawing.Size(111, 23);
            this.cmbBaudRate.TabIndex = 3;
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.AutoSize = true;
            this.lblBaudRate.Location = new System.Drawing.Point(6, 53);
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Size = new System.Drawing.Size(63, 15);
            this.lblBaudRate.TabIndex = 2;
            this.lblBaudRate.Text = "Baud Rate:";
            // 
            // cmbCommPortCommProtocolPage
            // 
            this.cmbCommPortCommProtocolPage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCommPortCommProtocolPage.FormattingEnabled = true;
            this.cmbCommPortCommProtocolPage.Location = new System.Drawing.Point(268, 23);
            this.cmbCommPortCommProtocolPage.Name = "cmbCommPortCommProtocolPage";
            this.cmbCommPortCommProtocolPage.Size = new System.Drawing.Size(111, 23);
            this.cmbCommPortCommProtocolPage.TabIndex = 1;
            // 
            // lblCommPortCommProtocolPage
            // 
            this.lblCommPortCommProtocolPage.AutoSize = true;
            this.lblCommPortCommProtocolPage.Location = new System.Drawing.Point(6, 26);
            this.lblCommPortCommProtocolPage.Name = "lblCommPortCommProtocolPage";
            this.lblCommPortCommProtocolPage.Size = new System.Drawing.Size(122, 15);
            this.lblCommPortCommProtocolPage.TabIndex = 0;
            this.lblCommPortCommProtocolPage.Text = "Communication Port:";
            // 
            // mTxtStationAddress
            // 
            this.mTxtStationAddress.HidePromptOnLeave = true;
            this.mTxtStationAddress.Location = new System.Drawing.Point(268, 104);
            this.mTxtStationAddress.Mask = "000";
            this.mTxtStationAddress.Name = "mTxtStationAddress";
            this.mTxtStationAddress.PromptChar = ' ';
            this.mTxtStationAddress.Size = new System.Drawing.Size(111, 23);
            this.mTxtStationAddress.TabIndex = 7;
            this.mTxtStationAddress.Text = "1";
            this.mTxtStationAddress.TextChanged += new System.EventHandler(this.mTxtStationAddress_TextChanged);
            this.mTxtStationAddress.Leave += new System.EventHandler(this.mTxtStationAddress_Leave);
            // 
            // lblStationAddress
            // 
            this.lblStationAddress.AutoSize = true;
            this.lblStationAddress.Location = new System.Drawing.Point(6, 104);
            this.lblStationAddress.Name = "lblStationAddress";
            this.lblStationAddress.Size = new System.Drawing.Size(92, 15);
            this.lblStationAddress.TabIndex = 6;
            this.lblStationAddress.Text = "Station Address:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.adFileNameTextBox);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(425, 122);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Choose Application Design";
            // 
            // adFileNameTextBox
            // 
            this.adFileNameTextBox.Enabled = false;
            this.adFileNameTextBox.Location = new System.Drawing.Point(11, 68);
            this.adFileNameTextBox.Name = "adFileNameTextBox";
            this.adFileNameTextBox.Size = new System.Drawing.Size(408, 23);
            this.adFileNameTextBox.TabIndex = 2;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(29, 43);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(201, 19);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.Text = "Import configuration file (AD file)";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(29, 20);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(159, 19);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Use default configuration";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // GenerateButton
            // 
            this.GenerateButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpProvider1.SetHelpKeyword(this.GenerateButton, "DRAVEVIO.FI.ConfigurationWizard.GeneratingConfiguration.html");
            this.helpProvider1.SetHelpNavigator(this.GenerateButton, System.Windows.Forms.HelpNavigator.Topic);
            this.GenerateButton.Location = new System.Drawing.Point(299, 141);
            this.GenerateButton.Name = "GenerateButton";
            this.helpProvider1.SetShowHelp(this.GenerateButton, true);
            this.GenerateButton.Size = new System.Drawing.Size(75, 23);
            this.GenerateButton.TabIndex = 1;
            this.GenerateButton.Text = "Generate";
            this.GenerateButton.Click += new System.EventHandler(this.GenerateButton_Click);
            // 
            // GenerateLabel
            // 
            this.GenerateLabel.Location = new System.Drawing.Point(29, 128);
            this.GenerateLabel.Name = "GenerateLabel";
            this.GenerateLabel.Size = new System.Drawing.Size(264, 48);
            this.GenerateLabel.TabIndex = 0;
            this.GenerateLabel.Text = "Generate configuration to PCM 600 structures.";
            this.GenerateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.mTxtStationAddress);
            this.groupBox2.Controls.Add(this.lblStationAddress);
            this.groupBox2.Controls.Add(this.cmbParity);
            this.groupBox2.Controls.Add(this.lblParity);
            this.groupBox2.Controls.Add(this.cmbBaudRate);
            this.groupBox2.Controls.Add(this.lblBaudRate);
            this.groupBox2.Controls.Add(this.cmbCommPortCommProtocolPage);
            this.groupBox2.Controls.Add(this.lblCommPortCommProtocolPage);
            this.groupBox2.Location = new System.Drawing.Point(12, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(408, 147);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "PCM600 Communication";
            // 
            // ConfigurationWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(455, 418);
            this.helpProvider1.SetHelpKeyword(this, "DRAVEVIO.FI.ConfigurationWizard.IEDConfigurationWizard.html");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationWizard";
            this.helpProvider1.SetShowHelp(this, true);
            this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
            this.Controls.SetChildIndex(this.wizardControl, 0);
            this.OnlineOfflinePage.ResumeLayout(false);
            this.ConfigurationModeGroupBox.ResumeLayout(false);
            this.ProductTypeCodePage.ResumeLayout(false);
            this.ProductTypeCodePage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOptCodes)).EndInit();
            this.CompositionSelectionPage.ResumeLayout(false);
            this.CompositionSelectionPage.PerformLayout();
            this.grpConfiguration.ResumeLayout(false);
            this.grpConfiguration.PerformLayout();
            this.grpIEDComposition.ResumeLayout(false);
            this.grpIEDComposition.PerformLayout();
            this.GenerateConfPage.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.FinishPage.ResumeLayout(false);
            this.FinishPage.PerformLayout();
            this.TestCommunicationPage.ResumeLayout(false);
            this.CommunicationProtocolPage.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
