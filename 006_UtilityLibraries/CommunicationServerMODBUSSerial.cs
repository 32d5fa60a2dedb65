/*
 * Drives a Modbus RTU master over one serial port to read and write device parameters. The same
 * port also carries IEC 60870-5-103 frames for resetting the communication unit and for reading
 * fault records, signal values and configuration settings. Open (or BeginSession) sets iedNso and
 * stationID, and Open creates the shared port sp that every exchange goes through. The two
 * Start…JobMODBUSSerial methods launch a worker thread that walks parameterJob.Data through a
 * state machine, calls the ReadParameter/WriteParameter overloads and reports progress through the
 * two public delegate fields. Stop, retry and skip requests from other threads reach the worker
 * only through the volatile parameterJob status and flags, which it polls.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper.Enums;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using System.Globalization;
using System.Collections;
using System.Linq;

namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities
{
    /// <summary>
    /// This class provides methods to initiate the communication with the IED via Serial port.
    /// </summary>
    public class CommunicationServerMODBUSSerial : IDisposable
    {
        #region constant
        /// <summary>
        /// Register address for the Lr status. IsIedInWriteMode parses it into a ushort start
        /// address, and a one-register read at this address decides whether the device counts as
        /// writable.
        /// </summary>
        private const string LrStatusParamAddress = "289";
        #endregion

        #region delegate event

        /// <summary>
        /// Event is raised when the parameter job state (started, update, abort) changes.
        /// </summary>
        public MODBUSSerialParameterJobReadyEvent      MODBUSSerialParameterJobReadyEventHandler;

        /// <summary>
        /// Event is raised when the status of a single parameter changes.
        /// </summary>
        public MODBUSSerialParameterJobStatusEvent     MODBUSSerialParameterJobStatusEventHandler;


        #endregion

        #region  data members

        /// <summary>
        /// The local copy of the parameter job
        /// </summary>
        protected volatile ParameterJob                 parameterJob = new ParameterJob();

        /// <summary>
        /// The thread for communication with the server
        /// </summary>
        protected Thread                                modbusCommunicationThread;

        /// <summary>
        /// Synchronization object (event)
        /// </summary>
        protected ManualResetEvent		                waitStateEvent;

        /// <summary>
        /// Retry parameter flag
        /// </summary>
        protected volatile bool		                    retryParameter;

        /// <summary>
        /// If user wants to skip a parameter
        /// </summary>
        protected volatile bool                         skipParameter;

        /// <summary>
        /// The time to wait since last parameter retry (in milliseconds)
        /// </summary>
        protected volatile int			                retryDelay;

        /// <summary>
        /// Number of retrys of the parameter operation
        /// </summary>
        protected volatile int			                retryCount;

        /// <summary>
        /// The reservation info of the current session
        /// </summary>
        protected PCMReservationInfo	                reservation;

        /// <summary>
        /// debug mode (true/false)
        /// </summary>
        protected volatile bool			                debugMode;

        /// <summary>
        /// If the communication server is locked by 
        /// other tool.
        /// </summary>
        protected volatile bool                         communicationLocked;

        /// <summary>
        /// The connected status
        /// </summary>
        protected volatile bool                         connected;
        
        /// <summary>
        /// The navigator object of the IED
        /// </summary>
        private IPCMNavigatorStructureObject            iedNso;

        /// <summary>
        /// Resource manager for exceptions
        /// </summary>
        private static System.Resources.ResourceManager resourceManager;

        /// <summary>
        /// Stores the exception code received from IED.
        /// </summary>
        private int exceptionCode;

        #endregion

        #region constructors
        /// <summary>
        /// Create a new instance of the MODBUS communication server service for connection type serial port
        /// </summary>
        public CommunicationServerMODBUSSerial()
        {
            // The reservation starts empty until BeginSession replaces it. The wait event starts
            // unsignaled and is set by StopParameterJob, RetryParameterJob and SkipParameterJob.
            reservation = new PCMReservationInfo();
            waitStateEvent = new ManualResetEvent(false);
            // The resource manager supplies the readError, iedInLocalMode and messOfflineIED texts
            // used in exceptions and warnings. It is a static field, so each new instance assigns
            // the one shared manager again.
            resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ModbusUtilities.ModbusUtilities_res", Assembly.GetExecutingAssembly());
            // Values are parsed and formatted with the invariant culture's NumberFormatInfo, so a
            // value such as "12.5" uses a period whatever the machine locale is. The second
            // assignment is the one that takes effect.
            formater = new NumberFormatInfo();
            formater = CultureInfo.InvariantCulture.NumberFormat;
        }
        #endregion

        #region methods

        #region session

        /// <summary>
        /// Begin a new session with the communication server
        /// </summary>
        /// <param name="projectObject">the navigator object of the IED</param>
        /// <param name="computer">the name of the local machine</param>
        /// <param name="tool">the identity of the local application</param>
        /// <param name="user">the identity of the local user</param>
        /// <returns>
        /// the reservation info
        /// </returns>
        public PCMReservationInfo BeginSession(IPCMNavigatorStructureObject projectObject, string computer, string tool, string user)
        {
            PCMReservationInfo reservation = null;
            // Stores the navigator object used later for the Station_Address, IsLrSupported and
            // ParamMutliplers property lookups and for message captions. A null projectObject
            // throws on the next line.
            iedNso = projectObject;
            if (projectObject.Dso.HasProperty("Station_Address"))
            {
                // stationID is kept as text and converted with Convert.ToByte at each job-level
                // Modbus call, so by then it must hold a number from 0 to 255. If the property is
                // absent, the value from Open or an earlier session stays.
                stationID = projectObject.Dso.GetPropertyValue("Station_Address").ToString();
            }
            reservation = new PCMReservationInfo();
            reservation.Computer = computer;
            reservation.Tool = tool;
            reservation.User = user;
            // The new reservation is always Free with LockID 0. The job loops proceed when LockID
            // is nonzero or when communicationLocked is false.
            reservation.Status = ReservationStatus.Free;
            reservation.LockID = 0;
            this.reservation = reservation;

            // Status was set to Free just above, so this branch always runs and the session is
            // marked connected.
            if (this.reservation.Status != ReservationStatus.Reserved)
            {
                connected = true;
            }
            return reservation;
        }

        /// <summary>
        /// End the session with the communication server
        /// </summary>
        public virtual void EndSession()
        {
            try
            {
                // Only a running or paused job is stopped. StopParameterJob sets StopRequest and,
                // for a paused job, switches it back to Started so the worker leaves PauseJob.
                if (parameterJob.Status == ParameterJobStatus.Started ||
                     parameterJob.Status == ParameterJobStatus.Paused)
                {
                    StopParameterJob();
                    // Sleep and wait for Thread to quit.
                    int iterator = 0;
                    // Polls every 100 ms while Status is still Started and gives up after the
                    // 151st sleep, which is about 15 s. The wait ends once the worker sets Status
                    // to Ready, or to Finished after a successful parameter. connected is cleared
                    // whether or not the worker has exited.
                    while (parameterJob.Status == ParameterJobStatus.Started)
                    {
                        Thread.Sleep(100);
                        iterator++;
                        if (iterator > 150)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error during the stop is only traced, and only when a navigator object
                // exists. The session is then marked disconnected anyway.
                if (iedNso != null)
                {
                    new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                }
            }
            connected = false;
        }

        /// <summary>
        /// Returns whether IED support Lr or not.
        /// </summary>
        /// <returns>True: If IsLrSupported is true. False: Otherwise</returns>
        private bool IsLrSupported()
        {
            bool LrSupport = false;
            // Defaults to false when the property is missing. When it is present the value is
            // unboxed directly, so it must be stored as a bool or the cast throws
            // InvalidCastException.
            if (iedNso.Dso.HasProperty("IsLrSupported"))
            {
                LrSupport = (bool)iedNso.Dso.GetPropertyValue("IsLrSupported");
            }
            return LrSupport;
        }

        /// <summary>
        /// Returns if IED is in write mode.
        /// </summary>
        /// <returns>True: IED is in Write mode, False: IED is in Write protection mode.</returns>
        public bool IsIedInWriteMode()
        {
            new PCMToolMessage("Checking IsIedInWriteMode: ", Category.Trace);
            // This local stationID hides the field of the same name, so the address used below is
            // read fresh from the navigator object.
            string stationID = string.Empty;
            bool bStatus = false;
            int[] Response=null;
            new PCMToolMessage("Checking IsLrSupported: ", Category.Trace);
            // A device without Lr support is always treated as writable, and nothing is sent on
            // the port.
            if (IsLrSupported()==false)
            {
                return true;
            }
            new PCMToolMessage(" IsLrSupported: True ", Category.Trace);

            try
            {
                // Without a Station_Address property nothing is read and the method returns false.
                if (this.iedNso.Dso.HasProperty("Station_Address"))
                {
                    stationID = this.iedNso.Dso.GetPropertyValue("Station_Address").ToString();
                    ushort noOfReg;
                    // These TryParse calls turn constants into numbers: noOfReg and numOfReg
                    // become 1 and strtAddr becomes 289. A stationID that does not parse as a byte
                    // leaves stationAddr at 0 instead of throwing.
                    ushort.TryParse("1", out noOfReg);
                    byte stationAddr;
                    byte.TryParse(stationID, out stationAddr);
                    ushort strtAddr;
                    ushort.TryParse(LrStatusParamAddress, out strtAddr);
                    int numOfReg;
                    int.TryParse(noOfReg.ToString(), out numOfReg);
                    Response = new int[numOfReg];
                    // Makes up to three reads, each after a 100 ms pause, and stops at the first
                    // one that passes the exception and CRC checks. Function code 3 is passed
                    // here, and the int[] ReadParameter overload sends it on the wire as 0x04,
                    // expecting a 7-byte reply.
                    for (int retry = 0; retry < 3; retry++)
                    {
                        new PCMToolMessage("Waiting for 100ms before IsIedInWriteMode Try.....", Category.Trace);
                        Thread.Sleep(100);
                        bStatus = this.ReadParameter(stationAddr, 3, strtAddr, noOfReg, ref Response);
                        if (bStatus)
                        {
                            break;
                        }
                    }

                    if (bStatus)
                    {
                        new PCMToolMessage("LrStatus Parameter Read Success", Category.Trace);
                        // Only the values 1 and 0 set the result explicitly. Any other register
                        // value leaves bStatus true from the successful read, so the device counts
                        // as writable.
                        if (Response.Length > 0)
                        {
                            if (Response[0] == 1)
                            {
                                new PCMToolMessage("Yes... IED is in Write Mode", Category.Trace);
                                bStatus = true;
                            }
                            else if (Response[0] == 0)
                            {
                                new PCMToolMessage("No... IED is Not in Write Mode", Category.Trace);
                                bStatus = false;
                            }
                        }
                    }
                    else
                    {
                        // If all three reads fail, the device is still treated as being in write
                        // mode, so a failed status read alone never blocks writing.
                        new PCMToolMessage("LrStatus Parameter Read failed", Category.Trace);
                        // If the Lr Status Read failed, its assumed to be IED in write mode to proceed for writting.
                        bStatus = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from the reads or property lookups makes the method return false
                // after a Fatal PCMToolException is constructed with the readError text.
                new PCMToolException(resourceManager.GetString("readError") + exception.Message, Category.Fatal);
                bStatus = false;
            }
            return bStatus;
        }


        /// <summary>
        /// Write the parameters to the IED.        
        /// </summary>
        protected void WriteParametersToIED()
        {
            // State machine run on the worker thread. WriteParameter sends one value.
            // RetryParameter chooses between another try, a stop and CheckIfResetNeeded.
            // NotifyParameterOk and NotifyJobFinished advance CurrentIndex, PauseJob waits for the
            // user under Manual control, and NotifyJobReady ends the job.
            ParameterJobStates	state;
            // The local retryCount counts failed attempts and is compared with the field of the
            // same name, which is set through RetryCount. The local counter counts visits to
            // CheckIfResetNeeded and decides whether the end status is Finished or Failed.
            int                 retryCount, counter;
            ParameterJobStatus  extraReadStatus;
            long		        startTicks  = 0; //start ticks
            bool                writeStatus = false;
            // response holds the raw integer register value to send. It starts at 1 and is
            // recomputed from each parameter's Value.
            int                 response    = Convert.ToInt32(1);
            state	                = ParameterJobStates.WriteParameter;
            retryCount	            = 0;
            counter		            = 0;
            // extraReadStatus is the job status set in Auto mode after a failure. A parameter with
            // a null Value switches it to Failed, and NotifyJobReady recomputes it before calling
            // the ready handler.
            extraReadStatus			= ParameterJobStatus.Finished;

            try
            {
                // Each pass runs one state, and only Exit ends the loop. An exception from any
                // state, including the deliberate throws in CheckIfResetNeeded and NotifyJobReady,
                // jumps to the outer catch.
                while (state != ParameterJobStates.Exit)
                {
                    switch (state)
                    {
                        case ParameterJobStates.WriteParameter:
                            // Proceeds only when the reservation holds a lock ID or the server is
                            // not locked. Otherwise the pass counts as a failed attempt.
                            if (reservation.LockID != 0 || !communicationLocked)
                            {
                                // Once CurrentIndex is past the last element the job is complete,
                                // and an empty Data array goes straight to NotifyJobReady. A null
                                // Data array throws here and ends in the outer catch.
                                if (parameterJob.CurrentIndex >= parameterJob.Data.Length)
                                {
                                    state = ParameterJobStates.NotifyJobReady;
                                }
                                else
                                {
                                    // A null Value is never sent. It counts as a failed attempt
                                    // and turns extraReadStatus to Failed.
                                    if (parameterJob.Data[parameterJob.CurrentIndex].Value != null)
                                    {
                                        try
                                        {
                                            // parmAddr is a shared field that WaitForIEDReboot
                                            // also reads, so it must hold the final four-character
                                            // address before that call.
                                            parmAddr = parameterJob.Data[parameterJob.CurrentIndex].Name;
                                            if (!String.IsNullOrEmpty(parmAddr))
                                            {
                                                // The Value is parsed with the invariant format and
                                                // divided by the multiplier found under the full
                                                // parameter name, then rounded to int by
                                                // Convert.ToInt32. For example, "12.5" with
                                                // multiplier 0.5 gives 25, and "250" with multiplier
                                                // 10 also gives 25. A zero multiplier gives an
                                                // infinite quotient, which Convert.ToInt32 rejects
                                                // by throwing, and the catch below turns that into a
                                                // failed attempt.
                                                response = Convert.ToInt32(Convert.ToDouble(parameterJob.Data[parameterJob.CurrentIndex].Value, formater) / GetMultiplierValue(iedNso, parmAddr));

                                                // The name must have at least 9 characters. The five
                                                // characters from index 4 are taken, and the last
                                                // four of those form the register address: for the
                                                // name "xxxx70036", retData is "70036" and parmAddr
                                                // becomes "0036". A shorter name throws
                                                // ArgumentOutOfRangeException and the attempt fails.
                                                string retData = parmAddr.Substring(4, 5);

                                                parmAddr = retData.Substring(1, 4); 
                                            }
                                            startTicks = DateTime.Now.Ticks;
                                            // Reopens the port if it is closed, then waits 100 ms
                                            // before sending. A null sp, after Close or Dispose,
                                            // throws here and counts as a failed attempt.
                                            if (!sp.IsOpen)
                                            {
                                                sp.Open();
                                                Thread.Sleep(100);
                                            }

                                            // Sends up to three function 06 writes, 100 ms apart,
                                            // and stops at the first reply that passes the
                                            // exception and CRC checks. The station and address
                                            // texts are converted on every try, so non-numeric
                                            // text throws into the catch.
                                            for (int noOfTries = 0; noOfTries < 3; noOfTries++)
                                            {
                                                new PCMToolMessage("Waiting for 100 ms before writing parameter: retry count" + noOfTries, Category.Trace);
                                                Thread.Sleep(100);
                                                writeStatus = WriteParameter(Convert.ToByte(stationID), Convert.ToUInt16(parmAddr), response);
                                                if (writeStatus)
                                                {
                                                    new PCMToolMessage("Write Success for parameter:"+parmAddr, Category.Trace, "", iedNso.Caption, this);
                                                    break;
                                                }
                                            }

                                            // Wait if the there is a reboot needed
                                            WaitForIEDReboot(parmAddr);

                                            long endTicks               = DateTime.Now.Ticks;

                                            // WaitForIEDReboot has already run by this point,
                                            // whether or not the write succeeded. For its listed
                                            // addresses that can add about 20 s before the outcome
                                            // is recorded.
                                            if (writeStatus)
                                            {
                                                state = ParameterJobStates.NotifyParameterOk;
                                            }
                                            else
                                            {
                                                state = ParameterJobStates.RetryParameter;
                                                new PCMToolMessage("Write retry for parameter:" + parmAddr, Category.Trace, "", iedNso.Caption, this);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception marks the current parameter Failed
                                            // right away, but the job still goes through
                                            // RetryParameter. A later successful attempt
                                            // overwrites the status with Finished.
                                            parameterJob.Data[parameterJob.CurrentIndex].Status = ParameterJobStatus.Failed;
                                            state   = ParameterJobStates.RetryParameter;
                                            new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);

                                        }
                                    }
                                    else
                                    {
                                        state = ParameterJobStates.RetryParameter;
                                        extraReadStatus = ParameterJobStatus.Failed;
                                    }
                                }
                            }
                            else
                            {
                                // The server is locked by another tool and no lock ID is held, so
                                // nothing is sent and the pass counts toward the retry limit.
                                state = ParameterJobStates.RetryParameter;
                            }
                            break;


                        case ParameterJobStates.RetryParameter:
                            // A stop request takes priority over retries: the job status returns
                            // to Ready, the status handler gets Stopped with the current index,
                            // and the loop exits without calling the ready handler.
                            if (parameterJob.StopRequest)
                            {
                                parameterJob.Status = ParameterJobStatus.Ready;
                                if (MODBUSSerialParameterJobStatusEventHandler != null)
                                {
                                    try
                                    {
                                        MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Stopped, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        if (iedNso != null)
                                        {
                                            new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                        }
                                    }
                                }
                                state = ParameterJobStates.Exit;
                            }
                            else if (retryCount >= this.retryCount)
                            {
                                // With RetryCount set to 2, failures at local counts 0 and 1 sleep
                                // retryDelay and try again, and the third failure (count 2) lands
                                // here. One parameter therefore gets three WriteParameter passes
                                // of up to three wire writes each. With the field left at 0, the
                                // first failure lands here directly.
                                state = ParameterJobStates.CheckIfResetNeeded;
                            }
                            else
                            {
                                // retryDelay is in milliseconds and goes straight to Thread.Sleep.
                                // A negative value other than -1 throws
                                // ArgumentOutOfRangeException into the outer catch.
                                System.Threading.Thread.Sleep(retryDelay);
                                state = ParameterJobStates.WriteParameter;
                            }
                            // Incremented on every pass through this state, including passes that
                            // move to CheckIfResetNeeded or Exit. Only NotifyParameterOk sets it
                            // back to 0.
                            retryCount++;
                            break;


                        case ParameterJobStates.NotifyParameterOk:
                            // A success clears the failure count before the next parameter.
                            retryCount                                          = 0;

                            parameterJob.Data[parameterJob.CurrentIndex].Status = ParameterJobStatus.Finished;
                            // This sets the whole job's Status to Finished, not just the
                            // parameter's. It stays Finished while later parameters run until
                            // NotifyJobReady or a stop sets Ready, so a new job cannot start in
                            // between, and EndSession's wait treats it as no longer Started.
                            parameterJob.Status                                 = ParameterJobStatus.Finished;
                            if (MODBUSSerialParameterJobStatusEventHandler != null)
                            {
                                try
                                {
                                    MODBUSSerialParameterJobStatusEventHandler(parameterJob.Status,
                                                                  parameterJob.Data, parameterJob.CurrentIndex,
                                                                  parameterJob.Data.Length);
                                    // The 20 ms pause happens only when a status handler is
                                    // attached and does not throw.
                                    Thread.Sleep(20); //20 mSec
                                }
                                catch (System.Exception ex)
                                {
                                    new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                }
                            }
                            state                                               = ParameterJobStates.NotifyJobFinished;
                            break;


                        case ParameterJobStates.CheckIfResetNeeded:
                            // Every visit is counted, and any visit makes NotifyJobReady report
                            // Failed to the ready handler at the end of the job.
                            counter++;
                            // IsIEDOnline only reads sp.IsOpen. While the port is open, the
                            // write-mode check decides between recording the failure and aborting
                            // the whole job.
                            if (IsIEDOnline)
                            {
                                // IsIedInWriteMode sends its own register read on the same port.
                                // It returns true for a device without Lr support and also when
                                // that read itself fails.
                                bool bStatus = IsIedInWriteMode();
                                if (bStatus)
                                {
                                    parameterJob.Data[parameterJob.CurrentIndex].Status = ParameterJobStatus.Failed;
                                    // Manual control parks the job in PauseJob until another
                                    // thread calls retry, skip or stop. Auto control stores
                                    // extraReadStatus as the job status and moves on to the next
                                    // parameter.
                                    if (parameterJob.Control == ParameterJobControl.Manual)
                                    {
                                        parameterJob.Status = ParameterJobStatus.Paused;
                                        state = ParameterJobStates.PauseJob;
                                    }
                                    else
                                    {
                                        parameterJob.Status = extraReadStatus;
                                        state = ParameterJobStates.NotifyJobFinished;
                                    }
                                    if (MODBUSSerialParameterJobStatusEventHandler != null)
                                    {
                                        try
                                        {
                                            MODBUSSerialParameterJobStatusEventHandler(parameterJob.Status,
                                                                          parameterJob.Data, parameterJob.CurrentIndex,
                                                                          parameterJob.Data.Length);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                        }
                                    }
                                }
                                else
                                {
                                    // The device is not in write mode, so the job ends: the status
                                    // handler gets Failed, and the thrown exception reaches the
                                    // outer catch, which sets Ready and sends Disabled to the
                                    // ready handler.
                                    MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Failed, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                    throw new PCMToolException(resourceManager.GetString("iedInLocalMode"), Category.FatalToTool);
                                }
                            }
                            else
                            {
                                // A closed port ends the job the same way, except that the status
                                // handler gets Disabled before the throw.
                                MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Disabled, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                throw new PCMToolException(resourceManager.GetString("messOfflineIED"), Category.FatalToTool);
                            }
                            break;

                        case ParameterJobStates.NotifyJobFinished:
                            // The stop flag is checked again here because a stop can arrive while
                            // a parameter is being sent. On a stop, both handlers get Stopped and
                            // the loop exits.
                            if (parameterJob.StopRequest)
                            {
                                parameterJob.Status = ParameterJobStatus.Ready;
                                if (MODBUSSerialParameterJobStatusEventHandler != null)
                                {
                                    try
                                    {
                                        MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Stopped, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                    }
                                }
                                if (MODBUSSerialParameterJobReadyEventHandler != null)
                                {
                                    try
                                    {
                                        MODBUSSerialParameterJobReadyEventHandler(ParameterJobStatus.Stopped, parameterJob.Data);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                    }
                                }
                                state = ParameterJobStates.Exit;
                            }
                            else
                            {
                                // Without a stop, the next element is processed. In Auto mode
                                // after a failure, this moves past the failed parameter, whose
                                // status stays Failed.
                                parameterJob.CurrentIndex++;
                                state = ParameterJobStates.WriteParameter;
                            }
                            break;


                        case ParameterJobStates.PauseJob:
                            // PauseJob reacts to the job status that the public control methods
                            // change from other threads. Running leaves the state unchanged, so
                            // the loop returns here at once without sleeping, and Ready exits.
                            switch (parameterJob.Status)
                            {
                                case ParameterJobStatus.Running:
                                    break;


                                case ParameterJobStatus.Ready:
                                    state = ParameterJobStates.Exit;
                                    break;


                                case ParameterJobStatus.Paused:
                                    // While paused, the thread polls every 200 ms. A stop request
                                    // goes through NotifyJobFinished, which reports Stopped and
                                    // exits.
                                    System.Threading.Thread.Sleep(200);
                                    if (parameterJob.StopRequest)
                                    {
                                        state = ParameterJobStates.NotifyJobFinished;
                                    }
                                    else
                                    {
                                        state = ParameterJobStates.PauseJob;
                                    }
                                    break;


                                case ParameterJobStatus.Started:
                                    // Started means that RetryParameterJob, SkipParameterJob or
                                    // StopParameterJob has run. Skip or stop goes to
                                    // NotifyJobFinished, which either moves past the parameter or
                                    // exits. Retry clears its flag and sends the same parameter
                                    // again. With none of the flags set, the state stays PauseJob.
                                    if (skipParameter || parameterJob.StopRequest)
                                    {
                                        skipParameter = false;
                                        state = ParameterJobStates.NotifyJobFinished;
                                    }
                                    else if (retryParameter)
                                    {
                                        retryParameter = false;
                                        state = ParameterJobStates.WriteParameter;
                                    }
                                    break;
                            }
                            break;


                        case ParameterJobStates.NotifyJobReady:
                            // Reached when CurrentIndex passes the end of Data. Status becomes
                            // Ready so that a new job may start. The ready handler gets Finished
                            // only if CheckIfResetNeeded never ran during this job, and Failed
                            // otherwise.
                            parameterJob.Status = ParameterJobStatus.Ready;
                            if (MODBUSSerialParameterJobReadyEventHandler != null)
                            {
                                // When a ready handler is attached, a closed port at this point is
                                // thrown to the outer catch, which reports Disabled instead of the
                                // final status.
                                if (!IsIEDOnline)
                                {
                                    throw new PCMToolException(resourceManager.GetString("messOfflineIED"), Category.FatalToTool);
                                }
                                if (counter == 0)
                                    extraReadStatus = ParameterJobStatus.Finished;
                                else
                                    extraReadStatus = ParameterJobStatus.Failed;
                                try
                                {
                                    MODBUSSerialParameterJobReadyEventHandler(extraReadStatus, parameterJob.Data);
                                }
                                catch (System.Exception ex)
                                {
                                    new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                }
                            }
                            state = ParameterJobStates.Exit;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the job: Status returns to Ready so a new job can start, and
                // the ready handler gets Disabled. An exception from the handler itself is only
                // traced.
                parameterJob.Status = ParameterJobStatus.Ready;
                try
                {
                    if (MODBUSSerialParameterJobReadyEventHandler != null)
                    {
                        MODBUSSerialParameterJobReadyEventHandler(ParameterJobStatus.Disabled, parameterJob.Data);
                    }
                }
                catch (System.Exception innerEx)
                {
                    new PCMToolMessage(innerEx.Message, Category.Trace, "", iedNso.Caption, this);
                }
                new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
            }
        }

        /// <summary>
        /// Reads the statuts register post 
        /// check of time to wait for after 
        /// write of few parameters.
        /// </summary>
        /// <param name="param">parameter being writted</param>
        private void WaitForIEDReboot(string param)
        {
            object obj = new object();
            bool status = false;
            ushort numOfReg = Convert.ToUInt16(1);
            int[] tempResponse = new int[1];
            // Only writes to these eight register addresses wait; every other address returns at
            // once. param is compared with the four-character address that WriteParametersToIED
            // produces.
            if (string.Equals(param, "0033", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "0035", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "0039", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "0053", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "0055", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "4907", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "0052", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(param, "0054", StringComparison.InvariantCultureIgnoreCase))
            {
                // Polls up to 20 times, one second apart, reading one register at the address held
                // in the parmAddr field, which is the one just written. The 0x04 passed here goes
                // out as 0x03. The first successful read ends the wait, and the result is only
                // traced and never changes the write outcome.
                for (int i = 0; i < 20; i++)
                {
                    status = ReadParameter(Convert.ToByte(stationID), 0x04, Convert.ToUInt16(parmAddr), numOfReg, ref tempResponse);
                    if (status)
                    {
                        break;
                    }
                    // exceptionCode is byte 2 of whatever the last read that threw had received.
                    // CRC and Modbus-exception failures do not update it, so it may come from an
                    // earlier read.
                    new PCMToolMessage("Exception code:" + exceptionCode, Category.Trace, "", iedNso.Caption, this);
                    Thread.Sleep(1000);
                }
                new PCMToolMessage("After IED reboot Read Status:" + status, Category.Trace, "", iedNso.Caption, this);
            }
        }
        #endregion

        #region modbus command

        /// <summary>
        /// Read the multiple parameters from the IED.           
        /// </summary>
        /// <param name="data">queue to the parameters to read</param>	
        /// <param name="control">control of the flow (Auto vs. Manual) </param>
        /// <returns>status of the task (i.e. Ready, Started, Busy) </returns>
        public ParameterJobStatus StartParameterReadJobMODBUSSerial(PCMParameterDescription[] data, ParameterJobControl control)
        {
            bool IsJobRunning = true;
            if (IsJobRunning)
            {
                // A new job starts only from Ready. A running, paused or Finished job makes this
                // return Ignored and leaves that job untouched.
                if (parameterJob.Status == ParameterJobStatus.Ready)
                {
                    // A fresh ParameterJob replaces the old one, so StopRequest and CurrentIndex
                    // start from the new object's defaults. The data array is used as given, and
                    // the worker writes Value and Status back into its elements.
                    parameterJob = new ParameterJob();
                    parameterIndex = 0;
                    parameterJob.Status = ParameterJobStatus.Started;
                    parameterJob.Control = control;
                    parameterJob.Data = (PCMParameterDescription[])data;
                    parameterJob.Type = ParameterJobType.Read;

                    // ReadParametersFrmIED runs on its own thread at above-normal priority, and
                    // this call returns without waiting for it.
                    modbusCommunicationThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReadParametersFrmIED));
                    modbusCommunicationThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                    modbusCommunicationThread.Name = "MODBUS Communication thread";
                    modbusCommunicationThread.Start();
                }
                else
                {
                    return ParameterJobStatus.Ignored;
                }
            }
            else
            {
                return ParameterJobStatus.Disabled;
            }
            // Status is read after the thread has started, so the worker may already have changed
            // it.
            return parameterJob.Status;
        }

        /// <summary>
        /// Write multiple parameters to the IED.
        /// </summary>
        /// <param name="data">queue to the parameters to write</param>	
        /// <param name="control">control of the flow (Auto vs. Manual) </param>
        /// <returns>status of the task (i.e. Ready, Started, Busy) </returns>
        public ParameterJobStatus StartParameterWriteJobMODBUSSerial(PCMParameterDescription[] data, ParameterJobControl control)
        {
            ParameterJobStatus ipccjobstatus;
            bool IsJobRunning = true;
            if (IsJobRunning)
            {
                // Same Ready gate as the read job; any other status returns Ignored.
                if (parameterJob.Status == ParameterJobStatus.Ready)
                {
                    parameterJob = new ParameterJob();
                    parameterIndex = 0;
                    parameterJob.Status = ParameterJobStatus.Started;
                    parameterJob.Control = control;
                    // Unlike the read variant, Started is captured before the thread starts, so it
                    // is always what the caller gets back.
                    ipccjobstatus = ParameterJobStatus.Started;
                    parameterJob.Data = (PCMParameterDescription[])data;
                    parameterJob.Type = ParameterJobType.Write;

                    // WriteParametersToIED runs on the new thread and uses the same sp port as the
                    // public read and write methods. Those methods therefore share the port with
                    // the job until it reaches Ready.
                    modbusCommunicationThread = new System.Threading.Thread(new System.Threading.ThreadStart(WriteParametersToIED));
                    modbusCommunicationThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                    modbusCommunicationThread.Name = "Communication thread";
                    modbusCommunicationThread.Start();
                }
                else
                {
                    ipccjobstatus = ParameterJobStatus.Ignored;
                }
            }
            else
            {
                return ParameterJobStatus.Disabled;
            }
            return ipccjobstatus;
        }

        /// <summary>
        /// Stop the parameter communication.
        /// </summary>
        public void StopParameterJob()
        {
            if (this.debugMode)
            {
                new PCMToolMessage("CommunicationServer: parameter job stop request by user.", Category.Trace);
            }
            // The worker checks StopRequest in RetryParameter, NotifyJobFinished and PauseJob, so
            // a job busy inside a write finishes that attempt before it stops.
            parameterJob.StopRequest = true;
            // A paused job is switched to Started so that PauseJob leaves its 200 ms polling and
            // sees the stop request.
            if (parameterJob.Status == ParameterJobStatus.Paused)
            {
                parameterJob.Status = ParameterJobStatus.Started;
                waitStateEvent.Set();
            }
        }

        /// <summary>
        /// Retry the parameter communication.
        /// </summary>
        public void RetryParameterJob()
        {
            // Has no effect unless the job is paused. The worker then sees Started with
            // retryParameter set and sends the same parameter again.
            if (parameterJob.Status == ParameterJobStatus.Paused)
            {
                retryParameter = true;
                parameterJob.Status = ParameterJobStatus.Started;
                waitStateEvent.Set();
            }
        }

        /// <summary>
        /// Skip a parameter
        /// </summary>
        public void SkipParameterJob()
        {
            // Unlike retry, this sets the flag and forces Status to Started even when the job is
            // not paused. skipParameter then stays set until the worker next reaches PauseJob's
            // Started case.
            skipParameter = true;
            parameterJob.Status = ParameterJobStatus.Started;
            waitStateEvent.Set();
        }
        #endregion

        #region properties

        /// <summary>
        /// Number of read/write retries.
        /// </summary>
        public int RetryCount
        {
            set
            {
                // Number of retries allowed per parameter before CheckIfResetNeeded; 0 sends the
                // first failure straight there. The property is write-only.
                retryCount = value;
            }
        }

        /// <summary>
        /// Retry delay.
        /// </summary>
        public int RetryDelay
        {
            set
            {
                // Pause in milliseconds before each retry, passed unchanged to Thread.Sleep.
                retryDelay = value;
            }
        }


        /// <summary>
        /// Communication timeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                // The value is only stored here and returned by the getter. With debugMode on, the
                // change is traced together with the reservation's tool name.
                timeout = value;

                if (debugMode)
                {
                    new PCMToolMessage("CommunicationServer: Timeout = " + timeout + " (tool = " + reservation.Tool + " )", Category.Trace);
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads event data from IED.
        /// </summary>
        /// <param name="stationAddr">Station Address</param>
        /// <param name="noOfRegs">Number of registers</param>
        /// <param name="eventStrtAddrs">List of addresses to be read.</param>
        /// <returns>List of response byte arrays</returns>
        public List<byte[]> ReadEventsFrmIED(byte stationAddr, ushort noOfRegs, List<ushort> eventStrtAddrs)
        {
            List<byte[]> result = new List<byte[]>();
            byte[] temp = null;
            // Each start address is read with the byte[] overload, which sends function 0x04 for
            // noOfRegs registers. Failed reads are skipped without a placeholder, so the result
            // can be shorter than the list and its positions then no longer match the addresses.
            foreach (ushort startAddr in eventStrtAddrs)
            {
                if (ReadParameter(stationAddr, startAddr, noOfRegs, ref temp))
                {
                    // temp now refers to the complete raw frame (address, function, byte count,
                    // data, CRC) in a new array allocated by that read, so each list entry is a
                    // separate array.
                    result.Add(temp);
                    // Waits 20 ms after each successful read before sending the next request.
                    System.Threading.Thread.Sleep(20);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads fault data from IED.
        /// </summary>
        /// <param name="stationAddr">Station Address</param>
        /// <param name="noOfRegs">Number of registers</param>
        /// <param name="faultAddrs">List of address to be read.</param>
        /// <returns>List of response byte arrays</returns>
        public List<byte[]> ReadFaultsFrmIED(byte stationAddr, ushort noOfRegs, List<ushort> faultAddrs)
        {
            List<byte[]> result = new List<byte[]>();
            byte[] temp = null;
            // Same loop as ReadEventsFrmIED, over the fault addresses: failed reads are dropped
            // and each entry is a full raw reply frame.
            foreach (ushort startAddr in faultAddrs)
            {
                if (ReadParameter(stationAddr, startAddr, noOfRegs, ref temp))
                {
                    result.Add(temp);
                    System.Threading.Thread.Sleep(20);
                }
            }
            return result;
        }

        /// <summary>
        /// Read the parameters from the IED.        
        /// </summary>
        protected void ReadParametersFrmIED()
        {
            // Same state machine as WriteParametersToIED, but it starts in Start instead of
            // WriteParameter and stores each parameter's value in Data[i].Value. The local
            // retryCount and counter hide the fields of the same names.
            ParameterJobStates     state	        = ParameterJobStates.Start;
            int                    retryCount	    = 0;
            int                    counter	        = 0;
            ParameterJobStatus     extraReadStatus	= ParameterJobStatus.Finished;
            long                   startTicks       = 0;
            // sizeOfEvent is the first digit of the five-character slice of the name and selects
            // how the value is read. A 7 uses the one-byte 0x46 request, and any other digit is
            // passed on as the Modbus function code.
            int                   sizeOfEvent      = 0;
            bool                    ReadStatus      = false;
            // Each read asks for one register; response receives its value, and i receives the
            // byte from the 0x46 request.
            ushort numOfReg                         = Convert.ToUInt16(1);
            int[] response                          = new int[1];
            short i                                 = 0x0000;
            int temp;
            string intInHex;
             // Start time for the total-duration trace written when the job ends.
             DateTime totalStart                    =DateTime.Now ;
            DateTime totalEnd                       = DateTime.Now;
            try
            {
                while (state != ParameterJobStates.Exit)
                {
                    switch (state)
                    {
                        case ParameterJobStates.Start:
                            // Same lock rule as the write job: proceed if a lock ID is held or the
                            // server is not locked, otherwise count a failed attempt.
                            if (reservation.LockID != 0 || !communicationLocked)
                            {
                                if (parameterJob.CurrentIndex >= parameterJob.Data.Length)
                                {
                                    state = ParameterJobStates.NotifyJobReady;
                                }
                                else
                                {
                                    try
                                    {
                                        // Send seq of read requests here.
                                        parmAddr            = parameterJob.Data[parameterJob.CurrentIndex].Name;
                                        if (!String.IsNullOrEmpty(parmAddr))
                                        {
                                            // For the name "xxxx30036", the slice is "30036", so
                                            // sizeOfEvent becomes 3 and parmAddr "0036". A first
                                            // character that is not a digit makes Convert.ToInt16
                                            // throw, and the attempt fails.
                                            parmAddr            = parmAddr.Substring(4, 5);
                                            sizeOfEvent = Convert.ToInt16(parmAddr.Substring(0, 1));
                                            parmAddr = parmAddr.Substring(1, 4);
                                        }
                                        startTicks          = DateTime.Now.Ticks;
                                        if (!sp.IsOpen)
                                        {
                                            sp.Open();
                                            Thread.Sleep(100);
                                        }
                                        // Makes up to three reads back to back, without a pause,
                                        // and stops at the first one that passes the checks.
                                        for (int i1 = 0; i1 < 3; i1++)
                                        {
                                            if (sizeOfEvent == 7)
                                            {
                                                // For sizeOfEvent 7, the address text becomes a byte
                                                // subfunction, so "0036" becomes 36. An address
                                                // above 255 throws OverflowException into the catch.
                                                ReadStatus = ReadParameter(Convert.ToByte(stationID), Convert.ToByte(parmAddr), ref i);
                                            }
                                            else
                                            {
                                                // Otherwise sizeOfEvent is the function code: 3 goes
                                                // out as 0x04 and 4 as 0x03. Any other code expects
                                                // the six-byte reply with a single data byte.
                                                ReadStatus = ReadParameter(Convert.ToByte(stationID), sizeOfEvent, Convert.ToUInt16(parmAddr), numOfReg, ref response);
                                            }
                                            if (ReadStatus)
                                            {
                                                break;
                                            }
                                        }
                                        if (ReadStatus)
                                        {
                                            if (sizeOfEvent == 7)
                                            {
                                                parameterJob.Data[parameterJob.CurrentIndex].Value = i;
                                            }
                                            else
                                            {
                                                string value = string.Empty;
                                                // The values at addresses 0036 and 0040 are
                                                // formatted as two hex digits, a period, and the low
                                                // byte in decimal. A register value 0x0312 becomes
                                                // "0312", then "03" and 0x12 = 18, giving "03.18". A
                                                // value 0x0105 gives "01.05" because a one-digit
                                                // decimal is padded with a zero.
                                                if (parmAddr == "0036" || parmAddr == "0040")
                                                {
                                                    string data = Convert.ToString(response[0], 16);
                                                    int digits = data.Length;
                                                    for (temp = 0; temp < (4 - digits); temp++)
                                                    {
                                                        data = "0" + data;
                                                    }
                                                    if (data.Length == 4)
                                                    {
                                                        intInHex = Convert.ToString((Convert.ToInt32((data.Substring(2, 2)), 16)));
                                                        if (intInHex.Length == 1)
                                                            intInHex = "0" + intInHex;
                                                        value = data.Substring(0, 2) + "." + intInHex;
                                                    }
                                                    parameterJob.Data[parameterJob.CurrentIndex].Value = value;
                                                }
                                                else
                                                {
                                                    // All other addresses are multiplied by the
                                                    // multiplier stored under the full parameter name
                                                    // and formatted invariantly. A raw 25 with
                                                    // multiplier 0.5 gives "12.5", and with no
                                                    // multiplier configured the raw number is kept.
                                                    double multiplierValue =GetMultiplierValue(iedNso, parameterJob.Data[parameterJob.CurrentIndex].Name);
                                                    parameterJob.Data[parameterJob.CurrentIndex].Value = (multiplierValue * (response[0])).ToString(formater);
                                                }
                                            }
                                            state = ParameterJobStates.NotifyParameterOk;
                                        }
                                        else
                                        {
                                            // A failed read clears the value to an empty string
                                            // before the retry logic runs, so a parameter that
                                            // never succeeds ends with "" as its value.
                                            parameterJob.Data[parameterJob.CurrentIndex].Value = "";
                                            state = ParameterJobStates.RetryParameter;
                                        }
                                        startTicks          = DateTime.Now.Ticks;
                                        long endTicks       = DateTime.Now.Ticks;
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception, such as from a bad name, a closed or null
                                        // port or a failed conversion, clears the value and marks
                                        // the parameter Failed. The job then takes the normal
                                        // retry path.
                                        parameterJob.Data[parameterJob.CurrentIndex].Value = "";
                                        parameterJob.Data[parameterJob.CurrentIndex].Status = ParameterJobStatus.Failed;
                                        state = ParameterJobStates.RetryParameter;
                                        new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                    }
                                }
                            }
                            else
                            {
                                state = ParameterJobStates.RetryParameter;
                            }
                            break;


                        case ParameterJobStates.RetryParameter:
                            // As in the write job, a stop request exits without calling the ready
                            // handler. Otherwise the RetryCount limit decides between another
                            // Start after retryDelay and CheckIfResetNeeded.
                            if (parameterJob.StopRequest)
                            {
                                parameterJob.Status = ParameterJobStatus.Ready;
                                if (MODBUSSerialParameterJobStatusEventHandler != null)
                                {
                                    try
                                    {
                                        MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Stopped, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                    }
                                }
                                state = ParameterJobStates.Exit;
                            }
                            else if (retryCount >= this.retryCount)
                            {
                                state = ParameterJobStates.CheckIfResetNeeded;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(retryDelay);
                                state = ParameterJobStates.Start;
                            }
                            retryCount++;
                            break;


                        case ParameterJobStates.NotifyParameterOk:
                            retryCount = 0;
                            parameterJob.Data[parameterJob.CurrentIndex].Status = ParameterJobStatus.Finished;
                            // As in the write job, the whole job's Status becomes Finished after
                            // each successful parameter, and Ready is restored only at the end or
                            // on a stop.
                            parameterJob.Status = ParameterJobStatus.Finished;
                            if (MODBUSSerialParameterJobStatusEventHandler != null)
                            {
                                try
                                {
                                    MODBUSSerialParameterJobStatusEventHandler(parameterJob.Status,
                                                                  parameterJob.Data, parameterJob.CurrentIndex,
                                                                  parameterJob.Data.Length);
                                    Thread.Sleep(20); //20 mSec
                                }
                                catch (System.Exception ex)
                                {
                                    new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                }
                            }
                            state = ParameterJobStates.NotifyJobFinished;
                            break;

                        case ParameterJobStates.CheckIfResetNeeded:
                            // A read whose retries are used up also checks write mode through
                            // IsIedInWriteMode. A device that reports it is not in write mode
                            // therefore aborts a read job too.
                            counter++;
                            if (IsIEDOnline)
                            {
                                bool bStatus = IsIedInWriteMode();
                                if (bStatus)
                                {
                                    parameterJob.Data[parameterJob.CurrentIndex].Status = ParameterJobStatus.Failed;
                                    // Manual control pauses for the user. Auto control stores
                                    // extraReadStatus, which the read job leaves at Finished until
                                    // NotifyJobReady, and moves on to the next parameter.
                                    if (parameterJob.Control == ParameterJobControl.Manual)
                                    {
                                        parameterJob.Status = ParameterJobStatus.Paused;
                                        state = ParameterJobStates.PauseJob;
                                    }
                                    else
                                    {
                                        parameterJob.Status = extraReadStatus;
                                        state = ParameterJobStates.NotifyJobFinished;
                                    }
                                    if (MODBUSSerialParameterJobStatusEventHandler != null)
                                    {
                                        try
                                        {
                                            MODBUSSerialParameterJobStatusEventHandler(parameterJob.Status,
                                                                          parameterJob.Data, parameterJob.CurrentIndex,
                                                                          parameterJob.Data.Length);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                        }
                                    }
                                }
                                else
                                {
                                    // The device is not in write mode: Failed is reported and the
                                    // thrown exception ends the job in the outer catch.
                                    MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Failed, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                    throw new PCMToolException(resourceManager.GetString("iedInLocalMode"), Category.FatalToTool);
                                }
                            }
                            else
                            {
                                // Closed port: Disabled is reported and the job ends through the
                                // outer catch.
                                MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Disabled, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                throw new PCMToolException(resourceManager.GetString("messOfflineIED"), Category.FatalToTool);
                            }
                            break;

                        case ParameterJobStates.NotifyJobFinished:
                            // A stop is honoured here after each parameter. Otherwise CurrentIndex
                            // advances and the next parameter is read.
                            if (parameterJob.StopRequest)
                            {
                                parameterJob.Status = ParameterJobStatus.Ready;
                                if (MODBUSSerialParameterJobStatusEventHandler != null)
                                {
                                    try
                                    {
                                        MODBUSSerialParameterJobStatusEventHandler(ParameterJobStatus.Stopped, parameterJob.Data, parameterJob.CurrentIndex, parameterJob.Data.Length);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                    }
                                }
                                if (MODBUSSerialParameterJobReadyEventHandler != null)
                                {
                                    try
                                    {
                                        MODBUSSerialParameterJobReadyEventHandler(ParameterJobStatus.Stopped, parameterJob.Data);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                    }
                                }
                                state = ParameterJobStates.Exit;
                            }
                            else
                            {
                                parameterJob.CurrentIndex++;
                                state = ParameterJobStates.Start;
                            }
                            break;


                        case ParameterJobStates.PauseJob:
                            // Same pause handling as the write job, except that a retry returns to
                            // Start for the same parameter.
                            switch (parameterJob.Status)
                            {
                                case ParameterJobStatus.Running:
                                    break;


                                case ParameterJobStatus.Ready:
                                    state = ParameterJobStates.Exit;
                                    break;


                                case ParameterJobStatus.Paused:
                                    System.Threading.Thread.Sleep(200);
                                    if (parameterJob.StopRequest)
                                    {
                                        state = ParameterJobStates.NotifyJobFinished;
                                    }
                                    else
                                    {
                                        state = ParameterJobStates.PauseJob;
                                    }
                                    break;


                                case ParameterJobStatus.Started:
                                    if (skipParameter || parameterJob.StopRequest)
                                    {
                                        skipParameter = false;
                                        state = ParameterJobStates.NotifyJobFinished;
                                    }
                                    else if (retryParameter)
                                    {
                                        retryParameter = false;
                                        state = ParameterJobStates.Start;
                                    }
                                    break;
                            }
                            break;


                        case ParameterJobStates.NotifyJobReady:
                            // Unlike the write job, the port is not checked here. The ready
                            // handler gets Finished only if CheckIfResetNeeded never ran, and the
                            // total elapsed time is traced after the handler returns.
                            parameterJob.Status = ParameterJobStatus.Ready;
                            if (MODBUSSerialParameterJobReadyEventHandler != null)
                            {
                                if (counter == 0)
                                {
                                    extraReadStatus = ParameterJobStatus.Finished;
                                }
                                else
                                {
                                    extraReadStatus = ParameterJobStatus.Failed;
                                }
                                try
                                {
                                    MODBUSSerialParameterJobReadyEventHandler(extraReadStatus, parameterJob.Data);
                                    totalEnd = DateTime.Now;
                                    new PCMToolMessage("Total time taken to read " + parameterJob.Data.Length + " parameters: " + (totalEnd - totalStart).ToString(), Category.Trace, "", iedNso.Caption, this);
                                }
                                catch (System.Exception ex)
                                {
                                    new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                                }
                            }

                            state = ParameterJobStates.Exit;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unhandled exception returns the job to Ready and reports Disabled together
                // with the values already filled in.
                parameterJob.Status = ParameterJobStatus.Ready;
                new PCMToolMessage(ex.Message, Category.Trace, "", iedNso.Caption, this);
                try
                {
                    if (MODBUSSerialParameterJobReadyEventHandler != null)
                    {
                        MODBUSSerialParameterJobReadyEventHandler(ParameterJobStatus.Disabled, parameterJob.Data);
                        totalEnd = DateTime.Now;
                        new PCMToolMessage("Total time taken to read " + parameterJob.Data.Length + " parameters: " + (totalEnd - totalStart).ToString(), Category.Trace, "", iedNso.Caption, this);
                    }
                }
                catch (System.Exception innerEx)
                {
                    new PCMToolMessage(innerEx.Message, Category.Trace, "", iedNso.Caption, this);
                }
            }
        }

        /// <summary>
        /// Returns the multiplier configured for a parameter, or 1 if none is configured.
        /// </summary>
        /// <param name="iedNso">navigator object of the IED</param>
        /// <param name="p">parameter name</param>
        /// <returns>the multiplier</returns>
        private double GetMultiplierValue(IPCMNavigatorStructureObject iedNso, string p)
        {
            Hashtable hsParameterValue = new Hashtable();

            // Multipliers come from the ParamMutliplers property, spelled as its key is stored,
            // which must hold a Hashtable keyed by the full parameter name. A missing property or
            // key gives 1, so the raw register value is used unchanged.
            if (iedNso.Dso.HasProperty("ParamMutliplers"))
            {
                hsParameterValue = (Hashtable)iedNso.Dso.GetPropertyValue("ParamMutliplers");
                if (hsParameterValue.ContainsKey(p))
                {
                    // The stored value is converted to text invariantly and parsed with the
                    // invariant format, so both a double and a string such as "0.1" work. Text
                    // that is not a number throws FormatException to the caller.
                    return double.Parse(Convert.ToString(hsParameterValue[p], CultureInfo.InvariantCulture), formater);
                }
            }
            return 1;
        }
        #region COM Port Helpers
        /// <summary>
        /// Returns the available COM ports on the PC.
        /// </summary>
        /// <returns>COM ports</returns>
        public static string[] GetCOMPorts()
        {
            try
            {
                // Returns the port names the system reports. On an error it returns null rather
                // than an empty array, so callers must check for null.
                return SerialPort.GetPortNames();
            }
            catch (Exception e)
            {
                new PCMToolMessage(e.Message, Category.Trace);
                return null;
            }
        }
        #endregion

        #region MODBUSSerial
        #region OpenAndClose

        /// <summary>
        /// Opens the Serial port with the specified configurations.
        /// </summary>
        /// <param name="nso"></param>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <returns>True : if the communciation is successful, False: otherwise</returns>
        public bool Open(IPCMNavigatorStructureObject nso, string portName, string baudRate, string parity)
        {
            // Sets iedNso and puts a new port object into sp. Every later Modbus and IEC 103
            // exchange uses this sp.
            iedNso = nso;
            sp = new CommSerialPort();
            sp.PortName = portName;
            // baudRate is converted outside the try, so text that is not a number throws
            // FormatException to the caller instead of returning false.
            sp.BaudRate = Convert.ToInt32(baudRate);
            sp.DataBits = 8;
            // Parity is matched by substring in the order None, Odd, Even. Any other text returns
            // false before the port is opened, leaving sp configured but closed.
            if (parity.Contains("None"))
                sp.Parity = Parity.None;
            else if (parity.Contains("Odd"))
                sp.Parity = Parity.Odd;
            else if (parity.Contains("Even"))
                sp.Parity = Parity.Even;
            else
                return false;

            // Framing is fixed at 8 data bits and one stop bit, and reads and writes time out
            // after 1000 ms. GetResponses later raises ReadTimeout to 5000 ms for the rest of the
            // port's life.
            sp.StopBits = StopBits.One;
            sp.ReadTimeout = 1000;
            sp.WriteTimeout = 1000;
            try
            {
                // Waits 100 ms, then opens the port unless it is already open.
                Thread.Sleep(100);
                if (!sp.IsOpen)
                {
                    sp.Open();
                    // After a successful open, finalization of the port's base stream is
                    // suppressed.
                    System.GC.SuppressFinalize(sp.BaseStream);

                    new PCMToolMessage("Opened comport", Category.Trace, "", iedNso.Caption, this);
                }
                else
                {
                    new PCMToolMessage("Already Opened comport", Category.Trace, "", iedNso.Caption, this);
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                // UnauthorizedAccessException returns false without setting modbusStatus. Any
                // other exception sets modbusStatus to the errOpen text with the port name and
                // message.
                new PCMToolMessage(uae.Message, Category.Trace, "", nso.Caption, this);
                return false;
            }
            catch (Exception exception)
            {
                modbusStatus = modbusResources.GetString("errOpen").ToString() + portName + ": " + exception.Message;
                new PCMToolMessage(exception.Message, Category.Trace, "", nso.Caption, this);
                return false;
            }

            // Sets the success status text, then refreshes stationID from the navigator object
            // when the property exists.
            modbusStatus = portName + modbusResources.GetString("OpnSuccess").ToString();
            if (nso.Dso.HasProperty("Station_Address"))
            {
                stationID = nso.Dso.GetPropertyValue("Station_Address").ToString();
            }

            return true;
        }

        /// <summary>
        /// Closes the Serial Port
        /// </summary>
        /// <returns>True if port close is sucessfull</returns>
        public bool Close()
        {
            // Returns false when there is no port or it is already closed. Otherwise it closes,
            // disposes and clears sp, so Open must run again before any further exchange.
            if (sp != null && sp.IsOpen)
            {
                try
                {
                    if (sp != null)
                    {
                        sp.Close();
                        sp.Dispose();
                        sp = null;
                        new PCMToolMessage("Closed comport", Category.Trace);
                    }
                }
                catch (Exception exception)
                {
                    new PCMToolMessage("Failed to Close comport :" + exception.Message, Category.Trace);
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if the IED is Online or not
        /// </summary>
        public bool IsIEDOnline
        {
            get
            {
                // Online only means that the local port is open; no request is sent to the device.
                if (sp.IsOpen)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion


        #region GetCRC

        /// <summary>
        /// Calculates GetCRC
        /// </summary>
        /// <param name="message"></param>
        /// <param name="CRC"></param>
        private void GetCRC(byte[] message, ref byte[] CRC)
        {
            // Standard Modbus CRC-16: start at 0xFFFF and XOR in each byte, then shift right eight
            // times, XORing with 0xA001 whenever the bit shifted out was 1. The last two bytes of
            // message are skipped because they are the CRC slots, so the array passed in must
            // already include them.
            ushort CRCFull = 0xFFFF;
            int i;

            for (i = 0; i < message.Length - 2; i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);
                for (int j = 0; j < 8; j++)
                {
                    char CRCLSB = (char)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);
                    if (CRCLSB == 1)
                    {
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                    }
                }
            }
            // CRC[0] gets the low byte and CRC[1] the high byte, the order in which Modbus sends
            // them. For 01 03 00 00 00 01 the CRC is 0x0A84, stored as 84 then 0A.
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }
        #endregion


        #region BuildMessage
        

        /// <summary>
        /// Builds Modbus write command
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            //Array to receive CRC bytes;
            byte[] CRC = new byte[2];

            // Fills the six-byte request header: address, function, start register big-endian and
            // register count big-endian; for example, start 289 gives bytes 01 21. The CRC goes
            // into the last two slots, so for the 0x10 write the data bytes must be in place
            // before this call.
            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;
            message[4] = (byte)(registers >> 8);
            message[5] = (byte)registers;

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        /// <summary>
        /// Builds Modbus write command
        /// </summary>
        private void BuildMessage(byte address, byte type, byte subType, ref byte[] message)
        {
            // Array to receive CRC bytes;
            byte[] CRC = new byte[2];

            // Three-byte header for the five-byte 0x46 request; the CRC fills bytes 3 and 4.
            message[0] = address;
            message[1] = type;
            message[2] = subType;

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        /// <summary>
        /// Builds Modbus write command
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, int value, ref byte[] message)
        {
            // Array to receive CRC bytes;
            byte[] CRC = new byte[2];

            // Only the low 16 bits of value are sent, high byte first: 300 gives 01 2C, -1 gives
            // FF FF, and 70000 (0x11170) gives 11 70.
            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;
            message[4] = (byte)(value >> 8);
            message[5] = (byte)(value);

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        /// <summary>
        /// Builds Modbus write command
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, short valueHigh, short valueLow, ref byte[] message)
        {
            // Array to receive CRC bytes;
            byte[] CRC = new byte[2];

            // valueHigh and valueLow each contribute only their low byte, so a valueHigh of 0x0102
            // sends 02.
            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;
            message[4] = (byte)(valueHigh);
            message[5] = (byte)(valueLow);

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }
        #endregion


        #region CheckResponse
        /// <summary>
        /// Checks the CRC for received message
        /// </summary>
        private bool CheckResponse(byte[] response)
        {
            //Perform a CRC check on the message
            byte[] CRC = new byte[2];
            // Recomputes the CRC over all but the last two bytes of the fixed-size reply buffer
            // and compares it with those two bytes, low byte first.
            GetCRC(response, ref CRC);
            if (CRC[0] == response[response.Length - 2] && CRC[1] == response[response.Length - 1])
                return true;
            else
                return false;
        }
        #endregion


        #region CheckForException
        /// <summary>
        /// Checks for Modbus Exception
        /// </summary>
        private bool CheckForException(byte[] message, byte[] response)
        {
            // Returns false when the reply's function byte equals the request's function plus
            // 0x80, which is how a Modbus device signals an exception. A true result only means
            // that marker is absent, not that the reply is valid. An index error is traced and
            // treated as no exception.
            try
            {
                // Is it an Modbus SerialException Message?
                if ((0x80 + message[1]) == response[1])
                    return false;
            }
            catch (Exception e)
            {
                new PCMToolMessage(e.Message, Category.Trace);
            }
            return true;
        }
        #endregion

        #region GetResponse
        /// <summary>
        /// Gets the response from controller
        /// </summary>
        /// <param name="response"></param>
        private void GetResponse(ref byte[] response)
        {
            // Reads exactly response.Length bytes, one at a time, and traces each one. The caller
            // sizes the buffer to the expected reply, and any exception from ReadByte propagates
            // to the caller with the bytes read so far left in the buffer.
            for (int i = 0; i < response.Length; i++)
            {
                response[i] = (byte)sp.ReadByte();
                new PCMToolMessage(String.Format("Response reading from serial port:{0}",response[i]),Category.Trace);
            }
        }
        #endregion


        #region Read Parameter Operations

        /// <summary>
        /// Writes Read parameters.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="values">response</param>
        /// <param name="functionCode"></param>
        /// <param name="start">Start Address</param>
        /// <param name="registers">number of registers</param>
        /// <returns>true if operation is succesful</returns>
        public bool ReadParameter(byte address, int functionCode, ushort start, ushort registers, ref int[] values)
        {
            string request = string.Empty;
            string response = string.Empty;

            // Both port buffers are cleared so that bytes left over from an earlier exchange are
            // not taken as this reply.
            if (sp.IsOpen)
            {
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();

                // Message is 1 byte - function, 2 bytes - Start address,
                // 2 bytes - Number of values and 2 bytes - CRC

                byte[] message = new byte[8];

                // Response is 1 byte - address, 1 byte - function,
                // 1 byte - count, 2* bytes - data, and 2 bytes - CRC

                byte[] ModbusResponse = new byte[5 + 2 * registers];
                // Function codes 3 and 4 are swapped before sending: a caller's 0x04 goes out as
                // 0x03 and 0x03 as 0x04. Both expect 5 + 2 × registers reply bytes, which is 7 for
                // one register. Any other code is sent as given, and a six-byte reply is expected.
                if (functionCode == 0x04)
                {
                    BuildMessage(address, (byte)(functionCode - 1), start, registers, ref message);
                }
                else if (functionCode == 0x03)
                {
                    BuildMessage(address, (byte)(functionCode + 1), start, registers, ref message);
                }
                else
                {
                    ModbusResponse = new byte[6];
                    BuildMessage(address, (byte)(functionCode), start, registers, ref message);
                }
                try
                {
                    // Builds a comma-separated decimal trace of the request; for station 1,
                    // register 289 and code 3 it starts "1,4,1,33,0,1" before the two CRC bytes.
                    foreach (byte rByte in message)
                    {
                        if (!String.IsNullOrEmpty(request))
                        {
                            request += "," + rByte;
                        }
                        else
                        {
                            request = Convert.ToString(rByte);
                        }
                    }
                    new PCMToolMessage("Request: " + request, Category.Trace);
                    // Send Modbus message to Slave.
                    sp.Write(message, 0, message.Length);
                    GetResponse(ref ModbusResponse);

                    foreach (byte rByte in ModbusResponse)
                    {
                        if (!String.IsNullOrEmpty(response))
                        {
                            response += "," + rByte;
                        }
                        else
                        {
                            response = Convert.ToString(rByte);
                        }
                    }
                    new PCMToolMessage("Response: " + response, Category.Trace);
                }
                catch (Exception exception)
                {
                    // On a transfer error, byte 2 of the partial reply is stored in exceptionCode
                    // for WaitForIEDReboot's trace. Bytes not yet received are still zero from the
                    // new allocation.
                    exceptionCode = ModbusResponse[2];
                    modbusStatus = modbusResources.GetString("errRead").ToString() + exception.Message;
                    new PCMToolMessage("Read Response: " + BitConverter.ToString(ModbusResponse), Category.Trace);
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
                // See if Modbus Returned an Error Response
                if (CheckForException(message, ModbusResponse))
                {
                    // Evaluate message CRC.
                    if (CheckResponse(ModbusResponse))
                    {
                        // Loop through and retrieve response for number of registers
                        if (ModbusResponse.Length == 6) //Added according to 6 byte modbus protocol
                        {
                            // A six-byte reply carries one data byte: (6 - 4) / 2 = 1 value, taken
                            // from byte 3 with no high byte.
                            for (int i = 0; i < (ModbusResponse.Length - 4) / 2; i++)
                            {
                                values[i] = ModbusResponse[2 * i + 3];
                            }
                        }
                        else
                        {
                            // A standard reply holds big-endian register pairs starting at byte 3;
                            // for one register, bytes 00 7B give values[0] = 123. values must have
                            // at least registers elements, or this throws IndexOutOfRangeException
                            // to the caller.
                            for (int i = 0; i < (ModbusResponse.Length - 5) / 2; i++)
                            {
                                values[i] = ModbusResponse[2 * i + 3];
                                values[i] <<= 8;
                                values[i] += ModbusResponse[2 * i + 4];
                            }
                        }
                        modbusStatus = modbusResources.GetString("readSuccess").ToString();
                        return true;
                    }
                    else
                    {
                        modbusStatus = modbusResources.GetString("errCRC").ToString();
                        new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                        return false;
                    }
                }
                else
                {
                    // An exception reply is reported through modbusStatus and a trace message; its
                    // exception code is not kept.
                    modbusStatus = modbusResources.GetString("excModbus").ToString();
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
            }
            else
            {
                modbusStatus = modbusResources.GetString("portUnOpen").ToString();
                new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                return false;
            }
        }

        /// <summary>
        /// Writes Read parameters.
        /// </summary>
        /// <param name="address">Slave Address</param> 
        /// <param name="functionCode"></param>
        /// <param name="registers">number of registers</param>
        /// <param name="addrList">address as keys and Response read from device are values.</param>
        /// <returns>true if operation is succesful</returns>
        public bool ReadParameter(byte address, int functionCode, ushort registers, ref Dictionary<string, int[]> addrList)
        {
            // Reads every address key in turn and returns true only if each one succeeds. It
            // returns false at the first address whose three tries all fail, and later addresses
            // are then not read.
            if (sp.IsOpen)
            {
                foreach (string addr in addrList.Keys)
                {
                    // Message is 1 byte - function, 2 bytes - Start address,
                    // 2 bytes - Number of values and 2 bytes - CRC
                    byte[] message = new byte[8];

                    // Response is 1 byte - address, 1 byte - function,
                    // 1 byte - count, 2* bytes - data, and 2 bytes - CRC
                    byte[] ModbusResponse = new byte[5 + 2 * registers];

                    // Each address waits 100 ms and clears the buffers once. The up to three tries
                    // below reuse the same request without clearing again.
                    Thread.Sleep(100);
                    sp.DiscardOutBuffer();
                    sp.DiscardInBuffer();
                    // The key text is parsed as the start register, with the same 3/4 code swap as
                    // the int[] overload.
                    if (functionCode == 0x04)
                    {
                        BuildMessage(address, (byte)(functionCode - 1), Convert.ToUInt16(addr), registers, ref message);
                    }
                    else if (functionCode == 0x03)
                    {
                        BuildMessage(address, (byte)(functionCode + 1), Convert.ToUInt16(addr), registers, ref message);
                    }
                    else
                    {
                        ModbusResponse = new byte[6];
                        BuildMessage(address, (byte)functionCode, Convert.ToUInt16(addr), registers, ref message);
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        // A failed send or read is only traced. The checks below then run on
                        // whatever the buffer holds from this try or an earlier one.
                        try
                        {
                            // Send Modbus message to Slave.
                            sp.Write(message, 0, message.Length);
                            GetResponse(ref ModbusResponse);
                        }
                        catch (Exception exception)
                        {
                            new PCMToolMessage(modbusResources.GetString("errRead").ToString() + exception.Message, Category.Trace);

                        }
                        // See if Modbus Returned an Error Response
                        if (CheckForException(message, ModbusResponse))
                        {
                            // Evaluate message CRC.
                            if (CheckResponse(ModbusResponse))
                            {
                                // Loop through and retrieve response for number of registers
                                if (ModbusResponse.Length == 6)//Added according to 6 byte modbus protocol
                                {
                                    for (int valCount = 0; valCount < (ModbusResponse.Length - 4) / 2; valCount++)
                                    {
                                        // The caller must allocate each key's int[] with at least
                                        // registers elements; the values are written into it in
                                        // place.
                                        addrList[addr][valCount] = ModbusResponse[2 * valCount + 3];
                                    }
                                    break;
                                }
                                else
                                {
                                    for (int valCount = 0; valCount < (ModbusResponse.Length - 5) / 2; valCount++)
                                    {
                                        addrList[addr][valCount] = ModbusResponse[2 * valCount + 3];
                                        addrList[addr][valCount] <<= 8;
                                        addrList[addr][valCount] += ModbusResponse[2 * valCount + 4];
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                new PCMToolMessage(modbusResources.GetString("errCRC").ToString(), Category.Trace);
                                // A CRC error retries until the third try, which returns false.
                                if (i < 2)
                                {
                                    continue;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            new PCMToolMessage(modbusResources.GetString("excModbus").ToString(), Category.Trace);
                            // A Modbus exception reply also retries, and the third one returns
                            // false.
                            if (i == 2)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            new PCMToolMessage(modbusResources.GetString("portUnOpen").ToString(), Category.Trace);
            return false;
        }

        /// <summary>
        /// Writes Read parameters.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="subFuncCode"></param>
        /// <param name="data"></param>
        /// <returns>true if operation is succesful</returns>
        public bool ReadParameter(byte address, byte subFuncCode, ref short data)
        {

            if (sp.IsOpen)
            {
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();

                // Message is 1 byte - function, 1 byte - subfunctionCode, 1 byte - subfuncionCode(second)
                // 2 bytes - CRC

                byte[] message = new byte[5];

                // Response is 1 byte - address, 1 byte - function,
                // 1 byte - count, 1 byte - data, and 2 bytes - CRC

                byte[] ModbusResponse = new byte[6];
                // Sends the five-byte request with function 0x46 and the given subfunction,
                // expecting a six-byte reply. Reply byte 3 becomes data; for example, 0x2A gives
                // 42.
                BuildMessage(address, 0x46, subFuncCode, ref message);
                try
                {
                    // Send Modbus message to Slave.
                    sp.Write(message, 0, message.Length);
                    GetResponse(ref ModbusResponse);
                }
                catch (Exception exception)
                {
                    modbusStatus = modbusResources.GetString("errRead").ToString() + exception.Message;
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
                // See if Modbus Returned an Error Response
                if (CheckForException(message, ModbusResponse))
                {
                    // Evaluate message CRC.
                    if (CheckResponse(ModbusResponse))
                    {
                        data = ModbusResponse[3];
                        modbusStatus = modbusResources.GetString("readSuccess").ToString();
                        return true;
                    }
                    else
                    {
                        modbusStatus = modbusResources.GetString("errCRC").ToString();
                        new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                        return false;
                    }
                }
                else
                {
                    modbusStatus = modbusResources.GetString("excModbus").ToString();
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
            }
            else
            {
                modbusStatus = modbusResources.GetString("portUnOpen").ToString();
                new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                return false;
            }
        }

        /// <summary>
        /// Writes Read parameters.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="start">Start Address</param>
        /// <param name="registers">number of registers</param>
        /// <param name="values"></param>
        /// <returns>true if operation is success</returns>
        public bool ReadParameter(byte address, ushort start, ushort registers, ref byte[] values)
        {

            if (sp.IsOpen)
            {
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();

                // Message is 1 byte - function, 2 bytes - Start address,
                // 2 bytes - Number of values and 2 bytes - CRC
                byte[] message = new byte[8];

                // Response is 1 byte - address, 1 byte - function,
                // 1 byte - count, 2* bytes - data, and 2 bytes - CRC

                byte[] ModbusResponse = new byte[5 + 2 * registers];
                // Always sends function 0x04, with no code swap. On success values is replaced by
                // the whole reply array rather than filled in, so callers get the address,
                // function, byte count, data and CRC.
                BuildMessage(address, 0x04, start, registers, ref message);
                try
                {
                    // Send Modbus message to Slave.
                    sp.Write(message, 0, message.Length);
                    GetResponse(ref ModbusResponse);
                }
                catch (Exception exception)
                {
                    modbusStatus = modbusResources.GetString("errRead").ToString() + exception.Message;
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
                // See if Modbus Returned an Error Response
                if (CheckForException(message, ModbusResponse))
                {
                    // Evaluate message CRC.
                    if (CheckResponse(ModbusResponse))
                    {
                        // Return Response for number of registers
                        values = ModbusResponse;
                        modbusStatus = modbusResources.GetString("readSuccess").ToString();
                        return true;
                    }
                    else
                    {
                        modbusStatus = modbusResources.GetString("errCRC").ToString();
                        new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                        return false;
                    }
                }
                else
                {
                    modbusStatus = modbusResources.GetString("excModbus").ToString();
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
            }
            else
            {
                modbusStatus = modbusResources.GetString("portUnOpen").ToString();
                new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                return false;
            }
        }
        #endregion
        #region WriteParameter Operations
        /// <summary>
        /// Writes single parameter to IED.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="start">Start Address</param>
        /// <param name="value">value to be written</param>
        /// <returns>true if Operation is Succesful</returns>
        public bool WriteParameter(byte address, ushort start, int value)
        {
            if (sp.IsOpen)
            {
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();

                // Message is 1 byte - function, 2 bytes - Start address,
                // 2 bytes - Number of values and 2 bytes - CRC
                byte[] message = new byte[8];

                // Response is 1 byte - address, 1 byte - function,
                // 1 byte - count, 2* bytes - data, and 2 bytes - CRC
                byte[] ModbusResponse = new byte[8];
                // Function 06 request. The expected reply is the eight-byte echo, and success
                // needs only the exception check and a matching CRC, not an exact echo.
                BuildMessage(address, 0x06, start, value, ref message);
                try
                {
                    new PCMToolMessage(string.Format("writing address: {0}, start :{1}, value:{2}, message:{3}", address, start, value, BitConverter.ToString(message)), Category.Trace);
                    // Send Modbus message to Slave.
                    sp.Write(message, 0, message.Length);
                    GetResponse(ref ModbusResponse);
                }
                catch (Exception exception)
                {
                    // A transfer error traces whatever part of the echo arrived.
                    modbusStatus = "Error in write event: " + exception.Message;
                    new PCMToolMessage(string.Format("response received: {0}", BitConverter.ToString(ModbusResponse)), Category.Trace);
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
                new PCMToolMessage(string.Format("response received: {0}", BitConverter.ToString(ModbusResponse)), Category.Trace);
                // See if Modbus Returned an Error Response
                if (CheckForException(message, ModbusResponse))
                {
                    // Evaluate message CRC.
                    if (CheckResponse(ModbusResponse))
                    {
                        // Success leaves modbusStatus as the previous operation set it.
                        return true;
                    }
                    else
                    {
                        modbusStatus = "CRC error";
                        new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                        return false;
                    }
                }
                else
                {
                    modbusStatus = modbusResources.GetString("excModbus").ToString();
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
            }
            else
            {
                modbusStatus = modbusResources.GetString("portUnOpen").ToString();
                new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                return false;
            }
        }

        /// <summary>
        /// Writes List of parameters.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="addrList">addresses and their respective writevalues</param>
        /// <param name="lebBoRegisters">registers that need a longer wait before writing</param>
        /// <returns>true if operation is successful</returns>
        public bool WriteParameter(byte address, Dictionary<string, string> addrList, Dictionary<string, string> lebBoRegisters)
        {
            // Writes each entry in the dictionary's enumeration order. Returns true only if every
            // entry other than key "103" is acknowledged, and false at the first entry that fails.
            if (sp.IsOpen)
            {
                foreach (KeyValuePair<string, string> addr in addrList)
                {
                    // Message is 1 byte - function, 2 bytes - Start address,
                    // 2 bytes - Number of values and 2 bytes - CRC
                    byte[] message = new byte[8];

                    // Response is 1 byte - address, 1 byte - function,
                    // 1 byte - count, 2* bytes - data, and 2 bytes - CRC
                    byte[] modbusResponse = new byte[8];

                    // The key "103" is never written, whatever its value.
                    if (string.Compare(addr.Key, "103", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        // Waits 500 ms before each write, or 1800 ms for keys listed in
                        // lebBoRegisters. A null lebBoRegisters gives every key 500 ms.
                        int sleepTime = 500; // wait for 500ms
                        bool doNotRetry = false;
                        if (lebBoRegisters != null && lebBoRegisters.ContainsKey(addr.Key))
                            sleepTime = 1800; //wait for 1800ms  

                        new PCMToolMessage(string.Format("Waiting before writing SMT address: {0} for {1} mSec.", addr.Key, sleepTime), Category.Trace);
                        Thread.Sleep(sleepTime);

                        // The port is checked again after the pause. If it has closed, a
                        // messOfflineIED warning is raised and the whole batch stops with false.
                        if (sp.IsOpen)
                        {
                            sp.DiscardOutBuffer();
                            sp.DiscardInBuffer();
                        }
                        else
                        {
                            new PCMToolMessage(resourceManager.GetString("messOfflineIED"), Category.Warning);
                            new PCMToolMessage(modbusResources.GetString("portUnOpen").ToString(), Category.Trace);
                            return false;
                        }

                        // Values are binary strings: "0000000100101100" becomes 300 and is sent as
                        // 01 2C. A key that is not a ushort or a value that is not binary throws
                        // out of this method, because this line is outside the try.
                        BuildMessage(address, 0x06, Convert.ToUInt16(addr.Key), Convert.ToInt32(addr.Value, 2), ref message);

                        // Makes up to three sends, each after a 100 ms pause; the buffers are not
                        // cleared between them.
                        for (int retry = 0; retry < 3; retry++)
                        {
                            if (doNotRetry)
                            {
                                new PCMToolMessage("No need to retry because the Exception code is 2", Category.Trace);
                                break;
                            }
                            try
                            {
                                new PCMToolMessage("Waiting for 100ms before retrying.....", Category.Trace);
                                Thread.Sleep(100);
                                new PCMToolMessage(string.Format("writing message : {0}", BitConverter.ToString(message)), Category.Trace);
                                // Send Modbus message to Slave. 
                                sp.Write(message, 0, message.Length);
                                GetResponse(ref modbusResponse);
                            }
                            catch (Exception exception)
                            {
                                new PCMToolMessage(addr.Key + ":Error in write event: " + exception.Message, Category.Trace);
                            }
                            new PCMToolMessage(string.Format("Got Response : {0}", BitConverter.ToString(modbusResponse)), Category.Trace);
                            // See if Modbus Returned an Error Response
                            if (CheckForException(message, modbusResponse))
                            {
                                // Evaluate message CRC.
                                if (CheckResponse(modbusResponse))
                                {
                                    // A reply without the exception marker and with a valid CRC
                                    // ends the retries for this key.
                                    break;
                                }
                                else
                                {
                                    new PCMToolMessage(addr.Key + ":" + modbusResources.GetString("errCRC").ToString(), Category.Trace);
                                    // On the third CRC failure, a closed port gives the offline
                                    // warning. Otherwise IsIedInWriteMode sends its own read, and
                                    // a false result gives the local-mode warning. Either way the
                                    // batch returns false.
                                    if (retry == 2)
                                    {
                                        if (!sp.IsOpen)
                                        {
                                            new PCMToolMessage(resourceManager.GetString("messOfflineIED"), Category.Warning);
                                        }
                                        else if (!IsIedInWriteMode())
                                        {
                                            new PCMToolMessage(resourceManager.GetString("iedInLocalMode"), Category.Warning);
                                        }
                                        return false;
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                new PCMToolMessage(addr.Key + ":" + modbusResources.GetString("excModbus").ToString(), Category.Trace);
                                new PCMToolMessage(string.Format("ModbusExceptionCase: Attemp {2} Request:{0}, Response:{1}", BitConverter.ToString(message), BitConverter.ToString(modbusResponse), retry), Category.Trace);
                                // Exception code 2 makes the next check return false at once,
                                // without further tries.
                                doNotRetry = CheckForExceptionCodeToStopRetry(modbusResponse);
                                // Exception code 6 on the third try triggers the write-mode check,
                                // which can only add the local-mode warning. Every exception reply
                                // on the third try returns false.
                                if (retry == 2 && IsDeviceBusyExceptionCode(modbusResponse))
                                {
                                    if (!IsIedInWriteMode())
                                    {
                                        new PCMToolMessage(resourceManager.GetString("iedInLocalMode"), Category.Warning);
                                        return false;
                                    }
                                }
                                if (doNotRetry || retry == 2)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }
            else
            {
                new PCMToolMessage(resourceManager.GetString("messOfflineIED"), Category.Warning);
                new PCMToolMessage(modbusResources.GetString("portUnOpen").ToString(), Category.Trace);
                return false;
            }
        }

        /// <summary>
        /// Check the exception code from the response, to stop retrying. 
        /// </summary>
        /// <param name="response">response object</param>
        /// <returns>If its true, doesn't needs to retry for the same address</returns>
        private bool CheckForExceptionCodeToStopRetry(byte[] response)
        {
            bool result = false;
            try
            {
                // Byte 2 of a Modbus exception reply is the exception code, and the text
                // comparison is the same as testing for the value 2. A null or short response
                // returns false.
                if (response != null && response.Length > 2)
                {
                    byte exceptionCode = response[2];
                    // 2 - Illegal address 
                    if (exceptionCode.ToString().Equals("2"))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception modbusException)
            {
                new PCMToolMessage("Error in IsDeviceBusyExceptionCode:" + modbusException, Category.Trace);
            }
            return result;
        }

        /// <summary>
        /// Check the exception code from the response.
        /// </summary>
        /// <param name="response">response object</param>
        /// <returns>If its true, device is busy</returns>
        private bool IsDeviceBusyExceptionCode(byte[] response)
        {
            bool result = false;
            try
            {
                // Same test as CheckForExceptionCodeToStopRetry but for code 6, which Modbus
                // defines as server device busy.
                if (response != null && response.Length > 2)
                {
                    byte exceptionCode = response[2];
                    // 6 - Busy
                    if (exceptionCode.ToString().Equals("6"))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception modbusException)
            {
                new PCMToolMessage("Error in IsDeviceBusyExceptionCode:" + modbusException, Category.Trace);
            }
            return result;
        }


        /// <summary>
        /// Writes multiple parameter to IED.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="start">Start Address</param>
        /// <param name="registers">registers</param>
        /// <param name="values">Writevalues</param>
        /// <returns>true if Operation is Succesful</returns>
        public bool WriteParameter(byte address, ushort start, ushort registers, short[] values)
        {
            if (sp.IsOpen)
            {
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();

                // Message is 1 byte - function, 2 bytes - Start address,
                // 2 bytes - Number of values and 2 bytes - CRC
                byte[] message = new byte[9 + 2 * registers];

                // Response is 1 byte - address, 1 byte - function,
                // 1 byte - count, 2* bytes - data, and 2 bytes - CRC
                byte[] ModbusResponse = new byte[8];


                // Load write value
                message[6] = (byte)(registers * 2);
                // The register values go in big-endian from byte 7, after the byte count at byte
                // 6, and must be written before BuildMessage because its CRC covers them. For two
                // registers the request is 13 bytes: 7 header bytes, 4 data bytes and 2 CRC bytes.
                // values must hold at least registers entries.
                for (int i = 0; i < registers; i++)
                {
                    message[7 + 2 * i] = (byte)(values[i] >> 8);
                    message[8 + 2 * i] = (byte)(values[i]);
                }
                // Function 0x10. The expected reply is eight bytes: address, function, start,
                // count and CRC.
                BuildMessage(address, 0x10, start, registers, ref message);

                try
                {
                    // Send Modbus message to Slave.
                    sp.Write(message, 0, message.Length);
                    GetResponse(ref ModbusResponse);
                }
                catch (Exception exception)
                {
                    modbusStatus = "Error in write event: " + exception.Message;
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
                // See if Modbus Returned an Error Response
                if (CheckForException(message, ModbusResponse))
                {
                    // Evaluate message CRC.
                    if (CheckResponse(ModbusResponse))
                    {
                        modbusStatus = "Write successful";
                        return true;
                    }
                    else
                    {
                        modbusStatus = "CRC error";
                        new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                        return false;
                    }
                }
                else
                {
                    modbusStatus = modbusResources.GetString("excModbus").ToString();
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
            }
            else
            {
                modbusStatus = modbusResources.GetString("portUnOpen").ToString();
                new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                return false;
            }
        }

        /// <summary>
        /// Writes a single register to IED with the given function code.
        /// </summary>
        /// <param name="address">Slave Address</param>
        /// <param name="funCode">function code</param>
        /// <param name="start">Start Address</param>
        /// <param name="valueHigh">high byte of the value</param>
        /// <param name="valueLow">low byte of the value</param>
        /// <returns>true if Operation is Succesful</returns>
        public bool WriteParameter(byte address, int funCode, ushort start, short valueHigh, short valueLow)
        {
            if (sp.IsOpen)
            {
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();

                // Message is 1 byte - function, 2 bytes - Start address,
                // 2 bytes - Number of values and 2 bytes - CRC
                byte[] message = new byte[8];

                // Response is 1 byte - address, 1 byte - function,
                // 1 byte - count, 2* bytes - data, and 2 bytes - CRC
                byte[] ModbusResponse = new byte[8];

                // The function code is sent as given. The eight-byte reply is checked only for the
                // exception marker and the CRC.
                BuildMessage(address, (byte)funCode, start, valueHigh, valueLow, ref message);

                try
                {
                    // Send Modbus message to Slave.
                    sp.Write(message, 0, message.Length);
                    GetResponse(ref ModbusResponse);
                }
                catch (Exception exception)
                {
                    modbusStatus = "Error in write event: " + exception.Message;
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
                // See if Modbus Returned an Error Response
                if (CheckForException(message, ModbusResponse))
                {
                    // Evaluate message CRC.
                    if (CheckResponse(ModbusResponse))
                    {
                        modbusStatus = "Write successful";
                        return true;
                    }
                    else
                    {
                        modbusStatus = "CRC error";
                        new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                        return false;
                    }
                }
                else
                {
                    modbusStatus = modbusResources.GetString("excModbus").ToString();
                    new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                    return false;
                }
            }
            else
            {
                modbusStatus = modbusResources.GetString("portUnOpen").ToString();
                new PCMToolMessage(modbusStatus, Category.Trace, "", iedNso.Caption, this);
                return false;
            }
        }

        #endregion


        #endregion


        #region Communcation server methods
        /// <summary>
        /// Reset the Communication Unit USB-RS485
        /// </summary>
        /// <return>true if success and false otherwise</return>
        internal bool ResetCommunicationUnit(byte address)
        {
            bool successful = false;
            // Returns false without sending anything when there is no open port.
            if (sp == null || !sp.IsOpen)
            {
                new PCMToolMessage("Communication session is not initialized. Serial port not open", Category.Trace);
                return false;
            }
            sp.DiscardOutBuffer();
            sp.DiscardInBuffer();
            try
            {
                Thread.Sleep(100);
                // Send Initiate Communication unit (Address defined + Variable Length + C + Function Code)
                new PCMToolMessage("Creating request object to reset the communciation", Category.Trace);
                // The IEC 103 helper builds a fixed-length frame for this address from the given
                // arguments, and the resulting bytes are written as one block.
                IIEC103FrameRequest requestFrame = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.FixedLength, RequestTypes.None, address, 7, 4, null);
                byte[] rawRequestObject = requestFrame.ConvertToByteArray();

                new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                sp.Write(rawRequestObject, 0, rawRequestObject.Length);

                byte[] response;
                // GetResponses reads one complete FT1.2 frame and raises the port's ReadTimeout to
                // 5000 ms.
                GetResponses(out response);
                if (response == null || response.Length == 0)
                {
                    new PCMToolMessage("Invalid response from IED for request : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                    return false;
                }

                new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                ResponseParser responseObject = new ResponseParser(response);

                // ResponseParser checks the reply's checksum over its information field before the
                // function code is examined.
                if (!responseObject.VerifyChecksumValidity(responseObject.InformationField, responseObject.CheckSum))
                {
                    new PCMToolMessage("Checksum of the response is invalid", Category.Trace);
                    return false;
                }

                // Verify function code, 0 - success.
                int functionCode = responseObject.GetFunctionCode(responseObject.InformationField[0]);
                if (functionCode == 0)
                {
                    successful = true;
                }
            }
            catch (Exception exception)
            {
                new PCMToolMessage("Failed to reset the communication unit via IEC 103 : " + exception.Message, Category.Trace);
                successful = false;
            }
            finally
            {
                // The outcome is traced here for every path through the try, including its early
                // returns and exceptions.
                if (successful)
                {
                    new PCMToolMessage("Reset communication unit is successful", Category.Trace);
                }
                else
                {
                    new PCMToolMessage("Reset communication unit is failed", Category.Trace);
                }
            }
            return successful;
        }

        /// <summary>
        /// Reads responses from serial port
        /// </summary>
        /// <param name="response">The response of structure byte[]</param>
        private void GetResponses(out byte[] response)
        {
            // Some responses are fixed length which are 6 bytes
            int requiredLengthToRead = 5;

            // Set the time out for serial port read time.
            sp.ReadTimeout = 5000;

            // FT1.2 framing: a first byte of 0x68 starts a variable-length frame whose next byte
            // is the length L, and the whole frame is L + 6 bytes; for example, L = 0x0C gives 18
            // bytes. Any other first byte is taken as the start of a five-byte frame.
            List<byte> responseList = new List<byte>();
            responseList.Add((byte)sp.ReadByte());
            if (responseList[0] == 0x68)
            {
                responseList.Add((byte)sp.ReadByte());
                requiredLengthToRead = responseList[1] + 6;
            }
            // Reads one byte at a time until the expected length is reached. A missing byte ends
            // in whatever exception ReadByte raises, which propagates to the caller.
            while (responseList.Count < requiredLengthToRead)
            {
                responseList.Add((byte)sp.ReadByte());
            }
            if (responseList.Count < requiredLengthToRead)
            {
                throw new Exception("Response timeout");
            }
            response = responseList.ToArray();
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // Adds one to the counter field, which is separate from the local counters in the job
            // methods.
            counter += 1;

        }
        /// <summary>
        /// Reads fault records information from IED
        /// </summary>
        /// <param name="address">station address</param>
        /// <returns>fault records</returns>
        internal List<byte[]> ReadFaultsFromIEDVia103(uint address)
        {
            List<byte[]> faultRecords = new List<byte[]>();
            // A successful reset is required first; if it fails, an empty list is returned.
            bool reset_Status = ResetCommunicationUnit((byte)address);
            // Send reset communication unit message and verify.
            if (!reset_Status)
            {
                new PCMToolMessage("Failed to read the fault record information IED via IEC 103", Category.Trace);
                return faultRecords;
            }
            // This counter will toggle between 7 to 5
            byte controlCounter = 7;
            if (sp == null || !sp.IsOpen)
            {
                new PCMToolMessage("Communication session is not initialized. Serial port not open", Category.Trace);
                return faultRecords;
            }
            try
            {

                // So, fault record information would be maximum 5
                // Start by Fault Record No 1, repeat sending request "max 5" times 
                // Till the ASDU received != 253
                int invalidReads = 0;
                // Requests fault records numbered 1 to 5, each followed by data class 1 polls. The
                // list holds only records whose payload passes the check below, in the order they
                // were read.
                for (int faultNumber = 1; faultNumber <= 5; faultNumber++)
                {
                    // Clean up the data in the serial port.
                    sp.DiscardOutBuffer();
                    sp.DiscardInBuffer();
                    new PCMToolMessage("Reading fault record : " + faultNumber.ToString(CultureInfo.InvariantCulture), Category.Trace);
                    Thread.Sleep(100);
                    // The fault-record request carries the record number as its only data byte and
                    // uses the control counter's current value. Only the data class 1 requests
                    // flip the counter first.
                    IIEC103FrameRequest costumerSpecificRequest = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.VariableLength, RequestTypes.FaultRecord, (byte)address, (byte)3, controlCounter, new byte[] { (byte)faultNumber });
                    byte[] requestBytes = costumerSpecificRequest.ConvertToByteArray();
                    new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(requestBytes), Category.Trace);
                    sp.Write(requestBytes, 0, requestBytes.Length);
                    byte[] response;
                    GetResponses(out response);
                    // An empty reply, a bad checksum, a nonzero function code or a cleared ACD bit
                    // ends the whole scan and returns the records collected so far.
                    if (response == null || response.Length == 0)
                    {
                        new PCMToolMessage("Invalid response from IED for request : " + BitConverter.ToString(requestBytes), Category.Trace);
                        return faultRecords;
                    }
                    new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                    ResponseParser responseObject = new ResponseParser(response);

                    if (!responseObject.VerifyChecksumValidity(responseObject.InformationField, responseObject.CheckSum))
                    {
                        new PCMToolMessage("Checksum of the response is invalid", Category.Trace);
                        return faultRecords;
                    }

                    // Verify if the function code is 00,i.e. fault record identified
                    // Otherwise, initiate one more request for data class 1
                    // ACD bit provides the status whether there is more data to read
                    int functionCode = responseObject.GetFunctionCode(responseObject.InformationField[0]);
                    if (functionCode != 0)
                    {
                        new PCMToolMessage("Negative acknowledgement for request in response", Category.Trace);
                        return faultRecords;
                    }

                    if (!responseObject.VerifyACDBit(responseObject.InformationField[0]))
                    {
                        new PCMToolMessage("ACD bit is not set to 1 for fault record request in response", Category.Trace);
                        return faultRecords;
                    }

                    // So, the fault information for a particular number received.
                    // Read the Data class 1 request until the table is empty..
                    // As protocol says, In this operation, the slave device shall execute
                    // the pending operation and send the respective response to the master device.
                    // The slave device only uses the ASDU 253 and ASDU 254 for responding. 
                    // When the slave device has no more information it has to send ASDU 254. 
                    // When the slave device send ASDU 253 it shall keep the ACD bit in the HEAD 
                    // field in the FT1.2 set to 1 to state that the SD has access demand. 
                    // When the ASDU=254 is reached the slave device shall set ACD=0 in the HEAD field in the FT1.2.
 
                    byte interrogateASDU;
                    // Polls data class 1, flipping the counter between 7 and 5 before each
                    // request, until the ASDU type is 254 or 255 or the ACD bit clears.
                    do
                    {
                        //Initiate a Data class 1 request
                        new PCMToolMessage("Initiating Data class 1 request", Category.Trace);
                        if (controlCounter == 7) controlCounter = 5;
                        else if (controlCounter == 5) controlCounter = 7;

                        // Clean up the data in the serial port.
                        sp.DiscardOutBuffer();
                        sp.DiscardInBuffer();
                        Thread.Sleep(100);
                        costumerSpecificRequest = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.FixedLength, RequestTypes.FaultRecord, (byte)address, 10, controlCounter, null);
                        requestBytes = costumerSpecificRequest.ConvertToByteArray();
                        new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(requestBytes), Category.Trace);
                        sp.Write(requestBytes, 0, requestBytes.Length);
                        GetResponses(out response);

                        new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                        responseObject = new ResponseParser(response);
                        interrogateASDU = responseObject.GetFunctionType(responseObject.InformationField);
                        new PCMToolMessage("ASDU type is : " + interrogateASDU.ToString("X2"), Category.Trace);
                    } while (interrogateASDU != 254 &&
                        interrogateASDU != 255 &&
                        responseObject.VerifyACDBit(responseObject.InformationField[0]));

                    // Fault record information are avaiable only when the function type is 255 or 254
                    // So verify the function type and Proceed to read fault information from IED 
                    // The IED might send multiple ASDU 253 for single response.
                    // On which,  fault information need to be catogarized at parallel. 
                    // So, proceed with one single instance.
                    if (interrogateASDU == 254 ||
                        interrogateASDU == 255)
                    {
                        // Only an ASDU of 254 or 255 yields a record. If the ACD bit cleared with
                        // another type, this fault number is skipped.
                        byte[] actualResponse = responseObject.GetAcutalResponse(RequestTypes.FaultRecord, responseObject.InformationField);
                        if (actualResponse == null || actualResponse.Length == 0)
                        {
                            // An empty payload throws to the catch below, which ends the scan with
                            // the records already collected.
                            throw new Exception("Fault information from IED is invalid");
                        }

                        else if (actualResponse[1] == 0 && actualResponse[2] == 0)
                        {
                            // A record is kept only when bytes 1 and 2 of its payload are both
                            // zero.
                            faultRecords.Add(actualResponse);
                            new PCMToolMessage("Data Field from response is : " + BitConverter.ToString(actualResponse), Category.Trace);
                        }
                        else if (++invalidReads <= 5)
                        {
                            //This is to repeat reading the 5 fault records
                            // as faults are invalid in this case
                            --faultNumber;
                            // Otherwise the same fault number is requested again, because the
                            // decrement cancels the loop's increment. invalidReads is shared by
                            // all numbers, so at most five repeats happen in the whole scan, and
                            // after that invalid records are simply skipped.
                            continue;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including a ReadByte failure inside GetResponses, is traced and
                // the partial list is returned.
                new PCMToolMessage("Failed to read fault record information from IED via IEC 103 : " + exception.Message, Category.Trace);
            }
            return faultRecords;
        }

        /// <summary>
        /// Read Singals from IED and returns values
        /// </summary>
        /// <param name="address">station address</param>
        /// <param name="signals">Signals</param>
        /// <param name="performGI">whether a general interrogation is sent first</param>
        /// <returns>true if succesful</returns>
        internal bool ReadSignalValuesViaIEC103(uint address, ref List<IEC103Signal> signals, bool performGI)
        {
            // result starts as the reset outcome and becomes the return value. Later failures
            // return false directly, and an exception sets result to false.
            bool result = ResetCommunicationUnit((byte)address);
            // Send reset communication unit message and verify.
            if (!result)
            {
                new PCMToolMessage("Failed to read Signal values from IED via IEC 103", Category.Trace);
                return false;
            }
            if (sp == null || !sp.IsOpen)
            {
                new PCMToolMessage("Communication session is not initialized. Serial port not open", Category.Trace);
                return false;
            }
            byte controlCounter = 7;
            try
            {
                // As described in protocol 2008-10 document,
                // Send General Interrogation request to IED but this request might be valid 
                // only one time.
                // Or, need to be sent only when there's any change in
                // the values.
                if (performGI)
                {
                    // Clean up the data in the serial port.
                    sp.DiscardOutBuffer();
                    sp.DiscardInBuffer();
                    Thread.Sleep(100);
                    // Start by initiating the general interrogation request to IED.
                    new PCMToolMessage("Creating request object to initiate General interrogation", Category.Trace);
                    // The general interrogation request carries the single data byte 3 and uses
                    // counter value 7.
                    IIEC103FrameRequest requestFrame = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.VariableLength, RequestTypes.GeneralInterrogation, (byte)address, (byte)3, controlCounter, new byte[] { 3 });
                    byte[] rawRequestObject = requestFrame.ConvertToByteArray();

                    new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                    sp.Write(rawRequestObject, 0, rawRequestObject.Length);

                    byte[] response;
                    GetResponses(out response);
                    if (response == null || response.Length == 0)
                    {
                        new PCMToolMessage("Invalid response from IED for request : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                        return false;
                    }

                    new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                    ResponseParser responseObject = new ResponseParser(response);

                    if (!responseObject.VerifyChecksumValidity(responseObject.InformationField, responseObject.CheckSum))
                    {
                        new PCMToolMessage("Checksum of the response is invalid", Category.Trace);
                        return false;
                    }

                    // Verify if the function code is 00
                    // Otherwise, a negative acknowledgement has come in reply
                    int functionCode = responseObject.GetFunctionCode(responseObject.InformationField[0]);
                    if (functionCode != 0)
                    {
                        new PCMToolMessage("Negative acknowledgement for request in response", Category.Trace);
                        return false;
                    }

                    // Proceed for reading values while the IED has more data to send
                    while (responseObject.VerifyACDBit(responseObject.InformationField[0]))
                    {
                        // Now, iterate through data class 1 requests for updated status of signals
                        new PCMToolMessage("Initiating Data class 1 request", Category.Trace);

                        // While the latest reply has ACD set, data class 1 polls continue, and the
                        // counter flips between 7 and 5 before each one.
                        if (controlCounter == 7) controlCounter = 5;
                        else if (controlCounter == 5) controlCounter = 7;

                        // Clean up the data in the serial port.
                        sp.DiscardOutBuffer();
                        sp.DiscardInBuffer();
                        Thread.Sleep(100);
                        requestFrame = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.FixedLength, RequestTypes.GeneralInterrogation, (byte)address, 10, controlCounter, null);
                        rawRequestObject = requestFrame.ConvertToByteArray();
                        new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                        sp.Write(rawRequestObject, 0, rawRequestObject.Length);
                        GetResponses(out response);

                        new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                        responseObject = new ResponseParser(response);
                        byte interrogateASDU = responseObject.GetFunctionType(responseObject.InformationField);
                        new PCMToolMessage("ASDU type is : " + interrogateASDU.ToString("X2"), Category.Trace);
                        // ASDU type 01 has the actual responses of the general interrogation requested
                        // Parse the response data and set the corresponding signal values
                        // Otherwise, iterate all availaible responses.
                        if (interrogateASDU == 1)
                        {
                            byte objectType = responseObject.GetObjectType(RequestTypes.GeneralInterrogation, responseObject.InformationField);
                            byte informationID = responseObject.GetInformationNumber(RequestTypes.GeneralInterrogation, responseObject.InformationField);

                            // Iterate through the list of signals defined, set the response values
                            foreach (IEC103Signal signal in signals)
                            {
                                // Every signal whose object type and information number match the
                                // reply is updated: data value 1 sets 0.0, 2 sets 1.0, and any
                                // other value leaves the signal unchanged.
                                if (signal.ObjectType == objectType && signal.InformationNumber == informationID)
                                {
                                    byte value = responseObject.GetAcutalResponse(RequestTypes.GeneralInterrogation, responseObject.InformationField)[0];
                                    if (value == 1)
                                    {
                                        signal.Value = 0.0;
                                    }
                                    else if (value == 2)
                                    {
                                        signal.Value = 1.0;
                                    }
                                }
                            }
                        }
                    }
                }

                // Start reading values from data classes 1 and 2
                Thread.Sleep(100);
                // Two rounds, each polling data class 2 once and then data class 1 while ACD is
                // set. With performGI the counter flips before the class 2 request; without it,
                // the first request uses 7 and the flip happens at the end of the round.
                for (int iteration = 1; iteration <= 2; iteration++)
                {
                    // Now first read the data class 2 requests for metering values
                    // Try to read 2 times
                    // Clean up the data in the serial port.
                    sp.DiscardOutBuffer();
                    sp.DiscardInBuffer();
                    new PCMToolMessage("Initiating Data class 2 request to read mesurands", Category.Trace);
                    if (performGI)
                    {
                        if (controlCounter == 7) controlCounter = 5;
                        else if (controlCounter == 5) controlCounter = 7;
                    }

                    IIEC103FrameRequest requestFrame = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.FixedLength, RequestTypes.None, (byte)address, 11, controlCounter, null);
                    byte[] rawRequestObject = requestFrame.ConvertToByteArray();

                    new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                    sp.Write(rawRequestObject, 0, rawRequestObject.Length);

                    byte[] response;
                    GetResponses(out response);

                    new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                    ResponseParser responseObject = new ResponseParser(response);

                    byte interrogateASDU = responseObject.GetFunctionType(responseObject.InformationField);
                    byte objectType = responseObject.GetObjectType(RequestTypes.GeneralInterrogation, responseObject.InformationField);
                    byte informationID = responseObject.GetInformationNumber(RequestTypes.GeneralInterrogation, responseObject.InformationField);

                    // One-value branch, taken for ASDU 3 or when byte 3 of the information field
                    // is 2. Only the first matching signal is set, from payload bytes 0 and 1.
                    // Int32.MaxValue from BuildMeasurementValueField marks error or overflow and
                    // sets Value to null.
                    if (interrogateASDU == 3 || responseObject.InformationField[3] == 2)
                    {
                        // Iterate through the list of signals defined, set the response values
                        foreach (IEC103Signal signal in signals)
                        {
                            if (signal.ObjectType == objectType && signal.InformationNumber == informationID)
                            {
                                byte[] measuredResponse = responseObject.GetAcutalResponse(RequestTypes.GeneralInterrogation, responseObject.InformationField);
                                // Parse the buffer
                                int measuredValue_Io = responseObject.BuildMeasurementValueField(measuredResponse[0], measuredResponse[1]);
                                int result_Io = measuredValue_Io;
                                if (result_Io == Int32.MaxValue) // Error & Overflow happened
                                {
                                    signal.Value = null;
                                    new PCMToolMessage("I0 value is invalid: ", Category.Trace);
                                }
                                else
                                {
                                    signal.Value = result_Io;
                                    new PCMToolMessage("I0 value is : " + result_Io, Category.Trace);
                                }
                                break;
                            }
                        }
                    }
                    else if (interrogateASDU == 9 || responseObject.InformationField[3] == 9)
                    {
                        // Iterate through the list of signals defined, set the response values
                        foreach (IEC103Signal signal in signals)
                        {
                            // Three-value branch, taken for ASDU 9 or when byte 3 is 9. Payload
                            // pairs 0-1, 2-3 and 4-5 are decoded, and each matching signal takes
                            // the value whose text ("30512", "30513" or "30514") appears in its
                            // Name. A signal containing none of these keeps its value, and with no
                            // break every matching signal is visited.
                            if (signal.ObjectType == objectType && signal.InformationNumber == informationID)
                            {
                                byte[] measuredResponse = responseObject.GetAcutalResponse(RequestTypes.GeneralInterrogation, responseObject.InformationField);
                                // Parse the buffer
                                int measuredValue_IL1 = responseObject.BuildMeasurementValueField(measuredResponse[0], measuredResponse[1]);
                                int result_IL1 = measuredValue_IL1;
                                if (signal.Name.Contains("30512"))
                                {
                                    if (result_IL1 == Int32.MaxValue) // Error & Overflow happened
                                    {
                                        signal.Value = null;
                                        new PCMToolMessage("IL1 value is invalid (Error or Overflow bit set): ", Category.Trace);
                                    }
                                    else
                                    {
                                        signal.Value = result_IL1;
                                        new PCMToolMessage("IL1 value is : " + result_IL1, Category.Trace);
                                    }
                                }
                                // All three pairs are decoded for every matching signal, so the
                                // payload needs at least six bytes or the indexing throws into the
                                // catch below.
                                int measuredValue_IL2 = responseObject.BuildMeasurementValueField(measuredResponse[2], measuredResponse[3]);
                                int result_IL2 = measuredValue_IL2;
                                if (signal.Name.Contains("30513"))
                                {
                                    if (result_IL2 == Int32.MaxValue) // Error & Overflow happened
                                    {
                                        signal.Value = null;
                                        new PCMToolMessage("IL2 value is invalid (Error or Overflow bit set): ", Category.Trace);
                                    }
                                    else
                                    {
                                        signal.Value = result_IL2;
                                        new PCMToolMessage("IL2 value is : " + result_IL2, Category.Trace);
                                    }
                                }
                                int measuredValue_IL3 = responseObject.BuildMeasurementValueField(measuredResponse[4], measuredResponse[5]);
                                int result_IL3 = measuredValue_IL3;
                                if (signal.Name.Contains("30514"))
                                {
                                    if (result_IL3 == Int32.MaxValue) // Error & Overflow happened
                                    {
                                        signal.Value = null;
                                        new PCMToolMessage("IL3 value is invalid (Error or Overflow bit set): ", Category.Trace);
                                    }
                                    else
                                    {
                                        signal.Value = result_IL3;
                                        new PCMToolMessage("IL3 value is : " + result_IL3, Category.Trace);
                                    }
                                }
                            }
                        }
                    }

                    // Next read from the data class 1 request table
                    // while there is more data to read.
                    // Some input signals might have generated events in addition to the signal measurements
                    while (responseObject.VerifyACDBit(responseObject.InformationField[0]))
                    {
                        //Initiate a Data class 1 request
                        new PCMToolMessage("Initiating Data class 1 request", Category.Trace);
                        if (controlCounter == 7) controlCounter = 5;
                        else if (controlCounter == 5) controlCounter = 7;

                        // Clean up the data in the serial port.
                        sp.DiscardOutBuffer();
                        sp.DiscardInBuffer();
                        Thread.Sleep(100);
                        requestFrame = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.FixedLength, RequestTypes.GeneralInterrogation, (byte)address, 10, controlCounter, null);
                        rawRequestObject = requestFrame.ConvertToByteArray();
                        new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                        sp.Write(rawRequestObject, 0, rawRequestObject.Length);

                        GetResponses(out response);

                        new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                        responseObject = new ResponseParser(response);

                        interrogateASDU = responseObject.GetFunctionType(responseObject.InformationField);

                        new PCMToolMessage("ASDU type is : " + interrogateASDU.ToString("X2"), Category.Trace);

                        // ASDU type 01 has the actual responses of the general interrogation requested
                        // Parse the response data and set the corresponding signal values
                        // Otherwise, iterate all availaible responses.
                        if (interrogateASDU == 1)
                        {
                            // Same ASDU 1 handling as during general interrogation: matching
                            // signals get 0.0 for value 1 and 1.0 for value 2.
                            objectType = responseObject.GetObjectType(RequestTypes.GeneralInterrogation, responseObject.InformationField);
                            informationID = responseObject.GetInformationNumber(RequestTypes.GeneralInterrogation, responseObject.InformationField);

                            // Iterate through the list of signals defined, set the response values
                            foreach (IEC103Signal signal in signals)
                            {
                                if (signal.ObjectType == objectType && signal.InformationNumber == informationID)
                                {
                                    byte value = responseObject.GetAcutalResponse(RequestTypes.GeneralInterrogation, responseObject.InformationField)[0];
                                    if (value == 1)
                                    {
                                        signal.Value = 0.0;
                                    }
                                    else if (value == 2)
                                    {
                                        signal.Value = 1.0;
                                    }
                                }
                            }
                        }
                    }
                    // Without general interrogation, the counter flips at the end of each round
                    // instead of before the class 2 request.
                    if (!performGI)
                    {
                        if (controlCounter == 7) controlCounter = 5;
                        else if (controlCounter == 5) controlCounter = 7;
                    }
                }
            }
            catch (Exception exception)
            {
                new PCMToolMessage("Failed to read signal values from IED via IEC 103 :" + exception.Message, Category.Trace);
                // Any exception is traced and reported as false, but signals updated before it
                // keep their new values.
                result = false;
            }
            return result;
        }



        /// <summary>
        /// Reads configuration parameters from IED which are 
        /// required for COMTRADE extraction.
        /// </summary>
        /// <param name="stationID">Station ID</param>
        /// <returns>Configurationparams</returns>
        internal uint[] ReadConfigurationParameters(uint stationID)
        {
            // The reset comes first. A failed reset, a closed port, a bad checksum or a function
            // code other than 0 or 8 returns null. Exceptions from GetResponses or the parser are
            // not caught here and reach the caller.
            bool result = ResetCommunicationUnit((byte)stationID);
            byte controlCounter = 7;
            // If Reset is successfull, initial request as
            // 10 7B +IA+ 16) IA- 3) CO-1) FID - ASDU 25 functiona type 163 information number 83
            // The response consists of Configuration params
            if (result)
            {
                // Clean up the data in the serial port.
                Thread.Sleep(100);
                if (sp.IsOpen)
                {
                    sp.DiscardOutBuffer();
                    sp.DiscardInBuffer();
                    // Settings request with the single data byte 83 and counter value 7; these
                    // numbers are passed to the frame helper as given.
                    IIEC103FrameRequest user_SpecificRequest = IEC103FrameHelper.GetIEC103FrameRequestHelper(FrameTypes.VariableLength, RequestTypes.Settings, (byte)stationID, (byte)3, controlCounter, new byte[] { 83 });
                    byte[] rawRequestObject = user_SpecificRequest.ConvertToByteArray();
                    new PCMToolMessage("Request Master ---> Slave : " + BitConverter.ToString(rawRequestObject), Category.Trace);
                    sp.Write(rawRequestObject, 0, rawRequestObject.Length);
                    byte[] response;
                    GetResponses(out response);
                    new PCMToolMessage("Response Slave ---> Master : " + BitConverter.ToString(response), Category.Trace);
                    ResponseParser responseObject = new ResponseParser(response);
                    if (responseObject.VerifyChecksumValidity(responseObject.InformationField, responseObject.CheckSum))
                    {
                        new PCMToolMessage("Checksum is valid and checksum of response is : " + responseObject.CheckSum.ToString("X2"), Category.Trace);
                        int functionCode = responseObject.GetFunctionCode(responseObject.InformationField[0]);
                        new PCMToolMessage("Function code is : " + functionCode.ToString("X2"), Category.Trace);
                        if (functionCode == 0 || 8 == functionCode)
                        {
                            byte[] actualResponse = responseObject.GetAcutalResponse(RequestTypes.Settings, responseObject.InformationField);
                            new PCMToolMessage("Configuration parameters : " + BitConverter.ToString(actualResponse), Category.Trace);
                            // Payload bytes 1 to 8 form four two-byte settings combined by
                            // BuildSettingsValue, and bytes 9, 10 and 11 are used as single
                            // values, so the payload must be at least 12 bytes long.
                            uint phaseSecCTprimary = responseObject.BuildSettingsValue(actualResponse[1], actualResponse[2]);
                            uint phasePriCTprimary = responseObject.BuildSettingsValue(actualResponse[3], actualResponse[4]);
                            uint earthSecCTprimary = responseObject.BuildSettingsValue(actualResponse[5], actualResponse[6]);
                            uint earthPriCTprimary = responseObject.BuildSettingsValue(actualResponse[7], actualResponse[8]);
                            uint frequency = actualResponse[9];
                            uint IR = actualResponse[10];
                            uint scaleFactor = actualResponse[11];
                            new PCMToolMessage("Seconday Phase CT : " + phaseSecCTprimary.ToString("X2"), Category.Trace);
                            new PCMToolMessage("Primary Phase CT is : " + phasePriCTprimary.ToString("X2"), Category.Trace);
                            new PCMToolMessage("Seconday Earth CT is : " + earthSecCTprimary.ToString("X2"), Category.Trace);
                            new PCMToolMessage("Primary Earth CT is : " + earthPriCTprimary.ToString("X2"), Category.Trace);
                            new PCMToolMessage("Frequency is : " + frequency.ToString("X2"), Category.Trace);
                            new PCMToolMessage("Sensor(Ir) is : " + IR.ToString("X2"), Category.Trace);
                            new PCMToolMessage("Scale factor is : " + scaleFactor.ToString("X2"), Category.Trace);

                            // Returned in this fixed order: phaseSecCTprimary, phasePriCTprimary,
                            // earthSecCTprimary, earthPriCTprimary, frequency, IR, scaleFactor.
                            // Callers read the values by position.
                            uint[] settingsParameters = { phaseSecCTprimary, phasePriCTprimary, earthSecCTprimary, earthPriCTprimary, frequency, IR, scaleFactor };
                            return settingsParameters;
                        }
                    }
                }
            }
            return null;
        }
        #endregion
        #endregion


        #region Variables

        
        public void Dispose()
        {
            // Disposes only the port and clears sp; a running job thread and waitStateEvent are
            // not touched here.
            if (sp != null)
            {
                sp.Dispose();
                sp = null;
            }
        }

        /// <summary>
        /// Set to 0 when a job starts; the state machines track progress with
        /// parameterJob.CurrentIndex instead.
        /// </summary>
        protected int parameterIndex;
        /// <summary>
        /// Backing value of the Timeout property, volatile like the other settings read across
        /// threads.
        /// </summary>
        protected volatile int timeout;
        /// <summary>
        /// Invariant-culture number format set in the constructor. It is used to parse written
        /// values and to format read values and multipliers.
        /// </summary>
        NumberFormatInfo formater;
        /// <summary>
        /// The one serial port shared by all Modbus and IEC 103 methods and by the job thread. Open
        /// creates it, and Close and Dispose clear it.
        /// </summary>
        CommSerialPort sp;       
        /// <summary>
        /// Changed only by timer_Tick; the job methods use local variables of the same name.
        /// </summary>
        private int counter;
        /// <summary>
        /// Four-character register address of the parameter being processed. The job thread writes
        /// it and WaitForIEDReboot reads it.
        /// </summary>
        private string parmAddr = string.Empty;
        /// <summary>
        /// Station address as text, set by BeginSession and Open and converted with Convert.ToByte
        /// each time the job methods use it.
        /// </summary>
        private string stationID = string.Empty;
        /// <summary>
        /// Status text set by Open and the Modbus read and write methods, either from
        /// modbusResources strings or from fixed text.
        /// </summary>
        private string modbusStatus = string.Empty;
        /// <summary>
        /// Static resource manager for the same base name as resourceManager, created once for the
        /// type. It supplies the Modbus status texts such as errRead, errCRC, excModbus and
        /// portUnOpen.
        /// </summary>
        private static System.Resources.ResourceManager modbusResources = 
            new System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ModbusUtilities.ModbusUtilities_res", Assembly.GetExecutingAssembly());
        #endregion
    }
}
