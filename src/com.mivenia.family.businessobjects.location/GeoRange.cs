namespace com.mivenia.family.businessobjects.location
{
    /// <summary>
    /// An area between two corners.
    /// </summary>
    public class GeoRange
    {
        public GeoCoordinate NorthEast { get; set; }
        public GeoCoordinate SouthWest { get; set; }

        /// <summary>
        /// The middle of the area.
        /// </summary>
        public GeoCoordinate Center()
        {
            return new GeoCoordinate
            {
                Latitude = (NorthEast.Latitude + SouthWest.Latitude) / 2,
                Longitude = (NorthEast.Longitude + SouthWest.Longitude) / 2
            };
        }
    }
}
