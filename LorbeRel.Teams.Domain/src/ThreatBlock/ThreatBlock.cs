/*
 * Applies the effective threat block state to the VPN by choosing the DNS servers the VPN service
 * uses. It reconnects the active gateway when a change is not forced. It keeps the last setting
 * event and the latest DNS list, and reapplies the DNS list when that list changes.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.VpnStatus;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.ThreatBlock
{
    public class ThreatBlock :
        IListen<ThreatBlockSettingChangedEvent>,
        IListen<ThreatBlockDnsServersChangedEvent>
    {
        private readonly IVpn _vpn;
        private readonly IVpnService _vpnService;
        private readonly ICurrentConnection _currentConnection;
        private ThreatBlockSettingChangedEvent _lastThreatBlockSettingChangedEvent;
        private DnsServers _dnsServers;

        public ThreatBlock(
            IVpn vpn,
            IVpnService vpnService,
            ICurrentConnection currentConnection)
        {
            _vpn = vpn;
            _vpnService = vpnService;
            _currentConnection = currentConnection;
        }

        public async Task Handle(ThreatBlockSettingChangedEvent e)
        {
            // Events repeating the last applied value are ignored; the first event always passes
            // because there is no last one.
            if (_lastThreatBlockSettingChangedEvent?.NewValue == e.NewValue)
            {
                return;
            }

            SetVpnDnsServers(e.NewValue);
            // A change counts as forced if forcing is on now or was on before. For example, last
            // (false, not forced) followed by (true, forced) sets DNS but does not reconnect.
            var isForcedChange = e.IsForced || (_lastThreatBlockSettingChangedEvent?.IsForced ?? false);

            if (_currentConnection.ActiveGateway.HasValue && !isForcedChange)
            {
                await _vpn.Connect(_currentConnection.ActiveGateway.Value);
            }

            // Recorded only after the reconnect finishes; if Connect throws, the same value is
            // applied again next time.
            _lastThreatBlockSettingChangedEvent = e;
        }

        public Task Handle(ThreatBlockDnsServersChangedEvent e) => DalnoTro.Utils.SyncTask.Run(() =>
        {
            _dnsServers = e.DnsServers;
            if (_lastThreatBlockSettingChangedEvent != null)
            {
                SetVpnDnsServers(_lastThreatBlockSettingChangedEvent.NewValue);
            }
        });

        private void SetVpnDnsServers(bool isThreatBlockEnabled)
        {
            // When threat block is disabled, or the DNS servers have not arrived yet,
            // DnsServers.Empty is sent.
            var currentDnsIp = isThreatBlockEnabled ? _dnsServers : null;
            currentDnsIp = currentDnsIp ?? DnsServers.Empty;
            _vpnService.SetDnsServers(currentDnsIp);
        }
    }
}
