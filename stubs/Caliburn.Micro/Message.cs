// Stand-in for Caliburn.Micro 3.2.0, written from LorbeRel Teams' callers: Message.Attach in XAML
// ("[Event Deactivated] = [Action Hide()]", or "Method($eventArgs)" on the element's default
// event), and the action it attaches: it runs the method on the first DataContext up the tree that
// has it, and enables its element by the view model's Can<Method> property when there is one.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using TriggerAction = System.Windows.Interactivity.TriggerAction;
using TriggerBase = System.Windows.Interactivity.TriggerBase;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    /// <summary>
    /// Setting Attach first removes the triggers that the previous text added, which are kept under
    /// the private MessageTriggers property. It then adds new triggers parsed from the text, each
    /// holding one ActionMessage. When a trigger fires, its action searches up the tree for a
    /// DataContext that has the method, converts the given parameters to the method's parameter
    /// types and calls it. While attached, the action rechecks the Can guard property on Loaded, on
    /// DataContext changes and on PropertyChanged, and sets the element's IsEnabled from it.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly DependencyProperty MessageTriggersProperty = DependencyProperty.RegisterAttached(
            "MessageTriggers", typeof(TriggerBase[]), typeof(Message), new PropertyMetadata(null));

        private static readonly Regex MessagePattern = new Regex(
            @"^(\[\s*(Event\s+)?(?<event>\w+)\s*\]\s*=\s*)?\[?\s*(Action\s+)?(?<method>\w+)\s*(\((?<parameters>[^)]*)\))?\s*\]?$");

        public static void SetAttach(DependencyObject d, string attachText)
        {
            d.SetValue(AttachProperty, attachText);
        }

        public static string GetAttach(DependencyObject d)
        {
            return (string) d.GetValue(AttachProperty);
        }

        /// <summary>
        /// The triggers of the previous text are replaced by those of the new one.
        /// </summary>
        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var triggers = Interaction.GetTriggers(d);
            foreach (var trigger in (TriggerBase[]) d.GetValue(MessageTriggersProperty) ?? new TriggerBase[0])
            {
                triggers.Remove(trigger);
            }

            var newTriggers = Parse(d, (string) e.NewValue);
            foreach (var trigger in newTriggers)
            {
                triggers.Add(trigger);
            }

            d.SetValue(MessageTriggersProperty, newTriggers);
        }

        /// <summary>
        /// Messages are separated by ';'. Parameters are separated by ',', quotes around one are
        /// dropped. Text that is no message throws.
        /// </summary>
        private static TriggerBase[] Parse(DependencyObject target, string text)
        {
            return (text ?? string.Empty).Split(';')
                .Select(part => part.Trim())
                .Where(part => part.Length > 0)
                .Select(part =>
                {
                    var match = MessagePattern.Match(part);
                    if (!match.Success)
                    {
                        throw new ArgumentException($"Message.Attach cannot read \"{part}\".");
                    }

                    var trigger = match.Groups["event"].Success
                        ? new System.Windows.Interactivity.EventTrigger {EventName = match.Groups["event"].Value}
                        : ConventionManager.GetElementConvention(target.GetType()).CreateTrigger();
                    var action = new ActionMessage {MethodName = match.Groups["method"].Value};
                    foreach (var parameter in match.Groups["parameters"].Value.Split(',')
                                 .Select(p => p.Trim().Trim('\''))
                                 .Where(p => p.Length > 0))
                    {
                        action.Parameters.Add(new Parameter {Value = parameter});
                    }

                    trigger.Actions.Add(action);
                    return trigger;
                })
                .ToArray();
        }
    }

    /// <summary>
    /// Value is a plain property in this stub, so it cannot take a binding; in Caliburn.Micro,
    /// Parameter is a Freezable whose Value is a dependency property that can be bound.
    /// </summary>
    public class Parameter
    {
        public object Value { get; set; }
    }

    public class ActionMessage : TriggerAction
    {
        private INotifyPropertyChanged _guardSource;

        public string MethodName { get; set; }

        public Collection<Parameter> Parameters { get; } = new Collection<Parameter>();

        private string GuardName => "Can" + MethodName;

        protected override void OnAttached()
        {
            if (AssociatedObject is FrameworkElement element)
            {
                element.Loaded += OnElementChanged;
                element.DataContextChanged += OnElementChanged;
                UpdateAvailability();
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is FrameworkElement element)
            {
                element.Loaded -= OnElementChanged;
                element.DataContextChanged -= OnElementChanged;
            }

            WatchGuard(null);
        }

        /// <summary>
        /// Parameters fill the method's parameters in order: "$eventArgs", "$dataContext" and
        /// "$source" stand for the event's arguments, the element's DataContext and the element;
        /// other values are converted to the parameter's type. Parameters not given take their
        /// default. A method not found throws.
        /// </summary>
        protected override void Invoke(object eventArgs)
        {
            var (target, method) = FindTarget();
            if (method == null)
            {
                throw new InvalidOperationException($"No target found for method {MethodName}.");
            }

            var values = method.GetParameters()
                .Select((p, i) => i < Parameters.Count
                    ? Evaluate(Parameters[i].Value, p.ParameterType, eventArgs)
                    : p.HasDefaultValue ? p.DefaultValue
                    : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                .ToArray();

            try
            {
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private object Evaluate(object value, Type type, object eventArgs)
        {
            // This stub knows only these three special values; Caliburn.Micro also knows $view and
            // $executionContext, which this stub treats as ordinary text and converts.
            switch ((value as string)?.ToLowerInvariant())
            {
                case "$eventargs":
                    return eventArgs;
                case "$datacontext":
                    return (AssociatedObject as FrameworkElement)?.DataContext;
                case "$source":
                    return AssociatedObject;
            }

            return value == null || type.IsInstanceOfType(value)
                ? value
                : TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// Looks at the DataContext of the element, then of each parent, for a public method of
        /// that name taking at least the given parameters.
        /// </summary>
        private (object target, MethodInfo method) FindTarget()
        {
            for (var node = AssociatedObject; node != null; node = GetParent(node))
            {
                var context = (node as FrameworkElement)?.DataContext ?? (node as FrameworkContentElement)?.DataContext;
                var method = context?.GetType().GetMethods()
                    .FirstOrDefault(m => m.Name == MethodName && m.GetParameters().Length >= Parameters.Count);
                if (method != null)
                {
                    return (context, method);
                }
            }

            return (null, null);
        }

        private static DependencyObject GetParent(DependencyObject node)
        {
            return (node is Visual || node is Visual3D ? VisualTreeHelper.GetParent(node) : null)
                   ?? LogicalTreeHelper.GetParent(node)
                   ?? (node as ContextMenu)?.PlacementTarget;
        }

        private void OnElementChanged(object sender, EventArgs e)
        {
            UpdateAvailability();
        }

        private void OnElementChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAvailability();
        }

        private void UpdateAvailability()
        {
            var (target, _) = FindTarget();
            var guard = target?.GetType().GetProperties().FirstOrDefault(p => p.Name == GuardName);
            WatchGuard(guard == null ? null : target as INotifyPropertyChanged);

            if (guard != null && AssociatedObject is UIElement element && guard.GetValue(target) is bool isEnabled)
            {
                element.IsEnabled = isEnabled;
            }
        }

        private void WatchGuard(INotifyPropertyChanged source)
        {
            if (_guardSource != null)
            {
                _guardSource.PropertyChanged -= OnGuardChanged;
            }

            _guardSource = source;

            if (_guardSource != null)
            {
                _guardSource.PropertyChanged += OnGuardChanged;
            }
        }

        private void OnGuardChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == GuardName)
            {
                Execute.OnUIThread(UpdateAvailability);
            }
        }
    }

    public static class DependencyPropertyHelper
    {
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType,
            object defaultPropertyValue = null, PropertyChangedCallback propertyChangedCallback = null)
        {
            return DependencyProperty.RegisterAttached(name, propertyType, ownerType,
                new PropertyMetadata(defaultPropertyValue, propertyChangedCallback));
        }
    }
}
