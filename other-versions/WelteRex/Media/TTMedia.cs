/*
 * Defines the contract every transport implements: connecting from an XML property document,
 * sending commands with or without reading a reply, and listing available media. Subclasses raise
 * the connection, send and chunk events through the protected Fire methods, each of which does
 * nothing when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Xml; 

namespace WelteRex.Media
{
    public abstract class TTMedia
    {
        public abstract bool IsConnected { get; }
        public event EventHandler OnConnected;
        public event EventHandler OnSent;
        public event EventHandler OnDisconnected;
        public event DataChunkEvent OnReadDataChunk;

        public abstract Dictionary<string, string> getMediaList(string param);
        public abstract void Connect(System.Xml.XmlDocument connectionProperties);
        public abstract void Disconnect();
        public abstract byte[] SendCommand(byte[] command, int timeout);
        public abstract void SendCommandNoResponse(byte[] command);
        public abstract void JustSendCommand(byte[] command, int timeout);
        public abstract byte[] JustReadResult(int timeout);
        

        protected virtual void FireOnConnectedEvent(Object sender, EventArgs e)
        {
            if (OnConnected != null) OnConnected(sender, e);
        }

        protected virtual void FireOnSentEvent(Object sender, EventArgs e)
        {
            if (OnSent != null) OnSent(sender, e);
        }

        protected virtual void FireOnDisconnectedEvent(Object sender, EventArgs e)
        {
            if (OnDisconnected != null) OnDisconnected(sender, e);
        }

        protected virtual void FireOnReadDataChunkEvent(DataChunkEventArgs e)
        {
            if (OnReadDataChunk != null) OnReadDataChunk(this, e);
        }

        /// <summary>
        /// Subclasses switch to chunked reading exactly when at least one OnReadDataChunk handler
        /// is attached.
        /// </summary>
        protected bool IsReadDataChunkSuported
        {
            get { return OnReadDataChunk != null; }
        }
    }
}
