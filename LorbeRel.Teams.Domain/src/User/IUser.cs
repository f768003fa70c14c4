/*
 * Handles the user's session: restoring a login from storage, signing in with organization, user
 * name and a SecureString password, completing multi-factor login, signing in through a
 * third-party provider, and logging out.
 */
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.User
{
    public interface IUser
    {
        Task TryLoginFromStorage();

        Task Login(
            string organizationId,
            string userName,
            SecureString password,
            CancellationToken cancelToken = default(CancellationToken)
        );

        /// <summary>
        /// Takes a verification code and its MFA type, again keyed by organization id; like the
        /// other two sign-in methods, it accepts an optional cancellation token.
        /// </summary>
        Task LoginMfa(
            string organizationId,
            string verificationCode,
            MfaType mfaType,
            CancellationToken cancelToken = default(CancellationToken)
        );

        Task LoginWith3rdParty(
            string organizationId,
            AuthenticationProvider authenticationProvider,
            CancellationToken cancelToken = default(CancellationToken)
        );

        Task Logout();
    }
}
