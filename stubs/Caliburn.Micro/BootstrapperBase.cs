// Stand-in for Caliburn.Micro 3.2.0: the base of the application's bootstrapper. Initialize hands
// the container lookup to view model location, runs Configure and joins the application's
// startup, exit and unhandled exceptions to the overridable handlers.
using System;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class BootstrapperBase
    {
        private bool _isInitialized;

        /// <summary>
        /// Runs once; call it from the constructor, after the Application exists.
        /// </summary>
        protected void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            IoC.GetInstance = GetInstance;
            Configure();

            var application = Application.Current;
            if (application != null)
            {
                application.Startup += OnStartup;
                application.Exit += OnExit;
                application.DispatcherUnhandledException += OnUnhandledException;
            }
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
