using System;
using System.Threading;
using System.Windows;

namespace LorbeRel.Teams.Boot
{
    /// <summary>
    /// One app per user session, joined through a named event: a later start signals the running
    /// app to come to the front and shuts itself down.
    /// </summary>
    public static class AppSingleInstance
    {
        /// <summary>
        /// Kept for the life of the process; the name is taken while this handle is open.
        /// </summary>
        private static EventWaitHandle _bringToFrontEvent;

        /// <summary>
        /// Raised on the first app's UI thread each time a later start asks it to come to the
        /// front.
        /// </summary>
        public static event EventHandler BringToFront;

        /// <summary>
        /// True for the first app. A later start sets the event, calls Shutdown on its own
        /// application and returns false.
        /// </summary>
        public static bool EnsureSingleInstance(Application application, string eventName)
        {
            var bringToFrontEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName, out var createdNew);
            if (!createdNew)
            {
                bringToFrontEvent.Set();
                bringToFrontEvent.Dispose();
                application.Shutdown();
                return false;
            }

            _bringToFrontEvent = bringToFrontEvent;
            // The event resets itself on each wake-up, so every later start is signalled once.
            ThreadPool.RegisterWaitForSingleObject(_bringToFrontEvent,
                (state, timedOut) => application.Dispatcher.BeginInvoke(new Action(() => BringToFront?.Invoke(application, EventArgs.Empty))),
                null, Timeout.Infinite, false);
            return true;
        }
    }
}
