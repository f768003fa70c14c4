/*
 * Specializes VpnEventsCallback for OpenVPN clients: each method logs what it is about to send
 * and, through the base class's SafeCall, invokes the matching IOpenVpnEventsCallback method on
 * every registered client. Because SafeCall is async void, these methods return before delivery
 * finishes.
 */
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn;
using LorbeRel.Teams.VpnService.Log;

namespace LorbeRel.Teams.VpnService.Vpn.OpenVpn
{
    public class OpenVpnEventsCallback : VpnEventsCallback<IOpenVpnEventsCallback>
    {
        public OpenVpnEventsCallback(ILog log) : base(log)
        {
            log.Init(nameof(OpenVpnEventsCallback));
        }

        public void CallStateChanged(VpnConnection arg, string lastInitiatorWindowsUsername)
        {
            SafeCall(c =>
                     {
                         // Logged once per client inside the delivery action, so a retried call
                         // logs again.
                         Log.Info($"Calling client. State: {arg.ConnectionState}. Server: {arg.VpnStateGatewayInfo}. LastInitiatorWindowsUsername: {lastInitiatorWindowsUsername}");
                         c.StateChanged(arg, lastInitiatorWindowsUsername);
                     }
                 );
        }

        public void CallErrorOccured(OpenVpnError arg, string lastInitiatorWindowsUsername)
        {
            SafeCall(c =>
                     {
                         Log.Info($"Calling client. Error: {arg.VpnError}. LastInitiatorWindowsUsername: {lastInitiatorWindowsUsername}");
                         c.ErrorOccured(arg, lastInitiatorWindowsUsername);
                     }
                 );
        }
    }
}
