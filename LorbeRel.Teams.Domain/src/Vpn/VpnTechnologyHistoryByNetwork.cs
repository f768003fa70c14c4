/*
 * Keeps the technologies recorded as successful for the current network and stores them in the
 * repository under a per-network key. The key is the WiFi SSID when one is set, otherwise the
 * external IP, otherwise "Unknown". WiFi and IP change events reload the list for the new key. An
 * IP change does not reload while an SSID is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.WiFi;

namespace LorbeRel.Teams.Domain.Vpn
{
    public class VpnTechnologyHistoryByNetwork : IVpnTechnologyHistory,
                                        IListen<WiFiChangedEvent>,
                                        IListen<IpInsightsChangedEvent>
    {
        public List<VpnTechnology> Technologies { get; private set; } = new List<VpnTechnology>();

        private readonly IRepository _repository;
        private string? _externalIp;
        private Option<string> _wiFiSsid;

        public VpnTechnologyHistoryByNetwork(IRepository repository)
        {
            _repository = repository;
        }

        public async Task AddToHistory(VpnTechnology vpnTechnology, int maxHistorySize)
        {
            Technologies.Add(vpnTechnology);
            // Oldest entries go first. With a cap of 10, an eleventh entry gives diff 1, and
            // Skip(1) keeps the newest ten.
            var diff = Technologies.Count - maxHistorySize;
            if (diff > 0) Technologies = Technologies.Skip(diff).ToList();
            // The trimmed list is saved after every addition, so the stored copy matches
            // Technologies.
            await _repository.UpdateSingle<List<VpnTechnology>>(CurrentNetworkKey, Technologies);
        }

        public async Task Handle(WiFiChangedEvent e)
        {
            // An unchanged SSID does not reload the list.
            if (e.Ssid.Equals(_wiFiSsid)) return;
            _wiFiSsid = e.Ssid;
            await LoadCurrentNetworkSuccessList();
        }

        public async Task Handle(IpInsightsChangedEvent e)
        {
            if (e.NewValue.Ip == _externalIp) return;
            _externalIp = e.NewValue.Ip;
            // The IP is recorded even while an SSID is set, so it becomes the key if the SSID
            // later goes away.
            if (_wiFiSsid.HasValue) return;
            await LoadCurrentNetworkSuccessList();
        }

        private string CurrentNetworkKey => _wiFiSsid.IfNull(_externalIp ?? "Unknown");

        private async Task LoadCurrentNetworkSuccessList()
        {
            var currentNetworkHistory = await _repository.Get<List<VpnTechnology>>(CurrentNetworkKey);
            Technologies = currentNetworkHistory.IfNull(new List<VpnTechnology>());
        }
    }
}
