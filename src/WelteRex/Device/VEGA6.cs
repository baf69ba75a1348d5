/*
 * Drives a VEGA6 controller through an RS232 media object, framing each binary command as hex text
 * and decoding and caching some replies. SendCommand repacks a 0x25 command into a 111-byte device
 * image and appends an XOR checksum byte. It then writes every byte as two uppercase hex
 * characters, wraps the text in bytes 2 and 3 and sends it with a 300 ms timeout. A reply goes
 * through the same steps in reverse, and a 0x24 reply is unpacked into a flat 307-entry list laid
 * out exactly as the 0x25 input expects. Connect creates the media, so it must run before
 * SendCommand or Disconnect. Static helpers build an HTML event log over any TTDevice and convert
 * between hex text, digits and byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelteRex.Media;
using WelteRex.Device;
using WelteRex.Language;
using System.Xml;

namespace WelteRex.Device
{
    /// <summary>
    /// Speaks the framed hex protocol over whatever media Connect created, and keeps the
    /// per-connection reply cache in bases.
    /// </summary>
    class VEGA6 : TTDevice
    {
        /// <summary>
        /// Decoded replies keyed by command code; SendCommand checks ContainsKey before Add, so the
        /// Add never meets a duplicate key, and Connect empties it.
        /// </summary>
        private SortedDictionary<byte, byte[]> bases = new SortedDictionary<byte, byte[]>();

        public VEGA6(): base(){}
        public VEGA6(string basePath): base(basePath){}

        /// <summary>
        /// Does nothing with the configuration; bases is filled only as SendCommand receives
        /// replies.
        /// </summary>
        public override void InitBases(XmlDocument readConfig)
        {}                

        /// <summary>
        /// Clears the cache, then builds a new media object for the communication type. Only RS232
        /// is accepted, and any other type throws a translated error before the media field is
        /// replaced.
        /// </summary>
        public override void Connect(XmlDocument connectionProperties)
        {
            bases.Clear();
            switch (this.CommunicationType)
            {
                case TTCommunicationType.RS232:
                    {
                        media = new RS232();
                        break;
                    }
                default:
                    {
                        throw new Exception(Translations.Translate("DEVICE_INVALID_MEDIA_TYPE"));
                    }
                }
            // Each handler re-raises the media event as this device's own event, passing the media
            // through as sender.
            media.OnConnected += new EventHandler(MediaConnected);
            media.OnDisconnected += new EventHandler(MediaDisconnected);
            media.OnSent += new EventHandler(MediaSent);
            media.Connect(connectionProperties);
        }

        void MediaSent(object sender, EventArgs e)
        {
            this.FireOnSentEvent(sender, e);
        }

        void MediaDisconnected(object sender, EventArgs e)
        {
            this.FireOnDisconnectedEvent(sender, e);
        }

        void MediaConnected(object sender, EventArgs e)
        {
            this.FireOnConnectedEvent(sender, e);
        }

        /// <summary>
        /// Calls Disconnect only when the media reports a connection, so a second call after
        /// disconnecting does nothing.
        /// </summary>
        public override void Disconnect()
        {
            if (media.IsConnected)
                media.Disconnect();
        }

        /// <summary>
        /// Prints the length between bars, then each byte in lowercase hex without padding; {0x0A,
        /// 0x1F} gives "|2|   a; 1f; ".
        /// </summary>
        public string DisplayArray(byte[] buf)
        {
            string res = string.Format("|{0}|   ", buf.Length);
            for (int i = 0; i < buf.Length; i++)
                res += Convert.ToString(buf[i], 16) + "; ";
            return res;
        }

        /// <summary>
        /// Replies to codes 0x24, 0x15 and 0x56 are cached for one connection (Connect empties the
        /// cache) by command code alone, so later calls
        /// with the same first byte get the first reply back whatever their other bytes are. The
        /// cached array itself is returned, not a copy, so a caller that changes it changes the
        /// cache.
        /// </summary>
        public override byte[] SendCommand(byte[] command)
        {
            // The first byte is the command code, so an empty array throws
            // IndexOutOfRangeException here.
            byte commandCode = command[0];
            //First check for command in bases
            if (bases.ContainsKey(commandCode))
            {
                // A cache hit returns with no media traffic and without raising OnSent.
                return bases[commandCode];
            }
            // The repacked array keeps input[0] as its first byte, so commandCode still matches
            // later. The input must hold at least 307 bytes, since the repacking reads up to index
            // 306.
            if (commandCode == 0x25)
            {
                command = PreformatTransmiterWriteArray(command); 
            }
            //Add XOR byte to command array
            command = AddXOR(command);
            //Get ASCII representation to cmd array
            command = GetAsciiRepresentation(command);
            //Add control bytes to command array
            command = AddControlBytes(command);
            //send command to media, with response timeout = 300ms;
            byte[] answer = media.SendCommand(command, 300);
            // A null answer means no reply within the timeout; the exception leaves the cache
            // untouched.
            if (answer == null)
            {
                throw new InvalidAnswerException(Translations.Translate("DEVICE_NO_RESPONSE_FROM_MEDIA"));
            }
            else
            {
                // Raised once per reply received; the media's own OnSent still reaches subscribers
                // separately through MediaSent.
                FireOnSentEvent(this, new EventArgs());
            }
            //remove control bytes and convert array from ascii to binary format
            answer = RemoveControlBytes(answer);
            // An odd number of hex characters makes Substring throw inside
            // ReverseAsciiRepresentation.
            answer = ReverseAsciiRepresentation(answer);
            //check for valid command answer
            if (!ValidAnswer(answer))
            {
                // A reply with a bad checksum throws before it can be cached, so the next call
                // with that code asks the device again.
                throw new InvalidAnswerException(Translations.Translate("DEVICE_INVALID_PACKET_RECEIVED_FROM_MEDIA"));
            }
            //remove XOR byte from answer array
            answer = RemoveXOR(answer);
            // Only 0x24 replies are unpacked; all others are returned as decoded bytes without the
            // checksum.
            if (commandCode == 0x24)
            {
                answer = PreformatTransmiterReadArray(answer);
            }

            //if command received successfully, add it to bases collection
            if (((commandCode == 0x24) || //READ command
                (commandCode == 0x15) || //Chec device  Condition
                (commandCode == 0x56))) //read phone number
                bases.Add(commandCode, answer);
            return answer;
        }

        /// <summary>
        /// Packs a flat field list (at least 307 bytes) into the 111-byte device image sent with
        /// 0x25. Image bytes not written stay zero. Many image bytes merge several inputs with OR,
        /// so each input flag must already sit at its bit position in the device byte. For example,
        /// z1_s1 arrives as 0 or 0x08, which is the form PreformatTransmiterReadArray returns.
        /// </summary>
        private byte[] PreformatTransmiterWriteArray(byte[] input)
        {
            byte[] output_array = new byte[111];

            output_array[0] = input[0]; //NN
            output_array[1] = input[1];
            // t2 and t1 share image byte 9; the read path returns t2 as bit 0 at index 2 and t1 as
            // bit 1 at index 281.
            output_array[9] = Convert.ToByte(input[2] | input[281]); //T2 included in T3
            output_array[65] = input[3]; //K1
            output_array[66] = input[4]; //K2
            output_array[67] = input[5]; //K3
            output_array[68] = input[6]; //K4
            output_array[69] = input[7]; //K5
            output_array[70] = input[8]; //K6
            output_array[71] = input[9]; //K7
            output_array[72] = input[10]; //K8
            output_array[52] = input[11]; //Z1
            output_array[53] = input[12]; //Z2
            output_array[54] = input[13]; //Z3
            output_array[55] = input[14]; //Z4
            output_array[56] = input[15]; //Z5
            output_array[57] = input[16]; //Z6
            output_array[58] = input[17]; //Z7
            output_array[59] = input[18]; //Z8
            // Byte 51 merges the mode bits 4-5, new_decr bit 3 and t7 bit 2 from three inputs.
            output_array[51] = Convert.ToByte(input[19] | input[28] | input[282]); //T4 included in T8 and T6
            // Only bits 4-5 select the password layout, so form_type is always 0x00, 0x10, 0x20 or
            // 0x30 and one case always runs.
            byte form_type = Convert.ToByte(input[19] & 0x30);
            // Passwords are read and written with BitConverter in the machine byte order, so this
            // path and the read path agree with each other. Part 2 occupies inputs 20-22 and part
            // 3 inputs 23-25, each as a two-byte password followed by a time byte.
            Int16 part2_pass = BitConverter.ToInt16(input, 20);
            Int16 part3_pass = BitConverter.ToInt16(input, 23);
            Int16 part2_time = input[22];
            Int16 part3_time = input[25];
            Int16 part2_kge_new = input[109];
            Int16 part3_kge_new = input[110];

            switch (form_type)
            {
                case 0x00://All open/all close
                    {
                        Array.Copy(BitConverter.GetBytes(part2_pass), 0, output_array, 12, 2);
                        Array.Copy(BitConverter.GetBytes(part3_pass), 0, output_array, 14, 2);
                        output_array[16] = Convert.ToByte(part2_time);
                        output_array[17] = Convert.ToByte(part3_time);
                        break;
                    }
                case 0x10://Kge codes
                    {
                        // The password moves to bits 4 and up and the kge value fills the low
                        // nibble: pass 0x123 with kge 5 gives 0x1235. Convert.ToInt16 throws when
                        // the result passes 32767, that is when the password exceeds 2047.
                        part2_pass = Convert.ToInt16((part2_pass << 4) | part2_kge_new);
                        part3_pass = Convert.ToInt16((part3_pass << 4) | part3_kge_new);
                        Array.Copy(BitConverter.GetBytes(part2_pass), 0, output_array, 12, 2);
                        Array.Copy(BitConverter.GetBytes(part3_pass), 0, output_array, 14, 2);
                        output_array[16] = Convert.ToByte(part2_time);
                        output_array[17] = Convert.ToByte(part3_time);
                        break;
                    }
                case 0x20://Radiochannel key
                    {
                        Array.Copy(BitConverter.GetBytes(part2_pass), 0, output_array, 12, 2);
                        Array.Copy(BitConverter.GetBytes(part3_pass), 0, output_array, 14, 2);
                        output_array[16] = Convert.ToByte(part2_time);
                        output_array[17] = Convert.ToByte(part3_time);
                        break;
                    }
                case 0x30: //Long password
                    {
                        Array.Copy(BitConverter.GetBytes(part2_pass), 0, output_array, 12, 2);
                        Array.Copy(BitConverter.GetBytes(part3_pass), 0, output_array, 14, 2);
                        output_array[16] = Convert.ToByte(part2_time);
                        output_array[17] = Convert.ToByte(part3_time);
                        break;
                    }
            }

            // t5 (bits 4-5) and lim_count (bits 0-3) share byte 46, and the read path splits them
            // with masks 0x30 and 0x0F.
            output_array[46] = Convert.ToByte(input[26] | input[29]);
            // A value of 5 is stored as 180 and read back as 180/36 = 5. Convert.ToByte throws for
            // inputs above 7, since 8*36 exceeds 255.
            output_array[60] = Convert.ToByte(input[27] * 36);
            // Two four-bit values share one byte: inputs 3 and 2 give 0x23, and the read path
            // returns 3 and 2 again.
            output_array[61] = Convert.ToByte(input[30] | (input[31] << 4));
            output_array[47] = input[32];
            output_array[48] = input[33];
            // Inputs 34-40 land in scattered image bytes. The read path lists bytes 43, 42, 45,
            // 44, 49, 50 and 7 in that order, which restores inputs 34-40 to their positions.
            output_array[43] = input[34];
            output_array[42] = input[35];
            output_array[45] = input[36];
            output_array[44] = input[37];
            output_array[49] = input[38];
            output_array[50] = input[39];
            output_array[48] = input[33];
            output_array[7] = input[40];
            // Bits 0-1 of these three inputs are cleared here because they travel in byte 64
            // instead; see the packing below and the aux values in the read path.
            output_array[32] = Convert.ToByte(input[41] & 0xfc);
            output_array[31] = Convert.ToByte(input[42] & 0xfc);
            output_array[33] = Convert.ToByte(input[43] & 0xfc);

            // For each of eight groups i, input bytes 44+8i to 48+8i and softread input 283+i
            // merge into image byte 23+i, and input 49+8i is copied to image byte 34+i. For i = 1
            // that is inputs 52-56 and 284 into byte 24, and input 57 into byte 35.
            int R_pos = 0;
            for (int i = 0; i < 8; i++)
            {
                output_array[23 + i] = Convert.ToByte(input[44 + R_pos] | input[45 + R_pos] | input[46 + R_pos] | input[47 + R_pos] | input[48 + R_pos] | input[283 + i]);
                output_array[34 + i] = input[49 + R_pos];
                R_pos += 8;
            }
            // The two type flags of each group (offsets 50/51, 58/59, 66/67, 74/75) are ORed into
            // the same bit pair. The read path returns the first as 0 or 1 and the second as 0 or
            // 2, which is the form this packing expects.
            output_array[62] = Convert.ToByte(input[50] | input[51] | (input[58] << 2) | (input[59] << 2) | (input[66] << 4) | (input[67] << 4) | (input[74] << 6) | (input[75] << 6));
            output_array[63] = Convert.ToByte(input[82] | input[83] | (input[90] << 2) | (input[91] << 2) | (input[98] << 4) | (input[99] << 4) | (input[106] << 6) | (input[107] << 6));
            // Bits 0-1 of inputs 41, 42, 43 and 108 go to bit pairs 2-3, 0-1, 4-5 and 6-7 of byte
            // 64.
            output_array[64] = Convert.ToByte(((input[41] & 0x01) << 2) | ((input[41] & 0x02) << 2) | (input[42] & 0x01) | (input[42] & 0x02) | ((input[43] & 0x01) << 4) | ((input[43] & 0x02) << 4) | ((input[108] & 0x01) << 6) | ((input[108] & 0x02) << 6));

            // Image bytes 85-91 each take eight inputs from 111 onward, packed as four bit pairs
            // like byte 62, so this loop consumes inputs 111-166.
            int A = 111;
            for (int i = 85; i < 92; i++)
            {
                output_array[i] = Convert.ToByte(input[A] | input[A + 1] | (input[A + 2] << 2) | (input[A + 3] << 2) | (input[A + 4] << 4) | (input[A + 5] << 4) | (input[A + 6] << 6) | (input[A + 7] << 6));
                A += 8;
            }
            // Image bytes 92-110 each take six inputs, starting at 167 where the previous loop
            // stopped, ORed without shifting. The read path returns the low three bits as one
            // value and bits 3-7 in place, so the inputs arrive already positioned.
            for (int i = 92; i < 111; i++)
            {
                output_array[i] = Convert.ToByte(input[A] | input[A + 1] | (input[A + 2]) | (input[A + 3]) | (input[A + 4]) | (input[A + 5]));
                A += 6;
            }

            // Eight flags 291-298 fill bits 0-7; the additions act as OR only while each input is
            // 0 or 1.
            output_array[6] = Convert.ToByte((input[291]) + (input[292] << 1) + (input[293] << 2) + (input[294] << 3) + (input[295] << 4) + (input[296] << 5) + (input[297] << 6) + (input[298] << 7));
            // Four two-bit values 299-302 fill bit pairs 0-1 to 6-7. Inputs 1, 2, 3, 0 give 1 + 8
            // + 48 + 0 = 0x39, and each must stay within 0..3.
            output_array[18] = Convert.ToByte((input[299]) + (input[300] << 2) + (input[301] << 4) + (input[302] << 6));
            output_array[19] = Convert.ToByte((input[303]) + (input[304] << 2) + (input[305] << 4) + (input[306] << 6));

            return output_array;
        }

        /// <summary>
        /// Unpacks a decoded 0x24 reply (111 bytes, up to index 110) into a 307-entry list in the
        /// same order PreformatTransmiterWriteArray consumes. Flags mostly stay masked in their bit
        /// positions rather than being reduced to 0 or 1.
        /// </summary>
        private byte[] PreformatTransmiterReadArray(byte[] input)
        {
            List<byte> dataList = new List<byte>();
            dataList.Add(input[0]); //NN
            dataList.Add(input[1]);//=
            dataList.Add(Convert.ToByte(((input[9]) & 0x001))); // t2
            // K values keep only their low six bits.
            dataList.Add(Convert.ToByte(((input[65]) & 0x03f))); //K1
            dataList.Add(Convert.ToByte(((input[66]) & 0x03f))); //K2
            dataList.Add(Convert.ToByte(((input[67]) & 0x03f))); //K3
            dataList.Add(Convert.ToByte(((input[68]) & 0x03f))); //K4
            dataList.Add(Convert.ToByte(((input[69]) & 0x03f))); //K5
            dataList.Add(Convert.ToByte(((input[70]) & 0x03f))); //K6
            dataList.Add(Convert.ToByte(((input[71]) & 0x03f))); //K7
            dataList.Add(Convert.ToByte(((input[72]) & 0x03f))); //K8
            dataList.Add(input[52]);//Z1
            dataList.Add(input[53]);//Z2
            dataList.Add(input[54]);//Z3
            dataList.Add(input[55]);//Z4
            dataList.Add(input[56]);//Z5
            dataList.Add(input[57]);//Z6
            dataList.Add(input[58]);//Z7
            dataList.Add(input[59]);//Z8
            // Bits 4-5 of byte 51 choose the password layout; bits 3 and 2 of the same byte come
            // back later as new_decr and t7.
            byte T4 = Convert.ToByte(((input[51]) & 0x30));
            dataList.Add(T4); //T4
            
            Int16 part2_pass = 0;
            Int16 part3_pass = 0;
            byte part2_time = 0;
            byte part3_time = 0;
            byte part2_kge_new = 0;
            byte part3_kge_new = 0;
            // T4 is masked to 0x30, so one case always runs and the zero initial values are always
            // overwritten or kept on purpose.
            switch (T4)
            {
                case 0x00://All open/all close
                    {
                        // Modes 0x00 and 0x20 keep the low 13 bits of each password, while mode
                        // 0x30 keeps all 16.
                        part2_pass = Convert.ToInt16(BitConverter.ToInt16(input, 12) & 0x1fff);
                        part3_pass = Convert.ToInt16(BitConverter.ToInt16(input, 14) & 0x1fff);
                        part2_time = input[16];
                        part3_time = input[17];
                        part2_kge_new = 0;
                        part3_kge_new = 0;
                        break;
                    }
                case 0x10://Kge codes
                    {
                        // Bits 4-12 hold the password and bits 0-3 the kge value: 0x1235 gives
                        // pass 0x123 and kge 5, which the write path recombines unchanged.
                        part2_pass = Convert.ToInt16(BitConverter.ToInt16(input, 12) & 0x1ff0);
                        part3_pass = Convert.ToInt16(BitConverter.ToInt16(input, 14) & 0x1ff0);
                        part2_pass = Convert.ToInt16(part2_pass >> 4);
                        part3_pass = Convert.ToInt16(part3_pass >> 4);
                        part2_time = input[16];
                        part3_time = input[17];

                        part2_kge_new = Convert.ToByte(BitConverter.ToInt16(input, 12) & 0xf);
                        part3_kge_new = Convert.ToByte(BitConverter.ToInt16(input, 14) & 0xf);
                        
                        break;
                    }
                case 0x20://Radiochannel key
                    {
                        part2_pass = Convert.ToInt16(BitConverter.ToInt16(input, 12) & 0x1fff);
                        part3_pass = Convert.ToInt16(BitConverter.ToInt16(input, 14) & 0x1fff);
                        part2_time = input[16];
                        part3_time = input[17];
                        part2_kge_new = 0;
                        part3_kge_new = 0;
                        break;
                    }
                case 0x30: //Long password
                    {
                        part2_pass = BitConverter.ToInt16(input, 12);
                        part3_pass = BitConverter.ToInt16(input, 14);
                        part2_time = input[16];
                        part3_time = input[17];
                        part2_kge_new = 0;
                        part3_kge_new = 0;
                        break;
                    }
            }

            // Emitted as password bytes then time, for part 2 and then part 3, matching input
            // positions 20-25 of the write path.
            dataList.AddRange(BitConverter.GetBytes(part2_pass));
            dataList.Add(part2_time);
            dataList.AddRange(BitConverter.GetBytes(part3_pass));
            dataList.Add(part3_time);
                        
            dataList.Add(Convert.ToByte(((input[46]) & 0x30))); // t5
         
            // Integer division restores the value stored as a multiple of 36; 180 gives 5, and any
            // raw byte from 180 to 215 also gives 5.
            dataList.Add(Convert.ToByte(((input[60])/36))); // lim_time            
            dataList.Add(Convert.ToByte((input[51] & 0x08))); // new_decr
            dataList.Add(Convert.ToByte((input[46] & 0x0f))); // lim_count
            dataList.Add(Convert.ToByte((input[61]) & 0x0f)); // limit_incr_1
            dataList.Add(Convert.ToByte((input[61] & 0xf0) >> 4)); // limit_incr_2
            dataList.Add(Convert.ToByte((input[47]) & 0x7f)); // r_channel_del1
            dataList.Add(Convert.ToByte((input[48]) & 0x7f)); // r_channel_del2
            dataList.Add(input[43]);
            dataList.Add(input[42]);
            dataList.Add(input[45]);
            dataList.Add(input[44]);
            dataList.Add(input[49]);
            dataList.Add(input[50]);
            dataList.Add(input[7]);
            // Each aux value merges its own byte with two bits of byte 64: bits 2-3 shifted down
            // for auxOn, bits 0-1 for auxDown and bits 4-5 shifted down for auxDur. This undoes
            // the write path's split.
            byte auxOn = Convert.ToByte(input[32] | ((input[64] & 0x4) >> 2) | ((input[64] & 0x8) >> 2)); //3-1-input  Yes
            byte auxDown = Convert.ToByte(input[31] | (input[64] & 0x1) | (input[64] & 0x2)); //2-2-input  Yes
            byte auxDur = Convert.ToByte(input[33] | ((input[64] & 0x10) >> 4) | ((input[64] & 0x20) >> 4)); //4-4-input
            dataList.Add(auxOn);
            dataList.Add(auxDown);
            dataList.Add(auxDur);
            // Zone flags keep their bit position, so z2_s1 comes back as 0 or 0x10, not 0 or 1.
            dataList.Add(Convert.ToByte(input[23] & 0x08));//z1_s1
            dataList.Add(Convert.ToByte(input[23] & 0x10));//z2_s1
            dataList.Add(Convert.ToByte(input[23] & 0x20));//z3_s1
            dataList.Add(Convert.ToByte(input[23] & 0x40));//z4_s1
            dataList.Add(Convert.ToByte(input[23] & 0x80));//z5_s1                   
            dataList.Add(input[34]); //t3
            // Within each type pair the first flag comes back as 0 or 1 and the second as 0 or 2.
            dataList.Add(Convert.ToByte(input[62] & 0x01)); //z_type1                 
            dataList.Add(Convert.ToByte(input[62] & 0x02)); //z_type2                 
            dataList.Add(Convert.ToByte(input[24] & 0x08));//z1_s2
            dataList.Add(Convert.ToByte(input[24] & 0x10));//z2_s2
            dataList.Add(Convert.ToByte(input[24] & 0x20));//z3_s2
            dataList.Add(Convert.ToByte(input[24] & 0x40));//z4_s2
            dataList.Add(Convert.ToByte(input[24] & 0x80));//z5_s2              
            dataList.Add(input[35]); //t6
            dataList.Add(Convert.ToByte((input[62] & 0x04) >> 2)); //z_type3                       
            dataList.Add(Convert.ToByte((input[62] & 0x08) >> 2)); //z_type4                                   
            dataList.Add(Convert.ToByte(input[25] & 0x08));//z1_s3
            dataList.Add(Convert.ToByte(input[25] & 0x10));//z2_s3
            dataList.Add(Convert.ToByte(input[25] & 0x20));//z3_s3
            dataList.Add(Convert.ToByte(input[25] & 0x40));//z4_s3
            dataList.Add(Convert.ToByte(input[25] & 0x80));//z5_s3                      
            dataList.Add(input[36]); // j4
            dataList.Add(Convert.ToByte((input[62] & 0x10) >> 4)); //z_type5          
            dataList.Add(Convert.ToByte((input[62] & 0x20) >> 4)); //z_type6
            dataList.Add(Convert.ToByte(input[26] & 0x08));//z1_s4
            dataList.Add(Convert.ToByte(input[26] & 0x10));//z2_s4
            dataList.Add(Convert.ToByte(input[26] & 0x20));//z3_s4
            dataList.Add(Convert.ToByte(input[26] & 0x40));//z4_s4
            dataList.Add(Convert.ToByte(input[26] & 0x80));//z5_s4
            dataList.Add(input[37]); // s4
            dataList.Add(Convert.ToByte((input[62] & 0x40) >> 6)); //z_type7
            dataList.Add(Convert.ToByte((input[62] & 0x80) >> 6)); //z_type8
            dataList.Add(Convert.ToByte(input[27] & 0x08));//z1_s5
            dataList.Add(Convert.ToByte(input[27] & 0x10));//z2_s5
            dataList.Add(Convert.ToByte(input[27] & 0x20));//z3_s5
            dataList.Add(Convert.ToByte(input[27] & 0x40));//z4_s5
            dataList.Add(Convert.ToByte(input[27] & 0x80));//z5_s5
            dataList.Add(input[38]); // k5
            dataList.Add(Convert.ToByte((input[63] & 0x01))); //z_type9
            dataList.Add(Convert.ToByte((input[63] & 0x02))); //z_type10
            dataList.Add(Convert.ToByte(input[28] & 0x08));//z1_s6
            dataList.Add(Convert.ToByte(input[28] & 0x10));//z2_s6
            dataList.Add(Convert.ToByte(input[28] & 0x20));//z3_s6
            dataList.Add(Convert.ToByte(input[28] & 0x40));//z4_s6
            dataList.Add(Convert.ToByte(input[28] & 0x80));//z5_s6
            dataList.Add(input[39]); // s6
            dataList.Add(Convert.ToByte((input[63] & 0x04) >> 2)); //z_type11
            dataList.Add(Convert.ToByte((input[63] & 0x08) >> 2)); //z_type12
            dataList.Add(Convert.ToByte(input[29] & 0x08));//z1_s7
            dataList.Add(Convert.ToByte(input[29] & 0x10));//z2_s7
            dataList.Add(Convert.ToByte(input[29] & 0x20));//z3_s7
            dataList.Add(Convert.ToByte(input[29] & 0x40));//z4_s7
            dataList.Add(Convert.ToByte(input[29] & 0x80));//z5_s7
            dataList.Add(input[40]); // j7
            dataList.Add(Convert.ToByte((input[63] & 0x10) >> 4)); //z_type13
            dataList.Add(Convert.ToByte((input[63] & 0x20) >> 4)); //z_type14
            dataList.Add(Convert.ToByte(input[30] & 0x08));//z1_s8
            dataList.Add(Convert.ToByte(input[30] & 0x10));//z2_s8
            dataList.Add(Convert.ToByte(input[30] & 0x20));//z3_s8
            dataList.Add(Convert.ToByte(input[30] & 0x40));//z4_s8
            dataList.Add(Convert.ToByte(input[30] & 0x80));//z5_s8
            dataList.Add(input[41]); // j8
            dataList.Add(Convert.ToByte((input[63] & 0x40) >> 6)); //z_type15
            dataList.Add(Convert.ToByte((input[63] & 0x80) >> 6)); //z_type16
            // Bits 6 and 7 of byte 64 come back together as a value 0..3.
            byte aipOnBpsOn= Convert.ToByte(((input[64] & 0x40) >> 6) | (((input[64] & 0x80)) >> 6)) ;
            dataList.Add(aipOnBpsOn); //New
            dataList.Add(part2_kge_new);
            dataList.Add(part3_kge_new);
            // A walks image bytes 85-110 across both loops, while the loop counters only count
            // iterations.
            int A = 85;
       
            for (int i = 85; i < 92; i++)
            {
                // Each byte yields eight entries, the two halves of each bit pair, in the form the
                // write loop ORs back together.
                dataList.Add(Convert.ToByte(input[A] & 0x01));
                dataList.Add(Convert.ToByte(input[A] & 0x02));
                dataList.Add(Convert.ToByte((input[A] & 0x04) >> 2));
                dataList.Add(Convert.ToByte((input[A] & 0x08) >> 2));
                dataList.Add(Convert.ToByte((input[A] & 0x10) >> 4));
                dataList.Add(Convert.ToByte((input[A] & 0x20) >> 4));
                dataList.Add(Convert.ToByte((input[A] & 0x40) >> 6));
                dataList.Add(Convert.ToByte((input[A] & 0x80) >> 6));
                A++;
            }

            for (int i = 92; i < 111; i++)
            {
                // Each byte yields six entries: bits 0-2 as one value and bits 3-7 each kept in
                // place.
                dataList.Add(Convert.ToByte(input[A] & 0x07));
                dataList.Add(Convert.ToByte(input[A] & 0x08));
                dataList.Add(Convert.ToByte(input[A] & 0x10));
                dataList.Add(Convert.ToByte(input[A] & 0x20));
                dataList.Add(Convert.ToByte(input[A] & 0x40));
                dataList.Add(Convert.ToByte(input[A] & 0x80));                
                A++;
            }

            // t1 is bit 1 of byte 9 and comes back as 0 or 2.
            dataList.Add(Convert.ToByte(input[9] & 0x02)); //t1
            dataList.Add(Convert.ToByte(input[51] & 0x04)); //t7                        
            // The low three bits of bytes 23-30 are the part the write path merges in from inputs
            // 283-290.
            for (int i=23; i<31; i++)
            {                
                dataList.Add(Convert.ToByte(input[i] & 0x7));// softread 2
            }
            // Byte 6 splits into eight 0-or-1 flags, lowest bit first.
            dataList.Add(Convert.ToByte(input[6] & 0x01)); //t2
            dataList.Add(Convert.ToByte((input[6] & 0x02) >> 1)); //t3_1
            dataList.Add(Convert.ToByte((input[6] & 0x04) >> 2)); //t3_2
            dataList.Add(Convert.ToByte((input[6] & 0x08) >> 3)); //t3_3
            dataList.Add(Convert.ToByte((input[6] & 0x10) >> 4)); //t3_4
            dataList.Add(Convert.ToByte((input[6] & 0x20) >> 5)); //t3_5
            dataList.Add(Convert.ToByte((input[6] & 0x40) >> 6)); //t3_6
            dataList.Add(Convert.ToByte((input[6] & 0x80) >> 7)); //t3_7
            // Bytes 18 and 19 each split into four two-bit values, lowest pair first.
            dataList.Add(Convert.ToByte(input[18] & 0x03)); //t4_1
            dataList.Add(Convert.ToByte((input[18] & 0x0c) >> 2)); //t4_2
            dataList.Add(Convert.ToByte((input[18] & 0x30) >> 4)); //t4_3
            dataList.Add(Convert.ToByte((input[18] & 0xc0) >> 6)); //t4_4
            dataList.Add(Convert.ToByte(input[19] & 0x03)); //t5_1
            dataList.Add(Convert.ToByte((input[19] & 0x0c) >> 2)); //t5_2
            dataList.Add(Convert.ToByte((input[19] & 0x30) >> 4)); //t5_3
            dataList.Add(Convert.ToByte((input[19] & 0xC0) >> 6)); //t5_4
            return dataList.ToArray();          
        }

        /// <summary>
        /// XORs every byte except the last and compares the result with the last, mirroring AddXOR.
        /// A one-byte buffer compares with itself and passes, and an empty buffer throws.
        /// </summary>
        private bool ValidAnswer(byte[] buf)
        {
            byte XOR = buf[0];
            for (int i = 1; i < buf.Length - 1; i++)
                XOR = Convert.ToByte(XOR ^ buf[i]);
            return XOR == buf[buf.Length - 1];
        }

        /// <summary>
        /// Builds an HTML table of the device event log with the columns Event, Zone, User, Month,
        /// Day, Hour and Minutes. It sends {0x17,0x1D} once and takes byte 2 of the reply as the
        /// record count. It then sends {0x19,0x1D,index} from count-1 down to 0, so a count of 0
        /// leaves only the header. Byte 5 of each record is not shown. An exception from
        /// SendCommand leaves the partial HTML already appended in result.
        /// </summary>
        public static void CA40_LOG(TTDevice device, StringBuilder result)
        {
            result.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html;charset=UTF-8\"></head><body>");
            result.Append("<table width=\"100%\">");
            result.Append("<tr><td>Событие</td><td>Зона</td><td>Пользователь</td><td>Месяц</td><td>День</td><td>Час</td><td>Минуты</td>");
            byte[] cmd= new byte[2];
            cmd[0] = 0x17;
            cmd[1]=0x1d;
            byte[] answer = device.SendCommand(cmd);
            int Num = answer[2];
            Num -= 1;
            while (Num >= 0)
                {
                    byte[] cmd2 = new byte[3];
                    cmd2[0] = 0x19;
                    cmd2[1] = 0x1d;
                    cmd2[2] = Convert.ToByte(Num);
                    byte[] answer2 = device.SendCommand(cmd2);
                    // Each row shows the decoded event text followed by record bytes 3, 4, 6, 7, 8
                    // and 9 as decimal numbers.
                    result.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td>",
                        EventCode(answer2[2]),
                        answer2[3], 
                        answer2[4],
                        answer2[6],
                        answer2[7],
                        answer2[8],
                        answer2[9]));
                    Num -= 1;
                }    
            result.Append("</table></body></html>");            
        }

        /// <summary>
        /// Maps an event byte to its Russian description; any code above 42 gives an empty string.
        /// </summary>
        private static string EventCode(byte b)
        {
            switch (b)
            {
                case 00: return "Системная ошибка";
                case 01: return "Сигнал Тревога";
                case 02: return "Сигнал Тревога восст.";
                case 03: return "Сигнал Пожар";
                case 04: return "Сигнал Пожар восст.";
                case 05: return "Сигнал Паника";
                case 06: return "Сигнал Паника восст.";
                case 07: return "Сигнал Тампер";
                case 08: return "Сигнал Тампер восст.";
                case 09: return "Сигнал Медицинская тревога";
                case 10: return "Сигнал Медицинская тревига восст.";
                case 11: return "Исключённая зона";
                case 12: return "Исключённая зона восст.";
                case 13: return "Исключённая зона Пожар";
                case 14: return "Исключённая зона Пожар восст.";
                case 15: return "Исключённая зона Паник";
                case 16: return "Исключённая зона Паник восст.";
                case 17: return "Исключённая зона Тампер";
                case 18: return "Исключённая зона Тампер восст.";
                case 19: return "Исключённая зона Тампер";
                case 20: return "Исключённая зона Тампер восст.";
                case 21: return "Снятие охраны пользователем";
                case 22: return "Удаленное снятие охраны ";
                case 23: return "Снятие охраны с импульсной замочной скважины в зоне";
                case 24: return "Взятие под охрану прибора пользователем";
                case 25: return "Удаленно взятие под охрану";
                case 26: return "Взятие на охрану с импульсной замочной скважины в зоне";
                case 27: return "Взятие под охрану нажатием одной клавиши (Quick ARM)";
                case 28: return "Вход в режим инженерного программирования";
                case 29: return "Выход из режима инженерного программирования";
                case 30: return "Сигнал тревоги с клавиатуры";
                case 31: return "EV_COMM_LINE";
                case 32: return "EV_COMM_LINE_REST";
                case 33: return "EV_COMM_FAIL";
                case 34: return "Тестовое событие (AUTO)";
                case 35: return "Тестовое событие (Manual)";
                case 36: return "Сгорел предохранитель";
                case 37: return "Сгорел предохранитель восст.";
                case 38: return "Сброс прибора (Reset)";
                case 39: return "Отключение сетевого питания 220 В";
                case 40: return "Восстановление сетевого питания 220 В";
                case 41: return "Низкий уровень заряда аккумулятора";
                case 42: return "Восстановление уровня заряда аккумулятора";
                default: return "";
            }
        }

        /// <summary>
        /// Returns a copy one byte longer whose last byte is the XOR of all input bytes:
        /// {0x24,0x01} gives {0x24,0x01,0x25}. An empty command throws.
        /// </summary>
        private byte[] AddXOR(byte[] cmd)
        {
            int len = cmd.Length;
            byte[] res = new byte[cmd.Length + 1];
            res[len] = cmd[0];
            for (int i = 1; i < cmd.Length; i++)
                res[len] = Convert.ToByte(res[len] ^ cmd[i]);
            Array.Copy(cmd, 0, res, 0, len);
            return res;
        }

        /// <summary>
        /// Drops the last byte without looking at it; SendCommand calls it only after ValidAnswer
        /// has checked that byte.
        /// </summary>
        private byte[] RemoveXOR(byte[] cmd)
        {
            byte[] res = new byte[cmd.Length - 1];
            Array.Copy(cmd, 0, res, 0, res.Length);
            return res;
        }

        /// <summary>
        /// Each byte becomes two uppercase, zero-padded hex characters, doubling the length:
        /// {0x0A,0xFF} becomes the ASCII text "0AFF".
        /// </summary>
        private byte[] GetAsciiRepresentation(byte[] cmd)
        {
            string res = "";
            for (int i=0; i<cmd.Length; i++)
            {
                byte val = cmd[i];
                string valStr = Convert.ToString(val, 16).ToUpper();
                if (valStr.Length == 1)
                    valStr = "0" + valStr;
                res += valStr;
            }
            return Encoding.ASCII.GetBytes(res);
        }

        /// <summary>
        /// Reads pairs of hex characters in either case back into bytes, halving the length.
        /// </summary>
        private byte[] ReverseAsciiRepresentation(byte[] cmd)
        {
            byte[] res = new byte[cmd.Length / 2];
            string str = Encoding.ASCII.GetString(cmd);
            for (int i = 0; i < str.Length; i += 2)
                res[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
            return res;
        }

        /// <summary>
        /// Adds byte 2 in front and byte 3 at the end, so the frame is two bytes longer than the
        /// hex text.
        /// </summary>
        private byte[] AddControlBytes(byte[] cmd)
        {
            byte[] res = new byte[cmd.Length + 2];
            res[0] = 2;
            res[res.Length - 1] = 3;
            Array.Copy(cmd, 0, res, 1, cmd.Length);
            return res;
        }
        
        /// <summary>
        /// Strips the first and last byte without checking their values, so a reply shorter than
        /// two bytes throws.
        /// </summary>
        private byte[] RemoveControlBytes(byte[] cmd)
        {
            byte[] res = new byte[cmd.Length - 2];
            Array.Copy(cmd, 1, res, 0, cmd.Length - 2);
            return res;
        }

        /// <summary>
        /// Parses pairs of hex characters into bytes; a trailing odd character is ignored, so "4A3"
        /// gives {0x4A}. Non-hex text throws FormatException.
        /// </summary>
        public static byte[] String2ByteArray(string ins)
        {
            byte[] result = new byte[ins.Length / 2];
            for (int i = 0; i < ins.Length - 1; i+=2)
            {
                string str=ins.Substring(i,1) + ins.Substring(i+1,1);
                result[i / 2] = Convert.ToByte(str,16);
            }
            return result;
        }

        /// <summary>
        /// Two digits per byte, so 0x05 contributes "05" and 0x15 contributes "15".
        /// </summary>
        public static void BYTE2HEX(byte[] data, int bytePos, int length, ref string result)
        {
            // The lowercase hex of the selected range is passed to CommonFuncs.GetUnicodeValue,
            // and its return value becomes the result.
            string hexcode = "";
            for (int i = bytePos; i < bytePos + length; i++)
            {
                hexcode=hexcode + data[i].ToString("x2");
            }
            result = CommonFuncs.GetUnicodeValue(hexcode);
        }

        /// <summary>
        /// Parses each character as one decimal digit, and any character byte.Parse rejects becomes
        /// 0: "12a4" gives {1,2,0,4}, and an empty string gives an empty array.
        /// </summary>
        public static void TEXT2BYTES(string data, ref byte[] result)
        {
            byte[] Preresult=new byte[data.Length];
            int i=0;
            while (i<data.Length)
            {
                try
                {
                 Preresult[i]=byte.Parse(data.Substring(i, 1));
                }
                catch
                {
                 Preresult[i]=0;
                }
                i++;
            }
            result = Preresult;
        }

        /// <summary>
        /// The input is hex text of UTF-16 little-endian bytes. It is turned back into characters,
        /// and each character is then parsed as one hex digit. "31003200" gives the text "12" and
        /// then {1,2}, while a non-hex character throws FormatException.
        /// </summary>
        public static void TEXT2NUMBER(string data, ref byte[] result)
        {
            string Pre = Encoding.Unicode.GetString(String2ByteArray(data));
            byte[] Preresult = new byte[Pre.Length];
            for (int i = 0; i < Pre.Length; i++)
                Preresult[i] = Convert.ToByte(Pre.Substring(i,1),16);
            result = Preresult;
        }

        /// <summary>
        /// Runs the same steps as TEXT2NUMBER with the same results.
        /// </summary>
        public static void TEXT2NUMBERF(string data, ref byte[] result)
        {
            string Pre = Encoding.Unicode.GetString(String2ByteArray(data));
            byte[] Preresult = new byte[Pre.Length];
            for (int i = 0; i < Pre.Length; i++)
                Preresult[i] = Convert.ToByte(Pre.Substring(i, 1), 16);
            result = Preresult;
        }

        /// <summary>
        /// Keeps only the low nibble of each byte as one lowercase hex digit: {0x31,0x0B} gives
        /// "1b" before the GetUnicodeValue call.
        /// </summary>
        public static void NUMBER2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            string hexcode="";
            for (int i = bytePos; i < bytePos + length; i++)
            {
                byte tempbyte = Convert.ToByte(data[i] & 0x0f);
                hexcode=hexcode + Convert.ToString(tempbyte, 16);
            }
            result = CommonFuncs.GetUnicodeValue(hexcode);
        }

        /// <summary>
        /// Works like NUMBER2TEXT but in uppercase, and any nibble equal to 0xF empties the whole
        /// text: {0x01,0x0F} gives "1F", so an empty string is passed on.
        /// </summary>
        public static void NUMBER2TEXTF(byte[] data, int bytePos, int length, ref string result)
        {
            string hexcode = "";
            for (int i = bytePos; i < bytePos + length; i++)
            {
                byte tempbyte = Convert.ToByte(data[i] & 0x0f);
                hexcode = hexcode + Convert.ToString(tempbyte, 16).ToUpper();
            }
            if (hexcode.IndexOf("F") > -1)
                hexcode = "";
            result = CommonFuncs.GetUnicodeValue(hexcode);
        }
        
    }
}
