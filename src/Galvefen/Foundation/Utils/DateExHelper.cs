/*
 * Parses dates in three fixed formats under the invariant culture and derives day counts and
 * 365-day year fractions from them.
 */
using System;
using System.Globalization;

namespace Galvefen.Foundation.Utils
{
    /// <summary>
    /// Dates as yyyyMMdd (also yyyy-MM-dd, yyyy/MM/dd) and year fractions on 365 days.
    /// </summary>
    public static class DateExHelper
    {
        private static readonly string[] formats = { "yyyyMMdd", "yyyy-MM-dd", "yyyy/MM/dd" };

        public static DateTime ParseExact(string date)
        {
            // Outer spaces are ignored, and any other text throws a FormatException.
            return DateTime.ParseExact(date.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static bool TryParseExact(string date, out DateTime result)
        {
            result = DateTime.MinValue;
            // Null gives false instead of throwing, and result is MinValue on failure.
            return date != null && DateTime.TryParseExact(date.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Days from startDate to endDate.
        /// </summary>
        public static int DaysBetween(string endDate, string startDate)
        {
            // The end date comes first, and a start after the end gives a negative count.
            return (ParseExact(endDate) - ParseExact(startDate)).Days;
        }

        public static double Days2Year(double days)
        {
            return days / 365.0;
        }

        public static double Days2Year(string startDate, string endDate)
        {
            // This overload takes start first and swaps the order for DaysBetween; 20240101 to
            // 20240701 is 182 days, or 0.4986 years.
            return Days2Year(DaysBetween(endDate, startDate));
        }
    }
}
