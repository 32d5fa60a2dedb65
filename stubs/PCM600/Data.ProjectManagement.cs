// Stand-in for PCM600's project management API (DRAVEVIO.PCM.Data.IProjectManagement, DRAVEVIO.PCM.Data.Events):
// the project data server tells its subscribers that the open project is about to close.
using System;

namespace DRAVEVIO.PCM.Data.Events
{
    public partial class ProjectClosedPreEventArgs : EventArgs
    {
        private readonly string projectName;

        public ProjectClosedPreEventArgs(string projectName) { this.projectName = projectName; }

        public string ProjectName { get { return projectName; } }
    }

    public delegate void ProjectClosedPreEventHandler(object sender, ProjectClosedPreEventArgs e);
}

namespace DRAVEVIO.PCM.Data
{
    using DRAVEVIO.PCM.Data.Events;

    public partial interface IProjectManagement
    {
        event ProjectClosedPreEventHandler CloseProjectPreEvent;
    }

    public partial class ProjectDataServer : IProjectManagement
    {
        public event ProjectClosedPreEventHandler CloseProjectPreEvent;

        /// <summary>Raised by CloseProject before the project closes.</summary>
        private void OnCloseProjectPre(string projectName)
        {
            if (CloseProjectPreEvent != null) CloseProjectPreEvent(this, new ProjectClosedPreEventArgs(projectName));
        }
    }
}
