namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities {

    /// <summary>
    ///   Automatically built resources class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ModbusUtilities_res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ModbusUtilities_res() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ModbusUtilities.ModbusUtilities_res", typeof(ModbusUtilities_res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to transmit buffer running.
        /// </summary>
        internal static string BR_1 {
            get {
                return ResourceManager.GetString("BR_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to receive buffer running.
        /// </summary>
        internal static string BR_2 {
            get {
                return ResourceManager.GetString("BR_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to receive buffer full.
        /// </summary>
        internal static string BR_3 {
            get {
                return ResourceManager.GetString("BR_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to transmit buffer is running so timeout occurs.
        /// </summary>
        internal static string BR_4 {
            get {
                return ResourceManager.GetString("BR_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transmit Buffer is running..
        /// </summary>
        internal static string BR_5 {
            get {
                return ResourceManager.GetString("BR_5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close Successful.
        /// </summary>
        internal static string clsSuccess {
            get {
                return ResourceManager.GetString("clsSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link is occupied by other tool: .
        /// </summary>
        internal static string communicationOccupiedBy {
            get {
                return ResourceManager.GetString("communicationOccupiedBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dial-up Communication Server.
        /// </summary>
        internal static string communicationServer {
            get {
                return ResourceManager.GetString("communicationServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting an external program, this can take some time..
        /// </summary>
        internal static string communicationServerIsBeingStarted {
            get {
                return ResourceManager.GetString("communicationServerIsBeingStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not load CommunicationServer dll.
        /// </summary>
        internal static string CouldNotLoadCS {
            get {
                return ResourceManager.GetString("CouldNotLoadCS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modbus dial-up connection.
        /// </summary>
        internal static string DialUpConnectionRequired {
            get {
                return ResourceManager.GetString("DialUpConnectionRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Directory does not exists: .
        /// </summary>
        internal static string DirectoryNotFound {
            get {
                return ResourceManager.GetString("DirectoryNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error during closing of port.
        /// </summary>
        internal static string errClsng {
            get {
                return ResourceManager.GetString("errClsng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CRC Error !.
        /// </summary>
        internal static string errCRC {
            get {
                return ResourceManager.GetString("errCRC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error during opening of port.
        /// </summary>
        internal static string errOpen {
            get {
                return ResourceManager.GetString("errOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error during reading.
        /// </summary>
        internal static string errRead {
            get {
                return ResourceManager.GetString("errRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error during writing .
        /// </summary>
        internal static string errWrite {
            get {
                return ResourceManager.GetString("errWrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Illegal Function code .
        /// </summary>
        internal static string Ex_01 {
            get {
                return ResourceManager.GetString("Ex_01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Illegal Data Address .
        /// </summary>
        internal static string Ex_02 {
            get {
                return ResourceManager.GetString("Ex_02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Illegal Data Value .
        /// </summary>
        internal static string Ex_03 {
            get {
                return ResourceManager.GetString("Ex_03", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Memory Parity Error .
        /// </summary>
        internal static string Ex_08 {
            get {
                return ResourceManager.GetString("Ex_08", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modbus Exception Occured .
        /// </summary>
        internal static string excModbus {
            get {
                return ResourceManager.GetString("excModbus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create a COPN browser object.
        /// </summary>
        internal static string failedToCreateOPCServerBrowserObject {
            get {
                return ResourceManager.GetString("failedToCreateOPCServerBrowserObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get OPC item: .
        /// </summary>
        internal static string failedToGetOPCItem {
            get {
                return ResourceManager.GetString("failedToGetOPCItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get OPC item handle.
        /// </summary>
        internal static string failedToGetOPCItemHandle {
            get {
                return ResourceManager.GetString("failedToGetOPCItemHandle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transparent SPA.
        /// </summary>
        internal static string IEDVariant_0 {
            get {
                return ResourceManager.GetString("IEDVariant_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transparent MODBUS.
        /// </summary>
        internal static string IEDVariant_1 {
            get {
                return ResourceManager.GetString("IEDVariant_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sever Machine, but not Local Computer: .
        /// </summary>
        internal static string localServer {
            get {
                return ResourceManager.GetString("localServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port is not open.
        /// </summary>
        internal static string notOpen {
            get {
                return ResourceManager.GetString("notOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  Connection Error:.
        /// </summary>
        internal static string OPCConnectionError {
            get {
                return ResourceManager.GetString("OPCConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OPC Server Definition Object Not Found.
        /// </summary>
        internal static string OPCServerDSONotFound {
            get {
                return ResourceManager.GetString("OPCServerDSONotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port is already open.
        /// </summary>
        internal static string OpnAlrdy {
            get {
                return ResourceManager.GetString("OpnAlrdy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opened Successfully.
        /// </summary>
        internal static string OpnSuccess {
            get {
                return ResourceManager.GetString("OpnSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port is not Open. So Initialize port before Reset.
        /// </summary>
        internal static string P_0 {
            get {
                return ResourceManager.GetString("P_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port Could not be intialized .
        /// </summary>
        internal static string P_1 {
            get {
                return ResourceManager.GetString("P_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port could not be reset .
        /// </summary>
        internal static string P_2 {
            get {
                return ResourceManager.GetString("P_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port is not Open.
        /// </summary>
        internal static string portUnOpen {
            get {
                return ResourceManager.GetString("portUnOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prog ID format is incorrect.
        /// </summary>
        internal static string ProgIDNotFound {
            get {
                return ResourceManager.GetString("ProgIDNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read Successful.
        /// </summary>
        internal static string readSuccess {
            get {
                return ResourceManager.GetString("readSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transparent SPA Attribute not found. Try Updating Database..
        /// </summary>
        internal static string TransparentSPA_AttributeNotFound {
            get {
                return ResourceManager.GetString("TransparentSPA_AttributeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Write Successful.
        /// </summary>
        internal static string writeSuccess {
            get {
                return ResourceManager.GetString("writeSuccess", resourceCulture);
            }
        }
    }
}
