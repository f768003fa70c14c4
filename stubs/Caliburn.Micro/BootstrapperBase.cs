// Stand-in for Caliburn.Micro 3.2.0: the base of the application's bootstrapper. Initialize hands
// the container lookup to view model location and joins the application's startup to the
// overridable handler.
using System;
using System.Windows;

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

            var application = Application.Current;
            if (application != null)
            {
                application.Startup += OnStartup;
            }
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }
    }
}
