using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using LorbeRel.Teams.Domain.Events;
using ILog = LorbeRel.Teams.Domain.Log.ILog;
using LorbeRel.Teams.General.Helpers;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Shell;

namespace LorbeRel.Teams.Settings
{
    /// <summary>
    /// The settings window: one tab per settings screen, one of them active. It opens where and
    /// how large it was last closed, and closing it by the user brings the main window back.
    /// </summary>
    public class SettingsWindowViewModel : Conductor<SettingsScreen>.Collection.OneActive, IOnlyOneActiveWindow
    {
        private readonly IEvents _events;
        private readonly B2BScreensHelper _screensHelper;
        private readonly List<SettingsScreen> _settingsScreens;
        private SettingsWindowState _windowState = new SettingsWindowState();

        /// <summary>
        /// Set only while ForceClose runs: Shell closes this window to open another, so the main
        /// window is not brought back then.
        /// </summary>
        private bool _isForceClosing;

        public SettingsWindowViewModel(IEvents events, ILog log, IEnumerable<SettingsScreen> settingsScreens)
        {
            _events = events;
            _screensHelper = new B2BScreensHelper(events, log);
            _settingsScreens = settingsScreens.ToList();
        }

        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Settings;

        public void ForceClose()
        {
            _isForceClosing = true;
            TryClose();
            _isForceClosing = false;
        }

        public Task<ExpandoObject> GetInitialWindowSettings()
        {
            IDictionary<string, object> settings = new ExpandoObject();
            settings[nameof(Window.WindowStartupLocation)] = WindowStartupLocation.Manual;
            settings[nameof(Window.Left)] = _windowState.Location.X;
            settings[nameof(Window.Top)] = _windowState.Location.Y;
            settings[nameof(Window.Width)] = _windowState.Size.Width;
            settings[nameof(Window.Height)] = _windowState.Size.Height;
            settings[nameof(Window.WindowState)] = _windowState.IsMaximized ? WindowState.Maximized : WindowState.Normal;
            return Task.FromResult((ExpandoObject) settings);
        }

        /// <summary>
        /// A close by the user shows the main window while this one is still open, since WPF ends
        /// the app as its last window closes.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            base.CanClose(canClose =>
            {
                if (canClose && !_isForceClosing)
                {
                    _events.PublishAndForget(new GoToMainCmd());
                }

                callback(canClose);
            });
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // The window listens to ShowAppCmd and logs, as the other windows do.
            _screensHelper.RegisterViewAsListener(view);
            _screensHelper.SetLoggerToView(view);
        }

        /// <summary>
        /// Closing the window removes the tabs, so each opening adds them again and starts on the
        /// first.
        /// </summary>
        protected override void OnActivate()
        {
            if (Items.Count == 0)
            {
                Items.AddRange(_settingsScreens);
            }

            ActivateItem(Items.FirstOrDefault());
            base.OnActivate();
            _screensHelper.LogViewModelActivated();
        }

        protected override void OnDeactivate(bool close)
        {
            if (close && GetView() is Window window)
            {
                // Left, Top, Width and Height keep the normal bounds while the window is maximized.
                _windowState = new SettingsWindowState
                {
                    IsMaximized = window.WindowState == WindowState.Maximized,
                    Size = new Size(window.Width, window.Height),
                    Location = new Point(window.Left, window.Top)
                };
            }

            base.OnDeactivate(close);
            _screensHelper.LogViewModelDeactivated();
        }
    }
}
