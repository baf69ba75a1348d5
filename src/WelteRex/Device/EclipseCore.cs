using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using WelteRex.Language;
using WelteRex.Media;

namespace WelteRex.Device
{
    /// <summary>
    /// Shared driver of the Eclipse and Bravo panels. Commands go to the panel as they are, and
    /// byte 1 of a reply is the panel's status (0 = OK). Memory reads "10 base addrLo addrHi len"
    /// named in the read config are cached per base (Base.cs). Writes "11 base addrLo addrHi len
    /// data" change the cache (a base not known yet is made from the write), and CommitWriteCache
    /// sends the changed bases, so an upload reaches the panel once all its writes were taken.
    /// </summary>
    public abstract class EclipseCore : TTDevice
    {
        /// <summary>
        /// Translation-key prefix of the model's texts, set by each model.
        /// </summary>
        protected string trEADPrefix = "EAD_";
        /// <summary>
        /// Milliseconds the media waits for a reply.
        /// </summary>
        public int Timeout = 500;

        /// <summary>
        /// Reply statuses the panel refuses with; other non-zero statuses are returned to the caller.
        /// </summary>
        const byte StatusArmed = 2, StatusLocalSession = 3, StatusForbidden = 4;
        /// <summary>
        /// Largest block one memory read or write moves.
        /// </summary>
        const int BlockSize = 64;

        Dictionary<int, Base> bases = new Dictionary<int, Base>();
        HashSet<Base> changedBases = new HashSet<Base>();

        public EclipseCore()
            : base()
        {
            _DisplayMaps = new string[] { "MATRIX_CYR2TEXT", "TEXT2MATRIX_CYR" };
        }

        public EclipseCore(string basePath)
            : base(basePath)
        {
            _DisplayMaps = new string[] { "MATRIX_CYR2TEXT", "TEXT2MATRIX_CYR" };
            LoadConvertMaps();
        }

        public TTMedia Media
        {
            get { return media; }
        }

        /// <summary>
        /// Maps the panel's device type code to the element ID; each model gives its own.
        /// </summary>
        public virtual void GETDEVICETYPE(string typeValue, ref string result)
        {
        }

        public override void Connect(XmlDocument connectionProperties)
        {
            switch (CommunicationType)
            {
                case TTCommunicationType.RS232:
                    media = new RS232(); break;
                case TTCommunicationType.MODEM:
                    media = new Modem(); break;
                default:
                    throw (new Exception(Translations.Translate("DEVICE_INVALID_MEDIA_TYPE")));
            }
            media.OnConnected += delegate (object s, EventArgs e) { FireOnConnectedEvent(s, e); };
            media.OnDisconnected += delegate (object s, EventArgs e) { FireOnDisconnectedEvent(s, e); };
            media.OnSent += delegate (object s, EventArgs e) { FireOnSentEvent(s, e); };
            media.Connect(connectionProperties);
        }

        public override void Disconnect()
        {
            if (media != null && media.IsConnected)
                media.Disconnect();
        }

        public override byte[] SendCommand(byte[] command)
        {
            Base b = FindBase(command);
            if (b != null && command[0] == 0x10)
            {
                if (!b.IsInitialized)
                    ReadBase(b);
                byte[] res = new byte[2 + command[4]];
                res[0] = 0x10;
                Array.Copy(b.BaseBuffer, BitConverter.ToUInt16(command, 2) - b.MinAddress, res, 2, command[4]);
                return res;
            }
            if (b == null && command[0] == 0x11 && command.Length >= 5 && !bases.ContainsKey(command[1]))
            {
                b = new Base { BaseIndex = command[1], MinAddress = BitConverter.ToUInt16(command, 2), IsInitialized = true };
                b.MaxAddress = b.MinAddress + command[4] - 1;
                b.CreateBaseBuffer();
                bases[b.BaseIndex] = b;
            }
            if (b != null && command[0] == 0x11)
            {
                if (!b.IsInitialized)
                    ReadBase(b);
                Array.Copy(command, 5, b.BaseBuffer, BitConverter.ToUInt16(command, 2) - b.MinAddress, command[4]);
                changedBases.Add(b);
                return new byte[] { 0x11, 0 };
            }
            return Send(command);
        }

        /// <summary>
        /// Collects the memory reads of the read config into one base per base index.
        /// </summary>
        public override void InitBases(XmlDocument readConfig)
        {
            bases.Clear();
            changedBases.Clear();
            foreach (XmlNode n in readConfig.LastChild.SelectNodes("//COMMAND"))
            {
                Base nb = new Base();
                if (!nb.Parse(n))
                    continue;
                Base b;
                if (!bases.TryGetValue(nb.BaseIndex, out b))
                    bases[nb.BaseIndex] = nb;
                else
                {
                    b.MinAddress = Math.Min(b.MinAddress, nb.MinAddress);
                    b.MaxAddress = Math.Max(b.MaxAddress, nb.MaxAddress);
                }
            }
        }

        public override void CommitWriteCache()
        {
            foreach (Base b in changedBases)
                for (int pos = 0; pos < b.Length; pos += BlockSize)
                {
                    int len = Math.Min(BlockSize, b.Length - pos);
                    byte[] cmd = new byte[5 + len];
                    cmd[0] = 0x11;
                    cmd[1] = (byte)b.BaseIndex;
                    BitConverter.GetBytes((ushort)(b.MinAddress + pos)).CopyTo(cmd, 2);
                    cmd[4] = (byte)len;
                    Array.Copy(b.BaseBuffer, pos, cmd, 5, len);
                    if (Send(cmd)[1] != 0)
                        throw new WriteException(Translations.Translate("DEVICE_INVALID_PACKET_RECEIVED_FROM_MEDIA"));
                }
            changedBases.Clear();
        }

        /// <summary>
        /// Log function of the log config: the panel's log is memory base 0F, a count byte at 0000
        /// and 8-byte entries from 0001 (event, zone, user, yy, mm, dd, hh, mi); event texts are the
        /// model's "&lt;trEADPrefix&gt;EVxx" translations.
        /// </summary>
        public static void ECLIPSE_LOG(TTDevice device, StringBuilder result)
        {
            string prefix = ((EclipseCore)device).trEADPrefix;
            result.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html;charset=UTF-8\"></head><body><table width=\"100%\">");
            result.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", Translations.Translate("EADL_TIME"),
                Translations.Translate("EADL_EVENT"), Translations.Translate("EADL_ZONE"), Translations.Translate("EADL_USER")));
            int count = device.SendCommand(new byte[] { 0x10, 0x0F, 0, 0, 1 })[2];
            for (int i = 0; i < count; i++)
            {
                byte[] cmd = new byte[] { 0x10, 0x0F, 0, 0, 8 };
                BitConverter.GetBytes((ushort)(1 + 8 * i)).CopyTo(cmd, 2);
                byte[] e = device.SendCommand(cmd);
                result.Append(string.Format("<tr><td>{0:00}.{1:00}.{2:0000} {3:00}:{4:00}</td><td>{5}</td><td>{6}</td><td>{7}</td></tr>",
                    e[7], e[6], 2000 + e[5], e[8], e[9], Translations.Translate(prefix + "EV" + e[2].ToString("X2")), e[3], e[4]));
            }
            result.Append("</table></body></html>");
        }

        /// <summary>
        /// The base a memory command falls in, or null.
        /// </summary>
        Base FindBase(byte[] command)
        {
            Base b;
            if ((command[0] != 0x10 && command[0] != 0x11) || command.Length < 5 || !bases.TryGetValue(command[1], out b))
                return null;
            int addr = BitConverter.ToUInt16(command, 2);
            return (addr >= b.MinAddress && addr + command[4] - 1 <= b.MaxAddress) ? b : null;
        }

        void ReadBase(Base b)
        {
            b.CreateBaseBuffer();
            for (int pos = 0; pos < b.Length; pos += BlockSize)
            {
                int len = Math.Min(BlockSize, b.Length - pos);
                byte[] cmd = new byte[] { 0x10, (byte)b.BaseIndex, 0, 0, (byte)len };
                BitConverter.GetBytes((ushort)(b.MinAddress + pos)).CopyTo(cmd, 2);
                byte[] res = Send(cmd);
                if (res[1] != 0 || res.Length < 2 + len)
                    throw new ReadException(Translations.Translate("DEVICE_INVALID_PACKET_RECEIVED_FROM_MEDIA"));
                Array.Copy(res, 2, b.BaseBuffer, pos, len);
            }
            b.IsInitialized = true;
        }

        /// <summary>
        /// Sends one command and returns the reply; a refusal the keypad tells apart is thrown.
        /// </summary>
        byte[] Send(byte[] command)
        {
            byte[] res = media.SendCommand(command, Timeout);
            if (res == null || res.Length < 2)
                throw new TimeoutException();
            switch (res[1])
            {
                case StatusArmed: throw new DisarmFirstException(Translations.Translate("EADC_DISARM_FIRST"));
                case StatusLocalSession: throw new PanelIsInLocalSessionException(Translations.Translate("EADC_OTHERSET"));
                case StatusForbidden: throw new WriteException(Translations.Translate("EADC_FORBIDDEN"));
            }
            return res;
        }
    }
}
