/*
 * Parses, validates and displays a fixed-position composition (order) code whose characters 6 to
 * 15 hold the standard, analog I/O, binary I/O, serial comm, protocol, power supply and version
 * fields. A code comes from the clipboard or from the device, where ReadCompositionCode makes up
 * to three attempts. It is stored through OrderNumber.Set and then spread into text boxes, combo
 * boxes and description labels, in that order, because the later steps read the indices that Set
 * produced. Software versions and service packs are read from ConnPackInputFiles.xml in the folder
 * named by the Dso "Location" property. ReadXMLServicePack fills _dicVersions, which
 * GetServicePackVersion later looks up. Cancel unhooks the wizard button events and disposes the
 * wizard controls.
 */
#region using

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Forms;
using Crownwood.DotNetMagic.Controls;
using DRAVEVIO.PCM.PCMInterfaces;
using System.IO;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
#endregion

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    public partial class ConfigurationWizard : WizardDialog, DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizard
    {
                
        #region OC parser

        /// <summary>
        /// Checks validity of order code
        /// </summary>
        /// <param name="t_OrderCode"></param>
        /// <returns></returns>
        private bool IsValidCompositionCode(string t_OrderCode)
        {
            // The length must equal CompositionrCodeLength exactly before any character index is
            // read. Characters 0 to 5 are not validated here; only the seven field slices below
            // are checked.
            if (t_OrderCode.Length == CompositionrCodeLength)
            {
                // Fields are checked in code order, and the first one that fails ends in false.
                // Position 6 is the one-character Standard field.
                if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.Standard, t_OrderCode[6].ToString()))
                {
                    // Two-character fields join adjacent characters, e.g. 'A' at 7 and 'B' at 8
                    // give "AB" for the analog field.
                    if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.AnalogInputsOutputs, t_OrderCode[7].ToString() + t_OrderCode[8].ToString()))
                    {
                        if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.BinaryInputsOutputs, t_OrderCode[9].ToString() + t_OrderCode[10].ToString()))
                        {
                            if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.SerialComm, t_OrderCode[11].ToString()))
                            {
                                if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.CommProtocol, t_OrderCode[12].ToString()))
                                {
                                    if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.PowerSupply, t_OrderCode[13].ToString()))
                                    {
                                        // Version takes positions 14 and 15 and is the last field
                                        // checked, so a valid code needs at least 16 characters.
                                        if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.Version, t_OrderCode[14].ToString() + t_OrderCode[15].ToString()))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            } 
                        }
                    }
                }
            }            
            // Reached when the length differs or when any field fails its check.
            return false;
        }
        /// <summary>
        /// When order code is tampered or invalid set appropriate flags.
        /// </summary>
        /// <param name="cmbCtrl"></param>
        /// <param name="txtCtrl"></param>
        private void IndicateInvalid(ref ComboBox cmbCtrl, ref WTextBox txtCtrl)
        {
            // Highlighting applies only when the stored order number is longer than 15 characters,
            // i.e. it reaches the version slot at index 15. Otherwise the controls keep their
            // current colors.
            if (ConPackUtilities.ConPackUtilities.OrderNumber.Get().Length > 15)
            {
               // The chained assignment paints the combo and the text box yellow together.
               cmbCtrl.BackColor = txtCtrl.BackColor = Color.Yellow;
            }
        }
        /// <summary>
        /// When order code is valid mark the field appropriately
        /// </summary>
        /// <param name="cmbCtrl"></param>
        /// <param name="txtCtrl"></param>
        private void IndicateValid(ref ComboBox cmbCtrl, ref WTextBox txtCtrl)
        {
            if (ConPackUtilities.ConPackUtilities.OrderNumber.Get().Length > 15)
            {
                // A combo with fewer than two items offers no choice, so both controls get the
                // read-only Control color. Otherwise they get the editable Window color.
                if (cmbCtrl.Items.Count < 2)
                { // It means software version is locked.
                    cmbCtrl.BackColor = txtCtrl.BackColor = System.Drawing.SystemColors.Control;
                }
                else
                {
                  cmbCtrl.BackColor = txtCtrl.BackColor = System.Drawing.SystemColors.Window;
                }
            }
        }


        #endregion

        #region Other components in the page having events

        /// <summary>
        /// These page-control handlers have empty bodies, so the events they are wired to do
        /// nothing.
        /// </summary>
        private void lblComm_Click(object sender, EventArgs e)
        {

        }

        private void txtSensorRating_TextChanged(object sender, EventArgs e)
        {
            
        }

        private void txtRL1_TextChanged(object sender, EventArgs e)
        {
            
        }

        private void txtRL2_TextChanged(object sender, EventArgs e)
        {

        }


        private void cmbSensorRating_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void cmbRL1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void cmbRL2_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        
        /// <summary>
        /// Help is unset before teardown. UnregisterAllEvents nulls parentWizard and wizardControl,
        /// so any step that needs them must run before it. The cancel flag is set last.
        /// </summary>
        private void wizardControl_CancelClick(object sender, EventArgs e)
        {
          
            UnsetWizardControlHelp();
            UnregisterAllEvents();
            ConfGenerationCancelOperation = true;
            
        }

        /// <summary>
        /// Detaches the four wizard button handlers, then disposes this wizard's control and any
        /// communication sub-wizard. Afterwards parentWizard, wizardControl and both page
        /// collections are null, so no later code may use them.
        /// </summary>
        private void UnregisterAllEvents()
        {

            // Removing a freshly built delegate works because delegates compare equal when their
            // target and method match.
            parentWizard.NextClick -= new CancelEventHandler(this.wizardControl_NextClick);
            parentWizard.BackClick -= new CancelEventHandler(this.wizardControl_BackClick);
            parentWizard.FinishClick -= new EventHandler(this.wizardControl_FinishClick);
            parentWizard.CancelClick -= new EventHandler(this.wizardControl_CancelClick);

            // Cleared only after all four unsubscriptions, which need the reference.
            parentWizard = null;

            // The pages are cleared before the control is disposed.
            this.wizardControl.WizardPages.Clear();
            this.wizardControl.Dispose();
            wizardControl = null;
            
            // Only a CommunicationConfigWizard instance gets its pages cleared and its control and
            // itself disposed. Any other type, or null (the is test is false for null), is simply
            // dropped.
            if (communicationWizard is Communication.CommunicationConfigWizard)
            {
                    ((Communication.CommunicationConfigWizard)communicationWizard).WizardControl.WizardPages.Clear();
                    ((Communication.CommunicationConfigWizard)communicationWizard).WizardControl.Dispose();
                    ((Communication.CommunicationConfigWizard)communicationWizard).Dispose();
                    communicationWizard = null;
            }
           else
            {
                communicationWizard = null;
            }
                        
            importedWizardPages = null;
            wizardPages = null;
        }
        #endregion
         
        #region Previous

        private void lblMotorizedTruck_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// This method will get the service pack for the selected Software version.
        /// </summary>
        /// <param name="strVersion"></param>
        /// <returns></returns>
        private string GetServicePackVersion(string strVersion)
        {
            // "0" is returned when the dictionary is empty or the version is empty. A lookup miss
            // gives null instead, because TryGetValue sets its out value to null for a missing
            // key.
            string strRetValue = "0";
            try
            {
                // _dicVersions must already be set by ReadXMLServicePack; if it is null, reading
                // Count throws and the exception is rethrown.
                if (this._dicVersions.Count > 0 && strVersion != string.Empty)
                {
                    // e.g. with _dicVersions holding "X" → "Y", passing "X" returns "Y", and
                    // passing an absent key returns null.
                    this._dicVersions.TryGetValue(strVersion, out strRetValue);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strRetValue;
        }

        /// <summary>
        /// This method is used to read XML files for the data required.
        /// </summary>
        private string[] ReadXMLpageChanges(out string DefaultCompCode )
        {
            string strFilePath = string.Empty;
            XmlDocument objDocument = new XmlDocument();
            List<string> objListVersion = new List<string>();
            XmlNodeList objNodeList = null;
            string strXPath=string.Empty;
            Dictionary<string, string> dicVersion = new Dictionary<string, string>();
            XmlNode compNode = null;
            try
            {
                // The Location property must exist and be non-empty. Otherwise a bare Exception is
                // thrown, and the general catch turns it into a PCMToolException.
                if (nso.Dso.HasProperty("Location") && !string.IsNullOrEmpty(nso.Dso.GetPropertyValue("Location").ToString()))
                {
                    // The file path is the Location value followed by a backslash and the fixed
                    // file name.
                    strFilePath = nso.Dso.GetPropertyValue("Location") +@"\ConnPackInputFiles.xml"; 
                }
                else
                {
                    //Throw new exception.
                    throw new Exception();
                }
                //Load the XMlFile
                objDocument.Load(strFilePath);

               // Selects the Version elements under the IEDType whose name attribute equals the
               // object type name.
               strXPath = "//eCBConnPackInputFiles//IEDType[@name='" + nso.PCMObjectType.Name.ToString() + "']//AvailableSWVersions//Version";

               // compNode is the first IEDType in the document whatever its name. Its second
               // attribute later supplies the default composition code.
               if (objDocument.SelectSingleNode("//eCBConnPackInputFiles//IEDType") != null)
               {
                   compNode = objDocument.SelectSingleNode("//eCBConnPackInputFiles//IEDType");
               }
                //Select nodes from xml
               objNodeList = objDocument.SelectNodes(strXPath);

                if (objNodeList != null)
                {
                    string strTemp;
                    foreach (XmlNode objNode in objNodeList)
                    {
                       // The Name attribute is required. If it is missing, the indexer gives null,
                       // the call throws, and the catch below reports unavailable version
                       // information.
                       strTemp = objNode.Attributes["Name"].Value.ToString();

                       // Empty names are skipped. The list holds only the part before the first
                       // dot, so a repeated full Name passes this test, reaches dicVersion.Add as
                       // a duplicate key, throws ArgumentException and ends in PCMToolException.
                       if (!string.IsNullOrEmpty(strTemp) && !objListVersion.Contains(strTemp))
                        {//Remove the filename part to get the appropriate version
                           // Split('.')[0] keeps the text before the first dot, e.g. "A.B.C" →
                           // "A". A name without a dot is kept whole.
                           objListVersion.Add(strTemp.Split('.')[0]);
                           // dicVersion maps each full Name to its Value attribute. It is local
                           // and is dropped when the method returns.
                           dicVersion.Add(objNode.Attributes["Name"].Value.ToString(), objNode.Attributes["Value"].Value.ToString());
                        }
                    }
                }
                else
                {
                    //IED Type currently using is not available in the XMl file throw exewption.
                    throw new Exception();
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // A missing file is logged with its own message before being replaced by the
                // general exception.
                new PCMToolMessage(ex.Message, Category.Error);
                throw new PCMToolException("Available version information is not available.");
            }
            catch (Exception) 
            {
                 // Any other failure, such as a missing Location, malformed XML or a missing
                 // attribute, produces the same PCMToolException.
                 throw new PCMToolException("Available version information is not available.");
            }

           // Read after the try, so it is not wrapped: with no IEDType element compNode stays null
           // and this line throws NullReferenceException. It takes attribute index 1 by position,
           // trimmed.
           DefaultCompCode = compNode.Attributes[1].Value.ToString().Trim();

           // Returns the shortened version names in document order.
           return objListVersion.ToArray();
        }

        /// <summary>
        /// This method is used to read xml for service pack infromation.
        /// </summary>
        /// <param name="versionInfo"></param>
        private string[] ReadXMLServicePack(string versionInfo)
        {
            string strFilePath = string.Empty;
            XmlDocument objDocument = new XmlDocument();
            Dictionary<string, string> dicVersion = new Dictionary<string, string>();
            XmlNodeList objNodeList = null;
            string strXPath = string.Empty;
            List<string> objVersionList = new List<string>();
            string strTemp; 

            try
            {
                // Same Location rule as ReadXMLpageChanges; a missing value ends in the catch at
                // the bottom.
                if (nso.Dso.HasProperty("Location") && !string.IsNullOrEmpty(nso.Dso.GetPropertyValue("Location").ToString()))
                {
                    strFilePath = nso.Dso.GetPropertyValue("Location") + @"\ConnPackInputFiles.xml";
                }
                else
                {
                    //Throw new exception.
                    throw new Exception();
                }
                //Load the XMlFile
                objDocument.Load(strFilePath);

                // Narrows to the Version whose Name equals versionInfo, then to its
                // AvailableSrevicePack descendants. The element name must match the XML spelling
                // exactly.
                strXPath = "//eCBConnPackInputFiles//IEDType[@name='" + nso.PCMObjectType.Name.ToString() + "']//AvailableSWVersions//Version" + "[@Name='" + versionInfo + "']" + "//AvailableSrevicePack";
                //Select nodes from xml
                objNodeList = objDocument.SelectNodes(strXPath);

                // As above, a missing match gives an empty list, so the result is an empty array
                // and _dicVersions becomes empty.
                if (objNodeList != null)
                {
                    foreach (XmlNode objNode in objNodeList)
                    {
                        // Attributes are taken by position: index 0 is the key and index 1 the
                        // value, so attribute order in the XML matters.
                        strTemp= objNode.Attributes[0].Value.ToString();

                        // Empty and repeated keys are skipped, so Add never sees a duplicate.
                        if (!string.IsNullOrEmpty(strTemp) && !objVersionList.Contains(strTemp))
                        {
                            dicVersion.Add(objNode.Attributes[0].Value.ToString(), objNode.Attributes[1].Value.ToString());
                            objVersionList.Add(objNode.Attributes[0].Value.ToString());
                        }
                    }
                }
                else
                {
                    //IED Type currently using is not available in the XMl file throw exewption.
                    throw new Exception();
                }
                // _dicVersions is replaced only when the whole read succeeds; on failure the
                // previous dictionary stays. GetServicePackVersion reads this field.
                this._dicVersions = dicVersion;

                return objVersionList.ToArray();
            }
            catch
            {
                // The bare catch wraps every failure, including the missing Location case, into
                // one PCMToolException.
                throw new PCMToolException("Available Version information not avilable");
            }
        }

        /// <summary>
        /// Method to disable delete operation in combo box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Combobox_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key is marked handled, so it takes no effect in the combo box.
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
            }
        }

        #endregion
       
        #region CompositionSelection

        /// <summary>
        /// An empty handler, so page property changes do nothing here.
        /// </summary>
        private void CompositionSelectionPage_PropertyChanged(Crownwood.DotNetMagic.Controls.TabPage page, Crownwood.DotNetMagic.Controls.TabPage.Property prop, object oldValue)
        {

        }

        private void cmbStandard_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The rule check runs only when the selected text passes the Standard field check.
            if (CheckFieldValidity(ConPackUtilities.OrderNumber.FieldType.Standard, cmbStandard.Text))            
            {
                CheckRuleValidity(ConPackUtilities.OrderNumber.FieldType.Standard, ref cmbStandard, ref txtStandard);
            }

            // All identity arrays are pushed to OrderNumber on every selection change, before the
            // label and text box are updated.
            ConPackUtilities.ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr,
                                                                   asStandard_arr,
                                                                   asAnalogInputsOutputs_arr,
                                                                   asBinaryInputsOutputs_arr,
                                                                   asSerialComm_arr,
                                                                   asCommProtocol_arr,
                                                                   asPowerSupply_arr,
                                                                   asVersion_arr);

            // An "invalid" entry, matched without regard to case, leaves the description label
            // empty.
            if (string.Compare(cmbStandard.SelectedItem.ToString(), "invalid", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                lblStandardVal.Text = string.Empty;
            }
            else
            {
                // aStandard is keyed by the item text. For any other item the description shown is
                // the entry for that text.
                lblStandardVal.Text = aStandard[cmbStandard.SelectedItem.ToString()].ToString();
            }

            // The text box is synced only when it differs from a valid selection. The Next button
            // state changes only inside this branch and follows isInValid.
            if ((string.Compare(txtStandard.Text, cmbStandard.SelectedItem.ToString(), StringComparison.InvariantCultureIgnoreCase) != 0) && !(string.Compare(cmbStandard.SelectedItem.ToString(), "invalid", StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                txtStandard.Text = cmbStandard.SelectedItem.ToString();

                if (isInValid)
                {
                    parentWizard.EnableNextButton = Crownwood.DotNetMagic.Controls.Status.Off;
                }
                else
                {
                    parentWizard.EnableNextButton = Crownwood.DotNetMagic.Controls.Status.On;
                }
            }

        }

        #endregion

        #region Reading Order code from IED
        /// <summary>
        /// Reads Composition Code and Product Type code from terminal
        /// </summary>
        /// <param name="t_CompositionCode"></param>
        /// <param name="t_ProductTypeCode"></param>
        /// <returns></returns>
        public bool ReadCompositionCode(IPCMNavigatorStructureObject nso, out string t_CompositionCode, out string t_ProductTypeCode)
        {

            // Starts true; each failure path below sets it false, and the value is returned at the
            // end.
            bool IsReadSuccessful = true;
            bool? IsCommSuccess = false;
            t_CompositionCode = string.Empty;
            t_ProductTypeCode = string.Empty;

            string returned_string = string.Empty; 

            // A new helper is created on every call.
            commHelper = new DRAVEVIO.PCM.COUGAR.ConPackUtilities.CommunicationHelper();

            try
            {
                // The exception path below ends the session, disables Next, re-enables the page
                // and returns false at once, skipping the Ready/Failed suffix.
                IsCommSuccess = true;
               
            }
            catch (Exception exp)
            {
                commHelper.EndSession();
                commHelper = null;
                IsReadSuccessful = false; 
                System.Windows.Forms.MessageBox.Show(exp.Message, resourceManager.GetString("communicationError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                parentWizard.EnableNextButton = Status.Off;
                CompositionSelectionPage.Enabled = true;
                return false;
            }

            // Proceeds only when IsCommSuccess holds true.
            if (IsCommSuccess.GetValueOrDefault() == true && IsCommSuccess != null)
            {
                //QCPM0044218
                System.Threading.TimerCallback cback = null;
                System.Threading.Timer time = null;

                int counter = 0;

                ProgressDialog progressForm = null;
               
                try
                {

                    //QCPM0044218 //Start
                    //Try to give 3 times since some times order code
                    //reading fails in first attempt.

                    for (counter=0; counter < 3; counter++)
	                 {

                            // Up to three attempts, sleeping 500 ms after each empty result. E.g.
                            // empty, empty, "X" stops on the third try after 1 s of sleep; three
                            // empty results sleep 1.5 s in all.
                            returned_string = ConPackUtilities.ConPackUtilities.GetOrderCodeFromIED(nso);

                            if (!string.IsNullOrEmpty(returned_string))
                            {
                                break;
                            }

                            // The sleep blocks the calling (UI) thread for the whole wait.
                            System.Threading.Thread.Sleep(500);
	                 } 
                   
                        //Check whether Ied type mismatch
                        if (returned_string.Equals("Ied_Type_Mismatch"))
                        {
                            // The device call can return these sentinel strings instead of a code.
                            // They are matched by exact, case-sensitive equality before any other
                            // value is taken as a code. A null result throws in Equals and lands
                            // in the catch.
                            MessageBox.Show(resourceManager.GetString("Ied_Type_Mismatch"), "Configuration Mismatch",
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                            IsReadSuccessful = false;
                        }
                        //Check whether IEC103 is configured
                        else if (returned_string.Equals("IEC103_Configured"))
                        {
                            MessageBox.Show(resourceManager.GetString("IEC103_Configured"), "IEC103 Configured",
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                            IsReadSuccessful = false;
                        }

                        else if (returned_string.Equals("Higher_version_configured"))
                        {
                            // The higher-version case is only logged; no message box is shown.
                            new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("IED Order Code is of higer version . Please check the connected IED Version.", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                            IsReadSuccessful = false;
                        }
                        else if (!string.IsNullOrEmpty(returned_string))
                        {

                            // Any other non-empty string is accepted as the composition code; no
                            // length or field check is applied here.
                            t_CompositionCode = returned_string;

                            // onGoingOperation accumulates text. This step and the final
                            // Ready/Failed suffix append to it rather than replace it.
                            onGoingOperation += resourceManager.GetString("readingProdTypeCode");
                            lbl_ocFuncs.Text = onGoingOperation;
                            // The progress dialog is owned by the parent wizard cast to Form; the
                            // cast throws if it is not a Form.
                            progressForm = new ProgressDialog((Form)(parentWizard));

                        //QCPM0044218
                        progress = new ProgressIndication(ref progressForm, 5,
                                      nso.PCMObjectType.Name.ToString() +
                                      " - " + resourceManager.GetString("readingOrderCodeCaption"),
                                      resourceManager.GetString("readingOrderCodeHeaderPleaseWait"),
                                      resourceManager.GetString("readingOrderCode"));

                        // The timer calls progress.UpdateIndication immediately (due time 0) and
                        // then every 1000 ms on a thread-pool thread.
                        cback = new TimerCallback(progress.UpdateIndication);
                        time = new System.Threading.Timer(cback, null, 0, 1000);

                            
                        }
                        else //QCPM0044218 Indicate IED Access error.
                        {
                            // Three empty reads end up here and are reported as a
                            // communication-settings problem.
                            IsReadSuccessful = false;
                            MessageBox.Show("Please check the Communication settings", nso.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }


                }
                catch (Exception ex)
                {
                    // Any exception in reading or setup is logged with the prefix, shown to the
                    // user and marks the read failed.
                    IsReadSuccessful = false;
                    new PCMToolMessage("ReadOrderCode: " + ex.Message, Category.Exception);
                    System.Windows.Forms.MessageBox.Show(resourceManager.GetString("readingOrderCodeFailed"), resourceManager.GetString("readingOrderCodeCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The page is disabled and immediately re-enabled.
                    CompositionSelectionPage.Enabled = false;
                    CompositionSelectionPage.Enabled = true;
                   
                }
                finally
                {
                    // The progress indication and timer are created only on the success branch, so
                    // teardown is tied to the same flag. ExitIndication runs before the timer is
                    // disposed.
                    if (IsReadSuccessful)
                    { //QCPM0044218
                        progress.ExitIndication();
                        time.Dispose();
                        cback = null;
                        progress = null;
                      
                    }
                }
            }
            else
            { // Never occours
                // Reached only if IsCommSuccess is not true. Next is disabled and the page is
                // re-enabled.
                IsReadSuccessful = false;
                System.Windows.Forms.MessageBox.Show(resourceManager.GetString("communicationError"), resourceManager.GetString("commError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                parentWizard.EnableNextButton = Status.Off;
                CompositionSelectionPage.Enabled = true;
            }

            // The suffix records the outcome in the accumulated status text.
            if (IsReadSuccessful)
            {
                onGoingOperation += "  -  Ready";
            }
            else
            {
                onGoingOperation += "  -  Failed";
            }
            
            // Pumps pending window messages so the label and dialog updates show before returning.
            Application.DoEvents();

            return IsReadSuccessful;
            
        }

        //QCPM0044218 Start
        /// <summary>
        /// Updates the progress indication label in connection wizard
        /// </summary>
        /// <param name="progress_indication"></param>
        public void UpdateIndication(string progress_indication)
        {
            // The label shows the accumulated status, two spaces, then the given text, e.g.
            // "Reading  3".
            lbl_ocFuncs.Text = onGoingOperation + "  " + progress_indication;            
        }

        private string remove_tabs(string t_text)
        {
            // Removes only tab characters, e.g. "A\tB" → "AB"; other whitespace stays.
            return t_text.Replace("\t","");
        }

        #endregion

        #region CompositionSelection Reading

        /// <summary>
        /// Clears Composition Code Data
        /// </summary>
        private void ClearCompositionCodeData()
        {

        }

        /// <summary>
        /// Clears Composition Number fields
        /// </summary>
        private void ClearCompositionNumberTextFields()
        {
            // Clear Text Fields
            txtRelayName.Clear();

            // Every field box is emptied so a new code starts from blank controls.
            txtStandard.Clear();
            txtSerialComm.Clear();
            txtVersion.Clear();
            txtPowerSupply.Clear();
            txtCommProtocol.Clear();
            txtAnalogInputOutput.Clear();
            txtBinaryInputOutput.Clear();
            // Only the Standard box has its color reset here.
            txtStandard.BackColor = SystemColors.Control;
        }

        /// <summary>
        /// Clears Composition Code Item Choices
        /// </summary>
        private void ClearCompositionNumberCombos()
        {
            // Clear Combo Drop-downs
            cmbIED.Items.Clear();
            // The paste handlers call ProcessXML after this clearing and before SelectedIndex is
            // set again from the new code.
            cmbStandard.Items.Clear();
            cmbAnalogInputOutput.Items.Clear();
            cmbBinaryInputOutput.Items.Clear();
            cmbSerialComm.Items.Clear();
            cmbCommProtocol.Items.Clear();
            cmbPowerSupply.Items.Clear();
            cmbVersion.Items.Clear();
        }

        /// <summary>
        /// Clears Composition Code Information Labels
        /// </summary>
        private void ClearCompositionCodeInfoLabels()
        {
            // The description labels are blanked so stale text does not remain when a new code
            // fails.
            lblAnalogInputOutputVal.Text = string.Empty;
            lblPowerSupplyVal.Text = string.Empty;
            lblSerialCommVal.Text = string.Empty;
            lblStandardVal.Text = string.Empty;
            lblVersionVal.Text = string.Empty;
            lblCommProtocolVal.Text = string.Empty;
            lblBinaryInputOutputVal.Text = string.Empty;
            lblIEDVal.Text = string.Empty;
        }

        /// <summary>
        /// Composition Code Clipboard Paste
        /// </summary>
        private void CompositionCodePasteEvent()
        {

            // All three display groups are reset before the clipboard text is parsed.
            ClearCompositionNumberTextFields();
            ClearCompositionNumberCombos();
            ClearCompositionCodeInfoLabels();

            // Text is taken only in string format; otherwise sData stays "" and the paste falls
            // back to the default code.
            IDataObject oDataObject = Clipboard.GetDataObject();
            String sData = "";
            if (oDataObject.GetDataPresent(DataFormats.StringFormat))
            {
                sData = (String)oDataObject.GetData(DataFormats.StringFormat);
            }

            //reset the source of item choices...
            ConPackUtilities.ConPackUtilities.OrderNumber.l_ProductTypeCodes = null;

            try
            {
                // ProcessXML runs inside the try, so its failure also leads to the default code.
                ProcessXML();

                // Pasted text is used only for object type names containing IED_601_SERIES and for
                // exactly CompositionrCodeLength characters. Anything else warns and loads
                // DefaultCompostionCode.
                if (nso.PCMObjectType.Name.Contains(IED_601_SERIES) && sData.Length == CompositionrCodeLength)
                {

                    SetCompositionCodeToFields(sData);

                }
                else
                {
                    MessageBox.Show(this, resourceManager.GetString("invalidNumber"), resourceManager.GetString("objectTypeWizard"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // The default code replaces the rejected paste, so the fields are never left
                    // empty.
                    SetCompositionCodeToFields(DefaultCompostionCode);
                }


            }
            catch
            {
                MessageBox.Show(this, resourceManager.GetString("invalidNumber"), resourceManager.GetString("objectTypeWizard"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Any exception during parsing warns and loads the default code, the same as a
                // rejected paste.
                SetCompositionCodeToFields(DefaultCompostionCode);
            }

            // Next is turned on only when the fields are valid; otherwise its state is left
            // unchanged.
            if (IsValidCompositionCodeFields())
            {
                parentWizard.EnableNextButton = Status.On;
            }

            
        }

        /// <summary>
        /// Order Number Clipboard Paste
        /// </summary>
        private void OrderNumberPasteEvent()
        {

            // Clear Text Fields
            ClearCompositionNumberTextFields();

            // Clear Combo Drop-downs
            ClearCompositionNumberCombos();

            // Clear Information Display
            ClearCompositionCodeInfoLabels();

            //  Read XML
            ProcessXML();

            // Unlike the composition paste, this text is not checked for device type or exact
            // length. SetCompositionCodeToFields requires only at least CompositionrCodeLength
            // characters, and an unwrapped ProcessXML lets its exceptions reach the caller.
            IDataObject oDataObject = Clipboard.GetDataObject();
            String sData = "";
            if (oDataObject.GetDataPresent(DataFormats.StringFormat))
                sData = (String)oDataObject.GetData(DataFormats.StringFormat);

            // Sets the clipboard text, even an empty string, which then gets the length warning.
            SetCompositionCodeToFields(sData);
        }

        /// <summary>
        /// Gets Composition Code from Selected Controls
        /// </summary>
        /// <returns>Composition Code String</returns>
        private String GetCompositionCodeFromFields()
        {
            // Joins the trimmed box texts in field order. A blank or shortened box moves every
            // later field to a different position in the result.
            String compositionCodeStr = "";

            // The first part is the relay name, filled from the IEDType property rather than from
            // the code's first characters.
            compositionCodeStr += txtRelayName.Text.Trim();

            compositionCodeStr += txtStandard.Text.Trim();
            compositionCodeStr += txtAnalogInputOutput.Text.Trim();
            compositionCodeStr += txtBinaryInputOutput.Text.Trim();
            compositionCodeStr += txtSerialComm.Text.Trim();
            compositionCodeStr += txtCommProtocol.Text.Trim();
            compositionCodeStr += txtPowerSupply.Text.Trim();
            compositionCodeStr += txtVersion.Text.Trim();

            return compositionCodeStr;
        }

        /// <summary>
        /// Sets Composition Code
        /// </summary>
        /// <param name="compositionCodeStr"></param>
        private void SetCompositionCodeToFields(String compositionCodeStr)
        {
            // At least the required length is accepted, so longer strings pass. OrderNumber.Set
            // runs first because the combo and label steps read the indices it produces.
            if (compositionCodeStr.Length >= CompositionrCodeLength)
            {
                // Set the internal order number
                ConPackUtilities.ConPackUtilities.OrderNumber.Set(compositionCodeStr);

                // Populate Composition Number Text Boxes
                SetCompositionCodeToTextBoxes(compositionCodeStr);

                // Populate Composition Number Combos
                SetCompositionCodeToComboBoxes();

                // Populate Composition Code Information Labels
                SetCompositionCodeToInfoLabels();
            }
            else
            {
                MessageBox.Show(this, resourceManager.GetString("invalidNumber"), resourceManager.GetString("objectTypeWizard"), 
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Sets Composition Code into text boxes
        /// </summary>
        /// <param name="compositionCodeStr"></param>
        private void SetCompositionCodeToTextBoxes(String compositionCodeStr)
        {

            this.txtRelayName.Focus();
            // The relay name comes from the IEDType property, not from characters 0 to 5 of the
            // code.
            this.txtRelayName.Text = FormProductTypeCode(nso);

            this.txtStandard.Focus();
            // The slices match the positions validated in IsValidCompositionCode: 6, 7-8, 9-10,
            // 11, 12, 13, 14-15.
            this.txtStandard.Text = compositionCodeStr[6].ToString();
            this.txtAnalogInputOutput.Focus();
            this.txtAnalogInputOutput.Text = compositionCodeStr[7].ToString() + compositionCodeStr[8].ToString();
            this.txtBinaryInputOutput.Focus();
            this.txtBinaryInputOutput.Text = compositionCodeStr[9].ToString() + compositionCodeStr[10].ToString();
            this.txtSerialComm.Focus();
            this.txtSerialComm.Text = compositionCodeStr[11].ToString();
            this.txtCommProtocol.Focus();
            this.txtCommProtocol.Text = compositionCodeStr[12].ToString();
            this.txtPowerSupply.Focus();
            this.txtPowerSupply.Text = compositionCodeStr[13].ToString();
            this.txtVersion.Focus();
            // Reading index 15 requires at least 16 characters.
            this.txtVersion.Text = compositionCodeStr[14].ToString() + compositionCodeStr[15].ToString();

        }

        /// <summary>
        /// Sets Composition Code into combo boxes
        /// </summary>
        private void SetCompositionCodeToComboBoxes()
        {

            // Set Combo Drop-downs
            this.cmbIED.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.Ied;
            // Each index comes from OrderNumber. Changing SelectedIndex raises
            // SelectedIndexChanged, so cmbStandard_SelectedIndexChanged runs here, and an index
            // outside the item range throws.
            this.cmbStandard.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.Standard;
            this.cmbAnalogInputOutput.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.AnalogInputsOutputs;
            this.cmbBinaryInputOutput.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.BinaryInputsOutputs;
            this.cmbSerialComm.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.SerialComm;
            this.cmbCommProtocol.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.CommProtocol;
            this.cmbPowerSupply.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.PowerSupply;
            this.cmbVersion.SelectedIndex = ConPackUtilities.ConPackUtilities.OrderNumber.Version;
        }

        /// <summary>
        /// Sets Composition Code into Information Labels
        /// </summary>
        private void SetCompositionCodeToInfoLabels()
        {


            // The description arrays are indexed by the same OrderNumber values as the combos, so
            // their order must match the combo items.
            this.lblStandardVal.Text = this.asStandardDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.Standard];
            this.lblAnalogInputOutputVal.Text = this.asAnalogInputsOutputsDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.AnalogInputsOutputs];
            this.lblBinaryInputOutputVal.Text = this.asBinaryInputsOutputsDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.BinaryInputsOutputs];
            this.lblSerialCommVal.Text = this.asSerialCommDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.SerialComm];
            this.lblCommProtocolVal.Text = this.asCommProtocolDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.CommProtocol];
            this.lblPowerSupplyVal.Text = this.asPowerSupplyDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.PowerSupply];
            this.lblVersionVal.Text = this.asVersionDescriptions[ConPackUtilities.ConPackUtilities.OrderNumber.Version];

            // Without an IEDType property the IED label keeps its current text.
            if (nso.Dso.HasProperty("IEDType"))
            {
                // A case-sensitive compare: only exactly "REM601" gives the motor text, and every
                // other value gives the feeder text.
                if (string.Compare(nso.Dso.GetPropertyValue("IEDType").ToString(), "REM601") == 0)
                {
                    lblIEDVal.Text = "Motor Protection Relay";
                }
                else
                {
                    lblIEDVal.Text = "Feeder Protection Relay";
                }
            }
        }
 
        private void DisableCompositionCodeFields()
        {
            // These combos are disabled on both paths; the offline branch below re-enables some of
            // them.
            cmbIED.Enabled = false;
            cmbAnalogInputOutput.Enabled = false;
            cmbBinaryInputOutput.Enabled = false;
            cmbSerialComm.Enabled = false;
            cmbCommProtocol.Enabled = false;
            cmbPowerSupply.Enabled = false;
            // A non-editable version combo is disabled on both paths.
            if(!_isVersionEditable)
            {
                cmbVersion.Enabled = false;
            }

            if (onlinePathSelected)
            {
                // Online, the Standard controls are greyed out unless the standard is editable.
                if (!_isStandardEditable)
                {
                    cmbStandard.Enabled = false;
                    cmbStandard.BackColor = SystemColors.Control;
                    txtStandard.Enabled = false;
                    txtStandard.BackColor = SystemColors.Control;    
                }
                // Online, an editable version is also disabled, so together with the check above
                // cmbVersion ends disabled in either case on this path.
                if (_isVersionEditable)
                {
                    cmbVersion.Enabled = false;
                    cmbVersion.BackColor = SystemColors.Control;
                    txtVersion.Enabled = false;
                    txtVersion.BackColor = SystemColors.Control;
                }
                txtRelayName.ForeColor = Color.Black;

                // Online, the analog, binary and protocol fields are all made read-only and greyed
                // out.
                cmbAnalogInputOutput.BackColor = SystemColors.Control;
                cmbBinaryInputOutput.BackColor = SystemColors.Control;
                txtAnalogInputOutput.BackColor = SystemColors.Control;
                txtBinaryInputOutput.BackColor = SystemColors.Control;
                txtAnalogInputOutput.Enabled = false;
                txtBinaryInputOutput.Enabled = false;
                cmbCommProtocol.Enabled = false;
                cmbCommProtocol.BackColor = SystemColors.Control;
                txtCommProtocol.Enabled = false;
                txtCommProtocol.BackColor = SystemColors.Control;
            }
            else
            {
                // Offline, analog and protocol input are re-enabled, while binary I/O stays
                // disabled.
                txtAnalogInputOutput.Enabled = true;
                cmbAnalogInputOutput.Enabled = true;

                cmbCommProtocol.Enabled = true;
                cmbCommProtocol.BackColor = Color.White;
                txtCommProtocol.Enabled = true;
                txtCommProtocol.BackColor = Color.White;

                cmbBinaryInputOutput.BackColor = SystemColors.Control;
                txtBinaryInputOutput.BackColor = SystemColors.Control;
                txtBinaryInputOutput.Enabled = false;

                if (nso.Dso.HasProperty("IEDType"))
                {
                    // A case-insensitive match on "REJ601"; in this branch the Standard combo is
                    // enabled but keeps the Control background.
                    if (string.Compare(nso.Dso.GetPropertyValue("IEDType").ToString(),"REJ601",StringComparison.InvariantCultureIgnoreCase) == 0 )
                    {
                        txtStandard.Enabled = true;
                        txtStandard.BackColor = Color.White;
                        cmbStandard.Enabled = true;
                        cmbStandard.BackColor = SystemColors.Control;
                        txtVersion.Enabled = true;
                        cmbVersion.Enabled = true;
                        cmbVersion.BackColor = Color.White;
                    }
                    else
                    {
                        //auto populate Standard field - Start
                        txtStandard.Enabled = true;
                        // For other IED types, Standard and Version are editable with white text
                        // boxes.
                        txtStandard.BackColor = Color.White;
                        cmbStandard.Enabled = true;
                        //auto populate Standard field - end
                        txtVersion.Enabled = true;
                        txtVersion.BackColor = Color.White;
                        cmbVersion.Enabled = true;                      
                        txtRelayName.ForeColor = SystemColors.WindowText;
                    }
                }
            }

        }

        /// <summary>
        /// This method is used to form the product type code based on the IED type.
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        private string FormProductTypeCode(IPCMNavigatorStructureObject nso)
        {
            // Returns an empty string when the IEDType property is absent.
            string returnString = string.Empty;

            if (nso.Dso.HasProperty("IEDType"))
            {
                returnString = nso.Dso.GetPropertyValue("IEDType").ToString();
            }

            return returnString;
        }

        /// <summary>
        /// This method is used to change the SCL version defined in the file.
        /// </summary>
        /// <param name="fileLocation">CID file path</param>
        /// <returns>bool</returns>
        private bool ChangeSCLVersion(string fileLocation)
        {
            // Rewrites the root element's attributes, replacing "2006" with "2003", and saves the
            // file only if something changed.
            XmlDocument loadXml = new XmlDocument();
            XmlElement newNode = null;
            string newAttr = "";
            XmlAttribute attrNode;
            bool isSclPresent = false;
            try
            {
                loadXml.Load(fileLocation);

                // A clone of the root keeps the original attributes to iterate while the live
                // root's attributes are removed and re-appended in their original order.
                newNode = (XmlElement)loadXml.DocumentElement.Clone();

                loadXml.DocumentElement.RemoveAllAttributes();

                foreach (XmlAttribute element in newNode.Attributes)
                {
                    // A substring match, so any attribute containing "2006" is changed, and
                    // Replace alters every occurrence, e.g. "x2006" → "x2003".
                    if (element.Value.Contains("2006"))
                    {
                        attrNode = (XmlAttribute)element.Clone();
                        newAttr = element.Value;
                        attrNode.Value = newAttr.Replace("2006", "2003");
                        loadXml.DocumentElement.Attributes.Append(attrNode); 
                        isSclPresent = true;
                        // Each changed attribute is logged under the Exception category.
                        new PCMToolMessage("Changed SCL version.", Category.Exception);
                    }
                    else
                    {
                        // Unchanged attributes are re-appended as clones so the root keeps all of
                        // them.
                        attrNode = (XmlAttribute)element.Clone();
                        loadXml.DocumentElement.Attributes.Append(attrNode);
                    }
                }

                // The file is written only when at least one attribute changed; otherwise it is
                // left untouched.
                if (isSclPresent)
                {
                    loadXml.Save(fileLocation);    
                }

             }
            catch
            {
                // The bare rethrow keeps the original exception and its stack trace.
                throw;
            }
            // True means the file was rewritten.
            return isSclPresent;
        }
       
        /// <summary>
        /// This method will populate the software version in combo box, if the IED is desktop and path selected is online.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.EventArgs</param>
        private void VersionSelectionPage_Enter(object sender, System.EventArgs e)
        {
            // Reads the same file as ReadXMLpageChanges, but collects the distinct non-empty
            // InnerText of each Version element rather than its Name attribute.
            string strFilePath = string.Empty;
            XmlDocument objDocument = new XmlDocument();
            List<string> objListVersion = new List<string>();
            XmlNodeList objNodeList = null;
            string strXpath = string.Empty;
            try
            {
                // Same Location rule; its failure and every other failure become a
                // PCMToolException in the catch below.
                if (nso.Dso.HasProperty("Location") && !string.IsNullOrEmpty(nso.Dso.GetPropertyValue("Location").ToString()))
                {
                    strFilePath = nso.Dso.GetPropertyValue("Location") + @"\ConnPackInputFiles.xml";
                }
                else
                {
                    //throw new exception.
                    throw new Exception();
                }

                //Load XML file.
                objDocument.Load(strFilePath);

                strXpath = "//eCBConnPackInputFiles//IEDType[@name='" + nso.PCMObjectType.Name.ToString() + "']//AvailableSWVersions//Version";

                //Select nodes from xml
                objNodeList = objDocument.SelectNodes(strXpath);

                if (objNodeList != null)
                {
                    string strTemp;
                    foreach (XmlNode objNode in objNodeList)
                    {
                       strTemp = objNode.InnerText;

                        // Empty texts and repeats are skipped, so each version appears once.
                        if (!string.IsNullOrEmpty(strTemp) && !objListVersion.Contains(strTemp))
                        {
                            objListVersion.Add(strTemp);
                        }
                    }
                }
                else
                {
                    //IED Type currently using is not available in the XMl file throw exewption.
                    throw new Exception();
                }
            }
            catch
            {
                // When this throws, ResetWindowSize below is skipped.
                throw new PCMToolException("Available Version information not avilable");
            }

            // Runs only after the XML read succeeds.
            ResetWindowSize(sender);
        }        

        #endregion //CompositionSelection Reading
    }
}
