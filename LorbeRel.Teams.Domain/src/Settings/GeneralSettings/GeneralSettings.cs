/*
 * Keeps the kill switch, data sharing, VPN notification and threat block settings in the user
 * settings repository and publishes a change event for each. Setters change the stored model
 * inside one repository update and publish only when the stored value differed. For threat block,
 * the published value combines the stored user choice with an in-memory force flag taken from
 * remote user settings, so HandleThreatBlockChange is the one place its event is built. The force
 * flag is reset on logout. When the repository becomes ready, all four settings are published
 * once.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;
using System;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Settings.GeneralSettings
{
    public class GeneralSettings :
        IGeneralSettings,
        IListen<UserRepositoryReadyEvent>,
        IListen<UserRemoteSettingsChangedEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;
        private readonly IUserSettingsAndCacheRepository _repository;
        /// <summary>
        /// Mirrors the remote ForceThreatBlock value; it is held only in memory, starts false and
        /// is cleared on logout.
        /// </summary>
        private bool _isForceThreatBlock;

        public GeneralSettings(IEvents events, IUserSettingsAndCacheRepository repository)
        {
            _events = events;
            _repository = repository;
        }

        public async Task Handle(UserRepositoryReadyEvent a)
        {
            var settings = await GetSettings();
            await _events.Publish(new IsShareDataEnabledChangedEvent(settings.IsShareDataEnabled));
            await _events.Publish(new IsKillSwitchEnabledChangedEvent(settings.IsKillSwitchEnabled));
            await _events.Publish(new AreVpnNotificationsEnabledChangedEvent(settings.AreVpnNotificationsEnabled));
            await HandleThreatBlockChange(settings.IsThreatBlockEnabled);
        }

        /// <summary>
        /// Only clears the flag; no threat block event is published here.
        /// </summary>
        public Task Handle(UserLoggedOutEvent e) => DalnoTro.Utils.SyncTask.Run(() => _isForceThreatBlock = false);

        public async Task Handle(UserRemoteSettingsChangedEvent e)
        {
            // Repeated remote updates with the same force value are ignored, so the threat block
            // event goes out only when forcing switches on or off.
            if (_isForceThreatBlock == e.UserRemoteSettings.ForceThreatBlock)
            {
                return;
            }

            _isForceThreatBlock = e.UserRemoteSettings.ForceThreatBlock;

            // Called without a value, so the stored user choice is read from the repository and
            // combined with the new flag.
            await HandleThreatBlockChange();
        }

        public async Task SetIsKillSwitchEnabled(bool newValue)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                hasChanged = settings.IsKillSwitchEnabled != newValue;
                settings.IsKillSwitchEnabled = newValue;

                return settings;
            });

            if (hasChanged)
            {
                await _events.Publish(new IsKillSwitchEnabledChangedEvent(newValue));
            }
        }

        public async Task SetIsShareDataEnabled(bool newValue)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                hasChanged = settings.IsShareDataEnabled != newValue;

                return settings;
            });

            if (hasChanged)
            {
                await _events.Publish(new IsShareDataEnabledChangedEvent(newValue));
            }
        }

        public async Task SetIsThreatBlockEnabled(bool newValue)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                hasChanged = settings.IsThreatBlockEnabled != newValue;
                settings.IsThreatBlockEnabled = newValue;
                return settings;
            });

            if (hasChanged)
            {
                // The new value is passed so the repository is not read again; while forcing is
                // on, the published value stays true whatever the user picked.
                await HandleThreatBlockChange(newValue);
            }
        }

        public async Task SetAreVpnNotificationsEnabled(bool newValue)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                hasChanged = settings.AreVpnNotificationsEnabled != newValue;
                settings.AreVpnNotificationsEnabled = newValue;

                return settings;
            });

            if (hasChanged)
            {
                await _events.Publish(new AreVpnNotificationsEnabledChangedEvent(newValue));
            }
        }

        private async Task HandleThreatBlockChange(bool? settingValue = null)
        {
            // Forcing wins over the user choice: forced with stored false gives (true, true); not
            // forced with stored false gives (false, false).
            var isEnabled = _isForceThreatBlock || (settingValue ?? (await GetSettings()).IsThreatBlockEnabled);
            await _events.Publish(new ThreatBlockSettingChangedEvent(isEnabled, _isForceThreatBlock));
        }

        private async Task<SettingsModel> GetSettings() => (await _repository.Get<SettingsModel>()).IfNull(new SettingsModel());
    }
}
