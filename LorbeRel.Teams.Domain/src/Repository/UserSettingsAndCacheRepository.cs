/*
 * Reads and writes data for the logged-in user by passing the current user id as the repository
 * key. One async lock serializes SetUser and every operation. A user switch therefore waits for a
 * running operation, and no operation sees the id change partway through.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.Domain.Repository
{
    public class UserSettingsAndCacheRepository : IUserSettingsAndCacheRepository
    {
        private readonly IRepository _repository;
        private readonly ILog _log;
        private readonly AsyncLock _asyncLock = new AsyncLock();
        private string _currentUserId;

        public UserSettingsAndCacheRepository(IRepository repository, ILog log)
        {
            _repository = repository;
            _log = log;
        }

        public async Task SetUser(string userId)
        {
            using (await _asyncLock.LockAsync())
            {
                _currentUserId = userId;
            }
        }

        public async Task<Option<T>> Get<T>() where T : class
        {
            var result = Option<T>.None;
            await ExecuteDbOperationLocked<T>(async (userId) =>
            {
                result = await _repository.Get<T>(userId);
            });
            
            return result;
        }

        /// <summary>
        /// The read, the modify function and the write all run under one hold of the lock, so no
        /// other call on this instance can interleave between them.
        /// </summary>
        public async Task UpdateSingle<T>(Func<Option<T>, Option<T>> modifyFunc) where T : class
        {
            await ExecuteDbOperationLocked<T>(async userId =>
            {
                var newValue = modifyFunc(await _repository.Get<T>(userId));
                await _repository.UpdateSingle(userId, newValue);
            });
        }

        public async Task UpdateSingle<T>(Option<T> newValue) where T : class
        {
            await ExecuteDbOperationLocked<T>(async userId =>
            {
                await _repository.UpdateSingle(userId, newValue);
            });
        }

        private async Task ExecuteDbOperationLocked<T>(Func<string, Task> dbOperation)
        {
            using (await _asyncLock.LockAsync())
            {
                // With no user set (a null or empty id), the operation is skipped and a warning is
                // logged. Get then returns its initial None, and updates write nothing.
                if (!string.IsNullOrEmpty(_currentUserId))
                {
                    await dbOperation(_currentUserId);
                }
                else 
                {
                    _log.Warn($"Couldn't use DB for '{typeof(T).Name}', because currently there is no logged in user.");
                }
            }
        }
    }
}
