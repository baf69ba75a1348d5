/*
 * Pairs a raw byte payload with one of seven command kinds; Data stays null until assigned.
 */
using System;

namespace WelteRex.Device.UI
{
    internal enum CommandType
    {
        Disarm, Inst, Stay, Full, Bypass, General, Details
    }

    class HardwareCommunicationData
    {
        public CommandType Type;
        public byte[] Data;
    }
}
