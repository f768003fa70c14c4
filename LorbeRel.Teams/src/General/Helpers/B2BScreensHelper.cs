/*
 * Shared helper used by B2BScreen and B2BConductor to publish UI messages, subscribe views to
 * events, hand the logger to views and log activation changes.
 */
using System.Windows;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.General.Helpers
{
    public class B2BScreensHelper
    {
        private readonly IEvents _events;
        private readonly ILog _log;

        public B2BScreensHelper(IEvents events, ILog log)
        {
            _events = events;
            _log = log;
        }

        public void PublishMessage(object message, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling further. The message is then
            // published without waiting and logged by its type name.
            e.Handled = true;
            _events.PublishAndForget(message);
            _log.UiAction(UiIntent.Other, message.GetType().Name);
        }

        public void RegisterViewAsListener(object view)
        {
            if (!(view is IListen listenerView))
                return;

            _events.Subscribe(listenerView);

            // Only windows are unsubscribed, on Closed, using the sender as the listener.
            if (listenerView is Window window)
                window.Closed += (sender, args) => _events.Unsubscribe((IListen) sender);
        }

        public void SetLoggerToView(object view)
        {
            if (view is ILoggingView loggingView)
            {
                loggingView.Log = _log;
            }
        }
        
        public void LogViewModelDeactivated()
        {
            _log.Info("Deactivated");
        }

        public void LogViewModelActivated()
        {
            _log.Info("Activated");
        }
    }
}
