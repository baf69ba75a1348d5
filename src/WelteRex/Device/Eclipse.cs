/*
 * Extends EclipseCore with lookups that turn a two-character type code into a fixed label string.
 * The label is written through a ref parameter rather than returned. Each lookup is a switch on
 * exact string matches. Any unlisted code, including null, falls to the default label, which
 * equals the label for "00". Both constructors set trEADPrefix to "EAD_" after the base
 * constructor runs. GETDEVICETYPE overrides the base version, and the three wireless lookups are
 * new virtual methods that subclasses can override.
 */
namespace WelteRex.Device
{
    public class Eclipse : EclipseCore
    {
        public Eclipse()
            : base()
        {
            // Assigned after base() has run, so this value replaces whatever prefix the base
            // constructor left.
            trEADPrefix = "EAD_";
        }
        public Eclipse(string basePath)
            : base(basePath)
        {
            trEADPrefix = "EAD_";
        }

        /// <summary>
        /// Example: "70" yields ECLIPSE_WL_PAX_RC, while "7" or "070" yields the none label, since
        /// matching is exact with no trimming or padding.
        /// </summary>
        public virtual void GETWLRC(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "ECLIPSE_WL_PAX_RC_NONE"; break;
                case "70": result = "ECLIPSE_WL_PAX_RC"; break;
                case "78": result = "ECLIPSE_WL_PAX_PANIC"; break;
                default: result = "ECLIPSE_WL_PAX_RC_NONE"; break;
            }
        }

        /// <summary>
        /// The none label here is ECLIPSE_PAX_WL_DETECTORS_NONE, with PAX and WL in the reverse
        /// order of the other labels, so callers comparing strings must use it as written.
        /// </summary>
        public virtual void GETWLDETECTORS(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "ECLIPSE_PAX_WL_DETECTORS_NONE"; break;
                case "30": result = "ECLIPSE_WL_PAX_KBD"; break;
                case "40": result = "ECLIPSE_WL_PAX_SIR_INT"; break;
                case "41": result = "ECLIPSE_WL_PAX_SIR_EXT"; break;
                case "45": result = "ECLIPSE_WL_PAX_I2_O2"; break;
                case "50": result = "ECLIPSE_WL_PAX_MC"; break;
                case "51": result = "ECLIPSE_WL_PAX_MC1"; break;
                case "52": result = "ECLIPSE_WL_PAX_MC2"; break;
                case "60": result = "ECLIPSE_WL_PAX_PIR"; break;
                case "61": result = "ECLIPSE_WL_PAX_PIR_CAM"; break;
                case "62": result = "ECLIPSE_WL_PAX_PIR_EXT"; break;
                case "63": result = "ECLIPSE_WL_PAX_PIR3"; break;
                case "80": result = "ECLIPSE_WL_PAX_FIRE"; break;
                case "81": result = "ECLIPSE_WL_PAX_FL"; break;
                case "82": result = "ECLIPSE_WL_PAX_GAS"; break;
                default: result = "ECLIPSE_PAX_WL_DETECTORS_NONE"; break;
            }
        }

        /// <summary>
        /// Only "20" gives a distinct label; every other input gives the none label.
        /// </summary>
        public virtual void GETWLREPEATERS(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "ECLIPSE_WL_PAX_REP_NONE"; break;
                case "20": result = "ECLIPSE_WL_PAX_REP_BP"; break;
                default: result = "ECLIPSE_WL_PAX_REP_NONE"; break;
            }
        }

        /// <summary>
        /// Some labels here contain spaces, unlike the wireless lookups. Case order does not matter
        /// because each case is an exact match.
        /// </summary>
        public override void GETDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "ECLIPSE_NONE"; break;
                case "11": result = "ECLIPSE_LCD 832T"; break;
                case "12": result = "ECLIPSE_LCD 832S"; break;
                case "13": result = "ECLIPSE_LED 832S"; break;
                case "14": result = "ECLIPSE_LED 216S"; break;
                case "15": result = "ECLIPSE_LED 8S"; break;
                case "16": result = "ECLIPSE_LED 16A"; break;
                case "17": result = "ECLIPSE_KBD_HMI"; break;
                case "19": result = "ECLIPSE_SERVICE"; break;
                case "31": result = "ECLIPSE_PGM Expander"; break;
                case "21": result = "ECLIPSE_Zone Expander"; break;
                case "22": result = "ECLIPSE_Wireless Expander"; break;
                case "23": result = "ECLIPSE_Wireless Expander_BP"; break;
                case "61": result = "ECLIPSE_Proxy card Reader"; break;
                case "62": result = "ECLIPSE_Proxy_ТТЕ"; break;
                case "98": result = "ECLIPSE_MAIN"; break;
                default: result = "ECLIPSE_NONE"; break;
            }
        }
    }
}
