/*
 * Holds an area's name, state, status and four mode flags, plus the enums for its state and
 * status.
 */
using System;

namespace WelteRex.Device.EclipseEntities
{
    public class AreaInfo
    {
        public string Name { get; set; }
        public AreaStates State { get; set; }
        /// <summary>
        /// A new instance starts as UNUSED with Status Tamper, the first member of each enum.
        /// </summary>
        public AreaStatuses Status { get; set; }
        public bool Full { get; set; }
        public bool Stay { get; set; }
        public bool Sleep { get; set; }
        public bool Disarm { get; set; }

        public AreaInfo()
        {
        }

        /// <summary>
        /// Copies every field; e and e.Name must be non-null, since Name is read through Clone.
        /// </summary>
        public AreaInfo(AreaInfo e)
        {
            Name = e.Name.Clone().ToString();
            State = e.State;
            Status = e.Status;
            Full = e.Full;
            Stay = e.Stay;
            Sleep = e.Sleep;
            Disarm = e.Disarm;
        }
    }

    public enum AreaStates
    {
        UNUSED,
        DISARMED,
        FULL_ARMED,
        STAY_ARMED,
        SLEEP_ARMED,
        ENTRY,
        EXIT
    }

    public enum AreaStatuses
    {
        Tamper,
        Fire,
        Panic,
        Alarm,
        Memory,
        NotReady,
        Null
    }
}
