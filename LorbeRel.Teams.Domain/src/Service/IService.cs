/*
 * Single asynchronous Restart operation.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Service
{
    public interface IService
    {
        Task Restart();
    }
}
