/*
 * Holds the chosen VPN protocol and works out what changing it means for a live connection. A
 * caller first asks GetConflict whether a switch needs a reconnect or a disconnect, then calls
 * SetVpnProtocol with that same conflict. The conflict is recomputed there, and a mismatch throws,
 * so a choice made against stale connection state is refused. The new protocol is then persisted,
 * logged and published before the connection is reconnected to the same gateway or dropped.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.VpnStatus;
using System.Linq;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    public class VpnProtocolSettings : IVpnProtocolSettings, IListen<UserRepositoryReadyEvent>
    {
        private readonly IUserSettingsAndCacheRepository _repository;
        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly IVpn _vpn;
        private readonly ICurrentConnection _currentConnection;

        public VpnProtocolSettings(
            IEvents events,
            IUserSettingsAndCacheRepository repository,
            ILog log,
            IVpn vpn,
            ICurrentConnection currentConnection)
        {
            _repository = repository;
            _events = events;
            _log = log;
            _vpn = vpn;
            _currentConnection = currentConnection;
        }

        public async Task Handle(UserRepositoryReadyEvent a)
        {
            // With no stored record, the protocol is the enum's default value.
            var settings = (await _repository.Get<SettingsModel>()).IfNull(new SettingsModel());
            await _events.Publish(new VpnProtocolSettingChangedEvent(settings.SelectedVpnProtocol));
        }

        public ProtocolChangeConflict GetConflict(VpnProtocolSetting newVpnProtocolSetting)
        {
            if (!_currentConnection.IsActive)
            {
                return ProtocolChangeConflict.None;
            }

            // For an active connection, the result is NeedReconnect when the current gateway has a
            // server for the new protocol, and NoReconnectTarget otherwise.
            return HasWhereToReconnect(newVpnProtocolSetting)
                ? ProtocolChangeConflict.NeedReconnect
                : ProtocolChangeConflict.NoReconnectTarget;
        }

        private bool HasWhereToReconnect(VpnProtocolSetting newVpnProtocolSetting)
        {
            // Automatic is tested first, so ToVpnTechnology, which throws for it, is never reached
            // with it. For example, OpenVpnTcp on a gateway with only IkeV2 and OpenUdp servers
            // yields false, and no active gateway also yields false.
            return _currentConnection.ActiveGateway.HasValue &&
                   _currentConnection.ActiveGateway.Value.Servers.Any(s =>
                       newVpnProtocolSetting == VpnProtocolSetting.Automatic ||
                       s.Technology == newVpnProtocolSetting.ToVpnTechnology());
        }

        public async Task SetVpnProtocol(VpnProtocolSetting newVpnProtocolSetting, ProtocolChangeConflict protocolChangeConflict)
        {
            if (GetConflict(newVpnProtocolSetting) != protocolChangeConflict)
            {
                throw new SituationChangedWhileConfirmingException($"Expected to solve vpn connection conflict {protocolChangeConflict}, but state changed.", _log.Warn);
            }
            
            await UpdateRepository(newVpnProtocolSetting);
            // None needs no connection change, so the switch has no branch for it.
            switch (protocolChangeConflict)
            {
                case ProtocolChangeConflict.NeedReconnect:
                    // NeedReconnect was just recomputed, and it requires an active gateway, so
                    // Value is present here.
                    await _vpn.Connect(_currentConnection.ActiveGateway.Value);
                    break;
                case ProtocolChangeConflict.NoReconnectTarget:
                    await _vpn.Disconnect();
                    break;
            }
        }

        private async Task UpdateRepository(VpnProtocolSetting newVpnProtocolSetting)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                hasChanged = settings.SelectedVpnProtocol != newVpnProtocolSetting;
                settings.SelectedVpnProtocol = newVpnProtocolSetting;

                return settings;
            });

            // Analytics and the change event fire only when the stored protocol really changed;
            // the reconnect or disconnect in SetVpnProtocol runs either way.
            if (hasChanged)
            {
                _log.UiAction(new Analytics.Requests.SelectProtocol(newVpnProtocolSetting));
                await _events.Publish(new VpnProtocolSettingChangedEvent(newVpnProtocolSetting));
            }
        }
    }
}
