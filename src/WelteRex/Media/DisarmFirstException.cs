using System;

namespace WelteRex.Media
{
	/// <summary>
	/// Summary description for DisarmFirstException.
	/// </summary>
	public class DisarmFirstException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DisarmFirstException"/> class.
		/// </summary>
		public DisarmFirstException(){}
		/// <summary>
		/// Initializes a new instance of the <see cref="DisarmFirstException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public DisarmFirstException(string message) : base(message){}
		/// <summary>
		/// Initializes a new instance of the <see cref="DisarmFirstException"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public DisarmFirstException(Exception ex) : base(ex.Message,ex){}
	}
}
