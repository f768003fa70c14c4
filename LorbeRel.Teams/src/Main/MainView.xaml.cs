/*
 * Code-behind for a window that docks to the right edge of the screen work area at full height,
 * hides when keyboard focus leaves it, and is shown and activated on a ShowAppCmd. It logs a UI
 * action naming whichever of three panels is visible: once on load, then each time a panel becomes
 * visible. Its visibility is mirrored onto the view model's tray icon. A static SystemParameters
 * subscription is made in the constructor and removed on Closed.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Shell;

namespace LorbeRel.Teams.Main
{
    public partial class MainView : B2BWindow, IListen<ShowAppCmd>
    {
        public MainView()
        {
            InitializeComponent();
            SystemParameters.StaticPropertyChanged += OnSystemParametersChanged;
            // A static event holds a reference to its subscribers, so unsubscribing on Closed
            // keeps the closed window from staying reachable through SystemParameters.
            Closed += (sender, args) => { SystemParameters.StaticPropertyChanged -= OnSystemParametersChanged; };
            Loaded += (sender, args) =>
            {
                // Panels are checked in this order, and only the first visible one is logged;
                // PanelIsVisibleChanged ignores changes before load, so this covers the initial
                // screen.
                if (LoadingPanel.IsVisible)
                {
                    Log.UiAction(new ShowGatewaysLoadingScreen());
                }
                else if (NoGatewaysPanel.IsVisible)
                {
                    Log.UiAction(new ShowNoGatewaysScreen());
                }
                else if (GatewaysPanel.IsVisible)
                {
                    Log.UiAction(new ShowGatewaysMainScreen());
                }
            };
        }

        public Task Handle(ShowAppCmd a) =>
            SyncTask.Run(() =>
            {
                // Show runs only when the window is Hidden; Activate runs in every case to bring
                // the window forward.
                if (Visibility.Hidden == Visibility)
                {
                    Show();
                }

                Activate();
            });

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustSizeAndHeight();
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            AdjustSizeAndHeight();
        }

        private void OnSystemParametersChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other system parameter changes are ignored; only a work-area change re-docks the
            // window.
            if (e.PropertyName == nameof(SystemParameters.WorkArea))
            {
                AdjustSizeAndHeight();
            }
        }

        private void AdjustSizeAndHeight()
        {
            // Example: work area right edge 1920 and width 400 give Left 1520, flush against the
            // right edge; height and top then span the whole work area.
            Left = (SystemParameters.WorkArea.Right - Width);
            Height = SystemParameters.WorkArea.Height;
            Top = SystemParameters.WorkArea.Top;
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue false means focus has left the window and all its descendants.
            if (!(bool)e.NewValue)
            {
                Hide();
            }
        }

        private void PanelIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Skips both changes before load and panels becoming hidden, so only a panel that has
            // just appeared is logged.
            if (!IsLoaded || e.NewValue is bool visible && !visible)
            {
                return;
            }

            if (sender == LoadingPanel)
            {
                Log.UiAction(new ShowGatewaysLoadingScreen());
            }
            else if (sender == NoGatewaysPanel)
            {
                Log.UiAction(new ShowNoGatewaysScreen());
            }
            else if (sender == GatewaysPanel)
            {
                Log.UiAction(new ShowGatewaysMainScreen());
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as MainViewModel;
            // A DataContext that is not a MainViewModel leaves the tray icon untouched.
            if (vm is null)
            {
                return;
            }

            if (e.NewValue is bool value)
            {
                vm.TrayIcon.IsMainWindowActive = value;
            }
        }
    }
    
}
