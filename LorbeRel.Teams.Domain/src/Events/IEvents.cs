/*
 * Message bus contract: Publish sends any object, and subscribers register through the IListen
 * marker.
 */
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Events
{
    public interface IEvents
    {
        Task Publish(object message);
        void Subscribe(IListen subscriber);
        void Unsubscribe(IListen subscriber);
    }
}
