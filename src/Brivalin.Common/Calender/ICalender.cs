using System;

namespace Brivalin.Common.Calender
{
    /// <summary>
    /// Business-day calendar: dates are yyyyMMdd ints, tenors SPOT, ON, TN, SN, nD, nW, nWD, nM, nY.
    /// </summary>
    public interface ICalender
    {
        /// <summary>
        /// The end date of tenor from date for a pair or a currency; direction 1 forward, -1 backward.
        /// </summary>
        DateTime AdvanceDateSimple(string pairOrCcy, int date, string tenor, int direction);

        /// <summary>
        /// The end date of tenor forward from date for a currency.
        /// </summary>
        DateTime AdvanceDate(string ccy, int date, string tenor);
    }
}
