// Stand-in for PCM600's data API (DRAVEVIO.PCM.Data, DRAVEVIO.PCM.Data.EnumTypes): the data structure
// object (Dso) that every navigator object carries, with its property tables, property specs and values.
// A plain in-memory implementation: it keeps and returns what is set.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.Data.EnumTypes
{
    /// <summary>Kind of a data structure object. Spellings that the parts use for the same kind share a value.</summary>
    public enum DataStructureObjectType
    {
        Unknown = 0,
        Root = 1,
        ROOT = Root,
        Project = 2,
        Folder = 3,
        SubSystemFolder = IED,
        System = 5,
        FunctionSystem = 6,
        SubstationAutomationSystem = 7,
        INFRASTRUCTURE_PARENT = 8,
        DesignVersionRoot = 9,
        IEDGroup = 10,
        Bay = 20,
        BayCntrl = Function,
        BayProt = Function,
        ControlUnit = 23,
        Controls = 24,
        Protections = 25,
        Protection_Terminal_Overview = IED,
        OPCStation = 30,
        ModbusSerialSubnetwork = 31,
        PCMCommunicationLink = 32,
        COVirtualLine = 33,
        VirtualLine = 34,
        IED = 400,
        Ied = IED,
        dstIed = IED,
        PCMIED = IED,
        IEDBasic = IED,
        pcmDataStructureIEDObjectType = IED,
        PCM_IEDObjectType = IED,
        ProtectionRelay = IED,
        ProtectionAndControlIED = IED,
        CAESARIIIIED = IED,
        PCMTemplateIED = 401,
        REx6000CompoundObject = 402,
        DeviceTypeDescriptor = 403,
        Function = 500,
        FunctionInstance = Function,
        PCM_IEDFunctionObjectType = Function,
        pcmDataStructureSubSubFunctionObjectType = 501,
        FUNCTIONGROUP = 502,
        NestedSgcmFunctionNso = 503,
        LogicFunction = 504,
        Activity = Project,
        PDv = 506,
        SignalCfg = 507,
        AppIDReference = 1030,
        LogicalNode = 1040,
        LogicalNode_410_410 = LogicalNode,
        LN = LogicalNode,
        LNCommon = LogicalNode
    }

    /// <summary>The navigator structures (trees) of a project.</summary>
    public enum DataStructureType
    {
        Unknown = 0,
        System,
        SystemStructure,
        Plant,
        Substation,
        Device,
        HardwareStructure,
        Communication,
        CommunicationTopologyStructure,
        CommunicationTypeSystemStructure,
        CompositeStructure,
        COInterfaceStructure,
        ProtocolFile_IEC61850,
        ProtocolFile_IEC61850_B,
        PwstNavigatorTree,
        PCMTool,
        TransactionDataStructure
    }
}

namespace DRAVEVIO.PCM.Data
{
    using DRAVEVIO.PCM.Data.EnumTypes;

    /// <summary>Describes one property of a property table: its name and value type.</summary>
    public partial class PropertySpec
    {
        private string name;
        private Type type;
        private Attribute[] attributes = new Attribute[0];

        public PropertySpec(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }

        public string Name { get { return name; } }
        public Type Type { get { return type; } }
        public Attribute[] Attributes { get { return attributes; } set { attributes = value ?? new Attribute[0]; } }
    }

    /// <summary>A named property table: the specs it holds and their values.</summary>
    public partial class PropertyBag
    {
        private readonly string name;
        private readonly List<PropertySpec> properties = new List<PropertySpec>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public PropertyBag(string name) { this.name = name; }

        public string Name { get { return name; } }
        public List<PropertySpec> Properties { get { return properties; } }

        internal PropertySpec Find(string propertyName)
        {
            foreach (PropertySpec spec in properties)
                if (spec.Name == propertyName) return spec;
            return null;
        }

        internal object GetValue(string propertyName)
        {
            object value;
            return values.TryGetValue(propertyName, out value) ? value : null;
        }

        internal void SetValue(string propertyName, object value)
        {
            if (Find(propertyName) == null)
                throw new ArgumentException("Property '" + propertyName + "' is not defined in table '" + name + "'.");
            values[propertyName] = value;
        }

        internal void Remove(string propertyName)
        {
            PropertySpec spec = Find(propertyName);
            if (spec != null) properties.Remove(spec);
            values.Remove(propertyName);
        }
    }

    /// <summary>The data structure object (Dso) behind a navigator object.</summary>
    public partial interface IDataStructureObject
    {
        Guid GuidValue { get; }
        DataStructureObjectType DataStructureObjectType { get; }
        bool HasProperty(string propertyName);
        bool HasProperty(string propertyName, string tableName);
        object GetPropertyValue(string propertyName);
        object GetPropertyValue(string propertyName, string tableName);
        void SetPropertyValue(string propertyName, object value);
        void SetPropertyValue(string propertyName, string tableName, object value);
        bool HasPropertyTable(string tableName);
        void CreatePropertyTable(string tableName);
        PropertyBag GetPropertyTable();
        PropertyBag GetPropertyTable(string tableName);
        void CreatePropertySpec(PropertySpec spec);
        void CreatePropertySpec(PropertySpec spec, string tableName);
        void DeletePropertySpec(string propertyName);
    }

    /// <summary>In-memory Dso: a default property table plus named tables.</summary>
    public partial class DataStructureObject : IDataStructureObject
    {
        private const string DefaultTable = "";
        private readonly Dictionary<string, PropertyBag> tables = new Dictionary<string, PropertyBag>();
        private Guid guidValue;
        private DataStructureObjectType objectType;
        private readonly ArrayList dataStructureTypeCollection = new ArrayList();
        private bool isDisposed;

        public DataStructureObject(DataStructureObjectType objectType) : this(objectType, Guid.NewGuid()) { }

        public DataStructureObject(DataStructureObjectType objectType, Guid guid)
        {
            this.objectType = objectType;
            this.guidValue = guid;
            tables[DefaultTable] = new PropertyBag(DefaultTable);
        }

        public Guid GuidValue { get { return guidValue; } }
        public DataStructureObjectType DataStructureObjectType { get { return objectType; } set { objectType = value; } }
        /// <summary>The structures (DataStructureType) in which this object appears.</summary>
        public ArrayList DataStructureTypeCollection { get { return dataStructureTypeCollection; } }
        public bool IsDisposed { get { return isDisposed; } }
        public void Dispose() { isDisposed = true; }

        private PropertyBag Table(string tableName)
        {
            PropertyBag bag;
            return tables.TryGetValue(tableName ?? DefaultTable, out bag) ? bag : null;
        }

        public bool HasProperty(string propertyName) { return HasProperty(propertyName, DefaultTable); }
        public bool HasProperty(string propertyName, string tableName)
        {
            PropertyBag bag = Table(tableName);
            return bag != null && bag.Find(propertyName) != null;
        }

        public object GetPropertyValue(string propertyName) { return GetPropertyValue(propertyName, DefaultTable); }
        public object GetPropertyValue(string propertyName, string tableName)
        {
            PropertyBag bag = Table(tableName);
            return bag == null ? null : bag.GetValue(propertyName);
        }

        public void SetPropertyValue(string propertyName, object value) { SetPropertyValue(propertyName, DefaultTable, value); }
        public void SetPropertyValue(string propertyName, string tableName, object value)
        {
            PropertyBag bag = Table(tableName);
            if (bag == null) throw new ArgumentException("Property table '" + tableName + "' does not exist.");
            bag.SetValue(propertyName, value);
        }

        public bool HasPropertyTable(string tableName) { return Table(tableName) != null; }
        public void CreatePropertyTable(string tableName)
        {
            if (!tables.ContainsKey(tableName)) tables[tableName] = new PropertyBag(tableName);
        }
        public PropertyBag GetPropertyTable() { return Table(DefaultTable); }
        public PropertyBag GetPropertyTable(string tableName) { return Table(tableName); }

        public void CreatePropertySpec(PropertySpec spec) { CreatePropertySpec(spec, DefaultTable); }
        public void CreatePropertySpec(PropertySpec spec, string tableName)
        {
            PropertyBag bag = Table(tableName);
            if (bag == null) throw new ArgumentException("Property table '" + tableName + "' does not exist.");
            if (bag.Find(spec.Name) == null) bag.Properties.Add(spec);
        }

        public void DeletePropertySpec(string propertyName) { Table(DefaultTable).Remove(propertyName); }
    }
}
