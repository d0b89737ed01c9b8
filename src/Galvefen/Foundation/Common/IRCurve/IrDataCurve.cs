/*
 * Keeps a shared set of named zero curves and answers rate queries on them. CreateCurve takes the
 * rates as given, and bootstrap solves each node from instrument quotes. Both build a ZeroCurve
 * node by node in date order and pass it to Keep, which stores it under its name. The three Get
 * methods go through Values, which finds the curve and evaluates only dates on or after its
 * settlement date. Storing under an existing name replaces the earlier curve whole.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Galvefen.Foundation.Common.IRCurve
{
    /// <summary>
    /// Named zero curves (decimal rates) made from zero rates or bootstrapped from instruments. Codes as ZeroCurve's.
    /// A negative return means failure; rates asked for dates before the settlement date are NaN.
    /// </summary>
    public class IrDataCurve
    {
        private static readonly IrDataCurve instance = new IrDataCurve();
        private readonly ConcurrentDictionary<string, ZeroCurve> curves = new ConcurrentDictionary<string, ZeroCurve>();

        public static IrDataCurve Instance()
        {
            return instance;
        }

        public int CreateCurve(string name, string type, int[] dates, double[] rates, int settle, int compounding, int basis, string interp)
        {
            ZeroCurve c = new ZeroCurve { Date = settle, Compounding = compounding, Basis = basis, Interp = interp };
            try
            {
                // Sorts indices rather than the arrays, so each rate stays paired with its date.
                foreach (int i in Enumerable.Range(0, dates.Length).OrderBy(k => dates[k]))
                {
                    double t = c.Time(dates[i]);
                    // Times must be positive and strictly rising, so a date on or before
                    // settlement, or a repeated date, fails the whole curve. For example, with
                    // settle 20240102 the date 20240102 gives t = 0 and fails against the starting
                    // bound 0.
                    if (t <= (c.T.Count == 0 ? 0 : c.T[c.T.Count - 1])) return -1;
                    c.T.Add(t);
                    c.Z.Add(rates[i]);
                }
            }
            catch (FormatException)
            {
                // A date that is not a valid yyyyMMdd makes ToDate throw a FormatException, and
                // that is reported as failure.
                return -1;
            }
            return Keep(name, type, c);
        }

        /// <summary>
        /// Each instrument in turn, by the date it ends, adds a node whose discount factor (found by bisection)
        /// prices it at its quote on the curve so far.
        /// </summary>
        public int bootstrap(string name, string type, strInstrument[] insts, int n, int settle, int compounding, int basis, string interp)
        {
            ZeroCurve c = new ZeroCurve { Date = settle, Compounding = compounding, Basis = basis, Interp = interp };
            try
            {
                // Only the first n instruments are used, in end-date order, so each solve sees
                // every earlier node already fixed.
                foreach (strInstrument ins in insts.Take(n).OrderBy(EndDate))
                {
                    double t = c.Time(EndDate(ins));
                    // Unlike CreateCurve, an instrument ending on or before the last node is
                    // skipped instead of failing the curve.
                    if (t <= (c.T.Count == 0 ? 0 : c.T[c.T.Count - 1])) continue;
                    c.T.Add(t);
                    c.Z.Add(0);
                    // This is the discount-factor bracket. A hundred halvings shrink it below
                    // double precision, and a root outside it leaves the node at the nearer end.
                    double lo = 1e-9, hi = 2;
                    for (int k = 0; k < 100; k++)
                    {
                        double df = (lo + hi) / 2;
                        c.Z[c.Z.Count - 1] = ZeroCurve.Zero(df, t, compounding);
                        if (Error(c, ins) > 0) hi = df; else lo = df;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including the one for an unknown instrument type, fails the whole
                // bootstrap.
                return -1;
            }
            return Keep(name, type, c);
        }

        public double[] GetZeroRates(string name, int[] dates)
        {
            return Values(name, dates, (c, i) => c.ZeroAt(c.Time(dates[i])));
        }

        /// <summary>Forward rate, in the curve's compounding, from the previous date (the settlement date first) to each date.</summary>
        public double[] GetForwardRates(string name, int[] dates)
        {
            return Values(name, dates, (c, i) =>
            {
                // Each interval starts at the previous requested date, so the results depend on
                // the order of dates.
                double t0 = c.Time(i == 0 ? c.Date : dates[i - 1]), t1 = c.Time(dates[i]);
                // For example, with annual compounding, dfs 0.97 and 0.95 one year apart give
                // 0.97/0.95 - 1 ≈ 2.105%.
                return t1 == t0 ? c.ZeroAt(t1) : ZeroCurve.Zero(c.DfAt(t1) / c.DfAt(t0), t1 - t0, c.Compounding);
            });
        }

        public double[] GetDiscountFactors(string name, int[] dates)
        {
            return Values(name, dates, (c, i) => c.DfAt(c.Time(dates[i])));
        }

        private int Keep(string name, string type, ZeroCurve c)
        {
            // Only type "zero" with at least one node is stored, and the return value is the node
            // count.
            if (type != "zero" || c.T.Count == 0) return -1;
            curves[name] = c;
            return c.T.Count;
        }

        private double[] Values(string name, int[] dates, Func<ZeroCurve, int, double> f)
        {
            // An unknown name and any date before settlement answer NaN.
            double[] d = Enumerable.Repeat(double.NaN, dates.Length).ToArray();
            if (!curves.TryGetValue(name, out ZeroCurve c)) return d;
            for (int i = 0; i < dates.Length; i++)
            {
                if (dates[i] >= c.Date) d[i] = f(c, i);
            }
            return d;
        }

        private static int EndDate(strInstrument ins)
        {
            if (ins.InstrumentType != "futures") return ins.MaturityDate;
            // A futures contract ends 12/Period months after MaturityDate, so Period 4 gives 3
            // months; integer division makes Period 5 give 2.
            return ZeroCurve.ToInt(ZeroCurve.ToDate(ins.MaturityDate).AddMonths(12 / ins.Period));
        }

        /// <summary>Model value less quoted value of the instrument on the curve; grows with the last node's discount factor.</summary>
        private static double Error(ZeroCurve c, strInstrument ins)
        {
            Func<int, double> df = d => c.DfAt(c.Time(d));
            int start = ins.InstrumentType == "futures" ? ins.MaturityDate : ins.SettleDate, end = EndDate(ins);
            switch (ins.InstrumentType)
            {
                case "deposit":
                case "fra":
                case "futures":
                    double r = ins.Rate;
                    if (ins.InstrumentType == "futures")
                    {
                        double s = ins.ConvexityAdjustment;
                        // Price 96 with sigma 0.01, t1 0.5 and t2 0.75 gives 0.04 - 0.00001875 =
                        // 0.03998125.
                        r = (100 - ins.Rate) / 100 - s * s * c.Time(start) * c.Time(end) / 2;
                    }
                    return df(end) - df(start) / (1 + r * ZeroCurve.YearFrac(start, end, ins.Basis));
                case "swap":
                case "bond":
                    // fixed dates every 12/Period months back from maturity; d[0] is the one at or before settlement
                    List<int> d = new List<int>();
                    DateTime m = ZeroCurve.ToDate(end);
                    for (int k = 0; d.Count == 0 || d[0] > start; k++) d.Insert(0, ZeroCurve.ToInt(m.AddMonths(-k * 12 / ins.Period)));
                    bool bond = ins.InstrumentType == "bond";
                    double cpn = bond ? 100 * ins.CouponRate / ins.Period : ins.Rate, pv = (bond ? 100 : 1) * df(end);
                    for (int k = 1; k < d.Count; k++)
                    {
                        // The first period accrues from settlement, not from the earlier schedule
                        // date.
                        pv += cpn * (bond ? 1 : ZeroCurve.YearFrac(Math.Max(d[k - 1], start), d[k], ins.Basis)) * df(d[k]);
                    }
                    // A bond's dirty price is the clean quote plus the part of the current coupon
                    // that has accrued by settlement; halfway through a 2.5 coupon this adds 1.25.
                    // A swap prices to 1.
                    double price = bond ? ins.Rate + cpn * ZeroCurve.YearFrac(d[0], start, ins.Basis) / ZeroCurve.YearFrac(d[0], d[1], ins.Basis) : 1;
                    return pv - price * df(start);
            }
            throw new ArgumentException("Unknown instrument type " + ins.InstrumentType);
        }
    }
}
