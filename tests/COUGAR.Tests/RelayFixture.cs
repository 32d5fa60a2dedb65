// Test helper: the relay stand-in (stubs/RelaySimulator) on a fresh socat pseudo-terminal pair.
//
//   [Collection("Relay")]                                   // one relay test at a time: 006 keeps its port in a static
//   public class MyTests {
//     [Fact] public void Job() {
//       using (RelayFixture relay = new RelayFixture()) {    // Modbus RTU, station 1, stubs/RelaySimulator/relay.map
//         PCMNavigatorStructureObject ied = relay.CreateIed(); // IED in the Substation structure, port properties set
//         ... (or relay.Configure(yourNso): Communication_Port = relay.Port, Baud_Rate, Parity_, Station_Address)
//       } } }
//
//   new RelayFixture("-iec103")                  IEC 60870-5-103 instead of Modbus
//   new RelayFixture("-address 5 -badcrc", map)  other station address, wrong CRC on every reply, another map file
//   relay.Stop()                                 the relay stops answering; the port stays
// The test process must run with the serial shim preloaded (the README's test command does it).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// Tests in this collection never run in parallel with any other test.
    /// </summary>
    [CollectionDefinition("Relay", DisableParallelization = true)]
    public class RelayCollection
    {
    }

    public sealed class RelayFixture : IDisposable
    {
        /// <summary>The relay stand-in's program, where the build puts it (not the shadow copy that xunit loads).</summary>
        public static readonly string Simulator = new Uri(typeof(RelaySimulator.Program).Assembly.CodeBase).LocalPath;

        /// <summary>
        /// The map file is expected next to the simulator program.
        /// </summary>
        public static readonly string DefaultMap = Path.Combine(Path.GetDirectoryName(Simulator), "relay.map");

        private readonly string folder;
        private readonly Process socat;
        private Process relay;

        public RelayFixture() : this("") { }

        public RelayFixture(string options) : this(options, DefaultMap) { }

        public RelayFixture(string options, string mapFile)
        {
            string preload = Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "";
            // Checked before anything starts, so a missing shim leaves no socat process or folder
            // behind.
            if (!preload.Contains("serialshim"))
            {
                throw new InvalidOperationException("Run the tests with LD_PRELOAD=<repo>/stubs/serial-shim/libserialshim.so (see README).");
            }
            // Eight hex digits of a new GUID give each fixture a folder of its own.
            folder = Path.Combine(Path.GetTempPath(), "relay-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            Port = Path.Combine(folder, "ied");
            string relayEnd = Path.Combine(folder, "relay");
            // socat links two raw pseudo-terminals without echo. Their names appear as symlinks in
            // the folder: one for the relay, one for the IED.
            socat = Start("socat", "pty,raw,echo=0,link=" + relayEnd + " pty,raw,echo=0,link=" + Port);
            // The links appear only after socat has started. This waits at most 100 × 50 ms = 5 s
            // for both.
            for (int i = 0; i < 100 && !(File.Exists(relayEnd) && File.Exists(Port)); i++) Thread.Sleep(50);

            relay = Start("mono", "\"" + Simulator + "\" " + relayEnd + " \"" + mapFile + "\" " + options);
            // Blocks until the simulator writes its first line. It returns null if the simulator
            // exits first, and that line must start with "ready".
            string line = relay.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("ready"))
            {
                string error = relay.StandardError.ReadToEnd();
                // A constructor that throws gives using nothing to dispose, so the processes and
                // the folder are cleaned up here.
                Dispose();
                throw new InvalidOperationException("The relay stand-in did not start: " + error);
            }
        }

        /// <summary>The IED's end of the serial line: the value for the IED property Communication_Port.</summary>
        public string Port { get; private set; }

        /// <summary>Sets the IED's serial settings so that 006 reaches this relay (station 1 unless given).</summary>
        public void Configure(IPCMNavigatorStructureObject nso, string stationAddress = "1")
        {
            Set(nso.Dso, "Communication_Port", Port);
            Set(nso.Dso, "Baud_Rate", "19200");
            Set(nso.Dso, "Parity_", "None");
            Set(nso.Dso, "Station_Address", stationAddress);
        }

        /// <summary>A kernel with a project data server and one IED in its Substation structure, configured for this relay.</summary>
        public PCMNavigatorStructureObject CreateIed(string stationAddress = "1")
        {
            PCMKernel kernel = new PCMKernel(folder);
            kernel.ProjectDataServer = new ProjectDataServer();
            PCMNavigatorStructure substation = (PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.Substation);
            PCMNavigatorStructureObject ied = substation.Add(kernel, null, new DataStructureObject(DataStructureObjectType.IED), "REM601", null);
            Configure(ied, stationAddress);
            return ied;
        }

        public static void Set(DataStructureObject dso, string name, object value)
        {
            // A missing property is created with the value's runtime type, so value must not be
            // null.
            if (!dso.HasProperty(name)) dso.CreatePropertySpec(new PropertySpec(name, value.GetType()));
            dso.SetPropertyValue(name, value);
        }

        /// <summary>Stops the relay: nothing answers any more, the port stays.</summary>
        public void Stop()
        {
            if (relay != null && !relay.HasExited) relay.Kill();
            if (relay != null) relay.WaitForExit();
            // Clearing relay makes Stop safe to call again, including from Dispose after an
            // earlier Stop.
            relay = null;
        }

        public void Dispose()
        {
            Stop();
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit();
            // An IOException while deleting the temp folder is ignored and does not fail the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static Process Start(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            // Redirecting output requires UseShellExecute to be false.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }
    }
}
