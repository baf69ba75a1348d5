/*
 * Pairs a byte identifier with one extra byte argument, both set by the constructor.
 */
using System;

namespace WelteRex.Device.UI
{
    class CommandParams
    {
        public CommandParams(byte id, byte addParam)
        {
            Id = id;
            AddParam = addParam;
        }

        public Byte Id;
        public Byte AddParam;
    }
}
