/*
 * Generates the IED configuration in the wizard and checks the order-code fields the user picks.
 * GenerateIedConfiguration builds a list of function names, either from the caller or from the SCL
 * data file read by GetFunctionListFromAd. It adds the mandatory function blocks and passes the
 * list to the preconfiguration step, while a timer refreshes a progress dialog whose close event
 * runs m_ProgressDialogUI_ev_CloseForm. CheckFieldValidity and CheckRuleValidity_REF601 compare
 * the combo box values with the order-number rules and mark fields valid or invalid. Once
 * IsValidCompositionCodeFields finds no yellow field, they resolve the option-set configuration
 * and the product type code on nso. GetHousingName and IsMatch are helpers for these paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using System.ComponentModel;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using System.Xml;
using System.Xml.Serialization;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using System.Linq;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    /// <summary>
    /// The concrete class for the COUGAR Configuration Wizard.
    /// </summary>
    public partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard
    {
        /// <summary>
        /// Returns true only when PopulateCDSWithPreConfiguration reports success, and any
        /// exception in the try block becomes false. The list is passed by ref because it can be
        /// replaced by the one read from the data file, and the caller then sees the new list. The
        /// progress dialog, its timer and the cursor are set up before the try block and torn down
        /// after it on every outcome.
        /// </summary>
        private bool GenerateIedConfiguration(ref List<string> l_ProductTypeCodeFunctions, string t_Configuration, string t_HousingName, OptionSetConfiguration osc)
        {
            string sThirdPartyADFile = string.Empty;
            string sConfigurationProperty = "ConfigurationProperty";
            string sACTTableName = "ACTTable";
            // Set to true only when the basic configuration file is loaded. It is passed as the
            // last argument to PopulateCDSWithPreConfiguration.
            bool overwriteACT = false;
            string fileName = string.Empty;
            // Start time for the elapsed-time info message written just before the
            // preconfiguration step.
            DateTime start = System.DateTime.Now;
            System.Xml.XmlDocument sourceData = new System.Xml.XmlDocument();
            // With no resolver, loading the document does not fetch external DTDs or entities.
            sourceData.XmlResolver = null;
            System.Xml.XmlNode actGraphicalNode = null;
            string ADFilePath = "";
            bool returnValue = false;
            // onGoingOperation accumulates status text. A failed or ready suffix is appended at
            // the end, and the whole string is then shown in lbl_ocFuncs.
            onGoingOperation += resourceManager.GetString("generatingFunctions");
            ProgressDialog dlg = null;
            progress = null;
            System.Threading.TimerCallback timerCallback = null;
            System.Threading.Timer timer = null;
            string MandatoryFBNames;
            //Displaying the indicator
            ConPackUtilities.ConPackUtilities.SetADModulesFilePath(nso, " ");

            // The modules file name depends on the option-set configuration. osc is passed by ref,
            // so this call can replace osc for the rest of this method.
            fileName = ConPackUtilities.ConPackUtilities.OrderNumber.GetProdTypeCodeConfigurationModulesFileName(nso, ref osc);
            // The comma-separated mandatory function-block names are kept on the object under
            // MandatoryFBs. The property spec is created on first use so the set below has a spec
            // to write into.
            MandatoryFBNames = ConPackUtilities.ConPackUtilities.GetMandatoryFBNames(nso, fileName);
            if (!nso.Dso.HasProperty("MandatoryFBs"))
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("MandatoryFBs", typeof(string)));
            }
            nso.Dso.SetPropertyValue("MandatoryFBs", MandatoryFBNames);
            // Both branches build the same dialog and register the cancel handler. They differ in
            // the timer period (1000 ms online, 1 ms offline) and in whether the label and the
            // wait cursor are set now.
            if (onlinePathSelected == true)
            {
                dlg = new ProgressDialog((Form)parentWizard);
                progress = new ProgressIndication(ref dlg, 1, nso.PCMObjectType.Name + " - " + resourceManager.GetString("generatingOrderCodeFunctionsCaption"), resourceManager.GetString("generatingOrderCodeFunctionsHeaderPleaseWait"), resourceManager.GetString("generatingOrderCodeFunctions"));
                //Registering an event for the close F=from that is called when the user presses the cancel button.
                progress._progress.m_ProgressDialogUI.ev_CloseForm += new ProgressDialogUI.closeForm(m_ProgressDialogUI_ev_CloseForm);
                timerCallback = new System.Threading.TimerCallback(progress.UpdateIndication);
                // The timer calls progress.UpdateIndication on a thread-pool thread, first at once
                // (due time 0) and then every second, until it is disposed near the end of the
                // method.
                timer = new System.Threading.Timer(timerCallback, null, 0, 1000);
                this.lbl_ocFuncs.Text = onGoingOperation;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                System.Windows.Forms.Cursor.Show();
            }
            else
            {
                dlg = new ProgressDialog((Form)parentWizard);
                progress = new ProgressIndication(ref dlg, 1, nso.PCMObjectType.Name + " - " + resourceManager.GetString("generatingOrderCodeFunctionsCaption"), resourceManager.GetString("generatingOrderCodeFunctionsHeaderPleaseWait"), resourceManager.GetString("generatingOrderCodeFunctions"));
                //Registering an event for the close F=from that is called when the user presses the cancel button.
                progress._progress.m_ProgressDialogUI.ev_CloseForm += new ProgressDialogUI.closeForm(m_ProgressDialogUI_ev_CloseForm);
                timerCallback = new System.Threading.TimerCallback(progress.UpdateIndication);
                // A period of 1 ms, so the indication is refreshed as often as the timer can fire.
                timer = new System.Threading.Timer(timerCallback, null, 0, 1);
                this.lbl_ocFuncs.Text = "";
            }
            try
            {
                // A non-empty list from the caller is used as it is. Only an empty list makes the
                // method work out the data file path and read the functions itself.
                if (l_ProductTypeCodeFunctions.Count == 0)
                {
                    //Add ad file location to the object
                    ADFilePath = nso.Dso.GetPropertyValue("ADFileLocation").ToString() + "\\ad.xml";
                    // The path from the option-set configuration replaces the one built from
                    // ADFileLocation just above. It is stored on the object for the later steps.
                    ADFilePath = ConPackUtilities.ConPackUtilities.OrderNumber.GetProdTypeCodeConfigurationFileName(nso, ref osc);

                    ConPackUtilities.ConPackUtilities.SetADFilePath(nso, ADFilePath);

                    // check if basic configuration is available to use. for those configurations we need to add the added function types to the 
                    // ad.xml. now load the basic configuration

                    if (onlinePathSelected == false && cmbBasicConfUpload.SelectedItem.ToString().ToUpper() == "YES")
                    {
                        // The basic configuration upload applies only offline with YES selected.
                        // When the basic configuration file is absent, the functions come from the
                        // data file and an error message is logged, so generation goes on without
                        // it.
                        if (File.Exists(sThirdPartyADFile) == false)
                        {
                            l_ProductTypeCodeFunctions = GetFunctionListFromAd(ADFilePath);
                            new PCMToolMessage(resourceManager.GetString("BasicConfigFileMissing"), Category.Error);
                        }
                        else
                        {
                            // When the file is present, its ACT graphical part is loaded and
                            // stored, and overwriteACT tells the preconfiguration step to use it.
                            // DR.LLN0 is added once, in the same device-dot-node form that
                            // GetFunctionListFromAd produces.
                            overwriteACT = true;
                            if (!l_ProductTypeCodeFunctions.Contains("DR.LLN0"))
                            {
                                l_ProductTypeCodeFunctions.Add("DR.LLN0");
                            }
                            sourceData.Load(sThirdPartyADFile);
                            // SelectSingleNode returns null when the
                            // BasicConfiguration/ACTGraphical element is missing. Reading InnerXml
                            // below then throws, and the catch turns that into a false result.
                            actGraphicalNode = sourceData.SelectSingleNode("/BasicConfiguration/ACTGraphical");

                            // The ACTTable table and its ConfigurationProperty spec are created on
                            // first use so the value can be written. Later runs overwrite the
                            // stored XML.
                            if (nso.Dso.HasPropertyTable(sACTTableName) == false)
                            {
                                nso.Dso.CreatePropertyTable(sACTTableName);
                            }
                            if (nso.Dso.HasProperty(sConfigurationProperty, sACTTableName) == false)
                            {
                                nso.Dso.CreatePropertySpec(new PropertySpec(sConfigurationProperty, typeof(string)), sACTTableName);
                            }
                            nso.Dso.SetPropertyValue(sConfigurationProperty, sACTTableName, actGraphicalNode.InnerXml);
                        }
                    }
                    else
                    {
                        l_ProductTypeCodeFunctions = GetFunctionListFromAd(ADFilePath);
                    }
                }

                // Add these extra function type to the conf data (ad xml file)
                string[] configurationModules = null;

                List<string> newFunctionTypes = new List<string>();

                // Mandatory function blocks are added only when the CommProtocol field is marked
                // valid and an ADModulesFile value is set. With an empty MandatoryFBNames nothing
                // is added.
                if (ValidCompositionCodeFields[(int)OrderNumber.FieldType.CommProtocol] && nso.Dso.GetPropertyValue("ADModulesFile") != null)
                {
                    if (string.IsNullOrEmpty(MandatoryFBNames) == false)
                    {
                        // Example: "A,B,A" splits into A, B, A and the loop keeps A and B. Names
                        // are not trimmed, so "A, B" would keep " B" with its leading space.
                        configurationModules = MandatoryFBNames.Split(',');

                        foreach (string FBTypeName in configurationModules)
                        {
                            if (!newFunctionTypes.Contains(FBTypeName))
                            {
                                newFunctionTypes.Add(FBTypeName);
                            }
                        }

                        // The display names are mapped to internal type names through the data
                        // file. Each one missing from the function list is appended, so repeated
                        // runs add no duplicates.
                        newFunctionTypes = ConPackUtilities.ConPackUtilities.GetFBInternalTypeNames(ADFilePath, newFunctionTypes);
                        foreach (string FBInternalTypeName in newFunctionTypes)
                        {
                            if (!l_ProductTypeCodeFunctions.Contains(FBInternalTypeName))
                            {
                                l_ProductTypeCodeFunctions.Add(FBInternalTypeName);
                            }
                        }
                    }
                }

                ConPackUtilities.OrderNumber _act = new ConPackUtilities.OrderNumber();
                // Runs the sub-type configuration step on nso before the FB configuration path is
                // resolved.
                _act.CreateSubTypeConfFile_FromAd(nso);

                // The literal REF601_CONF is both the property table name and the fallback path.
                // It is replaced by the table's ADFileLocation value when the table, the property
                // and a non-null value all exist.
                string FBConfigurationFilePath = "REF601_CONF";
                if (nso.Dso.HasPropertyTable(FBConfigurationFilePath) && nso.Dso.HasProperty("ADFileLocation", FBConfigurationFilePath) && nso.Dso.GetPropertyValue("ADFileLocation", FBConfigurationFilePath) != null)
                {
                    FBConfigurationFilePath = nso.Dso.GetPropertyValue("ADFileLocation", FBConfigurationFilePath).ToString();
                }

                // SetAttributes replaces the file's attributes with Archive alone, which also
                // clears ReadOnly or Hidden. A missing file throws, and the method then returns
                // false.
                File.SetAttributes(FBConfigurationFilePath, FileAttributes.Archive);
                new PCMToolMessage("Time taken in Generate IED Config" + (System.DateTime.Now - start).ToString(), Category.Info);
                // The boolean result becomes the method's return value and selects the ready or
                // failed indication below.
                returnValue = conpackUtilities.PopulateCDSWithPreConfiguration(nso, l_ProductTypeCodeFunctions, t_HousingName, FBConfigurationFilePath, null, true, false, overwriteACT);

            }
            catch (Exception error)
            {
                // Errors are not rethrown. They show up only as a false return and the failed
                // indication.
                returnValue = false;
            }

            // Cancellation is checked first, so a cancelled run shows the cancelled text even when
            // returnValue is false. ExitIndication runs only on success, and the scan button is
            // re-enabled only on failure.
            if (ConfGenerationCancelOperation == true)
            {
                progress.StopIndication(resourceManager.GetString("generatingOrderCodeFunctionsHeaderCancelled"), resourceManager.GetString("generatingOrderCodeFunctionsCancelled"));
            }
            else if (returnValue == false)
            {
                onGoingOperation += resourceManager.GetString("generatingFailed");
                if (onlinePathSelected == true)
                {
                    //Display the indicator
                    progress.StopIndication(resourceManager.GetString("generatingOrderCodeFunctionsHeaderFailed"), resourceManager.GetString("generatingOrderCodeFunctionsFailed"));
                }
                else
                {
                    //Display the indicator
                    progress.StopIndication(resourceManager.GetString("generatingOrderCodeFunctionsHeaderFailed"), resourceManager.GetString("generatingOrderCodeFunctionsFailed"));
                }

                this._scanButtonEnabled = true;
            }
            else
            {
                onGoingOperation += resourceManager.GetString("ready");
                if (onlinePathSelected == true)
                {
                    //Display the indicator
                    progress.StopIndication(resourceManager.GetString("generatingOrderCodeFunctionsHeaderReady"), resourceManager.GetString("generatingOrderCodeFunctionsReady"));
                }
                else
                {
                    //Display the indicator
                    progress.StopIndication(resourceManager.GetString("generatingOrderCodeFunctionsHeaderReady"), resourceManager.GetString("generatingOrderCodeFunctionsReady"));
                }

                progress.ExitIndication();
            }

            // Disposing the timer stops further UpdateIndication callbacks. On every path the
            // label then gets the accumulated status and the cursor goes back to the arrow.
            timer.Dispose();
            progress = null;
            timerCallback = null;
            this.lbl_ocFuncs.Text = onGoingOperation;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            System.Windows.Forms.Cursor.Show();
            return returnValue;
        }

        /// <summary>
        /// Runs when the progress dialog raises its close event on cancel. It re-enables the
        /// composition page and, if no composition code has been generated yet, keeps the wizard's
        /// Next button disabled.
        /// </summary>
        void m_ProgressDialogUI_ev_CloseForm()
        {
            this.CompositionSelectionPage.Enabled = true;
            //q731559
            if (!this.isCompositionCodeGeneratedAtleastOnce)
            {
                this.parentWizard.EnableNextButton = Crownwood.DotNetMagic.Controls.Status.No;
            }
        }

        /// <summary>
        /// Reads the SCL file and returns one name per logical node, in the form device instance, a
        /// dot, then prefix, class and instance. LN0 entries come first, then LN entries.
        /// Duplicates are kept, and a file with no matches gives an empty list. A load failure is
        /// rethrown as a plain Exception naming the file, without the inner exception.
        /// </summary>
        private List<string> GetFunctionListFromAd(string t_ConfDataTypeFileName)
        {
            List<string> configurationModules = null;
            XmlDocument doc = null;

            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.PreserveWhitespace = false;
                doc.Load(t_ConfDataTypeFileName);
            }
            catch
            {
                throw new Exception("Could not load " + t_ConfDataTypeFileName);
            }

            // Example: an LDevice with inst "LD0" holding an LN0 with lnClass "LLN0" and an empty
            // inst gives "LD0.LLN0". LN0 nodes use no prefix, and a missing attribute adds an
            // empty string.
            string xpath = "/SCL/IED/AccessPoint/Server/LDevice/LN0";
            XmlNodeList lnDataList = XMLHandler.GetXPathNodes(doc, xpath);
            configurationModules = new List<string>();
            string lnClass, lln0Inst, lnInst, prefix;
            foreach (XmlNode lnData in lnDataList)
            {
                lln0Inst = lnClass = lnInst = prefix = "";

                if (lnData.ParentNode.Attributes["inst"] != null)
                {
                    lln0Inst = lnData.ParentNode.Attributes["inst"].Value.ToString();
                }
                if (lnData.Attributes["lnClass"] != null)
                {
                    lnClass = lnData.Attributes["lnClass"].Value.ToString();
                }
                if (lnData.Attributes["inst"] != null)
                {
                    lnInst = lnData.Attributes["inst"].Value.ToString();
                }
                configurationModules.Add(lln0Inst + "." + lnClass + lnInst);
            }

            // Example: an LN with prefix "PH", lnClass "PTOC" and inst "1" under an LDevice with
            // inst "LD0" gives "LD0.PHPTOC1".
            xpath = "/SCL/IED/AccessPoint/Server/LDevice/LN";
            lnDataList = XMLHandler.GetXPathNodes(doc, xpath);
            foreach (XmlNode lnData in lnDataList)
            {
                lln0Inst = lnClass = lnInst = prefix = lln0Inst = "";

                string lDeviceInst = "";
                if (lnData.ParentNode.Attributes["inst"] != null)
                {
                    lDeviceInst = lnData.ParentNode.Attributes["inst"].Value.ToString();
                }
                if (lnData.Attributes["prefix"] != null)
                {
                    prefix = lnData.Attributes["prefix"].Value.ToString();
                }
                if (lnData.Attributes["lnClass"] != null)
                {
                    lnClass = lnData.Attributes["lnClass"].Value.ToString();
                }
                if (lnData.Attributes["inst"] != null)
                {
                    lnInst = lnData.Attributes["inst"].Value.ToString();
                }
                configurationModules.Add(lDeviceInst + "." + prefix + lnClass + lnInst);
            }
            lnDataList = null;
            doc = null;
            return configurationModules;
        }

        private bool SetObjectProductTypeCode()
        {
            string t_OrderCode = "";
            List<string> functions = new List<string>();

            if (t_OrderCode != "" && functions.Count == 0)
            {
                string prodCode = this.Form_ProductTypeCode();
                nso.Dso.SetPropertyValue("ProductTypeCode", prodCode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the basic unit's Name followed by its Type, or an empty string when no unit is
        /// found. An empty code takes the unit held in cmbBasicUnit.Tag, and a failed cast leaves
        /// none.
        /// </summary>
        private string GetHousingName(string t_ProductTypeCode)
        {
            //get the basic unit from the list
            BasicUnitData basicunit = null;
            string housingName = "";
            if (t_ProductTypeCode == "")
            {
                try
                {
                    basicunit = (BasicUnitData)this.cmbBasicUnit.Tag;
                }
                catch
                {
                    basicunit = null;
                }
            }
            else
            {
                string basicunitCode = "";
                string[] t_orderCode = new string[0];
                if (t_ProductTypeCode != "")
                {
                    // Example: "ABC + D + E" splits on '+', and the first part, trimmed to "ABC",
                    // is the basic unit code.
                    t_orderCode = t_ProductTypeCode.Split('+');
                }
                if (t_orderCode.Length > 0)
                {
                    basicunitCode = t_orderCode[0].Trim();
                }
                // break leaves only the inner loop. The search goes on through later product type
                // codes, so the last matching unit wins.
                foreach (ProductTypeCodeData ptc in this.l_ProductTypeCodes)
                {
                    foreach (BasicUnitData bu in ptc.BasicUnits)
                    {
                        if (bu.BasicUnitCode == basicunitCode)
                        {
                            basicunit = bu;
                            break;
                        }
                    }
                }
            }
            if (basicunit != null)
            {
                housingName = basicunit.Name + basicunit.Type;
            }
            return housingName;
        }

        /// <summary>
        /// A key press selects the item whose text equals that character in upper case. e.Handled
        /// is set on every key, so no typed character reaches the combo box text.
        /// </summary>
        private void cmbBasicConfUpload_KeyPress(object sender, KeyPressEventArgs e)
        {
            int index = cmbBasicConfUpload.FindStringExact(e.KeyChar.ToString().ToUpper());
            if (index >= 0)
            {
                cmbBasicConfUpload.SelectedIndex = index;
                cmbBasicConfUpload.SelectAll();
            }
            e.Handled = true;
        }

        #region Fields Validation

        /// <summary>
        /// Empty text disables Next and returns false without touching ValidCompositionCodeFields.
        /// Otherwise the field's flag, indexed by the field type's numeric value, is set from the
        /// library check: a true result stores false and a false result stores true. The return
        /// value reflects only this field, not the whole composition code.
        /// </summary>
        private bool CheckFieldValidity(OrderNumber.FieldType type, string text)
        {
            bool IsCodeValid = false;

            if (text == "")
            {
                this.parentWizard.EnableNextButton = Status.No;
                return false;
            }

            if (ConPackUtilities.ConPackUtilities.OrderNumber.CheckFieldValidity(type, text))
            {
                ValidCompositionCodeFields[Convert.ToUInt16(type)] = false;
            }
            else
            {
                IsCodeValid = true;
                ValidCompositionCodeFields[Convert.ToUInt16(type)] = true;

            }
            //Finally
            if (IsValidCompositionCodeFields())
            {
                // When no field is yellow, the product code is stored on nso even if no
                // configuration is found. With a product type code list loaded, the code is
                // rebuilt by FormProductTypeCode. Otherwise the code from the fields is kept, and
                // the configuration is looked up from the order number and the connectivity
                // package path.
                OptionSetConfiguration osc=null;
                string productCode = GetCompositionCodeFromFields();
                if (ConPackUtilities.ConPackUtilities.OrderNumber.l_ProductTypeCodes != null)
                { 
                    productCode = this.FormProductTypeCode(nso);
                    new PCMToolMessage(productCode, Category.Info);
                    osc = ConPackUtilities.ConPackUtilities.OrderNumber.GetValidOptionsConfiguration(productCode);
                }
                else
                {

                    osc = ConPackUtilities.ConPackUtilities.OrderNumber.GetConfiguration_of_OrderCode(nso,ConPackUtilities.ConPackUtilities.OrderNumber.Get(), this.ConnectivityPackagePath);
                }

                if (osc == null)
                {
                    new PCMToolMessage("Configuration not found", Category.Info);
                }

                nso.Dso.SetPropertyValue("ProductTypeCode", productCode);
            }

            return IsCodeValid;
        }

        /// <summary>
        /// Dispatches only to the REF601 rule set and passes the ref parameters on unchanged.
        /// </summary>
        private void CheckRuleValidity(OrderNumber.FieldType type, ref ComboBox cmbCtrl, ref WTextBox txtCtrl)
        {
            this.CheckRuleValidity_REF601(type, ref cmbCtrl, ref txtCtrl);
        }

    #region CheckRuleValidity_REF601

        /// <summary>
        /// Checks the five coded fields together against the order-number rules and colours the
        /// other fields valid or invalid. The serial communication and power supply fields are not
        /// checked here, but their colours still count in IsValidCompositionCodeFields.
        /// </summary>
        private void CheckRuleValidity_REF601(OrderNumber.FieldType type, ref ComboBox cmbCtrl, ref WTextBox txtCtrl)
        {
            string standardCode = "";
            string validstandard = "";
            int section = 0;
            int field = 0;
            // Each pair equals the offset and length of the edited field's slice in the
            // eight-character rule used below: Standard 0,1; analog 1,2; binary 3,2; comm protocol
            // 5,1; version 6,2. The pair is passed to GetClosestValidStandardRule, and other field
            // types leave both values at 0.
            switch (type)
            {
                case OrderNumber.FieldType.Standard:
                    section = 0;
                    field = 1;
                    break;
                case OrderNumber.FieldType.AnalogInputsOutputs:
                    section = 1;
                    field = 2;
                    break;
                case OrderNumber.FieldType.BinaryInputsOutputs:
                    section = 3;
                    field = 2;
                    break;
                case OrderNumber.FieldType.CommProtocol:
                    section = 5;
                    field = 1;
                    break;
                case OrderNumber.FieldType.Version:
                    section = 6;
                    field = 2;
                    break;
            }

            switch (type)
            {
                case OrderNumber.FieldType.Standard:
                case OrderNumber.FieldType.AnalogInputsOutputs:
                case OrderNumber.FieldType.BinaryInputsOutputs:
                case OrderNumber.FieldType.CommProtocol:
                case OrderNumber.FieldType.Version:
                    // Example: Standard "A", analog "BC", binary "DE", comm protocol "F" and
                    // version "NH" give "ABCDEFNH", laid out like the rule slices. A valid code
                    // marks the fields valid and leaves validstandard empty, so the next switch
                    // does nothing.
                    standardCode = this.cmbStandard.Text + this.cmbAnalogInputOutput.Text + this.cmbBinaryInputOutput.Text + this.cmbCommProtocol.Text + this.cmbVersion.Text;
                    if (ConPackUtilities.ConPackUtilities.OrderNumber.IsValidStandard(standardCode) == false)
                    {
                        validstandard = ConPackUtilities.ConPackUtilities.OrderNumber.GetClosestValidStandardRule(section, field, standardCode);
                    }
                    else
                    {
                        //q731661 
                        this.IndicateValid(ref cmbStandard, ref txtStandard);
                        this.IndicateValid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        this.IndicateValid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);

                        // The comm protocol field is marked valid only for versions NH, BH, NI or
                        // BI. For other versions its colour is left as it was.
                        if (this.cmbVersion.Text.Equals("NH") || this.cmbVersion.Text.Equals("BH") || this.cmbVersion.Text.Equals("NI") || this.cmbVersion.Text.Equals("BI"))
                        {
                            this.IndicateValid(ref cmbCommProtocol, ref txtCommProtocol);
                        }

                        this.IndicateValid(ref cmbVersion, ref txtVersion);
                    }

                    break;
            }

            switch (type)
            {
                case OrderNumber.FieldType.Standard:
                    // Each case compares every field except the edited one with its slice of the
                    // closest rule, and the edited field keeps its colour. A rule of any length
                    // other than eight characters skips the comparison.
                    if (validstandard.Length == 8)
                    {
                        if (!this.IsMatch(validstandard.Substring(1, 2), this.cmbAnalogInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(3, 2), this.cmbBinaryInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(6, 2), this.cmbVersion.Text))
                        {
                            this.IndicateInvalid(ref cmbVersion, ref txtVersion);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbVersion, ref txtVersion);
                        }
                        // The comm protocol is compared only for versions NH and BH.
                        if (this.cmbVersion.Text.Equals("NH") || this.cmbVersion.Text.Equals("BH"))
                        {
                            if (!this.IsMatch(validstandard.Substring(5, 1), this.cmbCommProtocol.Text))
                            {
                                this.IndicateInvalid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                            else
                            {
                                this.IndicateValid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                        }
                    }
                    break;
                case OrderNumber.FieldType.AnalogInputsOutputs:
                    if (validstandard.Length == 8)
                    {
                        if (!this.IsMatch(validstandard.Substring(0, 1), this.cmbStandard.Text))
                        {
                            this.IndicateInvalid(ref cmbStandard, ref txtStandard);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbStandard, ref txtStandard);
                        }
                        if (!this.IsMatch(validstandard.Substring(3, 2), this.cmbBinaryInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(6, 2), this.cmbVersion.Text))
                        {
                            this.IndicateInvalid(ref cmbVersion, ref txtVersion);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbVersion, ref txtVersion);
                        }
                        if (this.cmbVersion.Text.Equals("NH") || this.cmbVersion.Text.Equals("BH"))
                        {
                            if (!this.IsMatch(validstandard.Substring(5, 1), this.cmbCommProtocol.Text))
                            {
                                this.IndicateInvalid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                            else
                            {
                                this.IndicateValid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                        }
                    }
                    break;
                case OrderNumber.FieldType.BinaryInputsOutputs:
                    if (validstandard.Length == 8)
                    {
                        if (!this.IsMatch(validstandard.Substring(0, 1), this.cmbStandard.Text))
                        {
                            this.IndicateInvalid(ref cmbStandard, ref txtStandard);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbStandard, ref txtStandard);
                        }
                        if (!this.IsMatch(validstandard.Substring(1, 2), this.cmbAnalogInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(6, 2), this.cmbVersion.Text))
                        {
                            this.IndicateInvalid(ref cmbVersion, ref txtVersion);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbVersion, ref txtVersion);
                        }
                        if (this.cmbVersion.Text.Equals("NH") || this.cmbVersion.Text.Equals("BH"))
                        {
                            if (!this.IsMatch(validstandard.Substring(5, 1), this.cmbCommProtocol.Text))
                            {
                                this.IndicateInvalid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                            else
                            {
                                this.IndicateValid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                        }
                    }
                    break;
                // Here the edited field is the comm protocol itself, so no version condition
                // applies and only the other four fields are compared.
                case OrderNumber.FieldType.CommProtocol:
                    if (validstandard.Length == 8)
                    {
                        if (!this.IsMatch(validstandard.Substring(0, 1), this.cmbStandard.Text))
                        {
                            this.IndicateInvalid(ref cmbStandard, ref txtStandard);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbStandard, ref txtStandard);
                        }
                        if (!this.IsMatch(validstandard.Substring(1, 2), this.cmbAnalogInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(3, 2), this.cmbBinaryInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(6, 2), this.cmbVersion.Text))
                        {
                            this.IndicateInvalid(ref cmbVersion, ref txtVersion);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbVersion, ref txtVersion);
                        }
                    }
                    break;
                // With the version edited, the comm protocol check reads the version text already
                // in the combo box.
                case OrderNumber.FieldType.Version:
                    if (validstandard.Length == 8)
                    {
                        if (!this.IsMatch(validstandard.Substring(0, 1), this.cmbStandard.Text))
                        {
                            this.IndicateInvalid(ref cmbStandard, ref txtStandard);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbStandard, ref txtStandard);
                        }
                        if (!this.IsMatch(validstandard.Substring(1, 2), this.cmbAnalogInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbAnalogInputOutput, ref txtAnalogInputOutput);
                        }
                        if (!this.IsMatch(validstandard.Substring(3, 2), this.cmbBinaryInputOutput.Text))
                        {
                            this.IndicateInvalid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        else
                        {
                            this.IndicateValid(ref cmbBinaryInputOutput, ref txtBinaryInputOutput);
                        }
                        if (this.cmbVersion.Text.Equals("NH") || this.cmbVersion.Text.Equals("BH"))
                        {
                            if (!this.IsMatch(validstandard.Substring(5, 1), this.cmbCommProtocol.Text))
                            {
                                this.IndicateInvalid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                            else
                            {
                                this.IndicateValid(ref cmbCommProtocol, ref txtCommProtocol);
                            }
                        }
                    }
                    break;
            }

            // Re-evaluated after the recolouring. When every field is valid, the option-set
            // configuration is resolved, and Next is enabled only when one is found and no scan
            // has succeeded yet. Any yellow field disables Next. Unlike CheckFieldValidity, this
            // method does not write the product code to nso.
            if (IsValidCompositionCodeFields()) //just to update is valid
            {
                OptionSetConfiguration osc = null;
                string productCode = string.Empty;
                if (ConPackUtilities.ConPackUtilities.OrderNumber.l_ProductTypeCodes != null)
                {
                    productCode = ConPackUtilities.ConPackUtilities.OrderNumber.FormProductTypeCode();
                    new PCMToolMessage(productCode, Category.Info);
                    osc = ConPackUtilities.ConPackUtilities.OrderNumber.GetValidOptionsConfiguration(productCode);
                }
                else
                {

                    osc = ConPackUtilities.ConPackUtilities.OrderNumber.GetConfiguration_of_OrderCode(nso,ConPackUtilities.ConPackUtilities.OrderNumber.Get(), this.ConnectivityPackagePath);
                }
                if (osc != null)
                {
                    //q731559
                    if (!this.isScanSuccessfullAtleastOnce)
                    {
                        this.parentWizard.EnableNextButton = Crownwood.DotNetMagic.Controls.Status.Yes;
                    }
                    new PCMToolMessage("Configuration: " + osc.Name + "  " + "(" + osc.Description.Trim() + ")", Category.Info);
                }
                else
                {
                    new PCMToolMessage("Configuration not found", Category.Info);
                }
            }
            else
                this.parentWizard.EnableNextButton = Status.No;
        }

    #endregion CheckRuleValidity_REF601

        /// <summary>
        /// Treats each '#' in s1 as a wildcard for at most one character and everything else
        /// literally, and the pattern must match the whole of s2. Regex.Escape turns '#' into \#,
        /// which the Replace swaps for .? in the pattern. Example: s1 "A#" gives ^A.?$, which
        /// matches "A" and "AB" but not "ABC".
        /// </summary>
        private bool IsMatch(string s1, string s2)
        {
            string pattern =
                '^' + Regex.Escape(s1).Replace(@"\#", ".?") + '$';
            Regex reg = new Regex(pattern);

            return reg.IsMatch(s2);
        }

        /// <summary>
        /// A yellow background marks an invalid field, so the result is true only when none of the
        /// seven text boxes is yellow. The non-short-circuit &amp; reads every colour but gives the
        /// same result as &amp;&amp;.
        /// </summary>
        private bool IsValidCompositionCodeFields()
        {
            return ((txtStandard.BackColor != System.Drawing.Color.Yellow)
                & (txtAnalogInputOutput.BackColor != System.Drawing.Color.Yellow)
                & (txtBinaryInputOutput.BackColor != System.Drawing.Color.Yellow)
                & (txtSerialComm.BackColor != System.Drawing.Color.Yellow)
                & (txtCommProtocol.BackColor != System.Drawing.Color.Yellow)
                & (txtPowerSupply.BackColor != System.Drawing.Color.Yellow)
                & (txtVersion.BackColor != System.Drawing.Color.Yellow));
        }

        #endregion Fields Validation
    }
}
