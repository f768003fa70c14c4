using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Users;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Infrastructure.Api.Deserializers;
using LorbeRel.Teams.Infrastructure.Api.Extensions;
using LorbeRel.Teams.Infrastructure.Api.Mappers;
using LorbeRel.Teams.Infrastructure.Api.Models;
using ServicesCredentials = DalnoTro.ClientApiSdk.Models.ServicesCredentials;
using UserService = LorbeRel.Teams.Domain.Api.Models.UserService;

namespace LorbeRel.Teams.Infrastructure.Api
{
    /// <summary>
    /// The signed-in user's data, service credentials, remote settings and two-factor methods.
    /// The setup calls also work before there is a session: while a setup token is stored they
    /// send it, and a verified setup clears it.
    /// </summary>
    public class B2BUserApi : UsersManager<TokensWith2Fa>, IB2BUserApi
    {
        /// <summary>
        /// The error mapping stores the setup token here when the API answers 1042; the setup calls
        /// send it, and a verified setup clears it.
        /// </summary>
        private readonly MfaSetupTokenStorage _mfaSetupTokenStorage;
        private readonly ILog _log;

        public B2BUserApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory,
            MfaSetupTokenStorage mfaSetupTokenStorage, ILog log)
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _mfaSetupTokenStorage = mfaSetupTokenStorage;
            _log = log;
        }

        public Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default)
        {
            return GetCurrentUser(new DefaultExceptionMapDeserializer<UserInfo>(_log), cancellationToken);
        }

        public async Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default)
        {
            var credentials = await GetServicesCredentials(new DefaultExceptionMapDeserializer<ServicesCredentials>(_log), cancellationToken);
            return new ServiceCredentials
            {
                Username = credentials.Username,
                Password = credentials.Password
            };
        }

        /// <summary>
        /// Takes no cancellation token. The uid is sent as the form field client_id.
        /// </summary>
        public Task<NotificationTokens> GetNotificationTokens(string appUserUid)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, "/v1/users/current/notifications/tokens")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"client_id", appUserUid}
                })
            }, new DefaultExceptionMapDeserializer<NotificationTokens>(_log));
        }

        public Task<Expiring<UserRemoteSettings>> GetUserRemoteSettings(CancellationToken cancellationToken = default)
        {
            return Get("/v1/users/current/settings", null, new ExpiringDataDeserializer<UserRemoteSettings>(_log), cancellationToken);
        }

        public async Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default)
        {
            // A service entry without Service gives a null identifier instead of throwing.
            var services = await GetUserServices(new ExpiringDataDeserializer<List<DalnoTro.ClientApiSdk.Models.UserService>>(_log), cancellationToken);
            return new Expiring<List<UserService>>
            {
                ExpiresAt = services.ExpiresAt,
                Data = services.Data.Select(s => new UserService
                {
                    ExpiresAt = s.ExpiresAt,
                    ServiceIdentifier = s.Service?.Identifier
                }).ToList()
            };
        }

        public async Task<string> GetTotpSecret(CancellationToken cancellationToken = default)
        {
            // Sent with an empty form, so the stored setup token is the only field when there is
            // one. The secret returned here goes back with the code to VerifyTotp.
            var totpSecret = await Send(new HttpRequestMessage(HttpMethod.Post, "/v1/2fa/totp")
            {
                Content = CreateSetupContent(new Dictionary<string, string>())
            }, new DefaultExceptionMapDeserializer<TotpSecret>(_log), cancellationToken);
            return totpSecret.Secret;
        }

        /// <summary>
        /// The field names "secret" and "code" are those the verify endpoint reads.
        /// </summary>
        public Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default)
        {
            return VerifySetup("/v1/2fa/totp/verify", new Dictionary<string, string>
            {
                {"secret", totpSecret},
                {"code", verificationCode}
            }, cancellationToken);
        }

        public async Task<Expiring<List<MfaConfigurationItem>>> GetMfaConfiguration(CancellationToken cancellationToken = default)
        {
            var result = await Get("/v1/2fa/configuration", null,
                new ExpiringDataDeserializer<List<MfaConfigurationItem>>(_log), cancellationToken);
            // Only Data is replaced by the mapped list; the server's ExpiresAt is kept.
            result.Data = MfaConfigurationMapper.Map(result.Data);
            return result;
        }

        public Task DisableMfaMethod(MfaType mfaType, CancellationToken cancellationToken = default)
        {
            // The enum name is lowercased into the path, so a value named Sms gives "/v1/2fa/sms".
            // No setup token is added, so this call depends on the session tokens.
            return Send(new HttpRequestMessage(HttpMethod.Delete, $"/v1/2fa/{mfaType.ToString().ToLower()}"),
                new DefaultExceptionMapDeserializer<EmptyResponse>(_log), cancellationToken);
        }

        public Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default)
        {
            // The phone number goes together with the setup token when one is stored.
            return Send(new HttpRequestMessage(HttpMethod.Post, "/v1/2fa/sms/setup")
            {
                Content = CreateSetupContent(new Dictionary<string, string>
                {
                    {"phone_number", phoneNumber}
                })
            }, new DefaultExceptionMapDeserializer<EmptyResponse>(_log), cancellationToken);
        }

        public Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default)
        {
            return VerifySetup("/v1/2fa/sms/verify", new Dictionary<string, string>
            {
                {"code", verificationCode}
            }, cancellationToken);
        }

        /// <summary>
        /// A verified setup answers with the recovery codes and ends the setup.
        /// </summary>
        private async Task<List<string>> VerifySetup(string relativeUri, Dictionary<string, string> fields, CancellationToken cancellationToken)
        {
            // If the code is rejected, Send throws before the token is cleared, so the user can
            // try again within the same setup.
            var recoveryCodes = await Send(new HttpRequestMessage(HttpMethod.Post, relativeUri)
            {
                Content = CreateSetupContent(fields)
            }, new DefaultExceptionMapDeserializer<List<string>>(_log), cancellationToken);
            // Cleared only after a successful verification; from then on, setup calls send no
            // setup token.
            _mfaSetupTokenStorage.Token = null;
            return recoveryCodes;
        }

        private FormUrlEncodedContent CreateSetupContent(Dictionary<string, string> fields)
        {
            // Adds to the dictionary the caller passed; every caller passes a new one.
            if (_mfaSetupTokenStorage.Token != null)
                fields.Add("2fa_setup_token", _mfaSetupTokenStorage.Token);
            return new FormUrlEncodedContent(fields);
        }
    }
}
