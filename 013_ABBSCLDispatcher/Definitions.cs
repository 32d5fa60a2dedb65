/*
 * Data holders that describe the IEC 61850 structure of an IED, nested from access point down to
 * FCDA entry. A server access point holds logical devices, while a client access point holds
 * logical nodes directly. A logical device holds logical nodes, a logical node holds data sets,
 * and a data set holds FCDA entries. Each child keeps a reference to its parent, passed in through
 * its constructor, so the parent must be built first and its child list filled afterwards. That is
 * done either through Assign or by adding to the list the parent was given, since every list is
 * stored as handed in and not copied. A null list is replaced by an empty one, so the list
 * properties are never null.
 */
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;

namespace DRAVEVIO.PCM.COUGAR.SCLDispatcher
{
    /// <summary>
    /// The access point, logical device, logical node, data set and FCDA definitions that SCLTypeData builds from
    /// the SCL document of an IED (GetDataSetLNDefinitions). Children are handed in by the constructor or by Assign.
    /// </summary>
    public abstract class AccessPointDefinition : IAccessPointDefinition
    {
        /// <summary>
        /// Set only by the constructor; none of the properties has a setter.
        /// </summary>
        private string name;
        private string description;
        private bool router;
        private bool clock;

        /// <summary>
        /// Protected, so only the server and client subclasses create access points.
        /// </summary>
        protected AccessPointDefinition(string description, bool router, bool clock, string name)
        {
            this.description = description;
            this.router = router;
            this.clock = clock;
            this.name = name;
        }

        public string Name { get { return name; } }
        public string Description { get { return description; } }
        public bool Router { get { return router; } }
        public bool Clock { get { return clock; } }
    }

    /// <summary>
    /// Access point of a server, whose children are logical devices.
    /// </summary>
    public class AccessPointServerDefinition : AccessPointDefinition, IAccessPointServerDefinition
    {
        private List<ILDeviceDefinition> lDevices;

        public AccessPointServerDefinition(List<ILDeviceDefinition> lDevices, string description, bool router, bool clock, string name)
            : base(description, router, clock, name)
        {
            // Goes through Assign so that the null-to-empty rule is kept in one place.
            Assign(lDevices);
        }

        /// <summary>
        /// Replaces the whole list. Each LDeviceDefinition needs its access point in its
        /// constructor, so the devices can be assigned here after the access point exists.
        /// </summary>
        public void Assign(List<ILDeviceDefinition> lDevices)
        {
            this.lDevices = lDevices ?? new List<ILDeviceDefinition>();
        }

        public List<ILDeviceDefinition> LDevices { get { return lDevices; } }
    }

    /// <summary>
    /// Access point of a client, whose children are logical nodes without a logical device.
    /// </summary>
    public class AccessPointClientDefinition : AccessPointDefinition, IAccessPointClientDefinition
    {
        private List<ILNDefinition> logicalNodes;

        public AccessPointClientDefinition(List<ILNDefinition> logicalNodes, string description, bool router, bool clock, string name)
            : base(description, router, clock, name)
        {
            Assign(logicalNodes);
        }

        public void Assign(List<ILNDefinition> logicalNodes)
        {
            this.logicalNodes = logicalNodes ?? new List<ILNDefinition>();
        }

        public List<ILNDefinition> LogicalNodes { get { return logicalNodes; } }
    }

    public class LDeviceDefinition : ILDeviceDefinition
    {
        /// <summary>
        /// Back-reference to the access point that holds this device.
        /// </summary>
        private IAccessPointDefinition accessPoint;
        private string description;
        private string inst;
        private string lln0TypeID;
        private List<ILNDefinition> logicalNodes;

        public LDeviceDefinition(IAccessPointDefinition accessPoint, string description, string inst, string lln0TypeID, List<ILNDefinition> logicalNodes)
        {
            this.accessPoint = accessPoint;
            this.description = description;
            this.inst = inst;
            this.lln0TypeID = lln0TypeID;
            // The list reference is kept, so logical nodes, which need this device in their
            // constructor, can be added to the same list after this object exists.
            this.logicalNodes = logicalNodes ?? new List<ILNDefinition>();
        }

        public IAccessPointDefinition AccessPoint { get { return accessPoint; } }
        public string Description { get { return description; } }
        public string Inst { get { return inst; } }
        public string LLN0TypeID { get { return lln0TypeID; } }
        public List<ILNDefinition> LogicalNodes { get { return logicalNodes; } }
    }

    public class LNDefinition : ILNDefinition
    {
        private string description;
        private int instance;
        /// <summary>
        /// Parent device, and the access point at 392, are set once here; the device's LogicalNodes
        /// list is not updated by this constructor.
        /// </summary>
        private ILDeviceDefinition lDevice;
        private string prefix;
        private string typeID;
        private IAccessPointDefinition accessPoint;
        /// <summary>
        /// Starts empty, so DataSets is not null even when Assign is never called.
        /// </summary>
        private List<IDataSetDefinition> dataSets = new List<IDataSetDefinition>();

        public LNDefinition(string description, int instance, ILDeviceDefinition lDevice, string prefix, string typeID, IAccessPointDefinition accessPoint)
        {
            this.description = description;
            this.instance = instance;
            this.lDevice = lDevice;
            this.prefix = prefix;
            this.typeID = typeID;
            this.accessPoint = accessPoint;
        }

        /// <summary>
        /// Data sets need this logical node in their constructor, so they are created afterwards
        /// and handed in here.
        /// </summary>
        public void Assign(List<IDataSetDefinition> dataSets)
        {
            this.dataSets = dataSets ?? new List<IDataSetDefinition>();
        }

        public string Description { get { return description; } }
        public int Instance { get { return instance; } }
        public ILDeviceDefinition LDevice { get { return lDevice; } }
        public string Prefix { get { return prefix; } }
        public string TypeID { get { return typeID; } }
        public IAccessPointDefinition AccessPoint { get { return accessPoint; } }
        public List<IDataSetDefinition> DataSets { get { return dataSets; } }
    }

    public class DataSetDefinition : IDataSetDefinition
    {
        private string name;
        private string description;
        private List<IFCDAEntryDefinition> entries;
        private ILNDefinition logicalNode;

        public DataSetDefinition(string name, string description, List<IFCDAEntryDefinition> entries, ILNDefinition logicalNode)
        {
            this.name = name;
            this.description = description;
            // Kept by reference like the other lists; FCDA entries, which take this data set in
            // their constructor, are added to it afterwards.
            this.entries = entries ?? new List<IFCDAEntryDefinition>();
            this.logicalNode = logicalNode;
        }

        public string Name { get { return name; } }
        public string Description { get { return description; } }
        public List<IFCDAEntryDefinition> Entries { get { return entries; } }
        public ILNDefinition LogicalNode { get { return logicalNode; } }
    }

    public class FCDAEntryDefinition : IFCDAEntryDefinition
    {
        private string daName;
        private string doName;
        private IDataSetDefinition dataSet;
        private string fc;
        /// <summary>
        /// Position number held as given; nothing here checks it against the entry's place in the
        /// data set's list.
        /// </summary>
        private int index;
        private ILNDefinition logicalNode;

        public FCDAEntryDefinition(string daName, string doName, IDataSetDefinition dataSet, string fc, int index, ILNDefinition logicalNode)
        {
            this.daName = daName;
            this.doName = doName;
            this.dataSet = dataSet;
            this.fc = fc;
            this.index = index;
            this.logicalNode = logicalNode;
        }

        public string DAName { get { return daName; } }
        public string DOName { get { return doName; } }
        public IDataSetDefinition DataSet { get { return dataSet; } }
        public string FC { get { return fc; } }
        public int Index { get { return index; } }
        public ILNDefinition LogicalNode { get { return logicalNode; } }
    }
}
