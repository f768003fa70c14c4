/*
 * Shows Caliburn.Micro screens as modal dialogs through the window manager, refusing one that is
 * already open. It also wires window events so a dialog window is activated once its content is
 * rendered, and its owner window is reactivated when it closes. Show adds the screen to a shared
 * open list, blocks in ShowDialog until the window closes, then removes it and logs the close. The
 * event handlers are static methods so the same delegate can be removed again, and each handler
 * detaches itself after it has run.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using LorbeRel.Teams.Domain.Log;
using ILog = LorbeRel.Teams.Domain.Log.ILog;
using ViewAttachedEventArgs = Caliburn.Micro.ViewAttachedEventArgs;

namespace LorbeRel.Teams.Dialogs
{
    public class Dialogs : IDialogs
    {
        private readonly IWindowManager _windowManager;
        private readonly ILog _log;

        /// <summary>
        /// Screens currently inside ShowDialog. Contains uses Equals, so a GeneralDialogViewModel
        /// with the same texts and flags as an open one counts as a duplicate even when it is a
        /// different instance.
        /// </summary>
        private readonly List<Screen> _openDialogs = new List<Screen>();

        public Dialogs(IWindowManager windowManager, ILog log)
        {
            _windowManager = windowManager;
            _log = log;
        }

        public void Show(Screen dialogVm)
        {
            if (_openDialogs.Contains(dialogVm))
            {
                _log.Warn($"Not showing a duplicate dialog: {dialogVm}");
                return;
            }

            // NOTE: using two events instead of lambda to make Unsubscribe work on close, when necessary
            dialogVm.ViewAttached -= OnViewAttached;
            dialogVm.ViewAttached += OnViewAttached;
            _openDialogs.Add(dialogVm);
            _windowManager.ShowDialog(dialogVm);
            // Runs only after the modal window has closed. The log text is taken afterwards so
            // that a dialog's ToString can include the chosen answer.
            _openDialogs.Remove(dialogVm);
            _log.UiAction(UiIntent.CloseDialog, dialogVm.ToString());
        }

        private static void OnViewAttached(object sender, ViewAttachedEventArgs args)
        {
            if (!(args.View is Window window))
                return;

            // NOTE: using two events instead of lambda to make Unsubscribe work on close, when necessary
            window.ContentRendered -= OnWindowContentRendered;
            window.ContentRendered += OnWindowContentRendered;

            window.Closed -= OnWindowClosed;
            window.Closed += OnWindowClosed;

            if (sender is Screen screen)
            {
                screen.ViewAttached -= OnViewAttached;
            }
        }

        private static void OnWindowContentRendered(object sender, System.EventArgs args)
        {
            if (!(sender is Window window))
                return;

            window.Activate();
            window.ContentRendered -= OnWindowContentRendered;
        }

        private static void OnWindowClosed(object sender, System.EventArgs e)
        {
            if ((sender as Window)?.Owner is Window parentWindow)
            {
                parentWindow.Activate();
                (sender as Window).Closed -= OnWindowClosed;
            }
        }
    }
}
