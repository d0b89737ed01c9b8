using System;
using System.Collections.Generic;
using System.Globalization;
using Brivalin.Common.Calender;
using Galvefen.Fundation.Common.SwapCurve;

namespace Galvefen.Fundation.Common.Quant
{
    /// <summary>
    /// 利率衍生品公共计算：付息计划、年化期限、折现因子、Black公式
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
            DateTime s = ToDate(start);
            DateTime e = ToDate(end);
            if (payFreq <= 0 || e <= s)
                return -1;
            int step = 12 / payFreq;
            int months = (e.Year - s.Year) * 12 + e.Month - s.Month;
            int n = Math.Max(1, (int)Math.Round((double)months / step));
            int prev = start;
            for (int i = 1; i <= n; i++)
            {
                int next = i == n ? end : ToInt(s.AddMonths(i * step));
                if (adjust != 0)
                    next = ToInt(calender.AdvanceDateSimple(ccy, next, "0D", 1));
                schedule.Add(new strDateSection() { startDay = prev, endDay = next });
                prev = next;
            }
            return 0;
        }

        private static Calender calender = new Calender();

        internal static DateTime ToDate(int yyyyMMdd)
        {
            return DateTime.ParseExact(yyyyMMdd.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        internal static int ToInt(DateTime d)
        {
            return int.Parse(d.ToString("yyyyMMdd"));
        }

        internal static int Today
        {
            get { return ToInt(DateTime.Today); }
        }

        /// <summary>
        /// ACT/365 年化期限
        /// </summary>
        internal static double YearFrac(int d1, int d2)
        {
            return (ToDate(d2) - ToDate(d1)).Days / 365.0;
        }

        /// <summary>
        /// 命名曲线上的折现因子，失败为NaN
        /// </summary>
        internal static double DF(string curve, int baseDate, int day)
        {
            double value = double.NaN;
            int ret = GalvefenSwapCurve.GetDiscountFactor(curve, baseDate, day, ref value);
            return ret == 0 || ret == 1 ? value : double.NaN;
        }

        /// <summary>
        /// Black公式（未折现）：call = F N(d1) - K N(d2)，put = K N(-d2) - F N(-d1)
        /// </summary>
        internal static double Black(bool call, double f, double k, double vol, double t)
        {
            double w = call ? 1 : -1;
            if (t <= 0 || vol <= 0)
                return Math.Max(w * (f - k), 0);
            double sd = vol * Math.Sqrt(t);
            double d1 = (Math.Log(f / k) + sd * sd / 2) / sd;
            double d2 = d1 - sd;
            return w * (f * Galvefen.Foundation.Utils.MathExHelper.CND(w * d1) - k * Galvefen.Foundation.Utils.MathExHelper.CND(w * d2));
        }
    }
}
