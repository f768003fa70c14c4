/*
 * Shutdown takes a caller string, and subscribers can handle the OnShutdownStarted and
 * OnShutdownFinalize events.
 */
using System;

namespace LorbeRel.Teams.Domain.Shutdown
{
    public interface IShutdown
    {
        void Shutdown(string caller);
        event EventHandler OnShutdownStarted;
        event EventHandler OnShutdownFinalize;
    }
}
