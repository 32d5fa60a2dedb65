// Stand-in for PCM600's communication management service (DRAVEVIO.PCM.Communication.PCMCommManagementService):
// the service tool "PCMCommManagementService" that restarts the OPC server of an OPC station. It keeps the
// stations it was asked to restart, so that a run can see them.
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.Communication
{
    public partial class PCMCommManagementService : IPCMTool
    {
        private readonly List<IPCMNavigatorStructureObject> restarted = new List<IPCMNavigatorStructureObject>();

        public string Name { get { return "PCMCommManagementService"; } }

        /// <summary>The OPC stations restarted so far, oldest first.</summary>
        public List<IPCMNavigatorStructureObject> Restarted { get { return restarted; } }

        public void RestartOPCServer(IPCMNavigatorStructureObject opcStationNso)
        {
            restarted.Add(opcStationNso);
        }
    }
}
