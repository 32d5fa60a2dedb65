using DRAVEVIO.PCM.PCMInterfaces.Connectivity;

namespace DRAVEVIO.PCM.COUGAR.SCLDispatcher
{
    /// <summary>
    /// The SCL dispatcher that the object type hands out (ISCLDispatcherBroker.GetDispatcher). The SCL work itself is
    /// done by SCLTypeData; nothing in the package calls a member of the dispatcher, so it has none.
    /// </summary>
    public class SCLDispatcher : ISCLDispatcher
    {
        /// <summary>
        /// Takes no arguments and holds no state, so every instance handed out behaves the same.
        /// </summary>
        public SCLDispatcher()
        {
        }
    }
}
