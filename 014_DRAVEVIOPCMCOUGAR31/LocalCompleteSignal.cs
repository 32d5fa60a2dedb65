/*
 * Extends Signal with a unit conversion string, held in a private field and read or replaced
 * through a plain property.
 */
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;

namespace DRAVEVIO.PCM.COUGAR.SignalMonitoringDispatcher
{
    public class LocalSignal : Signal
    {
        /// <summary>
        /// Stays null until the setter runs.
        /// </summary>
        private string unitConversion;

        /// <summary> 
        /// Unit conversion string of this signal 
        /// </summary> 
        public string UnitConversion
        {
            get
            {
                return unitConversion;
            }
            set
            {
                // Stores the value as given, with no check.
                unitConversion = value;
            }
        }

    }


}
