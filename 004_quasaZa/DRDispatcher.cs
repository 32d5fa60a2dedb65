/*
 * Reads fault records from a protection device over Modbus or IEC 103 through CommunicationHelper,
 * decodes each fixed-layout response into five current snapshots plus start and trip times, and
 * writes them as COMTRADE CFG/DAT files. The waveforms in those files are sine waves synthesized
 * between the snapshots. InitializeDRConn must run first: it stores the navigator object every
 * other method uses and loads the Modbus fault addresses from XML. GetNumberOfRecordings reads the
 * scaling configuration and the raw responses into shared fields, while the id-based upload
 * re-reads only the responses. GetAvailableRecordingsData and both uploads rebuild records through
 * ParseFaultData, so their scaling depends on the last configuration read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Globalization;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces;
using System.Threading;
using System.Reflection;
using System.Resources;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities;

namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    /// <summary>
    /// Holds all per-device state in instance fields with no locking, and public calls replace
    /// shared lists such as FaultListDescriptions and FaultRecordList, so calls on one instance
    /// should not overlap. Most methods ignore their nsoSelectedObject argument and work on the
    /// object stored by InitializeDRConn.
    /// </summary>
    public class DRDispatcher : IPCMDRDispatcher_v2, IPCMDRDispatcher
    {
        #region private-fields
        /// <summary>
        /// Parsed records. ParseFaultData replaces this with a new list on each call, so record
        /// numbers restart at 1 on every parse. Ids shown in the recordings table therefore only
        /// stay meaningful while the raw response list is unchanged.
        /// </summary>
        private List<FaultRecord> FaultRecordList = new List<FaultRecord>();
        /// <summary>
        /// Relative file name. InitializeDRConn combines it with the device's Location property to
        /// find the XML that lists fault numbers and Modbus start addresses.
        /// </summary>
        private const string FR_FILE_PATH = "FaultRecordsAddress.xml";
        private MODBUSSerialCommunicationWrapper communicationWrapper;
        /// <summary>
        /// Carries all device traffic: the online check, register and settings reads, and fault
        /// reads. Its ModbusSession flag is read right after IsDeviceOnline to choose between the
        /// Modbus and IEC 103 paths.
        /// </summary>
        private CommunicationHelper commHelper;
        /// <summary>
        /// Number/startAddress pairs loaded from XML. It stays null until InitializeDRConn runs and
        /// is only used on the Modbus path, where it is handed to ReadFaultFromIED.
        /// </summary>
        private List<Fault> FaultListAddress;
        /// <summary>
        /// Raw fault responses from the last device read. GetNumberOfRecordings and the id-based
        /// upload reset it before reading. GetAvailableRecordingsData and the path-only upload
        /// parse whatever it holds, so they produce nothing until a read has filled it.
        /// </summary>
        private List<Fault> FaultListDescriptions = new List<Fault>();
        /// <summary>
        /// Set only by InitializeDRConn. Every public method that reads or writes recordings
        /// dereferences it, so calling any of them before initialization fails.
        /// </summary>
        private IPCMNavigatorStructureObject refNso;
        /// <summary>
        /// Line frequency. It is reset to 0 at the start of each configuration read and set to 50
        /// or 60 only once the frequency setting is read. MakeAllSamples uses it both to choose the
        /// sample step and as the sine frequency.
        /// </summary>
        private double Frequency;
        /// <summary>
        /// Phase primary rating. In CT mode it scales phase currents; in sensor mode a value of
        /// exactly 250 or 80 selects the lookup table that resolves SecondaryCurrent.
        /// </summary>
        private double PrimaryCurrent;
        /// <summary>
        /// A zero value read from the device marks sensor mode. It is then replaced from a lookup
        /// keyed by the range setting, and stays zero if no table entry matches.
        /// </summary>
        private double SecondaryCurrent;
        /// <summary>
        /// Io primary rating. It scales the Io channel in CT mode, and in sensor mode when
        /// IsInternalMode is nonzero. Unlike the other ratings it is not reset before a
        /// configuration read.
        /// </summary>
        private double IoPrimaryCurrent;
        /// <summary>
        /// Set only by the Modbus configuration read; the IEC 103 path keeps whatever an earlier
        /// read left. Zero makes the sensor-mode Io scaling reuse the phase factor.
        /// </summary>
        private int IsInternalMode;
        /// <summary>
        /// Holds "CT" or "SENSOR" after a configuration read. While it is still empty,
        /// ParseFaultData and CreateComtradeFile take their non-CT branch, which is sensor scaling.
        /// </summary>
        private string IEDType = string.Empty;

        /// <summary>
        /// Shared localized message table looked up by key. ResourceManager.GetString returns null
        /// for a key it cannot find, so such messages would be null.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.DRDispatcher.Dyn_DRDispatcher", Assembly.GetExecutingAssembly());
        #endregion

        #region public-interface
        /// <summary>
        /// Only creates the communication helper; no device is attached until InitializeDRConn
        /// supplies the navigator object.
        /// </summary>
        public DRDispatcher()
        {
            commHelper = new CommunicationHelper();
        }

        /// <summary>
        /// Not supported. IsClearLEDsPossible returns false, so callers that check first do not
        /// reach this.
        /// </summary>
        public void ClearLEDs(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both delete overloads throw with a localized message; IsDeleteRecordingSubsetPossible
        /// returns false to steer callers away.
        /// </summary>
        public void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds)
        {
            throw new Exception(resourceManager.GetString("deleteNotSupported"));
        }

        public void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            throw new Exception(resourceManager.GetString("deleteNotSupported"));
        }

        /// <summary>
        /// Manual triggering is not supported; IsExecuteManualTrigPossible returns false.
        /// </summary>
        public void ExecuteManualTrig(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Builds the recordings table from FaultListDescriptions without contacting the device, so
        /// it reflects the last read. Every response becomes a row, including all-zero ones that
        /// GetNumberOfRecordings does not count. Such a response decodes to month 0, which the
        /// DateTime constructor rejects, and that exception is not caught here.
        /// </summary>
        public System.Data.DataTable GetAvailableRecordingsData(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            RecordingInformationCollection tempRecordingInformation = new RecordingInformationCollection();
            RecordingInformation recordingInfo = null;
            HeaderFile headerFile = new HeaderFile();
            int[] seconds = new int[2] { 0, 0 };
            // Re-parses with the current scaling fields, so FaultRecordList and its numbering
            // follow the order of FaultListDescriptions.
            ParseFaultData();

            foreach (FaultRecord fault in FaultRecordList)
            {
                recordingInfo = new RecordingInformation();

                recordingInfo.AIChannelsUsed = 4;// Phase Current: L1 L2 L3,Io
                recordingInfo.BIChannelsUsed = 0;

                // Splits decimal seconds into whole seconds and milliseconds, because DateTime
                // takes them as separate integers. For example, 12.345 becomes [12, 345].
                seconds = SplitSeconds(fault.StartDateTime.Seconds);

                DateTime triggerTime = new DateTime(fault.StartDateTime.Year, fault.StartDateTime.Month, fault.StartDateTime.Day,
                                                                        fault.StartDateTime.Hour, fault.StartDateTime.Minutes, seconds[0], seconds[1]);
                // Fixed 100 ms pre-trigger. It matches the 100 samples MakeAllSamples generates
                // before the start snapshot and the 100 zero digital rows in MakeDigitalSamples.
                DateTime preTriggerTime = triggerTime.AddMilliseconds(-100);

                // Overwritten further down by the pre-trigger duration in milliseconds, so the
                // timestamp set here does not reach the table.
                recordingInfo.PreTriggeringTime = headerFile.GetTimestampWithMilliseconds(preTriggerTime);
                recordingInfo.TrigDateTime = headerFile.GetTimestampWithMilliseconds(triggerTime);
                // Frequency is 50 or 60 after a configuration read and 0 before one.
                recordingInfo.SystemFreq = Convert.ToInt32(Frequency);
                // Fixed at 1000, the same rate CreateComtradeFile declares with AddSamplingRate.
                recordingInfo.SamplingFrequency = 1000;

                // A tick is 100 ns, so dividing by 10000 gives milliseconds. Because
                // preTriggerTime is exactly 100 ms earlier, this evaluates to 100.
                Int64 preTime = (triggerTime.Ticks - preTriggerTime.Ticks) / 10000;
                double recordingTime = 0;
                if (preTime >= 0)//To avoid issues with negative pre trigger time in RedRec.
                {
                    // Total length equals the synthesized sample count: milliseconds from start to
                    // trip plus the 300 fixed samples of MakeAllSamples. For example, a start at
                    // 12.345 s and a trip at 12.425 s in the same minute give 80 + 300 = 380 ms.
                    // The post-trigger time below is then 380 - 100 = 280.
                    recordingTime = GetNumberofSamples(fault.StartDateTime, fault.TripDateTime) + 300;
                }
                double postTime = 0;
                postTime = recordingTime - preTime;
                recordingInfo.PostTriggeringTime = postTime.ToString(CultureInfo.InvariantCulture);
                recordingInfo.PreTriggeringTime = preTime.ToString(CultureInfo.InvariantCulture);
                recordingInfo.TotalRecordingTime = recordingTime.ToString(CultureInfo.InvariantCulture);

                // Identity fields come from the stored navigator object, not from
                // nsoSelectedObject. RecorderId and ObjectName both carry the station address.
                recordingInfo.IEDType = refNso.Dso.GetPropertyValue("Description").ToString();
                recordingInfo.IEDName = refNso.Dso.GetPropertyValue("SCLTechnicalKey").ToString();
                recordingInfo.StationId = refNso.Dso.GetPropertyValue("Name").ToString();
                recordingInfo.RecorderId = refNso.Dso.GetPropertyValue("Station_Address").ToString();
                recordingInfo.ObjectName = refNso.Dso.GetPropertyValue("Station_Address").ToString();

                // This is the 1-based position assigned by ParseFaultData. UploadIEDRecordings
                // converts each requested id to int and matches it against this number.
                recordingInfo.RecordingIdentity = fault.Number.ToString(CultureInfo.InvariantCulture);
                recordingInfo.RecordingNumber = fault.Number.ToString(CultureInfo.InvariantCulture);
                tempRecordingInformation.Add(recordingInfo);
            }
            return tempRecordingInformation.GetDataTable();

        }

        public string GetMapFile(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Checks that the device is online, reads its scaling configuration for the active
        /// protocol, then reads all fault responses and counts those with any nonzero payload byte.
        /// A failure inside the try before counting returns -1; a failure during counting returns
        /// the partial count. boolPossiblyMore is never written. An offline device is reported by
        /// throwing, outside the try.
        /// </summary>
        public int GetNumberOfRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ref bool boolPossiblyMore)
        {
            int numberOfRecordings = -1;

            bool isDeviceOnline = false;
            byte[] ackBytes;

            string address = string.Empty;
            bool isValid = false;
            this.FaultListDescriptions = new List<Fault>();

            bool isSessionModbus = true;
            bool? isOnline;

            // A null answer is treated the same as offline.
            isOnline = this.commHelper.IsDeviceOnline(this.refNso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.DRT);

            if (isOnline.HasValue)
            {
                isDeviceOnline = isOnline.Value;
            }

            // Read after the online check, in the same order UploadIEDRecordings uses.
            isSessionModbus = commHelper.ModbusSession;

            if (!isDeviceOnline)
            {
                throw new System.Exception(resourceManager.GetString("deviceOffline"));
            }

            try
            {
                if (isSessionModbus)
                {
                    // Fills Frequency, the current ratings and IEDType. A failed read aborts
                    // before any fault data is requested; the thrown exception is caught below,
                    // and the method returns -1.
                    if (!ReadConfigurationFromIED())
                    {
                        throw new Exception("Configuration read from IED failed.");
                    }
                }
                else
                {
                    if (!ReadConfigurationFromIEDForIEC103())
                    {
                        throw new Exception("Configuration read from IED failed.");
                    }
                }

                // Fixed 200 ms pause between the configuration reads and the fault reads.
                Thread.Sleep(200);
                // Without a Station_Address property the address stays empty and is passed on as
                // such.
                if (refNso.Dso.HasProperty("Station_Address"))
                    address = refNso.Dso.GetPropertyValue("Station_Address").ToString();



                if (isSessionModbus)
                {
                    // Modbus reads at the addresses loaded by InitializeDRConn; IEC 103 reads
                    // without an address list.
                    FaultListDescriptions = commHelper.ReadFaultFromIED(refNso, address, FaultListAddress);
                }
                else
                {
                    FaultListDescriptions = commHelper.ReadFaultFromIEDVia103(refNso, address);
                }

                // Switches from the -1 error value to 0 only once both reads have returned.
                numberOfRecordings = 0;
                foreach (Fault row in FaultListDescriptions)
                {
                    isValid = false;
                    // The payload excludes the first 3 and last 2 bytes of each response; a
                    // 61-byte response yields 56 bytes copied from index 3. A response shorter
                    // than 5 bytes gives a negative array length, and the resulting exception ends
                    // counting in the catch.
                    ackBytes = new byte[row.Response.Length - 5];
                    Array.Copy(row.Response, 3, ackBytes, 0, ackBytes.Length);
                    
                    // A record counts only if some payload byte is nonzero; an all-zero payload is
                    // treated as an empty slot.
                    if(ackBytes.Any(x => x != 0x0))
                    {
                        isValid = true;
                    }
                    
                    if (isValid)
                    {
                        numberOfRecordings++;
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are reported twice: a debug message with the exception text, and an
                // info message with the localized text and device caption. The count reached so
                // far is returned instead of rethrowing.
                PCMToolMessage pcmMsg5 = new PCMToolMessage(ex.Message, Category.Debug);
                PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("ErrorInGettingRecords"), Category.Info, "", refNso.Caption);

            }
            return numberOfRecordings;
        }

        /// <summary>
        /// IEC 103 counterpart of ReadConfigurationFromIED, where one settings read supplies all
        /// ratings: index 0 is the secondary rating, 1 the primary, 3 the Io primary, 4 the
        /// frequency flag and 5 the sensor range. It returns true as soon as a non-null array
        /// arrives, without the zero checks of the Modbus version. An array too short for the
        /// indexes used throws inside the try and yields false. IsInternalMode is not touched.
        /// </summary>
        private bool ReadConfigurationFromIEDForIEC103()
        {
            string address = string.Empty;
            bool retVal = false;
            this.Frequency = 0;
            this.PrimaryCurrent = 0;
            this.SecondaryCurrent = 0;

            try
            {
                //For 103 Protocol

                if (refNso.Dso.HasProperty("Station_Address"))
                    address = refNso.Dso.GetPropertyValue("Station_Address").ToString();


                uint[] settings = commHelper.ReadSettings(refNso, address);
                if (settings != null)
                {
                    this.SecondaryCurrent = settings[0];
                    this.PrimaryCurrent = settings[1];
                    // A frequency flag of 0 means 50 Hz; any other value gives 60 Hz.
                    this.Frequency = settings[4] == 0 ? 50 : 60;
                    this.IoPrimaryCurrent = settings[3];
                    retVal = true;

                    // A zero secondary rating marks sensor mode, and the range setting then picks
                    // the effective rating. With primary 250, code 2 gives 250 and code 3 gives
                    // 1250; with primary 80, code 1 gives 25.6. Any other primary or code leaves
                    // the rating at 0.
                    if (this.SecondaryCurrent.Equals(0))
                    {
                        IEDType = "SENSOR";
                        if (this.PrimaryCurrent.Equals(250.0))
                        {
                            switch (settings[5])
                            {
                                case 0: this.SecondaryCurrent = 40; break;
                                case 1: this.SecondaryCurrent = 80; break;
                                case 2: this.SecondaryCurrent = 250; break;
                                case 3: this.SecondaryCurrent = 1250; break;
                                default: break;
                            }
                        }
                        else if (this.PrimaryCurrent.Equals(80.0))
                        {
                            switch (settings[5])
                            {
                                case 0: this.SecondaryCurrent = 12.8; break;
                                case 1: this.SecondaryCurrent = 25.6; break;
                                case 2: this.SecondaryCurrent = 80; break;
                                case 3: this.SecondaryCurrent = 400; break;
                                default: break;
                            }
                        }
                    }
                    else
                    {
                        IEDType = "CT";
                    }

                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage pcmMsg = new PCMToolMessage("Failed to read the configuration parameters from IED via IEC 103 :" + ex.Message, Category.Debug);
                retVal = false;
            }

            return retVal;


        }

        /// <summary>
        /// Stores the navigator object for all later calls and rebuilds FaultListAddress from the
        /// XML next to the device's Location. The file must have a FaultRecords root whose
        /// attributed children carry number and startAddress attributes. A missing file, or a
        /// missing Location property that gives an empty path, only logs an info message. A child
        /// lacking either attribute throws; the catch logs it, and entries added before it are
        /// kept.
        /// </summary>
        public void InitializeDRConn(IPCMNavigatorStructureObject nso)
        {
            DateTime start = DateTime.Now;

            string faultsConfigFilePath = "", path = string.Empty;
            XmlDocument doc = new XmlDocument();
            // Loading does not resolve external resources, such as a DTD referenced by the file.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = false;
            path = "/FaultRecords";
            refNso = nso;
            FaultListAddress = new List<Fault>();
            if (nso.Dso.HasProperty("Location")) faultsConfigFilePath = System.IO.Path.Combine(nso.Dso.GetPropertyValue("Location").ToString(), FR_FILE_PATH);
            try
            {
                if (System.IO.File.Exists(faultsConfigFilePath))
                {
                    doc.Load(faultsConfigFilePath);
                    XmlNode xn = doc.SelectSingleNode(path);
                    if (xn != null)
                    {
                        // The filter skips children without an attribute collection, such as text
                        // or comment nodes.
                        foreach (XmlNode xnn in xn.ChildNodes.Cast<XmlNode>().Where(node => node.Attributes != null))
                        {
                            if (xnn.Attributes != null)
                                FaultListAddress.Add(new Fault(xnn.Attributes["number"].Value, xnn.Attributes["startAddress"].Value));
                           
                        }

                    }
                    // Logged only when the file exists, as a debug message with the elapsed load
                    // time.
                    PCMToolMessage pcmDebugMsg = new PCMToolMessage("Total time taken to Initialize Fault record List: " + (DateTime.Now - start).ToString(), Category.Debug, "", nso.Caption, this);
                }
                else
                {
                    PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("faultRecordAddressFileNotexist"), Category.Info, "", nso.Caption);
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage pcmMsg = new PCMToolMessage(ex.Message, Category.Info);
            }

        }

        /// <summary>
        /// The capability queries below return constants whatever object is passed. LED clearing,
        /// subset delete, manual trigger and map files are reported unavailable; recording counts
        /// and subset upload are reported available.
        /// </summary>
        public bool IsClearLEDsPossible(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            return false;
        }

        public bool IsDeleteRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            return false;
        }

        public bool IsExecuteManualTrigPossible(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            return false;
        }

        public bool IsMapFileAvailable(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            return false;
        }

        public bool IsNumberOfRecordingsAvailable(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            return true;
        }

        public bool IsUploadIEDRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject)
        {
            return true;
        }

        public event DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.ExecuteManualTrigHandler OnExecuteManualTrig;

        /// <summary>
        /// Re-reads fault responses for the stored device, parses them with the current scaling
        /// fields, then writes COMTRADE files for the records whose numbers appear in
        /// alRecordingIds. Configuration is not re-read here, so scaling comes from the last
        /// GetNumberOfRecordings call. An offline device logs a warning and returns without
        /// throwing. A failure during read or parse is logged and the method returns, except that a
        /// missing navigator object is reported by throwing.
        /// </summary>
        public void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds, string strSavePath)
        {
            bool isDeviceOnline = false;
            string address = string.Empty;
            string strRecordingName = string.Empty;
            this.FaultListDescriptions = new List<Fault>();
            bool isModbusSession = true;
            try
            {
                if (refNso.Dso.HasProperty("Station_Address"))
                    address = refNso.Dso.GetPropertyValue("Station_Address").ToString();

                bool? isOnline;

                // Null means the state is unknown, and it is treated as offline.
                isOnline = this.commHelper.IsDeviceOnline(this.refNso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.DRT);

                if (isOnline.HasValue)
                {
                    isDeviceOnline = isOnline.Value;
                }

                isModbusSession = this.commHelper.ModbusSession;

                if (isDeviceOnline)
                {
                    DateTime start = DateTime.Now;
                    // The same fixed 200 ms pause as in GetNumberOfRecordings, taken before
                    // reading faults.
                    Thread.Sleep(200);

                    if (isModbusSession)
                    {
                        this.FaultListDescriptions = commHelper.ReadFaultFromIED(refNso, address, FaultListAddress);
                    }
                    else
                    {
                        FaultListDescriptions = commHelper.ReadFaultFromIEDVia103(refNso, address);
                    }
                    PCMToolMessage pcmDebugMsg = new PCMToolMessage("Total time taken to Read faults: " + (DateTime.Now - start).ToString(), Category.Debug, "", refNso.Caption, this);

                }
                else
                {
                    PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.Warning, "", refNso.Caption);
                    return;
                }

                DateTime startTime = DateTime.Now;
                ParseFaultData();
                PCMToolMessage pcmDebugMsgParseFault = new PCMToolMessage("Total time taken to Parse faults: " + (DateTime.Now - startTime).ToString(), Category.Debug, "", refNso.Caption, this);
            }
            catch (Exception ex1)
            {
                // With no navigator object every access above fails. A new exception is thrown
                // here because the log calls below also need the object's caption.
                if (refNso == null)
                {
                    throw new Exception("IPCMNavigatorStructureObject null");
                }
                PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("errorInFaultParsing") + " " + ex1.Message, Category.Debug, "", refNso.Caption);
                PCMToolMessage pcmMsg1 = new PCMToolMessage(resourceManager.GetString("errorInFaultParsing"), Category.Error, "", refNso.Caption);
                return;
            }

            try
            {
                // Pairs every parsed record with every requested id whose Convert.ToInt32 value
                // equals the record number. Files are therefore written in record order, a
                // duplicated id writes the same record twice, and unknown ids are ignored. An id
                // that cannot be converted throws into the catch below.
                IEnumerable<FaultRecord> faults = from fault in FaultRecordList from recordCount in alRecordingIds.Cast<object>().Where(recordCount => fault.Number == Convert.ToInt32(recordCount)) select fault;
                foreach (FaultRecord fault in faults)
                {
                    // Only the last returned name is kept, so the outcome below reflects the last
                    // record written.
                    strRecordingName = CreateComtradeFile(fault, strSavePath);
                }

                // The name is empty when no id matched or the last file creation failed. Otherwise
                // the upload event is raised once, with the file name stripped of folder and
                // extension.
                if (strRecordingName != string.Empty)
                {
                    //In order to update SWRL=> Invoke the 'OnUploadIEDRecording' 
                    //For SWRL: we require RecordingIdentity
                    if (onUploadIEDRecording != null) onUploadIEDRecording(nsoSelectedObject, Path.GetFileNameWithoutExtension(strRecordingName));

                }
                else
                {
                    PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("errorInUploading"), Category.Error, "", refNso.Caption);
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("errorInUploading"), Category.Error, "", refNso.Caption);
            }
        }

        /// <summary>
        /// Writes COMTRADE files for every record in FaultListDescriptions without checking the
        /// device or reading anything; it only re-parses the last read. Before any read the list is
        /// empty, so no record is written and an upload error is logged.
        /// </summary>
        public void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, string strSavePath)
        {
            string address = string.Empty;
            string strRecordingName = string.Empty;

            try
            {
                if (refNso.Dso.HasProperty("Station_Address"))
                    address = refNso.Dso.GetPropertyValue("Station_Address").ToString();

                DateTime startTime = DateTime.Now;
                ParseFaultData();
                PCMToolMessage pcmDebugMsgParseFault = new PCMToolMessage("Total time taken to Parse faults: " + (DateTime.Now - startTime).ToString(), Category.Debug, "", refNso.Caption, this);

            }
            catch (Exception ex1)
            {
                if (refNso == null)
                {
                    throw new Exception("IPCMNavigatorStructureObject null");
                }
                PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("errorInFaultParsing") + " " + ex1.Message, Category.Debug, "", refNso.Caption);
                PCMToolMessage pcmMsg1 = new PCMToolMessage(resourceManager.GetString("errorInFaultParsing"), Category.Error, "", refNso.Caption);
                return;
            }

            try
            {
                // All parsed records are written. As in the id-based overload, only the last
                // returned name decides between raising the event and logging an error.
                foreach (FaultRecord fault in FaultRecordList)
                {
                    strRecordingName = CreateComtradeFile(fault, strSavePath);
                }
                if (strRecordingName != string.Empty)
                {
                    //In order to update SWRL=> Invoke the 'OnUploadIEDRecording' 
                    //For SWRL: we require RecordingIdentity
                    if (onUploadIEDRecording != null) onUploadIEDRecording(nsoSelectedObject, Path.GetFileNameWithoutExtension(strRecordingName));

                }
                else
                {
                    PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("errorInUploading"), Category.Error, "", refNso.Caption);
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage pcmMsg = new PCMToolMessage(resourceManager.GetString("errorInUploading"), Category.Error, "", refNso.Caption);
            }
        }

        public event ClearLEDsHandler onClearLEDs;

        public event DeleteRecordingHandler onDeleteRecording;

        /// <summary>
        /// Raised at most once per upload call, with the selected object and the base name of the
        /// last file written.
        /// </summary>
        public event UploadIEDRecordingHandler onUploadIEDRecording;
        #endregion


        #region private-methods
        /// <summary>
        /// Modbus configuration read. Single input registers (function code 4) are read one after
        /// another, each through GetConfigValuefromIED with its 200 ms pause and up to three tries,
        /// so a full read takes at least 1 s, or 1.2 s in sensor mode. The first failing read
        /// returns false and leaves later fields at their reset or earlier values. A station
        /// address that is not a number from 0 to 255 throws in Convert.ToByte and ends as false.
        /// </summary>
        private bool ReadConfigurationFromIED()
        {
            int[] values = null;
            UInt16 noOfRegs;
            string address = string.Empty;
            string parmAddr = string.Empty;
            bool retVal = false;
            this.Frequency = 0;
            this.PrimaryCurrent = 0;
            this.SecondaryCurrent = 0;
            try
            {
                //For Modbus Protocol => Frequency
                noOfRegs = Convert.ToUInt16(1);

                // One register per request, so values[0] holds each result. The same array is
                // reused for every read.
                values = new int[Convert.ToInt32(noOfRegs)];
                short funcCode = 4;
                if (refNso.Dso.HasProperty("Station_Address"))
                    address = refNso.Dso.GetPropertyValue("Station_Address").ToString();
                parmAddr = "39";


                retVal = GetConfigValuefromIED(Convert.ToByte(address), funcCode, Convert.ToUInt16(parmAddr), noOfRegs, ref values);

                if (retVal)
                {
                    // A register value of 0 means 50 Hz; anything else gives 60 Hz.
                    Frequency = values[0] == 0 ? 50 : 60;

                }
                else
                    return false;

                //For Modbus Protocol => PrimaryCurrent
                //noOfRegs is already 1
                parmAddr = "53";
                retVal = GetConfigValuefromIED(Convert.ToByte(address), funcCode, Convert.ToUInt16(parmAddr), noOfRegs, ref values);

                if (retVal)
                {
                    PrimaryCurrent = Convert.ToDouble(values[0]);
                }
                else
                    return false;

                //For Modbus Protocol => SecondaryCurrent
                parmAddr = "52";
                retVal = GetConfigValuefromIED(Convert.ToByte(address), funcCode, Convert.ToUInt16(parmAddr), noOfRegs, ref values);

                if (retVal)
                {
                    SecondaryCurrent = Convert.ToDouble(values[0]);
                }
                else
                    return false;



                //For Modbus Protocol => IO Primary
                parmAddr = "55";
                retVal = GetConfigValuefromIED(Convert.ToByte(address), funcCode, Convert.ToUInt16(parmAddr), noOfRegs, ref values);

                if (retVal)
                {
                    IoPrimaryCurrent = Convert.ToDouble(values[0]);
                }
                else
                    return false;

                parmAddr = "35";
                retVal = GetConfigValuefromIED(Convert.ToByte(address), funcCode, Convert.ToUInt16(parmAddr), noOfRegs, ref values);

                if (retVal)
                {
                    // Zero selects phase scaling for the Io channel in sensor mode; see
                    // ParseFaultData and CreateComtradeFile.
                    IsInternalMode = values[0];
                }
                else
                    return false;





                // In sensor mode the range register picks the effective rating; primary 80 with
                // range code 3 gives 400. A primary other than 250 or 80, or a code above 3,
                // leaves the rating at 0, which the final check rejects.
                if (SecondaryCurrent.Equals(0))
                {
                    IEDType = "SENSOR";
                    parmAddr = "33";
                    retVal = GetConfigValuefromIED(Convert.ToByte(address), funcCode, Convert.ToUInt16(parmAddr), noOfRegs, ref values);

                    if (retVal)
                    {
                        if (this.PrimaryCurrent.Equals(250.0))
                        {
                            switch (values[0])
                            {
                                case 0: this.SecondaryCurrent = 40; break;
                                case 1: this.SecondaryCurrent = 80; break;
                                case 2: this.SecondaryCurrent = 250; break;
                                case 3: this.SecondaryCurrent = 1250; break;
                                default: break;
                            }
                        }
                        else if (this.PrimaryCurrent.Equals(80.0))
                        {
                            switch (values[0])
                            {
                                case 0: this.SecondaryCurrent = 12.8; break;
                                case 1: this.SecondaryCurrent = 25.6; break;
                                case 2: this.SecondaryCurrent = 80; break;
                                case 3: this.SecondaryCurrent = 400; break;
                                default: break;
                            }
                        }
                    }
                    else
                        return false;
                }
                else
                {
                    IEDType = "CT";
                }

                // Frequency is already 50 or 60 here, so in practice this rejects a zero primary
                // rating or an unresolved sensor rating.
                if (Frequency.Equals(0) || PrimaryCurrent.Equals(0) || SecondaryCurrent.Equals(0))
                {
                    return false;
                }
            }
            catch
            {
                // Any exception, including a bad address conversion, is logged as the device being
                // offline and yields false.
                PCMToolMessage pcmMsg = new PCMToolMessage("Reading configuration from IED threw an exception. --> Device was offline.", Category.Debug);
                return false;
            }

            return true;
        }





        /// <summary>
        /// Rebuilds FaultRecordList from FaultListDescriptions, numbering records 1, 2, 3 in list
        /// order. Each response needs at least 59 bytes, laid out as follows: bytes 3-10 the
        /// AtStartMinus100 snapshot, 11-18 AtStart, 19-26 the start time, 27-34 AtTrip, 35-42 the
        /// trip time, 43-50 AtTripPlus80 and 51-58 AtTripPlus200. A shorter response throws out of
        /// this method.
        /// </summary>
        private void ParseFaultData()
        {
            byte faultCount = 0;

            FaultRecordList = new List<FaultRecord>();
            FaultRecord faultRecord = null;
            Current currents = null;

            // Each raw count is multiplied by 0.01 times a rating. CT mode uses PrimaryCurrent for
            // phases and IoPrimaryCurrent for Io. Otherwise SecondaryCurrent scales the phases,
            // and Io reuses that factor when IsInternalMode is 0. For example, CT mode with
            // PrimaryCurrent 200 gives a phase factor of 2.
            double phaseCurrentMfactor = 0.01;
            double IocurrentMfactor = 0.01;

            if (IEDType == "CT")
            {
                phaseCurrentMfactor = phaseCurrentMfactor * PrimaryCurrent;
                IocurrentMfactor = IocurrentMfactor * IoPrimaryCurrent;
            }
            else
            {
                phaseCurrentMfactor = phaseCurrentMfactor * SecondaryCurrent;
                if (IsInternalMode == 0)
                {
                    IocurrentMfactor = phaseCurrentMfactor;
                }
                else
                {
                    IocurrentMfactor = IocurrentMfactor * IoPrimaryCurrent;
                }
            }
            PCMToolMessage pcmFactorMsg1 = new PCMToolMessage(string.Format("ParseFaultData:: PrimaryCurrent -->{0}", PrimaryCurrent), Category.Debug);
            PCMToolMessage pcmFactorMsg2 = new PCMToolMessage(string.Format("ParseFaultData:: SecondaryCurrent -->{0}", SecondaryCurrent), Category.Debug);
            PCMToolMessage pcmFactorMsg3 = new PCMToolMessage(string.Format("ParseFaultData:: PhasecurrentMfactor -->{0}", phaseCurrentMfactor), Category.Debug);
            PCMToolMessage pcmFactorMsg4 = new PCMToolMessage(string.Format("ParseFaultData:: IocurrentMfactor -->{0}", IocurrentMfactor), Category.Debug);


            // Null or empty input leaves FaultRecordList empty.
            if (FaultListDescriptions != null && FaultListDescriptions.Count > 0)
            {
                foreach (Fault fault in FaultListDescriptions)
                {
                    // faultCount is a byte, so a 256th record would wrap to number 0.
                    faultCount++;
                    PCMToolMessage pcmDebugMsg1 = new PCMToolMessage(string.Format("ParseFaultData:: Parsing Record Started-------------------------------------->{0}", faultCount), Category.Debug);
                    faultRecord = new FaultRecord();
                    faultRecord.CurrentValues = new Dictionary<string, Current>();


                    currents = new Current();


                    // Each 16-bit value arrives high byte first, and swapping the pair makes
                    // BitConverter on a little-endian host read Response[3] as the high byte.
                    // Values are signed, scaled, then multiplied by √2. For example, bytes 0x00
                    // 0x96 read as 150, and with factor 2 that gives 150 × 2 × 1.414 ≈ 424.26.
                    currents.I1Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[4], fault.Response[3] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I2Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[6], fault.Response[5] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I3Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[8], fault.Response[7] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I0Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[10], fault.Response[9] }, 0) * IocurrentMfactor * Math.Sqrt(2);

                    // Dividing the stored currents by these factors recovers the raw counts, so
                    // the debug lines below log device counts rather than amperes. A zero factor
                    // makes those logged values non-finite.
                    double maxPhase = phaseCurrentMfactor * Math.Sqrt(2);
                    double maxIo = IocurrentMfactor * Math.Sqrt(2);
                    PCMToolMessage pcmDebugMsg2 = new PCMToolMessage(string.Format("AtStartMinus100:: I1={0}, I2={1}, I3={2}, I0={3} ", currents.I1Value / maxPhase, currents.I2Value / maxPhase, currents.I3Value / maxPhase, currents.I0Value / maxIo), Category.Debug);

                    faultRecord.CurrentValues.Add(FaultValueAtTypes.AtStartMinus100.ToString(), currents);

                    currents = new Current();
                    currents.I1Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[12], fault.Response[11] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I2Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[14], fault.Response[13] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I3Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[16], fault.Response[15] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I0Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[18], fault.Response[17] }, 0) * IocurrentMfactor * Math.Sqrt(2);
                    PCMToolMessage pcmDebugMsg3 = new PCMToolMessage(string.Format("AtStart:: I1={0}, I2={1}, I3={2}, I0={3} ", currents.I1Value / maxPhase, currents.I2Value / maxPhase, currents.I3Value / maxPhase, currents.I0Value / maxIo), Category.Debug);
                    faultRecord.CurrentValues.Add(FaultValueAtTypes.AtStart.ToString(), currents);

                    currents = new Current();
                    currents.I1Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[28], fault.Response[27] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I2Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[30], fault.Response[29] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I3Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[32], fault.Response[31] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I0Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[34], fault.Response[33] }, 0) * IocurrentMfactor * Math.Sqrt(2);
                    PCMToolMessage pcmDebugMsg4 = new PCMToolMessage(string.Format("AtTrip:: I1={0}, I2={1}, I3={2}, I0={3} ", currents.I1Value / maxPhase, currents.I2Value / maxPhase, currents.I3Value / maxPhase, currents.I0Value / maxIo), Category.Debug);
                    faultRecord.CurrentValues.Add(FaultValueAtTypes.AtTrip.ToString(), currents);

                    currents = new Current();

                    currents.I1Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[44], fault.Response[43] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I2Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[46], fault.Response[45] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I3Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[48], fault.Response[47] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I0Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[50], fault.Response[49] }, 0) * IocurrentMfactor * Math.Sqrt(2);
                    PCMToolMessage pcmDebugMsg5 = new PCMToolMessage(string.Format("AtTripPlus80:: I1={0}, I2={1}, I3={2}, I0={3} ", currents.I1Value / maxPhase, currents.I2Value / maxPhase, currents.I3Value / maxPhase, currents.I0Value / maxIo), Category.Debug);

                    faultRecord.CurrentValues.Add(FaultValueAtTypes.AtTripPlus80.ToString(), currents);

                    currents = new Current();
                    currents.I1Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[52], fault.Response[51] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I2Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[54], fault.Response[53] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I3Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[56], fault.Response[55] }, 0) * phaseCurrentMfactor * Math.Sqrt(2);
                    currents.I0Value = (double)BitConverter.ToInt16(new byte[2] { fault.Response[58], fault.Response[57] }, 0) * IocurrentMfactor * Math.Sqrt(2);
                    PCMToolMessage pcmDebugMsg6 = new PCMToolMessage(string.Format("AtTripPlus200:: I1={0}, I2={1}, I3={2}, I0={3} ", currents.I1Value / maxPhase, currents.I2Value / maxPhase, currents.I3Value / maxPhase, currents.I0Value / maxIo), Category.Debug);

                    faultRecord.CurrentValues.Add(FaultValueAtTypes.AtTripPlus200.ToString(), currents);

                    // Each timestamp holds day, month, two-digit year (offset by 2000), hour,
                    // minute, whole second and a signed 16-bit millisecond word.
                    TimeStamp tStart = new TimeStamp();
                    tStart.Day = fault.Response[19];
                    tStart.Month = fault.Response[20];
                    tStart.Year = fault.Response[21] + 2000;
                    tStart.Hour = fault.Response[22];
                    tStart.Minutes = fault.Response[23];
                    // Whole seconds plus milliseconds, so second 12 with word 345 gives 12.345.
                    // The double is cast to decimal, which keeps at most 15 significant digits, so
                    // SplitSeconds later sees 12.345.
                    tStart.Seconds = (decimal)(fault.Response[24] + BitConverter.ToInt16(new byte[2] { fault.Response[26], fault.Response[25] }, 0) * 0.001);
                    faultRecord.StartDateTime = tStart;

                    TimeStamp tEnd = new TimeStamp();
                    tEnd.Day = fault.Response[35];
                    tEnd.Month = fault.Response[36];
                    tEnd.Year = fault.Response[37] + 2000;
                    tEnd.Hour = fault.Response[38];
                    tEnd.Minutes = fault.Response[39];
                    tEnd.Seconds = (decimal)(fault.Response[40] + BitConverter.ToInt16(new byte[2] { fault.Response[42], fault.Response[41] }, 0) * 0.001);
                    faultRecord.TripDateTime = tEnd;

                    // Number is the 1-based position in FaultListDescriptions and is the id
                    // exposed in the recordings table.
                    faultRecord.Number = faultCount;

                    FaultRecordList.Add(faultRecord);
                    PCMToolMessage pcmDebugMsg7 = new PCMToolMessage(string.Format("ParseFaultData:: Parsing Record Completed ------------------------------->{0}", faultCount), Category.Debug);
                }
            }
        }

        /// <summary>
        /// Pauses 200 ms before each parameter read and turns any exception into false.
        /// </summary>
        private bool GetConfigValuefromIED(byte stationId, int funcCode, ushort parmAddr, ushort noOfRegs, ref int[] values)
        {
            bool retVal = true;
            try
            {
                Thread.Sleep(200);
                retVal = ReadIEDParameters(stationId, funcCode, parmAddr, noOfRegs, ref values);
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Tries the read up to three times and stops at the first success. An exception ends the
        /// retries early and returns the last result, which is false. The helper fills Values
        /// through the ref parameter.
        /// </summary>
        private bool ReadIEDParameters(byte address, int functionCode, UInt16 start, UInt16 registers, ref int[] Values)
        {
            bool retVal = false;
            try
            {
                for (int currentRetryCount = 0; currentRetryCount < 3; currentRetryCount++)
                {
                    retVal = commHelper.ReadParameter(address, functionCode, start, registers, ref Values);
                    if (retVal)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                PCMToolMessage pcmMsg = new PCMToolMessage("Failed to read configuration parameter :" + address + ":" + ex.Message, Category.Debug);
            }
            return retVal;

        }

        /// <summary>
        /// Writes one record as a COMTRADE CFG/DAT pair with four analog current channels, two
        /// digital channels and 1000 samples per second. It returns the target path without
        /// extension. When the kernel data location is empty, nothing is written and comtradePath
        /// is returned unchanged; any exception returns an empty string. Scaling uses
        /// CalculateScalingFactor rather than ParseFaultData's factor.
        /// </summary>
        private string CreateComtradeFile(FaultRecord faultRecord, string comtradePath)
        {
            string Filename = string.Empty, Timestamp = string.Empty;
            try
            {
                double phaseCurrentMfactor = 0.0;
                double IocurrentMfactor = 0.0;

                // CT mode with PrimaryCurrent 100 gives 0.390625 A per count, so a peak of 424.26
                // A is stored as 1086. In sensor mode with IsInternalMode 0, the Io channel shares
                // the phase factor.
                if (IEDType == "CT")
                {
                    phaseCurrentMfactor = CalculateScalingFactor(PrimaryCurrent, 1);
                    IocurrentMfactor = CalculateScalingFactor(IoPrimaryCurrent, 1);
                }
                else
                {
                    phaseCurrentMfactor = CalculateScalingFactor(SecondaryCurrent, 1);
                    if (IsInternalMode == 0)
                    {
                        IocurrentMfactor = phaseCurrentMfactor;
                    }
                    else
                    {
                        IocurrentMfactor = CalculateScalingFactor(IoPrimaryCurrent, 1);
                    }
                }

                PCMToolMessage pcmDebugMsg1 = new PCMToolMessage(String.Format("CreateComtradeFile:: PrimaryCurrent --->{0}", PrimaryCurrent), Category.Debug);
                PCMToolMessage pcmDebugMsg2 = new PCMToolMessage(String.Format("CreateComtradeFile:: SecondaryCurrent --->{0}", SecondaryCurrent), Category.Debug);
                PCMToolMessage pcmDebugMsg3 = new PCMToolMessage(String.Format("CreateComtradeFile:: PhasescalingFactor --->{0}", phaseCurrentMfactor), Category.Debug);
                PCMToolMessage pcmDebugMsg4 = new PCMToolMessage(String.Format("CreateComtradeFile:: IoscalingFactor --->{0}", IocurrentMfactor), Category.Debug);


                // Must run before the sample loop and MakeDigitalSamples, which both read
                // SampleValues. It fills 300 samples plus one per millisecond from start to trip.
                MakeAllSamples(faultRecord, phaseCurrentMfactor, IocurrentMfactor);

                COMTRADEData data = new COMTRADEData();
                data.StationName = refNso.Dso.GetPropertyValue("Name").ToString();
                data.DeviceID = refNso.Dso.GetPropertyValue("Station_Address").ToString();

                // Channels 1 to 3 carry the phases, with the phase factor as multiplier so a
                // reader can turn each stored integer back into amperes. Channel 4 uses the Io
                // factor but still lists the phase ratings as its primary and secondary factors.
                AnalogChannel channel = new AnalogChannel();

                channel.ChannelNumber = 1;
                channel.ChannelID = "IL1";
                channel.PhaseIdentification = "A";//"N" for IoCurrent
                channel.CircuitComponent = "";
                channel.Unit = "A";
                channel.ChannelMultiplier = phaseCurrentMfactor;
                channel.ChannelOffset = 0;
                channel.TimeSkew = 0;
                channel.MinValue = -32768;
                channel.MaxValue = 32768;
                channel.PrimaryFactor = PrimaryCurrent;
                channel.SecondaryFactor = SecondaryCurrent;

                channel.ScalingIdentifier = 'P';
                data.AddChannel(channel);

                channel = new AnalogChannel();
                channel.ChannelNumber = 2;
                channel.ChannelID = "IL2";
                channel.PhaseIdentification = "B";//"N" for IoCurrent
                channel.CircuitComponent = "";
                channel.Unit = "A";
                channel.ChannelMultiplier = phaseCurrentMfactor;
                channel.ChannelOffset = 0;
                channel.TimeSkew = 0;
                channel.MinValue = -32768;
                channel.MaxValue = 32768;
                channel.PrimaryFactor = PrimaryCurrent;
                channel.SecondaryFactor = SecondaryCurrent;

                channel.ScalingIdentifier = 'P';
                data.AddChannel(channel);

                channel = new AnalogChannel();
                channel.ChannelNumber = 3;
                channel.ChannelID = "IL3";
                channel.PhaseIdentification = "C";//"N" for IoCurrent
                channel.CircuitComponent = "";
                channel.Unit = "A";
                channel.ChannelMultiplier = phaseCurrentMfactor;
                channel.ChannelOffset = 0;
                channel.TimeSkew = 0;
                channel.MinValue = -32768;
                channel.MaxValue = 32768;
                channel.PrimaryFactor = PrimaryCurrent;
                channel.SecondaryFactor = SecondaryCurrent;

                channel.ScalingIdentifier = 'P';
                data.AddChannel(channel);

                channel = new AnalogChannel();
                channel.ChannelNumber = 4;
                channel.ChannelID = "IL0";
                channel.PhaseIdentification = "N";//"N" for IoCurrent
                channel.CircuitComponent = "";
                channel.Unit = "A";
                channel.ChannelMultiplier = IocurrentMfactor;
                channel.ChannelOffset = 0;
                channel.TimeSkew = 0;
                channel.MinValue = -32768;
                channel.MaxValue = 32768;
                channel.PrimaryFactor = PrimaryCurrent;
                channel.SecondaryFactor = SecondaryCurrent;

                channel.ScalingIdentifier = 'P';
                data.AddChannel(channel);

                data.LineFrequency = Frequency;
                data.AddSamplingRate(1000);

                TimeStamp stamptime = new TimeStamp();
                stamptime.Year = faultRecord.StartDateTime.Year;
                stamptime.Month = faultRecord.StartDateTime.Month;
                stamptime.Day = faultRecord.StartDateTime.Day;
                stamptime.Hour = faultRecord.StartDateTime.Hour;
                stamptime.Minutes = faultRecord.StartDateTime.Minutes;
                // The first sample sits 0.1 s before the start, matching the 100 samples generated
                // ahead of it. The subtraction does not borrow from the minute, so a start at 0.05
                // s gives -0.05.
                stamptime.Seconds = faultRecord.StartDateTime.Seconds - (decimal)0.1;
                data.DataValueTimeStamp = stamptime;
                data.TriggerPointTimeStamp = faultRecord.StartDateTime;
                data.COMTRADEDataFileType = DataFileType.ASCIIFile;
                data.TimeMultiplication = 1;

                // Samples are added row by row, one value per channel, in the order MakeAllSamples
                // produced them.
                foreach (Sample sample in faultRecord.SampleValues)
                {
                    data.AddAnalogSample(1, sample.I1Value);
                    data.AddAnalogSample(2, sample.I2Value);
                    data.AddAnalogSample(3, sample.I3Value);
                    data.AddAnalogSample(4, sample.I0Value);
                }

                // Adding Digital Channels 
                DigitalChannel dChannel = new DigitalChannel();
                dChannel.ChannelID = "Start";
                dChannel.ChannelNumber = 1;
                dChannel.CircuitComponent = "";
                dChannel.NormalState = 0;
                dChannel.PhaseIdentification = "";
                data.AddChannel(dChannel);

                dChannel = new DigitalChannel();
                dChannel.ChannelID = "Operate";
                dChannel.ChannelNumber = 2;
                dChannel.CircuitComponent = "";
                dChannel.NormalState = 0;
                dChannel.PhaseIdentification = "";
                data.AddChannel(dChannel);

                // Adds one digital value per channel for every analog row, so both sample counts
                // match.
                MakeDigitalSamples(faultRecord, data);

                // Files are written only when the kernel reports a data location, even though they
                // go to comtradePath. The folder is created when missing.
                if (refNso.Kernel.PCMDataLocation != string.Empty)
                {

                    if (!Directory.Exists(comtradePath))
                    {
                        Directory.CreateDirectory(comtradePath);
                    }

                    int[] seconds = SplitSeconds(faultRecord.StartDateTime.Seconds);

                    // The base file name is the trigger time as yyyy_MM_dd_HH_mm_ss_fff. Two
                    // records starting in the same millisecond overwrite each other's files.
                    DateTime triggerTime = new DateTime(faultRecord.StartDateTime.Year, faultRecord.StartDateTime.Month, faultRecord.StartDateTime.Day,
                                                                        faultRecord.StartDateTime.Hour, faultRecord.StartDateTime.Minutes, seconds[0], seconds[1]);

                    Filename = triggerTime.Year.ToString("0000") + "_" + triggerTime.Month.ToString("00") + "_" + triggerTime.Day.ToString("00") +
                                "_" + triggerTime.Hour.ToString("00") + "_" + triggerTime.Minute.ToString("00") + "_" + triggerTime.Second.ToString("00") +
                                "_" + triggerTime.Millisecond.ToString("000");

                    PCMFileDescription m_SourceFileDescription1 = data.getConfigFile();
                    m_SourceFileDescription1.Save(Path.Combine(comtradePath, Filename) + ".CFG");


                    PCMFileDescription m_SourceFileDescription2 = data.getDataFile();
                    m_SourceFileDescription2.Save(Path.Combine(comtradePath, Filename) + ".DAT");


                    // The returned value becomes this base path, from which callers take the file
                    // name for the upload event.
                    comtradePath = Path.Combine(comtradePath, Filename);
                }

                return comtradePath;
            }
            catch (Exception ex)
            {
                PCMToolMessage pcmDebugMsg = new PCMToolMessage(ex.Message, Category.Info);
                return string.Empty;
            }
        }

        /// <summary>
        /// Counts-to-amperes factor. Every call passes 1 as secondaryFactor, so it reduces to
        /// 0.00390625 times the rating; a rating of 250 gives 0.9765625.
        /// </summary>
        private double CalculateScalingFactor(double primaryFactor, double secondaryFactor)
        {
            return (0.390625 * primaryFactor) / (secondaryFactor * 100.0);
        }

        /// <summary>
        /// Synthesizes the waveform from the five snapshots, one sample per step, in six segments:
        /// 80 samples held at the AtStartMinus100 amplitude, and 20 ramping to AtStart. Next come N
        /// ramping to AtTrip, where N is the start-to-trip milliseconds, and 20 ramping to
        /// AtTripPlus80. Last come 60 held there and 120 ramping to AtTripPlus200. The total of 300
        /// + N matches TotalRecordingTime and the digital row count.
        /// </summary>
        private void MakeAllSamples(FaultRecord fault, double phaseScalingFactor, double IoscalingFactor)
        {
            fault.SampleValues = new List<Sample>();
            Current tempCurrent;
            Sample sample;
            double sampleTime = 0;
            int resample = 0;
            int totalSamplesCount = 0;

            // Phase time restarts every 20 samples. Twenty steps of 1 ms span one 50 Hz cycle, and
            // twenty steps of 0.833 ms span about one 60 Hz cycle, so each reset lands near where
            // the sine would restart anyway.
            int regionSample = 20;

            // Any Frequency other than exactly 50, including 0 before a configuration read,
            // selects the 0.833 ms step.
            double samplingTime_sec = Frequency == 50 ? 0.001 : 0.000833;

            double I1 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I1Value;
            double I2 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I2Value;
            double I3 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I3Value;
            double I0 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I0Value;

            totalSamplesCount = 80;//TimeSEC*1000 samples

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if (i % regionSample == 0)
                {
                    sampleTime = 0;
                }

                tempCurrent = new Current();

                // The three phases are offset by 0, -120 and 120 degrees, and Io by 180 degrees.
                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                // Dividing by the scaling factor converts amperes to the stored integer count. The
                // cast to short drops the fraction and does not clamp values beyond the 16-bit
                // range.
                sample.I1Value = (short)(tempCurrent.I1Value / phaseScalingFactor);
                sample.I2Value = (short)(tempCurrent.I2Value / phaseScalingFactor);
                sample.I3Value = (short)(tempCurrent.I3Value / phaseScalingFactor);
                sample.I0Value = (short)(tempCurrent.I0Value / IoscalingFactor);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + (samplingTime_sec);
            }


            totalSamplesCount = 20;

            // Linear ramp: the value at step i is start + slope × (i + 1), so the first sample is
            // already one step past the start and the last equals the end. For example, 100 to 200
            // over 20 samples gives slope 5, first value 105 and last value 200.
            double slopeI1 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I1Value, fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I1Value, totalSamplesCount);
            double slopeI2 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I2Value, fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I2Value, totalSamplesCount);
            double slopeI3 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I3Value, fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I3Value, totalSamplesCount);
            double slopeI0 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I0Value, fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if (i % regionSample == 0)
                {
                    sampleTime = 0;
                }

                I1 = slopeI1 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I1Value;
                I2 = slopeI2 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I2Value;
                I3 = slopeI3 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I3Value;
                I0 = slopeI0 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I0Value;

                tempCurrent = new Current();

                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                sample.I1Value = (short)(tempCurrent.I1Value / phaseScalingFactor);
                sample.I2Value = (short)(tempCurrent.I2Value / phaseScalingFactor);
                sample.I3Value = (short)(tempCurrent.I3Value / phaseScalingFactor);
                sample.I0Value = (short)(tempCurrent.I0Value / IoscalingFactor);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + samplingTime_sec;
            }

            // With equal start and trip times N is 0. The slope then divides by zero, but this
            // loop does not run.
            totalSamplesCount = GetNumberofSamples(fault.StartDateTime, fault.TripDateTime);//Get the sample count in-between start and trip times
            // This is the remainder of the variable-length segment after its last 20-sample reset,
            // and later segments add it so their resets stay 20 samples apart. For example, with N
            // = 85 the last reset is at i = 80, leaving 5, so the next segment resets at i = 15,
            // 20 samples later.
            resample = totalSamplesCount % regionSample;
            slopeI1 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I1Value, fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I1Value, totalSamplesCount);
            slopeI2 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I2Value, fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I2Value, totalSamplesCount);
            slopeI3 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I3Value, fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I3Value, totalSamplesCount);
            slopeI0 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I0Value, fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if (i % regionSample == 0)
                {
                    sampleTime = 0;
                }

                I1 = slopeI1 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I1Value;
                I2 = slopeI2 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I2Value;
                I3 = slopeI3 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I3Value;
                I0 = slopeI0 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I0Value;

                tempCurrent = new Current();

                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                sample.I1Value = (short)(tempCurrent.I1Value / phaseScalingFactor);
                sample.I2Value = (short)(tempCurrent.I2Value / phaseScalingFactor);
                sample.I3Value = (short)(tempCurrent.I3Value / phaseScalingFactor);
                sample.I0Value = (short)(tempCurrent.I0Value / IoscalingFactor);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + (samplingTime_sec);
            }



            totalSamplesCount = 20;
            slopeI1 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I1Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value, totalSamplesCount);
            slopeI2 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I2Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value, totalSamplesCount);
            slopeI3 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I3Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value, totalSamplesCount);
            slopeI0 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I0Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if ((i + resample) % regionSample == 0)
                {
                    sampleTime = 0;
                }

                I1 = slopeI1 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I1Value;
                I2 = slopeI2 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I2Value;
                I3 = slopeI3 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I3Value;
                I0 = slopeI0 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I0Value;

                tempCurrent = new Current();

                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                sample.I1Value = (short)(tempCurrent.I1Value / phaseScalingFactor);
                sample.I2Value = (short)(tempCurrent.I2Value / phaseScalingFactor);
                sample.I3Value = (short)(tempCurrent.I3Value / phaseScalingFactor);
                sample.I0Value = (short)(tempCurrent.I0Value / IoscalingFactor);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + (samplingTime_sec);
            }

            totalSamplesCount = 60;           // Post trigger samples -> 20 samples + 40 samples
            // These 60 samples hold the AtTripPlus80 amplitude constant, with only the sine
            // varying.
            I1 = fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value;
            I2 = fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value;
            I3 = fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value;
            I0 = fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value;

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if ((i + resample) % regionSample == 0)
                {
                    sampleTime = 0;
                }

                tempCurrent = new Current();


                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();

                sample.I1Value = (short)(tempCurrent.I1Value / phaseScalingFactor);
                sample.I2Value = (short)(tempCurrent.I2Value / phaseScalingFactor);
                sample.I3Value = (short)(tempCurrent.I3Value / phaseScalingFactor);
                sample.I0Value = (short)(tempCurrent.I0Value / IoscalingFactor);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + (samplingTime_sec);
            }

            // The final ramp spans 120 samples to the AtTripPlus200 values.
            totalSamplesCount = 120;

            slopeI1 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I1Value, totalSamplesCount);
            slopeI2 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I2Value, totalSamplesCount);
            slopeI3 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I3Value, totalSamplesCount);
            slopeI0 = CalculateSlope(fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value, fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if ((i + resample) % regionSample == 0)
                {
                    sampleTime = 0;
                }

                I1 = slopeI1 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value;
                I2 = slopeI2 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value;
                I3 = slopeI3 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value;
                I0 = slopeI0 * (i + 1) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value;

                tempCurrent = new Current();


                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();

                sample.I1Value = (short)(tempCurrent.I1Value / phaseScalingFactor);
                sample.I2Value = (short)(tempCurrent.I2Value / phaseScalingFactor);
                sample.I3Value = (short)(tempCurrent.I3Value / phaseScalingFactor);
                sample.I0Value = (short)(tempCurrent.I0Value / IoscalingFactor);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + (samplingTime_sec);
            }
        }

        /// <summary>
        /// Per-step increment. An x of zero yields an infinite or NaN double rather than an
        /// exception.
        /// </summary>
        private double CalculateSlope(double y1, double y2, double x)
        {
            return (y2 - y1) / x;
        }

        /// <summary>
        /// The phase angle is in degrees. For example, 50 Hz at t = 0.005 s gives sin(π/2) = 1 at
        /// 0° and sin(-π/6) = -0.5 at -120°.
        /// </summary>
        private double SineValue(double sampleTime, double phaseAngle, double frequency)
        {
            return Math.Sin((2 * Math.PI * frequency * sampleTime) + (phaseAngle * Math.PI / 180));
        }

        /// <summary>
        /// Milliseconds from start to trip, using hours, minutes and seconds only. Day, month and
        /// year are ignored, so a trip past midnight gives a negative count. For example, start
        /// 10:59:59.900 and trip 11:00:00.020 give minutes 60 - 59 = 1, i.e. 60000 ms, plus a
        /// seconds part of -59880, for a result of 120. Any fractional millisecond is truncated.
        /// </summary>
        private int GetNumberofSamples(TimeStamp startTime, TimeStamp tripTime)
        {
            int mintus = 0;
            int seconds = 0;

            mintus = (tripTime.Hour - startTime.Hour) * 60 + (tripTime.Minutes - startTime.Minutes);

            if (mintus != 0)
                mintus = mintus * 60 * 1000;

            seconds = (int)((tripTime.Seconds - startTime.Seconds) * 1000);
            return (mintus + seconds);
        }

        /// <summary>
        /// Formats the decimal with the invariant culture, splits at the point, and pads the
        /// fraction to three digits. So 12.345 gives [12, 345], 12.3 gives [12, 300], 12.34 gives
        /// [12, 340], and 12 gives [12, 0]. Four or more fraction digits pass through unpadded:
        /// 12.3456 gives 3456, which is out of range for a DateTime millisecond.
        /// </summary>
        private int[] SplitSeconds(decimal seconds)
        {
            int[] milliseconds = new int[2] { 0, 0 };
            string sec = string.Empty, microSec = string.Empty;

            string[] secondParts = seconds.ToString(CultureInfo.InvariantCulture).Split('.');
            sec = secondParts[0];

            milliseconds[0] = Convert.ToInt32(sec);

            microSec = secondParts.Length > 1 ? secondParts[1] : "0";
            int len = microSec.Length;

            if (len.Equals(1))
            {
                microSec = microSec + "00";
            }
            else if (microSec.Length.Equals(2))
            {
                microSec = microSec + "0";
            }

            milliseconds[1] = Convert.ToInt32(microSec);

            return milliseconds;
        }

        /// <summary>
        /// Writes the first parsed record as a COMTRADE pair with a fixed 0.390625 multiplier,
        /// fixed station identity and a fixed output folder. Its segments are 100, 40, 80 and 120
        /// samples whatever the start-to-trip time, each sample advances 1 ms at any frequency, and
        /// amplitudes change only every 20 samples. It throws if FaultRecordList is empty or the
        /// record's SampleValues is null, and it appends to any samples already present.
        /// </summary>
        private void OfflineCheck()
        {
            Current tempCurrent = new Current();
            FaultRecord fault = new FaultRecord();
            double scale = 0.390625;//For 3.9mv per digit

            // Overwrites the shared ratings, so later ParseFaultData and CreateComtradeFile calls
            // scale with 100 and 1 until the next configuration read.
            PrimaryCurrent = 100;
            SecondaryCurrent = 1;

            fault = FaultRecordList[0];

            Sample sample;
            double sampleTime = 0;
            int totalSamplesCount = 0;

            int regionSample = 20;
            double I1 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I1Value;
            double I2 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I2Value;
            double I3 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I3Value;
            double I0 = fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I0Value;
            double I2Temp = 0;
            double I3Temp = 0;

            totalSamplesCount = 100;//TimeSEC*1000 samples

            sampleTime = 0;

            double slopeI1 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I1Value, (double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I1Value, totalSamplesCount);
            double slopeI2 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I2Value, (double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I2Value, totalSamplesCount);
            double slopeI3 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I3Value, (double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I3Value, totalSamplesCount);
            double slopeI0 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I0Value, (double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if (i % regionSample == 0)
                {
                    // The amplitude for the next 20 samples is the average of the ramp at steps i
                    // + 4 and i + 5. For example, slope 2 at i = 0 gives (8 + 10) / 2 = 9 above
                    // the segment start.
                    I1 = ((slopeI1 * (i + 4) + slopeI1 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I1Value;

                    I2 = ((slopeI2 * (i + 4) + slopeI2 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I2Value;

                    I3 = ((slopeI3 * (i + 4) + slopeI3 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I3Value;

                    I0 = ((slopeI0 * (i + 4) + slopeI0 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtStartMinus100.ToString()].I0Value;

                    sampleTime = 0;
                }

                tempCurrent = new Current();

                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                sample.I1Value = (short)(tempCurrent.I1Value / scale);
                sample.I2Value = (short)(tempCurrent.I2Value / scale);
                sample.I3Value = (short)(tempCurrent.I3Value / scale);
                sample.I0Value = (short)(tempCurrent.I0Value / scale);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + 0.001;
            }

            totalSamplesCount = 40;
            sampleTime = 0;
            slopeI1 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I1Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I1Value, totalSamplesCount);
            slopeI2 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I2Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I2Value, totalSamplesCount);
            slopeI3 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I3Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I3Value, totalSamplesCount);
            slopeI0 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I0Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                I2Temp = fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I2Value;
                I3Temp = fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I3Value;
                if (i % regionSample == 0)
                {
                    I1 = ((slopeI1 * (i + 4) + slopeI1 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I1Value;
                    I2 = ((slopeI2 * (i + 4) + slopeI2 * (i + 5)) / 2) + I2Temp;
                    I3 = ((slopeI3 * (i + 4) + slopeI3 * (i + 5)) / 2) + I3Temp;
                    I0 = ((slopeI0 * (i + 4) + slopeI0 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtStart.ToString()].I0Value;
                    sampleTime = 0;
                }

                tempCurrent = new Current();

                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                sample.I1Value = (short)(tempCurrent.I1Value / scale);
                sample.I2Value = (short)(tempCurrent.I2Value / scale);
                sample.I3Value = (short)(tempCurrent.I3Value / scale);
                sample.I0Value = (short)(tempCurrent.I0Value / scale);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + 0.001;
            }

            totalSamplesCount = 80;
            sampleTime = 0;

            slopeI1 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I1Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value, totalSamplesCount);
            slopeI2 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I2Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value, totalSamplesCount);
            slopeI3 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I3Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value, totalSamplesCount);
            slopeI0 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I0Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if (i % regionSample == 0)
                {
                    I1 = ((slopeI1 * (i + 4) + slopeI1 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I1Value;

                    I2 = ((slopeI2 * (i + 4) + slopeI2 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I2Value;

                    I3 = ((slopeI3 * (i + 4) + slopeI3 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I3Value;

                    I0 = ((slopeI0 * (i + 4) + slopeI0 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTrip.ToString()].I0Value;

                    sampleTime = 0;
                }

                tempCurrent = new Current();

                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();
                sample.I1Value = (short)(tempCurrent.I1Value / scale);
                sample.I2Value = (short)(tempCurrent.I2Value / scale);
                sample.I3Value = (short)(tempCurrent.I3Value / scale);
                sample.I0Value = (short)(tempCurrent.I0Value / scale);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + 0.001;
            }

            totalSamplesCount = 120;
            sampleTime = 0;

            slopeI1 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I1Value, totalSamplesCount);
            slopeI2 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I2Value, totalSamplesCount);
            slopeI3 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I3Value, totalSamplesCount);
            slopeI0 = CalculateSlope((double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value, (double)fault.CurrentValues[FaultValueAtTypes.AtTripPlus200.ToString()].I0Value, totalSamplesCount);

            for (int i = 0; i < totalSamplesCount; i++)
            {
                if (i % regionSample == 0)
                {
                    I1 = ((slopeI1 * (i + 4) + slopeI1 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I1Value;
                    I2 = ((slopeI2 * (i + 4) + slopeI2 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I2Value;
                    I3 = ((slopeI3 * (i + 4) + slopeI3 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I3Value;
                    I0 = ((slopeI0 * (i + 4) + slopeI0 * (i + 5)) / 2) + fault.CurrentValues[FaultValueAtTypes.AtTripPlus80.ToString()].I0Value;
                    sampleTime = 0;
                }

                tempCurrent = new Current();
                tempCurrent.I1Value = I1 * SineValue(sampleTime, 0, Frequency);
                tempCurrent.I2Value = I2 * SineValue(sampleTime, -120, Frequency);
                tempCurrent.I3Value = I3 * SineValue(sampleTime, 120, Frequency);
                tempCurrent.I0Value = I0 * SineValue(sampleTime, 180, Frequency);

                sample = new Sample();

                sample.I1Value = (short)(tempCurrent.I1Value / scale);
                sample.I2Value = (short)(tempCurrent.I2Value / scale);
                sample.I3Value = (short)(tempCurrent.I3Value / scale);
                sample.I0Value = (short)(tempCurrent.I0Value / scale);

                fault.SampleValues.Add(sample);
                sampleTime = sampleTime + 0.001;
            }



            COMTRADEData data = new COMTRADEData();
            data.StationName = "REF601";
            data.DeviceID = "1";

            AnalogChannel channel = new AnalogChannel();

            channel.ChannelNumber = 1;
            channel.ChannelID = "IL1";
            channel.PhaseIdentification = "A";//"N" for IoCurrent
            channel.CircuitComponent = "";
            channel.Unit = "A";
            channel.ChannelMultiplier = scale;
            channel.ChannelOffset = 0;
            channel.TimeSkew = 0;
            channel.MinValue = -32768;
            channel.MaxValue = 32768;
            channel.PrimaryFactor = PrimaryCurrent;
            channel.SecondaryFactor = SecondaryCurrent;


            channel.ScalingIdentifier = 'P';
            data.AddChannel(channel);

            channel = new AnalogChannel();
            channel.ChannelNumber = 2;
            channel.ChannelID = "IL2";
            channel.PhaseIdentification = "B";//"N" for IoCurrent
            channel.CircuitComponent = "";
            channel.Unit = "A";
            channel.ChannelMultiplier = scale;
            channel.ChannelOffset = 0;
            channel.TimeSkew = 0;
            channel.MinValue = -32768;
            channel.MaxValue = 32768;
            channel.PrimaryFactor = PrimaryCurrent;
            channel.SecondaryFactor = SecondaryCurrent;


            channel.ScalingIdentifier = 'P';
            data.AddChannel(channel);

            channel = new AnalogChannel();
            channel.ChannelNumber = 3;
            channel.ChannelID = "IL3";
            channel.PhaseIdentification = "C";//"N" for IoCurrent
            channel.CircuitComponent = "";
            channel.Unit = "A";
            channel.ChannelMultiplier = scale;
            channel.ChannelOffset = 0;
            channel.TimeSkew = 0;
            channel.MinValue = -32768;
            channel.MaxValue = 32768;
            channel.PrimaryFactor = PrimaryCurrent;
            channel.SecondaryFactor = SecondaryCurrent;


            channel.ScalingIdentifier = 'P';
            data.AddChannel(channel);

            channel = new AnalogChannel();
            channel.ChannelNumber = 4;
            channel.ChannelID = "IL0";
            channel.PhaseIdentification = "N";//"N" for IoCurrent
            channel.CircuitComponent = "";
            channel.Unit = "A";
            channel.ChannelMultiplier = scale;
            channel.ChannelOffset = 0;
            channel.TimeSkew = 0;
            channel.MinValue = -32768;
            channel.MaxValue = 32768;
            channel.PrimaryFactor = PrimaryCurrent;
            channel.SecondaryFactor = SecondaryCurrent;


            channel.ScalingIdentifier = 'P';
            data.AddChannel(channel);

            data.LineFrequency = Frequency;
            data.AddSamplingRate(1000);

            // Unlike CreateComtradeFile, this uses the start as the first-sample time and the trip
            // as the trigger time.
            data.DataValueTimeStamp = fault.StartDateTime;
            data.TriggerPointTimeStamp = fault.TripDateTime;
            data.COMTRADEDataFileType = DataFileType.ASCIIFile;
            data.TimeMultiplication = 1;

            foreach (Sample sample1 in fault.SampleValues)
            {
                data.AddAnalogSample(1, sample1.I1Value);
                data.AddAnalogSample(2, sample1.I2Value);
                data.AddAnalogSample(3, sample1.I3Value);
                data.AddAnalogSample(4, sample1.I0Value);
            }

            string secondFour = string.Empty, thirdTwo = string.Empty;

            // The file name starts with the current date as yyMMdd, followed by the start fields
            // unpadded and then the whole and fractional seconds. A start second of 12.345 ends
            // the name with _12_345. A start with no fractional part makes Split('.')[1] throw.
            DateTime date = DateTime.Now;

            int year2 = date.Year % 100;
            secondFour = year2.ToString("00");
            int MM = date.Month;
            thirdTwo = MM.ToString("00");
            int dd = date.Day;
            string numericSection = secondFour + thirdTwo + dd.ToString("00");
            string Filename = numericSection + "_" + fault.StartDateTime.Year.ToString(CultureInfo.InvariantCulture) + "_" + fault.StartDateTime.Month.ToString(CultureInfo.InvariantCulture) + "_" + fault.StartDateTime.Day.ToString(CultureInfo.InvariantCulture) +
                                "_" + fault.StartDateTime.Hour.ToString(CultureInfo.InvariantCulture) + "_" + fault.StartDateTime.Minutes.ToString(CultureInfo.InvariantCulture) + "_" + fault.StartDateTime.Seconds.ToString(CultureInfo.InvariantCulture).Split('.')[0] +
                                "_" + fault.StartDateTime.Seconds.ToString(CultureInfo.InvariantCulture).Split('.')[1];

            PCMFileDescription m_SourceFileDescription1 = data.getConfigFile();
            // Both files go to a fixed absolute folder rather than a path supplied by the caller.
            m_SourceFileDescription1.Save(Path.Combine(@"C:\Users\operator\Desktop\601\REF601Faults", Filename) + ".CFG");


            PCMFileDescription m_SourceFileDescription2 = data.getDataFile();
            m_SourceFileDescription2.Save(Path.Combine(@"C:\Users\operator\Desktop\601\REF601Faults", Filename) + ".DAT");
        }

        public event ReadRecordingsStatusEventHandler ReadRecordingsStatusEvent;

        /// <summary>
        /// Digital channel 1 is Start and channel 2 is Operate. It adds 100 rows of 0/0 for the
        /// pre-start samples and N rows of 1/0 for the start-to-trip span. Then come 200 rows
        /// checked against the analog samples at the same positions, giving 300 + N rows in step
        /// with MakeAllSamples.
        /// </summary>
        private void MakeDigitalSamples(FaultRecord fault, COMTRADEData data)
        {
            int resample = 0;

            int sampleTimes = GetNumberofSamples(fault.StartDateTime, fault.TripDateTime);

            for (int i = 0; i < 100; i++)
            {
                data.AddDigitalSample(1, 0);
                data.AddDigitalSample(2, 0);
            }


            for (int j = 0; j < sampleTimes; j++)
            {
                data.AddDigitalSample(1, 1);
                data.AddDigitalSample(2, 0);
            }


            for (int k = 0; k < 200; k++)
            {
                // Index N + 100 + k covers the last 200 synthesized samples, ending at N + 299.
                // Rows with any nonzero phase are 1/1. All-zero rows are also 1/1 for the first 20
                // such rows and 0/0 after that; the counter is cumulative and nonzero rows do not
                // reset it.
                if (fault.SampleValues[sampleTimes + 100 + k].I1Value == 0 && fault.SampleValues[sampleTimes + 100 + k].I2Value == 0 && fault.SampleValues[sampleTimes + 100 + k].I3Value == 0)
                {
                    if (resample == 20)
                    {
                        data.AddDigitalSample(1, 0);
                        data.AddDigitalSample(2, 0);
                    }
                    else
                    {
                        data.AddDigitalSample(1, 1);
                        data.AddDigitalSample(2, 1);
                        resample++;
                    }
                }
                else
                {
                    data.AddDigitalSample(1, 1);
                    data.AddDigitalSample(2, 1);
                }
            }
        }
        #endregion
    }
}
