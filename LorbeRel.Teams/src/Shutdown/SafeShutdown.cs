/*
 * Wraps another IShutdown. Event subscriptions pass straight to it, while Shutdown is queued on
 * the UI thread's event queue instead of running on the calling thread.
 */
using System;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.General;

namespace LorbeRel.Teams.Shutdown
{
    public class SafeShutdown : IShutdown
    {
        private readonly IShutdown _decorated;
        private readonly IUiThread _uiThread;

        public SafeShutdown(IShutdown decorated, IUiThread uiThread)
        {
            // A null decorated instance throws here.
            _decorated = decorated ?? throw new ArgumentNullException(nameof(decorated));
            _uiThread = uiThread;
        }

        public event EventHandler OnShutdownStarted { add => _decorated.OnShutdownStarted += value; remove => _decorated.OnShutdownStarted -= value; }
        public event EventHandler OnShutdownFinalize { add => _decorated.OnShutdownFinalize += value; remove => _decorated.OnShutdownFinalize -= value; }

        public void Shutdown(string caller)
        {
            // The caller argument is captured and passed through unchanged when the queued call
            // runs.
            _uiThread.ScheduleInEventQueue(() => _decorated.Shutdown(caller));
        }
    }
}
