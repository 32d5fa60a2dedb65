/*
 * Digital channel that adds a normal state to the shared channel fields and closes its
 * configuration line with that state and CRLF.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    /// <summary>
    /// Protocol independent description of a digital channel.
    /// </summary>
    public class DigitalChannel : ChannelDescription
    {
        protected int normalState;
        public DigitalChannel()
        {
            normalState = 0;
        }
        public int NormalState
        {
            get
            {
                return normalState;
            }
            set
            {
                normalState = value;
            }
        }
        public override string ToString()
        {
            // The normal state is written as an integer, 0 by default.
            string outputStr = base.ToString() + "," +
                                normalState + "\r\n";
            return outputStr;
        }
    }
}
