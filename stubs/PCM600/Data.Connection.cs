// Stand-in for PCM600's connection types (DRAVEVIO.PCM.Data.EnumTypes.Connection): how a communication link or
// virtual line reaches its IEDs (property "ConnectionType" of the link's Dso). Only the members the package compares with.
namespace DRAVEVIO.PCM.Data.EnumTypes
{
    public enum Connection
    {
        Direct = 0,
        Dialup,
        VLCompact_LocalPortDialup
    }
}
