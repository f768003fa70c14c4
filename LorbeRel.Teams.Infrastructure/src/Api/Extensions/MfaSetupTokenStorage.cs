namespace LorbeRel.Teams.Infrastructure.Api.Extensions
{
    /// <summary>
    /// Holds the token of a sign-in that must set up two-factor authentication first, from the
    /// answer that asked for the setup until the setup is verified. The setup calls send it in
    /// place of a session.
    /// </summary>
    public class MfaSetupTokenStorage
    {
        public string Token { get; set; }
    }
}
