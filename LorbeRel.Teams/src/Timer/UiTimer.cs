/*
 * Runs a single action once after a delay, on the dispatcher of the creating thread, using a
 * DispatcherTimer. Each schedule call stops any pending run and replaces the action, so only the
 * latest schedule fires.
 */
using System;
using System.Windows.Threading;
using LorbeRel.Teams.Domain.Timer;

namespace LorbeRel.Teams.Timer
{
    public class UiTimer : ITimer
    {
        private Action _action;
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();

        public UiTimer()
        {
            _dispatcherTimer.Tick += HandleTick;
        }

        public void ScheduleOnce(TimeSpan interval, Action action)
        {
            _dispatcherTimer.Stop();
            _action = action;

            // Caps the delay at int.MaxValue milliseconds, about 24.8 days, because
            // DispatcherTimer rejects longer intervals.
            if (interval.TotalMilliseconds > int.MaxValue)
            {
                interval = TimeSpan.FromMilliseconds(int.MaxValue);
            }

            _dispatcherTimer.Interval = interval;
            _dispatcherTimer.Start();
        }

        public void ScheduleWithBigDelay(Action action)
        {
            var random = new Random();
            // Random.Next(60) returns 0 to 59, so the delay is 60 to 119 whole minutes.
            var minutes = 60 + random.Next(60);
            var interval = TimeSpan.FromMinutes(minutes);

            ScheduleOnce(interval, action);
        }

        public void Stop()
        {
            _dispatcherTimer.Stop();
        }

        private void HandleTick(object sender, EventArgs e)
        {
            // Stopping before the action runs makes the timer fire only once. The action can still
            // reschedule, because ScheduleOnce restarts the timer.
            _dispatcherTimer.Stop();
            _action();
        }
    }
}
