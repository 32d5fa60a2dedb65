// Stand-in for PCM600's communication management tool objects (DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces): the master
// and signal objects of a CMT export, each signal naming the object type of its IED. Plain lists.
using System.Collections.Generic;

namespace DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces
{
    /// <summary>The base signal of a CMT signal: names the object type of the IED it belongs to.</summary>
    public partial class CMTBaseSignal
    {
        private string pcmObjectTypeForThis;

        public string PcmObjectTypeForThis { get { return pcmObjectTypeForThis; } set { pcmObjectTypeForThis = value; } }
    }

    public partial interface ICMTSignalObject
    {
        CMTBaseSignal BaseSignal { get; }
    }

    public partial interface ICMTMasterObject
    {
    }

    public partial class CMTMasterObject : ICMTMasterObject
    {
    }

    public partial class CMTSignalObject : ICMTSignalObject
    {
        private readonly CMTBaseSignal baseSignal = new CMTBaseSignal();
        private IPCMObjectType cmtObjectType;

        public CMTBaseSignal BaseSignal { get { return baseSignal; } }
        public IPCMObjectType CMTObjectType { get { return cmtObjectType; } set { cmtObjectType = value; } }
    }

    /// <summary>The masters and signals of a CMT export.</summary>
    public partial class CMTObjects
    {
        private readonly List<ICMTMasterObject> masters = new List<ICMTMasterObject>();
        private readonly List<CMTSignalObject> signals = new List<CMTSignalObject>();

        public List<ICMTMasterObject> CMTMasterObjectCollection { get { return masters; } }
        public List<CMTSignalObject> CMTSignalObjectCollection { get { return signals; } }
    }
}
