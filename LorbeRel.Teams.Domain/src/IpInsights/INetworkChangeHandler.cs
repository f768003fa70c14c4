/*
 * Exposes the standard NetworkAddressChanged event through an interface.
 */
using System.Net.NetworkInformation;

namespace LorbeRel.Teams.Domain.IpInsights
{
    public interface INetworkChangeHandler
    {
        event NetworkAddressChangedEventHandler NetworkAddressChanged;
    }
}
