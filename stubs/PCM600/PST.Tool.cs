// Stand-in for PCM600's parameter setting tool (PST) as a package reaches it through the tool descriptor "PST"
// (IPCMCommonReadWriteEnabled, IPCMCommonReadWriteEvents): Read reads the parameters that the parameter data server
// holds for an IED and its objects from the IED, through the IED object type's parameter dispatcher, stores the values
// read and reports its progress.
using System;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.PST
{
    public partial class ParameterSettingTool : IPCMCommonReadWriteEnabled, IPCMCommonReadWriteEvents
    {
        public event ProgressMessageHandler OnProgressMessage;
        public event ReportMessageHandler OnReportMessage;

        public void Read(IPCMNavigatorStructureObject nso)
        {
            ParameterDataServer server = (ParameterDataServer)nso.Kernel.GetServiceTool("ParameterDataServer");
            List<IEditedParameter> parameters = server == null ? new List<IEditedParameter>() : server.GetParameters(nso);
            if (OnProgressMessage != null) OnProgressMessage(this, "Reading " + parameters.Count + " parameters of " + nso.Caption, 0);
            ParameterJobStatus result = ParameterJobStatus.Finished;
            if (parameters.Count > 0)
            {
                IPCMParameterDispatcher_v13 dispatcher = (IPCMParameterDispatcher_v13)((IPCMParameterDispatcherBrokerWithIedNso)nso.PCMObjectType).GetParameterDispatcher(nso);
                List<PCMParameterDescription> descriptions = new List<PCMParameterDescription>();
                foreach (IEditedParameter p in parameters) descriptions.Add(new PCMParameterDescription(p.TypeData.NativeName));
                ManualResetEvent ready = new ManualResetEvent(false);
                PCMParameterDescription[] values = null;
                ParameterJobReadyEventHandler onReady = delegate(ParameterJobStatus status, PCMParameterDescription[] description)
                {
                    result = status;
                    values = description;
                    ready.Set();
                };
                dispatcher.ParameterJobReadyEvent += onReady;
                try
                {
                    dispatcher.BeginSession(nso);
                    dispatcher.StartParameterReadJob(descriptions.ToArray(), ParameterJobControl.Default, parameters.ToArray());
                    if (!ready.WaitOne(60000)) result = ParameterJobStatus.Failed;
                    dispatcher.EndSession();
                }
                finally
                {
                    dispatcher.ParameterJobReadyEvent -= onReady;
                }
                for (int i = 0; values != null && i < values.Length && i < parameters.Count; i++)
                    if (values[i].Value != null)
                    {
                        parameters[i].SetValue(values[i].Value);
                        parameters[i].Save();
                    }
            }
            if (OnReportMessage != null) OnReportMessage(this, "Reading parameters of " + nso.Caption + ": " + result);
        }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
    public partial class ParameterDataServer
    {
        /// <summary>The parameters of an object and of the objects below it.</summary>
        public List<IEditedParameter> GetParameters(IPCMNavigatorStructureObject nso)
        {
            List<IEditedParameter> all = new List<IEditedParameter>();
            Dictionary<string, EditedParameter> ofOwner;
            if (parameters.TryGetValue(nso, out ofOwner))
                foreach (EditedParameter p in ofOwner.Values) all.Add(p);
            foreach (IPCMNavigatorStructureObject child in nso.GetAllNodesOnObject())
                all.AddRange(GetParameters(child));
            return all;
        }
    }
}
