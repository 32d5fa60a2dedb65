using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Data.Events;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper;

namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities
{
    public delegate void MODBUSSerialParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] data);

	/// <summary>
	/// index and count describe progress through data. Cancellation reports use index 0 with either
	/// data.Length or 0.
	/// </summary>
	public delegate void MODBUSSerialParameterJobStatusEvent(ParameterJobStatus status, PCMParameterDescription[] data, int index, int count);

    /// <summary>
    /// Adapts the shared MODBUS serial communication server to IPCMParameterAccess. It forwards the
    /// server's job events to this instance's handler fields and unlocks the IED when the session
    /// ends or the project closes.
    /// </summary>
    public class MODBUSSerialCommunicationWrapper : IPCMParameterAccess, IDisposable
    {
        private const string PROPERTY_TABLE = "PCMCommunication";

        /// <summary>
        /// Shared by every wrapper instance in the process. BeginSession, OpenConnection and
        /// IsOnline all create or reuse this one server, and EndSession on any instance sets it to
        /// null for all of them.
        /// </summary>
        private static CommunicationServerMODBUSSerial cs = null;
        private PCMReservationInfo reservation = null;

        public MODBUSSerialParameterJobReadyEvent MODBUSSerialParameterJobReadyEventHandler = null;

        public MODBUSSerialParameterJobStatusEvent MODBUSSerialParameterJobStatusEventHandler = null;
        /// <summary>
        /// The undelying IED object
        /// Stored in class member to be able to subscribe/unsubsribe CloseProject event
        /// </summary>
        private static IPCMNavigatorStructureObject iedNso = null;
        private int retryCount;
        private int retryDelay;
        private static ResourceManager resourceManager;
        private ManualResetEvent readyEvent;
        private volatile int timeout;

        public MODBUSSerialCommunicationWrapper()
        {
            this.readyEvent = new ManualResetEvent(false);
          
            // The static resource manager is replaced on every construction. GetIEDStatusInstance
            // and BeginSession's error message depend on at least one instance having been
            // constructed first.
            resourceManager = new ResourceManager(global::DRAVEVIO.PCM.COUGAR.ModbusUtilities.ModbusUtilities_res.ResourceManager.BaseName, Assembly.GetExecutingAssembly());
            // This resets the shared static IED object. Constructing a new wrapper therefore drops
            // the IED reference that any other live instance was using for EndSession's unlock and
            // unsubscribe.
            iedNso = null;
            // Default communication timeout. It is passed to the server in BeginSession or through
            // the Timeout setter.
            timeout = 10000;
        }

        public string Protocol
        {
            get
            {
                return null;
            }
        }

		/// <summary>
		/// Initializes a new session and connects to the device
		/// </summary>
		/// <param name="nso">The NSO of the IED being connected to</param>
		/// <param name="computer">The new of the machine that requests the session</param>
		/// <param name="tool">The tool that requests the session</param>
		/// <param name="user">The user that requests the session</param>
		/// <returns>Reservation information</returns>
		public PCMReservationInfo BeginSession(IPCMNavigatorStructureObject nso, string computer, string tool, string user)
		{
			return BeginSession(nso, computer, tool, user, false);
        }

        internal PCMReservationInfo BeginSession(IPCMNavigatorStructureObject nso, string computer, string tool, string user, bool isInternalCaller)
        {
            // create an object pointer to CommunicationServer
            CommunicationServerMODBUSSerial cs = null;
            string port = string.Empty;
            string transPortLayer = string.Empty;
            string communicationType = string.Empty;
            string controlPort = string.Empty;
            
            iedNso = nso;

            // Change to Substation structure
            if (iedNso.StructureType != DataStructureType.Substation)
            {
                iedNso = iedNso.Kernel.Navigator.GetStructure(DataStructureType.Substation).GetObject(iedNso.Dso);
            }

            this.reservation = new PCMReservationInfo();
            this.reservation.Status = ReservationStatus.NotConnected;
            this.reservation.Computer = computer;
            this.reservation.Tool = tool;
            this.reservation.User = user;

            // check input arguments
            if (iedNso == null || iedNso.Dso == null || iedNso.IsDisposed || iedNso.Dso.IsDisposed)
            {
                this.reservation.Status = ReservationStatus.ErrorUnknown;
                return this.reservation;
            }

            // dynamically create objects
            cs = MODBUSSerialCommunicationWrapper.cs == null ? new CommunicationServerMODBUSSerial() : MODBUSSerialCommunicationWrapper.cs;
            if (cs == null)
            {
                new PCMToolMessage(MODBUSSerialCommunicationWrapper.resourceManager.GetString("CouldNotLoadCS"), Category.Error);
                this.reservation.Status = ReservationStatus.ErrorUnknown;
                return this.reservation;
            }

            MODBUSSerialCommunicationWrapper.cs = cs;

            // register events (to handle project close and parameter job communication status)
            ((IProjectManagement)iedNso.Kernel.ProjectDataServer).CloseProjectPreEvent += new ProjectClosedPreEventHandler(PCMCommunicationWrapper_CloseProjectPreEvent);
            cs.MODBUSSerialParameterJobReadyEventHandler += new MODBUSSerialParameterJobReadyEvent(this.ParameterJobReadyHandler);
            cs.MODBUSSerialParameterJobStatusEventHandler += new MODBUSSerialParameterJobStatusEvent(this.ParameterJobStatusHandler);

            //Set communication parameters.
            cs.RetryDelay = retryDelay;
            cs.RetryCount = retryCount;
            cs.Timeout = timeout;

            // start session!!!
            this.reservation = cs.BeginSession(iedNso, computer, tool, user);

            //if session failed - close it
            if (reservation.Status == ReservationStatus.ErrorUnknown)
            {
                // EndSession sets this.reservation to null, so on this path the method returns
                // null rather than the error reservation.
                this.EndSession();
            }

            // Only the local is cleared. The static field keeps the server for the read, write and
            // job calls that follow.
            cs = null;

            // return
            return this.reservation;
        }


        /// <summary>
		/// Open MODBUSSerial Connection
		/// </summary>
		/// <param name="nso">The NSO of the IED being connected to</param> 
		/// <returns></returns>
        public bool OpenConnection(IPCMNavigatorStructureObject nso, string portName, string baudRate, string parity)
        {
            bool retVal = false;

            try
            {
                iedNso = nso;
                if (cs == null)
                {
                    cs = new CommunicationServerMODBUSSerial();
                }

                // Unlike BeginSession, this registers no events and applies no stored retry or
                // timeout values. Any exception is reported as false.
                retVal = cs.Open(iedNso, portName, baudRate, parity);
                
                if (retVal == false)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return retVal;
        }

        /// <summary>
		///  get COM PORTs
		/// </summary>
        public static string[] GetCOMPorts()
        {
            return CommunicationServerMODBUSSerial.GetCOMPorts();
        }

        #region MODBUS over Optical Protocol Specific Operations

        /// <summary>
		/// Read Parameter With Funcode.
		/// </summary>
		/// <param name="address">The address of the IED.</param>
		/// <param name="functionCode">The fucntion code for reading.</param>
		/// <param name="start">The starting address of field in IED</param>		
		/// <param name="registers">The total number of continous registers</param>
		/// <param name="values">The read data.</param>
		public bool ReadParameter(byte address, int functionCode, ushort start, ushort registers, ref int[] values)
        {
            // Precondition: the shared server must already exist. It is not null-checked here, so
            // without BeginSession, OpenConnection or IsOnline this throws NullReferenceException.
            // The same applies to the other read and write pass-throughs in this region.
            return cs.ReadParameter(address, functionCode, start, registers, ref values);
        }

        /// <summary>
		/// Read Parameters through MODBUS.
		/// </summary>
		/// <param name="address">The address of the IED.</param>
		/// <param name="functionCode">The fucntion code for reading.</param>
		/// <param name="registers">The total number of continous registers</param>
		/// <param name="addrList">The addresses to read and the read data.</param>
        public bool ReadParameter(byte address, int functionCode, ushort registers, ref  Dictionary<string, int[]> addrList)
        {
            return cs.ReadParameter(address, functionCode, registers, ref addrList);
        }

        /// <summary>
		/// Read Information Register Locations
		/// </summary>
		/// <param name="address">The address of the IED.</param>
		/// <param name="start">The starting address of field in IED</param>		
		/// <param name="registers">The total number of continous registers</param>
		/// <param name="values">The read data.</param>
		public bool ReadParameter(byte address, ushort start, ushort registers, ref byte[] values)
        {
            return cs.ReadParameter(address, start, registers, ref values);
        }

        /// <summary>
		/// Reads a value from IED using MODBUS Protocol - FC:08h - x0b,no data.
		/// </summary>
		/// <param name="address">The address of the IED.</param>
		/// <param name="subFuncCode">The sub function code for reading.</param>
		/// <param name="data">The read data.</param>
        public bool ReadParameter(byte address, Byte subFuncCode, ref Int16 data)
        {
            return cs.ReadParameter(address, subFuncCode, ref data);
        }

        /// <summary>
		/// Reads Events from IED.
		/// </summary>
		/// <param name="stationAddr">The station address of IED.</param>
		/// <param name="noOfRegs">The no of MODBUS registers to read.</param>
		/// <param name="eventStrtAddrs">The Event Starting regiter address.</param>
		/// <returns></returns>
        public List<byte[]> ReadEvents(byte stationAddr, ushort noOfRegs, List<ushort> eventStrtAddrs)
        {
            return cs.ReadEventsFrmIED(stationAddr, noOfRegs, eventStrtAddrs);
        }

        /// <summary>
		/// Reads Faults from IED.
		/// </summary>
		/// <param name="stationAddr">The station address of IED.</param>
		/// <param name="noOfRegs">The total number of registers in event data.</param>
		/// <param name="eventStrtAddrs">The starting addresses to read faults.</param>
		/// <returns>
		/// List of Read Faults
		/// </returns>
        public List<byte[]> ReadFaults(byte stationAddr, ushort noOfRegs, List<ushort> eventStrtAddrs)
        {
            return cs.ReadFaultsFrmIED(stationAddr, noOfRegs, eventStrtAddrs);
        }

        /// <summary>
		/// Write Parameter. (FC = F7h by default at MODBUS Optical port)
		/// </summary>
		/// <param name="address">The address of the IED.</param>
		/// <param name="start">The starting register location of IED to write.</param>
		/// <param name="value">The data to write.</param>
		public bool WriteParameter(byte address, ushort start, Int16 value)
        {
            // Widening sign-extends, so a value of -1 is passed as -1 and not as 65535.
            return cs.WriteParameter(address, start, (int)value);
        }

        /// <summary>
		/// Writes A Parameter to the specified MODBUS address over MODBUSO.
		/// </summary>
		/// <param name="address">The address of the IED.</param>
		/// <param name="addrList">The list of key(PCM600 Address)-value pair(MODBUS Register).</param>
		/// <param name="lebBoRegisters">List of Registers which needs to be excluded when sending a block write.</param>
		/// <returns>status</returns>
        public bool WriteParameter(byte address, Dictionary<string, string> addrList, Dictionary<string, string> lebBoRegisters)
		{
            return cs.WriteParameter(address, addrList, lebBoRegisters);
		}
		
		/// <summary>
        /// Writes the parameter with the given arguments.
		/// </summary>
        /// <param name="address">The address.</param>
        /// <param name="funCode">The fun code.</param>
        /// <param name="start">The start.</param>
        /// <param name="valueHigh">The value high.</param>
        /// <param name="valueLow">The value low.</param>
        /// <returns></returns>
        public bool WriteParameter(byte address, int funCode, ushort start, Int16 valueHigh, Int16 valueLow)
        {
            return cs.WriteParameter(address, funCode, start, valueHigh, valueLow);
        }

        /// <summary>
        /// Writes the parameter with the given arguments.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="start">The start.</param>
        /// <param name="registers">The registers.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public bool WriteParameter(byte address, ushort start, ushort registers, Int16[] values)
        {
            return cs.WriteParameter(address, start, registers, values);
        }

        /// <summary>
		/// Close Connection of MODBUS Optical Port.
		/// </summary>
        public void CloseConnection()
        {
            try
            {
                if (cs != null)
                {
                    cs.Close();
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage(ex.Message, Category.Information);
            }
        }
        #endregion


        #region General Methods for read only
        /// <summary>
        /// Ends the session
        /// </summary>
        public void EndSession()
        {
            // close serial port
            if (cs != null)
            {
                try
                {
                    // Any failure here is ignored, so unsubscribing and clearing the lock below
                    // always run.
                    cs.EndSession();
                }
                catch
                {
                }

                // Removal works with a fresh delegate because delegates compare equal by target
                // and method. Each BeginSession adds one subscription, so repeated BeginSession
                // calls without EndSession leave extra ones.
                cs.MODBUSSerialParameterJobReadyEventHandler -= new MODBUSSerialParameterJobReadyEvent(this.ParameterJobReadyHandler);
                cs.MODBUSSerialParameterJobStatusEventHandler -= new MODBUSSerialParameterJobStatusEvent(this.ParameterJobStatusHandler);
                cs = null;
            }

            // unlock IED object and unsubscribe Close event
            if (iedNso != null && iedNso.IsDisposed == false)
            {
                ((IProjectManagement)iedNso.Kernel.ProjectDataServer).CloseProjectPreEvent -= new ProjectClosedPreEventHandler(PCMCommunicationWrapper_CloseProjectPreEvent);

                // Lock fields are cleared only when the table and the Locked property exist. A
                // disposed IED object is neither unlocked nor set to null.
                if (iedNso.Dso != null
                    && iedNso.Dso.IsDisposed == false
                    && iedNso.Dso.HasPropertyTable(PROPERTY_TABLE)
                    && iedNso.Dso.HasProperty("Locked", PROPERTY_TABLE) == true)
                {
                    // Clears the reservation recorded on the IED so that it no longer shows as
                    // locked by this computer, tool and user.
                    iedNso.Dso.SetPropertyValue("Locked", PROPERTY_TABLE, "false");
                    iedNso.Dso.SetPropertyValue("Computer", PROPERTY_TABLE, "");
                    iedNso.Dso.SetPropertyValue("Tool", PROPERTY_TABLE, "");
                    iedNso.Dso.SetPropertyValue("User", PROPERTY_TABLE, "");
                }
                iedNso = null;
            }

            this.reservation = null;
        }

        /// <summary>
		/// Initiates a parameter read job
		/// </summary>
		/// <param name="data">Descriptions of the parameters that shall be read</param>
		/// <param name="control">Flag that can control how often parameters shall be read to increase the performance</param>
		/// <returns>Job status</returns>
        public ParameterJobStatus StartParameterReadJob(PCMParameterDescription[] data, ParameterJobControl control)
        {
            // The connection is checked before the data, so not-connected wins over no-data. With
            // null data, data.Length throws inside the try, the handler is skipped, and
            // CancelledNotConnected is still returned.
            if (cs == null)
            {
                if (this.MODBUSSerialParameterJobStatusEventHandler != null)
                {
                    try
                    {
                        // Index 0 and the full length mark the whole request as cancelled.
                        this.MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.CancelledNotConnected, data, 0, data.Length);
                    }
                    catch
                    {
                    }
                }

                return ParameterJobStatus.CancelledNotConnected;
            }

            try
            {
                if (data != null && data.Length > 0)
                {
                    return cs.StartParameterReadJobMODBUSSerial(data, control);
                }
                else
                {
                    if (this.MODBUSSerialParameterJobStatusEventHandler != null)
                    {
                        try
                        {
                            // Count 0 tells subscribers that no item is being processed. data may
                            // be null here.
                            this.MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.CancelledNoData, data, 0, 0);
                        }
                        catch
                        {
                        }
                    }

                    return ParameterJobStatus.CancelledNoData;
                }
            }
            catch
            {
                return ParameterJobStatus.CancelledUnknownError;
            }
		}

        /// <summary>
		/// Initiates a parameter write job
		/// </summary>
		/// <param name="data">Descriptions of the parameters that shall be written</param>
		/// <param name="control">Flag that can control how often parameters shall be read to increase the performance</param>
		/// <returns>Job status</returns>
		public ParameterJobStatus StartParameterWriteJob(PCMParameterDescription[] data, ParameterJobControl control)
		{
			try
			{
				// This order is the reverse of the read job. Empty or null data gives
				// CancelledNoData even when not connected, and a missing server is reported as
				// CancelledUnknownError.
				if (data != null && data.Length > 0)
				{
                    if (cs != null)
                    {
                        return cs.StartParameterWriteJobMODBUSSerial(data, control);
                    }
                    else
                    {
                        if (this.MODBUSSerialParameterJobStatusEventHandler != null)
                        {
                            try
                            {
                                this.MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.CancelledUnknownError, data, 0, data.Length);
                            }
                            catch
                            {
                            }
                        }

                        return ParameterJobStatus.CancelledUnknownError;

                    }
				}
				else
				{
					if (this.MODBUSSerialParameterJobStatusEventHandler != null)
					{
						try
						{
							this.MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.CancelledNoData, data, 0, 0);
						}
						catch
						{
						}
					}

					return ParameterJobStatus.CancelledNoData;
				}
			}
			catch
			{
				return ParameterJobStatus.CancelledUnknownError;
			}
        }
        /// <summary>
        /// Stops the parameter job
        /// </summary>
        public void StopParameterJob()
        {
            if (cs != null)
            {
                try
                {
                    cs.StopParameterJob();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Retry or continue the parameter job
        /// </summary>
        public void RetryParameterJob()
        {
            if (cs != null)
            {
                try
                {
                    cs.RetryParameterJob();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Skips the ongoing read or write job and handles following ones
        /// </summary>
        public void SkipParameterJob()
        {
            if (cs != null)
            {
                try
                {
                    cs.SkipParameterJob();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Destructor
        /// <summary>
		/// Explicitly disposes any used resources.
		/// </summary>
		public void Dispose()
		{
			// close session
			this.EndSession();
		}
        #endregion

        #region Other Methods
        /// <summary>
		/// Gets ModbusCommunication.IsOnline property
		/// </summary>
		public bool IsOnline
		{
			get 
			{
                bool result = false;

                // Reading this property has a side effect: it creates the shared server if none
                // exists. Afterwards cs is non-null even though no port or session was opened.
                if (cs == null)
                {
                    cs = new CommunicationServerMODBUSSerial();
                }
                if (cs.IsIEDOnline)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
                return result;                
            }
        }

		/// <summary>
		/// Uses the static resource manager, which stays null until some instance has been
		/// constructed.
		/// </summary>
		public static PCMIEDStatus GetIEDStatusInstance(IPCMNavigatorStructureObject NSO)
		{
			return new PCMIEDStatus(NSO, resourceManager);
		}

        /// <summary>
        /// Sets the number of retries
        /// </summary>
        public int RetryCount
        {
            set
            {
                retryCount = value;
                // The value is stored for the next BeginSession. It reaches an existing server
                // only if it is set after that server was created.
                if (cs != null)
                {
                    cs.RetryCount = retryCount;
                }
            }
        }

        /// <summary>
        /// Sets the delay between retries
        /// </summary>
        public int RetryDelay
        {
            set
            {
                retryDelay = value;
                if (cs != null)
                {
                    cs.RetryDelay = retryDelay;
                }
            }
        }

        /// <summary>
        /// Sets the communication timeout
        /// </summary>
        public int Timeout
        {
            set
            {
                timeout = value;
                // The log entry is written only while a reservation exists. The value itself is
                // always stored.
                if (reservation != null)
                {
                    new PCMToolMessage("MODBUSSerialCommunicationWrapper: Timeout = " + timeout + " (tool = " + reservation.Tool + " )", Category.Information);
                }
                // Applies to the shared server immediately, so this affects every wrapper instance
                // using it.
                if (cs != null)
                {
                    cs.Timeout = value;
                }
            }
        }

        /// <summary>
        /// backgroundCommunication is ignored. This overload behaves exactly like the two-argument
        /// one.
        /// </summary>
        public ParameterJobStatus StartParameterReadJob(PCMParameterDescription[] data, ParameterJobControl control, bool backgroundCommunication)
        {
            return StartParameterReadJob(data, control);
        }

        public ParameterJobStatus StartParameterWriteJob(PCMParameterDescription[] data, ParameterJobControl control, bool backgroundCommunication)
        {
            return StartParameterWriteJob(data, control);
        }

        #endregion

        #region Events

        /// <summary>
        /// Ends the session before the project closes, while the IED object can still be unlocked
        /// and unsubscribed.
        /// </summary>
        private void PCMCommunicationWrapper_CloseProjectPreEvent(object sender, ProjectClosedPreEventArgs e)
        {
            // end session => clean up open objects
            this.EndSession();
        }

        /// <summary>
		/// Event handler for parameter job messages (e.g. when the job is completed)
		/// </summary>
		/// <param name="status">Job status</param>
		/// <param name="data">Parameters</param>
		/// Event Handler for the ParameterJobReady event.
		/// Handles the event and forwards it.
		public void ParameterJobReadyHandler(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            if (this.MODBUSSerialParameterJobReadyEventHandler != null)
            {
                try
                {
                    // Subscriber exceptions are swallowed so they cannot propagate back into the
                    // communication server that raised the event.
                    this.MODBUSSerialParameterJobReadyEventHandler(status, data);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Event handler for parameter job status messages
        /// </summary>
        /// <param name="status">Parameter job status</param>
        /// <param name="data">data that is being handled</param>
        /// <param name="index">State handled data position</param>
        /// <param name="count">Count data in array being hadled</param>
        public void ParameterJobStatusHandler(ParameterJobStatus status, PCMParameterDescription[] data, int index, int count)
        {
            if (this.MODBUSSerialParameterJobStatusEventHandler != null)
            {
                try
                {
                    this.MODBUSSerialParameterJobStatusEventHandler(status, data, index, count);
                }
                catch
                {
                }
            }
        }
        #endregion

        protected void resetReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            // The event stays signalled after Set until something resets it.
            readyEvent.Set();
        }

        #region IED103Utilities

        public bool AuthenticateIEC103Session(byte stationAddress)
        {
            // Returns false without a server, which cannot be told apart from a failed reset.
            if (cs == null)
                return false;

            return cs.ResetCommunicationUnit(stationAddress);
        }

        public List<byte[]> ReadFaultsFromIEDVia103(byte stationAddr)
        {
            // Null means there was no server, not that no faults were read.
            if (cs == null)
                return null;

            return cs.ReadFaultsFromIEDVia103(stationAddr);
        }

        public bool PerformGeneralInterrogation(IPCMNavigatorStructureObject nso, string stationAddr, ref List<IEC103Signal> signals, bool performGI)
        {
            if (cs == null)
                return false;

            // A non-numeric or negative string throws FormatException or OverflowException. For
            // example, "-1" throws. A null string converts to 0.
            return cs.ReadSignalValuesViaIEC103(Convert.ToUInt32(stationAddr), ref signals, performGI);
        }

        public UInt32[] ReadSettingsParameters(IPCMNavigatorStructureObject nso, string stationAddr)
        {
            if (cs == null)
                return null;

            // Same conversion rules as above. Returns null when there is no server, so callers
            // must handle null as well as the server's result.
            return cs.ReadConfigurationParameters(Convert.ToUInt32(stationAddr));
        }

        #endregion
    }
}
