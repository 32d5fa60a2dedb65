using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Data;
using System.Threading;
using System.Net.NetworkInformation;
using System.Globalization;
using DRAVEVIO.PCM.COUGAR.Utilities;
using System.Diagnostics;
using LogCategory = DRAVEVIO.PCM.Utility.Logging.Category;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// Runs MODBUS and IEC 103 serial operations for one device through
    /// MODBUSSerialCommunicationWrapper. The lock-guarded calls open the connection, perform one
    /// request and close it again, all inside commLockObject. That lock is static, so it serializes
    /// operations across every CommunicationHelper instance, not per device. A caller that cannot
    /// get the lock within the timeout gets a default result rather than waiting.
    /// </summary>
    public class CommunicationHelper : IDisposable
    {
        #region Constants

        /// <summary>
        /// Sub-function codes for ReadParameter(byte, byte, ref short). ValidateConnection reads
        /// Mod_Addr to probe the device.
        /// </summary>
        enum SubFuncCodesForCommSettings
        {
            /// <summary>
            /// Modbus communication address
            /// </summary>
            Mod_Addr = 1,
            /// <summary>
            /// Modbus communication baudrate
            /// </summary>
            Baud_Rate = 2,
            /// <summary>
            /// Modbus communication parity
            /// </summary>
            Parity = 3
        }

        /// <summary>
        /// IED product type addr
        /// </summary>
        private const int IED_Prod_Type_Reg_Addr = 34;
        #endregion

        #region Communication Helper User Actions

        /// <summary>
        /// Parameter Ready event status of the parameter job
        /// </summary>
        /// <param name="status">Job status</param>
        /// <param name="data">Job description</param>
        public delegate void CommHelperParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] data);
        /// <summary>
        /// Event is raised when the parameter job is done or when a failure occurs
        /// </summary>
        public CommHelperParameterJobReadyEvent CommHelperParameterJobReadyEventHandler;

        /// <summary>
        /// Parameter Status event of the parameter job
        /// </summary>
        /// <param name="status">Job Status</param>
        /// <param name="data">Job description</param>
        /// <param name="index">Parameter number</param>
        /// <param name="count">Parameter description total count</param>
        public delegate void CommHelperParameterJobStatusEvent(ParameterJobStatus status, PCMParameterDescription[] data, int index, int count);
        /// <summary>
        /// Event is raised when the parameter job status has changed
        /// </summary>
        public CommHelperParameterJobStatusEvent CommHelperParameterJobStatusEventHandler;

        #endregion Communication Helper User Actions

        #region Private Variables

        /// <summary>
        /// Instance of the modbus communication wrapper
        /// </summary>
        private MODBUSSerialCommunicationWrapper modBusUtil;

        /// <summary>
        /// Value to be used for the cache age
        /// </summary>
        private DateTime dt;

        /// <summary>
        /// Progress bar
        /// </summary>
        private ProgressBar progressBar;

        /// <summary>
        /// Manual reset event
        /// </summary>
        private ManualResetEvent mre;

        /// <summary>
        /// Value that indicates whether the device is online
        /// </summary>
        private bool isDeviceOnline;

        /// <summary>
        /// Value that indicates whether an old configuration file version is used
        /// </summary>
        private bool tempOldConfFileVersion;

        #endregion Private Variables

        #region Update Event
        /// <summary>
        /// Method called whenever the log event is recieved is true
        /// </summary>
        /// <param name="e"></param>
        public delegate void UpdateEventHandler(UpdateEventEventArgs e);
        /// <summary>
        /// Event that is emitted by setting modules to track
        /// current design/device changes
        /// </summary>
        public event UpdateEventHandler OnUpdateEvent;
        #endregion

        /// <summary>
        /// Value that indicates whether an old configuration file version is used
        /// </summary>
        public bool TempOldConfFileVersion
        {
            get { return tempOldConfFileVersion; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationHelper()
        {
            // Both events must exist before any job method runs, because those methods Reset and
            // WaitOne on them. Dispose closes and clears them, so job methods cannot be used after
            // Dispose.
            readMre = new ManualResetEvent(false);
            writeMre = new ManualResetEvent(false);
        }

        /// <summary>
        /// Function to perform Device Online Check
        /// </summary>
        /// <param name="nso">Device NSO</param>
        /// <param name="connPackDispatcher">Connpack dispatcher used to identify who invoked online check</param>
        /// <returns>True if device is online</returns>
        public bool? IsDeviceOnline(IPCMNavigatorStructureObject nso, ConPackUtilities.ConnPackDispatcher connPackDispatcher)
        {
            // Online check: opens the serial connection and validates it as Modbus. If that fails,
            // it tries IEC 103 authentication, then closes the connection again. Every return path
            // yields true or false. An exception from opening, or from the station address
            // conversion, propagates after the lock is released.
            bool? returnValue = null;
            // Waits 8 s for the shared lock, shorter than the 10 s used by the other operations.
            int commonMutexLockTimeout = 8000;
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout)) //This online check is in progress targeted to IED. So dont proceed further and come back after some time
            {
                try
                {
                    new Utility.Exceptions.PCMToolMessage("Connpack dispatcher:" +  Convert.ToString(connPackDispatcher), LogCategory.Debug);
                    // Adopts nso only when nothing usable is stored. OpenConnection below replaces
                    // it anyway whenever the GUID differs.
                    if (iedNso == null || iedNso.Dso == null)
                    {
                        iedNso = nso;
                    }

                    if (communicationWrapper == null)
                    {
                        communicationWrapper = new DRAVEVIO.PCM.COUGAR.ModbusUtilities.MODBUSSerialCommunicationWrapper();
                    }

                    // Assumed Modbus until IEC 103 authentication succeeds below. It is reset on
                    // every check, so ModbusSession reflects only the latest check.
                    _modbusSession = true;


                    returnValue = OpenConnection(nso);
                    if (returnValue == true)
                    {
                        try
                        {
                            returnValue = ValidateConnection();
                            if (returnValue == true)
                            {                               
                                new Utility.Exceptions.PCMToolMessage("Connection is valid", LogCategory.Debug);
                            }
                            else
                            {
                                new Utility.Exceptions.PCMToolMessage("Connection is invalid", LogCategory.Debug);
                            }

                            // A device that fails the Modbus probe may still answer IEC 103 on the
                            // same open connection. Success there marks the session as non-Modbus
                            // and counts as online. stationID comes from OpenConnection or
                            // ValidateConnection. An empty or out-of-byte-range value makes
                            // Convert.ToByte throw.
                            if (returnValue != true)
                            {
                                returnValue = ResetCommunicationUnitToAuthenticateIEC103(Convert.ToByte(stationID));
                                if (returnValue == true)
                                {
                                    _modbusSession = false;
                                }
                            }
                        }
                        finally
                        {
                            // The port opened by this check is closed even when validation throws.
                            CloseConnection();
                        }
                    }

                   
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else 
          {
                // Some Config /PST/reading parameters operation are in progress with IED. So do not interrupt and return online as true to take care of other operation concurrently in progress 
                if (ConPackUtilities.IsCRWOngoing(nso) || ConPackUtilities.IsPSTOngoing(nso))
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        private static bool isConfigTransactionSessionOngoing = false;
        /// <summary>
        /// Set from the Station_Address property by OpenConnection, or by ValidateConnection when
        /// empty. It is kept between calls, so a device lacking that property reuses the previous
        /// value.
        /// </summary>
        string stationID = string.Empty;
        bool _modbusSession = true;
        /// <summary>
        /// False only after IsDeviceOnline authenticated the device through IEC 103 instead of
        /// Modbus.
        /// </summary>
        public bool ModbusSession
        {
            get { return _modbusSession; }
        }

        /// <summary>
        /// Function to check whether communication can be done to the device.
        /// </summary>
        /// <param name="iedNavigatorStructureObject">Device NSO</param>
        /// <returns>True if device is online</returns>
        private bool IsObjectRDForCommunication(IPCMNavigatorStructureObject iedNavigatorStructureObject)
        {
            // True only when all three hold: the Dso belongs to the COInterfaceStructure, that
            // structure holds an object for it, and the Dso has a non-empty IP property. Any
            // exception while checking counts as false.
            IPCMNavigatorStructure[] structures = iedNavigatorStructureObject.Kernel.Navigator.GetStructures();
            IPCMNavigatorStructure navCoStructure = null;
            bool validCommObject = false;

            //Structure of type COInterfaceStructure
            foreach (IPCMNavigatorStructure structure in structures)
            {
                //COInterfaceStructure Type is DataStructureType = 3, COInterfaceStructure
                if (structure.StructureType.Equals(DataStructureType.COInterfaceStructure))
                {
                    navCoStructure = structure;
                    break;
                }
            }

            // If no COInterfaceStructure exists, navCoStructure stays null. The resulting
            // exception is caught here and yields false.
            try
            {
                //if interface structure is not parent then retrieve device structure and check for COInterface object
                if (iedNavigatorStructureObject.Dso.DataStructureTypeCollection.Contains(DataStructureType.COInterfaceStructure))
                {
                    //Get Ln Communication object
                    if (navCoStructure.GetObject(iedNavigatorStructureObject.Dso) != null)
                        validCommObject = true;
                }
                else // if interface structure is parent then retrieve Parent (Station) and look for COInterface structure object
                {
                    validCommObject = false;
                }
            }
            catch
            {
                validCommObject = false;
            }

            if (validCommObject)
            {
                try
                {
                    //Check Special Handling for Unit - Get IP
                    //in cloned RD the Checksum value property and IP property is copied so this check will pass
                    if (iedNavigatorStructureObject.Dso.HasProperty("IP"))
                    {
                        // A non-string IP value throws on the cast and is swallowed, giving false.
                        string s = "";
                        s = (string)iedNavigatorStructureObject.Dso.GetPropertyValue("IP");
                        if (!String.IsNullOrEmpty(s))
                        {
                            return true;
                        }
                    }
                }
                catch
                {}
            }
                
            return false;
        }

        /// <summary>
        /// Function to check whether IED is connected and second layer of protection to online check.
        /// </summary>
        /// <param name="nso">Device NSO</param>
        /// <returns>True if device is online</returns>
        private bool IsDeviceConnected(IPCMNavigatorStructureObject nso)
        {
            //Ping
            Ping pingSender = new Ping();
            // Pings the device IP up to three times with a 1500 ms timeout each and returns true
            // on the first success, so the worst case is about 4.5 s. It also creates the wrapper
            // if missing. Any of these returns false at once: a missing IP property, a failed
            // read, an empty IP, or an exception from Ping.Send.
            PingOptions options = new PingOptions();
            string ipAddress = "";
            byte[] data = Encoding.ASCII.GetBytes("xthisispingdatafromfiiedconpackx");
            int timeout = 1500;

            PingReply reply = null;

            try
            {
                if (communicationWrapper == null)
                {
                    communicationWrapper = new DRAVEVIO.PCM.COUGAR.ModbusUtilities.MODBUSSerialCommunicationWrapper();
                }
            }
            catch
            {
            }
            
            try
            {
                //Check Special Handling for Unit - Get IP
                if (String.IsNullOrEmpty(ipAddress))
                {
                    if (nso.Dso.HasProperty("IP"))
                    {
                        ipAddress = (string)nso.Dso.GetPropertyValue("IP");
                    }
                    else
                    {
                        new Utility.Exceptions.PCMToolMessage("Can't find IEDs IP address.", LogCategory.Debug);
                        return false;
                    }
                }
            }
            catch
            {
                new Utility.Exceptions.PCMToolMessage("Getting IEDs IP address from projectdata server failed.", LogCategory.Debug);
                return false;
            }

            //Try to send 3 ping
            if (!String.IsNullOrEmpty(ipAddress))
            {
                try
                {
                    // There is no pause between attempts beyond the time Send itself takes.
                    for (int i = 0; i < 3; i++)
                    {

                        new Utility.Exceptions.PCMToolMessage("Now pinging the IED in address:" + ipAddress, LogCategory.Debug);
                        reply = pingSender.Send(ipAddress, timeout, data, options);

                        if (reply != null && reply.Status == IPStatus.Success)
                        {
                            new Utility.Exceptions.PCMToolMessage(ipAddress + " replied", LogCategory.Debug);
                            return true;
                        }

                    }
                }
                catch (Exception exp)
                {
                    new Utility.Exceptions.PCMToolMessage("Pinging the IED in address:" + ipAddress + " failed. " + exp.Message, LogCategory.Debug);
                    return false;
                }
            }
            else
            {
                new Utility.Exceptions.PCMToolMessage("IEDs IP address was not valid.", LogCategory.Debug);
                return false;
            }

            // Reached after three unsuccessful replies. The status of the last one is logged.
            new Utility.Exceptions.PCMToolMessage("Pinging the IED in address:" + ipAddress + " failed.", LogCategory.Debug);
            if (reply != null)
            {
                new Utility.Exceptions.PCMToolMessage("Ping status code was: " + reply.Status.ToString(), LogCategory.Debug);
            }
            
            return false;

        }

        /// <summary>
        /// Function to Restart OPC Server
        /// </summary>
        /// <param name="nso"></param>
        /// <returns>True if OPC Server restart is successful</returns>
        public bool RestartOPCServer(IPCMNavigatorStructureObject nso)
        {
            // Finds the device's object in the COInterfaceStructure, walks up to its OPCStation
            // parent and asks PCMCommManagementService to restart that server. True means the
            // restart was requested. Any exception, including a failed cast of the service,
            // returns false.
            try
            {
                DRAVEVIO.PCM.Communication.PCMCommManagementService pcmCommManagementService = (DRAVEVIO.PCM.Communication.PCMCommManagementService)nso.Kernel.GetServiceTool("PCMCommManagementService");

                //Structure of type COInterfaceStructure.IsDeviceOnline
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure navCoStructure = null;
                IPCMNavigatorStructureObject OPCStationNso = null;
                bool validCommObject = false;

                //Structure of type COInterfaceStructure
                foreach (IPCMNavigatorStructure structure in structures)
                {
                    //COInterfaceStructure Type is DataStructureType = 3, COInterfaceStructure
                    if (structure.StructureType.Equals(DataStructureType.COInterfaceStructure))
                    {
                        navCoStructure = structure;
                        break;
                    }
                }

                try
                {
                    //if interface structure is not parent then retrieve device structure and check for COInterface object
                    if (nso.Dso.DataStructureTypeCollection.Contains(DataStructureType.COInterfaceStructure))
                    {
                        //Get Ln Communication object
                        if (navCoStructure.GetObject(nso.Dso) != null)
                        {
                            validCommObject = true;
                            // Same lookup as the condition above; its result is the starting point
                            // for the OPCStation search.
                            OPCStationNso = navCoStructure.GetObject(nso.Dso);
                        }
                    }
                    else // if interface structure is parent then retrieve Parent (Station) and look for COInterface structure object
                    {
                        validCommObject = false;
                    }
                }
                catch
                {
                    validCommObject = false;
                }

                if (validCommObject)
                {
                    // A device with no OPCStation ancestor returns false without contacting the
                    // service.
                    OPCStationNso = ConPackUtilities.GetParentNso(OPCStationNso, DataStructureObjectType.OPCStation);
                    if (OPCStationNso == null)
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Couldn't find OPC server!!!", LogCategory.Debug);
                        return false;
                    }
                    
                    pcmCommManagementService.RestartOPCServer(OPCStationNso);

                }
                else
                {
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Couldn't find OPC server!!!", LogCategory.Debug);
                    return false;
                }

            }
            catch (System.Exception exp)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Restarting OPC server failed! " + exp.Message, LogCategory.Debug);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get IP address from project data
        /// </summary>
        /// <param name="iedNavigatorStructureObject">Device NSO</param>
        public string GetIPAddress(IPCMNavigatorStructureObject iedNavigatorStructureObject)
        {
            // Returns the IP property as stored. It returns an empty string when the property is
            // missing or reading it throws, and a stored null comes back as null. Also creates the
            // wrapper if missing.
            string iPAddress = "";

            try
            {
                //CommHelper 
                if (communicationWrapper == null)
                {
                    communicationWrapper = new DRAVEVIO.PCM.COUGAR.ModbusUtilities.MODBUSSerialCommunicationWrapper();
                }
            }
            catch
            {
            }


            try
            {
                //Check Special Handling for Unit - Get IP
                if (String.IsNullOrEmpty(iPAddress))
                {
                    if (iedNavigatorStructureObject.Dso.HasProperty("IP"))
                    {
                        iPAddress = (string)iedNavigatorStructureObject.Dso.GetPropertyValue("IP");
                    }
                    else
                    {
                        new Utility.Exceptions.PCMToolMessage("Can't find IEDs IP address.", LogCategory.Debug);
                        return "";
                    }
                }
            }
            catch
            {
                new Utility.Exceptions.PCMToolMessage("Can't find IEDs IP address.", LogCategory.Debug);
                return "";
            }

            return iPAddress;
        }
        /// <summary>
        /// Begin session with device
        /// </summary>
        /// <param name="nso">Device NSO</param>
        public void BeginSession(IPCMNavigatorStructureObject nso)
        {
            // Keeps an already stored iedNso; only the first call sets it. The wrapper is created
            // before nso is checked, so a null nso still leaves a wrapper behind. A reservation
            // reported as DeviceOffline throws.
            if (iedNso == null)
            {
                iedNso = nso;
            }
            if (communicationWrapper == null)
            {
                communicationWrapper = new MODBUSSerialCommunicationWrapper();
            }
            if (nso != null)
            {
                PCMReservationInfo reservationInfo = communicationWrapper.BeginSession(nso, "127.0.0.1", "ConPackUtilities", "xx");
                if (reservationInfo.Status == ReservationStatus.DeviceOffline)
                {
                    throw new Exception(resourceManager.GetString("deviceOffline"));
                }
            }
            else
            {
                throw new DRAVEVIO.PCM.Utility.Exceptions.PCMToolException(resourceManager.GetString("invalidNso"), LogCategory.High);
            }
        }

        /// <summary>
        /// Checks the current IED Status
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        private bool CheckStatus(IPCMNavigatorStructureObject nso)
        {
            // Waits while the IED status is CheckingMode: up to 180 polls at 500 ms, i.e. 90 s. If
            // the status is then Undefined, it waits 8 s more. Any status other than Up afterwards
            // throws, with the status text appended.
            PCMIEDStatus status = PCMCommunicationWrapper.GetIEDStatusInstance(nso);

            //Wait for the 90s
            //with checks made at a time interval 500 ms
            int count = 180;
            while (status.GetStatus() == IEDStatus.CheckingMode)
            {
                if (count < 1)
                {
                    break;
                }
                Thread.Sleep(500);
                count--;
            }
            if (status.GetStatus() == IEDStatus.Undefined)
            {
                Thread.Sleep(8000);
            }

            if (status.GetStatus() != IEDStatus.Up)
            {
                throw new Exception(resourceManager.GetString("deviceOffline") + " " + status.StatusText);
            }
            return true;

        }


        /// <summary>
        /// Check IED Status
        /// </summary>
        private void CheckIEDStatus(IPCMNavigatorStructureObject nso)
        {
            //Wait for the 30s
            //with checks made at a time interval 500 ms
            int count = 60;

            // Polls IsOnline up to 60 times at 500 ms, i.e. 30 s, then throws if still offline.
            // Requires a wrapper.
            while (!communicationWrapper.IsOnline)
            {
                if (count < 1)
                {
                    break;
                }
                Thread.Sleep(500);
                count--;
            }
            if (!communicationWrapper.IsOnline)
            {
                throw new Exception(resourceManager.GetString("deviceOffline"));
            }
        }

        /// <summary>
        /// End session with device
        /// </summary>
        public void EndSession()
        {
            // The wrapper is cleared even when its EndSession throws, so the next operation
            // creates a fresh one. A second call only logs.
            if (communicationWrapper != null)
            {
                try
                {
                    //end session 
                    communicationWrapper.EndSession();
                    communicationWrapper = null;
                }
                catch
                {
                }
                finally
                {
                    communicationWrapper = null;
                }
            }
            else
            {
                new Utility.Exceptions.PCMToolMessage("EndSession called twice in CommunicationHelper!", LogCategory.Debug);
            }
        }

        #region ParameterReadWriteAPI

        /// <summary>
        /// Read Parameter Device
        /// </summary>
        /// <param name="iedNavigatorStructureObject">Device Nso</param>
        /// <param name="parameterNames">Parameters to be read</param>
        /// <param name="tryCount">Retry count</param>
        /// <returns>Array of Pcm Parameter Description</returns>
        public PCMParameterDescription[] ReadParameter(IPCMNavigatorStructureObject iedNavigatorStructureObject, List<string> parameterNames, int tryCount)
        {
            // create parameter list from parameter names
            List<IEC61850ParameterDescription> iPCMparameterDescriptionList = new List<IEC61850ParameterDescription>();
            // Reads named parameters as an IEC 61850 read job and blocks until a job handler
            // signals readMre; WaitOne has no timeout. Returns the job's descriptions only when
            // the final status is Finished; otherwise it throws parameterReadFailed. This method
            // does not take commLockObject.
            foreach (string s in parameterNames)
            {
                // The functional constraint is looked up per name. false selects the read variant;
                // the write passes true.
                iPCMparameterDescriptionList.Add(new IEC61850ParameterDescription(s, ConPackUtilities.GetFunctionalConstraint(s, false, iedNavigatorStructureObject)));
            }

            bool waitOk = false;
            try
            {
                bool parentVL = IsParentVLDialup(iedNavigatorStructureObject);             
            }
            catch
            {
            }

            // Checked before opening, so this call needs a wrapper from an earlier BeginSession,
            // IsDeviceOnline or similar call.
            if (communicationWrapper == null)
            {
                throw new Exception(resourceManager.GetString("commNotInitialized"));
            }

            //initialize wrapper
            communicationWrapper.MODBUSSerialParameterJobReadyEventHandler = new MODBUSSerialParameterJobReadyEvent(ParameterReadReadyEvent);
            communicationWrapper.MODBUSSerialParameterJobStatusEventHandler = new MODBUSSerialParameterJobStatusEvent(ParameterReadStatusEvent);

            // Reset before the job starts, so a Set left over from an earlier job cannot end the
            // wait at once.
            readMre.Reset();
            //start job
            OpenConnection(iedNavigatorStructureObject);
            communicationWrapper.StartParameterReadJob(iPCMparameterDescriptionList.ToArray(), ParameterJobControl.Continue);

            waitOk = readMre.WaitOne();
            CloseConnection();

            if (waitOk)
            {
                ParameterJobStatus readJobstate = readJobStatus;

                // Any other final status, including Stopping, means failure.
                if (readJobstate == ParameterJobStatus.Finished)
                {
                    string s = iedNavigatorStructureObject.Caption;
                    new Utility.Exceptions.PCMToolMessage("Parameter reading succeeded.", LogCategory.Debug);
                    return readJobDesc;
                }
                else
                {
                    throw new Exception(resourceManager.GetString("parameterReadFailed"));
                }
            }
            else
            {
                throw new Exception(resourceManager.GetString("parameterReadFailed"));
            }
        }

        /// <summary>
        /// Handler for parameter read ready event
        /// </summary>
        /// <param name="status">Parameter Job Status</param>
        /// <param name="description">Parameter Description</param>
        void ParameterReadReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Status and descriptions are stored before Set, so the waiting thread reads this
            // job's result.
            readJobStatus = status;
            readJobDesc = description;
            readMre.Set();
        }
        /// <summary>
        /// Handler for the parameter read status event
        /// </summary>
        /// <param name="status">Parameter Job Status</param>
        /// <param name="description">Parameter Description</param>
        void ParameterReadStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Progress statuses are ignored. Stopping stops the job and releases the waiting
            // reader. Any other status, such as an error, also releases it, and because it is not
            // Finished the read then fails.
            switch (status)
            {
                case ParameterJobStatus.NotUsed:
                case ParameterJobStatus.Ready:
                case ParameterJobStatus.Finished:
                case ParameterJobStatus.Reading:
                    //Do Nothing
                    break;
                case ParameterJobStatus.Stopping:
                    communicationWrapper.StopParameterJob();
                    readJobStatus = status;
                    readJobDesc = description;
                    readMre.Set();
                    break;
                default:
                    readJobStatus = status;
                    readJobDesc = description;
                    readMre.Set();
                    break;
            }
        }

        /// <summary>
        /// Write Parameter Device
        /// </summary>
        /// <param name="parameters">Parameters to be written</param>
        /// <param name="tryCount">Retry count</param>
        /// <returns>True if write is successful</returns>
        public bool WriteParameter(IPCMNavigatorStructureObject iedNavigatorStructureObject, List<PCMParameterDescription> parameters, int tryCount)
        {
            // create parameter list from parameter names
            List<IEC61850ParameterDescription> iPCMparameterDescriptionList = new List<IEC61850ParameterDescription>();
            // Writes parameters as an IEC 61850 write job, with the same wait and result rules as
            // the named read. Retries use tryCount, a 600 ms delay and a 10 s timeout. Below a
            // dial-up virtual line, 3 retries, 1000 ms and 6 s are used instead.
            List<string> lebStrings = new List<string>();
            foreach (PCMParameterDescription s in parameters)
            {
                // Each entry is created with status Committing and the write variant of the
                // functional constraint.
                iPCMparameterDescriptionList.Add(new IEC61850ParameterDescription(s.Name, s.Value,
                    ParameterJobStatus.Committing, ConPackUtilities.GetFunctionalConstraint(s.Name, true, iedNavigatorStructureObject)));
            }

            bool waitOk = false;
            bool parentVL = false;
            try
            {
                // An exception here keeps parentVL false, so the normal retry settings apply.
                parentVL = IsParentVLDialup(iedNavigatorStructureObject);
                
            }
            catch
            {
            }

            if (communicationWrapper == null)
            {
                throw new Exception(resourceManager.GetString("commNotInitialized"));
            }
            //initialize wrapper
            communicationWrapper.MODBUSSerialParameterJobReadyEventHandler = new MODBUSSerialParameterJobReadyEvent(ParameterWriteReadyEvent);
            communicationWrapper.MODBUSSerialParameterJobStatusEventHandler = new MODBUSSerialParameterJobStatusEvent(ParameterWriteStatusEvent);

            // As in the read, no leftover signal may end the wait early.
            writeMre.Reset();

            communicationWrapper.RetryCount = tryCount;
            communicationWrapper.RetryDelay = 600;
            communicationWrapper.Timeout = 10 * 1000;
            if (parentVL)
            {
                communicationWrapper.RetryCount = 3;
                communicationWrapper.RetryDelay = 1000;
                communicationWrapper.Timeout = 6000;
            }
            
            //start job
            OpenConnection(iedNavigatorStructureObject);
            communicationWrapper.StartParameterWriteJob(iPCMparameterDescriptionList.ToArray(), ParameterJobControl.Continue);
            
            waitOk = writeMre.WaitOne();
            CloseConnection();

            if (waitOk)
            {
                ParameterJobStatus readJobstate = writeJobStatus;

                if (readJobstate == ParameterJobStatus.Finished)
                {
                    new Utility.Exceptions.PCMToolMessage("Parameter writing succeeded.", LogCategory.Debug);
                    return true;
                }
                else
                {
                    throw new Exception(resourceManager.GetString("parameterWriteFailed"));
                }
            }
            else
            {
                throw new Exception(resourceManager.GetString("parameterWriteFailed"));
            }
        }

        /// <summary>
        /// Handler for parameter write ready event
        /// </summary>
        /// <param name="status">Parameter Job Status</param>
        /// <param name="description">Parameter Description</param>
        void ParameterWriteReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Stored before Set, as in the read handler.
            writeJobStatus = status;
            writeJobDesc = description;
            writeMre.Set();
        }
        /// <summary>
        /// Handler for the parameter write status event
        /// </summary>
        /// <param name="status">Parameter Job Status</param>
        /// <param name="description">Parameter Description</param>
        void ParameterWriteStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Same mapping as the read status handler, applied to the write state and writeMre.
            switch (status)
            {
                case ParameterJobStatus.NotUsed:
                case ParameterJobStatus.Ready:
                case ParameterJobStatus.Finished:
                case ParameterJobStatus.Reading:
                    //Do Nothing
                    break;
                case ParameterJobStatus.Stopping:
                    communicationWrapper.StopParameterJob();
                    writeJobStatus = status;
                    writeJobDesc = description;
                    writeMre.Set();
                    break;
                default:
                    writeJobStatus = status;
                    writeJobDesc = description;
                    writeMre.Set();
                    break;
            }
        }
        /// <summary>
        /// Manages the read/write ready status of the parameter job
        /// </summary>
        private ManualResetEvent readMre;

        /// <summary>
        /// Manages the read/write status of the parameter job
        /// </summary>
        private ManualResetEvent writeMre;

        /// <summary>
        /// Manages the read event operations
        /// </summary>
        private volatile PCMParameterDescription[] readJobDesc;

        /// <summary>
        /// Manages the write event operations
        /// </summary>
        private volatile PCMParameterDescription[] writeJobDesc;

        /// <summary>
        /// Manages the stateChange during read event operations
        /// </summary>
        private volatile ParameterJobStatus readJobStatus;

        /// <summary>
        /// Manages the statechange during write event operations
        /// </summary>
        private volatile ParameterJobStatus writeJobStatus;

        /// <summary>
        /// Manages the common event operations of readJobDesc and writeJobDesc
        /// </summary>
        private volatile PCMParameterDescription[] jobDesc;

        /// <summary>
        /// Manages the common event operations of readJobStatus and writeJobStatus
        /// </summary>
        private volatile ParameterJobStatus jobStatus;

        /// <summary>
        /// Indicates whether the parent of the current object has a Dialup VL. Also this gives
        /// the nso at which the parent is resolved.
        /// </summary>
        /// <param name="selectedNso">The Nso basis whose parent is to be determined</param>
        /// <returns></returns>
        private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
        {
            #region Sercom Dial up Related Functions
            // Walks up from selectedNso itself until a COVirtualLine is found. A null parent,
            // reaching DesignVersionRoot, or any exception means no virtual line. Returns true
            // only when that line has a ConnectionType property equal to Connection.Dialup.
            IPCMNavigatorStructureObject nSoParentAtVLNSO = selectedNso;
            try
            {
                while (nSoParentAtVLNSO.Dso.DataStructureObjectType != DataStructureObjectType.COVirtualLine)
                {
                    nSoParentAtVLNSO = nSoParentAtVLNSO.GetParent();
                    if (nSoParentAtVLNSO == null || nSoParentAtVLNSO.Dso.DataStructureObjectType == DataStructureObjectType.DesignVersionRoot)
                    {
                        //Should not happen
                        nSoParentAtVLNSO = null;
                        break;
                    }
                }
            }
            catch
            {
                //Was not parent (and lost functionality to find this out)
                nSoParentAtVLNSO = null;
            }
            if (nSoParentAtVLNSO != null && nSoParentAtVLNSO.Dso != null && nSoParentAtVLNSO.Dso.DataStructureObjectType == DataStructureObjectType.COVirtualLine)
            {
                if (nSoParentAtVLNSO.Dso.HasProperty("ConnectionType"))
                {
                    // A ConnectionType value of another type throws here, outside the try; callers
                    // catch it.
                    if ((Connection)nSoParentAtVLNSO.Dso.GetPropertyValue("ConnectionType") == Connection.Dialup)
                    {
                        return true;
                    }
                    return false;
                }

            }
            #endregion
            return false;
        }

        #endregion ParameterReadWriteAPI

        #region Configuration and PST
        /// <summary>
        /// Start PST Parameter Read Job
        /// </summary>
        /// <param name="iParam"></param>
        /// <param name="jobControl"></param>
        /// <returns></returns>
        public bool StartParameterReadJob(IEC61850ParameterDescription[] iParam, ParameterJobControl jobControl)
        {
            // PST read: takes the shared lock for up to 10 s, opens the connection of the stored
            // iedNso, begins a session, and blocks until PSTDispatcherJobReadyEvent sets readMre.
            // iedNso must have been set by an earlier call. A lock timeout or a failed open is
            // reported to listeners as ConnectinError and returns false.
            bool retVal = false;
            int commonMutexLockTimeout = 10 * 1000; // ms

            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    retVal = OpenConnection(iedNso);
                    if (retVal)
                    {
                        try
                        {
                            if (communicationWrapper == null)
                            {
                                throw new Exception(resourceManager.GetString("commNotInitialized"));
                            }
                            // The session begins after the connection is open. It ends after the
                            // connection is closed, in the finally below.
                            communicationWrapper.BeginSession(iedNso, "127.0.0.1", "ParameterDispatcher", "xx");
                            readMre.Reset();

                            //initialize wrapper
                            communicationWrapper.MODBUSSerialParameterJobReadyEventHandler = new MODBUSSerialParameterJobReadyEvent(PSTDispatcherJobReadyEvent);
                            communicationWrapper.MODBUSSerialParameterJobStatusEventHandler = new MODBUSSerialParameterJobStatusEvent(PSTDispatcherStatusEvent);

                            communicationWrapper.StartParameterReadJob(iParam, jobControl);

                            readMre.WaitOne();
                            return retVal;
                        }
                        finally
                        {
                            // Removing a new delegate for the same method and target detaches the
                            // one added above, so later jobs of this wrapper do not reach the PST
                            // listeners.
                            communicationWrapper.MODBUSSerialParameterJobReadyEventHandler -= new MODBUSSerialParameterJobReadyEvent(PSTDispatcherJobReadyEvent);
                            communicationWrapper.MODBUSSerialParameterJobStatusEventHandler -= new MODBUSSerialParameterJobStatusEvent(PSTDispatcherStatusEvent);
                            CloseConnection();
                            communicationWrapper.EndSession();
                        }
                    }
                    // Reached only when OpenConnection returned false; listeners still get a ready
                    // callback.
                    PSTDispatcherJobReadyEvent(ParameterJobStatus.ConnectinError, iParam);
                    return retVal;
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
            {
                //could not able to get lock
                PSTDispatcherJobReadyEvent(ParameterJobStatus.ConnectinError, iParam);
                return retVal;
            }
        }


        /// <summary>
        /// PST dispatcher job ready event
        /// </summary>
        /// <param name="status">parameter job status</param>
        /// <param name="description">parameter description</param>
        void PSTDispatcherJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Sets readMre first so the waiting Start method can return, then pumps pending window
            // messages and forwards to the listener. readMre is manual-reset and stays signaled
            // until the next Reset. When called for ConnectinError, nothing waits on it.
            readMre.Set();
            Application.DoEvents();
            if (CommHelperParameterJobReadyEventHandler != null)
            {
                CommHelperParameterJobReadyEventHandler.Invoke(status, description);
            }
        }
        /// <summary>
        /// PST dispatcher status event
        /// </summary>
        /// <param name="status">parameter job status</param>
        /// <param name="description">parameter description</param>
        /// <param name="count">count</param>
        /// <param name="totalCount">total count</param>
        void PSTDispatcherStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Progress is forwarded unchanged; nothing here stops or releases the job.
            if (CommHelperParameterJobStatusEventHandler != null)
            {
                CommHelperParameterJobStatusEventHandler.Invoke(status, description, count, totalCount);
            }
        }

        /// <summary>
        /// Start PST Parameter Write Job
        /// </summary>
        /// <param name="iParam"></param>
        /// <param name="jobControl"></param>
        /// <returns></returns>
        public bool StartParameterWriteJob(IEC61850ParameterDescription[] iParam, ParameterJobControl jobControl)
        {
            // PST write: same lock, session and error rules as StartParameterReadJob.
            bool retVal = false;
            int commonMutexLockTimeout = 10 * 1000; // ms

            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    retVal = OpenConnection(iedNso);
                    if (retVal)
                    {
                        try
                        {
                            if (communicationWrapper == null)
                            {
                                throw new Exception(resourceManager.GetString("commNotInitialized"));
                            }
                            communicationWrapper.BeginSession(iedNso, "127.0.0.1", "ParameterDispatcher", "xx");
                            // Waits on readMre, not writeMre, because PSTDispatcherJobReadyEvent
                            // only sets readMre.
                            readMre.Reset();

                            //initialize wrapper
                            communicationWrapper.MODBUSSerialParameterJobReadyEventHandler = new MODBUSSerialParameterJobReadyEvent(PSTDispatcherJobReadyEvent);
                            communicationWrapper.MODBUSSerialParameterJobStatusEventHandler = new MODBUSSerialParameterJobStatusEvent(PSTDispatcherStatusEvent);

                            communicationWrapper.StartParameterWriteJob(iParam, jobControl);

                            readMre.WaitOne();
                            return retVal;
                        }
                        finally
                        {
                            communicationWrapper.MODBUSSerialParameterJobReadyEventHandler -= new MODBUSSerialParameterJobReadyEvent(PSTDispatcherJobReadyEvent);
                            communicationWrapper.MODBUSSerialParameterJobStatusEventHandler -= new MODBUSSerialParameterJobStatusEvent(PSTDispatcherStatusEvent);
                            CloseConnection();
                            communicationWrapper.EndSession();
                        }
                    }
                    PSTDispatcherJobReadyEvent(ParameterJobStatus.ConnectinError, iParam);
                    return retVal;
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
            {
                //could not able to get lock
                PSTDispatcherJobReadyEvent(ParameterJobStatus.ConnectinError, iParam);
                return retVal;
            }
        }
        #endregion Configuration and PST

        #region WrapperMethods
        /// <summary>
        /// Stops the parameter job
        /// </summary>
        public void StopParameterJob()
        {
            // This and the next two methods require a wrapper and act on the job it is currently
            // running.
            communicationWrapper.StopParameterJob();
        }
        /// <summary>
        /// Skips the paramter job
        /// </summary>
        public void SkipParameterJob()
        {
            communicationWrapper.SkipParameterJob();
        }
        /// <summary>
        /// Retries the parameter job
        /// </summary>
        public void RetryParameterJob()
        {
            communicationWrapper.RetryParameterJob();
        }

        /// <summary>
        /// Gets the available comm ports
        /// </summary>
        /// <returns></returns>
        public static string[] GetCOMPorts()
        {
            //get the comm ports available on the system
            string[] strComPort = null;
            // Sorts port names numerically: strips the first three characters, parses the rest,
            // and rebuilds "COM" + number. Example: {"COM10", "COM3", "COM1"} becomes {"COM1",
            // "COM3", "COM10"}, whereas a string sort would put COM10 before COM3. A name shorter
            // than three characters, or with a non-numeric tail, throws. The wrapper's array is
            // rewritten in place and returned; null passes through unchanged.
            List<int> lstPort = new List<int>();
            strComPort = MODBUSSerialCommunicationWrapper.GetCOMPorts();
            if (strComPort != null)
            {
                // Remove initial 3 character string from comm port names for sorting
                for (int i = 0; i < strComPort.Length; i++)
                {
                    strComPort[i] = strComPort[i].Remove(0, 3);
                    lstPort.Add(Convert.ToInt32(strComPort[i]));
                }
                // Sort comm ports numically
                lstPort.Sort();
                // Add initial 3 character string from comm port names again
                for (int i = 0; i < lstPort.Count; i++)
                {
                    strComPort[i] = "COM" + lstPort[i].ToString();
                }
            }
            return strComPort;
        }
        #endregion WrapperMethods

        /// <summary>
        /// Reading event list from the IED
        /// </summary>
        /// <param name="nso">IED's NSO</param>
        /// <param name="stationID">Station ID</param>
        /// <param name="EventListAddr">List of event list</param>
        /// <returns>List of event list from the IED</returns>
        public List<EventList> ReadEventFromIED(IPCMNavigatorStructureObject nso, string stationID, List<EventList> EventListAddr)
        {
            // Reads events at the given start addresses, passing 8 as the count to ReadEvents. Any
            // exception, including an invalid stationID, is swallowed and gives an empty or
            // partial list. A lock timeout gives an empty list.
            ushort noOfEvent = Convert.ToUInt16(8);
            int noOfEventValue = Convert.ToInt32(noOfEvent);

            List<ushort> startAddress = null;
            List<byte[]> readValue = null;
            List<EventList> eventList = new List<EventList>();
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    startAddress = new List<ushort>();
                    foreach (EventList e in EventListAddr)
                    {
                        startAddress.Add(Convert.ToUInt16(e.Start_Address));
                    }

                    readValue = new List<byte[]>();

                    OpenConnection(nso);
                    readValue = communicationWrapper.ReadEvents(Convert.ToByte(stationID), noOfEvent, startAddress);
                    CloseConnection();
                    if (readValue.Count > 0)
                    {
                        int eventCount = 0;
                        foreach (byte[] s in readValue)
                        {
                            // Event numbers start at "0", unlike fault numbers, which start at
                            // "1".
                            eventList.Add(new EventList(eventCount.ToString(), s));
                            eventCount++;
                        }
                    }

                }
                catch (Exception)
                {

                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            return eventList;
        }

        /// <summary>
        /// Reading the fault list from the IED
        /// </summary>
        /// <param name="nso">IED's NSO</param>
        /// <param name="stationID">Station ID</param>
        /// <param name="faultListAddr">List of fault list</param>
        /// <returns>List of fault list from the IED</returns>
        public List<Fault> ReadFaultFromIED(IPCMNavigatorStructureObject nso, string stationID, List<Fault> faultListAddr)
        {

            // Reads 28 registers per fault start address. Faults are numbered from "1" in
            // invariant culture. Exceptions and a lock timeout yield an empty or partial list.
            ushort noOfRegisters = Convert.ToUInt16(28);
            List<ushort> startAddress = new List<ushort>();
            List<byte[]> readValue = new List<byte[]>();
            List<Fault> faultList = new List<Fault>();
            int i = 0;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    foreach (Fault fault in faultListAddr)
                    {
                        startAddress.Add(Convert.ToUInt16(fault.StartAddress));
                    }
                    OpenConnection(nso);
                    readValue = communicationWrapper.ReadFaults(Convert.ToByte(stationID), noOfRegisters, startAddress);
                    CloseConnection();

                    if (readValue.Count > 0)
                    {
                        foreach (byte[] s in readValue)
                        {
                            i++;
                            faultList.Add(new Fault(i.ToString(CultureInfo.InvariantCulture), s));
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }

            return faultList;
        }



        /// <summary>
        /// Method to read specified single MODBUS register address from MODBUS device.
        /// </summary>
        /// <param name="address">Slave MODBUS address.</param>
        /// <param name="functionCode">MODBUS function code for parameter read.</param>
        /// <param name="start">Starting address to be read.</param>
        /// <param name="registers">Number of registers to be read.</param>
        /// <param name="values">Register value read. This value is also assigned to the property of MODBUS IED.</param>
        /// <returns>true, if parameter read process is success; otherwise returns false.</returns>
        public bool ReadParameter(byte address, int functionCode, ushort start, ushort registers, ref int[] values)
        {
            // Opens the connection of the stored iedNso for one read and closes it again. Returns
            // false on lock timeout or failed open, and values is then left as passed.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.ReadParameter(address, functionCode, start, registers, ref values);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else return ret;

            return ret;
        }

        /// <summary>
        /// Method to read specified single MODBUS register address from MODBUS device.
        /// </summary>
        /// <param name="address">Slave MODBUS address.</param>
        /// <param name="functionCode">MODBUS function code for parameter read.</param>
        /// <param name="start">Starting address to be read.</param>
        /// <param name="registers">Number of registers to be read.</param>
        /// <param name="values">Register value read. This value is also assigned to the property of MODBUS IED.</param>
        /// <param name="throwException">If set to true, it will throw exception when channel is not open, else will return false</param>
        /// <returns>true, if parameter read process is success; otherwise returns false.</returns>
        public bool ReadParameter(byte address, int functionCode, ushort start, ushort registers, ref int[] values, bool throwException)
        {
            // As the overload above, but when throwException is true a lock timeout throws with
            // the commNotInitialized message. A failed open still returns false.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.ReadParameter(address, functionCode, start, registers, ref values);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
            {
                if (throwException)
                {
                    throw new Exception(resourceManager.GetString("commNotInitialized"));
                }
                else
                {
                    return ret;
                }
            }

            return ret;
        }



        /// <summary>
        /// Method to read multiple registers from MODBUS device.
        /// </summary>
        /// <param name="address">Slave MODBUS address.</param>
        /// <param name="functionCode">MODBUS function code for parameter read.</param>
        /// <param name="registers">Number of registers to be read.</param>
        /// <param name="addrList">List of register address to be read. The read register name with its value will be filled into this dictionary.</param>
        /// <returns>true, if parameter read process is success; otherwise returns false.</returns>
        public bool ReadParameter(byte address, int functionCode, ushort registers, ref Dictionary<string, int[]> addrList)
        {
            // Reads each address in addrList, and the wrapper fills the dictionary with the
            // values. Same lock and connection rules as the single-register read.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.ReadParameter(address, functionCode, registers, ref addrList);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else return ret;

            return ret;
        }


        /// <summary>
        /// Method to read specified single MODBUS register address from MODBUS device.
        /// </summary>
        /// <param name="address">Slave MODBUS address.</param>
        /// <param name="start">Starting address to be read.</param>
        /// <param name="registers">Number of registers to be read.</param>
        /// <param name="values">Register value read. This value is also assigned to the property of MODBUS IED.</param>
        /// <returns>true, if parameter read process is success; otherwise returns false.</returns>
        public bool ReadParameter(byte address, ushort start, ushort registers, ref byte[] values)
        {
            // Byte-array variant of the single-register read, without a function code argument;
            // same lock and connection rules.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.ReadParameter(address, start, registers, ref values);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else return ret;

            return ret;
        }


        /// <summary>
        /// Used to read parameters with sub-function codes
        /// </summary>
        /// <param name="address">IED address</param>
        /// <param name="subFuncCode">sub-function code</param>
        /// <param name="data">data</param>
        /// <returns>true if successful, false if fails</returns>
        public bool ReadParameter(byte address, byte subFuncCode, ref short data)
        {
            // Reads one value selected by a sub-function code (see SubFuncCodesForCommSettings).
            // Returns false on lock timeout or failed open.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.ReadParameter(address, subFuncCode, ref data);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
                return false;

            return ret;
        }

        #region WriteParameterAPI
        /// <summary>
        /// Write Parameter - single register
        /// </summary>
        /// <param name="address">IED address</param>
        /// <param name="start">start address</param>
        /// <param name="value">value to be written</param>
        /// <returns>true if write is successful false if write fails</returns>
        public bool WriteParameter(byte address, ushort start, short value)
        {
            // Writes one 16-bit register. Returns false on lock timeout or failed open. Wrapper
            // exceptions propagate after the connection and lock are released.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {

                        try
                        {
                            ret = communicationWrapper.WriteParameter(address, start, value);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else return ret;


            return ret;
        }

        /// <summary>
        /// Write Parameter - multiple registers
        /// </summary>
        /// <param name="address">IED address</param>
        /// <param name="addrList">start address</param>
        /// <param name="lebBoRegisters">registers to be written</param>
        /// <returns>true if write is successful false if write fails</returns>
        public bool WriteParameter(byte address, Dictionary<string, string> addrList, Dictionary<string, string> lebBoRegisters)
        {
            // Unlike the other write overloads, exceptions from the wrapper are logged as an
            // offline IED and turned into false.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {

                        try
                        {
                            try
                            {
                                ret = communicationWrapper.WriteParameter(address, addrList, lebBoRegisters);
                            }
                            catch (Exception exp)
                            {
                                new Utility.Exceptions.PCMToolMessage(resourceManager.GetString("messOfflineIED") + exp.Message, LogCategory.Debug);
                                ret = false;
                            }
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
            {
                return ret;
            }


            return ret;
        }
        /// <summary>
        /// Write Parameter - Long Registers
        /// </summary>
        /// <param name="address">IED address</param>
        /// <param name="funCode">function code</param>
        /// <param name="start">start address</param>
        /// <param name="valueHigh">value higher 32 bit to be written</param>
        /// <param name="valueLow">value lower 32 bit to be written</param>
        /// <returns>true if write is successful false if write fails</returns>
        public bool WriteParameter(byte address, int funCode, ushort start, short valueHigh, short valueLow)
        {
            // Writes two 16-bit halves with an explicit function code; same lock and connection
            // rules.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.WriteParameter(address, funCode, start, valueHigh, valueLow);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
            {
                return ret;
            }

            return ret;
        }


        /// <summary>
        /// Write Parameter - Long Registers
        /// </summary>
        /// <param name="address">IED address</param>
        /// <param name="start">start address</param>
        /// <param name="registers">number of registers</param>
        /// <param name="values">array of values</param>
        /// <returns>true if write is successful false if write fails</returns>
        public bool WriteParameter(byte address, ushort start, ushort registers, short[] values)
        {
            // Writes values beginning at start. registers is passed separately from the array
            // length, and both go to the wrapper as given.
            bool ret = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    ret = OpenConnection(iedNso);
                    if (ret)
                    {
                        try
                        {
                            ret = communicationWrapper.WriteParameter(address, start, registers, values);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
            }
            else
            {
                return ret;
            }

            return ret;
        }
        #endregion

        #region Authentication
        /// <summary>
        /// method to verify the user password on IEC103 connection
        /// </summary>
        /// <param name="stationAddress">station address</param>
        /// <returns></returns>
        bool ResetCommunicationUnitToAuthenticateIEC103(byte stationAddress)
        {
            // Needs an open connection; IsDeviceOnline calls it between OpenConnection and
            // CloseConnection.
            return communicationWrapper.AuthenticateIEC103Session(stationAddress);
        }
        #endregion

        #region IEC103
        /// <summary>
        /// Read fault information from IED using IEC103 protocol
        /// </summary>
        /// <param name="nso">device NSO</param>
        /// <param name="stationID">station address</param>
        /// <returns>List of fault information</returns>
        public List<Fault> ReadFaultFromIEDVia103(IPCMNavigatorStructureObject nso, string stationID)
        {
            // IEC 103 fault read for the given station, numbered from "1". Exceptions are logged
            // and give an empty or partial list. A lock timeout gives an empty list.
            List<byte[]> readValue = new List<byte[]>();
            List<Fault> faultList = new List<Fault>();
            int i = 0;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    OpenConnection(nso);
                    readValue = communicationWrapper.ReadFaultsFromIEDVia103(Convert.ToByte(stationID));
                    CloseConnection();

                    if (readValue.Count > 0)
                    {
                        foreach (byte[] s in readValue)
                        {
                            i++;
                            faultList.Add(new Fault(i.ToString(CultureInfo.InvariantCulture), s));
                        }
                    }
                }
                catch (Exception exp)
                {
                    new Utility.Exceptions.PCMToolMessage("Failed to parse fault information : " + exp.Message, LogCategory.Debug);
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }

            }

            return faultList;
        }
        /// <summary>
        /// Monitor class 1 signal value from IED using IEC103 protocol
        /// </summary>
        /// <param name="nso">IED's NSO</param>
        /// <param name="stationAddr">dtation address</param>
        /// <param name="signals">list of signals to be monitored</param>
        /// <param name="performGI">if true, General interrogation command is sent followed by the auto update command else only Auto update command is sent to IED</param>
        /// <returns>true if monitoring is successful, false if fails</returns>
        public bool MonitorSignalValuesFromIEDVia103(IPCMNavigatorStructureObject nso, string stationAddr, ref List<DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper.IEC103Signal> signals, bool performGI)
        {
            // Runs a general interrogation followed by auto-update, or only auto-update, on the
            // IEC 103 link, depending on performGI. signals is updated through ref. Returns false
            // on lock timeout or failed open.
            bool retValue = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    retValue = OpenConnection(nso);
                    if (retValue)
                    {
                        try
                        {
                            retValue = communicationWrapper.PerformGeneralInterrogation(nso, stationAddr, ref signals, performGI);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
                return retValue;
            }
            else
            {
                return retValue;
            }
        }

        #endregion

        /// <summary>
        /// Read device's settings
        /// </summary>
        /// <param name="nso">device's NSO</param>
        /// <param name="stationAddr">station address</param>
        /// <returns>array containing the settings</returns>
        public uint[] ReadSettings(IPCMNavigatorStructureObject nso, string stationAddr)
        {
            // Null when the lock is not obtained within 10 s or the connection cannot be opened.
            uint[] values = null;
            bool isconnected = false;
            int commonMutexLockTimeout = 10 * 1000; // ms
            if (System.Threading.Monitor.TryEnter(commLockObject, commonMutexLockTimeout))
            {
                try
                {
                    isconnected = OpenConnection(nso);
                    if (isconnected)
                    {
                        try
                        {
                            values = communicationWrapper.ReadSettingsParameters(nso, stationAddr);
                        }
                        finally
                        {
                            CloseConnection();
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(commLockObject);
                }
                return values;
            }
            else
            {
                return values;
            }
        }

        /// <summary>
        /// Method to dispose the resources used by this class.
        /// </summary>
        public void Dispose()
        {
            // Ends the session but keeps the wrapper reference. Both events are closed and
            // cleared. Exceptions are swallowed, so a repeated call is absorbed.
            if (communicationWrapper != null)
            {
                try
                {
                    //end session 
                    communicationWrapper.EndSession();
                }
                catch
                {
                }
            }
            try
            {
                readMre.Close();
                readMre = null;
                writeMre.Close();
                writeMre = null;
                
            }
            catch
            {
            }
        }

        #region Connection Helpers
        /// <summary>
        /// Opens the serial connection to the device using the communication settings of the device
        /// </summary>
        /// <param name="iedNso">Device NSO</param>
        /// <returns>True if the connection is opened</returns>
        private bool OpenConnection(IPCMNavigatorStructureObject iedNso)
        {
            // Opens the serial port with settings from the device properties. Settings are read
            // only when all four properties exist. Otherwise empty strings go to the wrapper and
            // stationID keeps its previous value. The parameter shadows the field, so this.iedNso
            // is the stored device.
            if (communicationWrapper == null)
            {
                communicationWrapper = new MODBUSSerialCommunicationWrapper();
            }
            string comPort = string.Empty;
            string baudRate = string.Empty;
            string parity = string.Empty;

            // The stored device follows the last one opened, which is the device the overloads
            // without an nso parameter use.
            if (this.iedNso == null || !this.iedNso.GuidValue.Equals(iedNso.GuidValue))
            {
                this.iedNso = iedNso;
            }

            if (iedNso.Dso.HasProperty("Communication_Port") && iedNso.Dso.HasProperty("Baud_Rate") &&
                iedNso.Dso.HasProperty("Parity_") && iedNso.Dso.HasProperty("Station_Address"))
            {
                comPort = iedNso.Dso.GetPropertyValue("Communication_Port").ToString();
                baudRate = iedNso.Dso.GetPropertyValue("Baud_Rate").ToString();
                parity = iedNso.Dso.GetPropertyValue("Parity_").ToString();
                stationID = iedNso.Dso.GetPropertyValue("Station_Address").ToString();
            }

            return communicationWrapper.OpenConnection(iedNso, comPort, baudRate, parity);
        }

        /// <summary>
        /// Closes the serial connection to the device
        /// </summary>
        private void CloseConnection()
        {
            // Requires a wrapper.
            communicationWrapper.CloseConnection();
        }

        /// <summary>
        /// Value that indicates whether the connection to the device is valid
        /// </summary>
        private bool IsConnectionValid
        {
            // Every read of this property performs device I/O.
            get { return ValidateConnection(); }
        }

        /// <summary>
        /// Validates the connection by reading the slave address and the product type of the device
        /// </summary>
        /// <returns>True if the connection is valid</returns>
        private bool ValidateConnection()
        {
            // Probes an open connection. It makes up to 4 attempts to read the Modbus address
            // sub-function, pauses 200 ms, then makes up to 4 attempts to read one input register
            // (function code 4) at IED_Prod_Type_Reg_Addr. Only the success of the first read
            // matters; its value is not compared. A product type above 2, such as 3, fails, while
            // 0 to 2 pass. Any exception returns false.
            short slaveAddress = 0;
            int[] productType = new int[1];
            bool readOk = false;

            try
            {
                // Falls back to the property when OpenConnection did not set stationID.
                if (string.IsNullOrEmpty(stationID) && iedNso.Dso.HasProperty("Station_Address"))
                {
                    stationID = iedNso.Dso.GetPropertyValue("Station_Address").ToString();
                }

                for (int i = 0; i < 4; i++)
                {
                    readOk = communicationWrapper.ReadParameter(Convert.ToByte(stationID), Convert.ToByte(SubFuncCodesForCommSettings.Mod_Addr), ref slaveAddress);
                    if (readOk)
                    {
                        break;
                    }
                }

                if (!readOk)
                {
                    new Utility.Exceptions.PCMToolMessage("Invalid Slave Address", LogCategory.Debug, "", iedNso.Caption, this);
                    return false;
                }

                Thread.Sleep(200);

                for (int i = 0; i < 4; i++)
                {
                    readOk = communicationWrapper.ReadParameter(Convert.ToByte(stationID), 4, Convert.ToUInt16(IED_Prod_Type_Reg_Addr), Convert.ToUInt16(1), ref productType);
                    if (readOk)
                    {
                        break;
                    }
                }

                if (readOk)
                {
                    if (productType[0] > 2)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion Connection Helpers

        #region DataMembers

        /// <summary>
        /// Instance of MODBUSCommunicationWrapper class.
        /// </summary>
        private MODBUSSerialCommunicationWrapper communicationWrapper;

        /// <summary>
        /// Lock object shared by all communication operations
        /// </summary>
        private static readonly object commLockObject = new object();

        #endregion DataMembers

        #region Private Helpers
        /// <summary>
        /// Value that indicates whether the diagnostic popup should be enabled
        /// </summary>
        private bool CTPStatus = true;

        /// <summary>
        /// Value that indicates whether to commit when the diagnostic popup
        /// is shown and the user decides to edit the settings
        /// </summary>
        private DialogResult whetherToCommit = DialogResult.Cancel;

        /// <summary>
        /// Resource manager for the assembly
        /// </summary>
        private static System.Resources.ResourceManager resourceManager =
                     new System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ConPackUtilities.Dyn_ConPackUtilities",
                                                    System.Reflection.Assembly.GetExecutingAssembly());


        /// <summary>
        /// Nso for which the wrapper is created
        /// </summary>
        private DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject iedNso = null;

        #endregion
    }
}
