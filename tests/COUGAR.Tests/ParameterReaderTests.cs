/*
 * Checks how PST.ParameterData turns one commonSA:Parameter XML fragment into parameter type data,
 * and how PST.MenuBuilder turns a function's Menu element into a menu tree. Each test builds its
 * fragment as a string, with the namespace declaration spliced into the root element, and hangs
 * the parameter on a function object that FunctionNso makes under an IED. Numeric tests pass a
 * decimal multiplier that scales the value, the limits and the step. Case tests put parameters
 * into a ParameterDataServer, so that a condition can read the current value of the parameter it
 * names; a value change there picks the case again.
 */
using System.Collections;
using System.IO;
using System.Resources;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>011 (PST): parameter type data read from commonSA:Parameter fragments of the application description, and menus.</summary>
    public class ParameterReaderTests
    {
        /// <summary>
        /// Each fragment is parsed on its own, so its root element must declare the commonSA prefix
        /// itself; this attribute text is spliced into every root.
        /// </summary>
        private const string Ns = "xmlns:commonSA=\"commonSA.dravevio.com\"";

        /// <summary>
        /// Builds a fresh kernel rooted in the temp folder, adds an IED named REM601 to its system
        /// structure and returns its function child PHLPTOC1; each call gives a new tree that
        /// shares nothing with the others.
        /// </summary>
        private static PCMNavigatorStructureObject FunctionNso()
        {
            PCMKernel kernel = new PCMKernel(Path.GetTempPath());
            PCMNavigatorStructure structure = (PCMNavigatorStructure)kernel.Navigator.GetStructure(DataStructureType.SystemStructure);
            PCMNavigatorStructureObject ied = structure.Add(kernel, null, new DataStructureObject(DataStructureObjectType.IED), "REM601", null);
            return ied.AddChild(DataStructureObjectType.Function, "PHLPTOC1", null);
        }

        [Fact]
        public void NumericParameterIsScaledByItsMultiplierAndTranslated()
        {
            // A folder of its own for each run, so the .resources file of one run never meets that
            // of another.
            string dir = Path.Combine(Path.GetTempPath(), "pst-res-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The using block closes the writer, which writes the file out; only after that can
            // the resource manager below find the keys.
            using (ResourceWriter w = new ResourceWriter(Path.Combine(dir, "ad.resources")))
            {
                w.AddResource("StrValCap", "Start value");
                w.AddResource("xIn", "x In");
            }
            // With the base name "ad" the manager looks for ad.resources in dir.
            ResourceManager rm = ResourceManager.CreateFileBasedResourceManager("ad", dir, null);

            string frag = "<commonSA:Parameter name=\"0,0,44120,0,0,1,44120,1,44120\" " + Ns + ">" +
                "<commonSA:Value>150</commonSA:Value>" +
                "<commonSA:Access category=\"Basic\" visible=\"true\">ReadWrite</commonSA:Access>" +
                "<commonSA:Access category=\"Advanced\">ReadLockable</commonSA:Access>" +
                "<commonSA:DescID>StrValDesc</commonSA:DescID><commonSA:CaptionID>StrValCap</commonSA:CaptionID>" +
                "<commonSA:Values type=\"Numerical\" dataCategory=\"settingGroup\" groupNumber=\"1\">" +
                "<commonSA:Min>5</commonSA:Min><commonSA:Max>500</commonSA:Max><commonSA:Step>1</commonSA:Step>" +
                "<commonSA:Formats use=\"primary\"><commonSA:Format id=\"primary\" format=\"0.00\" unit=\"xIn\"/>" +
                "<commonSA:Format id=\"secondary\" format=\"0.000\" unit=\"A\"/></commonSA:Formats></commonSA:Values>" +
                "</commonSA:Parameter>";

            // The multiplier 0.01 scales each numeric value of the fragment: Min 5 gives 0.05, Max
            // 500 gives 5, Step 1 gives 0.01 and Value 150 gives 1.5, which the primary format
            // 0.00 writes as 1.50.
            PST.ParameterData p = new PST.ParameterData("0", frag, rm, FunctionNso(), 0.01m);

            Assert.Equal("0,0,44120,0,0,1,44120,1,44120", p.NativeName);
            Assert.Equal(ParameterType.Numerical, p.Type);
            Assert.Equal(0.05, p.MinimumValue, 6);
            Assert.Equal(5.0, p.MaximumValue, 6);
            Assert.Equal(0.01, p.Step, 6);
            Assert.Equal("1.50", p.DefaultValue);
            // Format and unit come from the Format whose id matches the use attribute of Formats,
            // here primary; the unit xIn is a resource key and reads as x In.
            Assert.Equal("0.00", p.Format);
            Assert.Equal("x In", p.Unit);
            Assert.Equal("Start value", p.Caption);
            // StrValCap is a key in the resources and StrValDesc is not; the test expects a key
            // that isn't found to show as the key itself followed by the parameter's name in
            // brackets.
            Assert.Equal("StrValDesc [0,0,44120,0,0,1,44120,1,44120]", p.Description);
            Assert.Equal(PresentationFormat.Primary, p.NativeReperesentation);
            Assert.Equal(ParameterFunction.SettingGroup, p.Category);
            // dataCategory settingGroup gives the category, and groupNumber 1 gives the owning
            // setting group.
            Assert.Equal("1", p.OwnerSettingGroup);

            // Access per category: the expert level, not given, takes the advanced level's access.
            ParameterAccess[] access = p.Access;
            // Basic maps straight to ReadWrite; the Advanced level's ReadLockable is read as Read
            // with the Lockable flag set, which the last assertion checks.
            Assert.Equal(IEDAccess.ReadWrite, access[0].Access);
            Assert.Equal(IEDAccess.Read, access[1].Access);
            Assert.Equal(ParameterCategory.Expert, access[2].Category);
            Assert.Equal(IEDAccess.Read, access[2].Access);
            Assert.True(p.Lockable);
        }

        [Fact]
        public void ScaledDefaultValueIsReadWithTheFixedDecimalPointOnACommaLocale()
        {
            // The culture is saved here and put back in finally, so that de-DE, which writes
            // decimals with a comma, never leaks into other tests on this thread.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string frag = "<commonSA:Parameter name=\"OpDly\" " + Ns + "><commonSA:Value>0.5</commonSA:Value>" +
                    "<commonSA:Values type=\"Numerical\"><commonSA:Min>0</commonSA:Min><commonSA:Max>10</commonSA:Max>" +
                    "<commonSA:Formats use=\"primary\"><commonSA:Format id=\"primary\" format=\"0.00\"/></commonSA:Formats></commonSA:Values>" +
                    "</commonSA:Parameter>";

                // Value 0.5 times the multiplier 0.1 is 0.05; the expected text has a point, so
                // neither scaling nor formatting may follow the current culture. No resource
                // manager is given here.
                PST.ParameterData p = new PST.ParameterData("0", frag, null, FunctionNso(), 0.1m);

                Assert.Equal("0.05", p.DefaultValue);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SingleChoiceParameterListsItsEnums()
        {
            string frag = "<commonSA:Parameter name=\"Mode\" " + Ns + "><commonSA:Value>1</commonSA:Value>" +
                "<commonSA:Values type=\"SingleChoice\" dataCategory=\"setting\">" +
                "<commonSA:Enum textID=\"On\" value=\"1\"/><commonSA:Enum textID=\"Blocked\" value=\"2\"/><commonSA:Enum textID=\"Off\" value=\"5\"/>" +
                "</commonSA:Values></commonSA:Parameter>";

            // No multiplier is passed, so the enum values and the default stay as written.
            PST.ParameterData p = new PST.ParameterData(null, frag, null, FunctionNso());

            Assert.Equal(ParameterType.SingleChoiced, p.Type);
            ListElement[] choices = p.ValueChoice;
            Assert.Equal(3, choices.Length);
            // Choices keep document order (On, Blocked, Off); with no resource manager the textID
            // shows as it stands, and Value is a long.
            Assert.Equal("Blocked", choices[1].Description);
            Assert.Equal(5L, choices[2].Value);
            Assert.Equal("1", p.DefaultValue);
        }

        [Fact]
        public void UnknownValueTypeIsRefused()
        {
            string frag = "<commonSA:Parameter name=\"X\" " + Ns + "><commonSA:Values type=\"Bitmap\"/></commonSA:Parameter>";
            // The constructor accepts the fragment; only reading Type rejects the unknown value
            // type Bitmap, and Assert.Throws requires exactly System.Exception, not a subclass.
            PST.ParameterData p = new PST.ParameterData("0", frag, null, FunctionNso());
            Assert.Throws<System.Exception>(delegate { ParameterType t = p.Type; });
        }

        /// <summary>
        /// Builds a parameter with two cases: case 1, guarded by the given condition, has the range
        /// 0.05 to 5; case 2 holds when Mode is not 1 and has the range 1 to 40.
        /// </summary>
        private static string CaseFragment(string conditionOfFirstCase)
        {
            return "<commonSA:Parameter name=\"StrVal\" cases=\"2\" " + Ns + ">" +
                "<commonSA:Case id=\"1\">" + conditionOfFirstCase +
                "<commonSA:Values type=\"Numerical\"><commonSA:Min>0.05</commonSA:Min><commonSA:Max>5</commonSA:Max></commonSA:Values></commonSA:Case>" +
                "<commonSA:Case id=\"2\"><commonSA:Condition parameter=\"Mode\" operator=\"!=\" value=\"1\"/>" +
                "<commonSA:Values type=\"Numerical\"><commonSA:Min>1</commonSA:Min><commonSA:Max>40</commonSA:Max></commonSA:Values></commonSA:Case>" +
                "</commonSA:Parameter>";
        }

        /// <summary>
        /// Adds a Mode parameter with choices 1 and 2 to the data server under the given function,
        /// with the given starting value. It returns the edited parameter, through which a test
        /// changes the value.
        /// </summary>
        private static IEditedParameter AddMode(ParameterDataServer pds, IPCMNavigatorStructureObject fn, string value)
        {
            string modeFrag = "<commonSA:Parameter name=\"Mode\" " + Ns + "><commonSA:Values type=\"SingleChoice\">" +
                "<commonSA:Enum textID=\"On\" value=\"1\"/><commonSA:Enum textID=\"Test\" value=\"2\"/></commonSA:Values></commonSA:Parameter>";
            return pds.AddParameter(fn, new PST.ParameterData("0", modeFrag, null, fn), value);
        }

        [Fact]
        public void CaseIsChosenByTheValueOfTheParameterItDependsOn()
        {
            // As 008 creates it (no data server), then the host hands in the edited parameter.
            PCMNavigatorStructureObject fn = FunctionNso();
            ParameterDataServer pds = new ParameterDataServer();
            IEditedParameter mode = AddMode(pds, fn, "1");
            // strVal is built without a data server, so its case is only chosen once Parameter is
            // set to its edited parameter in the server. With Mode at 1, case 1 holds and the
            // range is 0.05 to 5.
            PST.ParameterData strVal = new PST.ParameterData("2", CaseFragment("<commonSA:Condition parameter=\"Mode\" operator=\"==\" value=\"1\"/>"), null, fn);
            strVal.Parameter = pds.AddParameter(fn, strVal, "0.5");

            Assert.Equal(0.05, strVal.MinimumValue, 6);
            Assert.Equal(5.0, strVal.MaximumValue, 6);

            ArrayList changes = new ArrayList();
            // The handler records the cause given with each change of type data.
            strVal.typeDataChanged += delegate(IParameterTypeData td, string cause) { changes.Add(cause); };
            // Setting Mode to 2 makes case 1 false and case 2 (Mode != 1) true; the test expects
            // exactly one change event, with the cause Mode, followed by the range of case 2.
            mode.SetValue("2");

            Assert.Equal(new object[] { "Mode" }, changes.ToArray());
            Assert.Equal(1.0, strVal.MinimumValue, 6);
            Assert.Equal(40.0, strVal.MaximumValue, 6);
        }

        [Fact]
        public void NodeConditionCombinesItsChildren()
        {
            PCMNavigatorStructureObject fn = FunctionNso();
            ParameterDataServer pds = new ParameterDataServer();
            AddMode(pds, fn, "1");
            // Curve gets the value 3, which the bitwise condition below tests.
            pds.AddParameter(fn, new PST.ParameterData("0", "<commonSA:Parameter name=\"Curve\" " + Ns + "/>", null, fn), "3");

            // An AND node over two conditions: Mode == 1 is true, and Curve BWAND 2 is true
            // because 3 & 2 = 2.
            string node = "<commonSA:Condition type=\"node\" operator=\"AND\" childCount=\"2\" index=\"0\">" +
                "<commonSA:Condition parameter=\"Mode\" operator=\"==\" value=\"1\"/>" +
                "<commonSA:Condition parameter=\"Curve\" operator=\"BWAND\" value=\"2\"/></commonSA:Condition>";
            // Here the data server goes to the constructor, so the case is chosen at once, without
            // setting Parameter.
            PST.ParameterData bothTrue = new PST.ParameterData("2", CaseFragment(node), null, fn, pds);
            Assert.Equal(5.0, bothTrue.MaximumValue, 6);

            // With the value 4, 3 & 4 = 0, so the AND is false; case 2 is false as well because
            // Mode is 1. No case applies, and MaximumValue reads 0.
            PST.ParameterData oneFalse = new PST.ParameterData("2", CaseFragment(node.Replace("value=\"2\"", "value=\"4\"")), null, fn, pds);
            Assert.Equal(0.0, oneFalse.MaximumValue, 6);
        }

        [Fact]
        public void MenuTreeIsBuiltFromTheFunctionMenu()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<commonSA:SAObjects " + Ns + "><commonSA:Object type=\"FUNCTION\">" +
                "<commonSA:Name>PHLPTOC1</commonSA:Name><commonSA:Node id=\"PHLPTOC1\" name=\"PHLPTOC1\" descId=\"Overcurrent\"/>" +
                "<commonSA:Menu id=\"PHLPTOC1\"><commonSA:MenuItem name=\"PHLPTOC1\" id=\"PHLPTOC1_menu\">" +
                "<commonSA:MenuItem name=\"Settings\" id=\"Settings\" menuType=\"menu_header\">" +
                "<commonSA:MenuItem name=\"StrVal\" id=\"Start value\" link=\"PHLPTOC1.StrVal\"/>" +
                "<commonSA:MenuItem name=\"OpDly\" id=\"Operate delay\" link=\"PHLPTOC1.OpDly\"/></commonSA:MenuItem>" +
                "<!-- no link --><commonSA:MenuItem name=\"Info\" id=\"Info\"/>" +
                "</commonSA:MenuItem></commonSA:Menu></commonSA:Object></commonSA:SAObjects>");

            // The root's caption comes from the descId of the Node, and the root's name from the
            // id of the top MenuItem.
            IParameterMenu menu = new PST.MenuBuilder().GetMenu(doc, null);

            Assert.Equal("PHLPTOC1_menu", menu.Name);
            Assert.Equal("Overcurrent", menu.Caption);
            // Only the two MenuItem children count; the XML comment between them is not a menu
            // entry.
            Assert.Equal(2, menu.Menus.Length);
            IParameterMenu settings = menu.Menus[0];
            // A menu header has no link, and each child's Parent is the menu that holds it.
            Assert.Null(settings.LinkedParameter);
            Assert.Same(menu, settings.Parent);
            // A child's caption is its id attribute, not its name: OpDly shows as Operate delay.
            Assert.Equal("Operate delay", settings.Menus[1].Caption);
            Assert.Equal("PHLPTOC1.OpDly", settings.Menus[1].LinkedParameter);
            // Info has no link attribute, so LinkedParameter stays null.
            Assert.Null(menu.Menus[1].LinkedParameter);
        }
    }
}
