/*
 * GetConflict classifies a proposed protocol change, and its ProtocolChangeConflict result is
 * passed along with the new setting to SetVpnProtocol.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    public interface IVpnProtocolSettings
    {
        ProtocolChangeConflict GetConflict(VpnProtocolSetting newVpnProtocolSetting);
        Task SetVpnProtocol(VpnProtocolSetting newVpnProtocolSetting, ProtocolChangeConflict protocolChangeConflict);
    }
}
