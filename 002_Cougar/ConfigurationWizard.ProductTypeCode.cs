/*
 * Drives the pages of a device configuration wizard and a product type code editor. The page Enter
 * handlers resize each page and set its buttons, labels and help, depending on the protocol and on
 * onlinePathSelected. GenerateButton_Click imports a configuration, either by running the object's
 * "WizardImport" verbs or by copying a chosen file into the PCM data folder and passing it to the
 * object type by reflection. Afterwards it reloads nso by its Guid. The editor keeps three
 * controls in step: cmbBasicUnit, the option grid dgvOptCodes and the rich text box
 * rxtProdTypeCode. All three are driven by l_ProductTypeCodes, and the text has the form "UNIT +
 * OPT + OPT". A non-null rxtProdTypeCode.Tag tells the selection handler that a selection change
 * came from code.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Collections.Generic;
using Crownwood.DotNetMagic.Forms;
using Crownwood.DotNetMagic.Controls;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces.Data;
using DRAVEVIO.PCM.Data.EnumTypes;


namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    public partial class ConfigurationWizard : WizardDialog, DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizard
    {
        #region Wizard Related Methods

        /// <summary>
        /// Picks the button and label texts: IEC61850 protocols show scan when online and import
        /// when offline, and other protocols show generate. On the online path the button is
        /// disabled and groupBox1 is hidden.
        /// </summary>
        private void GenerateConfPage_Enter(object sender, EventArgs e)
        {
            ResetWindowSize(sender);

            if (GetProtocol(nso).StartsWith("IEC61850"))
            {
                if (onlinePathSelected)
                {
                    GenerateButton.Text = resourceManager.GetString("scan");
                    GenerateLabel.Text = resourceManager.GetString("scanFromGateway");
                }
                else
                {
                    GenerateButton.Text = resourceManager.GetString("import");
                    GenerateLabel.Text = resourceManager.GetString("importCID");
                }
            }
            else
            {
                GenerateButton.Text = resourceManager.GetString("generate");
                GenerateLabel.Text = resourceManager.GetString("generateConf");
            }

            if (onlinePathSelected)
            {
                GenerateButton.Enabled = false;
                groupBox1.Visible = false;
            }
            else
            {
                GenerateButton.Enabled = true;
                groupBox1.Visible = true;
            }

            SetWizardRelayImage();
            SetWizardControlHelp(this.helpProvider1.HelpNamespace,
                     this.helpProvider1.GetHelpNavigator(this.GenerateConfPage),
                     this.helpProvider1.GetHelpKeyword(this.GenerateConfPage));
        }

        /// <summary>
        /// Each entry clears the previous result text and disables Next; nothing on this page
        /// re-enables it.
        /// </summary>
        private void TestCommunicationPage_Enter(object sender, EventArgs e)
        {
            ResetWindowSize(sender);
            TestResultLabel.Text = "";
            parentWizard.EnableNextButton = Status.No;
            SetWizardRelayImage();
            SetWizardControlHelp(this.helpProvider1.HelpNamespace,
                     this.helpProvider1.GetHelpNavigator(this.TestCommunicationPage),
                     this.helpProvider1.GetHelpKeyword(this.TestCommunicationPage));
        }

        /// <summary>
        /// Each entry swaps Next for Finish and writes "ConfigurationFinished" as the string "true"
        /// on the object's Dso.
        /// </summary>
        private void FinishPage_Enter(object sender, EventArgs e)
        {
            ResetWindowSize(sender);
            parentWizard.ShowFinishButton = Status.Yes;
            parentWizard.ShowNextButton = Status.No;
            SetWizardControlHelp(this.helpProvider1.HelpNamespace,
                     this.helpProvider1.GetHelpNavigator(this.FinishPage),
                     this.helpProvider1.GetHelpKeyword(this.FinishPage));
            nso.Dso.SetPropertyValue("ConfigurationFinished", "true");
        }

        /// <summary>
        /// Sets the page, its form and its parent to 440x450 and docks the page to fill. sender
        /// must be a WizardPage, or the cast throws. Layout is suspended so the three resizes are
        /// applied together.
        /// </summary>
        static void ResetWindowSize(object sender)
        {
            Size sz = new Size(440, 450);

            // Added in this stage just because the wizard window size is lowered when there is the status bar
            // on top of wizard page on some machines.
            ((WizardPage)sender).FindForm().SuspendLayout();
            ((WizardPage)sender).Size = sz;
            ((WizardPage)sender).FindForm().Size = sz;
            ((WizardPage)sender).Parent.Size = sz;
            ((WizardPage)sender).Dock = DockStyle.Fill;
            ((WizardPage)sender).FindForm().ResumeLayout();
        }

        /// <summary>
        /// Stores every status except ScanReady; ParameterStatusEvent stores only ScanReady. Both
        /// write jobStatus and jobDesc before setting mre, so a thread waiting on mre reads the
        /// values of the event that released it.
        /// </summary>
        private void ParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            if (status != ParameterJobStatus.ScanReady)
            {
                jobStatus = status;
                jobDesc = description;
                mre.Set();
            }
        }

        /// <summary>
        /// Progress reports with other statuses are ignored, so count and totalCount are not used
        /// here.
        /// </summary>
        private void ParameterStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            if (status == ParameterJobStatus.ScanReady)
            {
                jobStatus = status;
                jobDesc = description;
                mre.Set();
            }
                
        }
        #endregion
        #region Click Event

        /// <summary>
        /// Only the offline path imports anything. An empty file name runs the object's
        /// "WizardImport" verbs; otherwise the chosen file is copied, patched and handed to
        /// ImportConfigurationFromWizard. Both paths then reload nso and enable Next.
        /// </summary>
        private void GenerateButton_Click(object sender, EventArgs e)
        {
            PCMVerbCollection verbs = new PCMVerbCollection();
            Guid currentGuid;
            // The Guid, kernel and structure type are captured before any import so the object can
            // be looked up again once the verbs or the import have run.
            IPCMKernel _kernel = null;
            currentGuid = nso.GuidValue;
            _kernel = nso.Kernel;
            DataStructureType structureType = nso.StructureType;
            if (!onlinePathSelected)
            {
                
                if (string.IsNullOrEmpty(adFileNameTextBox.Text))
                {
                    // When PCMObjectType is null, verbs stays the empty collection and the loop
                    // below runs no verb.
                    if (nso.PCMObjectType != null) verbs = nso.PCMObjectType.GetVerbs(nso);

                    for (int i = 0; i < verbs.Count; i++)
                    {
                        if (verbs[i].Tag != null)
                        {
                            // Every verb whose Tag text starts with "WizardImport" is clicked, in
                            // collection order, so more than one can run.
                            if (verbs[i].Tag.ToString().StartsWith("WizardImport"))
                            {
                                (verbs[i] as PCMVerb).PerformClick(nso);
                            }
                        }
                    }
                }
                else
                {
                    string importPathName = "";
                    try
                    {
                        // The target is
                        // <PCMDataLocation>\FIConPackImportedCID\TigerConfFiles\<guid>.xml, so
                        // each object has one import file and a second import replaces it.
                        importPathName = Path.Combine(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), "TigerConfFiles"), nso.GuidValue.ToString() + ".xml");

                        // The parent folder is created first, then TigerConfFiles inside it.
                        if (!Directory.Exists(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID")))
                        {
                            Directory.CreateDirectory(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"));
                        }

                        if (!Directory.Exists(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), "TigerConfFiles")))
                        {
                            Directory.CreateDirectory(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), "TigerConfFiles"));
                        }

                        // Overwrite is true, so an earlier import for the same object is replaced
                        // without a prompt.
                        File.Copy(adFileNameTextBox.Text, importPathName, true);

                        // The copy can carry the source's read-only flag. It is cleared so that
                        // the SCL version change and document.Save below can write the file.
                        FileAttributes attributes = File.GetAttributes(importPathName);
                        if ((attributes & FileAttributes.ReadOnly) != 0)
                        {
                            attributes -= FileAttributes.ReadOnly;
                            File.SetAttributes(importPathName, attributes);
                        }

                        // Change SCL Version number from 2006 to 2003, cause PCM600 do not support SCL2006 of any kind.
                        if (ChangeSCLVersion(importPathName))
                        {
                            // Shown only when ChangeSCLVersion reports that it changed the file.
                            MessageBox.Show("Changed the SCL version from 2006 to 2003.\nPCM 600 doesn't support SCL 2006.",
                                    "Configuration Wizard", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
      

                        // The file is read after the version change, client references are added
                        // through conpackUtilities, and the result is saved back to the same path
                        // that the import receives.
                        XmlDocument document = new XmlDocument();
                        document.Load(importPathName);
                        conpackUtilities.AddClientReferencesToFile(ref document, nso);
                        document.Save(importPathName);

                        Type tupe;
                        if(nso != null)
                        {
                            tupe = nso.PCMObjectType.GetType();
                            if (tupe != null)
                            {
                                // The method is found by name on the runtime type of PCMObjectType
                                // and gets the object and the path of the prepared file.
                                tupe.InvokeMember("ImportConfigurationFromWizard", BindingFlags.InvokeMethod, null, nso.PCMObjectType, new object[] { nso, importPathName });
                            }
                        }           

                    }
                    catch (Exception ex)
                    {
                        // Any failure in copying, XML handling or the reflected call ends up here.
                        // The method still goes on to reload the object and enable Next.
                        new PCMToolMessage("Importing chosen file failed. " + ex.Message, Category.Error);
                    }
                }
            }


            // Get object after verb perform.
            nso = _kernel.Navigator.GetStructure(structureType).GetObject(currentGuid);
            // Next is enabled on every path, including the online path and a failed import.
            parentWizard.EnableNextButton = Status.Yes;
        }

        /// <summary>
        /// Has no body, so clicking the test button does nothing.
        /// </summary>
        private void testCommButton_Click(object sender, EventArgs e)
        {
           //PCM ei tarvitse painaa erikseen nappia kommunikaatioiden testaukseen 
        }

        /// <summary>
        /// CheckedChanged fires on both check and uncheck, so the radio's current Checked value is
        /// passed each time.
        /// </summary>
        private void OnlineRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            ChangeOnlineOffline(((RadioButton)sender).Checked);
        }
        #endregion
        #region Structure Management

        /// <summary>
        /// Clears the grid's current cell when the combo gets focus.
        /// </summary>
        private void cmbBasicUnit_Enter(object sender, EventArgs e)
        {
            dgvOptCodes_NoCurrentCell();
        }

        /// <summary>
        /// Finds the product type of the chosen unit, rebuilds the grid rows for it and rewrites
        /// the text. A copy of the unit's data, or null if the code is not found, is stored in the
        /// combo's Tag. SelectedItem must be non-null, or ToString throws.
        /// </summary>
        private void cmbBasicUnit_SelectedIndexChanged(object sender, EventArgs evArgs)
        {
            string t_BasicUnitCode = ((ComboBox)sender).SelectedItem.ToString();

            t_CurrentProductType = GetProductType(t_BasicUnitCode);
            dgvOptCodes_Clear();
            dgvOptCodes_Fill(t_CurrentProductType);

            // The rows just added hold no option values, so the text is only the unit code, for
            // example "BU1".
            rxtProdTypeCode.Text = Form_ProductTypeCode();

            ((ComboBox)sender).Tag = GetBasicUnitData(t_BasicUnitCode);
        }

        /// <summary>
        /// Lists the unit codes of all product types in order. Items.Clear leaves no selection, so
        /// the first SelectedIndex = 0 changes the index and fires SelectedIndexChanged; later
        /// assignments in the loop find 0 already set.
        /// </summary>
        private void cmbBasicUnit_Fill()
        {
            cmbBasicUnit.Items.Clear();

            foreach (ProductTypeCodeData t in l_ProductTypeCodes)
            {
                foreach (BasicUnitData bu in t.BasicUnits)
                {
                    cmbBasicUnit.Items.Add(bu.BasicUnitCode);
                }

                if (cmbBasicUnit.Items.Count > 0)
                    cmbBasicUnit.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The first matching unit across all product types wins. "" is returned when none matches,
        /// and dgvOptCodes_Fill then adds no rows.
        /// </summary>
        private string GetProductType(string t_BasicUnitCode)
        {
            foreach (ProductTypeCodeData t in l_ProductTypeCodes)
            {
                foreach (BasicUnitData bu in t.BasicUnits)
                {
                    if (bu.BasicUnitCode == t_BasicUnitCode)
                    {
                        return t.ProductType;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns a new BasicUnitData built from the match's fields rather than the list's own
        /// instance, or null when no code matches.
        /// </summary>
        private BasicUnitData GetBasicUnitData(string t_BasicUnitCode)
        {
            foreach (ProductTypeCodeData t in l_ProductTypeCodes)
            {
                foreach (BasicUnitData bu in t.BasicUnits)
                {
                    if (bu.BasicUnitCode == t_BasicUnitCode)
                    {
                        return new BasicUnitData(bu.BasicUnitCode, bu.Name, bu.Type, bu.FamilyId, bu.Code, bu.UnitSpec, bu.Revision, bu.Functions);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Joins the combo text with every non-empty column-1 value in row order. For example, unit
        /// "BU1" with rows "A", "", "C" gives "BU1 + A + C".
        /// </summary>
        private string Form_ProductTypeCode()
        {
            string t = cmbBasicUnit.Text;

            if (dgvOptCodes != null)
            {
                foreach (DataGridViewRow dr in dgvOptCodes.Rows)
                {
                    if (dr.Cells[1].Value != null)
                    {
                        if (dr.Cells[1].Value.ToString() != "")
                        {
                            t = t + " + " + dr.Cells[1].Value.ToString();
                        }
                    }

                }
            }

            return t;
        }

        private void rxtProdTypeCode_Enter(object sender, EventArgs e)
        {
            dgvOptCodes_NoCurrentCell();
        }

        /// <summary>
        /// Leaving the box rebuilds the text from the combo and grid, so typed text that is not
        /// reflected there is replaced.
        /// </summary>
        private void rxtProdTypeCode_Leave(object sender, EventArgs e)
        {
            rxtProdTypeCode.Text = Form_ProductTypeCode();
        }

        /// <summary>
        /// Finds the '+'-separated segment around the caret and, when no text is selected, selects
        /// the first grid row whose option value equals it.
        /// </summary>
        private void rxtProdTypeCode_SelectionChanged(object sender, EventArgs evArgs)
        {
            if (rxtProdTypeCode.Tag != null)
            {
                // Do not react if selection changed from the code
                return;
            }

            int r = 0;

            List<string> t_CurrentOptions = new List<string>();
            List<string> l_NewVerifiedOptionCodes = new List<string>();

            string l_ProductTypeCode = rxtProdTypeCode.Text;

            int selStart = rxtProdTypeCode.SelectionStart;
            // Clamps the caret to the text's index range. Empty text gives Math.Min(-1, x), so
            // start becomes 0.
            int start = Math.Max(0, Math.Min(l_ProductTypeCode.Length - 1, selStart));
            int end = start;

            // Trace for "BU + A + C" with the caret at 6: start walks back to 4 (just after '+')
            // and end walks forward to 7 (the next '+'). The segment is " A ", trimmed to "A".
            while (start > 1 && l_ProductTypeCode[start - 1] != '+')
                start--;
            while (end < l_ProductTypeCode.Length && l_ProductTypeCode[end] != '+')
                end++;

            // Skips a '+' under start. For "A+B" with the caret at 1, start becomes 2 while end
            // stays 1.
            if (start < l_ProductTypeCode.Length && l_ProductTypeCode[start] == '+')
            {
                start++;
            }

            // In that case end is raised to 2, so Substring gets a length of 0 instead of a
            // negative one and code is "".
            end = Math.Max(start, end);

            string code = l_ProductTypeCode.Substring(start, end - start);
            code = code.Trim();

            if (rxtProdTypeCode.SelectionLength == 0)
            {
                // r advances with rOptions. A row whose value is null makes ToString throw; the
                // catch then leaves o_c as "".
                for (int rOptions = 0; rOptions < dgvOptCodes.RowCount; rOptions++)
                {
                    string o_c = "";
                    try
                    {
                        o_c = dgvOptCodes.Rows[r].Cells[1].Value.ToString();
                    }
                    catch
                    {;}

                    if (code != "")
                    {
                        if (code == o_c)
                        {
                            dgvOptCodes.Rows[r].Selected = true;
                            return;
                        }
                    }
                    r++;
                }
            }
        }

        /// <summary>
        /// Finds the product type from the first '+' segment that matches a unit code; matching
        /// trims and upper-cases the segment and compares it exactly, so stored codes must be upper
        /// case. It then returns one entry per option group of that type, in grid row order.
        /// </summary>
        private List<string> PreselectOptions(string t_prodTypeCode)
        {
            List<string> t_Options = new List<string>();
            char[] split_chrs = new char[] { '+' };
            string basicUnitCode = "";
            string[] splitted = t_prodTypeCode.Split(split_chrs);
            // The index is only incremented past product types that did not match, so after the
            // breaks it points at the matching type.
            int prodTypeCodeIndex = 0;

            foreach (string t in splitted)
            {
                prodTypeCodeIndex = 0;
                foreach (ProductTypeCodeData prodTypeData in l_ProductTypeCodes)
                {
                    foreach (BasicUnitData bu in prodTypeData.BasicUnits)
                    {
                        if (bu.BasicUnitCode == t.Trim().ToUpper())
                        {
                            basicUnitCode = bu.BasicUnitCode;
                            break;
                        }
                    }

                    if (basicUnitCode != "")
                        break;

                    prodTypeCodeIndex++;
                }

                if (basicUnitCode != "")
                    break;
            }

            // With no matching unit the first product type is used, so l_ProductTypeCodes needs at
            // least one entry or the indexer throws.
            if (basicUnitCode == "")
                prodTypeCodeIndex = 0;

            foreach (OptionCodeGroup optCodeGroup in l_ProductTypeCodes[prodTypeCodeIndex].OptionCodeGroups)
            {
                // A group with a single code always contributes it, typed or not. Other groups
                // contribute the last of their codes found among the segments, or "". For example,
                // "BU1 + A" with groups [A,B], [C], [D,E] gives "A", "C", "".
                if (optCodeGroup.OptionCodes.Count == 1)
                {
                    t_Options.Add(optCodeGroup.OptionCodes[0].OptionCodeName);
                }
                else
                {
                    string t_Option = "";
                    foreach (OptionCode optCode in optCodeGroup.OptionCodes)
                    {
                        foreach (string t in splitted)
                        {
                            if (optCode.OptionCodeName == t.Trim().ToUpper())
                                t_Option = optCode.OptionCodeName;
                        }
                    }
                    t_Options.Add(t_Option);
                }
            }
            return t_Options;
        }

        /// <summary>
        /// Normalises the text, writes the options parsed by PreselectOptions into the grid rows,
        /// recolours the text and puts the caret back.
        /// </summary>
        private void rxtProdTypeCode_TextChanged(object sender, EventArgs evArgs)
        {
            int r = 0;
            string t_BasicUnitCode = "";
            List<string> l_NewVerifiedOptionCodes = new List<string>();
            List<string> l_PreselectedOptions = null; // Note: Do not use new List<string> as this inits the list

            // Init infobox label
            lbl_titl_fun.Text = resourceManager.GetString("lbl_titl_fun.Text");

            // Store values to beused and update dependent values
            int selStart = rxtProdTypeCode.SelectionStart;
            // Trims and upper-cases, so " bu1 + a" becomes "BU1 + A".
            rxtProdTypeCode.Text = rxtProdTypeCode.Text.Trim().ToUpper();
            // A leading newline is already gone after Trim, so only inner newlines are left for
            // this loop to remove.
            while (rxtProdTypeCode.Text.IndexOf('\n') > 0)
                rxtProdTypeCode.Text = rxtProdTypeCode.Text.Remove(rxtProdTypeCode.Text.IndexOf('\n'), 1);

            // Check selections valid setting prod code to the list, option code verify
            l_PreselectedOptions = PreselectOptions(rxtProdTypeCode.Text);

            // Set BU data from the product type code to the combo box
            if (t_BasicUnitCode != "")
                cmbBasicUnit.Text = t_BasicUnitCode;

            // Set option selections from the product type code to the option grid view
            Color bgColor = SystemColors.Window;

            // On the online path the option cells get the disabled Control colour.
            if (onlinePathSelected)
                bgColor = SystemColors.Control;

            if (dgvOptCodes != null)
            {
                // Writes the i-th option into row i. When there are more options than rows, the
                // indexer throws for the extra ones and the catch skips them.
                foreach (string s in l_PreselectedOptions)
                {
                    try
                    {
                        dgvOptCodes.Rows[r].Cells[1].Value = s;
                        dgvOptCodes.Rows[r].Cells[0].Style.BackColor = bgColor;
                        dgvOptCodes.Rows[r].Cells[1].Style.BackColor = bgColor;
                        dgvOptCodes.Rows[r].Cells[0].Style.ApplyStyle(dgvOptCodes.Rows[r].Cells[0].Style);
                        dgvOptCodes.Rows[r].Cells[1].Style.ApplyStyle(dgvOptCodes.Rows[r].Cells[1].Style);
                    }
                    catch
                    {;}
                    r++;
                }

                foreach (string s in l_NewVerifiedOptionCodes)
                {
                    for (int t = 0; t <= r; t++)
                    {
                        try
                        {
                            if (dgvOptCodes.Rows[t].Cells[1].Value.ToString() == s)
                            {
                                if (s != "")
                                {
                                    dgvOptCodes.Rows[t].Cells[0].Style.BackColor = Color.Yellow;
                                    dgvOptCodes.Rows[t].Cells[1].Style.BackColor = Color.Yellow;
                                    dgvOptCodes.Rows[t].Cells[0].Style.ApplyStyle(dgvOptCodes.Rows[t].Cells[0].Style);
                                    dgvOptCodes.Rows[t].Cells[1].Style.ApplyStyle(dgvOptCodes.Rows[t].Cells[1].Style);
                                }
                            }
                        }
                        catch
                        {;}
                    }
                }
            }

            // Tag is set around each Find so rxtProdTypeCode_SelectionChanged returns at once.
            // Searching for the whole text selects all of it, so the colours below apply to the
            // entire code.
            rxtProdTypeCode.Tag = true;
            rxtProdTypeCode.Find(rxtProdTypeCode.Text);
            rxtProdTypeCode.Tag = null;

            // Online text is shown grey on the Control colour; offline text uses the normal window
            // colours.
            if (!onlinePathSelected)
            {
                rxtProdTypeCode.SelectionColor = SystemColors.WindowText;
                rxtProdTypeCode.SelectionBackColor = SystemColors.Window;
            }
            else
            {
                rxtProdTypeCode.SelectionColor = SystemColors.GrayText;
                rxtProdTypeCode.SelectionBackColor = SystemColors.Control;
            }

            if (t_BasicUnitCode != "" && !onlinePathSelected)
            {
                rxtProdTypeCode.Tag = true;
                rxtProdTypeCode.Find(t_BasicUnitCode, RichTextBoxFinds.MatchCase);
                rxtProdTypeCode.Tag = null;
                rxtProdTypeCode.SelectionColor = Color.Blue;
            }


            foreach (string s in l_NewVerifiedOptionCodes)
            {
                if (s.Trim() != "")
                {
                    rxtProdTypeCode.Tag = true;
                    rxtProdTypeCode.Find(s.Trim().ToUpper(), RichTextBoxFinds.MatchCase);
                    rxtProdTypeCode.Tag = null;
                    rxtProdTypeCode.SelectionColor = SystemColors.WindowText;
                    rxtProdTypeCode.SelectionFont = new Font(rxtProdTypeCode.SelectionFont.Name, rxtProdTypeCode.SelectionFont.SizeInPoints, FontStyle.Regular);
                    rxtProdTypeCode.SelectionBackColor = Color.Yellow;
                }
            }

            // Tag also covers the restore of the caret to where it stood before the text was
            // normalised.
            rxtProdTypeCode.Tag = true;
            rxtProdTypeCode.SelectionLength = 0;
            rxtProdTypeCode.SelectionStart = selStart;
            rxtProdTypeCode.Tag = null;
        }
        #endregion
        #region Options DataGridView

        /// <summary>
        /// With no current cell, the grid has no cell being edited.
        /// </summary>
        private void dgvOptCodes_NoCurrentCell()
        {
            if (dgvOptCodes != null)
            {
                dgvOptCodes.CurrentCell = null;
            }
        }

        private void dgvOptCodes_Fill(string t_productType)
        {
            foreach (ProductTypeCodeData ptd in l_ProductTypeCodes)
            {
                if (t_productType == ptd.ProductType)
                {
                    foreach (OptionCodeGroup ocg in ptd.OptionCodeGroups)
                    {
                        DataGridViewRow row = new DataGridViewRow();

                        DataGridViewTextBoxCell tc = new DataGridViewTextBoxCell();
                        tc.Value = ocg.OptionCodeType;

                        row.Cells.Add(tc);

                        DataGridViewComboBoxCell cb = new DataGridViewComboBoxCell();
                        
                        foreach (OptionCode oc in ocg.OptionCodes)
                        {
                            if (oc.OptionCodeName == "@@NONE")
                            {
                                cb.Items.Add("");
                                break;
                            }
                        }

                        foreach (OptionCode oc in ocg.OptionCodes)
                        {
                            // The length check keeps Substring(0, 2) from throwing on
                            // one-character names.
                            if (oc.OptionCodeName.Length < 2 || oc.OptionCodeName.Substring(0, 2) != "@@")
                            {
                                cb.Items.Add(oc.OptionCodeName);
                            }
                        }

                        cb.DisplayStyleForCurrentCellOnly = true;
                        row.Cells.Add(cb);

                        dgvOptCodes.Rows.Add(row);
                    }
                    // Only the first product type with this name is used.
                    break;
                }
            }

            // Uses the first row's height, or the template's height when no rows were added.
            int row_height = dgvOptCodes.RowTemplate.Height;

            if (dgvOptCodes.Rows.Count > 0)
            {
                row_height = dgvOptCodes.Rows[0].Height;
            }

            // Rounds the visible height up to whole rows, capped at 10. For a height of 100 and
            // rows of 22: ceil(4.55) = 5 rows, so the new height is 5*22+3 = 113.
            int num_of_rows = (int)Math.Min(10.0, Math.Ceiling((double)dgvOptCodes.Size.Height / row_height));
            dgvOptCodes.Size = new Size(dgvOptCodes.Size.Width, row_height * num_of_rows + 3);
        }

        private void dgvOptCodes_Clear()
        {
            dgvOptCodes.Rows.Clear();
        }

        /// <summary>
        /// A click in the option column starts editing at once, so the combo opens without a second
        /// click.
        /// </summary>
        private void dgvOptCodes_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dgvOptCodes != null)
            {
                if (e.ColumnIndex == 1)
                {
                    dgvOptCodes.BeginEdit(true);
                }
            }
        }

        /// <summary>
        /// Reads the first selected row, or row 0 when none is selected. The function label is
        /// cleared when that row's option is null.
        /// </summary>
        private void dgvOptCodes_SelectionChanged(object sender, EventArgs evArgs)
        {
            if (dgvOptCodes != null)
            {
                int t_Row_Index = 0;
                List<string> l_VerifiedNotNullOptions = new List<string>();

                try
                {
                    if (((DataGridView)sender).SelectedRows.Count > 0)
                        t_Row_Index = ((DataGridView)sender).SelectedRows[0].Index;
                }
                catch
                {

                }
                if (t_Row_Index >= 0 && dgvOptCodes.Rows.Count > 0 && dgvOptCodes[1, t_Row_Index].Value != null)
                {
                    string l_CurrentOption = dgvOptCodes[1, t_Row_Index].Value.ToString();

                    if (l_CurrentOption != "" && l_VerifiedNotNullOptions.Contains(l_CurrentOption))
                    {
                        lbl_ocFuncs.Text = resourceManager.GetString("invalidOption");
                    }
                }
                else
                {
                    ClearOptionFunctions();
                }

                // Only a focused grid means the user changed the selection, so the text is rebuilt
                // only then.
                if (((DataGridView)sender).Focused)
                {
                    // Do not update text if selection changed from the code
                    rxtProdTypeCode.Text = Form_ProductTypeCode();
                }
            }
        }

        /// <summary>
        /// The grid can hand out the same editing combo again, so the handler is removed before it
        /// is added. This keeps it from running twice. DropDownList prevents free text.
        /// </summary>
        private void dgvOptCodes_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            ComboBox cb = e.Control as ComboBox;

            if (cb != null)
            {
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.SelectedIndexChanged -= new EventHandler(comboBox_SelectedIndexChanged);
                cb.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Writes the chosen item into the current cell straight away, without waiting for the edit
        /// to be committed, so Form_ProductTypeCode already sees it. A copy of the code's data goes
        /// into the cell's Tag.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs evArgs)
        {
            if (dgvOptCodes != null)
            {
                string optCode = ((ComboBox)sender).SelectedItem.ToString();
                ((DataGridViewComboBoxEditingControl)sender).EditingControlDataGridView.CurrentCell.Value = optCode;

                rxtProdTypeCode.Text = Form_ProductTypeCode();

                ((DataGridViewComboBoxEditingControl)sender).EditingControlDataGridView.CurrentCell.Tag = GetOptionCodeData(optCode);

                List<string> t_CurrentOptions = new List<string>();
                List<string> l_VerifiedNotNullOptions = new List<string>();

                if (optCode != "" && l_VerifiedNotNullOptions.Contains(optCode))
                {
                    lbl_ocFuncs.Text = resourceManager.GetString("invalidOption");
                }
            }
        }

        /// <summary>
        /// Searches only the product type of the unit in the combo and returns a new OptionCode
        /// built from the first code with this name, or null.
        /// </summary>
        private OptionCode GetOptionCodeData(string t_OptionCode)
        {
            string t_ProductType = GetProductType(cmbBasicUnit.Text);

            foreach (ProductTypeCodeData t in l_ProductTypeCodes)
            {
                if (t_ProductType == t.ProductType)
                {
                    foreach (OptionCodeGroup ocg in t.OptionCodeGroups)
                    {
                        foreach (OptionCode oc in ocg.OptionCodes)
                        {
                            if (oc.OptionCodeName == t_OptionCode)
                            {
                                return new OptionCode(oc.OptionCodeName, oc.Name, oc.FamilyId, oc.OptionSpec, oc.Revision, oc.Description, oc.Functions);
                            }
                        }
                    }
                }

            }

            return null;
        }

        private void ClearOptionFunctions()
        {
            lbl_ocFuncs.Text = "";
        }

        /// <summary>
        /// Entering the generate button clears the grid's current cell.
        /// </summary>
        private void btn_Generate_Enter(object sender, EventArgs e)
        {
            dgvOptCodes_NoCurrentCell();
        }

        #endregion
    }
}
