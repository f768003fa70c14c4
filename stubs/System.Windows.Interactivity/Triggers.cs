// Stand-in for System.Windows.Interactivity (package System.Windows.Interactivity.WPF 2.0.20525),
// written from LorbeRel Teams' callers: a trigger runs its actions, an event trigger does so each
// time the named event of its element is raised, passing the event's arguments.
using System.Linq;
using LinqExpression = System.Linq.Expressions.Expression;

namespace System.Windows.Interactivity
{
    public abstract class TriggerBase
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection();
        }

        public TriggerActionCollection Actions { get; }

        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            Actions.Attach(obj);
            OnAttached();
        }

        internal void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            OnDetaching();
            Actions.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Runs over a copy, so an action may change the collection.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions.ToList())
            {
                action.CallInvoke(parameter);
            }
        }
    }

    public abstract class TriggerAction
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        internal void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            OnDetaching();
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected abstract void Invoke(object parameter);
    }

    public class EventTrigger : TriggerBase
    {
        private Reflection.EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

        /// <summary>
        /// The handler is built for the event's own delegate type, so any event signature works;
        /// its last argument reaches the actions. An unknown event name throws.
        /// </summary>
        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName)
                     ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}.");

            var parameters = _event.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => LinqExpression.Parameter(p.ParameterType, p.Name))
                .ToArray();
            Action<object> invokeActions = InvokeActions;
            var body = LinqExpression.Invoke(LinqExpression.Constant(invokeActions),
                LinqExpression.Convert(parameters.Last(), typeof(object)));

            _handler = LinqExpression.Lambda(_event.EventHandlerType, body, parameters).Compile();
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            _event.RemoveEventHandler(AssociatedObject, _handler);
        }
    }
}
