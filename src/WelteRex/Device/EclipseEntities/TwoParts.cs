/*
 * Pairs two untyped values; callers cast each part back to use it.
 */
namespace WelteRex.Device.EclipseEntities
{
    public class TwoParts
    {
        public TwoParts() { }
        public object Part1 { get; set; }
        public object Part2 { get; set; }
    }
}
