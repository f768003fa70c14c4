using System;

namespace LorbeRel.Teams.Domain.Timer
{
    /// <summary>
    /// An abstraction over standard DateTime class.
    /// It allows to mock current date/time in tests.
    /// </summary>
    public interface IDateTime
    {
        /// <summary>
        /// Current time, mockable in tests.
        /// </summary>
        DateTime Now { get; }
    }
}
