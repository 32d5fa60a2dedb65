using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using DRAVEVIO.PCM.PCMInterfaces;

namespace COUGAR.Tests
{
    /// <summary>
    /// Emits, once per base class, a subclass that implements IPCMObjectType (and its base interfaces), so that the
    /// test object types follow the interface as it grows. Each interface method calls the base class's public method
    /// of the same name, parameters and return type; the others throw NotSupportedException. The subclass is
    /// "Test." + the base's name in a dynamic assembly "Emitted" + the base's name, which Assembly.Load finds.
    /// </summary>
    public static class EmittedObjectType
    {
        /// <summary>
        /// Both maps are guarded by lock(emitted), shared with the resolve handler.
        /// </summary>
        private static readonly Dictionary<Type, Type> emitted = new Dictionary<Type, Type>();
        private static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

        static EmittedObjectType()
        {
            // Assembly.Load does not look in dynamic assemblies, so this returns them by simple
            // name, the text before the first comma.
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
            {
                lock (emitted)
                {
                    Assembly assembly;
                    return assemblies.TryGetValue(args.Name.Split(',')[0], out assembly) ? assembly : null;
                }
            };
        }

        /// <summary>The subclass of baseType with a public constructor of ctorArgs that calls the base's own.</summary>
        public static Type Implement(Type baseType, Type[] ctorArgs)
        {
            lock (emitted)
            {
                Type type;
                // A second emit would create a distinct type of the same name, so the first one is
                // always returned.
                if (emitted.TryGetValue(baseType, out type)) return type;
                string name = "Emitted" + baseType.Name;
                AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                TypeBuilder tb = ab.DefineDynamicModule(name).DefineType("Test." + baseType.Name, TypeAttributes.Public | TypeAttributes.Class, baseType, new Type[] { typeof(IPCMObjectType) });

                ILGenerator il = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ctorArgs).GetILGenerator();
                // Uses <= because argument 0 is this. Arguments 1 to n are the constructor's
                // parameters.
                for (short i = 0; i <= ctorArgs.Length; i++) il.Emit(OpCodes.Ldarg, i);
                // Non-public is included because base constructors such as WizardObjectType's are
                // protected.
                il.Emit(OpCodes.Call, baseType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, ctorArgs, null));
                il.Emit(OpCodes.Ret);

                // GetInterfaces on an interface lists only the interfaces it inherits, so
                // IPCMObjectType itself is added.
                List<Type> interfaces = new List<Type>(typeof(IPCMObjectType).GetInterfaces());
                interfaces.Add(typeof(IPCMObjectType));
                foreach (Type itf in interfaces)
                    foreach (MethodInfo m in itf.GetMethods())
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        Type[] types = new Type[ps.Length];
                        for (int i = 0; i < ps.Length; i++) types[i] = ps[i].ParameterType;
                        // Private, final and newslot with an "Interface.Method" name gives an
                        // explicit implementation. Same-named methods of different interfaces
                        // cannot clash.
                        MethodBuilder impl = tb.DefineMethod(itf.Name + "." + m.Name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, m.ReturnType, types);
                        ILGenerator mil = impl.GetILGenerator();
                        // GetMethod matches public methods by exact parameter types but ignores
                        // the return type, so that is checked separately.
                        MethodInfo own = baseType.GetMethod(m.Name, types);
                        if (own != null && own.ReturnType == m.ReturnType)
                        {
                            for (short i = 0; i <= types.Length; i++) mil.Emit(OpCodes.Ldarg, i);
                            mil.Emit(OpCodes.Callvirt, own);
                        }
                        else
                        {
                            mil.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
                            mil.Emit(OpCodes.Throw);
                        }
                        mil.Emit(OpCodes.Ret);
                        tb.DefineMethodOverride(impl, m);
                    }
                // Cached only after CreateType succeeds, so a failed emit leaves nothing
                // registered.
                type = tb.CreateType();
                assemblies[name] = ab;
                emitted[baseType] = type;
                return type;
            }
        }
    }
}
