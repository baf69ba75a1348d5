using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;

namespace WelteRex.Media
{
    /// <summary>
    /// Serial driver. Each outgoing packet is framed as deviceType, a 16-bit length and the
    /// payload. Replies are collected by the DataReceived handler on a thread-pool thread and
    /// handed to callers through a locked stack.
    /// </summary>
    public class AJAXRS232 : TTMedia
    {
        protected SerialPort port;
        /// <summary>
        /// This is a stack, so if several replies pile up, the newest one is taken first. Older
        /// replies stay until they are popped by later reads or a new command is sent.
        /// </summary>
        private Stack<byte[]> Responses;
        private int WaitTimeOut = 2000;
        private int WaitPause = 10;
        private byte deviceType;
        private List<byte> errors=new List<byte>() {0x00,0xF3,0xF5,0xF7,0xFD,0xFF};
        private byte[] midResult=null;

        public AJAXRS232()
        {
            port = new SerialPort();
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);

            // This value is overwritten with 1000 in ConnectToPort before the port opens.
            port.ReadTimeout = 2000;
            port.WriteTimeout = -1;

            Responses = new Stack<byte[]>();
        }

        private void OutputConsole(string dir, byte[] buffer)
        {
            Console.WriteLine(dir.ToUpper() );
            foreach (byte a in buffer)
                Console.Write(a.ToString("x2").ToUpper());
            Console.WriteLine();
        }

        /// <summary>
        /// Handles the DataReceived event of the port control.
        /// Contains data coming from instrument.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.Ports.SerialDataReceivedEventArgs"/> instance containing the event data.</param>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] res = new byte[4096];
            // Each event reads whatever has arrived so far, up to 4096 bytes. A single reply can
            // therefore be split across several events or merged with the next one.
            int len = port.Read(res, 0, res.Length);//считывает все, что пришло в порт. считывает в буфер.
            byte[] outResult = new byte[len];
            Array.Copy(res, outResult, len);

            // Если пришли данные, которые нужно объединить с предыдущими данными
            if (midResult != null)
            {
                List<byte> outResultArray = new List<byte>();
                outResultArray.AddRange(midResult);
                outResultArray.AddRange(outResult);
                outResult = outResultArray.ToArray();

                midResult = null;
            }

            // The reply is whole once its 4-byte header and the body length given in bytes 2-3
            // have arrived; until then the parts are kept.
            if (outResult.Length < 4 || outResult.Length < 4 + BitConverter.ToUInt16(outResult, 2))
            {
                midResult = outResult;
            }
            else 
            {
                // A null result means the packet was rejected. It is then dropped, and the waiting
                // caller times out.
                outResult = this.RemoveWrapper(outResult);

                if (outResult != null)
                {
                    // The lock is needed because GetFromStack pops from caller threads while this
                    // handler runs on the serial port's event thread.
                    lock (Responses)
                    {
                        Responses.Push(outResult);
                    }
                }
            }
        }

        /// <summary>
		/// Connects the instrument
		/// <para>Метод осуществляет настройку COM-порта и инициализирует его открытие.</para>
		/// </summary>
		/// <param name="connectionProperties">The XML node that contains the connection properties</param>
        private void ConnectToPort(System.Xml.XmlDocument connectionProperties)
        {
            // All settings are read from the attributes of the document's last child. A missing
            // attribute throws NullReferenceException before the port is touched.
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

            // deviceType becomes the first byte of every outgoing packet, so it has to be set
            // before any send.
            deviceType = byte.Parse(connectionProperties.LastChild.Attributes["DEVICETYPE"].Value);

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
                // Values that are not recognised leave StopBits at whatever it was before.
                default:
                    break;
            }


            port.ReadTimeout = 1000;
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
                throw new ConnectException(CommunicationStatus.PORT_CLOSED);

            this.FireOnConnectedEvent(this, new EventArgs());
        }


        #region TTMedia implementation
        /// <summary>
		/// Connects the communication
		/// </summary>
		public override void Connect(System.Xml.XmlDocument connectionProperties)
        {
            ConnectToPort(connectionProperties);
        }

        /// <summary>
		/// Disconnects the communication
		/// </summary>
		public override void Disconnect()
        {
            if (port.IsOpen)
            {
                try
                {
                    // Errors on close are swallowed so that the disconnected event always fires.
                    port.Close();
                }
                catch 
                { 
                    // Ничего не делаем, функция должна выкинуть ссылку на порт в любом случае
                }
            }

            this.FireOnDisconnectedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Polls every WaitPause (10 ms) for up to WaitTimeOut (2000 ms). It returns null on
        /// timeout rather than throwing, so the timeout argument passed by callers has no effect
        /// here.
        /// </summary>
        private byte[] GetFromStack()
        {
            DateTime now = DateTime.Now;
            byte[] res = null;

            do
            {
                lock (Responses)
                {
                    if (Responses.Count > 0)
                        res = Responses.Pop();
                }

                if (res != null) break;

                System.Threading.Thread.Sleep(WaitPause);
            }
            while ((DateTime.Now - now).TotalMilliseconds < WaitTimeOut);

            return res;
        }

        /// <summary>
        /// A reply, or a part of one, that came after an earlier command timed out is not the
        /// answer to the command about to be sent.
        /// </summary>
        private void DropStaleReplies()
        {
            lock (Responses)
            {
                Responses.Clear();
                midResult = null;
            }
        }

        /// <summary>
		/// Sends the command
		/// </summary>
		/// <param name="command">The command to send</param>
		/// <param name="timeout">The time to wait for a response</param>
		/// <returns>The instrument's response</returns>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            byte[] cmd;

            try
            {
                cmd = PutWrapper(command);
                DropStaleReplies();
                // Write and read have separate try blocks so callers can tell a send failure
                // (WriteException) apart from a receive failure (ReadException).
                port.Write(cmd, 0, cmd.Length);
            }
            catch (Exception e)
            {
                throw new WriteException(e);
            }

            try
            {
                return GetFromStack();
            }
            catch (Exception e)
            {
                throw new ReadException(e);
            }
        }

        /// <summary>
		/// Sends the command
		/// </summary>
		/// <param name="command">The command to send</param>
        public override void SendCommandNoResponse(byte[] command)
        {
            try
            {
                byte[] cmd = PutWrapper(command);
                port.Write(cmd, 0, cmd.Length);
            }
            catch (Exception e)
            {
                throw new WriteException(e);
            }
        }

        /// <summary>
		/// Reads the result
		/// </summary>
		/// <param name="timeout">The time to wait for a response</param>
		/// <returns>The instrument's response</returns>
		public override byte[] JustReadResult(int timeout)
        {
            byte[] res = null;

            try
            {
                res = GetFromStack();
            }
            catch (Exception e)
            {
                throw new ReadException(e);
            }

            return res;
        }

        /// <summary>
		/// Sends the command
		/// </summary>
		/// <param name="command">The command to send</param>
		/// <param name="timeout">The time to wait for a response</param>
        public override void JustSendCommand(byte[] command, int timeout)
        {
            try
            {
                byte[] cmd = PutWrapper(command);
                DropStaleReplies();
                port.Write(cmd, 0, cmd.Length);
            }
            catch (Exception e)
            {
                throw new WriteException(e);
            }

            this.FireOnSentEvent(this, new EventArgs());
        }



        /// <summary>
        /// Оборачивает данные, создавая посылку
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private byte[] PutWrapper(byte[] command)
        {
            List<byte> res = new List<byte>();
            res.Add(deviceType);
            // Convert.ToInt16 throws OverflowException for payloads over 32767 bytes. BitConverter
            // gives the length in the machine's byte order, which is little-endian on x86. For
            // example, 5 bytes becomes 05 00.
            res.AddRange(BitConverter.GetBytes(Convert.ToInt16(command.Length)));
            res.AddRange(command);


            return res.ToArray();
        }


        /// <summary>
        /// Извлекает полезные данные из посылки
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private byte[] RemoveWrapper(byte[] command)
        {
            int i;
            if (command.Length < 2 )
                return null;

            // Only packets whose second byte is zero are accepted. That is the high length byte on
            // send, while its meaning on receive is not established by this code. Otherwise the
            // packet is discarded.
            if ( command[1] != 0)
                return null;

            List<byte> res = new List<byte>();

            // The first 4 bytes are skipped as the header, while PutWrapper writes only a 3-byte
            // header. A 4-byte packet yields an empty array, not null.
            for (i = 4; i < command.Length; i++)
            {
                res.Add(command[i]);
            }
            return res.ToArray();
        }



        /// <summary>
		/// A value indicating whether the communication was connected
		/// </summary>
		public override bool IsConnected
        {
            get
            {
                if (port != null)
                    return port.IsOpen;
                else
                    return false;
            }
        }
        #endregion
    }
}
