/*
 * Adapts OpenVpnService to the domain's IVpnServiceAdapter for the OpenUdp and OpenTcp
 * technologies. Connect converts domain gateway, credential and DNS data into an
 * OpenVpnConnectionConfig. In the other direction, state and error events from the service, and
 * the result of GetCurrentState, are converted into domain VpnStateEventArgs and
 * VpnErrorEventArgs. Connect and Disconnect pass the current OS username taken from the base
 * class.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.Vpn.Models;
using LorbeRel.Teams.Infrastructure.Os;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using GatewayType = LorbeRel.Teams.Domain.Api.Models.GatewayType;
using TransportProtocol = LorbeRel.Teams.ServiceContracts.Vpn.Models.TransportProtocol;
using VpnError = LorbeRel.Teams.Domain.Vpn.Models.VpnError;
using VpnStateGatewayInfo = LorbeRel.Teams.Domain.Vpn.Models.VpnStateGatewayInfo;
using VpnTechnology = LorbeRel.Teams.Domain.Api.Models.VpnTechnology;

namespace LorbeRel.Teams.Infrastructure.Vpn
{
    /// <summary>
    /// An adapter for the OpenVPN service channel
    /// </summary>
    public class OpenVpnAdapter : BaseVpnServiceAdapter, IVpnServiceAdapter
    {
        private readonly OpenVpnService _openVpnService;

        public OpenVpnAdapter(OpenVpnService openVpnService, ICurrentOsUsername currentOsUsername) 
            : base(currentOsUsername)
        {
            _openVpnService = openVpnService;
            // The adapter subscribes once, in the constructor, and re-raises the mapped events.
            // The sender passed on is the one that OpenVpnService supplied, not the adapter.
            _openVpnService.OnStateChanged += (sender, e) =>
            {
                OnStateChanged?.Invoke(sender, Map(e.State, e.LastInitiatorWindowsUsername));
            };
            _openVpnService.OnErrorOccured += (sender, e) =>
            {
                OnErrorOccured?.Invoke(sender, Map(e.Error, e.LastInitiatorWindowsUsername));
            };
        }
        
        public event EventHandler<VpnStateEventArgs> OnStateChanged;
        public event EventHandler<VpnErrorEventArgs> OnErrorOccured;
        
        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var vpnStateEventArgs = await _openVpnService.GetCurrentState();
            return Map(vpnStateEventArgs.State, vpnStateEventArgs.LastInitiatorWindowsUsername);
        }

        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            // This check must agree with Map(VpnTechnology). Each technology accepted here can be
            // translated, and any other value makes Connect throw ArgumentException.
            return vpnProtocol == VpnTechnology.OpenUdp || vpnProtocol == VpnTechnology.OpenTcp;
        }
        
        public async Task Connect(
            VpnStateGatewayInfo vpnStateGatewayInfo,
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers)
        {
            // The argument checks sit inside the try, but ArgumentNullException is not a
            // DomainException. These exceptions therefore propagate without raising
            // OnErrorOccured, and so does the ArgumentException from an unsupported protocol.
            try
            {
                if (vpnStateGatewayInfo == null) throw new ArgumentNullException(nameof(vpnStateGatewayInfo));
                if (serviceCredentials == null) throw new ArgumentNullException(nameof(serviceCredentials));
                if (dnsServers == null) throw new ArgumentNullException(nameof(dnsServers));

                await _openVpnService.Connect(Map(vpnStateGatewayInfo, serviceCredentials, dnsServers), CurrentOsUsername.Username);
            }
            catch (DomainException ex)
            {
                // A DomainException from the service call is reported in two ways. It raises an
                // Other error event carrying the message and the gateway info, and it is then
                // rethrown with a bare throw, which keeps the original stack trace.
                OnErrorOccured?.Invoke(this, new VpnErrorEventArgs(
                    VpnError.Other,
                    null,
                    ex.Message,
                    true,
                    vpnStateGatewayInfo));
                
                throw;
            }
        }
        
        public Task Disconnect()
        {
            return _openVpnService.Disconnect(CurrentOsUsername.Username);
        }
        
        public Task ClearFootprint()
        {
            // No footprint to clear in case of OpenVPN.
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// The gateway info is used in two ways: its host name and protocol are read out into flat
        /// fields, and the whole object is also mapped into VpnStateGatewayInfo.
        /// </summary>
        private OpenVpnConnectionConfig Map(
            VpnStateGatewayInfo vpnStateGatewayInfo,
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers)
        {
            return new OpenVpnConnectionConfig
            {
                Username = serviceCredentials.Username,
                Password = serviceCredentials.Password,
                HostName = vpnStateGatewayInfo.HostName.Value,
                Protocol = Map(vpnStateGatewayInfo.VpnProtocol),
                VpnStateGatewayInfo = Map(vpnStateGatewayInfo),
                DnsHost = dnsServers.PrimaryDns,
                AlternativeDnsHost = dnsServers.SecondaryDns,
            };
        }
        
        /// <summary>
        /// For example, OpenTcp maps to Tcp. Any other technology throws ArgumentException, so
        /// callers are expected to check CanConnect first.
        /// </summary>
        private TransportProtocol Map(VpnTechnology protocol)
        {
            switch (protocol)
            {
                case VpnTechnology.OpenUdp:
                    return TransportProtocol.Udp;
                case VpnTechnology.OpenTcp:
                    return TransportProtocol.Tcp;
            }

            throw new ArgumentException($"Got incorrect VpnProtocol: {protocol}.");
        }
        
        /// <summary>
        /// The error code argument is null for every OpenVPN error. The initiator username and the
        /// gateway info are converted by inherited Map overloads.
        /// </summary>
        private VpnErrorEventArgs Map(OpenVpnError error, string lastInitiatorWindowsUsername)
        {
            return new VpnErrorEventArgs(
                Map(error.VpnError),
                
                null, // OpenVPN error doesn't contain error code
                error.ErrorMsg,
                Map(lastInitiatorWindowsUsername),
                Map(error.VpnStateGatewayInfo));
        }
        
        /// <summary>
        /// Translates the service-contract error enum into the domain one. MalformedKey has no
        /// domain counterpart and becomes Other. A value outside the four listed cases throws
        /// NotImplementedException.
        /// </summary>
        private static VpnError Map(ServiceContracts.Vpn.Models.VpnError e)
        {
            switch (e)
            {
                case ServiceContracts.Vpn.Models.VpnError.Other: return VpnError.Other;
                case ServiceContracts.Vpn.Models.VpnError.AuthenticationError: return VpnError.AuthenticationError;
                case ServiceContracts.Vpn.Models.VpnError.CertificateMissingInSystem: return VpnError.CertificateMissingInSystem;
                case ServiceContracts.Vpn.Models.VpnError.MalformedKey: return VpnError.Other;
            }

            throw new NotImplementedException($"Got unknown {nameof(VpnError)}: {e}.");
        }
    }
}
