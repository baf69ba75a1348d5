/*
 * Exception for an unusable answer; the wrapping constructor reuses the inner exception's message
 * and keeps it as InnerException.
 */
using System;

namespace WelteRex.Media
{
    public class InvalidAnswerException : Exception
    {
        public InvalidAnswerException() { }

        public InvalidAnswerException(string message)
            : base(message) { }

        public InvalidAnswerException(Exception ex)
            : base(ex.Message, ex) { }
    }
}
