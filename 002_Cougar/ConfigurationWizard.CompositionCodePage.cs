/*
 * Drives the composition-code page of the configuration wizard and turns the chosen code into a
 * generated IED configuration. CompositionCodePageInit creates the shared
 * ConPackUtilities.OrderNumber that the other methods read. It splits the default code into its
 * segments, shows each segment in a text box, a combo and a description label, and loads two
 * order-code tables from XML. PopulateCompositionCodeControls fills the combos from the lookup
 * tables and passes the same key lists to OrderNumber. GenerateConfiguration resolves an
 * option-set configuration from the code and writes order, version and standard properties onto
 * the structure object. On success, AddCommunicationStructure attaches that object under a
 * communication subnetwork. The onlinePathSelected, isScanSuccessfullAtleastOnce and
 * isCompositionCodeGeneratedAtleastOnce flags choose which of these branches run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Collections.Generic;

using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    using ConPackUtilities = DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities;

    /// <summary>
    /// Each string use in the Configuration Wizard must be added to the appropriate string resources file
    /// for use with localization.  The string resource tool is preferred for editing the resources file.
    /// </summary>
    public partial class ConfigurationWizard : WizardDialog, IPCMConfigurationWizard, IDisposable
    {
        void CompositionCodePageInit(string t_default_order_code)
        {
            // OrderNumber is static on ConPackUtilities, so the object created here is the one
            // that PopulateCompositionCodeControls and GenerateConfiguration later read and
            // change. This method must run before either of them.
            ConPackUtilities.OrderNumber = new OrderNumber();
            // Nine validity flags are created, and all of them start as false.
            ValidCompositionCodeFields = new Boolean[9];
            
            string sIEDPath = string.Empty;
            xDoc = new XmlDocument();
            // A null resolver stops the loaded XML from pulling in external DTDs or entities.
            xDoc.XmlResolver = null;
            string xmlFile = "REF601_1.0";
            try
            {
                // The XML tables are processed only until a scan has succeeded once. After that,
                // the tables already held in memory are reused.
                if (isScanSuccessfullAtleastOnce != true)
                {
                    ProcessXML();
                }

                // The argument passed in is replaced here by DefaultCompostionCode, so the rest of
                // the method works only on that stored default.
                t_default_order_code = DefaultCompostionCode;
                
                /******SET Default Composition Code to ALL THe Control**********/
                if (t_default_order_code.Length == CompositionrCodeLength && onlinePathSelected != true)
                {
                    // The order is required. OrderNumber is set first, then the controls are
                    // filled and locked, and only then are the rules initialised against the code
                    // that is now set.
                    ConPackUtilities.OrderNumber.Set(t_default_order_code);
                    SetDefaultOrderCodeToControls(t_default_order_code);
                    DisableCompositionCodeFields();
                    ConPackUtilities.OrderNumber.InitRules();

                    // IEDVariant is created with the value "IEC" only when the property is
                    // missing, so an existing value is never overwritten here.
                    if (nso.Dso.HasProperty("IEDVariant") != true)
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("IEDVariant", typeof(string)));
                        nso.Dso.SetPropertyValue("IEDVariant", "IEC");
                    }
                    sIEDPath = System.IO.Path.Combine(ConnectivityPackagePath, xmlFile + ".xml");
                    xDoc.Load(sIEDPath);
                    // Each query selects the Digit element at a fixed Location in the
                    // product-type-code XML and reads its Version and value attributes into a
                    // table. The table at 2+3 holds the analog inputs and the table at 4+5 holds
                    // the binary inputs and outputs.
                    AnalogInputs_Hashtable = this.xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '2+3']", new string[] { "Version", "value" });
                    BinaryInputsOutputs_Hashtable = this.xml_ReadOrderCodes(ref xDoc, "/ProductTypeCode/OrderCodes/Digit[@Location = '4+5']", new string[] { "Version", "value" });
                }
                // On the online path, the page is disabled and emptied until either a scan or a
                // generation has succeeded. This happens whether or not the default code matched
                // the expected length.
                if (onlinePathSelected == true && isCompositionCodeGeneratedAtleastOnce != true && isScanSuccessfullAtleastOnce != true)
                {
                    DisableCompositionCodeFields();
                    ClearCompositionNumberTextFields();
                    ClearCompositionCodeInfoLabels();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The code is cut at fixed positions, so it must be at least 16 characters long. For
        /// example, "ABCDEFGHIJKLMNOP" gives relay "ABCDEF", standard "G", analog "HI", binary
        /// "JK", serial "L", protocol "M", power "N" and version "OP". Each segment is also looked
        /// up in its description table. A segment with no entry makes the lookup or its ToString
        /// fail, and the exception reaches the caller.
        /// </summary>
        void SetDefaultOrderCodeToControls(string default_order_code)
        {
            string relay = string.Empty;
            string std = string.Empty;
            string ai = string.Empty;
            string bi = string.Empty;
            string si = string.Empty;
            string cp = string.Empty;
            string ps = string.Empty;
            string ver = string.Empty;

            //Populate the Data for Relay
            relay = default_order_code.Substring(0, 6);
            // The text box shows the relay segment trimmed, but the combo is matched against the
            // untrimmed six characters, so the combo keys must include any padding.
            this.txtRelayName.Text = relay.Trim();
            cmbIED.SelectedItem = relay;

            //Populate the Data for Standard
            std = default_order_code.Substring(6, 1);
            this.txtStandard.Text = std;
            this.cmbStandard.SelectedItem = std;
            this.lblStandardVal.Text = aStandard[std].ToString();

            //Populate the Data for Analog Input
            ai = default_order_code.Substring(7, 2);
            this.txtAnalogInputOutput.Text = ai;
            this.cmbAnalogInputOutput.SelectedItem = ai;
            this.lblAnalogInputOutputVal.Text = aAnalogInputsOutputs[ai].ToString();

            //Populate the Data for Binary Input
            bi = default_order_code.Substring(9, 2);
            this.txtBinaryInputOutput.Text = bi;
            this.cmbBinaryInputOutput.SelectedItem = bi;
            this.lblBinaryInputOutputVal.Text = aBinaryInputsOutputs[bi].ToString();

            //Populate the Data for Serial Communications
            si = default_order_code.Substring(11, 1);
            this.txtSerialComm.Text = si;
            this.cmbSerialComm.SelectedItem = si;
            this.lblSerialCommVal.Text = aSerialComm[si].ToString();

            //Populate the Data for Communications Protocols
            cp = default_order_code.Substring(12, 1);
            this.txtCommProtocol.Text = cp;
            this.cmbCommProtocol.SelectedItem = (object)cp;
            this.lblCommProtocolVal.Text = aCommProtocol[cp].ToString();

            //Populate the Data for Power Supply
            ps = default_order_code.Substring(13, 1);
            this.txtPowerSupply.Text = ps;
            this.cmbPowerSupply.SelectedItem = (object)ps;
            this.lblPowerSupplyVal.Text = aPowerSupply[ps].ToString();

            //Populate the Data for Version
            ver = default_order_code.Substring(14, 2);
            this.txtVersion.Text = ver;
            this.cmbVersion.SelectedItem = (object)ver;
            this.lblVersionVal.Text = aVersion[ver].ToString();
        }
        /// <summary>
        /// The combos are cleared first, so calling this again does not duplicate items. Each combo
        /// receives its table's keys in the order the table enumerates them.
        /// </summary>
        void PopulateCompositionCodeControls()
        {
            ClearCompositionNumberCombos();
            int iIndex = 0;

            asIED_arr = new string[aIED.Keys.Count];
            foreach (string sIED in aIED.Keys)
            {
                asIED_arr[iIndex] = sIED.ToString();
                iIndex++;
            }
            this.cmbIED.Items.AddRange(asIED_arr);

            asStandard_arr = new string[aStandard.Keys.Count];
            iIndex = 0;
            foreach (string sStd in aStandard.Keys)
            {
                asStandard_arr[iIndex] = sStd.ToString();
                iIndex++;
            }
            this.cmbStandard.Items.AddRange(asStandard_arr);

            asAnalogInputsOutputs_arr = new string[aAnalogInputsOutputs.Keys.Count];
            iIndex = 0;
            foreach (string sAi in aAnalogInputsOutputs.Keys)
            {
                asAnalogInputsOutputs_arr[iIndex] = sAi.ToString();
                iIndex++;
            }
            this.cmbAnalogInputOutput.Items.AddRange(asAnalogInputsOutputs_arr);

            asBinaryInputsOutputs_arr = new string[aBinaryInputsOutputs.Keys.Count];
            iIndex = 0;
            foreach (string sBi in aBinaryInputsOutputs.Keys)
            {
                asBinaryInputsOutputs_arr[iIndex] = sBi.ToString();
                iIndex++;
            }
            this.cmbBinaryInputOutput.Items.AddRange(asBinaryInputsOutputs_arr);

            asSerialComm_arr = new string[aSerialComm.Keys.Count];
            iIndex = 0;
            foreach (string sSc in aSerialComm.Keys)
            {
                asSerialComm_arr[iIndex] = sSc.ToString();
                iIndex++;
            }
            this.cmbSerialComm.Items.AddRange(asSerialComm_arr);

            asCommProtocol_arr = new string[aCommProtocol.Keys.Count];
            iIndex = 0;
            foreach (string sCp in aCommProtocol.Keys)
            {
                asCommProtocol_arr[iIndex] = sCp.ToString();
                iIndex++;
            }
            this.cmbCommProtocol.Items.AddRange(asCommProtocol_arr);

            asPowerSupply_arr = new string[aPowerSupply.Keys.Count];
            iIndex = 0;
            foreach (string sPs in aPowerSupply.Keys)
            {
                asPowerSupply_arr[iIndex] = sPs.ToString();
                iIndex++;
            }
            this.cmbPowerSupply.Items.AddRange(asPowerSupply_arr);

            asVersion_arr = new string[aVersion.Keys.Count];
            iIndex = 0;
            foreach (string sVer in aVersion.Keys)
            {
                asVersion_arr[iIndex] = sVer.ToString();
                iIndex++;
            }
            this.cmbVersion.Items.AddRange(asVersion_arr);
            // The same eight key arrays that fill the combos are handed to OrderNumber.
            // OrderNumber must therefore already exist, which CompositionCodePageInit ensures.
            ConPackUtilities.OrderNumber.SetIdentityStrings(asIED_arr, asStandard_arr, asAnalogInputsOutputs_arr, asBinaryInputsOutputs_arr,
                                                            asSerialComm_arr, asCommProtocol_arr, asPowerSupply_arr, asVersion_arr);
        }
        /// <summary>
        /// The logo folder is found by dropping the last two segments of the connectivity package
        /// path. For example, "C:\A\B\C\D" becomes "C:\A\B". If the path has a trailing separator,
        /// the empty last segment counts as one of the two, so "C:\A\B\" becomes "C:\A".
        /// </summary>
        void SetDRAVEVIOLogo()
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            char[] seps = sep.ToCharArray();
            string[] substrings = null;

            substrings = ConnectivityPackagePath.Split(seps);
            string DRAVEVIOPath = "";
            if (substrings.Length > 0)
            {
                DRAVEVIOPath = string.Join(sep, substrings, 0, substrings.Length - 2);
            }
            try
            {
                // The logo is expected at "FI IED Common\Configuration Wizard" below the derived
                // folder. It is shrunk to a 64 by 32 thumbnail.
                Image img = System.Drawing.Image.FromFile(Path.Combine(Path.Combine(Path.Combine(DRAVEVIOPath, "FI IED Common"), "Configuration Wizard"), "dravevio_logo.gif"));
                this.parentWizard.Picture = img.GetThumbnailImage(64, 32, null, new IntPtr());
            }
            catch
            {
                // If the image is missing or cannot be read, the wizard picture stays unchanged
                // and only an information message is created from the "wizPicNotFound" resource.
                PCMToolMessage PCMMessage = new PCMToolMessage(resourceManager.GetString("wizPicNotFound"), Category.Information);
            }
        }
        /// <summary>
        /// The relay image is named after the IEDType property with a ".jpg" extension and is
        /// scaled to the size of the current wizard picture. Any failure in loading or scaling
        /// falls back to the logo.
        /// </summary>
        void SetWizardRelayImage()
        {
            string IEDType = nso.Dso.GetPropertyValue("IEDType").ToString();
            try
            {
                Image img = System.Drawing.Image.FromFile(Path.Combine(ConnectivityPackagePath, IEDType + ".jpg"));
                // resize the image to fit the picture box
                Size sizeImg = parentWizard.Picture.Size;
                this.parentWizard.Picture = img.GetThumbnailImage(sizeImg.Width, sizeImg.Height, null, new IntPtr());
            }
            catch
            {
                SetDRAVEVIOLogo();
            }
        }
        /// <summary>
        /// The page flag and conpackUtilities.IsOnlineModeSelected are kept in step, so other code
        /// that reads either one sees the same mode.
        /// </summary>
        void ChangeOnlineOffline(bool onlineSelected)
        {
            this.onlinePathSelected = onlineSelected;
            if (this.onlinePathSelected)
            {
                this.conpackUtilities.IsOnlineModeSelected = true;
            }
            else
            {
                this.conpackUtilities.IsOnlineModeSelected = false;
            }
        }
        /// <summary>
        /// Get the structure protocol by searching object tree for a structure with protocol property.
        /// </summary>
        /// <param name="nso">nso</param>
        /// <returns>String</returns>
        string GetProtocol(IPCMNavigatorStructureObject nso)
        {
            //Structure Object
            IPCMNavigatorStructureObject tmpCommStructureObject = null;
            string retValue = "";
            // If the navigator already shows the communication structure, the object passed in is
            // used directly. Otherwise its counterpart in that structure must be found first.
            if (nso.Kernel.Navigator.ActiveStructure.Equals(DataStructureType.CommunicationTypeSystemStructure) == true)
            {
                tmpCommStructureObject = nso;
            }
            else
            {
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();

                IPCMNavigatorStructure structCommSys = null;
                foreach (IPCMNavigatorStructure structure in structures)
                {
                    if (structure.StructureType.Equals(DataStructureType.CommunicationTypeSystemStructure) == true)
                    {
                        structCommSys = structure;
                        break;
                    }
                }
                try
                {
                    // An object that is not part of the communication structure, or any exception
                    // while looking it up, gives "IEC61850" straight away without walking the
                    // tree.
                    if (((DataStructureObject)nso.Dso).DataStructureTypeCollection.Contains(DataStructureType.CommunicationTypeSystemStructure) == true)
                    {
                        tmpCommStructureObject = structCommSys.GetObject(nso.Dso);
                    }
                    else
                    {
                        retValue = "IEC61850";
                        return retValue;
                    }
                }
                catch
                {
                    retValue = "IEC61850";
                    return retValue;
                }

            }
            // The walk climbs parents and stops at the first object that has a ProtocolName, or at
            // an IED-type object, which is not checked itself. If no protocol is found before the
            // IED or the root, the empty string is returned.
            while (tmpCommStructureObject != null && tmpCommStructureObject.Dso.DataStructureObjectType.Equals(DataStructureObjectType.IED) != true)
            {
                if (tmpCommStructureObject.Dso.HasProperty("ProtocolName") == true)
                {
                    retValue = (string)tmpCommStructureObject.Dso.GetPropertyValue("ProtocolName");
                    break;
                }
                tmpCommStructureObject = tmpCommStructureObject.GetParent();
            }
            return retValue;
        }
        /// <summary>
        /// The SCL file is read forward only. The first element whose local name is IED, ignoring
        /// any namespace prefix, and that has attributes gives the result through its name
        /// attribute, which is null if that attribute is missing. A read or parse error is
        /// swallowed, so the result is then whatever was found before the error, or the empty
        /// string.
        /// </summary>
        string GetIEDNameFromSCL(string filePath)
        {
            XmlTextReader xRead = new XmlTextReader(filePath);
            xRead.XmlResolver = null;
            string objIEDName = "";

            try
            {
                while (xRead.Read())
                {
                    if (xRead.LocalName == "IED" && xRead.HasAttributes == true)
                    {
                        objIEDName = xRead.GetAttribute("name");
                        break;
                    }
                }
            }
            catch
            {
            }

            xRead.Close();
            return objIEDName;
        }
        void SetWizardControlHelp(string helpFile, HelpNavigator helpNavigator, string helpKeyword)
        {
            Type parentWizType = this.parentWizard.GetType();

            // Help is set only when the parent's type exposes both public methods. The old help is
            // unset before the new help file, navigator and keyword are applied.
            if (null != parentWizType.GetMethod("UnsetWizardControlHelp") &&
                null != parentWizType.GetMethod("SetWizardControlHelp"))
            {
                // Because DeclaredOnly is set, InvokeMember looks only at methods declared on the
                // parent's own runtime type. A method that is only inherited passes the GetMethod
                // check but is not found by the invoke.
                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.DeclaredOnly;
                parentWizType.InvokeMember("UnsetWizardControlHelp", flags, null, this.parentWizard, null);
                object[] args = new object[3];
                args[0] = helpFile;
                args[1] = helpNavigator;
                args[2] = helpKeyword;
                parentWizType.InvokeMember("SetWizardControlHelp", flags, null, this.parentWizard, args);
            }
        }
        void UnsetWizardControlHelp()
        {
            Type parentWizType = this.parentWizard.GetType();
            if (null != parentWizType.GetMethod("UnsetWizardControlHelp"))
            {
                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.DeclaredOnly;
                parentWizType.InvokeMember("UnsetWizardControlHelp", flags, null, this.parentWizard, null);
            }
        }
        /// <summary>
        /// Only confFile is loaded, with external resolution turned off, and that document is
        /// returned.
        /// </summary>
        private XmlDocument CombineDocuments(string confFile, string menuFile)
        {
            XmlDocument baseDocument = new XmlDocument();
            baseDocument.XmlResolver = null;
            baseDocument.Load(confFile);
           
            return baseDocument;
        }
        #region IPCMConfigurationWizard Interface Implementation

        /// <summary>
        /// This is an explicit interface implementation, so it runs only when it is called through
        /// IDisposable. It drops the references to the structure object and to both wizards before
        /// the base dialog is disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            nso = null;
            communicationWizard = null;
            parentWizard = null;
            base.Dispose();
        }

        /// <summary>
        /// Only the standard and version combos are compared with the localized "invalid" text.
        /// Every other field passes this check whatever it shows.
        /// </summary>
        bool NoInvalidEntryInComposition()
        {
            string sInvalid = resourceManager.GetString("invalid");
            if (this.cmbStandard.Text == sInvalid || // Standard is invalid 
                this.cmbVersion.Text == sInvalid)   // Version is Invalid
                
            {
                return false;
            }
            return true;
        }
        void GenerateConfiguration()
        {
            string sIedType = string.Empty;
            string iedVersion = string.Empty;
            string strOrderNumberDetailsText = string.Empty;
            OptionSetConfiguration OSC = null;
            // Cancel and the page are disabled for the duration of the run. The end of the method
            // re-enables them whenever generation did not succeed.
            this._isScanGenClick = true;

            CompositionSelectionPage.Enabled = false;
            bool bValue = false;
            List<string> RMSPortMessage = new List<string>();
            
            parentWizard.EnableCancelButton = Status.No;
            DateTime StartTime = DateTime.Now;

            // The OrderCode property is created up front so that both branches can write the
            // current order number into it.
            if (nso.Dso.HasProperty("OrderCode") != true)
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("OrderCode", typeof(string)));
            }
            ConPackUtilities.SetIsLrSupportedProperty(nso);
            //Set IEDVariant property to IEC/ANSI
            if (nso != null && nso.Dso.DataStructureObjectType == DataStructureObjectType.IED)
            {
                if (nso.Dso.HasProperty("IEDVariant") == true)
                {
                    nso.Dso.SetPropertyValue("IEDVariant", lblStandardVal.Text);
                }
            }
            if (onlinePathSelected == true)
            {
                strOrderNumberDetailsText = FormProductTypeCode(nso);

                if (nso.Dso.HasProperty("OrderCode") == true)
                {
                    nso.Dso.SetPropertyValue("OrderCode", ConPackUtilities.OrderNumber.Get());
                    // The IED type is the last character of the stored order code. For example, a
                    // code ending in "01" gives "1". On the online path that character, not the
                    // version text box, becomes SCLConfVersion.
                    sIedType = nso.Dso.GetPropertyValue("OrderCode").ToString().Substring(nso.Dso.GetPropertyValue("OrderCode").ToString().Length - 1, 1);
                }

                if (nso.Dso.HasProperty("SCLConfVersion") != true)
                {
                    nso.Dso.CreatePropertySpec(new PropertySpec("SCLConfVersion", typeof(string)));
                    nso.Dso.SetPropertyValue("SCLConfVersion", sIedType);
                }
                else
                {
                    nso.Dso.SetPropertyValue("SCLConfVersion", sIedType);
                }

                if (nso.Dso.HasProperty("IEDStandard") == true)
                {
                    nso.Dso.SetPropertyValue("IEDStandard", lblStandardVal.Text);
                }
                // The configuration is looked up only when every composition field is valid. When
                // product type codes are loaded, the formed detail text is matched. Otherwise the
                // configuration is resolved from the order code and the connectivity package path.
                if (IsValidCompositionCodeFields() == true)
                {
                    if (ConPackUtilities.OrderNumber.l_ProductTypeCodes != null)
                    {
                        PCMToolMessage Message = new PCMToolMessage(strOrderNumberDetailsText, Category.Debug);
                        OSC = ConPackUtilities.OrderNumber.GetValidOptionsConfiguration(strOrderNumberDetailsText);
                    }
                    else
                    {
                        OSC = ConPackUtilities.OrderNumber.GetConfiguration_of_OrderCode(nso, ConPackUtilities.OrderNumber.Get(), ConnectivityPackagePath);
                    }

                    if (OSC != null)
                    {
                        PCMToolMessage Message = new PCMToolMessage("Configuration: " + OSC.Name + "  (" + OSC.Description.Trim() + ")", Category.Debug);
                        if (nso != null && nso.Dso.HasProperty("IEDType") == true)
                        {
                            string temp = nso.Dso.GetPropertyValue("IEDType").ToString();
                        }

                        PCMToolMessage sMessage2 = new PCMToolMessage("Time taken in Generate Config" + (DateTime.Now - StartTime).ToString(), Category.Debug);
                        
                        bValue = GenerateIedConfiguration(ref RMSPortMessage, nso.PCMObjectType.Name, strOrderNumberDetailsText, OSC);
                        
                        // On success the order number is also stored as ProductTypeCode, and
                        // Finish and Cancel are enabled. The scan button state is cleared, and the
                        // object is attached to the communication structure.
                        if (bValue == true)
                        {
                            nso.Dso.SetPropertyValue("ProductTypeCode", ConPackUtilities.OrderNumber.Get());

                            isCompositionCodeGeneratedAtleastOnce = true;
                            parentWizard.EnableFinishButton = Status.Yes;
                            parentWizard.EnableCancelButton = Status.Yes;
                            _scanButtonEnabled = false;
                            AddCommunicationStructure(nso);
                        }
                        else
                        {
                            PCMToolMessage sMessage = new PCMToolMessage(ConfigurationWizard.resourceManager.GetString("cantGenerate"), Category.Debug);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // The previous SCLConfVersion is published as OrderCodeVersion before the
                    // product type code is formed and before SCLConfVersion is overwritten with
                    // the version text box further down.
                    if (nso.Dso.HasProperty("SCLConfVersion"))
                    {
                        iedVersion = nso.Dso.GetPropertyValue("SCLConfVersion").ToString();
                    }
                    ConPackUtilities.OrderCodeVersion = iedVersion;

                    strOrderNumberDetailsText = FormProductTypeCode(nso);

                    string NextScanOrderCode = GetCompositionCodeFromFields();

                    // A null code from the fields keeps whatever OrderNumber already held. Only a
                    // non-null code replaces it.
                    if (NextScanOrderCode != null)
                    {
                        ConPackUtilities.OrderNumber.Set(NextScanOrderCode);
                    }
                    if (ConPackUtilities.OrderNumber.l_ProductTypeCodes != null)
                    {
                        PCMToolMessage Message = new PCMToolMessage(strOrderNumberDetailsText, Category.Debug);
                        OSC = ConPackUtilities.OrderNumber.GetValidOptionsConfiguration(strOrderNumberDetailsText);
                    }
                    else
                    {
                        OSC = ConPackUtilities.OrderNumber.GetConfiguration_of_OrderCode(nso,
                                                                       ConPackUtilities.OrderNumber.Get(),
                                                                       ConnectivityPackagePath);
                    }

                    if (OSC != null)
                    {
                        PCMToolMessage Message = new PCMToolMessage("Configuration: " + OSC.Name + "  (" + OSC.Description.Trim() + ")", Category.Debug);
                        if (nso.Dso.HasProperty("OrderCode") == true)
                        {
                            nso.Dso.SetPropertyValue("OrderCode", ConPackUtilities.OrderNumber.Get());
                            sIedType = nso.Dso.GetPropertyValue("OrderCode").ToString().Substring(nso.Dso.GetPropertyValue("OrderCode").ToString().Length - 1, 1);
                        }

                        if (nso.Dso.HasProperty("SCLConfVersion") != true)
                        {
                            nso.Dso.CreatePropertySpec(new PropertySpec("SCLConfVersion", typeof(string)));
                            nso.Dso.SetPropertyValue("SCLConfVersion", this.txtVersion.Text.ToString());
                        }
                        else
                        {
                            nso.Dso.SetPropertyValue("SCLConfVersion", this.txtVersion.Text.ToString());
                        }

                        if (nso.Dso.HasProperty("IEDStandard") == true)
                        {
                            nso.Dso.SetPropertyValue("IEDStandard", lblStandardVal.Text);
                        }

                        bValue = GenerateIedConfiguration(ref RMSPortMessage, nso.PCMObjectType.Name,
                                                      strOrderNumberDetailsText, OSC);
                        if (bValue == true)
                        {
                            nso.Dso.SetPropertyValue("ProductTypeCode", ConPackUtilities.OrderNumber.Get());
                            
                            isCompositionCodeGeneratedAtleastOnce = true;
                            parentWizard.EnableFinishButton = Status.Yes;
                            parentWizard.EnableCancelButton = Status.Yes;
                            AddCommunicationStructure(nso);
                        }
                        else
                        {
                            PCMToolMessage sMessage = new PCMToolMessage(ConfigurationWizard.resourceManager.GetString("cantGenerate"), Category.Debug);
                        }
                        // On failure, OrderCode is removed so that no partial order code stays on
                        // the object, and Next is disabled. Next is enabled only after a
                        // successful generation.
                        if (bValue != true)
                        {
                            if (nso.Dso.HasProperty("OrderCode") == true)
                            {
                                nso.Dso.DeletePropertySpec("OrderCode");
                            }
                            parentWizard.EnableNextButton = Status.No;
                        }
                        else if (isCompositionCodeGeneratedAtleastOnce == true)
                        {
                            parentWizard.EnableNextButton = Status.Yes;
                        }
                        this._isScanGenClick = false;
                    }
                }
                catch (Exception e)
                {
                    this._isScanGenClick = false;
                    // Any exception in the offline path is shown to the user, with
                    // DEFAULT_IED_NAME as the title, instead of being passed on.
                    MessageBox.Show(e.Message, DEFAULT_IED_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // This applies to both paths. Whenever bValue is still false, including when no
            // configuration was found or an exception was caught, the page and Cancel are enabled
            // again.
            if (bValue != true)
            {
                CompositionSelectionPage.Enabled = true;
                parentWizard.EnableCancelButton = Status.Yes;
            }
        }
        /// <summary>
        /// Links the object into the communication tree, either under an existing subnetwork or
        /// under one created for it. Nothing is done when the object or its kernel is null, or when
        /// the object is already present in the communication structure.
        /// </summary>
        void AddCommunicationStructure(IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject NSO_IedStructure = null;
            IPCMNavigatorStructureObject NSO_CommSys = null;
            IPCMNavigatorStructureObject NSO_ComPCM = null;
            IPCMNavigatorStructureObject NSO_ComOPC = null;
            IPCMNavigatorStructure CommStructure = null;
            IPCMNavigatorStructureObject NSO_CommSubNetwork = null;
            IPCMNavigatorStructure[] structures = null;
            IPCMNavigatorStructure structCommSys = null;
            bool bIsCommStructPresent = false;
            Version ver = null;

            if (nso == null || nso.Kernel == null)
            {
                return;
            }
            ver = nso.Kernel.PCMFrameVersion;
            // The check reads the framework version fields separately. For example, 3.1 and 4.0
            // pass, but 3.2 does not, because its minor number is above 1.
            if (ver.Major >= 3 && ver.Minor <= 1)
            {
                structures = nso.Kernel.Navigator.GetStructures();
                foreach (IPCMNavigatorStructure structure in structures)
                {
                    if (structure.StructureType.Equals(DataStructureType.CommunicationTypeSystemStructure) == true)
                    {
                        structCommSys = structure;
                        break;
                    }
                }
                //Check if CommStructure is already present
                if (((DataStructureObject)nso.Dso).DataStructureTypeCollection.Contains(DataStructureType.CommunicationTypeSystemStructure) == true)
                {
                    if (structCommSys.GetObject(nso.Dso) != null)
                    {
                        bIsCommStructPresent = true;
                    }
                }

                if (bIsCommStructPresent == false)
                {
                    // The chain is built from the IED ancestor's communication object downward. At
                    // the first two levels, the first existing child is reused whatever its type,
                    // and a new node is created only when there are no children.
                    NSO_IedStructure = ConPackUtilities.GetParentNso(nso, DataStructureObjectType.IED);
                    NSO_CommSys = structCommSys.GetObject(NSO_IedStructure.Dso);
                    CommStructure = structCommSys;
                    if ((NSO_CommSys.GetAllNodesOnObject() != null) && (NSO_CommSys.GetAllNodesOnObject().Length > 0))
                    {
                        NSO_ComPCM = NSO_CommSys.GetAllNodesOnObject()[0];
                    }
                    else
                    {
                        NSO_ComPCM = CommStructure.CreateObject(NSO_CommSys, "PCM Computer Node");
                    }
                    if ((NSO_ComPCM.GetAllNodesOnObject() != null) && (NSO_ComPCM.GetAllNodesOnObject().Length > 0))
                    {
                        NSO_ComOPC = NSO_ComPCM.GetAllNodesOnObject()[0];
                    }
                    else
                    {
                        NSO_ComOPC = CommStructure.CreateObject(NSO_ComPCM, "IEC61850 OPC Server");
                    }
                    if ((NSO_ComOPC.GetAllNodesOnObject() != null) && (NSO_ComOPC.GetAllNodesOnObject().Length > 0))
                    {
                        for (int i = 0; i < NSO_ComOPC.GetAllNodesOnObject().Length; i++)
                        {
                            // Among the OPC node's children, the subnetwork is the first one whose
                            // object type has the numeric value 270. If no child matches, a new
                            // subnetwork is created.
                            if ((int)NSO_ComOPC.GetAllNodesOnObject()[i].Dso.DataStructureObjectType == 270)
                            {
                                NSO_CommSubNetwork = NSO_ComOPC.GetAllNodesOnObject()[i];
                                break;
                            }
                        }
                        if (NSO_CommSubNetwork == null)
                        {
                            NSO_CommSubNetwork = CommStructure.CreateObject(NSO_ComOPC,
                                      "IEC61850 Subnetwork");
                        }
                    }
                    else
                    {
                        if (NSO_CommSubNetwork == null)
                        {
                            NSO_CommSubNetwork = CommStructure.CreateObject(NSO_ComOPC,
                                      "IEC61850 Subnetwork");
                        }
                    }
                    // The object itself is inserted under the subnetwork that was found or
                    // created, which completes the chain that GetProtocol later walks upward.
                    CommStructure.InsertObject(nso, NSO_CommSubNetwork);
                }
            }
        }
        void setCOMValuesToControls()
        {
            string[] COMList;
            try
            {
                // Port controls are filled only when the kernel's product ID matches the fixed
                // name, ignoring case. For any other product, the controls are left as they are.
                if (string.Compare(nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    cmbCommPortCommProtocolPage.Items.Clear();
                    COMList = CommunicationHelper.GetCOMPorts();
                    // A null port list falls back to the single entry "COM1". An empty array adds
                    // nothing, so the count stays 0 and the "no COM ports" message is shown
                    // instead.
                    if (COMList != null)
                    {
                        cmbCommPortCommProtocolPage.Items.AddRange(CommunicationHelper.GetCOMPorts());
                    }
                    else
                    {
                        cmbCommPortCommProtocolPage.Items.Add("COM1");
                    }
                    if (cmbCommPortCommProtocolPage.Items.Count > 0)
                    {
                        cmbCommPortCommProtocolPage.SelectedIndex = 0;
                    }
                    else
                    {
                        MessageBox.Show("The System does not contain any COM Ports", DEFAULT_IED_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // These fixed indexes need at least one parity item and at least four
                    // baud-rate items. If there are too few, the exception is caught below and
                    // turned into a debug message.
                    this.cmbParity.SelectedIndex = 0;
                    this.cmbBaudRate.SelectedIndex = 3;
                }
            }
            catch (Exception e)
            {
                PCMToolMessage PCMMessage = new PCMToolMessage(e.Message, Category.Debug, "", this.nso.Caption, this);
            }

        }
        
        #endregion
    }
}
