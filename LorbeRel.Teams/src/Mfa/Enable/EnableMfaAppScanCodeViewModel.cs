using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Mfa.Enable.Events;

namespace LorbeRel.Teams.Mfa.Enable
{
    /// <summary>
    /// Shows the secret to add to the authenticator app, typed in or scanned as the text of its
    /// QR code.
    /// </summary>
    public class EnableMfaAppScanCodeViewModel : B2BMfaScreen, IListen<GotTotpSecretEvent>
    {
        private const string Issuer = "LorbeRel Teams";
        private string _secret;

        public EnableMfaAppScanCodeViewModel(IEvents events, ILog log) : base(events, log)
        {
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupAppScanCode;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaQrCodeScreen();

        public string Secret
        {
            get => _secret;
            private set
            {
                if (Set(ref _secret, value))
                {
                    NotifyOfPropertyChange(nameof(QrCodeText));
                }
            }
        }

        /// <summary>
        /// The key URI that authenticator apps read from a QR code.
        /// </summary>
        public string QrCodeText => string.IsNullOrEmpty(Secret)
            ? null
            : $"otpauth://totp/{Uri.EscapeDataString(Issuer)}?secret={Uri.EscapeDataString(Secret)}&issuer={Uri.EscapeDataString(Issuer)}";

        public Task Handle(GotTotpSecretEvent e)
        {
            return SyncTask.Run(() => Secret = e.TotpSecret);
        }

        public Task Continue()
        {
            return Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupAppVerify));
        }
    }
}
