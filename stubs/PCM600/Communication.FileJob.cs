// Stand-in for PCM600's file job status (DRAVEVIO.PCM.PCMInterfaces.Communication.FileJobStatus): the state that a
// file job of the host's communication reports to a tool.
namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    public enum FileJobStatus
    {
        JobActive,
        JobReady
    }
}
