/*
 * Enumerates error kinds; an unset ErrorTypes value reads as Connect.
 */
namespace WelteRex.Device.EclipseEntities
{
    public enum ErrorTypes
    {
        Connect,
        NoRights,
        NoResponse,
        EngMenu,
        Armed,
        BypassRefused,
        Forbidden
    }
}
