/*
 * Event handlers for the order-code fields of the wizard's composition page keep each text box and
 * its matching combo box in step, check typed codes and set whether Next is enabled. Typing in a
 * text box upper-cases the input, refreshes the identity strings through
 * OrderNumber.SetIdentityStrings and looks the code up in a key table. A match selects that code
 * in the combo box; a miss makes applyValidations colour both controls yellow and show an
 * "invalid" placeholder item. A combo selection runs the field and rule checks, fills the
 * description label and copies the code back into the text box. CheckControlValidity stores its
 * answer in the shared isInValid field, which the combo handlers later read to set the Next
 * button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;

using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data;

using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    /// <summary>
    /// Class implements IPCMConfigurationWizard interface which helps Composition wizard to intialize and configure;
    /// </summary>
    public partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard
    {
        #region Callbacks
        #region Station Address TextBox
        /// <summary>
        /// Runs on every edit of the standard code and decides both the field's colour and whether
        /// Next is enabled.
        /// </summary>
        private void txtStandard_TextChanged(object sender, EventArgs e)
        {
            bool standardFound = false;
            // The box goes back to white first, so a yellow mark from an earlier invalid entry
            // clears once the text matches.
            txtStandard.BackColor = Color.White;

            // Assigning Text raises TextChanged again, so the handler re-enters with the
            // upper-cased text before this call carries on; for example "b" becomes "B" and is
            // looked up as "B".
            if (string.Compare(txtStandard.Text, txtStandard.Text.ToUpper())!= 0)
            {
                txtStandard.Text = txtStandard.Text.ToUpper();
            }
            /* OrderNumber.SetIdentityStrings() function calls the Rules functions that check validity of each field */
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
            // The typed code must equal a key of aStandard, ignoring case; only the keys are
            // searched, not their descriptions.
            foreach (Object ArrayElement in aStandard.Keys)
            {
                if (string.Compare(ArrayElement.ToString(), txtStandard.Text,
                    StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    standardFound = true;
                    break;
                }
            }
            if (standardFound == false)
            {
                // An unknown code is marked only on the offline path, or when version or standard
                // is editable; on the online path with neither flag set, the box stays white and
                // the combo keeps its selection.
                if (onlinePathSelected == false || _isVersionEditable || _isStandardEditable)
                {
                    applyValidations(txtStandard, cmbStandard);
                }
            }
            else
            {
                // Choosing the matching item raises the combo's SelectedIndexChanged only when the
                // selection actually changes.
                cmbStandard.SelectedItem = txtStandard.Text;
                cmbStandard.BackColor = Color.White;
            }
            // A true result means some combo box in the group is still yellow, so Next is turned
            // off even when this field is valid.
            if (CheckControlValidity())
            {
                parentWizard.EnableNextButton = Status.No;
            }
            else
            {
                parentWizard.EnableNextButton = Status.Yes;
            }
        }
        /// <summary>
        /// Scans only the controls whose runtime type name contains "ComboBox", so yellow text
        /// boxes do not count; the first yellow combo sets isInValid to true and stops the scan. If
        /// the group holds no combo boxes, isInValid keeps whatever value it had before.
        /// </summary>
        private bool CheckControlValidity()
        {
            foreach (Control c in grpIEDComposition.Controls)
            {
                if (c.GetType().ToString().Contains("ComboBox"))
                {
                    if (c.BackColor == Color.Yellow)
                    {
                        // The result is also stored in the isInValid field, which the combo
                        // handlers read later without scanning again.
                        isInValid = true;
                        break;
                    }
                    else
                    {
                        // Each non-yellow combo resets the flag, so when none is yellow the last
                        // one checked leaves it false.
                        isInValid = false;
                    }

                }
            }
            return isInValid;
        }
        /// <summary>
        /// Marks a text box and its combo box as invalid and blocks Next; the empty catch discards
        /// any exception, so a failure part way leaves only the earlier steps applied.
        /// </summary>
        private void applyValidations(WTextBox txtbox, ComboBox cmbbox)
        {
            try
            {
                txtbox.BackColor = Color.Yellow;
                // Disable NEXT button
                base.WizardControl.NextButton.Enabled = false;
                 // Both the wizard control's own Next button and the parent wizard's flag are
                 // switched off.
                 parentWizard.EnableNextButton=Status.No;
                // The placeholder is added at the top only if it is missing, so repeated bad input
                // never lists it twice.
                if (!cmbbox.Items.Contains("invalid"))
                    cmbbox.Items.Insert(0, "invalid");
                // The combo shows the placeholder text, and the combo handlers treat that value as
                // "no valid selection" and clear their labels.
                cmbbox.Text = "invalid";
                cmbbox.BackColor = Color.Yellow;
            }
            catch { } 
        }
        /// <summary>
        /// Removes the placeholder once the user opens the list, so it cannot be picked;
        /// applyValidations adds it back on the next bad entry.
        /// </summary>
        private void cmbStandard_MouseClick(object sender, MouseEventArgs e)
        {
            if (cmbStandard.Items.Contains("invalid"))
                cmbStandard.Items.Remove("invalid");
        }
        /// <summary>
        /// Handles the mTxtStationAddress_Leave for Station Address text box in Advanced page.
        /// If the value entered in Station address is less than 1 or greater than 247, default value 1 will be displayed
        /// </summary>
        /// <param name="sender">object which generates event</param>
        /// <param name="e"><see cref="EventArgs"></see>for empty events data</param>
        private void mTxtStationAddress_Leave(object sender, EventArgs e)
        {
            // Spaces are removed before the check, so " 12 " is read and stored as "12".
            String str = mTxtStationAddress.Text.Replace(" ", "");
            if (String.IsNullOrEmpty(str))
            {
                // An empty field is reported and replaced by the default address 1.
                MessageBox.Show("Station Address cannot be empty.",DEFAULT_IED_NAME,MessageBoxButtons.OK,MessageBoxIcon.Error);
                mTxtStationAddress.Text = "1";
                return;
            }
            // The allowed range is 1 to 247 inclusive: "0" and "248" are reported and reset to 1,
            // while "247" is kept. Text that is not a whole number makes Convert.ToInt32 throw.
            if (Convert.ToInt32(str) < 1 || Convert.ToInt32(str) > 247)
            {
                MessageBox.Show("Station Address must be between 1 and 247.", DEFAULT_IED_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                mTxtStationAddress.Text = "1";
                return;
            }

            // Writing the cleaned text back also raises TextChanged, which sets
            // stnAdrCallFrmNxtClck; the resets to "1" above do the same.
            mTxtStationAddress.Text = str;
        }
        #endregion

        #region Offline Radio Option
        /// <summary>
        /// Handles the CheckedChanged event of the offline radio button.
        /// Resets the composition code and scan flags.
        /// </summary>
        /// <param name="sender">object which generates event</param>
        /// <param name="e"><see cref="EventArgs"></see>for empty events data</param>
        private void OfflineRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Leaving the online path forgets any earlier scan and generated code;
            // txtVersion_TextChanged reads both flags to decide whether to mark an unknown version
            // on the online path.
            isCompositionCodeGeneratedAtleastOnce = false;
            isScanSuccessfullAtleastOnce = false;
        }
        #endregion

        #region Version IED Combo Box
        /// <summary>
        /// The version selection drives several other fields: the protocol and serial-communication
        /// options, default analog and binary codes, the labels, the version text box and the
        /// SCLConfVersion property.
        /// </summary>
        private void cmbVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection exits at once, before any field is changed.
            if (cmbVersion.SelectedItem == null)
                return;
            string str = cmbVersion.SelectedItem.ToString();
            #region Onboard communications - not selectable
            /* Revision XF, XE, XG communication option is disabled */
            if (str.Equals("XE") || str.Equals("XF") || str.Equals("XG"))
            {
                // For versions XE, XF and XG, and unless the protocol combo shows the placeholder,
                // protocol A is forced and both protocol controls are greyed and disabled, with
                // serial communication set to B.
                if (cmbCommProtocol.SelectedItem.ToString() != "invalid")
                {
                    cmbCommProtocol.SelectedItem = "A";
                    cmbCommProtocol.BackColor = SystemColors.Control;

                    cmbCommProtocol.Enabled = false; //A
                    txtCommProtocol.BackColor = SystemColors.Control;
                    txtCommProtocol.Enabled = false;

                    cmbSerialComm.SelectedItem = "B";
                    txtSerialComm.Text = "B";
                }
            }
            else
            {
                /* A-plug-in and communication option is not selected by the user and mockup at Rev A or other than this */
                if (cmbCommProtocol.SelectedItem.ToString() != "invalid" && onlinePathSelected == false
                    && _isStandardEditable == false && _isVersionEditable == false )
                {
                    // This branch runs only offline and when neither version nor standard is
                    // editable; it re-enables the protocol combo, which the XE/XF/XG branch may
                    // have disabled.
                    cmbCommProtocol.Enabled = true;
                    if (!str.Equals("invalid"))
                    {
                        if (!str.Equals("NI") && !str.Equals("BI"))
                        {
                            // Any other real version gets protocol B with the protocol text box
                            // re-enabled and serial communication C.
                            cmbCommProtocol.SelectedItem = "B";
                            cmbCommProtocol.BackColor = Color.White;

                            txtCommProtocol.Enabled = true;
                            txtCommProtocol.BackColor = Color.White;

                            cmbSerialComm.SelectedItem = "C";
                            txtSerialComm.Text = "C";
                        }
                        else
                        {
                            // NI and BI get protocol E and serial communication B; the protocol
                            // text box is not re-enabled here, so after switching from XE to NI it
                            // stays disabled.
                            cmbCommProtocol.SelectedItem = "E";
                            cmbSerialComm.SelectedItem = "B";
                            txtSerialComm.Text = "B";
                        }
                    }
                }
            }
            #endregion
            //change in serialcomm
            if (communicationOptions.ContainsKey(str))
            {
                // The serial communication label text comes from communicationOptions, keyed by
                // the version code; versions without an entry leave the label unchanged.
                lblSerialCommVal.Text = communicationOptions[str];
            }

            // The rule check runs only when CheckFieldValidity accepts the version text.
            if (CheckFieldValidity(OrderNumber.FieldType.Version, cmbVersion.Text))
                CheckRuleValidity(OrderNumber.FieldType.Version, ref this.cmbVersion, ref this.txtVersion);
            /* Call the OrderNumber.SetIdentityStrings() function */
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
            //change in analog communication
            if (AnalogInputs_Hashtable.ContainsKey(cmbVersion.SelectedItem.ToString()))
            {
                // The version also picks a default analog code; setting the combo's selection can
                // raise the analog combo handler, which runs its own checks.
                cmbAnalogInputOutput.SelectedItem = AnalogInputs_Hashtable[cmbVersion.SelectedItem.ToString()].ToString();
                txtAnalogInputOutput.Text = AnalogInputs_Hashtable[cmbVersion.SelectedItem.ToString()].ToString();
            }
            //change in binary communication
            if (BinaryInputsOutputs_Hashtable.ContainsKey(cmbVersion.SelectedItem.ToString()))
            {
                // In the same way, a version with an entry in BinaryInputsOutputs_Hashtable sets
                // the binary code in both controls.
                cmbBinaryInputOutput.SelectedItem = BinaryInputsOutputs_Hashtable[cmbVersion.SelectedItem.ToString()].ToString();
                txtBinaryInputOutput.Text = BinaryInputsOutputs_Hashtable[cmbVersion.SelectedItem.ToString()].ToString();
            }
            if (string.Compare(cmbVersion.SelectedItem.ToString(), "invalid",
                StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The placeholder has no description, so the label is cleared instead of being
                // looked up.
                lblVersionVal.Text = string.Empty;
            }
            else
            {
                lblVersionVal.Text = aVersion[cmbVersion.SelectedItem.ToString()].ToString();
            }
            if (string.Compare(txtVersion.Text, cmbVersion.SelectedItem.ToString(),
                StringComparison.InvariantCultureIgnoreCase) != 0
                && string.Compare(cmbVersion.SelectedItem.ToString(), "invalid",
                StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // The code is copied only when the text differs and is not the placeholder.
                // txtVersion_TextChanged then selects that same item again, which does not change
                // the index, so the round trip ends here.
                txtVersion.Text = cmbVersion.SelectedItem.ToString();
                // isInValid holds the result of the most recent CheckControlValidity call, which
                // may come from the text-box handler the line above just set off.
                if (this.isInValid)
                {
                    parentWizard.EnableNextButton=Status.No ;
                }
                else
                {
                    parentWizard.EnableNextButton=Status.Yes ;
                }
            }
            // Set new SCL version.
            if (!nso.Dso.HasProperty("SCLConfVersion"))
            {
                // The property is created on first use and then set; both branches store the
                // selected item, which is "invalid" when the placeholder is selected.
                nso.Dso.CreatePropertySpec(new PropertySpec("SCLConfVersion", typeof(String)));
                nso.Dso.SetPropertyValue("SCLConfVersion", cmbVersion.SelectedItem.ToString());
            }
            else
            {
                nso.Dso.SetPropertyValue("SCLConfVersion", cmbVersion.SelectedItem.ToString());
            }
        }
        /// <summary>
        /// Checks a typed version against the keys of aVersion; the whole body is wrapped in an
        /// empty catch, so an exception silently stops the remaining steps.
        /// </summary>
        private void txtVersion_TextChanged(object sender, EventArgs e)
        {
            bool VersionFound = false;
           txtVersion.BackColor = Color.White;
           try
           {
               if (string.Compare(txtVersion.Text, txtVersion.Text.ToUpper()) != 0)
               {
                   // Upper-casing raises TextChanged again, so the lookup below also runs with the
                   // upper-cased text.
                   txtVersion.Text = txtVersion.Text.ToUpper();
               }
               ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr,
                   asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
               foreach (Object ArrayElement in aVersion.Keys)
               {
                   if (string.Compare(ArrayElement.ToString(), txtVersion.Text,
                       StringComparison.InvariantCultureIgnoreCase) == 0)
                   {
                       VersionFound = true;
                       break;
                   }
               }
               if (VersionFound == false)
               {
                   // On the online path an unknown version is marked only after at least one
                   // successful scan, so typing before a scan marks nothing.
                   if (onlinePathSelected
                       && isScanSuccessfullAtleastOnce == true)
                   {
                       applyValidations(txtVersion, cmbVersion);
                       if (isCompositionCodeGeneratedAtleastOnce == false
                           && _isVersionEditable == false)
                       {
                           // Until a composition code has been generated, and while the version is
                           // not editable, the yellow is replaced by grey; the placeholder and the
                           // disabled Next from applyValidations stay.
                           txtVersion.BackColor = System.Drawing.SystemColors.Control;
                           cmbVersion.BackColor = System.Drawing.SystemColors.Control;
                       }
                   }
                   else if (!onlinePathSelected)
                   {
                       // Offline, an unknown version is always marked invalid.
                       applyValidations(txtVersion, cmbVersion);
                   }
               }
               else
               {
                   // A known version is selected in the combo, which runs
                   // cmbVersion_SelectedIndexChanged and its side effects when the selection
                   // changes.
                   cmbVersion.SelectedItem = txtVersion.Text;
                   cmbVersion.BackColor = Color.White;
               }
               if (CheckControlValidity())
               {
                   parentWizard.EnableNextButton=Status.No ;
               }
               else
               {
                   parentWizard.EnableNextButton=Status.Yes ;
               }
           }
           catch { }
        }
        private void cmbVersion_MouseClick(object sender, MouseEventArgs e)
        {
            if(cmbVersion.Items.Contains("invalid"))
                cmbVersion.Items.Remove("invalid");
        }
        #endregion
        #region Hardware Device Configuration Section
        #region Binary Input/Output Combo Box
        /// <summary>
        /// Handles a new binary input/output code with the same steps as the version combo but
        /// without side effects on other fields.
        /// </summary>
        private void cmbBinaryInputOutput_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CheckFieldValidity(OrderNumber.FieldType.BinaryInputsOutputs, cmbBinaryInputOutput.Text))
                CheckRuleValidity(OrderNumber.FieldType.BinaryInputsOutputs, ref this.cmbBinaryInputOutput, ref this.txtBinaryInputOutput);
            /* Call the OrderNumber.SetIdentityStrings() function */
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);

            if (string.Compare(cmbBinaryInputOutput.SelectedItem.ToString(), "invalid",
                StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                lblBinaryInputOutputVal.Text = string.Empty;
            }
            else
            {
                // The description is looked up with the selected code; the placeholder case above
                // is handled first because it has no entry.
                lblBinaryInputOutputVal.Text = aBinaryInputsOutputs[cmbBinaryInputOutput.SelectedItem.ToString()].ToString();
            }
            if (string.Compare(txtBinaryInputOutput.Text, cmbBinaryInputOutput.SelectedItem.ToString(), 
                StringComparison.InvariantCultureIgnoreCase) != 0
                && string.Compare(cmbBinaryInputOutput.SelectedItem.ToString(), "invalid", 
                StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // The text box is updated only when it differs, so the text-box handler's
                // write-back of the same item does not cause a loop.
                txtBinaryInputOutput.Text = cmbBinaryInputOutput.SelectedItem.ToString();
                if (this.isInValid)
                {
                    parentWizard.EnableNextButton = Status.No;

                }
                else
                {
                    parentWizard.EnableNextButton=Status.Yes ;
                }
            }
        }

        #endregion
        #region Serial/USB Communication Combo Box
        /// <summary>
        /// Any edit sets stnAdrCallFrmNxtClck, including the text the Leave handler writes; nothing
        /// here clears it again.
        /// </summary>
        private void mTxtStationAddress_TextChanged(object sender, EventArgs e)
        {
            stnAdrCallFrmNxtClck = true;
        }
        #endregion
        #region Analog Input/Output Combo Box
        /// <summary>
        /// Handles a new analog input/output code in the same way as the binary combo, using
        /// aAnalogInputsOutputs for the label.
        /// </summary>
        private void cmbAnalogInputOutput_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CheckFieldValidity(OrderNumber.FieldType.AnalogInputsOutputs, cmbAnalogInputOutput.Text))
                CheckRuleValidity(OrderNumber.FieldType.AnalogInputsOutputs, ref this.cmbAnalogInputOutput, ref this.txtAnalogInputOutput);
            /* Call the OrderNumber.SetIdentityStrings()  function */
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
            if (string.Compare(cmbAnalogInputOutput.SelectedItem.ToString(), "invalid", 
                StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                lblAnalogInputOutputVal.Text = string.Empty;
            }
            else
            {
                lblAnalogInputOutputVal.Text = aAnalogInputsOutputs[cmbAnalogInputOutput.SelectedItem.ToString()].ToString();
            }
            
            if (string.Compare(txtAnalogInputOutput.Text, cmbAnalogInputOutput.SelectedItem.ToString(), 
                StringComparison.InvariantCultureIgnoreCase) != 0
                && string.Compare(cmbAnalogInputOutput.SelectedItem.ToString(), "invalid", 
                StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // Next follows isInValid as left by the last validity scan; when the text box
                // already matches, the Next state is left untouched.
                txtAnalogInputOutput.Text = cmbAnalogInputOutput.SelectedItem.ToString();
                if (this.isInValid)
                {
                    parentWizard.EnableNextButton=Status.No ;
                }
                else
                {
                    parentWizard.EnableNextButton=Status.Yes ;
                }
            }
        }
        /// <summary>
        /// Checks a typed analog code against the keys of aAnalogInputsOutputs. Unlike the standard
        /// field, an unknown code is marked only offline, whatever the editable flags say.
        /// </summary>
        private void txtAnalogInputOutput_TextChanged(object sender, EventArgs e)
        {
            bool CommunicationFound = false;
            txtAnalogInputOutput.BackColor = Color.White;
            if (string.Compare(txtAnalogInputOutput.Text, txtAnalogInputOutput.Text.ToUpper()) != 0)
                txtAnalogInputOutput.Text = txtAnalogInputOutput.Text.ToUpper();
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
            foreach (Object ArrayElement in aAnalogInputsOutputs.Keys)
            {
                if (string.Compare(ArrayElement.ToString(), txtAnalogInputOutput.Text,
                    StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    CommunicationFound = true;
                    break;
                }
            }

            if (CommunicationFound == false)
            {
                if (onlinePathSelected == false)
                {
                    applyValidations(txtAnalogInputOutput, cmbAnalogInputOutput);
                }
            }
            else
            {
                // A match selects the code in the combo, whose handler fills the description
                // label.
                cmbAnalogInputOutput.SelectedItem = txtAnalogInputOutput.Text;
                cmbAnalogInputOutput.BackColor = Color.White;
            }
            if (CheckControlValidity())
            {
                parentWizard.EnableNextButton=Status.No ;
            }
            else
            {
                parentWizard.EnableNextButton=Status.Yes ;
            }
        }
        /// <summary>
        /// Checks a typed binary code against the keys of aBinaryInputsOutputs; as with the analog
        /// field, only the offline path marks unknown codes.
        /// </summary>
        private void txtBinaryInputOutput_TextChanged(object sender, EventArgs e)
        {
            bool InputOutputsFound = false;
            txtBinaryInputOutput.BackColor = Color.White;
            if (string.Compare(txtBinaryInputOutput.Text, txtBinaryInputOutput.Text.ToUpper()) != 0)
                txtBinaryInputOutput.Text = txtBinaryInputOutput.Text.ToUpper();
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
            foreach (Object ArrayElement in aBinaryInputsOutputs.Keys)
            {
                if (string.Compare(ArrayElement.ToString(), txtBinaryInputOutput.Text,
                    StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    InputOutputsFound = true;
                    break;
                }
            }

            if (InputOutputsFound == false)
            {
                if (onlinePathSelected == false)
                {
                    applyValidations(txtBinaryInputOutput, cmbBinaryInputOutput);
                }
            }
            else
            {
                // A match selects the code and clears the combo's yellow; the Next state below
                // still depends on every other combo in the group.
                cmbBinaryInputOutput.SelectedItem = txtBinaryInputOutput.Text;
                cmbBinaryInputOutput.BackColor = Color.White;
            }
            if (CheckControlValidity())
            {
                parentWizard.EnableNextButton=Status.No ;
            }
            else
            {
                parentWizard.EnableNextButton=Status.Yes ;
            }
        }
        /// <summary>
        /// Removes the analog placeholder when the list is opened, so the user can choose only real
        /// codes.
        /// </summary>
        private void cmbAnalogInputOutput_MouseClick(object sender, MouseEventArgs e)
        {
            if (cmbAnalogInputOutput.Items.Contains("invalid"))
                cmbAnalogInputOutput.Items.Remove("invalid");
        }

        /// <summary>
        /// Removes the binary placeholder when the list is opened, so the user can choose only real
        /// codes.
        /// </summary>
        private void cmbBinaryInputOutput_MouseClick(object sender, MouseEventArgs e)
        {
            if (cmbBinaryInputOutput.Items.Contains("invalid"))
                cmbBinaryInputOutput.Items.Remove("invalid");
        }
        #endregion
        #endregion

        #region Communication Protocol Card Configuration Section
        /// <summary>
        /// Handles a new protocol code; the label comes from aCommProtocol, indexed by the selected
        /// code.
        /// </summary>
        private void cmbCommProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CheckFieldValidity(OrderNumber.FieldType.CommProtocol, cmbCommProtocol.Text))
                CheckRuleValidity(OrderNumber.FieldType.CommProtocol, ref this.cmbCommProtocol, ref this.txtCommProtocol);
            /* Call the OrderNumber.SetIdentityStrings()  function */
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
            if (string.Compare(cmbCommProtocol.SelectedItem.ToString(), "invalid", 
                StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                lblCommProtocolVal.Text = string.Empty;
            }
            else
            {
                lblCommProtocolVal.Text = aCommProtocol[cmbCommProtocol.SelectedItem.ToString()];
            }
            if (string.Compare(txtCommProtocol.Text, cmbCommProtocol.SelectedItem.ToString(), 
                StringComparison.InvariantCultureIgnoreCase) != 0 
                && string.Compare(cmbCommProtocol.SelectedItem.ToString(), "invalid",
                StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // As with the other combos, the code is copied only when it differs and is not the
                // placeholder.
                txtCommProtocol.Text = cmbCommProtocol.SelectedItem.ToString();
                if (this.isInValid)
                {
                    parentWizard.EnableNextButton=Status.No ;
                }
                else
                {
                    parentWizard.EnableNextButton=Status.Yes ;
                }
            }
        }
        /// <summary>
        /// Typed protocol codes are checked only while the version is NH, BH, NI or BI; for any
        /// other version, or none, the text is not upper-cased or validated and Next is not
        /// updated.
        /// </summary>
        private void txtCommProtocol_TextChanged(object sender, EventArgs e)
        {
            if (cmbVersion.SelectedItem == null)
                return;
            if ( cmbVersion.SelectedItem.ToString().Equals("NH") || cmbVersion.SelectedItem.ToString().Equals("BH")
                 || cmbVersion.SelectedItem.ToString().Equals("NI") || cmbVersion.SelectedItem.ToString().Equals("BI")
                )
            {
                bool CommunicationProtocolFound = false;
                txtCommProtocol.BackColor = Color.White;
                if (string.Compare(txtCommProtocol.Text, txtCommProtocol.Text.ToUpper()) != 0)
                    txtCommProtocol.Text = txtCommProtocol.Text.ToUpper();
                ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr, asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
                // The accepted codes are the entries of asCommProtocol_arr, the array just passed
                // to SetIdentityStrings, not the keys of aCommProtocol that the combo handler uses
                // for labels.
                foreach (Object ArrayElement in this.asCommProtocol_arr)
                {
                    if (string.Compare(ArrayElement.ToString(), txtCommProtocol.Text,
                        StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        CommunicationProtocolFound = true;
                        break;
                    }
                }
                if (CommunicationProtocolFound == false)
                {
                    if (onlinePathSelected == false)
                    {
                        // Only the offline path marks an unknown protocol code.
                        applyValidations(txtCommProtocol, cmbCommProtocol);
                    }
                }
                else
                {
                    cmbCommProtocol.SelectedItem = txtCommProtocol.Text;
                    cmbCommProtocol.BackColor = Color.White;
                }
                if (CheckControlValidity())
                {
                    parentWizard.EnableNextButton=Status.No ;
                }
                else
                {
                    parentWizard.EnableNextButton=Status.Yes ;
                }
            }
        }
        private void cmbCommProtocol_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.cmbCommProtocol.Items.Contains("invalid"))
                this.cmbCommProtocol.Items.Remove("invalid");
        }
        #endregion

        #region IED Configuration Section
        /// <summary>
        /// Handles the SelectedIndexChanged event of CmbIED control.
        /// Displays Feeder Protection Relay if REF601 or REJ601 is selected, otherwise Motor Protection Relay.
        /// </summary>
        /// <param name="sender">object which generates event</param>
        /// <param name="e"><see cref="EventArgs"></see>for empty events data</param>
        private void cmbIED_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection leaves the previous label text in place.
            if (cmbIED.SelectedItem != null)
            {
                // DEFAULT_IED_NAME and "REJ601" show the feeder description; any other IED falls
                // through to the motor description.
                if (cmbIED.SelectedItem.ToString().Equals(DEFAULT_IED_NAME) ||
                    cmbIED.SelectedItem.ToString().Equals("REJ601"))
                {
                    lblIEDVal.Text = "Feeder Protection Relay";
                    return;
                }
                lblIEDVal.Text = "Motor Protection Relay";
            }
        }
        #endregion
        #endregion
    }
}
