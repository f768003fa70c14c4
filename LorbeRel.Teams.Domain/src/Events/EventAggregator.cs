using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Events
{
    /// <summary>
    /// Delivers each message to every subscribed IListen&lt;T&gt; whose T the message is assignable
    /// to, so a listener of a base type or interface also gets the derived messages.
    /// </summary>
    public class EventAggregator : IEvents
    {
        private readonly object _lock = new object();
        private readonly List<IListen> _subscribers = new List<IListen>();

        /// <summary>
        /// All matching handlers are started in subscription order; the task ends when all have
        /// ended, and faults with the first failure after every handler got the message.
        /// </summary>
        public async Task Publish(object message)
        {
            IListen[] subscribers;
            lock (_lock)
            {
                subscribers = _subscribers.ToArray();
            }

            var messageType = message.GetType();
            var handlers = subscribers.SelectMany(subscriber => subscriber.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IListen<>) && i.GetGenericArguments()[0].IsAssignableFrom(messageType))
                .Select(i => Handle(i.GetMethod(nameof(IListen<object>.Handle)), subscriber, message)))
                .ToList();

            await Task.WhenAll(handlers);
        }

        public void Subscribe(IListen subscriber)
        {
            lock (_lock)
            {
                _subscribers.Add(subscriber);
            }
        }

        public void Unsubscribe(IListen subscriber)
        {
            lock (_lock)
            {
                _subscribers.Remove(subscriber);
            }
        }

        private static Task Handle(MethodInfo handle, IListen subscriber, object message)
        {
            try
            {
                return (Task) handle.Invoke(subscriber, new[] { message });
            }
            catch (TargetInvocationException e)
            {
                return Task.FromException(e.InnerException);
            }
        }
    }
}
