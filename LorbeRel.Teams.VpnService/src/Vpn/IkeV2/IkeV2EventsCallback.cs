/*
 * Passes IKEv2 VPN state changes and errors on to the connected client. Each call goes through the
 * inherited SafeCall with a lambda that first logs the state or error, along with the Windows user
 * name that last started the connection, and then calls the matching client method.
 */
using LorbeRel.Teams.ServiceContracts.Vpn.IkeV2;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.VpnService.Log;

namespace LorbeRel.Teams.VpnService.Vpn.IkeV2
{
    public class IkeV2EventsCallback : VpnEventsCallback<IIkeV2EventsCallback>
    {
        public IkeV2EventsCallback(ILog log) : base(log)
        {
            log.Init(nameof(IkeV2EventsCallback));
        }

        public void CallStateChanged(VpnConnection arg, string lastInitiatorWindowsUsername)
        {
            SafeCall(c =>
                     {
                         Log.Info($"Calling client. State: {arg.ConnectionState}. Server: {arg.VpnStateGatewayInfo}. LastInitiatorWindowsUsername: {lastInitiatorWindowsUsername}");
                         // The log line is written before this call, so it is kept even if the
                         // client call throws.
                         c.StateChanged(arg, lastInitiatorWindowsUsername);
                     }
                 );
        }

        public void CallErrorOccured(IkeV2Error arg, string lastInitiatorWindowsUsername)
        {
            SafeCall(c =>
                     {
                         Log.Info($"Calling client. Error: {arg.VpnError} ({arg.ErrorCode}). LastInitiatorWindowsUsername: {lastInitiatorWindowsUsername}");
                         // As with state changes, the log line is written first.
                         c.ErrorOccured(arg, lastInitiatorWindowsUsername);
                     }
                 );
        }
    }
}
