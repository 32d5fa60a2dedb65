namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    using ModbusUtilities.IEC103Helper.Enums;

    /// <summary>
    /// IEC103FrameHelper
    /// </summary>
    public class IEC103FrameHelper
    {
        /// <summary>
        /// This method will expect all parameterss and build the Frame
        /// </summary>
        /// <param name="frameType"></param>
        /// <param name="reqType"></param>
        /// <param name="address"></param>
        /// <param name="funcCodeLSB"></param>
        /// <param name="controlCodeMSB"></param>
        /// <param name="dataField"></param>
        /// <returns></returns>
        public static IIEC103FrameRequest GetIEC103FrameRequestHelper(FrameTypes frameType, RequestTypes reqType, byte address, byte funcCodeLSB, byte controlCodeMSB, byte[] dataField) {

            // Any frame type other than FixedLength builds a variable-length frame. dataField is
            // ignored for fixed frames, whose information field is always control plus address.
            if (frameType == FrameTypes.FixedLength) {
                return new FixedLengthFrame(address, 0x02, funcCodeLSB, controlCodeMSB);
            }
            else {
                return new VariableLengthFrameRequest(reqType, address, funcCodeLSB, controlCodeMSB, dataField);
            }
        }
    }
}
