/*
 * Contract to check, enable or disable starting the app automatically; enabling and disabling are
 * asynchronous.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.AutoStart
{
    public interface IAutoStart
    {
        bool IsAutoStartEnabled();
        Task EnableAutoStart();
        Task DisableAutoStart();
    }
}
