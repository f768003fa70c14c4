/*
 * Holds a list of VPN technologies; each AddToHistory call supplies its own cap on the list size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IVpnTechnologyHistory
    {
        List<VpnTechnology> Technologies { get; }
        Task AddToHistory(VpnTechnology vpnTechnology, int maxHistorySize);
    }
}
