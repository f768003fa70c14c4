/*
 * Base conductor that shares the same helper wiring as B2BScreen. When a view attaches, it is
 * subscribed to events if it listens and is given the logger. Activation changes are logged, and
 * messages from the view are published.
 */
using LorbeRel.Teams.General.Helpers;
using System.Windows;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using Screen = Caliburn.Micro.Screen;

namespace LorbeRel.Teams.General.Screens
{
    public class B2BConductor : Caliburn.Micro.Conductor<B2BScreen>
    {
        private readonly B2BScreensHelper _screensHelper;

        protected readonly IEvents Events;
        protected readonly ILog Log;

        protected B2BConductor(IEvents events, ILog log)
        {
            Events = events;
            Log = log;
            _screensHelper = new B2BScreensHelper(events, log);
        }

        public void PublishMessage(object message, RoutedEventArgs e)
        {
            _screensHelper.PublishMessage(message, e);
        }

        /// <summary>
        /// Does nothing unless the active item is a B2BValidationScreen.
        /// </summary>
        public void HideSingleControlError()
        {
            if (ActiveItem is B2BValidationScreen screen)
            {
                screen.HideSingleControlError();
            }
        }

        /// <summary>
        /// The base call runs first. Then the view is registered as a listener and, if it is an
        /// ILoggingView such as B2BWindow, receives the logger.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            _screensHelper.RegisterViewAsListener(view);
            _screensHelper.SetLoggerToView(view);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            _screensHelper.LogViewModelActivated();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            _screensHelper.LogViewModelDeactivated();
        }
    }
}
