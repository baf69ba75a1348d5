using System;

namespace WelteRex.ReadWrite
{
    /// <summary>
    /// Hex text to bytes for Base.cs, with TTMemoryOperations' parsing; false on bad input.
    /// </summary>
    public static class HexConverter
    {
        public static bool HexStringToByteArray(string hex, out byte[] bytes)
        {
            bytes = null;
            if (hex == null || hex.Length % 2 != 0)
                return false;
            try
            {
                bytes = TTMemoryOperations.String2ByteArray(hex);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
