using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities;
using DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>006 ModbusUtilities against the relay stand-in, through MODBUSSerialCommunicationWrapper.</summary>
    [Collection("Relay")]
    public class ModbusUtilitiesTests
    {
        private static MODBUSSerialCommunicationWrapper Open(IPCMNavigatorStructureObject ied)
        {
            MODBUSSerialCommunicationWrapper wrapper = new MODBUSSerialCommunicationWrapper();
            // OpenConnection reports bad settings with false rather than an exception, so this
            // assert is what fails a test whose port cannot be opened.
            Assert.True(wrapper.OpenConnection(ied, (string)ied.Dso.GetPropertyValue("Communication_Port"),
                (string)ied.Dso.GetPropertyValue("Baud_Rate"), (string)ied.Dso.GetPropertyValue("Parity_")));
            return wrapper;
        }

        private static void Close(MODBUSSerialCommunicationWrapper wrapper)
        {
            // Close is also used on wrappers whose session was never begun, as in the register
            // tests.
            wrapper.CloseConnection();
            wrapper.EndSession();
        }

        /// <summary>Runs a parameter job the way CommunicationHelper does: open, session, job, wait for the ready event.</summary>
        private static ParameterJobStatus RunJob(IPCMNavigatorStructureObject ied, PCMParameterDescription[] data, bool write, List<ParameterJobStatus> statusEvents)
        {
            MODBUSSerialCommunicationWrapper wrapper = Open(ied);
            ManualResetEvent ready = new ManualResetEvent(false);
            ParameterJobStatus result = ParameterJobStatus.NotUsed;
            wrapper.BeginSession(ied, "127.0.0.1", "ModbusUtilitiesTests", "user");
            // Both handlers are hooked before the job starts, so an early report is not missed;
            // status fires once per parameter, ready once at the end.
            wrapper.MODBUSSerialParameterJobStatusEventHandler = delegate(ParameterJobStatus s, PCMParameterDescription[] d, int i, int n) { statusEvents.Add(s); };
            wrapper.MODBUSSerialParameterJobReadyEventHandler = delegate(ParameterJobStatus s, PCMParameterDescription[] d) { result = s; ready.Set(); };
            Assert.Equal(ParameterJobStatus.Started, write
                ? wrapper.StartParameterWriteJob(data, ParameterJobControl.Continue)
                : wrapper.StartParameterReadJob(data, ParameterJobControl.Continue));
            // The ready handler may run on another thread. The 30 s wait turns a job that never
            // reports into a failed assert instead of a hung test, and waiting on the event also
            // makes result safe to read here.
            Assert.True(ready.WaitOne(30000));
            Close(wrapper);
            return result;
        }

        [Fact]
        public void OpenConnectionUsesThePortSettingsOfTheIed()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                IPCMNavigatorStructureObject ied = relay.CreateIed();
                MODBUSSerialCommunicationWrapper wrapper = Open(ied);
                short address = 0;
                // This overload fills a short; getting 1 back through the port settings read from
                // the IED shows they reach the relay.
                Assert.True(wrapper.ReadParameter(1, 1, ref address));
                Assert.Equal(1, address);
                Close(wrapper);

                // Parity Mark is refused, and so is a port name that does not exist, each with
                // false and not an exception.
                Assert.False(new MODBUSSerialCommunicationWrapper().OpenConnection(ied, relay.Port, "19200", "Mark"));
                Assert.False(new MODBUSSerialCommunicationWrapper().OpenConnection(ied, relay.Port + ".missing", "19200", "None"));
            }
        }

        [Fact]
        public void RegistersAreReadAndWrittenBack()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                MODBUSSerialCommunicationWrapper wrapper = Open(relay.CreateIed());
                int[] one = new int[1];
                Assert.True(wrapper.ReadParameter(1, 4, 34, 1, ref one));     // caller FC 4 goes out as 0x03: product type
                Assert.Equal(2, one[0]);
                Assert.True(wrapper.ReadParameter(1, 3, 289, 1, ref one));    // caller FC 3 goes out as 0x04: local/remote
                Assert.Equal(1, one[0]);

                // Register 4120 takes 3 here; the read at 4118 below spans 4118 to 4120, so its
                // last value is this write.
                Assert.True(wrapper.WriteParameter(1, 4120, (short)3));        // 0x06
                // Three values go to 4200, 4201 and 4202 in a single request.
                Assert.True(wrapper.WriteParameter(1, 4200, 3, new short[] { 7, 8, 9 }));   // 0x10
                int[] three = new int[3];
                Assert.True(wrapper.ReadParameter(1, 4, 4118, 3, ref three));
                Assert.Equal(new int[] { 4, 1, 3 }, three);
                Assert.True(wrapper.ReadParameter(1, 4, 4200, 3, ref three));
                Assert.Equal(new int[] { 7, 8, 9 }, three);

                Dictionary<string, string> masks = new Dictionary<string, string>();
                masks["4401"] = "100001";
                // The mask is a binary string: 100001 is 32 + 1 = 33, the value read back below.
                Assert.True(wrapper.WriteParameter(1, masks, null));           // signal matrix masks: binary strings
                Dictionary<string, int[]> read = new Dictionary<string, int[]>();
                read["4401"] = new int[1];
                // The dictionary is keyed by register address, and each array is filled from its
                // own register.
                Assert.True(wrapper.ReadParameter(1, 4, 1, ref read));
                Assert.Equal(33, read["4401"][0]);

                // 0xFF, 0x00 is the Modbus value for switching an output on, so reading that
                // output back gives 1.
                Assert.True(wrapper.WriteParameter(1, 5, 2, 0xFF, 0x00));      // force output 2 with 0x05, read it with 0x01
                Assert.True(wrapper.ReadParameter(1, 1, 2, 1, ref one));
                Assert.Equal(1, one[0]);
                // A register the relay does not know yields false, not an exception.
                Assert.False(wrapper.ReadParameter(1, 4, 999, 1, ref one));    // unknown register: exception reply
                Close(wrapper);
            }
        }

        [Fact]
        public void ParameterReadJobReportsEachParameterAndTheEnd()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                IPCMNavigatorStructureObject ied = relay.CreateIed();
                Hashtable multipliers = new Hashtable();
                // Only parameter 40053 gets a multiplier, keyed by its full address string; the
                // other two parameters come back unscaled.
                multipliers["0,0,40053,0,0,1,40053,1,40053"] = 0.1m;
                RelayFixture.Set(ied.Dso, "ParamMutliplers", multipliers);
                // The 4xxxx number in each address is the register plus 40000. So 44118 is
                // register 4118, which the register test reads as 4, and 44120 in the write test
                // lands in register 4120.
                PCMParameterDescription[] data = new PCMParameterDescription[] {
                    new IEC61850ParameterDescription("0,0,44118,0,0,1,44118,1,44118", "SP"),
                    new IEC61850ParameterDescription("0,0,40040,0,0,1,40040,1,40040", "SP"),
                    new IEC61850ParameterDescription("0,0,40053,0,0,1,40053,1,40053", "SP") };
                List<ParameterJobStatus> events = new List<ParameterJobStatus>();

                Assert.Equal(ParameterJobStatus.Finished, RunJob(ied, data, false, events));
                // There is one Finished status per parameter, in order, and the job as a whole
                // also ends Finished.
                Assert.Equal(new ParameterJobStatus[] { ParameterJobStatus.Finished, ParameterJobStatus.Finished, ParameterJobStatus.Finished }, events.ToArray());
                Assert.Equal("4", data[0].Value);
                Assert.Equal("02.20", data[1].Value);
                Assert.Equal("25", data[2].Value);
            }
        }

        [Fact]
        public void ParameterReadJobRunsInASessionBegunBeforeTheConnectionIsOpened()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                IPCMNavigatorStructureObject ied = relay.CreateIed();
                MODBUSSerialCommunicationWrapper wrapper = new MODBUSSerialCommunicationWrapper();
                // Here the session begins before the connection opens, the opposite of RunJob, and
                // the job still completes.
                wrapper.BeginSession(ied, "127.0.0.1", "ModbusUtilitiesTests", "user");
                Assert.True(wrapper.OpenConnection(ied, (string)ied.Dso.GetPropertyValue("Communication_Port"),
                    (string)ied.Dso.GetPropertyValue("Baud_Rate"), (string)ied.Dso.GetPropertyValue("Parity_")));
                ManualResetEvent ready = new ManualResetEvent(false);
                wrapper.MODBUSSerialParameterJobReadyEventHandler = delegate(ParameterJobStatus s, PCMParameterDescription[] d) { ready.Set(); };
                PCMParameterDescription[] data = new PCMParameterDescription[] { new IEC61850ParameterDescription("0,0,44118,0,0,1,44118,1,44118", "SP") };

                Assert.Equal(ParameterJobStatus.Started, wrapper.StartParameterReadJob(data, ParameterJobControl.Continue));
                Assert.True(ready.WaitOne(30000));
                Close(wrapper);
                Assert.Equal("4", data[0].Value);
            }
        }

        [Fact]
        public void ParameterWriteJobWritesTheRegister()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                IPCMNavigatorStructureObject ied = relay.CreateIed();
                PCMParameterDescription[] data = new PCMParameterDescription[] {
                    new IEC61850ParameterDescription("0,0,44120,0,0,1,44120,1,44120", "2", ParameterJobStatus.Committing, "SP") };
                List<ParameterJobStatus> events = new List<ParameterJobStatus>();

                Assert.Equal(ParameterJobStatus.Finished, RunJob(ied, data, true, events));
                Assert.Equal(ParameterJobStatus.Finished, data[0].Status);
                MODBUSSerialCommunicationWrapper wrapper = Open(ied);
                int[] value = new int[1];
                Assert.True(wrapper.ReadParameter(1, 4, 4120, 1, ref value));
                Assert.Equal(2, value[0]);
                Close(wrapper);
            }
        }

        [Fact]
        public void ParameterJobOnAWrongStationAddressFails()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // The IED gets station address 7 instead of the 1 used elsewhere; the job fails
                // and the value is left empty.
                IPCMNavigatorStructureObject ied = relay.CreateIed("7");
                PCMParameterDescription[] data = new PCMParameterDescription[] { new IEC61850ParameterDescription("0,0,44118,0,0,1,44118,1,44118", "SP") };

                Assert.Equal(ParameterJobStatus.Failed, RunJob(ied, data, false, new List<ParameterJobStatus>()));
                Assert.Equal(ParameterJobStatus.Failed, data[0].Status);
                Assert.Equal("", data[0].Value);
            }
        }

        [Fact]
        public void EventAndFaultRecordsAreReadRaw()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                MODBUSSerialCommunicationWrapper wrapper = Open(relay.CreateIed());
                // Each event is eight registers. A reply is address, function and byte count (3
                // bytes), then 16 data bytes and a 2-byte CRC, making 21 bytes.
                List<byte[]> events = wrapper.ReadEvents(1, 8, new List<ushort>(new ushort[] { 3000, 3008, 9000 }));
                // Each fault is twenty-eight registers: 3 + 56 + 2 = 61 bytes.
                List<byte[]> faults = wrapper.ReadFaults(1, 28, new List<ushort>(new ushort[] { 2000 }));
                Close(wrapper);

                Assert.Equal(2, events.Count);                                 // 9000 is not in the relay: left out
                Assert.Equal(21, events[0].Length);
                // Offset 3 skips the reply header, leaving the first 8 data bytes of the event.
                Assert.Equal(new byte[] { 1, 2, 10, 12, 26, 14, 5, 30 }, new ArraySegment<byte>(events[0], 3, 8));
                Assert.Single(faults);
                Assert.Equal(61, faults[0].Length);
                // Bytes 27 and 28 are data bytes 24 and 25, which is the thirteenth register of
                // the record, high byte first.
                Assert.Equal(800, (faults[0][27] << 8) | faults[0][28]);      // I1 at trip
            }
        }

        [Fact]
        public void ReplyWithAWrongCrcIsRefused()
        {
            using (RelayFixture relay = new RelayFixture("-badcrc"))
            {
                MODBUSSerialCommunicationWrapper wrapper = Open(relay.CreateIed());
                int[] value = new int[1];
                Assert.False(wrapper.ReadParameter(1, 4, 34, 1, ref value));
                Close(wrapper);
                Assert.Contains(PCMToolMessage.Log, m => m.Message == "CRC Error !");
            }
        }

        [Fact]
        public void Iec103GeneralInterrogationSetsSignalValues()
        {
            using (RelayFixture relay = new RelayFixture("-iec103"))
            {
                IPCMNavigatorStructureObject ied = relay.CreateIed();
                MODBUSSerialCommunicationWrapper wrapper = Open(ied);
                List<IEC103Signal> signals = new List<IEC103Signal>();
                // Each signal has a name, a function type and an information number. The two
                // entries that share 160 and 144 are still expected to get different values, 120
                // and 121.
                signals.Add(new IEC103Signal("BI1", 160, 16));
                signals.Add(new IEC103Signal("BI2", 160, 17));
                signals.Add(new IEC103Signal("xxxx30512", 160, 144));
                signals.Add(new IEC103Signal("xxxx30514", 160, 144));
                signals.Add(new IEC103Signal("Io", 160, 145));

                // The session is authenticated for station 1 before the interrogation.
                Assert.True(wrapper.AuthenticateIEC103Session(1));
                // The list is passed by ref, and the values are written into its entries.
                Assert.True(wrapper.PerformGeneralInterrogation(ied, "1", ref signals, true));
                Close(wrapper);

                Assert.Equal(1.0, signals[0].Value);
                Assert.Equal(0.0, signals[1].Value);
                Assert.Equal(120, signals[2].Value);
                Assert.Equal(121, signals[3].Value);
                Assert.Equal(3, signals[4].Value);
            }
        }
    }
}
