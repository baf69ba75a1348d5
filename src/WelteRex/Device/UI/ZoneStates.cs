/*
 * Holds five independent boolean flags, each false until it is assigned.
 */
namespace WelteRex.Device.UI
{
    class ZoneStates
    {
        public bool IsOpen;
        public bool IsTamper;
        public bool IsMemory;
        public bool IsBypass;
        public bool IsAlarm;
    }
}
