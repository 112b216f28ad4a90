using System;
using System.Globalization;

namespace com.mivenia.family.businessobjects.location
{
    /// <summary>
    /// A position on earth in degrees, with an optional altitude in meters.
    /// </summary>
    public class GeoCoordinate
    {
        private const double EarthRadiusInMeter = 6371000.0;

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }

        /// <summary>The latitude as an invariant number; a text that is no number leaves it unchanged</summary>
        public string LatitudeAsString
        {
            get { return Latitude.ToString(CultureInfo.InvariantCulture); }
            set { double d; if (tryParse(value, out d)) Latitude = d; }
        }

        /// <summary>The longitude as an invariant number; a text that is no number leaves it unchanged</summary>
        public string LongitudeAsString
        {
            get { return Longitude.ToString(CultureInfo.InvariantCulture); }
            set { double d; if (tryParse(value, out d)) Longitude = d; }
        }

        /// <summary>The altitude as an invariant number; a text that is no number means no altitude</summary>
        public string AltitudeAsString
        {
            get { return Altitude.HasValue ? Altitude.Value.ToString(CultureInfo.InvariantCulture) : string.Empty; }
            set { double d; Altitude = tryParse(value, out d) ? d : (double?)null; }
        }

        /// <summary>
        /// The great-circle distance to the other coordinate.
        /// </summary>
        public double DistanceInMeter(GeoCoordinate other)
        {
            var lat1 = toRadians(Latitude);
            var lat2 = toRadians(other.Latitude);
            var sinLat = Math.Sin((lat2 - lat1) / 2);
            var sinLng = Math.Sin(toRadians(other.Longitude - Longitude) / 2);
            var a = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLng * sinLng;
            return 2 * EarthRadiusInMeter * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        private static double toRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private static bool tryParse(string value, out double d)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
    }
}
