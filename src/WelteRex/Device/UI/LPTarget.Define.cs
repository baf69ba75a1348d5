/*
 * Defines two acknowledgement byte codes and a plain struct describing one memory transfer.
 */
using log4net;

namespace WelteRex.Device.UI
{
    internal enum ACKS
    {
        /// <summary>
        /// UNDEFINED takes value zero, the default of an unset ACKS.
        /// </summary>
        UNDEFINED,
        ST75 = 0x75,
        ST79 = 0x79
    }

    public struct tTransfer
    {
        public uint startAddr;
        public uint byteCount;
        public uint startOffset;
        public bool bExpectAck;
    }
}
