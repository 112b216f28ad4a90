using System;
using System.Collections.Generic;

using com.mivenia.family.businessobjects.location;

namespace com.mivenia.family.businessobjects.image
{
    /// <summary>
    /// An image of the picture database with its position and its descriptions.
    /// </summary>
    public class LocatedImage
    {
        public string Id { get; set; }
        public uint ImageId { get; set; }
        public string ThumbnailPath { get; set; }
        public GeoCoordinate Coordinate { get; set; }
        public string Description { get; set; }
        public int Ranking { get; set; }
        /// <summary>Hands the path of the image file for the image id</summary>
        public Func<uint, string> RetrieveImageDelegate { get; set; }

        public List<string> Keywords { get; } = new List<string>();
        public List<string> Categories { get; } = new List<string>();
        public List<string> LocationNames { get; } = new List<string>();
        /// <summary>The pictured persons as pre name and last name</summary>
        public List<KeyValuePair<string, string>> PersonNames { get; } = new List<KeyValuePair<string, string>>();

        public void AddKeyWord(string keyword)
        {
            Keywords.Add(keyword);
        }

        public void AddCategory(string category)
        {
            Categories.Add(category);
        }

        public void AddLocationName(string locationName)
        {
            LocationNames.Add(locationName);
        }

        public void AddPersonName(string preName, string lastName)
        {
            PersonNames.Add(new KeyValuePair<string, string>(preName, lastName));
        }
    }
}
