/*
 * Shared helpers for the rate option pricers: accrual schedules, ACT/365 year fractions and
 * discount factors read from the named curves in GalvefenSwapCurve. Dates pass between them as
 * yyyyMMdd integers and are converted to DateTime through ZeroCurve.
 */
using System;
using System.Collections.Generic;
using Brivalin.Common.Calender;
using Galvefen.Foundation.Common.IRCurve;
using Galvefen.Fundation.Common.SwapCurve;

namespace Galvefen.Fundation.Common.Quant
{
    /// <summary>
    /// 利率衍生品公共计算：付息计划、年化期限、折现因子
    /// </summary>
    public class GalvefenFoundationCommon
    {
        /// <summary>
        /// 计息区间（yyyyMMdd）
        /// </summary>
        public struct strDateSection
        {
            public int startDay;
            public int endDay;
        }

        /// <summary>
        /// 从start到end每年payFreq次的计息区间；adjust 0不调整，否则按ccy的日历修正的下一营业日调整付息日
        /// </summary>
        public static int ScheduleGenerator(string ccy, int start, int end, int payFreq, int adjust, ref List<strDateSection> schedule)
        {
            DateTime s = ZeroCurve.ToDate(start);
            DateTime e = ZeroCurve.ToDate(end);
            if (payFreq <= 0 || e <= s)
                return -1;
            // Months per period, e.g. payFreq 4 gives 3; integer division means payFreq 5 gives 2.
            int step = 12 / payFreq;
            // Whole months from the month fields only; days of month are ignored.
            int months = (e.Year - s.Year) * 12 + e.Month - s.Month;
            // E.g. start 20240115, end 20250115, payFreq 2: 12 months, n = 2; at least one period
            // is always made.
            int n = Math.Max(1, (int)Math.Round((double)months / step));
            int prev = start;
            for (int i = 1; i <= n; i++)
            {
                // The last period always ends at end, so rounding in n lengthens or shortens only
                // the final period.
                int next = i == n ? end : ZeroCurve.ToInt(s.AddMonths(i * step));
                // When adjusting, every period end is moved, the final one included.
                if (adjust != 0)
                    next = ZeroCurve.ToInt(calender.AdvanceDateSimple(ccy, next, "0M", 1));
                schedule.Add(new strDateSection() { startDay = prev, endDay = next });
                prev = next;
            }
            return 0;
        }

        private static Calender calender = new Calender();

        internal static int Today
        {
            // Taken from the local system date, so results depend on the day the code runs.
            get { return ZeroCurve.ToInt(DateTime.Today); }
        }

        /// <summary>
        /// ACT/365 年化期限
        /// </summary>
        internal static double YearFrac(int d1, int d2)
        {
            return ZeroCurve.YearFrac(d1, d2, 3);
        }

        /// <summary>
        /// 命名曲线上的折现因子，失败为NaN
        /// </summary>
        internal static double DF(string curve, int baseDate, int day)
        {
            double value = double.NaN;
            int ret = GalvefenSwapCurve.GetDiscountFactor(curve, baseDate, day, ref value);
            // GalvefenSwapCurve answers 1 on success; its negative codes become NaN, which the
            // pricers check for.
            return ret == 0 || ret == 1 ? value : double.NaN;
        }
    }
}
