using System;
using System.Xml;

namespace WelteRex.Media
{
	/// <summary>
	/// Summary description for TTMedia.
	/// </summary>
	public abstract class TTMedia
	{
		/// <summary>
		/// Connect to MMI server
		/// </summary>
		/// <param name="connectionProperties"></param>
		public abstract void Connect(XmlDocument connectionProperties);

		/// <summary>
		/// Disconnects from the device
		/// </summary>
		public abstract void Disconnect();
        

		/// <summary>
		/// Is device connected
		/// </summary>
		public abstract bool IsConnected {get;}
		
        /// <summary>
        /// Sends command
        /// </summary>
        /// <param name="command">Byte array to send</param>
        /// <param name="timeout">How long to wait for response</param>
        /// <returns></returns>
		public abstract byte[] SendCommand(byte[] command, int timeout);
		
        /// <summary>
        /// Sends command. Not wait for response
        /// </summary>
        /// <param name="command">The command.</param>
		public abstract void SendCommandNoResponse(byte[] command);
        
        /// <summary>
        /// Just sends command.
        /// Use JustReadResult after this method to read response.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="timeout">The timeout.</param>
		public abstract void JustSendCommand(byte[] command, int timeout);
        
        /// <summary>
        /// Justs the read result.
        /// Use after JucstSendCommand to read response
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
		public abstract byte[] JustReadResult(int timeout);
        
        /// <summary>
        /// Occurs when [on read data chunk].
        /// </summary>
        public event DataChunkEvent OnReadDataChunk;
        
        /// <summary>
        /// Occurs when [on connected].
        /// </summary>
        public event EventHandler OnConnected;
        
        /// <summary>
        /// Occurs when [on sent].
        /// </summary>
        public event EventHandler OnSent;
        
        /// <summary>
        /// Occurs when [on disconnected].
        /// </summary>
        public event EventHandler OnDisconnected;
        
        /// <summary>
        /// Fires the on connected event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void FireOnConnectedEvent(object sender, EventArgs e) {
            // Handlers run synchronously on the caller's thread before the connect or send method
            // returns.
            if(OnConnected != null) {
                OnConnected(sender, e);
            }
        }
        
        /// <summary>
        /// Fires the on sent event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void FireOnSentEvent(object sender, EventArgs e) {
            if(OnSent != null) {
                OnSent(sender, e);
            }
        }
        
        /// <summary>
        /// Fires the on disconnected event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void FireOnDisconnectedEvent(object sender, EventArgs e) {
            if(OnDisconnected != null) {
                OnDisconnected(sender, e);
            }
        }
        
        /// <summary>
        /// Fires the on read data chunk event.
        /// </summary>
        /// <param name="e">The <see cref="WelteRex.Media.DataChunkEventArgs"/> instance containing the event data.</param>
        protected virtual void FireOnReadDataChunkEvent(DataChunkEventArgs e) {
            // The sender is always this media instance, while the other Fire methods pass their
            // sender argument through.
            if(OnReadDataChunk != null) {
                OnReadDataChunk(this, e);
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is read data chunk suported.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read data chunk suported; otherwise, <c>false</c>.
        /// </value>
        protected bool IsReadDataChunkSuported {
            // Chunked reading is switched on only by having a subscriber. Modem then reads in
            // 8-byte steps, and USB refuses to connect without one, so attach OnReadDataChunk
            // before Connect.
            get { return OnReadDataChunk != null; }
        }
	}
}
