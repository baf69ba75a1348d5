/*
 * Specializes EclipseCore for one panel variant. Both constructors set the prefix field to
 * "EAD8_", and GETDEVICETYPE overrides the base lookup to turn a two-character device type code
 * into a device name that starts with "ECLIPSE8_".
 */
namespace WelteRex.Device
{
    public class Eclipse8 : EclipseCore
    {
        /// <summary>
        /// The base default constructor runs first, so the prefix set here overwrites any value the
        /// base assigned.
        /// </summary>
        public Eclipse8()
        {
            this.trEADPrefix = "EAD8_";
        }
        /// <summary>
        /// Passes basePath to the base constructor, then sets the same prefix as the parameterless
        /// constructor, so both ways of building give the same prefix.
        /// </summary>
        public Eclipse8(string basePath) : base(basePath) 
        {
            this.trEADPrefix = "EAD8_";
        }


        /// <summary>
        /// Writes the name into result instead of returning it, and every branch assigns, so the
        /// caller's prior value is always replaced. Matching is exact on the whole string: "13"
        /// yields "ECLIPSE8_LED 832S", while " 13" falls to default.
        /// </summary>
        public override void GETDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00":
                    result = "ECLIPSE8_NONE";
                    break;
                case "11":
                    result = "ECLIPSE8_LCD 832T";
                    break;
                case "12":
                    result = "ECLIPSE8_LCD 832S";
                    break;
                case "13":
                    result = "ECLIPSE8_LED 832S";
                    break;
                case "14":
                    result = "ECLIPSE8_LED 216S";
                    break;
                case "15":
                    result = "ECLIPSE8_LED 8S";
                    break;
                case "16":
                    result = "ECLIPSE8_LED 16A";
                    break;
                case "17":
                    result = "ECLIPSE8_KBD_HMI";
                    break;
                case "19":
                    result = "ECLIPSE8_SERVICE";
                    break;
                case "31":
                    result = "ECLIPSE8_PGM Expander";
                    break;
                case "21":
                    result = "ECLIPSE8_Zone Expander";
                    break;
                case "22":
                    result = "ECLIPSE8_Wireless Expander";
                    break;
                case "23":
                    result = "ECLIPSE8_Wireless Expander_BP";
                    break;
                case "61":
                    result = "ECLIPSE8_Proxy card Reader";
                    break;
                case "62":
                    result = "ECLIPSE8_Proxy_ТТЕ";
                    break;
                case "98":
                    result = "ECLIPSE8_MAIN";
                    break;
                // Unknown codes, and a null typeValue, give the same result as "00".
                default:
                    result = "ECLIPSE8_NONE";
                    break;
            }
        }

    }

}
