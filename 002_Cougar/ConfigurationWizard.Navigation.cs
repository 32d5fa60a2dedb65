/*
 * Drives page-to-page navigation in a multi-step device configuration wizard, mapping each
 * physical wizard page to a logical step number through per-mode offset tables and moving the
 * selection by hand. The Next handler writes serial settings (port, baud rate, parity, station
 * address) into the navigator object's data-structure properties, checks the station address for
 * duplicates, reads and validates the composition (order) code from the device when online, and
 * triggers configuration generation on the order code page. The Back handler unwinds through the
 * BackIndex stack that Next pushes onto, and Finish records completion flags. Page Enter handlers
 * resize the form, set help and titles, and toggle controls by online or offline mode. Standard
 * and version selections can then be narrowed by condition nodes loaded as XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using System.Text;
using System.ComponentModel;  // For any class that designed to be shown and used in Windows Forms Designer, ISupportInitialize etc.
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data.EnumTypes;
using Microsoft.Win32;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Utility.Exceptions;
using System.Resources;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    public partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard
    {
        /// <summary>
        /// Handles Next by working out the logical step about to be shown and running that step's
        /// side effects. When it moves the selection itself it sets e.Cancel so the control does
        /// not advance a second time. PCM600 and COM600 product IDs take different routes, and the
        /// online and offline paths use separate offset tables.
        /// </summary>
        private void wizardControl_NextClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Logical step number for the page being entered. It stays 0 on the offline path when
            // the product ID is neither PCM600 nor COM600, so no step-specific work runs and the
            // control's own Next proceeds.
            int pageIndex = 0;
            // Set to true by ValidateStationAddress when the user declines a duplicate station
            // address. It keeps the wizard on the current page and blocks the rescan.
            bool noSelected = false;

            Crownwood.DotNetMagic.Controls.WizardControl wizardCntrl = (Crownwood.DotNetMagic.Controls.WizardControl)sender;
            UnsetWizardControlHelp();

            if
                (onlinePathSelected)
            {
                // The logical step is the current index plus that index's online offset plus one.
                // For example, index 0 with offset 0 gives step 1, and index 1 with offset 1 gives
                // step 3.
                pageIndex = wizardControl.SelectedIndex + WizardPageOnlineOffsetValues[wizardControl.SelectedIndex] + 1;

                if (pageIndex == 1)
                {
                    // Step 1 marks a fresh scan or generate cycle, which CompositionCodePage_Enter
                    // uses to reinitialise the composition page. It also forgets any earlier
                    // successful scan, so the COM settings must be scanned again.
                    _isScanGenClick = true;
                    isScanSuccessfullAtleastOnce = false;
                    setCOMValuesToControls();
                }

                // Steps that fall inside the imported wizard pages range are left to the control's
                // default navigation. Only steps outside that range, or all steps when there are
                // no imported pages, are handled here.
                if (pageIndex <= 1 || importedWizardPages == null || pageIndex > importedWizardPages.GetLength(0))
                {
                    // Records the page being left so wizardControl_BackClick can pop it and return
                    // to exactly this index.
                    BackIndex.Push(wizardControl.SelectedIndex);
                    if (pageIndex < 3)
                    {
                        // Steps 1 and 2 advance by hand. The offset is read from the index before
                        // the increment, matching the lookup used to compute pageIndex.
                        wizardCntrl.SelectedIndex += WizardPageOnlineOffsetValues[wizardControl.SelectedIndex] + 1;
                    }

                    e.Cancel = true;
                    // After a successful scan, a rescan happens only if the user has changed a COM
                    // setting since. Each control's text is compared case-insensitively with the
                    // stored property, and the check needs all four properties to exist.
                    if (isScanSuccessfullAtleastOnce)
                    {
                        if (nso.Dso.HasProperty("Communication_Port") && nso.Dso.HasProperty("Baud_Rate") && nso.Dso.HasProperty("Parity_") && nso.Dso.HasProperty("Station_Address"))
                        {
                            if (!string.Equals(cmbCommPortCommProtocolPage.Text, nso.Dso.GetPropertyValue("Communication_Port").ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                !string.Equals(cmbBaudRate.Text, nso.Dso.GetPropertyValue("Baud_Rate").ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                !string.Equals(cmbParity.Text, nso.Dso.GetPropertyValue("Parity_").ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                !string.Equals(mTxtStationAddress.Text, nso.Dso.GetPropertyValue("Station_Address").ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (pageIndex == 2)
                                {
                                    // A changed setting on step 2 is written back to the object
                                    // first, so the duplicate check and the scan both use the new
                                    // values.
                                    setCOMParameters(nso);
                                    if (stnAdrCallFrmNxtClck == true)
                                    {
                                        ValidateStationAddress(nso, ref noSelected);
                                    }

                                    if (!noSelected)
                                    {
                                        // Before rescanning, Next is disabled and the composition
                                        // code UI is reset. scanOrderCodeFromIED re-enables Next
                                        // only if the new code is read and validated.
                                        parentWizard.EnableNextButton = Status.Disable;
                                        DisableCompositionCodeFields();
                                        ClearCompositionNumberTextFields();
                                        ClearCompositionCodeInfoLabels();
                                        PopulateCompositionCodeControls();

                                        scanOrderCodeFromIED();
                                        EnableCompositionStandardAndVersionFields();
                                    }
                                }
                            }
                            else if (pageIndex == 2 && !noSelected)
                            {
                                // Nothing changed since the successful scan, so the earlier result
                                // still holds and Next can be offered straight away.
                                parentWizard.EnableNextButton = Status.Active;
                            }
                        }
                    }
                    else if (pageIndex == 2)
                    {
                        // First scan attempt on step 2: store the COM settings, optionally check
                        // for a duplicate address, then read the code from the device. Next
                        // follows the scan outcome and stays disabled if the user declined a
                        // duplicate address.
                        setCOMParameters(nso);
                        if (stnAdrCallFrmNxtClck == true)
                        {
                            ValidateStationAddress(nso, ref noSelected);
                        }

                        if (!noSelected)
                        {
                            scanOrderCodeFromIED();
                            if (isScanSuccessfullAtleastOnce)
                            {
                                parentWizard.EnableNextButton = Status.Active;
                            }
                            else
                            {
                                parentWizard.EnableNextButton = Status.Disable;
                            }
                        }
                        else
                        {
                            parentWizard.EnableNextButton = Status.Disable;
                        }
                    }
                }

                // After a successful scan, going back from steps 2 and 3 is blocked. Until a scan
                // succeeds, Back remains available.
                if (isScanSuccessfullAtleastOnce)
                {
                    if (pageIndex == 2 || pageIndex == 3)
                    {
                        parentWizard.EnableBackButton = Status.Disable;
                    }
                }
                else
                {
                    parentWizard.EnableBackButton = Status.Active;
                }
            }
            else             //Offline
            {
                // Offline PCM600 uses the offline offset table. COM600 jumps straight to step 3,
                // and any other product ID leaves pageIndex at 0.
                if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    pageIndex = wizardControl.SelectedIndex + WizardPageOfflineOffsetValues[wizardControl.SelectedIndex] + 1;
                }
                else if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0) 
                {
                    pageIndex = 3;   // always the order code page will be displayed
                }

                if (pageIndex == 1)
                {
                    _isScanGenClick = true;
                    // Offline step 1 only refreshes the COM controls. It does not clear
                    // isScanSuccessfullAtleastOnce as the online path does.
                    setCOMValuesToControls();
                }

                if (pageIndex == 2)  //For Station address page 
                {
                    setCOMParameters(nso);

                    // Resets the standard combo to white unless it is flagged yellow, so a yellow
                    // highlight set elsewhere survives this step.
                    if (cmbStandard.BackColor != Color.Yellow)
                    {
                        cmbStandard.BackColor = Color.White;
                    }

                    if (stnAdrCallFrmNxtClck == true)
                    {
                        ValidateStationAddress(nso, ref noSelected);
                    }
                }

                // Unlike the online condition, step 2 is always handled here even if it falls
                // inside the imported pages range, because the station address must be processed.
                if (pageIndex <= 1 || pageIndex == 2 || importedWizardPages == null || pageIndex > importedWizardPages.GetLength(0))
                {
                    if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        BackIndex.Push(wizardControl.SelectedIndex);
                        if (pageIndex < 3)
                        {
                            // On step 2 with a declined duplicate address the selection does not
                            // move. e.Cancel is still set, so the user stays on the address page
                            // with the incremented address shown.
                            if ((pageIndex != 2) || (noSelected == false))
                            {
                                wizardCntrl.SelectedIndex += WizardPageOfflineOffsetValues[wizardCntrl.SelectedIndex] + 1;  
                            }
                        }
                        e.Cancel = true;
                    }

                    // On the order code page, Next waits until a composition code has been
                    // generated at least once. Back is always disabled here.
                    if (pageIndex == 3)  //For Order Code page
                    {
                        if (!isCompositionCodeGeneratedAtleastOnce)
                        {
                            parentWizard.EnableNextButton = Status.Disable;
                        }
                        else if (!noSelected)
                        {
                            parentWizard.EnableNextButton = Status.Active;
                        }
                        parentWizard.EnableBackButton = Status.Disable;
                    }
                }
            }
            // PCM600 keeps Back and Cancel available. COM600 ends the wizard after this click, so
            // Back and Cancel are disabled and only Finish is enabled.
            if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                parentWizard.ShowBackButton = Status.Active;
                parentWizard.EnableCancelButton = Status.Active;
            }
            else if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                parentWizard.EnableBackButton = Status.Disable;
                parentWizard.EnableCancelButton = Status.Disable;
                parentWizard.EnableFinishButton = Status.Active;
            }
            // Logical step 3 is the order code page. The configuration is generated or refreshed
            // here, and the summary text boxes are filled.
            if (pageIndex == 3)  //For Order Code page
            {
                // if composition code is not generated for the first time
                if (!isCompositionCodeGeneratedAtleastOnce)
                {
                    // Captures the time before generation starts, so the trace message reports how
                    // long GenerateConfiguration took.
                    DateTime endtime = DateTime.Now;

                    // Builds the code from the current field values and stores it in OrderNumber
                    // before generation, so GenerateConfiguration and the OrderCode property both
                    // see the same code.
                    string code = GetCompositionCodeFromFields();
                    OrderNumber.Set(code);

                    //Update IEDOrderCode
                    if (nso.Dso.HasProperty("OrderCode"))
                    {
                        nso.Dso.SetPropertyValue("OrderCode", OrderNumber.Get());
                    }

                    GenerateConfiguration();

                    new PCMToolMessage("Total time taken for Configuration: " + (DateTime.Now - endtime), Category.Trace, "", nso.Caption, this);
                }
                else if (!onlinePathSelected)
                {

                    // Offline, after a first generation, the configuration is regenerated only
                    // when the stored variant or SCL configuration version differs from the
                    // current standard label or version selection.
                    if (nso.Dso.HasProperty("IEDVariant") || nso.Dso.HasProperty("IEDVersion"))
                    {
                        if (!string.Equals(nso.Dso.GetPropertyValue("IEDVariant").ToString(), lblStandardVal.Text, StringComparison.InvariantCultureIgnoreCase)
                            || !string.Equals(nso.Dso.GetPropertyValue("SCLConfVersion").ToString(), cmbVersion.SelectedItem.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            GenerateConfiguration();
                        }
                    }
                }

                if (nso.Dso.HasProperty("OrderCode"))
                {
                    // Summary values are shown with a leading space. Each one is filled only if
                    // its property exists, so otherwise the text box keeps its earlier content.
                    txtbxOdrNumber.Text = " " + nso.Dso.GetPropertyValue("OrderCode").ToString();
                }
                if (nso.Dso.HasProperty("SCLConfVersion"))
                {
                    txtbxIEDVersn.Text = " " + nso.Dso.GetPropertyValue("SCLConfVersion").ToString();
                }
                if (nso.Dso.HasProperty("IEDType"))
                {
                    txtbxIEDType.Text = " " + nso.Dso.GetPropertyValue("IEDType").ToString();
                }
                // The station address property is named differently by product: Station_Address
                // for PCM600 and StationAddress for COM600.
                if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (nso.Dso.HasProperty("Station_Address"))
                    {
                        txtbxStnAddr.Text = " " + nso.Dso.GetPropertyValue("Station_Address").ToString();
                    }
                }
                if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (nso.Dso.HasProperty("StationAddress"))
                    {
                        txtbxStnAddr.Text = " " + nso.Dso.GetPropertyValue("StationAddress").ToString();
                    }
                }

                if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // PCM600 moves past the order code page using the offline offset table. This
                    // happens on the online path as well.
                    wizardCntrl.SelectedIndex += WizardPageOfflineOffsetValues[wizardCntrl.SelectedIndex] + 1;  
                }
                else if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // COM600 removes the four serial property specs from the object once the order
                    // code page is reached. setCOMParameters then has nothing to write for that
                    // object, because it only sets properties that exist.
                    deleteCOMParameters(nso);
                }
            }
        }

        /// <summary>
        /// Warns when the entered station address is already used by another device and lets the
        /// user keep it or change it. noSelected is reset to false on every call, and only a No
        /// answer sets it to true.
        /// </summary>
        private void ValidateStationAddress(IPCMNavigatorStructureObject nso, ref bool noSelected)
        {
            bool isValueAlreadyExist = false;
            noSelected = false;
            int matchedDeviceCount = 0;

            if
                (nso.Dso.DataStructureObjectType == DataStructureObjectType.IED)
            {
                // Only IED objects are checked. The current text and the object's own GUID are
                // passed to the utility, which reports through matchedDeviceCount how many devices
                // matched.
                isValueAlreadyExist = COUGAR.ConPackUtilities.ConPackUtilities.IsSlaveIDAlreadyExist(nso, mTxtStationAddress.Text, ref matchedDeviceCount, nso.GuidValue);

            }
            //Validation for - already used Station Address > Yes/No
            //      Yes > still can proceed
            //      No > Jump to COM parameter page again
            if (isValueAlreadyExist)
            {
                DialogResult dResult = MessageBox.Show("Station Address already exists. Do you want to proceed with same Station Address?",
                                                        nso.Caption,
                                                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dResult == DialogResult.No)
                {
                    // On No, the address is bumped by one (for example 5 becomes 6) and the user
                    // stays on the page. The new value is not checked for duplicates until the
                    // next Next click, and Convert.ToInt32 throws FormatException if the text is
                    // not numeric.
                    mTxtStationAddress.Text = (Convert.ToInt32(mTxtStationAddress.Text) + 1).ToString();
                    noSelected = true;
                }
            }
        }

        /// <summary>
        /// Copies the four COM controls into the object, but only for properties that already
        /// exist. It does nothing when nso is null.
        /// </summary>
        private void setCOMParameters(IPCMNavigatorStructureObject nso)
        {
            if (nso != null)
            {
                if (nso.Dso.HasProperty("Communication_Port"))
                {
                    nso.Dso.SetPropertyValue("Communication_Port", cmbCommPortCommProtocolPage.Text);
                }
                if (nso.Dso.HasProperty("Baud_Rate"))
                {
                    nso.Dso.SetPropertyValue("Baud_Rate", cmbBaudRate.Text);
                }
                if (nso.Dso.HasProperty("Parity_"))
                {
                    nso.Dso.SetPropertyValue("Parity_", cmbParity.Text);
                }
                if (nso.Dso.HasProperty("Station_Address"))
                {
                    // The station address is stored as a normalised integer string, so text "007"
                    // is saved as "7". Non-numeric text throws FormatException.
                    nso.Dso.SetPropertyValue("Station_Address", Convert.ToString(Convert.ToInt32(mTxtStationAddress.Text)));
                }
            }
        }

        /// <summary>
        /// Removes the four serial property specs when present, the reverse of setCOMParameters. It
        /// does nothing when nso is null.
        /// </summary>
        private void deleteCOMParameters(IPCMNavigatorStructureObject nso)
        {
            if (nso != null)
            {
                if (nso.Dso.HasProperty("Communication_Port"))
                {
                    nso.Dso.DeletePropertySpec("Communication_Port");
                }
                if (nso.Dso.HasProperty("Baud_Rate"))
                {
                    nso.Dso.DeletePropertySpec("Baud_Rate");
                }
                if (nso.Dso.HasProperty("Parity_"))
                {
                    nso.Dso.DeletePropertySpec("Parity_");
                }
                if (nso.Dso.HasProperty("Station_Address"))
                {
                    nso.Dso.DeletePropertySpec("Station_Address");
                }
            }
        }

        /// <summary>
        /// Reads the composition code from the connected device, substitutes the default code if
        /// the code or its field combination is invalid, and loads it into the combo boxes, text
        /// boxes and object properties. Success enables Next and sets isScanSuccessfullAtleastOnce,
        /// and failure disables Next and clears that flag.
        /// </summary>
        private void scanOrderCodeFromIED()
        {
            lbl_ocFuncs.Text = "";
            onGoingOperation = "";
            bool isSCanSuccessfull = false;
            // Both editability flags start false on every scan.
            // ExcludeUnSupportedStandardAndVersions, reached through
            // EnableCompositionStandardAndVersionFields, can set them true again for matching
            // conditions.
            _isVersionEditable = false;
            _isStandardEditable = false;
            string code = string.Empty;
            string productType = string.Empty;
            string iedVariant = string.Empty;
            _scanButtonEnabled = false;

            // Ensures the OrderCode property exists, so later SetPropertyValue calls and the
            // HasProperty checks on this path always find it.
            if (!nso.Dso.HasProperty("OrderCode"))
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("OrderCode", typeof(string)));
            }

            if (ReadCompositionCode(nso, out code, out productType))
            {
                // Keeps the device's raw code even when it is later replaced by the default, so
                // what the device reported remains available.
                actualCompCodeFromIED = code;
                if (string.IsNullOrEmpty(code))
                {
                    isSCanSuccessfull = false;
                }
                else
                {
                    //Validate the code with default code, if its wrong then use the default code.
                    if (!IsValidCompositionCode(code))
                    {
                        // A code that fails validation is replaced by the default, and the product
                        // type read from the device is remembered for it.
                        code = DefaultCompostionCode;
                        t_CurrentProductType = productType;
                    }

                    OrderNumber.Set(code);

                    // The seventh character of the code (index 6) selects the IED variant by
                    // comparison with two resource strings. If neither matches, the variant stays
                    // empty and that empty value is stored.
                    if (string.Equals(code.Substring(6, 1), 
                        resourceManager.GetString("IEDVariantOrderCode_IEC")))
                    {
                        iedVariant = resourceManager.GetString("IEDVariant_IEC");
                    }
                    else if (string.Equals(code.Substring(6, 1),
                        resourceManager.GetString("IEDVariantOrderCode_CEI")))
                    {
                        iedVariant = resourceManager.GetString("IEDVariant_CEI");
                    }

                    if (nso.Dso.HasProperty("IEDVariant"))
                    {
                        nso.Dso.SetPropertyValue("IEDVariant", iedVariant);
                    }
                    else
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("IEDVariant", typeof(String)));
                        nso.Dso.SetPropertyValue("IEDVariant", iedVariant);
                    }

                    // Layout is suspended while several combo boxes and text boxes are refilled,
                    // so the form lays out once at ResumeLayout.
                    this.SuspendLayout();

                    //Populate combobox values using code from all REF modules.
                    SetCompositionCodeToComboBoxes();

                    //Validate the code with dependency using default values if necessary (combobox values)
                    if (!IsValidCompositionCodeFields())
                    {
                        // Second validation, of the combined field values. If it fails, the
                        // default code is used and the combo boxes are filled again from it.
                        new PCMToolMessage("Composition code " + code + " invalid. Using " + DefaultCompostionCode + " instead.", Category.Warning);
                        code = DefaultCompostionCode;
                        OrderNumber.Set(code);

                        //Populate combobox values using default code from all REF modules.
                        SetCompositionCodeToComboBoxes();
                    }

                    //Set the Composition code into the textboxes
                    SetCompositionCodeToTextBoxes(code);

                    //Clear label as the code population is done already
                    ClearCompositionCodeInfoLabels();

                    //Disable all fields before composition code is generated
                    DisableCompositionCodeFields();

                    this.ResumeLayout();

                    //Populate Components and Functions at Hardware out module.
                    if (IsValidCompositionCodeFields())
                    {
                        string complist;
                        complist = FormProductTypeCode(nso);

                        new PCMToolMessage(complist, Category.Trace);

                        //Populate Order Number and populate Components and Functions at Order Code Scan module.
                        if (nso.Dso.HasProperty("OrderCode"))
                        {
                            nso.Dso.SetPropertyValue("OrderCode", OrderNumber.Get());
                        }

                        lbl_ocFuncs.Visible = false;
                        lbl_ocFuncs.Text = "";
                        SetCompositionCodeToFields(code);
                        EnableCompositionStandardAndVersionFields();
                        isSCanSuccessfull = true;
                    }
                    else
                    {
                        new PCMToolMessage("Composition code " + code + " invalid.", Category.Warning);
                    }
                }
            }
            else
            {
                isSCanSuccessfull = false;
            }

            if (isSCanSuccessfull)
            {
                _scanButtonEnabled = false;
                parentWizard.EnableNextButton = Status.Active;
                isScanSuccessfullAtleastOnce = true;
                // With no matching standard and version condition, the version controls stay
                // locked and greyed after a successful scan.
                if (_isVersionEditable == false)
                {
                    txtVersion.Enabled = false;
                    txtVersion.BackColor = SystemColors.Control;
                    cmbVersion.Enabled = false;
                    cmbVersion.BackColor = SystemColors.Control;
                }
            }
            else
            {
                isScanSuccessfullAtleastOnce = false;
                parentWizard.EnableNextButton = Status.Disable;
            }
        }

        /// <summary>
        /// Handles Back by popping the page index pushed by wizardControl_NextClick and selecting
        /// it directly. Steps inside the imported pages range fall through to the control's own
        /// Back.
        /// </summary>
        private void wizardControl_BackClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Crownwood.DotNetMagic.Controls.WizardControl wizardCntrl = (Crownwood.DotNetMagic.Controls.WizardControl)sender;

            UnsetWizardControlHelp();

            // Leaving the last page hides Finish and restores Back and Next, which the final page
            // had changed.
            if (wizardCntrl.SelectedIndex == wizardCntrl.WizardPages.Count - 1)
            {
                parentWizard.ShowFinishButton = Status.Disable;
                parentWizard.EnableBackButton = Status.Active;
                parentWizard.ShowNextButton = Status.Active;
            }

            // Indices 2 up to the number of imported pages belong to imported steps. Returning
            // without setting e.Cancel lets the control step back normally and leaves the
            // BackIndex stack untouched.
            if (wizardCntrl.SelectedIndex > 1 && importedWizardPages != null && wizardCntrl.SelectedIndex <= importedWizardPages.GetLength(0))  //For Imported Steps
            {
                return;
            }
            else
            {

                // The step number always comes from the offline offset table, even when the online
                // path is selected.
                int backPageIndex = wizardControl.SelectedIndex + WizardPageOfflineOffsetValues[wizardControl.SelectedIndex] + 1;

                // Going back from step 4 leaves Next disabled on the page reached. From any other
                // step, Next is active.
                if (backPageIndex == 4)
                {
                    parentWizard.EnableNextButton = Status.Disable;
                }
                else
                {
                    parentWizard.EnableNextButton = Status.Active;
                }

                wizardCntrl.SelectedIndex = (int)BackIndex.Pop();

                e.Cancel = true;

                // if this is com parameter page then make station address empty
                if (backPageIndex < 4)
                {

                    if (nso.Dso.HasProperty("Station_Address"))
                    {
                        // Going back from any step below 4 clears the stored station address and
                        // turns off the duplicate check. The next Next click skips
                        // ValidateStationAddress unless stnAdrCallFrmNxtClck is set true again.
                        nso.Dso.SetPropertyValue("Station_Address", string.Empty);
                    }

                    stnAdrCallFrmNxtClck = false;
                }

                if (backPageIndex == 3)  //For Network Selection setting focus for station address
                {
                    // On step 3 the COM controls are refilled from stored values and focus goes to
                    // the station address box for editing.
                    setCOMValuesToControls();

                    this.mTxtStationAddress.Focus();
                }               
            }
        }

        /// <summary>
        /// Records completion and the chosen mode on the object. Each property is created and set
        /// only when absent, so finishing a second time keeps the values from the first finish.
        /// </summary>
        private void wizardControl_FinishClick(object sender, System.EventArgs e)
        {
            //Setting Online mode IED property
            if (!nso.Dso.HasProperty("IsConfigWizardCompleted"))
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("IsConfigWizardCompleted", typeof(bool)));
                nso.Dso.SetPropertyValue("IsConfigWizardCompleted", true);
            }

            if (!nso.Dso.HasProperty("IsOnlineModeSelected"))
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("IsOnlineModeSelected", typeof(bool)));
                nso.Dso.SetPropertyValue("IsOnlineModeSelected", onlinePathSelected);
            }
        }

        private void CommunicationProtocolPage_Enter(object sender, System.EventArgs e)
        {
            ResetWindowSize(sender);
        }

        /// <summary>
        /// Entering the mode page applies the current radio button choice. Any exception from
        /// ChangeOnlineOffline is swallowed, and Next is enabled regardless.
        /// </summary>
        private void OnlineOfflinePage_Enter(object sender, System.EventArgs e)
        {
            ResetWindowSize(sender);

            SetWizardRelayImage();          
            try
            {
                ChangeOnlineOffline(OnlineRadioButton.Checked);
            }
            catch { }

            parentWizard.EnableNextButton = Status.Active;

            //Setting Wizard Window contextual help.
            SetWizardControlHelp(helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(OnlineOfflinePage), helpProvider1.GetHelpKeyword(OnlineOfflinePage));
        }

        /// <summary>
        /// Prepares the product type code page: sizes the form to fit its controls, loads the code
        /// list and basic units, restores or builds the product type code, and locks the inputs in
        /// online mode.
        /// </summary>
        private void ProductTypeCodePage_Enter(object sender, System.EventArgs e)
        {
            SetWizardRelayImage();
            parentWizard.EnableNextButton = Status.Disable;
            //Setting Wizard Window contextual help.
            SetWizardControlHelp(helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(ProductTypeCodePage), helpProvider1.GetHelpKeyword(ProductTypeCodePage));

            // Horizontal padding is both frame borders plus the title label's X offset. With a
            // 4-pixel border and the label at X 12, that gives 20.
            int padConWid = 2 * (SystemInformation.FrameBorderSize.Width) + lbl_titl_bu.Location.X;
            int padConHei = SystemInformation.CaptionHeight
                   + 2 * SystemInformation.FrameBorderSize.Height
                   + Math.Max(parentWizard.Picture.Height, WizardControl.HeaderPanel.Height)
                   + WizardControl.HeaderPanel.Margin.Vertical
                   + parentWizard.TrailerPanel.Height
                   + parentWizard.TrailerPanel.Margin.Vertical
                   + ProductTypeCodePage.Margin.Vertical
                   + lbl_titl_ptc.Location.Y;

            // The width fits the Generate button's right edge plus the padding, with a minimum of
            // 600. For example, a button at X 480 and 90 wide gives 480 + 90 + 20 = 590, which
            // becomes 600.
            int form_width = Math.Max(600,
                btn_Generate.Location.X + btn_Generate.Size.Width + padConWid);

            // The height fits the bottom of the option grid plus caption, borders, header, trailer
            // and margins, with a minimum of 547.
            int form_height = Math.Max(547,
                (dgvOptCodes.Location.Y + dgvOptCodes.Height + padConHei));

            ((WizardPage)sender).FindForm().Size = new Size(form_width, form_height);

            // The product type codes must be read before cmbBasicUnit_Fill fills the basic unit
            // combo.
            Xml_ReadProductTypeCodes();
            cmbBasicUnit_Fill();

            try
            {
                // A stored non-empty code is shown as is, and an empty one is built by
                // Form_ProductTypeCode. Any exception here, such as a missing property, leaves the
                // text empty.
                if (nso.Dso.GetPropertyValue("ProductTypeCode").ToString() != "")
                {
                    rxtProdTypeCode.Text = nso.Dso.GetPropertyValue("ProductTypeCode").ToString();
                }
                else
                    rxtProdTypeCode.Text = Form_ProductTypeCode();
            }
            catch { rxtProdTypeCode.Text = ""; };

            bool enabled = true;
            // Online, the code comes from the device, so the inputs are greyed and read-only and
            // the button reads scan. Offline, they are editable and the button reads generate.
            if (onlinePathSelected)
            {
                rxtProdTypeCode.BackColor = SystemColors.Control;
                rxtProdTypeCode.ForeColor = SystemColors.GrayText;
                dataGridViewCellStyle.BackColor = SystemColors.Control;
                dataGridViewCellStyle.ForeColor = SystemColors.ControlDark;
                dgvOptCodes.DefaultCellStyle = dataGridViewCellStyle;
                btn_Generate.Text = resourceManager.GetString("scan");
                enabled = false;
            }
            else
            {
                rxtProdTypeCode.BackColor = SystemColors.Window;
                rxtProdTypeCode.ForeColor = SystemColors.WindowText;
                dataGridViewCellStyle.BackColor = SystemColors.Window;
                dataGridViewCellStyle.ForeColor = SystemColors.WindowText;
                dgvOptCodes.DefaultCellStyle = dataGridViewCellStyle;
                btn_Generate.Text = resourceManager.GetString("generate");
                enabled = true;
            }
            rxtProdTypeCode.ReadOnly = !enabled;
            cmbBasicUnit.Enabled = enabled;
            dgvOptCodes.Enabled = enabled;
        }

        /// <summary>
        /// Prepares the composition (order code) page: picks the upload option, sets Next, sizes
        /// and positions the form, sets mode-specific texts and help, and initialises the fields
        /// once per scan or generate cycle.
        /// </summary>
        private void CompositionCodePage_Enter(object sender, System.EventArgs e)
        {
            SetWizardRelayImage();
            string protocolSelected = GetProtocol(nso);
            ///suppose config wizard is running in offline mode and then selected online then 
            /// here onlinePathSelected = true but cmbBasicConfUpload.SelectedIndex = wrong index at that movement so
            ///after neext press ... it should to default index as previous.
            if (cmbBasicConfUpload.SelectedIndex == -1 && cmbBasicConfUpload.Items[1] != null)
                cmbBasicConfUpload.SelectedIndex = 1; //PU_Upload 
            // Next is active when CheckControlValidity returns false and disabled when it returns
            // true. Both inner branches activate it.
            if (!CheckControlValidity())
            {
                if (!isCompositionCodeGeneratedAtleastOnce)
                {
                    wizardControl.NextButton.Enabled = true;
                    parentWizard.EnableNextButton = Status.Active;
                }
                else
                {
                    parentWizard.EnableNextButton = Status.Active;
                }
            }
            else
            {
                parentWizard.EnableNextButton = Status.Disable;
            }

            //Setting Wizard Window contextual help.
            SetWizardControlHelp(helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(ProductTypeCodePage), helpProvider1.GetHelpKeyword(ProductTypeCodePage));

            #region Window Size Logic

            //WindowsSizeLogic
            int padConEnd = 7; //GroupBoxEnd Later for reference
            // Height padding covers only the window chrome, header and trailer. The 500-pixel
            // minimum usually decides the height, for example 22 + 8 + 60 + 6 + 45 + 1 = 142 gives
            // 500.
            int padConHei = SystemInformation.CaptionHeight
                   + 2 * SystemInformation.FrameBorderSize.Height
                   + Math.Max(parentWizard.Picture.Height, WizardControl.HeaderPanel.Height)
                   + WizardControl.HeaderPanel.Margin.Vertical
                   + parentWizard.TrailerPanel.Height + 1;


            // The width fits the composition group box's right edge plus 7, with a minimum of 450.
            int form_width = Math.Max(450,
                grpIEDComposition.Location.X + grpIEDComposition.Size.Width + padConEnd);

            int form_height = Math.Max(500, padConHei);
            form_width = Math.Max(form_width, 15);
            ((WizardPage)sender).FindForm().SuspendLayout();

            ((WizardPage)sender).FindForm().Size = ((WizardPage)sender).FindForm().ClientSize = new Size(form_width, form_height);
            // The dialog and wizard control are made 25 pixels taller than the form's client size.
            base.Size = wizardControl.Size = new Size(form_width, form_height + 25);
            Point newlocation = new Point();
            int h_screen = Screen.PrimaryScreen.WorkingArea.Height;
            Point screeLoc = ((WizardPage)sender).FindForm().Location;

            newlocation.X = screeLoc.X;
            newlocation.Y = ((WizardPage)sender).FindForm().Location.Y;
            // If the form's bottom passes the working area height, it is moved up so its bottom
            // sits 50 pixels above that edge. For example, a height limit of 1040, Y at 700 and
            // height 500 gives Y = 1040 - 500 - 50 = 490.
            if ((newlocation.Y + ((WizardPage)sender).FindForm().Height) > h_screen)
            {
                newlocation.Y = h_screen - ((WizardPage)sender).FindForm().Height;
                newlocation.Y = newlocation.Y - 50;
            }
            ((WizardPage)sender).FindForm().Location = newlocation;


            //Dock the wizard control and the Composition Page Resizing problem can be overcome,
            wizardControl.Dock = DockStyle.Fill;
            ((WizardPage)sender).Dock = DockStyle.Fill;


            ((WizardPage)sender).FindForm().ResumeLayout();

            //Clear the label for operation is done
            //only in case rel module is not present then this is wont be cleared.
            lbl_ocFuncs.Location = new Point(lblIEDVariant.Location.X, lblIEDVariant.Location.Y);
            // The function label is given a fixed 376 by 353 area, placed over the IED variant
            // label. It is cleared and hidden before any code population.
            lbl_ocFuncs.AutoSize = false;
            lbl_ocFuncs.Size = new Size(376, 353);
            lbl_ocFuncs.Text = "";
		
		    //Last stored composition code
            string latestCode = DefaultCompostionCode;
            // The page starts from the last stored order code, or from the default code when none
            // is stored.
            if (nso.Dso.HasProperty("OrderCode") && (nso.Dso.GetPropertyValue("OrderCode") != null))
            {
                latestCode = nso.Dso.GetPropertyValue("OrderCode").ToString();
            }

            if (onlinePathSelected)
            {
                //Setting online/offline specific notes and help links.
                lblNote.Text = resourceManager.GetString("lblNote.Text_Gen");
                CompositionSelectionPage.CaptionTitle = resourceManager.GetString("OrderCodePage.CaptionTitle_Gen");
                CompositionSelectionPage.SubTitle = resourceManager.GetString("OrderCodePage.SubTitle_Gen");
                helpProvider1.SetHelpKeyword(CompositionSelectionPage, resourceManager.GetString("OrderCodePage.Online.help"));
            }
            else
            {
                //Setting online/offline specific notes and help links.
                lblNote.Text = resourceManager.GetString("lblNote.Text_Sel");
                CompositionSelectionPage.CaptionTitle = resourceManager.GetString("OrderCodePage.CaptionTitle_Sel");
                CompositionSelectionPage.SubTitle = resourceManager.GetString("OrderCodePage.SubTitle_Sel");
                helpProvider1.SetHelpKeyword(CompositionSelectionPage, resourceManager.GetString("OrderCodePage.Offline.help"));
                //In offline mode next should always be active, After selecting the order code
                // you can proceed for next page by clicking the next.
                wizardControl.NextButton.Enabled = true;
            }

            lbl_ocFuncs.Visible = false;

            // Initialises the fields only once after step 1 sets _isScanGenClick. Clearing the
            // flag keeps later entries to this page from overwriting what the user chose.
            if (this._isScanGenClick)
            {
                CompositionCodePageInit(latestCode);
                _isScanGenClick = false;
            }

            // Online, the composition fields stay locked unless a matching standard and version
            // condition made them editable.
            if (this.onlinePathSelected && _isVersionEditable == false && _isStandardEditable == false)
            {
                this.DisableCompositionCodeFields();
            }

            this.DoubleBuffered = true;
            Graphics d = this.CreateGraphics();
            // Auto-scroll is turned on only when both the horizontal and vertical DPI differ from
            // 96.
            if (d.DpiX != 96 && d.DpiY != 96)
                CompositionSelectionPage.AutoScroll = true;
            #endregion
        }

        /// <summary>
        /// Online only: applies the standard and version conditions, then unlocks the standard
        /// controls and the version controls according to the flags those conditions set.
        /// Exceptions are logged as trace messages.
        /// </summary>
        private void EnableCompositionStandardAndVersionFields()
        {
            try
            {
                if (!onlinePathSelected)
                    return;

                // check for constraints if any matched then enable version combo box and text box as well
                // constraints related to standard and version

                ExcludeUnSupportedStandardAndVersions();

                if (_isStandardEditable)
                {
                    txtStandard.Enabled = true;
                    txtStandard.BackColor = Color.White;
                    cmbStandard.Enabled = true;
                    cmbStandard.BackColor = Color.White;
                }

                // The version controls are enabled only after the standard step above, and only
                // when a condition matched.
                if (_isVersionEditable == false)
                    return;

                txtVersion.Enabled = true;
                txtVersion.BackColor = Color.White;
                cmbVersion.Enabled = true;
                cmbVersion.BackColor = Color.White;
            }
            catch (Exception exc)
            {
                new PCMToolMessage("Error in Enabling Standard and Versions in online mode.." + exc.Message,
                    Category.Trace);
            }
        }

        /// <summary>
        /// Looks for condition nodes whose Standard and Version attributes equal the current combo
        /// selections. For each match it makes the version editable and removes the listed excluded
        /// standards and versions from the combos and from the aStandard and aVersion dictionaries.
        /// </summary>
        private void ExcludeUnSupportedStandardAndVersions()
        {
            XmlNodeList supportedConditionNodes = null;

            try
            {
                // Returns early, leaving both editability flags unchanged, when no condition list
                // can be read or the list is empty.
                if (!COUGAR.ConPackUtilities.ConPackUtilities.GetStandardVersionConditionsList(out supportedConditionNodes))
                    return;

                if (supportedConditionNodes == null || supportedConditionNodes.Count == 0)
                    return;

                foreach (XmlNode conditionNode in supportedConditionNodes)
                {
                    // A node matches only if both combos have a selection and both attributes
                    // exist and equal those selections exactly (a case-sensitive comparison).
                    if (cmbStandard.SelectedItem != null
                        && cmbVersion.SelectedItem != null
                        && conditionNode.Attributes != null
                        && conditionNode.Attributes["Standard"] != null
                        && conditionNode.Attributes["Version"] != null
                        && cmbStandard.SelectedItem.ToString().Equals(conditionNode.Attributes["Standard"].Value)
                        && cmbVersion.SelectedItem.ToString().Equals(conditionNode.Attributes["Version"].Value))
                    {
                        _isVersionEditable = true; // Standard and version matche then enable the selection combo for versions.
                        if (conditionNode.Attributes["ExcludedStandards"] != null)
                        {
                            _isStandardEditable = true; // In addition Need to enable the standard selection combo.
                            // Excluded lists are comma-separated. Empty entries are dropped but
                            // the rest are not trimmed, so "A, B" yields "A" and " B".
                            string[] excludedConstraintStandardList = conditionNode.Attributes["ExcludedStandards"].Value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string excludedStandards in excludedConstraintStandardList)
                            {
                                if (cmbStandard.Items.Contains(excludedStandards))
                                {
                                    cmbStandard.Items.Remove(excludedStandards);
                                    // An entry is removed from the dictionary only if it was also
                                    // found in the combo, which keeps the two in step.
                                    if (aStandard != null && aStandard.Count > 0 && aStandard.ContainsKey(excludedStandards))
                                    {
                                        aStandard.Remove(excludedStandards);
                                    }
                                }
                            }
                        }

                        if (conditionNode.Attributes["ExcludedVersions"] != null)
                        {
                            string[] excludedConstraintVersionList = conditionNode.Attributes["ExcludedVersions"].Value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string excludedVersion in excludedConstraintVersionList)
                            {
                                if (cmbVersion.Items.Contains(excludedVersion))
                                {
                                    cmbVersion.Items.Remove(excludedVersion);
                                    if (aVersion != null && aVersion.Count > 0 && aVersion.ContainsKey(excludedVersion))
                                    {
                                        aVersion.Remove(excludedVersion);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                new PCMToolMessage("Error in Excluding un supported Standard and Versions during order code scan..." + exc.Message,
                    Category.Trace);
            }
        }

        private void SetHardwareSelectionComboboxes()
        {
        }
    }
}
