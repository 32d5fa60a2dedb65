/*
 * Supplies the localized texts, help keywords, clipboard handling and a page adjustment for the
 * configuration wizard dialog. One static ResourceManager serves every text lookup, so
 * InitializeComponent_resources can fill captions, subtitles, labels and button texts in one pass.
 * The context menu handlers move strings between the clipboard and the wizard's text and combo box
 * fields. Each handler that wraps its work in a try block reports any exception through
 * PCMToolMessage instead of letting it escape. A nested holder class groups a basic unit string
 * with hashtables of order-code section data.
 */
using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Forms;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    /// <summary>
    /// Wizard ConfigurationWizard class
    /// </summary>
    public partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard
    {
        #region Private fields

        /// <summary>
        /// Static, so a single instance is shared by every wizard. It reads the ConfigWizard_Res
        /// base name from the assembly this code runs in. GetString returns null for an absent key
        /// rather than throwing.
        /// </summary>
        static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ConfigurationWizard.ConfigWizard_Res", System.Reflection.Assembly.GetExecutingAssembly());

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes all the controls with the corresponding texts from the resource file.
        /// </summary>
        private void InitializeComponent_resources()
        {
            #region Online Offline

            // Keys follow the pattern "<control name>.<property>", with ".help" keys feeding help
            // keywords, so renaming a control also means renaming its resource key. Every line
            // dereferences a control field, so this method must run after those controls exist, or
            // it throws NullReferenceException.
            this.wizardControl.Title = resourceManager.GetString("wizardControl.Title");
            this.OnlineOfflinePage.CaptionTitle = resourceManager.GetString("OnlineOfflinePage.CaptionTitle");
            this.OnlineOfflinePage.SubTitle = resourceManager.GetString("OnlineOfflinePage.SubTitle");
            this.OnlineOfflinePage.Title = resourceManager.GetString("OnlineOfflinePage.Title");
            // Ties the keyword to the page control itself, so help requested while this page is
            // active is looked up under that keyword. In this method only this page and the finish
            // page get help keywords.
            this.helpProvider1.SetHelpKeyword(this.OnlineOfflinePage, resourceManager.GetString("OnlineOfflinePage.help"));
            this.label1.Text = resourceManager.GetString("label1.Text");
            this.ConfigurationModeGroupBox.Text = resourceManager.GetString("ConfigurationModeGroupBox.Text");
            this.OfflineRadioButton.Text = resourceManager.GetString("OfflineRadioButton.Text");
            this.OnlineRadioButton.Text = resourceManager.GetString("OnlineRadioButton.Text");
            #endregion

            #region Product Type Code

            // The four lbl_titl_ labels are the column titles of the order code fields on this
            // page.
            this.ProductTypeCodePage.CaptionTitle = resourceManager.GetString("ProductTypeCodePage.CaptionTitle");
            this.ProductTypeCodePage.SubTitle = resourceManager.GetString("ProductTypeCodePage.SubTitle");
            this.lbl_titl_ptc.Text = resourceManager.GetString("lbl_titl_ptc.Text");
            this.lbl_titl_bu.Text = resourceManager.GetString("lbl_titl_bu.Text");
            this.lbl_titl_oc.Text = resourceManager.GetString("lbl_titl_oc.Text");
            this.lbl_titl_fun.Text = resourceManager.GetString("lbl_titl_fun.Text");
            this.btn_Generate.Text = resourceManager.GetString("btn_Generate.Text");

            #endregion

            #region Generate Config File

            this.GenerateConfPage.CaptionTitle = resourceManager.GetString("GenerateConfPage.CaptionTitle");
            this.GenerateConfPage.SubTitle = resourceManager.GetString("GenerateConfPage.SubTitle");
            this.groupBox1.Text = resourceManager.GetString("groupBox1.Text");
            this.radioButton2.Text = resourceManager.GetString("radioButton2.Text");
            this.radioButton1.Text = resourceManager.GetString("radioButton1.Text");
            this.GenerateButton.Text = resourceManager.GetString("GenerateButton.Text");
            this.GenerateLabel.Text = resourceManager.GetString("GenerateLabel.Text");

            #endregion

            #region Finish Page

            this.FinishPage.CaptionTitle = resourceManager.GetString("FinishPage.CaptionTitle");
            this.FinishPage.SubTitle = resourceManager.GetString("FinishPage.SubTitle");
            this.helpProvider1.SetHelpKeyword(this.FinishPage, resourceManager.GetString("FinishPage.help"));
            this.label2.Text = resourceManager.GetString("label2.Text");

            #endregion


            #region Online Test Communication

            this.TestCommunicationPage.CaptionTitle = resourceManager.GetString("TestCommunicationPage.CaptionTitle");
            this.TestCommunicationPage.SubTitle = resourceManager.GetString("TestCommunicationPage.SubTitle");
            this.testCommLabel.Text = resourceManager.GetString("testCommLabel.Text");
            this.testCommButton.Text = resourceManager.GetString("testCommButton.Text");

            #endregion

            #region Context Menu

            // The txt items belong to the order code text fields' menu and the cmb items to the
            // combo boxes' menu. Each pair is wired to the click handlers below.
            this.txtCopyStripMenuItem.Text = resourceManager.GetString("txtCopyStripMenuItem.Text");
            this.txtPasteStripMenuItem.Text = resourceManager.GetString("txtPasteStripMenuItem.Text");

            this.cmbCopyStripMenuItem.Text = resourceManager.GetString("cmbCopyStripMenuItem.Text");
            this.cmbPasteStripMenuItem.Text = resourceManager.GetString("cmbPasteStripMenuItem.Text");

            #endregion
        }

        private void InitializeOrderCodeCtrl_locations()
        {
        }

        #endregion

        /// <summary>
        /// Requires at least one page whose first child control exists; otherwise the indexing
        /// throws. Only when that child is a combo box holding the "MicroSCADA" entry is the entry
        /// removed and the combo disabled, so the user can no longer change the protocol. The combo
        /// is changed in place and the same array is returned, so the caller sees the change even
        /// if it ignores the result. If the entry is absent, nothing changes and the combo stays
        /// enabled.
        /// </summary>
        private Crownwood.DotNetMagic.Controls.WizardPage[] GetREF601SpecificWizardPages(Crownwood.DotNetMagic.Controls.WizardPage[] wizardPage)
        {
            //Removing MicroSCADA from Comm Protocol. MicroSCADA does not supports REF
            if (((Control)wizardPage[0]).Controls[0] is ComboBox &&
                (((Control)wizardPage[0]).Controls[0] as ComboBox).Items.Contains("MicroSCADA"))
            {
                ((((Control)wizardPage[0]).Controls[0] as ComboBox)).Items.Remove("MicroSCADA");
                ((((Control)wizardPage[0]).Controls[0] as ComboBox)).Enabled = false;
            }
            return wizardPage;
        }

        #region Events

        void txtCopyStripMenuItem_click(object sender, EventArgs e)
        {
            try
            {
                // Puts the order code composed from the fields on the clipboard as plain text.
                Clipboard.SetData(DataFormats.StringFormat, GetCompositionCodeFromFields());
            }
            catch (Exception Exc)
            {
                // The message object is created with the exception category and is not kept
                // afterwards.
                new PCMToolMessage("Error while copying the order code. " + Exc.Message, Category.Exception);
            }
        }

        void txtPasteStripMenuItem_click(object sender, EventArgs e)
        {
            // The paste logic for the order code text lives in CompositionCodePasteEvent, not in
            // this handler.
            CompositionCodePasteEvent();
        }

        void cmbCopyStripMenuItem_click(object sender, EventArgs e)
        {
            try
            {
                ToolStrip ToolStripObj = null; Control ContextMenuSourceControl = null;
                // Walks from the clicked menu item up to its strip. The strip's Controls.Owner is
                // cast to ContextMenuStrip to read SourceControl, the control the menu was opened
                // over. A null sender or owner ends without copying. A sender or owner of another
                // type throws InvalidCastException into the catch.
                if (sender != null) ToolStripObj = ((ToolStripMenuItem)sender).GetCurrentParent();
                if ((ToolStripObj != null) && (ToolStripObj.Controls != null) && (ToolStripObj.Controls.Owner != null))
                    ContextMenuSourceControl = ((ContextMenuStrip)(ToolStripObj.Controls.Owner)).SourceControl;
                if (ContextMenuSourceControl != null)
                    Clipboard.SetData(DataFormats.StringFormat, ContextMenuSourceControl.Text);
            }
            catch (Exception Exc)
            {
                new PCMToolMessage("Error while copying the combox box content. " + Exc.Message, Category.Exception);
            }
        }

        void cmbPasteStripMenuItem_click(object sender, EventArgs e)
        {
            try
            {
                ToolStrip ToolStripObj = null; Control ContextMenuSourceControl = null;
                // Finds the combo box that the menu was opened over, the same way the copy handler
                // does.
                if (sender != null) ToolStripObj = ((ToolStripMenuItem)sender).GetCurrentParent();
                if ((ToolStripObj != null) && (ToolStripObj.Controls != null) && (ToolStripObj.Controls.Owner != null))
                    ContextMenuSourceControl = ((ContextMenuStrip)(ToolStripObj.Controls.Owner)).SourceControl;
                if (ContextMenuSourceControl != null)
                {
                    // A null data object makes the next GetData call throw, and the catch below
                    // reports it.
                    IDataObject datObj = Clipboard.GetDataObject();
                    // Clipboard text is accepted only if it equals an existing item, so the combo
                    // can never hold a value outside its list. For example, "Fast" is pasted only
                    // when the items contain exactly "Fast"; the string comparison is
                    // case-sensitive. The source control is cast to ComboBox, so any other control
                    // type throws into the catch.
                    if ((datObj.GetData(DataFormats.StringFormat) != null) && (((ComboBox)ContextMenuSourceControl).Items.Contains((string)datObj.GetData(DataFormats.StringFormat))))
                        ContextMenuSourceControl.Text = (string)datObj.GetData(DataFormats.StringFormat);
                }
            }
            catch (Exception Exc)
            {
                new PCMToolMessage("Error while pasting the combox box content. " + Exc.Message, Category.Exception);
            }
        }


        #endregion

        /// <summary>
        /// Plain data holder: a basic unit string plus one hashtable per order-code section. It
        /// performs no lookups or validation itself.
        /// </summary>
        internal class REF601OrderCodes
        {

            private string _BasicUnit;
            private Hashtable _Standard = new Hashtable();
            private Hashtable _AnalogInputsOutputs = new Hashtable();
            private Hashtable _BinaryInputsOutputs = new Hashtable();
            private Hashtable _SerialComm = new Hashtable();
            private Hashtable _CommProtocol = new Hashtable();
            private Hashtable _PowerSupply = new Hashtable();
            private Hashtable _Reserved = new Hashtable();
            private Hashtable _Version = new Hashtable();

            /// <summary>
            /// Stores the passed references without copying, so the caller and this object share
            /// the same hashtables. A null argument leaves that field null, replacing the empty
            /// table created by its initializer.
            /// </summary>
            public REF601OrderCodes(string t_BasicUnit, Hashtable t_Standard, Hashtable t_AnalogInputsOutputs,
            Hashtable t_BinaryInputsOutputs, Hashtable t_SerialComm, Hashtable t_CommProtocol, Hashtable t_PowerSupply, Hashtable t_Reserved, Hashtable t_Version)
            {
                this._BasicUnit = t_BasicUnit;
                this._Standard = t_Standard;
                this._AnalogInputsOutputs = t_AnalogInputsOutputs;
                this._BinaryInputsOutputs = t_BinaryInputsOutputs;
                this._SerialComm = t_SerialComm;
                this._CommProtocol = t_CommProtocol;
                this._PowerSupply = t_PowerSupply;
                this._Reserved = t_Reserved;
                this._Version = t_Version;
            }
            /// <summary>
            /// Each property is a direct get/set over its backing field, and the Hashtable setters
            /// replace the table reference rather than merging entries.
            /// </summary>
            public string BasicUnit
            {
                get
                {
                    return _BasicUnit;
                }
                set
                {
                    this._BasicUnit = value;
                }
            }
            public Hashtable Standard
            {
                get
                {
                    return _Standard;
                }
                set
                {
                    this._Standard = value;
                }
            }
            public Hashtable AnalogInputsOutputs
            {
                get
                {
                    return _AnalogInputsOutputs;
                }
                set
                {
                    this._AnalogInputsOutputs = value;
                }
            }
            public Hashtable BinaryInputsOutputs
            {
                get
                {
                    return _BinaryInputsOutputs;
                }
                set
                {
                    this._BinaryInputsOutputs = value;
                }
            }
            public Hashtable SerialComm
            {
                get
                {
                    return _SerialComm;
                }
                set
                {
                    this._SerialComm = value;
                }
            }
            public Hashtable CommProtocol
            {
                get
                {
                    return _CommProtocol;
                }
                set
                {
                    this._CommProtocol = value;
                }
            }
            public Hashtable PowerSupply
            {
                get
                {
                    return _PowerSupply;
                }
                set
                {
                    this._PowerSupply = value;
                }
            }

            public Hashtable Version
            {
                get
                {
                    return _Version;
                }
                set
                {
                    this._Version = value;
                }
            }

        }
    }
}
