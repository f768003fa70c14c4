/*
 * Adapts the IKEv2 service wrapper to the domain VPN adapter interface. The constructor subscribes
 * to the service's state and error callbacks and re-raises them as domain event args built by the
 * base mappings. Connect checks its arguments, builds an IKEv2 config and sends it with the
 * current OS username. On a DomainException it raises OnErrorOccured itself before rethrowing.
 * Disconnect and ClearFootprint forward the username to the service.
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
using VpnError = LorbeRel.Teams.Domain.Vpn.Models.VpnError;
using VpnStateGatewayInfo = LorbeRel.Teams.Domain.Vpn.Models.VpnStateGatewayInfo;
using VpnTechnology = LorbeRel.Teams.Domain.Api.Models.VpnTechnology;

namespace LorbeRel.Teams.Infrastructure.Vpn
{
    /// <summary>
    /// An adapter for the Vpn service channel
    /// </summary>
    public class IkeV2Adapter : BaseVpnServiceAdapter, IVpnServiceAdapter
    {
        /// <summary>
        /// The one service wrapper this adapter talks to. Its events are the only source of
        /// callback-driven state and error notifications.
        /// </summary>
        private readonly IkeV2VpnService _ikeV2Service;

        public IkeV2Adapter(IkeV2VpnService ikeV2Service, ICurrentOsUsername currentOsUsername) 
            : base(currentOsUsername)
        {
            // Both handlers are attached once per adapter instance, and no code here detaches
            // them.
            _ikeV2Service = ikeV2Service;
            // Service events are translated to domain event args; the original sender is passed
            // through.
            _ikeV2Service.OnStateChanged += (sender, e) =>
            {
                // Uses the base Map(VpnConnection, string). A callback with an unknown state or
                // gateway enum throws from inside this handler.
                OnStateChanged?.Invoke(sender, Map(e.State, e.LastInitiatorWindowsUsername));
            };
            _ikeV2Service.OnErrorOccured += (sender, e) =>
            {
                OnErrorOccured?.Invoke(sender, Map(e.Error, e.LastInitiatorWindowsUsername));
            };
        } 
        
        /// <summary>
        /// Raised only from the service state callback.
        /// </summary>
        public event EventHandler<VpnStateEventArgs> OnStateChanged;
        /// <summary>
        /// Raised both from service error callbacks, with the service as sender, and from a failed
        /// Connect, with this adapter as sender.
        /// </summary>
        public event EventHandler<VpnErrorEventArgs> OnErrorOccured;
        
        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var vpnStateEventArgs = await _ikeV2Service.GetCurrentState();
            // Performs the same mapping as the state callback, so a polled state and a pushed
            // state look alike to callers.
            return Map(vpnStateEventArgs.State, vpnStateEventArgs.LastInitiatorWindowsUsername);
        }

        /// <summary>
        /// Only IKEv2 is accepted; OpenVPN variants go to the OpenVPN adapter.
        /// </summary>
        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            // OpenUdp and OpenTcp return false.
            return vpnProtocol == VpnTechnology.IkeV2;
        }
        
        public async Task Connect(
            VpnStateGatewayInfo vpnStateGatewayInfo, 
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers)
        {
            // Argument checks throw ArgumentNullException, which the DomainException handler does
            // not catch.
            try
            {
                if (vpnStateGatewayInfo == null) throw new ArgumentNullException(nameof(vpnStateGatewayInfo));
                if (serviceCredentials == null) throw new ArgumentNullException(nameof(serviceCredentials));
                if (dnsServers == null) throw new ArgumentNullException(nameof(dnsServers));

                // The username is read at call time and sent with the config so the service can
                // record who initiated the connection.
                await _ikeV2Service.Connect(Map(vpnStateGatewayInfo, serviceCredentials, dnsServers), CurrentOsUsername.Username);
            }
            catch (DomainException ex)
            {
                // No error code is available here, so the code is null. The initiator flag is true
                // because the current user called Connect, and the gateway is the one that was
                // requested.
                OnErrorOccured?.Invoke(this, new VpnErrorEventArgs(
                    VpnError.Other,
                    null,
                    ex.Message,
                    true,
                    vpnStateGatewayInfo));
                
                // A bare throw keeps the original stack, so callers get both the event and the
                // exception.
                throw;
            }
        }
        
        public Task Disconnect()
        {
            // The current OS username is sent so the service knows who asked for the disconnect.
            return _ikeV2Service.Disconnect(CurrentOsUsername.Username);
        }
        
        /// <summary>
        /// Asks the service to delete the stored IKEv2 connection for the current user.
        /// </summary>
        public Task ClearFootprint()
        {
            // Unlike OpenVpnAdapter, this method calls the service, because an IKEv2 connection
            // entry exists to delete.
            return _ikeV2Service.DeleteConnection(CurrentOsUsername.Username);
        }
        
        /// <summary>
        /// No protocol field is set, because IKEv2 has a single transport.
        /// </summary>
        private IkeV2VpnConnectionConfig Map(
            VpnStateGatewayInfo vpnStateGatewayInfo, 
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers)
        {
            // HostName.Value is read both here and in the base gateway mapping, so a gateway
            // without a host name cannot produce a config.
            return new IkeV2VpnConnectionConfig
            {
                HostName = vpnStateGatewayInfo.HostName.Value,
                Username = serviceCredentials.Username,
                Password = serviceCredentials.Password,
                VpnStateGatewayInfo = Map(vpnStateGatewayInfo),
                DnsHost = dnsServers.PrimaryDns,
                AlternativeDnsHost = dnsServers.SecondaryDns,
            };
        }

        /// <summary>
        /// IKEv2 errors carry a numeric code, which is passed on to the domain event.
        /// </summary>
        private VpnErrorEventArgs Map(IkeV2Error error, string lastInitiatorWindowsUsername)
        {
            // The gateway may be null in the error and then becomes None, so error events can
            // arrive without gateway details.
            return new VpnErrorEventArgs(
                Map(error.VpnError),
                error.ErrorCode,
                error.ErrorMsg,
                Map(lastInitiatorWindowsUsername),
                Map(error.VpnStateGatewayInfo));
        }
        
        /// <summary>
        /// Has cases only for Other, AuthenticationError and CertificateMissingInSystem. Any other
        /// contract value, such as MalformedKey, throws NotImplementedException.
        /// </summary>
        private static VpnError Map(ServiceContracts.Vpn.Models.VpnError e)
        {
            switch (e)
            {
                case ServiceContracts.Vpn.Models.VpnError.Other: return VpnError.Other;
                case ServiceContracts.Vpn.Models.VpnError.AuthenticationError: return VpnError.AuthenticationError;
                case ServiceContracts.Vpn.Models.VpnError.CertificateMissingInSystem: return VpnError.CertificateMissingInSystem;
            }

            throw new NotImplementedException($"Got unknown {nameof(VpnError)}: {e}.");
        }
    }
}
