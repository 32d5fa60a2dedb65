// Stand-in for PCM600's SCL connectivity API (DRAVEVIO.PCM.PCMInterfaces.Connectivity): the SCL type data that a
// connectivity package gives the host's IEC 61850 tools (ISCLTypeData and its _v2/_v4 versions), the access point /
// logical device / logical node / data set / FCDA definitions it returns, the SCL dispatcher, and the brokers through
// which the object type hands them out. Also DRAVEVIO.PCM.PCMInterfaces.TSetup.DataTypes (logic type of a plain
// function block) and ISignalType_v3.E_GridVisibility. Interfaces only: the package implements them.
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Connectivity
{
    /// <summary>An IEC 61850 access point of an IED (server or client).</summary>
    public partial interface IAccessPointDefinition
    {
        string Name { get; }
        string Description { get; }
        bool Router { get; }
        bool Clock { get; }
    }

    /// <summary>A server access point: its logical devices.</summary>
    public partial interface IAccessPointServerDefinition : IAccessPointDefinition
    {
        List<ILDeviceDefinition> LDevices { get; }
    }

    /// <summary>A client access point: its logical nodes.</summary>
    public partial interface IAccessPointClientDefinition : IAccessPointDefinition
    {
        List<ILNDefinition> LogicalNodes { get; }
    }

    /// <summary>A logical device of a server access point.</summary>
    public partial interface ILDeviceDefinition
    {
        IAccessPointDefinition AccessPoint { get; }
        string Description { get; }
        string Inst { get; }
        string LLN0TypeID { get; }
        List<ILNDefinition> LogicalNodes { get; }
    }

    /// <summary>A logical node (LN0 has Instance -1).</summary>
    public partial interface ILNDefinition
    {
        string Description { get; }
        int Instance { get; }
        ILDeviceDefinition LDevice { get; }
        string Prefix { get; }
        string TypeID { get; }
        IAccessPointDefinition AccessPoint { get; }
        List<IDataSetDefinition> DataSets { get; }
    }

    /// <summary>A data set of a logical node.</summary>
    public partial interface IDataSetDefinition
    {
        string Name { get; }
        string Description { get; }
        List<IFCDAEntryDefinition> Entries { get; }
        ILNDefinition LogicalNode { get; }
    }

    /// <summary>One functionally constrained data attribute (FCDA) of a data set.</summary>
    public partial interface IFCDAEntryDefinition
    {
        string DAName { get; }
        string DOName { get; }
        IDataSetDefinition DataSet { get; }
        string FC { get; }
        int Index { get; }
        ILNDefinition LogicalNode { get; }
    }

    /// <summary>SCL type data of an IED for the host's IEC 61850 tools.</summary>
    public partial interface ISCLTypeData
    {
        FileInfo GetIEDServicesSCL(IPCMNavigatorStructureObject nso);
        FileInfo GetLNTypeSCL(IPCMNavigatorStructureObject nso, string LNType);
        FileInfo GetLNInstanceValSCL(IPCMNavigatorStructureObject nso, IFunctionBlock Function, FileInfo FunctionSCL);
        List<IAccessPointDefinition> GetDataSetLNDefinitions(IPCMNavigatorStructureObject nso, IFunctionBlock Function);
        List<IAccessPointDefinition> GetLNDefinitions(IPCMNavigatorStructureObject nso, IFunctionBlock Function);
        ISignal GetSignal(IPCMNavigatorStructureObject nso, string IntAddr, IApplication application);
        string GetInternalAddress(IPCMNavigatorStructureObject nso, ISignal signal, string gooseInfo);
    }

    /// <summary>Version 2: whether a signal has an internal address.</summary>
    public partial interface ISCLTypeData_v2 : ISCLTypeData
    {
        bool HasInternalAddress(ISignal signal);
    }

    /// <summary>Version 4: signals and channels as connectable objects.</summary>
    public partial interface ISCLTypeData_v4 : ISCLTypeData_v2
    {
        IConnectableObject GetConnectableObject(IPCMNavigatorStructureObject nso, string IntAddr, IApplication application);
        string GetInternalAddress(IPCMNavigatorStructureObject nso, IConnectableObject conn, string gooseInfo);
        bool HasInternalAddress(IConnectableObject conn);
        IEC61850DataType[] GetAutoConnectTypes(IPCMNavigatorStructureObject nso, string daName, string cdc);
        string GetInternalAddress(IPCMNavigatorStructureObject nso, ISignal signal, IEC61850DataType basicType, string cdc);
    }

    /// <summary>Hands out the SCL type data of an IED (the object type implements it).</summary>
    public partial interface ISCLTypeDataBroker
    {
        ISCLTypeData GetSCLTypeData(IPCMNavigatorStructureObject nso);
    }

    /// <summary>The SCL dispatcher of a connectivity package. The package calls no member of it.</summary>
    public partial interface ISCLDispatcher
    {
    }

    /// <summary>Hands out the SCL dispatcher (the object type implements it).</summary>
    public partial interface ISCLDispatcherBroker
    {
        ISCLDispatcher GetDispatcher();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData
{
    public partial interface ISignalType_v3
    {
        /// <summary>Grid visibility of a signal type. SCL_OnlyInput: an input that only SCL (GOOSE) connects, shown in the
        /// GOOSE grid alone (the value that the CDS type data gives GOOSE signals).</summary>
        enum E_GridVisibility
        {
            None = 0,
            SCL_OnlyInput = 8
        }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.TSetup
{
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

    /// <summary>Data type constants of the host's type setup.</summary>
    public static partial class DataTypes
    {
        /// <summary>Logic type of a plain function block (not a gate or timer).</summary>
        public const LogicType LogicTypeFB = LogicType.None;
    }
}
