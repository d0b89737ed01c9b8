using System;
using System.Globalization;

namespace Brivalin.Common.Calender
{
    /// <summary>
    /// Saturdays and Sundays are the only non-business days. SPOT and TN are 2 business days, ON 1, SN 3;
    /// nWD counts n business days; nD, nW, nM, nY count from the date itself and the end date rolls to the next
    /// business day, for nM and nY modified following (to the previous one when the next is in another month).
    /// </summary>
    public class Calender : ICalender
    {
        public DateTime AdvanceDate(string ccy, int date, string tenor)
        {
            return AdvanceDateSimple(ccy, date, tenor, 1);
        }

        public DateTime AdvanceDateSimple(string pairOrCcy, int date, string tenor, int direction)
        {
            DateTime d = DateTime.ParseExact(date.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
            int sign = direction < 0 ? -1 : 1;
            string t = tenor.Trim().ToUpper();
            switch (t)
            {
                case "ON":
                    return AddBusinessDays(d, sign);
                case "SPOT":
                case "TN":
                    return AddBusinessDays(d, 2 * sign);
                case "SN":
                    return AddBusinessDays(d, 3 * sign);
            }
            if (t.EndsWith("WD"))
                return AddBusinessDays(d, int.Parse(t.Substring(0, t.Length - 2)) * sign);

            int n = int.Parse(t.Substring(0, t.Length - 1)) * sign;
            switch (t[t.Length - 1])
            {
                case 'D':
                    return Roll(d.AddDays(n), false);
                case 'W':
                    return Roll(d.AddDays(7 * n), false);
                case 'M':
                    return Roll(d.AddMonths(n), true);
                case 'Y':
                    return Roll(d.AddYears(n), true);
            }
            throw new ArgumentException("Unknown tenor: " + tenor);
        }

        private static bool IsBusinessDay(DateTime d)
        {
            return d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday;
        }

        private static DateTime AddBusinessDays(DateTime d, int n)
        {
            int step = n < 0 ? -1 : 1;
            for (int i = 0; i != n; i += step)
            {
                d = d.AddDays(step);
                while (!IsBusinessDay(d))
                    d = d.AddDays(step);
            }
            return d;
        }

        private static DateTime Roll(DateTime d, bool modified)
        {
            DateTime r = d;
            while (!IsBusinessDay(r))
                r = r.AddDays(1);
            if (modified && r.Month != d.Month)
            {
                r = d;
                while (!IsBusinessDay(r))
                    r = r.AddDays(-1);
            }
            return r;
        }
    }
}
