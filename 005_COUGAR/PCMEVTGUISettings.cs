/*
 * Supplies fixed event-reading GUI settings through IPCMEVTGUISettings; every getter returns a
 * constant, so nothing changes at runtime.
 */
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;

namespace DRAVEVIO.PCM.COUGAR.EventDispatcher
{
    class PCMEVTGUISettings : IPCMEVTGUISettings
    {
        public bool? EnableCancelButton
        {
            get
            {
                // False, not null, gives callers an explicit value.
                bool temp = false;
                return temp;
            }
        }

        public bool? EnableDeleteAllBeforeLastRead
        {
            get
            {
                // Null leaves this choice unset, unlike the false of the other boolean getters.
                bool? temp = null;
                return temp;
            }
        }

        public CyclicEventReadingInterval SetCyclicEventReadingInterval
        {
            get
            {
                // Always NOT; no cyclic reading interval is set.
                CyclicEventReadingInterval temp = CyclicEventReadingInterval.NOT;
                return temp;
            }
        }


        public bool? IsUserIsAllowedToViewAuditLogEvents
        {
            get
            {
                bool temp = false;
                return temp;
            }
        }
    }
}
