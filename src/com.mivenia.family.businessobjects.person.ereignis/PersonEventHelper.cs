using System;
using System.Globalization;

namespace com.mivenia.family.businessobjects.person.ereignis
{
    public static class PersonEventHelper
    {
        /// <summary>
        /// The technical form of a date: day#month#year.
        /// </summary>
        /// <param name="date">The date</param>
        /// <returns>The technical date, or null if there is no date</returns>
        public static string TechnicalDate(DateTime? date)
        {
            if (date == null)
                return null;

            return string.Format(CultureInfo.InvariantCulture, "{0:00}#{1:00}#{2:0000}", date.Value.Day, date.Value.Month, date.Value.Year);
        }
    }
}
