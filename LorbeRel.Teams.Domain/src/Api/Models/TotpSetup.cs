/*
 * Holds a token and code pair used during TOTP setup.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public class TotpSetup
    {
        public string Token { get; set; }

        public string Code { get; set; }
    }
}
