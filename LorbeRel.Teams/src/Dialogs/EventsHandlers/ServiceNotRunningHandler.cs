using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Service;
using LorbeRel.Teams.General;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Dialogs.EventsHandlers
{
    /// <summary>
    /// Offers to restart the VPN service. The event comes after every failed attempt to reach the
    /// service, so it repeats while the service is down: Dialogs refuses the same dialog while one
    /// is open, and no dialog is shown while a restart runs.
    /// </summary>
    public class ServiceNotRunningHandler : IListen<ServiceNotRunningEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IService _service;
        private readonly IUiThread _uiThread;
        private bool _isRestarting;

        public ServiceNotRunningHandler(IDialogs dialogs, IService service, IUiThread uiThread)
        {
            _dialogs = dialogs;
            _service = service;
            _uiThread = uiThread;
        }

        public Task Handle(ServiceNotRunningEvent e)
        {
            return SyncTask.Run(() =>
            {
                // The channel's retry loop publishes this and must not wait for the dialog, so the
                // dialog is queued on the UI thread.
                _uiThread.ScheduleInEventQueue(() =>
                {
                    if (_isRestarting)
                    {
                        return;
                    }

                    _dialogs.Show(new GeneralDialogViewModel(
                        () => Texts.ServiceNotRunningTitle,
                        description: () => Texts.ServiceNotRunningDescription,
                        primaryButtonText: () => Texts.ButtonRestart,
                        secondaryButtonText: () => Texts.ButtonCancel,
                        primaryButtonAction: RestartService));
                });
            });
        }

        private async Task RestartService()
        {
            _isRestarting = true;
            try
            {
                await _service.Restart();
            }
            finally
            {
                _isRestarting = false;
            }
        }
    }
}
