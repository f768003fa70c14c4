/*
 * Mirrors the auto-connect settings, gateway list, trusted Wi-Fi names, current SSID and VPN
 * service state from events, applying each update through SyncTask.Run. User actions are logged
 * and forwarded to IAutoConnectSettings. The two toggles never change their own flag; they wait
 * for the matching changed event. On DomainException they re-raise the property change so the
 * bound control shows the stored value again. Gateway selection is applied to the field
 * immediately and rolled back on DomainException. Logout resets flags, lists and the selected
 * gateway to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Settings.AutoConnect;
using LorbeRel.Teams.Domain.Settings.AutoConnect.Events;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.WiFi;
using LorbeRel.Teams.General;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Settings
{
    public class AutoConnectSettingsViewModel : SettingsScreen, 
        IListen<GatewaysChangedEvent>,
        IListen<IsAppAutoConnectEnabledChangedEvent>,
        IListen<IsWiFiAutoConnectEnabledChangedEvent>,
        IListen<AutoConnectToGatewayChangedEvent>,
        IListen<AutoConnectTrustedNetworksChangedEvent>,
        IListen<UserLoggedOutEvent>,
        IListen<WiFiChangedEvent>,
        IListen<UserServicesChangedEvent>
    {
        private readonly IAutoConnectSettings _autoConnectSettings;
        private bool _isAppAutoConnectEnabled;
        private bool _isWiFiAutoConnectEnabled;
        private List<Gateway> _gateways;
        private Gateway _autoConnectGateway;
        private List<string> _trustedWiFis;
        private bool _isVpnServiceActive;

        public AutoConnectSettingsViewModel(
            IEvents events, 
            IAutoConnectSettings autoConnectSettings, 
            ILog log) : base(events, log)
        {
            _autoConnectSettings = autoConnectSettings;
            DisplayName = Texts.AutoConnectSettingsTitle;
        }

        public bool IsAppAutoConnectEnabled
        {
            get => _isAppAutoConnectEnabled;
            private set => Set(ref _isAppAutoConnectEnabled, value);
        }

        public bool IsWiFiAutoConnectEnabled
        {
            get => _isWiFiAutoConnectEnabled;
            private set => Set(ref _isWiFiAutoConnectEnabled, value);
        }

        public List<Gateway> Gateways
        {
            get => _gateways;
            private set => Set(ref _gateways, value);
        }

        public Gateway AutoConnectGateway
        {
            get => _autoConnectGateway;
            set
            {
                // The gateway list contains a null entry (see the GatewaysChangedEvent handler),
                // and selecting it never changes the stored gateway.
                if (value == null) return;
                
                // Captured before Set so the catch below can restore the previous selection.
                var oldValue = _autoConnectGateway;
                if (Set(ref _autoConnectGateway, value))
                {
                    SetGateway();

                    // Local async void: the setter returns at once while the server call
                    // continues, so the new selection shows first. On DomainException, restoring
                    // through Set raises the change notification again.
                    async void SetGateway()
                    {
                        Log.UiAction(new AutoConnectGatewayChanged(_autoConnectGateway));
                        try
                        {
                            await _autoConnectSettings.SetAutoConnectTo(_autoConnectGateway);
                        }
                        catch (DomainException)
                        {
                            // don't allow selection change actually, when server setting change was not successful
                            Set(ref _autoConnectGateway, oldValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null, so IsCurrentWiFiTrusted is false until the first
        /// WiFiChangedEvent.
        /// </summary>
        private string _currentWiFiName = string.Empty;

        public string CurrentWiFiName
        {
            get => _currentWiFiName;
            private set
            {
                // IsCurrentWiFiTrusted is derived from both CurrentWiFiName and TrustedWiFis, so
                // both setters notify it.
                if (Set(ref _currentWiFiName, value)) NotifyOfPropertyChange(() => IsCurrentWiFiTrusted);
            }
        }

        public List<string> TrustedWiFis
        {
            get => _trustedWiFis;
            private set
            {
                if (Set(ref _trustedWiFis, value)) NotifyOfPropertyChange(() => IsCurrentWiFiTrusted);
            }
        }

        /// <summary>
        /// Uses exact string equality through List.Contains. For example, "Office" in ["Office"]
        /// gives true, while an empty name gives false whatever the list holds.
        /// </summary>
        public bool IsCurrentWiFiTrusted => !string.IsNullOrEmpty(CurrentWiFiName) && TrustedWiFis.Contains(CurrentWiFiName);

        public bool IsVpnServiceActive
        {
            get => _isVpnServiceActive;
            private set => Set(ref _isVpnServiceActive, value);
        }

        /// <summary>
        /// Only Gateway items can match, so the null entry in Gateways never passes a search.
        /// </summary>
        public Func<object, string, bool> SearchFilter { get; set; } = (o, s) =>
        {
            if (o is Gateway gateway) return gateway.Name.ContainsAccentInsensitive(s);
            return false;
        };

        public async void ToggleAppAutoConnect()
        {
            // Logs the requested value, the negation of the current one, before the call.
            Log.UiAction(new AutoConnectSettingWhenLaunchAppChanged(!IsAppAutoConnectEnabled));
            try
            {
                await _autoConnectSettings.SetIsAppAutoConnectEnabled(!IsAppAutoConnectEnabled);
            }
            catch (DomainException)
            {
                // Nothing was changed locally, so re-raising the notification makes the bound
                // toggle read the unchanged value again.
                NotifyOfPropertyChange(() => IsAppAutoConnectEnabled);
            }
        }

        public async void ToggleWiFiAutoConnect()
        {
            Log.UiAction(new AutoConnectSettingWhenUntrustedWiFiChanged(!IsWiFiAutoConnectEnabled));
            
            try
            {
                await _autoConnectSettings.SetIsWiFiAutoConnectEnabled(!IsWiFiAutoConnectEnabled);
            }
            catch (DomainException)
            {
                NotifyOfPropertyChange(() => IsWiFiAutoConnectEnabled);
            }
        }

        public async void AddWiFiToTrustedList(string ssId)
        {
            // The SSID is masked before it is written to the log.
            Log.UiAction(UiIntent.Unspecified, $"TrustedNetworkList: Add '{ssId.Mask()}'");
            await _autoConnectSettings.AddTrustedNetwork(ssId);
        }

        public async void RemoveFromTrustedList(string ssId)
        {
            Log.UiAction(UiIntent.Unspecified, $"TrustedNetworkList: Remove '{ssId.Mask()}'");
            await _autoConnectSettings.RemoveTrustedNetwork(ssId);
        }

        public Task Handle(GatewaysChangedEvent e)
        {
            // Keeps name order within each group and puts one null entry between shared and other
            // gateways. For example, shared A and B with dedicated C give [A, B, null, C]. With no
            // shared gateways, null comes first.
            return SyncTask.Run(() => 
                Gateways = e.GatewaysOrderedByName.Where(g => g.Type == GatewayType.Shared)
                            .Concat(new Gateway[] {null})
                            .Concat(e.GatewaysOrderedByName.Where(g => g.Type != GatewayType.Shared))
                            .ToList());
        }

        public Task Handle(IsAppAutoConnectEnabledChangedEvent e) => SyncTask.Run(() => IsAppAutoConnectEnabled = e.NewValue);
        public Task Handle(IsWiFiAutoConnectEnabledChangedEvent e) => SyncTask.Run(() => IsWiFiAutoConnectEnabled = e.NewValue);

        public Task Handle(AutoConnectToGatewayChangedEvent e)
        {
            return SyncTask.Run(
                () =>
                {
                    // Writes the field directly, skipping the setter's logging and server call.
                    // The notification is raised even when the value is equal.
                    _autoConnectGateway = e.NewGateway.HasValue ? e.NewGateway.Value : null;
                    // even if the id is the same, in case name of location changes in the middle of app running
                    NotifyOfPropertyChange(() => AutoConnectGateway);
                });
        }

        public Task Handle(AutoConnectTrustedNetworksChangedEvent e) => SyncTask.Run(() => TrustedWiFis = e.TrustedWiFis);

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsAppAutoConnectEnabled = false;
                IsWiFiAutoConnectEnabled = false;
                TrustedWiFis = new List<string>();
                // Bypasses the setter here too, because it ignores null and would otherwise call
                // the server.
                _autoConnectGateway = null;
                NotifyOfPropertyChange(() => AutoConnectGateway);
                Gateways = new List<Gateway>();
            });
        }

        /// <summary>
        /// A null SSID is stored as empty, which makes IsCurrentWiFiTrusted false.
        /// </summary>
        public Task Handle(WiFiChangedEvent e) => SyncTask.Run(() => CurrentWiFiName = e.Ssid.IfNull(string.Empty));

        public Task Handle(UserServicesChangedEvent e) => SyncTask.Run(() => IsVpnServiceActive = e.IsVpnServiceActive);

        protected override void OnActivate()
        {
            base.OnActivate();
            Log.UiAction(new OpenAutoConnectPreferences());
        }
    }
}
