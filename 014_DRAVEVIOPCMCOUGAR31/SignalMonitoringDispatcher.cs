/*
 * Builds monitoring pages and keeps their signal values current over a Modbus or IEC 103 session,
 * as commHelper.ModbusSession reports. InitSignalMonitoringHandling must run first, since it
 * stores refNso, XMLPath and the refresh limits. GetPagesAndDefaultConfiguration assembles modules
 * from the CDS function block names and the XML signal file, performs one read and returns one
 * Page per module. Afterwards the timer calls StartReading, which runs ReadSignalValues under
 * readLockObj to refill the static moniteredValues table and decode it into the caller's Signal
 * objects. Status flags such as ReadingOngoing and exceptionCounter are shared between
 * timer-thread reads and caller threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Collections;
using System.Resources;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper;
using System.Net.NetworkInformation;
using System.Reflection;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.COUGAR.SignalMonitoringDispatcher
{
    using ConPackUtilities = DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities;
    using Module = DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module;

     ///  interfaces for signal monitoring

    /// 


    public class SignalMonitoringDispatcher : IPCMSignalMonitoringDispatcher_v15, IDisposable
    {
        public delegate void ReadingDoneHandler(bool newEvents);
        
        #region variables
        /// <summary>
        /// Folder under the device's Location property that holds the signal description files; the
        /// full path adds a "Modbus" or "IEC103" folder and uses the IED type as a prefix of
        /// SIGNAL_FILE_NAME, e.g.
        /// &lt;Location&gt;\Signals\Modbus\&lt;IEDType&gt;SignalMonitoring.xml.
        /// </summary>
        private static string SIGNAL_DESC_PATH = @"Signals";
        /// <summary>
        /// Folder that MakeLanguageMappings places between an application design directory and the
        /// language and standard folders when it looks for RESOURCE_FILE_NAME.
        /// </summary>
        private static string LANGUAGE_FILES_PATH = @"Language Support";
        private static string SIGNAL_FILE_NAME = @"SignalMonitoring.xml";
        private static string RESOURCE_FILE_NAME = @"ad.resources";
        /// <summary>
        /// Static, so every instance shares this one manager for its messages and default labels; a
        /// key with no entry gives null, which shows up as empty text inside the concatenated
        /// messages.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("SignalMonitoringDispatcher.Dyn_SignalMonitoringDispatcher", Assembly.GetExecutingAssembly());
        public const string APPLICATION_DESIGNS_PATH = @"Application Designs";

        //--------------------------------
        //  Read thread data.
        //--------------------------------
        private volatile PCMParameterDescription[] jobDesc;
        /// <summary>
        /// Status of the last parameter job, written by ParameterJobReadyEvent and
        /// ParameterStatusEvent. WriteIEDParameters checks it for JobReady after waiting on mre,
        /// and GetSignalValues reads only while it is JobOk or JobFinished. It is volatile so a
        /// value written by a callback is seen by the thread that waited on mre.
        /// </summary>
        private volatile ParameterJobStatus jobStatus;
        /// <summary>
        /// Online and test-mode jobs keep their own status, description and wait handle (onlineMre,
        /// testmodeMre), so their callbacks never wake a parameter-write wait on mre.
        /// </summary>
        private volatile PCMParameterDescription[] onlineJobDesc;
        private volatile ParameterJobStatus onlineJobStatus;
        private volatile PCMParameterDescription[] testModeJobDesc;
        private volatile ParameterJobStatus testModeJobStatus;
        /// <summary>
        /// Static, so all instances share one table of scaled readings. Each online read clears and
        /// refills it: Modbus keys are config reference strings or the names returned by
        /// XMLHandling.GetSignalsThoseWhereSkipped, IEC 103 keys are IEC103Signal names, and values
        /// are normally double[] with the scaled reading in element 0. The read methods swap it
        /// once for a Hashtable.Synchronized wrapper.
        /// </summary>
        private static Hashtable moniteredValues = new Hashtable();
        private CommunicationHelper commHelper;
        /// <summary>
        /// Created anew by several methods because GetMonitoredModules destroys its handler and
        /// sets this field to null; ReadMonitoredValuesFromIED calls GetSignalsThoseWhereSkipped on
        /// it, so a filtered handler must exist before any Modbus read.
        /// </summary>
        private XMLHandling xHandler;
        private MODBUSSerialCommunicationWrapper communicationWrapper;
        private volatile FileJobStatus fileJobStatus;
        private volatile PCMFileDescription fileJobDesc;
        /// <summary>
        /// Refresh limits in milliseconds, set to 100 and 5000 by InitSignalMonitoringHandling;
        /// both are 0 before that, which makes GetRefreshingRateBoundaries return false.
        /// </summary>
        private double minRate;
        private double maxRate;
        /// <summary>
        /// Signalled by the parameter and file job callbacks; WriteIEDParameters resets it before
        /// starting a job and then waits on it with a timeout.
        /// </summary>
        private ManualResetEvent mre;
        private ManualResetEvent onlineMre;
        private ManualResetEvent testmodeMre;
        /// <summary>
        /// IEC103Signal entries built by GetPagesAndDefaultConfiguration, one for each config
        /// reference that has both an object type and an information number in XMLHandling. IEC 103
        /// reads update these objects, and StopSignalMonitoringHandling clears the list.
        /// </summary>
        private List<IEC103Signal> signals = new List<IEC103Signal>();
        /// <summary>
        /// Polling timer. It starts disabled at a 3500 ms interval, is enabled by
        /// SetValuesToBeMonitored, GetSignalValues and GetPagesAndDefaultConfiguration, and
        /// ReadSignalValues lengthens the interval or disables the timer after repeated failures.
        /// </summary>
        private System.Timers.Timer timerPollInterval;
        private Page[] displayStruct;
        /// <summary>
        /// Modules polled by the timer; while this is null or empty, each Elapsed event returns at
        /// once.
        /// </summary>
        private Module[] configToBeMonitored;
        /// <summary>
        /// Modules that the decode pass in ReadSignalValues walks. It is assigned under readLockObj
        /// just before each read and is handed back to callers and to OnNewValuesAvailable.
        /// </summary>
        private Module[] signalsToBeRead;
        private Channel currentReferenceChannel;
        /// <summary>
        /// 0 means no communication session has been begun. WriteIEDParameters begins one only
        /// while this is below 1 and then sets it to 1, and every offline path resets it to 0 so
        /// the next write begins a new session.
        /// </summary>
        private int iCommStatus;
        /// <summary>
        /// True while a read is in progress; the timer skips a tick while it is set, and
        /// StopSignalMonitoringHandling waits for it to clear.
        /// </summary>
        private bool ReadingOngoing;
        /// <summary>
        /// Last known reachability, set from commHelper.IsDeviceOnline results and cleared by the
        /// read failure paths.
        /// </summary>
        private bool deviceOnline;
        /// <summary>
        /// Failure count. GetMeasurandValuefromIED and the analog branch of
        /// GetPagesAndDefaultConfiguration increment it when no value array is available, and a
        /// good value resets it. Above 4, GetPagesAndDefaultConfiguration treats the device as
        /// offline; above 5, ReadSignalValues lengthens the poll interval, and above 10 it disables
        /// polling.
        /// </summary>
        private int exceptionCounter;
        /// <summary>
        /// Total number of signals in the three module lists built by GetMonitoredModules;
        /// ReadSignalValues multiplies the last read duration by this plus one when it backs off.
        /// </summary>
        private int cntSignals;
        /// <summary>
        /// Milliseconds taken by the last successful per-signal step in ReadSignalValues, including
        /// the 50 ms sleep in GetMeasurandValuefromIED. It starts at 0, so a back-off before any
        /// success uses the 3500 ms floor.
        /// </summary>
        private int parameterReadDuration;
        private Thread thrdReadMonitoredValues;
        private ConPackUtilities connPackUtil;
        private double mFactor;
        /// <summary>
        /// Aborted and cleared by StopSignalMonitoringHandling and Dispose when set.
        /// </summary>
        public Thread ReaderThread;
        /// <summary>
        /// Path from ConPackUtilities.GetADFilePath, stored by InitSignalMonitoringHandling and
        /// passed to every XMLHandling this class creates.
        /// </summary>
        private string XMLPath = "";
        /// <summary>
        /// Resource file chosen by the fallback search in MakeLanguageMappings.
        /// </summary>
        private string ResPath = "";
        /// <summary>
        /// Starts as basic and becomes primary after GetPagesAndDefaultConfiguration;
        /// ChangeValueMode accepts only this current mode.
        /// </summary>
        private ValueMode currentDisplayMode = ValueMode.basic;
        private string strConfigModules = string.Empty;
        private ArrayList childNsos = new ArrayList();
        /// <summary>
        /// Filled by reference by the XMLHandling module builders in GetMonitoredModules.
        /// </summary>
        private Hashtable signalForceHash = new Hashtable();
        private Hashtable forcedSignals = new Hashtable();
        /// <summary>
        /// IED type that ForceMultipleSignalValue tests. Only BeginForcingTransaction sets it to a
        /// value, while GetMonitoredModules resets it to null and reads IEDType into a local of the
        /// same name. A force call therefore needs a BeginForcingTransaction after any module
        /// rebuild.
        /// </summary>
        private string iedType = string.Empty;
        /// <summary>
        /// Maps a CDS internal type name to Input or Output. GetAvailableFBNames adds entries
        /// without ever clearing them and keeps the first direction seen, and the XMLHandling
        /// module builders receive the map to type their channels.
        /// </summary>
        private Dictionary<string, ChannelType> channelTypeMappings = new Dictionary<string, ChannelType>();
        private ManualResetEvent waitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Serialises the Modbus register reads in ReadMonitoredValuesFromIED.
        /// </summary>
        private readonly object readLock = new object();
        /// <summary>
        /// Guards the assignment of signalsToBeRead together with the ReadSignalValues call that
        /// follows it, so a timer read and a GetSignalValues call cannot interleave on the module
        /// set.
        /// </summary>
        private readonly object readLockObj = new object();
        #endregion

        #region other variables for the Reading thread
        /// <summary>
        /// Device object set by InitSignalMonitoringHandling. Most members dereference it without a
        /// null check, so they require Init to have run and Stop or Dispose not to have run yet.
        /// </summary>
        IPCMNavigatorStructureObject refNso = null;
        private string timeOut = "Timeout";
        /// <summary>
        /// Also used as the text of the failure messages in BeginForcingTransaction and
        /// GetPagesAndDefaultConfiguration.
        /// </summary>
        private string communicationFailed = "Communication failed";
        private string GOOSESignalType = "GOOSE";
        #endregion

        /// <summary>
        /// Prepares state without touching the device: the timer is wired to
        /// timerPollInterval_Elapsed but left disabled until a module set is supplied, and
        /// ConPackUtilities starts with IsReadAvailable true, which the read methods turn off only
        /// while a read is running.
        /// </summary>
        public SignalMonitoringDispatcher()
        {
            commHelper = new CommunicationHelper();
            this.mre = new ManualResetEvent(false);
            this.onlineMre = new ManualResetEvent(false);
            this.testmodeMre = new ManualResetEvent(false);
            this.configToBeMonitored = null;
            this.timerPollInterval = new System.Timers.Timer();
            // 3500 ms is also the lower bound that ReadSignalValues keeps when it lengthens the
            // interval.
            this.timerPollInterval.Interval = 3500;

            this.timerPollInterval.Elapsed += new System.Timers.ElapsedEventHandler(timerPollInterval_Elapsed);
            this.timerPollInterval.Enabled = false;
            parameterReadDuration = 0;
            connPackUtil = new ConPackUtilities();
            connPackUtil.IsReadAvailable = true;
        }
        /// <summary>
        /// Runs on each timer tick. No SynchronizingObject is set, so it runs on a thread pool
        /// thread rather than the UI thread. The timer is stopped while the read runs so a slow
        /// read cannot overlap the next tick. OnNewValuesAvailable is raised with signalsToBeRead
        /// even when the device was offline, in which case the previous module set and values are
        /// reported.
        /// </summary>
        void timerPollInterval_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (configToBeMonitored == null || configToBeMonitored.Length == 0)
            {
                return;
            }
            // A read started through GetSignalValues keeps ReadingOngoing set, so this tick is
            // dropped rather than queued.
            if (!ReadingOngoing)
            {
                timerPollInterval.Stop();
                StartReading(configToBeMonitored);
                if (OnNewValuesAvailable != null)
                {
                    OnNewValuesAvailable(new UpdatedValuesEventArgs(signalsToBeRead));
                }
                // Restarted after every read attempt, whatever its outcome; each later tick
                // repeats the online check.
                timerPollInterval.Start();
            }
        }

        /// events for the read thread
       


        public event CriticalErrorReportHandler OnCriticalErrorReport;

        public event DeviceOnlineHandler OnDeviceOnline;

        public event NewValuesAvailableHandler OnNewValuesAvailable;

        public event DeviceOfflineHandler OnDeviceOffline;



        /// <summary>
        /// Reports the stored mode and always succeeds.
        /// </summary>
        public bool GetCurrentValueMode(ref ValueMode valueMode)
        {
            valueMode = currentDisplayMode;
            return true;
        }

        /// <summary>
        /// Looks through every module, channel and signal and returns true. If at least one signal
        /// reports IsForcingPossible, a single deactivatedForce info message is logged against
        /// refNso's caption. refNso must be set, because its Dso is queried before the scan.
        /// </summary>
        public bool UnforceAll(ref DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module[] fullSpectrum)
        {
            bool anyForced = false;
            string value = String.Empty;
            string paramName = String.Empty;
            if (refNso.Dso.HasProperty("Station_Address") == true)
            {
                refNso.Dso.GetPropertyValue("Station_Address").ToString();
            }

            foreach (DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module mod in fullSpectrum)
            {
                foreach (DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Channel c in mod.Channels)
                {
                    foreach (DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Signal signal in c.Signals)
                    {
                        if (signal.IsForcingPossible == true)
                        {
                            try
                            {
                                anyForced = true;
                                continue;
                            }
                            catch (Exception ex)
                            {

                                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolException(ex);
                                return false;
                            }
                        }
                    }
                }
            }
            if (anyForced == true)
            {
                new PCMToolMessage(resourceManager.GetString("deactivatedForce"), Utility.Logging.Category.Info, "", refNso.Caption);
            }
            return true;
        }

        public bool ChangeReferenceChannel(ref DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Channel channel)
        {
            currentReferenceChannel = channel;
            return true;
        }

        /// <summary>
        /// Logs the signal's current Value at debug level and reports success; refNso must be set
        /// for its caption.
        /// </summary>
        public bool UnForceSignalValue(ref DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Signal signal)
        {
            new PCMToolMessage("UnForce called. Signal.Value was: " + signal.Value, Utility.Logging.Category.Debug, "", refNso.Caption);
            return true;
        }

        /// <summary>
        /// Validates the requested rate against minRate and maxRate: with the limits from
        /// InitSignalMonitoringHandling, 50 is rejected with an info message and 2000 returns true.
        /// timerPollInterval.Interval is assigned only in the constructor and in ReadSignalValues.
        /// </summary>
        public bool SetRefreshingRate(ref double milliseconds)
        {
            if (milliseconds < minRate || milliseconds > maxRate)
            {
                new PCMToolMessage(resourceManager.GetString("failedRefreshingRate"), Utility.Logging.Category.Info); return false;
            }
            return true;
        }

        public bool GetRefreshingRateBoundaries(ref double minRateInMillisecond,
            ref double maxRateInMillisecond)
        {
            // Rejects a negative minimum or a range that is empty or inverted, which is the case
            // before InitSignalMonitoringHandling, when both limits are 0.
            if (minRate < 0 || maxRate <= minRate)
            {
                return false;
            }
            else
            {
                try
                {
                    minRateInMillisecond = minRate;
                    maxRateInMillisecond = maxRate;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the requested mode equals currentDisplayMode; any other mode is
        /// logged at debug level and refused, so callers cannot switch modes through this method.
        /// </summary>
        public bool ChangeValueMode(ValueMode valueMode)
        {
            if (valueMode == currentDisplayMode)
            {
                return true;
            }
            else
            {
                new PCMToolMessage(resourceManager.GetString("invalidValueMode") + ":" + valueMode.ToString(),
                    Utility.Logging.Category.Debug, "", refNso.Caption);
                return false;
            }
        }

        /// <summary>
        /// Returns true and leaves the ref argument as it was passed in.
        /// </summary>
        public bool GetCurrentReferenceChannel(ref DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Channel channel)
        {
            return true;
        }

        /// <summary>
        /// Stores the module set for the timer to poll and turns polling on for a non-empty set, or
        /// off for null or an empty array. The array is kept by reference, so the next poll sees
        /// later edits the caller makes to it.
        /// </summary>
        public bool SetValuesToBeMonitored(DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module[] valuesToBeMonitored)
        {
            if (valuesToBeMonitored == null || valuesToBeMonitored.Length < 1)
            {
                timerPollInterval.Enabled = false;
            }
            else
            {
                timerPollInterval.Enabled = true;
            }
            configToBeMonitored = valuesToBeMonitored;
            return true;
        }

        /// <summary>
        /// Performs one synchronous read for the caller. It raises OnDeviceOnline or
        /// OnDeviceOffline from commHelper.IsDeviceOnline and re-enables polling when online. While
        /// the last parameter job status is JobOk or JobFinished, it runs ReadSignalValues under
        /// readLockObj with a general interrogation requested (performGI true). It returns true in
        /// every case, including offline and exceptions, so callers must inspect the events or the
        /// IsValid flags.
        /// </summary>
        public bool GetSignalValues(ref DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module[] allSignalSupervised)
        {
            string SPAValue = string.Empty;
            bool retVal = false;
            try
            {
                // Set before the online check, so a timer tick that arrives during this call skips
                // its own read.
                ReadingOngoing = true;
                signalsToBeRead = allSignalSupervised;

                retVal = (bool)commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConnPackDispatcher.MON);
                if (!retVal)
                {
                    deviceOnline = false;
                    iCommStatus = 0;
                    if (OnDeviceOffline != null)
                    {
                        OnDeviceOffline();

                    }
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("deviceOffline"), Utility.Logging.Category.Info, "", refNso.Caption);
                }
                else
                {
                    deviceOnline = true;
                    if (OnDeviceOnline != null)
                    {
                        OnDeviceOnline();
                    }
                    if (!timerPollInterval.Enabled)
                    {
                        timerPollInterval.Enabled = true;
                    }

                }
                if (deviceOnline)
                {
                    // Without a finished or successful parameter job, the read is skipped and
                    // allSignalSupervised comes back with whatever values its signals already
                    // hold.
                    if (jobStatus == ParameterJobStatus.JobOk || jobStatus == ParameterJobStatus.JobFinished)
                    {
                        lock (readLockObj)
                        {
                            signalsToBeRead = allSignalSupervised;
                            ReadSignalValues(commHelper.ModbusSession, true);
                        }
                    }
                }
                // signalsToBeRead holds the same array that was passed in, and the decode updates
                // its Signal objects in place, so this returns the caller's own array.
                allSignalSupervised = signalsToBeRead;
                return true;
            }

            catch (Exception pcme)
            {
                // Any exception is reported as the device going offline, with iCommStatus reset so
                // the next write begins a new session, yet the method still returns true.
                deviceOnline = false;
                iCommStatus = 0;
                if (OnDeviceOffline != null)
                {
                    OnDeviceOffline();
                }
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(pcme.Message, Utility.Logging.Category.Debug);
                return true;
            }
            finally
            {
                // Cleared here even if ReadSignalValues already cleared it, so a failed read does
                // not leave timer polling blocked.
                ReadingOngoing = false;
            }
        }

        /// <summary>
        /// Builds the page structure and does the first read, in this order: protocol lookup,
        /// online check against refNso, function block names from the CDS (none gives one default
        /// page and false), module lists from the XML file, register counts per config reference,
        /// one Modbus or IEC 103 read, a decode pass per signal, and one Page per module. It
        /// returns whether the device was considered online, sets the default mode to primary, and
        /// leaves polling enabled for configToBeMonitored.
        /// </summary>
        public bool GetPagesAndDefaultConfiguration(IPCMNavigatorStructureObject nso, ref Page[] Pages, ref ValueMode defaultValueMode, ref int monitoringCapability, ref bool isDeviceOnline)
        {
            double[] moniteredValue = null;
            ushort numOfRegistersToRead;
            string fsPV = string.Empty;
            string portValue = string.Empty;

            bool connectionStatus = false;
            bool modbusSession = true;
            List<string> validModuleNames = new List<string>();
            validModuleNames.Add("0512");
            validModuleNames.Add("0513");
            validModuleNames.Add("0514");
            validModuleNames.Add("0515");
            Hashtable regHashTable = new Hashtable();
            Module[] lmodule = null;
            // A fresh NumberFormatInfo with "." as the decimal separator replaces the culture's
            // format, so the Convert calls below behave the same under any thread culture.
            NumberFormatInfo numberFormatInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;
            numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";
            numberFormatInfo.NumberGroupSeparator = ",";
            Module module;

            module = new Module(resourceManager.GetString("module1"));
            string protocol = GetProtocol(nso);
            // A missing ProtocolName is only reported; the method goes on with whatever session
            // commHelper reports.
            if (protocol == "")
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("configFirst"), Utility.Logging.Category.Info, "", nso.Caption);
            }
            //Check the for device online, before getting the page and default configuration.
            connectionStatus = (bool)commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConnPackDispatcher.MON);
            modbusSession = commHelper.ModbusSession; //assign  modbusSession return (true for modbus, false for IEC103)
            // The online flag chosen here can still be turned off later by the decode loop or by
            // an exception, and its final value is what the method returns.
            if (!connectionStatus)
            {
                isDeviceOnline = false;
                deviceOnline = false;
                iCommStatus = 0;
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("deviceOffline"), Utility.Logging.Category.Info, "", nso.Caption);
            }
            else
            {
                isDeviceOnline = true;
                deviceOnline = true;
            }

            // GetAvailableFBNames also fills channelTypeMappings, which GetMonitoredModules passes
            // to the XML module builders, so it has to run first.
            List<string> availableModuleNames = GetAvailableFBNames();
            if (availableModuleNames == null || availableModuleNames.Count == 0)
            {
                defaultValueMode = ValueMode.basic;
                Pages = new Page[] { CreateDefaultPage() };
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("configFirst"), Utility.Logging.Category.Info, "", nso.Caption);
                return false;
            }
            // On failure, Pages, defaultValueMode and the timer are left as they were.
            if (!GetMonitoredModules(out lmodule, availableModuleNames,modbusSession))
            {
                return false;
            }
            int i = 0;

            bool statusValue = false;


            // Both arrays get one slot per module and are filled in the same order by the decode
            // loop, so page i shows configToBeMonitored[i].
            displayStruct = new Page[lmodule.Length];
            configToBeMonitored = new Module[lmodule.Length];

            Dictionary<string, ushort> paramAddrs = new Dictionary<string, ushort>();

            try
            {
                numOfRegistersToRead =Convert.ToUInt16(1);
               numOfRegistersToRead = (ushort)Convert.ToInt32(numOfRegistersToRead);
                moniteredValue = new double[Convert.ToInt32(numOfRegistersToRead)];

                string tmpAddress = string.Empty;
                int tmpAddrFuncCode = 0;
                string valueHex = "";
                string text = "";
                regHashTable.Add("0", "40");
                regHashTable.Add("1", "80");
                regHashTable.Add("2", "250");
                regHashTable.Add("3", "1250");
                if (nso.Dso.HasProperty("Station_Address") == true)
                {
                    nso.Dso.GetPropertyValue("Station_Address").ToString();
                }
                // GetMonitoredModules destroyed its XMLHandling and set the field to null, so a
                // new handler is created and filtered with the same protocol-specific file before
                // the register counts and the Modbus read use it.
                xHandler = new XMLHandling(XMLPath);
                string iedType = string.Empty;
                if (nso.Dso.HasProperty("IEDType"))
                {
                    iedType = nso.Dso.GetPropertyValue("IEDType").ToString();
                }
                if (modbusSession)
                {
                    // Example: with Location "X:\Dev" and IEDType "T1", the Modbus file is
                    // X:\Dev\Signals\Modbus\T1SignalMonitoring.xml.
                    xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "Modbus"), iedType + SIGNAL_FILE_NAME));
                }
                else
                {
                    xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "IEC103"), iedType + SIGNAL_FILE_NAME));
                }
                IEC103Signal iec103Signal = null;
                int type = 0,infNumber=0;

                // Collects each distinct config reference once; for Modbus, references listed in
                // XMLHandling.forBinaryChannels are left out. Each key starts with a register
                // count of 0 for GetNumberOfRegsToRead to fill.
                foreach (Module mod in lmodule)
                {
                    foreach (Channel c in mod.Channels)
                    {
                        foreach (Signal s in c.Signals)
                        {
                            if (modbusSession)
                            {
                                if (!XMLHandling.forBinaryChannels.Contains(s.ConfigReference.ToString()))
                                {
                                    if (!paramAddrs.ContainsKey(Convert.ToString(s.ConfigReference)))
                                    {
                                        paramAddrs.Add(Convert.ToString(s.ConfigReference), 0);
                                    }
                                }
                            }
                            else
                            {
                                if (!paramAddrs.ContainsKey(Convert.ToString(s.ConfigReference)))
                                {
                                    paramAddrs.Add(Convert.ToString(s.ConfigReference),0);
                                }
                            }
                        }
                    }
                }
                xHandler.GetNumberOfRegsToRead(nso, paramAddrs);
                // Polling is paused during this first read so the timer cannot start a parallel
                // read of the same device; it is enabled again near the end of the method.
                timerPollInterval.Enabled = false;
                foreach (KeyValuePair<string, ushort> keyValue in paramAddrs)
                {
                    iec103Signal = null;
                    // An IEC103Signal is created only when XMLHandling knows both the object type
                    // and the information number for the reference, so references missing either
                    // are not requested over IEC 103. The list is appended to on each call, not
                    // rebuilt.
                    if (XMLHandling.signalsWithObjectType.TryGetValue(keyValue.Key, out type) && XMLHandling.signalsWithInformationNumber.TryGetValue(keyValue.Key, out infNumber))
                    {
                        iec103Signal = new IEC103Signal(keyValue.Key, type, infNumber);

                    }
                    if (iec103Signal != null)
                    {
                        signals.Add(iec103Signal);
                    }
                }

                // Either read replaces the contents of the static moniteredValues table; the
                // decode loop below only looks values up there.
                if (modbusSession)
                {
                    ReadMonitoredValuesFromIED(nso, paramAddrs);
                }
                else
                {
                    ReadMonitoredValuesFromIEDViaIEC103(nso, ref signals,true);
                }

                i = 0;
                foreach (Module mod in lmodule)
                {
                    foreach (Channel c in mod.Channels)
                    {

                        foreach (Signal signal in c.Signals)
                        {
                            statusValue = false;
                            // Characters 4 to 8 of the config reference carry a one-digit code
                            // followed by a four-digit address; e.g. if those characters are
                            // "10512", tmpAddrFuncCode becomes 1 and tmpAddress becomes "0512". A
                            // reference shorter than nine characters throws and ends the whole
                            // pass in the catch below.
                            tmpAddress = signal.ConfigReference.ToString();
                            if (!string.IsNullOrEmpty(tmpAddress))
                            {
                                tmpAddress = tmpAddress.Substring(4, 5);
                                tmpAddrFuncCode = Convert.ToInt16(tmpAddress.Substring(0, 1));
                                tmpAddress = tmpAddress.Substring(1, 4);
                            }
                            // A reference with no entry gets a fresh one-element array holding 0.
                            if (moniteredValues.ContainsKey(Convert.ToString(signal.ConfigReference)))
                            {
                                moniteredValue = (double[])moniteredValues[signal.ConfigReference];
                            }
                            else
                            {
                                moniteredValue = new double[Convert.ToInt32(Convert.ToUInt16(1))];
                            }
                            // More than four failures counted so far mark the device offline for
                            // this signal and for every remaining signal of this pass.
                            if (exceptionCounter > 4)
                            {
                                iCommStatus = 0;
                                isDeviceOnline = false;
                            }
                            // Offline signals are marked invalid. For signals with a unit
                            // conversion, ConvertLocalSignal is applied to their current Value and
                            // the signal takes its unit label.
                            if (isDeviceOnline == false)
                            {
                                signal.IsValid = false;
                                // The cast requires every signal produced by the XML module
                                // builders to be a LocalSignal; any other Signal type throws here
                                // and ends the pass in the catch.
                                if (((LocalSignal)signal).UnitConversion != null)
                                {
                                    signal.Unit = ConvertLocalSignal((LocalSignal)signal).Unit;
                                }
                            }
                            else if (c.Type == ChannelType.Input || c.Type == ChannelType.Output)
                            {

                                // Binary channels: the raw reading is turned into true or false
                                // according to the protocol and the code digit from the config
                                // reference.
                                signal.IsValid = true;
                                if (moniteredValue == null)
                                {
                                    signal.IsValid = false;
                                    signal.Value = false;
                                }
                                else
                                {
                                    double valueDouble = moniteredValue[0];
                                    if (!modbusSession)
                                    {
                                        // IEC 103 binary readings are 0 or 1; any other number
                                        // leaves Value unchanged.
                                        if (moniteredValue[0] == 0)
                                        {
                                            signal.Value = false;
                                        }
                                        else if (moniteredValue[0] == 1)
                                        {
                                            signal.Value = true;
                                        }
                                    }
                                    else if (tmpAddrFuncCode == 1)
                                    {
                                        // Code 1 readings are written as an eight-digit binary
                                        // string and consumed one bit per signal through
                                        // BOChannelValueSet with the shared fsPV buffer. E.g. a
                                        // raw 5 becomes "00000101": the first code-1 signal gets
                                        // "1" and leaves "0000010" in fsPV, the next gets "0", and
                                        // after eight signals the buffer is empty, so the next
                                        // signal starts again from its own reading.
                                        int val = Convert.ToInt32(moniteredValue[0].ToString());
                                        valueHex = Convert.ToString(val, 2);
                                        while (valueHex.Length < 8)
                                        {
                                            valueHex = "0" + valueHex;
                                        }
                                        text = this.BOChannelValueSet(valueHex, ref fsPV);
                                        if (text == "0")
                                        {
                                            signal.Value = false;
                                        }
                                        else if (text == "1")
                                        {
                                            signal.Value = true;
                                        }
                                    }
                                    else if (tmpAddrFuncCode == 2)
                                    {
                                        // Code 2 works the same way but consumes bits from its own
                                        // buffer, portValue, so code-1 and code-2 signals do not
                                        // take bits from each other's readings.
                                        int val = Convert.ToInt32(moniteredValue[0].ToString());
                                        valueHex = Convert.ToString(val, 2);
                                        while (valueHex.Length < 8)
                                        {
                                            valueHex = "0" + valueHex;
                                        }
                                        text = this.BOChannelValueSet(valueHex, ref portValue);
                                        if (text == "0")
                                        {
                                            signal.Value = false;
                                        }
                                        else if (text == "1")
                                        {
                                            signal.Value = true;
                                        }
                                    }
                                    else if (signal.SignalPredefinedStates != null)
                                    {
                                        // For other binary codes, the match is made against the
                                        // signal's current Value, not the new reading. "False" and
                                        // "True" map to 0 and 1, and the first state whose ID
                                        // equals that number becomes CurrentSignalState and
                                        // supplies the displayed Description.
                                        foreach (SignalState state in signal.SignalPredefinedStates)
                                        {
                                            object value = signal.Value;

                                            //If the value is in string format i.e boolean, then convert to corresponding numeric value.
                                            if (String.Compare(Convert.ToString(signal.Value), "False", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                value = 0;
                                            }
                                            else if(String.Compare(Convert.ToString(signal.Value), "True", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                value = 1;
                                            }

                                            //LED State of the checkbox control is modified according to the bit condition
                                            if ((state.ID).ToString() == Convert.ToString(value))
                                            {
                                                signal.CurrentSignalState = state;
                                                signal.Value = state.Description;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No decoding rule applies, so the signal is marked
                                        // invalid and an invalidIOValue debug message is logged.
                                        signal.IsValid = false;
                                        if (isDeviceOnline)
                                        {
                                            if (statusValue)
                                            {
                                                new PCMToolException(resourceManager.GetString("gooseSignalReadFailed") + ": " + signal.Name, Utility.Logging.Category.Exception);
                                            }
                                            new PCMToolException(resourceManager.GetString("invalidIOValue") + " " + signal.Name, Utility.Logging.Category.Debug);

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Analog channels: a null array is logged and counted toward
                                // exceptionCounter, which feeds the offline test at the top of the
                                // loop.
                                if (moniteredValue != null)
                                {
                                    double valueDouble = moniteredValue[0];

                                }
                                else
                                {
                                    if (statusValue)
                                    {
                                        new PCMToolException(resourceManager.GetString("gooseSignalReadFailed") + ": " + signal.Name, Utility.Logging.Category.Exception);
                                    }
                                    new PCMToolException(resourceManager.GetString("invalidIOValue") + " " + signal.Name, Utility.Logging.Category.Debug);
                                    exceptionCounter++;
                                }
                                if (moniteredValue != null)
                                {
                                    double valueDouble = moniteredValue[0];
                                    // Without a unit conversion, signals with no digits after the
                                    // comma get Convert.ToInt32, which rounds half to even (12.5
                                    // gives 12, 13.5 gives 14); the others keep the double. With a
                                    // conversion, ConvertLocalSignal is applied to the signal's
                                    // current Value and supplies the converted unit.
                                    if (((LocalSignal)signal).UnitConversion == null)
                                    {
                                        if (signal.NumberOfDigitsAfterComma < 1)
                                        {
                                            signal.Value = Convert.ToInt32(moniteredValue[0], numberFormatInfo);
                                        }
                                        else
                                        {
                                            signal.Value = Convert.ToDouble(moniteredValue[0], numberFormatInfo);
                                        }
                                    }
                                    else
                                    {
                                        signal.Value = ((DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Signal)this.ConvertLocalSignal((LocalSignal)signal)).Value;
                                        signal.Unit = ((LocalSignal)signal).Unit;
                                    }
                                }
                            }
                            // Signals still without a value get a placeholder and are marked
                            // invalid: false for binary channels and zero for analog ones. The
                            // analog text is built as "0." plus the digits after the comma, e.g.
                            // "0.00" for two, but it is parsed back to a double and printed again,
                            // so the result is "0" in every case.
                            if (signal.Value == null)
                            {
                                if (c.Type == ChannelType.Input || c.Type == ChannelType.Output)
                                {
                                    signal.Value = false;

                                }
                                else
                                {
                                    string value = String.Empty;

                                    if (signal.NumberOfDigitsAfterComma > 0)
                                    {
                                        value = "0.";
                                    }
                                    else
                                    {
                                        value = "0";
                                    }
                                    value = Convert.ToDouble(value.PadRight(value.Length + signal.NumberOfDigitsAfterComma, '0'), numberFormatInfo).ToString();
                                    signal.Value = value;
                                }
                                signal.IsValid = false;
                            }
                        }

                    }

                    // Each module becomes its own page, numbered from 0 in this method, while
                    // CreateDefaultPage numbers its page 1.
                    displayStruct[i] = new Page();
                    displayStruct[i].Name = mod.Name;
                    displayStruct[i].Number = i;
                    displayStruct[i].Modules = new Module[] { mod };

                    configToBeMonitored[i] = mod;
                    i++;
                }
                


            }
            #region  other exceptions handling
            catch (Exception ex)
            {
                // Any exception ends the pass and the device is reported offline. Pages still
                // receives displayStruct, whose slots after the failing module remain null.
                exceptionCounter = 0;
                isDeviceOnline = false;
                iCommStatus = 0;
                new PCMToolMessage(ex.Message, Utility.Logging.Category.Debug);
            }
            #endregion 
            // An exception-level message tells the user that default values are shown.
            if (isDeviceOnline == false)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolException(communicationFailed + ". " + resourceManager.GetString("returnDefaults"), Utility.Logging.Category.Exception);
            }
            // These outputs are set on every path that reaches this point, including the offline
            // and exception cases.
            currentDisplayMode = ValueMode.primary;
            defaultValueMode = currentDisplayMode;
            Pages = displayStruct;
            monitoringCapability = 1;
            // Polling resumes after the first read whatever its outcome, and the failure count
            // starts again from zero.
            if (!timerPollInterval.Enabled)
            {
                timerPollInterval.Enabled = true;
            }
            exceptionCounter = 0;

            return isDeviceOnline;

        }

        /// <summary>
        /// Reads all IEC 103 signal values in one call and stores scaled results in moniteredValues
        /// under each IEC103Signal name. It first reads at least seven setting values through
        /// commHelper.ReadSettings, which select the scaling. It then clears the table and calls
        /// MonitorSignalValuesFromIEDVia103 with the caller's performGI flag. An exception is
        /// logged and leaves the table filled only as far as it got; IsReadAvailable is false while
        /// this runs.
        /// </summary>
        private void ReadMonitoredValuesFromIEDViaIEC103(IPCMNavigatorStructureObject nso, ref List<IEC103Signal> signals,bool performGI)
        {
            string stationId = string.Empty;
            double voltInputMultiplierForEF = 0;
            double ctRatio = 0;
            double vtPrimaryRating = 0;
            double ctPrimaryRating = 0;
            bool is_100V_UNV_EF = false;
            double voltInputMultiplier = 0;
            int unvEFConf = 0;
            double is_200V_UNV_EF = 0;
            
                
            try
            {
                try
                {
                    if (nso.Dso.HasProperty("Station_Address") == true)
                    {
                        stationId = nso.Dso.GetPropertyValue("Station_Address").ToString();
                    }

                    // With fewer than seven setting values, every factor stays 0, so the scaled
                    // values of names containing 0512 to 0515 become 0, and is_100V_UNV_EF stays
                    // false.
                    uint[] commSettingValues = commHelper.ReadSettings(nso, stationId);
                    if (commSettingValues != null && commSettingValues.Length >=7)
                    {

                        voltInputMultiplierForEF = commSettingValues[0];
                        // A zero in the first setting selects the table-based multiplier path
                        // below instead of the setting-based product.
                        if (voltInputMultiplierForEF == 0)
                        {
                            is_100V_UNV_EF = true;
                        }
                        ctRatio = commSettingValues[1];
                        vtPrimaryRating = commSettingValues[2];
                        ctPrimaryRating = commSettingValues[3];
                        unvEFConf = (int)commSettingValues[5];

                        // The seventh setting selects the factor 1.2 when it is 0, and 2.4 for any
                        // other value.
                        if (commSettingValues[6] == 0)
                        {
                            is_200V_UNV_EF = 1.2;
                        }
                        else
                        {
                            is_200V_UNV_EF = 2.4;
                        }

                        // The multiplier depends on ctRatio and unvEFConf together, e.g. ctRatio
                        // 80 with unvEFConf 1 gives 25.6. Any ctRatio other than 250 or 80, or a
                        // configuration outside 0 to 3, leaves it 0, and the scaled values then
                        // become 0.
                        if (is_100V_UNV_EF)
                        {
                            if (ctRatio.Equals(250))
                            {
                                switch (unvEFConf)
                                {
                                    case 0:
                                        voltInputMultiplier = 40;
                                        break;
                                    case 1:
                                        voltInputMultiplier = 80;
                                        break;
                                    case 2:
                                        voltInputMultiplier = 250;
                                        break;
                                    case 3:
                                        voltInputMultiplier = 1250;
                                        break;
                                }
                            }
                            else if (ctRatio.Equals(80))
                            {
                                switch (unvEFConf)
                                {
                                    case 0:
                                        voltInputMultiplier = 12.8; ;
                                        break;
                                    case 1:
                                        voltInputMultiplier = 25.6;
                                        break;
                                    case 2:
                                        voltInputMultiplier = 80;
                                        break;
                                    case 3:
                                        voltInputMultiplier = 400;                                        
                                        break;
                                }
                            }
                        }
                    }
                    connPackUtil.IsReadAvailable = false;
                    // Because the table is static, the synchronized wrapper installed here is kept
                    // for all later reads and instances; IsSynchronized is true afterwards, so the
                    // swap happens only once.
                    if (!moniteredValues.IsSynchronized)
                    {
                        moniteredValues = Hashtable.Synchronized(moniteredValues);
                    }
                    // Clearing first means a signal absent from this read has no entry, and the
                    // decode passes then fall back to a zero array.
                    moniteredValues.Clear();
                    bool value = commHelper.MonitorSignalValuesFromIEDVia103(nso, stationId, ref signals, performGI);
                    if (value == true)
                    {
                        foreach (IEC103Signal signal in signals)
                        {
                            // For names containing 0512, 0513 or 0514, the value is raw × factor ×
                            // first setting × ctRatio / 4096; e.g. raw 2048, factor 1.2, first
                            // setting 1 and ctRatio 250 give 150. Names containing 0515 use
                            // vtPrimaryRating × ctPrimaryRating instead of the last two factors.
                            // The (int) unboxing requires Value to be a boxed int; anything else
                            // throws and ends the loop.
                            if (!is_100V_UNV_EF)
                            {
                                if (signal.Name.Contains("0512") || signal.Name.Contains("0513") || signal.Name.Contains("0514"))
                                {
                                    if (signal.Value != null)
                                    {
                                        signal.Value = new double[] { (((int)signal.Value) * is_200V_UNV_EF * voltInputMultiplierForEF * ctRatio) / 4096 };
                                    }
                                }
                                else if (signal.Name.Contains("0515"))
                                {
                                    if (signal.Value != null)
                                    {
                                        signal.Value = new double[] { (((int)signal.Value) * is_200V_UNV_EF * vtPrimaryRating * ctPrimaryRating) / 4096 };

                                    }
                                }
                                else if (signal.Value != null)
                                {
                                    // Other values that arrive as a double are wrapped in a
                                    // one-element array so the decode passes can cast them to
                                    // double[]; values of any other type are stored as they are.
                                    if (signal.Value is double)
                                    {
                                        signal.Value = new double[] { (double)signal.Value };
                                    }
                                }
                            }
                            else
                            {
                                // In the table path, all four names use raw × factor × multiplier
                                // / 4096; e.g. raw 4096, factor 1.2 and multiplier 25.6 give
                                // 30.72.
                                if (signal.Name.Contains("0512") || signal.Name.Contains("0513") || signal.Name.Contains("0514") || signal.Name.Contains("0515"))
                                {
                                    if (signal.Value != null)
                                    {
                                        signal.Value = new double[] { (((int)signal.Value) * is_200V_UNV_EF * voltInputMultiplier) / 4096 };

                                    }
                                }
                                else if (signal.Value != null)
                                {
                                    if (signal.Value is double)
                                    {
                                        signal.Value = new double[] { (double)signal.Value };
                                    }
                                }

                            }
                            // Hashtable.Add throws on a repeated key, so a duplicate IEC103Signal
                            // name ends the loop and the remaining signals are not stored.
                            moniteredValues.Add(signal.Name, signal.Value);
                        }
                    }
                    else
                    {
                        new PCMToolMessage("Failed to read signal values from IED Via IEC 103", Utility.Logging.Category.Debug, "", refNso.Caption);
                    }

                }
                catch (Exception ex)
                {
                    new PCMToolException("Error reading monitored values from IED. " + ex.Message, Utility.Logging.Category.Exception);
                }
            }
            finally
            {
                // Restored even after an exception, so the flag does not stay false.
                connPackUtil.IsReadAvailable = true;
            }
        }
        /// <summary>
        /// Reads every requested Modbus address under readLock and stores scaled values in
        /// moniteredValues. While the device is online, it reads scaling settings with code 4 at
        /// 52, 53 and 55, plus 33 when is_100V_UNV_EF is set and 4907 for one IED type, each with
        /// up to three attempts 20 ms apart. It then clears the table and reads each address with
        /// its count from paramAddrs. Failed addresses get no entry, and exceptions are logged.
        /// </summary>
        private void ReadMonitoredValuesFromIED(IPCMNavigatorStructureObject nso, Dictionary<string, ushort> paramAddrs)
        {
            string stationId = String.Empty;
            int moduleNumber = 0;
            ushort numOfRegistersToRead;
            int[] commSettingValues;
            string paramAddr = string.Empty;
            string decodedValue = string.Empty;
            double[] moniteredValue;
            int ctRatio = 0;
            int vtRatio = 0;
            bool is_100V_UNV_EF = false;
            double voltInputMultiplier = 0;
            int unvEFConf = 0;
            int is_200V_UNV_EF = 0;
            try
            {
                try
                {
                    if (nso.Dso.HasProperty("Station_Address") == true)
                    {
                        stationId = nso.Dso.GetPropertyValue("Station_Address").ToString();
                    }
                    numOfRegistersToRead = Convert.ToUInt16(1);
                    // One-element buffer for the setting reads. ReadParameter receives it by
                    // reference, so the array it leaves there decides how many values are copied
                    // for each address later.
                    commSettingValues = new int[Convert.ToInt32(numOfRegistersToRead)];
                    moniteredValue = new double[Convert.ToInt32(numOfRegistersToRead)];
                    
                    bool status=false;
                    lock (readLock)
                    {
                    // The online check runs inside the lock, so a device that went offline between
                    // polls is detected before any register traffic.
                    bool isDeviceOnline = (bool)commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConnPackDispatcher.MON);
                        if (isDeviceOnline)
                        {
                            //---read grid voltage
                            for (int count = 0; count < 3; count++)
                            {
                                status = false;
                                Thread.Sleep(20);
                                status = commHelper.ReadParameter(Convert.ToByte(stationId), 4, 52, numOfRegistersToRead, ref commSettingValues, true);
                                if (status)
                                {
                                    // A non-zero first value ends the retries, while a zero sets
                                    // is_100V_UNV_EF. If all three attempts fail, the flag stays
                                    // false and the setting-based path is used.
                                    if (!commSettingValues[0].Equals(0))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        is_100V_UNV_EF = true;
                                        break;
                                    }
                                }
                            }
                            //---read CT ratio
                            for (int count = 0; count < 3; count++)
                            {
                                status = false;
                                Thread.Sleep(20);
                                // If all three attempts fail, ctRatio stays 0 and the 0512 to 0514
                                // values scale to 0; the same holds for vtRatio and 0515 below.
                                status = commHelper.ReadParameter(Convert.ToByte(stationId), 4, 53, numOfRegistersToRead, ref commSettingValues, true);
                                if (status)
                                {
                                    ctRatio = commSettingValues[0];
                                    break;
                                }
                            }
                            //---read VT ratio
                            for (int count = 0; count < 3; count++)
                            {
                                status = false;
                                Thread.Sleep(20);
                                status = commHelper.ReadParameter(Convert.ToByte(stationId), 4, 55, numOfRegistersToRead, ref commSettingValues, true);
                                if (status)
                                {
                                    vtRatio = commSettingValues[0];
                                    break;
                                }
                            }
                            if (is_100V_UNV_EF == true)
                            {
                                status = false;

                                for (int count = 0; count < 3; count++)
                                {
                                    Thread.Sleep(20);
                                    status = commHelper.ReadParameter(Convert.ToByte(stationId), 4, 33, numOfRegistersToRead, ref commSettingValues, true);
                                    if (status)
                                    {
                                        unvEFConf = commSettingValues[0];

                                        break;
                                    }
                                }
                                // The multiplier comes from ctRatio and unvEFConf as in the IEC
                                // 103 read; combinations outside the table leave it 0.
                                if (status)
                                {
                                    if (ctRatio.Equals(250))
                                    {
                                        switch (unvEFConf)
                                        {
                                            case 0:
                                                voltInputMultiplier = 40;
                                                break;
                                            case 1:
                                                voltInputMultiplier = 80;
                                                break;
                                            case 2:
                                                voltInputMultiplier = 250;
                                                break;
                                            case 3:
                                                voltInputMultiplier = 1250;
                                                break;
                                        }
                                    }
                                    else if (ctRatio.Equals(80))
                                    {
                                        switch (unvEFConf)
                                        {
                                            case 0:
                                                voltInputMultiplier = 12.8; ;
                                                break;
                                            case 1:
                                                voltInputMultiplier = 25.6;
                                                break;
                                            case 2:
                                                voltInputMultiplier = 80;
                                                break;
                                            case 3:
                                                voltInputMultiplier = 400;
                                                break;
                                        }
                                    }
                                }
                            }
                           // Only this IED type reads is_200V_UNV_EF from the device; for every
                           // other type it stays 0, and values at address 0521 scale to 0. IEDType
                           // is read here without a HasProperty check, so a missing property
                           // throws and is logged by the catch below.
                           if (nso.Dso.GetPropertyValue("IEDType").ToString().Equals("REM601"))
                           {
                               for (int count = 0; count < 3; count++)
                               {
                                   status = false;
                                   Thread.Sleep(20);
                                   status = commHelper.ReadParameter(Convert.ToByte(stationId), 4, 4907, numOfRegistersToRead, ref commSettingValues, true);
                                   if (status)
                                   {
                                       is_200V_UNV_EF = commSettingValues[0];
                                       break;
                                   }
                               }
                           }

                           connPackUtil.IsReadAvailable = false;
                           if (!moniteredValues.IsSynchronized)
                           {
                               moniteredValues = Hashtable.Synchronized(moniteredValues);
                           }
                            moniteredValues.Clear();
                            foreach (string signalAddr in paramAddrs.Keys)
                            {
                                if (!string.IsNullOrEmpty(signalAddr))
                                {
                                    // Characters 4 to 8 of each key split into a one-digit module
                                    // number and a four-digit address, e.g. "30512" gives module 3
                                    // and address "0512"; the module number is passed to
                                    // ReadParameter as its code argument.
                                    paramAddr = signalAddr.Substring(4, 5);
                                    moduleNumber = Convert.ToInt16(paramAddr.Substring(0, 1));
                                    paramAddr = paramAddr.Substring(1, 4);
                                }
                                // Count filled in by XMLHandling.GetNumberOfRegsToRead; a key it
                                // left at 0 is requested with a count of 0.
                                numOfRegistersToRead = paramAddrs[signalAddr];
                                new PCMToolMessage("Parameter address:" + Convert.ToString(signalAddr) + " No of parameters:" + Convert.ToString(numOfRegistersToRead), Utility.Logging.Category.Debug);
                                for (int count = 0; count < 3; count++)
                                {
                                    Thread.Sleep(20);
                                    status = commHelper.ReadParameter(Convert.ToByte(stationId), moduleNumber, Convert.ToUInt16(paramAddr), numOfRegistersToRead, ref commSettingValues, true);

                                    if (status)
                                    {
                                        break;
                                    }
                                }
                                // status holds the outcome of the last attempt, so a failed
                                // address is skipped and gets no table entry.
                                if (status)
                                {
                                    decodedValue = string.Empty;
                                    foreach (int para in commSettingValues)
                                    {
                                        if (!string.IsNullOrEmpty(decodedValue))
                                        {
                                            decodedValue = decodedValue + "," + para;
                                        }
                                        else
                                        {
                                            decodedValue = Convert.ToString(para);
                                        }
                                    }
                                    new PCMToolMessage("Read response: " + decodedValue, Utility.Logging.Category.Debug);
                                    // The first stored entry for a key wins; a later read whose
                                    // results land on the same key is dropped.
                                    if (!moniteredValues.ContainsKey(signalAddr))
                                    {
                                        moniteredValue = new double[Convert.ToInt32(commSettingValues.Length)];
                                        for (int index = 0; index < commSettingValues.Length; index++)
                                        {
                                            moniteredValue[index] = commSettingValues[index];
                                        }
                                        List<string> list = new List<string>();
                                        // Setting-based scaling: e.g. address 0512 with raw 400
                                        // and ctRatio 250 gives 400 × 250 / 1000 = 100. Addresses
                                        // 0517 and 0520 multiply by 0.1 (505 gives 50.5), 0521
                                        // multiplies by is_200V_UNV_EF and divides by 1000, and
                                        // 0522 multiplies by 0.0167 (600 gives 10.02). Only
                                        // element 0 is scaled.
                                        if (!is_100V_UNV_EF)
                                        {
                                            if (paramAddr.Equals("0512") || paramAddr.Equals("0513") || paramAddr.Equals("0514"))
                                            {
                                                moniteredValue[0] = (moniteredValue[0] * ctRatio) / 1000;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else if (paramAddr.Equals("0515"))
                                            {
                                                moniteredValue[0] = (moniteredValue[0] * vtRatio) / 1000;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else if (paramAddr.Equals("0517") || paramAddr.Equals("0520"))
                                            {
                                                moniteredValue[0] = moniteredValue[0] * 0.1;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else if (paramAddr.Equals("0521"))
                                            {
                                                moniteredValue[0] = (moniteredValue[0] * is_200V_UNV_EF) / 1000;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else if (paramAddr.Equals("0522"))
                                            {
                                                moniteredValue[0] = moniteredValue[0] * 0.0167;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else
                                            {
                                                // Addresses without a scaling rule store the whole
                                                // array under every name that
                                                // XMLHandling.GetSignalsThoseWhereSkipped returns
                                                // for this key, skipping names already present; the
                                                // key itself is stored only if it is among those
                                                // names.
                                                xHandler.GetSignalsThoseWhereSkipped(nso,signalAddr, out list);
                                                foreach (string appendSignal in list)
                                                {
                                                    if (!moniteredValues.ContainsKey(appendSignal))
                                                    {
                                                        moniteredValues.Add(appendSignal, moniteredValue);
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // The table multiplier is first rounded to an integer
                                            // by Convert.ToInt32, e.g. 12.8 becomes 13, so raw
                                            // 1000 gives 13 × 1000 / 1000 = 13.
                                            if (paramAddr.Equals("0512") || paramAddr.Equals("0513") || paramAddr.Equals("0514") || paramAddr.Equals("0515"))
                                            {
                                                moniteredValue[0] = (Convert.ToInt32(voltInputMultiplier) * moniteredValue[0]) / 1000;
                                                moniteredValues.Add(signalAddr, moniteredValue);

                                            }
                                            else if (paramAddr.Equals("0517") || paramAddr.Equals("0520"))
                                            {
                                                moniteredValue[0] = moniteredValue[0] * 0.1;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else if (paramAddr.Equals("0521"))
                                            {
                                                moniteredValue[0] = (moniteredValue[0] * is_200V_UNV_EF) / 1000;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else if (paramAddr.Equals("0522"))
                                            {
                                                moniteredValue[0] = moniteredValue[0] * 0.0167;
                                                moniteredValues.Add(signalAddr, moniteredValue);
                                            }
                                            else
                                            {
                                                xHandler.GetSignalsThoseWhereSkipped(nso, signalAddr, out list);
                                                foreach (string appendSignal in list)
                                                {
                                                    if (!moniteredValues.ContainsKey(appendSignal))
                                                    {
                                                        moniteredValues.Add(appendSignal, moniteredValue);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // The table is not cleared on this path, so the decode pass sees the
                            // values of the previous online read.
                            new PCMToolMessage("Device Offline. Hence aborting Read thread.", Utility.Logging.Category.Debug, "", refNso.Caption);
                        }
                    }
                }
                catch (Exception ex)
                {
                    new PCMToolException("Error reading monitored values from IED. " + ex.Message, Utility.Logging.Category.Exception);
                }
            }
            finally
            {
                // Restored even when the read threw.
                connPackUtil.IsReadAvailable = true;
            }
        }
        /// <summary>
        /// Takes one bit at a time from the end of a binary string. A non-empty tempValue takes
        /// precedence over binaryValue, so successive calls walk the buffer from the last character
        /// towards the first, shortening tempValue by one each time. Once tempValue is empty, the
        /// next call starts from its own binaryValue. A null binaryValue returns "0" and leaves
        /// tempValue unchanged, and an empty binaryValue makes the Substring calls throw.
        /// </summary>
        private string BOChannelValueSet(string binaryValue, ref string tempValue)
        {
            if (binaryValue != null)
            {
                if (tempValue != "")
                {
                    binaryValue = tempValue;
                }
                tempValue = binaryValue.Substring(0, binaryValue.Length - 1);
                return binaryValue.Substring(binaryValue.Length - 1, 1);
            }
            return "0";
        }
        /// <summary>
        /// Writes the signal's current Value to its config reference through the IEC 61850
        /// parameter write, after turning a "stVal" reference into the matching "Oper.ctlVal" one,
        /// e.g. "X.stVal" becomes "X.Oper.ctlVal". Only signals with IsForcingPossible are written.
        /// IsForced is set whenever WriteIEDParameters returns without throwing, since that method
        /// only reports failed jobs through messages. A null Value throws at ToString, and the
        /// method returns false.
        /// </summary>
        public bool ForceSignalValue(ref Signal signal)
        {
            if (signal.IsForcingPossible == true)
            {
                string SPAAddress = signal.ConfigReference.ToString();
                if (SPAAddress.Contains("stVal"))
                {
                    SPAAddress = SPAAddress.Replace("stVal", "Oper.ctlVal");
                }

                try
                {                
                    WriteIEDParameters(refNso, new string[] { SPAAddress }, new string[] { signal.Value.ToString() }, 3, false);
                    signal.IsForced = true;
                }
                catch (Exception ex)
                {

                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolException(ex);
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the device object first, so it stays set even when a later step fails. It then
        /// resolves XMLPath from the application design file and sets the refresh limits to 100 and
        /// 5000 ms. If resolving the path fails, it raises OnCriticalErrorReport with the exception
        /// message and returns false.
        /// </summary>
        public bool InitSignalMonitoringHandling(IPCMNavigatorStructureObject nso)
        {
            refNso = nso;
            string IEDType = String.Empty;
            try
            {
                if (nso.Dso.HasProperty("IEDType"))
                {
                    IEDType = nso.Dso.GetPropertyValue("IEDType").ToString();
                }
            }
            catch
            {
            }
            
            //Read configuration from data base nso
            try
            {
                if (nso != null)
                {
                    XMLPath = DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                }
            }
            catch (Exception ex)
            {
                if (OnCriticalErrorReport != null)
                {
                    OnCriticalErrorReport(new CriticalErrorReportEventArgs(ex.Message));
                }
                return false;
            }
            try
            {
                minRate = 100;
                maxRate = 5000;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Aborts ReaderThread, waits in one-second steps while a read is still flagged as ongoing,
        /// and drops the configuration, paths and force tables. It also clears the IEC 103 signal
        /// list and stops and disposes the timer. Afterwards refNso is null, so
        /// InitSignalMonitoringHandling has to run again before the other members are used.
        /// Exceptions are logged and return false.
        /// </summary>
        public bool StopSignalMonitoringHandling(IPCMNavigatorStructureObject nso)
        {
            try
            {
                if (ReaderThread != null)
                {
                    ReaderThread.Abort();
                    ReaderThread = null;
                }
                for (int i = 0; ReadingOngoing && i <= 20; i++) //On Exit, wait for 20 secs.
                {
                    System.Threading.Thread.Sleep(1000);
                }
                
                configToBeMonitored = null;
                childNsos = null;
                displayStruct = null;
                forcedSignals = null;
                iedType = null;
                if(signals!=null)
                {
                    signals.Clear();
                }
                refNso = null;
                ResPath = null;
                signalForceHash = null;
                XMLPath = null;


                
                try
                {
                    // Any exception from the timer calls is swallowed, so the rest of the shutdown
                    // still runs.
                    timerPollInterval.Enabled = false;
                    timerPollInterval.Stop();
                    timerPollInterval.Dispose();
                }
                catch
                {

                }

                iCommStatus = 0;
            }
            catch (Exception ex)
            {
                new PCMToolException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the placeholder shown when the device has no function block names: one page
        /// numbered 1, holding one module, one Default channel and one invalid signal, all labelled
        /// with the default resource text.
        /// </summary>
        private Page CreateDefaultPage()
        {
            Page page = new Page();
            Module[] modules = new Module[1];
            Channel[] channels = new Channel[1];
            Signal[] signals = new Signal[1];
            modules[0] = new Module(resourceManager.GetString("default"));
            modules[0].Slot = "Default";
            modules[0].Type = "Default";
            channels[0] = new Channel(modules[0], 1, ChannelType.Default, false, resourceManager.GetString("default"));
            signals[0] = new Signal("Default", channels[0], resourceManager.GetString("default"));
            signals[0].IsValid = false;
            signals[0].NumberOfDigits = 1;
            signals[0].NumberOfDigitsAfterComma = 0;
            signals[0].ConfigReference = resourceManager.GetString("default");
            signals[0].Unit = "-";
            channels[0].Signals = signals;
            modules[0].Channels = channels;
            page.Name = resourceManager.GetString("default");
            page.Number = 1;
            page.Modules = modules;
            return page;
        }

        /// <summary>
        /// Reads the signal list for the iedType field from the XML file with a short-lived handler
        /// that is destroyed before returning; it always returns true.
        /// </summary>
        private bool GetMonitoredSignals(out Signal[] Signals)
        {

            XMLHandling xHandler = new XMLHandling(XMLPath);
            Signals = xHandler.GetSignals(iedType);
            xHandler.DestroyHandler();
            xHandler = null;
            return true;
        }

        /// <summary>
        /// Builds the module tree from the protocol-specific XML file as three lists (modules with
        /// cases, regular modules and GOOSE modules), each filtered by validModuleNames and each
        /// adding its signal count to cntSignals. Regular and case modules are merged by name,
        /// GOOSE modules are appended after them, and MakeLanguageMappings then translates names in
        /// place. The handler is destroyed on both success and exception, and an exception is
        /// rethrown to the caller.
        /// </summary>
        private bool GetMonitoredModules(out Module[] Modules, List<string> validModuleNames, bool modbusSession)
        {
            
            xHandler = new XMLHandling(XMLPath);
            Module[] modulesList1 = null;
            Module[] modulesList2 = null;
            Module[] modulesList3 = null;
            Module[] modulesList4 = null;

            Modules = null;
            // The field is reset before the test below, so the first branch runs and reads IEDType
            // into a local of the same name.
            iedType = null;
            try
            {

                if (iedType == null)
                {
                    // An IEDType property is required: without it, the lists stay null and the
                    // merge after the try throws to the caller.
                    if (refNso.Dso.HasProperty("IEDType"))
                    {
                        int cntSignals;
                        string iedType = "";
                        iedType = refNso.Dso.GetPropertyValue("IEDType").ToString();
                        if (modbusSession)
                        {
                            xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "Modbus"), iedType + SIGNAL_FILE_NAME));
                        }
                        else
                        {
                            xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "IEC103"), iedType + SIGNAL_FILE_NAME));
                        }
                        // The case list sets cntSignals and the other two add to it, so the total
                        // covers all three lists.
                        modulesList3 = xHandler.GetModulesWithCases(iedType, validModuleNames, ref signalForceHash, out cntSignals, this.channelTypeMappings, refNso);
                        this.cntSignals = cntSignals;
                        modulesList1 = xHandler.GetModules(iedType, validModuleNames, ref signalForceHash, out cntSignals, this.channelTypeMappings, refNso);
                        this.cntSignals += cntSignals;
                        modulesList2 = xHandler.GetGOOSEModules(iedType, validModuleNames, ref signalForceHash, out cntSignals, this.channelTypeMappings, refNso);
                        this.cntSignals += cntSignals;
                    }
                }
                else
                {
                    int cntSignals;
                    if (modbusSession)
                    {
                        xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "Modbus"), iedType + SIGNAL_FILE_NAME));
                    }
                    else
                    {
                        xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "IEC103"), iedType + SIGNAL_FILE_NAME));
                    }
                    modulesList3 = xHandler.GetModulesWithCases(iedType, validModuleNames, ref signalForceHash, out cntSignals, this.channelTypeMappings, refNso);
                    this.cntSignals = cntSignals;
                    modulesList1 = xHandler.GetModules(iedType, validModuleNames, ref signalForceHash, out cntSignals, this.channelTypeMappings, refNso);
                    this.cntSignals += cntSignals;
                    modulesList2 = xHandler.GetGOOSEModules(iedType, validModuleNames, ref signalForceHash, out cntSignals, this.channelTypeMappings, refNso);
                    this.cntSignals += cntSignals;


                }
            }
            catch (Exception ex)
            {
                xHandler.DestroyHandler();
                xHandler = null;
                throw ex;
            }
            xHandler.DestroyHandler();
            xHandler = null;
            // Regular modules go first, so when a case module has the same name, its channels are
            // appended to the regular module and reparented to it.
            modulesList4 = CombineIEDHWModules(modulesList1, modulesList3);

            // GOOSE modules are not merged by name; one that shares a name with a hardware module
            // appears as a separate entry.
            Modules = new Module[modulesList4.Length + modulesList2.Length];

            for (int i = 0; i < modulesList4.Length; i++)
            {
                Modules[i] = modulesList4[i];
            }

            for (int i = modulesList4.Length; i < Modules.Length; i++)
            {
                Modules[i] = modulesList2[i - modulesList4.Length];
            }

            if (Modules == null)
            {
                Modules = CreateDefaultPage().Modules;
            }
            if (validModuleNames == null)
            {
                return false;
            }
            // The translation result is ignored: if it fails, the modules are returned with their
            // names from the XML file, or only partly translated.
            MakeLanguageMappings(ref Modules);
            return true;
        }

        /// <summary>
        /// Merges two module lists by Name. The first module seen for a name is kept, and the
        /// channels of every later module with that name, from either list, are appended to it with
        /// their Parent reset. E.g. [A(c1)] and [A(c2), B(c3)] give A(c1, c2) and B(c3). The result
        /// holds one module per distinct name, taken from the dictionary's value collection.
        /// </summary>
        private Module[] CombineIEDHWModules(Module[] modulesList1, Module[] modulesList2)
        {
            Dictionary<string, Module> dictModule = new Dictionary<string, Module>();
            Module[] combinedModules = null;
            List<Channel> channelCollection = new List<Channel>();
            Module existingModule = null;
            foreach (Module module in modulesList1)
            {
                if (dictModule.ContainsKey(module.Name))
                {
                    channelCollection = new List<Channel>();
                    existingModule = dictModule[module.Name];
                    channelCollection.AddRange(existingModule.Channels);
                    foreach (Channel channel in module.Channels)
                    {
                        channel.Parent = existingModule;
                        channelCollection.Add(channel);
                    }
                    existingModule.Channels = channelCollection.ToArray();
                }
                else
                {
                    dictModule.Add(module.Name, module);
                }
            }
            foreach (Module module in modulesList2)
            {
                if (dictModule.ContainsKey(module.Name))
                {
                    channelCollection = new List<Channel>();
                    existingModule = dictModule[module.Name];
                    channelCollection.AddRange(existingModule.Channels);
                    foreach (Channel channel in module.Channels)
                    {
                        channel.Parent = existingModule;
                        channelCollection.Add(channel);
                    }
                    existingModule.Channels = channelCollection.ToArray();
                }
                else
                {
                    dictModule.Add(module.Name, module);
                }
            }
            combinedModules = new Module[dictModule.Count];
            dictModule.Values.CopyTo(combinedModules, 0);
            return combinedModules;
        }

        /// <summary>
        /// Translates module, channel and signal names, state descriptions and units in place,
        /// using a file-based resource set for the project's language and standard. Each item's
        /// current text is its resource key, and items with no entry keep their text. It returns
        /// false when the path lookup, the resource manager or the translation throws; items
        /// translated before the failure stay translated.
        /// </summary>
        private bool MakeLanguageMappings(ref Module[] modules)
        {

            string IEDType = String.Empty;

            try
            {
                if (refNso.Dso.HasProperty("IEDType") == true)
                {
                    IEDType = refNso.Dso.GetPropertyValue("IEDType").ToString();
                   
                }
              
            }
            catch
            {
            }

            
            try
            {
                // Candidates are tried in order: the AD modules directory with the project
                // language and standard, then with EN and IEC; next the AD file directory with
                // language and standard, with language and IEC, with EN and standard, and with EN
                // and IEC. The last candidate tried is kept even if it does not exist.
                ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(ConPackUtilities.GetADModulesFilePath(refNso)), LANGUAGE_FILES_PATH), ConPackUtilities.GetLanguage(refNso)),
              ConPackUtilities.GetStandard(refNso)), RESOURCE_FILE_NAME);
                if (!File.Exists(ResPath))
                {
                      ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(ConPackUtilities.GetADModulesFilePath(refNso)), LANGUAGE_FILES_PATH), "EN"), "IEC"), RESOURCE_FILE_NAME);
                    if (!File.Exists(ResPath))
                    {
                        ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(ConPackUtilities.GetADFilePath(refNso)), LANGUAGE_FILES_PATH), ConPackUtilities.GetLanguage(refNso)),
                        ConPackUtilities.GetStandard(refNso)), RESOURCE_FILE_NAME);
                        if (!File.Exists(ResPath))
                        {
                            ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(ConPackUtilities.GetADFilePath(refNso)), LANGUAGE_FILES_PATH), ConPackUtilities.GetLanguage(refNso)), "IEC"), RESOURCE_FILE_NAME);
                            if (!File.Exists(ResPath))
                            {
                                ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(ConPackUtilities.GetADFilePath(refNso)), LANGUAGE_FILES_PATH), "EN"), ConPackUtilities.GetStandard(refNso)), RESOURCE_FILE_NAME);
                            }
                            if (!File.Exists(ResPath))
                            {
                                ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(ConPackUtilities.GetADFilePath(refNso)), LANGUAGE_FILES_PATH), "EN"), "IEC"), RESOURCE_FILE_NAME);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                new PCMToolException(ex);
                return false;
            }
            ResourceManager res_man;
            try
            {
                // The base name is the chosen file's name without its extension, followed by
                // "1.0", and is looked up in that file's directory with the default ResourceSet
                // type.
                res_man = ResourceManager.CreateFileBasedResourceManager(Path.GetFileNameWithoutExtension(ResPath)+"1.0", Path.GetDirectoryName(ResPath), null);
            }
            catch (Exception ex)
            {
                new PCMToolException(ex);
                return false;
            }
            string fullLanguageConversion;
            try
            {
                fullLanguageConversion = null;
                foreach (Module module in modules)
                {
                    foreach (Channel pcmChannel in module.Channels)
                    {
                        foreach (Signal pcmSignal in pcmChannel.Signals)
                        {
                            // ResourceManager.GetString returns null for a missing key, so
                            // untranslated items keep their current text.
                            fullLanguageConversion = res_man.GetString(pcmSignal.Name);
                            if (fullLanguageConversion != null)
                            {
                                pcmSignal.Name = fullLanguageConversion;
                            }
                            if (pcmSignal.SignalPredefinedStates != null)
                            {
                                foreach (SignalState state in pcmSignal.SignalPredefinedStates)
                                {
                                    fullLanguageConversion = res_man.GetString(state.Description);
                                    if (fullLanguageConversion != null)
                                    {
                                        // These checks read the untranslated description before it
                                        // is replaced a few lines below. In a two-state set whose
                                        // description contains "BOOL", ID 0 turns ActivateLED off
                                        // and ID 1 turns it on, but only when a translation
                                        // exists.
                                        if ((((pcmSignal.SignalPredefinedStates.Length == 2) && state.Description.Contains("BOOL")) && (String.Compare(Convert.ToString(state.ID), "0", StringComparison.InvariantCultureIgnoreCase) == 0)))
                                        {
                                            state.ActivateLED = false;
                                        }
                                        else if (((pcmSignal.SignalPredefinedStates.Length == 2) && state.Description.Contains("BOOL")) && (String.Compare(Convert.ToString(state.ID), "1", StringComparison.InvariantCultureIgnoreCase) == 0))
                                        {
                                            state.ActivateLED = true;
                                        }
                                        state.Description = fullLanguageConversion;
                                    }
                                }
                            }
                            fullLanguageConversion = res_man.GetString(pcmSignal.Unit);
                            if (fullLanguageConversion != null)
                            {
                                pcmSignal.Unit = fullLanguageConversion;
                            }
                        }
                        // Channel and module names are translated after their signals, each looked
                        // up by its own untranslated name.
                        fullLanguageConversion = res_man.GetString(pcmChannel.Name);
                        if (fullLanguageConversion != null)
                        {
                            pcmChannel.Name = fullLanguageConversion;
                        }
                    }
                    fullLanguageConversion = res_man.GetString(module.Name);
                    if (fullLanguageConversion != null)
                    {
                        module.Name = fullLanguageConversion;
                    }
                }
            }
            catch (Exception ex)
            {
                res_man = null;
                new PCMToolException(ex);
                return false;
            }
            res_man = null;
            return true;
        }

        /// <summary>
        /// Applies an already read value array to one signal and performs no device communication;
        /// it only logs the address and count after a 50 ms pause, so each signal of a poll costs
        /// at least 50 ms. A non-null array resets exceptionCounter, marks the signal valid, and
        /// stores values[0] as a double for channels other than Input and Output. A null array
        /// marks the signal invalid, logs invalidIOValue, increments exceptionCounter and returns
        /// false.
        /// </summary>
        private bool GetMeasurandValuefromIED(
            ref Signal measurand, byte stationId, int funcCode, ushort parmAddr
            , ushort noOfRegs, ref double[] values)
        {

            NumberFormatInfo numberFormatInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;
            numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";
            numberFormatInfo.NumberGroupSeparator = ",";
            bool status = true;
            bool isGuid = false;
            try
            {
                Channel chan = measurand.Parent;
                try
                {
                    Thread.Sleep(50);
                    new PCMToolMessage("Parameter address:" + Convert.ToString(parmAddr) + " No of parameters:" + Convert.ToString(noOfRegs), Utility.Logging.Category.Debug);
                }
                catch
                {
                    status = false;
                }
                if (values != null)
                {
                    double valueDouble = values[0];
                    exceptionCounter = 0;
                    measurand.IsValid = true;
                    if ((chan.Type != ChannelType.Input) && (chan.Type != ChannelType.Output))
                    {
                        measurand.Value = Convert.ToDouble(values[0], numberFormatInfo);
                    }
                }
                else
                {
                    measurand.IsValid = false;
                    status = false;
                    if (isGuid)
                    {
                        new PCMToolException(resourceManager.GetString("gooseSignalReadFailed") + ": " + measurand.Name, Utility.Logging.Category.Exception);
                    }
                    new PCMToolException(resourceManager.GetString("invalidIOValue") + " " + measurand.Name, Utility.Logging.Category.Exception);
                    exceptionCounter++;
                }
            }
            catch (Exception pcme)
            {
                status = false;
                throw pcme;
            }
            return status;
        }
        /// <summary>
        /// Finds the ProtocolName property by walking up from the device's node in the composite
        /// structure; when another structure is active, the node is first looked up in the
        /// composite one through its Dso. The first node that has the property, the start node
        /// included, wins, and the walk stops before the Project node. An empty string comes back
        /// when the Dso is not in the composite structure, when the lookup throws, or when no such
        /// node exists.
        /// </summary>
        private string GetProtocol(IPCMNavigatorStructureObject nso)
        {
            bool found = false;
            IPCMNavigatorStructureObject tempNso = null;
            string protocol = "";
            if (!nso.Kernel.Navigator.ActiveStructure.Equals(DataStructureType.CompositeStructure))
            {

                IPCMNavigatorStructure[] structs = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure compStructure = null;
                foreach (IPCMNavigatorStructure s in structs)
                {
                    if (s.StructureType.Equals(DataStructureType.CompositeStructure))
                    {
                        compStructure = s;
                        break;
                    }
                }
                try
                {
                    if (((System.Collections.ArrayList)((DataStructureObject)nso.Dso).DataStructureTypeCollection).Contains(DataStructureType.CompositeStructure))
                    {
                        tempNso = compStructure.GetObject(nso.Dso);
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
            else
            {
                tempNso = nso;
            }
            while (tempNso != null && !tempNso.Dso.DataStructureObjectType.Equals(DataStructureObjectType.Project))
            {
                if (tempNso.Dso.HasProperty("ProtocolName"))
                {
                    protocol = (string)tempNso.Dso.GetPropertyValue("ProtocolName");
                    found = true;
                }
                tempNso = tempNso.GetParent();
                if (found)
                    break;
            }
            return protocol;
            
        }
        /// <summary>
        /// Checks reachability by ping. The IP comes from the communication wrapper's selected
        /// address, or else from the device's IP property, and a modal message box appears when
        /// neither is available. Three pings of a fixed ASCII payload with a 1500 ms timeout are
        /// sent, and one success is enough; if none succeeds, OnDeviceOffline is raised and the
        /// method returns false.
        /// </summary>
        private bool IsDeviceOline(IPCMNavigatorStructureObject nso, out string type)
        {
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();
            string ip = "";
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes("xthisispingdatafromfiiedconpackx");
            int timeout = 1500;
            PingReply reply = null;
            bool exception = false;
            type = null;

            PCMCommunicationWrapper comWrapper;
            try
            {
                comWrapper = null;
                try
                {
                    if (comWrapper == null)
                    {
                        comWrapper = new DRAVEVIO.PCM.Communication.PCMCommunicationWrapper();
                    }
                }
                catch
                {
                }
                //Get the selected IP address
                try
                {
                    ip = comWrapper.GetSelectedIPAddress((IPCMNavigatorStructureObject)nso);
                }
                catch
                {
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Getting active IP address from communication wrapper failed.", Utility.Logging.Category.Debug);
                }

                if (string.IsNullOrEmpty(ip))
                {
                    if (nso.Dso.HasProperty("IP"))
                    {
                        ip = (string)nso.Dso.GetPropertyValue("IP");
                    }
                    else
                    {
                        //This condition should never be true.
                        MessageBox.Show(resourceManager.GetString("unknownIP"),
                                            resourceManager.GetString("onlineCheck"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                        return false;
                    }
                }


            }
            // No ip address defined in the dataBase(or) no selected IP address in communication ports
            catch
            {
                MessageBox.Show(resourceManager.GetString("unknownIP"),
                                resourceManager.GetString("onlineCheck"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return false;
            }
            if (!string.IsNullOrEmpty(ip))
            {
                try
                {
                    for (int i = 0; i < 3; i++)
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Now pinging the IED in address:" + ip, Utility.Logging.Category.Debug);
                        reply = pingSender.Send(ip, timeout, buffer, options);
                        if (reply != null)
                        {
                            if (reply.Status == IPStatus.Success)
                            {
                                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(ip + " replied", Utility.Logging.Category.Debug);
                                exception = true;
                            }
                        }
                    }
                }
                catch (Exception pcme)
                {
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Pinging the IED in address:" + ip + " failed. " + pcme.Message, Utility.Logging.Category.Debug);
                    return false;
                }
            }
            if (reply != null)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Ping status code was: " + reply.Status.ToString(), Utility.Logging.Category.Debug);
            }
            if (!exception)
            {
                if (OnDeviceOffline != null)
                {
                    OnDeviceOffline();
                }
                return false;
            }
            string[] SPAAddress = new string[1];
            string[] paraValues = null;
            type = null;
            SPAAddress[0] = "LD0.LPHD1.PhyNam.model";
            try
            {
                if (paraValues[0] != null && paraValues[0].Length > 0)
                {
                    type = paraValues[0];
                    if (!deviceOnline)
                    {
                        exceptionCounter = 0;
                        if (OnDeviceOnline != null)
                        {
                            OnDeviceOnline();
                        }
                    }
                    return true;
                }
            }
            catch
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Could not verify the type of IED. --> Device is offline.", Utility.Logging.Category.Debug);
                iCommStatus = 0;
                if (OnDeviceOffline != null)
                {
                    OnDeviceOffline();
                }
                return false;
            }
            new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Could not verify the type of IED.", Utility.Logging.Category.Debug);
            if (!deviceOnline)
            {
                exceptionCounter = 0;
                if (OnDeviceOnline != null)
                {
                    OnDeviceOnline();
                }
                type = nso.PCMObjectType.Name;
            }
            return true;
        }


        private bool IsDeviceInTestMode(IPCMNavigatorStructureObject nso)
        {
            string[] SPAAddress = new string[1];
            string[] paraValues = null;
            SPAAddress[0] = "LD0.LLN0.Mod.Oper.ctlVal";
            try
            {
                if (paraValues[0] != null && paraValues[0].Length > 0)
                {
                    if (paraValues[0] == "3")
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fetches available function block names in the selected IED.
        /// </summary>
        /// <returns></returns>
        private List<string> GetAvailableFBNames()
        {
            // Collects the internal type names of the IED's hardware modules, then those of every
            // function block in its applications, with dots replaced by underscores (e.g. "A.B"
            // becomes "A_B"). Along the way it records output and input channel and signal type
            // names in channelTypeMappings, output first, so a name found in both directions maps
            // to Output. A failure in either half is logged and the names gathered so far are
            // returned; the list can be empty but is never null.
            IIED iEDObject = null;
            List<string> fbNames = new List<string>();
            string channelName = string.Empty;
            //Challenges in getting the name from hardware modules. It matches with more number of modules to be addressed. 
            //As present module naming is null in conpack side table (we cannot infer well names)
            try
            {
                IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)refNso.Kernel.GetServiceTool("ConfigurationDataServer");
                iEDObject = cds.GetRootIEDObject(refNso);
                // A missing housing skips all hardware modules, but function blocks are still
                // collected below.
                if (iEDObject.Housing == null)
                    throw new Exception("Could not find the wanted housing for selected IEDs typedata.");
                foreach (IHardwareModule hardwareModule in iEDObject.Housing.HardwareModules)
                {
                    channelName = hardwareModule.GetTypeDescriptor().InternalTypeName;
                    if (channelName.Contains("."))
                    {
                        channelName = channelName.Replace(".", "_");
                    }
                    fbNames.Add(channelName);

                    #region get typeDescription of  input channels and output channels ,add into hastable, use <channelName, channelType> as key/value pair in channelTypeMapping
                    #region get output channels
                    IChannel[] outputChannels = hardwareModule.GetChannels(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output);
                    foreach (IChannel outChannel in outputChannels)
                    {
                        if (!this.channelTypeMappings.ContainsKey(outChannel.GetTypeDescriptor().InternalTypeName))
                            this.channelTypeMappings.Add(outChannel.GetTypeDescriptor().InternalTypeName, ChannelType.Output);
                    }
                    #endregion

                    #region get input channels
                    IChannel[] inputChannels = hardwareModule.GetChannels(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input);
                    foreach (IChannel inChannel in inputChannels)
                    {
                        if (!this.channelTypeMappings.ContainsKey(inChannel.GetTypeDescriptor().InternalTypeName))
                            this.channelTypeMappings.Add(inChannel.GetTypeDescriptor().InternalTypeName, ChannelType.Input);
                    }
                    #endregion

                    #endregion
                }
            }
            catch (Exception pcme)
            {
                new PCMToolMessage("Could not get HW modules from CDS. " + pcme.Message, Utility.Logging.Category.Debug);
            }

            try
            {
                if (iEDObject == null || iEDObject.Applications == null || iEDObject.Applications.Length < 1)
                {
                    new PCMToolMessage("No application in IED.", Utility.Logging.Category.Debug);
                }
                else
                {
                    foreach (IApplication app in iEDObject.Applications)
                    {

                        foreach (ITask task in app.Tasks)
                        {
                            foreach (IProgramOrganizationalUnit pou in task.POUs)
                            {

                                foreach (IFunctionBlock fb in pou.FunctionBlocks)
                                {
                                    channelName = fb.GetTypeDescriptor().InternalTypeName;
                                    if (channelName.Contains("."))
                                    {
                                        channelName = channelName.Replace(".", "_");
                                    }
                                    fbNames.Add(channelName);

                                    #region get typeDescription of input signal channels and output signal channels ,add into hastable, use <signalChannelName, signalChannelType> as key/value pair in channelTypeMapping
                                    #region get output signal channels
                                    ISignal[] outputSignalChannels = fb.GetSignals(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output);
                                    foreach (ISignal outSignalChannel in outputSignalChannels)
                                    {
                                        if (!this.channelTypeMappings.ContainsKey(outSignalChannel.GetTypeDescriptor().InternalTypeName))
                                            this.channelTypeMappings.Add(outSignalChannel.GetTypeDescriptor().InternalTypeName, ChannelType.Output);
                                    }
                                    #endregion

                                    #region get input chanels
                                    ISignal[] inputSignalChannels = fb.GetSignals(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input);
                                    foreach (ISignal inSignalChannel in inputSignalChannels)
                                    {
                                        if (!this.channelTypeMappings.ContainsKey(inSignalChannel.GetTypeDescriptor().InternalTypeName))
                                            this.channelTypeMappings.Add(inSignalChannel.GetTypeDescriptor().InternalTypeName, ChannelType.Input);
                                    }
                                    #endregion

                                    #endregion
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception pcme)
            {
                new PCMToolMessage("Could not get functions from CDS. " + pcme.Message, Utility.Logging.Category.Debug);
            }
            return fbNames;
        }
        /// <summary>
        /// Adds IED nodes found below nso to childNsos and recurses into other nodes. A non-IED
        /// node without children ends the loop, so siblings after it at that level are not visited.
        /// </summary>
        private void GetAllChildren(IPCMNavigatorStructureObject nso)
        {
            foreach (IPCMNavigatorStructureObject tmpNso in nso.GetAllNodesOnObject())
            {
                if ((int)tmpNso.Dso.DataStructureObjectType == (int)DataStructureObjectType.IED)
                {
                    childNsos.Add(tmpNso);
                }
                else
                {
                    if (tmpNso.GetAllNodesOnObject().Length < 1)
                    {
                        break;
                    }
                    GetAllChildren(tmpNso);
                }
            }
        }
        /// <summary>
        /// Asks the user management tool through reflection whether metric units are in use and
        /// returns "Metric" or "Imperial". A missing UseMetric method, which is only reported in
        /// debug mode, or any exception keeps the default Metric.
        /// </summary>
        private string GetLengthUnit()
        {

            bool isMetric = true;
            try
            {
                IPCMUserManagement ums = (IPCMUserManagement)refNso.Kernel.GetToolDescriptorInstance("UMS");
                Type UMtype = ums.GetType();
                if (null != UMtype.GetMethod("UseMetric"))
                {
                    BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic
                                | BindingFlags.Instance | BindingFlags.InvokeMethod;
                    isMetric = (bool)UMtype.InvokeMember("UseMetric", flags, null, ums, null);
                }
                else
                {
                    if (refNso.Kernel.DebugModeEnabled)
                        new PCMToolException("UseMetric() missing in DRAVEVIO.PCM.PCMInterfaces\n", Utility.Logging.Category.Config);
                }

            }
            catch
            {

            }
            if (!isMetric)
            {
                return "Imperial";
            }
            return "Metric";
        }

        /// <summary>
        /// Same reflection lookup for UseCelsius; any failure returns "Celsius". ConvertLocalSignal
        /// calls it for every converted signal, so each conversion repeats the reflection call.
        /// </summary>
        private string GetTemperatureUnit()
        {
            bool useCelsius = true;
            try
            {
                IPCMUserManagement ums = (IPCMUserManagement)refNso.Kernel.GetToolDescriptorInstance("UMS");
                Type UMtype = ums.GetType();
                if (null != UMtype.GetMethod("UseCelsius"))
                {
                    BindingFlags flags = BindingFlags.DeclaredOnly |
                      BindingFlags.Public | BindingFlags.NonPublic |
                      BindingFlags.Instance | BindingFlags.InvokeMethod;
                    useCelsius = (bool)UMtype.InvokeMember("UseCelsius",
                      flags, null, ums, null);
                }
                else
                {
                    if (refNso.Kernel.DebugModeEnabled)
                        new PCMToolException("UseCelsius() missing in DRAVEVIO.PCM.PCMInterfaces\n",
                          Utility.Logging.Category.Config);
                }
            }
            catch { }

            if (!useCelsius)
            {
                return "Fahrenheit";
            }
            return "Celsius";
        }

        /// <summary>
        /// Returns the directory of the assembly that defines the node's object type, or the
        /// grandparent of that directory when its parent folder has the name tested below (in any
        /// case), e.g. X:\Root\&lt;that name&gt;\Bin becomes X:\Root.
        /// </summary>
        private string GetConPackRootDirectory(IPCMNavigatorStructureObject nso)
        {
            string returnPath = string.Empty;
            returnPath = Path.GetDirectoryName(Assembly.GetAssembly(nso.PCMObjectType.GetType()).Location);
            if (string.Compare(Directory.GetParent(returnPath).Name, "PCMFrame", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                returnPath = Directory.GetParent(returnPath).Parent.FullName;
            }
            return returnPath;
        }

        /// <summary>
        /// Walks from the node itself up to the nearest VirtualLine ancestor and returns true only
        /// if that line has a ConnectionType of Dialup. Reaching the Project node, a null parent or
        /// an exception returns false.
        /// </summary>
        private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject tmpNso = selectedNso;
            try
            {
                while ((int)tmpNso.Dso.DataStructureObjectType != (int)DataStructureObjectType.VirtualLine)
                {
                    tmpNso = tmpNso.GetParent();
                    if (tmpNso == null || tmpNso.Dso.DataStructureObjectType == DataStructureObjectType.Project)
                    {
                        tmpNso = null;
                        break;
                    }
                }
            }
            catch
            {
                tmpNso = null;
            }
            if (tmpNso != null && tmpNso.Dso != null && (int)tmpNso.Dso.DataStructureObjectType == (int)DataStructureObjectType.VirtualLine)
            {
                if (tmpNso.Dso.HasProperty("ConnectionType") && (Connection)tmpNso.Dso.GetPropertyValue("ConnectionType") == Connection.Dialup)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Converts a signal's current Value for display when it has a UnitConversion. tmpSignal
        /// refers to the same object as loc, so the conversion changes loc itself. With Fahrenheit
        /// selected, "absolutetemperature" gives Value × 1.8 + 32 (25 becomes 77) and
        /// "relativetemperature" gives Value × 1.8 (10 becomes 18), both labelled fahrenheit. With
        /// Celsius, only the unit label is set. A Value that cannot be converted to double is
        /// logged and loc is returned.
        /// </summary>
        private DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Signal ConvertLocalSignal(LocalSignal loc)
        {
            DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Signal tmpSignal = loc;
            if (loc.UnitConversion == null)
            {
                return loc;
            }
            try
            {
                if (String.Compare(GetTemperatureUnit(), "Fahrenheit", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (String.Compare(loc.UnitConversion, "absolutetemperature", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        tmpSignal.Value = ((Convert.ToDouble(loc.Value)) * 1.8) + 32;
                        tmpSignal.Unit = resourceManager.GetString("fahrenheit");
                    }
                    else if (String.Compare(loc.UnitConversion, "relativetemperature", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        tmpSignal.Value = (Convert.ToDouble(loc.Value)) * 1.8;
                        tmpSignal.Unit = resourceManager.GetString("fahrenheit");
                    }
                }
                else
                {
                    tmpSignal.Unit = resourceManager.GetString("celsius");
                }

            }
            catch (Exception ex)
            {
                new PCMToolMessage("Unit conversion failed. Returning defaults." + ex.Message, Utility.Logging.Category.Debug, "");
                return loc;
            }
            return tmpSignal;
        }

        /// <summary>
        /// Begins a reserved session through communicationWrapper for refNso, then reads the
        /// registers with up to three attempts and returns whether one succeeded. A failed
        /// reservation, a null refNso or any exception ends the session and returns false.
        /// </summary>
        private bool ReadIEDParameters(byte address, int functionCode, ushort start, ushort registers, ref int[] Values)
        {
            PCMReservationInfo reservationInfo;
            bool retVal = false;
            try
            {
                bool status = (bool)commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConnPackDispatcher.MON);
                if (refNso != null)
                {
                    reservationInfo = communicationWrapper.BeginSession(refNso, "127.0.0.1", "SignalMonitoringDispatcher", "xx");
                    if (reservationInfo.Status == ReservationStatus.Failed)
                    {
                        throw new Exception(resourceManager.GetString("deviceOffline"));
                    }
                }
                else
                {
                    throw new PCMToolException(resourceManager.GetString("invalidNso"), Utility.Logging.Category.Error);
                }
                for (int i = 0; i < 3; i++)
                {


                    retVal = commHelper.ReadParameter(address, functionCode, start, registers, ref Values);
                    if (retVal)
                        break;
                }



            }
            catch
            {
                communicationWrapper.EndSession();
            }
            return retVal;
        }

        /// <summary>
        /// Waits while the IED status is Scanning, checking every 500 ms at most 180 times (about
        /// 90 seconds). It returns true only when the status is Online and otherwise throws with
        /// the status text; an Offline status adds an 8 second pause before that final check.
        /// </summary>
        private bool CheckStatus(IPCMNavigatorStructureObject nso)
        {
            PCMIEDStatus status = PCMCommunicationWrapper.GetIEDStatusInstance(nso);
            int timeOut = 180;
            //Wait while connection is ongoing.
            while (status.GetStatus() == IEDStatus.Scanning)
            {
                if (timeOut < 1)
                    break;
                System.Threading.Thread.Sleep(500);
                timeOut--;
            }
            if (status.GetStatus() == IEDStatus.Offline)
            {
                //Sleep for 8 seconds to leave the connection alone.
                //This is necessary because if the connection is alive more than 10 seconds on the server side,
                //it will leave it alone for 1min and blacklist the device.
                System.Threading.Thread.Sleep(8000);
            }
            if (status.GetStatus() != IEDStatus.Online)
            {
                throw new Exception(resourceManager.GetString("deviceOffline") + " " + status.StatusText);
            }
            return true;
        }

        private void ReadFileFromIED(IPCMNavigatorStructureObject nso, string[] SPAAddress, out string SPAValue, FileType fType, string fName)
        {
            SPAValue = null;
        }

        
        
        
        /// <summary>
        /// Writes named parameters as one IEC 61850 parameter job and waits for its result. The
        /// first write after iCommStatus is reset begins a reserved session and sets iCommStatus to
        /// 1, so later writes reuse it; a failed reservation returns without writing. Results are
        /// reported only through messages, which silent suppresses: a signalled JobReady counts as
        /// success, and any other status or a timeout as failure.
        /// </summary>
        private void WriteIEDParameters(IPCMNavigatorStructureObject nso, string[] SPAAddress, string[] WriteValues, int tryCount, bool silent)
        {
            if (SPAAddress.Length != WriteValues.Length)
            {
                new PCMToolMessage(resourceManager.GetString("invalidWriteValues"), Utility.Logging.Category.Exception);
            }
            IEC61850ParameterDescription[] descriptionList = new IEC61850ParameterDescription[SPAAddress.Length];
            string test = "XXX";
            PCMReservationInfo reservationInfo;
            Version pcmFrameVersion;
            if (iCommStatus < 1)
            {
                pcmFrameVersion = null;

                pcmFrameVersion = nso.Kernel.PCMFrameVersion;
                if (pcmFrameVersion != null)
                {
                    // For any frame version other than 2.0, an online check runs before the
                    // session is reserved.
                    if (pcmFrameVersion.Major != 2 || pcmFrameVersion.Minor != 0)
                    {
                        bool status = (bool)commHelper.IsDeviceOnline(nso, ConPackUtilities.ConnPackDispatcher.MON);
                    }
                }

                try
                {
                    reservationInfo = communicationWrapper.BeginSession(nso, "127.0.0.1", "SignalMonitoringDispatcher", "xx");
                    if (reservationInfo.Status == ReservationStatus.Failed)
                    {
                        return;
                    }
                }
                catch
                {
                    communicationWrapper.EndSession();
                }
                iCommStatus = 1;
            }
            if (test.Length != 0)
            {

                descriptionList = new IEC61850ParameterDescription[SPAAddress.Length];
                for (int i = 0; i < SPAAddress.Length; i++)
                {
                    descriptionList[i] = new IEC61850ParameterDescription();
                    descriptionList[i].Name = SPAAddress[i];
                    descriptionList[i].Value = WriteValues[i];
                    descriptionList[i].FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(SPAAddress[i], true, nso);
                }

                // Reset before the job starts, so a signal left over from an earlier job or file
                // transfer cannot satisfy this wait.
                mre.Reset();

                bool isVLDialup = false;
                try
                {
                    isVLDialup = IsParentVLDialup(nso);
                }
                catch
                {
                }
                // Normal lines retry tryCount times 300 ms apart and wait 1000 × tryCount ms, e.g.
                // 3 seconds for tryCount 3; a dial-up line retries 9 times 10 s apart and waits up
                // to 90 s.
                communicationWrapper.RetryCount = tryCount;
                communicationWrapper.RetryDelay = 300;

                //Modify the retry logic for Dialup scenario
                if (isVLDialup == true)
                {
                    communicationWrapper.RetryCount = 9;
                    communicationWrapper.RetryDelay = 10000;
                }
                communicationWrapper.StartParameterWriteJob(descriptionList, ParameterJobControl.Write);
                bool signaled = false;
                
                //Modify the retry logic for Dialup scenario
                if (isVLDialup == true)
                {
                    signaled = mre.WaitOne(90000, false);
                }
                else
                {
                    signaled = mre.WaitOne(1000 * tryCount, false);
                }

                // The retry settings go back to 1 and 1 after the wait, so they do not carry over
                // to other jobs on the same wrapper.
                communicationWrapper.RetryCount = 1;
                communicationWrapper.RetryDelay = 1;
                if (signaled)
                {
                    // Only JobReady passes silently. ParameterStatusEvent also sets mre while a
                    // job is active, and a wake-up at that point finds JobActive and takes the
                    // default branch.
                    switch (jobStatus)
                    {
                        case ParameterJobStatus.JobReady:
                            {
                                break;
                            }
                        default:
                            {
                                if (!silent)
                                {
                                    new PCMToolMessage(resourceManager.GetString("communicationFailed"), Utility.Logging.Category.Exception);
                                    new PCMToolMessage("Failed to write paramter :" + SPAAddress[0], Utility.Logging.Category.Debug);
                                }
                                break;
                            }
                    }
                }
                else
                {
                    if (!silent)
                    {
                        new PCMToolMessage(resourceManager.GetString("timeOut"), Utility.Logging.Category.Exception);
                        new PCMToolMessage("Failed to write paramter :" + SPAAddress[0], Utility.Logging.Category.Debug);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one value, split into high and low parts, with the given code, making up to three
        /// attempts after a 200 ms pause. Exceptions are swallowed and the outcome is not returned,
        /// so callers such as ForceMultipleSignalValue cannot tell whether the write succeeded.
        /// </summary>
        private void WriteIEDParameters(byte address, int funCode, ushort start, short valueHigh, short valueLow)
        {
            bool retVal = false;
            try
            {
                bool status = (bool)commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConnPackDispatcher.MON);
                System.Threading.Thread.Sleep(200);
                for (int i = 0; i < 3; i++)
                {
                    retVal = commHelper.WriteParameter(address, funCode, start, valueHigh, valueLow);
                    if (retVal)
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Serialises the write across threads and processes through a named Mutex. WaitOne without
        /// a timeout blocks until the mutex is free, and ReleaseMutex in finally runs even if the
        /// write throws. ReadValues is always a single empty string.
        /// </summary>
        private void WriteReadeFDParameter(IPCMNavigatorStructureObject nso, string[] SPAAddress, string[] WriteValues, out string[] ReadValues, int tryCount, bool silent, bool isReadBack)
        {
            Mutex mutex = new Mutex(false, "Tiger.eFDParameter");

            ReadValues = new string[] { string.Empty };
            if (mutex.WaitOne())
            {
                try
                {
                    WriteIEDParameters(nso, SPAAddress, WriteValues, tryCount, silent);
                    new PCMToolMessage("Writing and reading parameter " + WriteValues[0], Utility.Logging.Category.Debug);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }

            }
            else
            {
                new PCMToolMessage("Unable to get access to Write and then read the eFD parameter", Utility.Logging.Category.Exception);
            }
        }

        /// <summary>
        /// File job callback: any status other than JobActive is stored with its description and
        /// wakes the thread waiting on mre. The fields are written before Set, so the woken thread
        /// reads the new values.
        /// </summary>
        private void FileJobReadyEvent(FileJobStatus status, PCMFileDescription description)
        {
            if (status != FileJobStatus.JobActive)
            {
                fileJobStatus = status;
                fileJobDesc = description;
                mre.Set();
            }
        }

        /// <summary>
        /// Only JobActive is stored here, and it also wakes the thread waiting on mre.
        /// </summary>
        private void FileStatusEvent(FileJobStatus status)
        {
            if (status == FileJobStatus.JobActive)
            {
                fileJobStatus = status;
                mre.Set();
            }
        }
        /// <summary>
        /// Parameter job completion callback: stores any status other than JobActive together with
        /// its description, then sets mre for WriteIEDParameters.
        /// </summary>
        private void ParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            if (status != ParameterJobStatus.JobActive)
            {
                jobStatus = status;
                jobDesc = description;
                mre.Set();
            }
        }
        /// <summary>
        /// Progress callback: JobActive is stored and signalled. JobStatusUpdate and JobSizingMH
        /// stop the running job through communicationWrapper and signal mre without changing
        /// jobStatus.
        /// </summary>
        private void ParameterStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            if (status == ParameterJobStatus.JobActive)
            {
                jobStatus = status;
                jobDesc = description;
                mre.Set();
            }
            if (status == ParameterJobStatus.JobStatusUpdate || status == ParameterJobStatus.JobSizingMH)
            {
                communicationWrapper.StopParameterJob();
                mre.Set();
            }
        }
        /// <summary>
        /// Same pattern as the parameter callbacks, but for the online job fields and onlineMre.
        /// </summary>
        private void OnlineJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            if (status != ParameterJobStatus.JobActive)
            {
                onlineJobStatus = status;
                onlineJobDesc = description;
                onlineMre.Set();
            }
        }
        private void OnlineStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            if (status == ParameterJobStatus.JobActive)
            {
                onlineJobStatus = status;
                onlineJobDesc = description;
                onlineMre.Set();
            }
        }
        /// <summary>
        /// Test-mode counterparts that use testModeJobStatus, testModeJobDesc and testmodeMre.
        /// </summary>
        private void TestModeJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            if (status != ParameterJobStatus.JobActive)
            {
                testModeJobStatus = status;
                testModeJobDesc = description;
                testmodeMre.Set();
            }
        }
        private void TestModeStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            if (status == ParameterJobStatus.JobActive)
            {
                testModeJobStatus = status;
                testModeJobDesc = description;
                testmodeMre.Set();
            }
        }
        /// <summary>
        /// Same decision as timerPollInterval_Elapsed, but without stopping and restarting the
        /// timer around the read.
        /// </summary>
        private void timerPollInterval_Tick(object sender, EventArgs e)
        {
            if (configToBeMonitored == null || configToBeMonitored.Length == 0)
            {
                return;
            }
            if (!ReadingOngoing)
            {
                StartReading(configToBeMonitored);
                if (OnNewValuesAvailable != null)
                {
                    OnNewValuesAvailable(new UpdatedValuesEventArgs(signalsToBeRead));
                }
            }
        }
        /// <summary>
        /// Releases the same state as StopSignalMonitoringHandling, but does not wait for a running
        /// read or clear the IEC 103 signal list; it also drops communicationWrapper.
        /// </summary>
        public void Dispose()
        {
            if (ReaderThread != null)
            {
                ReaderThread.Abort();
                ReaderThread = null;
            }
           
            configToBeMonitored = null;
            childNsos = null;
            displayStruct = null;
            forcedSignals = null;
            iedType = null;
            refNso = null;
            ResPath = null;
            signalForceHash = null;
            XMLPath = null;
            try
            {
                timerPollInterval.Enabled = false;
                timerPollInterval.Stop();
                timerPollInterval.Dispose();
            }
            catch
            {
            }

            iCommStatus = 0;
            communicationWrapper = null;

        }

        /// <summary>
        /// Decides whether forcing is allowed from the IEDType property alone: a type ending in
        /// "601" logs deviceInTestMode and returns true, and anything else logs deviceNotInTestMode
        /// and returns false. It also stores the type in iedType, which ForceMultipleSignalValue
        /// needs. An exception logs the communication failure text and returns false.
        /// </summary>
        public bool BeginForcingTransaction(IPCMNavigatorStructureObject nso)
        {
            try
            {
                iedType = nso.Dso.GetPropertyValue("IEDType").ToString();
                if (iedType != null)
                {
                    if (iedType.EndsWith("601"))
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("deviceInTestMode"), Utility.Logging.Category.Info, "", nso.Caption);
                        return true;
                    }
                    else
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("deviceNotInTestMode"), Utility.Logging.Category.Info, "", nso.Caption);
                        return false;
                    }
                }
            }
            catch
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(communicationFailed, Utility.Logging.Category.Exception, "", nso.Caption);
                return false;
            }

            return false;

        }

        /// <summary>
        /// Rebuilds the module tree from the Modbus signal file regardless of the current session,
        /// then passes it to UnforceAll, and returns true whatever UnforceAll reports. The rebuild
        /// resets iedType to null and re-runs the language mapping, so another
        /// BeginForcingTransaction is needed before the next force.
        /// </summary>
        public bool EndForcingTransaction(IPCMNavigatorStructureObject nso)
        {
            DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module[] Modules;
            List<string> availableModuleNames = GetAvailableFBNames();
            GetMonitoredModules(out Modules, availableModuleNames,true);
            UnforceAll(ref Modules);
            return true;

        }
      
        
        /// <summary>
        /// Writes each forceable binary signal to the device with code 5, but only when iedType,
        /// set by BeginForcingTransaction, ends in "601"; otherwise it logs deviceNotInTestMode and
        /// returns false. The address is characters 5 to 8 of the config reference, e.g. "10512" at
        /// positions 4 to 8 gives "0512" and address 512. The first exception is logged and returns
        /// false, and signals handled before it stay forced.
        /// </summary>
        public bool ForceMultipleSignalValue(ref Signal[] signals)
        {
            NumberFormatInfo numberFormatInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;
            numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";
            numberFormatInfo.NumberGroupSeparator = ",";
            string stationAddress = string.Empty;
            string value=string.Empty;
            short tmpMSB = 0;
            short tmpLSB = 0;
            int funcCode=5;
            if (iedType.EndsWith("601"))
            {
                if (refNso.Dso.HasProperty("Station_Address") == true)
                {
                    stationAddress = refNso.Dso.GetPropertyValue("Station_Address").ToString();
                }

                foreach (Signal signal in signals)
                {
                    if (signal.IsForcingPossible == true)
                    {
                        value = signal.ConfigReference.ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            value = value.Substring(4, 5);
                            value = value.Substring(1, 4);
                        }
                        try
                        {
                            // Only Input, Output and OutputBinary channels are written; forceable
                            // signals on other channel types are skipped without a message.
                            if ((signal.Parent.Type == ChannelType.Input) || (signal.Parent.Type == ChannelType.Output) || (signal.Parent.Type == ChannelType.OutputBinary))
                            {
                                int actVal = -1;
                                try
                                {
                                    // The on/off value comes from Value read as a boolean string
                                    // when there are no predefined states (e.g. "True" gives 1),
                                    // and otherwise from the current state's ID. If the conversion
                                    // fails, actVal stays -1 and the signal is skipped.
                                    if (signal.SignalPredefinedStates == null)
                                    {
                                        actVal = Convert.ToInt32(Convert.ToBoolean(signal.Value.ToString()));
                                    }
                                    else
                                    {
                                        actVal = Convert.ToInt32(signal.CurrentSignalState.ID.ToString());
                                    }
                                }
                                catch

                                {
                                }
                                if (actVal != -1)
                                {
                                    // A value of 1 sends a high part of 255 and a low part of 0;
                                    // every other value sends 0 and 0.
                                    if (actVal == 1)
                                    {
                                        tmpMSB = 255; 
                                    }
                                    else
                                    {
                                        tmpMSB = 0;
                                    }
                                    WriteIEDParameters(Convert.ToByte(stationAddress), funcCode, Convert.ToUInt16(value), tmpMSB, tmpLSB);//Write parameter to ied
                                    // IsForced is set once the call returns, whether or not the
                                    // device accepted the write.
                                    signal.IsForced = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            new DRAVEVIO.PCM.Utility.Exceptions.PCMToolException(ex);
                            return false;
                        }
                    }
                }
            }
            else
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("deviceNotInTestMode"), Utility.Logging.Category.Info, "", refNso.Caption);
                return false;
            }

            return true;

        }
        /// <summary>
        /// Clears IsForced on each signal with IsForcingPossible and logs deactivatedForce once if
        /// any was found. The method itself sends nothing to the device and returns true unless
        /// setting the flag throws.
        /// </summary>
        public bool UnForceMultipleSignalValue(ref Signal[] signals)
        {
            bool anyForced = false;
            foreach (Signal signal in signals)
            {
                if (signal.IsForcingPossible == true)
                {
                    try
                    {
                        signal.IsForced = false;
                        anyForced = true;
                    }
                    catch (Exception ex)
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolException(ex);
                        return false;
                    }


                }
            }
            if (anyForced == true)
            {
                new PCMToolMessage(resourceManager.GetString("deactivatedForce"), Utility.Logging.Category.Info, "", refNso.Caption);
            }

            return true;
        }
        /// <summary>
        /// Timer-side read. With the device online, it assigns the module set and runs
        /// ReadSignalValues under readLockObj without a general interrogation (performGI false).
        /// With the device offline, or with no commHelper, it resets iCommStatus and raises
        /// OnDeviceOffline. Exceptions are swallowed, and ReadingOngoing is cleared in finally on
        /// every path.
        /// </summary>
        private void StartReading(DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module[] valuesToBeMonitored)
        {
            bool statusValue = false;
            // Defaults to Modbus when commHelper is null; the device is then treated as offline
            // anyway.
            bool modbus = true;
            try
            {
                ReadingOngoing = true;
                if (commHelper != null)
                {
                    statusValue = (bool)commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConnPackDispatcher.MON);
                    modbus = commHelper.ModbusSession;
                }
                if (statusValue)
                {
                    lock (readLockObj)
                    {
                        signalsToBeRead = valuesToBeMonitored;
                        ReadSignalValues(modbus, false);
                    }

                }
                else
                {
                    iCommStatus = 0;
                    deviceOnline = false;
                    if (OnDeviceOffline != null)
                    {
                        OnDeviceOffline();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                ReadingOngoing = false;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="communicationSession"></param>
        /// <param name="performGI"></param>
        /// <returns></returns>
        public bool ReadSignalValues(bool communicationSession,bool performGI)
        {
            // Refreshes every signal in signalsToBeRead. It filters the XML file for the session's
            // protocol, gathers the distinct config references and their register counts, and
            // reads them into moniteredValues. It then decodes each signal by protocol and code
            // digit, with per-signal timing and back-off. It returns false when the failure count
            // passes 10 or an exception escapes the loop; both cases disable the timer and raise
            // OnDeviceOffline. StartReading and GetSignalValues call it under readLockObj.
            ReadingOngoing = true;
            double[] moniteredValue = null;
            ushort numOfRegistersToRead;
            string fsPV = string.Empty;
            string portValue = string.Empty;
            string stationId = String.Empty;
            string paramAddr = String.Empty;
            string valueHex = "";
            string text = "";
            Dictionary<string, ushort> paramAddrs = new Dictionary<string, ushort>();
            try
            {
                numOfRegistersToRead = Convert.ToUInt16(1);
                moniteredValue = new double[Convert.ToInt32(numOfRegistersToRead)];
                Convert.ToInt32(numOfRegistersToRead);
                int tmpAddrFuncCode = 0;
                // A new handler is created and filtered again on every poll, since
                // GetMonitoredModules left the field null and ReadMonitoredValuesFromIED needs a
                // filtered handler.
                xHandler = new XMLHandling(XMLPath);
                string iedType = string.Empty;
                if (refNso.Dso.HasProperty("IEDType"))
                {
                    iedType = refNso.Dso.GetPropertyValue("IEDType").ToString();
                }
                if (communicationSession)
                {
                    xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "Modbus"), iedType + SIGNAL_FILE_NAME));
                }
                else
                {
                    xHandler.XmlFiltering(Path.Combine(Path.Combine(Path.Combine(refNso.Dso.GetPropertyValue("Location").ToString(), SIGNAL_DESC_PATH), "IEC103"), iedType + SIGNAL_FILE_NAME));
                }
                foreach (Module mod in signalsToBeRead)
                {
                    foreach (Channel c in mod.Channels)
                    {
                        foreach (Signal s in c.Signals)
                        {
                            // Same reference collection as in GetPagesAndDefaultConfiguration: one
                            // key per distinct reference, with Modbus references listed in
                            // XMLHandling.forBinaryChannels left out.
                            if (communicationSession)
                            {
                                if (!XMLHandling.forBinaryChannels.Contains(s.ConfigReference.ToString()))
                                {
                                    if (!paramAddrs.ContainsKey(Convert.ToString(s.ConfigReference)))
                                    {
                                        paramAddrs.Add(Convert.ToString(s.ConfigReference), 0);
                                    }
                                }
                            }
                            else
                            {
                                if (!paramAddrs.ContainsKey(Convert.ToString(s.ConfigReference)))
                                {
                                    paramAddrs.Add(Convert.ToString(s.ConfigReference), 0);
                                }
                            }
                        }
                    }
                }
                xHandler.GetNumberOfRegsToRead(refNso, paramAddrs);
                if (communicationSession)
                {
                    ReadMonitoredValuesFromIED(refNso, paramAddrs);
                }
                else
                {
                    // The IEC 103 read updates the IEC103Signal list built by
                    // GetPagesAndDefaultConfiguration rather than one derived from
                    // signalsToBeRead, so only references known when the pages were built are
                    // requested.
                    ReadMonitoredValuesFromIEDViaIEC103(refNso, ref signals, performGI);
                }
                string paramName = string.Empty;
                foreach (Module mod in signalsToBeRead)
                {
                    foreach (Channel c in mod.Channels)
                    {

                        foreach (Signal signal in c.Signals)
                        {
                            // Signal is a class, so tmpSig and signal are the same object, and
                            // values that GetMeasurandValuefromIED writes through tmpSig land on
                            // signal directly.
                            Signal tmpSig = signal;
                            bool statusValue = false;
                            // Start of the per-signal timing used for parameterReadDuration.
                            DateTime startDateTime = DateTime.Now;
                            try
                            {
                                if (refNso.Dso.HasProperty("Station_Address") == true)
                                {
                                    stationId = refNso.Dso.GetPropertyValue("Station_Address").ToString();
                                }
                                paramName = signal.ConfigReference.ToString();
                                // For a reference not in paramAddrs, such as a Modbus binary one,
                                // the count from the previous signal is kept.
                                if (paramAddrs.ContainsKey(paramName))
                                {
                                    numOfRegistersToRead = paramAddrs[paramName];
                                }
                                if (!string.IsNullOrEmpty(paramName))
                                {
                                    paramName = paramName.Substring(4, 5);
                                    tmpAddrFuncCode = Convert.ToInt16(paramName.Substring(0, 1));
                                    paramName = paramName.Substring(1, 4);
                                }
                                // Without a table entry, the signal is handed a one-element array
                                // holding 0 rather than null.
                                if (moniteredValues.ContainsKey(Convert.ToString(signal.ConfigReference)))
                                {
                                    moniteredValue = (double[])moniteredValues[Convert.ToString(signal.ConfigReference)];
                                }
                                else
                                {
                                    moniteredValue = new double[Convert.ToInt32(Convert.ToUInt16(1))];
                                }
                                // Errors in this block, including a config reference shorter than
                                // nine characters or a station address that is not a byte, are
                                // swallowed; statusValue then stays false and the signal is left
                                // as it was.
                                statusValue = GetMeasurandValuefromIED(ref tmpSig, Convert.ToByte(stationId), tmpAddrFuncCode, Convert.ToUInt16(paramName), numOfRegistersToRead, ref moniteredValue);
                                // Binary codes 1 and 2 always count as successful, so their bit
                                // decoding runs below.
                                if (tmpAddrFuncCode == 1 || tmpAddrFuncCode == 2)
                                {
                                    statusValue = true;
                                }

                            }
                            catch
                            {
                            }
                            // Back-off: past five counted failures, the interval becomes max(2 ×
                            // parameterReadDuration × (cntSignals + 1), 3500) ms; e.g. 60 ms with
                            // 40 signals gives 4920 ms, while 20 ms with 40 signals gives the 3500
                            // ms floor. Nothing in this class lowers the interval again. Past ten
                            // failures, the timer is disabled, OnDeviceOffline is raised and the
                            // method returns false.
                            if (exceptionCounter > 5)
                            {
                                timerPollInterval.Interval = Math.Max(2 * parameterReadDuration * (cntSignals + 1), 3500);
                                if (exceptionCounter > 10)
                                {
                                    iCommStatus = 0;
                                    deviceOnline = false;
                                    timerPollInterval.Enabled = false;
                                    if (OnDeviceOffline != null)
                                    {
                                        OnDeviceOffline();
                                    }
                                    return false;
                                }
                            }
                            // A successful signal records its duration, including the 50 ms pause
                            // inside GetMeasurandValuefromIED, and resets the failure count.
                            if (statusValue == true)
                            {
                                parameterReadDuration = (int)(DateTime.Now - startDateTime).TotalMilliseconds;
                                exceptionCounter = 0;
                                if ((c.Type == ChannelType.Input) || (c.Type == ChannelType.Output))
                                {
                                    // Modbus binary signals take their bit from the code-1 or
                                    // code-2 buffer as in the page build; both buffers start empty
                                    // on each call.
                                    if (communicationSession)
                                    {
                                        if (tmpAddrFuncCode == 1)
                                        {
                                            int val;
                                            val = Convert.ToInt32(moniteredValue[0].ToString());
                                            valueHex = Convert.ToString(val, 2);
                                            while (valueHex.Length < 8)
                                            {
                                                valueHex = "0" + valueHex;
                                            }
                                            text = BOChannelValueSet(valueHex, ref fsPV);
                                            if (text == "0")
                                            {
                                                signal.Value = false;
                                            }
                                            else if (text == "1")
                                            {
                                                signal.Value = true;
                                            }
                                        }
                                        if (tmpAddrFuncCode == 2)
                                        {
                                            int val;
                                            val = Convert.ToInt32(moniteredValue[0].ToString());
                                            valueHex = Convert.ToString(val, 2);
                                            while (valueHex.Length < 8)
                                            {
                                                valueHex = "0" + valueHex;
                                            }
                                            text = BOChannelValueSet(valueHex, ref portValue);
                                            if (text == "0")
                                            {
                                                signal.Value = false;
                                            }
                                            else if (text == "1")
                                            {
                                                signal.Value = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // IEC 103 binary readings of 0 or 1 become false or true;
                                        // other values leave Value as it was.
                                        if (moniteredValue != null)
                                        {
                                            double valueDouble = moniteredValue[0];
                                            if (moniteredValue[0] == 0)
                                            {
                                                signal.Value = false;
                                            }
                                            else if (moniteredValue[0] == 1)
                                            {
                                                signal.Value = true;
                                            }
                                        }
                                    }
                                }
                                if (signal.SignalPredefinedStates == null)
                                {
                                    signal.Value = tmpSig.Value;
                                }
                                else
                                {
                                    // For signals with predefined states, a boolean value or its
                                    // "true"/"false" text maps to 1 or 0, and the first state with
                                    // that ID supplies CurrentSignalState and the displayed
                                    // Description. The match is made only on Input and Output
                                    // channels. A null Value at this point throws and ends the
                                    // whole read in the catch below.
                                    foreach (SignalState state in signal.SignalPredefinedStates)
                                    {
                                        tmpSig.Value.ToString();
                                        if (String.Compare(tmpSig.Value.ToString(), "false", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            tmpSig.Value = false;
                                        }
                                        else if (String.Compare(tmpSig.Value.ToString(), "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            tmpSig.Value = true;
                                        }
                                        object stateValue = tmpSig.Value;
                                        if (stateValue is bool)
                                        {
                                            stateValue = (bool)stateValue ? 1 : 0;
                                        }
                                        if ((c.Type == ChannelType.Input || c.Type == ChannelType.Output) && (state.ID).ToString() == Convert.ToString(stateValue))
                                        {
                                            signal.CurrentSignalState = state;
                                            signal.Value = state.Description;
                                            break;
                                        }
                                    }
                                }
                                signal.ConfigReference = tmpSig.ConfigReference;
                                signal.Unit = tmpSig.Unit;
                                signal.RangeMax = tmpSig.RangeMax;
                                signal.RangeMin = tmpSig.RangeMin;
                                signal.NumberOfDigits = tmpSig.NumberOfDigits;
                                signal.NumberOfDigitsAfterComma = tmpSig.NumberOfDigitsAfterComma;
                                signal.IsForced = tmpSig.IsForced;
                                signal.IsValid = tmpSig.IsValid;
                                // Converted signals show the value and unit from
                                // ConvertLocalSignal, which changes tmpSig, and therefore signal,
                                // in place.
                                if (((LocalSignal)tmpSig).UnitConversion != null)
                                {
                                    signal.Value = ((DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Signal)this.ConvertLocalSignal((LocalSignal)tmpSig)).Value;
                                    signal.Unit = ((LocalSignal)tmpSig).Unit;
                                }
                                // A signal still without a value gets a zero placeholder and is
                                // marked invalid; unlike the page build, the padded text is kept,
                                // e.g. two digits after the comma give "0.00".
                                if (signal.Value == null && tmpSig.Value == null)
                                {
                                    string value = String.Empty;

                                    if (tmpSig.NumberOfDigitsAfterComma > 0)
                                    {
                                        value = "0.";
                                    }
                                    else
                                    {
                                        value = "0";
                                    }
                                    value = value.PadRight(value.Length + tmpSig.NumberOfDigitsAfterComma, '0');
                                    tmpSig.Value = value;
                                    tmpSig.IsValid = false;
                                }
                            }
                            // Processes pending Windows messages between signals; when this runs
                            // on the UI thread, other UI events, including calls back into this
                            // class, can run in the middle of the read.
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception that escapes the loop is treated as the device going offline: the
                // session flag is reset, polling is disabled and OnDeviceOffline is raised.
                // Polling is enabled again by SetValuesToBeMonitored, an online GetSignalValues,
                // GetPagesAndDefaultConfiguration, or the restart at the end of the timer handler.
                new PCMToolMessage("Reading signals threw an exception. --> Device was offline.",
                    Utility.Logging.Category.Debug);
                iCommStatus = 0;
                ReadingOngoing = false;
                deviceOnline = false;
                timerPollInterval.Enabled = false;
                if (OnDeviceOffline != null)
                {
                    OnDeviceOffline();
                }
                return false;
            }
            ReadingOngoing = false;

            return true;
        }
    }
}
