using System;
using System.Collections.Generic;
using System.Linq;
using com.mivenia.family.businessobjects.location;
using com.mivenia.family.businessobjects.person;
using com.mivenia.family.businessobjects.person.addresses;
using com.mivenia.family.businessobjects.person.enums;
using com.mivenia.family.businessobjects.person.ereignis;
using com.mivenia.family.businessobjects.person.interfaces;
using com.mivenia.family.businessobjects.person.verwandschaft;
using Xunit;

namespace com.mivenia.core.Tests
{
    /// <summary>
    /// Export of persons and locations, and reading their attributes back.
    /// </summary>
    public class ExportTests
    {
        private static Relationship relate(Person ego, Person relative, string description, string role)
        {
            var relation = new Relationship { Ego = ego, Relative = relative, RelationDescription = new RelationDescription { Short = description, Consanguine = true }, Role = new Role { Key = role, Degree = 1 } };
            ego.Relationships.Add(relation);
            return relation;
        }

        [Fact]
        public void A_person_is_exported_with_names_contacts_life_data_events_residences_relatives_and_friends()
        {
            Assert.True(SampleDb.Connect());
            var clara = new Person
            {
                Rufname = "Clara", Nachname = "Vogel", Geschlecht = Gender.Female, Birth = new DateTime(1950, 5, 7), Death = new DateTime(2020, 1, 2),
                Spitzname = "Cla", NamensVorsatz = "von", NamensZusatz = "sen.", OccupationOne = "Lehrerin", OccupationTwo = "Malerin", Note = "Eine Notiz"
            };
            clara.ListeVornamen.AddRange(new[] { "Clara", "Maria" });
            clara.ContactData.Add(new Contact { Type = TypeOfContact.MailPrivate, Display = "clara@example.org" });
            clara.ContactData.Add(new Contact { Type = TypeOfContact.MailOrg, Display = "vogel@schule.example.org" });
            clara.Phones.Add(new Phone { Display = "0301234" });
            clara.Phones.Add(new Phone { Display = "0305678" });
            clara.PersonEvents.Add(new PersonEvent { TypeDisplay = "Hochzeit", LocationName = "Paris", TechnicalDate = PersonEventHelper.TechnicalDate(new DateTime(1975, 6, 1)), Bemerkung = "im Sommer" });
            clara.AddressLocations.Add(new Residence { LocationName = "Berlin", DateMovedIn = "01#04#1980" });
            var david = new Person { Rufname = "David", Nachname = "Vogel", Geschlecht = Gender.Male };
            var eva = new Person { Rufname = "Eva", Nachname = "Lang" };
            relate(clara, david, "Mutter", "Sohn");
            relate(david, clara, "Sohn", "Mutter");
            clara.Freunde.Add(eva);
            var address = new Location { StreetHnr = "Hauptstr. 1", PostCode = "10115", City = "Berlin", State = "Berlin", Country = "Deutschland" };

            var exported = new List<IPerson>();
            foreach (var person in new[] { eva, david, clara })
            {
                exported.Add(person);
                Assert.True(Core.ExportPersonToDatabase(person, person == clara ? address : null, exported));
            }

            var key = "\tClara,Vogel\t";
            Assert.Subset(SampleDb.Committed().ToHashSet(), new[] {
                "PU" + key + "1\t1950-05-07\t2020-01-02", "PU\tDavid,Vogel\t0\t\t",
                "PA" + key + "Vorname\tClara", "PI" + key + "Vorname\t-1\t", "PI" + key + "Vorname\t0\tClara", "PI" + key + "Vorname\t1\tMaria",
                "PA" + key + "Spitzname\tCla", "PA" + key + "Namensvorsatz\tvon", "PA" + key + "Namenszusatz\tsen.",
                "PA" + key + "Strasse\tHauptstr. 1", "PA" + key + "PLZ\t10115", "PA" + key + "Ort\tBerlin", "PA" + key + "Bundesland\tBerlin", "PA" + key + "Land\tDeutschland",
                "PA" + key + "EMail privat\tclara@example.org", "PA" + key + "EMail geschaeftlich\tvogel@schule.example.org",
                "PA" + key + "Telefon\t0301234", "PA" + key + "Telefon 2\t0305678",
                "PA" + key + "Beruf 1\tLehrerin", "PA" + key + "Beruf 2\tMalerin", "PA" + key + "Notiz\tEine Notiz",
                "PE" + key + "Hochzeit\tParis\t1975-06-01\tim Sommer", "PW" + key + "Berlin\t1980-04-01",
                "PB" + key + "David,Vogel\tMutter\tSohn\t1\t1\t0\t0\t0", "PB\tDavid,Vogel" + key + "Sohn\tMutter\t1\t1\t0\t0\t0",
                "PB" + key + "Eva,Lang\t\tFreund\t0\t1\t0\t0\t0", "PB\tEva,Lang" + key + "\tFreund\t0\t1\t0\t0\t0" }.ToHashSet());

#if !NETFRAMEWORK
            // only .NET reads the attributes back from picdb.dll (AnsiBStr)
            string note;
            int? postCode;
            long? phone;
            double? postCodeNumber;
            Core.GetPersonAttribute("Clara", "Vogel", "Notiz", out note);
            Core.GetPersonAttribute("Clara", "Vogel", "PLZ", out postCode);
            Core.GetPersonAttribute("Clara", "Vogel", "Telefon", out phone);
            Core.GetPersonAttribute("Clara", "Vogel", "PLZ", out postCodeNumber);
            Assert.Equal("Eine Notiz", note);
            Assert.Equal(10115, postCode);
            Assert.Equal(301234L, phone);
            Assert.Equal(10115.0, postCodeNumber);
#endif
        }

        [Fact]
        public void A_relationship_that_the_database_refuses_fails_the_export()
        {
            Assert.True(SampleDb.Connect());
            var fritz = new Person { Rufname = "Fritz", Nachname = "Klein" };
            var gina = new Person { Rufname = "Gina", Nachname = "Klein" };
            relate(fritz, gina, "Bruder", "Schwester");

            // Gina was never exported, so the database refuses the relationship
            Assert.False(Core.ExportPersonToDatabase(fritz, null, new List<IPerson> { gina }));
        }

#if !NETFRAMEWORK
        // only .NET reads the attributes back from picdb.dll (AnsiBStr)
        [Fact]
        public void A_missing_attribute_reads_as_null_or_empty()
        {
            Assert.True(SampleDb.Connect());
            string text;
            int? number;
            long? longNumber;
            double? doubleNumber;
            Core.GetPersonAttribute("Anna", "Schmidt", "Fehlt", out text);
            Core.GetPersonAttribute("Anna", "Schmidt", "Fehlt", out number);
            Core.GetPersonAttribute("Anna", "Schmidt", "Fehlt", out longNumber);
            Core.GetPersonAttribute("Anna", "Schmidt", "Fehlt", out doubleNumber);
            Assert.Equal("", text);
            Assert.Null(number ?? longNumber ?? doubleNumber);

            Core.GetLocationAttribute("Paris", "Fehlt", out text);
            Core.GetLocationAttribute("Paris", "Fehlt", out number);
            Core.GetLocationAttribute("Paris", "Fehlt", out longNumber);
            Core.GetLocationAttribute("Paris", "Fehlt", out doubleNumber);
            Assert.Equal("", text);
            Assert.Null(number ?? longNumber ?? doubleNumber);
        }
#endif

        [Fact]
        public void A_location_is_exported_with_its_coordinate_or_range_below_its_parent()
        {
            Assert.True(SampleDb.Connect());
            var italy = new Location
            {
                CustomName = "Italien", Country = "Italien",
                Range = new GeoRange { NorthEast = new GeoCoordinate { Latitude = 47.1, Longitude = 18.5 }, SouthWest = new GeoCoordinate { Latitude = 36.6, Longitude = 6.6 } }
            };
            var rome = new Location { CustomName = "Rom", StreetHnr = "Piazza Navona 1", PostCode = "00186", City = "Rom", State = "Latium", ParentLocation = italy,
                PreciseCoordinate = new GeoCoordinate { Latitude = 41.9, Longitude = 12.5, Altitude = 20 } };

            Assert.True(Core.ExportLocationToDatabase(rome, new List<Location>()));
            Core.WriteLocationAttributeArray("Rom", "Namen", new[] { "Roma", "Rome" });

            var db = SampleDb.Committed();
            Assert.Subset(db.ToHashSet(), new[] {
                "OC\tRom\t41.9\t12.5\t20\t0\t0\t0\t0", "OC\tItalien\t41.85\t12.55\t0\t47.1\t18.5\t36.6\t6.6",
                "OL\tRom\tItalien", "O\tItalien",
                "OA\tRom\tPlatz\tPiazza Navona 1", "OA\tRom\tPostleitzahl\t00186", "OA\tRom\tOrtschaft\tRom", "OA\tRom\tVerwaltungsbezirk\tLatium", "OA\tRom\tLand\tItalien",
                "OI\tRom\tNamen\t-1\t", "OI\tRom\tNamen\t0\tRoma", "OI\tRom\tNamen\t1\tRome" }.ToHashSet());
            Assert.DoesNotContain(db, l => l.StartsWith("OL\tItalien\t"));

#if !NETFRAMEWORK
            // only .NET reads the attributes back from picdb.dll (AnsiBStr)
            string text;
            int? number;
            long? longNumber;
            double? doubleNumber;
            Core.GetLocationAttribute("Rom", "Postleitzahl", out text);
            Core.GetLocationAttribute("Rom", "Postleitzahl", out number);
            Core.GetLocationAttribute("Rom", "Postleitzahl", out longNumber);
            Core.GetLocationAttribute("Rom", "Postleitzahl", out doubleNumber);
            Assert.Equal("00186", text);
            Assert.Equal(186, number);
            Assert.Equal(186L, longNumber);
            Assert.Equal(186.0, doubleNumber);
#endif
        }
    }
}
