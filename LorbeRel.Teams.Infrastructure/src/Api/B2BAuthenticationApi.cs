/*
 * Signs users in to a remote business-account authentication service over HTTP: it lists the
 * allowed methods, runs password and OAuth logins and second-factor steps, and signs out. Two
 * event handlers store the device identifier and OS details in fields, and AddDeviceHeaders later
 * stamps them on login requests, so those events should arrive before any login. Password, OAuth
 * and second-factor logins pass through HandleMfa, which keeps the second-factor token from a
 * MustEnterMfaException and clears it after a successful call; LoginMfa and SendMfaSms then read
 * that stored token. Each login result goes through Validate, and the tokens are saved only when a
 * token storage extension is configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Managers.Authentication;
using DalnoTro.Utils;
using Newtonsoft.Json;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Os;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Infrastructure.Api.Deserializers;
using LorbeRel.Teams.Infrastructure.Api.Mappers;
using LorbeRel.Teams.Infrastructure.Api.Models;

namespace LorbeRel.Teams.Infrastructure.Api
{
    public class B2BAuthenticationApi : AuthenticationManager<TokensWith2Fa>, 
        IB2BAuthenticationApi,
        IListen<UniqueDeviceIdInitializedEvent>,
        IListen<OsInfoInitializedEvent>
    {
        private readonly ILog _log;
        private string _uniqueDeviceId;
        private string _osFriendlyName;
        private string _osNtVersion;
        /// <summary>
        /// Set by HandleMfa when the server demands a second factor and cleared after any
        /// successful call through it; LoginMfa and SendMfaSms throw InvalidOperationException
        /// while it is null.
        /// </summary>
        private string _mfaToken;

        public B2BAuthenticationApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory,
            ILog log) 
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        /// <summary>
        /// The stored identifier becomes the X-Device-Identifier header in AddDeviceHeaders.
        /// </summary>
        public Task Handle(UniqueDeviceIdInitializedEvent e)
        {
            return SyncTask.Run(() => { _uniqueDeviceId = e.UniqueDeviceId; });
        }

        /// <summary>
        /// Both values feed the second User-Agent entry built in AddDeviceHeaders.
        /// </summary>
        public Task Handle(OsInfoInitializedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _osFriendlyName = e.FriendlyName;
                _osNtVersion = e.NtVersion;
            });
        }

        public async Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId,
            CancellationToken cancellationToken = default)
        {
            // A null organization throws ArgumentNullException while the query dictionary is
            // built, before any request is sent.
            var result =
                await Get<IEnumerable<AuthenticationMethod>>("/v1/authentication-methods", new Dictionary<string, string>
                {
                    {"organization", organizationId ?? throw new ArgumentNullException(nameof(organizationId))}
                }, new DefaultExceptionMapDeserializer<IEnumerable<AuthenticationMethod>>(_log),
                cancellationToken);
            // ToArray turns the lazy projection into a finished array of method types.
            return result.Select(am => am.Method).ToArray();
        }
        
        public async Task Login(string organizationId, string email, SecureString password, CancellationToken cancellationToken = default)
        {
            // Null arguments throw before sending, and the password is turned into a plain string
            // only to build the form body.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"organization", organizationId ?? throw new ArgumentNullException(nameof(organizationId))},
                    {"email", email ?? throw new ArgumentNullException(nameof(email))},
                    {"password", password?.ToUnsecureString() ?? throw new ArgumentNullException(nameof(password))}
                })
            };
            AddDeviceHeaders(httpRequestMessage);
            
            var result =
                await HandleMfa(() =>
                    Send<TokensWith2Fa>(httpRequestMessage, new DefaultExceptionMapDeserializer<TokensWith2Fa>(_log),
                        cancellationToken));
            
            // A MustEnterMfaException has already been rethrown by HandleMfa, so reaching this
            // point means the server returned a body; Validate accepts it only if it holds a
            // token.
            Validate(result);
            
            // Without a storage extension the validated tokens are not kept anywhere by this
            // method.
            if (TokensStorageExtension.HasValue)
                await TokensStorageExtension.Value.SetTokens(result);
        }
        
        public async Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"2fa_token", _mfaToken ?? throw new InvalidOperationException("Mfa token is not set")},
                    {"code", verificationCode ?? throw new ArgumentNullException(nameof(verificationCode))},
                    {"method", mfaType.ToString().ToLower()}
                })
            };
            AddDeviceHeaders(httpRequestMessage);

            var result = await HandleMfa(() => Send<TokensWith2Fa>(httpRequestMessage,
                new DefaultExceptionMapDeserializer<TokensWith2Fa>(_log), cancellationToken));
            
            Validate(result);
            
            if (TokensStorageExtension.HasValue)
                await TokensStorageExtension.Value.SetTokens(result);
        }
        
        public Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider authenticationProvider,
            CancellationToken cancellationToken = default)
        {
            // The SDK JSON settings serialize the enum as a quoted JSON string, and Trim removes
            // the quotes so the bare value goes into the form.
            var authenticationProviderString = JsonConvert.SerializeObject(authenticationProvider, ClientApiFormats.JsonSettings).Trim('"');
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens/oauth")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"method", authenticationProviderString},
                    {"platform", "windows"},
                    {"organization", organizationId ?? throw new ArgumentNullException(nameof(organizationId))}
                })
            };
            AddDeviceHeaders(httpRequestMessage);
            // This call gets no MFA handling and stores no tokens; it only returns the OAuth
            // details from the server.
            return Send<OAuthInfo>(httpRequestMessage, new DefaultExceptionMapDeserializer<OAuthInfo>(_log),
                cancellationToken);
        }

        public async Task<bool> LoginWithOAuth(string authCode, CancellationToken cancellationToken = default)
        {
            var result =
                await HandleMfa(() => Get<TokensWith2Fa>("/v1/tokens/oauth", new Dictionary<string, string>
                        {
                            {"auth_code", authCode}
                        }, new DefaultExceptionMapDeserializer<TokensWith2Fa>(_log),
                    cancellationToken));
            // An empty response with neither token returns false instead of letting Validate throw
            // ApiNullResultException. A response with only an MFA token still reaches Validate,
            // which throws NotSupportedException.
            if (string.IsNullOrEmpty(result.Token) && string.IsNullOrEmpty(result.MfaToken)) return false;
            
            Validate(result);
            
            if (TokensStorageExtension.HasValue)
                await TokensStorageExtension.Value.SetTokens(result);
            return true;
        }

        public async Task<List<MfaConfigurationItem>> GetMfaConfiguration(string mfaToken, CancellationToken cancellationToken = default)
        {
            // The path uses the mfaToken argument, not the stored _mfaToken field, and the request
            // sends no query parameters.
            var result = await Get<List<MfaConfigurationItem>>($"/v1/2fa/configuration/{mfaToken}",
                null, new DefaultExceptionMapDeserializer<List<MfaConfigurationItem>>(_log), cancellationToken);
            return MfaConfigurationMapper.Map(result);
        }

        public Task SendMfaSms(CancellationToken cancellationToken = default)
        {
            var msg = new HttpRequestMessage(HttpMethod.Post, "/v1/2fa/sms")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"2fa_token", _mfaToken ?? throw new InvalidOperationException("Mfa token is not set")},
                })
            };
            
            // This request carries no device headers and uses DefaultDeserializer rather than the
            // exception-map deserializer used by the logins.
            return Send<EmptyResponse>(msg, new DefaultDeserializer<EmptyResponse>(), cancellationToken);
        }

        public async Task SignOut()
        {
            // InvalidateTokens catches DomainException, so a failed server call still lets the
            // base Logout run; any other exception stops SignOut before Logout.
            await InvalidateTokens();
            await Logout();
        }
        
        private async Task InvalidateTokens()
        {
            try
            {
                // The delete request is sent with no cancellation token, so the caller cannot
                // cancel it.
                await Send<EmptyResponse>(new HttpRequestMessage(HttpMethod.Delete, "/v1/tokens"),
                    new DefaultDeserializer<EmptyResponse>(), default(CancellationToken));
            }
            catch (DomainException e)
            {
                _log.Warn("Exception while invalidating tokens during logout", e);
            }
        }
        
        private void AddDeviceHeaders(HttpRequestMessage msg)
        {
            var version = EntryAssemblyInfo.Version;
            msg.Headers.Add("X-Device-Name", Environment.MachineName);
            msg.Headers.Add("X-Device-Identifier", _uniqueDeviceId);
            msg.Headers.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue("LorbeRelTeams", $"{version?.Major ?? 0}.{version?.Minor ?? 0}.{version?.Build ?? 0}"));
            // Passing a single string to ProductInfoHeaderValue makes a parenthesized comment
            // entry, which carries the bundle id, build revision and OS details.
            msg.Headers.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue($"(com.lorberel.windows.teams; build: {version?.Revision ?? 0}; Windows NT {_osNtVersion}; {_osFriendlyName})"));
        }

        private async Task<T> HandleMfa<T>(Func<Task<T>> apiCall)
        {
            try
            {
                // The token is cleared only after a successful call, so a failed second-factor
                // attempt keeps it for a retry.
                var call = await apiCall();
                _mfaToken = null;
                return call;
            }
            catch (MustEnterMfaException e)
            {
                // The token is saved before rethrowing, so the caller still sees the requirement
                // and can then call LoginMfa or SendMfaSms.
                _mfaToken = e.MfaToken;
                throw;
            }
        }
        
        private void Validate(TokensWith2Fa tokens)
        {
            // A non-empty Token passes. An MFA token without a Token throws NotSupportedException,
            // and a body with neither throws ApiNullResultException.
            if (!string.IsNullOrEmpty(tokens.Token)) return;
            if (!string.IsNullOrEmpty(tokens.MfaToken))
                throw new NotSupportedException("Two Factor Authentication is not supported in this version");
            throw new ApiNullResultException(nameof(tokens.Token), _log.Warn);
        }
    }
}
