using System;

namespace WelteRex.Media
{
    public class PanelIsInLocalSessionException : Exception
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the PanelIsInLocalSessionException class.
        /// </summary>
        /// <seealso cref="System.Exception"/>
        public PanelIsInLocalSessionException()
            : base()
        {
        }
        /// <summary>
        /// Initializes a new instance of the PanelIsInLocalSessionException class with a message.
        /// </summary>
        /// <seealso cref="System.Exception"/>
        /// <param name="message">A message about the exception.</param>
        public PanelIsInLocalSessionException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception's message is reused and the exception itself is kept as
        /// InnerException. A null argument fails when ex.Message is read.
        /// </summary>
        public PanelIsInLocalSessionException(Exception ex)
            :base(ex.Message, ex)
        {
        }
        #endregion Constructors
    }
}
