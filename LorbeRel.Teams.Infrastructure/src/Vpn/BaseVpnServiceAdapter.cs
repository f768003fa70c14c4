/*
 * Holds the mappings shared by the protocol adapters between domain VPN models and service
 * contract models. Overloads convert gateway info, gateway type and VPN technology in both
 * directions. They also combine a contract connection with the last initiator into domain state
 * event args. Unknown enum values throw instead of falling back to a default, so a new value on
 * either side fails loudly. Subclasses use CurrentOsUsername both for the initiator comparison and
 * as the username they send to the services.
 */
using System;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Vpn.Models;
using LorbeRel.Teams.Infrastructure.Os;
using LorbeRel.Teams.ServiceContracts;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using VpnStateGatewayInfo = LorbeRel.Teams.ServiceContracts.Vpn.Models.VpnStateGatewayInfo;

namespace LorbeRel.Teams.Infrastructure.Vpn
{
    public abstract class BaseVpnServiceAdapter
    {
        /// <summary>
        /// Read on each call rather than cached, so the comparison uses whatever Username returns
        /// at that moment.
        /// </summary>
        protected readonly ICurrentOsUsername CurrentOsUsername;
        
        protected BaseVpnServiceAdapter(ICurrentOsUsername currentOsUsername)
        {
            CurrentOsUsername = currentOsUsername;
        }

        /// <summary>
        /// True when no initiator is recorded or the current OS user started the connection; this
        /// becomes the second argument of the state event.
        /// </summary>
        protected bool Map(string lastInitiatorWindowsUsername)
        {
            // The comparison is ordinal and case-sensitive. For example, a null or "" initiator
            // gives true, and an initiator "userA" with a current user "userB" gives false.
            return string.IsNullOrEmpty(lastInitiatorWindowsUsername) || lastInitiatorWindowsUsername == CurrentOsUsername.Username;
        }

        /// <summary>
        /// Domain to contract direction; HostName is unwrapped with .Value, so the domain gateway
        /// must carry a host name.
        /// </summary>
        protected static VpnStateGatewayInfo Map(Domain.Vpn.Models.VpnStateGatewayInfo g)
        {
            // Used when building connection configs. It also calls Map(Type) and MapTechnology, so
            // an unmapped gateway type or technology throws here.
            return new VpnStateGatewayInfo
            {
                HostName = g.HostName.Value,
                DisplayName = g.DisplayName,
                GatewayId = g.GatewayId,
                Type = Map(g.Type),
                VpnProtocol = MapTechnology(g.VpnProtocol),
                ConnectAttemptId = g.ConnectAttemptId,
            };
        }
        
        /// <summary>
        /// The state, the initiator flag and the gateway option are each mapped by their own
        /// overload, while InternalStateName is passed through unchanged.
        /// </summary>
        protected VpnStateEventArgs Map(VpnConnection c, string lastInitiatorWindowsUsername)
        {
            return new VpnStateEventArgs(
                Map(c.ConnectionState),
                Map(lastInitiatorWindowsUsername),
                Map(c.VpnStateGatewayInfo),
                c.InternalStateName);
        }
        
        /// <summary>
        /// Contract to domain direction; a null gateway from the service becomes None instead of
        /// throwing.
        /// </summary>
        protected static Option<Domain.Vpn.Models.VpnStateGatewayInfo> Map(VpnStateGatewayInfo g)
        {
            // A connection with no gateway yet reaches this mapping as null.
            if (g == null)
            {
                return Option<Domain.Vpn.Models.VpnStateGatewayInfo>.None;
            }

            // HostName is passed as the raw contract string, while the enum fields go through the
            // reverse mappings below.
            return new Domain.Vpn.Models.VpnStateGatewayInfo(
                g.HostName,
                g.DisplayName,
                g.GatewayId,
                Map(g.Type),
                MapTechnology(g.VpnProtocol),
                g.ConnectAttemptId);
        }
        
        /// <summary>
        /// Converts the domain gateway type to the contract type used in the contract gateway info.
        /// </summary>
        private static GatewayType Map(Domain.Api.Models.GatewayType t)
        {
            switch (t)
            {
                case Domain.Api.Models.GatewayType.Shared: return GatewayType.Shared;
                case Domain.Api.Models.GatewayType.Private: return GatewayType.Private;
            }

            // Enum values added on either side without a case here end up in this exception rather
            // than being mapped silently.
            throw new NotImplementedException($"Got unknown {nameof(Domain.Api.Models.GatewayType)}: {t}.");
        }
        
        /// <summary>
        /// The domain-to-contract technology mapping, used when building a connect request.
        /// </summary>
        private static VpnTechnology MapTechnology(Domain.Api.Models.VpnTechnology protocol)
        {
            switch (protocol)
            {
                case Domain.Api.Models.VpnTechnology.OpenUdp: return VpnTechnology.OpenUdp;
                case Domain.Api.Models.VpnTechnology.OpenTcp: return VpnTechnology.OpenTcp;
                case Domain.Api.Models.VpnTechnology.IkeV2: return VpnTechnology.IkeV2;
                // Unknown technologies are rejected so a connect request never reaches the service
                // with an unmapped protocol.
                default:
                    throw new ArgumentException($"Got unknown VpnProtocol: {protocol}.");
            }
        }
        
        /// <summary>
        /// Only the three contract connection states have a case; any other value throws
        /// NotImplementedException.
        /// </summary>
        private static VpnState Map(VpnConnection.State s)
        {
            switch (s)
            {
                case VpnConnection.State.Disconnected: return VpnState.Disconnected;
                case VpnConnection.State.Connecting: return VpnState.Connecting;
                case VpnConnection.State.Connected: return VpnState.Connected;
            }

            throw new NotImplementedException($"Got unknown {nameof(VpnState)}: {s}.");
        }
        
        /// <summary>
        /// The contract-to-domain counterpart of the gateway type mapping, used when reading
        /// gateway info pushed by the service.
        /// </summary>
        private static Domain.Api.Models.GatewayType Map(GatewayType t)
        {
            switch (t)
            {
                case GatewayType.Shared: return Domain.Api.Models.GatewayType.Shared;
                case GatewayType.Private: return Domain.Api.Models.GatewayType.Private;
            }

            throw new NotImplementedException($@"Got unknown {nameof(GatewayType)}: {t}.");
        }

        /// <summary>
        /// The contract-to-domain technology mapping. The case order differs from the other
        /// direction, but each value maps to the member of the same name.
        /// </summary>
        private static Domain.Api.Models.VpnTechnology MapTechnology(VpnTechnology t)
        {
            switch (t)
            {
                case VpnTechnology.OpenUdp: return Domain.Api.Models.VpnTechnology.OpenUdp;
                case VpnTechnology.IkeV2: return Domain.Api.Models.VpnTechnology.IkeV2;
                case VpnTechnology.OpenTcp: return Domain.Api.Models.VpnTechnology.OpenTcp;
            }

            // An unknown technology throws ArgumentException here, whereas unknown gateway types
            // and states throw NotImplementedException.
            throw new ArgumentException($"Got unknown {nameof(VpnTechnology)}: {t}.");
        }
    }
}
