/*
 * Steps through VPN technologies: Reset seeds it with the server's protocols, MoveToNext advances,
 * and Current reads the choice; both mutators return a chooser for chaining.
 */
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IVpnProtocolChooser
    {
        IVpnProtocolChooser Reset(IEnumerable<VpnTechnology> availableServerVpnProtocols);
        IVpnProtocolChooser MoveToNext();
        VpnTechnology Current { get; }
    }
}
