/*
 * Reads the current user's profile, subscribed services and service credentials from BaseApiUrl.
 * Each non-generic method fixes the model type and defers to a generic one, which issues a GET
 * through ManagerBase.Get with the caller's deserializer and cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;

namespace DalnoTro.ClientApiSdk.Managers.Users
{
    public class UsersManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public UsersManager(Configuration configuration, ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension = null,
            ICustomHandlersFactory customHandlersFactory = null) : base(configuration,
            new Uri(configuration.BaseApiUrl), tokensStorageExtension,
            tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <summary>
        /// This overload takes no token, so the request is sent with a default, uncancellable
        /// token.
        /// </summary>
        public Task<User> GetCurrentUser(IDeserializer<User> deserializer = null)
        {
            return GetCurrentUser<User>(deserializer);
        }

        /// <summary>
        /// Pass a custom deserializer to map the response into your own type T.
        /// </summary>
        public async Task<T> GetCurrentUser<T>(IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // ReSharper disable once StringLiteralTypo
            return await Get<T>("/v1/users/current", deserializer: deserializer, cancellationToken: cancellationToken);
        }

        public Task<IEnumerable<UserService>> GetUserServices(IDeserializer<IEnumerable<UserService>> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            // The whole list is the deserialized type, so T here is IEnumerable<UserService>
            // itself, unlike ServerBundlesManager.GetBundles, where T is the element type.
            return GetUserServices<IEnumerable<UserService>>(deserializer, cancellationToken);
        }

        public async Task<T> GetUserServices<T>(IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // ReSharper disable once StringLiteralTypo
            return await Get<T>("v1/users/current/services", deserializer: deserializer,
                cancellationToken: cancellationToken);
        }

        public Task<ServicesCredentials> GetServicesCredentials(IDeserializer<ServicesCredentials> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            return GetServicesCredentials<ServicesCredentials>(deserializer, cancellationToken);
        }

        /// <summary>
        /// Returns whatever the deserializer produces; with the default one, a null body yields a
        /// new empty T.
        /// </summary>
        public async Task<T> GetServicesCredentials<T>(IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            return await Get<T>("/v1/users/current/services/credentials", deserializer: deserializer,
                cancellationToken: cancellationToken);
        }
    }
}
