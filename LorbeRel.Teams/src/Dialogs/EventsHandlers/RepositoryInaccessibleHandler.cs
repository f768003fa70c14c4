using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.General;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Dialogs.EventsHandlers
{
    public class RepositoryInaccessibleHandler : IListen<RepositoryInaccessibleEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IUiThread _uiThread;

        public RepositoryInaccessibleHandler(IDialogs dialogs, IUiThread uiThread)
        {
            _dialogs = dialogs;
            _uiThread = uiThread;
        }

        /// <summary>
        /// The repository publishes this from its worker thread, so the dialog is queued on the UI
        /// thread. The file names hold the user's profile path, so they are masked in the log.
        /// </summary>
        public Task Handle(RepositoryInaccessibleEvent e)
        {
            return SyncTask.Run(() =>
            {
                _uiThread.ScheduleInEventQueue(() => _dialogs.ShowError(
                    () => Texts.RepositoryInaccessibleTitle,
                    description: () => Texts.RepositoryInaccessibleDescription,
                    descriptionStringFormatParams: new object[] {e.FullFileNames},
                    hasSensitiveData: true));
            });
        }
    }
}
