using System.Threading.Tasks;
using System.Windows;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Shell;

namespace LorbeRel.Teams.Settings
{
    public partial class SettingsWindowView : B2BWindow, IListen<ShowAppCmd>
    {
        public SettingsWindowView()
        {
            InitializeComponent();
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            // Log may be null; the click still changes the window state.
            Log?.UiAction(UiIntent.Menu, "Minimize");
            WindowState = WindowState.Minimized;
        }

        private void RestoreWindow(object sender, RoutedEventArgs e)
        {
            Log?.UiAction(UiIntent.Menu, "Restore");
            WindowState = WindowState.Normal;
            // Clears the caps that Maximize sets; without this, resizing after a restore would
            // stay limited to the work area.
            MaxWidth = MaxHeight = double.PositiveInfinity;
        }

        private void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.UiAction(UiIntent.Menu, "Maximize");
            WindowState = WindowState.Maximized;

            // Set the window, initially maximized, to be maximized only within the area it occupies (work area) and not including the space the taskbar occupies.
            MaxHeight = SystemParameters.WorkArea.Height + 10; // Adding 10 to overlay the borders that are outside the screen
            MaxWidth = SystemParameters.WorkArea.Width + 10; // Adding 10 to overlay the borders that are outside the screen
        }

        public Task Handle(ShowAppCmd a)
        {
            return SyncTask.Run(() =>
            {
                // Only a minimized window is restored; a maximized one stays maximized before
                // being brought to the front.
                if (WindowState.Minimized == WindowState)
                {
                    WindowState = WindowState.Normal;
                }

                Activate();
            });
        }
    }
}
