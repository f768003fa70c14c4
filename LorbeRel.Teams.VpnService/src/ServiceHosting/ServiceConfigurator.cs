using System;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// How the hosted service of type T is made, started and stopped, and who hears of its
    /// failures.
    /// </summary>
    public class ServiceConfigurator<T>
    {
        internal Func<T> Factory { get; private set; }
        internal Action<T> Start { get; private set; } = _ => { };
        internal Action<T> Stop { get; private set; } = _ => { };
        internal Action<Exception> ExceptionHandler { get; private set; } = _ => { };

        public void ConstructUsing(Func<T> factory) => Factory = factory;

        public void OnStart(Action<T> start) => Start = start;

        public void OnStop(Action<T> stop) => Stop = stop;

        public void OnException(Action<Exception> handler) => ExceptionHandler = handler;
    }
}
