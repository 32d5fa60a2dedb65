// Stand-in for PCM600's tool names and the configuration data server's resync event and object lookup
// (DRAVEVIO.PCM.PCMInterfaces.IPCMTool.Name, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.CDSResyncControlsEvent,
// LookupCDSObject): a tool (e.g. ACT) that has changed an IED's configuration asks the CDS to resync and the CDS
// tells its subscribers; the CDS finds the CDS object that stands behind a navigator object's guid.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    public partial interface IPCMTool
    {
        string Name { get; }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces
{
    public delegate void CDSResyncControlsEventHandler(IPCMTool originatorTool, Guid rootObjectId);

    public partial interface IPCMConfigurationDataServer
    {
        event CDSResyncControlsEventHandler CDSResyncControlsEvent;
        ICDSObject LookupCDSObject(IPCMNavigatorStructureObject iedNso, Guid objectGuid);
    }

    public partial class ConfigurationDataServer
    {
        public event CDSResyncControlsEventHandler CDSResyncControlsEvent;
        private readonly Dictionary<Guid, Dictionary<Guid, ICDSObject>> cdsObjects = new Dictionary<Guid, Dictionary<Guid, ICDSObject>>();

        /// <summary>Records which CDS object of the IED stands behind the navigator object objectGuid.</summary>
        public void AddCDSObject(IPCMNavigatorStructureObject iedNso, Guid objectGuid, ICDSObject cdsObject)
        {
            if (!cdsObjects.ContainsKey(iedNso.GuidValue)) cdsObjects[iedNso.GuidValue] = new Dictionary<Guid, ICDSObject>();
            cdsObjects[iedNso.GuidValue][objectGuid] = cdsObject;
        }

        public ICDSObject LookupCDSObject(IPCMNavigatorStructureObject iedNso, Guid objectGuid)
        {
            Dictionary<Guid, ICDSObject> ofIed;
            ICDSObject cdsObject;
            if (iedNso == null || !cdsObjects.TryGetValue(iedNso.GuidValue, out ofIed)) return null;
            return ofIed.TryGetValue(objectGuid, out cdsObject) ? cdsObject : null;
        }

        public string Name { get { return "ConfigurationDataServer"; } }

        /// <summary>What the host does when a tool has changed the configuration of the IED rootObjectId.</summary>
        public void ResyncControls(IPCMTool originatorTool, Guid rootObjectId)
        {
            if (CDSResyncControlsEvent != null) CDSResyncControlsEvent(originatorTool, rootObjectId);
        }
    }
}
