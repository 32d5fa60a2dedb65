/*
 * Reads event records from the IED over a Modbus session and turns them into PCMEventListEntry
 * arrays for the event list interface. InitEventListHandling has to run first: it checks that the
 * device is online and loads the register addresses of the events from an XML file in the device's
 * Location folder into EventListAddr. Each read method blocks a second call that arrives while a
 * read is running, then calls ReadEventLogs, in some cases on a worker thread that is joined at
 * once. ReadEventLogs fetches the raw responses into EventListDescriptions, and ParseEventLog
 * turns them into timestamped entries whose text comes from the embedded event resource.
 * MapEventLogs then drops duplicates and runs the description mapping, which keeps each event's
 * text as parsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

namespace DRAVEVIO.PCM.COUGAR.EventDispatcher
{
    /// <summary>
    /// Holds the device reference, the communication helper and the address and response lists
    /// between calls, so the init step and later reads must go through the same instance.
    /// </summary>
    public class EventDispatcher : IPCMEventListDispatcher, IDisposable
    {
        /// <summary>
        /// Supplies the user-facing message texts looked up by key below, such as "deviceOffline",
        /// "iec103NotSupported", "errorInLogParsing" and "noLanguageMapping".
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.EventDispatcher.Dyn_EventDispatcher",
            System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Maps event codes to event text: ParseEventLog builds keys as "ET" followed by two
        /// two-digit decimal numbers. For example, response bytes 3 and 12 give "ET0312".
        /// </summary>
        private static ResourceManager eventList = new ResourceManager("DRAVEVIO.PCM.COUGAR.EventDispatcher.Dyn_EventList",
            System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Together with the language, the standard and RESOURCE_FILE_NAME, this forms the path
        /// &lt;dir&gt;/Language support/&lt;language&gt;/&lt;standard&gt;/ad.resources that
        /// GetTypeDataResource searches.
        /// </summary>
        static string LANGUAGE_FILES_PATH = "Language support";
        static string EVENT_FILE_NAME = "events.txt";
        static string RESOURCE_FILE_NAME = "ad.resources";
        /// <summary>
        /// Pattern for DateTime.ParseExact. Day, month, hour, minute and second may have one or two
        /// digits, but the year needs exactly two and the milliseconds exactly three, which is why
        /// ParseEventLog pads the millisecond text.
        /// </summary>
        static string FORMAT = "d.M.yy H:m:s.fff";
        /// <summary>
        /// Name of the XML file in the device's Location folder that InitEventListHandling reads
        /// the event addresses from.
        /// </summary>
        private const string EVENT_FILE_PATH = "EventDataLogAddress.xml";
        public static bool isObjectNull = false;
        private const string EVENT_DESCRIPTIONS_FILE_NAME = "EventDataDescriptions.xml";
        private ConPackUtilities.ConPackUtilities conPackUtilities;
        private IPCMNavigatorStructureObject refNso;
        /// <summary>
        /// Owns the device session; after each online check its ModbusSession flag decides whether
        /// events can be read at all.
        /// </summary>
        private CommunicationHelper commHelper;
        // Get the event list Address From the file.
        private List<EventList> EventListAddr;
        // Event List Description Meaning
        private List<EventList> EventListDescriptions = new List<EventList>();

        /// <summary>
        /// Static, so every instance shares it; the worker thread of the explicit
        /// GetEventsAfterStartTimeFromIED writes its results here.
        /// </summary>
        static PCMEventListEntry[] allEvents = null;
        /// <summary>
        /// Keys are the signal GUID text followed by the timestamp ticks. MapEventLog clears it at
        /// the start of every call, so duplicates are only dropped within one batch.
        /// </summary>
        private Hashtable alreadySentEvents = new Hashtable();

        /// <summary>
        /// Created at the start of each read call and set back to null when that call ends.
        /// </summary>
        private Dictionary<String, String> eventListValueDetails;
        private ConPackUtilities.ConPackUtilities.ConnPackDispatcher dispatcher =
            ConPackUtilities.ConPackUtilities.ConnPackDispatcher.EVT;
        private string timeOut = "";
        private string communicationFailed = "";
        private Dictionary<string, string> eventTextResources;

        /// <summary>
        /// Set while a read is in progress. Every read method returns false right away when it
        /// finds this set, and clears it on each exit path.
        /// </summary>
        private bool EventsHandling_ongoing;
        private Thread readEventsThrd;
        /// <summary>
        /// Held by the explicit GetEventsAfterStartTimeFromIED while it creates, starts and joins
        /// its worker thread.
        /// </summary>
        private readonly object readLockObj = new object();

        /// <summary>
        /// Wait handle for task execution.
        /// </summary>
        private ManualResetEvent waitHandle = new ManualResetEvent(false);

        /// <summary>
        /// Used to lock the device status checking . The value returned will be valid only when no other thread is accessing the  device already.
        /// </summary>
        private readonly object lockDeviceOnline = new object();

        #region Constructor, Destructor, [De-]Initialization
        /// <summary>
        /// Any exception during setup is shown as a tool message and not rethrown, so the fields
        /// assigned after the failing step keep their defaults.
        /// </summary>
        public EventDispatcher(IPCMNavigatorStructureObject nso)
        {
            try
            {
                this.refNso = nso;
                this.conPackUtilities = new ConPackUtilities.ConPackUtilities();
                this.commHelper = new CommunicationHelper();
                this.timeOut = resourceManager.GetString("timeout");
                this.communicationFailed = resourceManager.GetString("communicationFailed");
                this.eventTextResources = new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                new PCMToolMessage(ex.Message, Category.exclamation);
            }
        }
        /// <summary>
        /// Only drops the helper references; EventListAddr and EventListDescriptions stay in place.
        /// </summary>
        public void Dispose()
        {
            this.conPackUtilities = null;
            this.commHelper = null;
            this.eventTextResources = null;
        }
        #endregion

        #region IPCMEventListDispatcher Member

        /// <summary>
        /// Reads on a separate thread, joins it, then maps the results. eventType is not used to
        /// filter. On success it returns true with the mapped, de-duplicated events.
        /// </summary>
        public bool GetAllEventsFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            events = new PCMEventListEntry[0];
            PCMEventListEntry[] allEvents = null;
            bool success = false;
            moreEventsAvailable = false;
            // Filled by nothing in this method and set back to null in the finally block.
            this.eventListValueDetails = new Dictionary<string, string>();
            DateTime dtStart = DateTime.Now;

            if (nso == null)
                return false;

            // A call that overlaps a read already in progress fails instead of waiting.
            if (EventsHandling_ongoing)
                return false;

            EventsHandling_ongoing = true;

            try
            {

                #region Read Events Logs from IED

                // The lambda writes into the local allEvents, which hides the static field of the
                // same name, and into success. Join blocks the caller until ReadEventLogs returns,
                // so both are set before the check below.
                readEventsThrd = new Thread(() =>
                {
                    success = ReadEventLogs(nso, out allEvents);
                });
                readEventsThrd.Name = "Read Events Thread";
                readEventsThrd.Priority = ThreadPriority.AboveNormal;
                readEventsThrd.Start();
                readEventsThrd.Join();

                // Both a false result and a null array mean the device could not be read; the
                // caller gets events == null.
                if (allEvents == null || !success)
                {
                    events = null;
                    moreEventsAvailable = false;
                    EventsHandling_ongoing = false;
                    return false;
                }
                #endregion

                #region Map Event Logs
                dtStart = DateTime.Now;
                // Duplicate removal and description mapping happen here, outside the worker
                // thread.
                events = MapEventLogs(nso, ref allEvents);
                new PCMToolMessage("Total time taken to Map Event Logs: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
                #endregion
            }
            catch (Exception ex)
            {
                new PCMToolMessage(ex.Message, Category.exclamation);
                return false;
            }
            finally
            {
                // The finally block runs on every exit, including the early return above, so the
                // guard flag is always cleared.
                this.eventListValueDetails = null;
                moreEventsAvailable = false;
                EventsHandling_ongoing = false;
            }

            return true;
        }


        /// <summary>
        /// Must run before any read, because it fills EventListAddr, the address list that
        /// ReadEventLogs sends to the device. It reports both the full-list and the difference-list
        /// capability.
        /// </summary>
        public bool InitEventListHandling(IPCMNavigatorStructureObject nso, out int eventHandlingCapabilities)
        {
            DateTime dtStart = DateTime.Now;
            eventHandlingCapabilities = (int)ConPackUtilities.ConPackUtilities.PCMEventListCapabilities.EVT_ALL_EVENTS_LIST |
                (int)ConPackUtilities.ConPackUtilities.PCMEventListCapabilities.EVT_DIFF_EVENTS_LIST;
            this.refNso = nso;
            string XPATH = string.Empty;
            string pathOfFile = string.Empty;
            XmlNode EventDataLogAddr = null;
            XmlDocument doc = null;
            XmlNodeList eventList = null;
            bool IsDeviceOnline;
            doc = new XmlDocument();
            // With no resolver, loading the file fetches no external DTDs or entities.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = false;
            // The addresses are taken from the child elements of the Events element under the
            // REF601EventsDataLogs root.
            XPATH = "/REF601EventsDataLogs/Events";

            // Event List Address captured from xml file.
            EventListAddr = new List<EventList>();

            // Without a Location property pathOfFile stays empty, and doc.Load below throws into
            // the catch block.
            if (nso.Dso.HasProperty("Location"))
            {
                pathOfFile = nso.Dso.GetPropertyValue("Location").ToString();
                pathOfFile = Path.Combine(pathOfFile, EVENT_FILE_PATH);
            }

            try
            {
                IsDeviceOnline = commHelper.IsDeviceOnline(nso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.EVT).Value;

                if (!IsDeviceOnline)
                {
                    new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.information, "", nso.Caption);
                    return false;
                }

                // An online device without a Modbus session is reported as an IEC 103 connection,
                // which this reader does not handle.
                if (IsDeviceOnline && !commHelper.ModbusSession)
                {
                    new PCMToolMessage(resourceManager.GetString("iec103NotSupported"), Category.information, "", nso.Caption);
                    return false;
                }
                doc.Load(pathOfFile);
                EventDataLogAddr = doc.SelectSingleNode(XPATH);
                // Each child must carry "number" and "TypeAddr" attributes. A missing one throws a
                // NullReferenceException, and the entries added before it stay in EventListAddr.
                eventList = EventDataLogAddr.ChildNodes;
                foreach (XmlNode item in eventList)
                {
                    EventListAddr.Add(new EventList(item.Attributes["number"].Value.ToString(), item.Attributes["TypeAddr"].Value.ToString()));
                }
                new PCMToolMessage("Total time taken to Initialize Events List: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
            }
            catch (Exception ex)
            {
                new PCMToolMessage(ex.Message, Category.exclamation);
                return true;
            }

            return true;
        }


        /// <summary>
        /// Reads on the calling thread, without a worker, and maps the result the same way as the
        /// other read methods. A failure inside is rethrown as a PCMToolException carrying the
        /// "errorGettingEventsAfterTime" text.
        /// </summary>
        public bool GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            events = new PCMEventListEntry[0];
            moreEventsAvailable = false;
            ArrayList eventList = new ArrayList();
            // events starts as null, so every failure path hands the caller null rather than an
            // empty array.
            events = null;
            if (nso == null)
                return false;

            if (EventsHandling_ongoing)
                return false;

            EventsHandling_ongoing = true;

            try
            {
                PCMEventListEntry[] testClone;
                bool bReadStatus = false;
                DateTime dtStart = DateTime.Now;
                eventListValueDetails = new Dictionary<string, string>();
                // testClone receives the parsed entries; a false result or a null array aborts
                // before mapping.
                bReadStatus = ReadEventLogs(nso, out testClone);
                if (testClone == null || !bReadStatus)
                {
                    events = null;
                    moreEventsAvailable = false;
                    EventsHandling_ongoing = false;
                    return false;
                }
                dtStart = DateTime.Now;
                events = MapEventLogs(nso, ref testClone);
                new PCMToolMessage("Total time taken to Map Event Logs: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
                eventListValueDetails = null;
            }
            catch (System.Exception ex)
            {
                // The flag is cleared before throwing, so later calls are not locked out.
                EventsHandling_ongoing = false;
                if (nso == null)
                    return false;
                throw new PCMToolException(resourceManager.GetString("errorGettingEventsAfterTime"), Category.information);
            }

            moreEventsAvailable = false;
            EventsHandling_ongoing = false;
            return true;
        }

        /// <summary>
        /// Explicit interface version. It reads on a background worker thread under readLockObj and
        /// stores the raw entries in the static allEvents field before mapping them.
        /// </summary>
        bool IPCMEventListDispatcher.GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            moreEventsAvailable = false;
            events = new PCMEventListEntry[0];
            events = null;
            DateTime dtStart = DateTime.Now;

            if (nso == null)
                return false;

            if (EventsHandling_ongoing)
                return false;

            EventsHandling_ongoing = true;

            try
            {
                bool success = false;
                eventListValueDetails = new Dictionary<string, string>();

                // The lock serialises creation and joining of the worker thread for callers of
                // this method on the same instance.
                lock (readLockObj)
                {
                    readEventsThrd = new Thread(() =>
                    {
                        success = ReadEventLogs(nso, out allEvents);
                    });
                    readEventsThrd.Name = "EVT_Thread";
                    readEventsThrd.Priority = ThreadPriority.AboveNormal;
                    // As a background thread it does not keep the process alive on shutdown; the
                    // Join below still waits for it.
                    readEventsThrd.IsBackground = true;
                    readEventsThrd.Start();
                    readEventsThrd.Join();
                }

                if (allEvents == null || !success)
                {
                    events = null;
                    moreEventsAvailable = false;
                    EventsHandling_ongoing = false;
                    return false;
                }

                dtStart = DateTime.Now;
                events = MapEventLogs(nso, ref allEvents);
                new PCMToolMessage("Total time taken to Map Event Logs: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
                eventListValueDetails = null;
            }
            catch (Exception)
            {
                EventsHandling_ongoing = false;
                if (nso == null)
                    return false;
                throw new PCMToolException(resourceManager.GetString("errorGettingEventsAfterTime"), Category.information);
            }

            moreEventsAvailable = false;
            EventsHandling_ongoing = false;
            return true;
        }

        /// <summary>
        /// Same flow as the public GetAllEventsFromIED, except that ReadEventLogs runs directly on
        /// the calling thread.
        /// </summary>
        bool IPCMEventListDispatcher.GetAllEventsFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            moreEventsAvailable = false;
            events = new PCMEventListEntry[0];
            PCMEventListEntry[] allEvents;
            bool success = false;
            this.eventListValueDetails = new Dictionary<string, string>();
            DateTime dtStart = DateTime.Now;


            if (nso == null)
                return false;

            if (EventsHandling_ongoing)
                return false;

            EventsHandling_ongoing = true;

            try
            {
                #region Read Events Logs from IED
                success = ReadEventLogs(nso, out allEvents);
                if (allEvents == null || !success)
                {
                    events = null;
                    moreEventsAvailable = false;
                    EventsHandling_ongoing = false;
                    return false;
                }
                #endregion

                #region Map Event Logs
                dtStart = DateTime.Now;
                events = MapEventLogs(nso, ref allEvents);
                new PCMToolMessage("Total time taken to Map Event Logs: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
                #endregion
            }

            catch (Exception ex)
            {
                new PCMToolMessage(ex.Message, Category.exclamation);
                return false;
            }
            finally
            {
                this.eventListValueDetails = null;
                moreEventsAvailable = false;
                EventsHandling_ongoing = false;
            }

            return true;
        }

        /// <summary>
        /// Reports success without sending anything to the device.
        /// </summary>
        public bool ClearIEDEventBuffers(IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        /// <summary>
        /// Reading a single event is not offered: it always returns false with a null entry.
        /// </summary>
        public bool GetSingleEventFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, out PCMEventListEntry eventEntry, out bool moreEventsAvailable)
        {
            eventEntry = null;
            moreEventsAvailable = false;
            return false;
        }

        bool IPCMEventListDispatcher.GetSingleEventFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry eventEntry, out bool moreEventsAvailable)
        {
            eventEntry = null;
            moreEventsAvailable = false;
            return false;
        }

        /// <summary>
        /// Releases the same three references as Dispose and reports success.
        /// </summary>
        public bool StopEventListHandling(IPCMNavigatorStructureObject nso)
        {
            this.conPackUtilities = null;
            this.commHelper = null;
            this.eventTextResources = null;
            return true;
        }

        #region Events

        public event NewIEDEventsAvailableHandler OnNewIEDEventsAvailable;
        #endregion
        #endregion



        #region privat methods


        /// <summary>
        /// 
        /// This function will read the event Logs from the IED .
        /// </summary>
        /// <param name="events"> Event Logs </param>
        /// <returns> True on success . False on failure</returns>
        private bool ReadEventLogs(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events)
        {
            // Device access goes through refNso, which the constructor and InitEventListHandling
            // set; the nso argument only supplies the caption for timing messages.
            events = null;
            bool IsDeviceOnline = false;
            string deviceStation = "";
            DateTime dtStart = DateTime.Now;
            try
            {
                // Without a Station_Address property an empty station string is passed to the
                // read.
                if (refNso.Dso.HasProperty("Station_Address"))
                {
                    deviceStation = refNso.Dso.GetPropertyValue("Station_Address").ToString();
                }
                // The online check and the read happen under one lock, so two reads on this
                // instance cannot talk to the device at the same time.
                lock (lockDeviceOnline)
                {
                    IsDeviceOnline = commHelper.IsDeviceOnline(refNso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.EVT).Value;
                    if (IsDeviceOnline && commHelper.ModbusSession)
                    {
                        dtStart = DateTime.Now;
                        // Replaces EventListDescriptions with the raw device responses for the
                        // addresses gathered by InitEventListHandling; ParseEventLog reads them
                        // from there.
                        EventListDescriptions = commHelper.ReadEventFromIED(refNso, deviceStation, EventListAddr);
                        new PCMToolMessage("Total time taken to Read Events: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
                    }
                    else
                    {
                        if (IsDeviceOnline && !commHelper.ModbusSession)
                        {
                            new PCMToolMessage(resourceManager.GetString("iec103NotSupported"), Category.information, "", nso.Caption);
                            return false;
                        }
                        else
                        {
                            new PCMToolMessage(resourceManager.GetString("deviceOffline") + ". Hence aborting Read thread.", Category.exclamation, "", refNso.Caption);
                            return false;
                        }
                    }
                }

                // Parse The Event Logs.
                dtStart = DateTime.Now;
                // Parsing runs after the lock is released and only touches the responses stored
                // above.
                events = ParseEventLog(refNso);
                new PCMToolMessage("Total time taken to Parse Events: " + (DateTime.Now - dtStart).ToString(), Category.exclamation, "", nso.Caption, this);
            }
            catch (Exception ex)
            {
                // When refNso itself is missing, the error is rethrown as a plain Exception
                // instead of being reported as a message.
                if (refNso == null)
                    throw new Exception("IPCMNavigatorStructureObject null");

                new PCMToolMessage(resourceManager.GetString("errorInLogParsing") + " " + ex.Message, Category.exclamation, "", refNso.Caption);
                new PCMToolMessage(resourceManager.GetString("errorInLogParsing"), Category.error, "", refNso.Caption);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 
        /// This method maps the event logs to event discriptions and returns a copy of the result
        /// </summary>
        /// <param name="events">Events read from the IED </param>
        /// <returns> Mapped events </returns>
        private PCMEventListEntry[] MapEventLogs(IPCMNavigatorStructureObject nso, ref PCMEventListEntry[] events)
        {
            // The result is copied into a new array of the same length. The entries themselves are
            // shared with the mapped array, not duplicated.
            PCMEventListEntry[] eventClone = MapEventLog(nso, ref events);

            PCMEventListEntry[] mappedEventClone = new PCMEventListEntry[eventClone.Length];
            eventClone.CopyTo(mappedEventClone, 0);
            return mappedEventClone;
        }
        /// <summary>
        /// 
        /// This function Map the Event logs to Event Description
        /// </summary>
        /// <param name="allEvents">Events captured from the IED </param>
        /// <returns>Mapped events</returns>
        private PCMEventListEntry[] MapEventLog(IPCMNavigatorStructureObject nso, ref PCMEventListEntry[] allEvents)
        {
            if (allEvents == null)
            {
                // A null input yields an empty array, not null.
                return new PCMEventListEntry[0];
            }
            PCMEventListEntry[] mappedEvents = null;
            #region remove duplicate
            ArrayList tempList = new ArrayList();
            alreadySentEvents.Clear();
            foreach (PCMEventListEntry val in allEvents)
            {
                // The key joins the signal GUID with the timestamp ticks. Because GetUniqueGUID
                // derives the GUID from the text and the ticks, two reads of the same event
                // produce the same key, and only the first is kept.
                if (!alreadySentEvents.Contains(val.SignalGuid.ToString() + val.Timestamp.Ticks.ToString()))
                {
                    tempList.Add(val);
                    alreadySentEvents.Add(val.SignalGuid.ToString() + val.Timestamp.Ticks.ToString(), true);
                }
            }

            // shortEvents keeps the first occurrence of each key, in the original order.
            PCMEventListEntry[] shortEvents = new PCMEventListEntry[tempList.Count];

            for (int i = 0; i < shortEvents.Length; i++)
            {
                shortEvents[i] = (PCMEventListEntry)tempList[i];
            }
            #endregion

            #region Mapping of Events fetched to Files

            // When nso is null, mappedEvents stays null and null is returned.
            if (nso != null)
            {
                MapEventCodesToDescriptions(nso, shortEvents, out mappedEvents);
            }
            #endregion

            return mappedEvents;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the string with MD5, so characters outside ASCII become '?'.
        /// The 16-byte hash is written as 32 lowercase hex digits, a form the Guid string
        /// constructor accepts. The same input always yields the same GUID.
        /// </summary>
        private System.Guid GetUniqueGUID(String strvalve)
        {
            byte[] strHash;
            using (MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider())
            {
                strHash = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(strvalve));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < strHash.Length; i++)
                {
                    sb.AppendFormat("{0:x2}", strHash[i]);
                }
                return new Guid(sb.ToString());
            }
        }

        /// <summary>
        /// This function Parse the event log
        /// </summary>
        /// <returns> List of parsed events </returns>
        private PCMEventListEntry[] ParseEventLog(IPCMNavigatorStructureObject nso)
        {

            List<PCMEventListEntry> listParsedLogs = new List<PCMEventListEntry>();
            // Events whose text exactly matches one of these names, case included, are marked
            // internal; all others become process events.
            List<string> listOFNotNeededMessages = new List<string>() { "IRF", "Unit Ready", "Setting", "TCS Fault", "Memory Read Fail" };
            System.Guid EventGUID = new Guid();
            PCMEventType EventType;
            DateTime EventSataTime = DateTime.MinValue;
            string date = string.Empty;
            string time = string.Empty;
            string miliSecond = string.Empty;
            string miliSecond1 = string.Empty;

            // If the last read produced no responses, an empty array is returned.
            if (EventListDescriptions != null && EventListDescriptions.Count > 0)
            {
                foreach (EventList item in EventListDescriptions)
                {
                    // Each response is parsed on its own. A failure, such as a missing resource
                    // key or an invalid date, is reported and only that entry is skipped.
                    try
                    {
                        // Event Code value retrieved from the Event Description list 
                        // Event Bit Address captured from Device 
                        string val = eventList.GetString("ET" + string.Format("{0:00}", Convert.ToInt32(item.Response[3])) +
                             string.Format("{0:00}", Convert.ToInt32(item.Response[4])));
                        // Bytes 5, 6 and 7 form day.month.year. The year text must have two digits
                        // for the yy part of FORMAT.
                        date = item.Response[5].ToString() + "." + item.Response[6].ToString() + "." + item.Response[7].ToString();
                        new PCMToolMessage(val + " " + date, Category.exclamation);
                        // The milliseconds come from byte 11 (high) and byte 12 (low). Each is
                        // turned into hex text, the two are joined into one hex number, and that
                        // number is turned into decimal.
                        miliSecond = Convert.ToString((int)item.Response[12], 16);
                        miliSecond1 = Convert.ToString((int)item.Response[11], 16);
                        if (miliSecond1.Length == 1)
                        {
                            if (miliSecond.Length == 1)
                            {
                                // Both bytes are single hex digits, so a 0 is placed between them.
                                // For example, 3 and 5 give "305", which is hex 0x305, or 773.
                                miliSecond = miliSecond1+"0" + miliSecond;
                            }
                            else
                            {
                                if (miliSecond1.Equals("0"))
                                {
                                    // A zero high byte gives "00" plus the low byte. For example,
                                    // 0 and 0x2A give "002a", which is 42.
                                    miliSecond = miliSecond1 + "0" + miliSecond;
                                }
                                else
                                {
                                    // For example, high byte 3 and low byte 0xE7 give "03e7",
                                    // which is 999.
                                    miliSecond ="0"+ miliSecond1 + miliSecond;
                                }
                            }
                        }
                        else
                        {
                            miliSecond = miliSecond + miliSecond1;
                        }
                        int n = Convert.ToInt32(miliSecond, 16);
                        miliSecond = n.ToString();
                        // Pads to three digits for the fff part of FORMAT. For example, 42 becomes
                        // "042" and 5 becomes "005".
                        while (miliSecond.Length < 3)
                        {
                            miliSecond = "0" + miliSecond;
                        }
                        // Bytes 8, 9 and 10 are hour, minute and second.
                        time = item.Response[8].ToString() + ":" + item.Response[9].ToString() + ":" + item.Response[10].ToString() + "." + miliSecond;
                        string Datetime = date + ' ' + time;
                        // A value out of range or a wrong digit count throws a FormatException,
                        // which the catch below turns into a message for this entry.
                        EventSataTime = DateTime.ParseExact(Datetime, FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                        // The signal GUID is derived from the event text plus the timestamp ticks,
                        // which MapEventLog's duplicate check relies on.
                        EventGUID = GetUniqueGUID(val + EventSataTime.Ticks.ToString());
                        if (listOFNotNeededMessages.Contains(val))
                        {
                            EventType = PCMEventType.PCM_EVTTYPE_INTERNAL;
                        }
                        else
                        {
                            EventType = PCMEventType.PCM_EVTTYPE_PROCESSEVENT;
                        }
                        // Every entry is created with status ON and the device's own GUID. The
                        // event text becomes the signal name, and the three remaining text fields
                        // are single spaces.
                        PCMEventListEntry EventResult = new PCMEventListEntry(EventType,
                            PCMEventStatus.PCM_EVTSTATUS_ON, EventSataTime, new Guid(refNso.Dso.GuidValue.ToString()), EventGUID, val, " ", " ", " ");
                        listParsedLogs.Add(EventResult);
                    }

                    catch (Exception ex)
                    {
                        // Only the message is shown; the loop goes on with the next response.
                        new PCMToolMessage(ex.Message, Category.exclamation);
                    }

                }
            }
            return listParsedLogs.ToArray();
        }

        /// <summary>
        /// Loads the device type data and its text resources and passes each event through
        /// GetEventTexts. If loading fails, it returns false with an unmapped copy of the input.
        /// </summary>
        private bool MapEventCodesToDescriptions(IPCMNavigatorStructureObject nso, PCMEventListEntry[] shortEvents, out PCMEventListEntry[] mappedEvents)
        {

            bool mapResult = true;
            int index = 0;

            // if shortEvents is null then no events found, just return.
            if (shortEvents == null)
            {
                mappedEvents = new PCMEventListEntry[0];
                return mapResult;
            }

            mappedEvents = new PCMEventListEntry[shortEvents.Length];

            XmlDocument typeData = new XmlDocument();
            typeData.XmlResolver = null;
            ResourceManager typeDataTexts = null;

            try
            {
                // Either a missing type-data XML file or an exception while building the resource
                // manager lands in the catch block below.
                typeData.Load(ConPackUtilities.ConPackUtilities.GetADFilePath(nso));
                typeDataTexts = GetTypeDataResource(nso);
            }
            catch
            {
                if (refNso != null)
                {
                    new PCMToolMessage(resourceManager.GetString("noLanguageMapping"), Category.none, "", refNso.Caption);
                }
                // The file wasn't found
                mappedEvents = (PCMEventListEntry[])shortEvents.Clone();
                // A shallow clone, so the events are returned exactly as parsed.
                typeData = null;
                typeDataTexts = null;
                return false;
            }

            foreach (PCMEventListEntry eventToBeMapped in shortEvents)
            {
                PCMEventListEntry __event = eventToBeMapped;
                // Pumps pending Windows Forms messages once for each event processed.
                Application.DoEvents();

                // Retrieve the event texts from the mapped languagefiles.

                #region Mapping Events with Addresses
                try
                {
                    // GetEventTexts always returns true and leaves __event unchanged, so each
                    // event is stored exactly as ParseEventLog built it.
                    if (!GetEventTexts(ref typeData, ref typeDataTexts, ref __event, eventToBeMapped.SignalName))
                    {
                        if (refNso != null)
                        {
                            new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + eventToBeMapped.SignalName, Category.none, "", refNso.Caption);
                        }
                    }
                }
                catch
                {
                    // The description/event value pair isn't available for some reason
                    if (refNso != null)
                    {
                        new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + eventToBeMapped.SignalName, Category.none, "", refNso.Caption);
                    }
                }
                #endregion

                // Copy the stuff to the array.
                mappedEvents[index] = __event;
                // index only advances, so mappedEvents ends up in the same order and length as
                // shortEvents.
                index++;
            }

            // mapResult is never set to false, so the result after a successful load is true.
            return mapResult;
        }

        /// <summary>
        /// The event text is taken from the signal name, so no further texts are looked up.
        /// </summary>
        /// <param name="typeData">Device type data</param>
        /// <param name="typeDataTexts">Device type data text resources</param>
        /// <param name="iedEvent">Event to add text to</param>
        /// <param name="eventCode">Code of the event</param>
        /// <returns>Always true</returns>
        private bool GetEventTexts(ref XmlDocument typeData, ref ResourceManager typeDataTexts, ref PCMEventListEntry iedEvent, string eventCode)
        {
            // None of the arguments are read or changed.
            return true;
        }

        // this function translates the phases defined by IEC to the way that i needed in this event fetch .
        private string ParsePhasesIEC(string phases)
        {
            // Initialize
            string result = "";
            // Extract
            if (phases.Length == 10)
            {
                // Only inputs of exactly 10 characters are read, and only positions 1 to 4 are
                // used: 1 to 3 become L1 to L3 and 4 becomes N. Other lengths give an empty
                // string.
                for (int i = 1; i < 5; i++)
                {
                    // Do the separator.
                    if (result.Length > 0)
                    {
                        // Adds one comma when a later position from i to 4 is also set and the
                        // text doesn't already end in one. For example, "0101100000" gives "L1",
                        // then ",", then "L3", then ",N", which is "L1,L3,N".
                        for (int j = i; j < 5; j++)
                        {
                            if (phases[j] == '1' && result[result.Length - 1] != ',')
                            {
                                result += ",";
                                break;
                            }
                        }
                    }

                    // Do the index.
                    if (phases[i] == '1')
                    {
                        // The last one is 'N' for neutral
                        if (i == 4)
                        {
                            result += "N";
                        }
                        else
                        {
                            result += "L" + i.ToString();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This function creates resource manager of the IED
        /// </summary>
        /// <returns>
        /// Returns resource manager 
        /// </returns>
        private ResourceManager GetTypeDataResource(IPCMNavigatorStructureObject nso)
        {
            // Tries ad.resources in up to six folders and stops at the first one found. The first
            // two are under the AD modules file folder: the device's language and standard, then
            // EN/IEC. The next four are under the AD file folder: language and standard,
            // language/IEC, EN and standard, then EN/IEC.
            string resourceFile = "";

            try
            {
                resourceFile = Path.Combine(
                                    Path.Combine(
                                        Path.Combine(
                                            Path.Combine(Path.GetDirectoryName(
                                                                ConPackUtilities.ConPackUtilities.GetADModulesFilePath(nso)),
                                                    LANGUAGE_FILES_PATH),
                                                ConPackUtilities.ConPackUtilities.GetLanguage(nso)),
                                            ConPackUtilities.ConPackUtilities.GetStandard(nso)),
                                        RESOURCE_FILE_NAME);
                // If the language/standard folder under the modules path has no file, it falls
                // back to EN/IEC under the same path.
                if (!File.Exists(resourceFile))
                {
                    resourceFile = Path.Combine(
                                    Path.Combine(
                                        Path.Combine(
                                            Path.Combine(Path.GetDirectoryName(
                                                                ConPackUtilities.ConPackUtilities.GetADModulesFilePath(nso)),
                                                    LANGUAGE_FILES_PATH),
                                                "EN"),
                                            "IEC"),
                                        RESOURCE_FILE_NAME);

                    if (!File.Exists(resourceFile))
                    {
                        // Next it tries the same language/standard layout under the AD file's
                        // folder.
                        resourceFile = Path.Combine(
                            Path.Combine(
                                Path.Combine(
                                    Path.Combine(Path.GetDirectoryName(
                                                        ConPackUtilities.ConPackUtilities.GetADFilePath(nso)),
                                            LANGUAGE_FILES_PATH),
                                        ConPackUtilities.ConPackUtilities.GetLanguage(nso)),
                                    ConPackUtilities.ConPackUtilities.GetStandard(nso)),
                                RESOURCE_FILE_NAME);

                        if (!File.Exists(resourceFile))
                        {
                            // Keeps the device language but falls back to the IEC standard.
                            resourceFile = Path.Combine(
                                Path.Combine(
                                    Path.Combine(
                                        Path.Combine(Path.GetDirectoryName(
                                                            ConPackUtilities.ConPackUtilities.GetADFilePath(nso)),
                                                LANGUAGE_FILES_PATH),
                                            ConPackUtilities.ConPackUtilities.GetLanguage(nso)),
                                        "IEC"),
                                    RESOURCE_FILE_NAME);

                            if (!File.Exists(resourceFile))
                            {
                                // Keeps the standard but falls back to English.
                                resourceFile = Path.Combine(
                                    Path.Combine(
                                        Path.Combine(
                                            Path.Combine(Path.GetDirectoryName(
                                                                ConPackUtilities.ConPackUtilities.GetADFilePath(nso)),
                                                    LANGUAGE_FILES_PATH),
                                                "EN"),
                                            ConPackUtilities.ConPackUtilities.GetStandard(nso)),
                                        RESOURCE_FILE_NAME);
                            }
                            // The last candidate, EN/IEC, is used even if that file is also
                            // missing.
                            if (!File.Exists(resourceFile))
                            {
                                resourceFile = Path.Combine(
                                    Path.Combine(
                                        Path.Combine(
                                            Path.Combine(Path.GetDirectoryName(
                                                                ConPackUtilities.ConPackUtilities.GetADFilePath(nso)),
                                                    LANGUAGE_FILES_PATH),
                                                "EN"),
                                            "IEC"),
                                        RESOURCE_FILE_NAME);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new PCMToolException(ex);
                return null;
            }

            try
            {
                // Uses the file name without its extension ("ad") as the base name and the folder
                // of the chosen file as the search directory, with the default ResourceSet type.
                return ResourceManager.CreateFileBasedResourceManager(
                    Path.GetFileNameWithoutExtension(resourceFile), Path.GetDirectoryName(resourceFile), null);
            }
            catch (Exception ex)
            {
                new PCMToolException(ex);
                return null;
            }
        }

        /// <summary>
        /// Pumps pending Windows Forms messages each time the helper reports an update.
        /// </summary>
        private void commHelper_OnUpdateEvent(UpdateEventEventArgs e)
        {
            Application.DoEvents();
        }
        #endregion
    }
}
