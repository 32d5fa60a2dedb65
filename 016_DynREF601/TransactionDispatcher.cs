using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.Utility.Logging;
using System.Text;
using System.Reflection;
using System.Resources;

//Suppress missing XML comment warnings.
#pragma warning disable 1591

namespace DRAVEVIO.PCM.COUGAR.TransactionDispatcher
{
    /// <summary>
    /// Represents the ConPack transaction dispatcher class. Integral component of the ConPack connectivity tool.
    /// Controls the flow of the read and write use cases (exposed to PCMInterface.Tools.CRW.ITransactionDispatcher and driven by IED Explorer.
    /// ) and implements commit and rollback functionality. This class does not have an instance of the dispatcher 
    /// It only manages the details of the actual process handling (steering dispatcher, reader/writer, File handler, idm 
    /// integrators) as well as the data container to pass them around and across the read and write process. 
    /// 
    /// Common Read and Common Write utils provides abstraction for Reader and Writer respectively functionalities
    /// exposed to customers for calling.
    /// This class implements the methods from the interface ITransactionDispatcher.
    /// 
    /// Access to methods of this class is allowed only through Common Read and Common Write.
    /// </summary>
    public class TransactionDispatcher : ITransactionDispatcher, IPCMCommonReadWriteEvents
    {


        /// <summary> The flag to check if "Commons Read" or "Write common" since the method is the same </summary>
        private bool isRead;
        /// <summary> To break if any operations will fail </summary>
        private bool breaker;
        /// <summary> Needed for the use of a delay written to Settings </summary>
        private Int32 writeMoment;
        /// <summary> This is to determine if everything was done at writing </summary>
        private bool writeDone = false;
        /// <summary> The job counter </summary> 
        private Int32 jobCounter = 0;
        /// <summary> Used for evaluation of the time for the read and write table </summary>
        private long timerCounter = 0;
        /// <summary> Used for evaluation of the whole time for the transaction </summary>
        private long wholeTimeCounter = 0;
        /// <summary>  OnProgressMessage </summary>
        public event ProgressMessageHandler OnProgressMessage;
        /// <summary> OnReportMessage </summary>
        public event ReportMessageHandler OnReportMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionDispatcher"/> class.
        /// </summary>
        public TransactionDispatcher()
        {
           

        }

        private static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ObjectTypes.REF601.Dyn_TransactionDispatcher", System.Reflection.Assembly.GetExecutingAssembly());


        /// <summary>
        /// This function operates on different Use cases and is defined as follows:
        ///  Case 3.b: 
        ///     first read;
        ///     Ask for write.
        ///  Case 1.b: 
        ///     Writes after last read;
        /// </summary>
        /// <param name="nso">Navigator structure object</param>
        /// <returns>Returns the configuration data types to be read</returns>
        public ConfigurationDataType[] BeginReadTransaction(IPCMNavigatorStructureObject nso)
        {

            // Reset per transaction. JobReady increments it once for each completed job.
            jobCounter = 0; //Reset the counter expressing the number of companies the percentage for action management.

            List<ConfigurationDataType> lReadtypes = new List<ConfigurationDataType>();  // Initialize a list of configuration data type which will be read
            string configVersion = String.Empty;                  // Version of the Configuration read from the IED

            // A new OrderNumber replaces the shared static one before Init_OrderCodeData, so no
            // order code from an earlier device carries over.
            ConPackUtilities.ConPackUtilities.OrderNumber = new OrderNumber(); //It's better to init the OrderCode of the Plug-In with object instance.

            ConPackUtilities.ConPackUtilities.OrderNumber.Init_OrderCodeData(nso); //Gets and Inits the order code of the PlugIn with order code from the IED

            // Empty when the device is offline or the read fails. That falls into the else branch
            // below and requests both HWW200 and SCL.
            configVersion = GetVersionFromIED(nso);  

            if(ConPackUtilities.ConPackUtilities.IsOrderCodeMismatch(nso))  //Checks the order code equalness IED and plant structure
            {
                new PCMToolMessage("Order code mismatch.", Category.Debug, "", nso.Caption);

                DialogResult dialogRes = MessageBox.Show(new WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), 
                    "Order code mismatch. Do you want to proceed?", nso.Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                // Only an explicit No aborts. Yes continues the read despite the mismatch.
                if (dialogRes == DialogResult.No)   
                {
                    throw new CommonReadWriteException("Order code mismatch and hence cannot perform Common Read operation.",
                            CommonReadWriteException.ExceptionSeverity.Error);
                }
            }

            if ((String.Compare(configVersion, "02.0", StringComparison.InvariantCultureIgnoreCase) == 0))    //checks the configuration version of the IED
            {
                lReadtypes.Add(ConfigurationDataType.HWW200);
            }
            else  // For other configuration versions add both
            {
                lReadtypes.Add(ConfigurationDataType.HWW200);
                lReadtypes.Add(ConfigurationDataType.SCL);        // add SCL Configuration for reading from the IED
            }

            // Set last, so any exception above leaves the ongoing flag unset. Commit or
            // CancelTransaction clears it again.
            ConPackUtilities.ConPackUtilities.SetCRWOngoing(nso, true);

            return lReadtypes.ToArray();
        }

        
        /// <summary>
        /// This function operates on different Use cases and is defined as follows:
        /// Case 3.c: FIRST WRITE (possibly after a READ).
        /// (case 3a-b ar different because they have not anything with the Common Write case,
        /// while case 3a is the initial case, so quite different).
        /// </summary>
        /// <param name="nso">Navigator Structure Object</param>
        /// <returns>Returns the configuration data types to be written</returns>
        public ConfigurationDataType[] BeginWriteTransaction(IPCMNavigatorStructureObject nso)
        {

            jobCounter = 0; //Reset the counter expressing the number of companies the percentage for action management.

            List<ConfigurationDataType> writeTypes = new List<ConfigurationDataType>();
            string configVersion = String.Empty;                  // Version of the Configuration read from the IED


            
            ConPackUtilities.ConPackUtilities.OrderNumber = new OrderNumber(); //It's better to init the OrderCode of the Plug-In with object instance.
            ConPackUtilities.ConPackUtilities.OrderNumber.Init_OrderCodeData(nso); //Gets and Inits the order code of the PlugIn with order code from the IED

             configVersion = GetVersionFromIED(nso);       

            if (ConPackUtilities.ConPackUtilities.IsOrderCodeMismatch(nso))         //Checks the order code equalness IED and plant structure
            {
                new PCMToolMessage("Order code mismatch.", Category.Debug, "", nso.Caption);

               DialogResult dialogRes = MessageBox.Show(new WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), 
                    "Order code mismatch. Do you want to proceed?", nso.Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                if (dialogRes == DialogResult.No)
                {
                    throw new CommonReadWriteException("Order code mismatch and hence cannot perform Common Read operation.",
                            CommonReadWriteException.ExceptionSeverity.Error);
                }

            }


           // Versions 02.0 and 02.10 skip the write-mode check. Any other version, including an
           // empty one from a failed read, must be in write mode.
           if ((String.Compare(configVersion, "02.0", StringComparison.InvariantCultureIgnoreCase) != 0) &&
                (String.Compare(configVersion, "02.10", StringComparison.InvariantCultureIgnoreCase) != 0) && (!ConPackUtilities.ConPackUtilities.IsIedInWriteMode(nso)))
            {
                new PCMToolException("IED is in Local mode, cannot proceed to Write. \n\r Please change IED to Remote mode and re-try Common Write", Category.Exception);
                throw new CommonReadWriteException("IED is in Local mode, cannot proceed to Write. \n\r Please change IED to Remote mode and re-try Common Write",
                            CommonReadWriteException.ExceptionSeverity.Error);
            }

            //Validate blocking logic. If it returns false, do not proceed furhter. Throw exception
            bool isLogicGateSupported = ConPackUtilities.ConPackUtilities.IsLogicGateSupported(nso);

            List<string> parameter = ConPackUtilities.ConPackUtilities.GetParametersBlockingLogic();
            // Blocking logic is validated only on devices that report logic gate support.
            if (isLogicGateSupported)
            {
                List<string> invalidSignals = new List<string>();
                if (!ConPackUtilities.ConPackUtilities.ValidateBlockingLogic(nso, out invalidSignals, parameter))
                {
                    string invalidStrings = string.Join(",", invalidSignals.ToArray());
                    new PCMToolException(resourceManager.GetString("blockingLogicError") + invalidStrings + resourceManager.GetString("blockingLogicErrorReason"), Category.Exception);                    
                    throw new CommonReadWriteException("Invalid Signal Connection- Blocking signals",
                           CommonReadWriteException.ExceptionSeverity.Error);
                }

            }

            //Validation for BI Configuration
            // Validate the BI Configuration. If it returns false, do not proceed furhter. Throw exception
            if (!ConPackUtilities.ConPackUtilities.ValidateBIConfiguration(nso))
            {
                throw new CommonReadWriteException("Invalid Binary Inputs Configuration",
                           CommonReadWriteException.ExceptionSeverity.Error);
            }


            // Runs only after every validation above has passed.
            ConPackUtilities.ConPackUtilities.SetIsLrSupportedProperty(nso);

            if ((String.Compare(configVersion, "02.0", StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                writeTypes.Add(ConfigurationDataType.HWW200);
            }
            else
            {
                writeTypes.Add(ConfigurationDataType.HWW200);
                writeTypes.Add(ConfigurationDataType.SCL);        // Add SCL Cofifguration to the write types
            }
            // The property spec is created on first use so the SetPropertyValue call has a
            // declared property to write.
            if (!nso.Dso.HasProperty("isCRWGoingOn"))
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("isCRWGoingOn", typeof(bool)));
            }
            nso.Dso.SetPropertyValue("isCRWGoingOn", true);

            ConPackUtilities.ConPackUtilities.SetCRWOngoing(nso, true);

            return writeTypes.ToArray();
        }


        /// <summary>
        /// Cancels the transaction and resets the ongoing common read write flag.
        /// </summary>
        /// <param name="nso">Navigator Structure Object</param>
        /// <returns>Always returns true</returns>
        public bool CancelTransaction(IPCMNavigatorStructureObject nso)
        {
            ConPackUtilities.ConPackUtilities.SetCRWOngoing(nso, false);
            return true;
        }

        /// <summary>
        /// Commits pending transaction from PCM600 project.
        /// </summary>
        /// <param name="nso">The NSO object of the plant structure node.</param>
        /// <returns>Always returns true</returns>
        public bool Commit(IPCMNavigatorStructureObject nso)
        {
            ConPackUtilities.ConPackUtilities.SetCRWOngoing(nso, false);
            return true;
        }

        /// <summary>
        /// Counts the job ready.
        /// </summary>
        /// <param name="nso">The NSO object of the plant structure node.</param>
        public void JobReady(IPCMNavigatorStructureObject nso)
        {
            jobCounter++;            
        }
        /// <summary>
        /// Get the version from the ied.
        /// </summary>
        /// <param name="nso">The NSO object of the plant structure node.</param>
        /// <returns>returns the version from ied</returns>
        private string GetVersionFromIED(IPCMNavigatorStructureObject nso)
        {
            string stationAdress = string.Empty;
            ushort registerCount;
            Int32[] dataRead = null;
            bool result = false;
            string versionString;
            string iedVersion = string.Empty;
            int versionLength;
            // Register 40 is read with the fixed function argument 4 and a count of 1.
            ushort startAddress = 40;            // The start address is fixed as 40 i.e. the Order code parameter. We need the station address.

            CommunicationHelper commHelper = new CommunicationHelper();
           
            // The online check runs outside the try block, so an exception from it reaches the
            // caller.
            result = commHelper.IsDeviceOnline(nso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.Any).Value;

            // A device that is online but not reached over a Modbus session aborts the
            // transaction. An offline device passes on and returns an empty version.
            if(result && !commHelper.ModbusSession)
            {
                new PCMToolMessage(resourceManager.GetString("iec103NotSupported"), Category.Exception);
                throw new CommonReadWriteException(resourceManager.GetString("iec103NotSupported"), CommonReadWriteException.ExceptionSeverity.None);
            }
            
            try
            {
                registerCount = Convert.ToUInt16(1);                                  // The number of parameters to be read from the IED is always 1.
                dataRead = new int[Convert.ToInt32(registerCount)];                   // Initializing the number of values read from the IED


                if (nso.Dso.HasProperty("Station_Address"))
                {
                    stationAdress = nso.Dso.GetPropertyValue("Station_Address").ToString();      // Gets the station address from the NSO object
                }
                // Up to three read attempts. The loop stops at the first success.
                if (result)
                {
                    for (int index = 0; index < 3; index++)
                    {
                        // A missing or non-numeric Station_Address makes Convert.ToByte throw,
                        // which the catch below turns into an empty version.
                        result = commHelper.ReadParameter(Convert.ToByte(stationAdress), 4, startAddress, registerCount, ref dataRead);   // Reads the parameters from the IED
                        if (result)
                        {
                            break;
                        }
                    }
                }
                if (result)
                {
                    // For example, register 0x020A becomes "20a", is padded to "020a", and gives
                    // "02" + "." + "10" = "02.10". Register 0x0200 gives "02.0".
                    versionString = Convert.ToString(dataRead[0], 16);                            // Converts the version to a hex string
                    versionLength = versionString.Length;
                    for (int index = 0; index < (4 - versionLength ); index++)
                    {
                        versionString = "0" + versionString;
                    }
                    // A value wider than four hex digits, including any negative int, fails this
                    // check and leaves iedVersion empty.
                    if (versionString.Length == 4)
                    {
                        var versionAfterDecimal = Convert.ToString(Convert.ToInt32(versionString.Substring(2, 2), 16));
                        iedVersion = versionString.Substring(0, 2) + "." + versionAfterDecimal;   // Type conversion (Retrieve the values required)
                    }

                }               
                
            }
            catch (Exception)
            {
            }
           
            // An empty string means the version is unknown. Callers treat it like any version
            // other than 02.0.
            return iedVersion;                                                  // Returns the version of the device
        }
    }
}
