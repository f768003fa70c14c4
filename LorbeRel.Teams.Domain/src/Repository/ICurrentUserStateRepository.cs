using System.Threading.Tasks;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Repository
{
    /// <summary>
    /// Provides support to store values and commit to FS only on changes. Won't store old State.
    /// Shutdown unsaved data saving not supported. I.e.
    /// 
    /// CommitLessRepo.Set(CommitLessRepo.Get().ValueOrElse(State.InitialState).With(reconnect: true))
    /// 
    /// watch out there data race points.
    /// </summary>
    public interface ICurrentUserStateRepository
    {
        /// <summary>
        /// Stores one value per type T.
        /// </summary>
        Task UpdateSingle<T>(Option<T> newValue) where T : class;
        Task<bool> Exists<T>() where T : class;
        Task<Option<T>> Get<T>() where T : class;
        Task DeleteSingle<T>() where T : class;
    }
}
