/*
 * Event carrying a TOTP secret string, which may be null.
 */
namespace LorbeRel.Teams.Mfa.Enable.Events
{
    public class GotTotpSecretEvent
    {
        public GotTotpSecretEvent(string? totpSecret)
        {
            TotpSecret = totpSecret;
        }

        public string? TotpSecret { get; }
    }
}
