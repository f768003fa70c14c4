using DalnoTro.Utils;

namespace DalnoTro
{
    /// <summary>
    /// Latitude and longitude in degrees, as the API sends them. Kept apart from
    /// System.Device.Location.GeoCoordinate, which callers build from these two values.
    /// </summary>
    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// A coordinate needs both values; if either is missing there is none.
        /// </summary>
        public static Option<GeoCoordinate> Create(double? latitude, double? longitude)
        {
            if (!latitude.HasValue || !longitude.HasValue)
                return Option<GeoCoordinate>.None;

            return new GeoCoordinate(latitude.Value, longitude.Value);
        }
    }
}
