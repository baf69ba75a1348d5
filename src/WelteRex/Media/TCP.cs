using System;
using System.Xml;
using System.Net.Sockets;
using System.Net;
namespace WelteRex.Media
{
    /// <summary>
    /// Summary description for TCP.
    /// </summary>
    public class TCP : TTMedia
    {
        /// <summary>
        /// The sock
        /// </summary>
        private Socket sock;

        /// <summary>
        /// Connect to MMI server
        /// </summary>
        /// <param name="connectionProperties"></param>
        public override void Connect(XmlDocument connectionProperties)
        {
            // HOST must be a literal IPv4 address. No DNS lookup is done, and the socket is
            // created for InterNetwork only.
            string host = connectionProperties.LastChild.Attributes[@"HOST"].Value;
            int port = int.Parse(connectionProperties.LastChild.Attributes[@"PORT"].Value);
            IPAddress hostAddress = null;
            IPAddress.TryParse(host, out hostAddress);
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                IPEndPoint currentHostEP = new IPEndPoint(hostAddress,port);
                sock.Connect(currentHostEP);

            }
            catch (Exception ex)
            {
                // Connect failures, a HOST that is no address among them, are wrapped as
                // ConnectException with status CONNECT_ERROR; the failed socket is closed.
                sock.Close();
                throw new ConnectException(ex);
            }

            if (!sock.Connected)
            {
                throw new ConnectException(CommunicationStatus.SOCKET_CLOSED);
            }

        }

        /// <summary>
        /// Disconnects from the device
        /// </summary>
        public override void Disconnect()
        {
            // After Disconnect(false) the socket cannot be reused, so it is closed; Connect always
            // creates a new one.
            sock.Disconnect(false);
            sock.Close();
            this.FireOnDisconnectedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Displays the array.
        /// </summary>
        /// <param name="buf">The buf.</param>
        /// <returns></returns>
        public string DisplayArray(byte[] buf)
        {
            string temp = "";
            for (int i = 0; i < buf.Length; i++)
            {
                temp = temp + Convert.ToString(buf[i], 16) + "; ";
            }
            return temp;
        }

        /// <summary>
        /// Sends command
        /// </summary>
        /// <param name="command">Byte array to send</param>
        /// <param name="timeout">How long to wait for response</param>
        /// <returns></returns>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            byte[] response = new byte[4096];
            int bytes = 0;
            // A zero-byte receive resends the whole command and reads again.
            while (bytes == 0)
            {
                sock.Send(command, command.Length, System.Net.Sockets.SocketFlags.None);
                // A single Receive is made, so the result holds whatever bytes that call returned,
                // up to 4096. The timeout argument is not used.
                bytes = sock.Receive(response);
            }
            // OnSent is raised after the reply arrives.
            this.FireOnSentEvent(this, new EventArgs());
            byte[] buff = new byte[bytes];
            Array.Copy(response, 0, buff, 0, buff.Length);
            return buff;
        }
        /// <summary>
        /// Sends command. Not wait for response
        /// </summary>
        /// <param name="command">The command.</param>
        public override void SendCommandNoResponse(byte[] command)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Justs the read result.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public override byte[] JustReadResult(int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Justs the send command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="timeout">The timeout.</param>
        public override void JustSendCommand(byte[] command, int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsConnected
        {
            get
            {
                // Socket.Connected reflects the last socket operation and does not check the peer.
                return (sock != null) ? (sock.Connected) : false;
            }
        }
    }

}
