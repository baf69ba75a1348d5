/*
 * Static helpers converting between bytes and uppercase hex text. ByteArray2Hex writes each byte
 * as two hex digits, GetUnicodeValue passes a string's UTF-16LE bytes through it, and
 * String2ByteArray parses hex digit pairs back into bytes.
 */
using System;
using System.Text;
namespace WelteRex.Device
{
    public class CommonFuncs
    {
        public static string ByteArray2Hex(byte[] inarr, int pos, int size)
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
        public static string GetUnicodeValue(string s)
        {
            Byte[] utf8Byte = System.Text.Encoding.UTF8.GetBytes(s);
            Byte[] unicodeByte = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.Unicode, utf8Byte);
            return ByteArray2Hex(unicodeByte, 0, unicodeByte.Length);
        }
        public static byte[] String2ByteArray(string ins)
        {
            // Each pair of characters gives one byte, so "4100" yields {0x41, 0x00}; an odd final
            // character is left out.
            byte[] res = new byte[ins.Length / 2];
            for (int i = 0; i < ins.Length - 1; i += 2)
            {
                string tmp = ins.Substring(i, 1) + ins.Substring(i + 1, 1);
                res[i / 2] = System.Convert.ToByte(tmp, 16);
            }
            return res;
        }
    }
}
