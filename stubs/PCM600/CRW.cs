// Stand-in for PCM600's common read / common write API (DRAVEVIO.PCM.PCMInterfaces.Tools.CRW): the transaction
// dispatcher that a connectivity package hands to the host's IED explorer, its progress/report events, the
// configuration data types it transfers, the exception that stops a transaction, and the broker interface through
// which the object type hands the dispatcher out.
using System;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.CRW
{
    /// <summary>Kinds of configuration data that a common read / write transfers.</summary>
    public enum ConfigurationDataType
    {
        HWW200,
        SCL
    }

    public delegate void ProgressMessageHandler(object sender, string message, int percent);
    public delegate void ReportMessageHandler(object sender, string message);

    /// <summary>Controls the flow of a common read or common write of one IED.</summary>
    public partial interface ITransactionDispatcher
    {
        ConfigurationDataType[] BeginReadTransaction(IPCMNavigatorStructureObject nso);
        ConfigurationDataType[] BeginWriteTransaction(IPCMNavigatorStructureObject nso);
        bool CancelTransaction(IPCMNavigatorStructureObject nso);
        bool Commit(IPCMNavigatorStructureObject nso);
        void JobReady(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Progress and report messages of a common read / write.</summary>
    public partial interface IPCMCommonReadWriteEvents
    {
        event ProgressMessageHandler OnProgressMessage;
        event ReportMessageHandler OnReportMessage;
    }

    /// <summary>A tool (such as the PST) that can read an IED's data as part of a common read.</summary>
    public partial interface IPCMCommonReadWriteEnabled
    {
        void Read(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Hands out the transaction dispatcher of an IED (the object type implements it).</summary>
    public partial interface IPCMTransactionDispatcherBroker
    {
        ITransactionDispatcher GetTransactionDispatcher(IPCMNavigatorStructureObject iedNso);
    }

    /// <summary>Thrown by a transaction dispatcher to stop a common read / write.</summary>
    public partial class CommonReadWriteException : Exception
    {
        public enum ExceptionSeverity
        {
            None,
            Error
        }

        private readonly ExceptionSeverity severity;

        public CommonReadWriteException(string message, ExceptionSeverity severity) : base(message)
        {
            this.severity = severity;
        }

        public ExceptionSeverity Severity { get { return severity; } }
    }
}
