using System;

namespace WelteRex.Media
{
	/// <summary>
	/// Summary description for ValidationException.
	/// </summary>
	public class ValidationException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationException"/> class.
		/// </summary>
		public ValidationException(){}
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public ValidationException(string message) : base(message){}
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationException"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public ValidationException(Exception ex) : base(ex.Message,ex){}
	}
}
