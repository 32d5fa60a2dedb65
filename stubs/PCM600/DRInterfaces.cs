// Stand-in for PCM600's disturbance recorder tool API (DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces): the DR
// dispatcher that a connectivity package implements, the brokers through which the object type hands it out, and the
// handlers of its events. Interfaces and delegates only, written from the package's implementation and callers.
using System.Collections;
using System.Data;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces
{
    public delegate void ClearLEDsHandler(IPCMNavigatorStructureObject nso);
    public delegate void DeleteRecordingHandler(IPCMNavigatorStructureObject nso);
    /// <summary>Raised when recordings were uploaded; the string names the uploaded recording.</summary>
    public delegate void UploadIEDRecordingHandler(IPCMNavigatorStructureObject nso, string recordingName);
    public delegate void ExecuteManualTrigHandler(IPCMNavigatorStructureObject nso);
    public delegate void ReadRecordingsStatusEventHandler(IPCMNavigatorStructureObject nso, string status);

    /// <summary>The DR dispatcher: counts, lists, uploads and deletes the disturbance recordings of an IED.</summary>
    public partial interface IPCMDRDispatcher
    {
        bool IsNumberOfRecordingsAvailable(IPCMNavigatorStructureObject nsoSelectedObject);
        int GetNumberOfRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ref bool boolPossiblyMore);
        DataTable GetAvailableRecordingsData(IPCMNavigatorStructureObject nsoSelectedObject);
        bool IsUploadIEDRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject);
        void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds, string strSavePath);
        void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, string strSavePath);
        bool IsDeleteRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject);
        void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds);
        void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject);
        bool IsClearLEDsPossible(IPCMNavigatorStructureObject nsoSelectedObject);
        void ClearLEDs(IPCMNavigatorStructureObject nsoSelectedObject);
        bool IsExecuteManualTrigPossible(IPCMNavigatorStructureObject nsoSelectedObject);
        void ExecuteManualTrig(IPCMNavigatorStructureObject nsoSelectedObject);
        bool IsMapFileAvailable(IPCMNavigatorStructureObject nsoSelectedObject);
        string GetMapFile(IPCMNavigatorStructureObject nsoSelectedObject);

        event ClearLEDsHandler onClearLEDs;
        event DeleteRecordingHandler onDeleteRecording;
        event UploadIEDRecordingHandler onUploadIEDRecording;
        event ExecuteManualTrigHandler OnExecuteManualTrig;
    }

    /// <summary>Second version: the host binds the dispatcher to its IED before the other calls.</summary>
    public partial interface IPCMDRDispatcher_v2 : IPCMDRDispatcher
    {
        void InitializeDRConn(IPCMNavigatorStructureObject nso);
        event ReadRecordingsStatusEventHandler ReadRecordingsStatusEvent;
    }

    /// <summary>Implemented by an object type that has a DR dispatcher.</summary>
    public partial interface IPCMDRDispatcherBroker
    {
        IPCMDRDispatcher GetDRDispatcher();
    }

    /// <summary>Second version: the dispatcher for a given IED.</summary>
    public partial interface IPCMDRDispatcherBroker_V2
    {
        IPCMDRDispatcher GetDRDispatcher(IPCMNavigatorStructureObject nsoObject);
    }
}
