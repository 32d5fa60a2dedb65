// Stand-in for PCM600's IEC 61850 data types (DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces.IEC61850DataType):
// the basic and common data classes by which the signal matrix and the SCL tools match GOOSE data to inputs.
// Spellings that the parts use for the same type share a value.
namespace DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces
{
    public enum IEC61850DataType
    {
        Invalid = 0,
        UNSPECIFIED = Invalid,
        BOOLEAN = 1,
        Boolean = BOOLEAN,
        Dbpos = 2,
        Integer8 = 3,
        Integer16 = 4,
        INT32 = 5,
        Integer32 = INT32,
        INT64 = 6,
        Unsigned32 = 7,
        FLOAT_32 = 8,
        Float32 = FLOAT_32,
        BinaryTime6 = 9,
        VisibleString = 10,
        MV = 20,
        CMV = 21,
        CT = 22,
        VT = 23
    }
}
