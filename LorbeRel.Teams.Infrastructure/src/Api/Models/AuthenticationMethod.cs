using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Infrastructure.Api.Models
{
    /// <summary>
    /// One sign-in method of an organization; a method the client does not know reads as Unknown.
    /// </summary>
    public class AuthenticationMethod
    {
        public AuthenticationMethodType Method { get; set; }
    }
}
