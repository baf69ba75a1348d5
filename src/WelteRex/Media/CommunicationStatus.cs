namespace WelteRex.Media
{
	/// <summary>
	/// Codifies different errors communication modules can rise.
	/// </summary>
	public enum CommunicationStatus
	{
		/// <summary>
		/// No error.
		/// </summary>
		OK,
		/// <summary>
		/// Some common error like failure of the component code executed.
		/// </summary>
		COMMONERROR, 
		/// <summary>
		/// Errors network timeout and port timeout.
		/// </summary>
		TIMEOUT,
		/// <summary>
		/// Port in serial communication channel has been closed abruptly.
		/// </summary>
		PORT_CLOSED, 
		/// <summary>
		/// Socket in TCP/IP communication channel has been closed abruptly.
		/// </summary>
		SOCKET_CLOSED,
		/// <summary>
		/// General communication modules failure to establish communication 
		/// channel.
		/// </summary>
		CONNECT_ERROR,
		/// <summary>
		/// Error while reading data from I/O channel
		/// </summary>
		READ_ERROR,
		/// <summary>
		/// Error while writing data to I/O channel.
		/// </summary>
		WRITE_ERROR
	};
}
