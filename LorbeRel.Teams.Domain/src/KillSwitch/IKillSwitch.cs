/*
 * Contract with asynchronous Enable and Disable calls for the kill switch.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.KillSwitch
{
    public interface IKillSwitch
    {
        Task Disable();
        Task Enable();
    }
}
