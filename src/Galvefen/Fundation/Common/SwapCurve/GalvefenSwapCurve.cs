using System;
using System.Collections.Concurrent;
using System.Linq;
using Brivalin.Common.Calender;
using Galvefen.Foundation.Common.IRCurve;

namespace Galvefen.Fundation.Common.SwapCurve
{
    /// <summary>
    /// Registry, shared by every caller, of named zero curves given as tenor / zero rate (percent) pairs from a base date
    /// (tenors turned into business days by the calendar).
    /// The methods answer 1 on success, -1 for an unknown curve, -2 for bad dates or tenors.
    /// </summary>
    public static class GalvefenSwapCurve
    {
        public struct strRateIn
        {
            public string cTennor;
            public double dvalue;
        }

        /// <summary>ccy; InterpolationMethod Linear / Logarithmic; discountFactorForm Simple / Compound / Exponential; dayCount 360 / 365.</summary>
        public struct strCurverData
        {
            public string ccy;
            public string InterpolationMethod;
            public string discountFactorForm;
            public string dayCount;
        }

        private static readonly ConcurrentDictionary<string, ZeroCurve> curves = new ConcurrentDictionary<string, ZeroCurve>();
        private static readonly Calender calender = new Calender();

        public static int FloatingRateSet(string name, ref strCurverData data, int baseDate, strRateIn[] rates, int n)
        {
            ZeroCurve c = new ZeroCurve
            {
                Date = baseDate,
                Basis = data.dayCount == "365" ? 3 : 2,
                Compounding = data.discountFactorForm == "Compound" ? 2 : data.discountFactorForm == "Exponential" ? -1 : 1,
                Interp = data.InterpolationMethod == "Logarithmic" ? "logarithmic" : "linear"
            };
            string ccy = data.ccy;
            try
            {
                // two tenors landing on one business day: the first is kept
                foreach (strRateIn r in rates.Take(n).OrderBy(r => TenorDate(ccy, baseDate, r.cTennor)))
                {
                    double t = c.Time(TenorDate(ccy, baseDate, r.cTennor));
                    if (t <= (c.T.Count == 0 ? 0 : c.T[c.T.Count - 1])) continue;
                    c.T.Add(t);
                    c.Z.Add(r.dvalue / 100);
                }
            }
            catch (Exception)
            {
                return -2;
            }
            if (c.T.Count == 0) return -2;
            curves[name] = c;
            return 1;
        }

        /// <summary>Discount factor from baseDate to calDate: DF(calDate) / DF(baseDate).</summary>
        public static int GetDiscountFactor(string name, int baseDate, int calDate, ref double value)
        {
            return Answer(name, baseDate, calDate, calDate >= baseDate, ref value, c => c.DfAt(c.Time(calDate)) / c.DfAt(c.Time(baseDate)));
        }

        /// <summary>Forward rate (percent, simple form) from baseDate to calDate; the zero rate when baseDate is the curve's date.</summary>
        public static int GetForwardRate(string name, int baseDate, int calDate, ref double value)
        {
            return Answer(name, baseDate, calDate, calDate > baseDate, ref value, c => 100 * (baseDate == c.Date ? c.ZeroAt(c.Time(calDate))
                : ZeroCurve.Zero(c.DfAt(c.Time(calDate)) / c.DfAt(c.Time(baseDate)), c.Time(calDate) - c.Time(baseDate), 1)));
        }

        private static int Answer(string name, int baseDate, int calDate, bool datesOk, ref double value, Func<ZeroCurve, double> f)
        {
            if (!curves.TryGetValue(name, out ZeroCurve c)) return -1;
            if (!datesOk) return -2;
            try
            {
                value = f(c);
            }
            catch (FormatException)
            {
                return -2;
            }
            return 1;
        }

        private static int TenorDate(string ccy, int date, string tenor)
        {
            return ZeroCurve.ToInt(calender.AdvanceDateSimple(ccy, date, tenor, 1));
        }
    }
}
