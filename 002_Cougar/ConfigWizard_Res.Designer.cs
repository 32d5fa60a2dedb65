namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ConfigWizard_Res {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ConfigWizard_Res() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ConfigurationWizard.ConfigWizard_Res", typeof(ConfigWizard_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ACTStartFailed {
            get {
                return ResourceManager.GetString("ACTStartFailed", resourceCulture);
            }
        }
        
        internal static string applCreationFailure {
            get {
                return ResourceManager.GetString("applCreationFailure", resourceCulture);
            }
        }
        
        internal static string applyCompCode {
            get {
                return ResourceManager.GetString("applyCompCode", resourceCulture);
            }
        }
        
        internal static string BasicConfigFileMissing {
            get {
                return ResourceManager.GetString("BasicConfigFileMissing", resourceCulture);
            }
        }
        
        internal static string breakerComposition {
            get {
                return ResourceManager.GetString("breakerComposition", resourceCulture);
            }
        }
        
        internal static string btn_Generate_Text {
            get {
                return ResourceManager.GetString("btn_Generate.Text", resourceCulture);
            }
        }
        
        internal static string btn_Scan_Text {
            get {
                return ResourceManager.GetString("btn_Scan.Text", resourceCulture);
            }
        }
        
        internal static string cantGenerate {
            get {
                return ResourceManager.GetString("cantGenerate", resourceCulture);
            }
        }
        
        internal static string cantReload {
            get {
                return ResourceManager.GetString("cantReload", resourceCulture);
            }
        }
        
        internal static string cnNotSetIEDVerToNSO {
            get {
                return ResourceManager.GetString("cnNotSetIEDVerToNSO", resourceCulture);
            }
        }
        
        internal static string commError {
            get {
                return ResourceManager.GetString("commError", resourceCulture);
            }
        }
        
        internal static string communicationError {
            get {
                return ResourceManager.GetString("communicationError", resourceCulture);
            }
        }
        
        internal static string CompositionCodeUpdatedSuccessfully {
            get {
                return ResourceManager.GetString("CompositionCodeUpdatedSuccessfully", resourceCulture);
            }
        }
        
        internal static string compSelPage {
            get {
                return ResourceManager.GetString("compSelPage", resourceCulture);
            }
        }
        
        internal static string ConfigurationModeGroupBox_Text {
            get {
                return ResourceManager.GetString("ConfigurationModeGroupBox.Text", resourceCulture);
            }
        }
        
        internal static string configurationWizard {
            get {
                return ResourceManager.GetString("configurationWizard", resourceCulture);
            }
        }
        
        internal static string confReadFailure {
            get {
                return ResourceManager.GetString("confReadFailure", resourceCulture);
            }
        }
        
        internal static string connCreationFailure {
            get {
                return ResourceManager.GetString("connCreationFailure", resourceCulture);
            }
        }
        
        internal static string connectionFailed {
            get {
                return ResourceManager.GetString("connectionFailed", resourceCulture);
            }
        }
        
        internal static string establishCommunication {
            get {
                return ResourceManager.GetString("establishCommunication", resourceCulture);
            }
        }
        
        internal static string failed {
            get {
                return ResourceManager.GetString("failed", resourceCulture);
            }
        }
        
        internal static string fbCreationFailure {
            get {
                return ResourceManager.GetString("fbCreationFailure", resourceCulture);
            }
        }
        
        internal static string FinishPage_CaptionTitle {
            get {
                return ResourceManager.GetString("FinishPage.CaptionTitle", resourceCulture);
            }
        }
        
        internal static string FinishPage_help {
            get {
                return ResourceManager.GetString("FinishPage.help", resourceCulture);
            }
        }
        
        internal static string FinishPage_SubTitle {
            get {
                return ResourceManager.GetString("FinishPage.SubTitle", resourceCulture);
            }
        }
        
        internal static string ftpReadFailed {
            get {
                return ResourceManager.GetString("ftpReadFailed", resourceCulture);
            }
        }
        
        internal static string generate {
            get {
                return ResourceManager.GetString("generate", resourceCulture);
            }
        }
        
        internal static string GenerateButton_Text {
            get {
                return ResourceManager.GetString("GenerateButton.Text", resourceCulture);
            }
        }
        
        internal static string generateConf {
            get {
                return ResourceManager.GetString("generateConf", resourceCulture);
            }
        }
        
        internal static string GenerateConfPage_CaptionTitle {
            get {
                return ResourceManager.GetString("GenerateConfPage.CaptionTitle", resourceCulture);
            }
        }
        
        internal static string GenerateConfPage_SubTitle {
            get {
                return ResourceManager.GetString("GenerateConfPage.SubTitle", resourceCulture);
            }
        }
        
        internal static string GenerateLabel_Text {
            get {
                return ResourceManager.GetString("GenerateLabel.Text", resourceCulture);
            }
        }
        
        internal static string generatingFailed {
            get {
                return ResourceManager.GetString("generatingFailed", resourceCulture);
            }
        }
        
        internal static string generatingFunctions {
            get {
                return ResourceManager.GetString("generatingFunctions", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctions {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctions", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsCancelled {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsCancelled", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsCaption {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsCaption", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsFailed {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsFailed", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsHeaderCancelled {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsHeaderCancelled", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsHeaderFailed {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsHeaderFailed", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsHeaderPleaseWait {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsHeaderPleaseWait", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsHeaderReady {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsHeaderReady", resourceCulture);
            }
        }
        
        internal static string generatingOrderCodeFunctionsReady {
            get {
                return ResourceManager.GetString("generatingOrderCodeFunctionsReady", resourceCulture);
            }
        }
        
        internal static string getConfFailed {
            get {
                return ResourceManager.GetString("getConfFailed", resourceCulture);
            }
        }
        
        internal static string getIEDNameFailure {
            get {
                return ResourceManager.GetString("getIEDNameFailure", resourceCulture);
            }
        }
        
        internal static string groupBox1_Text {
            get {
                return ResourceManager.GetString("groupBox1.Text", resourceCulture);
            }
        }
        
        internal static string grpOrdNumFields_Text {
            get {
                return ResourceManager.GetString("grpOrdNumFields.Text", resourceCulture);
            }
        }
        
        internal static string hwModCreationFailure {
            get {
                return ResourceManager.GetString("hwModCreationFailure", resourceCulture);
            }
        }
        
        internal static string IEC103_Configured {
            get {
                return ResourceManager.GetString("IEC103_Configured", resourceCulture);
            }
        }
        
        internal static string Ied_Type_Mismatch {
            get {
                return ResourceManager.GetString("Ied_Type_Mismatch", resourceCulture);
            }
        }
        
        internal static string iedDidNotReboot {
            get {
                return ResourceManager.GetString("iedDidNotReboot", resourceCulture);
            }
        }
        
        internal static string iedNameEmpty {
            get {
                return ResourceManager.GetString("iedNameEmpty", resourceCulture);
            }
        }
        
        internal static string iedRevisionScanFail {
            get {
                return ResourceManager.GetString("iedRevisionScanFail", resourceCulture);
            }
        }
        
        internal static string iedTypeScanFail {
            get {
                return ResourceManager.GetString("iedTypeScanFail", resourceCulture);
            }
        }
        
        internal static string IEDVariant_CEI {
            get {
                return ResourceManager.GetString("IEDVariant_CEI", resourceCulture);
            }
        }
        
        internal static string IEDVariant_IEC {
            get {
                return ResourceManager.GetString("IEDVariant_IEC", resourceCulture);
            }
        }
        
        internal static string IEDVariantOrderCode_CEI {
            get {
                return ResourceManager.GetString("IEDVariantOrderCode_CEI", resourceCulture);
            }
        }
        
        internal static string IEDVariantOrderCode_IEC {
            get {
                return ResourceManager.GetString("IEDVariantOrderCode_IEC", resourceCulture);
            }
        }
        
        internal static string import {
            get {
                return ResourceManager.GetString("import", resourceCulture);
            }
        }
        
        internal static string importCID {
            get {
                return ResourceManager.GetString("importCID", resourceCulture);
            }
        }
        
        internal static string importFailed {
            get {
                return ResourceManager.GetString("importFailed", resourceCulture);
            }
        }
        
        internal static string importScanFailure {
            get {
                return ResourceManager.GetString("importScanFailure", resourceCulture);
            }
        }
        
        internal static string incompleteNso {
            get {
                return ResourceManager.GetString("incompleteNso", resourceCulture);
            }
        }
        
        internal static string invalid {
            get {
                return ResourceManager.GetString("invalid", resourceCulture);
            }
        }
        
        internal static string invalidNumber {
            get {
                return ResourceManager.GetString("invalidNumber", resourceCulture);
            }
        }
        
        internal static string invalidOption {
            get {
                return ResourceManager.GetString("invalidOption", resourceCulture);
            }
        }
        
        internal static string label1_Text {
            get {
                return ResourceManager.GetString("label1.Text", resourceCulture);
            }
        }
        
        internal static string label2_Text {
            get {
                return ResourceManager.GetString("label2.Text", resourceCulture);
            }
        }
        
        internal static string lbl_titl_bu_Text {
            get {
                return ResourceManager.GetString("lbl_titl_bu.Text", resourceCulture);
            }
        }
        
        internal static string lbl_titl_fun_Text {
            get {
                return ResourceManager.GetString("lbl_titl_fun.Text", resourceCulture);
            }
        }
        
        internal static string lbl_titl_fun_Text_Progress {
            get {
                return ResourceManager.GetString("lbl_titl_fun.Text_Progress", resourceCulture);
            }
        }
        
        internal static string lbl_titl_oc_Text {
            get {
                return ResourceManager.GetString("lbl_titl_oc.Text", resourceCulture);
            }
        }
        
        internal static string lbl_titl_ptc_Text {
            get {
                return ResourceManager.GetString("lbl_titl_ptc.Text", resourceCulture);
            }
        }
        
        internal static string lblAuxVoltRange_Text {
            get {
                return ResourceManager.GetString("lblAuxVoltRange.Text", resourceCulture);
            }
        }
        
        internal static string lblCommEthernet_Text {
            get {
                return ResourceManager.GetString("lblCommEthernet.Text", resourceCulture);
            }
        }
        
        internal static string lblCommModule_Text {
            get {
                return ResourceManager.GetString("lblCommModule.Text", resourceCulture);
            }
        }
        
        internal static string lblCommProtocol_Text {
            get {
                return ResourceManager.GetString("lblCommProtocol.Text", resourceCulture);
            }
        }
        
        internal static string lblCommSerial_Text {
            get {
                return ResourceManager.GetString("lblCommSerial.Text", resourceCulture);
            }
        }
        
        internal static string lblCompositionCode_Text {
            get {
                return ResourceManager.GetString("lblCompositionCode.Text", resourceCulture);
            }
        }
        
        internal static string lblCTGroundFault_Text {
            get {
                return ResourceManager.GetString("lblCTGroundFault.Text", resourceCulture);
            }
        }
        
        internal static string lblFrontPanel_Text {
            get {
                return ResourceManager.GetString("lblFrontPanel.Text", resourceCulture);
            }
        }
        
        internal static string lblIOExtension_Text {
            get {
                return ResourceManager.GetString("lblIOExtension.Text", resourceCulture);
            }
        }
        
        internal static string lblLanguage_Text {
            get {
                return ResourceManager.GetString("lblLanguage.Text", resourceCulture);
            }
        }
        
        internal static string lblMotorizedTruck_Text {
            get {
                return ResourceManager.GetString("lblMotorizedTruck.Text", resourceCulture);
            }
        }
        
        internal static string lblNote_Text_Gen {
            get {
                return ResourceManager.GetString("lblNote.Text_Gen", resourceCulture);
            }
        }
        
        internal static string lblNote_Text_Sel {
            get {
                return ResourceManager.GetString("lblNote.Text_Sel", resourceCulture);
            }
        }
        
        internal static string lblOption_1_Text {
            get {
                return ResourceManager.GetString("lblOption_1.Text", resourceCulture);
            }
        }
        
        internal static string lblOption_2_Text {
            get {
                return ResourceManager.GetString("lblOption_2.Text", resourceCulture);
            }
        }
        
        internal static string lblOrderCode_Text {
            get {
                return ResourceManager.GetString("lblOrderCode.Text", resourceCulture);
            }
        }
        
        internal static string lblPowerDrivenExtension_Text {
            get {
                return ResourceManager.GetString("lblPowerDrivenExtension.Text", resourceCulture);
            }
        }
        
        internal static string lblPowerSupply_Text {
            get {
                return ResourceManager.GetString("lblPowerSupply.Text", resourceCulture);
            }
        }
        
        internal static string lblVersion_Text {
            get {
                return ResourceManager.GetString("lblVersion.Text", resourceCulture);
            }
        }
        
        internal static string loginFailed {
            get {
                return ResourceManager.GetString("loginFailed", resourceCulture);
            }
        }
        
        internal static string matchingIEDname_failed {
            get {
                return ResourceManager.GetString("matchingIEDname_failed", resourceCulture);
            }
        }
        
        internal static string newCompCodeIsSameAsOld {
            get {
                return ResourceManager.GetString("newCompCodeIsSameAsOld", resourceCulture);
            }
        }
        
        internal static string noLocalization {
            get {
                return ResourceManager.GetString("noLocalization", resourceCulture);
            }
        }
        
        internal static string OfflineRadioButton_Text {
            get {
                return ResourceManager.GetString("OfflineRadioButton.Text", resourceCulture);
            }
        }
        
        internal static string OnlineOfflinePage_CaptionTitle {
            get {
                return ResourceManager.GetString("OnlineOfflinePage.CaptionTitle", resourceCulture);
            }
        }
        
        internal static string OnlineOfflinePage_help {
            get {
                return ResourceManager.GetString("OnlineOfflinePage.help", resourceCulture);
            }
        }
        
        internal static string OnlineOfflinePage_SubTitle {
            get {
                return ResourceManager.GetString("OnlineOfflinePage.SubTitle", resourceCulture);
            }
        }
        
        internal static string OnlineOfflinePage_Title {
            get {
                return ResourceManager.GetString("OnlineOfflinePage.Title", resourceCulture);
            }
        }
        
        internal static string OnlineRadioButton_Text {
            get {
                return ResourceManager.GetString("OnlineRadioButton.Text", resourceCulture);
            }
        }
        
        internal static string operationWasCanceled {
            get {
                return ResourceManager.GetString("operationWasCanceled", resourceCulture);
            }
        }
        
        internal static string OrderCodePage_CaptionTitle_Gen {
            get {
                return ResourceManager.GetString("OrderCodePage.CaptionTitle_Gen", resourceCulture);
            }
        }
        
        internal static string OrderCodePage_CaptionTitle_Sel {
            get {
                return ResourceManager.GetString("OrderCodePage.CaptionTitle_Sel", resourceCulture);
            }
        }
        
        internal static string OrderCodePage_Offline_help {
            get {
                return ResourceManager.GetString("OrderCodePage.Offline.help", resourceCulture);
            }
        }
        
        internal static string OrderCodePage_Online_help {
            get {
                return ResourceManager.GetString("OrderCodePage.Online.help", resourceCulture);
            }
        }
        
        internal static string OrderCodePage_SubTitle_Gen {
            get {
                return ResourceManager.GetString("OrderCodePage.SubTitle_Gen", resourceCulture);
            }
        }
        
        internal static string OrderCodePage_SubTitle_Sel {
            get {
                return ResourceManager.GetString("OrderCodePage.SubTitle_Sel", resourceCulture);
            }
        }
        
        internal static string prodTypeKeyDataInitFailure {
            get {
                return ResourceManager.GetString("prodTypeKeyDataInitFailure", resourceCulture);
            }
        }
        
        internal static string ProductTypeCodePage_CaptionTitle {
            get {
                return ResourceManager.GetString("ProductTypeCodePage.CaptionTitle", resourceCulture);
            }
        }
        
        internal static string ProductTypeCodePage_SubTitle {
            get {
                return ResourceManager.GetString("ProductTypeCodePage.SubTitle", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_btn_Close {
            get {
                return ResourceManager.GetString("ProgressDialog.btn_Close", resourceCulture);
            }
        }
        
        internal static string questionRebootIED {
            get {
                return ResourceManager.GetString("questionRebootIED", resourceCulture);
            }
        }
        
        internal static string radioButton1_Text {
            get {
                return ResourceManager.GetString("radioButton1.Text", resourceCulture);
            }
        }
        
        internal static string radioButton2_Text {
            get {
                return ResourceManager.GetString("radioButton2.Text", resourceCulture);
            }
        }
        
        internal static string readConf {
            get {
                return ResourceManager.GetString("readConf", resourceCulture);
            }
        }
        
        internal static string readingOrderCode {
            get {
                return ResourceManager.GetString("readingOrderCode", resourceCulture);
            }
        }
        
        internal static string readingOrderCodeCaption {
            get {
                return ResourceManager.GetString("readingOrderCodeCaption", resourceCulture);
            }
        }
        
        internal static string readingOrderCodeFailed {
            get {
                return ResourceManager.GetString("readingOrderCodeFailed", resourceCulture);
            }
        }
        
        internal static string readingOrderCodeHeaderPleaseWait {
            get {
                return ResourceManager.GetString("readingOrderCodeHeaderPleaseWait", resourceCulture);
            }
        }
        
        internal static string ready {
            get {
                return ResourceManager.GetString("ready", resourceCulture);
            }
        }
        
        internal static string Reboot {
            get {
                return ResourceManager.GetString("Reboot", resourceCulture);
            }
        }
        
        internal static string rebootFailed {
            get {
                return ResourceManager.GetString("rebootFailed", resourceCulture);
            }
        }
        
        internal static string rebooting {
            get {
                return ResourceManager.GetString("rebooting", resourceCulture);
            }
        }
        
        internal static string rebootingDevice {
            get {
                return ResourceManager.GetString("rebootingDevice", resourceCulture);
            }
        }
        
        internal static string rebootingDeviceCaption {
            get {
                return ResourceManager.GetString("rebootingDeviceCaption", resourceCulture);
            }
        }
        
        internal static string rebootingDeviceHeaderPleaseWait {
            get {
                return ResourceManager.GetString("rebootingDeviceHeaderPleaseWait", resourceCulture);
            }
        }
        
        internal static string reloadingCompCodeCaption {
            get {
                return ResourceManager.GetString("reloadingCompCodeCaption", resourceCulture);
            }
        }
        
        internal static string reloadingCompCodeFunctions {
            get {
                return ResourceManager.GetString("reloadingCompCodeFunctions", resourceCulture);
            }
        }
        
        internal static string reloadingCompCodeFunctionsHeaderFailed {
            get {
                return ResourceManager.GetString("reloadingCompCodeFunctionsHeaderFailed", resourceCulture);
            }
        }
        
        internal static string reloadingCompCodeFunctionsHeaderReady {
            get {
                return ResourceManager.GetString("reloadingCompCodeFunctionsHeaderReady", resourceCulture);
            }
        }
        
        internal static string reloadingCompCodeFunctionsReady {
            get {
                return ResourceManager.GetString("reloadingCompCodeFunctionsReady", resourceCulture);
            }
        }
        
        internal static string reloadingFailed {
            get {
                return ResourceManager.GetString("reloadingFailed", resourceCulture);
            }
        }
        
        internal static string reloadingFunctions {
            get {
                return ResourceManager.GetString("reloadingFunctions", resourceCulture);
            }
        }
        
        internal static string scan {
            get {
                return ResourceManager.GetString("scan", resourceCulture);
            }
        }
        
        internal static string scanComplete {
            get {
                return ResourceManager.GetString("scanComplete", resourceCulture);
            }
        }
        
        internal static string scanCompleteCommEstablished {
            get {
                return ResourceManager.GetString("scanCompleteCommEstablished", resourceCulture);
            }
        }
        
        internal static string scanFromGateway {
            get {
                return ResourceManager.GetString("scanFromGateway", resourceCulture);
            }
        }
        
        internal static string sclHandlerNotFound {
            get {
                return ResourceManager.GetString("sclHandlerNotFound", resourceCulture);
            }
        }
        
        internal static string sclImportToolNotFound {
            get {
                return ResourceManager.GetString("sclImportToolNotFound", resourceCulture);
            }
        }
        
        internal static string sclTechKeyChangeOk {
            get {
                return ResourceManager.GetString("sclTechKeyChangeOk", resourceCulture);
            }
        }
        
        internal static string setIEDNameFailure {
            get {
                return ResourceManager.GetString("setIEDNameFailure", resourceCulture);
            }
        }
        
        internal static string setIEDNameForCommunication {
            get {
                return ResourceManager.GetString("setIEDNameForCommunication", resourceCulture);
            }
        }
        
        internal static string techKeyRead {
            get {
                return ResourceManager.GetString("techKeyRead", resourceCulture);
            }
        }
        
        internal static string techKeyReadCaption {
            get {
                return ResourceManager.GetString("techKeyReadCaption", resourceCulture);
            }
        }
        
        internal static string techKeyReadFailed {
            get {
                return ResourceManager.GetString("techKeyReadFailed", resourceCulture);
            }
        }
        
        internal static string techKeyReadHeaderFailed {
            get {
                return ResourceManager.GetString("techKeyReadHeaderFailed", resourceCulture);
            }
        }
        
        internal static string techKeyReadHeaderPleaseWait {
            get {
                return ResourceManager.GetString("techKeyReadHeaderPleaseWait", resourceCulture);
            }
        }
        
        internal static string techKeyWrite {
            get {
                return ResourceManager.GetString("techKeyWrite", resourceCulture);
            }
        }
        
        internal static string techKeyWriteCaption {
            get {
                return ResourceManager.GetString("techKeyWriteCaption", resourceCulture);
            }
        }
        
        internal static string techKeyWriteFailed {
            get {
                return ResourceManager.GetString("techKeyWriteFailed", resourceCulture);
            }
        }
        
        internal static string techKeyWriteHeaderFailed {
            get {
                return ResourceManager.GetString("techKeyWriteHeaderFailed", resourceCulture);
            }
        }
        
        internal static string techKeyWriteHeaderPleaseWait {
            get {
                return ResourceManager.GetString("techKeyWriteHeaderPleaseWait", resourceCulture);
            }
        }
        
        internal static string testCommButton_Text {
            get {
                return ResourceManager.GetString("testCommButton.Text", resourceCulture);
            }
        }
        
        internal static string testCommLabel_Text {
            get {
                return ResourceManager.GetString("testCommLabel.Text", resourceCulture);
            }
        }
        
        internal static string TestCommunicationPage_CaptionTitle {
            get {
                return ResourceManager.GetString("TestCommunicationPage.CaptionTitle", resourceCulture);
            }
        }
        
        internal static string TestCommunicationPage_SubTitle {
            get {
                return ResourceManager.GetString("TestCommunicationPage.SubTitle", resourceCulture);
            }
        }
        
        internal static string timeout {
            get {
                return ResourceManager.GetString("timeout", resourceCulture);
            }
        }
        
        internal static string twoWithSameIEDName {
            get {
                return ResourceManager.GetString("twoWithSameIEDName", resourceCulture);
            }
        }
        
        internal static string unknownIP {
            get {
                return ResourceManager.GetString("unknownIP", resourceCulture);
            }
        }
        
        internal static string useIECmissing {
            get {
                return ResourceManager.GetString("useIECmissing", resourceCulture);
            }
        }
        
        internal static string wizardControl_Title {
            get {
                return ResourceManager.GetString("wizardControl.Title", resourceCulture);
            }
        }
        
        internal static string wizPicNotFound {
            get {
                return ResourceManager.GetString("wizPicNotFound", resourceCulture);
            }
        }
        
        internal static string wrongHousing {
            get {
                return ResourceManager.GetString("wrongHousing", resourceCulture);
            }
        }
    }
}
