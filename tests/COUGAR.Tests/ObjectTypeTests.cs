/*
 * Runs the example host as a separate mono process per test and checks what it prints for one job
 * verb. Run builds the command line from the job, the relay's serial settings when a RelayFixture
 * is given, "--auto" and extra options, then waits for the process and requires exit code 0. Tests
 * that need a device open a RelayFixture, and some stop it to check the offline path. Several
 * tests write temporary key=value files that are passed with --ied or --file and deleted after the
 * run. The xUnit "Relay" collection keeps these tests from running in parallel with the other
 * classes in that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// 008 through the factory (009): the example host (PCM600's part) runs one job in its own process, as it loads the
    /// package from its output folder (the package root two folders above it, ConnPack.targets). Run under xvfb-run.
    /// </summary>
    [Collection("Relay")]
    public class ObjectTypeTests
    {
        /// <summary>
        /// CodeBase is a file URI; LocalPath turns it into a file system path that mono can be
        /// given and whose folder becomes the working directory.
        /// </summary>
        private static readonly string HostExe = new Uri(typeof(Pcm600Host.Host).Assembly.CodeBase).LocalPath;

        /// <summary>What the host printed for the job.</summary>
        private static string Run(string job, RelayFixture relay, string options)
        {
            // Without a relay no serial options are passed; with one, the fixture's port is
            // combined with fixed line settings (19200 baud, no parity, address 1) that match what
            // OnlineWizardInputs enters.
            string ied = relay == null ? "" : " --port " + relay.Port + " --baud 19200 --parity None --address 1";
            // The executable path is quoted so that a folder with spaces stays one argument. For
            // example, Run("wizard", null, "--cancel") gives "\"<HostExe>\" wizard --auto
            // --cancel".
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + HostExe + "\" " + job + ied + " --auto " + options);
            // Shell execution must be off for the standard streams to be redirected.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = Path.GetDirectoryName(HostExe);
            using (Process host = Process.Start(info))
            {
                // Both streams are drained asynchronously before waiting, so a child that fills
                // one pipe buffer cannot block while the test waits for it to exit.
                System.Threading.Tasks.Task<string> errors = host.StandardError.ReadToEndAsync();
                System.Threading.Tasks.Task<string> printed = host.StandardOutput.ReadToEndAsync();
                // 180000 ms is the 3 minutes named in the failure message.
                if (!host.WaitForExit(180000))
                {
                    // The hung process is killed before the failing assertion throws, so it does
                    // not outlive the test.
                    host.Kill();
                    Assert.True(false, job + " did not end within 3 minutes");
                }
                // Result blocks until the host closes its standard output, which has happened once
                // it has exited.
                string output = printed.Result;
                // On a non-zero exit code, the failure message shows both the standard output and
                // the error text.
                Assert.True(host.ExitCode == 0, output + errors.Result);
                return output;
            }
        }

        [Fact]
        public void FactoryLoadsTheREM601ObjectTypeWithItsToolsParentsGridAndDescriptor()
        {
            // The load job needs no relay, so no serial options are passed and the object type is
            // read from the installed package only.
            string output = Run("load", null, "");
            Assert.Contains("object type REM601: caption 'REM601', description 'REM601 motor protection and control relay', group REx601", output);
            Assert.Contains("object tools: ACT, PST, SMT, EVT, DRT, MON", output);
            Assert.Contains("parents by name (Communication): Modbus Serial Subnetwork 4.0, Modbus Serial Subnetwork 3.5, Modbus Serial Subnetwork 3.4", output);
            Assert.Contains("[Communication] Parity_ = Odd", output);
            Assert.Contains("product descriptor: REM601, order code REM601BAA46AA1XH, revision A, version 1.0", output);
        }

        [Fact]
        public void TimeSyncVerbWritesTheRelayClockAndReadsItBack()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // The first run finds the relay online; after Stop the same port no longer answers
                // and the job reports the IED offline.
                Assert.Contains("[window] REM601_1: The time of the IED was synchronized with the PC.", Run("timesync", relay, ""));
                relay.Stop();
                Assert.Contains("The IED is offline.", Run("timesync", relay, ""));
            }
        }

        [Fact]
        public void DocumentsTemplatesAndStringsComeFromTheInstalledPackage()
        {
            string output = Run("documents", null, "");
            Assert.Contains("document: Application Manual -> ", output);
            Assert.Contains("601_modbusprot_1MDU072231-YN_ENa.pdf" + Environment.NewLine, output);
            // A document whose file cannot be found would be printed with "(missing)", so its
            // absence shows that every listed document resolved.
            Assert.DoesNotContain("(missing)", output);
            Assert.Contains("Input Files" + Path.DirectorySeparatorChar + "Template", output);
            Assert.Contains("string TRP_Name -> 'Master trip' / IED: 'Master trip'", output);
            Assert.Contains("supported culture of REM601_1: en-US IEC", output);
        }

        [Fact]
        public void ConnectionStatusFollowsTheRelay()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // The same job is run twice against one fixture, before and after it is stopped,
                // so only the relay's state differs between the runs.
                Assert.Contains("connection status: online, health Good", Run("hooks", relay, ""));
                relay.Stop();
                Assert.Contains("connection status: offline", Run("hooks", relay, ""));
            }
        }

        [Fact]
        public void NewIedOpensTheWizardAndIsDeletedWhenTheWizardIsNotFinished()
        {
            // --cancel makes the automated wizard end with Cancel, which the host answers by
            // deleting the new IED.
            string output = Run("wizard", null, "--cancel");
            Assert.Contains("[wizard] REM601 Configuration Wizard: Cancel", output);
            Assert.Contains("wizard closed; IED deleted (the wizard was not finished)", output);
        }

        [Fact]
        public void OnlineWizardReadsTheOrderCodeFromTheRelayAndGeneratesTheConfiguration()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // The inputs select online mode on the fixture's port, so the wizard reads the
                // order code from the relay rather than from a typed entry.
                string inputs = OnlineWizardInputs(relay);
                string output = Run("wizard", relay, "--ied " + inputs);
                // The inputs file is deleted right after the run, before the assertions.
                File.Delete(inputs);
                Assert.Contains("[wizard] REM601 Configuration Wizard: Finish", output);
                Assert.DoesNotContain("Failed", output);
                // The order code read from the relay differs from the one in the installed
                // package's product descriptor that the load test checks.
                Assert.Contains("ProductTypeCode = REM601BAA46CA1NH", output);
                // the relay's code has current transformer inputs (AA): its configuration has no earth-fault protection
                Assert.Contains("configuration: REM601 PHIPTOC (PHIPTOC)", output);
                Assert.DoesNotContain("EFLPTOC (EFLPTOC)", output);
            }
        }

        [Fact]
        public void ImportSetsTheIedTypeOnlyFromAFileOfThisType()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cid");
            // {0} is replaced with the IED type; the same file is written twice, first with a
            // matching type and then with another one.
            string scl = "<SCL xmlns=\"http://www.iec.ch/61850/2003/SCL\"><IED name=\"REM601_1\" type=\"{0}\" /></SCL>";
            File.WriteAllText(file, string.Format(scl, "REM601"));
            string output = Run("import", null, "--file " + file);
            Assert.Contains("SCLIedType = REM601", output);
            Assert.DoesNotContain("not valid", output);
            File.WriteAllText(file, string.Format(scl, "REF601"));
            // The second run reuses the same file path with REF601 written into it and expects the
            // type to be rejected.
            Assert.Contains("The IED type in the file is not valid for this IED: REF601", Run("import", null, "--file " + file));
            File.Delete(file);
        }

        /// <summary>The --ied file of an IED with these key=value lines.</summary>
        private static string IedFile(params string[] lines)
        {
            // GetTempFileName creates an empty file and returns its name; WriteAllLines then
            // replaces its content with one line per key=value entry.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        /// <summary>The --ied file of what the user enters in the wizard: online, on the relay stand-in's serial line.</summary>
        private static string OnlineWizardInputs(RelayFixture relay)
        {
            // The keys name wizard controls. Their port, baud rate and parity repeat the fixture
            // settings that Run passes on the command line.
            return IedFile("wizard.OnlineRadioButton=true", "wizard.cmbCommPortCommProtocolPage=" + relay.Port, "wizard.cmbBaudRate=19200", "wizard.cmbParity=None");
        }

        [Fact]
        public void ParameterTypeDataAndMenuOfAFunctionComeFromTheApplicationDescription()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                string inputs = OnlineWizardInputs(relay);
                // The parameters job needs an IED configured through the online wizard, because
                // the function blocks come from that configuration.
                string output = Run("parameters", relay, "--ied " + inputs);
                File.Delete(inputs);
                // the function block's type guid reaches its settings in the AD through the IED's guidPairs
                Assert.Contains("function Three-phase non-directional overcurrent protection, low stage: 2 parameters", output);
                // The parameter name repeats its register three times, as P in the dispatcher
                // tests builds it; 40 is its default, within 40..2000 ms.
                Assert.Contains("0,0,44151,0,0,1,44151,1,44151 'OpDlyTm' Numerical default 40 [40..2000] ms", output);
                Assert.Contains("menu OpDlyTm 'Operate delay time' -> 0,0,44151,0,0,1,44151,1,44151", output);
            }
        }

        [Fact]
        public void ParametersAreWrittenToTheRelayAndReadBackWithTheirSettingGroups()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                string inputs = OnlineWizardInputs(relay);
                // One name=value line asks for register 44150 to be written with 135.
                string values = IedFile("0,0,44150,0,0,1,44150,1,44150=135");
                string output = Run("parameter-write", relay, "--ied " + inputs + " --file " + values);
                File.Delete(inputs);
                File.Delete(values);
                Assert.Contains("Three-phase non-directional overcurrent protection, low stage has setting groups: True", output);
                Assert.Contains("PHIPTOC has setting groups: False", output);
                // Both parameters are listed in register order: the written one with its new value
                // 135, and its neighbour with the value 40 that was read back, each marked
                // Finished.
                Assert.Contains("  0,0,44150,0,0,1,44150,1,44150 = 135 (Finished)" + Environment.NewLine + "  0,0,44151,0,0,1,44151,1,44151 = 40 (Finished)", output);
            }
        }

        [Fact]
        public void DisturbanceRecordsOfTheRelayAreListedAndUploadedAsComtrade()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                string output = Run("records", relay, "");
                // Two recordings are expected from the relay, and the CFG of the first and the DAT
                // of the second are checked as uploaded COMTRADE files.
                Assert.Contains("recordings: 2", output);
                Assert.Contains("| 2026-12-10 13:00:10.100 | No-value | 2 | 550 | 100 | 450 | No-value | No-value | REM601_1 | REM601_1 |", output);
                Assert.Contains("2026_12_10_13_00_10_100.CFG (", output);
                Assert.Contains("2026_12_10_14_30_05_020.DAT (", output);
            }
        }

        [Fact]
        public void MonitoringShowsTheRelaysValuesAndAForcedOutput()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                string inputs = OnlineWizardInputs(relay);
                string output = Run("monitor", relay, "--ied " + inputs);
                File.Delete(inputs);
                // The monitoring pages must be available with the IED online before values such as
                // the phase current are polled.
                Assert.Contains("pages: True, online True, mode primary", output);
                Assert.Contains("/ Phase currents / IL2 = 29.5 A", output);
                // The forced output is read back in a later poll and marked as forced, so the
                // force reached the relay.
                Assert.Contains("force BO1 On: True", output);
                Assert.Contains("polled BO1 = 1 (forced)", output);
            }
        }

        [Fact]
        public void SclTypeDataGivesTheLogicalNodesAndDataSetsOfTheConfiguredFunctions()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // the wizard keeps the IED's LN-FD mapping of its order code, through which 013 finds each function's LNs
                string inputs = OnlineWizardInputs(relay);
                string output = Run("scl", relay, "--ied " + inputs);
                File.Delete(inputs);
                // The dispatcher's full type name is printed, so the check pins the exact class
                // that the object type hands out.
                Assert.Contains("SCL dispatcher: DRAVEVIO.PCM.COUGAR.SCLDispatcher.SCLDispatcher", output);
                // The LLN0 and PTOC lines of PHIPTOC appear one after the other, separated by a
                // newline.
                Assert.Contains("PHIPTOC: S1/LD0 LN LLN0_601 -1, data sets StatNrml(1)" + Environment.NewLine + "  PHIPTOC: S1/LD0 LN PTOC_601 1", output);
                Assert.Contains("LN type PTOC_601: GetLNTypeSCL.PTOC_601.xml", output);
            }
        }

        [Fact]
        public void SignalMatrixGridsAndDisplayEditorSettingsComeFromTheObjectType()
        {
            // Only an order code is given; no relay is opened, because the grids and display
            // settings come from the object type.
            string ied = IedFile("OrderCode=REM601BAA46CA1NH");
            string output = Run("smt", null, "--ied " + ied);
            File.Delete(ied);
            Assert.Contains("grid 10 Binary_Inputs: BinaryInput", output);
            Assert.Contains("GDE: line width 2, symbols IEC, pages 2", output);
        }

        [Fact]
        public void CommonReadAndWriteTransactionsPassTheirChecksOnTheRelay()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                // the write check finds the blocking-logic parameters of the setting group function in the parameter data server
                string inputs = OnlineWizardInputs(relay);
                // Both the common read and the common write must reach commit: True, which
                // includes the write check finding the blocking-logic parameters.
                string output = Run("crw", relay, "--ied " + inputs);
                File.Delete(inputs);
                Assert.Contains("common read: HWW200, SCL" + Environment.NewLine + "  commit: True", output);
                Assert.Contains("common write: HWW200, SCL" + Environment.NewLine + "  commit: True", output);
            }
        }
    }
}
