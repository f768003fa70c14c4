/*
 * Keeps at most one of the IOnlyOneActiveWindow windows open in response to navigation messages.
 * Login, logout and the settings command each show the window of the matching type if it is not
 * active, then force-close every other one. GoToMainCmd only shows the main window and closes
 * nothing. Shutdown finalize asks for type None, so when no window has that type, every window is
 * closed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using Caliburn.Micro;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.General.Screens;

namespace LorbeRel.Teams.Shell
{
    public class GoToMainCmd { }
    
    public class GoToSettingsCmd { }

    public class Shell : IListen<UserLoggedInEvent>, IListen<UserLoggedOutEvent>, IListen<GoToMainCmd>, IListen<GoToSettingsCmd>
    {
        private readonly IWindowManager _windowManager;
        private readonly IEnumerable<IOnlyOneActiveWindow> _possibleActiveWindows;

        public Shell(IWindowManager windowManager, IEnumerable<IOnlyOneActiveWindow> possibleActiveWindows, IShutdown shutdown)
        {
            _windowManager = windowManager;
            _possibleActiveWindows = possibleActiveWindows;
            
            // Subscribing here ties window cleanup to the shutdown sequence for as long as the
            // shutdown object exists.
            shutdown.OnShutdownFinalize += OnShutdownFinalize;
        }
        
        public Task Handle(UserLoggedInEvent a) => KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Main);
        
        public Task Handle(UserLoggedOutEvent a) => KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Login);

        public Task Handle(GoToSettingsCmd a) => KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.Settings);

        public Task Handle(GoToMainCmd a) => SyncTask.Run(() =>
        {
            // Single throws unless exactly one main window is registered.
            var mainWindow = _possibleActiveWindows.Single(w => w.Type == OnlyOneActiveWindowType.Main);
            if (!mainWindow.IsActive)
            {
                _windowManager.ShowWindow(mainWindow);
            }
        });

        public async void OnShutdownFinalize(object sender, System.EventArgs args)
        {
            await KeepOnlyOneWindowOpened(OnlyOneActiveWindowType.None);
        }

        private async Task KeepOnlyOneWindowOpened(OnlyOneActiveWindowType type)
        {
            // SingleOrDefault returns null when no window has the type, and throws when two or
            // more do.
            var windowToOpen = _possibleActiveWindows.SingleOrDefault(w => w.Type == type);
            // A null window makes this comparison false, so nothing is shown. A window that is
            // already active is left as it is.
            if (windowToOpen?.IsActive == false)
            {
                _windowManager.ShowWindow(windowToOpen, null, await windowToOpen.GetInitialWindowSettings());
            }

            // Windows are compared by reference, so only the chosen window survives. With a null
            // choice, all of them are closed.
            foreach (var window in _possibleActiveWindows)
            {
                if (window != windowToOpen)
                {
                    window.ForceClose();
                }
            }
        }
    }
}
