/*
 * Gateway listing contract. Both overloads wrap the list in Expiring, and one also takes a
 * GeoCoordinate to pass a location with the request.
 */
using LorbeRel.Teams.Domain.Api.Models;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Api
{
    public interface IB2BGatewaysApi
    {
        Task<Expiring<List<Gateway>>> Get(CancellationToken cancellationToken = default);
        Task<Expiring<List<Gateway>>> Get(GeoCoordinate geoCoordinate, CancellationToken cancellationToken = default);
    }
}
