using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace com.mivenia.core.Tests
{
    /// <summary>
    /// Queries, query hits, picture information and the hand-over to the classic application.
    /// </summary>
    public class QueryTests
    {
        private static readonly string exchangeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "query");

        [Fact]
        public void ShowImageInClassic_writes_the_id_and_refuses_while_the_file_is_there()
        {
            File.Delete(exchangeFile);
            try
            {
                Assert.True(Core.ShowImageInClassic(5));
                Assert.Equal("IMAGE:5", File.ReadAllText(exchangeFile));
                Assert.False(Core.ShowImageInClassic(6));
            }
            finally
            {
                File.Delete(exchangeFile);
            }
        }

#if NETFRAMEWORK
        // Core finds the query program through the registry, which only Mono has
        [Fact]
        public void ExecuteQuery_counts_the_matches_with_the_parameters_put_in()
        {
            uint count;
            Assert.True(SampleDb.Connect());
            Assert.True(Core.ExecuteQuery(out count, "keyword=Strand"));
            Assert.Equal(2u, count);
            Assert.True(Core.ExecuteQuery(out count, "keyword=%1 AND person=%2", "Strand", "Anna,Schmidt"));
            Assert.Equal(1u, count);
            Assert.Equal("keyword=Strand AND person=Anna,Schmidt", Core.LatestQuery);

            Assert.False(Core.ExecuteQuery(out count, "keyword=%1", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10"));
            Assert.False(SampleDb.Connect("anna", "falsch"));
            Assert.False(Core.ExecuteQuery(out count, "keyword=Strand"));
        }

        [Fact]
        public void ExecuteQueryReport_hands_a_list_per_column()
        {
            Assert.True(SampleDb.Connect());
            var report = Core.ExecuteQueryReport(3, "keyword=%1", "Strand");
            Assert.Equal(new[] { "1", "2" }, report[0]);
            Assert.Equal(new[] { "pictures/1.jpg", "pictures/2.jpg" }, report[1]);
            Assert.Equal(new[] { "Urlaub,Strand", "Strand" }, report[2]);
            Assert.Null(Core.ExecuteQueryReport(0, "keyword=Strand"));
        }

        [Fact]
        public void RadiusImageSearch_hands_only_the_count_when_asked()
        {
            uint count;
            Assert.True(SampleDb.Connect());
            Assert.Empty(Core.RadiusImageSearch(true, out count, "location=Paris"));
            Assert.Equal(1u, count);
        }

        [Fact]
        public void ShowQueryInClassic_writes_the_latest_query()
        {
            uint count;
            File.Delete(exchangeFile);
            try
            {
                Assert.True(SampleDb.Connect());
                Assert.True(Core.ExecuteQuery(out count, "category=%1", "Natur"));
                Assert.True(Core.ShowQueryInClassic());
                Assert.Equal("QUERY:category=Natur", File.ReadAllText(exchangeFile));
            }
            finally
            {
                File.Delete(exchangeFile);
            }
        }
#else
        // only .NET reads the hits and the picture attributes back from picdb.dll (AnsiBStr)
        [Fact]
        public void The_hits_are_handed_with_their_image_and_thumbnail_paths()
        {
            Assert.True(SampleDb.Connect());
            SampleDb.RunQueryProgram("keyword=Strand");

            string image = "", thumbnail = "";
            Assert.True(Core.RetrieveQueryResult(1, ref image, ref thumbnail));
            Assert.Equal(new[] { "x2.jpg", "tx2" }, new[] { image, thumbnail });
            Assert.True(Core.RetrieveQueryResult(0, ref image, ref thumbnail));
            Assert.False(Core.RetrieveQueryResult(2, ref image, ref thumbnail));

            Assert.Equal("x1.jpg", Core.GetImagePath(1));
            Assert.True(File.Exists("x1.jpg"));
            Assert.Equal("x2.jpg", Core.GetImagePath("tx2"));
            Assert.Equal("", Core.GetImagePath("unknown.jpg"));
        }

        [Fact]
        public void MiveniaImageInformation_holds_the_recorded_attributes()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the dates are read in the German culture
            try
            {
                Assert.True(SampleDb.Connect());
                var info = new MiveniaImageInformation("x1.jpg", "cache");

                Assert.Equal(new[] { "x1.jpg", "jpg", Path.Combine("cache", "tx1"), "Weihnachten am Meer" }, new[] { info.FileName, info.FileExtension, info.ThumbnailFilename, info.Description });
                Assert.Equal(new[] { "Urlaub", "Strand" }, info.Keywords);
                Assert.Equal(new[] { "Familie" }, info.Categories);
                Assert.Equal(new[] { "Frankreich", "Paris" }, info.LocationNames);
                Assert.Equal(new[] { "Anna Schmidt", "Ben Meier" }, info.PicturedPersonNames.Select(p => p.PreName + " " + p.LastName));
                Assert.Equal(new DateTime(2020, 12, 25, 14, 30, 5), info.CreationDate);
                Assert.Equal(new DateTime(2021, 1, 3, 10, 15, 20), info.InsertedDate);
                Assert.Equal(new[] { "Canon", "EOS 5D", "f/2.8", "200" }, new[] { info.CameraMake, info.CameraModel, info.CameraBlende, info.CameraIso });
                Assert.Equal(new[] { "Paris", "Am Strand" }, new[] { info.IptcCity, info.IptcTitel });
                Assert.Equal(new[] { 3, 4000, 3000, 4, 7, 12 }, new[] { info.IptcUrgency, info.ImageWidth, info.ImageHeight, info.Ranking, info.MagazinOrAlbumNumber, info.MagazinOrAlbumPosition });
                Assert.True(info.CameraFlashUsed && info.IsColoured && !info.IsRaw && info.HasGpsData);
                Assert.Equal(MiveniaImageSource.DigitalImage, info.ImageSource);
                Assert.Equal(1u, info.ImageId);
                Assert.Equal(new double?[] { 48.8584, 2.2945, 35 }, new[] { info.GeoCoordiante.Latitude, info.GeoCoordiante.Longitude, info.GeoCoordiante.Altitude });
                // Paris has the smaller range of the two located places
                Assert.Equal(new[] { 48.8566, 2.3522 }, new[] { info.BestGeoCoordinateLocations.Latitude, info.BestGeoCoordinateLocations.Longitude });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
#endif
    }
}
