/*
 * Defines the abstract base for device drivers: subclasses implement connect, disconnect and send
 * over a media object, while the base holds shared warnings, events and character conversion
 * tables. Tables are read from XML files named in _DisplayMaps under BasePath and stored per
 * "mapName:LANGUAGE" key. They translate between display bytes and text in both directions, trying
 * the selected language's table before a shared ALL table. Text crosses the MATRIX_CYR methods as
 * uppercase hex of UTF-16LE bytes built by CommonFuncs. LoadConvertMaps must run after
 * _DisplayMaps and BasePath are set, or conversions find no table and pass characters through
 * unchanged.
 */
using log4net;
using WelteRex.Device;
using WelteRex.Language;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace WelteRex.Device
{
    public abstract class TTDevice
    {
		#region private vars
		private ILog _logger = LogManager.GetLogger(typeof(TTDevice));
		#endregion

		#region protected vars 
		protected WelteRex.Media.TTMedia media;
        protected string _BasePath = string.Empty;
		protected Dictionary<string, string> _Warnings = new Dictionary<string, string>();
		/// <summary>
		/// Names of the maps LoadConvertMaps looks for; empty by default, so no tables load until a
		/// subclass fills it.
		/// </summary>
		protected string[] _DisplayMaps = new string[] { };

		/// <summary>
		/// Keys have the form "mapName:LANGUAGE", and several keys can share one dictionary when a
		/// LANGUAGE element lists '|'-joined names.
		/// </summary>
		protected Dictionary<string, Dictionary<char, char>> _ConvertMap = new Dictionary<string, Dictionary<char, char>>();
        #endregion

        #region public vars
        public int RetryCount = 1;
		public XmlDocument AdditionalValues;
        #endregion

        #region constructors
        public TTDevice()
        {
        }

		public TTDevice(string basePath)
        {
			_BasePath = basePath;
        }
        #endregion

        #region properties
		public Dictionary<string, string> Warnings { get { return _Warnings; } }

		/// <summary>
		/// False while no media object is set, so it can be queried before Connect.
		/// </summary>
		public virtual bool IsConnected { get { return (media != null) && media.IsConnected; } }

        public string BasePath { get => _BasePath; set => _BasePath = value; }

        TTCommunicationType communicationType;
        /// <summary> The current type of communication used </summary> 
        public TTCommunicationType CommunicationType { get => communicationType; set => communicationType = value; }
        #endregion


        /// <summary>
        /// Optional implementation for specific drivers.
        /// </summary>
        /// <returns></returns>
        /// <param name="param">Parameter.</param>
		public virtual void SetParam(string param)
        {
        }
        /// <summary>
        /// Connect to the specific device using giving connectionProperties.
        /// </summary>
        /// <param name="connectionProperties">Connection properties.</param>
        public abstract void Connect(XmlDocument connectionProperties);
        /// <summary>
        /// Disconnect from the device.
        /// </summary>
        public abstract void Disconnect();
        /// <summary>
        /// Send the specified command and return the device response.
        /// </summary>
        /// <param name="command">command to send</param>
        /// <returns>device response</returns>
        public abstract byte[] SendCommand(byte[] command);
        public abstract void InitBases(XmlDocument readConfig);

        #region events
        public event EventHandler OnConnected;
        public event EventHandler OnSent;
        public event EventHandler OnDisconnected;

        /// <summary>
        /// Invokes OnConnected only when a handler is attached; the sent and disconnected raisers
        /// follow the same pattern.
        /// </summary>
        protected virtual void FireOnConnectedEvent(object sender, EventArgs e)
        {
            if (OnConnected != null)
            {
                OnConnected(sender, e);
            }
        }
        protected virtual void FireOnSentEvent(object sender, EventArgs e)
        {
            if (OnSent != null)
            {
                OnSent(sender, e);
            }
        }
        protected virtual void FireOnDisconnectedEvent(object sender, EventArgs e)
        {
            if (OnDisconnected != null)
            {
                OnDisconnected(sender, e);
            }
        }
        #endregion

        public virtual void CommitWriteCache()
        {

        }

        /// <summary>
        /// Returns uppercase hex of the UTF-16 little-endian bytes, e.g. "A" gives 41 00 and so
        /// "4100".
        /// </summary>
        protected static string GetUnicodeValue(String s)
        {
            byte[] utfBytes = Encoding.UTF8.GetBytes(s);
            byte[] uniBytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, utfBytes);
            return CommonFuncs.ByteArray2Hex(uniBytes, 0, uniBytes.Length);
        }

		protected static string ByteArray2Hex(Byte[] inarr, int pos, int size)
		{
			return CommonFuncs.ByteArray2Hex(inarr, pos, size);
		}

		protected virtual char HexString2Char(string data)
		{
			string d = data;
			if (data.StartsWith("0x") || data.StartsWith("\\u") || data.StartsWith("U+"))
			{
				d = data.Substring(2);
			}
			if (d.Length == 1)
			{
				return d.ToCharArray()[0];
			}
			else if (d.Length == 2 || d.Length == 4)
			{
				return (char)Convert.ToInt16(d, 16);
			}
			return '?';
		}

		/// <summary>
		/// Expects a CONVERT root whose LANGUAGE children, matched case-insensitively, carry a NAME
		/// attribute and child elements with SRC and DST attributes.
		/// </summary>
		protected virtual void LoadConvertMap(string file, string translate_name)
		{
			XmlDocument mapDoc = new XmlDocument();
			mapDoc.Load(file);
			foreach (XmlNode node in mapDoc["CONVERT"].ChildNodes)
			{
				XmlElement e = null;
				if (node is XmlElement)
					e = node as XmlElement;
				if (e != null && e.Name.ToUpper() == "LANGUAGE")
				{
					if (e.Attributes["NAME"] != null)
					{
						var maps = new Dictionary<char, char>();
						// Each uppercased name points at the same dictionary, so NAME "EN|DE"
						// under map M fills both "M:EN" and "M:DE"; a later LANGUAGE reusing a
						// name replaces that key.
						var names = e.Attributes["NAME"].Value.Split('|');
						foreach (var name in names)
						{
							_ConvertMap[translate_name + ":" + name.ToUpper()] = maps;
						}
						foreach (XmlNode map in e.ChildNodes)
						{
							XmlElement el = null;
							if (map is XmlElement)
								el = map as XmlElement;
							if (el != null)
							{
								var src = '\0';
								var dst = '\0';
								if (el.Attributes["SRC"] != null && el.Attributes["SRC"].Value.Length > 0)
								{
									src = HexString2Char(el.Attributes["SRC"].Value);
								}
								if (el.Attributes["DST"] != null && el.Attributes["DST"].Value.Length > 0)
								{
									dst = HexString2Char(el.Attributes["DST"].Value);
								}
								// A missing or empty SRC or DST stays '\0' and drops the pair, and
								// the first mapping for a source character wins over later
								// duplicates.
								if (src != '\0' && dst != '\0' && !maps.ContainsKey(src))
								{
									maps.Add(src, dst);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads bytes from pos to pos+len, which must lie within ba, and stops at the first zero
		/// byte. Each byte goes through the language table, then the ALL table, else stays as the
		/// same-valued character.
		/// </summary>
		public virtual string ConvertDisplayToWelteRex(string map, byte[] ba, int pos, int len)
		{
			Dictionary<char, char> languageMap = new Dictionary<char, char>();
			Dictionary<char, char> allMap = new Dictionary<char, char>();
			// Uses the selected language's short name, e.g. map "X" with "en" gives "X:EN"; with
			// neither key present the empty dictionaries pass every byte through.
			string languageKey = map + ":" + TTLanguages.Languages[TTLanguages.SelectedIndex].ShortName.ToUpper();
			string allKey = map + ":ALL";
			if (_ConvertMap.ContainsKey(languageKey))
				languageMap = _ConvertMap[languageKey];
			if (_ConvertMap.ContainsKey(allKey))
				allMap = _ConvertMap[allKey];
			List<char> result = new List<char>();
			for (int i = pos; i < pos + len; i++)
			{
				if (ba[i] != 0)
				{
					char ch = (char)ba[i];
					if (languageMap.ContainsKey(ch))
					{
						result.Add(languageMap[ch]);
					}
					else if (allMap.ContainsKey(ch))
					{
						result.Add(allMap[ch]);
					}
					else
					{
						result.Add(ch);
					}
				}
				else
				{
					break;
				}
			}
			return new string(result.ToArray());
		}

		/// <summary>
		/// Convert TE text to Byte Array that will be send to device
		/// </summary>
		/// <param name="map">name of convert table for reference</param>
		/// <param name="txt">source text</param>
		/// <returns>byte array to be send to device</returns>
		protected virtual byte[] ConvertWelteRexToDisplay(string map, string txt)
		{
			Dictionary<char, char> languageMap = new Dictionary<char, char>();
			Dictionary<char, char> allMap = new Dictionary<char, char>();
			string languageKey = map + ":" + TTLanguages.Languages[TTLanguages.SelectedIndex].ShortName.ToUpper();
			string allKey = map + ":ALL";
			if (_ConvertMap.ContainsKey(languageKey))
				languageMap = _ConvertMap[languageKey];
			if (_ConvertMap.ContainsKey(allKey))
				allMap = _ConvertMap[allKey];
			List<byte> ba = new List<byte>();
			for (int i = 0; i < txt.Length; i++)
			{
				char ch = txt[i];
				if (languageMap.ContainsKey(ch))
				{
					// Only the low byte of the mapped character is sent, so U+0410 becomes 0x10.
					ba.Add((byte)(languageMap[ch] & 0xff));
				}
				else if (allMap.ContainsKey(ch))
				{
					ba.Add((byte)(allMap[ch] & 0xff));
				}
				else
				{
					// ASCII encoding turns any character outside 0x00-0x7F into '?'.
					Byte[] b = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, Encoding.Unicode.GetBytes(new char[] { ch }));
					ba.AddRange(b);
					i = i + (b.Length - 1);
				}

			}
			// Zero terminator expected on the display side, matching how ConvertDisplayToWelteRex
			// stops at a zero byte.
			ba.Add(0);
			return ba.ToArray();
		}

		/// <summary>
		/// Builds BasePath\DisplayConvert\&lt;name&gt;.xml per map; a missing file only logs a
		/// warning, but an exception ends the loop, so later maps stay unloaded.
		/// </summary>
		protected virtual void LoadConvertMaps()
		{
			try
			{
				foreach (string name in _DisplayMaps)
				{
					string dm_file = String.Format(@"{0}\DisplayConvert\{1}.xml", _BasePath, name);
					if (File.Exists(dm_file))
					{
						LoadConvertMap(dm_file, name);
					}
					else
					{
						_logger.Warn(String.Format("convertMap: could not load map '{0} - file does not exists'", dm_file));
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Warn(String.Format("convertMap: exception while loading maps: {0}", ex.ToString()));
			}
		}

        /// <summary>
        /// Output is UTF-16LE hex, the same format TEXT2MATRIX_CYR takes as input.
        /// </summary>
        public virtual void MATRIX_CYR2TEXT(byte[] data, int bytePos, int length, ref string result)
        {
			string s = ConvertDisplayToWelteRex("MATRIX_CYR2TEXT", data, bytePos, length);
            result = GetUnicodeValue(s);
        }
        public virtual void TEXT2MATRIX_CYR(string data, ref byte[] result)
        {
			// Input is hex of UTF-16LE bytes, e.g. "4100" decodes to "A" before table conversion.
			var str = System.Text.Encoding.Unicode.GetString(CommonFuncs.String2ByteArray(data));
			result = ConvertWelteRexToDisplay("TEXT2MATRIX_CYR", str);
		}

    }

	public class CommonFuncs
	{
		/// <summary>
		/// Writes each byte in [pos, pos+size) as two uppercase hex digits, padding as needed, so
		/// 0x0A gives "0A".
		/// </summary>
		public static String ByteArray2Hex(Byte[] inarr, int pos, int size)
		{
			string sOutput = "";
			string sTemp = "";
			for (int i = pos; i < (pos + size); i++)
			{
				sTemp = Convert.ToString(inarr[i], 16);
				if (sTemp.Length == 1)
				{
					sTemp = "0" + sTemp;
				}
				sOutput += sTemp;
			}
			return sOutput.ToUpper();
		}

		public static String GetUnicodeValue(String s)
		{
			byte[] utfBytes = Encoding.UTF8.GetBytes(s);
			byte[] uniBytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, utfBytes);
			return ByteArray2Hex(uniBytes, 0, uniBytes.Length);
		}

		/// <summary>
		/// Parses consecutive hex pairs into Length/2 bytes, so an odd trailing character is
		/// ignored: "41A" gives {0x41}.
		/// </summary>
		public static byte[] String2ByteArray(String ins)
		{
			byte[] result;
			result = new byte[ins.Length / 2];
			for (int i = 0; i < ins.Length - 1; i += 2)
			{
				string s = ins.Substring(i, 1) + ins.Substring(i + 1, 1);
				result[i / 2] = System.Convert.ToByte(s, 16);
			}
			return result;
		}
	}

	public class DynamicLoaderBits
	{
		public string DllName { get; private set; }
		public Version Version { get; private set; }
		public string ClassName { get; private set; }
		public string[] Parameters { get; private set; }

		public DynamicLoaderBits()
		{
		}

		public DynamicLoaderBits(string classInfo)
		{
			if (!Parse(classInfo))
				throw new ArgumentOutOfRangeException(String.Format("Class info string ({0}) is not well formed", classInfo));
		}

		/// <summary>
		/// Splits on any of '!', '|' or '%' into DLL, version, class and remaining parameters, e.g.
		/// "a.dll!1.0!N.C|x" gives Parameters {"x"}. Fewer than three parts returns false; an
		/// unparsable version throws from the Version constructor.
		/// </summary>
		public bool Parse(string classInfo)
		{
			var parts = classInfo.Split('!', '|', '%');
			if (parts.Length < 3)
				return false;
			DllName = parts[0];
			Version = new Version(parts[1]);
			ClassName = parts[2];
			Parameters = new string[parts.Length - 3];
			for (int i = 3; i < parts.Length; i++)
				Parameters[i - 3] = parts[i];
			return true;
		}
	}
}
