namespace WelteRex.Device
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using WelteRex.Media;
    using WelteRex.Language;

    /// <summary>
    /// Core of the IRIS fire panels: media by CommunicationType, the IRIS frame and the log rows.
    /// A frame starts with AA 55 and ends with AA 03; an AA inside it is sent twice (the frame
    /// reader in Modem.ReadResult). The payload is the command; the reply payload is
    /// cmd, status (00 = OK), data, and SendCommand returns the data.
    /// </summary>
    public abstract class IRISCore : TTDevice
    {
        /// <summary>
        /// How long USB waits for each report of the reply. The serial media would sleep this long
        /// before reading; their chunked reads wait for the bytes by themselves, so they get 0.
        /// </summary>
        const int UsbReportTimeout = 1000;

        public IRISCore()
            : base()
        {
        }

        public IRISCore(string basePath)
            : base(basePath)
        {
        }

        /// <summary>
        /// Element operations of the read config: a type code read from the panel becomes the ID
        /// of the element. IRIS overrides them with its code tables.
        /// </summary>
        public virtual void GETLOOPMODULETYPE(string typeValue, ref string result)
        {
            result = typeValue;
        }

        public virtual void GETLOOPSENSORTYPE(string typeValue, ref string result)
        {
            result = typeValue;
        }

        public virtual void GETTTEDEVICETYPE(string typeValue, ref string result)
        {
            result = typeValue;
        }

        public virtual void GETPERIPHERIALTYPE(string typeValue, ref string result)
        {
            result = typeValue;
        }

        public override void Connect(XmlDocument connectionProperties)
        {
            switch (CommunicationType)
            {
                case TTCommunicationType.RS232:
                    media = new RS232();
                    break;
                case TTCommunicationType.MODEM:
                    media = new Modem();
                    break;
                case TTCommunicationType.USB:
                    media = new USB();
                    break;
                default:
                    throw new Exception(Translations.Translate("DEVICE_INVALID_MEDIA_TYPE"));
            }
            // The chunk subscriber ends each read at the frame's end; USB refuses to connect
            // without one.
            media.OnReadDataChunk += new DataChunkEvent(media_OnReadDataChunk);
            media.OnConnected += new EventHandler(MediaConnected);
            media.OnDisconnected += new EventHandler(MediaDisconnected);
            media.OnSent += new EventHandler(MediaSent);
            media.Connect(connectionProperties);
        }

        public override void Disconnect()
        {
            if (media != null && media.IsConnected)
                media.Disconnect();
        }

        /// <summary>
        /// IRIS reads the configured commands one by one, so there is no base to prepare.
        /// </summary>
        public override void InitBases(XmlDocument readConfig)
        {
        }

        public override byte[] SendCommand(byte[] command)
        {
            List<byte> frame = new List<byte>(new byte[] { 0xAA, 0x55 });
            foreach (byte b in command)
            {
                frame.Add(b);
                if (b == 0xAA) frame.Add(0xAA);
            }
            frame.Add(0xAA);
            frame.Add(0x03);

            byte[] res = media.SendCommand(frame.ToArray(), CommunicationType == TTCommunicationType.USB ? UsbReportTimeout : 0);
            if (res == null)
                throw new InvalidAnswerException(Translations.Translate("DEVICE_NO_RESPONSE_FROM_MEDIA"));
            List<byte> payload = new List<byte>();
            if (FrameEnd(res, res.Length, payload) < 0 || payload.Count < 2 || payload[0] != command[0])
                throw new ReadException(Translations.Translate("DEVICE_INVALID_PACKET_RECEIVED_FROM_MEDIA"));
            // A refused command gives no answer, as Ajax does, so the caller retries or reports it.
            if (payload[1] != 0)
                return null;
            return payload.GetRange(2, payload.Count - 2).ToArray();
        }

        /// <summary>
        /// Finds the frame in the first len bytes of buf and fills payload with its unstuffed
        /// bytes. Returns the length up to and including the closing 03, or -1 while the frame is
        /// not complete.
        /// </summary>
        private static int FrameEnd(byte[] buf, int len, List<byte> payload)
        {
            int i = 0;
            while (i + 1 < len && !(buf[i] == 0xAA && buf[i + 1] == 0x55)) i++;
            for (i += 2; i + 1 < len; i++)
            {
                if (buf[i] != 0xAA)
                {
                    payload.Add(buf[i]);
                    continue;
                }
                i++;
                if (buf[i] == 0x03) return i + 1;
                payload.Add(buf[i]);
            }
            return -1;
        }

        void media_OnReadDataChunk(object sender, DataChunkEventArgs dea)
        {
            int end = FrameEnd(dea.ReadBuffer, dea.ReadBytes, new List<byte>());
            if (end > 0)
            {
                dea.FinalCommandLength = end;
                dea.CancelRead = true;
            }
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
        /// One row of the panel log as an HTML table row. Command 21 with the 16-bit index (low
        /// byte first) answers year-2000, month, day, hour, minute, event code, loop, address; the
        /// panel refuses an index past its last entry, which gives "". The only caller passes
        /// false for flag; nothing in the code shows what true selects.
        /// </summary>
        public static string IrisLogRow(TTDevice device, short index, bool flag)
        {
            byte[] entry = device.SendCommand(new byte[] { 0x21, (byte)(index & 0xFF), (byte)(index >> 8) });
            if (entry == null || entry.Length < 8)
                return "";
            return string.Format("<tr><td>{0}</td><td>{1:00}.{2:00}.{3}</td><td>{4:00}:{5:00}</td><td>{6}</td><td>{7}</td><td>{8}</td></tr>",
                index + 1, entry[2], entry[1], 2000 + entry[0], entry[3], entry[4], entry[5], entry[6], entry[7]);
        }
    }
}
