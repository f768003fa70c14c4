/*
 * Single asynchronous Init step for components that need one.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Events
{
    public interface IInitAsync
    {
        Task Init();
    }
}
