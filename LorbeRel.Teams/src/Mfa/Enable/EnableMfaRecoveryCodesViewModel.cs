using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Mfa.Enable.Events;

namespace LorbeRel.Teams.Mfa.Enable
{
    /// <summary>
    /// Last step of a setup: shows the recovery codes of the method just enabled, to be kept.
    /// There is no way back, as the verified step cannot be repeated.
    /// </summary>
    public class EnableMfaRecoveryCodesViewModel : B2BMfaScreen, IListen<GotMfaRecoveryCodesEvent>
    {
        private List<string> _recoveryCodes;

        public EnableMfaRecoveryCodesViewModel(IEvents events, ILog log) : base(events, log)
        {
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupRecoveryCodes;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaRecoveryCodesScreen();

        public override bool CanGoBack => false;

        public List<string> RecoveryCodes
        {
            get => _recoveryCodes;
            private set => Set(ref _recoveryCodes, value);
        }

        public Task Handle(GotMfaRecoveryCodesEvent e)
        {
            return SyncTask.Run(() => RecoveryCodes = e.RecoveryCodes);
        }

        /// <summary>
        /// The codes are kept: MfaLoginAfterFirstSetupHandler leads on from the setup.
        /// </summary>
        public override void TryClose(bool? dialogResult = null)
        {
            Events.PublishAndForget(new MfaRecoveryCodesKeptEvent());
        }
    }
}
