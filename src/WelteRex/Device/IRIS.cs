/*
 * Maps two-character type codes read from an IRIS device to fixed label strings, and builds an
 * HTML log page for a device. The class derives from IRISCore and overrides four lookup methods.
 * Each lookup writes its answer through a ref parameter and assigns it on every path. Unknown
 * codes get that lookup's "none" label. IRIS_LOG is static: it wraps rows produced by
 * IRISCore.IrisLogRow in an HTML document, asking for rows by index until one comes back empty.
 */
namespace WelteRex.Device
{
    using System;
    using System.Text;

    /// <summary>
    /// Adds only the code-to-label tables and the log page to IRISCore; any other behaviour comes
    /// from the base class.
    /// </summary>
    public class IRIS : IRISCore
    {
        public IRIS()
            : base()
        {
        }

        /// <summary>
        /// Forwards basePath unchanged to the IRISCore constructor; this class does not read it
        /// itself.
        /// </summary>
        public IRIS(string basePath)
            : base(basePath)
        {
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, so "0E" yields "IRIS_MM220E" but "0e" falls to
        /// the default "IRIS_MNONE". A null code also reaches the default. Codes "01" to "0C" have
        /// no case here, so they give "IRIS_MNONE" as well. A caller therefore cannot tell the
        /// explicit "00" apart from an unknown code.
        /// </summary>
        public override void GETLOOPMODULETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00":
                    result = "IRIS_MNONE";
                    break;

                case "0D":
                    result = "IRIS_MM210E";
                    break;

                case "0E":
                    result = "IRIS_MM220E";
                    break;

                case "0F":
                    result = "IRIS_MM221EINPUT";
                    break;

                case "10":
                    result = "IRIS_MM221EOUTPUT";
                    break;

                case "11":
                    result = "IRIS_MM201E";
                    break;

                case "12":
                    result = "IRIS_MM501ME";
                    break;

                case "13":
                    result = "IRIS_MM503ME";
                    break;

                case "14":
                    result = "IRIS_MM500KAC";
                    break;

                case "15":
                    result = "IRIS_MM512ME";
                    break;

                case "16":
                    result = "IRIS_MM201E_240";
                    break;

                case "17":
                    result = "IRIS_MDBS24/EMA24";
                    break;

                case "18":
                    result = "IRIS_MM210E_CZ";
                    break;

                case "19":
                    result = "IRIS_M10-2251TEM";
                    break;

                // Sending unmatched input to the same label as "00" means result is always
                // overwritten, even when the caller passed in a value.
                default:
                    result = "IRIS_MNONE";
                    break;
            }
        }

        /// <summary>
        /// Covers codes "01" to "0C". Any other value, including a lowercase "0a", an empty string
        /// or null, gives "IRIS_SNONE", the same label as "00".
        /// </summary>
        public override void GETLOOPSENSORTYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00":
                    result = "IRIS_SNONE";
                    break;

                case "01":
                    result = "IRIS_S1251E";
                    break;

                case "02":
                    result = "IRIS_S2251EM";
                    break;

                case "03":
                    result = "IRIS_S2251EIS";
                    break;

                case "04":
                    result = "IRIS_S6200";
                    break;

                case "05":
                    result = "IRIS_SFTXP1";
                    break;

                case "06":
                    result = "IRIS_S6500";
                    break;

                case "07":
                    result = "IRIS_S5251EM";
                    break;

                case "08":
                    result = "IRIS_S5251REM";
                    break;

                case "09":
                    result = "IRIS_S5251HTEM";
                    break;

                case "0A":
                    result = "IRIS_S2251TEM";
                    break;

                case "0B":
                    result = "IRIS_SLZR1M";
                    break;

                case "0C":
                    result = "IRIS_S7251";
                    break;

                default:
                    result = "IRIS_SNONE";
                    break;
            }
        }

        /// <summary>
        /// Cases are matched exactly, so their order in the switch has no effect; "1B" and "1C"
        /// after "1F" behave the same as if sorted. Unlisted codes in the gaps, for example "3D" to
        /// "42" and "4C" to "53", fall to the default and come back as "IRIS_TTENONE".
        /// </summary>
        public override void GETTTEDEVICETYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "00":
                    result = "IRIS_TTENONE";
                    break;

                case "19":
                    result = "IRIS_ADDR.BASEB24A";
                    break;

                case "1A":
                    result = "IRIS_CALLPOINTMCP50";
                    break;

                case "1D":
                    result = "IRIS_INPUT/OUTPUTM22";
                    break;

                case "1E":
                    result = "IRIS_SOUNDERWSOU";
                    break;

                case "1F":
                    result = "IRIS_ZONEMONITORMC";
                    break;

                case "1B":
                    result = "IRIS_MIO40";
                    break;

                case "1C":
                    result = "IRIS_MIO04";
                    break;

                case "20":
                    result = "IRIS_MCP150";
                    break;

                case "21":
                    result = "IRIS_MIO22";
                    break;

                case "22":
                    result = "IRIS_MINP";
                    break;

                case "23":
                    result = "IRIS_MOUT";
                    break;

                case "24":
                    result = "IRIS_T110";
                    break;

                case "25":
                    result = "IRIS_T110_I";
                    break;

                case "26":
                    result = "IRIS_S130";
                    break;

                case "27":
                    result = "IRIS_S130_I";
                    break;

                case "28":
                    result = "IRIS_M140";
                    break;

                case "29":
                    result = "IRIS_M140_I";
                    break;

                case "2A":
                    result = "IRIS_MINP_FD";
                    break;

                case "2B":
                    result = "IRIS_MINP_GD";
                    break;

                case "2C":
                    result = "IRIS_MINP_PANIC";
                    break;

                case "2D":
                    result = "IRIS_MOUT240_1";
                    break;

                case "2E":
                    result = "IRIS_MOUT240_2";
                    break;

                case "2F":
                    result = "IRIS_WSOU";
                    break;

                case "30":
                    result = "IRIS_WSOU_I";
                    break;

                case "31":
                    result = "IRIS_WSST";
                    break;

                case "32":
                    result = "IRIS_WSST_I";
                    break;

                case "33":
                    result = "IRIS_WSTR";
                    break;

                case "34":
                    result = "IRIS_WSTR_I";
                    break;

                case "35":
                    result = "IRIS_BSOU";
                    break;

                case "36":
                    result = "IRIS_BSOU_I";
                    break;

                case "37":
                    result = "IRIS_BSST";
                    break;

                case "38":
                    result = "IRIS_BSST_I";
                    break;

                case "39":
                    result = "IRIS_BSTR";
                    break;

                case "3A":
                    result = "IRIS_BSTR_I";
                    break;

                case "3B":
                    result = "IRIS_GAS_DETECTOR";
                    break;

                case "3C":
                    result = "IRIS_GAS_DETECTOR_1";
                    break;

                case "43":
                    result = "IRIS_MIO22M";
                    break;

                case "44":
                    result = "IRIS_MIMIC";
                    break;

                case "45":
                    result = "IRIS_MINOUT";
                    break;

                case "46":
                    result = "IRIS_CSOU";
                    break;

                case "47":
                    result = "IRIS_CSOU_IS";
                    break;

                case "48":
                    result = "IRIS_CSOU_VAD";
                    break;

                case "49":
                    result = "IRIS_CSOU_IS_VAD";
                    break;

                case "4A":
                    result = "IRIS_CSST";
                    break;

                case "4B":
                    result = "IRIS_CSST_IS";
                    break;

                case "54":
                    result = "IRIS_MINP_AK";
                    break;

                default:
                    result = "IRIS_TTENONE";
                    break;
            }
        }

        /// <summary>
        /// Unlike the other three lookups, this one has no "00" case, so "00" reaches the default.
        /// Its fallback label is the general "IRIS_NONE", not a name specific to peripherals.
        /// </summary>
        public override void GETPERIPHERIALTYPE(string typeValue, ref string result)
        {
            switch (typeValue)
            {
                case "01":
                    result = "IRIS_INPUT4_OUTREL4_OUTMON4";
                    break;

                case "02":
                    result = "IRIS_INPUT4_OUTREL20_OUTMON4";
                    break;

                case "03":
                    result = "IRIS_INPUT0_OUTREL0_OUTMON4";
                    break;

                case "04":
                    result = "IRIS_INPUT0_OUTREL4_OUTMON4";
                    break;

                case "05":
                    result = "IRIS_INPUT4_OUTREL0_OUTMON4";
                    break;

                case "0B":
                    result = "IRIS_LOOP";
                    break;

                case "0C":
                    result = "IRIS_TTELOOP";
                    break;

                case "0F":
                    result = "IRIS_LOOP1_OUTREL4";
                    break;

                case "10":
                    result = "IRIS_LOOP1_INPUT4";
                    break;

                case "15":
                    result = "IRIS_POWER_SUPPLY";
                    break;

                default:
                    result = "IRIS_NONE";
                    break;
            }
        }

        /// <summary>
        /// Appends to the caller's StringBuilder without clearing it, so existing content stays in
        /// front of the page. A null builder throws NullReferenceException at the first Append. The
        /// device is not read here; it is only passed through to IrisLogRow for each row.
        /// </summary>
        public static void IRIS_LOG(TTDevice device, StringBuilder result)
        {
            // The meta tag declares UTF-8, but this only builds a string; the bytes that are
            // actually written depend on how the caller saves or sends it.
            result.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" /></head><body>");
            result.Append("<table width=\"100%\" border=\"0\">");

            // Int16 is wide enough because the loop stops at 10000, well below 32767, so i++
            // cannot wrap before the bound ends the loop.
            Int16 i;
            string output;
            // The bound is inclusive, so at most 10001 rows are requested, for indices 0 through
            // 10000.
            for (i = 0; i <= 10000; i++)
            {
                // The third argument is always false in this method; each call gets the row for
                // index i.
                output = IRISCore.IrisLogRow(device, i, false);
                // The first empty string ends the page, and no later index is requested, even if
                // it would have returned data. A null return does not stop the loop: null is not
                // equal to "", Append(null) adds nothing, and the loop moves on to the next index.
                if (output == "")
                    break;

                result.Append(output);
            }
            // The closing tags are appended even when the first row is empty. Zero rows still give
            // a complete page with an empty table.
            result.Append("</table></body></html>");
        }
    }
}
