/*
 * Describes one server by IP address, VPN technology and optional geographic coordinate.
 */
using System.Net;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class Server
    {
        public IPAddress Ip { get; set; }

        public VpnTechnology Technology { get; set; }

        public Option<System.Device.Location.GeoCoordinate> GeoCoordinate { get; set; }
    }
}
