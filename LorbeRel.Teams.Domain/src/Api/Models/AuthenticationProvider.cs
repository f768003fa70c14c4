/*
 * Google, AzureAd and Okta take the implicit values 0, 1 and 2.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public enum AuthenticationProvider
    {
        Google,
        AzureAd,
        Okta
    }
}
