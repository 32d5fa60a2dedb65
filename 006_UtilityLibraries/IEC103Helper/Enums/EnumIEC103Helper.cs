using System;

namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    namespace Enums
    {
        /// <summary>
        /// Enum for Frame Types in IEC-103 protocol
        /// </summary>
        public enum FrameTypes
        {
            FixedLength = 0,
            VariableLength = 1
        };

        /// <summary>
        /// Enum for Function codes in primary messages'c MSB in IEC-103 protocol
        /// </summary>
        public enum PrimaryFunctionCodesMSB
        {
            /// <summary>
            /// Upper nibble of the control byte: 4 marks a primary message, FCB adds 2 and FCV adds
            /// 1, so both together give 7.
            /// </summary>
            Primary = 4,
            PrimaryFCB = 6,
            PrimaryFCV = 5,
            PrimaryFCBFCV = 7
        }

        /// <summary>
        /// Enum for Function codes in primary messages'c LSB in IEC-103 protocol
        /// </summary>
        public enum PrimaryFunctionCodesLSB
        {
            /// <summary>
            /// Lower nibble of the control byte; under PrimaryFCV (5), DataClass1 gives 0x5A.
            /// </summary>
            ResetCommunicationsUnit = 0x00,
            SendConfirmExpected = 0x03,
            SendNOConfirmExpected = 0x04,
            ResetFrameCountBit = 0x07,
            LinkStatusRequest = 0x09,
            DataClass1 = 0x0A,
            DataClass2 = 0x0B
        }

        /// <summary>
        /// Enum for function codes of secondary messages in IEC-103 protocol
        /// </summary>
        public enum SecondaryFunctionCodes
        {
            PositiveConfirmToSend = 0x00,
            NegativeConfirmToSend = 0x01,
            DataAvailable = 0x08,
            DataNotAvialable = 0x09,
            LinkStatusOK = 0x0B,
            LinkServiceNotFunctioning = 0x0E,
            LinkServiceNotImplemented = 0x0F
        }

        /// <summary>
        /// None comes last with the value 3, so inserting a kind before it changes that value.
        /// </summary>
        public enum RequestTypes
        {
            FaultRecord,
            GeneralInterrogation,
            Settings,
            None
        }
    }
}
