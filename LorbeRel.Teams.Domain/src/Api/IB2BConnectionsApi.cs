/*
 * Contract for posting a ConnectionInfo value, with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Api
{
    public interface IB2BConnectionsApi
    {
        Task SendConnectionInfo(ConnectionInfo connectionInfo, CancellationToken cancellation = default);
    }
}
