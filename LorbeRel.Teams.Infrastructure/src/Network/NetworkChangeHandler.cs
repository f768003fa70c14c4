/*
 * Turns the static NetworkChange.NetworkAddressChanged event into an instance event behind an
 * interface. Subscribing and unsubscribing here act directly on the static event.
 */
using LorbeRel.Teams.Domain.IpInsights;
using System.Net.NetworkInformation;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Network
{
    public class NetworkChangeHandler : INetworkChangeHandler
    {
        public event NetworkAddressChangedEventHandler NetworkAddressChanged
        {
            add => NetworkChange.NetworkAddressChanged += value;
            remove => NetworkChange.NetworkAddressChanged -= value;
        }
    }
}
