using System;
using System.ServiceProcess;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// The ServiceBase the service control manager (or mono-service) drives: it makes the
    /// configured service on start and passes start and stop on to it. A failure goes to the
    /// exception handler and is rethrown, so the start or stop is reported as failed.
    /// </summary>
    internal class HostedService<T> : ServiceBase
    {
        private readonly ServiceConfigurator<T> _configurator;
        private T _service;

        public HostedService(string serviceName, ServiceConfigurator<T> configurator)
        {
            ServiceName = serviceName;
            _configurator = configurator;
        }

        protected override void OnStart(string[] args)
            => Guard(() =>
            {
                _service = _configurator.Factory();
                _configurator.Start(_service);
            });

        protected override void OnStop()
            => Guard(() => _configurator.Stop(_service));

        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _configurator.ExceptionHandler(ex);
                throw;
            }
        }
    }
}
