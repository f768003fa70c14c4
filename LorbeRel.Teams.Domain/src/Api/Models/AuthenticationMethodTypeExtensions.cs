/*
 * Maps an authentication method type one to one onto the matching authentication provider for
 * Google, AzureAd and Okta. Any other value throws ArgumentOutOfRangeException, so a new method
 * type needs its own case here.
 */
using System;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public static class AuthenticationMethodTypeExtensions
    {
        public static AuthenticationProvider ToAuthenticationProvider(this AuthenticationMethodType authenticationMethodType)
        {
            switch (authenticationMethodType)
            {
                case AuthenticationMethodType.Google:
                    return AuthenticationProvider.Google;
                case AuthenticationMethodType.AzureAd:
                    return AuthenticationProvider.AzureAd;
                case AuthenticationMethodType.Okta:
                    return AuthenticationProvider.Okta;
                default:
                    throw new ArgumentOutOfRangeException(nameof(authenticationMethodType), authenticationMethodType, null);
            }
        }
    }
}
