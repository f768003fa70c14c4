/*
 * Runs the app's shutdown sequence in a fixed order. It raises OnShutdownStarted, disconnects the
 * VPN and disposes the log, then raises OnShutdownFinalize.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Vpn;

namespace LorbeRel.Teams.Domain.Shutdown
{
    public class Shutdown : IShutdown
    {
        private readonly ILog _log;
        private readonly IVpn _vpn;
        public event EventHandler OnShutdownStarted;
        public event EventHandler OnShutdownFinalize;

        public Shutdown(ILog log, IVpn vpn)
        {
            _log = log;
            _vpn = vpn;
        }

        /// <summary>
        /// Implemented explicitly, so it can be called only through IShutdown.
        /// </summary>
        void IShutdown.Shutdown(string caller)
        {
            _log.Info($"App is shutting down. Invoking {nameof(OnShutdownStarted)}. Shutdown source: {caller}.");
            OnShutdownStarted?.Invoke(this, EventArgs.Empty);
            _log.Info($"App is shutting down. Disconnecting. Shutdown source: {caller}.");
            // Each step waits at most 2000 ms. On timeout, Wait returns false and the sequence
            // moves on, so a hung disconnect or log flush can't stall shutdown past that limit.
            Task.Run(_vpn.Disconnect).Wait(2000);
            _log.Info($"App is shutting down. Flushing log. Shutdown source: {caller}.");
            Task.Run(_log.Dispose).Wait(2000);
            OnShutdownFinalize?.Invoke(this, EventArgs.Empty);
        }
    }
}
