/*
 * Packs a device number, destination, repeater and command into a 48-bit word in BaseWrd, then
 * adds a seven-bit check value. ComputeBaseWord clears the word, passes each input byte through
 * the TPRMI substitution table and scatters the bits it looks up to fixed positions. WrBitsCmd
 * does the same for the command byte, using a list of positions. Finally the code XORs a TSNDR
 * weight for each set bit and writes the low seven bits of the result at the MChkS positions.
 * BaseWrd is rewritten on every call, so read it before calling again.
 */
namespace WelteRex.Device
{
    public class TP2000Calculations
    {
        /// <summary>
        /// Bit n of the word is in byte n &gt;&gt; 3 under mask bitMask[n &amp; 7], so bit 0 is the
        /// top bit of byte 0 and bit 47 is the low bit of byte 5.
        /// </summary>
        public byte[] BaseWrd = new byte[6];    //--- 48 bi, 6 byte (0..47)

        private byte BIT0 = (0x01);
        private byte BIT1 = (0x02);
        private byte BIT2 = (0x04);
        private byte BIT3 = (0x08);
        private byte BIT4 = (0x10);
        private byte BIT5 = (0x20);
        private byte BIT6 = (0x40);
        private byte BIT7 = (0x80);

        /// <summary>
        /// Substitution table indexed by an input byte; only the byte looked up is placed in the
        /// word, never the input itself.
        /// </summary>
        private byte[] TPRMI = new byte[]{
            0x34, 0x51, 0xD5, 0xB1, 0x3D, 0x79, 0x3A, 0x37, 0xC2, 0x75, 0x66, 0xED, 0x76, 0xB5, 0x80, 0x69,
            0xBE, 0xF9, 0xD1, 0x60, 0xF7, 0x8C, 0xA3, 0x5B, 0x9D, 0xE1, 0x2B, 0x21, 0x13, 0xEE, 0x39, 0x3C,
            0x6D, 0x4E, 0xA7, 0x36, 0x30, 0x43, 0x45, 0xC7, 0x6A, 0x6B, 0x7E, 0xAA, 0x6E, 0xF4, 0x98, 0x47,
            0x23, 0x74, 0xD0, 0x20, 0x04, 0x63, 0x0B, 0x7B, 0xBA, 0xE6, 0x3F, 0xEF, 0x12, 0x02, 0x5F, 0xD7,
            0x5A, 0x5D, 0xFF, 0x29, 0x8D, 0xCA, 0x8B, 0x05, 0xAE, 0x54, 0xB3, 0x1F, 0x27, 0xDD, 0x4C, 0xA8,
            0x4D, 0xFE, 0x31, 0xB7, 0x1B, 0xC9, 0x08, 0xA0, 0xC3, 0xA1, 0xBD, 0x9B, 0x78, 0x3B, 0xE4, 0xE0,
            0x2F, 0x0F, 0x53, 0x0D, 0x7F, 0x18, 0x3E, 0xCF, 0x64, 0x48, 0x4A, 0xB0, 0x5C, 0x25, 0x35, 0x4F,
            0xA4, 0xEC, 0x58, 0x8E, 0x24, 0x0C, 0x56, 0xD3, 0xA2, 0x90, 0x9E, 0x38, 0xB2, 0xCC, 0xFB, 0x22,
            0x17, 0x59, 0xDF, 0x28, 0x16, 0x89, 0xF2, 0x82, 0x5E, 0x19, 0x99, 0xBB, 0xDE, 0xDA, 0xF5, 0x95, 0x41,
            0x00, 0xE5, 0x07, 0x2D, 0x15, 0xE9, 0xC0, 0x8F, 0xE3, 0xD9, 0x67, 0xAD, 0xC5, 0x62, 0xFA, 0x96,
            0xCD, 0x11, 0xC8, 0xF3, 0xEB, 0x55, 0xB6, 0x9C, 0xF8, 0x52, 0x03, 0x94, 0x32, 0xB4, 0x68, 0x1A,
            0xCB, 0x2A, 0x46, 0xFD, 0x84, 0xAB, 0xFC, 0x06, 0xC4, 0x8A, 0x1E, 0xBC, 0xE2, 0x61, 0x50, 0x26,
            0xE8, 0x33, 0xB8, 0xE7, 0xA9, 0x81, 0xC1, 0xCE, 0xB9, 0x87, 0x88, 0x2C, 0x1D, 0x6F, 0xD4, 0x9F,
            0xD6, 0x42, 0x4B, 0xD8, 0x7A, 0x7C, 0x83, 0x2E, 0xF1, 0x91, 0x10, 0xA5, 0x77, 0xF6, 0x1C, 0x0E,
            0x70, 0x92, 0x09, 0xC6, 0x01, 0x85, 0xEA, 0x6C, 0xF0, 0x73, 0x7D, 0x72, 0x86, 0x65, 0x97, 0xD2,
            0x40, 0xDC, 0x93, 0x44, 0xAF, 0x57, 0x49, 0xAC, 0x9A, 0xA6, 0xBF, 0x14, 0x71, 0xDB, 0x0A
        };

        /// <summary>
        /// One weight per word bit, 0..47; the check value is the XOR of the weights of all set
        /// bits.
        /// </summary>
        private byte[] TSNDR = new byte[]{
            74, 19, 22, 7, 73, 25, 37, 112, 28, 118, 52, 76, 64, 47, 50, 84, 91, 100, 67, 70, 49, 26, 32,
            16, 13, 56, 42, 82, 94, 81, 8, 97, 35, 41, 88, 14, 104, 103, 11, 21, 4, 121, 98, 38, 69, 2, 1, 44
        };
        private byte[] BitMaskTable = new byte[]{ 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
        /// <summary>
        /// MSB-first masks: index i selects 0x80 &gt;&gt; i.
        /// </summary>
        private byte[] bitMask = new byte[]{ 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

        /// <summary>
        /// Word positions for the check value bits; entry i takes the bit under bitMask[i], e.g.
        /// entry 7 (46) puts the 0x01 bit into byte 5 under mask 0x02.
        /// </summary>
        private byte[] MChkS = new byte[]{ 0x00, 12, 22, 23, 30, 0x28, 45, 46 };

        /// <summary>
        /// Word positions for the eight bits of the substituted command byte, MSB first; e.g. entry
        /// 0 (3) sends the 0x80 bit to byte 0 under mask 0x10.
        /// </summary>
        private byte[] MCmnd = new byte[]{ 0x03, 0x13, 0x1F, 0x1B, 0x02, 0x27, 0x12, 0x01 };

        private int DevNumber;
        private int Destination;
        private int SRC_Repeater;
        private int Command;

        //---------------------- ComputeBaseWord
        public void ComputeBaseWord(int DevNumber, int Destination, int SRC_Repeater, int Command)
        {
            byte i;
            // Only the low 16 bits of DevNumber are used; Destination and SRC_Repeater keep only
            // their low byte through the casts.
            byte X = (byte)(DevNumber >> 8);
            byte Y = (byte)(DevNumber & 0xFF);
            byte U = (byte)((Destination));
            byte V = (byte)((SRC_Repeater));

            // Every later step ORs bits in, so the word must start at zero or bits from the
            // previous call would remain.
            for (i = 0; i <= 5; i++)
            {
                BaseWrd[i] = 0x00;
            }

            // X is cut to five bits, and the inverse of its bit4 is stored at byte 2 mask 0x80;
            // bit4 is then forced on, so only indexes 0x10..0x1F reach the table. Example:
            // DevNumber 0x0A05 gives X 0x0A, sets byte 2 bit 0x80 and looks up TPRMI[0x1A]; Y is
            // 0x05.
            X &= 0x1f;
            if ((X & BIT4) == 0)
                BaseWrd[2] |= BIT7;

            X |= BIT4;

            // Each bit of each looked-up byte goes to one fixed position; changing a position here
            // moves that bit in the word and changes the check value.
            if ((TPRMI[X] & BIT7) != 0) BaseWrd[4] |= BIT3;
            if ((TPRMI[X] & BIT6) != 0) BaseWrd[2] |= BIT2;
            if ((TPRMI[X] & BIT5) != 0) BaseWrd[3] |= BIT5;
            if ((TPRMI[X] & BIT4) != 0) BaseWrd[4] |= BIT6;
            if ((TPRMI[X] & BIT3) != 0) BaseWrd[3] |= BIT6;
            if ((TPRMI[X] & BIT2) != 0) BaseWrd[4] |= BIT1;
            if ((TPRMI[X] & BIT1) != 0) BaseWrd[4] |= BIT4;
            if ((TPRMI[X] & BIT0) != 0) BaseWrd[5] |= BIT0;
            if ((TPRMI[Y] & BIT7) != 0) BaseWrd[3] |= BIT7;
            if ((TPRMI[Y] & BIT6) != 0) BaseWrd[1] |= BIT4;
            if ((TPRMI[Y] & BIT5) != 0) BaseWrd[0] |= BIT7;
            if ((TPRMI[Y] & BIT4) != 0) BaseWrd[4] |= BIT5;
            if ((TPRMI[Y] & BIT3) != 0) BaseWrd[1] |= BIT7;
            if ((TPRMI[Y] & BIT2) != 0) BaseWrd[1] |= BIT1;
            if ((TPRMI[Y] & BIT1) != 0) BaseWrd[0] |= BIT3;
            if ((TPRMI[Y] & BIT0) != 0) BaseWrd[0] |= BIT2;
            if ((TPRMI[U] & BIT7) != 0) BaseWrd[1] |= BIT6;
            if ((TPRMI[U] & BIT6) != 0) BaseWrd[1] |= BIT2;
            if ((TPRMI[U] & BIT5) != 0) BaseWrd[1] |= BIT0;
            if ((TPRMI[U] & BIT4) != 0) BaseWrd[3] |= BIT3;
            if ((TPRMI[U] & BIT3) != 0) BaseWrd[3] |= BIT2;
            if ((TPRMI[U] & BIT2) != 0) BaseWrd[4] |= BIT2;
            if ((TPRMI[U] & BIT1) != 0) BaseWrd[5] |= BIT6;
            if ((TPRMI[U] & BIT0) != 0) BaseWrd[5] |= BIT3;
            if ((TPRMI[V] & BIT7) != 0) BaseWrd[0] |= BIT0;
            if ((TPRMI[V] & BIT6) != 0) BaseWrd[1] |= BIT5;
            if ((TPRMI[V] & BIT5) != 0) BaseWrd[0] |= BIT1;
            if ((TPRMI[V] & BIT4) != 0) BaseWrd[2] |= BIT3;
            if ((TPRMI[V] & BIT3) != 0) BaseWrd[2] |= BIT6;
            if ((TPRMI[V] & BIT2) != 0) BaseWrd[5] |= BIT5;
            if ((TPRMI[V] & BIT1) != 0) BaseWrd[4] |= BIT7;
            if ((TPRMI[V] & BIT0) != 0) BaseWrd[5] |= BIT4;

            byte BWChkSum = 0;
            byte j = 0;
            // The command is written after the address bits and before the summing loop, so its
            // bits are included in the check value.
            WrBitsCmd((byte)(Command & 0xFF), MCmnd);

            // Example: if only bit 0 (byte 0 mask 0x80) were set, the check value would be
            // TSNDR[0], which is 74.
            for (j = 0; j <= 47; j++)
            {
                if ((BaseWrd[j >> 3] & bitMask[j & 7]) != 0)
                    BWChkSum ^= TSNDR[j];
            }
            // Starting at i = 1 writes only the low seven bits (0x40..0x01) of the check value and
            // drops its 0x80 bit. These bits are added after the sum is taken, so they are not
            // part of it.
            for (i = 1; i <= 7; i++)
                if ((BWChkSum & bitMask[i]) != 0)
                    BaseWrd[MChkS[i] >> 3] |= bitMask[MChkS[i] & 7];
        }

        //--------------------- WrBitsCmd
        private void WrBitsCmd(byte ByteToBeCoded, byte[] positions)
        {
            // The command byte is substituted too, so its raw bits never appear in the word.
            byte bits = TPRMI[ByteToBeCoded];
            for (byte i = 0; i < 8; i++)
            {
                if ((bits & bitMask[i]) != 0)
                {
                    // positions[i] >> 3 picks the byte and positions[i] & 7 picks the bit, the
                    // same layout BaseWrd uses.
                    BaseWrd[positions[i] >> 3] |= bitMask[positions[i] & 7];
                }
            }
        }
    }
}
