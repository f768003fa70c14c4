/*
 * Turns a KillSwitchFailedEvent into an error dialog whose title depends on whether enabling or
 * disabling failed.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.KillSwitch;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Dialogs.EventsHandlers
{
    public class KillSwitchFailedHandler: IListen<KillSwitchFailedEvent>
    {
        private const int ERROR_FILE_NOT_FOUND = 2;
        private readonly IDialogs _dialogs;

        public KillSwitchFailedHandler(IDialogs dialogs)
        {
            _dialogs = dialogs;
        }

        public Task Handle(KillSwitchFailedEvent e)
        {
            return SyncTask.Run(() =>
            {
                Expression<Func<string>> title = e.FailedAction == KillSwitchAction.Enable ? (Expression<Func<string>>) (() => Texts.KillSwitchFailedEnableTitle) : () => Texts.KillSwitchFailedDisableTitle;
                // A KillSwitchException carrying Win32 error 2 (file not found) gets a fixed
                // reinstall message instead of the exception text. Every other failure, including
                // a null exception, falls through to the default description, which shows the
                // exception message when there is one.
                if (e.Exception is KillSwitchException kse && kse.Win32ErrorCode == ERROR_FILE_NOT_FOUND)
                {
                    _dialogs.ShowError(title, description: () => Texts.FileCorruptedErrorTryReinstall);
                    return;
                }
                _dialogs.ShowErrorDefaultDescription(title, ex: e.Exception);
            });
        }
    }
}
