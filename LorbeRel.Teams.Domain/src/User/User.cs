/*
 * Drives login and logout for the app user. Each login route first authenticates through the
 * authentication API. It then loads every essential login info from the API in two passes, high
 * priority first, stores the organization id and publishes a logged-in event. At startup the same
 * state is rebuilt from the current-user store instead. Logout goes through the API, and the
 * token-deletion event that results becomes a logged-out event.
 */
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.User
{
    public class User : IUser, IListen<TokensDeletedEvent>
    {
        private readonly IEvents _events;
        private readonly IB2BAuthenticationApi _authenticationApi;
        private readonly System.Collections.Generic.IEnumerable<IEssentialLoginInfo> _essentialLoginInfos;
        private readonly ILog _log;
        private readonly ICurrentUserStateRepository _stateRepository;

        /// <summary>
        /// True only while SignOut is running, so the TokensDeletedEvent handler logs an app-driven
        /// logout only when the user did not ask for one.
        /// </summary>
        private bool _initiatedLogout;

        public User(
            IEvents events,
            IB2BAuthenticationApi authenticationApi,
            ICurrentUserStateRepository stateRepository,
            System.Collections.Generic.IEnumerable<IEssentialLoginInfo> essentialLoginInfos,
            ILog log)
        {
            _events = events;
            _authenticationApi = authenticationApi;
            _stateRepository = stateRepository;
            _essentialLoginInfos = essentialLoginInfos;
            _log = log;
        }

        /// <summary>
        /// HandleMfa raises the MFA prompt but still rethrows, so UpdateLoggedInInfo runs only when
        /// the password login needs no second factor.
        /// </summary>
        public async Task Login(string organizationId, string userName, SecureString password, CancellationToken cancelToken = default)
        {
            await HandleMfa(async () =>
            {
                await _authenticationApi.Login(organizationId, userName, password, cancelToken);
                return new DalnoTro.Utils.Void();
            });

            await UpdateLoggedInInfo(organizationId, cancelToken);
        }

        /// <summary>
        /// Second step after Login threw for MFA; the organization id is passed again because the
        /// first attempt never reached the point where it is stored.
        /// </summary>
        public async Task LoginMfa(string organizationId, string verificationCode, MfaType mfaType,  CancellationToken cancelToken = default)
        {
            await _authenticationApi.LoginMfa(verificationCode, mfaType, cancelToken);
            await UpdateLoggedInInfo(organizationId, cancelToken);
        }

        public async Task LoginWith3rdParty(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancelToken = default)
        {
            // The loop below polls every two seconds with no attempt limit, so only cancellation
            // or an exception ends the wait for a user who never finishes the provider login.
            var oAuthRetryFrequency = TimeSpan.FromSeconds(2);

            var loginInfo = await _authenticationApi.GetOAuthInfo(organizationId, authenticationProvider, cancelToken);

            if (!Uri.TryCreate(loginInfo.RedirectUrl, UriKind.Absolute, out var loginUri))
            {
                throw new FailedDeserializeException("Invalid redirect Uri format", loginInfo.RedirectUrl, _log.Error);
            }

            await _events.Publish(new RedirectUserToLoginUrlEvent(loginUri));

            while (true)
            {
                await Task.Delay(oAuthRetryFrequency, cancelToken);
                cancelToken.ThrowIfCancellationRequested();

                // A false result retries after the next delay; an MFA exception from HandleMfa
                // propagates and ends the loop.
                var isTokenVerified = await HandleMfa(() => _authenticationApi.LoginWithOAuth(loginInfo.AuthCode, cancelToken));
                if (!isTokenVerified)
                {
                    continue;
                }

                await UpdateLoggedInInfo(organizationId, cancelToken);
                break;
            }
        }

        public async Task TryLoginFromStorage()
        {
            var organizationId = (await _stateRepository.Get<OrganizationInfo>()).IfNull(new OrganizationInfo()).OrganizationId;
            var hasOrganizationId = string.IsNullOrEmpty(organizationId) == false;
            var isLoggedOut = hasOrganizationId == false || await _stateRepository.Exists<B2BTokens>() == false;

            // The && short-circuits fix the order: infos load from storage only when an
            // organization id and tokens exist, and low-priority infos load only after every
            // high-priority one succeeded, so UserInfo binds the settings store first.
            var highPriorityInfosLoaded = isLoggedOut == false && await TryLoadEssentialInfos(eui => eui.IsHighPriority);
            var lowPriorityInfosLoaded = highPriorityInfosLoaded && await TryLoadEssentialInfos(eui => !eui.IsHighPriority);

            if (lowPriorityInfosLoaded)
            {
                await _events.Publish(new UserLoggedInEvent(organizationId));
            }
            else
            {
                await _events.Publish(new UserLoggedOutEvent());
            }
        }

        public async Task Logout()
        {
            _initiatedLogout = true;

            try
            {
                await _authenticationApi.SignOut();
            }
            finally
            {
                // Clears the flag even when SignOut throws, so a later token deletion the user did
                // not ask for is still logged as app-driven.
                _initiatedLogout = false;
            }
        }

        public Task Handle(TokensDeletedEvent args)
        {
            if (!_initiatedLogout)
            {
                _log.UiAction(new LogoutByApp());
            }

            return _events.Publish(new UserLoggedOutEvent());
        }

        /// <summary>
        /// Turns the API's MFA exceptions into UI commands, logs them, then rethrows so callers
        /// abort their login flow; the enter-MFA command lists only the enabled methods fetched for
        /// the exception's MFA token.
        /// </summary>
        private async Task<T> HandleMfa<T>(Func<Task<T>> apiCall)
        {
            try
            {
                return await apiCall();
            }
            catch (MustEnterMfaException mustEnterMfaException)
            {
                _log.UiAction(new MfaAuthRequired());
                _events.PublishAndForget(new MustEnterMfaCmd((await _authenticationApi.GetMfaConfiguration(mustEnterMfaException.MfaToken)).Where(x => x.Enabled)));
                throw;
            }
            catch (MustSetupMfaException)
            {
                _log.UiAction(new MfaSetupRequired());
                _events.PublishAndForget(new MustSetupMfaCmd());
                throw;
            }
        }

        /// <summary>
        /// The two passes run in sequence so the low-priority loaders start only after every
        /// high-priority one has finished; the organization id is written only after both passes
        /// succeed.
        /// </summary>
        private async Task UpdateLoggedInInfo(string organizationId, CancellationToken cancelToken)
        {
            try
            {
                await WhenAllSuccessful(_essentialLoginInfos.Where(eui => eui.IsHighPriority), cancelToken);
                await WhenAllSuccessful(_essentialLoginInfos.Where(eui => !eui.IsHighPriority), cancelToken);
                await _stateRepository.UpdateSingle(new OrganizationInfo { OrganizationId = organizationId }.ToOption());
                await _events.Publish(new UserLoggedInEvent(organizationId));
            }
            catch (DomainException)
            {
                // A DomainException from any step publishes a logged-out event so listeners clear
                // partial state, then rethrows; other exception types skip this.
                await _events.Publish(new UserLoggedOutEvent());
                throw;
            }
        }

        private async Task WhenAllSuccessful(System.Collections.Generic.IEnumerable<IEssentialLoginInfo> essentialLoginInfos, CancellationToken cancelToken)
        {
            await Tasks.WhenAllSuccessful(essentialLoginInfos.Select<IEssentialLoginInfo, Func<CancellationToken, Task>>(eui => eui.LoadFromApi), cancelToken);
        }

        private async Task<bool> TryLoadEssentialInfos(Func<IEssentialLoginInfo, bool> whereFunc)
        {
            // Loads all matching infos concurrently and returns true only when each one reports
            // success; with no matching infos, All returns true.
            var loadStatus = await Task.WhenAll(_essentialLoginInfos.Where(whereFunc).Select(eui => eui.LoadFromRepository()));
            var allEssentialInfosLoaded = loadStatus.All(b => b);

            return allEssentialInfosLoaded;
        }

        public class OrganizationInfo
        {
            public string OrganizationId { get; set; }
        }
    }
}
