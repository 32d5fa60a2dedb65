namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    /// <summary>
    /// Abstract Class for IEC103 FrameRequest Templet
    /// </summary>
    public abstract class IEC103FrameRequest : IIEC103FrameRequest
    {

        public abstract byte StartFrame { get; set; }
        public abstract byte EndFrame { get; set; }
        public abstract byte CheckSum { get; set; }
        public abstract byte[] InformationField { get; set; }
        public abstract byte[] ConvertToByteArray();
        public abstract byte Length { get; set; }
        /// <summary>
        /// To build control field for Information field
        /// </summary>
        /// <param name="functionCodeLSB"></param>
        /// <param name="functionMSB"></param>
        /// <returns></returns>
        public byte BuildControlField(byte functionCodeLSB, byte functionMSB)
        {
            string controlFieldLSB = System.Convert.ToString(functionCodeLSB, 2);
            string controlFieldMSB = System.Convert.ToString(functionMSB, 2);

            // Each control field is of total length 4
            controlFieldLSB = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(controlFieldLSB, 4);
            controlFieldMSB = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(controlFieldMSB, 4);

            // The MSB nibble goes first, so the result equals (MSB << 4) | LSB. For example, MSB
            // 0x4 and LSB 0x9 give 0x49.
            string controlField = controlFieldMSB + controlFieldLSB;


            // Inputs above 15 are not masked. Their extra bits widen the string, and the cast
            // keeps only the low 8 bits.
            return (byte)System.Convert.ToInt32(controlField, 2);
        }
        
    }
}
