/*
 * Maps two-character status codes from an Eclipse 99 device to fixed term keys, on top of the
 * shared behaviour inherited from EclipseCore. Both constructors set the inherited trEADPrefix
 * field to the same value, so either construction path yields the same prefix. Each lookup method
 * takes a code string and writes exactly one key into the caller's ref variable, and the methods
 * share no state. An unknown code never throws: it falls to a default key, which always equals the
 * key for "00".
 */
namespace WelteRex.Device
{
    /// <summary>
    ///  Класс для работы со считывателем Eclipse
    /// </summary>
    
  

        public class Eclipse99 : EclipseCore
        {

            /// <summary>
            /// Инициализация класса по умолчанию
            /// </summary>
            public Eclipse99()
            {
           
            // The base constructor runs before this body, so this value replaces whatever prefix
            // the base may have set on the inherited field.
            trEADPrefix = "EAD99_";
            }

             /// <summary>
             ///  Инициализация класса с указанием пути к файлам определения терминов
             /// </summary>
             /// <param name="basePath"></param>
         public Eclipse99(string basePath) : base(basePath)
            {
      
            // basePath is handled only by the base constructor; the prefix is set exactly as in
            // the default constructor so both instances behave alike.
            trEADPrefix = "EAD99_";
            }
            /// <summary>
            /// Writes the radio-channel key for a wireless code into result; the method returns
            /// nothing and result is assigned on every path, so the caller's prior value is always
            /// overwritten.
            /// </summary>
            public virtual void GETWLRC(string typeValue, ref string result)
            {
                // Matching is exact and case-sensitive on the whole string, so "78" gives the
                // panic key while "7" or " 78" fall to default; a null typeValue also reaches
                // default in a C# string switch.
                switch (typeValue)
                {
                    case "00":
                        result = "ECLIPSE99_WL_PAX_RC_NONE";
                        break;
                    case "70":
                        result = "ECLIPSE99_WL_PAX_RC";
                        break;
                    case "78":
                        result = "ECLIPSE99_WL_PAX_PANIC";
                        break;



                    // Any unlisted code yields the same key as "00", so callers cannot tell an
                    // explicit "none" from an unrecognised value.
                    default:
                        result = "ECLIPSE99_WL_PAX_RC_NONE";
                        break;
                }

                return;
            }//GETWLRC

            /// <summary>
            /// Translates a wireless detector code into its key, following the same ref pattern as
            /// GETWLRC; for example "61" gives the PIR camera key and "64" gives the none key.
            /// </summary>
            public virtual void GETWLDETECTORS(string typeValue, ref string result)
            {
                switch (typeValue)
                {
                    case "00":
                        result = "ECLIPSE99_PAX_WL_DETECTORS_NONE";
                        break;
                    case "30":
                        result = "ECLIPSE99_WL_PAX_KBD";
                        break;
                    case "40":
                        result = "ECLIPSE99_WL_PAX_SIR_INT";
                        break;
                    case "41":
                        result = "ECLIPSE99_WL_PAX_SIR_EXT";
                        break;
                    case "45":
                        result = "ECLIPSE99_WL_PAX_I2_O2";
                        break;
                    case "50":
                        result = "ECLIPSE99_WL_PAX_MC";
                        break;
                    case "51":
                        result = "ECLIPSE99_WL_PAX_MC1";
                        break;
                    case "52":
                        result = "ECLIPSE99_WL_PAX_MC2";
                        break;
                    case "60":
                        result = "ECLIPSE99_WL_PAX_PIR";
                        break;

                    case "61":
                        result = "ECLIPSE99_WL_PAX_PIR_CAM";
                        break;

                    case "62":
                        result = "ECLIPSE99_WL_PAX_PIR_EXT";
                        break;
                    case "63":
                        result = "ECLIPSE99_WL_PAX_PIR3";
                        break;
                    case "80":
                        result = "ECLIPSE99_WL_PAX_FIRE";
                        break;
                    case "81":
                        result = "ECLIPSE99_WL_PAX_FL";
                        break;
                    case "82":
                        result = "ECLIPSE99_WL_PAX_GAS";
                        break;

                    // The fallback key here matches the "00" key exactly, which differs in word
                    // order from the other none keys in this class.
                    default:
                        result = "ECLIPSE99_PAX_WL_DETECTORS_NONE";
                        break;
                }

                return;
            }

            /// <summary>
            /// Only "20" is recognised as a repeater; every other code, including null, produces
            /// the none key.
            /// </summary>
            public virtual void GETWLREPEATERS(string typeValue, ref string result)
            {
                switch (typeValue)
                {
                    case "00":
                        result = "ECLIPSE99_WL_PAX_REP_NONE";
                        break;
                    case "20":
                        result = "ECLIPSE99_WL_PAX_REP_BP";
                        break;

                    default:
                        result = "ECLIPSE99_WL_PAX_REP_NONE";
                        break;
                }

                return;
            }
            /// <summary>
            /// Overrides the base lookup, so a caller holding an EclipseCore reference to this
            /// object receives these Eclipse 99 keys; some keys contain spaces, and any key
            /// comparison must reproduce them exactly.
            /// </summary>
            public override void GETDEVICETYPE(string typeValue, ref string result)
            {
                switch (typeValue)
                {
                    case "00":
                        result = "ECLIPSE99_NONE";
                        break;
                    case "11":
                        result = "ECLIPSE99_LCD 832T";
                        break;
                    case "12":
                        result = "ECLIPSE99_LCD 832S";
                        break;
                    case "13":
                        result = "ECLIPSE99_LED 832S";
                        break;
                    case "14":
                        result = "ECLIPSE99_LED 216S";
                        break;
                    case "15":
                        result = "ECLIPSE99_LED 8S";
                        break;
                    case "16":
                        result = "ECLIPSE99_LED 16A";
                        break;
                    case "17":
                        result = "ECLIPSE99_KBD_HMI";
                        break;
                    case "19":
                        result = "ECLIPSE99_SERVICE";
                        break;
                    // This label sits before "21", but the order of cases has no effect because
                    // every label is distinct.
                    case "31":
                        result = "ECLIPSE99_PGM Expander";
                        break;
                    case "21":
                        result = "ECLIPSE99_Zone Expander";
                        break;
                    case "22":
                        result = "ECLIPSE99_Wireless Expander";
                        break;
                    case "23":
                        result = "ECLIPSE99_Wireless Expander_BP";
                        break;
                    case "61":
                        result = "ECLIPSE99_Proxy card Reader";
                        break;
                    case "62":
                        result = "ECLIPSE99_Proxy_ТТЕ";
                        break;
                    case "98":
                        result = "ECLIPSE99_MAIN";
                        break;
                    // As in the other lookups, an unknown device code produces the same key as
                    // "00".
                    default:
                        result = "ECLIPSE99_NONE";
                        break;

                }

            }//GETDTYPE
        }

    
    //NameSpace
}
