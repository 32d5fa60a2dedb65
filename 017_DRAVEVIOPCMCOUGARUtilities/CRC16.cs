/*
 * Computes a table-driven CRC-16 with the reflected polynomial 0xA001, a start value of 0 and no
 * final XOR. The constructor builds a 256-entry lookup table once. ComputeChecksum then handles
 * each input byte with one lookup and one shift.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    /// <summary>
    /// CRC-16 (polynomial 0xA001 reflected, initial value 0) of a byte block; LanguageBinaryConverter
    /// appends it to the language binary file.
    /// </summary>
    public class CRC16
    {
        private const ushort Polynomial = 0xA001;
        private ushort[] table = new ushort[256];

        public CRC16()
        {
            for (ushort i = 0; i < table.Length; i++)
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; j++)
                {
                    // Table entry i is the CRC of the single byte i, computed bit by bit, least
                    // significant bit first.
                    if (((value ^ temp) & 0x0001) != 0)
                        value = (ushort)((value >> 1) ^ Polynomial);
                    else
                        value >>= 1;
                    temp >>= 1;
                }
                table[i] = value;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                // The low byte of the running CRC XOR the data byte selects the entry, and the
                // CRC's high byte moves down. Empty input returns 0.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // The two bytes come in the machine's byte order as given by BitConverter.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }
    }
}
