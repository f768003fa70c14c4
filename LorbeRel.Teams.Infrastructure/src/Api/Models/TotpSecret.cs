namespace LorbeRel.Teams.Infrastructure.Api.Models
{
    /// <summary>
    /// The shared secret the authenticator app is set up with.
    /// </summary>
    public class TotpSecret
    {
        public string Secret { get; set; }
    }
}
