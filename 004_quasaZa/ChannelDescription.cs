/*
 * Base for analog and digital channels: keeps the channel number, identifier, phase, circuit
 * component and recorded samples, and renders the first four as the leading comma-separated fields
 * of a configuration line. Subclasses append their own fields and the line ending.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    public class ChannelDescription
    {
        protected int channelNumber;
        protected string channelID;
        protected string phaseIdentification;
        protected string circuitComponent;

        protected System.Collections.ArrayList samples;
        public ChannelDescription()
        {
            phaseIdentification = null;
            circuitComponent = null;
            // Initial capacity only; the list grows past 10000 samples.
            samples = new System.Collections.ArrayList(10000);
        }

        public int ChannelNumber
        {
            get
            {
                return channelNumber;
            }
            set
            {
                channelNumber = value;
            }
        }
        public string ChannelID
        {
            get
            {
                return channelID;
            }
            set
            {
                channelID = value;
            }
        }

        public string PhaseIdentification
        {
            get { return phaseIdentification; }
            set { phaseIdentification = value; }
        }

        public string CircuitComponent
        {
            get { return circuitComponent; }
            set { circuitComponent = value; }
        }
        public System.Collections.ArrayList Samples
        {
            get
            {
                return samples;
            }
        }

        /// <summary>
        /// Stores the short boxed in the list; AnalogChannel overrides this to also track its
        /// limits.
        /// </summary>
        public virtual void AddSample(short sample)
        {
            samples.Add(sample);
        }

        public override string ToString()
        {
            // A null phase or component concatenates as an empty field; no line ending is added
            // here.
            string outputStr = channelNumber.ToString() + "," +
                                channelID + "," +
                                phaseIdentification + "," +
                                circuitComponent;
            return outputStr;
        }
    }
}
