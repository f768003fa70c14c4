/*
 * Fetches optional update info and applies an update asynchronously, taking a shutdown callback
 * from the caller.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Updates
{
    public interface IUpdater
    {
        Task<Option<UpdateInfo>> GetUpdate();

        Task Update(System.Action shutdownAction);
    }
}
