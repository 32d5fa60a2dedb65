// Stand-in for PCM600's configuration data server instance model (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData):
// the IED with its housing, hardware modules and channels, applications, tasks, POUs, worksheets, function
// blocks, signals and the connections between signals and channels. A plain in-memory model: it keeps what
// the package creates, connects and removes.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.Objects;

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData
{
    public partial interface ICDSObject
    {
        string Name { get; set; }
    }

    /// <summary>An object that can be connected to others (signals and channels).</summary>
    public partial interface IConnectableObject : ICDSObject
    {
        bool Connect(IConnectableObject target);
        void Disconnect(IConnectableObject target);
        void DisconnectAll();
        bool IsConnected();
        IConnectableObject[] GetSourceObjects();
        IConnectableObject[] GetTargetObjects();
    }

    public partial interface ISignal : IConnectableObject
    {
        IFunctionBlock FBlock { get; }
        string Comment { get; set; }
        string Description { get; set; }
        PCMDataVisibility Visibility { get; set; }
        ISignalType GetTypeDescriptor();
    }

    public partial interface ISignal_v3 : ISignal
    {
        bool IsInverted { get; set; }
    }

    public partial interface IChannel : IConnectableObject
    {
        IHardwareModule HWModule { get; }
        IChannelType GetTypeDescriptor();
    }

    public partial interface IFunctionBlock : ICDSObject
    {
        int InstanceNumber { get; set; }
        int ExecutionOrder { get; set; }
        PCMDataVisibility Visibility { get; set; }
        string Description { get; set; }
        string Comment { get; set; }
        IProgramOrganizationalUnit POU { get; }
        ISignal[] GetSignals(Direction direction);
        IFunctionBlockType GetTypeDescriptor();
    }

    public partial interface IProgramOrganizationalUnit : ICDSObject
    {
        ITask Task { get; }
        IFunctionBlock[] FunctionBlocks { get; }
        IFunctionBlock CreateFunctionBlock(IFunctionBlockType type);
        void RemoveFunctionBlock(IFunctionBlock functionBlock);
    }

    public partial interface ITask : ICDSObject
    {
        double CycleTimeMs { get; set; }
        bool IsTimeDriven { get; set; }
        IProgramOrganizationalUnit[] POUs { get; }
        IProgramOrganizationalUnit CreatePOU(string name);
    }

    public partial interface IWorksheet : ICDSObject
    {
        string Description { get; set; }
        bool IsDefault { get; set; }
        IFunctionBlock[] FunctionBlocks { get; }
    }

    public partial interface IWorksheet_v2 : IWorksheet
    {
        int WorksheetOrder { get; set; }
    }

    public partial interface IApplication : ICDSObject
    {
        IIED IED { get; }
        ITask[] Tasks { get; }
        IWorksheet[] Worksheets { get; }
        ITask CreateTask(string name);
        IWorksheet CreateWorksheet(string name);
    }

    public partial interface IHardwareModule : ICDSObject
    {
        int SlotIdentifier { get; set; }
        IChannel[] GetChannels(Direction direction);
        IHardwareModuleType GetTypeDescriptor();
    }

    public partial interface IHousing : ICDSObject
    {
        IHardwareModule[] HardwareModules { get; }
        IHardwareModule CreateHardwareModule(IHardwareModuleType type);
    }

    public partial interface IDisplay : ICDSObject
    {
    }

    public partial interface IIED : ICDSObject
    {
        IHousing Housing { get; }
        IApplication[] Applications { get; }
        IDisplay LHMIDisplay { get; }
        DateTime LastModification { get; }
        IFunctionBlock[] GetFunctions(IApplication application);
        IApplication CreateApplication(string name);
        void RemoveApplication(IApplication application);
        IHousing CreateHousing(IHousingType type);
        void RemoveHousing(IHousing housing);
        IDisplay CreateDisplay(IDisplayType type);
        ICDSTypeDescriptor GetTypeDescriptor();
    }

    // ---------------------------------------------------------------- in-memory model

    public abstract partial class CDSObject : ICDSObject
    {
        private string name;
        protected CDSObject(string name) { this.name = name; }
        public string Name { get { return name; } set { name = value; Touch(); } }
        /// <summary>The IED this object belongs to (for its modification time).</summary>
        internal abstract CDSIED OwnerIED { get; }
        protected void Touch() { if (OwnerIED != null) OwnerIED.Modified(); }
    }

    public abstract partial class CDSConnectableObject : CDSObject, IConnectableObject
    {
        private readonly List<IConnectableObject> targets = new List<IConnectableObject>();
        private readonly List<IConnectableObject> sources = new List<IConnectableObject>();

        protected CDSConnectableObject(string name) : base(name) { }

        public bool Connect(IConnectableObject target)
        {
            CDSConnectableObject t = target as CDSConnectableObject;
            if (t == null || targets.Contains(target)) return false;
            targets.Add(target);
            t.sources.Add(this);
            Touch();
            return true;
        }

        public void Disconnect(IConnectableObject target)
        {
            CDSConnectableObject t = target as CDSConnectableObject;
            if (targets.Remove(target) && t != null) t.sources.Remove(this);
            else if (t != null && sources.Remove(target)) t.targets.Remove(this);
            Touch();
        }

        public void DisconnectAll()
        {
            foreach (IConnectableObject t in targets.ToArray()) Disconnect(t);
            foreach (IConnectableObject s in sources.ToArray()) ((CDSConnectableObject)s).Disconnect(this);
        }

        public bool IsConnected() { return targets.Count > 0 || sources.Count > 0; }
        public IConnectableObject[] GetSourceObjects() { return sources.ToArray(); }
        public IConnectableObject[] GetTargetObjects() { return targets.ToArray(); }
    }

    public partial class CDSFunctionBlock : CDSObject, IFunctionBlock
    {
        private readonly CDSProgramOrganizationalUnit pou;
        private readonly IFunctionBlockType type;
        private readonly List<Signal> signals = new List<Signal>();
        private int instanceNumber = 1;
        private int executionOrder;
        private PCMDataVisibility visibility;
        private string description;
        private string comment = "";

        public CDSFunctionBlock(CDSProgramOrganizationalUnit pou, IFunctionBlockType type) : base(type.Name)
        {
            this.pou = pou;
            this.type = type;
            description = type.Description;
        }

        /// <summary>Adds a signal of the given type (the host creates them from the type's signal descriptors).</summary>
        public Signal AddSignal(ISignalType signalType)
        {
            Signal s = new Signal(this, signalType);
            signals.Add(s);
            return s;
        }

        internal override CDSIED OwnerIED { get { return pou.OwnerIED; } }
        public int InstanceNumber { get { return instanceNumber; } set { instanceNumber = value; Touch(); } }
        public int ExecutionOrder { get { return executionOrder; } set { executionOrder = value; Touch(); } }
        public PCMDataVisibility Visibility { get { return visibility; } set { visibility = value; } }
        public string Description { get { return description; } set { description = value; } }
        public string Comment { get { return comment; } set { comment = value; } }
        public IProgramOrganizationalUnit POU { get { return pou; } }

        public ISignal[] GetSignals(Direction direction)
        {
            List<ISignal> result = new List<ISignal>();
            foreach (Signal s in signals)
            {
                Direction d = s.GetTypeDescriptor().Direction;
                if (direction == Direction.INPUT_OUTPUT || d == direction || d == Direction.INPUT_OUTPUT) result.Add(s);
            }
            return result.ToArray();
        }

        public IFunctionBlockType GetTypeDescriptor() { return type; }
    }

    public partial class CDSProgramOrganizationalUnit : CDSObject, IProgramOrganizationalUnit
    {
        private readonly CDSTask task;
        private readonly List<CDSFunctionBlock> functionBlocks = new List<CDSFunctionBlock>();

        public CDSProgramOrganizationalUnit(CDSTask task, string name) : base(name) { this.task = task; }

        internal override CDSIED OwnerIED { get { return task.OwnerIED; } }
        public ITask Task { get { return task; } }
        public IFunctionBlock[] FunctionBlocks { get { return functionBlocks.ToArray(); } }

        public IFunctionBlock CreateFunctionBlock(IFunctionBlockType type)
        {
            CDSFunctionBlock fb = new CDSFunctionBlock(this, type);
            functionBlocks.Add(fb);
            if (OwnerIED != null) OwnerIED.OnFunctionBlockCreated(fb);
            Touch();
            return fb;
        }

        public void RemoveFunctionBlock(IFunctionBlock functionBlock)
        {
            CDSFunctionBlock fb = functionBlock as CDSFunctionBlock;
            if (fb == null || !functionBlocks.Remove(fb)) return;
            foreach (ISignal s in fb.GetSignals(Direction.INPUT_OUTPUT)) s.DisconnectAll();
            Touch();
        }
    }

    public partial class CDSTask : CDSObject, ITask
    {
        private readonly CDSApplication application;
        private readonly List<CDSProgramOrganizationalUnit> pous = new List<CDSProgramOrganizationalUnit>();
        private double cycleTimeMs;
        private bool isTimeDriven;

        public CDSTask(CDSApplication application, string name) : base(name) { this.application = application; }

        internal override CDSIED OwnerIED { get { return application.OwnerIED; } }
        public double CycleTimeMs { get { return cycleTimeMs; } set { cycleTimeMs = value; } }
        public bool IsTimeDriven { get { return isTimeDriven; } set { isTimeDriven = value; } }
        public IProgramOrganizationalUnit[] POUs { get { return pous.ToArray(); } }

        public IProgramOrganizationalUnit CreatePOU(string name)
        {
            CDSProgramOrganizationalUnit pou = new CDSProgramOrganizationalUnit(this, name);
            pous.Add(pou);
            Touch();
            return pou;
        }

        internal IEnumerable<CDSProgramOrganizationalUnit> PouList { get { return pous; } }
    }

    public partial class CDSWorksheet : CDSObject, IWorksheet_v2
    {
        private readonly CDSApplication application;
        private string description = "";
        private bool isDefault;
        private int worksheetOrder;

        public CDSWorksheet(CDSApplication application, string name) : base(name) { this.application = application; }

        internal override CDSIED OwnerIED { get { return application.OwnerIED; } }
        public string Description { get { return description; } set { description = value; } }
        public bool IsDefault { get { return isDefault; } set { isDefault = value; } }
        public int WorksheetOrder { get { return worksheetOrder; } set { worksheetOrder = value; } }

        /// <summary>The function blocks placed on this worksheet.</summary>
        public IFunctionBlock[] FunctionBlocks { get { return application.FunctionBlocksOn(this); } }
    }

    public partial class CDSApplication : CDSObject, IApplication
    {
        private readonly CDSIED ied;
        private readonly List<CDSTask> tasks = new List<CDSTask>();
        private readonly List<CDSWorksheet> worksheets = new List<CDSWorksheet>();
        private readonly Dictionary<IFunctionBlock, CDSWorksheet> placement = new Dictionary<IFunctionBlock, CDSWorksheet>();

        /// <summary>A new application holds one worksheet, on which function blocks without a worksheet of their own go.</summary>
        public CDSApplication(CDSIED ied, string name) : base(name)
        {
            this.ied = ied;
            worksheets.Add(new CDSWorksheet(this, "Worksheet1"));
        }

        internal override CDSIED OwnerIED { get { return ied; } }
        public IIED IED { get { return ied; } }
        public ITask[] Tasks { get { return tasks.ToArray(); } }
        public IWorksheet[] Worksheets { get { return worksheets.ToArray(); } }

        public ITask CreateTask(string name)
        {
            CDSTask t = new CDSTask(this, name);
            tasks.Add(t);
            Touch();
            return t;
        }

        public IWorksheet CreateWorksheet(string name)
        {
            CDSWorksheet w = new CDSWorksheet(this, name);
            worksheets.Add(w);
            Touch();
            return w;
        }

        /// <summary>Places a function block on a worksheet.</summary>
        public void Place(IFunctionBlock fb, CDSWorksheet worksheet) { placement[fb] = worksheet; }

        internal IFunctionBlock[] FunctionBlocksOn(CDSWorksheet worksheet)
        {
            List<IFunctionBlock> result = new List<IFunctionBlock>();
            foreach (IFunctionBlock fb in AllFunctionBlocks())
            {
                CDSWorksheet w;
                if (placement.TryGetValue(fb, out w) ? w == worksheet : worksheet == (worksheets.Count > 0 ? worksheets[0] : null))
                    result.Add(fb);
            }
            return result.ToArray();
        }

        internal IFunctionBlock[] AllFunctionBlocks()
        {
            List<IFunctionBlock> result = new List<IFunctionBlock>();
            foreach (CDSTask t in tasks)
                foreach (CDSProgramOrganizationalUnit p in t.PouList)
                    result.AddRange(p.FunctionBlocks);
            return result.ToArray();
        }
    }

    public partial class CDSHardwareModule : CDSObject, IHardwareModule
    {
        private readonly CDSHousing housing;
        private readonly IHardwareModuleType type;
        private readonly List<Channel> channels = new List<Channel>();
        private int slotIdentifier;

        public CDSHardwareModule(CDSHousing housing, IHardwareModuleType type) : base(type.Name)
        {
            this.housing = housing;
            this.type = type;
        }

        /// <summary>Adds a channel of the given type (the host creates them from the module type).</summary>
        public Channel AddChannel(IChannelType channelType)
        {
            Channel c = new Channel(this, channelType);
            channels.Add(c);
            return c;
        }

        internal override CDSIED OwnerIED { get { return housing.OwnerIED; } }
        public int SlotIdentifier { get { return slotIdentifier; } set { slotIdentifier = value; } }

        public IChannel[] GetChannels(Direction direction)
        {
            List<IChannel> result = new List<IChannel>();
            foreach (Channel c in channels)
            {
                Direction d = c.GetTypeDescriptor().Direction;
                if (direction == Direction.INPUT_OUTPUT || d == direction || d == Direction.INPUT_OUTPUT) result.Add(c);
            }
            return result.ToArray();
        }

        public IHardwareModuleType GetTypeDescriptor() { return type; }
    }

    public partial class CDSHousing : CDSObject, IHousing
    {
        private readonly CDSIED ied;
        private readonly IHousingType type;
        private readonly List<CDSHardwareModule> modules = new List<CDSHardwareModule>();

        public CDSHousing(CDSIED ied, IHousingType type) : base(type.Name)
        {
            this.ied = ied;
            this.type = type;
        }

        internal override CDSIED OwnerIED { get { return ied; } }
        public IHousingType Type { get { return type; } }
        public IHardwareModule[] HardwareModules { get { return modules.ToArray(); } }

        public IHardwareModule CreateHardwareModule(IHardwareModuleType moduleType)
        {
            CDSHardwareModule m = new CDSHardwareModule(this, moduleType);
            modules.Add(m);
            if (ied != null) ied.OnHardwareModuleCreated(m);
            Touch();
            return m;
        }
    }

    public partial class CDSDisplay : CDSObject, IDisplay
    {
        private readonly CDSIED ied;
        public CDSDisplay(CDSIED ied, IDisplayType type) : base(type.Name) { this.ied = ied; }
        internal override CDSIED OwnerIED { get { return ied; } }
    }

    /// <summary>The root IED object of the CDS for one IED.</summary>
    public partial class CDSIED : CDSObject, IIED
    {
        private readonly ICDSTypeDescriptor typeDescriptor;
        private readonly List<CDSApplication> applications = new List<CDSApplication>();
        private CDSHousing housing;
        private CDSDisplay display;
        private DateTime lastModification = DateTime.Now;

        public CDSIED(string name, ICDSTypeDescriptor typeDescriptor) : base(name) { this.typeDescriptor = typeDescriptor; }

        /// <summary>Called when a function block is created, so that the host can give it its signals.</summary>
        public event Action<CDSFunctionBlock> FunctionBlockCreated;
        /// <summary>Called when a hardware module is created, so that the host can give it its channels.</summary>
        public event Action<CDSHardwareModule> HardwareModuleCreated;

        internal void OnFunctionBlockCreated(CDSFunctionBlock fb) { if (FunctionBlockCreated != null) FunctionBlockCreated(fb); }
        internal void OnHardwareModuleCreated(CDSHardwareModule m) { if (HardwareModuleCreated != null) HardwareModuleCreated(m); }
        internal void Modified() { lastModification = DateTime.Now; }

        internal override CDSIED OwnerIED { get { return this; } }
        public IHousing Housing { get { return housing; } }
        public IApplication[] Applications { get { return applications.ToArray(); } }
        public IDisplay LHMIDisplay { get { return display; } }
        public DateTime LastModification { get { return lastModification; } }

        public IFunctionBlock[] GetFunctions(IApplication application)
        {
            CDSApplication app = application as CDSApplication;
            return app == null ? new IFunctionBlock[0] : app.AllFunctionBlocks();
        }

        public IApplication CreateApplication(string name)
        {
            CDSApplication app = new CDSApplication(this, name);
            applications.Add(app);
            Modified();
            return app;
        }

        public void RemoveApplication(IApplication application)
        {
            CDSApplication app = application as CDSApplication;
            if (app == null) return;
            foreach (IFunctionBlock fb in app.AllFunctionBlocks())
                foreach (ISignal s in fb.GetSignals(Direction.INPUT_OUTPUT)) s.DisconnectAll();
            applications.Remove(app);
            Modified();
        }

        public IHousing CreateHousing(IHousingType type)
        {
            housing = new CDSHousing(this, type);
            Modified();
            return housing;
        }

        public void RemoveHousing(IHousing h)
        {
            if (h == null || h != housing) return;
            foreach (IHardwareModule m in housing.HardwareModules)
                foreach (IChannel c in m.GetChannels(Direction.INPUT_OUTPUT)) c.DisconnectAll();
            housing = null;
            Modified();
        }

        public IDisplay CreateDisplay(IDisplayType type)
        {
            display = new CDSDisplay(this, type);
            return display;
        }

        public ICDSTypeDescriptor GetTypeDescriptor() { return typeDescriptor; }
    }
}

// The host's own classes of signals and channels: 013 tells them apart by their class names, Signal and Channel.
namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.Objects
{
    public partial class Signal : CDSConnectableObject, ISignal_v3
    {
        private readonly CDSFunctionBlock fblock;
        private readonly ISignalType type;
        private string comment = "";
        private string description;
        private PCMDataVisibility visibility;
        private bool isInverted;

        public Signal(CDSFunctionBlock fblock, ISignalType type) : base(type.Name)
        {
            this.fblock = fblock;
            this.type = type;
            description = type.Description;
            visibility = type.Visibility;
        }

        internal override CDSIED OwnerIED { get { return fblock.OwnerIED; } }
        public IFunctionBlock FBlock { get { return fblock; } }
        public string Comment { get { return comment; } set { comment = value; } }
        public string Description { get { return description; } set { description = value; } }
        public PCMDataVisibility Visibility { get { return visibility; } set { visibility = value; } }
        public bool IsInverted { get { return isInverted; } set { isInverted = value; } }
        public ISignalType GetTypeDescriptor() { return type; }
    }

    public partial class Channel : CDSConnectableObject, IChannel
    {
        private readonly CDSHardwareModule module;
        private readonly IChannelType type;

        public Channel(CDSHardwareModule module, IChannelType type) : base(type.Name)
        {
            this.module = module;
            this.type = type;
        }

        internal override CDSIED OwnerIED { get { return module.OwnerIED; } }
        public IHardwareModule HWModule { get { return module; } }
        public IChannelType GetTypeDescriptor() { return type; }
    }
}
