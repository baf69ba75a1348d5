using log4net;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// Base of the chip flashers of the firmware tools: the steps the tool calls in turn, progress, and the
    /// RESET/BOOT lines, which are GPIO pins of the USB-UART bridge (CP210x) set through the open COM handle.
    /// </summary>
    public abstract class FlashBase
    {
        public event EventHandler<ProgressEventArgs> ProgressEvent;

        protected void OnRaiseProgressEvent(ProgressEventArgs e)
        {
            EventHandler<ProgressEventArgs> handler = ProgressEvent;
            if (handler != null)
                handler(this, e);
        }

        [DllImport("CP210xRuntime.dll")]
        private static extern int CP210xRT_WriteLatch(IntPtr cyHandle, ushort mask, ushort latch);

        /// <summary>
        /// The native COM handle the bridge's GPIO calls need (.NET Framework SerialPort internals).
        /// </summary>
        protected static IntPtr ComHandle(SerialPort myPort)
        {
            object serialStream = typeof(SerialPort).GetField("internalSerialStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(myPort);
            SafeFileHandle fh = (SafeFileHandle)serialStream.GetType().GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(serialStream);
            return fh.DangerousGetHandle();
        }

        /// <summary>
        /// Sets GPIO pin (0 RESET, 1 BOOT, 2 as STM32L031Flash.restoreRestart uses it) of the bridge behind comHandle to level.
        /// </summary>
        protected static void SetGPIO(IntPtr comHandle, int pin, bool level)
        {
            ushort mask = (ushort)(1 << pin);
            CP210xRT_WriteLatch(comHandle, mask, level ? mask : (ushort)0);
        }

        public abstract int InitCommunication(SerialPort myPort);
        public abstract void GPIOForStart(SerialPort myPort, ILog logger);
        public abstract int flashErase(SerialPort myPort, uint memSize);
        public abstract int flashWrite(SerialPort myPort, byte[] pvWrite);
        public abstract void GPIOForFinish(SerialPort myPort);
        public abstract void restoreRestart(SerialPort myPort);
    }
}
