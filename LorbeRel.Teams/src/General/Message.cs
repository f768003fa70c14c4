/*
 * Setting the attached PublishMessage text on an element adds one trigger that calls
 * PublishMessage. The trigger passes a new instance of the entry-assembly type named by the text,
 * together with the event args. The triggers it adds are remembered in a private attached
 * property, so a later change removes only those and leaves any other Interaction triggers on the
 * element in place.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using Caliburn.Micro;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace LorbeRel.Teams.General
{
    /// <summary>
    /// Provides attached properties for sending messages from elements.
    /// </summary>
    public static class Message
    {
        /// <summary>
        /// Holds only the triggers this class added. It is cleared when parsing yields none, so
        /// later changes have nothing stale to remove.
        /// </summary>
        private static readonly DependencyProperty MessageTriggersProperty = Caliburn.Micro.DependencyPropertyHelper.RegisterAttached(
            "MessageTriggers",
            typeof(TriggerBase[]),
            typeof(Message));

        /// <summary>
        /// A dependency property which allows the detaching of messages.
        /// </summary>
        public static readonly DependencyProperty PublishMessageProperty = Caliburn.Micro.DependencyPropertyHelper.RegisterAttached(
            "PublishMessage",
            typeof(string),
            typeof(Message),
            null,
            OnPublishMessageChanged);

        public static void SetPublishMessage(DependencyObject d, string attachText)
        {
            d.SetValue(PublishMessageProperty, attachText);
        }

        public static string GetPublishMessage(DependencyObject d)
        {
            return d.GetValue(PublishMessageProperty) as string;
        }

        private static void OnPublishMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            var allTriggers = Interaction.GetTriggers(d);

            // The array from the previous value is removed first, so changing the text replaces
            // the trigger instead of adding a second one.
            var triggers = (TriggerBase[]) d.GetValue(MessageTriggersProperty);

            triggers?.Apply(x => allTriggers.Remove(x));

            var newTriggers = Parse(d, e.NewValue as string);

            newTriggers.Apply(allTriggers.Add);

            if (newTriggers.Length > 0)
            {
                d.SetValue(MessageTriggersProperty, newTriggers);
            }
            else
            {
                d.ClearValue(MessageTriggersProperty);
            }
        }

        /// <summary>
        /// Null, empty or whitespace text gives an empty array, which makes the caller clear the
        /// stored triggers. Otherwise the trigger type comes from the element's Caliburn
        /// convention, for example the default event of a button.
        /// </summary>
        private static TriggerBase[] Parse(DependencyObject target, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new TriggerBase[] {};
            }

            var action = new ActionMessage {MethodName = "PublishMessage"};

            action.Parameters.Add(new Parameter {Value = InstantiateMessage(text)});
            // "$eventArgs" is Caliburn's special parameter value for the arguments of the event
            // that fired.
            action.Parameters.Add(new Parameter {Value = "$eventArgs"});
            
            var trigger = ConventionManager.GetElementConvention(target.GetType()
                .GetTypeInfo()).CreateTrigger();

            trigger.Actions.Add(action);

            return new TriggerBase[] {trigger};
        }


        /// <summary>
        /// Types are matched by simple name, not full name, so the first exported type with that
        /// name wins. First throws when none matches, and the type needs a public parameterless
        /// constructor.
        /// </summary>
        private static object InstantiateMessage(string messageTypeName)
        {
            var messageType = Assembly.GetEntryAssembly()
                .GetExportedTypes()
                .First(t => t.Name == messageTypeName);

            return Activator.CreateInstance(messageType);
        }
    }
}
