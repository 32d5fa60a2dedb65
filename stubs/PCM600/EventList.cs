// Stand-in for PCM600's event list tool API: the event list dispatcher that a connectivity package implements, its
// entries and enums, and the broker that hands it out (DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces); and
// the EVT capability with its GUI settings (DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface).
// PCMEventListEntry is a plain class that keeps what it is given.
using System;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
    public enum PCMEventType
    {
        PCM_EVTTYPE_INTERNAL,
        PCM_EVTTYPE_PROCESSEVENT
    }

    public enum PCMEventStatus
    {
        PCM_EVTSTATUS_ON
    }

    /// <summary>Raised by a dispatcher when the IED has new events.</summary>
    public delegate void NewIEDEventsAvailableHandler(IPCMNavigatorStructureObject nso);

    /// <summary>One event read from an IED.</summary>
    public partial class PCMEventListEntry
    {
        private readonly PCMEventType eventType;
        private readonly PCMEventStatus status;
        private readonly DateTime timestamp;
        private readonly Guid iedGuid;
        private readonly Guid signalGuid;
        private readonly string signalName;
        private readonly string signalValue;
        private readonly string signalDescription;
        private readonly string additionalInfo;

        public PCMEventListEntry(PCMEventType eventType, PCMEventStatus status, DateTime timestamp, Guid iedGuid, Guid signalGuid,
            string signalName, string signalValue, string signalDescription, string additionalInfo)
        {
            this.eventType = eventType;
            this.status = status;
            this.timestamp = timestamp;
            this.iedGuid = iedGuid;
            this.signalGuid = signalGuid;
            this.signalName = signalName;
            this.signalValue = signalValue;
            this.signalDescription = signalDescription;
            this.additionalInfo = additionalInfo;
        }

        public PCMEventType EventType { get { return eventType; } }
        public PCMEventStatus Status { get { return status; } }
        public DateTime Timestamp { get { return timestamp; } }
        public Guid IEDGuid { get { return iedGuid; } }
        public Guid SignalGuid { get { return signalGuid; } }
        public string SignalName { get { return signalName; } }
        public string SignalValue { get { return signalValue; } }
        public string SignalDescription { get { return signalDescription; } }
        public string AdditionalInfo { get { return additionalInfo; } }
    }

    /// <summary>The event list dispatcher of an IED.</summary>
    public partial interface IPCMEventListDispatcher
    {
        bool InitEventListHandling(IPCMNavigatorStructureObject nso, out int eventHandlingCapabilities);
        bool GetAllEventsFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events, out bool moreEventsAvailable);
        bool GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable);
        bool GetSingleEventFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry eventEntry, out bool moreEventsAvailable);
        bool ClearIEDEventBuffers(IPCMNavigatorStructureObject nso);
        bool StopEventListHandling(IPCMNavigatorStructureObject nso);
        event NewIEDEventsAvailableHandler OnNewIEDEventsAvailable;
    }

    /// <summary>Implemented by an object type that has an event list dispatcher.</summary>
    public partial interface IPCMEventListDispatcherBroker
    {
        IPCMEventListDispatcher GetEventListDispatcher(IPCMNavigatorStructureObject nso);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface
{
    /// <summary>How often the event list tool reads the events by itself.</summary>
    public enum CyclicEventReadingInterval
    {
        NOT
    }

    /// <summary>What the event list tool's window offers for an IED.</summary>
    public partial interface IPCMEVTGUISettings
    {
        bool? EnableCancelButton { get; }
        bool? EnableDeleteAllBeforeLastRead { get; }
        CyclicEventReadingInterval SetCyclicEventReadingInterval { get; }
        bool? IsUserIsAllowedToViewAuditLogEvents { get; }
    }

    /// <summary>The EVT capability of an object type: it hands the tool its GUI settings.</summary>
    public partial interface IPCMEVTCapability
    {
        IPCMEVTGUISettings GetEVTGUISettings();
    }

    /// <summary>Implemented by an object type that has an EVT capability.</summary>
    public partial interface IPCMEVTCapabilityBroker
    {
        IPCMEVTCapability GetPCMEVTCapability();
    }
}
