/*
 * The inactive state after a failure. It keeps the gateway, if there was one, so the user can
 * reconnect to it. Reconnect reads the gateway's value without checking, so callers should check
 * CanReconnect first.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Vpn;

namespace LorbeRel.Teams.Main.VpnStates
{
    public class ErrorVpnState : VpnState
    {
        private readonly IVpn _vpn;
        private readonly ILog _log;
        private readonly Option<Gateway> _gateway;

        public ErrorVpnState(IVpn vpn, ILog log, Option<Gateway> gateway) : base(gateway.HasValue ? gateway.Value.Id : (int?)null)
        {
            _vpn = vpn;
            _log = log;
            _gateway = gateway;
        }

        public bool CanReconnect => _gateway.HasValue;

        public async void Reconnect()
        {
            _log.UiAction(UiIntent.Reconnect, nameof(ErrorVpnState));
            await _vpn.Connect(_gateway.Value);
        }

        public override bool IsActive => false;
    }
}
