/*
 * Current-user contract covering the profile, service credentials, notification tokens, remote
 * settings, services and MFA management. Several reads come wrapped in Expiring. Enabling MFA is a
 * two-step flow for either method: TOTP fetches a secret and then verifies it with a code, and SMS
 * requests a code for a phone number and then verifies it.
 */
using LorbeRel.Teams.Domain.Api.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Api
{
    public interface IB2BUserApi
    {
        Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default);
        Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default);
        /// <summary>
        /// This is the only member keyed by an app user uid, and it takes no cancellation token.
        /// </summary>
        Task<NotificationTokens> GetNotificationTokens(string appUserUid);
        Task<Expiring<UserRemoteSettings>> GetUserRemoteSettings(CancellationToken cancellationToken = default);
        Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default);
        Task<string> GetTotpSecret(CancellationToken cancellationToken = default);
        /// <summary>
        /// The caller passes back the secret from GetTotpSecret along with the user's code. The
        /// result is a list of strings.
        /// </summary>
        Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default);
        Task<Expiring<List<MfaConfigurationItem>>> GetMfaConfiguration(CancellationToken cancellationToken = default);
        Task DisableMfaMethod(MfaType mfaType, CancellationToken cancellationToken = default);
        Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes only the code; the phone number was given earlier to GetSmsCode. Like VerifyTotp,
        /// it returns a list of strings.
        /// </summary>
        Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default);
    }
}
