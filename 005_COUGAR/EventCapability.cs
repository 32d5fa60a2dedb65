using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;

namespace DRAVEVIO.PCM.COUGAR.EventDispatcher
{
    /// <summary>
    /// EVT capability of the COUGAR IEDs: hands the event list tool the GUI settings of the package.
    /// </summary>
    public class EventCapability : IPCMEVTCapability
    {
        /// <summary>
        /// Returns a new settings object on every call; nothing is kept between calls.
        /// </summary>
        public IPCMEVTGUISettings GetEVTGUISettings()
        {
            return new PCMEVTGUISettings();
        }
    }
}
