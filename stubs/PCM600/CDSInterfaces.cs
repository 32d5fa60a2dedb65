// Stand-in for PCM600's configuration data server (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.IPCMConfigurationDataServer):
// the service tool "ConfigurationDataServer" that holds, per IED, the CDS root object and the CDS type system.
// A plain in-memory implementation; Store counts the stores so that a run can see that the package stored. An IED's
// CDS is set up on first use from the CDS type data of its object type, as PCM600 loads it.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces
{
    public partial interface IPCMConfigurationDataServer : IPCMTool
    {
        IIED GetRootIEDObject(IPCMNavigatorStructureObject nso);
        ICDSTypeSystem GetCDSTypeSystem(IPCMNavigatorStructureObject nso);
        void Store(IPCMNavigatorStructureObject nso, object storeInfo);
    }

    /// <summary>In-memory configuration data server: one CDS IED and one type system per IED object.</summary>
    public partial class ConfigurationDataServer : IPCMConfigurationDataServer
    {
        private readonly Dictionary<Guid, CDSIED> ieds = new Dictionary<Guid, CDSIED>();
        private readonly Dictionary<Guid, ICDSTypeSystem> typeSystems = new Dictionary<Guid, ICDSTypeSystem>();
        private readonly Dictionary<Guid, int> storeCount = new Dictionary<Guid, int>();

        /// <summary>Sets up the CDS of an IED object: its root object and its type system.</summary>
        public void AddIED(IPCMNavigatorStructureObject nso, CDSIED ied, ICDSTypeSystem typeSystem)
        {
            ieds[nso.GuidValue] = ied;
            typeSystems[nso.GuidValue] = typeSystem;
        }

        public IIED GetRootIEDObject(IPCMNavigatorStructureObject nso)
        {
            CDSIED ied;
            if (nso == null) return null;
            if (!ieds.TryGetValue(nso.GuidValue, out ied) && nso.PCMObjectType is IPCMCDSTypeDataBroker)
            {
                // first use: the CDS of the IED from its object type's type data (once the IED has an order code)
                try
                {
                    IPCMCDSTypeData typeData = ((IPCMCDSTypeDataBroker)nso.PCMObjectType).GetCDSTypeData(nso);
                    if (typeData.InitializeTypeData(nso)) ied = CreateIED(nso, typeData);
                }
                catch (Exception)
                {
                    ied = null;
                }
            }
            return ied;
        }

        public ICDSTypeSystem GetCDSTypeSystem(IPCMNavigatorStructureObject nso)
        {
            ICDSTypeSystem ts;
            return nso != null && typeSystems.TryGetValue(nso.GuidValue, out ts) ? ts : null;
        }

        public void Store(IPCMNavigatorStructureObject nso, object storeInfo)
        {
            int n;
            storeCount.TryGetValue(nso.GuidValue, out n);
            storeCount[nso.GuidValue] = n + 1;
        }

        /// <summary>How often the CDS of an IED object has been stored.</summary>
        public int StoreCount(IPCMNavigatorStructureObject nso)
        {
            int n;
            return storeCount.TryGetValue(nso.GuidValue, out n) ? n : 0;
        }
    }
}
