/*
 * Exposes asynchronous operations to check for an update and to apply one.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Updates
{
    public interface IUpdates
    {
        Task CheckForUpdate();

        Task Update();
    }
}
