/*
 * Turns a caller's parameter descriptions into device read and write jobs run through a
 * CommunicationHelper, and reports progress and results back through ParameterJobStatusEvent and
 * ParameterJobReadyEvent. A caller opens a session with BeginSession, starts a read or write job,
 * and closes with EndSession or Exit. The bulk job runs on a background thread and finishes in
 * ExternalJobReadyEvent. Parameters whose names end in _SG_ plus one character are kept out of the
 * bulk job and handled afterwards, one at a time, by ReadSGParameters, which switches the device's
 * edit setting group and blocks on a ManualResetEvent for each single-parameter job.
 * readWriteOrderDic maps job positions back to indexes in the caller's array, and the active
 * setting group is cached in the PD_IEDValue property table, where GetActiveSettingGroup and the
 * setting-group verb handlers read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Xml.Schema;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System.Threading;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using DRAVEVIO.PCM.Utility.Logging;

namespace ParameterDispatcher
{
    /// <summary>
    /// All state is per instance. One CommunicationHelper (commHelp) serves every job, and its
    /// ready and status handlers are replaced before each job starts, so results are routed to
    /// whichever handler pair was set last. The setting-group helpers start a job and then block on
    /// mre, readMre or writeMre until a handler signals.
    /// </summary>
    public class ParameterDispatcher : IPCMParameterDispatcher_v13
    {
        #region Constructors

        /// <summary>
        /// Constructor 
        /// </summary>
        public ParameterDispatcher()
        {
            // All four events start unsignalled. Each helper calls Reset before it starts its job
            // and WaitOne after it, so a signal left over from an earlier job is discarded rather
            // than counted.
            mre = new ManualResetEvent(false);
            beginMre = new ManualResetEvent(false);
            readMre = new ManualResetEvent(false);
            writeMre = new ManualResetEvent(false);
        }

        /// <summary>
        /// Constructor with navigator structure
        /// </summary>
        /// <param name="nso"></param>
        public ParameterDispatcher(IPCMNavigatorStructureObject nso)
        {
            // Resolves the owning IED node by walking up the parents. GetParentIEDNso gives null
            // when no IED is found. BeginSession later overwrites this field with its own nso.
            iedNavigatorStructureObject = GetParentIEDNso(nso);
            mre = new ManualResetEvent(false);
            beginMre = new ManualResetEvent(false);
            readMre = new ManualResetEvent(false);
            writeMre = new ManualResetEvent(false);
        }

        #endregion //Constructors

        #region External Communication and Events

        /// <summary>
        /// Raised when a parameter job is ready.
        /// </summary>
	    public event ParameterJobReadyEventHandler ParameterJobReadyEvent;

        /// <summary>
        /// Raised when the status of a parameter job changes.
        /// </summary>
	    public event ParameterJobStatusEventHandler ParameterJobStatusEvent;

        #endregion

        #region Constants

        #endregion // Constants

        #region Private Members

        /// <summary>
        /// When true, prompts are replaced by log messages or exceptions, and Exit treats the store
        /// prompt as answered Yes.
        /// </summary>
        private bool _silentMode = false;
        /// <summary>
        /// True only around the BeginSession call inside GetActiveSettingGroup. It makes
        /// BeginSession skip the order-code mismatch dialog during that background query.
        /// </summary>
        private bool activeSGQueryOnGoing;
        /// <summary>
        /// Signalled by SGSettingReadyEvent and SGSettingEditGroupStatusEvent. The setting-group
        /// control helpers (edit group, active group, number of groups, commit state) wait on it
        /// and then read jobStatus and jobDesc.
        /// </summary>
        private ManualResetEvent mre;
        private ManualResetEvent beginMre;
        /// <summary>
        /// Paired with readJobStatus and readJobDesc. ReadParameter waits on it for its
        /// single-parameter read.
        /// </summary>
        private ManualResetEvent readMre;
        /// <summary>
        /// Paired with writeJobStatus and writeJobDesc. WriteParameter waits on it for its
        /// single-parameter write.
        /// </summary>
        private ManualResetEvent writeMre;
        private MODBUSSerialCommunicationWrapper communicationWrapper;
        private IPCMNavigatorStructureObject iedNavigatorStructureObject;
        /// <summary>
        /// Volatile because the job handlers write these fields on the thread that raises the
        /// helper's events. The blocked helper method reads them after its WaitOne returns.
        /// </summary>
        private volatile PCMParameterDescription[] jobDesc;
        private volatile PCMParameterDescription[] readJobDesc;
        private volatile PCMParameterDescription[] writeJobDesc;
        private volatile ParameterJobStatus jobStatus;
        private volatile ParameterJobStatus readJobStatus;
        private volatile ParameterJobStatus writeJobStatus;
        /// <summary>
        /// Created by BeginSession and set to null by EndSession. Every job starter and helper
        /// dereferences it, so a job needs an open session. ReadActiveSettingGroup is the only
        /// method that creates one on demand.
        /// </summary>
        private CommunicationHelper commHelp;
        /// <summary>
        /// Assigned only in the offline fallback of GetActiveSettingGroup. SettingGroupVerb_Click
        /// and RootVerb_Popup use it directly and rely on that assignment having happened.
        /// </summary>
        private IParameterDataServer iParameterDataServer;
        private IPCMKernel kernel;
        /// <summary>
        /// Names of the current job that end in _SG_ plus one character; ReadSGParameters handles
        /// these after the bulk job. The field is set to null when there are none, and
        /// ExternalJobReadyEvent tests for null to skip the setting-group pass.
        /// </summary>
        private List<string> readSGParameters;
        /// <summary>
        /// Every parameter of the current job, in the order ReadSGParameters walks them. Its Count
        /// is the total sent with each status event. ExternalJobReadyEvent sets it to null once the
        /// job is delivered.
        /// </summary>
        private List<IEC61850ParameterDescription> readAllParameters;
        /// <summary>
        /// Position of the next status report within the job. ExternalStatusEvent advances it after
        /// every report, ReadSGParameters advances it once per SG parameter, and RetryParameterJob
        /// moves it back by one. It is the key into readWriteOrderDic.
        /// </summary>
        private int readParametersCounter;
        /// <summary>
        /// Set by both write starters and cleared only by Exit. While it is true,
        /// ExternalJobReadyEvent commits and records lastWriteMoment, and this also applies to
        /// ready events of read jobs started after a write.
        /// </summary>
        private bool sendFlag;
        /// <summary>
        /// Set when SetEditSettingGroup sees Finished. When no write is pending, Exit uses it to
        /// decide whether to reserve edit group 1 and release it with rejectChanges true.
        /// </summary>
        private bool readFlag;
        /// <summary>
        /// Set only by a successful WriteParameter and reset at the start of the three-argument
        /// write job. Together with sendFlag it makes Exit offer to store the changes.
        /// </summary>
        private bool paramWritten;
        /// <summary>
        /// DateTime.Now.Ticks taken when a ready event runs with sendFlag set.
        /// StartParameterReadJob compares the current time against it.
        /// </summary>
        private long lastWriteMoment;
        /// <summary>
        /// True when a read job starts within 5 seconds of lastWriteMoment.
        /// </summary>
        private bool readBack;

        /// <summary>
        /// The outer key is the IED node's GuidValue, the inner key a child node's GuidValue, and
        /// the value says whether that node has setting groups. HasSettingGroups reads the map, and
        /// GetActiveGroupParameters replaces the whole map with the result of its reflective call.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, bool>> settingGroupHash = new Dictionary<Guid, Dictionary<Guid, bool>>();
        /// <summary>
        /// Static, so every instance shares one lookup of localized strings from the executing
        /// assembly. ResourceManager.GetString returns null for a key it does not find.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ParameterDispatcher.Dyn_ParameterDispatcher", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Starts true so the first GetActiveSettingGroup call pings the device. That method sets
        /// it false whenever it fails to read a valid group from the device and true when it
        /// succeeds.
        /// </summary>
        private bool isOnline = true;
        /// <summary>
        /// Maps a job position to the index of that parameter in the caller's description array.
        /// Positions are 0-based, with non-SG parameters first and SG parameters after them. Status
        /// handlers use the map so their reports name the caller's row.
        /// </summary>
        private Dictionary<int, int> readWriteOrderDic = new Dictionary<int, int>();
        /// <summary>
        /// Names whose type is an enumeration or boolean with exactly two choices.
        /// ExternalJobReadyEvent rewrites their True/False results as "1"/"0" and then empties the
        /// list.
        /// </summary>
        private List<string> possibleBooleanParameterList = new List<string>();
        /// <summary>
        /// Names whose format is the dotted IP pattern. Their values go through
        /// CleanIPAddressLeadingZeros, on write before sending and on read when results arrive.
        /// Names are only added, never removed, so the list carries over between jobs.
        /// </summary>
        private List<string> ipParameterList = new List<string>();
        private string caption = "Settings";

        #endregion // Private Members

        public const string APPLICATION_DESIGNS_PATH = "Application Designs";

        /// <summary>
        /// Holds the thread started by StartReading. Unlike the job threads, it is not marked
        /// IsBackground.
        /// </summary>
        public Thread ReaderThread;

        #region Public Methods

        /// <summary>
        /// BeginSession is called before parameterjob is activated. Can be used for e.g. initializations.
        /// </summary>
        /// <param name="nso">Navigator object that invoked the session</param>
        public void BeginSession(IPCMNavigatorStructureObject nso)
        {
            // Logs entry into the session with the time of day down to milliseconds.
            DateTime now = DateTime.Now;
            new PCMToolMessage("Enter in Begin Session" + now.Hour + "H " + now.Minute + "M " + now.Second + "s " + now.Millisecond + "ms");
            
            // Nullable online state. Null means the helper could not tell, and the check below
            // treats it like offline.
            bool? b = false;
            // Assigned before the null check, so a null nso also clears the node that EndSession
            // and the setting-group helpers use.
            iedNavigatorStructureObject = nso;

            if (nso == null)
            {
                throw new BeginSessionCancelledException();
            }

            // A new helper for each session. Handlers registered on an earlier helper go away with
            // it.
            commHelp = new CommunicationHelper();
            b = commHelp.IsDeviceOnline(nso, ConPackUtilities.ConnPackDispatcher.PST);

            // Offline or unknown cancels the session: the caller receives
            // BeginSessionCancelledException and PST is not marked ongoing.
            if (b == null || !Convert.ToBoolean(b))
            {
                throw new BeginSessionCancelledException();
            }

            // Only Modbus sessions continue. A device that is online without a Modbus session gets
            // an error message with the iec103NotSupported text before the session is cancelled.
            if (Convert.ToBoolean(b) && !commHelp.ModbusSession)
            {
                new PCMToolMessage(resourceManager.GetString("iec103NotSupported"), Category.Error, "", nso.Caption);
                throw new BeginSessionCancelledException();
            }
            
            // Order code mismatch is not reported while CRW is ongoing.
            if (!ConPackUtilities.IsCRWOngoing(nso) && !activeSGQueryOnGoing && ConPackUtilities.IsOrderCodeMismatch(nso))
            {
                // Reached only when neither CRW nor the active-SG query is running. The dialog is
                // owned by the process's main window. No cancels the session; Yes goes on to mark
                // PST ongoing.
                new PCMToolMessage("Order code mismatch.", Category.Warning, "", nso.Caption);
                DialogResult res = MessageBox.Show(new WindowWrapper(Process.GetCurrentProcess().MainWindowHandle), "Order code mismatch. Do you want to proceed?", nso.Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (res == DialogResult.No)
                {
                    throw new BeginSessionCancelledException();
                }
            }

            // PST is marked ongoing only after every check has passed. EndSession and Exit clear
            // it again.
            ConPackUtilities.SetPSTOngoing(nso, true);
        }

        /// <summary>
        /// EndSession is called after parameterjob is activated. Can be used for e.g. cleanup.
        /// </summary>
        public void EndSession()
        {
            DateTime now = DateTime.Now;
            // Logs exit with the time of day down to milliseconds.
            new PCMToolMessage("Enter in End Session" + now.Hour + "H " + now.Minute + "M " + now.Second + "s " + now.Millisecond + "ms");
                        
            // With commHelp set to null, any later job, stop, skip or retry call needs a new
            // BeginSession first.
            commHelp = null;
            ConPackUtilities.SetPSTOngoing(iedNavigatorStructureObject, false);
        }
        
        /// <summary>
		/// Method StartParameterJob starts a job to write concept specific parameters.
		/// </summary>
		public void StartParameterWriteJob(PCMParameterDescription[] description, ParameterJobControl jobControl)
        {
            // iec61850Descriptions collects only non-SG parameters, which go to the bulk job. SG
            // parameters are only recorded by name here and are handled after the job by
            // ReadSGParameters.
            List<IEC61850ParameterDescription> iec61850Descriptions = new List<IEC61850ParameterDescription>();
            readSGParameters = new List<string>();
            readAllParameters = new List<IEC61850ParameterDescription>();

            Dictionary<string, int> counterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempCounterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempDic = new Dictionary<string, int>();

            // Cleared in place, whereas the read starters create a new dictionary. Either way, no
            // mapping from the previous job survives.
            readWriteOrderDic.Clear();
                        
            try
            {
                // The result is discarded and any exception swallowed.
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch
            {
            }

            // Reset so the first status report of the job maps to position 0.
            readParametersCounter = 0;

            for (int i = 0; i < description.Length; i++)
            {
                IEC61850ParameterDescription iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc.Name = description[i].Name;
                // The functional constraint is looked up with true here, the flag the write paths
                // pass; the read paths pass false.
                iec61850Desc.FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(description[i].Name, true, iedNavigatorStructureObject);
                iec61850Desc.Value = description[i].Value;

                // Added second parameter to exclude setting groups.
                if (description[i].Name.Length > 5 && string.Compare(description[i].Name.Substring(description[i].Name.Length - 5, 4), "_SG_", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Matches names whose last five characters are _SG_ plus one character.
                    // Example: for Pickup_SG_3, Length−5 points at the underscore and the four
                    // characters compared are _SG_, case-insensitively. Names of five characters
                    // or fewer never match.
                    readSGParameters.Add(description[i].Name);
                }
                else
                {
                    iec61850Descriptions.Add(iec61850Desc);
                }

                // readAllParameters keeps the caller's order with SG and non-SG entries mixed.
                // ReadSGParameters expects the bulk results to come back in the same relative
                // order as the non-SG entries here.
                readAllParameters.Add(iec61850Desc);

                // tempDic gives each occurrence of a name its own key: the first A maps to its
                // index, the second to "A_1", the third to "A_2". tempCounterDic counts the
                // repeats. For names [A, B, A] the result is A→0, B→1, A_1→2, and tempCounterDic
                // holds A→1.
                if (!tempDic.ContainsKey(description[i].Name))
                {
                    tempDic.Add(description[i].Name, i);
                }
                else
                {
                    if (tempCounterDic.ContainsKey(description[i].Name))
                    {
                        tempCounterDic[description[i].Name] = tempCounterDic[description[i].Name] + 1;
                        tempDic.Add(description[i].Name + "_" + tempCounterDic[description[i].Name], i);
                    }
                    else
                    {
                        tempCounterDic.Add(description[i].Name, 1);
                        tempDic.Add(description[i].Name + "_1", i);
                    }
                }
            }

            // counterDic tracks only names that occur more than once, counting how many of their
            // occurrences have already been given a job position.
            foreach (string str in tempCounterDic.Keys)
            {
                counterDic.Add(str, 0);
            }

            // j is the job position. Non-SG parameters take positions first, then SG parameters,
            // which matches the order in which ExternalStatusEvent and ReadSGParameters advance
            // readParametersCounter.
            int j = 0;
            foreach (IEC61850ParameterDescription desc in iec61850Descriptions)
            {
                // In this write path, the first occurrence of a repeated name only sets its
                // counter to 1 and adds no entry for j. Later occurrences map to name_1, name_2
                // and so on. Status handlers report a position without an entry as
                // description.Length − 1.
                if (counterDic.ContainsKey(desc.Name))
                {
                    if (counterDic[desc.Name] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[desc.Name + "_" + counterDic[desc.Name]]);
                        counterDic[desc.Name] = counterDic[desc.Name] + 1;
                    }
                    else
                    {
                        counterDic[desc.Name] = 1;
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[desc.Name]);
                }
                j++;
            }

            // SG parameters continue the numbering after the bulk ones, in readSGParameters order.
            foreach (string str in readSGParameters)
            {
                if (counterDic.ContainsKey(str))
                {
                    if (counterDic[str] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[str + "_" + counterDic[str]]);
                        counterDic[str] = counterDic[str] + 1;
                    }
                    else
                    {
                        counterDic[str] = 1;
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[str]);
                }
                j++;
            }
            
            try
            {
                // Null rather than an empty list is what ExternalJobReadyEvent tests to skip the
                // setting-group pass.
                if (readSGParameters.Count == 0)
                {
                    readSGParameters = null;
                }
            }
            catch
            {
            }

            IEC61850ParameterDescription[] iParam = iec61850Descriptions.ToArray();

            // Marks the session as a writing one, so ExternalJobReadyEvent commits instead of
            // releasing.
            sendFlag = true;

            // When there are no bulk parameters, no helper job starts. StartReading raises a
            // Completed ready event with an empty array, so the setting-group pass in
            // ExternalJobReadyEvent still runs. An empty description array ends up delivering an
            // empty result.
            if (iParam == null || iParam.Length == 0)
            {
                StartReading();
                return ;
            }

            // The message under the parameter line is logged once for each parameter.
            new PCMToolMessage("Passing following parameters to communicationWrapper:");
            foreach (IEC61850ParameterDescription param in iParam)
            {
                new PCMToolMessage("Name: " + param.Name + ", Desc: " + param.Description + ", Value:" + param.Value.ToString());
                new PCMToolMessage("Setting Group parameters were not included in listing.");
            }
            
            // Routes the bulk job's results to ExternalJobReadyEvent and ExternalStatusEvent. The
            // setting-group helpers later replace these handlers for their single-parameter jobs.
            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(ExternalJobReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(ExternalStatusEvent);

            // The job runs on a background thread, so this call returns at once and the thread
            // does not keep the process alive. The outcome arrives through the handlers set above.
            new Thread(()=>{ commHelp.StartParameterWriteJob(iParam, jobControl); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Method StartParameterJob starts a job to read concept specific parameters.
        /// </summary>
        public void StartParameterReadJob(PCMParameterDescription[] description, ParameterJobControl jobControl)
        {
            long currentTime = System.DateTime.Now.Ticks;
            // lastWriteMoment stays 0 until a write completes, so before the first write the
            // difference equals the whole tick count and readBack is false.
            long difference = currentTime - lastWriteMoment;

            // 5 seconds in 100 nanosecond intervals
            if (difference < 50000000L)
            {
                // Example: a read that starts 3 s after the write gives a difference of 30,000,000
                // ticks, which is below the 50,000,000 limit.
                readBack = true;
            }
            else
            {
                readBack = false;
            }

            // Same bookkeeping as the two-argument write starter, except that values are set to
            // null and the functional constraint is looked up with false.
            List<IEC61850ParameterDescription> iec61850Descriptions = new List<IEC61850ParameterDescription>();
            readSGParameters = new List<string>();
            readAllParameters = new List<IEC61850ParameterDescription>();

            Dictionary<string, int> counterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempCounterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempDic = new Dictionary<string, int>();

            // A new dictionary, so the map only holds positions of this job.
            readWriteOrderDic = new Dictionary<int, int>();
                        
            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch
            {
            }

            readParametersCounter = 0;

            for (int i = 0; i < description.Length; i++)
            {
                IEC61850ParameterDescription iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc.Name = description[i].Name;
                iec61850Desc.FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(description[i].Name, false, iedNavigatorStructureObject);
                // A null value is what later makes ReadSGParameters read, rather than write, a
                // deferred SG parameter.
                iec61850Desc.Value = null;

                // Added second parameter to exclude setting groups.
                if (description[i].Name.Length > 5 && string.Compare(description[i].Name.Substring(description[i].Name.Length - 5, 4), "_SG_", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    readSGParameters.Add(description[i].Name);
                }
                else
                {
                    iec61850Descriptions.Add(iec61850Desc);
                }

                readAllParameters.Add(iec61850Desc);

                if (!tempDic.ContainsKey(description[i].Name))
                {
                    tempDic.Add(description[i].Name, i);
                }
                else
                {
                    if (tempCounterDic.ContainsKey(description[i].Name))
                    {
                        tempCounterDic[description[i].Name] = tempCounterDic[description[i].Name] + 1;
                        tempDic.Add(description[i].Name + "_" + tempCounterDic[description[i].Name], i);
                    }
                    else
                    {
                        tempCounterDic.Add(description[i].Name, 1);
                        tempDic.Add(description[i].Name + "_1", i);
                    }
                }
            }

            foreach (string str in tempCounterDic.Keys)
            {
                counterDic.Add(str, 0);
            }

            int j = 0;
            // Unlike the write paths, the first occurrence of a repeated name is also mapped, to
            // its plain key. For [A, B, A] the map becomes 0→0, 1→1, 2→2: the second A uses key
            // "A_1", whose index is 2.
            foreach (IEC61850ParameterDescription desc in iec61850Descriptions)
            {
                if (counterDic.ContainsKey(desc.Name))
                {
                    if (counterDic[desc.Name] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[desc.Name + "_" + counterDic[desc.Name]]);
                        counterDic[desc.Name] = counterDic[desc.Name] + 1;
                    }
                    else
                    {
                        counterDic[desc.Name] = 1;
                        readWriteOrderDic.Add(j, tempDic[desc.Name]);
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[desc.Name]);
                }
                j++;
            }

            // SG parameters take the positions after the bulk ones.
            foreach (string str in readSGParameters)
            {
                if (counterDic.ContainsKey(str))
                {
                    if (counterDic[str] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[str + "_" + counterDic[str]]);
                        counterDic[str] = counterDic[str] + 1;
                    }
                    else
                    {
                        counterDic[str] = 1;
                        readWriteOrderDic.Add(j, tempDic[str]);
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[str]);
                }
                j++;
            }

            IEC61850ParameterDescription[] iParam = iec61850Descriptions.ToArray();

            try
            {
                if (readSGParameters.Count == 0)
                {
                    readSGParameters = null;
                }
            }
            catch
            {
            }

            // With no bulk parameters, StartReading stands in for the job so the SG parameters are
            // still read.
            if (iParam == null || iParam.Length == 0)
            {
                StartReading();
                return;
            }

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(ExternalJobReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(ExternalStatusEvent);

            // Background thread, with results delivered through ExternalJobReadyEvent and
            // ExternalStatusEvent.
            new Thread(() => { commHelp.StartParameterReadJob(iParam, jobControl); }) { IsBackground = true }.Start();
        }

        private void StartReading()
        {
            // Runs Reader on a new thread, so the ready event is raised off the caller's thread as
            // it would be for a real job.
            ReaderThread = new Thread(Reader);
            ReaderThread.Start();
        }

        private void Reader()
        {
            try
            {
                // Acts as a bulk job that completed with no results, so ExternalJobReadyEvent goes
                // straight to the setting-group pass. Any exception is swallowed, and in that case
                // no ready event comes from this path.
                ExternalJobReadyEvent(ParameterJobStatus.Completed, new IEC61850ParameterDescription[0]);
            }
            catch
            {
            }
        }

        public void StopParameterJob()
        {
            // Passes the request to the session's helper and needs an open session.
            commHelp.StopParameterJob();
        }

        public void SkipParameterJob()
        {
            commHelp.SkipParameterJob();
        }

        // Retry logic implemented for all the communication tools.
        public void RetryParameterJob()
        {
            // The decrement undoes ExternalStatusEvent's increment for the failed attempt, so the
            // retried parameter's next report maps to the same caller index. Example: after a
            // failure at position 2 the counter is 3; the retry moves it back to 2.
            commHelp.RetryParameterJob();
            readParametersCounter--;
        }
                
        #endregion

        #region Internal Communication

        private void SGParameterReadReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Ready handler for ReadParameter. It stores the final status and results and releases
            // the waiting ReadParameter.
            readJobStatus = status;
            readJobDesc = description;
            readMre.Set();
        }

        private void SGParameterReadStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Status handler for ReadParameter. It forwards progress to the caller's status event
            // using the current position, and releases readMre early on any status that is neither
            // Ongoing nor one of the three listed first.
            switch (status)
            {
                case (ParameterJobStatus.NoneAvailable):
                case (ParameterJobStatus.Warning):
                case (ParameterJobStatus.Finished):
                    {
                        // These statuses are forwarded with the raw counter and do not release the
                        // waiter. A Finished job is released by SGParameterReadReadyEvent.
                        ParameterJobStatusEvent(status, description, readParametersCounter, readAllParameters.Count);
                        break;
                    }

                default:
                    {
                        if (ParameterJobStatusEvent != null)
                        {
                            // Translates the job position to the caller's array index. Without a
                            // mapping, the last index of the current description array is
                            // reported.
                            if(readWriteOrderDic.ContainsKey(readParametersCounter))
                            {
                                ParameterJobStatusEvent(status, description, readWriteOrderDic[readParametersCounter], readAllParameters.Count);                    
                            }
                            else
                            {
                                ParameterJobStatusEvent(status, description, description.Length-1, readAllParameters.Count);                    
                            }
                            
                        }

                        readJobStatus = status;
                        readJobDesc = description;

                        // With no listener, the read is aborted: ReadParameter sees
                        // SequenceAborted and throws.
                        if (ParameterJobStatusEvent == null)
                        {
                            readJobStatus = ParameterJobStatus.SequenceAborted;
                            commHelp.StopParameterJob();
                            readMre.Set();
                        }

                        // Ongoing means more reports will follow, so the waiter stays blocked.
                        if (status == ParameterJobStatus.Ongoing)
                        {
                            break;
                        }
                        
                        // Any other status ends the job and wakes ReadParameter, which then
                        // returns null because it only returns a value for Finished.
                        commHelp.StopParameterJob();
                        readMre.Set();

                        break;
                    }
            }

        }

        private void InternalParameterReadStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Same waiting logic as SGParameterReadStatusEvent, but nothing is forwarded to the
            // caller's status event.
            switch (status)
            {
                case (ParameterJobStatus.NoneAvailable):
                case (ParameterJobStatus.Warning):
                case (ParameterJobStatus.Finished):
                    break;

                default:
                    {
                        readJobStatus = status;
                        readJobDesc = description;

                        if (ParameterJobStatusEvent == null)
                        {
                            readJobStatus = ParameterJobStatus.SequenceAborted;
                            commHelp.StopParameterJob();
                            readMre.Set();
                        }

                        if (status == ParameterJobStatus.Ongoing)
                        {
                            break;
                        }

                        commHelp.StopParameterJob();
                        readMre.Set();

                        break;
                    }
            }

        }
        

        private void SGParameterWriteReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Ready handler for WriteParameter when internalWrite is false. It stores status and
            // results and releases writeMre.
            writeJobStatus = status;
            writeJobDesc = description;
            writeMre.Set();
        }

        private void InternalParameterWriteReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Ready handler for WriteParameter when internalWrite is true. It behaves the same as
            // the SG write ready handler.
            writeJobStatus = status;
            writeJobDesc = description;
            writeMre.Set();
        }

        private void SGParameterWriteStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Mirrors SGParameterReadStatusEvent for writes, forwarding progress through
            // readWriteOrderDic.
            switch (status)
            {
                case (ParameterJobStatus.NoneAvailable):
                case (ParameterJobStatus.Warning):
                case (ParameterJobStatus.Finished):
                    {
                        ParameterJobStatusEvent(status, description, readParametersCounter, readAllParameters.Count);
                        break;
                    }

                default:
                    {
                        if (ParameterJobStatusEvent != null)
                        {
                            if (readWriteOrderDic.ContainsKey(readParametersCounter))
                            {
                                ParameterJobStatusEvent(status, description, readWriteOrderDic[readParametersCounter], readAllParameters.Count);  
                            }
                            else
                            {
                                ParameterJobStatusEvent(status, description, description.Length-1, readAllParameters.Count);  
                            }
                        }

                        writeJobStatus = status;
                        writeJobDesc = description;

                        // With no listener, the status becomes SequenceAborted, so WriteParameter
                        // throws once it wakes. It wakes at the common stop-and-release below
                        // unless the status was Ongoing.
                        if (ParameterJobStatusEvent == null)
                        {
                            writeJobStatus = ParameterJobStatus.SequenceAborted;
                        }

                        if (status == ParameterJobStatus.Ongoing)
                        {
                            break;
                        }

                        commHelp.StopParameterJob();
                        writeMre.Set();

                        break;
                    }
            }
        }

        private void InternalParameterWriteStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Silent variant for internal writes. With no listener, it releases writeMre at once
            // with SequenceAborted, and then still stops the job and signals again unless the
            // status is Ongoing.
            switch (status)
            {
                case (ParameterJobStatus.NoneAvailable):
                case (ParameterJobStatus.Warning):
                case (ParameterJobStatus.Finished):
                    break;

                default:
                    {
                        writeJobStatus = status;
                        writeJobDesc = description;

                        if (ParameterJobStatusEvent == null)
                        {
                            writeJobStatus = ParameterJobStatus.SequenceAborted;
                            writeMre.Set();
                        }

                        if (status == ParameterJobStatus.Ongoing)
                        {
                            break;
                        }

                        commHelp.StopParameterJob();
                        writeMre.Set();

                        break;
                    }
            }


        }
                

        private void SGSettingReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
        {
            // Ready handler shared by all setting-group control helpers. It stores into jobStatus
            // and jobDesc and releases mre.
            jobStatus = status;
            jobDesc = description;
            mre.Set();
        }

        private void SGSettingEditGroupStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Status handler for the same helpers. It ignores Completed but treats Finished like
            // any other non-Ongoing status, storing it and releasing mre, so those helpers can be
            // woken on Finished by either handler.
            switch (status)
            {
                case (ParameterJobStatus.NoneAvailable):
                case (ParameterJobStatus.Warning):
                case (ParameterJobStatus.Completed):
                    break;

                default:
                    {
                        jobStatus = status;
                        jobDesc = description;

                        if (status == ParameterJobStatus.Ongoing)
                        {
                            break;
                        }

                        mre.Set();
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Main event for parameter client
        /// </summary>
        /// <param name="status"></param>
        /// <param name="readydescriptions"></param>
        private void ExternalJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] readydescriptions)
        {
            // Starts from the bulk job's results. When SG parameters were deferred, these are
            // replaced by the merged list from ReadSGParameters, which also performs the SG reads
            // or writes.
            PCMParameterDescription[] descriptions = readydescriptions;

            // Get set setting groups, if read was triggered from Write to Device.
            try
            {
                if (readSGParameters != null)
                {
                    descriptions = ReadSGParameters(readydescriptions).ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any setting-group failure, including a reserved edit group, ends the job as
                // Failed. The user is warned with a dialog or, in SilentMode, with a log message.
                new PCMToolMessage("Getting of SG parameters failed in External eventhandler. " + ex.Message);
                new PCMToolMessage(resourceManager.GetString("editSGReserved"), Category.Exception, "", iedNavigatorStructureObject.Caption);

                if (!SilentMode)
                {
                    MessageBox.Show(resourceManager.GetString("editSGReserved"), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    new PCMToolMessage(resourceManager.GetString("editSGReserved"), Category.Warning, "", iedNavigatorStructureObject.Caption, this);
                }

                // Falls back to the descriptions built when the job started, so the caller gets
                // back its requested entries instead of results.
                descriptions = readAllParameters.ToArray();

                PCMParameterDescription[] descrips = new PCMParameterDescription[descriptions.Length];
                
                if (possibleBooleanParameterList != null && possibleBooleanParameterList.Count > 0)
                {
                    for (int j = 0; j < descriptions.Length; j++)
                    {
                        descrips[j] = descriptions[j];
                        try
                        {
                            // Example: a two-choice parameter whose value prints as "TRUE" is
                            // returned as "1", and "false" as "0"; other values pass through
                            // unchanged. An exception on one entry skips only that entry.
                            if (possibleBooleanParameterList.Contains(descriptions[j].Name) && descriptions[j].Value != null)
                            {
                                if (string.Compare(descriptions[j].Value.ToString(), "True", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    descrips[j].Value = "1";
                                }
                                else if (string.Compare(descriptions[j].Value.ToString(), "False", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    descrips[j].Value = "0";
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    possibleBooleanParameterList.Clear();
                }
                else
                {
                    descrips = descriptions;
                }

                if (ParameterJobReadyEvent != null)
                {
                    // The caller receives Failed here, whatever status the bulk job itself had.
                    ParameterJobReadyEvent(ParameterJobStatus.Failed, descrips);
                }
                
                try
                {
                    // SilentMode is forced on around the release so it runs without prompts, then
                    // restored.
                    bool temp = SilentMode;
                    SilentMode = true;
                    if (!CommitSettingGroup(true))
                    {
                        MessageBox.Show(resourceManager.GetString("commitFailed"), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    SilentMode = temp;
                }
                catch
                {
                }

                // Returns before the active-group caching and the commit or release below.
                return;
            }

            PCMParameterDescription[] descs = new PCMParameterDescription[descriptions.Length];

            // && binds tighter than ||, so the conversion loop runs when either list has entries.
            if (possibleBooleanParameterList != null && possibleBooleanParameterList.Count > 0 || ipParameterList != null && ipParameterList.Count>0)
            {
                for (int i = 0; i < descriptions.Length; i++)
                {
                    descs[i] = descriptions[i];

                    try
                    {
                        if (possibleBooleanParameterList != null && possibleBooleanParameterList.Contains(descriptions[i].Name) && descriptions[i].Value != null)
                        {
                            if (string.Compare(descriptions[i].Value.ToString(), "True", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                descs[i].Value = "1";
                            }
                            else if (string.Compare(descriptions[i].Value.ToString(), "False", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                descs[i].Value = "0";
                            }
                        }
                        

                        //set IP address in proper format
                        if(ipParameterList != null && ipParameterList.Contains(descriptions[i].Name))
                        {
                            // IP-format results are normalized with CleanIPAddressLeadingZeros. A
                            // null value throws inside the try, and that entry is left as
                            // received.
                            descs[i].Value = ConPackUtilities.CleanIPAddressLeadingZeros(descriptions[i].Value.ToString());
                        }
                    }
                    catch
                    {
                    }
                }

                // The two-choice list is emptied after each job, while ipParameterList is kept.
                possibleBooleanParameterList.Clear();
            }
            else
            {
                descs = descriptions;
            }

            // With readSGParameters null, any later ready event skips the setting-group pass until
            // a new job sets it again.
            readAllParameters = null;
            readSGParameters = null;
            descriptions = null;

            // Store the active setting group read from the device.

            try
            {
                bool changed = false;
                foreach (PCMParameterDescription desc1 in descs)
                {
                    // Looks for the active-group attribute among results that did not fail and
                    // have a value. Its value is stored as IEDSelectedSG in the PD_IEDValue table,
                    // and the table and property are created if missing.
                    if (string.Compare(desc1.Name, GetActiveSGSelectionAttributeName(), StringComparison.InvariantCultureIgnoreCase) == 0
                        && desc1.Status != ParameterJobStatus.Failed && desc1.Value != null)
                    {
                        bool silent = false;
                        // The comparison runs before the store below. GetActiveSettingGroup(null)
                        // therefore returns the previously cached group, or asks the device when
                        // nothing was cached. Any difference raises SettingGroupChanged once,
                        // after the loop.
                        silent = IsSettingGroupChanged(desc1.Name, desc1.Value.ToString());

                        string propTable = "PD_IEDValue";
                        
                        if (!iedNavigatorStructureObject.Dso.HasPropertyTable(propTable))
                        {
                            iedNavigatorStructureObject.Dso.CreatePropertyTable(propTable);
                        }

                        if (!iedNavigatorStructureObject.Dso.HasProperty("IEDSelectedSG", propTable))
                        {
                            iedNavigatorStructureObject.Dso.CreatePropertySpec(new DRAVEVIO.PCM.Data.PropertySpec("IEDSelectedSG", typeof(string)), propTable);
                        }
                        iedNavigatorStructureObject.Dso.SetPropertyValue("IEDSelectedSG", propTable, desc1.Value.ToString());
                        if (silent)
                        {
                            changed = true;
                        }
                    }
                }

                if (changed)
                {
                    OnSettingGroupChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the job result is still delivered.
                new PCMToolMessage(resourceManager.GetString("activeSGReadFailed") + " " + ex.Message, Category.Error);
            }

            // In a writing session the changes are committed and the completion time recorded for
            // readBack. Otherwise the edit group is released with rejectChanges true.
            if (sendFlag)
            {
                try
                {
                    if (!CommitSettingGroup(false))
                    {
                        MessageBox.Show(resourceManager.GetString("commitFailed"), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    lastWriteMoment = System.DateTime.Now.Ticks;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    if (!CommitSettingGroup(true))
                    {
                        new PCMToolMessage(resourceManager.GetString("releaseFailed") + ". Might be read back?");
                    }
                }
                catch
                {
                }
            }

            // The caller's ready event fires last, after setting-group handling, active-group
            // caching and commit or release, and carries the job's own status.
            if (ParameterJobReadyEvent != null)
            {
                ParameterJobReadyEvent(status, descs);
            }
        }

        /// <summary>
        /// Main event for parameter client
        /// </summary>
        /// <param name="status"></param>
        /// <param name="description"></param>
        /// <param name="count"></param>
        private void ExternalStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
        {
            // Translates the helper's status reports for the bulk job. readParametersCounter is
            // the position of this report and is advanced after every report, whatever its status.
            switch (status)
            {
                case (ParameterJobStatus.NoneAvailable):
                case (ParameterJobStatus.Warning):
                case (ParameterJobStatus.Completed):
                    {
                        // These statuses report the raw counter instead of a mapped index.
                        ParameterJobStatusEvent(status, description, readParametersCounter, readAllParameters.Count);
                        break;
                    }

                default:
                    {
                        // Example: with the map 0→0, 1→1, 2→2 built for [A, B, A], the third
                        // report goes out with index 2 and a total of readAllParameters.Count.
                        if (readWriteOrderDic.ContainsKey(readParametersCounter))
                        {
                            ParameterJobStatusEvent(status, description, readWriteOrderDic[readParametersCounter], readAllParameters.Count);
                        }
                        else
                        {
                            ParameterJobStatusEvent(status, description, description.Length - 1, readAllParameters.Count);
                        }
                        break;
                    }

            }
            readParametersCounter++;
        }

        /// <summary>
        /// Method ReadSGParameters reads or writes the setting group parameters
        /// </summary>
        /// <param name="descs">Descriptions returned by the job</param>
        private List<IEC61850ParameterDescription> ReadSGParameters(PCMParameterDescription[] descs)
        {
            // Merges bulk results with SG parameters in readAllParameters order. Bulk results are
            // taken from descs by position, so they must arrive in the same order as the non-SG
            // entries of readAllParameters. Each SG entry is read or written on its own after the
            // device's edit group is set to the last character of its name.
            List<IEC61850ParameterDescription> iec61850ParameterDescriptions = new List<IEC61850ParameterDescription>();

            List<string> names = new List<string>();

            // numberOfSGs holds the edit group currently selected on the device: first as read,
            // then as last switched. A value of -1 forces a switch for the first SG parameter.
            int numberOfSGs = -1;
            int sgCounter = 0;

            //Get current value of editSG
            try
            {
                numberOfSGs = GetEditSettingGroup();
            }
            catch
            {
                numberOfSGs = -1;
                // Any failure reading the edit group, including a non-numeric value, is rethrown
                // as PCMToolException. The catch in ExternalJobReadyEvent turns it into a Failed
                // job.
                throw new PCMToolException("Getting of Edit SG failed. Most propably editing is reserved!", Category.Error);
            }

            foreach (PCMParameterDescription desc1 in descs)
            {
                // One name per bulk result; Contains below searches this list linearly for each
                // parameter.
                names.Add(desc1.Name);
            }

            foreach (IEC61850ParameterDescription parameterDescription in readAllParameters)
            {
                if (names.Contains(parameterDescription.Name))
                {

                    // The result object, cast to IEC61850ParameterDescription, takes the place of
                    // the requested one in the merged list.
                    iec61850ParameterDescriptions.Add((IEC61850ParameterDescription)descs[sgCounter]);
                    sgCounter++;
                    continue;
                }
                else if (readSGParameters.Contains(parameterDescription.Name))
                {
                    IEC61850ParameterDescription tempDesc = new IEC61850ParameterDescription();

                    // The group number is the last character, e.g. Pickup_SG_3 gives 3. A
                    // non-digit makes Convert.ToInt32 throw FormatException out of this method.
                    int number = Convert.ToInt32(parameterDescription.Name.Substring(parameterDescription.Name.Length - 1));


                    // Switches only when the group changes, so consecutive parameters of one group
                    // share a single switch. Example: with edit group 1 read first and parameters
                    // Q_SG_1, P_SG_2, R_SG_2, there is one switch, to group 2.
                    if (number != numberOfSGs)
                    {
                        if (!SetEditSettingGroup(number))
                        {
                            throw new PCMToolException(resourceManager.GetString("sgSettingFailed"), Category.Error);
                        }
                        numberOfSGs = number;
                    }

                    // Strips the five-character suffix, so the device gets the base name:
                    // Pickup_SG_3 becomes Pickup.
                    tempDesc.Name = parameterDescription.Name.Substring(0, parameterDescription.Name.Length - 5);

                    try
                    {
                        // A null value means a read job started this pass, so the parameter is
                        // read. Otherwise its value is written to the edit group just selected.
                        // The functional constraint is looked up with the full suffixed name.
                        if (parameterDescription.Value == null)
                        {
                            tempDesc.FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(parameterDescription.Name, false, iedNavigatorStructureObject);
                            tempDesc.Value = ReadParameter(tempDesc);
                        }
                        else
                        {
                            tempDesc.FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(parameterDescription.Name, true, iedNavigatorStructureObject);
                            tempDesc.Value = parameterDescription.Value;
                            WriteParameter(tempDesc, false);
                        }

                        // Counts the SG parameter as one job position, so status events from the
                        // single-parameter handlers map through readWriteOrderDic.
                        readParametersCounter++;
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage("Reading/Writing of SG parameter " + tempDesc.Name + " failed. " + ex.Message);
                        throw new PCMToolException("Reading/Writing of SG parameter " + tempDesc.Name + " failed. " + ex.Message, Category.Error);
                    }

                    // The full suffixed name is restored so the caller can match the result to its
                    // request.
                    tempDesc.Name = parameterDescription.Name;
                    iec61850ParameterDescriptions.Add(tempDesc);
                }
                else
                {
                    // An entry that is neither a bulk result nor a deferred SG name stops the pass
                    // with an error.
                    throw new PCMToolException("Reading of SG parameters caused an error. Couldn't find wanted parameter from read array.", Category.Error);
                }
            }

            return iec61850ParameterDescriptions;
        }

        /// <summary>
        /// Method SetEditSettingGroup sets the edit setting group
        /// </summary>
        /// <param name="numberOfSG">number of the setting group</param>
        private bool SetEditSettingGroup(int numberOfSG)
        {
            // Writes the setting-group selection attribute with the group number, using the
            // setting-group control handlers. After starting the job it inspects jobStatus
            // directly; that field holds whatever those handlers last stored.
            IEC61850ParameterDescription[] desc = new IEC61850ParameterDescription[1];
            
            bool ret = false;

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            desc[0] = new IEC61850ParameterDescription();
            desc[0].Name = GetSGSelectionAttributeName();
            desc[0].Value = numberOfSG;

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGSettingReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGSettingEditGroupStatusEvent);

            // Reset before starting, so a leftover signal from an earlier helper is discarded.
            mre.Reset();

            commHelp.StartParameterWriteJob(desc, ParameterJobControl.InternalCommunication);
          
            ret = true;

            if (ret)
            {
                switch (jobStatus)
                {
                    // Finished sets readFlag, which later makes Exit release the edit group when
                    // nothing was written.
                    case ParameterJobStatus.Finished:
                        {
                            string deviceName = iedNavigatorStructureObject.Caption;
                            string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";

                            new PCMToolMessage(resourceManager.GetString("settingGroupChanged") + ": " + numberOfSG);
                            readFlag = true;
                            break;
                        }

                    // Any other status gives false. ReadSGParameters turns false into an
                    // sgSettingFailed exception, and SettingGroupVerb_Click abandons the change.
                    default:
                        {
                            string str = resourceManager.GetString("SGSelectFailed");
                            return false;
                        }
                }
            }
            else
            {
                string str = resourceManager.GetString("SGSelectFailed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method WriteActiveSettingGroup sets the active setting group
        /// </summary>
        /// <param name="numberOfSG">number of the setting group</param>
        private bool WriteActiveSettingGroup(int numberOfSG)
        {
            // Writes the active-group attribute and blocks on mre until the setting-group control
            // handlers report. Returns true only when the status is Finished.
            IEC61850ParameterDescription[] desc = new IEC61850ParameterDescription[1];

            bool ret = false;

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            desc[0] = new IEC61850ParameterDescription();
            desc[0].Name = GetActiveSGSelectionAttributeName();
            desc[0].Value = numberOfSG;
            // The functional constraint uses the two-argument lookup, without the read/write flag
            // that job parameters pass.
            desc[0].FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(GetActiveSGSelectionAttributeName(), iedNavigatorStructureObject);

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGSettingReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGSettingEditGroupStatusEvent);

            mre.Reset();

            commHelp.StartParameterWriteJob(desc, ParameterJobControl.InternalCommunication);

            // WaitOne has no timeout, so the call returns only after a handler sets mre, and ret
            // is true whenever it returns.
            ret = mre.WaitOne();

            if (ret)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.Finished:
                        {
                            string deviceName = iedNavigatorStructureObject.Caption;
                            string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";

                            new PCMToolMessage(resourceManager.GetString("settingGroupChanged") + ": " + numberOfSG);
                            break;
                        }

                    default:
                        {
                            string str = resourceManager.GetString("SGSelectFailed");
                            return false;
                        }
                }
            }
            else
            {
                string str = resourceManager.GetString("SGSelectFailed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method CommitSettingGroup commits the changes done to the setting group.
        /// </summary>
        /// <param name="rejectChanges">Flag that is used to tell if changes should be rejected</param>
        private bool CommitSettingGroup(bool rejectChanges)
        {
            // Returns true for either argument without contacting the device, so commit and
            // release requests succeed at once.
            return true;
        }

        /// <summary>
        /// Function to check if commit went through properly and is done.
        /// </summary>
        /// <returns>true/false value wheter commit is ongoing</returns>
        private bool? IsCommitOngoing()
        {
            // Polls the commit attribute until it reads as false. Each round is a single read
            // through the setting-group control handlers. A value that bool.TryParse accepts
            // decides the result; anything else gives null.
            IEC61850ParameterDescription[] desc = new IEC61850ParameterDescription[1];

            bool ret = false;

            bool? toReturn = true;

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            // The loop continues while the result is true (commit ongoing) or null (unknown). It
            // ends only on a false read, an Ignore answer, or Abort, which returns null. In
            // SilentMode no prompt appears, so it keeps polling until false is read.
            while (toReturn == null || Convert.ToBoolean(toReturn))
            {
                desc[0] = new IEC61850ParameterDescription();
                desc[0].Name = GetCommitSGAttributeName();
                desc[0].FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(GetCommitSGAttributeName(), iedNavigatorStructureObject);

                commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGSettingReadyEvent);
                commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGSettingEditGroupStatusEvent);

                mre.Reset();

                commHelp.StartParameterReadJob(desc, ParameterJobControl.InternalCommunication);

                ret = mre.WaitOne();

                if (ret)
                {
                    switch (jobStatus)
                    {
                        case ParameterJobStatus.Finished:
                            {
                                string deviceName = iedNavigatorStructureObject.Caption;
                                string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";

                                bool commitOngoing = true;
                                // TryParse accepts "True" and "False" in any letter case. Example:
                                // "true" sets commitOngoing, the result becomes true, and the loop
                                // reads again.
                                if (string.IsNullOrEmpty(jobDesc[0].Value.ToString()) || !bool.TryParse(jobDesc[0].Value.ToString(), out commitOngoing))
                                {
                                    new PCMToolMessage("Could not read valid value for commit parameter.");
                                    toReturn = null;
                                }
                                else
                                {
                                    if (!commitOngoing)
                                    {
                                        new PCMToolMessage("Commit was not ongoing.");
                                        toReturn = false;
                                    }
                                    else if (commitOngoing)
                                    {
                                        new PCMToolMessage("Commit was ongoing.");
                                        toReturn = true;
                                    }
                                    else
                                    {
                                        new PCMToolMessage("Could not read valid value for commit parameter.");
                                        toReturn = null;
                                    }
                                }
                                break;
                            }

                        default:
                            {
                                new PCMToolMessage("Could not read valid value for commit parameter.");
                                toReturn = null;
                                break;
                            }
                    }
                }
                else
                {
                    new PCMToolMessage("Could not read valid value for commit parameter.");
                    toReturn = null;
                }

                if (toReturn == true)
                {
                    if (!SilentMode)
                    {
                        // Abort returns null at once, Ignore reports the commit as not ongoing,
                        // and Retry keeps true so the loop reads again.
                        DialogResult mbres = MessageBox.Show(resourceManager.GetString("commitWasOngoing"), resourceManager.GetString("commitParameters"), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);

                        if (mbres == DialogResult.Abort)
                        {
                            return null;
                        }
                        if (mbres == DialogResult.Ignore)
                        {
                            toReturn = false;
                        }
                    }
                    else
                    {
                        toReturn = true;
                    }
                }
                else if (toReturn == null)
                {
                    // Same three choices for a state that could not be read; Retry keeps null so
                    // the loop reads again.
                    if (!SilentMode)
                    {
                        DialogResult mbres = MessageBox.Show(resourceManager.GetString("couldNotVerifyCommitState"), resourceManager.GetString("commitParameters"), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);

                        if (mbres == DialogResult.Abort)
                        {
                            return null;
                        }
                        if (mbres == DialogResult.Ignore)
                        {
                            toReturn = false;
                        }
                    }
                    else
                    {
                        toReturn = null;
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Method GetEditSettingGroup reads edit setting group
        /// </summary>
        /// <returns>number of the current edit setting group.</returns>
        private int GetEditSettingGroup()
        {
            // Reads the setting-group selection attribute and returns it as an int, or -1 when the
            // job does not finish. A non-numeric value makes Convert.ToInt32 throw, and
            // ReadSGParameters wraps that exception.
            IEC61850ParameterDescription[] desc = new IEC61850ParameterDescription[1];
            
            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            desc[0] = new IEC61850ParameterDescription();
            desc[0].Name = GetSGSelectionAttributeName();
            desc[0].FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(GetSGSelectionAttributeName(), iedNavigatorStructureObject);

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGSettingReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGSettingEditGroupStatusEvent);

            mre.Reset();

            commHelp.StartParameterReadJob(desc, ParameterJobControl.InternalCommunication);

            bool ret = mre.WaitOne();

            if (ret)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.Finished:
                        {
                            string deviceName = iedNavigatorStructureObject.Caption;
                            string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";

                            new PCMToolMessage("Read the current edit SG. It was " + jobDesc[0].Value.ToString());

                            // jobDesc holds the results stored by the handler that released mre.
                            return Convert.ToInt32(jobDesc[0].Value);
                        }

                    default:
                        {
                            string str = resourceManager.GetString("SGSelectFailed");
                            return -1;
                        }
                }
            }
            else
            {
                string str = resourceManager.GetString("SGSelectFailed");
                return -1;
            }
        }

        /// <summary>
        /// Method ReadActiveSettingGroup reads active setting group from IED
        /// </summary>
        /// <returns>active setting group</returns>
        private int ReadActiveSettingGroup()
        {
            // Reads the active-group attribute. Returns -1 when the job fails or int.TryParse
            // rejects the value.
            IEC61850ParameterDescription[] desc = new IEC61850ParameterDescription[1];

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            desc[0] = new IEC61850ParameterDescription();
            desc[0].Name = GetActiveSGSelectionAttributeName();
            desc[0].FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(GetActiveSGSelectionAttributeName(), iedNavigatorStructureObject);

            // Creating a helper here lets the read run even when no session helper exists.
            if (commHelp == null)
            {
                commHelp = new CommunicationHelper();
            }

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGSettingReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGSettingEditGroupStatusEvent);

            mre.Reset();

            commHelp.StartParameterReadJob(desc, ParameterJobControl.InternalCommunication);

            bool ret = mre.WaitOne();

            if (ret)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.Finished:
                        {
                            string deviceName = iedNavigatorStructureObject.Caption;
                            string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";
                            new PCMToolMessage("Read the current active SG. It was " + jobDesc[0].Value.ToString());
                            int active = -1;
                            // A non-integer answer is logged and falls through to -1.
                            if (int.TryParse(jobDesc[0].Value.ToString(), out active))
                            {
                                return active;
                            }
                            else
                            {
                                string errMessage = "Reading active SG failed.";

                                new PCMToolMessage(errMessage + " Got something else that int from IED.");
                            }
                            break;
                        }

                    default:
                        {
                            string str = resourceManager.GetString("SGSelectFailed");
                            return -1;
                        }
                }
            }
            else
            {
                string str = resourceManager.GetString("SGSelectFailed");
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Method ReadNumberOfSettingGroups reads number of setting groups that are in use
        /// </summary>
        /// <returns>number of setting groups that are in use</returns>
        private int ReadNumberOfSettingGroups()
        {
            // Same pattern for the number-of-groups attribute, returning -1 on failure. Its log
            // text reuses the active-group wording.
            IEC61850ParameterDescription[] desc = new IEC61850ParameterDescription[1];

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            desc[0] = new IEC61850ParameterDescription();
            desc[0].Name = GetNumberOfSGAttributeName();
            desc[0].FunctionalConstrait = ConPackUtilities.GetFunctionalConstraint(GetNumberOfSGAttributeName(), iedNavigatorStructureObject);

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGSettingReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGSettingEditGroupStatusEvent);

            mre.Reset();

            commHelp.StartParameterReadJob(desc, ParameterJobControl.InternalCommunication);

            bool ret = mre.WaitOne();

            if (ret)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.Finished:
                        {
                            string deviceName = iedNavigatorStructureObject.Caption;
                            string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";
                            new PCMToolMessage("Read the current active SG. It was " + jobDesc[0].Value.ToString());
                            int active = -1;
                            if (int.TryParse(jobDesc[0].Value.ToString(), out active))
                            {
                                return active;
                            }
                            else
                            {
                                string errMessage = resourceManager.GetString("SGSelectFailed");
                                new PCMToolMessage(errMessage + " Got something else that int from IED.");
                            }
                            break;
                        }

                    default:
                        {
                            string str = resourceManager.GetString("SGSelectFailed");
                            return -1;
                        }
                }
            }
            else
            {
                string str = resourceManager.GetString("SGSelectFailed");
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Method WriteParameter writes parameter to device
        /// </summary>
        /// <param name="desc">Parameter description</param>
        /// <returns>true/false</returns>
        private bool WriteParameter(IEC61850ParameterDescription desc, bool internalWrite)
        {
            // Writes one parameter with ParameterJobControl.Default and blocks on writeMre.
            // internalWrite selects handlers that do not forward status to the caller;
            // ReadSGParameters passes false, so its progress is forwarded.
            IEC61850ParameterDescription[] descriptions = { desc };
            bool waitResult = false;

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            if (internalWrite)
            {
                commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(InternalParameterWriteReadyEvent);
                commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(InternalParameterWriteStatusEvent);
            }
            else
            {
                commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGParameterWriteReadyEvent);
                commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGParameterWriteStatusEvent);
            }

            writeMre.Reset();
            commHelp.StartParameterWriteJob(descriptions, ParameterJobControl.Default);

            // WaitOne has no timeout and returns only once a handler sets writeMre.
            waitResult = writeMre.WaitOne();

            if (waitResult)
            {
                switch (writeJobStatus)
                {
                    case ParameterJobStatus.Finished:
                        {
                            string deviceName = iedNavigatorStructureObject.Caption;
                            string message = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";
                            new PCMToolMessage("Parameter " + desc.Name + " with value: " + desc.Value + " was written to " + deviceName);
                            break;
                        }

                    // SequenceAborted (no status listener) becomes an exception with the
                    // CommunicationError text, which ReadSGParameters wraps and rethrows.
                    case ParameterJobStatus.SequenceAborted:
                        {
                           
                            throw new Exception(resourceManager.GetString("CommunicationError"));
                        }

                    default:
                        {
                            string str = resourceManager.GetString("SGSelectFailed");
                            return false;
                        }
                }
            }
            else
            {
                string str = resourceManager.GetString("SGSelectFailed");
                return false;
            }

            // Only successful writes reach this line, and paramWritten decides whether Exit offers
            // to store.
            paramWritten = true;

            return true;
        }

        /// <summary>
        /// Method ReadParameter reads parameter from device
        /// </summary>
        /// <param name="desc">Parameter description</param>
        /// <returns></returns>
        private object ReadParameter(IEC61850ParameterDescription desc)
        {
            // Reads one parameter. Returns its value on Finished, throws on SequenceAborted, and
            // returns null for any other status.
            IEC61850ParameterDescription[] descriptions = { desc };
            bool ret = false;

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch { }

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(SGParameterReadReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(SGParameterReadStatusEvent);

            readMre.Reset();

            commHelp.StartParameterReadJob(descriptions, ParameterJobControl.Default);

            ret = readMre.WaitOne();

            if (ret)
            {
                switch (readJobStatus)
                {
                    case ParameterJobStatus.Finished:
                        {
                            return readJobDesc[0].Value;
                        }

                    case ParameterJobStatus.SequenceAborted:
                        {
                            throw new Exception(resourceManager.GetString("CommunicationError"));
                        }

                    default:
                        {
                            break;
                        }
                }
            }

            return null;
        }

        public DRAVEVIO.PCM.PCMInterfaces.PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso)
        {
            // Returns null for any node.
            return null;
        }
        
        #endregion //Internal Communication

        #region Private Methods

        /// <summary>
        /// Method GetSGSelectionAttributeName returns the name of the attribute for setting setting group
        /// </summary>
        /// <returns>name of the atttribute</returns>
        private string GetSGSelectionAttributeName()
        {
            // Fixed name string for the edit-group selection attribute. StartParameterWriteJob
            // compares it with Equals.
            return "0,0,44120,0,0,1,44120,1,44120";
        }

        /// <summary>
        /// Method GetActiveSGSelectionAttributeName returns the name of the attribute for selecting actice setting group
        /// </summary>
        /// <returns>name of the attribute</returns>
        private string GetActiveSGSelectionAttributeName()
        {
            // Fixed name string for the active-group attribute. It is also the key used to look up
            // the edited parameter in the data server, and ExternalJobReadyEvent compares it
            // case-insensitively.
            return "0,0,44119,0,0,1,44119,1,44119";
        }

        /// <summary>
        /// Method GetNumberOfSGAttributeName returns the name of the attribute for number of setting groups
        /// </summary>
        /// <returns>Atribute name</returns>
        private string GetNumberOfSGAttributeName()
        {
            // Fixed name string used by ReadNumberOfSettingGroups.
            return "0,0,44118,0,0,1,44118,1,44118";
        }

        /// <summary>
        /// Method GetCommitSGAttributeName returns the name of the attribute for commiting
        /// </summary>
        /// <returns>Atribute name</returns>
        private string GetCommitSGAttributeName()
        {
            // Name of the attribute that IsCommitOngoing reads and parses as a bool.
            return "LD0.LLN0.SGCB.CnfEdit";
        }

        /// <summary>
        /// Common event handler for setting group verb.
        /// </summary>
        /// <param name="selectedSg">Verb object of the selected setting group</param>
        /// <param name="e">PCMVerbeventargs</param>
        private void SettingGroupVerb_Click(object selectedSg, PCMVerbEventArgs e)
        {
            // Handles a click on a setting-group verb. After confirmation, it either stores the
            // choice locally when the device is offline or, when online, reserves edit group 1,
            // writes the active group, reads it back and stores whatever the device then reports.
            bool isOffline = false;
            bool sgSelectError = false;
            PCMVerb sg = (PCMVerb)selectedSg;
            string editSGSelectionName = null;
      
            editSGSelectionName = GetActiveSGSelectionAttributeName();

            string message = resourceManager.GetString("changeSettingGroup");
            string prevValue = "";

            IEditedParameter editedParameterActiveSG = null;
            object selection = null;

            DialogResult mbresult = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (mbresult == DialogResult.Yes)
            {
                // The edited value of the active-group attribute. Null means the project has no
                // such parameter, and the change is refused.
                editedParameterActiveSG = iParameterDataServer.GetEditedParameter(e.Nso, editSGSelectionName, true);

                if (editedParameterActiveSG == null)
                {
                    string notConfigured = resourceManager.GetString("deviceNotConfigured");
                    MessageBox.Show(notConfigured, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                string sg1Name = "";

                // The group number is the last character of the verb text before any "[". Example:
                // "SG 3 [x]" becomes "SG 3" and then "3".
                if (sg.Text.IndexOf("[") > -1)
                {
                    sg1Name = sg.Text.Substring(0, sg.Text.IndexOf("[")).Trim();
                }

                else
                {
                    sg1Name = sg.Text;
                }

                selection = sg1Name.Substring(sg1Name.Length - 1);

                try
                {
                    CommunicationHelper temp = new CommunicationHelper();
                    // A separate helper just for the online check. Null, false or an exception all
                    // count as offline.
                    if (temp.IsDeviceOnline(e.Nso, ConPackUtilities.ConnPackDispatcher.PST) == true)
                    {
                        isOffline = false;
                    }

                    else
                    {
                        isOffline = true;
                    }
                }

                catch
                {
                    isOffline = true;
                }

                // Offline, and after confirmation, the chosen group is saved only to the edited
                // parameter and SettingGroupChanged is raised; the device is not contacted.
                if (isOffline)
                {
                    string str = resourceManager.GetString("deviceWasOfflineContinue");
                    DialogResult dres = MessageBox.Show(str, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                    if (dres == DialogResult.No)
                    {
                        return;
                    }

                    string deviceName = iedNavigatorStructureObject.Caption;
                    str = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";
                    MessageBox.Show(str, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    editedParameterActiveSG.SetValue(selection.ToString());
                    editedParameterActiveSG.Save();
                    OnSettingGroupChanged(EventArgs.Empty);

                    return;
                }

                try
                {
                    // A cancelled session (offline, non-Modbus, or refused order-code mismatch)
                    // ends the handler quietly.
                    BeginSession(iedNavigatorStructureObject);
                    new PCMToolMessage("PST BeginSession called from SettingGroupVer_Click method");
                }
                catch
                {
                    return;
                }

                // A failed read gives "-1", which can never equal the one-character selection, so
                // a failure continues to the write path.
                prevValue = ReadActiveSettingGroup().ToString();

                // When the group is already active on the device, the edited value and
                // IEDSelectedSG are synced and the session closes without a write.
                if (prevValue == selection.ToString())
                {
                    string GetParentDevName = iedNavigatorStructureObject.Caption;
                    string str = resourceManager.GetString("selectedSGAlreadyInIED") + " [" + GetParentDevName + "].";
                    editedParameterActiveSG.SetValue(prevValue);
                    editedParameterActiveSG.Save();
                    OnSettingGroupChanged(EventArgs.Empty);

                    string propTable = "PD_IEDValue";
                    if (e.Nso.Dso.HasPropertyTable(propTable) && e.Nso.Dso.HasProperty("IEDSelectedSG", propTable))
                    {
                        e.Nso.Dso.SetPropertyValue("IEDSelectedSG", propTable, selection.ToString());
                    }

                    MessageBox.Show(str, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    try
                    {
                        EndSession();
                    }
                    catch
                    { }

                    return;
                }

                try
                {
                    // Edit group 1 is reserved before the active group is written. If that fails,
                    // the user is told editing is reserved and the session ends.
                    if (SetEditSettingGroup(1))
                    {
                        new PCMToolMessage("Setting the editSG succeeded when changing active group.");
                    }

                    else
                    {
                        sgSelectError = false;
                        new PCMToolMessage(resourceManager.GetString("sgSettingFailed"), Category.Error);
                        string deviceName = iedNavigatorStructureObject.Caption;
                        string str = resourceManager.GetString("sgChangeFailed") + "\n" + resourceManager.GetString("editSGReserved") + " [" + deviceName + "].";
                        MessageBox.Show(str, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        try
                        {
                            EndSession();
                        }
                        catch
                        { }
                        return;
                    }

                    // sgSelectError is set true by a successful write here and again after
                    // verification. False means the change did not take.
                    if (WriteActiveSettingGroup(Convert.ToInt32(selection.ToString())))
                    {
                        sgSelectError = true;
                    }

                    else
                    {
                        sgSelectError = false;
                        new PCMToolMessage(resourceManager.GetString("SGSelectFailed"), Category.Error);
                    }
                }
                catch
                {
                }

                // Reads back from the device, and the stored values follow what the device reports
                // rather than what was requested. Example: request 3, device reports 2, so the
                // edited value and IEDSelectedSG become 2 and sgChangeFailed is logged.
                int readSetting = ReadActiveSettingGroup();

                if (readSetting == Convert.ToInt32(selection.ToString()))
                {
                    string deviceName = GetParentIEDNso(e.Nso).Caption;
                    string str = resourceManager.GetString("settingGroupChanged") + "\n" + resourceManager.GetString("recommendReRead") + " [" + deviceName + "].";
                    MessageBox.Show(str, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    editedParameterActiveSG.SetValue(selection.ToString());
                    editedParameterActiveSG.Save();

                    string propTable = "PD_IEDValue";
                    if (e.Nso.Dso.HasPropertyTable(propTable) && e.Nso.Dso.HasProperty("IEDSelectedSG", propTable))
                    {
                        e.Nso.Dso.SetPropertyValue("IEDSelectedSG", propTable, selection.ToString());
                    }

                    OnSettingGroupChanged(EventArgs.Empty);
                    sgSelectError = true;
                }

                else
                {
                    new PCMToolMessage(resourceManager.GetString("sgChangeFailed"), Category.Error);
                    sgSelectError = false;
                    editedParameterActiveSG.SetValue(readSetting.ToString());
                    editedParameterActiveSG.Save();

                    string propTable = "PD_IEDValue";
                    if (e.Nso.Dso.HasPropertyTable(propTable) && e.Nso.Dso.HasProperty("IEDSelectedSG", propTable))
                    {
                        e.Nso.Dso.SetPropertyValue("IEDSelectedSG", propTable, readSetting.ToString());
                    }
                }

                // Commit runs only after a change the device confirmed.
                if (sgSelectError)
                {
                    if (CommitSettingGroup(false))
                    {
                        new PCMToolMessage("Committing succeeded when changing active group.");
                    }

                    else
                    {
                        new PCMToolMessage(resourceManager.GetString("commitFailedInSGChange"), Category.Error);
                    }
                }

                // Closes the session opened above; any exception from EndSession is ignored.
                try
                {
                    EndSession();
                }   
                catch
                { }             
            }
        }

        /// <summary>
        /// Method that listens to root verb popup events and updates verbs accordingly
        /// </summary>
        /// <param name="sender">root verb (Setting group)</param>
        /// <param name="e">pcmverbeventargs</param>
        private void RootVerb_Popup(object sender, PCMVerbEventArgs e)
        {
            // Refreshes check marks on the setting-group submenu. When the IED is not reachable
            // for communication, all verbs are unchecked; otherwise only the verb whose text
            // equals the settingGroup resource plus the edited active-group value is checked.
            string propName = null;

            if (!IsObjectRDForCommunication())
            {
                foreach (PCMVerb verb in ((PCMVerb)sender).PCMVerbs)
                {
                    verb.Checked = false;
                }

                return;
            }

            propName = GetActiveSGSelectionAttributeName();

            IEditedParameter editedParameter = null;
            // Relies on iParameterDataServer having been set by GetActiveSettingGroup.
            editedParameter = iParameterDataServer.GetEditedParameter(iedNavigatorStructureObject, propName, true);

            object value = null;
            value = editedParameter.GetValue();

            string selectedVerb = resourceManager.GetString("settingGroup") + " " + value.ToString();
            foreach (PCMVerb verb in ((PCMVerb)sender).PCMVerbs)
            {
                if (verb.Text.Equals(selectedVerb))
                {
                    verb.Checked = true;
                }
                else
                {
                    verb.Checked = false;
                }
            }
        }
    
        /// <summary>
        /// Method that checks if setting groups have been changed
        /// </summary>
        /// <param name="paramName">parameter name</param>
        /// <param name="paramValue">parameter value</param>
        /// <returns>bool</returns>
        private bool IsSettingGroupChanged(string paramName, string paramValue)
        {
            // Compares the cached or device-reported active group with the new value. A
            // non-numeric paramValue makes Convert.ToInt32 throw, which is logged by the catch in
            // ExternalJobReadyEvent.
            if (GetActiveSettingGroup(null) != Convert.ToInt32(paramValue))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// this method is called when we have decided to close the parameter view that is opened in the tab.
        /// Use this to e.g. close connection to device or do other cleaning. 
        /// </summary>
        public void Exit()
        {
            // Closes the parameter view. If this session wrote something, the user chooses to
            // store (commit) or discard (reject). If an edit group was only selected, it is
            // released. Both branches open a new session first and end it afterwards.
            DateTime now = DateTime.Now;
            new PCMToolMessage("Enter in Exit Session" + now.Hour + "H " + now.Minute + "M " + now.Second + "s " + now.Millisecond + "ms");
                        
            string prompt = string.Empty;
            string message = string.Empty;
            bool error = false;

            // PST is marked as no longer ongoing before any prompt or device access.
            ConPackUtilities.SetPSTOngoing(iedNavigatorStructureObject, false);
            DialogResult res;
            if (sendFlag && paramWritten)
            {
                try
                {
                    prompt = resourceManager.GetString("storeToMem");

                    // In SilentMode the answer is taken as Yes, so changes are committed.
                    res = (!SilentMode) ? (MessageBox.Show(prompt, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question)) : DialogResult.Yes;

                    try
                    {
                        BeginSession(iedNavigatorStructureObject);
                        new PCMToolMessage("PST BeginSession called from Exit method");
                    }
                    catch
                    {
                        error = true;
                        message = resourceManager.GetString("storeFailed");

                        if (!SilentMode)
                        {
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            // This exception is thrown inside the outer try, so it ends in the
                            // empty outer catch and Exit returns normally. The flags below are
                            // still reset.
                            throw new Exception(message);
                        }
                    }

                    if (!error)
                    {
                        if (res == DialogResult.Yes)
                        {
                            try
                            {
                                // Reserves edit group 1 before the commit or reject. A failure is
                                // logged and the commit still runs.
                                SetEditSettingGroup(1);
                            }
                            catch
                            {
                                new PCMToolMessage("Could not reserve setting rights when committing.");
                                new PCMToolMessage(resourceManager.GetString("editSGReserved"), Category.Exception, "", iedNavigatorStructureObject.Caption);
                            }

                            if (!CommitSettingGroup(false))
                            {
                                message = resourceManager.GetString("storeFailed");


                                if (!SilentMode)
                                {
                                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    throw new Exception(message);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                SetEditSettingGroup(1);
                            }
                            catch
                            {
                                new PCMToolMessage("Could not reserve setting rights when rejecting changes.");
                                new PCMToolMessage(resourceManager.GetString("editSGReserved"), Category.Exception, "", iedNavigatorStructureObject.Caption);
                            }

                            if (!CommitSettingGroup(true))
                            {
                                message = resourceManager.GetString("storeFailed");

                                if (!SilentMode)
                                {
                                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    try
                                    {
                                        EndSession();
                                    }
                                    catch
                                    {
                                    }
                                    throw new Exception(message);
                                }
                            }
                        }
                    }

                    try
                    {
                        EndSession();
                    }
                    catch
                    {
                    }
                }
                catch
                {

                }

                // Resetting all three flags means a second Exit does nothing for this session.
                sendFlag = false;
                readFlag = false;
                paramWritten = false;
            }
            else if (readFlag)
            {
                // A session that selected an edit group without writing releases it with
                // rejectChanges true.
                error = false;
                try
                {
                    BeginSession(iedNavigatorStructureObject);
                    new PCMToolMessage("PST BeginSession called from Exit method in 2nd call");
                }
                catch
                {
                    error = true; 
                    message = resourceManager.GetString("releaseFailed");

                    if (!SilentMode)
                    {
                        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // This throw sits in a catch block with no enclosing handler, so in
                        // SilentMode a failed BeginSession propagates out of Exit, unlike in the
                        // write branch.
                        throw new Exception(message);
                    }
                }

                try
                {
                    if (!error)
                    {
                        try
                        {
                            SetEditSettingGroup(1);
                        }
                        catch
                        {
                            // Clearing readFlag on a failed reservation stops the releaseFailed
                            // report below.
                            readFlag = false;
                            new PCMToolMessage("Could not reserve setting rights when rejecting changes.");
                            new PCMToolMessage(resourceManager.GetString("editSGReserved"), Category.Exception, "", iedNavigatorStructureObject.Caption);
                        }

                        if (!CommitSettingGroup(true) && readFlag)
                        {
                            message = resourceManager.GetString("releaseFailed");

                            if (!SilentMode)
                            {
                                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                try
                                {
                                    EndSession();
                                }
                                catch
                                {
                                }
                                // This exception is caught by the enclosing try below, after
                                // EndSession has already run.
                                throw new Exception(message);
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    EndSession();
                }
                catch
                {
                }

                readFlag = false;
            }
        }

        /// <summary>
        /// Method GetActiveSettingGroup gets active setting group
        /// </summary>
        /// <param name="nso">navigator node</param>
        /// <returns>Active setting group</returns>
        public int GetActiveSettingGroup(IPCMNavigatorStructureObject nso)
        {
            
            #region Active setting group fetching from DSO
            // Returns the active group from three sources in turn: the IEDSelectedSG cache on the
            // IED's data object, the device itself after a ping and a session, and then the edited
            // parameter in the ParameterDataServer. Returns -1 when none of them gives an integer.
            string iedSelectedSG = "";
            string propTable = "PD_IEDValue";

            // nso is used only to find the IED when no IED node is stored. IsSettingGroupChanged
            // passes null and relies on the stored node.
            if (iedNavigatorStructureObject == null)
            {
                iedNavigatorStructureObject = GetParentIEDNso(nso);
            }

            if (iedNavigatorStructureObject.Dso.HasPropertyTable(propTable) && iedNavigatorStructureObject.Dso.HasProperty("IEDSelectedSG", propTable))
            {
                iedSelectedSG = iedNavigatorStructureObject.Dso.GetPropertyValue("IEDSelectedSG", propTable).ToString();
            }

            // A cached value that is not an integer is skipped and the device is tried.
            if (!string.IsNullOrEmpty(iedSelectedSG))
            {
                try
                {
                    return Convert.ToInt32(iedSelectedSG);
                }
                catch
                {
                }
            }
            #endregion

            string attrName = null;

            try
            {
                attrName = GetActiveSGSelectionAttributeName();
            }
            catch
            {
            }

            string read = "";

            if (IsObjectRDForCommunication())
            {
                // Ping check before querying the device.
                bool pingResult = false;

                // Pings only while isOnline is true. After a call fails to read a group it is
                // false, and this block and the device read are then skipped on every later call,
                // because only a successful device read sets it true again.
                if (isOnline)
                {
                    try
                    {
                        Ping pinger = new Ping();
                        // 32-byte ASCII payload. Up to two attempts with a 1500 ms timeout each,
                        // stopping at the first success.
                        string pingData = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                        byte[] buffer = System.Text.Encoding.ASCII.GetBytes(pingData);
                        string address = "";
                                                
                        // address starts empty, so the IP property of the IED's data object is its
                        // only source.
                        if (String.IsNullOrEmpty(address) && iedNavigatorStructureObject.Dso.HasProperty("IP"))
                        {
                            address = (string)iedNavigatorStructureObject.Dso.GetPropertyValue("IP");
                        }

                        if (!String.IsNullOrEmpty(address))
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                PingReply pingReply = pinger.Send(address, 1500, buffer);
                                if (pingReply.Status == IPStatus.Success)
                                {
                                    pingResult = true;
                                    break;
                                }
                            }

                            if (!pingResult)
                            {
                                new PCMToolMessage("No physical connection or wrong address.");
                            }
                        }
                        else
                        {
                            new PCMToolMessage("Can't find IP address.");
                            pingResult = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage("Pinging the device failed. " + ex.Message);
                        pingResult = false;
                    }
                }                
                           
                try
                {                    
                    if (pingResult)
                    {
                        // The flag makes BeginSession skip the order-code dialog during this
                        // background query. It is cleared afterwards whether or not the session
                        // opened.
                        activeSGQueryOnGoing = true;
                        BeginSession(iedNavigatorStructureObject);

                        new PCMToolMessage("PST BeginSession called from GetActiveSettingGroup method");

                        if (isOnline)
                        {
                            pingResult = true;
                        }
                        else
                        {
                            pingResult = false;
                            new PCMToolMessage("BeginSession failed when getting active setting group. Most propably wrong IED name.");
                        }
                    }
                }
                catch(Exception ex)
                {
                    new PCMToolMessage("BeginSession failed when getting active setting group. " + ex.Message);
                    pingResult = false;
                }

                activeSGQueryOnGoing = false;

                if (pingResult)
                {
                    // A failed read yields "-1", which is handled below like no result.
                    read = ReadActiveSettingGroup().ToString();
                }
            }

            try
            {
                // A valid device answer sets isOnline true; anything else sets it false and
                // continues to the offline path below.
                if (!string.IsNullOrEmpty(read) && read != "-1")
                {
                    isOnline = true;
                    return Convert.ToInt32(read);
                }
                else
                {
                    isOnline = false;
                }
            }
            catch
            {
            }

            // If the device is offline, read from parameter edited.

            kernel = iedNavigatorStructureObject.Kernel;

            IPCMTool ptool = null;

            try
            {
                // The data server is fetched from the kernel's service tools and stored in the
                // field that the verb handlers use.
                ptool = kernel.GetServiceTool("ParameterDataServer");
            }
            catch
            {
            }

            if (ptool != null)
            {
                iParameterDataServer = (IParameterDataServer)ptool;
            }
            else
            {
                string dataServerLoadfailure = resourceManager.GetString("dataServerLoadfailure");
                new PCMToolMessage(dataServerLoadfailure, Category.Error);
            }

            IEditedParameter editedParameterActiveSG = null;

            try
            {
                // Any failure here, including a missing data server, leaves the edited parameter
                // null, and the method returns -1.
                editedParameterActiveSG = iParameterDataServer.GetEditedParameter(iedNavigatorStructureObject, attrName, true);
            }
            catch
            {

            }

            int ret = -1;

            //Offline mode
            try
            {
                if (editedParameterActiveSG == null)
                {
                    return -1;
                }
            }
            catch
            {
            }

            try
            {
                if (editedParameterActiveSG.GetValue() == null)
                {
                    return -1;
                }
            }
            catch
            {
            }

            try
            {
                // A value Convert.ToInt32 rejects gives -1.
                ret = Convert.ToInt32(editedParameterActiveSG.GetValue());
            }
            catch
            {
                return -1;
            }

            return ret;
        }

        public bool HasSettingGroups(IPCMNavigatorStructureObject nso)
        {
            // nso is used to find the IED only when none is stored; after that the stored node is
            // reused whatever nso is passed.
            if (iedNavigatorStructureObject == null)
            {                          
                iedNavigatorStructureObject = GetParentIEDNso(nso);
            }

            // Returns true straight from the map when it already marks nso. A false or missing
            // entry causes a refresh on every call.
            if (settingGroupHash != null && settingGroupHash.ContainsKey(iedNavigatorStructureObject.GuidValue) && settingGroupHash[iedNavigatorStructureObject.GuidValue].ContainsKey(nso.GuidValue) && settingGroupHash[iedNavigatorStructureObject.GuidValue][nso.GuidValue])
            {
                return true;
            }

            // Logs when the reflective call succeeded but returned null. A later call then
            // refreshes again, since the map stays null.
            if (GetActiveGroupParameters(nso) && settingGroupHash == null)
            {
                new PCMToolMessage("GetActiveSettingGroupParameters returned null from IED object.", Category.Information, "", nso.Caption);
            }

            if (settingGroupHash == null || !settingGroupHash.ContainsKey(iedNavigatorStructureObject.GuidValue)
                || !settingGroupHash[iedNavigatorStructureObject.GuidValue].ContainsKey(nso.GuidValue) || !settingGroupHash[iedNavigatorStructureObject.GuidValue][nso.GuidValue])
            {
                return false;
            }

            return true;
        }

        #endregion //Private Methods
        
        public event SettingGroupSelectionEventHandler SettingGroupChanged;

        protected virtual void OnSettingGroupChanged(EventArgs e)
        {
            // Raises SettingGroupChanged only when someone has subscribed. The handler signature
            // takes no arguments.
            if (SettingGroupChanged != null)
            {
                SettingGroupChanged();
            }
        }


        public int pSettingGroupsInUse()
        {
            // Returns 4 in every path, whether or not SCLConfVersion compares at or after "D".
            int value = 4;

            string conPack = string.Empty;

            try
            {
                if (iedNavigatorStructureObject != null && iedNavigatorStructureObject.Dso.HasProperty("SCLConfVersion"))
                {
                    conPack = iedNavigatorStructureObject.Dso.GetPropertyValue("SCLConfVersion").ToString();
                    if (conPack.CompareTo("D") >= 0)
                    {
                        value = 4;
                    }
                }
            }
            catch
            {
            }

            return value;
        }

        private static IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            // Walks up from selectedNso until a node's data object is an IED or a template IED.
            // Returns null when the walk reaches the top, meets an Unknown type, or throws, which
            // includes a null starting node.
            IPCMNavigatorStructureObject parentNso = selectedNso;

            try
            {
                while (parentNso.Dso.DataStructureObjectType != DataStructureObjectType.PCMIED &&
                       parentNso.Dso.DataStructureObjectType != DataStructureObjectType.PCMTemplateIED)
                {
                    parentNso = parentNso.GetParent();

                    if (parentNso == null ||
                        parentNso.Dso.DataStructureObjectType == DataStructureObjectType.Unknown)
                    {
                        parentNso = null;
                        break;
                    }
                }
            }
            catch
            {
                parentNso = null;
            }

            return parentNso;

        }

        private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
        {
            // Walks up to the enclosing communication link and returns true only when its
            // ConnectionType property is VLCompact_LocalPortDialup. Returns false when there is no
            // link, no such property, or an exception during the walk.
            IPCMNavigatorStructureObject parentNso = selectedNso;

            try
            {
                while (parentNso.Dso.DataStructureObjectType != DataStructureObjectType.PCMCommunicationLink)
                {
                    parentNso = parentNso.GetParent();

                    if (parentNso == null ||
                        parentNso.Dso.DataStructureObjectType == DataStructureObjectType.Unknown)
                    {
                        parentNso = null;
                        break;
                    }
                }
            }
            catch
            {
                parentNso = null;
            }

            if (parentNso != null && parentNso.Dso != null &&
                parentNso.Dso.DataStructureObjectType == DataStructureObjectType.PCMCommunicationLink &&
                parentNso.Dso.HasProperty("ConnectionType"))
            {
                // The cast sits outside the try, so a property value of another type throws to the
                // caller. Callers in this class wrap the call in an empty catch.
                if ((Connection)parentNso.Dso.GetPropertyValue("ConnectionType") == Connection.VLCompact_LocalPortDialup)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool GetActiveGroupParameters(IPCMNavigatorStructureObject nso)
        {
            // Calls GetNsosWithSettingGroups on the IED's PCMObjectType by reflection, passing
            // nso, and stores the returned map. An exception, including a missing method or a
            // return value of another type, is logged as a warning and gives false with the map
            // unchanged. With no IED node it returns true and leaves the map unchanged.
            try
            {
                if (iedNavigatorStructureObject != null)
                {
                    Type t = iedNavigatorStructureObject.PCMObjectType.GetType();

                    if(t != null)
                    {
                        settingGroupHash = (Dictionary<Guid, Dictionary<Guid, bool>>)t.InvokeMember("GetNsosWithSettingGroups", BindingFlags.InvokeMethod, null, iedNavigatorStructureObject.PCMObjectType, new Object[] { nso });
                    }
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage(resourceManager.GetString("activeSGFromIEDFailed") + " " + ex.Message, Category.Warning);
                return false;
            }

            return true;
        }

        private string GetConPackRootDirectory(IPCMNavigatorStructureObject nso)
        {
            // Returns the folder of the assembly that defines the node's PCMObjectType. When that
            // folder's parent is named PCMFrame, it goes two levels up. Example: X\PCMFrame\Bin
            // has parent X\PCMFrame, so the result is X.
            string conpackDir = "";

            conpackDir = Path.GetDirectoryName(Assembly.GetAssembly(nso.PCMObjectType.GetType()).Location);

            if (string.Compare(Directory.GetParent(conpackDir).Name, "PCMFrame", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                conpackDir = Directory.GetParent(conpackDir).Parent.FullName;
            }

            return conpackDir;
        }


        private bool IsObjectRDForCommunication()
        {
            // True only when the IED's data object belongs to the communication topology
            // structure, is found in that structure, and has a non-empty IP property. False
            // otherwise, or on any exception.
            IPCMNavigatorStructure[] structures = iedNavigatorStructureObject.Kernel.Navigator.GetStructures();
            IPCMNavigatorStructure navStructure = null;
            bool IsUsedInRD = false;

            // Takes the first structure of the communication topology type. If there is none,
            // navStructure stays null and the lookup below throws, which gives false.
            foreach (IPCMNavigatorStructure tempStructure in structures)
            {
                if (tempStructure.StructureType.Equals(DataStructureType.CommunicationTopologyStructure))
                {
                    navStructure = tempStructure;
                    break;
                }
            }

            try
            {
                if (iedNavigatorStructureObject.Dso.DataStructureTypeCollection.Contains(DataStructureType.CommunicationTopologyStructure))
                {
                    if (navStructure.GetObject(iedNavigatorStructureObject.Dso) != null)
                    {
                        IsUsedInRD = true;
                    }
                }
                else
                {
                    IsUsedInRD = false;
                }
            }

            catch
            {
                IsUsedInRD = false;
            }

            if (IsUsedInRD)
            {
                try
                {
                    if (iedNavigatorStructureObject.Dso.HasProperty("IP"))
                    {
                        string ipAddress = "";
                        ipAddress = (string)iedNavigatorStructureObject.Dso.GetPropertyValue("IP");
                        if (!String.IsNullOrEmpty(ipAddress))
                        {
                            IsUsedInRD = true;
                        }
                        else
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
            }

            return IsUsedInRD;
        }

        public void Dispose()
        {
            // Ends the session of the Modbus wrapper if one is held, then drops the references to
            // the node, data server, kernel and setting-group map. commHelp is left for EndSession
            // to clear.
            try
            {
                if (communicationWrapper != null)
                {
                    communicationWrapper.EndSession();
                }
            }
            catch
            {
            }

            communicationWrapper = null;

            iedNavigatorStructureObject = null;
            iParameterDataServer = null;
            kernel = null;
            settingGroupHash = null;
        }

        public bool SilentMode
        {
            get 
            { 
                // Backing field read by every prompt site. Several methods switch it on
                // temporarily and then restore it.
                return _silentMode; 
            }
            set 
            { 
                _silentMode = value; 
            }
        }

        /// <summary>
        /// Method StartParameterReadJob starts read job for reading concept specific parameters
        /// </summary>
        /// <param name="description">Description of the parameters to read</param>
        /// <param name="jobControl">Job control</param>
        /// <param name="parameterList">IEditedparameter array</param>
        public void StartParameterReadJob(PCMParameterDescription[] description, ParameterJobControl jobControl, IEditedParameter[] parameterList)
        {
            // Read job variant that also inspects each parameter's type data. Two-choice
            // enumerations or booleans are registered for True/False to "1"/"0" conversion, and
            // IP-format parameters for leading-zero cleanup of the results. parameterList is
            // indexed with i, so it must line up with description and be at least as long.
            List<IEC61850ParameterDescription> iec61850Descriptions = new List<IEC61850ParameterDescription>();
            readSGParameters = new List<string>();
            readAllParameters = new List<IEC61850ParameterDescription>();

            Dictionary<string, int> counterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempCounterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempDic = new Dictionary<string, int>();

            readWriteOrderDic = new Dictionary<int, int>();

            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch
            {
            }

            readParametersCounter = 0;

            // Emptied at the start of each job so that only this job's two-choice names are
            // converted.
            possibleBooleanParameterList.Clear();

            for (int i = 0; i < description.Length; i++)
            {
                IEC61850ParameterDescription iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc.Name = description[i].Name;
                // This variant sets only the name and a null value; no functional constraint is
                // assigned.
                iec61850Desc.Value = null;

                // Added second parameter to exclude setting groups.
                if (description[i].Name.Length > 5 && string.Compare(description[i].Name.Substring(description[i].Name.Length - 5, 4), "_SG_", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    readSGParameters.Add(description[i].Name);
                }
                else
                {
                    iec61850Descriptions.Add(iec61850Desc);
                }

                readAllParameters.Add(iec61850Desc);

                if (!tempDic.ContainsKey(description[i].Name))
                {
                    tempDic.Add(description[i].Name, i);
                }
                else
                {
                    if (tempCounterDic.ContainsKey(description[i].Name))
                    {
                        tempCounterDic[description[i].Name] = tempCounterDic[description[i].Name] + 1;
                        tempDic.Add(description[i].Name + "_" + tempCounterDic[description[i].Name], i);
                    }
                    else
                    {
                        tempCounterDic.Add(description[i].Name, 1);
                        tempDic.Add(description[i].Name + "_1", i);
                    }
                }

                //If any input parameter has Eumeration Type with only 2 possible values then that name adding to possibleBooleanParameterList
                if (parameterList[i].TypeData.Type == ParameterType.Enumeration || parameterList[i].TypeData.Type == ParameterType.Boolean)
                {
                    // Exactly two choices qualifies, e.g. an enumeration {Off, On}. Three or more
                    // choices do not.
                    if (parameterList[i].TypeData.ValueChoice.Length == 2)
                    {
                        possibleBooleanParameterList.Add(description[i].Name);
                    }
                }

                //IP address parameters are cleaned when read back
                if (!string.IsNullOrEmpty(parameterList[i].TypeData.Format) && string.Compare(parameterList[i].TypeData.Format, "##0.##0.##0.##0", StringComparison.InvariantCulture) == 0
                    && !ipParameterList.Contains(description[i].Name))
                {
                    // Each name is added once and kept for later jobs.
                    ipParameterList.Add(description[i].Name);
                }
            }

            foreach (string str in tempCounterDic.Keys)
            {
                counterDic.Add(str, 0);
            }

            int j = 0;
            foreach (IEC61850ParameterDescription desc in iec61850Descriptions)
            {
                if (counterDic.ContainsKey(desc.Name))
                {
                    if (counterDic[desc.Name] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[desc.Name + "_" + counterDic[desc.Name]]);
                        counterDic[desc.Name] = counterDic[desc.Name] + 1;
                    }
                    else
                    {
                        counterDic[desc.Name] = 1;
                        readWriteOrderDic.Add(j, tempDic[desc.Name]);
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[desc.Name]);
                }
                j++;
            }

            foreach (string str in readSGParameters)
            {
                if (counterDic.ContainsKey(str))
                {
                    if (counterDic[str] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[str + "_" + counterDic[str]]);
                        counterDic[str] = counterDic[str] + 1;
                    }
                    else
                    {
                        counterDic[str] = 1;
                        readWriteOrderDic.Add(j, tempDic[str]);
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[str]);
                }
                j++;
            }

            IEC61850ParameterDescription[] iParam = iec61850Descriptions.ToArray();

            try
            {
                if (readSGParameters.Count == 0)
                {
                    readSGParameters = null;
                }
            }
            catch
            {
            }

            if (iParam == null || iParam.Length == 0)
            {
                StartReading();
                return;
            }

            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(ExternalJobReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(ExternalStatusEvent);

            new Thread(() => { commHelp.StartParameterReadJob(iParam, jobControl); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Method StartParameterWriteJob starts write job for writing concept specific parameters
        /// </summary>
        /// <param name="description">Description of the parameters to write</param>
        /// <param name="jobControl">Job control</param>
        /// <param name="parameterList">IEditedparameter array</param>
        public void StartParameterWriteJob(PCMParameterDescription[] description, ParameterJobControl jobControl, IEditedParameter[] parameterList)
        {
            // Write variant with validation. SG parameters are grouped by the last character of
            // their name so ReadSGParameters switches edit groups as rarely as possible. IP values
            // are normalized before sending, and blocking-logic, trip-value and group-count checks
            // can throw before any job starts.
            List<IEC61850ParameterDescription> setPar1 = new List<IEC61850ParameterDescription>();
            List<IEC61850ParameterDescription> setPar2 = new List<IEC61850ParameterDescription>();
            List<IEC61850ParameterDescription> setPar3 = new List<IEC61850ParameterDescription>();
            List<IEC61850ParameterDescription> setPar4 = new List<IEC61850ParameterDescription>();
            List<IEC61850ParameterDescription> setPar5 = new List<IEC61850ParameterDescription>();
            List<IEC61850ParameterDescription> setPar6 = new List<IEC61850ParameterDescription>();

            List<IEC61850ParameterDescription> nonSGParams = new List<IEC61850ParameterDescription>();

            readSGParameters = new List<string>();
            readAllParameters = new List<IEC61850ParameterDescription>();

            Dictionary<string, int> counterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempCounterDic = new Dictionary<string, int>();
            Dictionary<string, int> tempDic = new Dictionary<string, int>();

            readWriteOrderDic.Clear();

            // Filled by ValidateTripvalue and inserted into the InhibitValueError message when
            // that check fails.
            string lrReasonBits = string.Empty;
            
            try
            {
                IsParentVLDialup(iedNavigatorStructureObject);
            }
            catch
            {
            }

            readParametersCounter = 0;

            possibleBooleanParameterList.Clear();

            for (int i = 0; i < description.Length; i++)
            {
                int num = 0;

                IEC61850ParameterDescription iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc = new IEC61850ParameterDescription();
                iec61850Desc.Name = description[i].Name;
                iec61850Desc.Value = description[i].Value;

                //set IP address in proper format
                if (!string.IsNullOrEmpty(parameterList[i].TypeData.Format) && string.Compare(parameterList[i].TypeData.Format, "##0.##0.##0.##0", StringComparison.InvariantCulture) == 0)
                {
                    // The value is normalized before the job, and the name is recorded so that
                    // later read results are normalized too.
                    iec61850Desc.Value = ConPackUtilities.CleanIPAddressLeadingZeros(description[i].Value.ToString());
                    if(!ipParameterList.Contains(description[i].Name))
                    {
                        ipParameterList.Add(description[i].Name);
                    }
                }
                
                #region Setting group modification
                if (description[i].Name.Length > 5 && string.Compare(description[i].Name.Substring(description[i].Name.Length - 5, 4), "_SG_", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Added second parameter to exclude setting groups.
                    readSGParameters.Add(description[i].Name);

                    // A last character of 1 to 6 selects setPar1 to setPar6. Any other digit
                    // leaves the parameter out of readAllParameters, although it stays in
                    // readSGParameters. A non-digit throws FormatException.
                    num = Convert.ToInt32(iec61850Desc.Name.Substring(iec61850Desc.Name.Length - 1));
                    if (num == 1)
                    {
                        setPar1.Add(iec61850Desc);
                    }
                    else if (num == 2)
                    {
                        setPar2.Add(iec61850Desc);
                    }
                    else if (num == 3)
                    {
                        setPar3.Add(iec61850Desc);
                    }
                    else if (num == 4)
                    {
                        setPar4.Add(iec61850Desc);
                    }
                    else if (num == 5)
                    {
                        setPar5.Add(iec61850Desc);
                    }
                    else if (num == 6)
                    {
                        setPar6.Add(iec61850Desc);
                    }
                }
                else
                {
                    nonSGParams.Add(iec61850Desc);
                    // Non-SG parameters go into readAllParameters first, in the caller's order.
                    readAllParameters.Add(iec61850Desc);
                }
                #endregion

                if (!tempDic.ContainsKey(description[i].Name))
                {
                    tempDic.Add(description[i].Name, i);
                }
                else
                {
                    if (tempCounterDic.ContainsKey(description[i].Name))
                    {
                        tempCounterDic[description[i].Name] = tempCounterDic[description[i].Name] + 1;
                        tempDic.Add(description[i].Name + "_" + tempCounterDic[description[i].Name], i);
                    }
                    else
                    {
                        tempCounterDic.Add(description[i].Name, 1);
                        tempDic.Add(description[i].Name + "_1", i);
                    }
                }

                //If any input parameter has Eumeration Type with only 2 possible values then that name adding to possibleBooleanParameterList
                if (parameterList[i].TypeData.Type == ParameterType.Enumeration || parameterList[i].TypeData.Type == ParameterType.Boolean)
                {
                    if (parameterList[i].TypeData.ValueChoice.Length == 2)
                    {
                        possibleBooleanParameterList.Add(description[i].Name);
                    }
                }
            }

            // SG parameters follow, grouped by group number. Example: P_SG_2, Q_SG_1, R_SG_2
            // become Q_SG_1, P_SG_2, R_SG_2, so ReadSGParameters switches to group 1 and then to
            // group 2, two edit-group writes instead of three.
            readAllParameters.AddRange(setPar1);
            readAllParameters.AddRange(setPar2);
            readAllParameters.AddRange(setPar3);
            readAllParameters.AddRange(setPar4);
            readAllParameters.AddRange(setPar5);
            readAllParameters.AddRange(setPar6);

            foreach (string str in tempCounterDic.Keys)
            {
                counterDic.Add(str, 0);
            }

            int j = 0;
            foreach (IEC61850ParameterDescription iec61850Desc in nonSGParams)
            {
                if (counterDic.ContainsKey(iec61850Desc.Name))
                {
                    if (counterDic[iec61850Desc.Name] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[iec61850Desc.Name + "_" + counterDic[iec61850Desc.Name]]);
                        counterDic[iec61850Desc.Name] = counterDic[iec61850Desc.Name] + 1;
                    }
                    else
                    {
                        counterDic[iec61850Desc.Name] = 1;
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[iec61850Desc.Name]);
                }
                j++;
            }

            foreach (string str in readSGParameters)
            {
                if (counterDic.ContainsKey(str))
                {
                    if (counterDic[str] > 0)
                    {
                        readWriteOrderDic.Add(j, tempDic[str + "_" + counterDic[str]]);
                        counterDic[str] = counterDic[str] + 1;
                    }
                    else
                    {
                        counterDic[str] = 1;
                    }
                }
                else
                {
                    readWriteOrderDic.Add(j, tempDic[str]);
                }
                j++;
            }

            try
            {
                if (readSGParameters.Count == 0)
                {
                    readSGParameters = null;
                }
            }
            catch
            {
            }

            IEC61850ParameterDescription[] iParam = nonSGParams.ToArray();

            sendFlag = true;
            // paramWritten is reset so that only writes from this job can make Exit offer to
            // store.
            paramWritten = false;

            if (iParam == null || iParam.Length == 0)
            {
                StartReading();
                return;
            }
           
            #region LR_Enhancement
            // Applies only to IEDs that support logic gates. If a bulk parameter is in the
            // blocking-logic list, ValidateBlockingLogic must pass, or an exception with the
            // blockingLogicException text ends the call. The loop stops at the first match, so one
            // name is validated.
            if (ConPackUtilities.IsLogicGateSupported(iedNavigatorStructureObject))
            {
                List<string> parametersLR = ConPackUtilities.GetParametersBlockingLogic();
                List<string> parametersBlockToValidate = new List<string>();
                List<string> parametersNames = new List<string>();

                bool validationRequired = false;

                foreach (IEC61850ParameterDescription iec61850Desc in iParam)
                {
                    if (parametersLR.Contains(iec61850Desc.Name))
                    {
                        validationRequired = true;
                        parametersNames.Add(iec61850Desc.Name);
                        break;
                    }
                }

                if (validationRequired && !ConPackUtilities.ValidateBlockingLogic(iedNavigatorStructureObject, out parametersBlockToValidate, parametersNames))
                {
                    string cannotBlockString = string.Join(",", parametersBlockToValidate.ToArray());
                    new PCMToolException(resourceManager.GetString("blockingLogicError") + cannotBlockString + resourceManager.GetString("blockingLogicErrorReason"), Category.Error);
                    throw new Exception(resourceManager.GetString("blockingLogicException"));
                }
            }
            #endregion LR_Enhancement

            #region Forward ACT and Trip value management
                // Parameters that appear in either active-group attribute list trigger
                // ValidateTripvalue. A failure throws with lrReasonBits formatted into the
                // InhibitValueError text.
                List<string> activeSGCollection = new List<string>();
                activeSGCollection.AddRange(ConPackUtilities.GetActiveSGOneAttributeName());
                activeSGCollection.AddRange(ConPackUtilities.GetActiveSGTwoAttributeName());

                List<string> setttingGroupParametersCollection = new List<string>();

                bool checkTripValue = false;
                foreach (IEC61850ParameterDescription iec61850Desc in iParam)
                {
                    if (activeSGCollection.Contains(iec61850Desc.Name))
                    {
                        setttingGroupParametersCollection.Add(iec61850Desc.Name);
                        checkTripValue = true;
                    }
                }

                if (checkTripValue && !ConPackUtilities.ValidateTripvalue(iedNavigatorStructureObject, setttingGroupParametersCollection,ref lrReasonBits))
                {
                    string InhibitTxtValue = string.Format(resourceManager.GetString("InhibitValueError"), lrReasonBits);
                    throw new Exception(InhibitTxtValue);
                }
            #endregion Forward ACT and Trip value management

            // Edit-group and active-group values are checked against the number of groups by
            // ValidateNoOfSG. Either check failing throws before the job starts.
            foreach (IEC61850ParameterDescription iec61850Desc in iParam)
            {
                if (iec61850Desc.Name.Equals(GetSGSelectionAttributeName()))
                {
                    if (!ConPackUtilities.ValidateNoOfSG(iedNavigatorStructureObject, iec61850Desc.Name))
                    {
                        new PCMToolMessage("Edit SG value should not be greater than No Of SG", Category.Error);
                        throw new Exception("Edit SG value should not be greater than No Of SG");
                    }
                }
                else if (iec61850Desc.Name.Equals(GetActiveSGSelectionAttributeName()) && !ConPackUtilities.ValidateNoOfSG(iedNavigatorStructureObject, iec61850Desc.Name))
                {
                    new PCMToolMessage("Active SG value should not be greater than No Of SG", Category.Error);
                    throw new Exception("Active SG value should not be greater than No Of SG");
                }
            }

            new PCMToolMessage("Passing following parameters to communicationWrapper:");
            foreach (IEC61850ParameterDescription param in iParam)
            {
                new PCMToolMessage("Name: " + param.Name + ", Desc: " + param.Description + ", Value:" + param.Value.ToString());
                new PCMToolMessage("Setting Group parameters were not included in listing.");
            }
             
            commHelp.CommHelperParameterJobReadyEventHandler = new CommunicationHelper.CommHelperParameterJobReadyEvent(ExternalJobReadyEvent);
            commHelp.CommHelperParameterJobStatusEventHandler = new CommunicationHelper.CommHelperParameterJobStatusEvent(ExternalStatusEvent);
            // Sets the LR-supported property on the node only after every check has passed, just
            // before the job is launched.
            ConPackUtilities.SetIsLrSupportedProperty(iedNavigatorStructureObject);

            // Background thread. Completion arrives in ExternalJobReadyEvent, which runs the
            // grouped setting-group pass and then commits.
            new Thread(() => { commHelp.StartParameterWriteJob(iParam, jobControl); }) { IsBackground = true }.Start();
        }

        public int SettingGroupsInUse()
        {
            // Returns 2 in every case, separately from pSettingGroupsInUse.
            int value = 2;
            return value;
        }

        public bool HasFunctionSpecificSettingGroups()
        {
            // Returns false for every call.
            return false;
        }

    }
}
