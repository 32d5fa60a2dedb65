// Stand-in for PCM600's project data server (DRAVEVIO.PCM.Data.ProjectDataServer, DRAVEVIO.PCM.Data.Events): the
// service behind IPCMKernel.ProjectDataServer that tells tools and object types when a project was opened or closed.
using System;

namespace DRAVEVIO.PCM.Data.Events
{
    public partial class ProjectOpenedPostEventArgs : EventArgs
    {
        private readonly string projectName;

        public ProjectOpenedPostEventArgs(string projectName) { this.projectName = projectName; }

        public string ProjectName { get { return projectName; } }
    }

    public partial class ProjectClosedPostEventArgs : EventArgs
    {
        private readonly string projectName;

        public ProjectClosedPostEventArgs(string projectName) { this.projectName = projectName; }

        public string ProjectName { get { return projectName; } }
    }

    public delegate void ProjectOpenedPostEventHandler(ProjectOpenedPostEventArgs e);
    public delegate void ProjectClosedPostEventHandler(object sender, ProjectClosedPostEventArgs e);
}

namespace DRAVEVIO.PCM.Data
{
    using DRAVEVIO.PCM.Data.Events;

    /// <summary>The project data server: raises its events after a project was opened or closed.</summary>
    public partial class ProjectDataServer
    {
        private string openProjectName;

        public event ProjectOpenedPostEventHandler OpenProjectPostEvent;
        public event ProjectClosedPostEventHandler CloseProjectPostEvent;

        public string OpenProjectName { get { return openProjectName; } }

        /// <summary>What the host does when the user opens a project.</summary>
        public void OpenProject(string projectName)
        {
            openProjectName = projectName;
            if (OpenProjectPostEvent != null) OpenProjectPostEvent(new ProjectOpenedPostEventArgs(projectName));
        }

        /// <summary>What the host does when the user closes the open project.</summary>
        public void CloseProject()
        {
            string name = openProjectName;
            OnCloseProjectPre(name);
            openProjectName = null;
            if (CloseProjectPostEvent != null) CloseProjectPostEvent(this, new ProjectClosedPostEventArgs(name));
        }
    }
}
