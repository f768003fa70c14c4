/*
 * Empty IListen marker plus generic IListen<T>, so one subscriber can handle several message
 * types.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Events
{
    public interface IListen
    {

    }

    public interface IListen<T> : IListen
    {
        Task Handle(T e);
    }
}
