/*
 * Named integer sizes per table; several names share a value, and None is zero.
 */
namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    public enum TableSize
    {
        PageTab = 10,
        ContTab = 3,
        SymTab = 4,
        SymLineTab = 3,
        MeasurandTab = 4,
        StateToCharCodeTab = 1,
        StringTab = 1,
        None = 0
    }
}
