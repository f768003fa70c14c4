/*
 * Code-behind for the login window: its minimize, restore and maximize handlers log the action and
 * then change the window state, and a ShowAppCmd brings the window forward. Maximizing caps the
 * window size near the work area, and restoring lifts that cap.
 */
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.General.Screens;
using System.Windows;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Shell;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Authentication
{
    public partial class LoginWindowView
        : B2BWindow
        , IListen<ShowAppCmd>
    {
        public LoginWindowView()
        {
            InitializeComponent();
        }

        void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.UiAction(UiIntent.SendFeedback, "Minimize");
            WindowState = WindowState.Minimized;
        }

        void RestoreWindow(object sender, RoutedEventArgs e)
        {
            Log?.UiAction(UiIntent.SendFeedback, "Restore");
            WindowState = WindowState.Normal;
            // Clears the limits set by MaximizeWindow so the normal window can be resized freely.
            MaxWidth = MaxHeight = double.PositiveInfinity;
        }

        void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.UiAction(UiIntent.SendFeedback, "Maximize");
            WindowState = WindowState.Maximized;
            // Example: a 1040-pixel-high work area gives MaxHeight 1050.
            MaxHeight = SystemParameters.WorkArea.Height + 10;
            MaxWidth = SystemParameters.WorkArea.Width + 10;
        }

        public Task Handle(ShowAppCmd a)
        {
            return SyncTask.Run(() =>
            {
                // Only a minimized window is set back to Normal, so a maximized window stays
                // maximized when it is activated.
                if (WindowState.Minimized == WindowState)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
            });
        }
    }
}
