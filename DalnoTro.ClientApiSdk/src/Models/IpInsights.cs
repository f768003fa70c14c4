/*
 * Holds IP lookup data as returned. IpParsed and LocationParsed are computed on each read;
 * LocationParsed passes the nullable Latitude and Longitude as they are to GeoCoordinate.Create.
 */
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Models
{
    public class IpInsights
    {
        public string Ip { get; set; }

        public Option<IPAddress> IpParsed => IpParser.Parse(Ip);

        public string Country { get; set; }

        public string CountryCode { get; set; }

        public string City { get; set; }

        public string Isp { get; set; }

        public bool? Protected { get; set; }

        public double? Longitude { get; set; }

        public double? Latitude { get; set; }

        public Option<GeoCoordinate> LocationParsed => GeoCoordinate.Create(Latitude, Longitude);
    }
}
