/*
 * Holds a name and two flags; the copy constructor copies all three fields, so pi must be
 * non-null.
 */
namespace WelteRex.Device.EclipseEntities
{
    public class PGMInfo
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool CanBeControled { get; set; }

        public PGMInfo()
        {
        }

        public PGMInfo(PGMInfo pi)
        {
            Name = pi.Name;
            Enabled = pi.Enabled;
            CanBeControled = pi.CanBeControled;
        }
    }
}
