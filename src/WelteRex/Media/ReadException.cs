using System;

namespace WelteRex.Media
{
	/// <summary>
	/// Summary description for ReadException.
	/// </summary>
	public class ReadException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ReadException"/> class.
		/// </summary>
		public ReadException(){}
		/// <summary>
		/// Initializes a new instance of the <see cref="ReadException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public ReadException(string message) : base(message){}
		/// <summary>
		/// Initializes a new instance of the <see cref="ReadException"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public ReadException(Exception ex) : base(ex.Message,ex){}
	}
}
