// Stand-in for PCM600's configuration data server (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces): how the host sets up the
// CDS of an IED from the CDS type data that the IED's object type hands out. The IED's type descriptor, its type system
// (housing and hardware module types registered), and the host's part when the package creates objects: a function
// block gets the signals of its type, a hardware module the channels of its type.
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces
{
    public partial class ConfigurationDataServer
    {
        /// <summary>Creates the CDS root IED of an IED object from its initialized type data.</summary>
        public CDSIED CreateIED(IPCMNavigatorStructureObject nso, IPCMCDSTypeData typeData)
        {
            CDSIED ied = new CDSIED(nso.Caption, typeData.IEDTypeDescriptor);
            CDSTypeSystem typeSystem = new CDSTypeSystem(typeData);
            foreach (ICDSTypeDescriptor housingType in Values(typeData.HousingTypes)) typeSystem.AddDescriptor(housingType);
            foreach (ICDSTypeDescriptor moduleType in Values(typeData.HardwareModuleTypes)) typeSystem.AddDescriptor(moduleType);
            ied.FunctionBlockCreated += delegate(CDSFunctionBlock fb)
            {
                foreach (ISignalType signalType in fb.GetTypeDescriptor().SignalTypeDescriptors) fb.AddSignal(signalType);
            };
            ied.HardwareModuleCreated += delegate(CDSHardwareModule module)
            {
                foreach (IChannelType channelType in module.GetTypeDescriptor().ChannelTypeDescriptors) module.AddChannel(channelType);
            };
            AddIED(nso, ied, typeSystem);
            return ied;
        }

        private static ICollection Values(Hashtable table)
        {
            return table == null ? (ICollection)new object[0] : table.Values;
        }
    }
}
