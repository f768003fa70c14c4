/*
 * Login data loadable from the API with cancellation, or from a repository with a bool result;
 * implementers also listen for UserLoggedOutEvent notifications.
 */
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.User
{
    public interface IEssentialLoginInfo : IListen<UserLoggedOutEvent>
    {
        bool IsHighPriority { get; }
        
        Task LoadFromApi(CancellationToken cancelToken);
        Task<bool> LoadFromRepository();
    }
}
