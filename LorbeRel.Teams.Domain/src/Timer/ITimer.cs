/*
 * Abstracts delayed work: actions are scheduled to run later, and the timer can be stopped.
 */
using System;

namespace LorbeRel.Teams.Domain.Timer
{
    public interface ITimer
    {
        void ScheduleOnce(TimeSpan interval, Action task);
        void ScheduleWithBigDelay(Action task);

        void Stop();
    }
}
