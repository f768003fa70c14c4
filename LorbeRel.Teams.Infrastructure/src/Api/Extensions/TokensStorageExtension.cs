using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Infrastructure.Api.Models;

namespace LorbeRel.Teams.Infrastructure.Api.Extensions
{
    /// <summary>
    /// Keeps the session tokens as encrypted B2BTokens in the current user's state, where the
    /// domain's User looks for them, and tells the domain when they are deleted: by sign-out or
    /// because the renew token was refused. Every API client deletes at once when the renew token
    /// is refused, so the domain is told only by the call that finds tokens stored.
    /// </summary>
    public class TokensStorageExtension : ITokensStorageExtension<TokensWith2Fa>
    {
        private readonly ICurrentUserStateRepository _repository;
        private readonly IEvents _events;
        private readonly SemaphoreSlim _deleting = new SemaphoreSlim(1, 1);

        public TokensStorageExtension(ICurrentUserStateRepository repository, IEvents events)
        {
            _repository = repository;
            _events = events;
        }

        public async Task<Option<TokensWith2Fa>> GetTokens()
        {
            var tokens = await _repository.Get<B2BTokens>();
            if (!tokens.HasValue)
                return Option<TokensWith2Fa>.None;

            return new TokensWith2Fa
            {
                Token = tokens.Value.Token,
                RefreshToken = tokens.Value.RefreshToken
            };
        }

        public Task SetTokens(TokensWith2Fa tokens)
        {
            return _repository.UpdateSingle(new B2BTokens
            {
                Token = tokens.Token,
                RefreshToken = tokens.RefreshToken
            }.ToOption());
        }

        public async Task DeleteTokens()
        {
            await _deleting.WaitAsync();
            try
            {
                if (!await _repository.Exists<B2BTokens>())
                    return;
                await _repository.DeleteSingle<B2BTokens>();
            }
            finally
            {
                _deleting.Release();
            }
            await _events.Publish(new TokensDeletedEvent());
        }
    }
}
