/*
 * Exception for an invalid answer; the wrapping constructor reuses the inner exception's message.
 */
using System;

namespace WelteRex.Media
{
	public class InvalidAnswerException : Exception
	{
		public InvalidAnswerException()
			: base()
		{
		}

		public InvalidAnswerException(string message)
			: base(message)
		{

		}

		public InvalidAnswerException(Exception ex)
			: base(ex.Message, ex)
		{

		}

	}
}
