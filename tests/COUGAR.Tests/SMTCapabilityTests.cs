/*
 * Checks the signal matrix grid settings that the capability file in the package's ACT folder
 * gives for a REM601, and the graphical display editor settings. A test can edit that file, ask a
 * new SMTCapability and then restore the file in finally; the Relay collection keeps these tests
 * from running at the same time as other users of the package data. The GDE settings follow the
 * IED's order code, the kernel's debug mode and the frame version, each of which a test changes
 * between calls on the same capability object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.COUGAR.SMTCapabilityDispatcher;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>015: the signal matrix grids (ACT/RE_601_IEDCapability.xml) and the GDE settings of an IED.</summary>
    [Collection("Relay")] // not at the same time as other users of the package's static order code data
    public class SMTCapabilityTests
    {
        private static string CapabilityFile(ConPackProject project)
        {
            // The capability file the package ships; these tests read and rewrite this very file.
            return Path.Combine(Path.Combine(project.PackagePath, "ACT"), "RE_601_IEDCapability.xml");
        }

        [Fact]
        public void GridsOfTheListedVersionComeInOrderWithTheirModules()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            IPCMSMTCapability capability = ((IPCMSMTCapabilityBroker)Rem601Type.Create(project)).PCMCapability();

            List<IPCMSMTGridSettings> grids = capability.GetSMTGridSettings(project.Ied);

            // Four grids, sorted by GridOrder.
            Assert.Equal(4, grids.Count);
            Assert.Equal(new int[] { 10, 20, 30, 40 }, grids.ConvertAll(g => g.GridOrder).ToArray());
            Assert.Equal(new SMTGridType[] { SMTGridType.BinaryInput, SMTGridType.BinaryOutput, SMTGridType.Functions, SMTGridType.GOOSE },
                grids.ConvertAll(g => g.GridType).ToArray());
            Assert.Equal("Binary_Inputs", grids[0].GridName);
            Assert.Equal(new Guid("6c1d5e0a-1f60-4c55-9a53-0b1e6b1f1001"), grids[0].GridID);
            // The binary input grid takes hardware modules as its source, and its targets may be
            // single or multiple.
            Assert.Equal(new Type[] { typeof(IHardwareModule) }, grids[0].SourceModuleTypes.ToArray());
            Assert.Equal(Quantity.Single | Quantity.Multiple, grids[0].TargetQuantity);
            // A quantity without "Single" drops the Single flag that the code starts from.
            Assert.Equal(Quantity.Multiple, grids[1].SourceQuantity);
            // The functions grid connects function blocks and displays, and lets a block connect
            // to itself.
            Assert.Equal(new Type[] { typeof(IFunctionBlock), typeof(IDisplay) }, grids[2].TargetModuleTypes.ToArray());
            Assert.True(grids[2].AllowConnectionToSelf);
            // The GOOSE grid takes GOOSE receive devices as its source with BOOLEAN and Dbpos
            // data, shows user-defined names and has glue logic turned off.
            Assert.Equal(new Type[] { typeof(IGooseReceiveLogicalDevice) }, grids[3].SourceModuleTypes.ToArray());
            Assert.Equal(new IEC61850DataType[] { IEC61850DataType.BOOLEAN, IEC61850DataType.Dbpos }, grids[3].SourceGooseDataTypes.ToArray());
            Assert.Equal(SMTItemTextToDisplay.UserDefinedName, grids[3].DisplayMode);
            Assert.False(grids[3].GlueLogicEnabled);
        }

        [Fact]
        public void UnlistedVersionGetsTheClosestLowerOneAndAMissingFileIsReported()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            string file = CapabilityFile(project);
            string shipped = File.ReadAllText(file);
            try
            {
                // The package (1.0) is no longer listed: only 0.0 and 2.0 are.
                File.WriteAllText(file, shipped.Replace("<Version major=\"1\" minor=\"0\">", "<Version major=\"2\" minor=\"0\">"));
                List<IPCMSMTGridSettings> grids = new SMTCapability().GetSMTGridSettings(project.Ied);
                Assert.Equal(new string[] { "6c1d5e0a-1f60-4c55-9a53-0b1e6b1f0a01", "6c1d5e0a-1f60-4c55-9a53-0b1e6b1f0a02" },
                    grids.ConvertAll(g => g.GridID.ToString()).ToArray());

                File.Delete(file);
                // Without the file, the exception message names only the file, while the log names
                // the full path.
                FileNotFoundException e = Assert.Throws<FileNotFoundException>(() => new SMTCapability().GetSMTGridSettings(project.Ied));
                Assert.Equal("File RE_601_IEDCapability.xml Missing. Please Re-Install SMT Tool", e.Message);
                Assert.Contains(PCMToolMessage.Log, m => m.Message == "File " + file + " Missing. Please Re-Install SMT Tool");
            }
            finally
            {
                // The shipped file is put back whatever the outcome, since other tests read it.
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void GdeSettingsFollowFrameVersionOrderCodeVersionAndDebugMode()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1ND");
            IPCMGDECapability capability = new GDECapability();

            // Order code ending in ND: one display page, line width 2, link line width disabled,
            // IEC symbols.
            IPCMGDEGUISettings settings = capability.GetGDEGUISettings(project.Ied);
            Assert.Equal(1, settings.MaxDisplayPageSupported);
            Assert.Equal(2, settings.DefaultLineWidth);
            Assert.Equal(true, settings.DisableLinkLineWidth);
            Assert.Equal(Terminology.IEC, settings.DefaultSymbolStandard);

            // Changing the same IED's order code to end in NH gives two pages; turning debug mode
            // on then gives 0.
            project.Set("OrderCode", "REM601BAA46AA1NH");
            Assert.Equal(2, capability.GetGDEGUISettings(project.Ied).MaxDisplayPageSupported);
            project.Kernel.DebugModeEnabled = true;
            Assert.Equal(0, capability.GetGDEGUISettings(project.Ied).MaxDisplayPageSupported);

            // At frame version 2.8 no GDE settings are given.
            project.Kernel.PCMFrameVersion = new Version(2, 8);
            Assert.Null(capability.GetGDEGUISettings(project.Ied));
        }
    }
}
