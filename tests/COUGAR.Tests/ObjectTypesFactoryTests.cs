using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>
    /// An object type as the factory creates it: the six constructor arguments are kept. The factory test emits a
    /// subclass that implements IPCMObjectType (every member throws), so that it follows the interface as it grows.
    /// </summary>
    public abstract class RecordedObjectType
    {
        public readonly string[] Arguments;

        protected RecordedObjectType(string name, string iedFolder, string location, string family, string icon, string culture)
        {
            Arguments = new string[] { name, iedFolder, location, family, icon, culture };
        }
    }

    /// <summary>009: the factory reads ConnPackConfigV01.xml two folders above its assembly and creates the object types.</summary>
    public class ObjectTypesFactoryTests
    {
        private const string EmittedAssembly = "FactoryTestObjectTypes";
        private static Assembly emitted;

        private static Assembly EmitObjectTypes()
        {
            if (emitted != null) return emitted;
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(EmittedAssembly), AssemblyBuilderAccess.Run);
            ModuleBuilder mb = ab.DefineDynamicModule(EmittedAssembly);
            TypeBuilder tb = mb.DefineType("Test.ObjectType", TypeAttributes.Public | TypeAttributes.Class, typeof(RecordedObjectType), new Type[] { typeof(IPCMObjectType) });

            Type[] six = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };
            ILGenerator il = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, six).GetILGenerator();
            for (short i = 0; i <= 6; i++) il.Emit(OpCodes.Ldarg, i);
            il.Emit(OpCodes.Call, typeof(RecordedObjectType).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, six, null));
            il.Emit(OpCodes.Ret);

            List<Type> interfaces = new List<Type>(typeof(IPCMObjectType).GetInterfaces());
            interfaces.Add(typeof(IPCMObjectType));
            foreach (Type itf in interfaces)
                foreach (MethodInfo m in itf.GetMethods())
                {
                    ParameterInfo[] ps = m.GetParameters();
                    Type[] types = new Type[ps.Length];
                    for (int i = 0; i < ps.Length; i++) types[i] = ps[i].ParameterType;
                    MethodBuilder impl = tb.DefineMethod(itf.Name + "." + m.Name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, m.ReturnType, types);
                    ILGenerator mil = impl.GetILGenerator();
                    mil.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
                    mil.Emit(OpCodes.Throw);
                    tb.DefineMethodOverride(impl, m);
                }
            tb.CreateType();
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                return args.Name.StartsWith(EmittedAssembly + ",") ? ab : null;
            };
            return emitted = ab;
        }

        /// <summary>Places a copy of the factory in root/Bin/Factory, writes the config file in root, and loads the copy.</summary>
        private static IPCMObjectTypeFactory FactoryInPackage(string root, string config)
        {
            string bin = Path.Combine(Path.Combine(root, "Bin"), "Factory");
            Directory.CreateDirectory(bin);
            string dll = Path.Combine(bin, "DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.dll");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.dll"), dll);
            File.WriteAllText(Path.Combine(root, "ConnPackConfigV01.xml"), config);
            return (IPCMObjectTypeFactory)Assembly.LoadFile(dll).CreateInstance("DRAVEVIO.PCM.COUGAR.ObjectTypesFactory.COUGARObjectTypeFactory");
        }

        private static string Details(string type, string assembly)
        {
            return "<AssemblyDetails Type=\"" + type + "\" AssemblyName=\"" + assembly + ",Test.ObjectType\" AssemblyVersion=\"0.0.0.0\" Culture=\"neutral\" PublicKeyToken=\"null\"/>";
        }

        [Fact]
        public void ObjectTypesAreCreatedFromTheConfigFileUntilOneFails()
        {
            EmitObjectTypes();
            string root = Path.Combine(Path.GetTempPath(), "cougar-pkg-" + Guid.NewGuid().ToString("N"));
            string config = "<ConnPackConfig><SupportedIEDs>" +
                "<Family Name=\"REx601\"><IED Name=\"REM601\" Path=\"REM601\" Icon=\"REM601.ico\"/><IED Name=\"REF601\" Path=\"REF601\" Icon=\"REF601.ico\"/>" +
                "<IED Name=\"REJ601\" Path=\"REJ601\" Icon=\"REJ601.ico\"/></Family></SupportedIEDs><ObjectTypes>" +
                Details("REM601", EmittedAssembly) + Details("REF601", EmittedAssembly) + Details("REJ601", "NoSuchAssembly") +
                "</ObjectTypes></ConnPackConfig>";

            IPCMObjectType[] types = FactoryInPackage(root, config).GetObjectTypes();

            Assert.Equal(2, types.Length);
            string[] args = ((RecordedObjectType)(object)types[1]).Arguments;
            Assert.Equal(new string[] { "REF601", "REF601", root, "REx601", "REF601.ico", System.Threading.Thread.CurrentThread.CurrentCulture.Name }, args);
            Assert.Contains(PCMToolMessage.Log, delegate(PCMToolMessage m) { return m.Message == "Could not load REJ601 Object Type" && m.Category == Category.Warning; });
        }
    }
}
