using log4net;
using System;
using System.IO.Ports;
using System.Xml;
using System.Threading;

namespace WelteRex.Media
{
	/// <summary>
	/// This class is a concrete type of TTMedia and it implements module 
	/// component functionality for RS232 media type.
	/// </summary>
	public class RS232 : TTMedia
	{
		#region Constructors, destructors, finalizers
		/// <summary>
		/// Initializes a new instance of the RS232 class.
		/// </summary>
		public RS232()
		{            
			logger = LogManager.GetLogger(GetType());

			port = new SerialPort();            
			port.ReadTimeout = 2000;
			port.WriteTimeout = SerialPort.InfiniteTimeout;
		}
		#endregion
		#region Public members

		/// <summary>
		/// Gets serial port
		/// </summary>
		public SerialPort Port
		{
			get { return port; }
		}
		#endregion
		#region Private and protected members
		private log4net.ILog logger;
		/// <summary>
		/// We create an instance of ITU-T V.24 serial interface 
		/// </summary>
		protected SerialPort port;
		/// <summary>
		/// Connects module component via COM port to PBX
		/// </summary> 
		/// <param name="connectionProperties">Serial connection configuration parameters</param>
		private void ConnectToPort(XmlDocument connectionProperties)
		{
			port.PortName = connectionProperties.LastChild.Attributes["COM"].Value;

			// Unknown or misspelt parity values fall back to None.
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
			port.RtsEnable = false;
			port.BaudRate = Convert.ToInt32(connectionProperties.LastChild.Attributes["BAUDRATE"].Value);
			port.DataBits = Convert.ToInt32(connectionProperties.LastChild.Attributes["DATABITS"].Value);

			// Any other stop-bits value keeps the port's current setting. StopBits.None is
			// rejected by SerialPort.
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
			// The timeouts are set again here as well as in the constructor, so each connect
			// starts with a two second read timeout.
			port.ReadTimeout = 2000;
			port.WriteTimeout = SerialPort.InfiniteTimeout;

			try
			{
				port.Open();
			}
			catch (Exception ex)
			{
				// Open failures such as a missing or busy port are wrapped so callers only need to
				// catch ConnectException.
				throw new ConnectException(ex);
			}
			if (port.IsOpen == false)
			{
				throw new ConnectException(CommunicationStatus.PORT_CLOSED);
			}
			FireOnConnectedEvent(this, new System.EventArgs());
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Connect to local PBX
		/// </summary>
		/// <param name="connectionProperties">Serial connection configuration parameters</param>
		/// <exception cref="ConnectException">Thrown when build-in port.Open() method rises an error</exception>
		public override void Connect(XmlDocument connectionProperties)
		{
			ConnectToPort(connectionProperties);
		}        
		/// <summary>
		/// Disconnects the module from remote PBX. 
		/// </summary> 
		public override void Disconnect()
		{
			// Close is skipped on a closed port, and the disconnected event is raised either way.
			if (port.IsOpen == true)
			{
				port.Close();
			}
			FireOnDisconnectedEvent(this, new System.EventArgs());
		}
		private byte[] ReadResult(byte[] response)
		{
			if (IsReadDataChunkSuported)
			{
				return ReadChunkDataResult(response);
			}
			else
			{
				return ReadWholeResult(response);
			}
		}
		private byte[] ReadChunkDataResult(byte[] response)
		{
			int resultLength = response.Length;
			int numberOfBytesRead = 0;
			int numberOfBytes = 0;
			DataChunkEventArgs dea = new DataChunkEventArgs(response);
			while (numberOfBytesRead < resultLength)
			{
				// CancelRead is checked before each read, so a handler can stop the loop after the
				// chunk it was just told about.
				if (dea.CancelRead) break;
				// Reads at most 8 bytes per call so a chunk event can report progress often. A
				// read that times out throws TimeoutException rather than returning zero.
				numberOfBytes = port.Read(response, numberOfBytesRead, Math.Min(8, resultLength - numberOfBytesRead));
				numberOfBytesRead += numberOfBytes;
				// Zero bytes means nothing more arrived, so the loop stops with the bytes read so
				// far.
				if (numberOfBytes == 0) break;
				dea.ReadBytes = numberOfBytesRead;
				FireOnReadDataChunkEvent(dea);
			}
			if (numberOfBytesRead == 0)
			{
				// Null, not an empty array, tells the caller that nothing was read.
				return null;
			}
			byte[] result = new byte[numberOfBytesRead];
			System.Buffer.BlockCopy(response, 0, result, 0, result.Length);
			// This fires the sent event after a reply has been read, not after the write.
			FireOnSentEvent(this, new System.EventArgs());
			return result;
		}
		private byte[] ReadWholeResult(byte[] response)
		{
			// A single Read returns whatever is buffered, up to 4096 bytes, so a reply that is
			// still arriving comes back cut short.
			int numberOfBytesRead = port.Read(response, 0, response.Length);
			if (numberOfBytesRead == 0)
			{
				return null;
			}
			byte[] result = new byte[numberOfBytesRead];
			Array.Copy(response, 0, result, 0, numberOfBytesRead);
			FireOnSentEvent(this, new System.EventArgs());
			return result;
		}
		/// <summary>
		/// This method simulates remote SET/REPLY command exchange.
		/// </summary> 
		/// <param name="command">ECMA-322 command type Byte[] request.</param>
		/// <returns>ECMA-322 command type Byte[] reply.</returns>
		/// <exception cref="WriteException">Thrown when build-in port.Write() method rises an error</exception>
		/// <exception cref="ReadException">Thrown when build-in port.Read() method rises an error</exception>
		public override byte[] SendCommand(byte[] command, int timeout)
		{
			try
			{
				port.Write(command, 0, command.Length);
			}
			catch (Exception ex)
			{
				throw new WriteException(ex);
			}
			if (timeout != 0)
			{
				// The wait gives the panel time to reply before reading. A timeout of zero reads
				// at once.
				Thread.Sleep(timeout);
			}
			// 4096 bytes is the largest reply one call can return. Anything longer stays in the
			// port buffer for the next read.
			byte[] response = new byte[4096];
			try
			{
				return ReadResult(response);
			}
			catch (TimeoutException)
			{
				// A read timeout is rethrown as a plain TimeoutException so it is not wrapped as a
				// ReadException. The original stack trace is lost.
				throw new TimeoutException();
			}
			catch (Exception ex)
			{
				throw new ReadException(ex);
			}
		}
		/// <summary>
		/// This method sends SET command without reading response byte array.
		/// It is used by device emulator where if no response if expected,
		/// this is more suitable handling the call.
		/// </summary> 
		/// <param name="command">ECMA-322 command type Byte[] request.</param>
		/// <exception cref="WriteException">Thrown when build-in port.Write() method rises an error</exception>
		public override void SendCommandNoResponse(byte[] command)
		{
			try
			{
				port.Write(command, 0, command.Length);
			}
			catch (Exception ex)
			{
				throw new WriteException(ex);
			}
		}

		public override byte[] JustReadResult(int timeout)
		{
			byte[] response = new byte[4096];

			Thread.Sleep(timeout);
			// Unlike SendCommand, this returns an empty array on zero bytes, and read errors are
			// not wrapped.
			int numberOfBytesRead = port.Read(response, 0, response.Length);
			byte[] result = new byte[numberOfBytesRead];
			Array.Copy(response, 0, result, 0, numberOfBytesRead);
			return result;
		}

		public override void JustSendCommand(byte[] command, int timeout)
		{
			Thread.Sleep(timeout);
			try
			{
				port.Write(command, 0, command.Length);
			}
			catch (Exception ex)
			{
				throw new WriteException(ex);
			}
			FireOnSentEvent(this, new System.EventArgs());
		}

		public override bool IsConnected
		{
			get
			{
				return port != null && port.IsOpen;
			}
		}
		#endregion
	}
}
