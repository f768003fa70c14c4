using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.General;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Dialogs.EventsHandlers
{
    /// <summary>
    /// Offers to install a new version. An optional update can be put off: the dialog then comes
    /// back after the remind interval. A forced update has no way to put it off.
    /// </summary>
    public class NewUpdateAvailableHandler : IListen<NewUpdateAvailableEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IUpdates _updates;
        private readonly ITimer _timer;
        private readonly IUiThread _uiThread;
        private readonly TimeSpan _remindInterval;

        public NewUpdateAvailableHandler(IDialogs dialogs, IUpdates updates, ITimer timer, IUiThread uiThread,
            TimeSpan remindInterval)
        {
            _dialogs = dialogs;
            _updates = updates;
            _timer = timer;
            _uiThread = uiThread;
            _remindInterval = remindInterval;
        }

        /// <summary>
        /// Queued on the UI thread, so the update check that published the event does not wait for
        /// the dialog.
        /// </summary>
        public Task Handle(NewUpdateAvailableEvent e)
        {
            return SyncTask.Run(() => _uiThread.ScheduleInEventQueue(() => ShowUpdateDialog(e)));
        }

        private void ShowUpdateDialog(NewUpdateAvailableEvent e)
        {
            // A newer dialog replaces a pending reminder.
            _timer.Stop();
            Func<Task> remindLater = () => SyncTask.Run(() => _timer.ScheduleOnce(_remindInterval, () => ShowUpdateDialog(e)));

            _dialogs.Show(new GeneralDialogViewModel(
                () => Texts.NewAppVersionAvailable,
                new object[] {e.UpdateInfo.Title},
                () => e.UpdateInfo.Description,
                primaryButtonText: () => Texts.ButtonUpdate,
                secondaryButtonText: e.IsForceUpdate ? null : (Expression<Func<string>>) (() => Texts.ButtonDoLater),
                primaryButtonAction: _updates.Update,
                secondaryButtonAction: remindLater,
                closeAction: e.IsForceUpdate ? null : remindLater,
                isCloseButtonHidden: e.IsForceUpdate));
        }
    }
}
