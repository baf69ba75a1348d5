using System.Collections.Generic;

namespace WelteRex.Device
{
    /// <summary>
    /// Natron device frames: 0xAC, command, frame length (all bytes, CRC included), ..., CRC16 low byte, high byte.
    /// An answer carries its data from offset 6.
    /// </summary>
    public class Natron
    {
        private static ushort Crc(byte[] buf, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buf[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// Fills the last two of len bytes with the CRC of the bytes before them.
        /// </summary>
        public static void AddCrc(byte[] buf, int len)
        {
            ushort crc = Crc(buf, 0, len - 2);
            buf[len - 2] = (byte)crc;
            buf[len - 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// Splits what was read into whole frames with a right CRC; other bytes are skipped.
        /// </summary>
        public static List<byte[]> ParseResult(byte[] data)
        {
            List<byte[]> frames = new List<byte[]>();
            int i = 0;
            while (data != null && i + 2 < data.Length)
            {
                int len = data[i + 2];
                if (data[i] == 0xAC && len >= 5 && i + len <= data.Length
                    && Crc(data, i, len - 2) == (data[i + len - 2] | data[i + len - 1] << 8))
                {
                    byte[] frame = new byte[len];
                    System.Array.Copy(data, i, frame, 0, len);
                    frames.Add(frame);
                    i += len;
                }
                else
                    i++;
            }
            return frames;
        }
    }
}
