/*
 * Result of IVpnProtocolSettings.GetConflict. None is 0, the enum default.
 */
namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    public enum ProtocolChangeConflict
    {
        None,
        NeedReconnect,
        NoReconnectTarget,
    }
}
