// Stand-in for PCM600's object type API (DRAVEVIO.PCM.PCMInterfaces and its Tools, Communication, Connectivity
// namespaces, DRAVEVIO.PCM.ObjectTypes): the interfaces that a connectivity package's object type implements
// and through which the host reaches it (identity, hooks, localization, brokers of the dispatchers), the verbs
// and document verbs it hands back, and the attributes of its property grid. Written from REM601ObjectType (008).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    /// <summary>Phase of a hook call.</summary>
    public enum HookPhase
    {
        Pre = 0,
        Post,
        AfterCommit,
        AfterModifiedHierarchy
    }

    /// <summary>Property label taken from a resource table of the object type.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public partial class GlobalizedPropertyAttribute : Attribute
    {
        private readonly string name;
        private string table = string.Empty;

        public GlobalizedPropertyAttribute(string name) { this.name = name; }

        public string Name { get { return name; } }
        public string Table { get { return table; } set { table = value; } }
    }

    /// <summary>Marks a property whose content the host appends to its own (e.g. object tools).</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public partial class PCMPropertyAppendContentAttribute : Attribute
    {
        private readonly bool append;

        public PCMPropertyAppendContentAttribute(bool append) { this.append = append; }

        public bool Append { get { return append; } }
    }

    public delegate void PCMVerbEventHandler(object sender, PCMVerbEventArgs e);

    /// <summary>Arguments of a verb event: the object on which the verb was chosen.</summary>
    public partial class PCMVerbEventArgs : EventArgs
    {
        private readonly IPCMNavigatorStructureObject nso;

        public PCMVerbEventArgs(IPCMNavigatorStructureObject nso) { this.nso = nso; }

        public IPCMNavigatorStructureObject Nso { get { return nso; } }
    }

    /// <summary>A context-menu command of an object, with optional sub-verbs.</summary>
    public partial class PCMVerb
    {
        private string text;
        private bool isChecked;
        private object tag;
        private readonly PCMVerbCollection pcmVerbs = new PCMVerbCollection();

        public PCMVerb(string text) { this.text = text; }

        public event PCMVerbEventHandler Click;
        public event PCMVerbEventHandler Popup;

        public string Text { get { return text; } set { text = value; } }
        public bool Checked { get { return isChecked; } set { isChecked = value; } }
        public object Tag { get { return tag; } set { tag = value; } }
        public PCMVerbCollection PCMVerbs { get { return pcmVerbs; } }

        /// <summary>What the host does when the user chooses the verb.</summary>
        public void PerformClick(IPCMNavigatorStructureObject nso)
        {
            if (Click != null) Click(this, new PCMVerbEventArgs(nso));
        }

        /// <summary>What the host does when the verb's submenu opens.</summary>
        public void PerformPopup(IPCMNavigatorStructureObject nso)
        {
            if (Popup != null) Popup(this, new PCMVerbEventArgs(nso));
        }
    }

    /// <summary>The host's SCL import tool (tool descriptor "SCLImport").</summary>
    public partial interface ISCLImport
    {
        void Import(string fileName, string iedName, IPCMNavigatorStructureObject nso);
    }

    /// <summary>Import and export of SCL files for an object (the SCL handler tool and the object type).</summary>
    public partial interface IPCMSCLHandler
    {
        void ImportSCL(IPCMNavigatorStructureObject nso);
        void ImportSCL(IPCMNavigatorStructureObject nso, string fileName);
        void ExportSCL(IPCMNavigatorStructureObject nso);
        void ExportSCL(IPCMNavigatorStructureObject nso, string fileName);
        void ExportSCL(IPCMNavigatorStructureObject nso, string fileName, bool includePrivateSectionsInExport);
    }

    public partial interface IPCMObjectType
    {
        string Caption { get; }
        string Location { get; }
        string Group { get; }
        System.Drawing.Image Icon { get; }
        bool Visible { get; }
        bool ParentControlByNameEnabled { get; }
        bool ParentControlByTypeEnabled { get; }
        string[] ObjectTools { get; }
        void Initialize(IPCMKernel kernel);
        string[] GetAcceptedParentsByName(DataStructureType dst);
        DataStructureObjectType[] GetAcceptedParentsByType(DataStructureType dst);
    }

    public partial interface IPCMObjectType_v2 : IPCMObjectType
    {
        object GetProperties(IPCMNavigatorStructureObject nso);
        void InitializePropertyAttributes(IDataStructureObject dso, IPCMObjectType objectType);
    }

    public partial interface IPCMObjectType_v3 : IPCMObjectType_v2
    {
        string[] GetObjectTools(IPCMNavigatorStructureObject nso);
        string GetMemberObjectType(IPCMNavigatorStructureObject nso);
    }

    /// <summary>v4 inherits v3.</summary>
    public partial interface IPCMObjectType_v4 : IPCMObjectType_v3
    {
        string[] GetNonSupportedGenericObjectTools(IPCMNavigatorStructureObject nso);
    }

    /// <summary>What the project explorer allows on an object of the type.</summary>
    public partial interface IPCMProjectExplorerControl
    {
        bool IsCaptionChangeAllowed(IPCMNavigatorStructureObject nso);
        bool IsCopyAllowed(IPCMNavigatorStructureObject nso);
        bool IsDeleteAllowed(IPCMNavigatorStructureObject nso);
        bool IsMoveAllowed(IPCMNavigatorStructureObject nso);
    }

    public partial interface IPCMProjectExplorerControl_v2 : IPCMProjectExplorerControl
    {
        bool IsDescriptionPropertyChangeAllowed(IPCMNavigatorStructureObject nso);
        bool IsTechnicalKeyPropertyChangeAllowed(IPCMNavigatorStructureObject nso);
        bool IsExportMenuVisible(IPCMNavigatorStructureObject nso);
        bool IsImportMenuVisible(IPCMNavigatorStructureObject nso);
        bool IsCreateTemplateMenuVisible(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Hooks that the host calls when objects of the structures change.</summary>
    public partial interface IPCMStructureHooks
    {
        void ObjectCaptionChange(IPCMNavigatorStructureObject selectedNso, string currentCaption, string newCaption);
        void ObjectCopy(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject newParentNso, IPCMNavigatorStructureObject newNso, HookPhase phase);
        void ObjectCreate(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject newNso, HookPhase phase);
        void ObjectDelete(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject sentencedToDeathNso, HookPhase phase);
        void ObjectInsert(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject targetParentNso, IPCMNavigatorStructureObject insertNso, HookPhase phase);
        void ObjectMove(IPCMNavigatorStructureObject toBeMovedNso, IPCMNavigatorStructureObject sourceParentNso, IPCMNavigatorStructureObject targetParentNso, HookPhase phase);
        void PropertyChange(string propertyTableName, string propertyName, object oldPropertyValue, object newPropertyValue, IPCMNavigatorStructureObject selectedNso);
    }

    /// <summary>Hooks that the host calls when projects change.</summary>
    public partial interface IPCMProjectHooks
    {
        void ProjectOpen(string serverName, string projectName, string projectGuidValue, HookPhase phase);
        void ProjectClose(string serverName, string projectName, string projectGuidValue, HookPhase phase);
        void ProjectCreate(string serverName, string projectName, string projectGuidValue, HookPhase phase);
        void ProjectDelete(string serverName, string projectName, string projectGuidValue, HookPhase phase);
        void ProjectCopy(string sourceServerName, string sourceProjectName, string sourceProjectGuidValue, string targetServerName, string targetProjectName, string targetProjectGuidValue, HookPhase phase);
        void ProjectMove(string sourceServerName, string targetServerName, string projectName, string projectGuidValue, HookPhase phase);
        void ProjectExport(string dataLocation, string serverName, string projectName, string projectGuidValue);
        void ProjectImport(string dataLocation, string serverName, string projectName, string projectGuidValue);
    }

    public partial interface IPCMIedOnlineHelp
    {
        string GetIedHelpFile(CultureInfo currentCulture, Terminology symbolStandard);
    }

    /// <summary>Localized strings of the object type.</summary>
    public partial interface IPCMLocalization
    {
        string GetString(string name, CultureInfo currentCulture, Terminology symbolStandard);
    }

    public partial interface IPCMLocalization_v2 : IPCMLocalization
    {
        List<PCMCultureInfo> GetSupportedCultures();
    }

    public partial interface IPCMLocalization_v3 : IPCMLocalization_v2
    {
        string GetString(string name, CultureInfo currentCulture, Terminology symbolStandard, IPCMNavigatorStructureObject iedNso);
        List<PCMCultureInfo> GetSupportedCultures(IPCMNavigatorStructureObject iedNso);
    }

    /// <summary>Template folders of an object type.</summary>
    public partial interface IPCMTemplateBroker
    {
        List<string> GetTemplateFolders(IPCMObjectType objectType);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools
{
    /// <summary>A document that the host offers to open for an object.</summary>
    public partial class PCMDocumentVerb
    {
        private readonly string caption;
        private readonly string documentPath;

        public PCMDocumentVerb(string caption, string documentPath)
        {
            this.caption = caption;
            this.documentPath = documentPath;
        }

        public string Caption { get { return caption; } }
        public string DocumentPath { get { return documentPath; } }
    }

    public partial class PCMDocumentVerbCollection : List<PCMDocumentVerb>
    {
    }

    public partial interface IPCMDocumentViewer
    {
        PCMDocumentVerbCollection GetDocumentVerbs(IPCMNavigatorStructureObject nso);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.PST
{
    /// <summary>The parameter dispatcher of an IED (the package's ParameterDispatcher implements it).</summary>
    public partial interface IPCMParameterDispatcher
    {
    }

    /// <summary>Interface versions of the parameter dispatcher.</summary>
    public enum IPCMParameterDispatcherInterfaceVersion
    {
        Version3 = 3
    }

    public partial interface IPCMParameterDispatcherBrokerWithIedNso
    {
        IPCMParameterDispatcher GetParameterDispatcher(IPCMNavigatorStructureObject nso);
    }

    public partial interface IPCMParameterDispatcherInterfaceVersionBroker
    {
        IPCMParameterDispatcherInterfaceVersion GetSelectedIPCMParameterDispatcherInterfaceVersion();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
    /// <summary>The object type reads the IEC 61850 name from the type data of any version.</summary>
    public partial interface IParameterTypeData
    {
        string IEC61850Name { get; set; }
    }

    /// <summary>Interface versions of the parameter type data.</summary>
    public enum ParameterTypeDataInterfaceVersion
    {
        Version3 = 3
    }

    /// <summary>Parameter type data and menus of an object (PST).</summary>
    public partial interface IPCMParameterTypeDataBroker
    {
        IParameterTypeData[] GetParameters(IPCMNavigatorStructureObject nso);
        IParameterMenu GetMenu(IPCMNavigatorStructureObject nso);
    }

    public partial interface IPCMParameterTypeDataInterfaceVersionBroker
    {
        ParameterTypeDataInterfaceVersion GetSelectedInterfaceVersion(IPCMNavigatorStructureObject nso);
    }
}

namespace DRAVEVIO.PCM.ObjectTypes
{
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

    /// <summary>Parameters of the logical nodes for the communication tools.</summary>
    public partial interface IPCMParameterForCommunicationBroker
    {
        IParameterTypeData[] GetParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory);
    }

    public partial interface IPCMGetLanguageMappedParameterDataBroker
    {
        IParameterTypeData[] GetLanguageMappedParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory);
        IParameterMenu GetLanguageMappedMenusForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory);
    }

    public partial interface IPCMMenuForCommunicationBroker
    {
        IParameterMenu GetMenusForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    public enum FileTransferType
    {
        EventFilesOnly = 1
    }

    public enum ParameterAccessType
    {
        ReadAllParameters = 1
    }

    public enum IEDHealthStatus
    {
        NotSupported = 0,
        Good
    }

    /// <summary>A communication port of a protocol.</summary>
    public partial class PCMCommunicationPortDefinition_v2
    {
    }

    /// <summary>A protocol that an object type supports.</summary>
    public partial class PCMProtocolDefinition_v2
    {
        private readonly string name;
        private readonly int priority;
        private readonly string version;
        private readonly FileTransferType fileTransfer;
        private readonly ParameterAccessType parameterAccess;
        private readonly PCMCommunicationPortDefinition_v2[] ports;
        private readonly bool isDefault;
        private readonly int flags;

        public PCMProtocolDefinition_v2(string name, int priority, string version, FileTransferType fileTransfer, ParameterAccessType parameterAccess, PCMCommunicationPortDefinition_v2[] ports, bool isDefault, int flags)
        {
            this.name = name;
            this.priority = priority;
            this.version = version;
            this.fileTransfer = fileTransfer;
            this.parameterAccess = parameterAccess;
            this.ports = ports;
            this.isDefault = isDefault;
            this.flags = flags;
        }

        public string Name { get { return name; } }
        public int Priority { get { return priority; } }
        public string Version { get { return version; } }
        public FileTransferType FileTransfer { get { return fileTransfer; } }
        public ParameterAccessType ParameterAccess { get { return parameterAccess; } }
        public PCMCommunicationPortDefinition_v2[] Ports { get { return ports; } }
        public bool IsDefault { get { return isDefault; } }
        public int Flags { get { return flags; } }
    }

    public partial interface IPCMCommunicationMode_v2
    {
        PCMProtocolDefinition_v2[] SupportedProtocols { get; }
    }

    public partial interface IPCMIEDConnectionStatus
    {
        bool GetConnectionStatus(IPCMNavigatorStructureObject nso);
        IEDHealthStatus GetIEDHealth(IPCMNavigatorStructureObject nso);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
    /// <summary>The signal monitoring dispatcher (the package's SignalMonitoringDispatcher implements it).</summary>
    public partial interface IPCMSignalMonitoringDispatcher
    {
    }

    public partial interface IPCMSignalMonitoringDispatcherBroker
    {
        IPCMSignalMonitoringDispatcher GetSignalMonitoringDispatcher();
    }
}

namespace DRAVEVIO.PCM.PCMConfigurationWizard
{
    using DRAVEVIO.PCM.PCMInterfaces;

    /// <summary>A package's configuration wizard (the package's ConfigurationWizard implements it).</summary>
    public partial interface IPCMConfigurationWizard
    {
    }

    /// <summary>Hands the host the package's configuration wizard and imports the file it produced.</summary>
    public partial interface IPCMConfigurationWizardBroker
    {
        IPCMConfigurationWizard GetConfigurationWizard();
        void ImportConfigurationFromWizard(IPCMNavigatorStructureObject nso, string fileName);
    }
}

namespace DRAVEVIO.PCM.Data.EnumTypes
{
    /// <summary>Data server kinds. The time synchronisation of the object type passes WSDataServer to
    /// CommunicationHelper.ReadParameter as the function code with which the package reads holding registers (4).</summary>
    public enum DataServerType
    {
        WSDataServer = 4
    }
}
