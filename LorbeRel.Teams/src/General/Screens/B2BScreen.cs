/*
 * Base screen that builds its own B2BScreensHelper from the injected events and log. It uses that
 * helper to publish view messages, register the attached view as an event listener, pass the view
 * the logger, and log activation and deactivation.
 */
using System.Windows;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using Screen = Caliburn.Micro.Screen;

namespace LorbeRel.Teams.General.Screens
{
    public class B2BScreen : Screen
    {
        protected readonly ILog Log;
        protected readonly IEvents Events;

        private readonly Helpers.B2BScreensHelper _screensHelper;

        protected B2BScreen(IEvents events, ILog log)
        {
            Events = events;
            Log = log;
            _screensHelper = new Helpers.B2BScreensHelper(events, log);
        }

        public void PublishMessage(object message, RoutedEventArgs e)
        {
            _screensHelper.PublishMessage(message, e);
        }

        /// <summary>
        /// This is where an attached B2BWindow receives the Log used by its blur warnings. A view
        /// that is neither an ILoggingView nor an IListen is left alone.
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
