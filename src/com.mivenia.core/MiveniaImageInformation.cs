/*
 * Loads the catalog attributes of one image from the native picdb library and exposes them as
 * read-only properties. The constructor sets the cache folder first, then calls LoadAll. LoadAll
 * makes a single getPicAttr call that fills dozens of ref strings and numbers, turns them into
 * fields through private setters (dates, comma- and semicolon-separated lists, the dimension
 * string, flags), and then asks getIPTCCoords for the image's embedded position. Back in the
 * constructor, each location name is resolved with getLocationCoords. The first coordinate of the
 * location whose second and third coordinates lie closest together becomes
 * BestGeoCoordinateLocations. Every setter is private, so the shown code changes no state after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using com.mivenia.family.businessobjects.location;
using com.mivenia.framework.common.logging;

namespace com.mivenia.core
{
    /// <summary>
    /// Containes the informations about the given image.
    /// </summary>
    /// <remarks>
    /// DllImport from dynamic linked library (not *.net)
    /// </remarks>
    public class MiveniaImageInformation
    {
        #region Unmanaged method definitions

        /// <summary>
        /// Native lookup of the position stored for a database image id. Each ref string is
        /// marshalled as an ANSI BSTR in both directions, and a return value of 0 is treated as
        /// success by the caller.
        /// </summary>
        [DllImport("picdb.dll", SetLastError = true)]
        static extern int getIPTCCoords(uint ImgID,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lat,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lng,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string alt);

        /// <summary>
        /// Native lookup of a location name, returning three latitude/longitude pairs as strings,
        /// with an altitude only for the first pair. The constructor uses the first pair as the
        /// position and the distance between the second and third pairs to rank locations.
        /// </summary>
        [DllImport("picdb.dll", SetLastError = true)]
        static extern int getLocationCoords(string locname,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lat1,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lng1,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string alt1,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lat2,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lng2,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lat3,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string lng3);

        /// <summary>
        /// Native read of all attributes for an image file in one call. Strings come back as ANSI
        /// BSTRs and numbers as uints, and 0 means success. LoadAll must pass its arguments in
        /// exactly this positional order, because a swapped pair of same-typed arguments would
        /// compile and silently exchange values.
        /// </summary>
        [DllImport("picdb.dll", SetLastError = true)]
        static extern int getPicAttr(string filename,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string keywords,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string categories,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string locations,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string personen,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string createdate,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string descr,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string authorname,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string artist,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string arttitle,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string artdate,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string inserted,
            ref uint flash, ref uint iscol,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string cameraname,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string cameramodel,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string dateformat,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string blende,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string focus,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string belichtungszeit,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string brennweite,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string extension,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string imagesize,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcAutor,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcCaption,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcInfos,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcAutorname,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcTitel,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcRights,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcSource,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcObjectname,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcCity,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcState,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcCounty,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcCode,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iptcCopyright,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string name,
            [MarshalAs(UnmanagedType.AnsiBStr)] ref string iso,
            ref uint iptcUrgency, ref uint size, ref uint ImageID, ref uint type,
            ref uint albumNumber, ref uint albumPosition, ref uint ismark,
            ref uint reserved1, ref uint reserved2, ref uint reserved3,
            ref uint israw, ref uint groupID, ref uint isspecial,
            ref uint ranking, ref uint reserved4);

        #endregion Unmanaged method definitions

        /// <summary>
        /// The reference never changes, but LoadAll appends one entry per comma-separated item. The
        /// same holds for categories and locations below.
        /// </summary>
        private readonly List<string> keywords;
        private readonly List<string> categories;
        private readonly List<string> locations;
        /// <summary>
        /// Filled from a semicolon-separated string, with one MiveniaPersonName built per piece.
        /// </summary>
        private readonly List<MiveniaPersonName> picturedpersons;
        /// <summary>
        /// Shared by all instances for error logging and for the tracers opened in the constructor
        /// and in LoadAll.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(MiveniaImageInformation));
        private string fileName;
        /// <summary>
        /// Must be set before LoadAll runs, because the ImageId setter combines it into
        /// ThumbnailFilename.
        /// </summary>
        private readonly string cacheFolder;
        /// <summary>
        /// Database id from getPicAttr, also used as the key for getIPTCCoords and as part of the
        /// thumbnail name.
        /// </summary>
        private uint imageId;
        /// <summary>
        /// Written only inside the constructor's location loop, and stays null if no location
        /// yields a first coordinate pair.
        /// </summary>
        private readonly GeoCoordinate bestGeoCoordinateLocations;
        private string fileNameWithoutExtension;
        private string fileExtension;
        private string thumbnailFilename;
        private uint fileSize;
        private uint imageGroupId;
        private MiveniaImageSource photoOrArtwork;
        private string description;
        private MiveniaPersonName author;
        private MiveniaPersonName artist;
        private string artTitle;
        /// <summary>
        /// Null when the native string is empty or cannot be parsed with the returned date format.
        /// </summary>
        private DateTime? creationdate;
        private DateTime? artDate;
        /// <summary>
        /// Not nullable, so it keeps DateTime.MinValue when the inserted date is missing or
        /// unparsable.
        /// </summary>
        private DateTime insertedDate;
        private bool isColoured;
        private bool isMarked;
        private bool isRaw;
        private bool isSpecial;
        /// <summary>
        /// Copied from the native uint album number and position by a plain cast.
        /// </summary>
        private int magazin_or_album_number;
        private int magazin_or_album_position;
        private bool cameraFlashUsed;
        private string cameraMake;
        private string cameraModel;
        private string cameraBlende;
        private string cameraFocus;
        private string cameraBelichtungszeit;
        private string cameraIso;
        private string cameraBrennweite;
        /// <summary>
        /// Set to -1 by LoadAll when the dimension string is missing or malformed, but left at 0 if
        /// getPicAttr itself fails.
        /// </summary>
        private int imageWidth;
        private int imageHeight;
        private string iptcAutor;
        private string iptcCaption;
        private string iptcInfos;
        private string iptcAutorname;
        private string iptcTitel;
        private string iptcRights;
        private string iptcSource;
        private string iptcObjectname;
        private string iptcCity;
        private string iptcState;
        private string iptcCounty;
        private string iptcCode;
        private string iptcCopyright;
        private int iptcUrgency;
        /// <summary>
        /// Position read from the image's IPTC data. It is distinct from
        /// bestGeoCoordinateLocations, which is derived from location names.
        /// </summary>
        private GeoCoordinate geoCoordiante;
        private int ranking;

        /// <summary>
        /// Loads all informations about the image.
        /// </summary>
        /// <param name="pathImage">path of the image</param>
        /// <param name="cacheFolder">folder where the temporary files are stored</param>
        public MiveniaImageInformation(string pathImage, string cacheFolder)
        {
            // The tracer is disposed when the constructor body ends, covering both loading and
            // location resolution.
            using (LogManager.GetTracer(log))
            {
                keywords = new List<string>();
                categories = new List<string>();
                locations = new List<string>();
                picturedpersons = new List<MiveniaPersonName>();

                this.cacheFolder = cacheFolder;

                // Falls back to the image's own directory, so "photos/a.jpg" caches its thumbnail
                // name under "photos".
                if (string.IsNullOrEmpty(this.cacheFolder)) this.cacheFolder = Path.GetDirectoryName(pathImage);

                // If the native read fails, LoadAll returns early with the lists empty, so the
                // loop below does nothing and BestGeoCoordinateLocations stays null.
                LoadAll(pathImage);

                // Only a placeholder, because the first accepted location overwrites it
                // unconditionally.
                double minimalDistance = Double.MaxValue;
                foreach (string location in locations)
                {
                    // Ref arguments must be definitely assigned before the call, and the native
                    // side replaces these values.
                    string latitude1 = "";
                    string longitude1 = "";
                    string altitude1 = "";
                    string latitude2 = "";
                    string longitude2 = "";
                    string latitude3 = "";
                    string longitude3 = "";
                    // A nonzero return skips this location without logging.
                    if (getLocationCoords(location, ref latitude1, ref longitude1, ref altitude1,
                                          ref latitude2, ref longitude2, ref latitude3, ref longitude3) == 0)
                    {
                        // A location only counts if its first pair has both latitude and
                        // longitude. The altitude and the other two pairs may be empty.
                        if (string.IsNullOrEmpty(latitude1) || string.IsNullOrEmpty(longitude1)) continue;
                        var cord1 = new GeoCoordinate
                                        {
                                            LatitudeAsString = latitude1,
                                            LongitudeAsString = longitude1,
                                            AltitudeAsString = altitude1
                                        };

                        var cord2 = new GeoCoordinate
                                        {
                                            LatitudeAsString = latitude2,
                                            LongitudeAsString = longitude2
                                        };
                        var cord3 = new GeoCoordinate
                                        {
                                            LatitudeAsString = latitude3,
                                            LongitudeAsString = longitude3
                                        };
                        // Reads the field through the property, which is null until the first
                        // accepted location.
                        if (BestGeoCoordinateLocations == null)
                        {
                            bestGeoCoordinateLocations = cord1;
                            // The first accepted location wins by default, and its second-to-third
                            // distance becomes the value to beat.
                            minimalDistance = cord2.DistanceInMeter(cord3);
                        }
                        else
                        {
                            var distance = cord2.DistanceInMeter(cord3);
                            // Strictly smaller wins, so ties keep the earlier location. Example:
                            // distances 500 m, 200 m, 200 m select the second location.
                            if (distance < minimalDistance)
                            {
                                bestGeoCoordinateLocations = cord1;
                                minimalDistance = distance;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all informations for this image.
        /// </summary>
        /// <param name="imagePath">filename of image</param>
        private void LoadAll(string imagePath)
        {
            // Disposed manually in the finally block instead of through using, with the same
            // effect on every exit path, including the early return on failure.
            var tracer = LogManager.GetTracer(log);
            try
            {
                // Every ref argument is initialised because C# requires definite assignment before
                // passing by ref.
                string filename = "";
                string extension = "";
                uint size = 0;
                string created = "";
                string inserted = "";
                string keywords = "";
                string categories = "";
                string locations = "";
                string persons = "";
                string dimension = "";
                uint ranking = 0;
                uint type = 0;
                string descr = "";
                string dateFormat = "";
                string author = "";
                string artist = "";
                string arttitle = "";
                string artdate = "";
                string iso = "";
                string cameraname = "";
                string cameramodel = "";
                string blende = "";
                string focus = "";
                string belichtungszeit = "";
                string brennweite = "";
                uint flash = 0;
                string iptcAutor = "";
                string iptcCaption = "";
                string iptcInfos = "";
                string iptcAutorname = "";
                string iptcTitel = "";
                string iptcRights = "";
                string iptcSource = "";
                string iptcObjectname = "";
                string iptcCity = "";
                string iptcState = "";
                string iptcCounty = "";
                string iptcCode = "";
                string iptcCopyright = "";
                uint iptcUrgency = 0;
                uint raw = 0;
                uint col = 0;
                uint mark = 0;
                uint spezial = 0;
                uint imageId = 0;
                uint groupId = 0;
                uint albumNumber = 0;
                uint albumPosition = 0;
                uint unused1 = 0;
                uint unused2 = 0;
                uint unused3 = 0;
                uint unused4 = 0;
                DateTime created_temp;
                DateTime inserted1;

                // Argument order mirrors the extern declaration. Note that filename fills the name
                // slot, dimension fills imagesize, and unused1 to unused4 fill reserved1 to
                // reserved4, while unused4 comes after ranking.
                if (getPicAttr(imagePath, ref keywords, ref categories, ref locations, ref persons,
                               ref created, ref descr, ref author, ref artist, ref arttitle, ref artdate,
                               ref inserted, ref flash, ref col, ref cameraname, ref cameramodel,
                               ref dateFormat, ref blende, ref focus, ref belichtungszeit, ref brennweite,
                               ref extension, ref dimension, ref iptcAutor, ref iptcCaption, ref iptcInfos,
                               ref iptcAutorname, ref iptcTitel, ref iptcRights, ref iptcSource,
                               ref iptcObjectname, ref iptcCity, ref iptcState, ref iptcCounty, ref iptcCode,
                               ref iptcCopyright, ref filename, ref iso, ref iptcUrgency, ref size,
                               ref imageId, ref type, ref albumNumber, ref albumPosition, ref mark,
                               ref unused1, ref unused2, ref unused3, ref raw, ref groupId, ref spezial,
                               ref ranking, ref unused4) != 0)
                {
                    // Returns before any property is assigned, so FileName, Description and
                    // ThumbnailFilename stay null, ImageId stays 0, and GeoCoordiante stays null.
                    log.Error("Error while LoadAll()");
                    return;
                }

                // processing strings that become private variables
                FileName = filename;
                // The FileName assignment just above also derives FileNameWithoutExtension through
                // its setter.
                FileExtension = extension;
                FileSize = size;

                // Uses the date format returned by the same native call.
                if (!string.IsNullOrEmpty(created) &&
                    DatabaseTypeConverter.TryParse(created, dateFormat, out created_temp))
                {
                    creationdate = created_temp;
                }
                // Parsed without an explicit format, unlike the creation date.
                if (!string.IsNullOrEmpty(inserted) &&
                    DatabaseTypeConverter.TryParse(inserted, out inserted1))
                {
                    insertedDate = inserted1;
                }

                // Split keeps empty entries and surrounding spaces, so "sea, beach,," yields
                // "sea", " beach", "" and "".
                if (!string.IsNullOrEmpty(keywords))
                {
                    string[] k = keywords.Split(',');
                    foreach (string k1 in k)
                    {
                        this.keywords.Add(k1);
                    }
                }
                if (!string.IsNullOrEmpty(categories))
                {
                    string[] c = categories.Split(',');
                    foreach (string c1 in c)
                    {
                        this.categories.Add(c1);
                    }
                }
                if (!string.IsNullOrEmpty(locations))
                {
                    string[] l = locations.Split(',');
                    foreach (string l1 in l)
                    {
                        this.locations.Add(l1);
                    }
                }
                if (!string.IsNullOrEmpty(persons))
                {
                    // Persons are separated by semicolons rather than commas, and each piece goes
                    // unchanged to the MiveniaPersonName constructor.
                    string[] p = persons.Split(';');
                    foreach (string p1 in p)
                    {
                        picturedpersons.Add(new MiveniaPersonName(p1));
                    }
                }

                // A plain cast from the native uint.
                Ranking = (int)ranking;
                Description = descr;
                // -1 marks an unknown size for both dimensions unless parsing below succeeds.
                ImageWidth = ImageHeight = -1;
                // Example: "640x480" splits into "640" and "480", giving width 640 and height 480.
                // "640x" has an empty second part, so the parse fails and both values stay -1.
                // "1x2x3" uses only the first two parts.
                if (!string.IsNullOrEmpty(dimension) && dimension.Contains(@"x"))
                {
                    string[] dim = dimension.Split('x');
                    int tempW, tempH;
                    // Since the string contains "x", the split always has at least two elements,
                    // so dim[1] exists.
                    if (int.TryParse(dim[0], out tempW) && int.TryParse(dim[1], out tempH))
                    {
                        ImageWidth = tempW;
                        ImageHeight = tempH;
                    }
                }

                // type of image!!! enum
                switch (type)
                {
                    // Native type codes 1 to 4 map to these sources. Any other code leaves
                    // ImageSource at its enum default.
                    case 1:
                        ImageSource = MiveniaImageSource.Artwork;
                        break;
                    case 2:
                        ImageSource = MiveniaImageSource.DigitalImage;
                        break;
                    case 3:
                        ImageSource = MiveniaImageSource.AnalogPhoto;
                        break;
                    case 4:
                        ImageSource = MiveniaImageSource.AnalogSlide;
                        break;
                }
                // Author and Artist stay null when the native strings are empty.
                if (!string.IsNullOrEmpty(author))
                {
                    Author = new MiveniaPersonName(author);
                }
                if (!string.IsNullOrEmpty(artist))
                {
                    Artist = new MiveniaPersonName(artist);
                }
                ArtTitle = arttitle;
                if (!string.IsNullOrEmpty(artdate))
                {
                    DateTime art;
                    // Uses DateTime.TryParse with the current culture and ignores dateFormat. An
                    // unparsable value leaves ArtDate null.
                    if (DateTime.TryParse(artdate, out art))
                    {
                        ArtDate = art;
                    }
                }

                // Plain casts from the native uint values.
                MagazinOrAlbumNumber = (int)albumNumber;
                MagazinOrAlbumPosition = (int)albumPosition;

                // Camera strings are stored exactly as returned, without parsing or trimming.
                CameraIso = iso;
                CameraMake = cameraname;
                CameraModel = cameramodel;
                CameraBlende = blende;
                CameraFocus = focus;
                CameraBelichtungszeit = belichtungszeit;
                CameraBrennweite = brennweite;

                // Any nonzero native value counts as true. The same rule applies to the four flags
                // below.
                CameraFlashUsed = flash != 0;
                IptcAutor = iptcAutor;
                IptcCaption = iptcCaption;
                IptcInfos = iptcInfos;
                IptcAutorname = iptcAutorname;
                IptcTitel = iptcTitel;
                IptcRights = iptcRights;
                IptcSource = iptcSource;
                IptcObjectname = iptcObjectname;
                IptcCity = iptcCity;
                IptcState = iptcState;
                IptcCounty = iptcCounty;
                IptcCode = iptcCode;
                IptcCopyright = iptcCopyright;
                IptcUrgency = (int)iptcUrgency;

                IsRaw = raw != 0;
                IsColoured = col != 0;
                IsMarked = mark != 0;
                IsSpecial = spezial != 0;

                // The ImageId setter also builds ThumbnailFilename, which is why cacheFolder is
                // assigned before LoadAll.
                ImageId = imageId;
                ImageGroupId = groupId;

                // A second native call, keyed by the database id rather than the file path, that
                // runs only after getPicAttr succeeded.
                var latitude2 = string.Empty;
                var longitude2 = string.Empty;
                var alt2 = string.Empty;
                if (getIPTCCoords(imageId, ref latitude2, ref longitude2, ref alt2) == 0)
                {
                    // Both latitude and longitude are required, while the altitude may be empty.
                    // Otherwise GeoCoordiante stays null and HasGpsData is false.
                    if (!string.IsNullOrEmpty(latitude2) && !string.IsNullOrEmpty(longitude2))
                    {
                        var cord3 = new GeoCoordinate
                                        {
                                            LatitudeAsString = latitude2,
                                            LongitudeAsString = longitude2,
                                            AltitudeAsString = alt2
                                        };
                        GeoCoordiante = cord3;
                    }
                }
            }
            finally
            {
                // Guards against GetTracer returning null.
                if (tracer != null)
                {
                    tracer.Dispose();
                }
            }
        }

        /// <summary>
        /// Filename of the image
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            private set
            {
                fileName = value;
                // Example: "holiday.jpg" gives "holiday". A null file name gives null.
                FileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            }
        }

        /// <summary>
        /// Filename without extension and path of the image.
        /// </summary>
        public string FileNameWithoutExtension
        {
            get
            {
                return fileNameWithoutExtension;
            }
            private set { fileNameWithoutExtension = value; }
        }

        /// <summary>
        /// File extension of the image
        /// </summary>
        public string FileExtension { get { return fileExtension; } private set { fileExtension = value; } }

        /// <summary>
        /// Path where the thumbnail is stored
        /// </summary>
        public string ThumbnailFilename { get { return thumbnailFilename; } private set { thumbnailFilename = value; } }

        /// <summary>
        /// Size of the image file
        /// </summary>
        public uint FileSize { get { return fileSize; } private set { fileSize = value; } }

        /// <summary>
        /// ID of the image in pixafes database
        /// </summary>
        public uint ImageId
        {
            get { return imageId; }
            private set
            {
                imageId = value;
                // The name is "tx" followed by the id, so id 42 gives "tx42" inside cacheFolder.
                // No file is created or checked here.
                ThumbnailFilename = Path.Combine(cacheFolder, @"tx" + imageId);
            }
        }

        /// <summary>
        /// ID of the ImageGroup
        /// </summary>
        public uint ImageGroupId { get { return imageGroupId; } private set { imageGroupId = value; } }

        /// <summary>
        /// Type of the image
        /// </summary>
        public MiveniaImageSource ImageSource { get { return photoOrArtwork; } private set { photoOrArtwork = value; } }

        #region keywords, categories, locations and persons

        /// <summary>
        /// Enumerates all keywords for the image.
        /// </summary>
        public IEnumerable<string> Keywords
        {
            get
            {
                // The iterator yields lazily from the private list, so callers cannot cast the
                // result back to a List or modify it.
                foreach (string s in keywords)
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// Enumerates all categories for the image.
        /// </summary>
        public IEnumerable<string> Categories
        {
            get
            {
                // Yields the stored categories in their original order, duplicates and empty
                // entries included.
                foreach (string s in categories)
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// Enumerates all locations for this image.
        /// </summary>
        public IEnumerable<string> LocationNames
        {
            get
            {
                // Yields the same names that the constructor resolved with getLocationCoords,
                // including names that did not resolve.
                foreach (string s in locations)
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// Enumerates all pictured persons for the image.
        /// </summary>
        public IEnumerable<MiveniaPersonName> PicturedPersonNames
        {
            get
            {
                // Yields persons in the order of the semicolon-separated native string.
                foreach (MiveniaPersonName name in picturedpersons)
                {
                    yield return name;
                }
            }
        }

        #endregion

        /// <summary>
        /// Description of the image
        /// </summary>
        public string Description { get { return description; } private set { description = value; } }

        //author etc in der picAttribs wird als person geliefert, also einfach mit pixafeperson erzeugen
        /// <summary>
        /// Author of the image.
        /// </summary>
        public MiveniaPersonName Author { get { return author; } private set { author = value; } }

        /// <summary>
        /// Artist of the artwork
        /// </summary>
        public MiveniaPersonName Artist { get { return artist; } private set { artist = value; } }

        /// <summary>
        /// Title of artwork
        /// </summary>
        public string ArtTitle { get { return artTitle; } private set { artTitle = value; } }

        /// <summary>
        /// Creation date of artwork or photograph.
        /// </summary>
        public DateTime? CreationDate { get { return creationdate; } private set { creationdate = value; } }

        /// <summary>
        /// Date of publishing or display.
        /// </summary>
        public DateTime? ArtDate { get { return artDate; } private set { artDate = value; } }

        /// <summary>
        /// Date of being added to the database.
        /// </summary>
        public DateTime InsertedDate { get { return insertedDate; } private set { insertedDate = value; } }

        /// <summary>
        /// Is the image coloured?
        /// </summary>
        public bool IsColoured { get { return isColoured; } private set { isColoured = value; } }

        /// <summary>
        /// Is the image marked?
        /// </summary>
        public bool IsMarked { get { return isMarked; } private set { isMarked = value; } }

        /// <summary>
        /// Is the image raw?
        /// </summary>
        public bool IsRaw { get { return isRaw; } private set { isRaw = value; } }

        /// <summary>
        /// Is the image special?
        /// </summary>
        public bool IsSpecial { get { return isSpecial; } private set { isSpecial = value; } }

        /// <summary>
        /// Number of the magazine or album.
        /// </summary>
        public int MagazinOrAlbumNumber { get { return magazin_or_album_number; } private set { magazin_or_album_number = value; } }

        /// <summary>
        /// Position in the magazine or album.
        /// </summary>
        public int MagazinOrAlbumPosition { get { return magazin_or_album_position; } private set { magazin_or_album_position = value; } }

        /// <summary>
        /// Flash used while taking the photograph?
        /// </summary>
        public bool CameraFlashUsed { get { return cameraFlashUsed; } private set { cameraFlashUsed = value; } }

        /// <summary>
        /// Camera make
        /// </summary>
        public string CameraMake { get { return cameraMake; } private set { cameraMake = value; } }

        /// <summary>
        /// Cameramodel
        /// </summary>
        public string CameraModel { get { return cameraModel; } private set { cameraModel = value; } }

        /// <summary>
        /// Aperture used
        /// </summary>
        public string CameraBlende { get { return cameraBlende; } private set { cameraBlende = value; } }

        /// <summary>
        /// Focus used
        /// </summary>
        public string CameraFocus { get { return cameraFocus; } private set { cameraFocus = value; } }

        /// <summary>
        /// Shuttertime.
        /// </summary>
        public string CameraBelichtungszeit { get { return cameraBelichtungszeit; } private set { cameraBelichtungszeit = value; } }

        /// <summary>
        /// The ISO of the photograph.
        /// </summary>
        public string CameraIso { get { return cameraIso; } private set { cameraIso = value; } }

        /// <summary>
        /// The focal length.
        /// </summary>
        public string CameraBrennweite { get { return cameraBrennweite; } private set { cameraBrennweite = value; } }

        /// <summary>
        /// Width of the image in pixels.
        /// </summary>
        public int ImageWidth { get { return imageWidth; } private set { imageWidth = value; } }

        /// <summary>
        /// Height of the image in pixels.
        /// </summary>
        public int ImageHeight { get { return imageHeight; } private set { imageHeight = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcAutor { get { return iptcAutor; } private set { iptcAutor = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcCaption { get { return iptcCaption; } private set { iptcCaption = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcInfos { get { return iptcInfos; } private set { iptcInfos = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcAutorname { get { return iptcAutorname; } private set { iptcAutorname = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcTitel { get { return iptcTitel; } private set { iptcTitel = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcRights { get { return iptcRights; } private set { iptcRights = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcSource { get { return iptcSource; } private set { iptcSource = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcObjectname { get { return iptcObjectname; } private set { iptcObjectname = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcCity { get { return iptcCity; } private set { iptcCity = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcState { get { return iptcState; } private set { iptcState = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcCounty { get { return iptcCounty; } private set { iptcCounty = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcCode { get { return iptcCode; } private set { iptcCode = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public string IptcCopyright { get { return iptcCopyright; } private set { iptcCopyright = value; } }

        /// <summary>
        /// IPTC extended information
        /// </summary>
        public int IptcUrgency { get { return iptcUrgency; } private set { iptcUrgency = value; } }

        /// <summary>
        /// Returns the position stored in the IPTC data in terms of latitude and longitude.
        /// </summary>
        public GeoCoordinate GeoCoordiante
        {
            // Holds only the IPTC position from getIPTCCoords. HasGpsData is true exactly when
            // this is non-null.
            get
            {
                return geoCoordiante;
            }
            private set
            {
                geoCoordiante = value;
            }
        }

        /// <summary>
        /// Indicates whether the image has a position stored in its IPTC data.
        /// </summary>
        /// <value>
        /// <b>true</b> if a position is available; <b>false</b> else
        /// </value>
        public bool HasGpsData { get { return GeoCoordiante != null; } }

        /// <summary>
        /// Ranking of the image.
        /// </summary>
        public int Ranking { get { return ranking; } private set { ranking = value; } }

        /// <summary>
        /// Returns the best position of the image's locations in terms of latitude and longitude.
        /// </summary>
        public GeoCoordinate BestGeoCoordinateLocations
        {
            // Derived from location names in the constructor, not from IPTC data. It is null when
            // no location resolved with a first coordinate pair.
            get
            {
                return bestGeoCoordinateLocations;
            }
        }
    }
}
