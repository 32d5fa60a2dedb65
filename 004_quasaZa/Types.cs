/*
 * Names the two data file encodings, with Unknown for anything else.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    public enum DataFileType
    {
        BinaryFile,
        ASCIIFile,
        Unknown
    }
}
