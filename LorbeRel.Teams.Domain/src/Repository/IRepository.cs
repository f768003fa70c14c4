/*
 * Id-keyed store: UpdateSingle writes an Option value under an id and returns a bool, and Get
 * reads one back as an Option.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Repository
{
    public interface IRepository
    {
        Task<bool> UpdateSingle<T>(string id, Option<T> newValue) where T : class;
        Task<Option<T>> Get<T>(string id) where T : class;
    }
}
