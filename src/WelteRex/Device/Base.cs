// -- FILE ------------------------------------------------------------------
// name       : Base.cs
// description: This file contains a Base class that holds the data for a base.
// -- 2013-04-15 ------------------------------------------------------------
using System;
using System.Xml;
using WelteRex.ReadWrite;

namespace WelteRex.Device {
    /// <summary>
    /// Holds one address range read from the hex BYTES attribute of an XML node, plus a buffer
    /// sized to cover that range. Parse must succeed before CreateBaseBuffer so that Length
    /// reflects the parsed range.
    /// </summary>
    public class Base {
        public int     BaseIndex;
        public int     MinAddress;
        public int     MaxAddress;
        public byte[]  BaseBuffer;
        public bool    IsInitialized;

        public Base() {
        }

        public bool Parse(XmlNode n) {
            if (n.Attributes["BYTES"] == null) {
                return false;
            }
            byte[] buffer;
            if (!HexConverter.HexStringToByteArray(n.Attributes["BYTES"].InnerText, out buffer)) {
                return false;
            }
            // Accepts only a 5-byte record tagged 0x10; on any failure the fields keep their
            // previous values.
            if (buffer == null || buffer.Length != 5 || buffer[0] != 0x10) {
                return false;
            }
            this.BaseIndex = buffer[1];
            // Bytes 2-3 form a signed 16-bit start in BitConverter's machine byte order; e.g.
            // start 256 with size 16 gives MaxAddress 271.
            int start = BitConverter.ToInt16(buffer, 2);
            int size = buffer[4];
            this.MinAddress = start;
            this.MaxAddress = start + size - 1;
            return true;
        }

        /// <summary>
        /// The range is inclusive, so size 16 gives Length 16 and size 0 gives Length 0.
        /// </summary>
        public int Length {
            get { return this.MaxAddress - this.MinAddress + 1; }
        }

        public void CreateBaseBuffer() {
            this.BaseBuffer = new byte[this.Length];
        }
    }
}
