/*
 * Stores state that doesn't depend on the logged-in user by passing one fixed id to the underlying
 * repository on every call. No call here reads or needs a user id.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Repository
{
    public class CurrentUserStateRepository : ICurrentUserStateRepository
    {
        private readonly IRepository _repository;
        private const string ConstantId = "DbConstantId";
        
        public CurrentUserStateRepository(IRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Deletion writes None under the fixed id rather than calling a separate delete.
        /// </summary>
        public async Task DeleteSingle<T>() where T : class
        {
            await _repository.UpdateSingle<T>(ConstantId, Option<T>.None);
        }

        public async Task<bool> Exists<T>() where T : class
        {
            var result = await _repository.Get<T>(ConstantId);
            // Exists is true only when Get finds a value.
            return result.HasValue;
        }

        public async Task<Option<T>> Get<T>() where T : class
        {
            return await _repository.Get<T>(ConstantId);
        }

        public async Task UpdateSingle<T>(Option<T> newValue) where T : class
        {
            await _repository.UpdateSingle(ConstantId, newValue);
        }
    }
}
