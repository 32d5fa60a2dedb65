/*
 * Gives tests a project shaped the way the package expects to find it. DescriptorObjectType
 * supplies the IED's object type as a runtime-emitted subclass that hands out a property
 * descriptor. ConPackProject writes the package path into the registry, makes a kernel over a
 * fresh temporary folder, adds an activity with one IED under it, and sets the IED properties the
 * package reads. The tests cover several areas: reaching a RelayFixture over Modbus or IEC 103,
 * building an order code from the relay's registers, splitting and checking order numbers, mapping
 * order codes to configuration files and versions, writing a sub-variant application description,
 * and adding client references to an SCL document. LoadOrderNumber replaces the static
 * ConPackUtilities.OrderNumber, which every later caller in the process sees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using Microsoft.Win32;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// An object type that hands out a property descriptor, as the package's object types do. Create emits a subclass
    /// that implements IPCMObjectType (members this class lacks throw), so that it follows the interface as it grows.
    /// </summary>
    public abstract class DescriptorObjectType : IPropertyDescriptorBroker
    {
        /// <summary>
        /// Name and Description both return the descriptor's IedTypeName, and Type always reports
        /// an IED.
        /// </summary>
        private readonly IPropertyDescriptor descriptor;

        protected DescriptorObjectType(IPropertyDescriptor descriptor) { this.descriptor = descriptor; }

        public IPropertyDescriptor GetDescriptor() { return descriptor; }
        public virtual string Name { get { return descriptor.IedTypeName; } }
        public virtual string Description { get { return descriptor.IedTypeName; } }
        public virtual DataStructureObjectType Type { get { return DataStructureObjectType.IED; } }

        public static IPCMObjectType Create(IPropertyDescriptor descriptor)
        {
            // Activator passes the descriptor as the only constructor argument, so the type array
            // given to Implement must match the protected constructor's signature.
            return (IPCMObjectType)Activator.CreateInstance(EmittedObjectType.Implement(typeof(DescriptorObjectType), new System.Type[] { typeof(IPropertyDescriptor) }), descriptor);
        }
    }

    /// <summary>
    /// A project as PCM600 holds it for the package: the installed package (ConnPack, registered where the code reads
    /// it), a kernel with a data location of its own, and an IED of the given type under an activity.
    /// </summary>
    public class ConPackProject
    {
        /// <summary>
        /// The value is written under HKEY_LOCAL_MACHINE, so the tests need rights to write there.
        /// Registry.SetValue creates the key if it is missing.
        /// </summary>
        public const string PackageKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1";
        public readonly string PackagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnPack");
        public readonly PCMKernel Kernel;
        public readonly PCMNavigatorStructureObject Ied;

        public ConPackProject(IPropertyDescriptor descriptor, string orderCode)
        {
            Registry.SetValue(PackageKey, "Path", PackagePath);
            // A new "N"-format guid (32 hex digits, no dashes) gives each project its own data
            // folder.
            string dataLocation = Path.Combine(Path.GetTempPath(), "cougar-pcm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataLocation);
            Kernel = new PCMKernel(dataLocation);
            PCMNavigatorStructure structure = (PCMNavigatorStructure)Kernel.Navigator.GetStructure(DataStructureType.Substation);
            // The activity is added at the root of the Substation structure under the name
            // Project1, which reappears in the sub-variant file name at 477.
            PCMNavigatorStructureObject activity = structure.Add(Kernel, null, new DataStructureObject(DataStructureObjectType.Activity), "Project1", null);
            // The IED is named by its type name and gets the emitted object type that exposes the
            // descriptor.
            Ied = activity.AddChild(DataStructureObjectType.IED, descriptor.IedTypeName, DescriptorObjectType.Create(descriptor));
            Set("IEDType", descriptor.IedTypeName);
            Set("ConPackRevision", "1.0");
            Set("Location", PackagePath);
            Set("OrderCode", orderCode);
        }

        public void Set(string property, object value)
        {
            // The first Set of a property creates its spec typed from the value's runtime type, so
            // a null value throws NullReferenceException here.
            if (!Ied.Dso.HasProperty(property)) Ied.Dso.CreatePropertySpec(new PropertySpec(property, value.GetType()));
            Ied.Dso.SetPropertyValue(property, value);
        }

        /// <summary>Loads the order code data of the IED into the package's order number, as the wizard does.</summary>
        public OrderNumber LoadOrderNumber()
        {
            // A new OrderNumber replaces the static one on each call, so order code data from an
            // earlier test does not carry over.
            ConPackUtilities.OrderNumber = new OrderNumber();
            ConPackUtilities.OrderNumber.Init_OrderCodeData(Ied);
            return ConPackUtilities.OrderNumber;
        }
    }

    /// <summary>003: order codes, their versions, the sub-variant application description, and the relay's order code.</summary>
    [Collection("Relay")]
    public class ConPackUtilitiesTests
    {
        /// <summary>The relay stand-in's register map with the given lines added (later lines win).</summary>
        private static string MapWith(params string[] lines)
        {
            // Each call writes a new temporary file. A newline goes between the default map and
            // the added lines, so the first added line is not joined onto the map's last line.
            string map = Path.Combine(Path.GetTempPath(), "relay-" + Guid.NewGuid().ToString("N") + ".map");
            File.WriteAllText(map, File.ReadAllText(RelayFixture.DefaultMap) + Environment.NewLine + string.Join(Environment.NewLine, lines) + Environment.NewLine);
            return map;
        }

        [Fact]
        public void DeviceIsOnlineWhileTheRelayAnswersModbus()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                PCMNavigatorStructureObject ied = relay.CreateIed();
                CommunicationHelper helper = new CommunicationHelper();
                // IsDeviceOnline is compared with "== true", so a null answer counts as offline in
                // both checks.
                Assert.True(helper.IsDeviceOnline(ied, ConPackUtilities.ConnPackDispatcher.Any) == true);
                Assert.True(helper.ModbusSession);

                // Once the relay stops answering, the same helper reports the device offline.
                relay.Stop();
                Assert.False(helper.IsDeviceOnline(ied, ConPackUtilities.ConnPackDispatcher.Any) == true);
            }
        }

        [Fact]
        public void ParametersAreWrittenToAndReadFromTheRelayByName()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                PCMNavigatorStructureObject ied = relay.CreateIed();
                CommunicationHelper helper = new CommunicationHelper();
                Assert.True(helper.IsDeviceOnline(ied, ConPackUtilities.ConnPackDispatcher.MON) == true);
                // Writes and reads run between BeginSession and EndSession on the same helper.
                helper.BeginSession(ied);
                // 44140 operation, 44142 operate delay of PHHPTOC1 (holding registers 4140, 4142)
                Assert.True(helper.WriteParameter(ied, new List<PCMParameterDescription> { new PCMParameterDescription("0,0,44142,0,0,1,44142,1,44142", "40", ParameterJobStatus.Ready) }, 1));
                // Register 44140 is not written in this test, so its "1" comes from the relay's
                // default register map.
                PCMParameterDescription[] read = helper.ReadParameter(ied, new List<string> { "0,0,44140,0,0,1,44140,1,44140", "0,0,44142,0,0,1,44142,1,44142" }, 1);
                Assert.Equal(new object[] { "1", "40" }, new object[] { read[0].Value, read[1].Value });

                // a register that the relay lacks: the job ends failed
                Assert.ThrowsAny<Exception>(delegate { helper.WriteParameter(ied, new List<PCMParameterDescription> { new PCMParameterDescription("0,0,44999,0,0,1,44999,1,44999", "1", ParameterJobStatus.Ready) }, 0); });
                helper.EndSession();
            }
        }

        [Fact]
        public void RelayAnsweringIec103IsOnlineWithoutModbusSession()
        {
            // The "-iec103" argument makes the relay answer IEC 103 instead of Modbus.
            using (RelayFixture relay = new RelayFixture("-iec103"))
            {
                ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
                relay.Configure(project.Ied);
                CommunicationHelper helper = new CommunicationHelper();
                Assert.True(helper.IsDeviceOnline(project.Ied, ConPackUtilities.ConnPackDispatcher.Any) == true);
                Assert.False(helper.ModbusSession);
                // For an IEC 103 relay, the result is the text "IEC103_Configured" instead of an
                // order code.
                Assert.Equal("IEC103_Configured", ConPackUtilities.GetOrderCodeFromIED(project.Ied));
            }
        }

        [Fact]
        public void OrderCodeIsAssembledFromTheRelaysRegisters()
        {
            // The project's own order code plays no part in the result; only the relay's registers
            // are read.
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            // 44 standard C, 33 analog I/O F4, 35 protocol Modbus, 40 software 02.20 with 4873 variant 5: version NH
            using (RelayFixture relay = new RelayFixture("", MapWith("holding 34 2", "holding 44 2", "holding 33 3", "holding 35 0", "holding 40 0x0214", "holding 4873 5")))
            {
                relay.Configure(project.Ied);
                Assert.Equal("REM601CF446CA1NH", ConPackUtilities.GetOrderCodeFromIED(project.Ied));
            }
            // Only holding 34 changes, to 0, and the same project then gets "Ied_Type_Mismatch"
            // instead of an order code, whereas holding 34 at 2 above gave a code.
            using (RelayFixture relay = new RelayFixture("", MapWith("holding 34 0")))
            {
                relay.Configure(project.Ied);
                Assert.Equal("Ied_Type_Mismatch", ConPackUtilities.GetOrderCodeFromIED(project.Ied));
            }
        }

        [Fact]
        public void OrderCodeIsSplitIntoFieldsAndCheckedAgainstTheProductRules()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601CF446AA1NH");
            OrderNumber on = project.LoadOrderNumber();

            Assert.Equal("REM601CF446AA1NH", on.Get());
            // The fields are kept as indices: standard C is index 1 and analog I/O F4 is index 2.
            Assert.Equal(new int[] { 1, 2, 0, 0 }, new int[] { on.Standard, on.AnalogInputsOutputs, on.BinaryInputsOutputs, on.Version });
            Assert.Equal("C", on.GetStandard());
            // CheckFieldValidity returns false for F4, which the product lists, and true for Z9,
            // so true marks a value outside the product.
            Assert.False(on.CheckFieldValidity(OrderNumber.FieldType.AnalogInputsOutputs, "F4"));
            Assert.True(on.CheckFieldValidity(OrderNumber.FieldType.AnalogInputsOutputs, "Z9"));

            Assert.True(on.IsValidStandard("CF446ANH"));
            Assert.False(on.IsValidStandard("BF446ANH"));
            // For "BF446ANH" the closest valid rule is "CF446ANH", while the two-character "BF"
            // finds no rule and gives an empty string.
            Assert.Equal("CF446ANH", on.GetClosestValidStandardRule(1, 2, "BF446ANH"));
            Assert.Equal("", on.GetClosestValidStandardRule(1, 2, "BF"));

            // Neither a partial code nor an empty string changes the stored order code.
            on.Set("REM601BAA");
            on.Set("");
            Assert.Equal("REM601CF446AA1NH", on.Get());
        }

        [Fact]
        public void ConfigurationOfAnOrderCodeNamesItsFiles()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            OrderNumber on = project.LoadOrderNumber();

            // The order code passed in is the one resolved, not the project's: "CF446CA1NH" maps
            // to Conf_Sensor and its files, "BA426AA1BH" to Conf_CT, and the last two codes to no
            // configuration.
            OptionSetConfiguration sensor = on.GetConfiguration_of_OrderCode(project.Ied, "REM601CF446CA1NH");
            Assert.Equal(new string[] { "Conf_Sensor", "NH", "ad.xml", "REM601_products1.0.xml", "REM601_Sensor_layout.xml" },
                new string[] { sensor.Name, sensor.Version, sensor.ConfigFile, sensor.ModulesFile, sensor.LayoutFile });
            Assert.Equal("Conf_CT", on.GetConfiguration_of_OrderCode(project.Ied, "REM601BA426AA1BH").Name);
            Assert.Null(on.GetConfiguration_of_OrderCode(project.Ied, "REM601CF426AA1BH"));
            Assert.Null(on.GetConfiguration_of_OrderCode(project.Ied, "REM601BZZ46AA1NH"));
        }

        [Fact]
        public void OrderCodeVersionGivesIedAndPackageVersions()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1BH");
            // The version is the last two characters of the order code. At 459, BH maps to IED
            // version 2.2.1 with variant ANSI.
            Assert.Equal("BH", ConPackUtilities.GetOrderCodeVersion(project.Ied));
            OrderCodeVersionInfo info = ConPackUtilities.GetOrderCodeVersionInfo(project.Ied);
            Assert.Equal(new string[] { "BH", "2.2.1", "1.0", "ANSI" }, new string[] { info.OrderCode_Version, info.IED_Version, info.ConPack_Version, info.IED_Variant });

            ConPackProject ref601 = new ConPackProject(new PropertyDescriptorsREF601(), "REF601BAA46AA1XG");
            Assert.Equal("2.2", ConPackUtilities.GetOrderCodeVersionInfo(ref601.Ied).IED_Version);
            ref601.Set("OrderCode", "REF601BAA46AA1ZZ");
            // An order code whose version is unknown for the product gives null instead of version
            // info.
            Assert.Null(ConPackUtilities.GetOrderCodeVersionInfo(ref601.Ied));
        }

        [Fact]
        public void SubVariantApplicationDescriptionHoldsOnlyTheFunctionBlocksOfTheConfiguration()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            // Before any sub-variant file exists, the AD path is the package's ad.xml under
            // Application Designs\1.0.
            Assert.Equal(Path.Combine(Path.Combine(Path.Combine(project.PackagePath, "Application Designs"), "1.0"), "ad.xml"), ConPackUtilities.GetADFilePath(project.Ied));

            OrderNumber on = project.LoadOrderNumber();
            // The file is written under the kernel's data location, and GetADFilePath then returns
            // it, so creating the file redirects later lookups of the AD path.
            string file = on.CreateSubTypeConfFile_FromAd(project.Ied);

            // Example path: <data location>\FIConPackImportedCID\REM601\Application
            // Designs\1.0\<IED guid>_Project1_Conf_CT.xml. Project1 is the activity's name, and
            // Conf_CT is the configuration of a BA... order code, as at 448.
            string expected = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(project.Kernel.PCMDataLocation, "FIConPackImportedCID"), "REM601"), "Application Designs"), "1.0"),
                project.Ied.GuidValue + "_Project1_Conf_CT.xml");
            Assert.Equal(expected, file);
            Assert.Equal(expected, ConPackUtilities.GetADFilePath(project.Ied));

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("scl", "http://www.iec.ch/61850/2003/SCL");
            ns.AddNamespace("tACT", "tACT.dravevio.com");
            List<string> fds = new List<string>();
            // Collects the FD attribute of each tACT FB element inside the IED's Private element
            // of type tACT, in document order.
            foreach (XmlNode fb in doc.SelectNodes("/scl:SCL/scl:IED/scl:Private[@type='tACT']/tACT:FB/@FD", ns)) fds.Add(fb.Value);
            Assert.Equal(new string[] { "LD0.PHLPTOC1", "LD0.PHIPTOC1", "LD0.XGGIO1", "LD0.XGGIO2", "LD0.LEDGGIO1", "LD0.LLN0" }, fds.ToArray());
            // EFLPTOC's logical node is dropped from the file, while PHIPTOC, one of the
            // configuration's blocks, stays.
            Assert.Null(doc.SelectSingleNode("//scl:LN[@lnClass='EFLPTOC']", ns));
            Assert.NotNull(doc.SelectSingleNode("//scl:LN[@lnClass='PHIPTOC']", ns));
            Assert.Equal(new string[] { "LD0.PHLPTOC1" }, ConPackUtilities.GetMandatoryFunctionsFromPDS(project.Ied).ToArray());
        }

        [Fact]
        public void OrderCodeWithAPartOutsideTheProductIsKeptAsItIs()
        {
            // BZZ lies outside the product's fields, yet Init_OrderCodeData keeps the whole code
            // as given.
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BZZ46AA1NH");
            OrderNumber on = project.LoadOrderNumber();
            Assert.Equal("REM601BZZ46AA1NH", on.Get());
        }

        [Fact]
        public void ClientReferencesAddNoSecondModOrCtlModelTypeToAFileThatHasThem()
        {
            ConPackProject project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            XmlDocument doc = new XmlDocument();
            // The document already holds the INC_Mod_On DOType and the ctlModel_Status EnumType,
            // so the check is that the call adds no second copy.
            doc.LoadXml("<SCL xmlns='http://www.iec.ch/61850/2003/SCL'><Communication><SubNetwork name='W1' type='8-MMS'>"
                + "<ConnectedAP iedName='REM601' apName='S1'><Address><P type='IP'>192.168.2.10</P></Address></ConnectedAP></SubNetwork></Communication>"
                + "<IED name='REM601' /><DataTypeTemplates><LNodeType id='LLN0_601' lnClass='LLN0'><DO name='Mod' type='INC_Mod_On' /></LNodeType>"
                + "<DOType id='INC_Mod_On' cdc='INC'><DA name='stVal' fc='ST' bType='Enum' type='Mod' /></DOType>"
                + "<EnumType id='ctlModel_Status'><EnumVal ord='0'>status-only</EnumVal></EnumType></DataTypeTemplates></SCL>");

            // The document is passed by ref, so the call may replace it; the namespace manager
            // below is therefore built on doc's name table after the call.
            Assert.True(new ConPackUtilities().AddClientReferencesToFile(ref doc, project.Ied));

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("scl", "http://www.iec.ch/61850/2003/SCL");
            Assert.Equal(1, doc.SelectNodes("/scl:SCL/scl:DataTypeTemplates/scl:DOType[@id='INC_Mod_On']", ns).Count);
            Assert.Equal(1, doc.SelectNodes("/scl:SCL/scl:DataTypeTemplates/scl:EnumType[@id='ctlModel_Status']", ns).Count);
        }
    }
}
