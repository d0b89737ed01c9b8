using System;
using Galvefen.Foundation.Common.Option.Option;
using Galvefen.Foundation.Utils;

namespace Galvefen.Foundation.Common.Option.VolSurface
{
    /// <summary>
    /// FX smile and term interpolation. A tenor's pillars are vols at deltas ds: 0.5 is ATM, positive deltas
    /// are calls, negative deltas puts.
    /// </summary>
    public static class VolSurface
    {
        public struct strDateWeigth
        {
            public int nDate;
            public double dWeight;
        }

        /// <summary>
        /// Each pillar column, between tenors linear in total variance against weighted days from baseDate;
        /// flat vol before the first and beyond the last tenor. A date weighs its strDateWeigth if listed, else the
        /// weekend or weekday weight: the calendar knows no holidays besides weekends, so holidayWeight never applies.
        /// </summary>
        public static void term_interp(string pair, int baseDate, int[] days, double[,] vols, int[] newDays, double weekdayWeight, double weekendWeight, double holidayWeight, strDateWeigth[] dateWeights, double[,] result)
        {
            DateTime b = DateTime.ParseExact(baseDate.ToString(), "yyyyMMdd", null);
            Func<int, double> weighted = n =>
            {
                double w = 0;
                for (int d = 1; d <= n; d++)
                {
                    DateTime date = b.AddDays(d);
                    int i = Array.FindIndex(dateWeights, x => x.nDate == int.Parse(date.ToString("yyyyMMdd")));
                    bool weekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                    w += i >= 0 ? dateWeights[i].dWeight : weekend ? weekendWeight : weekdayWeight;
                }
                return w;
            };
            for (int k = 0; k < newDays.Length; k++)
            {
                int i = 0;
                while (i < days.Length - 1 && days[i] < newDays[k])
                    i++;
                double w = weighted(newDays[k]), w1 = weighted(days[i]), w0 = i > 0 ? weighted(days[i - 1]) : 0;
                for (int j = 0; j < vols.GetLength(1); j++)
                {
                    double v1 = vols[i, j] * vols[i, j] * w1, v0 = i > 0 ? vols[i - 1, j] * vols[i - 1, j] * w0 : 0;
                    double v = w1 > w0 ? v0 + (v1 - v0) * (w - w0) / (w1 - w0) : v1;
                    result[k, j] = newDays[k] >= days[i] || w <= 0 ? vols[i, j] : Math.Sqrt(v / w);
                }
            }
        }

        /// <summary>
        /// Natural cubic spline through the pillars turned into strikes under convR, flat beyond the wings.
        /// xs are read by stickyRule: "Strike", "MONEYNESS" (K/F), "Delta" (as ds), "CallD" / "PutD" (under convV).
        /// </summary>
        public static void smile_interp_cs(double F, double rd, double rf, double t, double[] ds, int nds, double[] vs, int nvs, double Vatm, double[] xs, int nxs, string stickyRule, Convention convR, Convention convV, double[] result)
        {
            double[] ks = new double[nds], ys = new double[nds];
            for (int i = 0; i < nds; i++)
            {
                ks[i] = PillarStrike(ds[i], vs[i], F, rf, t, convR);
                ys[i] = vs[i];
            }
            Array.Sort(ks, ys);
            double[] y2 = MathExHelper.CubicSpline(ks, ys);
            bool call = "CallD".Equals(stickyRule), put = "PutD".Equals(stickyRule);
            for (int i = 0; i < nxs; i++)
            {
                double k = "MONEYNESS".Equals(stickyRule) ? xs[i] * F : xs[i], vol = Vatm;
                if (call || put || "Delta".Equals(stickyRule))
                {
                    // the strike of a delta depends on its own vol: iterate to the fixed point
                    for (int it = 0; it < 50; it++)
                    {
                        k = call || put ? DeltaStrike(call ? Math.Abs(xs[i]) : -Math.Abs(xs[i]), vol, F, rf, t, convV) : PillarStrike(xs[i], vol, F, rf, t, convV);
                        vol = MathExHelper.CubicSplineValue(ks, ys, y2, k);
                    }
                }
                result[i] = MathExHelper.CubicSplineValue(ks, ys, y2, k);
            }
        }

        /// <summary>
        /// Vanna-Volga (Castagna-Mercurio, second order, first order where it fails) on the 25-delta put, ATM and
        /// 25-delta call pillars; xs are strikes.
        /// </summary>
        public static void smile_interp_vv(double F, double rd, double rf, double t, double[] ds, int nds, double[] vs, int nvs, double[] xs, int nxs, Convention conv, double[] result)
        {
            double s1 = vs[Array.IndexOf(ds, -0.25)], s2 = vs[Array.IndexOf(ds, 0.5)], s3 = vs[Array.IndexOf(ds, 0.25)];
            double k1 = DeltaStrike(-0.25, s1, F, rf, t, conv), k2 = PillarStrike(0.5, s2, F, rf, t, conv), k3 = DeltaStrike(0.25, s3, F, rf, t, conv);
            double sq = s2 * Math.Sqrt(t);
            Func<double, double> d1d2 = k =>
            {
                double d1 = (Math.Log(F / k) + sq * sq / 2) / sq;
                return d1 * (d1 - sq);
            };
            for (int i = 0; i < nxs; i++)
            {
                double k = xs[i];
                double y1 = Math.Log(k2 / k) * Math.Log(k3 / k) / (Math.Log(k2 / k1) * Math.Log(k3 / k1));
                double y2 = Math.Log(k / k1) * Math.Log(k3 / k) / (Math.Log(k2 / k1) * Math.Log(k3 / k2));
                double y3 = Math.Log(k / k1) * Math.Log(k / k2) / (Math.Log(k3 / k1) * Math.Log(k3 / k2));
                double D1 = y1 * s1 + y2 * s2 + y3 * s3 - s2;
                double D2 = y1 * d1d2(k1) * (s1 - s2) * (s1 - s2) + y3 * d1d2(k3) * (s3 - s2) * (s3 - s2);
                double p = d1d2(k), disc = s2 * s2 + p * (2 * s2 * D1 + D2);
                result[i] = Math.Abs(p) < 1e-10 || disc < 0 ? s2 + D1 : s2 + (Math.Sqrt(disc) - s2) / p;
            }
        }

        // |d| = 0.5 is ATM (DNS: F exp(v^2 t / 2), ATMF: F), other deltas as DeltaStrike
        private static double PillarStrike(double d, double vol, double F, double rf, double t, Convention conv)
        {
            if (Math.Abs(d) != 0.5)
                return DeltaStrike(d, vol, F, rf, t, conv);
            return "ATMF".Equals(conv.AtmConv) ? F : F * Math.Exp(vol * vol * t / 2);
        }

        // strike of a call (d > 0) or put (d < 0) delta; a spot delta is discounted at rf, a forward delta is not
        private static double DeltaStrike(double d, double vol, double F, double rf, double t, Convention conv)
        {
            return MathExHelper.CalStrikeByDelta(d > 0 ? 1 : -1, F, d, "Spot".Equals(conv.DeltaConv) ? rf : 0, vol, t);
        }
    }
}
