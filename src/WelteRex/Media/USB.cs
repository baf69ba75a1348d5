using System;
using System.Xml;
using System.Collections.Generic;
using WelteRex.USB;
using System.Windows.Forms;
using WelteRex.Language;

namespace WelteRex.Media
{
    /// <summary>
    /// Summary description for USB.
    /// </summary>
    public class USB : TTMedia
    {
        private HIDDevice _Device = new HIDDevice();
         
        /// <summary>
        /// Connect to MMI server
        /// </summary>
        /// <param name="connectionProperties"></param>
        public override void Connect(XmlDocument connectionProperties)
        {
            // The device path comes from the DEVICE_PATH attribute of the last child node.
            if (connectionProperties == null || connectionProperties.LastChild == null ||
                connectionProperties.LastChild.Attributes == null || 
                connectionProperties.LastChild.Attributes["DEVICE_PATH"] == null) {
                throw new ConnectException(Translations.Translate("M_INVALID_DEVICE"), CommunicationStatus.COMMONERROR);
            }

            // USB reads rely on the chunk subscriber to find the frame end and set
            // FinalCommandLength, so connecting without one is refused.
            if (this.IsReadDataChunkSuported == false) {
                throw new ConnectException(Translations.Translate("M_OLD_IRIS_DRIVER"), CommunicationStatus.COMMONERROR);
            }
            string devicePath = connectionProperties.LastChild.Attributes["DEVICE_PATH"].Value;

            try
            {
                _Device.Init(devicePath);
            }
            catch (Exception ex)
            {
                throw new ConnectException(ex);
            }
                
            this.FireOnConnectedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Disconnects from the device
        /// </summary>
        public override void Disconnect()
        {
            _Device.Dispose();
            _Device = new HIDDevice();
            this.FireOnDisconnectedEvent(this, new EventArgs());
        }

        private List<byte[]> CommandToListOfReports(byte reportId, byte[] cmd)
        {
            int pos = 0;

            List<byte[]> reps = new List<byte[]>();
            
            // An empty command yields no reports, so nothing is written.
            while (pos < cmd.Length)
            {
                // Byte 0 of each report is the report ID and the rest is payload, zero-padded at
                // the end. With 65-byte reports, a 150-byte command becomes 3 reports carrying 64,
                // 64 and 22 bytes.
                byte[] rep = new byte[_Device.HidCaps.OutputReportByteLength];
                rep[0] = reportId;

                int len = Math.Min(cmd.Length - pos, _Device.HidCaps.OutputReportByteLength - 1);

                Buffer.BlockCopy(cmd, pos, rep, 1, len);
                reps.Add(rep);

                pos += len;
            }

            return reps;
        }

        /// <summary>
        /// Sends command
        /// </summary>
        /// <param name="command">Byte array to send</param>
        /// <param name="timeout">How long to wait for response</param>
        /// <returns></returns>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            JustSendCommand(command, timeout);
            return JustReadResult(timeout);
        }

        /// <summary>
        /// Justs the read result.
        /// Use after JucstSendCommand to read response
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public override byte[] JustReadResult(int timeout)
        {
            byte[] readBuffer = new byte[4096];
            int bytesRead = 0;
            DataChunkEventArgs evtArgs = new DataChunkEventArgs(readBuffer);

            // Reads whole reports and drops each report's first byte. It stops when a subscriber
            // sets CancelRead or when less than one output-report length of space is left in the
            // 4096-byte buffer.
            while (bytesRead < readBuffer.Length - _Device.HidCaps.OutputReportByteLength && evtArgs.CancelRead == false)
            {
                // timeout applies to each report read, not to the whole response.
                byte[] report = _Device.ReadReport(timeout);
                Buffer.BlockCopy(report, 1, readBuffer, bytesRead, report.Length - 1);
                bytesRead += report.Length - 1;
                evtArgs.ReadBytes = bytesRead;
                this.FireOnReadDataChunkEvent(evtArgs);
            }
            // The result is cut to the FinalCommandLength set by the subscriber, not to the number
            // of bytes read.
            byte[] result = new byte[evtArgs.FinalCommandLength];
            Buffer.BlockCopy(readBuffer, 0, result, 0, result.Length);
            this.FireOnSentEvent(this, new EventArgs());
            return result;
        }

        /// <summary>
        /// Just sends command.
        /// Use JustReadResult after this method to read response.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="timeout">The timeout.</param>
        public override void JustSendCommand(byte[] command, int timeout)
        {
            List<byte[]> reps = CommandToListOfReports(0, command);
            foreach(byte[] rep in reps)
            {
                _Device.WriteReport(rep);
            }

        }

        /// <summary>
        /// Sends command. Not wait for response
        /// </summary>
        /// <param name="command">The command.</param>
        public override void SendCommandNoResponse(byte[] command)
        {
            JustSendCommand(command, 1000);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsConnected {
            get {
                return (true);
            }
        }
    }
}
