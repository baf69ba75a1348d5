/*
 * Extends EclipseCore with a fixed "EADBRN_" value for trEADPrefix and three lookups that turn
 * two-character code strings into symbolic names for the main device, wireless siren and wireless
 * detector categories. Each lookup writes its answer through the ref parameter and falls back to
 * that category's NONE name for any unlisted code, so callers always get a name back and never the
 * input string.
 */
namespace WelteRex.Device
{
    public class Bravo2 : EclipseCore
    {
        public Bravo2()
        {
            trEADPrefix = "EADBRN_";
        }

        public Bravo2(string basePath) : base(basePath)
        {
            // Both constructors set the same prefix after the base constructor runs, so the value
            // holds whichever base constructor is used.
            trEADPrefix = "EADBRN_";
        }
        public override void GETDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "BRAVO_PAX_RC_NONE"; break;
                case "30": result = "BRAVO_PAX_KBD"; break;
                case "70": result = "BRAVO_PAX_RC"; break;
                case "78": result = "BRAVO_PAX_RC_PANIC"; break;
                // A null or unlisted code, such as "99", also gives BRAVO_PAX_RC_NONE, the same
                // result as "00".
                default: result = "BRAVO_PAX_RC_NONE"; break;
            }
        }

        public virtual void GETWLDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "BRAVO_PAX_WL_SIREN_NONE"; break;
                case "40": result = "BRAVO_PAX_WL_SIREN_INTR"; break;
                case "41": result = "BRAVO_PAX_WL_SIREN_EXT"; break;
                default: result = "BRAVO_PAX_WL_SIREN_NONE"; break;
            }
        }

        public virtual void GETWLDETECTORS(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00": result = "BRAVO_PAX_WL_DETECTORS_NONE"; break;
                // "06" is the only wired entry among these detector names.
                case "06": result = "BRAVO_WIRED_DETECTOR"; break;
                case "60": result = "BRAVO_WL_PAX_PIR"; break;
                case "62": result = "BRAVO_WL_PAX_OUTDOOR_PIR"; break;
                case "63": result = "BRAVO_WL_PAX_OUTDOOR_PIR_MW"; break;
                case "51": result = "BRAVO_WL_PAX_MC1"; break;
                case "52": result = "BRAVO_WL_PAX_MC2"; break;
                case "80": result = "BRAVO_WL_PAX_FIRE"; break;
                case "81": result = "BRAVO_WL_PAX_FL"; break;
                default: result = "BRAVO_PAX_WL_DETECTORS_NONE"; break;
            }
        }
    }
}
