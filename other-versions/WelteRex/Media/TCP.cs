/*
 * Sends byte commands over TCP to an IPv4 address and port read from an XML document, and returns
 * the reply. Connect must run before SendCommand or Disconnect, because both use the socket it
 * creates. Disconnect closes that socket and raises the disconnected event. Only the
 * send-and-receive path is implemented; the other send and read variants throw.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml;

namespace WelteRex.Media
{
    public class TCP : TTMedia
    {
        private Socket sock;

        public override void Connect(XmlDocument connectionProperties)
        {
            // Reads HOST and PORT from the attributes of the document's last child node. int.Parse
            // runs outside the try, so a non-numeric port throws FormatException rather than
            // ConnectException.
            string host = connectionProperties.LastChild.Attributes["HOST"].Value;
            int port = int.Parse(connectionProperties.LastChild.Attributes["PORT"].Value);

            System.Net.IPAddress address = null;
            // HOST must be a literal IPv4 address; a host name leaves address null and the
            // endpoint constructor throws, reported as a ConnectException.
            System.Net.IPAddress.TryParse(host, out address);

            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Each Receive blocks for at most 20000 ms and then throws a SocketException, which
            // SendCommand does not catch.
            sock.ReceiveTimeout = 20000;

            try
            {
                System.Net.IPEndPoint endpoint = new System.Net.IPEndPoint(address, port);
                sock.Connect(endpoint);
            }
            catch (Exception e)
            {
                // Closes the half-made socket before wrapping the failure, so no open handle is
                // left behind.
                sock.Close();
                throw new ConnectException(e);
            }

            if (!sock.Connected)
            {
                throw new ConnectException(CommunicationStatus.SOCKET_CLOSED);
            }
            return;
        }

        public override void Disconnect()
        {
            sock.Disconnect(false);
            sock.Close();
            FireOnDisconnectedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Writes each byte in lower-case hex without padding, followed by "; ". For example,
        /// {0x0A, 0xFF} gives "a; ff; ".
        /// </summary>
        public string DisplayArray(byte[] buf)
        {
            string res = "";
            for (int i = 0; i < buf.Length; i++)
                res = res + Convert.ToString(buf[i], 16) + "; ";

            return res;
        }

        public override byte[] SendCommand(byte[] command, int timeout)
        {
            byte[] buf = new byte[4096];

            int receivedLength = 0;

            // A zero-length receive sends the command again, so the loop ends only when some bytes
            // arrive or Receive throws.
            while(receivedLength == 0)
            {
                sock.Send(command, command.Length, SocketFlags.None);
                receivedLength = sock.Receive(buf);
            }

            FireOnSentEvent(this, new EventArgs());

            // The reply holds only what the single Receive call delivered, at most 4096 bytes.
            byte[] result = new byte[receivedLength];
            Array.Copy(buf, 0, result, 0, result.Length);

            return result;
        }

        public override void SendCommandNoResponse(byte[] command)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override byte[] JustReadResult(int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void JustSendCommand(byte[] command, int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Dictionary<string, string> getMediaList(string param)
        {
            // Returns an empty dictionary whatever param holds.
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns false until Connect has created a socket.
        /// </summary>
        public override bool IsConnected => sock != null && sock.Connected;
    }
}
