namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    using System.Linq;

    /// <summary>
    /// IEC103Utility
    /// </summary>
    public class IEC103Utility
    {
        /// <summary>
        /// this methods make sure that the field has the specified length
        /// </summary>
        /// <param name="lsb"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string EnsureLSBAndMSBHasSpecifiedLength(string lsb, int length) {

            // This left-pads with '0' up to length. A longer string comes back unchanged, never
            // truncated.
            for (; lsb.Length < length; lsb = 0 + lsb)
            {
               
            }

            return lsb;
        }

        /// <summary>
        /// this method will check the sum of the information field
        /// </summary>
        /// <param name="information"></param>
        /// <returns></returns>
        public static byte GetCheckSumForFrameRequest(byte[] information) {

            var sum = information.Aggregate<byte, byte>(0, (current, t) => (byte) (current + t));

            // Each addition already wraps to a byte, so this leaves the sum unchanged. For
            // example, 0xF0 + 0x20 gives 0x10.
            var modResult = (byte)(sum%256);
            return modResult;
        }
    }
}
