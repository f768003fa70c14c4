/*
 * Exposes one cancellable call that forces a gateway refresh.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Gateways
{
    public interface IGateways
    {
        Task ForceRefresh(CancellationToken cancellationToken = default);
    }
}
