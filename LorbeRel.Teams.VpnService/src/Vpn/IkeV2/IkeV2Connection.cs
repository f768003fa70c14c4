/*
 * Exposes the IKEv2 VPN manager through the service contract. Requests are mapped to the SDK's
 * config and run on the manager. Its state changes and errors are mapped back to contract models
 * and sent through the events callback. Each call that changes the connection first stores its
 * caller's Windows username in the shared ActionsInitiatorContext. Events and state queries report
 * the last username stored, so a state change is attributed to whoever acted last.
 */
using DalnoTro.IkeV2NetworkSdk;
using LorbeRel.Teams.ServiceContracts.Vpn.IkeV2;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.VpnService.Log;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using DalnoTro.Utils;
using static DalnoTro.IkeV2NetworkSdk.IkeV2State;

namespace LorbeRel.Teams.VpnService.Vpn.IkeV2
{
    /// <summary>
    /// InstanceContextMode.Single matches InprocHostFactory, which hosts this object as the one
    /// instance. ConcurrencyMode.Single makes WCF dispatch one call into it at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class IkeV2Connection : IIkeV2Service, ServiceContracts.IServiceWithCallback
    {
        private readonly IkeV2VpnManager<VpnStateGatewayInfo> _ikeV2VpnManager;
        private readonly IkeV2EventsCallback _ikeV2EventsCallback;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        private readonly ILog _log;

        public IkeV2Connection(IkeV2VpnManager<VpnStateGatewayInfo> ikeV2VpnManager,
                               IkeV2EventsCallback ikeV2EventsCallback,
                               ActionsInitiatorContext actionsInitiatorContext,
                               ILog log)
        {
            _ikeV2VpnManager = ikeV2VpnManager;
            _ikeV2EventsCallback = ikeV2EventsCallback;
            _actionsInitiatorContext = actionsInitiatorContext;
            _log = log;
            _log.Init(nameof(IkeV2Connection));

            // Both handlers are subscribed once, for the life of the instance. The username they
            // send is the one stored by the most recent Connect, Disconnect or DeleteConnection.
            _ikeV2VpnManager.VpnStateChanged += (_, e) => _ikeV2EventsCallback.CallStateChanged(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername);
            _ikeV2VpnManager.ErrorOccured += (_, e) => _ikeV2EventsCallback.CallErrorOccured(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername);
        }

        public Task Connect(ServiceContracts.Vpn.Models.IkeV2VpnConnectionConfig connection, string initiatorWindowsUsername) =>
            SyncTask.Run(() =>
                {
                    // The username is stored before the manager call, so events raised from this
                    // point on name this caller.
                    _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                    _ikeV2VpnManager.Connect(Map(connection));
                }
            );

        public Task Disconnect(string initiatorWindowsUsername) =>
            SyncTask.Run(() =>
                {
                    _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                    _ikeV2VpnManager.Disconnect();
                }
            );

        /// <summary>
        /// Returns at once, without SyncTask. The username paired with the state may belong to a
        /// different caller than the one asking.
        /// </summary>
        public Task<(VpnConnection connection, string lastInitiatorWindowsUsername)> GetCurrentConnection()
            => Task.FromResult((Map(_ikeV2VpnManager.GetCurrentConnection()), _actionsInitiatorContext.LastInitiatorWindowsUsername));

        public Task DeleteConnection(string initiatorWindowsUsername) =>
            SyncTask.Run(() =>
                {
                    _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                    _ikeV2VpnManager.DeleteConnection();
                }
            );

        public Task RegisterCallback()
            => SyncTask.Run(() => _ikeV2EventsCallback.Register());

        /// <summary>
        /// Copies the contract config field by field into the SDK's generic config, passing the
        /// gateway info through unchanged.
        /// </summary>
        private IkeV2VpnConnectionConfig<VpnStateGatewayInfo> Map(ServiceContracts.Vpn.Models.IkeV2VpnConnectionConfig config) =>
            new IkeV2VpnConnectionConfig<VpnStateGatewayInfo>(
                config.HostName,
                config.Username,
                config.Password,
                config.VpnStateGatewayInfo,
                config.DnsHost,
                config.AlternativeDnsHost
                );

        /// <summary>
        /// InternalStateName keeps the SDK's own state name beside the three-value ConnectionState.
        /// </summary>
        private VpnConnection Map((IkeV2State state, Option<VpnStateGatewayInfo> vpnStateGatewayInfo) result) =>
            new VpnConnection
            {
                ConnectionState = Map(result.state),
                InternalStateName = result.state.InternalStateName,
                VpnStateGatewayInfo = (VpnStateGatewayInfo)result.vpnStateGatewayInfo
            };

        /// <summary>
        /// An unknown error type is logged and reported as Other instead of failing, unlike an
        /// unknown state below.
        /// </summary>
        private VpnError Map(IkeV2ErrorType type)
        {
            switch (type)
            {
                case IkeV2ErrorType.Other:
                    return VpnError.Other;

                case IkeV2ErrorType.AuthenticationError:
                    return VpnError.AuthenticationError;

                case IkeV2ErrorType.CertificateMissingInSystem:
                    return VpnError.CertificateMissingInSystem;

                default:
                    _log.Info($"Got error of unexpected IkeV2ErrorType {type}. Mapping to Other.");
                    return VpnError.Other;
            }
        }

        private VpnConnection.State Map(IkeV2State state)
        {
            switch (state.ConnectionState)
            {
                case State.Connecting:
                    return VpnConnection.State.Connecting;

                case State.Connected:
                    return VpnConnection.State.Connected;

                case State.Disconnected:
                    return VpnConnection.State.Disconnected;

                default:
                    // The exception reaches the caller of GetCurrentConnection, or leaves the
                    // VpnStateChanged handler into the manager that raised the event.
                    throw new NotImplementedException($"Got unknown VpnConnection {state}.");
            }
        }

        /// <summary>
        /// The nullable RAS error code is copied as is; only the error type is translated, by the
        /// Map above.
        /// </summary>
        private IkeV2Error Map((IkeV2ErrorType type, int? rasErrorCode, string message, Option<VpnStateGatewayInfo> vpnStateGatewayInfo) e) =>
            new IkeV2Error
            {
                ErrorCode = e.rasErrorCode,
                VpnError = Map(e.type),
                ErrorMsg = e.message,
                VpnStateGatewayInfo = (VpnStateGatewayInfo)e.vpnStateGatewayInfo
            };
    }
}
