/*
 * Keeps the auto-connect settings in the user settings repository and announces them as events.
 * Each setter reads the stored SettingsModel inside one repository update, starting from a fresh
 * model when none exists, and writes the new value. After the update finishes, it publishes a
 * change event only when the value really differed. When the repository becomes ready, the current
 * values are published once, so listeners start from the stored state. Each gateway list change
 * republishes the chosen auto-connect gateway, looked up in the new list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Settings.AutoConnect.Events;
using LorbeRel.Teams.Domain.User.Events;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Settings.AutoConnect
{
    public class AutoConnectSettings:
        IAutoConnectSettings,
        IListen<UserRepositoryReadyEvent>, 
        IListen<GatewaysChangedEvent>
    {
        private readonly IEvents _events;
        private readonly IUserSettingsAndCacheRepository _repository;

        public AutoConnectSettings(IEvents events, IUserSettingsAndCacheRepository repository)
        {
            _events = events;
            _repository = repository;
        }

        /// <summary>
        /// With no stored record, the defaults of a new SettingsModel are published: both switches
        /// off and an empty trusted list.
        /// </summary>
        public async Task Handle(UserRepositoryReadyEvent a)
        {
            var settings = await GetSettings();

            await _events.Publish(new AutoConnectTrustedNetworksChangedEvent(settings.TrustedNetworks));
            await _events.Publish(new IsAppAutoConnectEnabledChangedEvent(settings.IsAppAutoConnectEnabled));
            await _events.Publish(new IsWiFiAutoConnectEnabledChangedEvent(settings.IsWiFiAutoConnectEnabled));
        }

        /// <summary>
        /// Publishes on every gateway list change, not just when the stored id changes; the gateway
        /// sent is whatever the new dictionary returns for the stored id.
        /// </summary>
        public async Task Handle(GatewaysChangedEvent e)
        {
            var settings = await GetSettings();
            await _events.Publish(new AutoConnectToGatewayChangedEvent(e.GatewaysDictionary.GetById(settings.AutoConnectToGatewayId)));
        }

        public async Task AddTrustedNetwork(string ssid)
        {
             // Set inside the update callback only when the ssid is new; it stays null for a
             // duplicate, so no event is published.
             List<string> updatedTrustedNetworks = null;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());

                // List.Contains uses default string equality, which is ordinal and case-sensitive,
                // so "Home" and "home" are kept as two networks.
                if (!settings.TrustedNetworks.Contains(ssid))
                {
                    settings.TrustedNetworks.Add(ssid);
                    updatedTrustedNetworks = settings.TrustedNetworks;
                }
                
                return settings;
            });

            if (updatedTrustedNetworks != null)
            {
                await _events.Publish(new AutoConnectTrustedNetworksChangedEvent(updatedTrustedNetworks));
            }
        }

        public async Task RemoveTrustedNetwork(string ssid)
        {
            // Stays null when the ssid is not in the list, so removing an unknown network stores
            // the model and publishes nothing.
            List<string> updatedTrustedNetworks = null;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                if (settings.TrustedNetworks.Contains(ssid))
                {
                    // Remove drops the first matching entry; AddTrustedNetwork never adds an ssid
                    // that is already present.
                    settings.TrustedNetworks.Remove(ssid);
                    updatedTrustedNetworks = settings.TrustedNetworks;
                }

                return settings;
            });

            if (updatedTrustedNetworks != null)
            {
                await _events.Publish(new AutoConnectTrustedNetworksChangedEvent(updatedTrustedNetworks));
            }
        }

        public async Task SetAutoConnectTo(Option<Gateway> gateway)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                // An empty Option maps to a null id, meaning no auto-connect gateway; stored 5 and
                // new id 5 gives no change and no event, while stored 5 and None gives null and an
                // event.
                int? gatewayId = gateway.HasValue ? gateway.Value.Id : (int?)null;
                hasChanged = settings.AutoConnectToGatewayId != gatewayId;
                settings.AutoConnectToGatewayId = gatewayId;

                return settings;
            });

            if (hasChanged)
            {
                await _events.Publish(new AutoConnectToGatewayChangedEvent(gateway));
            }
        }

        public async Task SetIsAppAutoConnectEnabled(bool newValue)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                // Compared against the stored value before overwriting, so repeating the stored
                // value writes it back but publishes nothing.
                hasChanged = settings.IsAppAutoConnectEnabled != newValue;
                settings.IsAppAutoConnectEnabled = newValue;

                return settings;
            });

            if (hasChanged)
            {
                await _events.Publish(new IsAppAutoConnectEnabledChangedEvent(newValue));
            }
        }

        public async Task SetIsWiFiAutoConnectEnabled(bool newValue)
        {
            var hasChanged = false;

            await _repository.UpdateSingle<SettingsModel>(s =>
            {
                var settings = s.IfNull(new SettingsModel());
                hasChanged = settings.IsWiFiAutoConnectEnabled != newValue;
                settings.IsWiFiAutoConnectEnabled = newValue;

                return settings;
            });

            if (hasChanged)
            {
                await _events.Publish(new IsWiFiAutoConnectEnabledChangedEvent(newValue));
            }
        }

        /// <summary>
        /// A missing record yields a fresh default model, which is not written back to the
        /// repository.
        /// </summary>
        private async Task<SettingsModel> GetSettings() => (await _repository.Get<SettingsModel>()).IfNull(new SettingsModel());
    }
}
