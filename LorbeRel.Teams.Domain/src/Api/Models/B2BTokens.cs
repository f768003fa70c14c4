/*
 * Holds an access token and its refresh token, each as a B2BSecureString.
 */
using LorbeRel.Teams.Domain.Encryption;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class B2BTokens
    {
        public B2BSecureString Token { get; set; }

        public B2BSecureString RefreshToken { get; set; }
    }
}
