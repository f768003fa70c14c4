/*
 * Runs an action repeatedly on the dispatcher of the thread that created the instance, using a
 * DispatcherTimer. Schedule runs the action once immediately, so the first run does not wait a
 * full interval, and then on every tick. Calling Schedule again replaces the action and interval
 * on the same timer.
 */
using System;
using System.Windows.Threading;
using LorbeRel.Teams.Domain.Timer;

namespace LorbeRel.Teams.Timer
{
    public class UiPeriodicTimer : IPeriodicTimer
    {
        private Action _action;
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();

        public UiPeriodicTimer()
        {
            _dispatcherTimer.Tick += HandleTick;
        }

        public void Schedule(TimeSpan interval, Action action)
        {
            _action = action;
            _dispatcherTimer.Interval = interval;
            _dispatcherTimer.Start();
            _action();
        }

        public void Stop()
        {
            _dispatcherTimer.Stop();
        }

        private void HandleTick(object sender, EventArgs e)
        {
            _action();
        }
    }
}
