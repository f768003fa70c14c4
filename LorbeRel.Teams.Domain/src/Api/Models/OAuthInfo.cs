/*
 * Pairs an OAuth authorization code with its redirect URL.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public class OAuthInfo
    {
        public string AuthCode { get; set; }

        public string RedirectUrl { get; set; }
    }
}
