// Stand-in for PCM600's communication API (DRAVEVIO.PCM.PCMInterfaces.Communication, DRAVEVIO.PCM.Communication):
// the parameter descriptions and job states that tools and the package's communication servers hand each other,
// the session reservation, the IED status and the host's communication wrapper. Plain classes that keep what is set.
using System;
using System.IO;
using System.Resources;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    /// <summary>Status of a parameter job and of each parameter in it. Every spelling that the parts use is here.</summary>
    public enum ParameterJobStatus
    {
        Ready = 0,
        Started,
        Paused,
        Running,
        Finished,
        Failed,
        Stopped,
        Stopping,
        Ignored,
        Disabled,
        CancelledNotConnected,
        CancelledNoData,
        CancelledUnknownError,
        Completed,
        NoneAvailable,
        NotUsed,
        Warning,
        Ongoing,
        SequenceAborted,
        Committing,
        ConnectinError,
        Reading,
        ScanReady,
        JobActive,
        JobFinished,
        JobOk,
        JobReady,
        JobSizingMH,
        JobStatusUpdate
    }

    /// <summary>How a parameter job runs: on its own, or pausing on a failed parameter until the user decides.</summary>
    public enum ParameterJobControl
    {
        Default = 0,
        Manual,
        Continue,
        Write,
        InternalCommunication
    }

    /// <summary>One parameter of a read or write job: its address name, its value and its status.</summary>
    public partial class PCMParameterDescription
    {
        private string name;
        private object value;
        private ParameterJobStatus status;
        private string description;

        public PCMParameterDescription() { }

        public PCMParameterDescription(string name) { this.name = name; }

        public PCMParameterDescription(string name, object value, ParameterJobStatus status)
        {
            this.name = name;
            this.value = value;
            this.status = status;
        }

        public string Name { get { return name; } set { name = value; } }
        public object Value { get { return value; } set { this.value = value; } }
        public ParameterJobStatus Status { get { return status; } set { status = value; } }
        public string Description { get { return description; } set { description = value; } }
    }

    /// <summary>A parameter description with the IEC 61850 functional constraint (the spelling is the host's).</summary>
    public partial class IEC61850ParameterDescription : PCMParameterDescription
    {
        private string functionalConstrait;

        public IEC61850ParameterDescription() { }

        public IEC61850ParameterDescription(string name, string functionalConstrait) : base(name)
        {
            this.functionalConstrait = functionalConstrait;
        }

        public IEC61850ParameterDescription(string name, object value, ParameterJobStatus status, string functionalConstrait)
            : base(name, value, status)
        {
            this.functionalConstrait = functionalConstrait;
        }

        public string FunctionalConstrait { get { return functionalConstrait; } set { functionalConstrait = value; } }
    }

    public enum ReservationStatus
    {
        NotConnected = 0,
        ErrorUnknown,
        Failed,
        DeviceOffline,
        Free,
        Reserved
    }

    /// <summary>Who holds a communication session with an IED.</summary>
    public partial class PCMReservationInfo
    {
        private ReservationStatus status;
        private string computer;
        private string tool;
        private string user;
        private int lockID;

        public ReservationStatus Status { get { return status; } set { status = value; } }
        public string Computer { get { return computer; } set { computer = value; } }
        public string Tool { get { return tool; } set { tool = value; } }
        public string User { get { return user; } set { user = value; } }
        public int LockID { get { return lockID; } set { lockID = value; } }
    }

    /// <summary>Parameter access to an IED (a package's communication wrapper implements it).</summary>
    public partial interface IPCMParameterAccess
    {
        string Protocol { get; }
        PCMReservationInfo BeginSession(IPCMNavigatorStructureObject nso, string computer, string tool, string user);
        void EndSession();
        ParameterJobStatus StartParameterReadJob(PCMParameterDescription[] data, ParameterJobControl control);
        ParameterJobStatus StartParameterWriteJob(PCMParameterDescription[] data, ParameterJobControl control);
        void StopParameterJob();
        void RetryParameterJob();
        void SkipParameterJob();
    }
}

namespace DRAVEVIO.PCM.Communication
{
    using DRAVEVIO.PCM.PCMInterfaces.Communication;

    /// <summary>The steps of a communication server's parameter job.</summary>
    public enum ParameterJobStates
    {
        Start = 0,
        WriteParameter,
        RetryParameter,
        NotifyParameterOk,
        CheckIfResetNeeded,
        NotifyJobFinished,
        PauseJob,
        NotifyJobReady,
        Exit
    }

    public enum ParameterJobType
    {
        Read = 0,
        Write
    }

    /// <summary>A running parameter job: its parameters, where it is, and whether a stop was asked for.</summary>
    public partial class ParameterJob
    {
        private volatile ParameterJobStatus status = ParameterJobStatus.Ready;
        private ParameterJobControl control;
        private PCMParameterDescription[] data;
        private ParameterJobType type;
        private volatile int currentIndex;
        private volatile bool stopRequest;

        public ParameterJobStatus Status { get { return status; } set { status = value; } }
        public ParameterJobControl Control { get { return control; } set { control = value; } }
        public PCMParameterDescription[] Data { get { return data; } set { data = value; } }
        public ParameterJobType Type { get { return type; } set { type = value; } }
        public int CurrentIndex { get { return currentIndex; } set { currentIndex = value; } }
        public bool StopRequest { get { return stopRequest; } set { stopRequest = value; } }
    }

    /// <summary>Connection state of an IED as the host sees it. Up is Online under the other name that is used.</summary>
    public enum IEDStatus
    {
        Undefined = 0,
        CheckingMode,
        Scanning,
        Offline,
        Online,
        Up = Online
    }

    /// <summary>The host's view of whether an IED can be reached: its communication port (a serial device,
    /// or the pty link of the relay stand-in) must exist.</summary>
    public partial class PCMIEDStatus
    {
        private readonly IPCMNavigatorStructureObject nso;
        private readonly ResourceManager resourceManager;
        private string statusText = string.Empty;

        public PCMIEDStatus(IPCMNavigatorStructureObject nso, ResourceManager resourceManager)
        {
            this.nso = nso;
            this.resourceManager = resourceManager;
        }

        public string StatusText { get { return statusText; } }

        public IEDStatus GetStatus()
        {
            if (nso == null || nso.Dso == null || !nso.Dso.HasProperty("Communication_Port"))
            {
                statusText = "No communication port";
                return IEDStatus.Undefined;
            }
            string port = Convert.ToString(nso.Dso.GetPropertyValue("Communication_Port"));
            statusText = port;
            return !string.IsNullOrEmpty(port) && File.Exists(port) ? IEDStatus.Online : IEDStatus.Offline;
        }
    }

    /// <summary>The host's own communication wrapper (IEC 61850 over Ethernet).</summary>
    public partial class PCMCommunicationWrapper
    {
        public static PCMIEDStatus GetIEDStatusInstance(IPCMNavigatorStructureObject nso)
        {
            return new PCMIEDStatus(nso, null);
        }

        /// <summary>The IP address selected for the IED in its communication settings (Dso property "IP").</summary>
        public string GetSelectedIPAddress(IPCMNavigatorStructureObject nso)
        {
            return nso.Dso.HasProperty("IP") ? Convert.ToString(nso.Dso.GetPropertyValue("IP")) : null;
        }
    }
}
