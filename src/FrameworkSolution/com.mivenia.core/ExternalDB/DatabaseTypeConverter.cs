/*
 * Converts date strings between a '#'-separated day#month#year form, a 26-character year-first
 * timestamp, and a dotted day.month.year date with optional time, using only static methods whose
 * only shared state is the logger. DBDate builds text, while the TryParse overloads build a
 * DateTime and report success instead of throwing.
 */
using System;
using System.Globalization;
using com.mivenia.framework.common.logging;

namespace com.mivenia.core
{
    public class DatabaseTypeConverter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseTypeConverter));
        #region Static methods

        public static string DBDate(string technicalDate)
        {
            var result = "";
            // The loop runs at most once because of the final break, so each break exits early
            // with the current result.
            while (technicalDate != null)
            {
                if (string.IsNullOrEmpty(technicalDate)) 
                    break;
                var split = technicalDate.Split('#');
                switch (split.Length)
                {
                    case 0:
                        result = technicalDate.Trim();
                        if (result.Length != 4) log.Error("Could not parse date: " + result);
                        break;
                    // With no '#' the input is kept as is and a four-character value is expected,
                    // such as "1999".
                    case 1:
                        result = split[0].Replace('#', ' ').Trim();
                        if (result.Length != 4) log.Error("Could not parse date: " + result);
                        break;
                    case 2:
                        var day = split[0].Replace('#', ' ').Trim();
                        var month = split[1].Replace('#', ' ').Trim();
                        if (month.Length < 2) month = "0" + month;
                        if (day.Length < 2) day = "0" + day;
                        result = month + "-" + day;
                        if (result.Length != 7) log.Error("Could not parse date: " + result);
                        break;
                    // Single-digit parts are zero-padded and reordered year first, so "5#3#2021"
                    // gives "2021-03-05".
                    case 3:
                        day = split[0].Replace('#', ' ').Trim();
                        month = split[1].Replace('#', ' ').Trim();
                        var year = split[2].Replace('#', ' ').Trim();
                        if (month.Length < 2) month = "0" + month;
                        if (day.Length < 2) day = "0" + day;
                        if (year.Length < 2) year = "0" + year;
                        result = year + "-" + month + "-" + day;
                        if (result.Length != 10) log.Error("Could not parse date: " + result);
                        break;
                    // Four or more parts fall through and leave the empty result.
                    default:
                        break;
                }
                break;
            }
            return result;
        }
        public static bool TryParse(string dbRepresentation, out DateTime date)
        {
            date = DateTime.MinValue;
            while (dbRepresentation != null)
            {
                if (string.IsNullOrEmpty(dbRepresentation)) break;
                // The fixed length of 26 and the index checks make the substrings below safe; only
                // the date part and the time at index 11 are read, and trailing characters such as
                // fractional seconds are ignored.
                if (dbRepresentation.Length != 26) break;
                if (dbRepresentation[4] != '-') break;
                var dbRepresentationSplit = dbRepresentation.Substring(0, 10).Split('-');
                // For example, "2021-03-05 14:30:00.123456" becomes "05/03/2021 14:30:00".
                var datetimeString =
                    dbRepresentationSplit[2] + "/" + dbRepresentationSplit[1] + "/" + dbRepresentationSplit[0] +
                    " " + dbRepresentation.Substring(11, 8);
                if (!DateTime.TryParseExact(datetimeString, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) break;
                return true;
            }
            return false;
        }

        public static bool TryParse(string dbRepresentationDate, string dbRepresentationTime, out DateTime date)
        {
            date = DateTime.MinValue;
            while (dbRepresentationDate != null)
            {
                if (string.IsNullOrEmpty(dbRepresentationDate)) break;
                if (dbRepresentationDate.Length != 10) break;
                if (dbRepresentationDate[2] != '.') break;
                // A missing time gives a date-only result at midnight.
                if (string.IsNullOrEmpty(dbRepresentationTime)) return DateTime.TryParseExact(dbRepresentationDate, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                if (dbRepresentationTime.Length != 8) break;
                // The time may use ':' or '.' after the hours, and every '.' is turned into ':',
                // so "14.30.00" parses as 14:30:00.
                if (dbRepresentationTime[2] != ':' && dbRepresentationTime[2] != '.') break;
                return DateTime.TryParseExact(dbRepresentationDate + " " + dbRepresentationTime.Replace('.', ':'), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            }
            return false;
        }
        #endregion

    }
}
