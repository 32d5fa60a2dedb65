using System;

namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    /// <summary>
    /// Contract for an IEC-103 request frame: each framing part is exposed on its own, and
    /// ConvertToByteArray gives the bytes sent.
    /// </summary>
    public interface IIEC103FrameRequest
    {
        /// <summary>
        /// Gets the start frame byte
        /// </summary>
        Byte StartFrame
        {
            get;
        }

        /// <summary>
        /// Gets the end frame byte
        /// </summary>
        Byte EndFrame
        {
            get;
        }

        /// <summary>
        /// Gets the checksum byte
        /// </summary>
        Byte CheckSum 
        {
            get;
        }

        /// <summary>
        /// Gets the length of the frame(in no. for bytes)
        /// </summary>
        Byte Length 
        {
            // Held in one byte, so no length above 255 can be given.
            get;
        }

        /// <summary>
        /// Gets the byte array containing information field of the frame
        /// </summary>
        Byte[] InformationField
        {
            get;
        }

        /// <summary>
        /// Converts the Network Frame into a byte array
        /// </summary>
        /// <returns>Byte array representing the network frame</returns>
        Byte[] ConvertToByteArray();
    }
}
