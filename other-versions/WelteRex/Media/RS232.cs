/*
 * Talks to a device over a directly attached serial line, as the TTMedia implementation without
 * any modem dialing. Connect opens the port using settings from the last child of the connection
 * document and raises OnConnected at once. SendCommand writes raw bytes, optionally pauses, and
 * reads the reply. The reply comes either in 8-byte chunks reported through OnReadDataChunk or in
 * one read, depending on whether that event has subscribers. JustSendCommand and JustReadResult
 * split the write and the read into separate calls, each preceded by a pause.
 */
using System.IO.Ports;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;

namespace WelteRex.Media
{
    public class RS232 : TTMedia
    {
        log4net.ILog logger;

        /// <summary>
        /// Reads time out after 2000 ms and writes never time out; _ConnectToPort sets the same
        /// values again.
        /// </summary>
        public RS232()
        {
            logger = log4net.LogManager.GetLogger(this.GetType());
            port = new SerialPort();
            port.ReadTimeout = 2000;
            port.WriteTimeout = -1;
        }

        protected SerialPort port;

        /// <summary>
        /// Returns the underlying port object itself, so callers share its settings and state.
        /// </summary>
        public SerialPort Port
        {
            get { return port; }
        }

        /// <summary>
        /// Uses the same COM, PARITY, BAUDRATE, DATABITS and STOPBITS attributes as the modem, but
        /// leaves DTR and RTS low and keeps the default line ending. An unknown PARITY becomes
        /// None, and an unknown STOPBITS keeps the previous setting. A failed Open is wrapped in
        /// ConnectException without closing the port.
        /// </summary>
        private void _ConnectToPort(System.Xml.XmlDocument connectionProperties)
        {
            port.PortName = connectionProperties.LastChild.Attributes["COM"].Value;

            switch (connectionProperties.LastChild.Attributes["PARITY"].Value)
            {
                case "Space":
                    port.Parity = Parity.Space;
                    break;
                case "None":
                    port.Parity = Parity.None;
                    break;
                case "Odd":
                    port.Parity = Parity.Odd;
                    break;
                case "Even":
                    port.Parity = Parity.Even;
                    break;
                case "Mark":
                    port.Parity = Parity.Mark;
                    break;
                default:
                    port.Parity = Parity.None;
                    break;
            }
            port.DtrEnable = false;
            port.DiscardNull = false;
            port.RtsEnable = false;
            port.BaudRate = Convert.ToInt32(connectionProperties.LastChild.Attributes["BAUDRATE"].Value);
            port.DataBits = Convert.ToInt32(connectionProperties.LastChild.Attributes["DATABITS"].Value);
            switch (connectionProperties.LastChild.Attributes["STOPBITS"].Value)
            {
                case "0":
                    port.StopBits = StopBits.None;
                    break;
                case "1":
                    port.StopBits = StopBits.One;
                    break;
                case "1.5":
                    port.StopBits = StopBits.OnePointFive;
                    break;
                case "2":
                    port.StopBits = StopBits.Two;
                    break;
            }
            port.ReadTimeout = 2000;
            port.WriteTimeout = -1;
            try
            {
                port.Open();
            }
            catch (Exception e) 
            {
                throw new ConnectException(e);
            }
            if (!port.IsOpen)
            {
                throw new ConnectException(CommunicationStatus.PORT_CLOSED);
            }
            // OnConnected fires as soon as the port is open, since no handshake follows.
            this.FireOnConnectedEvent(this, new EventArgs());
        }

        public override void Connect(System.Xml.XmlDocument connectionProperties)
        {
            this._ConnectToPort(connectionProperties);
        }

        /// <summary>
        /// OnDisconnected is raised whether or not the port was open.
        /// </summary>
        public override void Disconnect()
        {
            if (this.port.IsOpen)
            {
                port.Close();
            }
            this.FireOnDisconnectedEvent(this, new EventArgs());
        }

        private byte[] ReadResult(byte[] response)
        {
            if (this.IsReadDataChunkSuported)
            {
                return this.ReadChunkDataResult(response);
            }
            else
            {
                return this.ReadWholeResult(response);
            }
        }

        /// <summary>
        /// Same chunked read as the modem's, but without a pause between reads. It reads up to 8
        /// bytes per Read and passes the running total to OnReadDataChunk handlers. It stops on
        /// CancelRead or a full 4096-byte buffer, or ends with a TimeoutException after 2000 ms
        /// without data.
        /// </summary>
        private byte[] ReadChunkDataResult(byte[] response)
        {
            int responseLength = response.Length;
            int count = 0;
            DataChunkEventArgs dataChunkEventArguments = new DataChunkEventArgs(response);
            while (count < responseLength && !dataChunkEventArguments.CancelRead)
            {
                int readingCount = this.port.Read(response, count, Math.Min(8, responseLength - count));
                count += readingCount;
                if (readingCount == 0)
                {
                    break;
                }
                dataChunkEventArguments.ReadBytes = count;
                this.FireOnReadDataChunkEvent(dataChunkEventArguments);
            }
            if (count == 0)
            {
                return null;
            }
            byte[] responseTrimmed = new byte[count];
            Buffer.BlockCopy(response, 0, responseTrimmed, 0, responseTrimmed.Length);
            this.FireOnSentEvent(this, new EventArgs());
            return responseTrimmed;
        }

        private byte[] ReadWholeResult(byte[] response)
        {
            int bytesRead = port.Read(response, 0, response.Length);
            if (bytesRead == 0)
            {
                return null;
            }
            byte[] result = new byte[bytesRead];
            Array.Copy(response, 0, result, 0, bytesRead);
            this.FireOnSentEvent(this, new EventArgs());
            return result;
        }

        /// <summary>
        /// Here timeout is the pause in milliseconds between writing and reading, e.g. 500 waits
        /// half a second and 0 reads at once. Write errors become WriteException, a read timeout
        /// becomes a new TimeoutException, and other read errors become ReadException.
        /// </summary>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            try
            {
                port.Write(command, 0, command.Length);
            }
            catch (Exception e)
            {
                throw new WriteException(e);
            }
            
            if (timeout != 0)
            {
                Thread.Sleep(timeout);
            }
            
            byte[] response = new byte[4096];
            try
            {
                return ReadResult(response);
            }
            catch (TimeoutException)
            {
                throw new TimeoutException();
            }
            catch (Exception e) 
            {
                throw new ReadException(e);
            }
        }

        public override void SendCommandNoResponse(byte[] command)
        {
            try
            {
                port.Write(command, 0, command.Length);
            }
            catch (Exception e)
            {
                throw new WriteException(e);
            }
        }

        /// <summary>
        /// Pauses timeout milliseconds, then returns the bytes from one Read, at most 4096. Errors
        /// from Read, including TimeoutException, reach the caller unwrapped.
        /// </summary>
        public override byte[] JustReadResult(int timeout)
        {
            byte[] response = new byte[4096];
            Thread.Sleep(timeout);
            int len = port.Read(response, 0, response.Length);
            byte[] result = new byte[len];
            Array.Copy(response, 0, result, 0, len);
            return result;
        }

        /// <summary>
        /// The pause comes before the write here, and OnSent fires right after the write, whereas
        /// SendCommand raises OnSent only after reading the reply.
        /// </summary>
        public override void JustSendCommand(byte[] command, int timeout)
        {
            Thread.Sleep(timeout);
            try
            {
                port.Write(command, 0, command.Length);
            }
            catch (Exception e)
            {
                throw new WriteException(e);
            }
            FireOnSentEvent(this, new EventArgs());
        }

        #region TTMedia Members
        /// <summary>
        /// Returns port numbers without the "COM" prefix, deduplicated and ordered as strings, each
        /// with an empty value.
        /// </summary>
        public override Dictionary<string, string> getMediaList(string param)
        {
            Dictionary<string, string> mlist = new Dictionary<string, string>();
            SortedList<string, string> s = null;


            s = new SortedList<string, string>();
            foreach (string item in SerialPort.GetPortNames())
            {
                if (s.ContainsKey(item.Replace("COM", "")))
                {
                    continue;
                }
                else
                {
                    s.Add(item.Replace("COM", ""), "");
                }
            }
            for (int i = 0; i < s.Keys.Count; i++)
            {
                mlist.Add(s.Keys[i], s.Values[i]);
            }

            return mlist;
        }

        /// <summary>
        /// Only the port being open counts; no separate handshake flag is kept.
        /// </summary>
        public override bool IsConnected
        {
            get { return this.port != null && this.port.IsOpen; }
        }
        #endregion
    }
}
