/*
 * Shows the VPN protocol choices and applies the one the user picks. SelectProtocol asks the
 * protocol settings which conflict the change would cause, then applies it at once, asks the user
 * to confirm a reconnect, or offers to pick a new gateway. Either way the on-screen selection is
 * reset to _actualProtocol when the method ends. Only VpnProtocolSettingChangedEvent moves
 * _actualProtocol, and with it the selection, to the new value. A failed apply shows a "try again"
 * dialog that calls SelectProtocol again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using ILog = LorbeRel.Teams.Domain.Log.ILog;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Resources;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Settings
{
    public class VpnProtocolSettingsViewModel : SettingsScreen,
        IListen<VpnProtocolSettingChangedEvent>
    {
        private readonly IVpnProtocolSettings _vpnProtocolSettings;
        private readonly IDialogs _dialogs;

        /// <summary>
        /// Last protocol reported by VpnProtocolSettingChangedEvent. It holds the enum default
        /// until the first event arrives.
        /// </summary>
        private VpnProtocolSetting _actualProtocol;

        private List<VpnProtocolSetting> _protocols;
        private VpnProtocolSetting _uiSelectedProtocol;

        public VpnProtocolSettingsViewModel(
            IEvents events,
            ILog log,
            IVpnProtocolSettings vpnProtocolSettings,
            IDialogs dialogs) : base(events, log)
        {
            _vpnProtocolSettings = vpnProtocolSettings;
            _dialogs = dialogs;
            DisplayName = Texts.VpnProtocolSettingsTitle;

            // Every value of the enum is listed, in declaration order.
            Protocols = Enum.GetValues(typeof(VpnProtocolSetting)).Cast<VpnProtocolSetting>().ToList();
        }

        public List<VpnProtocolSetting> Protocols
        {
            get => _protocols;
            private set => Set(ref _protocols, value);
        }

        public VpnProtocolSetting UiSelectedProtocol
        {
            get => _uiSelectedProtocol;
            private set => Set(ref _uiSelectedProtocol, value);
        }

        public async Task SelectProtocol(VpnProtocolSetting protocol)
        {
            // A repeat pick changes nothing. It only raises the change notification, so bound
            // controls re-read the current value.
            if (protocol == UiSelectedProtocol)
            {
                NotifyOfPropertyChange(() => UiSelectedProtocol);

                return;
            }

            // The selection shows the requested protocol while the conflict check and dialogs run.
            UiSelectedProtocol = protocol;

            try
            {
                var conflict = _vpnProtocolSettings.GetConflict(protocol);

                // The conflict is read once here and passed on unchanged to SetVpnProtocol, so the
                // setting is applied under the same conflict the user was shown.
                switch (conflict)
                {
                    case ProtocolChangeConflict.None:
                        await TrySetProtocol(protocol, conflict);

                        break;

                    case ProtocolChangeConflict.NeedReconnect:
                        // The protocol is not applied yet. It is set only if the user presses the
                        // dialog's primary button.
                        ShowReconnectNeededDialog(async () => await TrySetProtocol(protocol, conflict));

                        break;

                    case ProtocolChangeConflict.NoReconnectTarget:
                        // When the gateway has no servers for the new protocol, a successful set
                        // also closes the parent screen through IClose. A failed set leaves it
                        // open.
                        async Task OnConfirmed()
                        {
                            if (await TrySetProtocol(protocol, conflict))
                            {
                                ((IClose)Parent).TryClose();
                            }
                        }

                        ShowNoReconnectTargetDialog(OnConfirmed);

                        break;

                    // Any conflict value not handled above gets an error dialog with an
                    // ArgumentException naming that value.
                    default:
                        ShowUnsupportedConflictDialog(conflict);

                        break;
                }
            }
            finally
            {
                // Rollback selected protocol. It will be changed by VpnProtocolSettingChangedEvent on success
                UiSelectedProtocol = _actualProtocol;
            }
        }

        /// <summary>
        /// Sets both the actual and the displayed protocol from the event. The synchronous
        /// assignment is wrapped in a task to fit IListen.
        /// </summary>
        public Task Handle(VpnProtocolSettingChangedEvent e) => SyncTask.Run(() =>
            _actualProtocol = UiSelectedProtocol = e.NewValue);

        protected override void OnActivate()
        {
            base.OnActivate();
            Log.UiAction(new OpenVpnProtocolPreferences());
        }

        /// <summary>
        /// Returns true when the settings accepted the protocol. It returns false when
        /// SituationChangedWhileConfirmingException shows that the situation changed during
        /// confirmation, and shows the retry dialog. Any other exception propagates to the caller.
        /// </summary>
        private async Task<bool> TrySetProtocol(VpnProtocolSetting protocol, ProtocolChangeConflict conflict)
        {
            try
            {
                await _vpnProtocolSettings.SetVpnProtocol(protocol, conflict);
                
                return true;
            }
            catch (SituationChangedWhileConfirmingException)
            {
                ShowSomethingWentWrongDialog(protocol);
                
                return false;
            }
        }

        private void ShowSomethingWentWrongDialog(VpnProtocolSetting protocol)
        {
            // "Try again" runs SelectProtocol anew, so the conflict is checked again. The earlier
            // rollback means the equality check does not skip it unless that protocol has
            // meanwhile become the actual one.
            _dialogs.Show(new GeneralDialogViewModel(
                title: () => Texts.ErrorSelectingProtocolTitle,
                description: () => Texts.ErrorSomethingWentWrongWhileSettingProtocolDescription,
                primaryButtonText: () => Texts.ButtonTryAgain,
                primaryButtonAction: () => SelectProtocol(protocol)));
        }

        private void ShowUnsupportedConflictDialog(ProtocolChangeConflict conflict) => _dialogs
            .ShowErrorDefaultDescription(
                () => Texts.ErrorSelectingProtocolTitle,
                ex: new ArgumentException($"Unsupported ProtocolChangeVpnConnectionConflict {conflict}"));

        /// <summary>
        /// The primary button runs the given action. The cancel button has no action attached.
        /// </summary>
        private void ShowNoReconnectTargetDialog(Func<Task> chooseGatewayAction) => _dialogs.Show(
            new GeneralDialogViewModel(
                title: () => Texts.NoServersWithThisProtocol,
                description: () => Texts.ErrorNoServersInGatewayForNewProtocolDescription,
                primaryButtonText: () => Texts.ButtonSelectNewGateway,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: chooseGatewayAction));

        private void ShowReconnectNeededDialog(Func<Task> reconnectAction) => _dialogs.Show(
            new GeneralDialogViewModel(
                title: () => Texts.ReconnectNeededTitle,
                description: () => Texts.ReconnectNeededVpnProtocolChangeDescription,
                primaryButtonText: () => Texts.ButtonOk,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: reconnectAction));
    }
}
