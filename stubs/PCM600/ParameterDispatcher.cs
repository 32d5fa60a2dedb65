// Stand-in for PCM600's parameter setting tool API (DRAVEVIO.PCM.PCMInterfaces.Tools.PST): the parameter dispatcher
// interface that the package's ParameterDispatcher implements and the host calls (session, read and write jobs,
// setting groups), the delegates of its events, and the exception with which BeginSession refuses a session.
using System;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.PST
{
    /// <summary>Raised when a parameter job is ready: its status and the parameters with their values.</summary>
    public delegate void ParameterJobReadyEventHandler(ParameterJobStatus status, PCMParameterDescription[] description);

    /// <summary>Raised when the status of a parameter job changes: index of the parameter and number of parameters.</summary>
    public delegate void ParameterJobStatusEventHandler(ParameterJobStatus status, PCMParameterDescription[] description, int index, int count);

    /// <summary>Raised when the active setting group of the IED has changed.</summary>
    public delegate void SettingGroupSelectionEventHandler();

    /// <summary>Thrown by BeginSession when no session can be started (IED offline, wrong protocol, cancelled).</summary>
    public partial class BeginSessionCancelledException : Exception
    {
        public BeginSessionCancelledException()
        {
        }

        public BeginSessionCancelledException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The parameter dispatcher of an IED, interface version 3.</summary>
    public partial interface IPCMParameterDispatcher_v13 : IPCMParameterDispatcher, IDisposable
    {
        event ParameterJobReadyEventHandler ParameterJobReadyEvent;
        event ParameterJobStatusEventHandler ParameterJobStatusEvent;
        event SettingGroupSelectionEventHandler SettingGroupChanged;

        bool SilentMode { get; set; }

        void BeginSession(IPCMNavigatorStructureObject nso);
        void EndSession();
        void Exit();

        void StartParameterReadJob(PCMParameterDescription[] description, ParameterJobControl jobControl);
        void StartParameterReadJob(PCMParameterDescription[] description, ParameterJobControl jobControl, IEditedParameter[] parameterList);
        void StartParameterWriteJob(PCMParameterDescription[] description, ParameterJobControl jobControl);
        void StartParameterWriteJob(PCMParameterDescription[] description, ParameterJobControl jobControl, IEditedParameter[] parameterList);
        void StopParameterJob();
        void SkipParameterJob();
        void RetryParameterJob();

        int GetActiveSettingGroup(IPCMNavigatorStructureObject nso);
        bool HasSettingGroups(IPCMNavigatorStructureObject nso);
        int SettingGroupsInUse();
        bool HasFunctionSpecificSettingGroups();
        PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso);
    }
}
