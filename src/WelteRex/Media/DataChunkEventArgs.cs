using System;

namespace WelteRex.Media
{
	/// <summary>
	/// Event args for data chunk event.
	/// Contains all data about EIS message.
	/// </summary>
	public class DataChunkEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataChunkEventArgs"/> class.
		/// </summary>
		/// <param name="readBuffer">The buffer the reader fills.</param>
		public DataChunkEventArgs(byte[] readBuffer) {
			// USB.JustReadResult returns exactly FinalCommandLength bytes. A subscriber must set
			// it before setting CancelRead, or the result is empty.
			this.FinalCommandLength = 0;
			this.ReadBytes = 0;
			// The reader fills this same array, so bytes past ReadBytes are not yet valid.
			this.ReadBuffer  = readBuffer;
			this.CancelRead = false;
		}
		/// <summary>
		/// The final length of executed command
		/// </summary>
		public int FinalCommandLength;
		/// <summary>
		/// Set this event to true to finish reading before EIS message end
		/// </summary>
		public bool CancelRead;
		/// <summary>
		/// The number of bytes are read at the moment
		/// </summary>
		public int ReadBytes;
		/// <summary>
		/// The read buffer byte array
		/// </summary>
		public byte[] ReadBuffer;
	}
	/// <summary>
	/// Connection exception class
	/// </summary>
	public class ConnectException : Exception
	{
		/// <summary>
		/// The status
		/// </summary>
		public CommunicationStatus Status;
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		public ConnectException() {
			// Constructors given no status use CONNECT_ERROR.
			this.Status = CommunicationStatus.CONNECT_ERROR;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public ConnectException(string message) : base(message) {
			this.Status = CommunicationStatus.CONNECT_ERROR;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="status">The status.</param>
		public ConnectException(string message, CommunicationStatus status) : base(message) {
			this.Status = status;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public ConnectException(Exception ex) : base(ex.Message,ex) {
			this.Status = CommunicationStatus.CONNECT_ERROR;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <param name="status">The status.</param>
		public ConnectException(Exception ex, CommunicationStatus status) : base(ex.Message,ex) {
			this.Status = status;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		/// <param name="status">The status.</param>
		public ConnectException(CommunicationStatus status) : base(status.ToString()) {
			// The message is the status name, for example "TIMEOUT".
			this.Status = status;
		}
	}
}
