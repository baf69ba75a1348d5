using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace WelteRex.Media
{
    /// <summary>
    /// Static P/Invoke wrapper over the native USB library. The entry points are C++-decorated
    /// names, so they must match the exports exactly, and ExactSpelling stops the runtime from
    /// trying other name variants.
    /// </summary>
    class Usb
    {
        /// <summary>
		/// A method to write data to the USB
		/// </summary>
		/// <param name="Len">The length of the data</param>
		/// <param name="DataToSend">The data to send</param>
		/// <returns>A value indicating if the write was successful</returns>
        [DllImport(@"./lib/Dll_USB.dll", EntryPoint = "?fWriteToAFP@@YAHHPAD@Z", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]//необходим для того чтобы ускорить процесс
        public static extern int fWriteToAFP(int Len, byte[] DataToSend);


        /// <summary>
		/// A method to read data from the USB
		/// </summary>
		/// <param name="Len">The maximum amount of data to be read</param>
		/// <param name="DataToSend">The data read</param>
		/// <returns>The number of bytes that were actually read from the USB</returns>
        [DllImport(@"./lib/Dll_USB.dll", EntryPoint = "?fReadFromAFP@@YAHHPAD@Z", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]//Cdecl - важно: "YA" в имени экспорта - __cdecl
        [SuppressUnmanagedCodeSecurity]//необходим для того чтобы ускорить процесс
        public static extern int fReadFromAFP(int Len, byte[] DataToSend);
    }
}
