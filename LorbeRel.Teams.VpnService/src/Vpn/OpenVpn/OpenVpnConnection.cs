/*
 * Adapts the OpenVPN SDK's manager to the IOpenVpnService contract. Connect and Disconnect store
 * the caller's Windows username in the shared ActionsInitiatorContext and then call the manager.
 * The handlers hooked up in the constructor map each state change or error from the SDK into
 * contract types. They pass it, with the stored username, to OpenVpnEventsCallback for delivery to
 * registered clients. GetCurrentConnection maps the manager's current state the same way, and the
 * private Map overloads do all conversion between SDK and contract types.
 */
using DalnoTro.OpenVPNNetworkSdk;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn;
using LorbeRel.Teams.VpnService.Log;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using DalnoTro.Utils;
using static DalnoTro.OpenVPNNetworkSdk.OpenVpnState;
using OpenVpnError = LorbeRel.Teams.ServiceContracts.Vpn.Models.OpenVpnError;

namespace LorbeRel.Teams.VpnService.Vpn.OpenVpn
{
    /// <summary>
    /// A single instance serves all clients, so the username stored by one client's call is what
    /// events report to every client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class OpenVpnConnection : IOpenVpnService, ServiceContracts.IServiceWithCallback
    {
        private readonly OpenVpnManager<VpnStateGatewayInfo> _openVpnManager;
        private readonly OpenVpnEventsCallback _openVpnEventsCallback;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        private readonly ILog _log;

        public OpenVpnConnection(OpenVpnManager<VpnStateGatewayInfo> openVpnManager,
                                 OpenVpnEventsCallback openVpnEventsCallback,
                                 ActionsInitiatorContext actionsInitiatorContext,
                                 ILog log)
        {
            _openVpnManager = openVpnManager;
            _openVpnEventsCallback = openVpnEventsCallback;
            _actionsInitiatorContext = actionsInitiatorContext;
            _log = log;

            // The username is read when the event fires, not when the action began. An event
            // raised after a later Connect or Disconnect from another user therefore carries that
            // user's name.
            _openVpnManager.VpnStateChanged += (_, e) => _openVpnEventsCallback.CallStateChanged(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername);
            _openVpnManager.ErrorOccurred += (_, e) => _openVpnEventsCallback.CallErrorOccured(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername);
        }
        
        public Task Connect(OpenVpnConnectionConfig connection, string initiatorWindowsUsername) =>
            SyncTask.Run(() =>
                {
                    // Set before calling the manager so that events the manager raises during this
                    // call already see this username.
                    _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                    _openVpnManager.Connect(Map(connection));
                }
            );

        public Task Disconnect(string initiatorWindowsUsername) =>
            SyncTask.Run(() =>
                {
                    _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                    _openVpnManager.Disconnect();
                }
            );

        public Task<(VpnConnection connection, string lastInitiatorWindowsUsername)> GetCurrentConnection()
            => Task.FromResult((Map(_openVpnManager.GetCurrentConnection()), _actionsInitiatorContext.LastInitiatorWindowsUsername));

        public Task RegisterCallback()
            => SyncTask.Run(() => _openVpnEventsCallback.Register());

        /// <summary>
        /// Copies the fields one to one; only Protocol needs its own conversion, and that
        /// conversion throws for any protocol other than Tcp or Udp.
        /// </summary>
        private OpenVpnConnectionConfig<VpnStateGatewayInfo> Map(ServiceContracts.Vpn.Models.OpenVpnConnectionConfig config) =>
            new OpenVpnConnectionConfig<VpnStateGatewayInfo>(
                config.Username, 
                config.Password,
                config.HostName,
                Map(config.Protocol),
                config.VpnStateGatewayInfo,
                config.DnsHost,
                config.AlternativeDnsHost
                );
            
        /// <summary>
        /// The gateway info is unwrapped through an explicit conversion from Option to
        /// VpnStateGatewayInfo; InternalStateName is passed through unchanged.
        /// </summary>
        private VpnConnection Map((OpenVpnState state, Option<VpnStateGatewayInfo> vpnStateGatewayInfo) result) =>
            new VpnConnection
            {
                ConnectionState = Map(result.state),
                InternalStateName = result.state.InternalStateName,
                VpnStateGatewayInfo = (VpnStateGatewayInfo)result.vpnStateGatewayInfo
            };
            
        private DalnoTro.OpenVPNNetworkSdk.TransportProtocol Map(ServiceContracts.Vpn.Models.TransportProtocol protocol) 
        {
            switch (protocol)
            {
                case ServiceContracts.Vpn.Models.TransportProtocol.Tcp:
                    return DalnoTro.OpenVPNNetworkSdk.TransportProtocol.Tcp;

                case ServiceContracts.Vpn.Models.TransportProtocol.Udp:
                    return DalnoTro.OpenVPNNetworkSdk.TransportProtocol.Udp;

                default:
                    throw new NotImplementedException($"Got unknown TransportProtocol {protocol}.");
            }
        }
            
        /// <summary>
        /// Unknown error types are logged and reported as Other rather than thrown, unlike the
        /// state and protocol mappings, so an unexpected error type still reaches clients.
        /// </summary>
        private VpnError Map(OpenVpnErrorType type)
        {
            switch (type)
            {
                case OpenVpnErrorType.Other:
                    return VpnError.Other;

                case OpenVpnErrorType.AuthenticationError:
                    return VpnError.AuthenticationError;

                case OpenVpnErrorType.MalformedKey:
                    return VpnError.MalformedKey;

                default:
                    _log.Info($"Got error of unexpected OpenVpnErrorType {type}. Maping to Other.");
                    return VpnError.Other;
            }
        }

        /// <summary>
        /// Only Connecting, Connected and Disconnected are mapped. Any other SDK state throws
        /// NotImplementedException, which GetCurrentConnection raises synchronously before building
        /// its task.
        /// </summary>
        private ServiceContracts.Vpn.Models.VpnConnection.State Map(OpenVpnState state)
        {
            switch (state.ConnectionState)
            {
                case State.Connecting:
                    return ServiceContracts.Vpn.Models.VpnConnection.State.Connecting;

                case State.Connected:
                    return ServiceContracts.Vpn.Models.VpnConnection.State.Connected;

                case State.Disconnected:
                    return ServiceContracts.Vpn.Models.VpnConnection.State.Disconnected;

                default:
                    throw new NotImplementedException($"Got unknown VpnConnection {state}.");
            }
        }

        /// <summary>
        /// Builds the contract error from the SDK's error tuple: the type goes through the error
        /// mapping above and the message is kept as is.
        /// </summary>
        private OpenVpnError Map((OpenVpnErrorType type, string message, Option<VpnStateGatewayInfo> vpnStateGatewayInfo) e) =>
            new OpenVpnError
            {
                VpnError = Map(e.type),
                ErrorMsg = e.message,
                VpnStateGatewayInfo = (VpnStateGatewayInfo)e.vpnStateGatewayInfo
            };
    }
}
