/*
 * Holds facts about an IP address: optional coordinates, country code, and whether it is
 * protected.
 */
using System.Device.Location;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class IpInsight
    {
        public Option<GeoCoordinate> Coordinates { get; set; }

        public string CountryCode { get; set; }

        public bool IsProtected { get; set; }

        public string Ip { get; set; }
    }
}
