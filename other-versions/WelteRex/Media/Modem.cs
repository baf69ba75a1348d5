/*
 * Drives an AT-command modem over a serial port and then exchanges raw byte commands through it,
 * as one TTMedia implementation. The constructor loads timeouts, pauses, debug logging and an init
 * string from config\modem_config.xml beside the executable. Connect opens the port with settings
 * from the last child of the connection document, sends the init string, takes the line off-hook
 * and dials. It then polls in WaitForConnect until the modem reports CONNECT or the connect
 * timeout expires; ConnectCallback skips the dial and only waits. Once connected, SendCommand
 * writes bytes and reads the reply either in 8-byte chunks or in one read, depending on whether
 * OnReadDataChunk has subscribers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO.Ports;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;

namespace WelteRex.Media
{
    public class Modem : TTMedia
    {
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Modem));

        /// <summary>
        /// Holds the parsed modem_config.xml; it is reloaded each time InitializeSerialPort runs.
        /// </summary>
        protected XmlDocument xml_conf = new XmlDocument();

        /// <summary>
        /// Replaced by a new, unopened SerialPort whenever InitializeSerialPort runs, so
        /// ConnectCallback starts from fresh port settings after Disconnect has closed the old one.
        /// </summary>
        protected SerialPort port;

        /// <summary>
        /// These defaults are overwritten by InitializeSerialPort before the constructor returns;
        /// modem_init_string is later replaced again by the INITSTRING attribute in
        /// InitializeModem.
        /// </summary>
        int Connect_TimeOut_mSec = 100000;
        int Receive_TimeOut_mSec = 10000;
        int Receive_Repeat_Count = 3;
        int RECEIVE_BUF_LEN = 4096;
        bool _DebugLog = true;
        string modem_init_string = "ATE1M1X3V1S10=255L0";
        string modem_connect_string = "CONNECT";
        int sleep_between_send_and_receive = 200;
        int sleep_between_receive_and_send = 200;

        /// <summary>
        /// The configuration file is read immediately, so constructing a Modem throws if the file
        /// is missing or malformed.
        /// </summary>
        public Modem()
        {
            InitializeSerialPort();
        }

        /// <summary>
        /// Each setting is an ELEMENT whose ID attribute names it and whose VALUE attribute holds
        /// it. Every lookup except DEBUG_LOG dereferences the node directly, so a missing required
        /// element throws NullReferenceException and a non-numeric value throws FormatException
        /// from Convert.ToInt32.
        /// </summary>
        private void InitializeSerialPort()
        {
            port = new SerialPort();

            String configPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\config\\modem_config.xml";
            xml_conf.LoadXml(File.ReadAllText(configPath));

            Connect_TimeOut_mSec = Convert.ToInt32(xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='CONNECT_TIMEOUT_MSECONDS']").Attributes["VALUE"].Value);
            Receive_TimeOut_mSec = Convert.ToInt32(xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='RECEIVE_TIMEOUT_MSECONDS']").Attributes["VALUE"].Value);
            Receive_Repeat_Count = Convert.ToInt32(xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='RECEIVE_REPEAT_COUNT']").Attributes["VALUE"].Value);
            RECEIVE_BUF_LEN = Convert.ToInt32(xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='RECEIVE_BUF_LEN']").Attributes["VALUE"].Value);
            XmlNode debugLogNode = xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='DEBUG_LOG']");
            if (debugLogNode != null)
            {
                XmlAttribute valueAttribute = debugLogNode.Attributes["VALUE"];
                // The comparison ignores case: "true", "True" and "TRUE" enable logging and any
                // other value disables it. A missing node or attribute keeps the default of true.
                if (valueAttribute != null) _DebugLog = valueAttribute.Value.ToUpper() == "TRUE";
            }
            modem_init_string = xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='INIT_STRING']").Attributes["VALUE"].Value;

            sleep_between_send_and_receive = Convert.ToInt32(xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='SLEEP_BETWEEN_SEND_AND_RECEIVE']").Attributes["VALUE"].Value);
            sleep_between_receive_and_send = Convert.ToInt32(xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='SLEEP_BETWEEN_RECEIVE_AND_SEND']").Attributes["VALUE"].Value);
        }

        /// <summary>
        /// All protocol traffic is logged through here, so DEBUG_LOG switches it off without
        /// affecting logger.Error calls.
        /// </summary>
        private void LogData(String s)
        {
            if (_DebugLog) logger.Debug(s);
        }

        /// <summary>
        /// Cleared at the start of InitializeModem and ConnectToPort, and set once the port opens
        /// and again when WaitForConnect sees the connect string. IsConnected combines it with the
        /// port being open.
        /// </summary>
        bool isConnected = false;

        /// <summary>
        /// 0 means no connect string seen yet and 1 means seen; it is read under connectStateLock
        /// together with response.
        /// </summary>
        int connectState;
        string response = "";
        private object connectStateLock = new object();

        /// <summary>
        /// Appends modem text to response under connectStateLock and sets connectState to 1 once
        /// the connect string appears. After that, incoming data is left unread here. Errors are
        /// logged and shown in a message box instead of propagating from the port's event thread.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                lock (connectStateLock)
                {
                    if (connectState == 1)
                        return;
                    response += port.ReadExisting();
                    LogData("Read from modem: '" + response + "'");
                    LogData("Waiting for 'CONNECT'");
                    if (response.Contains(modem_connect_string))
                    {
                        LogData("Connect received!");
                        connectState = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                MessageBox.Show("", ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }
        }

        /// <summary>
        /// All serial settings come from attributes of connectionProperties.LastChild: COM, PARITY,
        /// BAUDRATE, DATABITS and STOPBITS. An unknown PARITY falls back to None, while an unknown
        /// STOPBITS value leaves the port's current setting in place.
        /// </summary>
        private void ConnectToPort(System.Xml.XmlDocument connectionProperties)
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
            // DTR and RTS are raised. NewLine is a lone carriage return, so every WriteLine call
            // ends an AT command with that character.
            port.DtrEnable = true;
            port.DiscardNull = false;
            port.RtsEnable = true;
            port.NewLine = "\r";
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
            // Blocking reads in ReadChunkDataResult and ReadWholeResult throw TimeoutException
            // after RECEIVE_TIMEOUT_MSECONDS; writes wait indefinitely.
            port.ReadTimeout = Receive_TimeOut_mSec;
            port.WriteTimeout = -1;
            isConnected = false;
            try
            {
                port.Open();
            }
            catch (Exception e)
            {
                // A Close is attempted and its own failure ignored, so the caller sees only the
                // ConnectException wrapping the original Open error, and isConnected stays false.
                try
                {
                    port.Close();
                }
                catch
                {
                }
                throw new ConnectException(e);
            }
            if (!port.IsOpen)
            {
                throw new ConnectException(CommunicationStatus.PORT_CLOSED);
            }
            isConnected = true;
        }

        /// <summary>
        /// Clears the connect state first so text from an earlier session cannot count as a new
        /// CONNECT. The lock on connectStateLock is used because port_DataReceived shares this
        /// state. The reply to the init string is not read here; it stays buffered and
        /// WaitForConnect scans it.
        /// </summary>
        protected void InitializeModem(System.Xml.XmlDocument connectionProperties)
        {
            isConnected = false;
            lock (connectStateLock)
            {
                connectState = 0;
            }
            response = String.Empty;
            // The INITSTRING attribute of the connection document replaces the INIT_STRING value
            // loaded from the configuration file.
            modem_init_string = connectionProperties.LastChild.Attributes["INITSTRING"].Value;
            lock (connectStateLock)
            {
                response = "";
            }

            ConnectToPort(connectionProperties);
            // The one-second pauses give the modem time after the port opens and after the init
            // string, before the next command is written.
            Thread.Sleep(1000);
            port.WriteLine(modem_init_string);
            LogData("Write: " + modem_init_string);
            Thread.Sleep(1000);
        }

        /// <summary>
        /// ATH1 takes the line off-hook; the following one-second pause lets the modem respond
        /// before Connect writes the dial command.
        /// </summary>
        protected void PickUp()
        {
            LogData("Write: ATH1");
            port.WriteLine("ATH1");
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Polls about once a second until the connect string is seen or Connect_TimeOut_mSec has
        /// passed, and always checks at least once. Text is accumulated across reads, so a
        /// "CONNECT" split between two reads still matches. The check on connectState also counts
        /// a connect seen by port_DataReceived. With 100000 ms that is roughly 100 polls.
        /// </summary>
        protected void WaitForConnect()
        {
            LogData("WaitForConnect: begin");
            DateTime start = DateTime.Now;
            String response1 = "";
            bool connected;
            TimeSpan ts;
            do
            {
                connected = false;
                if (port.BytesToRead > 0)
                {
                    string buf = port.ReadExisting();
                    if (!String.IsNullOrEmpty(buf))
                    {
                        response1 += buf;
                        connected = response1.Contains(modem_connect_string);
                        if (connected)
                        {
                            LogData("Connect received!");
                            connectState = 1;
                        }
                    }
                }
                Thread.Sleep(1000);
                lock (connectStateLock)
                {
                    connected = connectState == 1;
                }
                if (connected)
                {
                    this.FireOnConnectedEvent(this, new EventArgs());
                    isConnected = true;
                    LogData("WaitForConnect: connected");
                    return;
                }
                ts = DateTime.Now - start;
            } while (ts.TotalMilliseconds <= Connect_TimeOut_mSec);
            // On timeout the port is closed with close errors ignored, so the caller receives
            // ConnectException with CommunicationStatus.TIMEOUT rather than a close failure.
            LogData("WaitForConnect: timeout");
            try
            {
                port.Close();
            }
            catch
            {
            }
            throw new ConnectException(CommunicationStatus.TIMEOUT);
        }

        /// <summary>
        /// Tears down any current session, rebuilds the port and reloads the configuration, then
        /// initialises the modem and waits for CONNECT without sending a dial command. Like
        /// Connect, it throws ConnectException when the connect timeout passes.
        /// </summary>
        public void ConnectCallback(System.Xml.XmlDocument connectionProperties)
        {
            Console.WriteLine("ConnectCallback");
            Disconnect();
            Thread.Sleep(1000);
            InitializeSerialPort();
            InitializeModem(connectionProperties);
            WaitForConnect();
        }

        /// <summary>
        /// Order matters: InitializeModem must open the port before PickUp and the dial command
        /// write to it. The dial line is "ATDTt" followed by the MYNUMBER attribute, e.g.
        /// MYNUMBER="123" sends ATDTt123 and a carriage return.
        /// </summary>
        public override void Connect(System.Xml.XmlDocument connectionProperties)
        {
            InitializeModem(connectionProperties);
            PickUp();
            String number = connectionProperties.LastChild.Attributes["MYNUMBER"].Value;
            port.WriteLine("ATDTt" + number);
            LogData("Write: ATDTt" + number);
            WaitForConnect();
        }

        /// <summary>
        /// When the port is open, the escape sequence "+++" is written with no line ending and
        /// followed by a one-second pause, then ATH hangs up. Close runs in finally with its errors
        /// ignored. If either write fails, that exception propagates after the close and
        /// OnDisconnected is not raised. With the port already closed, only the event is raised.
        /// </summary>
        public override void Disconnect()
        {
            Console.WriteLine("Disconnect");
            if (port.IsOpen)
            {
                Console.WriteLine("Disconnect: open port, closing");
                try
                {
                    port.Write("+++");
                    Thread.Sleep(1000);
                    port.WriteLine("ATH");
                    Thread.Sleep(1000);
                }
                finally
                {
                    try
                    {
                        port.Close();
                    }
                    catch
                    {
                    }
                }
            }
            this.FireOnDisconnectedEvent(this, new EventArgs());
        }

        #region TTMedia Members
        /// <summary>
        /// Lists serial ports by number. "COM" is removed from each name, and the SortedList drops
        /// duplicates and orders keys as strings, so COM1, COM10 and COM2 give keys "1", "10", "2".
        /// Every value is an empty string.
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
        /// Formats bytes as lowercase hex without zero padding, each followed by "; ", e.g. {0x0A,
        /// 0xFF} gives "a; ff; ". The result is used for debug log text.
        /// </summary>
        public string DisplayArray(byte[] buf)
        {
            string s = "";
            for (int n = 0; n < buf.Length; n++)
            {
                s += Convert.ToString(buf[n], 16) + "; ";
            }
            return s;
        }

        /// <summary>
        /// Stops at whichever is smaller, len or the array length, so the chunk reader can log just
        /// the bytes filled so far.
        /// </summary>
        public string DisplayArray(byte[] buf, int len)
        {
            string s = "";
            for (int n = 0; n < buf.Length && n < len; n++)
            {
                s += Convert.ToString(buf[n], 16) + "; ";
            }
            return s;
        }

        private byte[] ReadResult(ref bool flag)
        {
            Boolean frameComplete = true;
            int iToRead = 0;
            int count = 0;
            byte[] buf = new byte[RECEIVE_BUF_LEN];
            String s = "";
            int messageBegin = s.IndexOf("0xaa0x55");
            int messageEnd = s.IndexOf("0xaa0x03");
            DateTime dt = DateTime.Now;
            while ((messageBegin < 0) || (messageEnd < 0) || (messageBegin >= messageEnd))
            {
                if (messageEnd > 0) return null;
                Thread.Sleep(2);
                iToRead = port.BytesToRead;
                if ((DateTime.Now - dt).TotalMilliseconds > Receive_TimeOut_mSec)
                {
                    frameComplete = false;
                    break;
                }
                if (iToRead > 0)
                {
                    port.Read(buf, count, iToRead);
                    for (int j = count; j < count + iToRead; j++)
                    {
                        String ss = Convert.ToString(buf[j], 16);
                        if (ss.Length < 2) ss = "0" + ss;
                        ss = "0x" + ss;
                        s += ss;
                    }

                    count += iToRead;
                }
                messageBegin = s.IndexOf("0xaa0x55");
                if (messageBegin != -1)
                {
                    Match m = Regex.Match(s, @"((0xaa)+)0x03$");
                    if (m.Success)
                    {
                        if ((m.Groups[1].Length / 4) % 2 == 1)
                        {
                            messageEnd = s.LastIndexOf("0xaa0x03");
                        }
                    }
                }
                else
                {
                    if (count > (RECEIVE_BUF_LEN - 1))
                    {
                        frameComplete = false;
                        break;
                    }
                }
            }
            byte[] result;
            if (frameComplete)
            {
                // Length in bytes from the start marker through both end bytes, since messageEnd
                // points at the 8-character "0xaa0x03". E.g. aa 55 01 aa 03: messageBegin = 0,
                // messageEnd = 12, (12 + 8 - 0) / 4 = 5.
                int len = (messageEnd + 8 - messageBegin) / 4;
                result = new byte[len];
                for (iToRead = 0; iToRead < len; iToRead++) result[iToRead] = buf[(messageBegin / 4) + iToRead];
            }
            else
            {
                byte[] received = new byte[count];
                Array.Copy(buf, received, count);
                LogData("timeout : buffer = " + DisplayArray(received) + "\n");
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Writes the whole command, then, when timeout is nonzero, pauses for
        /// SLEEP_BETWEEN_RECEIVE_AND_SEND milliseconds; the timeout value itself sets no duration.
        /// The reply is read into a fresh 4096-byte buffer, so at most 4096 bytes come back per
        /// call. A write failure becomes WriteException with the port left open. A read timeout
        /// surfaces as a new TimeoutException, and any other read error becomes ReadException.
        /// </summary>
        public byte[] SendCommand2(byte[] command, int timeout)
        {
            LogData("send = " + DisplayArray(command) + "\n");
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
                Thread.Sleep(sleep_between_receive_and_send);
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
        /// <summary>
        /// Chunked reading is chosen whenever OnReadDataChunk has a subscriber; otherwise a single
        /// read returns whatever has arrived.
        /// </summary>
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
        /// Pauses SLEEP_BETWEEN_SEND_AND_RECEIVE milliseconds before each read of up to 8 bytes.
        /// Because SerialPort.Read blocks until data arrives or ReadTimeout passes, the loop
        /// normally ends on CancelRead, on a full buffer or with a TimeoutException. Filling all
        /// 4096 bytes takes at least 512 reads.
        /// </summary>
        private byte[] ReadChunkDataResult(byte[] response)
        {
            int responseLength = response.Length;
            int count = 0;
            DataChunkEventArgs dataChunkEventArguments = new DataChunkEventArgs(response);
            while (count < responseLength && !dataChunkEventArguments.CancelRead)
            {
                Thread.Sleep(sleep_between_send_and_receive);
                int readingCount = this.port.Read(response, count, Math.Min(8, responseLength - count));
                count += readingCount;
                if (readingCount == 0)
                {
                    break;
                }
                // The same args object is reused, so handlers see ReadBytes grow, e.g. 8, 16, then
                // 20 when reads return 8, 8 and 4 bytes. A handler may set CancelRead to end the
                // loop.
                dataChunkEventArguments.ReadBytes = count;
                this.FireOnReadDataChunkEvent(dataChunkEventArguments);
                LogData("read bytes8 = " + DisplayArray(response, count) + "\n");
            }
            if (count == 0)
            {
                return null;
            }
            byte[] responseTrimmed = new byte[count];
            Buffer.BlockCopy(response, 0, responseTrimmed, 0, responseTrimmed.Length);
            // OnSent is raised only after a non-empty reply has been read, not after the write.
            this.FireOnSentEvent(this, new EventArgs());
            return responseTrimmed;
        }

        private byte[] ReadWholeResult(byte[] response)
        {
            // A single Read returns whatever bytes are already buffered, up to the buffer size, so
            // a reply that is still arriving may come back in part. If nothing arrives within
            // ReadTimeout, Read throws TimeoutException instead.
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
        /// Forwards to SendCommand2, which holds the modem's write-then-read logic.
        /// </summary>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            return SendCommand2(command, timeout);
        }

        /// <summary>
        /// Unlike SendCommand2, a write failure here closes the port before raising WriteException,
        /// so IsConnected reads false afterwards.
        /// </summary>
        public override void SendCommandNoResponse(byte[] command)
        {
            try
            {
                port.Write(command, 0, command.Length);
            }
            catch (Exception e)
            {
                try
                {
                    port.Close();
                }
                catch
                {
                }
                throw new WriteException(e);
            }
        }

        public override byte[] JustReadResult(int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void JustSendCommand(byte[] command, int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Requires the port object, an open port and isConnected. isConnected is already true once
        /// ConnectToPort opens the port, before any CONNECT arrives.
        /// </summary>
        public override bool IsConnected
        {
            get { return this.port != null && this.port.IsOpen && isConnected; }
        }
        #endregion
    }
}
