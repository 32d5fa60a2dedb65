// Stand-in for PCM600's signal monitoring tool API (DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces): the
// dispatcher interface that a connectivity package implements, and the page / module / channel / signal / state
// objects that the host and the dispatcher hand each other, with the events the dispatcher raises.
// Plain classes that keep what is set. Members that the package sets both as text and as numbers are object.
using System;
using System.Drawing;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
    /// <summary>How values are shown: as read (basic) or on the primary side.</summary>
    public enum ValueMode
    {
        basic,
        primary
    }

    public enum ChannelType
    {
        Analog,
        Binary,
        OutputBinary,
        Input,
        Output,
        Default
    }

    /// <summary>One page of the monitoring tool: a number, a name and the modules it shows.</summary>
    public partial class Page
    {
        private string name;
        private int number;
        private Module[] modules;

        public string Name { get { return name; } set { name = value; } }
        public int Number { get { return number; } set { number = value; } }
        public Module[] Modules { get { return modules; } set { modules = value; } }
    }

    /// <summary>A module (hardware module or function) holding channels.</summary>
    public partial class Module
    {
        private string name;
        private string type;
        private string slot;
        private object configReference;
        private Channel[] channels = new Channel[0];

        public Module() { }

        public Module(string name) { this.name = name; }

        public string Name { get { return name; } set { name = value; } }
        public string Type { get { return type; } set { type = value; } }
        public string Slot { get { return slot; } set { slot = value; } }
        public object ConfigReference { get { return configReference; } set { configReference = value; } }
        public Channel[] Channels { get { return channels; } set { channels = value; } }
    }

    /// <summary>A channel of a module, holding its signals.</summary>
    public partial class Channel
    {
        private Module parent;
        private int number;
        private ChannelType type;
        private bool isReferenceChannel;
        private string name;
        private Signal[] signals = new Signal[0];

        public Channel() { }

        public Channel(Module parent, int number, ChannelType type, bool isReferenceChannel, string name)
        {
            this.parent = parent;
            this.number = number;
            this.type = type;
            this.isReferenceChannel = isReferenceChannel;
            this.name = name;
        }

        public Module Parent { get { return parent; } set { parent = value; } }
        public int Number { get { return number; } set { number = value; } }
        public ChannelType Type { get { return type; } set { type = value; } }
        public bool IsReferenceChannel { get { return isReferenceChannel; } set { isReferenceChannel = value; } }
        public string Name { get { return name; } set { name = value; } }
        public Signal[] Signals { get { return signals; } set { signals = value; } }
    }

    /// <summary>One predefined state of a signal (value, text and how its LED shows).</summary>
    public partial class SignalState
    {
        private object id;
        private string description;
        private bool activateLED;
        private bool blinkingLED;
        private bool hasPredefinedColor;
        private Color stateColor = Color.Gray;

        public object ID { get { return id; } set { id = value; } }
        public string Description { get { return description; } set { description = value; } }
        public bool ActivateLED { get { return activateLED; } set { activateLED = value; } }
        public bool BlinkingLED { get { return blinkingLED; } set { blinkingLED = value; } }
        public bool HasPredefinedColor { get { return hasPredefinedColor; } set { hasPredefinedColor = value; } }
        public Color StateColor { get { return stateColor; } set { stateColor = value; } }
    }

    /// <summary>A monitored signal: its address (ConfigReference), value, unit, range, format and forcing state.</summary>
    public partial class Signal
    {
        private string name;
        private Channel parent;
        private object configReference;
        private object value;
        private string unit;
        private object type;
        private object rangeMin;
        private object rangeMax;
        private int numberOfDigits;
        private int numberOfDigitsAfterComma;
        private bool isValid;
        private bool isForced;
        private bool isForcingPossible;
        private SignalState[] signalPredefinedStates;
        private SignalState currentSignalState;

        public Signal() { }

        public Signal(string name, Channel parent, string configReference)
        {
            this.name = name;
            this.parent = parent;
            this.configReference = configReference;
        }

        public string Name { get { return name; } set { name = value; } }
        public Channel Parent { get { return parent; } set { parent = value; } }
        public object ConfigReference { get { return configReference; } set { configReference = value; } }
        public object Value { get { return value; } set { this.value = value; } }
        public string Unit { get { return unit; } set { unit = value; } }
        public object Type { get { return type; } set { type = value; } }
        public object RangeMin { get { return rangeMin; } set { rangeMin = value; } }
        public object RangeMax { get { return rangeMax; } set { rangeMax = value; } }
        public int NumberOfDigits { get { return numberOfDigits; } set { numberOfDigits = value; } }
        public int NumberOfDigitsAfterComma { get { return numberOfDigitsAfterComma; } set { numberOfDigitsAfterComma = value; } }
        public bool IsValid { get { return isValid; } set { isValid = value; } }
        public bool IsForced { get { return isForced; } set { isForced = value; } }
        public bool IsForcingPossible { get { return isForcingPossible; } set { isForcingPossible = value; } }
        public SignalState[] SignalPredefinedStates { get { return signalPredefinedStates; } set { signalPredefinedStates = value; } }
        public SignalState CurrentSignalState { get { return currentSignalState; } set { currentSignalState = value; } }
    }

    /// <summary>New values were read: the modules that hold them.</summary>
    public partial class UpdatedValuesEventArgs : EventArgs
    {
        private readonly Module[] modules;

        public UpdatedValuesEventArgs(Module[] modules) { this.modules = modules; }

        public Module[] Modules { get { return modules; } }
    }

    /// <summary>A critical error of the dispatcher, with its text.</summary>
    public partial class CriticalErrorReportEventArgs : EventArgs
    {
        private readonly string message;

        public CriticalErrorReportEventArgs(string message) { this.message = message; }

        public string Message { get { return message; } }
    }

    public delegate void CriticalErrorReportHandler(CriticalErrorReportEventArgs e);
    public delegate void DeviceOnlineHandler();
    public delegate void DeviceOfflineHandler();
    public delegate void NewValuesAvailableHandler(UpdatedValuesEventArgs e);

    /// <summary>What the monitoring tool calls on a package's dispatcher: start and stop a session, build the pages,
    /// poll values, reference channel, refresh rate, value mode, forcing of single signals.</summary>
    public partial interface IPCMSignalMonitoringDispatcher
    {
        event CriticalErrorReportHandler OnCriticalErrorReport;
        event DeviceOnlineHandler OnDeviceOnline;
        event NewValuesAvailableHandler OnNewValuesAvailable;
        event DeviceOfflineHandler OnDeviceOffline;

        bool InitSignalMonitoringHandling(IPCMNavigatorStructureObject nso);
        bool StopSignalMonitoringHandling(IPCMNavigatorStructureObject nso);
        bool GetPagesAndDefaultConfiguration(IPCMNavigatorStructureObject nso, ref Page[] Pages, ref ValueMode defaultValueMode, ref int monitoringCapability, ref bool isDeviceOnline);
        bool SetValuesToBeMonitored(Module[] valuesToBeMonitored);
        bool GetSignalValues(ref Module[] allSignalSupervised);
        bool GetCurrentValueMode(ref ValueMode valueMode);
        bool ChangeValueMode(ValueMode valueMode);
        bool ChangeReferenceChannel(ref Channel channel);
        bool GetCurrentReferenceChannel(ref Channel channel);
        bool SetRefreshingRate(ref double milliseconds);
        bool GetRefreshingRateBoundaries(ref double minRateInMillisecond, ref double maxRateInMillisecond);
        bool ForceSignalValue(ref Signal signal);
        bool UnForceSignalValue(ref Signal signal);
        bool UnforceAll(ref Module[] fullSpectrum);
    }

    /// <summary>Version 1.5 of the dispatcher: forcing in a transaction, several signals at once.</summary>
    public partial interface IPCMSignalMonitoringDispatcher_v15 : IPCMSignalMonitoringDispatcher
    {
        bool BeginForcingTransaction(IPCMNavigatorStructureObject nso);
        bool EndForcingTransaction(IPCMNavigatorStructureObject nso);
        bool ForceMultipleSignalValue(ref Signal[] signals);
        bool UnForceMultipleSignalValue(ref Signal[] signals);
    }
}
