// Stand-in for PCM600's configuration data server type data API (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData
// and DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS): the type descriptors that a connectivity package's CDS type
// data dispatcher hands to the host (function block, signal, channel, hardware module, housing, display types),
// their enums, and the type system through which the package looks them up.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData
{
    /// <summary>Direction of a signal or channel. Spellings that the parts use for the same direction share a value.</summary>
    public enum Direction
    {
        Input = 0,
        IN = Input,
        INPUT = Input,
        Sink = Input,
        INCOMING = Input,
        SIGNAL_INPUT = Input,
        input_direction = Input,
        Output = 1,
        OUT = Output,
        OUTPUT = Output,
        Source = Output,
        OUTGOING = Output,
        INPUT_OUTPUT = 2,
        INOUT = INPUT_OUTPUT,
        Either = INPUT_OUTPUT,
        Bidirectional = INPUT_OUTPUT
    }

    /// <summary>Logic kind of a function block type (gates and timers of the signal matrix).</summary>
    public enum LogicType
    {
        None = 0,
        NONE = None,
        NoLogic = None,
        Undefined = None,
        NotSupported,
        And = 4,
        Or,
        /// <summary>The glue logic gate of the signal matrix (the OR gate), as 003 names it.</summary>
        Logic = Or,
        LOGIC_INPUT = Or,
        Xor,
        Not,
        NOT = Not,
        Timer
    }

    /// <summary>Visibility flags of CDS objects and signal types.</summary>
    [Flags]
    public enum PCMDataVisibility
    {
        None = 0,
        Hidden = 1,
        Branding = 2,
        Protocol = 4,
        Graphs = 8,
        ENGINEERING_MODE = 16,
        Debugger = 32,
        DISPLAY_MODE = 64,
        ManualCreatable = 128,
        CbwVisible = 256,
        CBWCbwInputSignal = 512,
        AllCategogories = 1023,
        All = AllCategogories
    }

    /// <summary>Kind of a local HMI display node.</summary>
    public enum LHMINodeType
    {
        Undefined = 0, Bay, CircuitBreaker, ControlUnit, Converter, CurrentTransformer, Disconnecter, Document, Emanating,
        GBox, GCircuitBreaker, GCondAndSep, GEquipment, Generator, Group, List, Manual, Message, Meter, Motor, Other,
        PotentialTransformer, PowerProtection, PowerTransformer, PowerTransformerEquipment, Protection, RectAndBatCharger,
        ReplicaGroup, Replicator, Resistor, ResonanceCoil, RestLocation, Sector, ShortCircuitLocation, Shunt,
        SpecialConnection, Switch, Symbol, SymbolMessage, Synchronous, TypeGroup, TypeToLinkToType, TypeToPositionInType,
        UnconnectedLocation, VoltageTransformer, Winding
    }

    /// <summary>One element of a type enum list: the type's id, index and value (name).</summary>
    public partial class EnumElement
    {
        private readonly Guid id;
        private readonly int index;
        private readonly string value;

        public EnumElement(Guid id, int index, string value)
        {
            this.id = id;
            this.index = index;
            this.value = value;
        }

        public Guid Id { get { return id; } }
        public int Index { get { return index; } }
        public string Value { get { return value; } }
    }

    /// <summary>The list of types of one kind that a type data dispatcher offers.</summary>
    public partial interface ITypeEnumList
    {
        EnumElement[] Enums { get; }
        int GetIndex(string name);
        int GetIndex(Guid objectId);
    }

    /// <summary>Common part of every type descriptor.</summary>
    public partial interface ICDSTypeDescriptor
    {
        string Name { get; }
        string Description { get; }
        string InternalTypeName { get; }
        Guid TypeObjectId { get; }
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData TypeData { get; }
    }

    /// <summary>An instance number with its execution order, allowed by a creation rule.</summary>
    public partial class PIDFnInstance
    {
        private readonly int instanceNumber;
        private readonly int executionOrder;
        private readonly bool isFixedInstance;

        public PIDFnInstance(int instanceNumber, int executionOrder, bool isFixedInstance)
        {
            this.instanceNumber = instanceNumber;
            this.executionOrder = executionOrder;
            this.isFixedInstance = isFixedInstance;
        }

        public int InstanceNumber { get { return instanceNumber; } }
        public int ExecutionOrder { get { return executionOrder; } }
        public bool IsFixedInstance { get { return isFixedInstance; } }
    }

    /// <summary>How instances of a function block type are created (task cycle time, instance numbers).</summary>
    public partial interface IFBCreationRule
    {
        double CycleTimeMs { get; }
        bool IsTimeDriven { get; }
        int MaxNumberOfInstances { get; }
        PIDFnInstance[] GetPIDInstanceList();
    }

    public partial interface IFunctionBlockType : ICDSTypeDescriptor
    {
        LogicType LogicType { get; }
        bool IsSystemFunction { get; }
        string CategoryName { get; }
        bool IsNameEditable { get; }
        IFBCreationRule[] GetCreationRules();
    }

    public partial interface ISignalType : ICDSTypeDescriptor
    {
        Direction Direction { get; }
        PCMDataVisibility Visibility { get; }
    }

    public partial interface IChannelType : ICDSTypeDescriptor
    {
        Direction Direction { get; }
    }

    public partial interface IHardwareModuleType : ICDSTypeDescriptor
    {
        int Type { get; }
        IFunctionBlockType FunctionType { get; }
    }

    public partial interface IHousingType : ICDSTypeDescriptor
    {
    }

    public partial interface IDisplayType : ICDSTypeDescriptor
    {
    }

    public partial interface IDisplayNodeType : ICDSTypeDescriptor
    {
        IFunctionBlockType[] FunctionTypes { get; }
        LHMINodeType Type { get; }
        bool IsNameEditable { get; }
    }

    /// <summary>The CDS type system of an IED: the type data of its object type and lookups into it.</summary>
    public partial interface ICDSTypeSystem
    {
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData TypeData { get; }
        IFunctionBlockType LookupFBTypeDescriptor(Guid typeObjectId);
        IHousingType LookupHousingTypeDescriptor(string value);
        IDisplayType LookupDisplayTypeDescriptor(string value);
        IHardwareModuleType LookupHwModTypeDescriptor(int index);
    }

    /// <summary>In-memory type system over an IPCMCDSTypeData: it keeps the descriptors registered with it and
    /// finds them by the enum elements that the type data lists.</summary>
    public partial class CDSTypeSystem : ICDSTypeSystem
    {
        private readonly DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData typeData;
        private readonly List<ICDSTypeDescriptor> descriptors = new List<ICDSTypeDescriptor>();

        public CDSTypeSystem(DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData typeData)
        {
            this.typeData = typeData;
        }

        public DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData TypeData { get { return typeData; } }

        /// <summary>Registers a housing, display or hardware module type descriptor.</summary>
        public void AddDescriptor(ICDSTypeDescriptor descriptor) { descriptors.Add(descriptor); }

        public IFunctionBlockType LookupFBTypeDescriptor(Guid typeObjectId)
        {
            if (typeData != null && typeData.FunctionBlockTypes != null)
                foreach (object o in typeData.FunctionBlockTypes.Values)
                {
                    IFunctionBlockType fbType = o as IFunctionBlockType;
                    if (fbType != null && fbType.TypeObjectId == typeObjectId) return fbType;
                }
            foreach (ICDSTypeDescriptor d in descriptors)
                if (d is IFunctionBlockType && d.TypeObjectId == typeObjectId) return (IFunctionBlockType)d;
            return null;
        }

        public IHousingType LookupHousingTypeDescriptor(string value) { return (IHousingType)Find<IHousingType>(typeData == null ? null : typeData.HousingTypeEnums, value); }
        public IDisplayType LookupDisplayTypeDescriptor(string value) { return (IDisplayType)Find<IDisplayType>(typeData == null ? null : typeData.DisplayTypeEnums, value); }

        public IHardwareModuleType LookupHwModTypeDescriptor(int index)
        {
            ITypeEnumList list = typeData == null ? null : typeData.HwModuleTypeEnums;
            if (list != null)
                foreach (EnumElement e in list.Enums)
                    if (e.Index == index) return (IHardwareModuleType)Find<IHardwareModuleType>(list, e.Value);
            return null;
        }

        private ICDSTypeDescriptor Find<T>(ITypeEnumList list, string value)
        {
            Guid id = Guid.Empty;
            if (list != null)
                foreach (EnumElement e in list.Enums)
                    if (e.Value == value) id = e.Id;
            foreach (ICDSTypeDescriptor d in descriptors)
                if (d is T && (d.TypeObjectId == id || d.Name == value || d.InternalTypeName == value)) return d;
            return null;
        }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS
{
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

    /// <summary>The CDS type data of an object type (implemented by the package's CDS type data dispatcher).</summary>
    public partial interface IPCMCDSTypeData
    {
        Hashtable FunctionBlockTypes { get; }
        ITypeEnumList FunctionTypeEnums { get; }
        ITypeEnumList HwModuleTypeEnums { get; }
        ITypeEnumList DisplayTypeEnums { get; }
        ITypeEnumList HousingTypeEnums { get; }
    }
}
