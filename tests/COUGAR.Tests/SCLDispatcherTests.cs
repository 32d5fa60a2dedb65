/*
 * Checks the SCL type data that the REM601 object type hands out for an IED. It covers which
 * implementation comes for which frame version, the SCL fragments written to and reread from a
 * temp folder, the data set definitions of a function block, and the mapping between internal
 * addresses and signals. Rem601Type creates the object type through reflection. The nested Rem601
 * sets up a project, registers tools and a configuration data server in its kernel, and builds a
 * CDS tree down to the PHLPTOC1 function block. Small XPath helpers read the written files in the
 * SCL namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.CDSDispatcher;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.COUGAR.SCLDispatcher;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>The package's REM601 object type (internal to 008), created as the object type factory (009) creates it.</summary>
    public static class Rem601Type
    {
        public static object Create(ConPackProject project)
        {
            // The object type is not public, so it is looked up by its full name in the assembly
            // of a public type beside it. It is then built with NonPublic binding flags, which
            // also reach a non-public constructor.
            Type objectType = typeof(DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601.REM601PropertyDescriptors).Assembly.GetType("DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601.REM601ObjectType");
            return Activator.CreateInstance(objectType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { "REM601", "REM601", project.PackagePath, "601", "REM601.bmp", "en-US" }, null);
        }
    }

    /// <summary>013: the SCL type data of an IED (from its application description) for PCM600's IEC 61850 tools.</summary>
    [Collection("Relay")] // not at the same time as other users of the package's static order code data
    public class SCLDispatcherTests
    {
        /// <summary>A REM601 with its CDS as the configuration wizard leaves it: housing, and an application whose task holds PHLPTOC1.</summary>
        private sealed class Rem601
        {
            public readonly ConPackProject Project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            public readonly IApplication Application;
            public readonly IFunctionBlock Phlptoc;

            public Rem601()
            {
                // Tool descriptors and the data server are registered on the kernel before any CDS
                // object is made.
                Project.Kernel.RegisterToolDescriptor("UMS", new PCMUserManagement());
                Project.Kernel.RegisterToolDescriptor("Localizer", new IEDConfigurationLocalization());
                ConfigurationDataServer cds = new ConfigurationDataServer();
                Project.Kernel.RegisterServiceTool("ConfigurationDataServer", cds);
                CDSTypeDataDispatcher_v3 typeData = new CDSTypeDataDispatcher_v3();
                // Type data must load from the package before the IED can be created from it; the
                // assertion stops the test here if loading fails.
                Assert.True(typeData.InitializeTypeData(Project.Ied));
                CDSIED ied = cds.CreateIED(Project.Ied, typeData);
                IHousingType housingType = (IHousingType)typeData.HousingTypes["REM601"];
                IHousing housing = ied.CreateHousing(housingType);
                // Each module type of the housing gets one module.
                foreach (IHardwareModuleType moduleType in housingType.ModuleTypes) housing.CreateHardwareModule(moduleType);
                Application = ied.CreateApplication("Application");
                ITask task = Application.CreateTask("REF601 task");
                // Phlptoc is the function block made from the type whose internal name is
                // LD0.PHLPTOC1; if no type matches, it stays null.
                foreach (IFunctionBlockType_v2 fbType in typeData.FunctionBlockTypes.Values)
                    if (fbType.InternalTypeName == "LD0.PHLPTOC1") Phlptoc = task.CreatePOU("REF601 POU").CreateFunctionBlock(fbType);
                task.CreatePOU("{21aa82fc-e737-4e55-9221-b3abbd8f3659}");
            }

            /// <summary>The SCL type data as the object type hands it out (GetSCLTypeData) for the given PCM frame version.</summary>
            public ISCLTypeData TypeData(Version frameVersion)
            {
                // The frame version is set before the object type is made, and a new object type
                // is made on every call, so each call sees the version just set.
                Project.Kernel.PCMFrameVersion = frameVersion;
                return ((ISCLTypeDataBroker)Rem601Type.Create(Project)).GetSCLTypeData(Project.Ied);
            }

            /// <summary>
            /// The newest interface, at frame version 2.10.
            /// </summary>
            public ISCLTypeData_v4 TypeData() { return (ISCLTypeData_v4)TypeData(new Version(2, 10)); }
        }

        private static XmlDocument Load(FileInfo file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file.FullName);
            return doc;
        }

        private static XmlNamespaceManager Scl(XmlDocument doc)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("scl", "http://www.iec.ch/61850/2003/SCL");
            return ns;
        }

        private static List<string> Values(XmlDocument doc, string xPath)
        {
            List<string> values = new List<string>();
            foreach (XmlNode node in doc.SelectNodes(xPath, Scl(doc))) values.Add(node.Value);
            return values;
        }

        [Fact]
        public void ObjectTypeGivesTheTypeDataOfThePcmFrameVersion()
        {
            Rem601 ied = new Rem601();
            // Version compares the minor part as a number, so 2.10 is later than 2.5. Both 2.10
            // and 2.4 give SCLTypeData_4, 2.5 gives SCLTypeData_2, and 2.0 gives plain
            // SCLTypeData.
            Assert.IsType<SCLTypeData_4>(ied.TypeData(new Version(2, 10)));
            Assert.IsType<SCLTypeData_4>(ied.TypeData(new Version(2, 4)));
            Assert.IsType<SCLTypeData_2>(ied.TypeData(new Version(2, 5)));
            Assert.IsType<SCLTypeData>(ied.TypeData(new Version(2, 0)));
        }

        [Fact]
        public void SclFragmentsAreWrittenToTheTempFolderAndCached()
        {
            Rem601 ied = new Rem601();
            ISCLTypeData_v4 typeData = ied.TypeData();
            // Fragments go to FIConPackImportedCID/SclTemp under the kernel's data location, in a
            // folder named after the IED's GUID.
            string temp = Path.Combine(Path.Combine(Path.Combine(ied.Project.Kernel.PCMDataLocation, "FIConPackImportedCID"), "SclTemp"), ied.Project.Ied.GuidValue.ToString());

            FileInfo services = typeData.GetIEDServicesSCL(ied.Project.Ied);
            Assert.Equal(Path.Combine(temp, "GetIEDServicesSCL.xml"), services.FullName);
            XmlDocument doc = Load(services);
            // The services fragment holds the IED's Services, with ConfDataSet max 4, but no
            // AccessPoint.
            Assert.Equal(new List<string> { "4" }, Values(doc, "/scl:SCL/scl:IED/scl:Services/scl:ConfDataSet/@max"));
            Assert.Null(doc.SelectSingleNode("//scl:AccessPoint", Scl(doc)));

            // The LN type with the DO, DA and enum types that it uses, through structured DAs.
            doc = Load(typeData.GetLNTypeSCL(ied.Project.Ied, "LLN0_601"));
            // In document order: the LN type first, then the DO type it uses, the DA type reached
            // through a structured DA, and then the enum types.
            Assert.Equal(new List<string> { "LLN0_601", "INC_Mod", "Originator_601", "orCategory", "ctlModel" }, Values(doc, "/scl:SCL/scl:DataTypeTemplates/*/@id"));
            // An unknown LN type gives null and a log message, not an exception.
            Assert.Null(typeData.GetLNTypeSCL(ied.Project.Ied, "NoSuchType"));
            Assert.Contains(PCMToolMessage.Log, m => m.Message.StartsWith("Date Type templates are missing."));

            // The instance fragment is taken from the application description file and named after
            // the function block's internal name.
            FileInfo instance = typeData.GetLNInstanceValSCL(ied.Project.Ied, ied.Phlptoc, new FileInfo(ConPackUtilities.GetADFilePath(ied.Project.Ied)));
            Assert.Equal(Path.Combine(temp, "GetLNInstanceValSCL.LD0.PHLPTOC1.xml"), instance.FullName);
            doc = Load(instance);
            string lDevice = "/scl:SCL/scl:IED/scl:AccessPoint/scl:Server/scl:LDevice[@inst='LD0']";
            // In LD0 the LN0 holds a DOI and SettingControl, and the only LN is of class PHLPTOC
            // with the single DOI Str; its LN type PTOC_601 is added to the templates.
            Assert.Equal(new List<string> { "DOI", "SettingControl" }, Names(doc, lDevice + "/scl:LN0/*"));
            Assert.Equal(new List<string> { "PHLPTOC" }, Values(doc, lDevice + "/scl:LN/@lnClass"));
            Assert.Equal(new List<string> { "Str" }, Values(doc, lDevice + "/scl:LN/scl:DOI/@name"));
            Assert.NotNull(doc.SelectSingleNode("/scl:SCL/scl:DataTypeTemplates/scl:LNodeType[@id='PTOC_601']", Scl(doc)));

            // A second call gives the file that is there.
            File.WriteAllText(services.FullName, "<cached/>");
            Assert.Equal("<cached/>", File.ReadAllText(typeData.GetIEDServicesSCL(ied.Project.Ied).FullName));
        }

        /// <summary>
        /// Unlike Values, which takes each node's Value (the text, for an attribute), this takes
        /// each element's local name.
        /// </summary>
        private static List<string> Names(XmlDocument doc, string xPath)
        {
            List<string> names = new List<string>();
            foreach (XmlNode node in doc.SelectNodes(xPath, Scl(doc))) names.Add(node.LocalName);
            return names;
        }

        [Fact]
        public void DataSetDefinitionsOfAFunctionBlock()
        {
            Rem601 ied = new Rem601();
            List<IAccessPointDefinition> accessPoints = ied.TypeData().GetDataSetLNDefinitions(ied.Project.Ied, ied.Phlptoc);

            // One server access point, S1, with Clock set, holding the single logical device LD0.
            IAccessPointServerDefinition server = (IAccessPointServerDefinition)Assert.Single(accessPoints);
            Assert.Equal("S1", server.Name);
            Assert.True(server.Clock);
            ILDeviceDefinition lDevice = Assert.Single(server.LDevices);
            Assert.Equal("LD0", lDevice.Inst);
            // Each LN is shown as type id and instance: LLN0_601 has the instance -1 and PTOC_601
            // the instance 1.
            Assert.Equal(new string[] { "LLN0_601/-1", "PTOC_601/1" }, lDevice.LogicalNodes.ConvertAll(ln => ln.TypeID + "/" + ln.Instance).ToArray());

            ILNDefinition lln0 = lDevice.LogicalNodes[0];
            Assert.Equal(new string[] { "StatNrml", "Trip" }, lln0.DataSets.ConvertAll(ds => ds.Name).ToArray());
            // Each entry reads as DO name, DA name and functional constraint.
            Assert.Equal(new string[] { "Str.general ST", "Op.general ST" }, lln0.DataSets[0].Entries.ConvertAll(e => e.DOName + "." + e.DAName + " " + e.FC).ToArray());
            // An entry points at the LN object of the same definition itself, not at a copy of it.
            Assert.Same(lDevice.LogicalNodes[1], lln0.DataSets[1].Entries[0].LogicalNode);
            Assert.Empty(lDevice.LogicalNodes[1].DataSets);
        }

        [Fact]
        public void FunctionSclWithoutTheFunctionsLDeviceIsLeftAsItIs()
        {
            Rem601 ied = new Rem601();
            string file = Path.Combine(Path.GetTempPath(), "cougar-scl-" + Guid.NewGuid().ToString("N") + ".xml");
            // A function SCL whose only LDevice is LD1, while PHLPTOC1 lives in LD0.
            string content = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SCL xmlns=\"http://www.iec.ch/61850/2003/SCL\"><IED name=\"REM601\"><AccessPoint name=\"S1\"><Server>"
                + "<LDevice inst=\"LD1\"><LN0 lnClass=\"LLN0\" inst=\"\" lnType=\"LLN0_601\"/></LDevice></Server></AccessPoint></IED></SCL>";
            File.WriteAllText(file, content);

            FileInfo result = ied.TypeData().GetLNInstanceValSCL(ied.Project.Ied, ied.Phlptoc, new FileInfo(file));

            // Same path and same text: with no matching LDevice the file is returned untouched.
            Assert.Equal(file, result.FullName);
            Assert.Equal(content, File.ReadAllText(file));
        }

        [Fact]
        public void InternalAddressesResolveToCdsObjectsAndGooseInputsGetOne()
        {
            Rem601 ied = new Rem601();
            ISCLTypeData_v4 typeData = ied.TypeData();

            // The first input signal of the function block; its internal type name fills the
            // fourth field of the addresses below.
            ISignal input = ied.Phlptoc.GetSignals(Direction.SIGNAL_INPUT)[0];
            string name = input.GetTypeDescriptor().InternalTypeName;
            // An address with all eight comma fields resolves to that very signal, both as a
            // signal and as a connectable object; a three-field address gives null.
            Assert.Same(input, typeData.GetSignal(ied.Project.Ied, "LD0,GoCB1,0001," + name + ",general,0,OR,Dynamic", ied.Application));
            Assert.Same(input, typeData.GetConnectableObject(ied.Project.Ied, "LD0,GoCB1,0001," + name + ",general,0,OR,Dynamic", ied.Application));
            Assert.Null(typeData.GetSignal(ied.Project.Ied, "LD0,GoCB1," + name, ied.Application));

            // A GOOSE input (shown only in the GOOSE grid) of the function block.
            ISignalType gooseType = new Signal_v3(Guid.NewGuid(), "GOOSE1", "", 1, 0, "", 0, 0, 0, null, "0", false, new int[] { 1 }, Direction.Input,
                Quantity.Single, PCMDataVisibility.AllCategogories, "GOOSE1", false, Guid.Empty, 8);
            // The GOOSE signal is added after the type data exists, through the CDS function block
            // class.
            ISignal goose = ((CDSFunctionBlock)ied.Phlptoc).AddSignal(gooseType);
            Assert.True(typeData.HasInternalAddress(goose));
            Assert.Equal("LD0,GoCB1,0001,LD0.PHLPTOC1." + ied.Phlptoc.InstanceNumber + ".IGOOSE1,stVal,0,LD0.PHLPTOC1,Dynamic",
                typeData.GetInternalAddress(ied.Project.Ied, goose, "LD0,GoCB1,0001,stVal"));
            Assert.Equal("", typeData.GetInternalAddress(ied.Project.Ied, goose, "LD0,GoCB1"));
            // A null object gives false rather than an exception.
            Assert.False(typeData.HasInternalAddress((IConnectableObject)null));
        }
    }
}
