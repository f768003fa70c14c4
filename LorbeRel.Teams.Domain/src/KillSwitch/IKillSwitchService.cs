/*
 * Contract to block non-VPN traffic or stop blocking it, both asynchronously.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.KillSwitch
{
    public interface IKillSwitchService
    {
        Task StopBlockingTraffic();
        Task BlockNonVpnTraffic();
    }
}
