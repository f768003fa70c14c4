using System;

namespace LorbeRel.Teams.Domain.Timer
{
    /// <summary>
    /// Scheduler that invokes code over and over periodically
    /// </summary>
    public interface IPeriodicTimer
    {
        /// <summary>
        /// Runs the action repeatedly at the given interval.
        /// </summary>
        void Schedule(TimeSpan interval, Action action);
        void Stop();
    }
}
