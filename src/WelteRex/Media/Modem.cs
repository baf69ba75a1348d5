using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Xml;
using System.Text.RegularExpressions;

using log4net;
using log4net.Config;
namespace WelteRex.Media
{
	/// <summary>
	/// Summary description for Modem.
	/// </summary>
	public class Modem : TTMedia
	{
		/// <summary>
		/// The logger
		/// </summary>
		private ILog logger = LogManager.GetLogger(typeof(Modem));

		/// <summary>
		/// The xml_conf
		/// </summary>
		protected XmlDocument xml_conf = new XmlDocument();

		/// <summary>
		/// Timeout to wait before connection. Used in connection procedure
		/// </summary>
		private int Connect_TimeOut_mSec = 100000;
		/// <summary>
		/// Timeout to wait for response from IRIS. Used in ReadResult
		/// </summary>
		private int Receive_TimeOut_mSec = 10000;
		/// <summary>
		/// If repeating is small, for example 1, then IRIS can miss command, it will not send full response
		/// If repeating is 3 ( default parameter) then number of repeating is Receive_Repeat_Count*Receive_TimeOut_mSec 
		/// when no response from IRIS. 
		/// In the middle of this repeating count IRIS can read command
		/// Increase this parameter if you have timeout without any reason.
		/// </summary>
		private int Receive_Repeat_Count = 3;
		/// <summary>
		/// Length of receive buffer. 
		/// Increase this parameter if you have timeout without reason and TT message if greater then 4096 byte (for Modem)
		/// </summary>
		private int RECEIVE_BUF_LEN = 4096;
		/// <summary>
		/// if true then WelteRex logging of all actions with Modem is ON
		/// </summary>
		private bool _DebugLog = true;
		/// <summary>
		/// Modem init string
		/// </summary>
		private string modem_init_string = "ATE1M1X3V1S10=255L0";
		/// <summary>
		/// Connect string
		/// </summary>
		private string modem_connect_string = "CONNECT";
		/// <summary>
		/// Sleep time between send and receive.
		/// AT+SDCMD documents recommend 100 ms. In confguration file RECOMMENDED value is 200 ms, so probably this is
		/// compromise between modem quality and IRIS speed
		/// </summary>
		private int sleep_between_send_and_receive = 200;
		/// <summary>
		/// Sleep time between receive and send
		/// </summary>
		private int sleep_between_receive_and_send = 200;

		/// <summary>
		/// Guards connectState and response, which port_DataReceived also uses
		/// </summary>
		private object connectStateLock = new object();
		/// <summary>
		/// The response from modem
		/// </summary>
		private string response = "";
		/// <summary>
		/// The is connected
		/// </summary>
		private bool isConnected = false;
		/// <summary>
		/// 1 when the connect string was received from the modem, otherwise 0
		/// </summary>
		private int connectState;

		/// <summary>
		/// The port
		/// </summary>
		protected SerialPort port;

		/// <summary>
		/// Initializes a new instance of the <see cref="Modem"/> class.
		/// </summary>
		public Modem()
		{
			InitializeSerialPort();
		}

		/// <summary>
		/// Initializes the serial port.
		/// </summary>
		private void InitializeSerialPort() {
			port = new SerialPort();
			// Settings come from config\modem_config.xml beside the executable. Every ELEMENT read
			// here except DEBUG_LOG must exist with a VALUE attribute, or SelectSingleNode returns
			// null and the constructor throws NullReferenceException.
			string pathToExe = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			string configPath = pathToExe + @"\config\modem_config.xml";
			this.xml_conf.LoadXml(File.ReadAllText(configPath));
			this.Connect_TimeOut_mSec = Convert.ToInt32(
				this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='CONNECT_TIMEOUT_MSECONDS']").Attributes[@"VALUE"].Value);
			this.Receive_TimeOut_mSec = Convert.ToInt32(
				this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='RECEIVE_TIMEOUT_MSECONDS']").Attributes[@"VALUE"].Value);
			this.Receive_Repeat_Count = Convert.ToInt32(
				this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='RECEIVE_REPEAT_COUNT']").Attributes[@"VALUE"].Value);
			this.RECEIVE_BUF_LEN = Convert.ToInt32(
				this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='RECEIVE_BUF_LEN']").Attributes[@"VALUE"].Value);
			XmlNode debugLogNode = this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='DEBUG_LOG']");
			if (debugLogNode != null) {
				XmlAttribute valueAttribute = debugLogNode.Attributes[@"VALUE"];
				if (valueAttribute != null) {
					// The comparison ignores case, so "true" and "True" both turn logging on and
					// any other value turns it off.
					_DebugLog = (valueAttribute.Value.ToUpper()=="TRUE");
				}
			}
			
			// InitializeModem replaces this with INITSTRING from the connection properties, so
			// this value only holds until a connect.
			this.modem_init_string = this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='INIT_STRING']").Attributes[@"VALUE"].Value;
			this.sleep_between_send_and_receive = Convert.ToInt32(
				this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='SLEEP_BETWEEN_SEND_AND_RECEIVE']").Attributes[@"VALUE"].Value);
			this.sleep_between_receive_and_send = Convert.ToInt32(
				this.xml_conf.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='SLEEP_BETWEEN_RECEIVE_AND_SEND']").Attributes[@"VALUE"].Value);
		}

		/// <summary>
		/// Logs the modem TX and RX data if _DebugLog is true
		/// </summary>
		/// <param name="s">The s.</param>
		private void LogData(string s) {
			if (_DebugLog == true) {
				logger.Debug(s);
			}
		}
			
		/// <summary>
		/// Handles the DataReceived event of the port control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.IO.Ports.SerialDataReceivedEventArgs"/> instance containing the event data.</param>
		private void port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e) {
			try {
				
				lock(this.connectStateLock)
				{
					bool connected = (this.connectState == 1);
					if (connected) 
					{
						return;
					}
					this.response += this.port.ReadExisting();			
					LogData("Read from modem: '" + this.response + "'");
					LogData("Waiting for 'CONNECT'");
					connected = this.response.Contains(modem_connect_string);
					if (connected)
					{
						LogData("Connect received!");
						this.connectState = 1;
					}
				}
			} catch (Exception ex)  {
				logger.Error(ex.ToString());
				System.Windows.Forms.MessageBox.Show("", 
					ex.Message,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error,
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			} 
		}

		/// <summary>
		/// Connects to port.
		/// </summary>
		/// <param name="connectionProperties">The connection properties.</param>
		private void ConnectToPort(XmlDocument connectionProperties) {
			// All port settings are read from attributes of the last child node of the connection
			// document.
			this.port.PortName = connectionProperties.LastChild.Attributes[@"COM"].Value;
			if (connectionProperties.LastChild.Attributes[@"PARITY"] == null) {
				this.port.Parity = System.IO.Ports.Parity.None;
			} else {
				// Unknown parity names fall back to None.
				switch (connectionProperties.LastChild.Attributes[@"PARITY"].Value) {
					case "Space":
						this.port.Parity = System.IO.Ports.Parity.Space;
						break;
					case "None":
						this.port.Parity = System.IO.Ports.Parity.None;
						break;
					case "Odd":
						this.port.Parity = System.IO.Ports.Parity.Odd;
						break;
					case "Even":
						this.port.Parity = System.IO.Ports.Parity.Even;
						break;
					case "Mark":
						this.port.Parity = System.IO.Ports.Parity.Mark;
						break;
					default:
						this.port.Parity = System.IO.Ports.Parity.None;
						break;
				}
			}
			this.port.DtrEnable = true;
			this.port.RtsEnable = true;
			// WriteLine ends each AT command with a carriage return only.
			this.port.NewLine = "\r";
			this.port.BaudRate = Convert.ToInt32(connectionProperties.LastChild.Attributes[@"BAUDRATE"].Value);
			this.port.DataBits = Convert.ToInt32(connectionProperties.LastChild.Attributes[@"DATABITS"].Value);
			if (connectionProperties.LastChild.Attributes[@"STOPBITS"] != null) {
				// Other stop-bit strings leave the port's current StopBits unchanged.
				switch (connectionProperties.LastChild.Attributes[@"STOPBITS"].Value) {
					case "0":
						this.port.StopBits = System.IO.Ports.StopBits.None;
						break;
					case "1":
						this.port.StopBits = System.IO.Ports.StopBits.One;
						break;
					case "1.5":
						this.port.StopBits = System.IO.Ports.StopBits.OnePointFive;
						break;
					case "2":
						this.port.StopBits = System.IO.Ports.StopBits.Two;
						break;
				}
			}
			// Reads wait at most one second and writes wait without limit here; SendCommand2 later
			// sets both to 10 s.
			this.port.ReadTimeout = 1000;
			this.port.WriteTimeout = -1;
			this.isConnected = false;
			try {
				this.port.Open();
			} catch (Exception ex) {
				// A failed Open closes the port and rethrows as ConnectException, so callers
				// handle one exception type.
				try {
					this.port.Close();
				} catch {}
				throw new ConnectException(ex);
			}
			if (!this.port.IsOpen) {
				throw new ConnectException(CommunicationStatus.PORT_CLOSED);
			}
			this.isConnected = true;
		}

		/// <summary>
		/// Initializes the modem.
		/// </summary>
		/// <param name="connectionProperties">The connection properties.</param>
		protected void InitializeModem(XmlDocument connectionProperties) {
			// Order matters: the connect state and response text are cleared before the port
			// opens. The port gets one second to settle before the init string and one second
			// after it.
			Console.WriteLine("InitializeModem");
			this.isConnected = false;
			lock(this.connectStateLock) {
				this.connectState = 0;
			}
			this.response = string.Empty;
			this.modem_init_string = connectionProperties.LastChild.Attributes[@"INITSTRING"].Value;
			lock(this.connectStateLock) {
				this.response = "";
			}
			ConnectToPort(connectionProperties);
			Thread.Sleep(1000);
			//Try to initialize modem
			this.port.WriteLine(this.modem_init_string);
			LogData("Write: " + this.modem_init_string);
			Thread.Sleep(1000);
		}

		/// <summary>
		/// Picks up.
		/// </summary>
		protected void PickUp() {
			// ATH1 takes the line off-hook, and the pause gives the modem time before dialing.
			LogData("Write: ATH1");
			this.port.WriteLine("ATH1");
			Thread.Sleep(1000);
		}

		/// <summary>
		/// Waits for connect.
		/// </summary>
		protected void WaitForConnect() {
			LogData("WaitForConnect: begin");
			// Polls once a second until the connect string appears or Connect_TimeOut_mSec passes.
			// With 100000 ms that is about 100 polls. Text is accumulated across reads, so a
			// CONNECT split between two reads is still found.
			DateTime timeFrom = DateTime.Now;
			StringBuilder response = new StringBuilder();
			bool connected;
				do {
					connected = false;
					int numBytesRead = this.port.BytesToRead;
					if (numBytesRead > 0) {
						string s = this.port.ReadExisting();
						if (!string.IsNullOrEmpty(s)) {
							response.Append(s);
							connected = response.ToString().Contains(this.modem_connect_string);							
							if (connected) {
								LogData("Connect received!");
								this.connectState = 1;
							}
						}
					}
					Thread.Sleep(1000);
					// connectState is read under the lock because port_DataReceived also writes
					// it.
					lock(this.connectStateLock)
					{
						connected = (this.connectState == 1);
					}
					if (connected) {
						this.FireOnConnectedEvent(this, new EventArgs());
						break;
					}
				} while ((DateTime.Now - timeFrom).TotalMilliseconds <= this.Connect_TimeOut_mSec);
			// On timeout the port is closed before throwing, so the next connect opens it fresh.
			if (!connected) {
				LogData("WaitForConnect: timeout");
				try {
					this.port.Close();
				} catch {}
				throw new ConnectException(CommunicationStatus.TIMEOUT);
			}
			this.isConnected = true;
			LogData("WaitForConnect: connected");
		}

		/// <summary>
		/// Connects the callback.
		/// </summary>
		/// <param name="connectionProperties">The connection properties.</param>
		public void ConnectCallback(XmlDocument connectionProperties) {			
			// No dial string is sent here. It hangs up any current call, reloads the config,
			// initializes the modem and then only waits for CONNECT.
			Console.WriteLine("ConnectCallback");
			Disconnect();
			Thread.Sleep(1000);
			// This creates a new SerialPort, so the port closed by Disconnect is not reused.
			InitializeSerialPort();
			InitializeModem(connectionProperties);
			this.WaitForConnect();
		}

		/// <summary>
		/// Connects the specified connection properties.
		/// </summary>
		/// <param name="connectionProperties">The connection properties.</param>
		public override void Connect(XmlDocument connectionProperties) {
			// Sequence: initialize, go off-hook, dial the MYNUMBER attribute, then block until
			// CONNECT or timeout.
			InitializeModem(connectionProperties);
			PickUp();
			String phoneNumber = connectionProperties.LastChild.Attributes[@"MYNUMBER"].Value;
			this.port.WriteLine("ATDTt" + phoneNumber);
			LogData("Write: ATDTt" + phoneNumber);
			WaitForConnect();
		}

		/// <summary>
		/// Disconnects this instance.
		/// </summary>
		public override void Disconnect() {
			Console.WriteLine("Disconnect");
			if (this.port.IsOpen == true) {
				Console.WriteLine("Disconnect: open port, closing");
				
				// +++ switches the modem from data to command mode, and the one-second pauses give
				// it time before ATH hangs up. The port is closed even when these writes fail.
				try {
					this.port.Write("+++");
					Thread.Sleep(1000);
					this.port.WriteLine("ATH");
					Thread.Sleep(1000);
				} finally {
					try {
						this.port.Close();
					} catch {}
				}
			}
			// This is raised even when the port was already closed.
			FireOnDisconnectedEvent(this, new EventArgs());
		}

		/// <summary>
		/// Displays the array.
		/// </summary>
		/// <param name="buf">The buf.</param>
		/// <returns></returns>
		public string DisplayArray(byte[] buf) {
			string temp = "";
			for (int i = 0;i < buf.Length;i++) {
				temp = temp + Convert.ToString(buf[i],16) + "; ";
			}
			return temp;
		}

		/// <summary>
		/// Displays the array.
		/// </summary>
		/// <param name="buf">The buf.</param>
		/// <param name="len">The len.</param>
		/// <returns></returns>
		public string DisplayArray(byte[] buf, int len) {
			string temp = "";
			// At most len bytes are printed and never past the array end. Bytes are hex without
			// padding, so 0x0A prints as "a; ".
			for (int i = 0;((i<buf.Length)&&(i<len));i++) {
				temp = temp + Convert.ToString(buf[i],16) + "; ";
			}
			return temp;
		}

		/// <summary>
		/// Reads the result.
		/// </summary>
		/// <param name="flag">if set to <c>true</c> [flag].</param>
		/// <returns></returns>
		private byte[] ReadResult(ref bool flag) {
			bool flag_ok = true;
			int bytesRead = 0;
			int buf_position = 0;
			byte[] buf = new byte[this.RECEIVE_BUF_LEN];
			string flag_string = "";
			int index_begin_of_message = flag_string.IndexOf("0xaa0x55");
			int index_end_of_message = flag_string.IndexOf("0xaa0x03");
			DateTime timeStart, timeFinish;
			timeStart = DateTime.Now;
			while ((index_begin_of_message < 0) || (index_end_of_message < 0) || (index_begin_of_message >= index_end_of_message)) {
				// First condition - finish reading if we have end of EIS message		
				if (index_end_of_message > 0) 
				{
					// if end of message and no begin of message - trying again					
					return null;
				} 
				System.Threading.Thread.Sleep(2);
				bytesRead = this.port.BytesToRead;
				timeFinish = DateTime.Now;
				TimeSpan timeDiff = timeFinish - timeStart;
				// Second condition - timeout processing
				if (timeDiff.TotalMilliseconds > Receive_TimeOut_mSec) {
					// If timeout exit from cycle
					flag_ok = false;
					break;
				}
				if (bytesRead > 0) 
				{
					this.port.Read(buf, buf_position, bytesRead);
					for (int i = buf_position;i < buf_position + bytesRead;i++) 
					{
						string s = Convert.ToString(buf[i],16);
						if (s.Length < 2) 
						{
							s = "0" + s;
						}
						s = "0x" + s;
						flag_string += s;
					}
					buf_position += bytesRead;
				} 
				index_begin_of_message = flag_string.IndexOf("0xaa0x55");
				if (index_begin_of_message != -1) {
					Match m = Regex.Match(flag_string, @"((0xaa)+)0x03$");
					if (m.Success) {
						if (m.Groups[1].Length / 4 % 2 == 1) {
							index_end_of_message = flag_string.LastIndexOf("0xaa0x03");
						}
					}
				} else {
					if (buf_position > (RECEIVE_BUF_LEN-1)) {
						//Buffer is in overrun state
						flag_ok = false;
						break;
					}
				}
			}
			byte[] buf_result;
			if (flag_ok) {
				int num = (index_end_of_message+8-index_begin_of_message)/4;
				buf_result = new byte[num];
				for (int i=0; i< num;i++) {
					buf_result[i] = buf[(index_begin_of_message/4) + i];
				}
			} else {
				byte[] received = new byte[buf_position];
				Array.Copy(buf,received,buf_position);
				LogData("timeout : buffer = " +  this.DisplayArray(received) + "\n");
				buf_result = null;
			}
			return buf_result;
		}
		/// <summary>
		/// Sends the command2.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public byte[] SendCommand2(byte[] command, int timeout) {
			// Write errors surface as WriteException. Read errors, including TimeoutException from
			// the 10 s read timeout, surface as ReadException.
			this.port.ReadTimeout = 10000;
			this.port.WriteTimeout = 10000;
			LogData("send = " +  this.DisplayArray(command) + "\n");
			try {
				this.port.Write(command,0,command.Length);
			} catch (Exception ex) {
				
				throw new WriteException(ex);
			}
			// A timeout of 0 means no pause. Any other value is a fixed delay before reading, not
			// a limit on the read.
			if (timeout != 0) {
				Thread.Sleep(timeout);				
			}
			byte[] response = new byte[4096];
			try {
				return ReadResult(response);
			} catch (Exception ex) {
				
				throw new ReadException(ex);
			}
		}

		/// <summary>
		/// Reads the result.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		private byte[] ReadResult(byte[] response) {
			// With a chunk subscriber the reply is read in steps of up to 8 bytes with progress
			// events. Otherwise a single Read returns what has arrived.
			if (this.IsReadDataChunkSuported) {								
				return this.ReadChunkDataResult(response);
			} else {
				return this.ReadWholeResult(response);
			}
		}
		/// <summary>
		/// Reads the chunk data result.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		private byte[] ReadChunkDataResult(byte[] response) {			

			int respLength = response.Length;
			int count = 0; // The number bytes we read in port.Read fuction
			int n; // How many bytes were read in the current iteration
			DataChunkEventArgs evtArgs = new DataChunkEventArgs(response);
			// Stops when the 4096-byte buffer is full, when a subscriber sets CancelRead, or when
			// Read returns 0. Each step sleeps first, so 64 bytes at 200 ms take at least 8 steps,
			// about 1.6 s.
			while (count < respLength && !evtArgs.CancelRead) {				
				Thread.Sleep(this.sleep_between_send_and_receive);
				// Read waits for at least one byte or throws TimeoutException after ReadTimeout,
				// and it may return fewer than 8; it never reads past the buffer's end.
				n = this.port.Read(response, count, Math.Min(8, respLength - count));
				count += n;				
				if (n == 0) {					
					break;
				}
				evtArgs.ReadBytes = count;
				// The subscriber sees the shared buffer and the running count, and ends the frame
				// through CancelRead.
				this.FireOnReadDataChunkEvent(evtArgs);
				LogData("read bytes8 = " + this.DisplayArray(response, count) + "\n"); 
			}
			// null means nothing was received.
			if (count == 0) {				
				return null;
			} else {
				byte[] buff = new byte[count];
				Buffer.BlockCopy(response, 0, buff, 0, buff.Length);				
				// OnSent is raised after the response is read, not after the write.
				this.FireOnSentEvent(this, new EventArgs());
				return buff;
			}
			
		}
		/// <summary>
		/// Reads the whole result.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		private byte[] ReadWholeResult(byte[] response) {
			// Returns only the bytes already buffered when Read is called, at least one.
			int n = this.port.Read(response, 0, response.Length);
			if (n == 0) {				
				return null;
			} else {
				byte[] buff = new byte[n];
				Array.Copy(response,0,buff,0,n);			
				this.FireOnSentEvent(this, new EventArgs());
				return buff;
			}
		}
		/// <summary>
		/// Sends the command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public override byte[] SendCommand(byte[] command, int timeout)
		{
			return this.SendCommand2(command, timeout);
		}

		/// <summary>
		/// Sends the command no response.
		/// </summary>
		/// <param name="command">The command.</param>
		public override void SendCommandNoResponse(byte[] command) {
			try {
				this.port.Write(command,0,command.Length);
			} catch (Exception ex) {
				// A failed write closes the port, so IsConnected becomes false afterwards.
				try {
					this.port.Close();
				} catch {}
				throw new WriteException(ex);
			}
		}
		#region Not used
		/// <summary>
		/// Justs the read result.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <returns></returns>
		public override byte[] JustReadResult(int timeout) {
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Justs the send command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="timeout">The timeout.</param>
		public override void JustSendCommand(byte[] command, int timeout) {
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
		/// <summary>
		/// Gets a value indicating whether this instance is connected.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is connected; otherwise, <c>false</c>.
		/// </value>
		public override bool IsConnected {
			get {
				// Needs both an open port and the isConnected flag. ConnectToPort and
				// WaitForConnect set the flag, and InitializeModem clears it.
				return (this.port == null)?false:(this.port.IsOpen && this.isConnected);
			}
		}
	}
}
