/*
 * Reports a new VPN connection to the connections API. The device ID is kept from its
 * initialization event. When a connected-state event with gateway info arrives for the current OS
 * user, the VPN adapter's IP is read and sent along with the machine name, protocol and gateway
 * host name. If no device-ID event has been handled yet, the ID is sent as null.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.Vpn.Events;

namespace LorbeRel.Teams.General
{
    public class VpnConnectionsNotifier :
        IListen<UniqueDeviceIdInitializedEvent>,
        IListen<VpnStateChangedEvent>
    {
        private readonly IB2BConnectionsApi _connectionsApi;
        private readonly ILog _log;
        private readonly INetworkInformation _networkInformation;
        /// <summary>
        /// Written by the device-ID handler and read by the state handler. It stays null until the
        /// first device-ID event.
        /// </summary>
        private string _uniqueDeviceId;

        public VpnConnectionsNotifier(IB2BConnectionsApi connectionsApi, ILog log, INetworkInformation networkInformation)
        {
            _connectionsApi = connectionsApi;
            _log = log;
            _networkInformation = networkInformation;
        }

        public Task Handle(UniqueDeviceIdInitializedEvent e)
        {
            return SyncTask.Run(() => _uniqueDeviceId = e.UniqueDeviceId);
        }

        public async Task Handle(VpnStateChangedEvent e)
        {
            // All three conditions must hold. Disconnects, other states and events from other OS
            // users send nothing.
            if (e.VpnStateGatewayInfo.HasValue && e.State == Domain.Vpn.Models.VpnState.Connected && e.IsFromCurrentOsUser)
            {
                try
                {
                    var privateIp = await _networkInformation.GetVpnAdapterIp();
                    // Without an adapter IP the request is not sent, and only an error is logged.
                    if (!privateIp.HasValue)
                    {
                        _log.Error($"{nameof(IB2BConnectionsApi.SendConnectionInfo)}-> Request to the api not sent, Error: privateIp is null.");
                        return;
                    }

                    var connectionInfo = new ConnectionInfo(_uniqueDeviceId, Environment.MachineName,
                        e.VpnStateGatewayInfo.Value.VpnProtocol,
                        e.VpnStateGatewayInfo.Value.HostName, privateIp.Value);

                    await _connectionsApi.SendConnectionInfo(connectionInfo);
                }
                catch (DomainException ex)
                {
                    _log.Error($"{nameof(IB2BConnectionsApi.SendConnectionInfo)}-> Error: {ex.Message}.", ex);
                }
            }
        }
    }
}
