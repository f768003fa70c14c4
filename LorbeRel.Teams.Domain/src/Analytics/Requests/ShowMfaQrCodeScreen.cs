/*
 * Event with no label for showing the QR code, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaQrCodeScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.ShowQrCode;
        public override string Label => null;
    }
}
