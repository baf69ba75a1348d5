/*
 * Drives a transmitter over an RS232 link, sending each command as a framed hex-text packet and
 * converting configuration data between a flat 316-byte editing layout and the device's packed
 * memory layout. Connect clears the reply cache, builds the serial media, forwards its events,
 * then probes the unit with one command to set is8x. That flag later decides packet sizes and
 * whether extended fields are filled. SendCommand carries every command exchange: it checks the
 * cache, reshapes write payloads through PreformatTransmiterWriteArray, and adds XOR, hex encoding
 * and 0x02/0x03 framing. It then undoes each step on the reply and reshapes 0x24 replies through
 * PreformatTransmiterReadArray. The static helpers turn bytes into hex or digit strings and back,
 * and build an HTML event log table from a device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelteRex.Language;
using System.Xml;
using System.Xml.Xsl;
namespace WelteRex.Device
{
    /// <summary>
    /// This is the driver class for TP2000 Transmiters
    /// </summary>
    class TP2000 : TTDevice
    {
        /// <summary>
        /// Set by Connect from the Is8x probe. True selects the 111-byte write frame with extended
        /// bytes 85–110 and makes read replies carry those extended fields. False selects the
        /// 77-byte frame with checksum bytes and zero padding in the read layout. It is still false
        /// while the probe itself runs.
        /// </summary>
        private bool is8x;
        /// <summary>
        /// Replies to commands 0x24, 0x15 and 0x56 are stored here by their first byte and kept for
        /// one connection; Connect empties it.
        /// </summary>
        private SortedDictionary<byte, byte[]> bases = new SortedDictionary<byte, byte[]>();

        /// <summary>
        /// Defalt constructor
        /// </summary>
        public TP2000()
            : base()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="basePath">Devices home directory</param>
        public TP2000(string basePath)
            : base(basePath)
        {

        }

        /// <summary>
        /// Dummy function for TP tramiters
        /// </summary>
        /// <param name="readConfig"></param>
        public override void InitBases(XmlDocument readConfig)
        {
        }

        /// <summary>
        /// Connects the selected media to the Transmiter
        /// </summary>
        public override void Connect(XmlDocument connectionProperties)
        {
            // Emptied before anything else so replies stored during an earlier connection are not
            // returned for this one; the Is8x probe below then runs against an empty cache.
            bases.Clear();
            // Only RS232 is handled; any other CommunicationType throws before a new media object
            // is created or any handler is attached.
            switch (CommunicationType)
            {
                case TTCommunicationType.RS232:
                    media = new Media.RS232(); break;
                default:
                    throw (new Exception(Translations.Translate("DEVICE_INVALID_MEDIA_TYPE")));
            }
            // A fresh media object is made on each Connect, so these handlers attach to it once;
            // they relay its events as this device's own events.
            media.OnConnected += new EventHandler(MediaConnected);
            media.OnDisconnected += new EventHandler(MediaDisconnected);
            media.OnSent += new EventHandler(MediaSent);
            media.Connect(connectionProperties);
            // The probe is only sent when the link came up; otherwise is8x keeps whatever value it
            // had before.
            if (IsConnected)
                is8x = Is8x();
        }

        /// <summary>
        /// Relays the media's send notification; SendCommand also raises OnSent itself after each
        /// non-null reply.
        /// </summary>
        private void MediaSent(object sender, EventArgs e)
        {
            FireOnSentEvent(sender, e);
        }
        private void MediaDisconnected(object sender, EventArgs e)
        {
            FireOnDisconnectedEvent(sender, e);
        }
        private void MediaConnected(object sender, EventArgs e)
        {
            FireOnConnectedEvent(sender, e);
        }
        /// <summary>
        /// Disconnects the selected media from the Transmiter
        /// </summary>
        public override void Disconnect()
        {
            if (this.media.IsConnected)
                this.media.Disconnect();
        }
        /// <summary>
        /// Builds a debug string: the length between bars, three spaces, then each byte as
        /// lowercase hex without zero padding followed by "; ". For {0x0A, 0xFF} it gives "|2|   a;
        /// ff; ".
        /// </summary>
        public string DisplayArray(byte[] buf)
        {
            string strBuf = String.Format("|{0}|   ", buf.Length);
            for (int i = 0; i < buf.Length; i++)
                strBuf += Convert.ToString(buf[i], 16) + "; ";
            return strBuf;
        }
        /// <summary>
        /// Sends a command vector to the Transmiter
        /// </summary>
        /// <param name="command">The command vector to be sent. The first byte is always the command</param>
        /// <returns>The returned value from coresponding commands</returns>
        public override byte[] SendCommand(byte[] command)
        {
            // A first byte of 37 (0x25) marks a payload that is repacked by
            // PreformatTransmiterWriteArray before framing; every other command is sent as given.
            bool isWrite = (command[0] == 37);
            byte cmd = command[0];
            // A stored reply is returned without touching the media, and it is the stored array
            // itself, so a caller that changes it changes what later calls get. Only first bytes
            // 0x24, 0x15 and 0x56 are ever stored, and the lookup ignores every byte after the
            // first.
            if (bases.ContainsKey(cmd))
            {
                return bases[cmd];
            }
            if (isWrite)
            {
                // Repacking happens before the XOR so the checksum covers the bytes actually sent.
                // For non-8x units this calls SendCommand with 0x24 for the resident data, which
                // is served from the cache if it was already read.
                command = PreformatTransmiterWriteArray(command);
            }
            // Order matters: XOR over raw bytes, then hex text, then framing, and the reply is
            // undone in reverse order. Example: {0x24, 0x1D} becomes {0x24, 0x1D, 0x39}, then the
            // ASCII text "241D39", then 0x02 + that text + 0x03, eight bytes in all.
            command = AddXOR(command);
            command = GetAsciiRepresentation(command);
            command = AddControlBytes(command);
            // A null reply is treated as no answer and raises InvalidAnswerException; OnSent is
            // raised only when a reply arrived.
            byte[] res = media.SendCommand(command, 500);
            if (res == null)
                throw new Media.InvalidAnswerException(Translations.Translate("DEVICE_NO_RESPONSE_FROM_MEDIA"));
            else
                FireOnSentEvent(this, new EventArgs());
            // Framing is removed first and the hex text decoded, so ValidAnswer runs on raw bytes
            // with the XOR as the last one.
            res = RemoveControlBytes(res);
            res = ReverseAsciiRepresentation(res);
            if (!ValidAnswer(res))
                throw new Media.ReadException(Translations.Translate("DEVICE_INVALID_PACKET_RECEIVED_FROM_MEDIA"));
            res = RemoveXOR(res);
            // Only 0x24 replies are unpacked into the 316-byte editing layout. The cache then
            // holds that unpacked form, which is what PreformatTransmiterWriteArray reads as
            // residentData.
            if (cmd == 0x24)
            {
                res = PreformatTransmiterReadArray(res);
            }
            if (cmd == 0x24 || cmd == 0x15 || cmd == 0x56)
            {
                // Add cannot meet a duplicate key here, because a key already present returns at
                // the top of the method.
                bases.Add(cmd, res);
            }
            return res;

        }
        /// <summary>
        /// Determines if the transmiter is a x or x+ type
        /// </summary>
        /// <returns>true if command successfull</returns>
        private bool Is8x()
        {

            // Sends {0x94, 0x1D}; any exception from the exchange, such as no answer or a bad XOR,
            // counts as not 8x.
            byte[] buf = null;
            try
            {
                buf = SendCommand(new byte[] { 0x94, 0x1d });
            }
            catch
            {
                return false;
            }
            // SendCommand throws instead of returning null, so reaching here means a valid packet
            // came back and the result is true.
            return (buf != null);
        }
        /// <summary>
        /// Pre-Format the Transmiter write command to handle the data correctly
        /// </summary>
        /// <param name="input">The Transmiter formated array</param>
        /// <returns>Prepared array</returns>
        byte[] PreformatTransmiterWriteArray(byte[] input)
        {
            // input is the 316-byte layout built by PreformatTransmiterReadArray, possibly edited;
            // the output is the device's packed frame. residentData, a read of the same layout
            // from the unit, is fetched only for non-8x units and stays null otherwise, which is
            // why every use of it is guarded by !is8x.
            byte[] residentData = null;
            if (!is8x)
            {
                residentData = this.SendCommand(new byte[] { 0x24, 0x1d });
            }
            // 111 bytes for 8x units, 77 otherwise; positions not written below stay zero.
            byte[] retBuf = is8x ? new byte[111] : new byte[77];
            //in case all general outputs were switched to not used need to clear all out flags
            byte GOACT = input[307];
            // The sum covers bit 0x02 of input[310], [312], [314] and [108], plus the second
            // output bit of each of the eight groups at 51, 59, … 107, each 0 or 2 after a read.
            // If all are zero, GOACT is forced to 0 even when input[307] was 1.
            if ((input[310] & 0x02) + (input[312] & 0x02) + (input[314] & 0x02) + (input[108] & 0x02) +
                       input[51] + input[59] + input[67] + input[75] + input[83] + input[91] + input[99] + input[107] == 0)
            {
                GOACT = 0;
            }

            // With GOACT 0 those flags are cleared in input itself, so the caller's array changes
            // too, and packed bytes 31–33, 51 and 62–64 below come out without them.
            if (GOACT == 0)
            {
                input[310] = Convert.ToByte(input[310] & 0xfd);
                input[312] = Convert.ToByte(input[312] & 0xfd);
                input[314] = Convert.ToByte(input[314] & 0xfd);
                input[108] = Convert.ToByte(input[108] & 0xfd);
                input[51] = 0;
                input[59] = 0;
                input[67] = 0;
                input[75] = 0;
                input[83] = 0;
                input[91] = 0;
                input[99] = 0;
                input[107] = 0;
            }
            // From here each device byte is rebuilt from the layout positions the read side split
            // it into. For example, device byte 8 comes back as input[308] | input[309], its low
            // and high nibbles, and byte 9 as input[2] | input[281], its bits 0x01 and 0x02.
            retBuf[0] = input[0];
            retBuf[1] = input[1];
            retBuf[8] = Convert.ToByte(input[308] | input[309]);
            retBuf[9] = Convert.ToByte(input[2] | input[281]);
            retBuf[65] = input[3];
            retBuf[66] = input[4];
            retBuf[67] = input[5];
            retBuf[68] = input[6];
            retBuf[69] = input[7];
            retBuf[70] = input[8];
            retBuf[71] = input[9];
            retBuf[72] = input[10];
            retBuf[52] = input[11];
            retBuf[53] = input[12];
            retBuf[54] = input[13];
            retBuf[55] = input[14];
            // An all-zero four-byte group is treated as not entered. On non-8x units it is taken
            // from the unit's current data at the same layout positions; on 8x units the zeros are
            // written as they are.
            if (retBuf[52] == 0 && retBuf[53] == 0 && retBuf[54] == 0 && retBuf[55] == 0 && !is8x)
            {
                retBuf[52] = residentData[11];
                retBuf[53] = residentData[12];
                retBuf[54] = residentData[13];
                retBuf[55] = residentData[14];
            }
            retBuf[56] = input[15];
            retBuf[57] = input[16];
            retBuf[58] = input[17];
            retBuf[59] = input[18];
            if (retBuf[56] == 0 && retBuf[57] == 0 && retBuf[58] == 0 && retBuf[59] == 0 && !is8x)
            {
                retBuf[56] = residentData[15];
                retBuf[57] = residentData[16];
                retBuf[58] = residentData[17];
                retBuf[59] = residentData[18];
            }

            // Device byte 51 is reassembled from the zone type (bits 0x30), input[28] (0x08),
            // input[282] (0x04) and GOACT moved back to bit 0x02.
            retBuf[51] = Convert.ToByte(input[19] | input[28] | input[282] | (GOACT * 2));
            // zt can only be 0x00, 0x10, 0x20 or 0x30, so exactly one switch case runs.
            byte zt = Convert.ToByte(input[19] & 0x30);
            // BitConverter uses machine byte order, the same order the read side used when it
            // wrote these two shorts at positions 20 and 23, so the round trip keeps the value.
            Int16 CIDPO = System.BitConverter.ToInt16(input, 20);
            Int16 REPO = System.BitConverter.ToInt16(input, 23);
            byte ZIDLOR = input[22];
            byte ZREPO = input[25];
            // ZIDHO and ZREPHO are the 4-bit extensions split off for zone type 0x10; the read
            // side leaves them 0 for the other types.
            byte ZIDHO = input[109];
            byte ZREPHO = input[110];

            switch (zt)
            {
                case 0:
                    System.Array.Copy(System.BitConverter.GetBytes(CIDPO), 0, retBuf, 12, 2);
                    System.Array.Copy(System.BitConverter.GetBytes(REPO), 0, retBuf, 14, 2);
                    retBuf[16] = ZIDLOR;
                    retBuf[17] = ZREPO;
                    break;
                case 0x10:
                    // Type 0x10 stores a 9-bit value in bits 4–12 with the extension nibble below
                    // it: CIDPO 0x12 and ZIDHO 3 give (0x12 << 4) | 3 = 0x123. Values up to 0x1FF
                    // stay in range; a value above 0x7FF would overflow Convert.ToInt16 and throw.
                    CIDPO = Convert.ToInt16((CIDPO << 4) | ZIDHO);
                    REPO = Convert.ToInt16((REPO << 4) | ZREPHO);
                    System.Array.Copy(System.BitConverter.GetBytes(CIDPO), 0, retBuf, 12, 2);
                    System.Array.Copy(System.BitConverter.GetBytes(REPO), 0, retBuf, 14, 2);
                    retBuf[16] = ZIDLOR;
                    retBuf[17] = ZREPO;
                    break;
                // Types 0x20 and 0x30 copy the shorts unchanged, the same as type 0x00.
                case 0x20:
                    System.Array.Copy(System.BitConverter.GetBytes(CIDPO), 0, retBuf, 12, 2);
                    System.Array.Copy(System.BitConverter.GetBytes(REPO), 0, retBuf, 14, 2);
                    retBuf[16] = ZIDLOR;
                    retBuf[17] = ZREPO;
                    break;
                case 0x30:
                    System.Array.Copy(System.BitConverter.GetBytes(CIDPO), 0, retBuf, 12, 2);
                    System.Array.Copy(System.BitConverter.GetBytes(REPO), 0, retBuf, 14, 2);
                    retBuf[16] = ZIDLOR;
                    retBuf[17] = ZREPO;
                    break;
            }

            // Bytes 46 and 61 are rebuilt from their split parts: 46 from its 0x30 and 0x0F
            // pieces, 61 from two nibbles with input[31] moved to the high one.
            retBuf[46] = Convert.ToByte(input[26] | input[29]);
            retBuf[60] = input[27];
            // On non-8x units a zero here is replaced by the unit's current value, as for the
            // four-byte groups above.
            if (retBuf[60] == 0 && !is8x)
            {
                retBuf[60] = residentData[27];
            }

            retBuf[61] = Convert.ToByte(input[30] | (input[31] << 4));
            retBuf[47] = input[32];
            retBuf[48] = input[33];
            // Positions 34–37 map to device bytes 43, 42, 45, 44 in this crossed order, mirroring
            // the order the read side took them in.
            retBuf[43] = input[34];
            retBuf[42] = input[35];
            retBuf[45] = input[36];
            retBuf[44] = input[37];
            retBuf[49] = input[38];
            retBuf[50] = input[39];
            retBuf[48] = input[33];
            retBuf[7] = input[40];
            // Device bytes 31–33 combine the top five bits kept in the AUX values at 310, 312 and
            // 314 with the low three bits stored at 311, 313 and 315. Bits 0–1 of the AUX values
            // go to byte 64 instead.
            retBuf[31] = Convert.ToByte((input[310] & 0xf8) | (input[311] & 0x07));
            retBuf[32] = Convert.ToByte((input[312] & 0xf8) | (input[313] & 0x07));
            retBuf[33] = Convert.ToByte((input[314] & 0xf8) | (input[315] & 0x07));
            // Eight groups of eight layout bytes, with j = 8*i. The five flag bytes at 44+j..48+j
            // are ORed with the low three bits at 283+i into device byte 23+i, and the value at
            // 49+j goes to 34+i. For i = 2 that reads input[60..64], input[285] and input[65].
            for (int i = 0, j = 0; i < 8; i++, j += 8)
            {
                retBuf[23 + i] = Convert.ToByte(input[44 + j] | input[45 + j] | input[46 + j] | input[47 + j] | input[48 + j] | input[283 + i]);
                retBuf[34 + i] = input[49 + j];
            }

            // GOACT becomes 0 or 2, the value the second bit of each pair has in the layout, so
            // the AND keeps that bit only when outputs are active.
            GOACT = Convert.ToByte(GOACT * 2);
            // Bytes 62 and 63 each pack four two-bit pairs at shifts 0, 2, 4 and 6. The first bit
            // is held as 0 or 1 and the second as 0 or 2, so input[50] = 1 and input[51] = 2 give
            // 3 in bits 0–1.
            retBuf[62] = Convert.ToByte(input[50] | (input[51] & GOACT) | (input[58] << 2) | ((input[59] & GOACT) << 2) | (input[66] << 4) | ((input[67] & GOACT) << 4) | (input[74] << 6) | ((input[75] & GOACT) << 6));
            retBuf[63] = Convert.ToByte(input[82] | (input[83] & GOACT) | (input[90] << 2) | ((input[91] & GOACT) << 2) | (input[98] << 4) | ((input[99] & GOACT) << 4) | (input[106] << 6) | ((input[107] & GOACT) << 6));
            // Byte 64 takes the low two bits of each AUX value and of input[108] into bits 0–1,
            // 2–3, 4–5 and 6–7, reversing how the read side split byte 64.
            retBuf[64] = Convert.ToByte((input[310] & 0x03) | ((input[312] & 0x03) << 2) | ((input[314] & 0x03) << 4) | ((input[108] & 0x03) << 6));
            // The extended bytes exist only in the 111-byte frame. Bytes 85–91 take eight layout
            // entries each from input[111] onward, paired as above. Bytes 92–110 take six each,
            // ORed together because the read side kept them at their own bit positions. j reaches
            // 167 after the first loop and 281 after the second.
            if (is8x)
            {
                int j = 111;
                for (int i = 85; i < 92; i++)
                {
                    retBuf[i] = Convert.ToByte(input[j] |
                        input[j + 1] |
                        (input[j + 2] << 2) |
                        (input[j + 3] << 2) |
                        (input[j + 4] << 4) |
                        (input[j + 5] << 4) |
                        (input[j + 6] << 6) |
                        (input[j + 7] << 6));
                    j += 8;
                }
                for (int i = 92; i < 111; i++)
                {
                    retBuf[i] = Convert.ToByte(input[j] |
                        input[j + 1] |
                        input[j + 2] |
                        input[j + 3] |
                        input[j + 4] |
                        input[j + 5]);
                    j += 6;
                }
            }
            else
            {                //calculate correct checksums
                // Non-8x frames have no extended part; instead bytes 65–76 are filled from
                // TP2000Calculations.BaseWrd, computed from each short and its companion byte at
                // 16 or 17. This overwrites 65–72, which were set from input[3..10] earlier.
                TP2000Calculations cal = new TP2000Calculations();
                cal.ComputeBaseWord(BitConverter.ToInt16(retBuf, 12), retBuf[16], 0, 57);
                Array.Copy(cal.BaseWrd, 0, retBuf, 65, 6);

                cal.ComputeBaseWord(BitConverter.ToInt16(retBuf, 14), retBuf[17], 0, 57);
                Array.Copy(cal.BaseWrd, 0, retBuf, 71, 6);
            }
            // Bytes 6, 18 and 19 are repacked from single bits (input[291..298] into bits 0–7) and
            // from two-bit fields, four per byte. Values wider than 1 or 3 would overlap their
            // neighbours through the additions or overflow Convert.ToByte.
            retBuf[6] = Convert.ToByte(input[291] + (input[292] << 1) + (input[293] << 2) + (input[294] << 3) + (input[295] << 4) + (input[296] << 5) + (input[297] << 6) + (input[298] << 7));
            retBuf[18] = Convert.ToByte(input[299] + (input[300] << 2) + (input[301] << 4) + (input[302] << 6));
            retBuf[19] = Convert.ToByte(input[303] + (input[304] << 2) + (input[305] << 4) + (input[306] << 6));

            return retBuf;
        }
        /// <summary>
        /// Pre-Format the Transmiter read command reply to a data in correct format
        /// </summary>
        /// <param name="input"></param>
        /// <returns>Prepared array containing the formated data</returns>
        byte[] PreformatTransmiterReadArray(byte[] input)
        {

            // Unpacks a device reply into a flat list holding one field per entry, reading indices
            // up to 72, or up to 110 on 8x units. The resulting 316-byte layout is what
            // PreformatTransmiterWriteArray expects, so the order of every Add here fixes the
            // positions used there.
            List<byte> ls = new List<byte>();
            ls.Add(input[0]);
            ls.Add(input[1]);
            // Only bit 0x01 of device byte 9 lands here; bit 0x02 goes to position 281, and the
            // write side ORs the two back together.
            ls.Add(Convert.ToByte(input[9] & 0x01));
            // Device bytes 65–72 are cut to their low six bits at positions 3–10.
            ls.Add(Convert.ToByte(input[65] & 0x3f));
            ls.Add(Convert.ToByte(input[66] & 0x3f));
            ls.Add(Convert.ToByte(input[67] & 0x3f));
            ls.Add(Convert.ToByte(input[68] & 0x3f));
            ls.Add(Convert.ToByte(input[69] & 0x3f));
            ls.Add(Convert.ToByte(input[70] & 0x3f));
            ls.Add(Convert.ToByte(input[71] & 0x3f));
            ls.Add(Convert.ToByte(input[72] & 0x3f));
            ls.Add(input[52]);
            ls.Add(input[53]);
            ls.Add(input[54]);
            ls.Add(input[55]);
            ls.Add(input[56]);
            ls.Add(input[57]);
            ls.Add(input[58]);
            ls.Add(input[59]);
            /***** test output zone types *****/
            byte zt = Convert.ToByte(input[51] & 0x30);
            ls.Add(zt);
            Int16 CIDPO = 0;
            Int16 REPO = 0;
            byte CIDPOE = 0;
            byte REPOE = 0;
            byte ZIDLOR = 0;
            byte ZREPO = 0;
            switch (zt)
            {
                case 0x0:
                    // Types 0x00 and 0x20 keep the low 13 bits of each short; type 0x30 keeps all
                    // 16.
                    CIDPO = Convert.ToInt16(System.BitConverter.ToInt16(input, 12) & 0x1FFF);
                    REPO = Convert.ToInt16(System.BitConverter.ToInt16(input, 14) & 0x1FFF);
                    ZIDLOR = input[16];
                    ZREPO = input[17];
                    CIDPOE = 0;
                    REPOE = 0;
                    break;
                // Type 0x10 splits each short: bits 4–12 shifted down become the value, and the
                // low nibble becomes the extension at positions 109 and 110. On a little-endian
                // machine, bytes 0x23, 0x01 read as 0x0123 and give CIDPO 0x12 and CIDPOE 3.
                case 0x10:
                    CIDPO = Convert.ToInt16(System.BitConverter.ToInt16(input, 12) & 0x1ff0); // 9 bits for extension, 4 mask
                    REPO = Convert.ToInt16(System.BitConverter.ToInt16(input, 14) & 0x1ff0);
                    CIDPO = Convert.ToInt16(CIDPO >> 4);
                    REPO = Convert.ToInt16(REPO >> 4);
                    ZIDLOR = input[16];
                    ZREPO = input[17];
                    CIDPOE = Convert.ToByte(System.BitConverter.ToInt16(input, 12) & 0x0f);
                    REPOE = Convert.ToByte(System.BitConverter.ToInt16(input, 14) & 0x0f);
                    break;
                case 0x20:
                    CIDPO = Convert.ToInt16(System.BitConverter.ToInt16(input, 12) & 0x1FFF);
                    REPO = Convert.ToInt16(System.BitConverter.ToInt16(input, 14) & 0x1FFF);
                    ZIDLOR = input[16];
                    ZREPO = input[17];
                    CIDPOE = 0;
                    REPOE = 0;
                    break;
                case 0x30:
                    CIDPO = System.BitConverter.ToInt16(input, 12);
                    REPO = System.BitConverter.ToInt16(input, 14);
                    ZIDLOR = input[16];
                    ZREPO = input[17];
                    CIDPOE = 0;
                    REPOE = 0;
                    break;
            }
            // Each short takes two entries, so CIDPO sits at 20–21 and REPO at 23–24, the offsets
            // BitConverter.ToInt16 reads on the write side.
            ls.AddRange(System.BitConverter.GetBytes(CIDPO));
            ls.Add(ZIDLOR);
            ls.AddRange(System.BitConverter.GetBytes(REPO));
            ls.Add((ZREPO));
            ls.Add(Convert.ToByte(input[46] & 0x30));
            ls.Add(input[60]);
            ls.Add(Convert.ToByte(input[51] & 0x08));
            ls.Add(Convert.ToByte(input[46] & 0x0F));
            ls.Add(Convert.ToByte(input[61] & 0x0F));
            ls.Add(Convert.ToByte((input[61] & 0xF0) >> 4));
            ls.Add(Convert.ToByte(input[47] & 0x7f));
            ls.Add(Convert.ToByte(input[48] & 0x7f));
            ls.Add(input[43]);
            ls.Add(input[42]);
            ls.Add(input[45]);
            ls.Add(input[44]);
            ls.Add(input[49]);
            ls.Add(input[50]);
            ls.Add(input[7]);
            // Three zero entries fill positions 41–43 so the eight groups start at 44.
            ls.Add((byte)0);
            ls.Add((byte)0);
            ls.Add((byte)0);
            // Eight groups follow, one per device byte 23–30. Each holds five flags left at their
            // own bit values 0x08–0x80, the value from byte 34+i, and one two-bit pair from byte
            // 62 or 63 stored as 0/1 and 0/2. The low three bits of 23–30 are stored separately at
            // 283–290.
            ls.Add(Convert.ToByte(input[23] & 0x8));
            ls.Add(Convert.ToByte(input[23] & 0x10));
            ls.Add(Convert.ToByte(input[23] & 0x20));
            ls.Add(Convert.ToByte(input[23] & 0x40));
            ls.Add(Convert.ToByte(input[23] & 0x80));
            ls.Add(input[34]);
            ls.Add(Convert.ToByte(input[62] & 0x1));
            ls.Add(Convert.ToByte((input[62] & 0x2)));
            ls.Add(Convert.ToByte(input[24] & 0x8));
            ls.Add(Convert.ToByte(input[24] & 0x10));
            ls.Add(Convert.ToByte(input[24] & 0x20));
            ls.Add(Convert.ToByte(input[24] & 0x40));
            ls.Add(Convert.ToByte(input[24] & 0x80));
            ls.Add(input[35]);
            ls.Add(Convert.ToByte((input[62] & 0x4) >> 2));
            ls.Add(Convert.ToByte((input[62] & 0x8) >> 2));
            ls.Add(Convert.ToByte(input[25] & 0x8));
            ls.Add(Convert.ToByte(input[25] & 0x10));
            ls.Add(Convert.ToByte(input[25] & 0x20));
            ls.Add(Convert.ToByte(input[25] & 0x40));
            ls.Add(Convert.ToByte(input[25] & 0x80));
            ls.Add(input[36]);
            ls.Add(Convert.ToByte((input[62] & 0x10) >> 4));
            ls.Add(Convert.ToByte((input[62] & 0x20) >> 4));
            ls.Add(Convert.ToByte(input[26] & 0x8));
            ls.Add(Convert.ToByte(input[26] & 0x10));
            ls.Add(Convert.ToByte(input[26] & 0x20));
            ls.Add(Convert.ToByte(input[26] & 0x40));
            ls.Add(Convert.ToByte(input[26] & 0x80));
            ls.Add(input[37]);
            ls.Add(Convert.ToByte((input[62] & 0x40) >> 6));
            ls.Add(Convert.ToByte((input[62] & 0x80) >> 6));
            ls.Add(Convert.ToByte(input[27] & 0x8));
            ls.Add(Convert.ToByte(input[27] & 0x10));
            ls.Add(Convert.ToByte(input[27] & 0x20));
            ls.Add(Convert.ToByte(input[27] & 0x40));
            ls.Add(Convert.ToByte(input[27] & 0x80));
            ls.Add(input[38]);
            ls.Add(Convert.ToByte(input[63] & 0x1));
            ls.Add(Convert.ToByte(input[63] & 0x2));
            ls.Add(Convert.ToByte(input[28] & 0x8));
            ls.Add(Convert.ToByte(input[28] & 0x10));
            ls.Add(Convert.ToByte(input[28] & 0x20));
            ls.Add(Convert.ToByte(input[28] & 0x40));
            ls.Add(Convert.ToByte(input[28] & 0x80));
            ls.Add(input[39]);
            ls.Add(Convert.ToByte((input[63] & 0x4) >> 2));
            ls.Add(Convert.ToByte((input[63] & 0x8) >> 2));
            ls.Add(Convert.ToByte(input[29] & 0x8));
            ls.Add(Convert.ToByte(input[29] & 0x10));
            ls.Add(Convert.ToByte(input[29] & 0x20));
            ls.Add(Convert.ToByte(input[29] & 0x40));
            ls.Add(Convert.ToByte(input[29] & 0x80));
            ls.Add(input[40]);
            ls.Add(Convert.ToByte((input[63] & 0x10) >> 4));
            ls.Add(Convert.ToByte((input[63] & 0x20) >> 4));
            ls.Add(Convert.ToByte(input[30] & 0x8));
            ls.Add(Convert.ToByte(input[30] & 0x10));
            ls.Add(Convert.ToByte(input[30] & 0x20));
            ls.Add(Convert.ToByte(input[30] & 0x40));
            ls.Add(Convert.ToByte(input[30] & 0x80));
            ls.Add(input[41]);
            ls.Add(Convert.ToByte((input[63] & 0x40) >> 6));
            ls.Add(Convert.ToByte((input[63] & 0x80) >> 6));
            // Bits 6 and 7 of byte 64 become 0–3 at position 108; the write side shifts them back
            // by 6.
            byte aipOnBpsOn = Convert.ToByte((((input[64] & 0x40) >> 6) | ((input[64] & 0x80) >> 6)));
            ls.Add(aipOnBpsOn);
            ls.Add(CIDPOE);
            ls.Add(REPOE);
            // On 8x units, bytes 85–91 give eight pair entries each (56) and bytes 92–110 six
            // entries each (114), 170 in all. Non-8x units get 170 zeros, so every later position
            // is the same for both.
            if (is8x)
            {
                for (int i = 85; i < 92; i++)
                {
                    ls.Add(Convert.ToByte(input[i] & 0x1));
                    ls.Add(Convert.ToByte(input[i] & 0x2));
                    ls.Add(Convert.ToByte((input[i] & 0x4) >> 2));
                    ls.Add(Convert.ToByte((input[i] & 0x8) >> 2));
                    ls.Add(Convert.ToByte((input[i] & 0x10) >> 4));
                    ls.Add(Convert.ToByte((input[i] & 0x20) >> 4));
                    ls.Add(Convert.ToByte((input[i] & 0x40) >> 6));
                    ls.Add(Convert.ToByte((input[i] & 0x80) >> 6));
                }
                for (int i = 92; i < 111; i++)
                {
                    // The low three bits stay together as one 0–7 entry and the five upper bits
                    // keep their own values, which is why the write side only ORs them.
                    ls.Add(Convert.ToByte(input[i] & 0x7));
                    ls.Add(Convert.ToByte(input[i] & 0x8));
                    ls.Add(Convert.ToByte(input[i] & 0x10));
                    ls.Add(Convert.ToByte(input[i] & 0x20));
                    ls.Add(Convert.ToByte(input[i] & 0x40));
                    ls.Add(Convert.ToByte(input[i] & 0x80));
                }
            }
            else
            {
                ls.AddRange(new byte[170]); // populate with 0's to simulate the 8x output
            }
            // Position 281 takes bit 0x02 of byte 9 and 282 takes bit 0x04 of byte 51; 283–290
            // then hold the low three bits of bytes 23–30.
            ls.Add(Convert.ToByte(input[9] & 0x02));
            ls.Add(Convert.ToByte(input[51] & 0x04));
            ls.Add(Convert.ToByte(input[23] & 0x07));
            ls.Add(Convert.ToByte(input[24] & 0x07));
            ls.Add(Convert.ToByte(input[25] & 0x07));
            ls.Add(Convert.ToByte(input[26] & 0x07));
            ls.Add(Convert.ToByte(input[27] & 0x07));
            ls.Add(Convert.ToByte(input[28] & 0x07));
            ls.Add(Convert.ToByte(input[29] & 0x07));
            ls.Add(Convert.ToByte(input[30] & 0x07));

            // Byte 6 is split into eight single-bit entries at 291–298, and bytes 18 and 19 into
            // four two-bit entries each at 299–306.
            ls.Add(Convert.ToByte(input[6] & 0x1));
            ls.Add(Convert.ToByte((input[6] & 0x2) >> 1));
            ls.Add(Convert.ToByte((input[6] & 0x4) >> 2));
            ls.Add(Convert.ToByte((input[6] & 0x8) >> 3));
            ls.Add(Convert.ToByte((input[6] & 0x10) >> 4));
            ls.Add(Convert.ToByte((input[6] & 0x20) >> 5));
            ls.Add(Convert.ToByte((input[6] & 0x40) >> 6));
            ls.Add(Convert.ToByte((input[6] & 0x80) >> 7));
            ls.Add(Convert.ToByte(input[18] & 0x3));
            ls.Add(Convert.ToByte((input[18] & 0xC) >> 2));
            ls.Add(Convert.ToByte((input[18] & 0x30) >> 4));
            ls.Add(Convert.ToByte((input[18] & 0xC0) >> 6));
            ls.Add(Convert.ToByte(input[19] & 0x3));
            ls.Add(Convert.ToByte((input[19] & 0xC) >> 2));
            ls.Add(Convert.ToByte((input[19] & 0x30) >> 4));
            ls.Add(Convert.ToByte((input[19] & 0xC0) >> 6));
            // Position 307 holds bit 0x02 of byte 51 as 0 or 1, which the write side reads back as
            // GOACT. Byte 8 is then split into its low nibble and its unshifted high nibble at 308
            // and 309.
            ls.Add(Convert.ToByte((input[51] & 0x2)/2));
            ls.Add(Convert.ToByte((input[8] & 0x0f)));
            ls.Add(Convert.ToByte((input[8] & 0xf0)));
            // Each AUX value keeps the top five bits of byte 31, 32 or 33 and carries a two-bit
            // pair from byte 64 in its low bits. The low three bits of 31–33 are added after each
            // one, giving the order down, on, duration at 310, 312 and 314.
            byte AUXON = Convert.ToByte((input[32] & 0xF8) | ((input[64] & 0x4) >> 2) | ((input[64] & 0x8) >> 2));
            byte AUXDOWN = Convert.ToByte((input[31] & 0xF8) | (input[64] & 0x1) | (input[64] & 0x2));
            byte AUXDUR = Convert.ToByte((input[33] & 0xF8) | ((input[64] & 0x10) >> 4) | ((input[64] & 0x20) >> 4));
            ls.Add(AUXDOWN);
            ls.Add(Convert.ToByte(input[31] & 0x07));
            ls.Add(AUXON);
            ls.Add(Convert.ToByte(input[32] & 0x07));
            ls.Add(AUXDUR);
            ls.Add(Convert.ToByte(input[33] & 0x07));
            return ls.ToArray();
        }
        /// <summary>
        /// Computes the validity of the data sent from Transmiter
        /// </summary>
        /// <param name="buf">The data sent from Transmiter</param>
        /// <returns>true if valid packet</returns>
        private bool ValidAnswer(byte[] buf)
        {
            // The last byte must equal the XOR of all earlier bytes: {0x24, 0x1D, 0x39} passes
            // since 0x24 ^ 0x1D = 0x39. A one-byte packet compares its only byte with itself and
            // passes; an empty one throws IndexOutOfRangeException on buf[0].
            byte xorbyte = buf[0];
            for (int i = 1; i < buf.Length - 1; i++)
                xorbyte = Convert.ToByte(xorbyte ^ buf[i]);
            return (xorbyte == buf[buf.Length - 1]);
        }

        /// <summary>
        /// Retrieves the event log
        /// </summary>
        /// <param name="device">Device tht holds the Transmiter</param>
        /// <param name="result">String builder containing the event log</param>
        public static void CA40_LOG(TTDevice device, StringBuilder result)
        {
            result.Append("<table width=\"100%\">");
            result.Append("<tr><td>Event</td><td>Zone</td><td>User</td><td>Month</td><td>Day</td><td>Hour</td><td>Mins</td>");

            // Command 0x17 returns the entry count at byte 2. Entries are then fetched one by one
            // with 0x19 and the index, from count-1 down to 0, giving one row each; a count of 0
            // adds no rows.
            byte[] buf = device.SendCommand(new byte[] { 0x17, 0x1d });

            int numLines = buf[2];
            numLines--;
            while (numLines >= 0)
            {
                byte[] entry = device.SendCommand(new byte[] { 0x19, 0x1d, Convert.ToByte(numLines) });
                // Cells take entry bytes 2, 3, 4 and 6–9; byte 5 is not shown, and byte 2 is
                // turned into a name by EventCode.
                result.Append(String.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td>",
                        EventCode(entry[2]), entry[3], entry[4], entry[6], entry[7], entry[8], entry[9]));
                numLines--;
            }

            result.Append("</table>");
        }

        /// <summary>
        /// Returns the code for the reported event
        /// </summary>
        /// <param name="b">The reported event code</param>
        /// <returns>String</returns>
        private static string EventCode(byte b)
        {
            // Codes 0–42 map to fixed names; any other code yields an empty string rather than an
            // error, so an unknown event shows a blank cell.
            switch (b)
            {
                case 0: return "EV_ERROR";
                case 1: return "EV_BURG_ALARM";
                case 2: return "EV_BURG_ALARM_REST";
                case 3: return "EV_FIRE";
                case 4: return "EV_FIRE_REST";
                case 5: return "EV_PANIC";
                case 6: return "EV_PANIC_REST";
                case 7: return "EV_TAMPER";
                case 8: return "EV_TAMPER_REST";
                case 9: return "EV_MEDICAL";
                case 10: return "EV_MEDICAL_REST";
                case 11: return "EV_BURG_BPS";
                case 12: return "EV_BURG_BPS_REST";
                case 13: return "EV_FIRE_BPS";
                case 14: return "EV_FIRE_BPS_REST";
                case 15: return "EV_PANIC_BPS";
                case 16: return "EV_PANIC_BPS_REST";
                case 17: return "EV_TAMPER_BPS";
                case 18: return "EV_TAMPER_BPS_REST";
                case 19: return "EV_TAMP_BPS";
                case 20: return "EV_TAMP_BPS_REST";
                case 21: return "EV_DISARM_USER";
                case 22: return "EV_DISARM_REMOTE";
                case 23: return "EV_DISARM_KEY";
                case 24: return "EV_ARM_USER";
                case 25: return "EV_ARM_REMOTE";
                case 26: return "EV_ARM_KEY";
                case 27: return "EV_QUICK_ARM";
                case 28: return "EV_PROG_ENG";
                case 29: return "EV_PROG_ENG_END";
                case 30: return "EV_DURESS";
                case 31: return "EV_COMM_LINE";
                case 32: return "EV_COMM_LINE_REST";
                case 33: return "EV_COMM_FAIL";
                case 34: return "EV_TEST_AUTO";
                case 35: return "EV_TEST_MANUAL";
                case 36: return "EV_FUSE";
                case 37: return "EV_FUSE_REST";
                case 38: return "EV_SYSTEM_RESET";
                case 39: return "EV_AC_LOSS";
                case 40: return "EV_AC_REST";
                case 41: return "EV_BAT_LOW";
                case 42: return "EV_BAT_REST";
                default: return "";
            }
        }
        /// <summary>
        /// Computes and adds the xor byte to the end of a command
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <returns>The command sequence with XOR added</returns>
        private byte[] AddXOR(byte[] cmd)
        {
            // The checksum is seeded with cmd[0] and every later byte is XORed into the extra last
            // slot, then the original bytes are copied in front. An empty cmd throws on cmd[0].
            int byteArrayLength = cmd.Length;
            byte[] retval = new byte[cmd.Length + 1]; //this already has 0x00 on all positions
            retval[byteArrayLength] = cmd[0];
            for (int i = 1; i < cmd.Length; i++)
                retval[byteArrayLength] = Convert.ToByte(retval[byteArrayLength] ^ cmd[i]);
            System.Array.Copy(cmd, 0, retval, 0, byteArrayLength);
            return retval;
        }

        /// <summary>
        /// Removes the XOR byte from a command
        /// </summary>
        /// <param name="cmd">The command to remove XOR</param>
        /// <returns>The command sequence with XOR removed</returns>
        private byte[] RemoveXOR(byte[] cmd)
        {
            // Drops only the last byte; in SendCommand, ValidAnswer has already checked it before
            // this runs.
            byte[] retval = new byte[cmd.Length - 1];
            System.Array.Copy(cmd, 0, retval, 0, retval.Length); // remove xor
            return retval;
        }

        /// <summary>
        /// Converts the command line to an ASCII representation of each byte
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <returns>The same command represented in ASCII</returns>
        private byte[] GetAsciiRepresentation(byte[] cmd)
        {
            // Each byte becomes two uppercase hex characters, with a leading zero added when
            // needed, so 0x0A gives "0A" and the output is twice the input length;
            // ReverseAsciiRepresentation relies on that pairing.
            string str = "";
            foreach (byte b in cmd)
            {
                string s = Convert.ToString(b, 16).ToUpper();
                if (s.Length == 1)
                    s = '0' + s;
                str += s;
            }
            return Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Translates the bytes received from the Transiter to a Byte array value
        /// </summary>
        /// <param name="cmd">The buffered string from the media</param>
        /// <returns>The byte array representation</returns>
        private byte[] ReverseAsciiRepresentation(byte[] cmd)
        {
            // Reads the text two characters at a time as one hex byte, so "241D39" gives {0x24,
            // 0x1D, 0x39}. An odd length makes the last Substring run past the end and throw, and
            // a non-hex character throws FormatException.
            byte[] retval = new byte[cmd.Length / 2];
            string str = Encoding.ASCII.GetString(cmd);
            for (int i = 0; i < str.Length; i += 2)
            {
                retval[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
            }
            return retval;
        }

        /// <summary>
        /// Add the control bytes to the begining and end of a command
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <returns>The command sequence with control bytes</returns>
        private byte[] AddControlBytes(byte[] cmd)
        {
            // The array grows by two, with 0x02 first and 0x03 last around the hex text.
            byte[] cmdOut = new byte[cmd.Length + 2];
            cmdOut[0] = 0x02;
            cmdOut[cmdOut.Length - 1] = 0x03;
            System.Array.Copy(cmd, 0, cmdOut, 1, cmd.Length);
            return cmdOut;

        }

        /// <summary>
        /// Removes the control bytes of a command
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <returns>The command sequence with conrol bytes removed</returns>
        private byte[] RemoveControlBytes(byte[] cmd)
        {
            // Scans back for the last 0x03 and keeps the bytes between index 1 and it, dropping
            // byte 0 whatever it holds and anything after the 0x03. With no 0x03 the scan ends at
            // -1 and the result is empty.
            int i = cmd.Length - 1;
            while (i >= 0 && cmd[i] != 3) i--;
            List<byte> ls = new List<byte>();
            for (int j = 1; j < i; j++)
                ls.Add(cmd[j]);
            return ls.ToArray();
        }

        /// <summary>
        /// Converts a Hex String to a Byte array (Hex String has byte format)
        /// </summary>
        /// <param name="ins">Input Hex string - "7B3C" </param>
        /// <returns>Byte array - {0x7B, 0x3C}</returns>
        public static byte[] String2ByteArray(string ins)
        {
            // Two characters make one byte; with an odd length the last character is skipped, so
            // "0A1" gives {0x0A}. A non-hex pair throws FormatException.
            byte[] b = new byte[ins.Length / 2];
            for (int i = 0; i < ins.Length - 1; i += 2)
            {
                string str = ins.Substring(i, 1) + ins.Substring(i + 1, 1);
                b[i / 2] = Convert.ToByte(str, 16);
            }
            return b;
        }

        /// <summary>
        /// Translates from byte array to hex string
        /// </summary>
        /// <param name="data">Input byte array</param>
        /// <param name="bytePos">Position of first character to be tranlsated</param>
        /// <param name="length">Number of bytes to translate. Each byte translates to 2 characters in hex string</param>
        /// <param name="result">Output string</param>
        public static void BYTE2HEX(byte[] data, int bytePos, int length, ref string result)
        {
            // Bytes from bytePos to bytePos + length - 1 become text before GetUnicodeValue
            // receives it; a length of 0 passes an empty string.
            string str = "";
            for (int i = bytePos; i < bytePos + length; i++)
            {
                // Two digits per byte: 0x05 gives "05" and 0xAB gives "ab".
                str += data[i].ToString("x2");
            }
            result = CommonFuncs.GetUnicodeValue(str);
        }

        /// <summary>
        /// Translates form text (string of characters) to byte array each character will occupy one byte
        /// </summary>
        /// <param name="data">Input string to be translated into an byte array</param>
        /// <param name="result">Result</param>
        public static void TEXT2BYTES(string data, ref byte[] result)
        {
            // Each character is parsed on its own as a decimal number, so "12a" gives {1, 2, 0}: a
            // character that does not parse becomes 0 instead of throwing.
            byte[] b = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                try
                {
                    b[i] = Byte.Parse(data.Substring(i, 1));
                }
                catch
                {
                    b[i] = 0x00;
                }
            }
            result = b;
        }

        /// <summary>
        /// Translates from Number in string format to a byte array
        /// </summary>
        /// <param name="data">Input string</param>
        /// <param name="result">Resulted byte array</param>
        public static void TEXT2NUMBER(string data, ref byte[] result)
        {
            // The hex text is first turned into bytes and decoded as UTF-16 little-endian text,
            // then each character must be a single hex digit. For example, "31003200" gives the
            // bytes 31 00 32 00, the text "12" and the result {1, 2}. Any character that is not a
            // hex digit throws FormatException.
            string tmp = Encoding.Unicode.GetString(String2ByteArray(data));
            byte[] b = new byte[tmp.Length];
            for (int i = 0; i < tmp.Length; i++)
                b[i] = Convert.ToByte(tmp.Substring(i, 1), 16);
            result = b;
        }

        /// <summary>
        /// Translates from formated string to array of bytes
        /// </summary>
        /// <param name="data">Formated string</param>
        /// <param name="result">Resulted byte array in Number format</param>
        public static void TEXT2NUMBERF(string data, ref byte[] result)
        {
            // Runs the same steps as TEXT2NUMBER and gives the same result for the same input.
            string tmp = Encoding.Unicode.GetString(String2ByteArray(data));
            byte[] b = new byte[tmp.Length];
            for (int i = 0; i < tmp.Length; i++)
                b[i] = Convert.ToByte(tmp.Substring(i, 1), 16);
            result = b;
        }

        /// <summary>
        /// Translates a byte array to a string value form
        /// </summary>
        /// <param name="data">Input byte array</param>
        /// <param name="bytePos">Position in byte array where translation starts</param>
        /// <param name="length">Number of byt element to be translated</param>
        /// <param name="result">Resulted string</param>
        public static void NUMBER2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            // Only the low nibble of each byte is used, as one lowercase hex digit: {0x31, 0x0A}
            // gives "1a" before GetUnicodeValue. bytePos + length must stay within data.
            string str = "";
            for (int i = bytePos; i < bytePos + length; i++)
            {
                Byte b = Convert.ToByte(data[i] & 0x0F);
                str += Convert.ToString(b, 16);
            }
            result = CommonFuncs.GetUnicodeValue(str);
        }

        /// <summary>
        /// Formated values translation of Byte array to Text - used for unformatted keypad slots
        /// </summary>
        /// <param name="data">Input byte array</param>
        /// <param name="bytePos">Position in byte array where translation starts</param>
        /// <param name="length">Number of byt element to be translated</param>
        /// <param name="result">Resulted string</param>
        public static void NUMBER2TEXTF(byte[] data, int bytePos, int length, ref string result)
        {
            // Uses the same digits as NUMBER2TEXT but in uppercase. If any digit is F the whole
            // string is emptied, so {0x01, 0x0F} gives "1F" and then "".
            string str = "";
            for (int i = bytePos; i < bytePos + length; i++)
            {
                Byte b = Convert.ToByte(data[i] & 0x0F);
                str += Convert.ToString(b, 16).ToUpper();
            }
            if (str.IndexOf("F") > -1)
            {
                str = "";
            }
            result = CommonFuncs.GetUnicodeValue(str);
        }
    }
}
