/*
 * Drives a device over an RS232 media link and converts between device bytes and text. Connect
 * creates the media, sets RetryCount and forwards its events; Connect must run first, since it
 * assigns media. SendCommand then routes each command either to the framed exchange in
 * _Media_SendCommand or, for FF FF FF and EE EE EE prefixes, to file write and read sequences
 * built from 0x30–0x34 commands. media_OnReadDataChunk ends each read once the 4-byte header's
 * length is met, and _Media_SendCommand strips that header from answers. CA62SE_LOG runs
 * SendCommand through SendForAnswer to turn event records into HTML table rows, and the static
 * converters move values between raw bytes and text held as uppercase hex of UTF-16LE code units.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using WelteRex.Media;
using WelteRex.Language;

namespace WelteRex.Device
{
    public class Ajax : TTDevice
    {
   
        public Ajax() :base()
        {
		}
        
        public Ajax(string basePath) : base(basePath)
		{
        }

        /// <summary>
        /// Only RS232 is accepted; any other CommunicationType throws before RetryCount or handlers
        /// are touched. RetryCount defaults to 1 and is replaced by the RETRYCOUNT attribute on the
        /// document's last child node, which int.Parse rejects with FormatException if it is not a
        /// number.
        /// </summary>
        public override void Connect(XmlDocument connectionProperties)
        {
            switch (CommunicationType)
            {
                case TTCommunicationType.RS232:
                    media = new RS232();
                    break;
                default:
                    throw new Exception(Translations.Translate("DEVICE_INVALID_MEDIA_TYPE"));
            }

            RetryCount = 1;
            if (connectionProperties.LastChild.Attributes["RETRYCOUNT"] != null)
            {
                RetryCount = int.Parse(connectionProperties.LastChild.Attributes["RETRYCOUNT"].Value);
            }
            
            // Handlers are attached before media.Connect, so any event raised while connecting
            // already reaches the Fire methods.
            media.OnReadDataChunk += new DataChunkEvent(media_OnReadDataChunk);
            media.OnConnected += new EventHandler(MediaConnected);
            media.OnDisconnected += new EventHandler(MediaDisconnected);
            media.OnSent += new EventHandler(MediaSent);
            media.Connect(connectionProperties);			
        }

        /// <summary>
        /// Stops the media read as soon as the bytes read equal the 4-byte header plus the length
        /// held in header bytes 2–3. A chunk shorter than the header is ignored, so reading goes on
        /// until more bytes arrive.
        /// </summary>
        void media_OnReadDataChunk(object sender, DataChunkEventArgs dea)
        {
            if (dea.ReadBytes < 4)
            {
                return;
            }
            byte[] len = new byte[2];
            len[0] = dea.ReadBuffer[2];
            len[1] = dea.ReadBuffer[3];
            // BitConverter reads in machine byte order, low byte first on little-endian hosts.
            // Example: bytes 2–3 of 06 00 give 6, so the read is cancelled at exactly 10 bytes.
            short commandLength = BitConverter.ToInt16(len, 0);
            // Equality, not greater-or-equal, is tested, so a read that passes the expected total
            // in one chunk is not cancelled here.
            if (dea.ReadBytes == (4 + commandLength))
            {
                dea.CancelRead = true;
            }
        }

        /// <summary>
        /// Frames a payload as 0x01 plus its length in two bytes, low byte first. Example: an
        /// 8-byte command goes out as 01 08 00 followed by the 8 bytes. Convert.ToInt16 throws
        /// OverflowException for payloads over 32767 bytes. No answer, an answer shorter than its
        /// 4-byte header, or a nonzero second byte all return null.
        /// </summary>
        byte[] _Media_SendCommand(byte[] command, int timeout)
        {
            byte[] length = BitConverter.GetBytes(Convert.ToInt16(command.Length));

            byte[] frame = new byte[command.Length + 3];
            frame[0] = 0x01;
            frame[1] = length[0];
            frame[2] = length[1];
            Buffer.BlockCopy(command, 0, frame, 3, command.Length);


            byte[] ret = media.SendCommand(frame, 0);
            if (ret == null)   return null;
            if (ret.Length < 4)  return null;
            if (ret[1] != 0) return null;
            // Callers index the body from 0; an answer that is only a header gives an empty array,
            // not null, and so passes SendCommand's null check.
            byte[] body = new byte[ret.Length - 4]; 
            Buffer.BlockCopy(ret, 4, body, 0, body.Length);
            return body;
        }

        void MediaSent(object sender, EventArgs e)
        {
            FireOnSentEvent(sender, e);
        }

        void MediaDisconnected(object sender, EventArgs e)
        {
            FireOnDisconnectedEvent(sender, e);
        }

        void MediaConnected(object sender, EventArgs e)
        {
            FireOnConnectedEvent(sender, e);
        }

        /// <summary>
        /// Sends the command up to RetryCount times and stops at the answer whose byte 3 is
        /// answerCode. A try that throws (no answer) is retried, and the last try's exception is
        /// passed on. Gives the last answer, or null when nothing was sent.
        /// </summary>
        static byte[] SendForAnswer(TTDevice device, byte[] command, byte answerCode)
        {
            byte[] ans = null;
            for (int i=0; i<device.RetryCount; i++)
            {
                try { ans = device.SendCommand(command); }
                catch { if (i + 1 >= device.RetryCount) throw; ans = null; }
                // The code checked is byte 3 of the header-stripped body. A body shorter than 4
                // bytes throws IndexOutOfRangeException here, outside the try, so that case is not
                // retried.
                if ((ans != null) && (ans[3] == answerCode))
                {
                    break;
                }
            }
            return ans;
        }

        /// <summary>
        /// Reads the event log newest first: 0x83 gives the record count, 0x84 gives the current
        /// position, then one 0x85 request per record. Each step tries RetryCount times; a
        /// RetryCount of 0 or less sends nothing and returns. If a step still gets a wrong answer
        /// (SendForAnswer), the method returns with whatever rows were already appended and no
        /// closing tag.
        /// </summary>
        public static void CA62SE_LOG(TTDevice device, StringBuilder result)
        {
            byte[] command = new byte[1];
            byte[] ans = null;
            command[0] = 0x83;
            ans = SendForAnswer(device, command, 0xC3);
            if ((ans == null) || (ans[3] != 0xC3))
            {
                return;
            }
            // Count and position are two bytes each, at body offsets 4–5, read in machine byte
            // order.
            byte[] recordCountBytes = new byte[2];
            recordCountBytes[0] = ans[4];
            recordCountBytes[1] = ans[5];
            short recordCount = BitConverter.ToInt16(recordCountBytes, 0);

            command = new byte[1];
            command[0] = 0x84;
            ans = SendForAnswer(device, command, 0xC4);
            if ((ans == null) || (ans[3] != 0xC4))
            {
                return;
            }
            byte[] lastRecordBytes = new byte[2];
            lastRecordBytes[0] = ans[4];
            lastRecordBytes[1] = ans[5];
            short lastRecord = BitConverter.ToInt16(lastRecordBytes, 0);
            result.AppendLine("<table width=\"100%\">");
            result.AppendLine("<tr>");
            result.AppendLine("<td>Action</td>");
            result.AppendLine("<td>Date</td>");
            result.AppendLine("<td>Time</td>");
            result.AppendLine("<td>Zone/User</td>");
            result.AppendLine("<td>Group</td>");
            result.AppendLine("</tr>");

            // The position is stepped back once before the loop, so reading starts at the record
            // just before the reported position. It wraps to the top slot: with recordCount 100
            // and position 0, lastRecord goes to -1 and then to 99, and the loop asks for 99, 98,
            // … down to 0, 99 and so on, 100 requests in all.
            lastRecord--;
            if (lastRecord < 0)    lastRecord = Convert.ToInt16(recordCount - 1);
            // With a record count of 0 or less the loop body never runs, and the header row is
            // followed straight by the closing tag.
            for (int i = recordCount; i > 0; i--)
            {
                command = new byte[3];
                command[0] = 0x85;
                Array.Copy(BitConverter.GetBytes(lastRecord), 0, command, 1, 2);
                ans = SendForAnswer(device, command, 0xC5);
                if ((ans == null) || (ans[3] != 0xC5))
                {
                    return;
                }
                string eventString = "";
                // Byte 4 of each record is the event code; a code not listed leaves eventString
                // empty, and the row is still written.
                switch (ans[4])
                {
                    case 0x01:
                        eventString = "ALARM_BURGLARY";
                        break;
                    case 0x81:
                        eventString = "ALARM_BURGLARY_1";
                        break;
                    case 0x02:
                        eventString = "RECOVERY_BURGLARY";
                        break;
                    case 0x03:
                        eventString = "ALARM_FIRE";
                        break;
                    case 0x04:
                        eventString = "RECOVERY_FIRE";
                        break;
                    case 0x05:
                        eventString = "ALARM_PANIC";
                        break;
                    case 0x06:
                        eventString = "RECOVERY_PANIC";
                        break;
                    case 0x07:
                        eventString = "ALARM_TAMPER";
                        break;
                    case 0x08:
                        eventString = "RECOVERY_TAMPER";
                        break;
                    case 0x09:
                        eventString = "ALARM_MEDICAL";
                        break;
                    case 0x0A:
                        eventString = "RECOVERY_MEDICAL";
                        break;
                    case 0x0B:
                        eventString = "BYPASS_BURGLARY";
                        break;
                    case 0x0C:
                        eventString = "BYPASS_RECOVERY_BURGLARY";
                        break;
                    case 0x0D:
                        eventString = "BYPASS_FIRE";
                        break;
                    case 0x0E:
                        eventString = "BYPASS_RECOVERY_FIRE";
                        break;
                    case 0x0F:
                        eventString = "BYPASS_PANIC";
                        break;
                    case 0x10:
                        eventString = "BYPASS_RECOVERY_PANIC";
                        break;
                    case 0x11:
                        eventString = "BYPASS_TAMPER";
                        break;
                    case 0x12:
                        eventString = "BYPASS_RECOVERY_TAMPER";
                        break;
                    case 0x13:
                        eventString = "BYPASS_MEDICAL";
                        break;
                    case 0x14:
                        eventString = "BYPASS_RECOVERY_MEDICAL";
                        break;
                    case 0x15:
                        eventString = "DISARM_USER";
                        break;
                    case 0x16:
                        eventString = "DISARM_REMOTE_USER";
                        break;
                    case 0x17:
                        eventString = "DISARM_SWITCH";
                        break;
                    case 0x18:
                        eventString = "ARM_USER";
                        break;
                    case 0x19:
                        eventString = "ARM_REMOTE_USER";
                        break;
                    case 0x1A:
                        eventString = "ARM_SWITCH";
                        break;
                    case 0x1B:
                        eventString = "ARM_QUICK";
                        break;
                    case 0x1C:
                        eventString = "ENGINEER_ENTER";
                        break;
                    case 0x1D:
                        eventString = "ENGINEER_EXIT";
                        break;
                    case 0x1E:
                        eventString = "AMBUSH_USER";
                        break;
                    case 0x1F:
                        eventString = "PHONE_LINE_CORRUPTION";
                        break;
                    case 0x20:
                        eventString = "PHONE_LINE_RECOVERY";
                        break;
                    case 0x21:
                        eventString = "UNSUCCESSFUL_COMMUNICATION";
                        break;
                    case 0x22:
                        eventString = "PERIODICAL_TEST";
                        break;
                    case 0x23:
                        eventString = "MANUAL_TEST";
                        break;
                    case 0x24:
                        eventString = "FUSE_BLOWN";
                        break;
                    case 0x25:
                        eventString = "FUSE_RECOVERY";
                        break;
                    case 0x26:
                        eventString = "SYSTEM_RESET";
                        break;
                    case 0x27:
                        eventString = "AC_LOSS_EVENT";
                        break;
                    case 0x28:
                        eventString = "AC_RECOVERY_EVENT";
                        break;
                    case 0x29:
                        eventString = "BATT_LOW_EVENT";
                        break;
                    case 0x2A:
                        eventString = "BATT_RECOVERY_EVENT";
                        break;
                    case 0x2B:
                        eventString = "ZONE_OPEN_EVENT";
                        break;
                    case 0x2C:
                        eventString = "ZONE_CLOSE_EVENT";
                        break;
                }
                // Date comes from bytes 8 and 9 and time from bytes 10 and 11, each padded to two
                // digits by d2 (byte 5 gives "05"). Zone/User is byte 5 and Group is byte 7.
                // Example: bytes 8–11 of 12 03 09 07 give "12.03" and "09:07".
                result.AppendLine(String.Format("<tr><td>{0}</td><td>{1:d2}.{2:d2}</td><td>{3:d2}:{4:d2}</td><td> {5}</td><td>{7}</td></tr>",
                    eventString, ans[8], ans[9], ans[10], ans[11], ans[5], ans[6], ans[7]));
                // The same wrap rule as before the loop keeps the position inside 0 to
                // recordCount-1 as it counts down.
                lastRecord--;
                if (lastRecord < 0) lastRecord = Convert.ToInt16(recordCount - 1);
            }
            result.AppendLine("</table>");
        }

        /// <summary>
        /// Any exception from IsConnected or Disconnect is caught and dropped, so this never
        /// throws. A media that is still null also ends up here, since its NullReferenceException
        /// is caught too.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (media.IsConnected)
                {
                    media.Disconnect();
                }
            }
            catch
            {
            }
        }

        public override void InitBases(XmlDocument readConfig)
        {
        }
       
        /// <summary>
        /// The prefix test short-circuits: a one-byte command like 0x83 needs no further bytes
        /// unless its first byte is 0xFF or 0xEE. For both file prefixes byte 3 is the file id, and
        /// for writes the bytes after it are the file content.
        /// </summary>
        public override byte[] SendCommand(byte[] command)
        {
            byte[] retBuffer = null;
            if ((command[0] == 0xFF) && (command[1] == 0xFF) && (command[2] == 0xFF))
            {
                retBuffer = WriteFile(command);
            }
            else if ((command[0] == 0xEE) && (command[1] == 0xEE) && (command[2] == 0xEE))
            {
                retBuffer = ReadFile(command[3]);
            }
            else {
                retBuffer = _Media_SendCommand(command, 0);
            }
            // A missing answer is turned into InvalidAnswerException. File reads and writes return
            // arrays, not null, so they never reach it.
            if (retBuffer == null) throw new WelteRex.Media.InvalidAnswerException(Translations.Translate("DEVICE_NO_RESPONSE_FROM_MEDIA"));
            int bytes = retBuffer.Length;
            // OnSent fires here after each answered command, apart from the MediaSent relay of the
            // media's own sent event.
            FireOnSentEvent(this, new EventArgs());
            byte[] retBuf = new byte[bytes];
            Array.Copy(retBuffer, 0, retBuf, 0, bytes);
            if (!ValidAnswer(retBuf))
            {
                throw new WelteRex.Media.InvalidAnswerException(Translations.Translate("DEVICE_INVALID_PACKET_RECEIVED_FROM_MEDIA"));
            }
            return retBuf;
        }

        /// <summary>
        /// Uses the same 0x33 query as ReadFile to learn the file length, and sends the 0x32
        /// command only when the length is not -1. Bytes 1–2 of each command hold the count of
        /// bytes from index 3 onward: here 05 00 for the 5 bytes 33 00 01 id 00.
        /// </summary>
        private void DeleteFile(byte fileId)
        {
            byte[] command = new byte[8];
            command[0] = 0x00;
            command[1] = 0x05;
            command[2] = 0x00;
            command[3] = 0x33;
            command[4] = 0x00;
            command[5] = 0x01;
            command[6] = fileId;
            command[7] = 0x00;
            byte[] ret = _Media_SendCommand(command, 0);
            // The length sits at offset 8 of the answer body. A null answer from
            // _Media_SendCommand makes BitConverter.ToInt32 throw ArgumentNullException, and a
            // body under 12 bytes throws ArgumentException.
            int file_len = BitConverter.ToInt32(ret, 8);
            if (file_len == -1)
            {
                return;
            }
            command = new byte[8];
            command[0] = 0x00;
            command[1] = 0x05;
            command[2] = 0x00;
            command[3] = 0x32;
            command[4] = 0x00;
            command[5] = 0x01;
            command[6] = fileId;
            command[7] = 0x00;
            _Media_SendCommand(command, 0);
        }

        /// <summary>
        /// Content is everything after the 4-byte FF FF FF id prefix. A command shorter than 4
        /// bytes gives a negative array size and throws OverflowException, and exactly 4 bytes
        /// sends a 0x30 with length 0 and no parts.
        /// </summary>
        private byte[] WriteFile(byte[] command)
        {
            byte[] content = new byte[command.Length - 4];
            Array.Copy(command, 4, content, 0, content.Length);
            // A content of exactly one zero byte means delete. That is the same one-byte array
            // ReadFile returns for a file with length -1.
            if ((content.Length == 1) && (content[0] == 0))
            {
                DeleteFile(command[3]);
                return new byte[5];
            }
            byte[] cmd = new byte[12];
            cmd[0] = 0x00;
            cmd[1] = 0x09;
            cmd[2] = 0x00;
            cmd[3] = 0x30;
            cmd[4] = 0x00;
            cmd[5] = 0x01;
            cmd[6] = command[3];
            cmd[7] = 0x00;
            // The 0x30 command carries the total length in four bytes, machine byte order. The
            // answers to 0x30 and to each 0x31 part are not checked.
            byte[] len = BitConverter.GetBytes(content.Length);
            cmd[8] = len[0];
            cmd[9] = len[1];
            cmd[10] = len[2];
            cmd[11] = len[3];
            _Media_SendCommand(cmd, 0);
            int pos = 0;
            // Parts are at most 256 bytes; the last part is shortened. Example: 600 bytes are
            // written as 256 at offset 0, 256 at 256 and 88 at 512.
            short chunkSize = 256;
            while (pos < content.Length)
            {
                if (content.Length - pos < chunkSize)
                {
                    chunkSize = Convert.ToInt16(content.Length - pos);
                }
                byte[] chunk = new byte[chunkSize];
                Array.Copy(content, pos, chunk, 0, chunkSize);
                WriteFilePart(command[3], chunk, pos, chunkSize);
                pos += chunkSize;
            }
            // A five-byte zero array is returned so SendCommand's null check passes; it carries no
            // device data.
            return new byte[5];
        }

        /// <summary>
        /// Frame layout: bytes 1–2 hold file_len+9, byte 3 is the 0x31 command, byte 6 is the file
        /// id, bytes 8–11 are the offset and the data follows from index 12. Example: a 256-byte
        /// part gets 265, sent as 09 01 on a little-endian host.
        /// </summary>
        private void WriteFilePart(byte file_id, byte[] data, int file_addr, short file_len)
        {
            byte[] cmd = new byte[12 + file_len];
            cmd[0] = 0x00;
            byte[] data_len = BitConverter.GetBytes(file_len + 9);
            cmd[1] = data_len[0];
            cmd[2] = data_len[1];
            cmd[3] = 0x31;
            cmd[4] = 0x00;
            cmd[5] = 0x01;
            cmd[6] = file_id;
            cmd[7] = 0x00;
            byte[] addrBytes = BitConverter.GetBytes(file_addr);
            cmd[8] = addrBytes[0];
            cmd[9] = addrBytes[1];
            cmd[10] = addrBytes[2];
            cmd[11] = addrBytes[3];
            for (int i = 0; i < file_len; i++)
            {
                cmd[12 + i] = data[i];
            }
            _Media_SendCommand(cmd, 0);
        }

        /// <summary>
        /// Asks for the length with 0x33 and returns a one-byte zero array when the device reports
        /// -1. A length of 0 gives an empty array. The same null and short-answer exceptions as in
        /// DeleteFile apply to the length query.
        /// </summary>
        public byte[] ReadFile(byte file_id)
        {
            byte[] cmd = new byte[8];
            cmd[0] = 0x00;
            cmd[1] = 0x05;
            cmd[2] = 0x00;
            cmd[3] = 0x33;
            cmd[4] = 0x00;
            cmd[5] = 0x01;
            cmd[6] = file_id;
            cmd[7] = 0x00;
            byte[] ret = _Media_SendCommand(cmd, 0);
            int file_len = BitConverter.ToInt32(ret, 8);
            if (file_len == -1)
            {
                return new byte[1];
            }
            List<byte> fileData = new List<byte>();
            int file_addr = 0;
            // Parts are requested at offsets 0, 512, 1024 and so on, and the length left drops by
            // each part's size. Example: 1100 bytes are read as 512 at 0, 512 at 512 and 76 at
            // 1024. ReadFilePart returns exactly the size asked, so the loop ends when the length
            // reaches 0.
            while (file_len > 0)
            {
                byte[] data_array;
                if (file_len > 512)
                {
                    data_array = ReadFilePart(file_id, file_addr, 512);
                }
                else
                {
                    data_array = ReadFilePart(file_id, file_addr, file_len);
                }
                file_addr += 512;
                file_len -= data_array.Length;
                fileData.AddRange(data_array);
            }
            return fileData.ToArray();

        }

        /// <summary>
        /// Sends 0x34 with the file id and a four-byte offset. It returns answer body bytes 12
        /// through 12+size-1. A shorter body throws IndexOutOfRangeException, and a null answer
        /// throws NullReferenceException.
        /// </summary>
        public byte[] ReadFilePart(byte file_id, int addr, int size)
        {
            byte[] cmd = new byte[12];
            cmd[0] = 0x00;
            cmd[1] = 0x09;
            cmd[2] = 0x00;
            cmd[3] = 0x34;
            cmd[4] = 0x00;
            cmd[5] = 0x01;
            cmd[6] = file_id;
            cmd[7] = 0x00;
            byte[] file_addr = BitConverter.GetBytes(addr);
            cmd[8] = file_addr[0];
            cmd[9] = file_addr[1];
            cmd[10] = file_addr[2];
            cmd[11] = file_addr[3];
            List<byte> ret = new List<byte>();
            byte[] retArray = _Media_SendCommand(cmd, 0);
            for (int i = 12; i < (12 + size); i++)
            {
                ret.Add(retArray[i]);
            }
            return ret.ToArray();
        }

        private bool ValidAnswer(byte[] buf)
        {
            return true;
        }

        /// <summary>
        /// Writes size bytes from pos as two uppercase hex digits each. Example: 0A FF gives
        /// "0AFF". The range must lie inside inarr, or indexing throws.
        /// </summary>
        private static string ByteArray2Hex(byte[] inarr, int pos, int size)
        {
            string ret = "";
            string tmp = "";
            for (int i = pos; i < (pos + size); i++)
            {
                tmp = Convert.ToString(inarr[i], 16);
                if (tmp.Length == 1) tmp = "0" + tmp;
                ret += tmp;
            }
            return ret.ToUpper();
        }

        /// <summary>
        /// Gives the hex of the string's UTF-16LE bytes. Example: "12" gives bytes 31 00 32 00, so
        /// the result is "31003200". This is the text form all the *2TEXT converters return.
        /// </summary>
        private static string GetUnicodeValue(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            byte[] uniBytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, bytes);
            return ByteArray2Hex(uniBytes, 0, uniBytes.Length);
        }

        /// <summary>
        /// data[bytePos] is the digit count, and the low nibble of each following byte becomes one
        /// lowercase hex digit. Example: 03 01 02 0B gives "12b", so the result is "310032006200".
        /// </summary>
        public static void PHONE2TEXT(byte[] data, int bytePos, int length, ref string result)
        {           
            string temp = "";
            int digitCount = data[bytePos];
            for (int n = bytePos + 1; n <= bytePos + digitCount; n++)
            {
                byte loNibble = Convert.ToByte(data[n] & 0x0F);
                temp += Convert.ToString(loNibble, 16);
            }
            result = GetUnicodeValue(temp);
        }

        /// <summary>
        /// Decodes the hex text as UTF-16 through CommonFuncs.String2ByteArray. It pads on the
        /// right with '0' to at least six characters and turns each hex character into one byte.
        /// Example: "12" becomes "120000", which gives 01 02 00 00 00 00. A non-hex character
        /// throws FormatException.
        /// </summary>
        public static void TEXT2NUMBER(string data, ref byte[] result)
        {
            string resultString = System.Text.Encoding.Unicode.GetString(CommonFuncs.String2ByteArray(data));
            while (resultString.Length < 6)
            {
                resultString = resultString + "0";
            }

            byte[] resultArray = new byte[resultString.Length];
            for(int i = 0; i < resultString.Length; i++)
            {
                resultArray[i] = Convert.ToByte(resultString.Substring(i, 1), 16);
            }
            result = resultArray;
        }

        /// <summary>
        /// Works like TEXT2NUMBER, but pads on the left to at least four characters. Example: "12"
        /// becomes "0012", which gives 00 00 01 02. Longer text is kept as it is.
        /// </summary>
        public static void TEXT2NUMBER_SIZE4(string data, ref byte[] result)
        {
            string resultString = System.Text.Encoding.Unicode.GetString(CommonFuncs.String2ByteArray(data));
            while (resultString.Length < 4)
            {
                resultString = "0" + resultString;
            }

            byte[] resultArray = new byte[resultString.Length];
            for (int i = 0; i < resultString.Length; i++)
            {
                resultArray[i] = Convert.ToByte(resultString.Substring(i, 1), 16);
            }
            result = resultArray;
        }

        /// <summary>
        /// Builds the form PHONE2TEXT reads: a count byte, then one byte per hex digit. Example:
        /// "12B" gives 03 01 02 0B. More than 255 characters makes Convert.ToByte throw
        /// OverflowException.
        /// </summary>
        public static void TEXT2PHONE(string data, ref byte[] result)
        {
            string resultString = System.Text.Encoding.Unicode.GetString(CommonFuncs.String2ByteArray(data));
            byte[] resultArray = new byte[resultString.Length + 1];
            resultArray[0] = Convert.ToByte(resultArray.Length - 1);
            for (int i = 0; i < resultString.Length; i++)
            {
                resultArray[i + 1] = Convert.ToByte(resultString.Substring(i, 1), 16);
            }
            result = resultArray;
        }

        /// <summary>
        /// Decodes with this class's String2ByteArray and parses each character as one decimal
        /// digit. Example: "123" gives 01 02 03. A letter throws FormatException.
        /// </summary>
        public static void TEXT2BYTES(string data, ref byte[] result)
        {
            string resultString = System.Text.Encoding.Unicode.GetString(String2ByteArray(data));
            byte[] resultArray = new byte[resultString.Length];
            for (int i = 0; i < resultString.Length; i++)
            {
                resultArray[i] = byte.Parse(resultString.Substring(i, 1));
            }
            result = resultArray;
        }

        /// <summary>
        /// Unlike TEXT2BYTES, data is read directly, not as hex. Each character must be a decimal
        /// digit: "45" gives 04 05.
        /// </summary>
        public static void TEXT2NUM(string data, ref byte[] result)
        {
            byte[] resultArray = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                resultArray[i] = byte.Parse(data.Substring(i, 1));
            }
            result = resultArray;
        }

        /// <summary>
        /// Each byte's low nibble is written in decimal, so a nibble from 10 to 15 yields two
        /// characters. Example: 01 0C gives "112", not two digits.
        /// </summary>
        public static void BYTES2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            string temp = "";
            for (int n = bytePos; n < bytePos + length; n++)
            {
                byte loNibble = Convert.ToByte(data[n] & 0x0F);
                temp += Convert.ToString(loNibble);
            }
            result = GetUnicodeValue(temp);
        }

        /// <summary>
        /// Joins the bytes as decimal numbers with dots. Example: 01 02 0A gives "1.2.10", then
        /// hex-encodes it as UTF-16.
        /// </summary>
        public static void VER2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            List<string> lst = new List<string>();
            for (int n = bytePos; n < bytePos + length; n++)
            {
                lst.Add(Convert.ToString(data[n]));
            }
            string tmp = string.Join(".", lst.ToArray());
            result = GetUnicodeValue(tmp);
        }

        /// <summary>
        /// Copies length bytes into a zeroed four-byte buffer, so shorter fields are zero-extended.
        /// Example on a little-endian host: 10 27 with length 2 gives 10000. A length over 4 throws
        /// ArgumentException.
        /// </summary>
        public static void INT2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            byte[] intArray = new byte[4];
            Array.Copy(data, bytePos, intArray, 0, length);
            string intString = BitConverter.ToInt32(intArray, 0).ToString();            
            result = GetUnicodeValue(intString);
        }

        /// <summary>
        /// Treats the bytes as code page 1251 text and returns the hex of its UTF-16 form.
        /// </summary>
        public static void ASCII2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            byte[] asciiarray = new byte[length];
            Array.Copy(data, bytePos, asciiarray, 0, length);
            asciiarray = Encoding.Convert(Encoding.GetEncoding(1251), Encoding.Unicode, asciiarray);
            result = ByteArray2Hex(asciiarray, 0, asciiarray.Length);
        }

        /// <summary>
        /// The key is first written as uppercase hex and then hex-encoded again as UTF-16. Example:
        /// AB becomes "AB" and then "41004200".
        /// </summary>
        public static void ENCKEY2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            string val = "";
            for (int n = bytePos; n < bytePos + length; n++)
            {
                val += data[n].ToString("x2").ToUpper();
            }
            result = GetUnicodeValue(val);
        }

        /// <summary>
        /// Reverses ASCII2TEXT: it hex-decodes to UTF-16 text and encodes that in code page 1251.
        /// </summary>
        public static void TEXT2ASCII(string data, ref byte[] result)
        {
            string resultString = Encoding.Unicode.GetString(String2ByteArray(data));
            result = Encoding.GetEncoding(1251).GetBytes(resultString);
        }

        /// <summary>
        /// Parses decimal text and keeps the four-byte value with high-order zero bytes trimmed. At
        /// least one byte is always kept. Examples on a little-endian host: 300 gives 2C 01, 0
        /// gives 00, and -1 keeps all four FF bytes.
        /// </summary>
        public static void TEXT2INT(string data, ref byte[] result)
        {
            string resultString = Encoding.Unicode.GetString(String2ByteArray(data));
            byte[] intArray = BitConverter.GetBytes(int.Parse(resultString));
            List<byte> intList = new List<byte>();
            intList.AddRange(intArray);
            for (int i = intArray.Length - 1; i >= 0; i--)
            {
                if (intArray[i] != 0) break;
                intList.RemoveAt(intList.Count - 1);
            }
            if (intList.Count == 0) intList.Add(0);
            result = intList.ToArray();
        }

        /// <summary>
        /// Reads the decoded text as pairs of hex digits, one byte per pair. A trailing odd
        /// character is dropped: "AB1" gives AB.
        /// </summary>
        public static void TEXT2ENCKEY(string data, ref byte[] result)
        {
            string resultString = Encoding.Unicode.GetString(String2ByteArray(data));
            List<byte> arr = new List<byte>();
            for (int i = 0; i < resultString.Length - 1; i += 2)
            {
                arr.Add(Convert.ToByte(resultString.Substring(i, 2), 16));
            }
            result = arr.ToArray();
        }

        /// <summary>
        /// Turns pairs of hex characters into bytes; the array has Length/2 entries, so a trailing
        /// odd character is ignored. Example: "0A1" gives 0A, and an empty string gives an empty
        /// array. A non-hex pair throws FormatException.
        /// </summary>
        public static byte[] String2ByteArray(String ins)
        {
            byte[] ret = new byte[(ins.Length / 2)];
            for (int i = 0; i < ins.Length - 1; i += 2)
            {
                string s = ins.Substring(i, 1) + ins.Substring(i + 1, 1);
                ret[i / 2] = Convert.ToByte(s, 16);
            }
            return ret;
        }

    }
    
}
