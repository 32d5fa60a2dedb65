// Stand-in for PCM600's kernel and navigator API (DRAVEVIO.PCM.PCMInterfaces): the kernel that hands out
// service tools and tool descriptors, the navigator with its structures, and the navigator structure
// objects (nso) through which the package reaches a project's objects. Plain in-memory classes.
using System;
using System.Collections;
using System.Collections.Generic;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    /// <summary>A tool of the host (service tool or tool descriptor).</summary>
    public partial interface IPCMTool
    {
    }

    /// <summary>An object type (the package's REM601ObjectType implements it).</summary>
    public partial interface IPCMObjectType
    {
        string Name { get; }
        string Description { get; }
        DataStructureObjectType Type { get; }
        PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso);
    }

    /// <summary>The verbs (context menu commands) of an object.</summary>
    public partial class PCMVerbCollection : ArrayList
    {
    }

    /// <summary>An object in a navigator structure.</summary>
    public partial interface IPCMNavigatorStructureObject
    {
        DataStructureObject Dso { get; }
        IPCMKernel Kernel { get; }
        string Caption { get; set; }
        Guid GuidValue { get; }
        IPCMObjectType PCMObjectType { get; }
        DataStructureType StructureType { get; }
        IPCMNavigatorStructureObject GetParent();
        IPCMNavigatorStructureObject[] GetAllNodesOnObject();
        bool IsDisposed { get; }
    }

    /// <summary>One navigator structure (tree) of the project.</summary>
    public partial interface IPCMNavigatorStructure
    {
        DataStructureType StructureType { get; }
        IPCMNavigatorStructureObject SelectedObject { get; }
        IPCMNavigatorStructureObject GetRoot();
        IPCMNavigatorStructureObject GetObject(Guid guid);
        IPCMNavigatorStructureObject GetObject(DataStructureObject dso);
        IPCMNavigatorStructureObject CreateObject(IPCMNavigatorStructureObject parent, string objectTypeName);
        void InsertObject(IPCMNavigatorStructureObject nso, IPCMNavigatorStructureObject parent);
        void DeleteObject(IPCMNavigatorStructureObject nso);
    }

    /// <summary>The project navigator: its structures and the active one.</summary>
    public partial interface IPCMNavigator
    {
        IPCMNavigatorStructure ActiveStructure { get; }
        IPCMNavigatorStructure[] GetStructures();
        IPCMNavigatorStructure GetStructure(DataStructureType structureType);
    }

    /// <summary>The host kernel.</summary>
    public partial interface IPCMKernel
    {
        string PCMDataLocation { get; }
        Version PCMFrameVersion { get; }
        string ProductID { get; }
        Version ProductVersion { get; }
        int ProductBuildNumber { get; }
        bool DebugModeEnabled { get; }
        IPCMNavigator Navigator { get; }
        object ProjectDataServer { get; }
        IPCMTool GetServiceTool(string toolName);
        object GetToolDescriptorInstance(string toolName);
        object GetObjectTypeDescriptorInstance(string objectTypeName);
    }

    /// <summary>In-memory kernel: a registry of service tools, tool descriptors and object types.</summary>
    public partial class PCMKernel : IPCMKernel
    {
        private readonly Dictionary<string, IPCMTool> serviceTools = new Dictionary<string, IPCMTool>();
        private readonly Dictionary<string, object> toolDescriptors = new Dictionary<string, object>();
        private readonly Dictionary<string, object> objectTypes = new Dictionary<string, object>();
        private readonly PCMNavigator navigator = new PCMNavigator();
        private string pcmDataLocation;
        private Version pcmFrameVersion = new Version(2, 10);
        private string productID = "PCM600";
        private Version productVersion = new Version(2, 10);
        private int productBuildNumber;
        private bool debugModeEnabled;
        private object projectDataServer;

        public PCMKernel(string pcmDataLocation) { this.pcmDataLocation = pcmDataLocation; }

        public string PCMDataLocation { get { return pcmDataLocation; } set { pcmDataLocation = value; } }
        public Version PCMFrameVersion { get { return pcmFrameVersion; } set { pcmFrameVersion = value; } }
        public string ProductID { get { return productID; } set { productID = value; } }
        public Version ProductVersion { get { return productVersion; } set { productVersion = value; } }
        public int ProductBuildNumber { get { return productBuildNumber; } set { productBuildNumber = value; } }
        public bool DebugModeEnabled { get { return debugModeEnabled; } set { debugModeEnabled = value; } }
        public object ProjectDataServer { get { return projectDataServer; } set { projectDataServer = value; } }
        public IPCMNavigator Navigator { get { return navigator; } }
        public PCMNavigator PCMNavigator { get { return navigator; } }

        public void RegisterServiceTool(string toolName, IPCMTool tool) { serviceTools[toolName] = tool; }
        public void RegisterToolDescriptor(string toolName, object tool) { toolDescriptors[toolName] = tool; }
        public void RegisterObjectType(string objectTypeName, object objectType) { objectTypes[objectTypeName] = objectType; }

        public IPCMTool GetServiceTool(string toolName)
        {
            IPCMTool tool;
            return serviceTools.TryGetValue(toolName, out tool) ? tool : null;
        }

        public object GetToolDescriptorInstance(string toolName)
        {
            object tool;
            return toolDescriptors.TryGetValue(toolName, out tool) ? tool : null;
        }

        public object GetObjectTypeDescriptorInstance(string objectTypeName)
        {
            object objectType;
            return objectTypes.TryGetValue(objectTypeName, out objectType) ? objectType : null;
        }
    }

    /// <summary>In-memory navigator: one structure per DataStructureType, created on first use.</summary>
    public partial class PCMNavigator : IPCMNavigator
    {
        private readonly List<PCMNavigatorStructure> structures = new List<PCMNavigatorStructure>();
        private PCMNavigatorStructure activeStructure;

        public IPCMNavigatorStructure ActiveStructure { get { return activeStructure; } }
        public void SetActiveStructure(DataStructureType structureType) { activeStructure = (PCMNavigatorStructure)GetStructure(structureType); }

        public IPCMNavigatorStructure[] GetStructures() { return structures.ToArray(); }

        public IPCMNavigatorStructure GetStructure(DataStructureType structureType)
        {
            foreach (PCMNavigatorStructure s in structures)
                if (s.StructureType == structureType) return s;
            PCMNavigatorStructure created = new PCMNavigatorStructure(structureType);
            structures.Add(created);
            if (activeStructure == null) activeStructure = created;
            return created;
        }
    }

    /// <summary>In-memory structure: the objects placed in one tree.</summary>
    public partial class PCMNavigatorStructure : IPCMNavigatorStructure
    {
        private readonly DataStructureType structureType;
        private readonly List<PCMNavigatorStructureObject> objects = new List<PCMNavigatorStructureObject>();
        private PCMNavigatorStructureObject selectedObject;

        public PCMNavigatorStructure(DataStructureType structureType) { this.structureType = structureType; }

        public DataStructureType StructureType { get { return structureType; } }
        public IPCMNavigatorStructureObject SelectedObject { get { return selectedObject; } set { selectedObject = (PCMNavigatorStructureObject)value; } }

        /// <summary>Places an object in this structure under parent (null for the root).</summary>
        public PCMNavigatorStructureObject Add(PCMKernel kernel, IPCMNavigatorStructureObject parent, DataStructureObject dso, string caption, IPCMObjectType objectType)
        {
            PCMNavigatorStructureObject nso = new PCMNavigatorStructureObject(kernel, this, (PCMNavigatorStructureObject)parent, dso, caption, objectType);
            objects.Add(nso);
            if (!dso.DataStructureTypeCollection.Contains(structureType)) dso.DataStructureTypeCollection.Add(structureType);
            return nso;
        }

        public IPCMNavigatorStructureObject GetRoot()
        {
            foreach (PCMNavigatorStructureObject o in objects)
                if (o.GetParent() == null) return o;
            return null;
        }

        public IPCMNavigatorStructureObject GetObject(Guid guid)
        {
            foreach (PCMNavigatorStructureObject o in objects)
                if (o.GuidValue == guid) return o;
            return null;
        }

        public IPCMNavigatorStructureObject GetObject(DataStructureObject dso)
        {
            foreach (PCMNavigatorStructureObject o in objects)
                if (o.Dso == dso) return o;
            return null;
        }

        public IPCMNavigatorStructureObject CreateObject(IPCMNavigatorStructureObject parent, string objectTypeName)
        {
            PCMNavigatorStructureObject p = (PCMNavigatorStructureObject)parent;
            return Add(p == null ? null : p.PCMKernel, parent, new DataStructureObject(DataStructureObjectType.Unknown), objectTypeName, null);
        }

        public void InsertObject(IPCMNavigatorStructureObject nso, IPCMNavigatorStructureObject parent)
        {
            PCMNavigatorStructureObject o = (PCMNavigatorStructureObject)nso;
            Add(o.PCMKernel, parent, o.Dso, o.Caption, o.PCMObjectType);
        }

        public void DeleteObject(IPCMNavigatorStructureObject nso)
        {
            PCMNavigatorStructureObject o = (PCMNavigatorStructureObject)nso;
            foreach (IPCMNavigatorStructureObject child in o.GetAllNodesOnObject()) DeleteObject(child);
            objects.Remove(o);
            if (o.Parent != null) o.Parent.Children.Remove(o);
            if (selectedObject == o) selectedObject = null;
        }
    }

    /// <summary>In-memory navigator structure object: a Dso placed in a structure, with parent and children.</summary>
    public partial class PCMNavigatorStructureObject : IPCMNavigatorStructureObject
    {
        private readonly PCMKernel kernel;
        private readonly PCMNavigatorStructure structure;
        private readonly PCMNavigatorStructureObject parent;
        private readonly List<PCMNavigatorStructureObject> children = new List<PCMNavigatorStructureObject>();
        private readonly DataStructureObject dso;
        private string caption;
        private IPCMObjectType objectType;

        internal PCMNavigatorStructureObject(PCMKernel kernel, PCMNavigatorStructure structure, PCMNavigatorStructureObject parent, DataStructureObject dso, string caption, IPCMObjectType objectType)
        {
            this.kernel = kernel;
            this.structure = structure;
            this.parent = parent;
            this.dso = dso;
            this.caption = caption;
            this.objectType = objectType;
            if (parent != null) parent.children.Add(this);
        }

        public DataStructureObject Dso { get { return dso; } }
        public IPCMKernel Kernel { get { return kernel; } }
        public PCMKernel PCMKernel { get { return kernel; } }
        public string Caption { get { return caption; } set { caption = value; } }
        public Guid GuidValue { get { return dso.GuidValue; } }
        public IPCMObjectType PCMObjectType { get { return objectType; } set { objectType = value; } }
        public DataStructureType StructureType { get { return structure.StructureType; } }
        public PCMNavigatorStructure Structure { get { return structure; } }
        internal PCMNavigatorStructureObject Parent { get { return parent; } }
        internal List<PCMNavigatorStructureObject> Children { get { return children; } }

        public IPCMNavigatorStructureObject GetParent() { return parent; }
        public IPCMNavigatorStructureObject[] GetAllNodesOnObject() { return children.ToArray(); }
        public bool IsDisposed { get { return dso.IsDisposed; } }

        /// <summary>Adds a child object of the given kind in the same structure.</summary>
        public PCMNavigatorStructureObject AddChild(DataStructureObjectType type, string caption, IPCMObjectType childObjectType)
        {
            return structure.Add(kernel, this, new DataStructureObject(type), caption, childObjectType);
        }
    }
}
