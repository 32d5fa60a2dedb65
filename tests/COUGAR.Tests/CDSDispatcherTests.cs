/*
 * Builds a project with one REM601 IED, registers the host tools the package looks up, and loads
 * the IED's CDS type data through CDSTypeDataDispatcher_v3. The helpers then build the application
 * structure the configuration wizard would leave, and turn every channel's connections into
 * "channel: signals" strings so that whole signal matrices can be compared at once. The type-data
 * tests check function, hardware, housing and enum descriptors, and how generated type guids are
 * kept in the IED's "CMTGuids" property between loads. The relay tests configure the IED for a
 * RelayFixture before loading type data. They read the application from the relay, and they write
 * it and read it back into a fresh project. Sharing the "Relay" collection keeps xUnit from
 * running these tests in parallel with the other classes of that collection.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.COUGAR.CDSDispatcher;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>001: the CDS type data of an IED, and reading and writing its application (signal matrix) with the relay.</summary>
    [Collection("Relay")]
    public class CDSDispatcherTests
    {
        // guids that the package's data files give (ACT\TempGuidStorage.xml, HWModuleTypes.xml, DeviceTypes.xml, ad.xml)
        private const string Ids = "0c5d0b1e-7a1f-4e61-9b0a-5c1d0b1e";

        /// <summary>A REM601 in a project, with the host's tools that the package asks for.</summary>
        private static ConPackProject Project()
        {
            // Each call makes a separate project with its own temporary data location and IED, so
            // guids kept in one project's IED are not seen by another; the test at 189 depends on
            // this.
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            // The tools are registered under the names the package asks for; the CDS service is
            // fetched back by the same name in ConfiguredApplication.
            project.Kernel.RegisterToolDescriptor("UMS", new PCMUserManagement());
            project.Kernel.RegisterToolDescriptor("Localizer", new IEDConfigurationLocalization());
            project.Kernel.RegisterServiceTool("ConfigurationDataServer", new ConfigurationDataServer());
            return project;
        }

        private static CDSTypeDataDispatcher_v3 TypeData(ConPackProject project)
        {
            CDSTypeDataDispatcher_v3 typeData = new CDSTypeDataDispatcher_v3();
            // Asserting the result makes a failed type-data load fail the test at this point.
            Assert.True(typeData.InitializeTypeData(project.Ied));
            return typeData;
        }

        private static IFunctionBlockType_v2 FunctionType(CDSTypeDataDispatcher typeData, string internalTypeName)
        {
            // Searches the values by InternalTypeName; the first match is returned, and a name
            // with no match throws KeyNotFoundException carrying that name.
            foreach (IFunctionBlockType_v2 fbType in typeData.FunctionBlockTypes.Values)
                if (fbType.InternalTypeName == internalTypeName) return fbType;
            throw new KeyNotFoundException(internalTypeName);
        }

        private static List<string> Names<T>(IEnumerable<T> descriptors) where T : ICDSTypeDescriptor
        {
            // Keeps the descriptors' order, so the assertions compare names in the order the type
            // data lists them.
            List<string> names = new List<string>();
            foreach (T d in descriptors) names.Add(d.InternalTypeName);
            return names;
        }

        /// <summary>The CDS of the IED as the configuration wizard leaves it: the housing with its modules, and an application
        /// whose task holds the function POU (PHLPTOC1) and the glue logic POU.</summary>
        private static IApplication ConfiguredApplication(ConPackProject project, CDSTypeDataDispatcher typeData)
        {
            // The concrete ConfigurationDataServer is needed here because CreateIED is called on
            // it with the navigator object and the loaded type data.
            ConfigurationDataServer cds = (ConfigurationDataServer)project.Kernel.GetServiceTool("ConfigurationDataServer");
            CDSIED ied = cds.CreateIED(project.Ied, typeData);
            IHousingType housingType = (IHousingType)typeData.HousingTypes["REM601"];
            IHousing housing = ied.CreateHousing(housingType);
            // One module is created for each module type, in the order the housing type lists
            // them; the write test takes HardwareModules[0] as the binary input module on that
            // basis.
            foreach (IHardwareModuleType moduleType in housingType.ModuleTypes) housing.CreateHardwareModule(moduleType);
            IApplication app = ied.CreateApplication("Application");
            ITask task = app.CreateTask("REF601 task");
            // The first POU gets a single PHLPTOC1 function block; the second POU, named by a guid
            // string, gets no blocks.
            task.CreatePOU("REF601 POU").CreateFunctionBlock(FunctionType(typeData, "LD0.PHLPTOC1"));
            task.CreatePOU("21aa82fc-e737-4e55-9221-b3abbd8f3659");
            return app;
        }

        /// <summary>What each channel of the IED is connected to: "channel: source or target signals".</summary>
        private static List<string> Connections(IIED ied)
        {
            List<string> result = new List<string>();
            // Every channel in both directions is listed: source signals first, then target
            // signals, joined by commas. A channel AIBI.CH1 whose only end is the BLOCK input
            // gives "AIBI.CH1: LD0.PHLPTOC1.BLOCK". Channels with no ends are left out, and an end
            // that is not an ISignal throws InvalidCastException.
            foreach (IHardwareModule module in ied.Housing.HardwareModules)
                foreach (IChannel channel in module.GetChannels(Direction.INPUT_OUTPUT))
                {
                    List<string> ends = new List<string>();
                    foreach (IConnectableObject o in channel.GetSourceObjects()) ends.Add(((ISignal)o).GetTypeDescriptor().InternalTypeName);
                    foreach (IConnectableObject o in channel.GetTargetObjects()) ends.Add(((ISignal)o).GetTypeDescriptor().InternalTypeName);
                    if (ends.Count > 0) result.Add(channel.GetTypeDescriptor().InternalTypeName + ": " + string.Join(",", ends.ToArray()));
                }
            return result;
        }

        [Fact]
        public void TypeDataOfAnIedHoldsItsFunctionHardwareHousingAndIedTypes()
        {
            CDSTypeDataDispatcher_v3 typeData = TypeData(Project());

            IFunctionBlockType_v2 phlptoc = FunctionType(typeData, "LD0.PHLPTOC1");
            Assert.Equal(new Guid(Ids + "0f02"), phlptoc.TypeObjectId);
            Assert.Equal("Three-phase non-directional overcurrent protection, low stage", phlptoc.Name);
            // The descriptors list the input BLOCK, then the start, then OPERATE. Only BLOCK
            // passes the input filter at 154, and index 1 at 155 is the start signal.
            Assert.Equal(new string[] { "LD0.PHLPTOC1.BLOCK", "LD0.PHLPTOC1.Str.general", "LD0.PHLPTOC1.OPERATE" }, Names(phlptoc.SignalTypeDescriptors).ToArray());
            Assert.Equal(new string[] { "LD0.PHLPTOC1.BLOCK" }, Names(phlptoc.GetInputSignalTypeDescriptors()).ToArray());
            Assert.Equal("Start", phlptoc.SignalTypeDescriptors[1].Description);
            PIDFnInstance instance = phlptoc.GetCreationRules()[0].GetPIDInstanceList()[0];
            // One assertion checks a cycle time of 2.5 ms, at most one instance, and instance
            // number 1 of the first PID instance. The literals are boxed as double and int, so
            // each property must have exactly that type to compare equal.
            Assert.Equal(new object[] { 2.5, 1, 1 }, new object[] { phlptoc.GetCreationRules()[0].CycleTimeMs, phlptoc.MaxNumberOfInstances, instance.InstanceNumber });

            Assert.Equal(LogicType.Or, FunctionType(typeData, "OR").LogicType);
            IFunctionBlockType_v2 trip = FunctionType(typeData, "LD0.TRPPTRC1");
            Assert.True(trip.IsSystemFunction);
            Assert.Equal("Master trip", trip.Name);
            Assert.Equal("Trip reset", trip.SignalTypeDescriptors[0].Name);

            // Hardware module types are keyed by Guid; the 32-character prefix plus "0a01" fills
            // the last group to its 12 hex digits.
            IHardwareModuleType bi = (IHardwareModuleType)typeData.HardwareModuleTypes[new Guid(Ids + "0a01")];
            Assert.Equal(new string[] { "AIBI.CH1", "AIBI.CH2" }, Names(bi.ChannelTypeDescriptors).ToArray());
            Assert.Equal(1, ((IChannelType_v2)bi.ChannelTypeDescriptors[0]).SymbolType);
            // 100 px is two channels at 50 px each, matching the two channels checked at 166.
            Assert.Equal(100, bi.HwModuleBitmapBinaryOutputs.Width); // BO.bmp tiled 50 px a channel
            Assert.Equal(3, typeData.HardwareModuleTypes.Count);

            IHousingType housing = (IHousingType)typeData.HousingTypes["REM601"];
            Assert.Equal(new object[] { 3, 3 }, new object[] { housing.ModuleTypes.Length, housing.ValidHousingConfigurations.Count });
            Assert.Equal("X100", ((ISlotConfigurationDescriptor)housing.ValidHousingConfigurations[0]).Name);

            Assert.Equal(new Guid(Ids + "1043"), typeData.IEDTypeDescriptor.TypeObjectId);
            // GetIndex gives the position of REM601 in the device type enum, here 3.
            Assert.Equal(3, typeData.DeviceTypeEnums.GetIndex("REM601"));
            // The function type enum has one entry for each function block type.
            Assert.Equal(typeData.FunctionBlockTypes.Count, typeData.FunctionTypeEnums.Enums.Length);
            Assert.Equal("LED", typeData.ChannelSymbolTypeEnums.GetTextValue(3));
        }

        [Fact]
        public void TypeGuidsThatNoFileGivesAreKeptInTheIedAndStayOnASecondRun()
        {
            ConPackProject project = Project();
            // No data file gives a guid for BLOCK, so one is generated during the load, and its
            // text is stored in the IED's CMTGuids property.
            Guid block = FunctionType(TypeData(project), "LD0.PHLPTOC1").SignalTypeDescriptors[0].TypeObjectId;
            Assert.Contains(block.ToString(), (string)project.Ied.Dso.GetPropertyValue("CMTGuids"));

            // A second load on the same project takes the stored guid back from CMTGuids, while a
            // new project at 189 has no stored value and gets a different guid.
            Assert.Equal(block, FunctionType(TypeData(project), "LD0.PHLPTOC1").SignalTypeDescriptors[0].TypeObjectId);
            Assert.NotEqual(block, FunctionType(TypeData(Project()), "LD0.PHLPTOC1").SignalTypeDescriptors[0].TypeObjectId);
        }

        [Fact]
        public void ATypeGuidKeptForAnotherSignalWhoseNameHoldsThisOneIsNotTaken()
        {
            ConPackProject project = Project();
            Guid xorInput = Guid.NewGuid();
            // The stored entry has the form "name--direction,guid" and is for XOR.IN1. The check
            // requires that OR's first signal gets a different guid, so a stored name that merely
            // contains another signal's name must not be matched to it.
            project.Set("CMTGuids", "XOR.IN1--" + Direction.Input + "," + xorInput);

            Assert.NotEqual(xorInput, FunctionType(TypeData(project), "OR").SignalTypeDescriptors[0].TypeObjectId);
        }

        [Fact]
        public void ReadApplicationFromTheRelayConnectsTheSignalMatrix()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                ConPackProject project = Project();
                // The IED is configured for the running relay before the read, so that the
                // dispatcher can reach it.
                relay.Configure(project.Ied);
                CDSTypeDataDispatcher_v3 typeData = TypeData(project);
                IApplication app = ConfiguredApplication(project, typeData);

                // The call returns true only when the relay's application was read.
                bool read = new CDSDispatcher().ReadApplicationFromIED(project.Ied, app, app.IED);

                Assert.True(read);
                // Expected matrix: binary input channel 1 feeds BLOCK, OPERATE drives output
                // channel 1, and the start drives both LEDs. The order follows module order, then
                // channel order, from Connections.
                Assert.Equal(new string[] { "AIBI.CH1: LD0.PHLPTOC1.BLOCK", "BO.CH1: LD0.PHLPTOC1.OPERATE",
                    "PLED.LED1: LD0.PHLPTOC1.Str.general", "PLED.LED2: LD0.PHLPTOC1.Str.general" }, Connections(app.IED).ToArray());
            }
        }

        [Fact]
        public void ReadApplicationWithTheRelayOfflineLeavesTheSignalMatrixUnconnected()
        {
            ConPackProject project = Project();
            IApplication app = ConfiguredApplication(project, TypeData(project));

            // With no relay configured, the read returns false, no channel gets a connection, and
            // the one PHLPTOC1 block created by ConfiguredApplication remains.
            bool read = new CDSDispatcher().ReadApplicationFromIED(project.Ied, app, app.IED);

            Assert.False(read);
            Assert.Empty(Connections(app.IED));
            Assert.Single(app.IED.GetFunctions(app));
        }

        [Fact]
        public void WriteApplicationWritesTheConnectionsToTheRelay()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                ConPackProject project = Project();
                relay.Configure(project.Ied);
                IApplication app = ConfiguredApplication(project, TypeData(project));
                // The read first loads the relay's connections into the matrix, so the edit below
                // changes an existing connection rather than building one from nothing.
                new CDSDispatcher().ReadApplicationFromIED(project.Ied, app, app.IED);
                // The first input signal of the only function is BLOCK.
                IConnectableObject block = (IConnectableObject)app.IED.GetFunctions(app)[0].GetSignals(Direction.Input)[0];
                IHardwareModule binaryInputModule = app.IED.Housing.HardwareModules[0];
                Assert.Equal("LD0.XGGIO1", binaryInputModule.GetTypeDescriptor().InternalTypeName);
                IChannel[] binaryInputs = binaryInputModule.GetChannels(Direction.Output); // AIBI.CH1, AIBI.CH2: sources of the signals
                // BLOCK's source moves from channel 1 to channel 2 of the binary input module;
                // without the Disconnect, both channels would feed it.
                binaryInputs[0].Disconnect(block);
                binaryInputs[1].Connect(block);

                Assert.True(new CDSDispatcher().WriteApplicationToIED(project.Ied, app, app.IED));

                // A fresh project and application are read from the same relay, so the expected
                // AIBI.CH2 connection can only come from what the relay kept after the write.
                ConPackProject again = Project();
                relay.Configure(again.Ied);
                IApplication read = ConfiguredApplication(again, TypeData(again));
                new CDSDispatcher().ReadApplicationFromIED(again.Ied, read, read.IED);
                Assert.Equal(new string[] { "AIBI.CH2: LD0.PHLPTOC1.BLOCK", "BO.CH1: LD0.PHLPTOC1.OPERATE",
                    "PLED.LED1: LD0.PHLPTOC1.Str.general", "PLED.LED2: LD0.PHLPTOC1.Str.general" }, Connections(read.IED).ToArray());
            }
        }
    }
}
