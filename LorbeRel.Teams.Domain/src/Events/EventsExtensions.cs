/*
 * Publishes a message through IEvents without handing the caller a task to await.
 */
namespace LorbeRel.Teams.Domain.Events
{
    public static class EventsExtensions
    {
        public static async void PublishAndForget(this IEvents events, object message)
        {
            await events.Publish(message);
        }
    }
}
