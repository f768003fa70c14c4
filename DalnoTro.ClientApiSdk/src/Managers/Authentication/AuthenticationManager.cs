/*
 * Manager for the authentication server: it sends through the same handler pipeline as the other
 * managers but is rooted at BaseAuthUrl. Its only operation of its own clears the stored tokens.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Managers.Authentication
{
    public class AuthenticationManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public AuthenticationManager(Configuration configuration, ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension = null,
            Extensions.Custom.ICustomHandlersFactory customHandlersFactory = null) :
            base(configuration, new Uri(configuration.BaseAuthUrl), tokensStorageExtension, tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <summary>
        ///     Deletes current user's tokens from <see cref="ManagerBase{TTokens}.TokensStorageExtension" />,
        ///     if one was specified.
        /// </summary>
        public async Task Logout()
        {
            // Token storage is optional in ManagerBase; without it, Logout finishes with nothing
            // to do. With the default file storage, deletion also raises its OnTokensDelete event.
            if (TokensStorageExtension.HasValue)
                await TokensStorageExtension.Value.DeleteTokens();
        }
    }
}
