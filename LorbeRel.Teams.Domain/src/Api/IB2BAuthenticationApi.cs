/*
 * Authentication contract for an organization login. It offers email/password login with the
 * password as a SecureString, an OAuth pair that fetches provider info and then exchanges an auth
 * code, and MFA code login. It also fetches MFA configuration by token, sends an MFA SMS and lists
 * an organization's allowed authentication methods.
 */
using LorbeRel.Teams.Domain.Api.Models;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Api
{
    public interface IB2BAuthenticationApi
    {
        /// <param name="organizationId">Organization ID associated with user's organization</param>
        /// <param name="email">Traditional email</param>
        /// <param name="password">Password that belongs to email</param>
        Task Login(string organizationId, string email, SecureString password, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the code together with the MfaType it belongs to, so the same call covers the
        /// TOTP, SMS and recovery methods.
        /// </summary>
        Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default);
        /// <summary>
        /// SignOut alone takes no cancellation token.
        /// </summary>
        Task SignOut();
        Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike Login and LoginMfa, which return a bare Task, this returns a bool result.
        /// </summary>
        Task<bool> LoginWithOAuth(string authCode, CancellationToken cancellationToken = default);
        Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Keyed by an MFA token string, whereas IB2BUserApi.GetMfaConfiguration takes no token and
        /// returns an Expiring list.
        /// </summary>
        Task<List<MfaConfigurationItem>> GetMfaConfiguration(string mfaToken, CancellationToken cancellationToken = default);
        Task SendMfaSms(CancellationToken cancellationToken = default);
    }
}
