/*
 * Builds one Client API facade from a configuration and a token storage: the constructor creates
 * the authentication, IP, server-bundle and user managers, and all four share the same
 * configuration, storage, exception map and a single token refresh extension. Only the
 * authentication manager gets customHandlersFactoryForAuthentication; the other three receive
 * customHandlersFactory. After construction the managers are exposed as read-only properties, and
 * each one sends its requests through its own handler pipeline.
 */
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Managers.Authentication;
using DalnoTro.ClientApiSdk.Managers.Ip;
using DalnoTro.ClientApiSdk.Managers.ServerBundles;
using DalnoTro.ClientApiSdk.Managers.Users;
using DalnoTro.ClientApiSdk.Models;

// ReSharper disable InconsistentNaming

namespace DalnoTro.ClientApiSdk
{
    /// <summary>
    ///     Used for accessing Client API with the default implementation of <see cref="Tokens" /> class. For custom
    ///     implementations use
    ///     <see cref="ClientApi{TTokens}" />.
    /// </summary>
    public class ClientApi : ClientApi<Tokens>
    {
        /// <summary>
        /// Fixes TTokens to the base Tokens model and forwards every argument unchanged to the
        /// generic constructor.
        /// </summary>
        public ClientApi(Configuration configuration, ITokensStorageExtension<Tokens> tokensStorageExtension,
            TokensRefreshExtension<Tokens> tokensRefreshExtension = null,
            ExceptionMapExtension exceptionMapExtension = null,
            ICustomHandlersFactory customHandlersFactory = null,
            ICustomHandlersFactory customHandlersFactoryForAuthentication = null) : base(configuration,
            tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory,
            customHandlersFactoryForAuthentication)
        {
        }
    }

    /// <summary>
    ///     Used for accessing Client API with a custom implementation of <see cref="Tokens" /> class. For the default one
    ///     use
    ///     <see cref="ClientApi" />.
    /// </summary>
    public class ClientApi<TTokens> where TTokens : Tokens
    {
        public ClientApi(Configuration configuration, ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension = null,
            ExceptionMapExtension exceptionMapExtension = null,
            ICustomHandlersFactory customHandlersFactory = null,
            ICustomHandlersFactory customHandlersFactoryForAuthentication = null)
        {
            // When no refresh extension is given, one default instance is created here and passed
            // to all four managers, so they share it. It is built with customHandlersFactory, not
            // the authentication factory.
            tokensRefreshExtension =
                tokensRefreshExtension ??
                new TokensRefreshExtension<TTokens>(configuration, exceptionMapExtension, customHandlersFactory);

            AuthenticationManager = new AuthenticationManager<TTokens>(configuration, tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactoryForAuthentication);
            IpManager = new IpManager<TTokens>(configuration, tokensStorageExtension, tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactory);
            ServerBundlesManager = new ServerBundlesManager<TTokens>(configuration, tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactory);
            UsersManager = new UsersManager<TTokens>(configuration, tokensStorageExtension, tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactory);
        }

        /// <summary>
        /// Targets BaseAuthUrl, while the other three managers target BaseApiUrl.
        /// </summary>
        public AuthenticationManager<TTokens> AuthenticationManager { get; }

        public IpManager<TTokens> IpManager { get; }

        public ServerBundlesManager<TTokens> ServerBundlesManager { get; }

        public UsersManager<TTokens> UsersManager { get; }

        /// <summary>
        /// Any manager would give the same result here, because ManagerBase returns a new
        /// DefaultDeserializer&lt;T&gt; on each call. Callers can pass the result, or a subclass of
        /// it, as the deserializer argument of the manager methods.
        /// </summary>
        public IDeserializer<T> GetDeserializerFor<T>()
        {
            return AuthenticationManager.GetDeserializerFor<T>();
        }
    }
}
