/*
 * Maps output signals of function blocks in an application onto an IED's binary output channels
 * ("BO.CH1" to "BO.CH6") and LED-matrix channels ("PLED.LED1" to "PLED.LED5"). Which channels are
 * used is chosen by the bits of values[0], and which source signals are used is chosen by
 * BOfuncsList or LEDfuncsList looked up with startAddr. The Create methods make the connections at
 * once, while the Get methods only record channel-to-signal pairs in a dictionary the caller
 * passes in and gets back. The file also reads parameters through the "PST" tool on a worker
 * thread: startParameterRead waits on the pstReady flag that PSTWorkerStart sets, and two handlers
 * forward progress text to the UI. It also sets the order of a worksheet and marks it default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Linq.Expressions;

using DRAVEVIO.PCM.COUGAR.Utilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
        public partial class ConPackUtilities : IDisposable
        {
            /// <summary>
            /// Treats values[0] as a six-bit mask where bit n, counted from the least significant
            /// bit, selects channel "BO.CH(n+1)". A source signal counts when its internal type
            /// name equals BOfuncsList[startAddr], ignoring case. For every such signal and every
            /// selected channel, it connects the signal to the first unconnected sink signal of the
            /// function block that feeds that channel. An empty values array throws
            /// IndexOutOfRangeException here.
            /// </summary>
            private void CreateBOConnection(IApplication app, IIED ied, string startAddr, int[] values)
            {
                IHardwareModule[] myIOModules = ied.Housing.HardwareModules;
                List<IConnectableObject> myIOBoMapping = new List<IConnectableObject>();
                ISignal[] signalsOfNewFB = null;

                Dictionary<string, IFunctionBlock> myFbs = new Dictionary<string, IFunctionBlock>();
                Dictionary<string, IConnectableObject> myIoSignals = new Dictionary<string, IConnectableObject>();

                const string boInputPrefix = "BO.CH";

                // Convert.ToString with base 2 drops leading zeros, so 5 becomes "101" and is
                // padded to "000101". The mapping below holds for values 0 to 63. A longer string
                // is read only from its leftmost six characters.
                string boValues = Convert.ToString(values[0], 2);

                while (boValues.Length < 6)
                    boValues = "0" + boValues;

                // Builds a lookup of sink channels across all hardware modules, keyed by internal
                // type name. The first channel seen with a name is kept, and later channels with
                // the same name are skipped, so Add never throws on a duplicate.
                foreach (IHardwareModule ioModule in myIOModules)
                {
                    // Fetch all signals from I/O module
                    foreach (IChannel ioChannel in ioModule.GetChannels(Direction.Sink))
                    {
                        if (!myIoSignals.ContainsKey(((ICDSTypeDescriptor)ioChannel.GetTypeDescriptor()).InternalTypeName))
                        {
                            myIoSignals.Add(((ICDSTypeDescriptor)ioChannel.GetTypeDescriptor()).InternalTypeName, ioChannel as IConnectableObject);
                        }
                    }
                }

                // Fetch all instances of main function blocks from control/sequencing logic
                GetFBsFromApplication(app, ref myFbs);

                // myFbs has been filled by GetFBsFromApplication through the ref parameter. Only
                // the source signals of its blocks are tested against the selected function name.
                foreach (string str in myFbs.Keys)
                {
                    foreach (ISignal signal in myFbs[str].GetSignals(Direction.Source))
                    {
                        if (string.Compare(BOfuncsList[startAddr], ((ICDSTypeDescriptor)signal.GetTypeDescriptor()).InternalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Reads the mask from right to left. Position 5 is bit 0 and gives
                            // "BO.CH1", and position 0 gives "BO.CH6". For values[0] = 5
                            // ("000101"), positions 5 and 3 are '1', so BO.CH1 and BO.CH3 are
                            // used.
                            for (int pos = 5; pos >= 0; pos--)
                            {
                                if (string.Compare(boValues[pos].ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // Connect functions to I/O
                                    string key = boInputPrefix + (6 - pos);
                                    // A selected channel that this IED has no channel for is
                                    // skipped silently.
                                    if (myIoSignals.ContainsKey(key))
                                    {
                                        // Reset for every channel, so that a channel with no
                                        // source objects leaves it null instead of reusing the
                                        // previous channel's signals. If a channel has several
                                        // source objects, only the last one's block is used.
                                        signalsOfNewFB = null;
                                        foreach (IConnectableObject o in myIoSignals[key].GetSourceObjects())
                                        {
                                            signalsOfNewFB = (o as ISignal).FBlock.GetSignals(Direction.Sink);
                                        }

                                        if (signalsOfNewFB != null)
                                        {
                                            // Connects to the first sink signal that is not yet
                                            // connected and then stops, so each match adds at most
                                            // one connection. If every sink signal is already
                                            // connected, nothing is done for this channel.
                                            for (int j = 0; j < signalsOfNewFB.Length; j++)
                                            {
                                                if (!((IConnectableObject)signalsOfNewFB[j]).IsConnected())
                                                {
                                                    ((IConnectableObject)signal).Connect((IConnectableObject)signalsOfNewFB[j]);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Makes the same selection as CreateBOConnection but changes nothing in the model. It
            /// keys the channel object itself (not the block that feeds it) to the matching
            /// function signals. It adds to and returns the same dictionary it was given. The
            /// dictionary must not be null once any match occurs.
            /// </summary>
            private Dictionary<IConnectableObject, List<IConnectableObject>> GetBoConnections(IApplication app, IIED ied, string startAddr, int[] values, Dictionary<IConnectableObject, List<IConnectableObject>> boConnections)
            {
                IHardwareModule[] myIOModules = ied.Housing.HardwareModules;
                List<IConnectableObject> myIOBoMapping = new List<IConnectableObject>();
                
                Dictionary<string, IFunctionBlock> myFbs = new Dictionary<string, IFunctionBlock>();
                Dictionary<string, IConnectableObject> myIoSignals = new Dictionary<string, IConnectableObject>();

                const string boInputPrefix = "BO.CH";

                string boValues = Convert.ToString(values[0], 2);

                while (boValues.Length < 6)
                    boValues = "0" + boValues;

                foreach (IHardwareModule ioModule in myIOModules)
                {
                    // Fetch all signals from I/O module
                    foreach (IChannel ioChannel in ioModule.GetChannels(Direction.Sink))
                    {
                        if (!myIoSignals.ContainsKey(((ICDSTypeDescriptor)ioChannel.GetTypeDescriptor()).InternalTypeName))
                        {
                            myIoSignals.Add(((ICDSTypeDescriptor)ioChannel.GetTypeDescriptor()).InternalTypeName, ioChannel as IConnectableObject);
                        }
                    }
                }

                // Fetch all instances of main function blocks from control/sequencing logic
                GetFBsFromApplication(app, ref myFbs);

                foreach (string str in myFbs.Keys)
                {
                    foreach (ISignal signal in myFbs[str].GetSignals(Direction.Source))
                    {
                        if (string.Compare(BOfuncsList[startAddr], ((ICDSTypeDescriptor)signal.GetTypeDescriptor()).InternalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            for (int pos = 5; pos >= 0; pos--)
                            {
                                if (string.Compare(boValues[pos].ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // For example, position 4 of "010010" gives key "BO.CH2".
                                    string key = boInputPrefix + (6 - pos);
                                    
                                    if (myIoSignals.ContainsKey(key))
                                    {
                                        IConnectableObject source = myIoSignals[key];
                                        IConnectableObject target = (IConnectableObject)signal;
                                        // Appends to an existing list or starts a new one. A List
                                        // allows duplicates, so calling this twice with the same
                                        // arguments records each target twice.
                                        if (boConnections.ContainsKey(source))
                                        {
                                            boConnections[source].Add(target);
                                        }
                                        else
                                        {
                                            boConnections.Add(source, new List<IConnectableObject>() { target });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return boConnections;
            }

            /// <summary>
            /// LED counterpart of GetBoConnections. It uses a five-bit mask and channels
            /// "PLED.LED1" to "PLED.LED5", and takes channels only from modules whose internal type
            /// name is exactly "LD0.LEDGGIO1". The matching function name comes from
            /// LEDfuncsList[startAddr].
            /// </summary>
            private Dictionary<IConnectableObject, List<IConnectableObject>> GetLedConnections(IApplication app, IIED ied, string startAddr, int[] values, Dictionary<IConnectableObject, List<IConnectableObject>> ledConnections)
            {
                IHardwareModule[] myIOModules = ied.Housing.HardwareModules;
                List<IConnectableObject> myIOBoMapping = new List<IConnectableObject>();

                Dictionary<string, IFunctionBlock> myFbs = new Dictionary<string, IFunctionBlock>();
                Dictionary<string, IConnectableObject> myIoSignals = new Dictionary<string, IConnectableObject>();

                const string ledInputPrefix = "PLED.LED";

                // Padded to five characters. For values[0] = 18 ("10010"), positions 3 and 0
                // select PLED.LED2 and PLED.LED5. Values above 31 are read from their leftmost
                // five characters.
                string ledValues = Convert.ToString(values[0], 2);

                while (ledValues.Length < 5)
                    ledValues = "0" + ledValues;

                foreach (IHardwareModule hw in myIOModules)
                {
                    // string.Equals here is ordinal and case-sensitive, unlike the
                    // case-insensitive comparison of function names below.
                    if (((ICDSTypeDescriptor)hw.GetTypeDescriptor()).InternalTypeName.Equals("LD0.LEDGGIO1"))
                    {
                        // Fetch all signals from LED Matrix
                        foreach (IChannel hwChannel in hw.GetChannels(Direction.Sink))
                        {
                            if (!myIoSignals.ContainsKey(((ICDSTypeDescriptor)hwChannel.GetTypeDescriptor()).InternalTypeName))
                            {
                                myIoSignals.Add(((ICDSTypeDescriptor)hwChannel.GetTypeDescriptor()).InternalTypeName, hwChannel as IConnectableObject);
                            }
                        }
                    }
                }

                // Fetch all instances of main function blocks from control/sequencing logic
                GetFBsFromApplication(app, ref myFbs);

                foreach (string str in myFbs.Keys)
                {
                    foreach (ISignal signal in myFbs[str].GetSignals(Direction.Source))
                    {
                        if (string.Compare(LEDfuncsList[startAddr], ((ICDSTypeDescriptor)signal.GetTypeDescriptor()).InternalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            for (int pos = 4; pos >= 0; pos--)
                            {
                                if (string.Compare(ledValues[pos].ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // Position 4 maps to "PLED.LED1" and position 0 to
                                    // "PLED.LED5".
                                    string key = ledInputPrefix + (5 - pos);
                                    
                                    if (myIoSignals.ContainsKey(key))
                                    {
                                        IConnectableObject source = myIoSignals[key];
                                        IConnectableObject target = (IConnectableObject)signal;
                                        if (ledConnections.ContainsKey(source))
                                        {
                                            ledConnections[source].Add(target);
                                        }
                                        else
                                        {
                                            ledConnections.Add(source, new List<IConnectableObject>() { target });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return ledConnections;
            }

            /// <summary>
            /// LED counterpart of CreateBOConnection. It uses the same five-bit mask and the
            /// "LD0.LEDGGIO1" module filter as GetLedConnections. It connects each matching signal
            /// to the first unconnected sink signal of the block that feeds the selected LED
            /// channel.
            /// </summary>
            private void CreateLEDConnection(IApplication app, IIED ied, string startAddr, int[] values)
            {
                IHardwareModule[] myIOModules = ied.Housing.HardwareModules;
                List<IConnectableObject> myIOBoMapping = new List<IConnectableObject>();
                ISignal[] signalsOfNewFB = null;

                Dictionary<string, IFunctionBlock> myFbs = new Dictionary<string, IFunctionBlock>();
                Dictionary<string, IConnectableObject> myIoSignals = new Dictionary<string, IConnectableObject>();

                const string ledInputPrefix = "PLED.LED";

                string ledValues = Convert.ToString(values[0], 2);

                while (ledValues.Length < 5)
                    ledValues = "0" + ledValues;

                foreach (IHardwareModule hw in myIOModules)
                {
                    if (((ICDSTypeDescriptor)hw.GetTypeDescriptor()).InternalTypeName.Equals("LD0.LEDGGIO1"))
                    {
                        // Fetch all signals from LED Matrix
                        foreach (IChannel hwChannel in hw.GetChannels(Direction.Sink))
                        {
                            if (!myIoSignals.ContainsKey(((ICDSTypeDescriptor)hwChannel.GetTypeDescriptor()).InternalTypeName))
                            {
                                myIoSignals.Add(((ICDSTypeDescriptor)hwChannel.GetTypeDescriptor()).InternalTypeName, hwChannel as IConnectableObject);
                            }
                        }
                    }
                }

                // Fetch all instances of main function blocks from control/sequencing logic
                GetFBsFromApplication(app, ref myFbs);

                foreach (string str in myFbs.Keys)
                {
                    foreach (ISignal signal in myFbs[str].GetSignals(Direction.Source))
                    {
                        if (string.Compare(LEDfuncsList[startAddr], ((ICDSTypeDescriptor)signal.GetTypeDescriptor()).InternalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            for (int pos = 4; pos >= 0; pos--)
                            {
                                if (string.Compare(ledValues[pos].ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // Connect functions to LED Matrix
                                    string key = ledInputPrefix + (5 - pos);
                                    if (myIoSignals.ContainsKey(key))
                                    {
                                        // Cleared for every LED channel, so a channel without
                                        // source objects does not reuse the signals found for an
                                        // earlier channel.
                                        signalsOfNewFB = null;
                                        foreach (IConnectableObject o in myIoSignals[key].GetSourceObjects())
                                        {
                                            signalsOfNewFB = (o as ISignal).FBlock.GetSignals(Direction.Sink);
                                        }

                                        if (signalsOfNewFB != null)
                                        {
                                            // One connection at most for each match. Sink signals
                                            // that are already connected are passed over, and a
                                            // block with none free gets nothing.
                                            for (int j = 0; j < signalsOfNewFB.Length; j++)
                                            {
                                                if (!((IConnectableObject)signalsOfNewFB[j]).IsConnected())
                                                {
                                                    ((IConnectableObject)signal).Connect((IConnectableObject)signalsOfNewFB[j]);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Only stores and returns the isOnlineModeSelected field. Nothing in this file reads
            /// it.
            /// </summary>
            public bool IsOnlineModeSelected
            {
                get { return isOnlineModeSelected; }
                set { isOnlineModeSelected = value; }
            }

            /// <summary>
            /// Runs a PST read for the navigator object passed as nso. The calling thread is
            /// blocked by Join until PSTWorkerStart returns, and then by the flag loop. pst and
            /// pstNso are shared fields that the worker reads, so they must be set before the
            /// thread starts.
            /// </summary>
            private void startParameterRead(object nso)
            {
                // Create an instance of PST / CommonReadWrite object
                pstNso = (IPCMNavigatorStructureObject)nso;

                // Assumes the object returned for "PST" implements both the read interface and the
                // events interface. Otherwise the casts throw and the catch below reports the
                // error.
                pst = (IPCMCommonReadWriteEnabled)pstNso.Kernel.GetToolDescriptorInstance("PST");

                ((IPCMCommonReadWriteEvents)pst).OnProgressMessage += REF601Object_OnProgressMessage;
                ((IPCMCommonReadWriteEvents)pst).OnReportMessage += REF601Object_OnReportMessage;

                // Reset before the worker starts, so the wait below ends only because this read
                // has finished.
                pstReady = false;

                try
                {
                    pstWorkerThread = new Thread(PSTWorkerStart);
                    pstWorkerThread.Start();
                    pstWorkerThread.Join();

                    // PSTWorkerStart sets pstReady before it returns, so after Join this loop
                    // normally ends at once.
                    do
                    {
                    } while (pstReady == false);

                    ((IPCMCommonReadWriteEvents)pst).OnProgressMessage -= REF601Object_OnProgressMessage;
                    ((IPCMCommonReadWriteEvents)pst).OnReportMessage -= REF601Object_OnReportMessage;
                    pstWorkerThread.Abort();

                    // Cleared so that the next call gets a fresh tool instance from the kernel.
                    pst = null;
                }
                catch (Exception ex)
                {
                    new PCMToolMessage("Reading parameters failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Fatal);
                }
            }

            /// <summary>
            /// Stores the report text for the progress label. DoEvents then processes pending
            /// window messages so the UI can repaint while the read runs.
            /// </summary>
            private void REF601Object_OnReportMessage(object sender, string message)
            {
                this.currentProgressLabelText = message;
                System.Windows.Forms.Application.DoEvents();
            }

            /// <summary>
            /// Same as the report handler. The percent value is ignored, and only the message text
            /// is shown.
            /// </summary>
            private void REF601Object_OnProgressMessage(object sender, string message, int percent)
            {
                this.currentProgressLabelText = message;
                System.Windows.Forms.Application.DoEvents();
            }


            /// <summary>
            /// SMALL WORKER THREAD EXCUTION
            /// </summary>
            private void PSTWorkerStart()
            {

                // Any exception from the read is reported as a fatal tool message instead of
                // ending the thread.
                try
                {
                    pst.Read(pstNso);
                }
                catch (Exception ex)
                {
                    new PCMToolMessage("Refreshing Parameter Values failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Fatal);
                }
                // Set after the try/catch, so it becomes true whether the read succeeded or
                // failed. This lets the wait in startParameterRead end.
                pstReady = true;
            }

            /// <summary>
            /// Only worksheets of type IWorksheet_v2 are changed. Their order is looked up in
            /// wrkShtOrderList with worksheetInfo.Key, which throws KeyNotFoundException if the key
            /// is absent. Other worksheets come back unchanged. The same instance is always
            /// returned.
            /// </summary>
            private IWorksheet SetWorkSheetOrder(IWorksheet worksheet, Dictionary<string, int> wrkShtOrderList, KeyValuePair<string, int> worksheetInfo)
            {
                if (worksheet is IWorksheet_v2)
                {
                    CastWorkSheetTo_v2(worksheet).WorksheetOrder = wrkShtOrderList[worksheetInfo.Key];
                    // An order of 0 marks the worksheet as default. For example, with {"Main": 0,
                    // "Setup": 2}, "Main" becomes default, while "Setup" gets order 2 and its
                    // IsDefault is left as it was, not set to false.
                    if (CastWorkSheetTo_v2(worksheet).WorksheetOrder == 0)
                    {
                        worksheet.IsDefault = true;
                    }
                }
                return worksheet;
            }
        }
}
