/*
 * Holds the Windows username of whoever last asked to connect or disconnect.
 */
namespace LorbeRel.Teams.VpnService.Vpn
{
    public class ActionsInitiatorContext
    {
        public string LastInitiatorWindowsUsername { get; set; }
    }
}
