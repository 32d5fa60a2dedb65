/*
 * Builds a variable-length IEC103 request frame. The constructor fills the information field for
 * the request type and then checksums it. ConvertToByteArray wraps the field in a start/length
 * header and adds the checksum and end byte. The Length set while the field is built sizes both
 * the field and the serialized frame.
 */
namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    using ModbusUtilities.IEC103Helper.Enums;

    /// <summary>
    /// VariableLengthFrameRequest for IEC103protocol
    /// </summary>
    public sealed class VariableLengthFrameRequest : IEC103FrameRequest {
        
        /// <summary>
        /// This constuctor will build the ExpectedOriginalMessage as per Variable Length IEC protocol
        /// </summary>
        /// <param name="reqType"></param>
        /// <param name="address"></param>
        /// <param name="functionCodeLSB"></param>
        /// <param name="functionMSB"></param>
        /// <param name="dataFieldLength"></param>
        public VariableLengthFrameRequest(RequestTypes reqType, byte address, byte functionCodeLSB, byte functionMSB, byte[] dataFieldLength) {
            StartFrame = 0x68;
            EndFrame = 0x16;

            // BuildInformationField sets Length and InformationField itself. The checksum has to
            // come after it because it sums the finished field.
            InformationField = BuildInformationField(reqType, address, functionCodeLSB, functionMSB, dataFieldLength);
            CheckSum = IEC103Utility.GetCheckSumForFrameRequest(InformationField);
        }

        private byte[] BuildInformationField(RequestTypes reqType, byte address, byte functionCodeLSB, byte functionMSB,byte[] dataFieldLength) {
            byte tempLength, tempControlField, tempInformationField, tempFunctionType, tempDataReqType, asduAddress;

            // General interrogation uses a 9-byte field: six fixed bytes, the two bytes at indices
            // 6 and 7, and one data byte at index 8.
            if (reqType == RequestTypes.GeneralInterrogation) {
                Length = 0x09;

                tempLength = 0x07;
                tempControlField = 0x81;
                tempInformationField = 0x09;
                tempFunctionType = 0x01;
                tempDataReqType = 0xFF;
                asduAddress = 0x00;
            }
            else {
                // Every other type gets a 7-byte field. For Settings, indices 0-5 are fixed and
                // the single data byte goes at index 6.
                Length = 0x07;

                tempLength = 0xFD;
                tempControlField = 0x01;
                tempInformationField = 0x05;
                tempFunctionType = 0x01;
                asduAddress = 0x01;
                tempDataReqType = 0x01;
            }

            
            InformationField = new byte[Length];

            // The function code MSB goes in the high nibble and the LSB in the low one, so LSB 3
            // and MSB 5 give 0x53.
            InformationField[0] = BuildControlField(functionCodeLSB, functionMSB);
            InformationField[1] = address;
            InformationField[2] = tempLength;
            InformationField[3] = tempControlField;
            InformationField[4] = tempInformationField;
            InformationField[5] = tempFunctionType;

            // Settings skips indices 6 and 7, so its data starts right after the six fixed bytes.
            if (reqType != RequestTypes.Settings)
            {
                InformationField[6] = tempDataReqType;
                InformationField[7] = asduAddress;
            }
            
            for (int i = 0; i < dataFieldLength.Length; i++)
            {
                if (reqType == RequestTypes.Settings)
                {
                    //datareq type is not populated for settings eg: sglreq
                    InformationField[6 + i] = dataFieldLength[i];
                }
                else
                {
                    InformationField[8 + i] = dataFieldLength[i];
                }
            }

            return InformationField;
        }

        #region Implementation
        public override byte StartFrame { get; set; }
        public override byte EndFrame { get; set; }
        public override byte CheckSum { get; set; }
        public override byte[] InformationField { get; set; }
        public override byte[] ConvertToByteArray() {
            // The layout is start, Length, Length, start, the information field from index 4, then
            // checksum and end byte, so Length 9 gives 15 bytes. ResponseParser reads frames with
            // the same offsets.
            byte[] temp = new byte[Length + 0x06];

            temp[0] = StartFrame;
            temp[1] = Length;
            temp[2] = Length;
            temp[3] = StartFrame;

            for (int index = 0; index < InformationField.Length; index++) {
                temp[index + 4] = InformationField[index];
            }
            temp[temp.Length - 2] = CheckSum;
            temp[temp.Length - 1] = EndFrame;

            return temp;
        }

        public override byte Length { get; set; }

        
        #endregion 
    }
}
