/*
 * Gets, sets and deletes a client's tokens asynchronously, for Tokens or any subtype.
 */
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using System.Threading.Tasks;

namespace DalnoTro.ClientApiSdk.Extensions.TokensStorage
{
    public interface ITokensStorageExtension<TTokens> where TTokens : Tokens
    {
        Task<Option<TTokens>> GetTokens();
        Task SetTokens(TTokens tokens);
        Task DeleteTokens();
    }
}
