/*
 * Store scoped by SetUser's user id. UpdateSingle either replaces a value outright or maps the
 * current Option through a function, and Get reads it back.
 */
using DalnoTro.Utils;
using System;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Repository
{
    public interface IUserSettingsAndCacheRepository
    {
        Task SetUser(string userId);
        Task UpdateSingle<T>(Func<Option<T>, Option<T>> modifyFunc) where T : class;
        Task UpdateSingle<T>(Option<T> newValue) where T : class;
        Task<Option<T>> Get<T>() where T : class;
    }
}
