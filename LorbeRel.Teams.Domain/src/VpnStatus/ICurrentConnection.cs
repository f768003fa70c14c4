/*
 * Read-only view of the VPN connection: whether it is active, whether it is active for the current
 * OS user, its state info and an optional gateway.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.VpnStatus
{
    public interface ICurrentConnection
    {
        bool IsActiveByCurrentOsUser { get; }
        bool IsActive { get; }
        VpnStateGatewayInfo ActiveInfo { get; }
        Option<Gateway> ActiveGateway { get; }
    }
}
