using System;
using System.Threading;
using log4net;

namespace WelteRex.Media
{
    /// <summary>
    /// USB driver for the instrument. Connect keeps no state and IsConnected always reports true,
    /// so connection failures only show up when a command is sent.
    /// </summary>
    public class IRIS_USB : TTMedia
    {
        #region TTMedia implementation
        /// <summary>
		/// Connects the communication
		/// </summary>
		public override void Connect(System.Xml.XmlDocument connectionProperties)
        {
        }

        /// <summary>
		/// Disconnects the communication
		/// </summary>
		public override void Disconnect()
        {
            this.FireOnDisconnectedEvent(this, new EventArgs());
        }

        public string DisplayArray(byte[] buf)
        {
            string s = "";
            for (int i = 0; i < buf.Length; i++)
                s = s + Convert.ToString(buf[i], 16) + "; ";
            return s;
        }

        /// <summary>
		/// Sends the command
		/// </summary>
		/// <param name="command">The command to send</param>
		/// <param name="timeout">The time to wait for a response</param>
		/// <returns>The instrument's response</returns>
        public override byte[] SendCommand(byte[] command, int timeout)
        {
            // The response is gathered in a 4096-byte buffer and returned cut to the bytes received.
            byte[] Rdata = new byte[4096], buf = new byte[200];
            int rlen, i, offset;

            try
            {
                Usb.fWriteToAFP(command.Length, command); // то, чего мы хотим!
                rlen = buf.Length;
                offset = 0;

                do
                {
                    // The pause before each read gives the instrument time to produce data. A
                    // 200-byte response needs two reads, so it costs at least 80 ms.
                    Thread.Sleep(40);

                    try
                    {
                        rlen = Usb.fReadFromAFP(buf.Length, buf); // читаем из USB
                    }
                    catch (Exception ex)
                    {
                        throw new ReadException(ex);
                    }

                    // If the accumulated response grows past 4096 bytes, this indexing throws. The
                    // outer catch then turns that into a WriteException.
                    for (i = 0; i < rlen; i++)
                        Rdata[offset + i] = buf[i]; // результат переносим побайтно в Rdata
                    offset += rlen;

                }
                while (rlen == buf.Length) ;

                this.FireOnSentEvent(this, new EventArgs());

                Array.Resize(ref Rdata, offset);
                return Rdata;

            }
            catch (Exception ex)
            {
                // Every failure is wrapped here, including the ReadException thrown inside the
                // loop. Callers therefore see a WriteException wrapping a ReadException.
                throw new WriteException(ex);
            }
        }

        /// <summary>
		/// Reads the result
		/// </summary>
		/// <param name="timeout">The time to wait for a response</param>
		/// <returns>The instrument's response</returns>
		public override byte[] JustReadResult(int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
		/// Sends the command
		/// </summary>
		/// <param name="command">The command to send</param>
		/// <param name="timeout">The time to wait for a response</param>
        public override void JustSendCommand(byte[] command, int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
		/// Sends the command
		/// </summary>
		/// <param name="command">The command to send</param>
        public override void SendCommandNoResponse(byte[] command)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
		/// A value indicating whether the communication was connected
		/// </summary>
		public override bool IsConnected
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
