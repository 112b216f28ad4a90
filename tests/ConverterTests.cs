/*
 * Checks how DatabaseTypeConverter turns technical dates into database dates and parses
 * timestamps, and how MiveniaPersonName splits a stored name in either order. xUnit makes a new
 * instance for each test, so the constructor sets the German culture before every test and Dispose
 * restores the saved one afterwards. Without de-DE, dotted dates such as 25.12.2020 need not
 * parse. The name test changes a static flag and resets it in finally.
 */
using System;
using System.Globalization;
using Xunit;

namespace com.mivenia.core.Tests
{
    /// <summary>
    /// The conversions of dates and names between the database and the application,
    /// which reads dates in the German culture.
    /// </summary>
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the culture from
        /// before the switch.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public ConverterTests() { CultureInfo.CurrentCulture = new CultureInfo("de-DE"); }

        public void Dispose() { CultureInfo.CurrentCulture = culture; }

        [Fact]
        public void DBDate_turns_full_and_partial_technical_dates_into_the_database_form()
        {
            // A one-digit day or month gives the same result as two digits: 07#5#1950 and 7#5#1950
            // both become 1950-05-07.
            Assert.Equal("1950-05-07", DatabaseTypeConverter.DBDate("07#5#1950"));
            Assert.Equal("05-07", DatabaseTypeConverter.DBDate("07#5"));
            Assert.Equal("1950-05-07", DatabaseTypeConverter.DBDate("7#5#1950"));
            Assert.Equal("05-07", DatabaseTypeConverter.DBDate("7#5"));
            // A bare year passes through unchanged, and null yields an empty string, not null.
            Assert.Equal("1950", DatabaseTypeConverter.DBDate("1950"));
            Assert.Equal("", DatabaseTypeConverter.DBDate(null));
        }

        [Fact]
        public void TryParse_reads_the_timestamp_form_and_refuses_others()
        {
            DateTime date;
            Assert.True(DatabaseTypeConverter.TryParse("2021-01-03 10:15:20.000000", out date));
            Assert.Equal(new DateTime(2021, 1, 3, 10, 15, 20), date);
            // Slashes or a missing six-digit fraction are refused.
            Assert.False(DatabaseTypeConverter.TryParse("2021/01/03 10:15:20.000000", out date));
            Assert.False(DatabaseTypeConverter.TryParse("2021-01-03 10:15:20", out date));
        }

        [Fact]
        public void TryParse_reads_date_and_time_or_the_date_alone_and_refuses_others()
        {
            DateTime date;
            Assert.True(DatabaseTypeConverter.TryParse("25.12.2020", "14:30:05", out date));
            Assert.Equal(new DateTime(2020, 12, 25, 14, 30, 5), date);
            // An empty time gives midnight of that date.
            Assert.True(DatabaseTypeConverter.TryParse("25.12.2020", "", out date));
            Assert.Equal(new DateTime(2020, 12, 25), date);
            Assert.False(DatabaseTypeConverter.TryParse("2020-12-25", "14:30:05", out date));
            Assert.False(DatabaseTypeConverter.TryParse("25.12.2020", "14-30-05", out date));
        }

        [Fact]
        public void MiveniaPersonName_reads_both_name_orders()
        {
            try
            {
                var name = new MiveniaPersonName("Anna,Schmidt");
                Assert.Equal(new[] { "Anna", "Schmidt" }, new[] { name.PreName, name.LastName });

                // The flag is static and stays set beyond this test.
                MiveniaPersonName.SortByLastname = true;
                name = new MiveniaPersonName("Schmidt,Anna");
                Assert.Equal(new[] { "Anna", "Schmidt" }, new[] { name.PreName, name.LastName });
            }
            finally
            {
                MiveniaPersonName.SortByLastname = false;
            }
        }
    }
}
