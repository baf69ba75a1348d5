/*
 * Translates two-character type codes for an Eclipse16 panel into label strings, with one method
 * per category: wireless receiver state, wireless detectors, wireless repeaters and bus device
 * types. Each method matches the code as an exact string and writes the label into the caller's
 * ref argument, so the caller passes in a variable and reads it after the call. Any code not
 * listed, including null, falls through to the same label the method gives for "00", so every call
 * assigns result. The constructors set trEADPrefix, and GETDEVICETYPE replaces the base class's
 * device-type lookup.
 */
using System.Xml.Serialization;

namespace WelteRex.Device
{
    /// <summary>
    /// Extends EclipseCore with the Eclipse16 prefix and lookup tables.
    /// </summary>
    public class Eclipse16 : EclipseCore
    {
        /// <summary>
        /// Sets trEADPrefix after the base constructor has run, so this value replaces any value
        /// the base constructor gave it.
        /// </summary>
        public Eclipse16()
        {
            trEADPrefix = "EAD16_";
        }
        /// <summary>
        /// Passes basePath unchanged to the base constructor, then sets the same prefix as the
        /// parameterless constructor.
        /// </summary>
        public Eclipse16(string basePath) : base(basePath)
        {
            trEADPrefix = "EAD16_";
        }

        /// <summary>
        /// Matching is exact in case and length: "70" gives the RC label and "78" the panic label,
        /// while "7", " 70" or "070" go to the default.
        /// </summary>
        public virtual void GETWLRC(string typeValue, ref string result)
        {
            switch (typeValue)
            {

                case "00":
                    result = "ECLIPSE16_WL_PAX_RC_NONE";
                    break;

                case "70":
                    result = "ECLIPSE16_WL_PAX_RC";
                    break;

                case "78":
                    result = "ECLIPSE16_WL_PAX_PANIC";
                    break;

                // Unknown codes and null end up here and get the same label as "00".
                default:
                    result = "ECLIPSE16_WL_PAX_RC_NONE";
                    break;
            }
        }

        /// <summary>
        /// The codes below group by their first digit (3x, 4x, 5x, 6x, 8x), but only the listed
        /// pairs match, so for example "64" gets the none label.
        /// </summary>
        public virtual void GETWLDETECTORS(string typeValue, ref string result)
        {
            switch (typeValue)
            {

                case "00":
                    result = "ECLIPSE16_PAX_WL_DETECTORS_NONE";
                    break;

                case "30":
                    result = "ECLIPSE16_WL_PAX_KBD";
                    break;

                case "40":
                    result = "ECLIPSE16_WL_PAX_SIR_INT";
                    break;

                case "41":
                    result = "ECLIPSE16_WL_PAX_SIR_EXT";
                    break;

                case "45":
                    result = "ECLIPSE16_WL_PAX_I2_O2";
                    break;

                case "50":
                    result = "ECLIPSE16_WL_PAX_MC";
                    break;

                case "51":
                    result = "ECLIPSE16_WL_PAX_MC1";
                    break;

                case "52":
                    result = "ECLIPSE16_WL_PAX_MC2";
                    break;

                case "60":
                    result = "ECLIPSE16_WL_PAX_PIR";
                    break;

                case "61":
                    result = "ECLIPSE16_WL_PAX_PIR_CAM";
                    break;

                case "62":
                    result = "ECLIPSE16_WL_PAX_PIR_EXT";
                    break;

                case "63":
                    result = "ECLIPSE16_WL_PAX_PIR3";
                    break;

                case "80":
                    result = "ECLIPSE16_WL_PAX_FIRE";
                    break;

                case "81":
                    result = "ECLIPSE16_WL_PAX_FL";
                    break;

                case "82":
                    result = "ECLIPSE16_WL_PAX_GAS";
                    break;

                // The fallback is the same string as case "00", so callers cannot tell an unknown
                // code from an explicit empty slot.
                default:
                    result = "ECLIPSE16_PAX_WL_DETECTORS_NONE";
                    break;
            }
        }

        /// <summary>
        /// Only "20" yields a repeater label; every other value, "00" included, yields
        /// ECLIPSE16_WL_PAX_REP_NONE.
        /// </summary>
        public virtual void GETWLREPEATERS(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00":
                    result = "ECLIPSE16_WL_PAX_REP_NONE";
                    break;
                case "20":
                    result = "ECLIPSE16_WL_PAX_REP_BP";
                    break;
                default:
                    result = "ECLIPSE16_WL_PAX_REP_NONE";
                    break;
            }
        }

        /// <summary>
        /// Overrides the base lookup, so calls made through an EclipseCore reference on an
        /// Eclipse16 instance get these labels. The cases follow the grouping comments rather than
        /// numeric order, which a switch does not depend on.
        /// </summary>
        public override void GETDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {

                case "00":
                    result = "ECLIPSE16_NONE";
                    break;

                //Keypads (PIN: 1х)  

                case "11":
                    result = "ECLIPSE16_LCD 832T";
                    break;

                case "12":
                    result = "ECLIPSE16_LCD 832S";
                    break;

                case "13":
                    result = "ECLIPSE16_LED 832S";
                    break;

                case "14":
                    result = "ECLIPSE16_LED 216S";
                    break;

                case "15":
                    result = "ECLIPSE16_LED 8S";
                    break;

                case "16":
                    result = "ECLIPSE16_LED 16A";
                    break;

                case "17":
                    result = "ECLIPSE16_KBD_HMI";
                    break;


                // Code "18" has no case, so it returns ECLIPSE16_NONE like any other unlisted
                // code.
                case "19":
                    result = "ECLIPSE16_SERVICE";
                    break;

                //Outputs (PIN: 3х)

                case "31":
                    result = "ECLIPSE16_PGM Expander";
                    break;

                //Inputs (PIN: 2х)

                case "21":
                    result = "ECLIPSE16_Zone Expander";
                    break;

                //Wireless Expanders (PIN: 2х)

                case "22":
                    result = "ECLIPSE16_Wireless Expander";
                    break;

                case "23":
                    result = "ECLIPSE16_Wireless Expander_BP";
                    break;

                //Access Card Readers (PIN: 6х)

                case "61":
                    result = "ECLIPSE16_Proxy card Reader";
                    break;

                case "62":
                    result = "ECLIPSE16_Proxy_ТТЕ";
                    break;


                // "98" stands outside the grouped ranges above and maps to the MAIN label.
                case "98":
                    result = "ECLIPSE16_MAIN";
                    break;

                // Unlisted codes and null return ECLIPSE16_NONE, the same as "00".
                default:
                    result = "ECLIPSE16_NONE";
                    break;
            }
        }

    }
}
