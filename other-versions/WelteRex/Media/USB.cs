/*
 * Carries commands to and from a device over HID reports, with the exceptions and event arguments
 * that transport uses. Connect reads a device path from an XML configuration document and opens
 * the device. Each command is cut into fixed-size output reports before writing. Replies are
 * gathered report by report into one buffer, and read-chunk event handlers decide when the reply
 * is complete and how long it is. Disconnect replaces the device object, so the same instance can
 * connect again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WelteRex.Language;
using WelteRex.USB;

namespace WelteRex.Media
{
    /// <summary>
    /// Passed to every read-chunk event during one read, with the same shared buffer each time;
    /// handlers inspect ReadBuffer up to ReadBytes, set FinalCommandLength to the reply length and
    /// set CancelRead to stop reading.
    /// </summary>
    public class DataChunkEventArgs
    {
        public int FinalCommandLength;
        public bool CancelRead;
        public int ReadBytes;
        public byte[] ReadBuffer;
        public DataChunkEventArgs(byte[] readBuffer)
        {
            FinalCommandLength = 0;
            ReadBytes = 0;
            ReadBuffer = readBuffer;
            CancelRead = false;
        }
    }
    /// <summary>
    /// Status tells callers which kind of failure occurred; constructors that take no status use
    /// CONNECT_ERROR.
    /// </summary>
    public class ConnectException : Exception
    {
        public CommunicationStatus Status;
        public ConnectException()
        {
            Status = CommunicationStatus.CONNECT_ERROR;
        }
        public ConnectException(string message)
            : base(message)
        {
            Status = CommunicationStatus.CONNECT_ERROR;
        }
        public ConnectException(string message, CommunicationStatus status)
            : base(message)
        {
            Status = status;
        }
        public ConnectException(Exception ex)
            : base(ex.Message, ex)
        {
            Status = CommunicationStatus.CONNECT_ERROR;
        }

        public ConnectException(Exception ex, CommunicationStatus status)
            : base(ex.Message, ex)
        {
            Status = status;
        }

        /// <summary>
        /// The message is the status name itself.
        /// </summary>
        public ConnectException(CommunicationStatus status)
            : base(status.ToString())
        {
            Status = status;
        }
    }

    /// <summary>
    /// Thrown with an optional message or an inner exception whose message it reuses.
    /// </summary>
    public class DisarmFirstException : Exception
    {
        public DisarmFirstException()
        {

        }
        public DisarmFirstException(string message)
            : base(message)
        {

        }
        public DisarmFirstException(Exception ex)
            : base(ex.Message, ex)
        {

        }
    }

    public class PanelIsInLocalSessionException : Exception
    {
        public PanelIsInLocalSessionException()
        {

        }
        public PanelIsInLocalSessionException(string message)
            : base(message)
        {

        }
        public PanelIsInLocalSessionException(Exception ex)
            : base(ex.Message, ex)
        {

        }
    }

    public class ReadException : Exception
    {
        public ReadException()
        {

        }
        public ReadException(string message)
            : base(message)
        {

        }
        public ReadException(Exception ex)
            : base(ex.Message, ex)
        {

        }
    }

    public class ValidationException : Exception
    {
        public ValidationException()
        {
        }

        public ValidationException(string message)
            : base(message)
        {
        }

        public ValidationException(Exception ex)
            : base(ex.Message, ex)
        {
        }
    }

    public class WriteException : Exception
    {
        public WriteException()
        {
        }

        public WriteException(string message)
            : base(message)
        {
        }

        public WriteException(Exception ex)
            : base(ex.Message, ex)
        {
        }
    }


    /// <summary>
    /// Media transport that speaks to a HID device through fixed-length input and output reports.
    /// </summary>
    public class USB : TTMedia
    {
        /// <summary>
        /// Connect or initiate using XML node within MainConfig file
        /// </summary>
        /// <param name="connectionProperties">Device path</param>
        public override void Connect(XmlDocument connectionProperties)
        {
            // The device path must sit as a DEVICE_PATH attribute on the document's last child
            // node; anything missing fails with COMMONERROR before the device is touched.
            if (connectionProperties == null ||
              connectionProperties.LastChild == null ||
              connectionProperties.LastChild.Attributes == null ||
              connectionProperties.LastChild.Attributes["DEVICE_PATH"] == null)
            {
                throw new ConnectException(Translations.Translate("M_INVALID_DEVICE"), CommunicationStatus.COMMONERROR);
            }

            // Reading replies depends on the chunk-event mechanism, so connecting is refused
            // without it.
            if (!IsReadDataChunkSuported)
            {
                throw new ConnectException(Translations.Translate("M_OLD_IRIS_DRIVER"), CommunicationStatus.COMMONERROR);
            }

            string path = connectionProperties.LastChild.Attributes["DEVICE_PATH"].Value;

            try
            {
                _Device.Init(path);
            }
            catch (Exception ex)
            {
                // Any failure while opening the device is wrapped so callers see a
                // ConnectException with CONNECT_ERROR.
                throw new ConnectException(ex);
            }

            FireOnConnectedEvent(this, new EventArgs());
        }

        public override void Disconnect()
        {
            _Device.Dispose();
            // A fresh device object replaces the disposed one, so a later Connect can call Init
            // again.
            _Device = new HIDDevice();
            FireOnDisconnectedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Byte 0 of each report holds the report id and the rest carries payload. With an output
        /// report length of 65, a 100-byte command becomes two reports carrying 64 and 36 bytes,
        /// and the tail of the second stays zero. An empty command gives no reports.
        /// </summary>
        private List<byte[]> CommandToListOfReports(byte reportId, byte[] cmd)
        {
            int index = 0;
            List<byte[]> result = new List<byte[]>();
            while (index < cmd.Length)
            {
                byte[] report = new byte[_Device.HidCaps.OutputReportByteLength];
                report[0] = reportId;
                int len = Math.Min(cmd.Length - index, (_Device.HidCaps.OutputReportByteLength - 1));
                Buffer.BlockCopy(cmd, index, report, 1, len);
                result.Add(report);
                index += len;
            }
            return result;
        }
        private HIDDevice _Device = new HIDDevice();

        /// <summary>
        /// Send command or request to the connected Media and return result
        /// </summary>
        /// <param name="command">Command or request to media</param>
        /// <param name="timeout">Timeout reading from media</param>
        /// <returns>Transaction result</returns>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            JustSendCommand(command, timeout);
            return JustReadResult(timeout);
        }

        public override byte[] JustReadResult(int timeout)
        {
            byte[] readData = new byte[4096];
            int readBytes = 0;
            DataChunkEventArgs dcea = new DataChunkEventArgs(readData);

            // Reading goes on until a handler cancels or fewer than one output report's length of
            // bytes remain free in the 4096-byte buffer. With 65-byte reports, each pass adds 64
            // bytes and the loop stops once 4031 or more bytes are held.
            while ((readBytes < readData.Length - _Device.HidCaps.OutputReportByteLength) && !dcea.CancelRead)
            {
                byte[] report = _Device.ReadReport(timeout);
                // The first byte of each input report is dropped and only the payload is appended.
                Buffer.BlockCopy(report, 1, readData, readBytes, report.Length - 1);
                readBytes += (report.Length - 1);
                dcea.ReadBytes = readBytes;
                FireOnReadDataChunkEvent(dcea);
            }
            // The result length comes only from the handlers; if none sets FinalCommandLength, an
            // empty array is returned. The value must lie between 0 and 4096 for the copy to
            // succeed.
            byte[] result = new byte[dcea.FinalCommandLength];
            Buffer.BlockCopy(readData, 0, result, 0, result.Length);

            FireOnSentEvent(this, new EventArgs());
            return result;
        }

        public override void JustSendCommand(byte[] command, int timeout)
        {
            // Report id 0 is used for every chunk, and chunks are written in order.
            foreach (byte[] report in CommandToListOfReports(0, command))
            {
                _Device.WriteReport(report);
            }
        }

        /// <summary>
        /// Send a command to the Media and discard any reply
        /// </summary>
        /// <param name="command">Command to the Media</param>
        public override void SendCommandNoResponse(byte[] command)
        {
            // A fixed 1000 ms timeout is passed, and no reply is read afterwards.
            JustSendCommand(command, 1000);
        }

        /// <summary>
        /// Always returns a new empty dictionary, whatever param holds.
        /// </summary>
        public override Dictionary<string, string> getMediaList(string param)
        {
            Dictionary<String, String> list = new Dictionary<string, string>();
            return list;
        }

        public override bool IsConnected
        {
            // Reports true whatever the state of the device.
            get { return true; }
        }
    }
}
