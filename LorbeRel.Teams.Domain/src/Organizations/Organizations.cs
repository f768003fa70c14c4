/*
 * Fetches an organization's authentication methods from the B2B authentication API and passes them
 * on with Unknown entries removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Organizations
{
    public class Organizations : IOrganizations
    {
        private readonly IB2BAuthenticationApi _authenticationApi;

        public Organizations(IB2BAuthenticationApi authenticationApi)
        {
            _authenticationApi = authenticationApi;
        }

        public async Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The filter is lazy, so Where runs when the caller enumerates the result, after the
            // awaited API call has already returned.
            return (await _authenticationApi.GetAuthenticationMethods(organizationId, cancellationToken)).Where(am => am != AuthenticationMethodType.Unknown);
        }
    }
}
