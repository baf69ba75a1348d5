using System;

namespace WelteRex.Media
{
	/// <summary>
	/// Summary description for WriteException.
	/// </summary>
	public class WriteException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WriteException"/> class.
		/// </summary>
		public WriteException(){}
		/// <summary>
		/// Initializes a new instance of the <see cref="WriteException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public WriteException(string message) : base(message){}
		/// <summary>
		/// Initializes a new instance of the <see cref="WriteException"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public WriteException(Exception ex) : base(ex.Message,ex){}
	}
}
