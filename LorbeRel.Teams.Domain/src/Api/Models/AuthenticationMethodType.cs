/*
 * Unknown is -1, so Google is 0 and the later members count up from there.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public enum AuthenticationMethodType
    {
        Unknown = -1,
        Google,
        EmailPassword,
        AzureAd,
        Okta
    }
}
