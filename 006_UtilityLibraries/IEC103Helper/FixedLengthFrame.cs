namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    /// <summary>
    /// FixedLengthFrame for IEC103protocol
    /// </summary>
    public sealed class FixedLengthFrame : IEC103FrameRequest {
        
        /// <summary>
        /// This constructor will build the OgirnalExpectedMessage as per IEC Fixed Frame Requets
        /// </summary>
        /// <param name="address"></param>
        /// <param name="lengthInfo"></param>
        /// <param name="functionCodeLSB"></param>
        /// <param name="functionMSB"></param>
        public FixedLengthFrame(byte address, byte lengthInfo, byte functionCodeLSB, byte functionMSB) {
            
            StartFrame = 0x10;
            EndFrame = 0x16;

            Length = lengthInfo;

            // Length must be at least 2, because slots 0 and 1 are always written.
            // IEC103FrameHelper always passes 2.
            InformationField = new byte[Length];

            InformationField[0] = BuildControlField(functionCodeLSB, functionMSB);
            InformationField[1] = address;

            // The checksum covers only the control and address bytes. For example, control 0x49
            // and address 0x01 give 0x4A.
            CheckSum = IEC103Utility.GetCheckSumForFrameRequest(InformationField);
        }

        #region implementation
        public override byte StartFrame { get; set; }
        public override byte EndFrame { get; set; }
        public override byte CheckSum { get; set; }
        public override byte[] InformationField { get; set; }

        /// <summary>
        /// This method will build the OgirnalExpectedMessage in ByteArray format
        /// </summary>
        /// <returns></returns>
        public override byte[] ConvertToByteArray() {
            // Five bytes go on the wire: start, control, address, checksum, end. Information bytes
            // past index 1 are never sent.
            return new[] { StartFrame, InformationField[0], InformationField[1], CheckSum, EndFrame };
        }
        public override byte Length { get; set; }
     #endregion 
    }
}
