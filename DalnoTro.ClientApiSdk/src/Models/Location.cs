/*
 * A latitude and longitude pair, with LocationParsed built on each read from both nullable values.
 */
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Models
{
    public class Location
    {
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public Option<GeoCoordinate> LocationParsed => GeoCoordinate.Create(Latitude, Longitude);
    }
}
