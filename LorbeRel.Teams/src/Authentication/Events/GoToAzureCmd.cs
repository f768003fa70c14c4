using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Authentication.Events
{
    /// <summary>
    /// Command message that selects AuthenticationMethodType.AzureAd as the sign-in method.
    /// </summary>
    public class GoToAzureCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToAzureCmd() : base(AuthenticationMethodType.AzureAd)
        {
        }
    }
}
