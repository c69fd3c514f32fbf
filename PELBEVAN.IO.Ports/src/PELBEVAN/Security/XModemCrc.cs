/*
 * Computes the 16-bit CRC that YModem blocks carry. It uses polynomial 0x1021, starts from 0,
 * feeds bits most significant first and applies no final inversion. Get walks the chosen range
 * with a pointer into the pinned array and passes each byte through Update.
 */
using System;

namespace PELBEVAN.Security
{
    public static class XModemCrc
    {
        private const int Polynoimic = 0x1021;

        /// <summary>
        /// Folds one byte into the CRC by XORing it into the high byte, then shifting eight times
        /// and XORing the polynomial whenever a 1 leaves the top bit.
        /// </summary>
        private static ushort Update(byte data, ushort crc)
        {
            crc ^= (ushort)(data << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                if ((crc & 0x8000) != 0)
                    crc = (ushort)((crc << 1) ^ Polynoimic);
                else
                    crc <<= 1;
            }
            return crc;
        }

        public static ushort Get(byte[] data, int startOffset = 0)
        {
            // The range runs from startOffset to the end of the array.
            var length = data.Length - startOffset;
            return Get(data, startOffset, length);
        }

        public static unsafe ushort Get(byte[] data, int startOffset, int length)
        {
            // Throws when the requested range runs past the end of the array.
            if (data.Length < startOffset + length) throw new ArgumentOutOfRangeException();
            ushort crc = 0;
            fixed (byte* top = data)
            {
                byte* pointer = top + startOffset;
                for (int i = 0; i < length; i++)
                {
                    crc = Update(*pointer++, crc);
                }
            }
            return crc;
        }
    }
}
