using System;
using System.Collections;
using System.Data;
using System.IO;
using DRAVEVIO.PCM.COUGAR.DRDispatcher;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>004: disturbance records read from the relay stand-in (relay.map, FaultRecordsAddress.xml) and uploaded as COMTRADE.</summary>
    [Collection("Relay")]
    public class DRDispatcherTests
    {
        /// <summary>The dispatcher as the object type hands it out, bound to an IED of the installed package on the relay's line.</summary>
        private static IPCMDRDispatcher_v2 Dispatcher(RelayFixture relay, out ConPackProject project)
        {
            project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            relay.Configure(project.Ied);
            // Name becomes the station name in the first CFG line, which the upload test checks.
            project.Set("Name", "Feeder1");
            project.Set("Description", "REM601");
            project.Set("SCLTechnicalKey", "AA1J1Q01A1");
            IPCMDRDispatcher_v2 dr = (IPCMDRDispatcher_v2)new DRDispatcher();
            // Binding happens while the relay still runs, before any other call on the dispatcher.
            dr.InitializeDRConn(project.Ied);
            return dr;
        }

        [Fact]
        public void RecordsAreCountedListedAndUploadedAsComtrade()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                ConPackProject project;
                IPCMDRDispatcher_v2 dr = Dispatcher(relay, out project);
                bool more = false;
                // Slot 1 (2056) is all zero, slots 2 and 3 (2000, 2028) hold records.
                Assert.Equal(2, dr.GetNumberOfRecordings(project.Ied, ref more));

                DataTable table = dr.GetAvailableRecordingsData(project.Ied);
                // Row 1 holds recording identity 2, the slot at 2000; its total time of 550
                // matches the number of lines in the DAT file.
                Assert.Equal(new object[] { "2", "2026-12-10 13:00:10.100", "550" },
                    new object[] { table.Rows[1]["RecordingIdentity"], table.Rows[1]["TrigDateTime"], table.Rows[1]["TotalRecordingTime"] });
                Assert.Equal("2026-12-10 14:30:05.020", table.Rows[2]["TrigDateTime"]);

                string uploaded = null;
                dr.onUploadIEDRecording += delegate(IPCMNavigatorStructureObject nso, string name) { uploaded = name; };
                string folder = Path.Combine(project.Kernel.PCMDataLocation, "DR");
                // Only identity 2 is asked for, so the other record's files must not appear, as
                // the last check of the test shows.
                dr.UploadIEDRecordings(project.Ied, new ArrayList { 2 }, folder);

                // The name handed to the event is the trigger time with each separator turned into
                // an underscore.
                Assert.Equal("2026_12_10_13_00_10_100", uploaded);
                string[] cfg = File.ReadAllLines(Path.Combine(folder, uploaded + ".CFG"));
                Assert.Equal("Feeder1,1,1999", cfg[0]);
                Assert.Equal("6,4A,2D", cfg[1]);
                // Multiplier 0.390625 * CT primary 250 (Io: Io primary 100) / 100; primary 250, secondary 1 (holding 53, 55, 52).
                Assert.Equal("1,IL1,A,,A,0.9765625,0,0,-32768,32768,250,1,P", cfg[2]);
                Assert.Equal("4,IL0,N,,A,0.390625,0,0,-32768,32768,250,1,P", cfg[5]);
                // After the two digital channels come the line frequency, one sampling rate of
                // 1000 Hz up to sample 550, start and trigger stamps 100 ms apart, ASCII data and
                // a time multiplier of 1.
                Assert.Equal(new string[] { "1,Start,,,0", "2,Operate,,,0", "50", "1", "1000,550", "10/12/2026,13:00:10.000000", "10/12/2026,13:00:10.100000", "ASCII", "1" },
                    new ArraySegment<string>(cfg, 6, 9));

                // Start to trip 250 ms, plus 300 samples. Sample 6 (5 ms, sine at its peak): IL1 100 * 0.01 * 250 * sqrt 2 A / 0.9765625.
                string[] dat = File.ReadAllLines(Path.Combine(folder, uploaded + ".DAT"));
                // At 1000 Hz, 250 ms from start to trip is 250 samples; adding 300 more gives 550
                // lines.
                Assert.Equal(550, dat.Length);
                string[] sample6 = dat[5].Split(',');
                // Sample 6 lies 5000 µs after the first; 250 A times √2 is about 353.6 A, and
                // dividing by 0.9765625 gives the stored 362.
                Assert.Equal(new string[] { "6", "5000", "362" }, new string[] { sample6[0].Trim(), sample6[1].Trim(), sample6[2].Trim() });
                Assert.False(File.Exists(Path.Combine(folder, "2026_12_10_14_30_05_020.CFG")));
            }
        }

        [Fact]
        public void CountingRecordsOnAnOfflineRelayIsRefused()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                ConPackProject project;
                IPCMDRDispatcher_v2 dr = Dispatcher(relay, out project);
                relay.Stop();
                bool more = false;
                // Assert.Throws needs the exact type, so a plain Exception is expected here, not a
                // subtype.
                Exception ex = Assert.Throws<Exception>(() => dr.GetNumberOfRecordings(project.Ied, ref more));
                Assert.Equal("Device must be online to read fault records", ex.Message);
            }
        }
    }
}
