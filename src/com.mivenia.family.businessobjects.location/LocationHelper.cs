using System;

namespace com.mivenia.family.businessobjects.location
{
    /// <summary>
    /// Reads the address parts of a location. Where the location lacks a part
    /// other than the street, the places it lies in are asked.
    /// </summary>
    public static class LocationHelper
    {
        public static string Place(Location location)
        {
            return location.StreetHnr;
        }

        public static string PostalCode(Location location)
        {
            return inherited(location, l => l.PostCode);
        }

        public static string Locality(Location location)
        {
            return inherited(location, l => l.City);
        }

        public static string AdminZone1(Location location)
        {
            return inherited(location, l => l.State);
        }

        public static string Country(Location location)
        {
            return inherited(location, l => l.Country);
        }

        private static string inherited(Location location, Func<Location, string> part)
        {
            for (var l = location; l != null; l = l.ParentLocation)
            {
                if (!string.IsNullOrEmpty(part(l)))
                    return part(l);
            }
            return null;
        }
    }
}
