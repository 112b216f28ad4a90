namespace com.mivenia.family.businessobjects.location
{
    /// <summary>
    /// A place with its address, its position and the place it lies in.
    /// </summary>
    public class Location
    {
        /// <summary>The name under which the location is known</summary>
        public string CustomName { get; set; }
        public string StreetHnr { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        /// <summary>The exact position, if known</summary>
        public GeoCoordinate PreciseCoordinate { get; set; }
        /// <summary>The area of the location where the exact position is unknown</summary>
        public GeoRange Range { get; set; }
        /// <summary>The place this location lies in</summary>
        public Location ParentLocation { get; set; }
        /// <summary>Tells whether the location came from the picture database</summary>
        public bool WasImportedFromMivenia { get; set; }
    }
}
