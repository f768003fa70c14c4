// Stands in for System.Device.Location.GeoCoordinate of the .NET Framework's System.Device.dll,
// which Mono lacks. Holds the members the project calls: the two constructors and the settable
// Latitude and Longitude (LiteDB maps stored coordinates through them) and GetDistanceTo.
namespace System.Device.Location
{
    public class GeoCoordinate
    {
        private const double EarthRadiusInMetres = 6376500.0;

        public GeoCoordinate()
        {
        }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Great-circle distance in metres (haversine formula).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            var latitude = Latitude * Math.PI / 180.0;
            var otherLatitude = other.Latitude * Math.PI / 180.0;
            var longitudeDelta = (other.Longitude - Longitude) * Math.PI / 180.0;
            var h = Math.Pow(Math.Sin((otherLatitude - latitude) / 2.0), 2.0)
                    + Math.Cos(latitude) * Math.Cos(otherLatitude) * Math.Pow(Math.Sin(longitudeDelta / 2.0), 2.0);

            return EarthRadiusInMetres * 2.0 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1.0 - h));
        }
    }
}
