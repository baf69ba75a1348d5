/*
 * Holds a zone's name, four ZoneStatuses fields and two bypass flags, with a copy constructor that
 * copies every field from e, which must be non-null.
 */
using System;

namespace WelteRex.Device.EclipseEntities
{
    public class ZoneInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Each ZoneStatuses field on a new instance defaults to Active, the enum's first member.
        /// </summary>
        public ZoneStatuses Movement { get; set; }
        public ZoneStatuses Tamper { get; set; }
        public ZoneStatuses Alarm { get; set; }
        public ZoneStatuses Memory { get; set; }
        public bool CanBypass { get; set; }
        public bool Bypassed { get; set; }

        public ZoneInfo()
        {
        }

        public ZoneInfo(ZoneInfo e)
        {
            Alarm = e.Alarm;
            Bypassed = e.Bypassed;
            CanBypass = e.CanBypass;
            Memory = e.Memory;
            Movement = e.Movement;
            Name = e.Name;
            Tamper = e.Tamper;
        }
    }

    public enum ZoneStatuses
    {
        Active,
        Inactive,
        Bypassed
    }
}
