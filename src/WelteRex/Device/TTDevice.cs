/*
 * Abstract base for device drivers: subclasses supply Connect, Disconnect, SendCommand and
 * InitBases, while the base keeps the media, warnings, base path and per-language character maps
 * that translate between device display bytes and text. LoadConvertMaps reads the XML files named
 * in _DisplayMaps into _ConvertMap. ConvertDisplayToWelteRex and ConvertWelteRexToDisplay then
 * look each character up under the selected language first and under ALL second. MATRIX_CYR2TEXT
 * and TEXT2MATRIX_CYR wrap those conversions with hex strings of UTF-16LE bytes, and events report
 * connect, send and disconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using WelteRex.Language;

namespace WelteRex.Device
{
    public enum TTCommunicationType
    {
        RS232 = 0,
        MODEM = 1,
        USB = 2, 
        TCP = 3
    }

    public abstract class TTDevice
    {
        #region Fields

        public int RetryCount = 1;

        protected WelteRex.Media.TTMedia media;
        protected string _BasePath = string.Empty;
        protected System.Collections.Generic.Dictionary<string, string> _Warnings = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Names of the map files to load; empty by default, so LoadConvertMaps loads nothing until
        /// a subclass fills it.
        /// </summary>
        protected string[] _DisplayMaps = new string[] { };
        /// <summary>
        /// Keys are the map file name as given, a colon, then an upper-case language name, such as
        /// "MATRIX_CYR2TEXT:ALL"; several keys can share one dictionary.
        /// </summary>
        protected Dictionary<string, Dictionary<char, char>> _ConvertMap = new Dictionary<string, Dictionary<char, char>>();

        /// <summary>
        /// Additional values for returning more than one value of the same type.
        /// </summary>
        public XmlDocument AdditionalValues;
        private TTCommunicationType communicationType;
        private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TTDevice));
        #endregion Fields

        #region Constructors

        public TTDevice()
        {
        }

        public TTDevice(string basePath)
        {
            this._BasePath = basePath;
        }

        #endregion Constructors

        #region Properties

        public Dictionary<string, string> Warnings
        {
            get
            {
                return this._Warnings;
            }
        }

        /// <summary>
        /// False when no media has been assigned, otherwise whatever the media reports.
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                return this.media != null && this.media.IsConnected;
            }
        }

        public string BasePath
        {
            get
            {
                return this._BasePath;
            }
            set
            {
                this._BasePath = value;
            }
        }

        public TTCommunicationType CommunicationType
        {
            get
            {
                return communicationType;
            }
            set
            {
                communicationType = value;
            }
        }

        #endregion Properties

        #region Methods

        public abstract void Connect(XmlDocument connectionProperties);
        public abstract void Disconnect();
        public virtual void CommitWriteCache()
        {
        }
        public abstract byte[] SendCommand(byte[] command);
        public abstract void InitBases(XmlDocument readConfig);

        /// <summary>
        /// Display bytes become text through the MATRIX_CYR2TEXT maps, then that text is returned
        /// as a hex string of its UTF-16LE bytes, so "A" comes back as "4100".
        /// </summary>
        public virtual void MATRIX_CYR2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
            string value = ConvertDisplayToWelteRex("MATRIX_CYR2TEXT", data, bytePos, length);
            result = GetUnicodeValue(value);
        }

        /// <summary>
        /// Reverses MATRIX_CYR2TEXT: the hex string is read as UTF-16LE bytes, so "4100" decodes to
        /// "A", which is then mapped to display bytes ending in a zero.
        /// </summary>
        public virtual void TEXT2MATRIX_CYR(string data, ref byte[] result)
        {
            string value = System.Text.UnicodeEncoding.Unicode.GetString(CommonFuncs.String2ByteArray(data));
            result = ConvertWelteRexToDisplay("TEXT2MATRIX_CYR", value);
        }


        /// <summary>
        /// Encoding to UTF-8 and converting to Unicode yields the UTF-16LE bytes, two per character
        /// in the basic plane.
        /// </summary>
        protected static string GetUnicodeValue(string s)
        {
            Byte[] utf8Byte = System.Text.Encoding.UTF8.GetBytes(s);
            Byte[] unicodeByte = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.Unicode, utf8Byte);
            return ByteArray2Hex(unicodeByte, 0, unicodeByte.Length);
        }
        /// <summary>
        /// Reads size bytes from pos, each becoming two uppercase hex digits with a leading zero
        /// where needed, so 0x0A gives "0A".
        /// </summary>
        protected static string ByteArray2Hex(byte[] inarr, int pos, int size)
        {
            string res = "";
            string tmp = "";

            for (int i = pos; i < pos + size; i++)
            {
                tmp = System.Convert.ToString(inarr[i], 16);
                if (tmp.Length == 1) tmp = "0" + tmp;
                res += tmp;
            }
            return res.ToUpper();
        }
        protected virtual char HexString2Char(string data)
        {
            string digits = data;
            if (data.StartsWith("0x") || data.StartsWith("\\u") || data.StartsWith("U+"))
            {
                digits = data.Substring(2);
            }

            if (digits.Length == 1)
            {
                return digits.ToCharArray()[0];
            }
            else if (digits.Length == 2 || digits.Length == 4)
            {
                return (char)Convert.ToInt16(digits, 16);
            }
            else
            {
                return '?';
            }
        }
        protected virtual void LoadConvertMap(string file, string translate_name)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver the loader does not fetch external DTDs or entities referenced by
            // the map file.
            doc.XmlResolver = null;
            doc.Load(file);
            // When the file has no CONVERT root, root is null and the loop below throws;
            // LoadConvertMaps catches and logs it.
            XmlElement root = doc["CONVERT"];
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement element = null;
                if (node is XmlElement)
                    element = node as XmlElement;

                if (element != null && element.Name.ToUpper() == "LANGUAGE" && element.Attributes["NAME"] != null)
                {
                    Dictionary<char, char> new_map = new Dictionary<char, char>();
                    // NAME may list several languages separated by '|'; each resulting key points
                    // to the same dictionary, and a later LANGUAGE element with the same name
                    // replaces the earlier entry.
                    string names = element.Attributes["NAME"].Value;
                    var short_names = names.Split('|');
                    foreach (string name in short_names)
                        _ConvertMap[translate_name + ":" + name.ToUpper()] = new_map;

                    foreach (XmlNode lang_node in element.ChildNodes)
                    {
                        XmlElement lang_element = null;
                        if (lang_node is XmlElement)
                            lang_element = lang_node as XmlElement;

                        if (lang_element != null)
                        {
                            char src = '\0', dst = '\0';

                            if (lang_element.Attributes["SRC"] != null && lang_element.Attributes["SRC"].Value.Length>0)
                                src = HexString2Char(lang_element.Attributes["SRC"].Value);
                            if (lang_element.Attributes["DST"] != null && lang_element.Attributes["DST"].Value.Length > 0)
                                dst = HexString2Char(lang_element.Attributes["DST"].Value);

                            // Pairs with a missing, empty or zero SRC or DST are skipped, and when
                            // a SRC repeats only its first DST is kept.
                            if (src != '\0' && dst != '\0')
                                if(!new_map.ContainsKey(src))
                                    new_map.Add(src, dst);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// The selected language's map wins over the ALL map, and a byte found in neither becomes
        /// the character with the same code; reading stops at the first zero byte or after len
        /// bytes. For example, if the language map sends 0xC1 to 0x0411 and ALL sends 0xC1
        /// elsewhere, 0xC1 gives U+0411. The language comes from the global TTLanguages selection
        /// at call time.
        /// </summary>
        public virtual string ConvertDisplayToWelteRex(string map, byte[] ba, int pos, int len)
        {
            // Empty dictionaries remain in use when a key is absent, so the lookups below need no
            // null checks.
            Dictionary<char, char> current_map = new Dictionary<char,char>();
            Dictionary<char, char> all_map = new Dictionary<char,char>();
            
            string key = map + ":" + TTLanguages.Languages[TTLanguages.SelectedIndex].ShortName.ToUpper();
            string key_all = map + ":ALL";
            if (_ConvertMap.ContainsKey(key))
            {
                current_map = _ConvertMap[key];
            }
            if (_ConvertMap.ContainsKey(key_all))
            {
                all_map = _ConvertMap[key_all];
            }

            var ret = new List<char>();

            for (int i = pos; i < pos + len; i++)
            {
                if (ba[i] == 0)
                    break;
                char c = (char)ba[i];
                if (current_map.ContainsKey(c))
                {
                    ret.Add(current_map[c]);
                }
                else if (all_map.ContainsKey(c))
                {
                    ret.Add(all_map[c]);
                }
                else
                {
                    ret.Add(c);
                }
            }
            return new string(ret.ToArray());
        }
        /// <summary>
        /// Uses the same lookup order as ConvertDisplayToWelteRex; only the low byte of a mapped
        /// value is kept, so 0x01C1 is written as 0xC1. Unmapped characters go through ASCII
        /// encoding, which turns anything outside ASCII into '?'.
        /// </summary>
        protected virtual byte[] ConvertWelteRexToDisplay(string map, string txt)
        {
            Dictionary<char, char> current_map = new Dictionary<char, char>();
            Dictionary<char, char> all_map = new Dictionary<char, char>();

            string key = map + ":" + TTLanguages.Languages[TTLanguages.SelectedIndex].ShortName.ToUpper();
            string key_all = map + ":ALL";
            if (_ConvertMap.ContainsKey(key))
            {
                current_map = _ConvertMap[key];
            }
            if (_ConvertMap.ContainsKey(key_all))
            {
                all_map = _ConvertMap[key_all];
            }

            var ret = new List<byte>();

            for (int i = 0; i < txt.Length; i++)
            {
                char c = txt[i];
                if (current_map.ContainsKey(c))
                {
                    ret.Add((byte)(current_map[c] & 0xFF));
                }
                else if (all_map.ContainsKey(c))
                {
                    ret.Add((byte)(all_map[c] & 0xFF));
                }
                else
                {
                    byte[] asciiBytes = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(new char[] { c }));
                    ret.AddRange(asciiBytes);
                    i += asciiBytes.Length - 1;
                }
            }
            // Terminating zero matches the stop condition in ConvertDisplayToWelteRex.
            ret.Add(0);
            return ret.ToArray();
        }
        /// <summary>
        /// Each name in _DisplayMaps is loaded from BasePath\DisplayConvert\&lt;name&gt;.xml and
        /// becomes the prefix the conversion methods pass as map. A missing file is logged and
        /// skipped; an exception is logged and ends the loop, leaving later files unloaded.
        /// </summary>
        protected virtual void LoadConvertMaps()
        {
            try
            {
                foreach (string cur_file in _DisplayMaps)
                {
                    string map_file = string.Format("{0}\\DisplayConvert\\{1}.xml", _BasePath, cur_file);
                    if (System.IO.File.Exists(map_file))
                    {
                        LoadConvertMap(map_file, cur_file);
                    }
                    else
                    {
                        _logger.Warn(string.Format("convertMap: could not load map '{0} - file does not exists'", map_file));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(string.Format("convertMap: exception while loading maps: {0}", ex.ToString()));
            }
        }

        #endregion Methods

        public event EventHandler OnConnected;
        public event EventHandler OnSent;
        public event EventHandler OnDisconnected;

        /// <summary>
        /// Raises OnConnected only when it has subscribers; the send and disconnect helpers below
        /// work the same way.
        /// </summary>
        protected virtual void FireOnConnectedEvent(object sender, EventArgs e)
        {
            if (OnConnected != null)
                OnConnected(sender, e);
        }

        protected virtual void FireOnSentEvent(object sender, EventArgs e)
        {
            if (OnSent != null)
                OnSent(sender, e);
        }

        protected virtual void FireOnDisconnectedEvent(object sender, EventArgs e)
        {
            if (OnDisconnected != null)
                OnDisconnected(sender, e);
        }
    }
}
