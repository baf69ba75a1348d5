/*
 * Turns two-character string codes into fixed text keys for one device family. Each lookup method
 * writes its key into the caller's ref string through a switch, and any code without its own case
 * falls to default. That includes null, so result is assigned on every call. Both constructors set
 * the same prefix. GETDEVICETYPE overrides a base-class lookup, while the three wireless lookups
 * are new virtual members.
 */
namespace WelteRex.Device
{
	public class Eclipse8Plus : EclipseCore
	{
		public Eclipse8Plus()
		{
			trEADPrefix = "EAD8P_";
		}

		/// <summary>
		/// The prefix is assigned in the body, which runs after the base constructor, so it
		/// replaces any value the base constructor set.
		/// </summary>
		public Eclipse8Plus(string basePath) : base(basePath)
		{
			trEADPrefix = "EAD8P_";
		}
		
		/// <summary>
		/// "70" and "78" are the only codes with their own keys, e.g. "78" gives
		/// ECLIPSE8P_WL_PAX_PANIC; "00" and every other input give the NONE key.
		/// </summary>
		public virtual void GETWLRC(string typeValue, ref string result)
		{
			switch (typeValue)
			{
				case "00":
					result = "ECLIPSE8P_WL_PAX_RC_NONE";
					break;
				case "70":
					result = "ECLIPSE8P_WL_PAX_RC";
					break;
				case "78":
					result = "ECLIPSE8P_WL_PAX_PANIC";
					break;
				default:
					result = "ECLIPSE8P_WL_PAX_RC_NONE";
					break;
			}
		}
		
		/// <summary>
		/// Matching is exact and case-sensitive, so "6" or " 60" land in default rather than the
		/// "60" case.
		/// </summary>
		public virtual void GETWLDETECTORS(string typeValue, ref string result)
		{
			switch (typeValue)
			{
				case "00":
					result = "ECLIPSE8P_PAX_WL_DETECTORS_NONE";
					break;
				case "30":
					result = "ECLIPSE8P_WL_PAX_KBD";
					break;
				case "40":
					result = "ECLIPSE8P_WL_PAX_SIR_INT";
					break;
				case "41":
					result = "ECLIPSE8P_WL_PAX_SIR_EXT";
					break;
				case "45":
					result = "ECLIPSE8P_WL_PAX_I2_O2";
					break;
				case "50":
					result = "ECLIPSE8P_WL_PAX_MC";
					break;
				case "51":
					result = "ECLIPSE8P_WL_PAX_MC1";
					break;
				case "52":
					result = "ECLIPSE8P_WL_PAX_MC2";
					break;
				case "60":
					result = "ECLIPSE8P_WL_PAX_PIR";
					break;
				case "61":
					result = "ECLIPSE8P_WL_PAX_PIR_CAM";
					break;
				case "62":
					result = "ECLIPSE8P_WL_PAX_PIR_EXT";
					break;
				case "63":
					result = "ECLIPSE8P_WL_PAX_PIR3";
					break;
				case "80":
					result = "ECLIPSE8P_WL_PAX_FIRE";
					break;
				case "81":
					result = "ECLIPSE8P_WL_PAX_FL";
					break;
				case "82":
					result = "ECLIPSE8P_WL_PAX_GAS";
					break;
				default:
					result = "ECLIPSE8P_PAX_WL_DETECTORS_NONE";
					break;
			}
		}
		
		/// <summary>
		/// Only "20" yields a repeater key; every other input, "00" included, yields
		/// ECLIPSE8P_WL_PAX_REP_NONE.
		/// </summary>
		public virtual void GETWLREPEATERS(string typeValue, ref string result)
		{
			switch (typeValue)
			{
				case "00":
					result = "ECLIPSE8P_WL_PAX_REP_NONE";
					break;
				case "20":
					result = "ECLIPSE8P_WL_PAX_REP_BP";
					break;
				default:
					result = "ECLIPSE8P_WL_PAX_REP_NONE";
					break;
			}
		}

        /// <summary>
        /// As an override, this table is reached by virtual dispatch even through an EclipseCore
        /// reference. String cases match by value, so "31" sitting before "21" has no effect.
        /// </summary>
        public override void GETDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00":
                    result = "ECLIPSE8P_NONE";
                    break;
                case "11":
                    result = "ECLIPSE8P_LCD 832T";
                    break;
                case "12":
                    result = "ECLIPSE8P_LCD 832S";
                    break;
                case "13":
                    result = "ECLIPSE8P_LED 832S";
                    break;
                case "14":
                    result = "ECLIPSE8P_LED 216S";
                    break;
                case "15":
                    result = "ECLIPSE8P_LED 8S";
                    break;
                case "16":
                    result = "ECLIPSE8P_LED 16A";
                    break;
                case "17":
                    result = "ECLIPSE8P_KBD_HMI";
                    break;
                case "19":
                    result = "ECLIPSE8P_SERVICE";
                    break;
                case "31":
                    result = "ECLIPSE8P_PGM Expander";
                    break;
                case "21":
                    result = "ECLIPSE8P_Zone Expander";
                    break;
                case "22":
                    result = "ECLIPSE8P_Wireless Expander";
                    break;
                case "23":
                    result = "ECLIPSE8P_Wireless Expander_BP";
                    break;
                case "61":
                    result = "ECLIPSE8P_Proxy card Reader";
                    break;
                case "62":
                    result = "ECLIPSE8P_Proxy_ТТЕ";
                    break;
                case "98":
                    result = "ECLIPSE8P_MAIN";
                    break;
                // Unknown codes share the "00" result, so callers cannot tell an empty slot from
                // an unrecognised code.
                default:
                    result = "ECLIPSE8P_NONE";
                    break;
            }
        }
    }
}
