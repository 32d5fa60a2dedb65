namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    using System;
    using System.Linq;
    using ModbusUtilities.IEC103Helper.Enums;

    /// <summary>
    /// ResponseParser for IEC103okol
    /// </summary>
    public class ResponseParser
    {
        private readonly bool _isFixedLengthResponse = false;
        /// <summary>
        /// The properties keep their defaults, with InformationField null, when response is empty
        /// or shorter than its frame needs. A null response throws.
        /// </summary>
        public ResponseParser(byte[] response)
        {
            if (response.Length > 0)
            {
                StartFrame = response[0];

                if (StartFrame == 0x10)
                {
                    _isFixedLengthResponse = true;
                }

                if (_isFixedLengthResponse)
                {
                    if (response.Length >= 0x05)
                    {
                        Length = 0x02;
                        CheckSum = response[3];
                        EndFrame = response[4];

                        InformationField = new byte[]{response[1], response[2]};
                    }
                }
                else if (response.Length >= 0x02)
                {
                    byte length = response[1];
                    // A variable frame is 0x68, L, L, 0x68, then L information bytes, checksum and
                    // end, so it needs L + 6 bytes. Checksum and end are read from the tail, so
                    // extra trailing bytes move them.
                    if (response.Length >= length + 0x06)
                    {
                        Length = length;
                        CheckSum = response[response.Length - 2];
                        EndFrame = response[response.Length - 1];
                        InformationField = new byte[Length];
                        for (int i = 0; i < Length; i++)
                        {
                            // Information bytes start after the four header bytes.
                            InformationField[i] = response[i + 4];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// this method return the informatino field for the response.
        /// returns null for fixed length responses and for too short information fields
        /// </summary>
        /// <param name="reqType"></param>
        /// <param name="informationField"></param>
        /// <returns></returns>
        public byte[] GetAcutalResponse(RequestTypes reqType, byte[] informationField)
        {
            if (!_isFixedLengthResponse)
            {
                // This strips leading header bytes: 8 for general interrogation, 5 for settings, 7
                // otherwise. A field of 7 bytes or fewer gives null for every request type. For
                // general interrogation an 8-byte field yields an empty array.
                if (informationField != null && informationField.Length > 7)
                {
                    if (reqType == RequestTypes.GeneralInterrogation)
                    {
                        return informationField.ToList().GetRange(8, informationField.Length-8).ToArray();
                    }
                    if (reqType == RequestTypes.Settings)
                    {
                        return informationField.ToList().GetRange(5, informationField.Length-5).ToArray();
                    }
                    return informationField.ToList().GetRange(7, informationField.Length - 7).ToArray();
                }
            }
            return null;
        }

        public Boolean VerifyACDBit(byte controlCode)
        {

            string newString = System.Convert.ToString(controlCode, 2);
            newString = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(newString, 8);

            // The byte is padded to 8 characters, so index 0 is bit 7.
            string toVerify = newString.Substring(0, 4);

            // Index 2 is bit 5, mask 0x20. For example, 0x28 gives true and 0x08 gives false.
            return toVerify[2].Equals('1');
        }

        public int GetFunctionCode(byte functionCode)
        {
            string newString = System.Convert.ToString(functionCode, 2);
            newString = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(newString, 8);
            // This keeps the low nibble. For example, 0x28 gives 8.
            string toVerify = newString.Substring(4, 4);
            int functCode = System.Convert.ToInt32(toVerify, 2);
            return functCode;
        }

        public Boolean VerifyChecksumValidity(byte[] informationField, byte checkSum)
        {
            // This recomputes the same byte-wrapped sum that the request frames use.
            byte checkSumFromDevice = IEC103Utility.GetCheckSumForFrameRequest(informationField);
            return checkSumFromDevice == checkSum;
        }

        public byte GetFunctionType(byte[] informationField)
        {
            //Function Type is of 1 byte placed at the 3rd element of the InformationField arrary
            if (informationField != null)
            {
                if (informationField.Length > 2)
                {
                    return informationField[2];
                }
            }
            // 0 is also returned for a null or too-short field.
            return 0;
        }

        public byte GetObjectType(RequestTypes reqType, byte[] informationField)
        {
            //Object Type is of length 1 byte placed at 7th positiong in the InformationField arrary for ASDU 1 response ie for GI or general Request
            // ASDU 10
            byte objectType = 0;
            // Settings responses always yield 0. informationField must not be null for other
            // types.
            if (reqType != RequestTypes.Settings)
            {
                if (informationField.Length > 0x06)
                {
                    objectType = informationField[6];
                }
            }
            
            return objectType;
        }

        public byte GetInformationNumber(RequestTypes reqType, byte[] informationField)
        {
            //Information Number is of length 1 byte placed at 8th positiong in the InformationField arrary for ASDU 1 response ie for GI or general Response
            // ASDU 10
            byte infoNum = 0;
            // Settings responses always yield 0. informationField must not be null for other
            // types.
            if (reqType != RequestTypes.Settings)
            {
                if (informationField.Length > 0x07)
                {
                
                infoNum = informationField[7];
                }
            }

            return infoNum;
        }

        internal int BuildMeasurementValueField(byte mesurementLSB, byte mesurementMSB)
        {
            // Make sure each of mesurement types has a length of 8
            string newStringLSB = System.Convert.ToString(mesurementLSB, 2);
            string newStringMSB = System.Convert.ToString(mesurementMSB, 2);
            
            newStringLSB = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(newStringLSB,8);
            newStringMSB = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(newStringMSB,8);

            //Data Strucure
            // +/- | 12SB value 11 10 -> 0 |resvd for over or underflow
            string dataField = newStringMSB + newStringLSB;

            // 12 number of bits truned to integer
            string onlyMeasureBits = dataField.Substring(1, 12);
            // With the MSB byte first, index 0 is the sign bit and indices 1 to 12 are the
            // magnitude bits. Bit 2 is never read.
            int intValue = System.Convert.ToInt32(onlyMeasureBits, 2);

            //take 2s complement if the sign bit is 1
            if (dataField.ToCharArray()[0] == '1')
            {
                // A negative value is 2^12 minus the 12 bits, negated. With the sign set, 0xFFF
                // gives -1 and 0 gives -4096.
                intValue = ((int) ((Math.Pow(2, 12) - intValue))*-1);
            }

            // 14th and 15th bit not to be read.. states over or under flow...
            if (!((dataField.ToCharArray()[14] == '0') && (dataField.ToCharArray()[15] == '0')))
            {
                // Either of the two lowest bits set marks over- or underflow. That is reported as
                // int.MaxValue, which callers must test before using the value.
                intValue = int.MaxValue;
            }

            return intValue;
        }

        internal uint BuildSettingsValue(byte mesurementLSB, byte mesurementMSB)
        {
            // Make sure each of mesurement types has a length of 8
            string newStringLSB = System.Convert.ToString(mesurementLSB, 2);
            string newStringMSB = System.Convert.ToString(mesurementMSB, 2);

            newStringLSB = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(newStringLSB, 8);
            newStringMSB = IEC103Utility.EnsureLSBAndMSBHasSpecifiedLength(newStringMSB, 8);

            string dataField = newStringMSB + newStringLSB;
            // This is a plain unsigned 16-bit value with the MSB byte high. For example, MSB 0x01
            // and LSB 0x02 give 258.
            return System.Convert.ToUInt32(dataField, 2);
        }

        public byte StartFrame { get; set; }
        public byte EndFrame { get; set; }
        public byte CheckSum { get; set; }
        public byte Length { get; set; }
        public byte[] InformationField { get; set; }

    }
}
