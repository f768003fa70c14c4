/*
 * Looks up an organization ID's allowed authentication methods. It has the same signature as
 * IB2BAuthenticationApi.GetAuthenticationMethods and is cancellable.
 */
using LorbeRel.Teams.Domain.Api.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Organizations
{
    public interface IOrganizations
    {
        Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default);
    }
}
