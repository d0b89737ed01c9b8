/*
 * Prices swaptions with Black's formula, using a volatility cube kept in static fields and shared
 * by every caller. initCubeData must run first and stores the caller's term, expiry and
 * strike-offset axes with one matrix per strike offset. InterpXYZ places an option on those axes
 * with Locate and blends the eight neighbouring cube values. swaptionbyblk1 builds the annuity and
 * forward swap rate from a generated schedule and curve discount factors, then calls the Black
 * pricer. Locate is also used by CapFloor for its surface.
 */
using System;
using System.Collections.Generic;
using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Fundation.Common.Quant;

namespace Galvefen.Fundation.Common.IRO
{
    /// <summary>
    /// 互换期权：波动率立方体（互换期限 x 期权期限 x 行权价偏离bps）线性插值，Black定价
    /// </summary>
    public class Swaption
    {
        private static double[] cubeTerms;
        private static double[] cubeExpiries;
        private static double[] cubeStrikes;
        private static Matrix[] cubeVols;

        /// <summary>
        /// 初始化立方体：vols[k][i,j] 为行权价偏离strikes[k]（bps）、互换期限terms[i]、期权期限expiries[j]（年）的波动率
        /// </summary>
        public static int initCubeData(double[] terms, double[] expiries, double[] strikes, Matrix[] vols, int atmPosition, string method)
        {
            // All three axes must be non-empty and there must be one matrix per strike offset;
            // each matrix must be terms by expiries in size.
            if (terms.Length == 0 || expiries.Length == 0 || strikes.Length == 0 || vols.Length != strikes.Length)
                return -1;
            cubeTerms = terms;
            cubeExpiries = expiries;
            cubeStrikes = strikes;
            cubeVols = vols;
            return 0;
        }

        /// <summary>
        /// 三线性插值（区间外取端点）：期权期限tExpiry、互换到期tMaturity（年），行权价偏离 = (strike - forward) x 10000 bps
        /// </summary>
        public static int InterpXYZ(double tExpiry, double tMaturity, double strike, double forward, ref double vol)
        {
            if (cubeVols == null)
                return -1;
            int i, j, k;
            double wi, wj, wk;
            // The term axis takes the underlying swap length, e.g. expiry 1 and maturity 6 give 5
            // years.
            Locate(cubeTerms, tMaturity - tExpiry, out i, out wi);
            Locate(cubeExpiries, tExpiry, out j, out wj);
            // Strike offset in basis points, e.g. strike 0.035 against forward 0.03 gives 50.
            Locate(cubeStrikes, (strike - forward) * 10000, out k, out wk);
            double v = 0;
            for (int a = 0; a < 2; a++)
                for (int b = 0; b < 2; b++)
                    for (int c = 0; c < 2; c++)
                    {
                        // Product of the three axis weights; the eight weights sum to 1.
                        double w = (a == 0 ? 1 - wk : wk) * (b == 0 ? 1 - wi : wi) * (c == 0 ? 1 - wj : wj);
                        // Skipping zero weights keeps a NaN in a cell the point does not touch
                        // from spoiling the result, since 0 times NaN is NaN.
                        if (w != 0)
                            v += w * cubeVols[Math.Min(k + a, cubeStrikes.Length - 1)][Math.Min(i + b, cubeTerms.Length - 1), Math.Min(j + c, cubeExpiries.Length - 1)];
                    }
            // A NaN cell with nonzero weight fails with -1 and leaves vol unchanged.
            if (double.IsNaN(v))
                return -1;
            vol = v;
            return 0;
        }

        /// <summary>
        /// 单位本金互换期权Black价格：年金 A = Σ 计息期 x DF，远期互换利率 F = (DF(start) - DF(end)) / A，
        /// payer（call）= A (F N(d1) - K N(d2))，receiver（put）= A (K N(-d2) - F N(-d1))
        /// </summary>
        public static int swaptionbyblk1(string curve, string callPut, double strike, int baseDate, int start, int end,
            double vol, int payFreq, ref double price)
        {
            var schedule = new List<GalvefenFoundationCommon.strDateSection>();
            // Accrual periods from start to end at payFreq per year, with payment dates adjusted;
            // bad dates or frequency give -1.
            if (GalvefenFoundationCommon.ScheduleGenerator(null, start, end, payFreq, 1, ref schedule) == -1)
                return -1;
            double annuity = 0;
            // Annuity, e.g. two half-year periods with DFs 0.985 and 0.97: 0.4925 + 0.485 =
            // 0.9775.
            foreach (var s in schedule)
                annuity += GalvefenFoundationCommon.YearFrac(s.startDay, s.endDay) * GalvefenFoundationCommon.DF(curve, baseDate, s.endDay);
            // Uses the adjusted last period end rather than end itself; e.g. DF 1.0 and 0.97 with
            // annuity 0.9775 give a forward of about 0.0307.
            double forward = (GalvefenFoundationCommon.DF(curve, baseDate, start)
                - GalvefenFoundationCommon.DF(curve, baseDate, schedule[schedule.Count - 1].endDay)) / annuity;
            // Per unit notional; the option term is the ACT/365 fraction from baseDate to start,
            // and callPut is passed straight to the pricer.
            double p = annuity * GBlackScholesHelper.CalPrice(callPut, forward, strike, 0, 0, GalvefenFoundationCommon.YearFrac(baseDate, start), vol);
            if (double.IsNaN(p))
                return -1;
            price = p;
            return 0;
        }

        /// <summary>
        /// 在升序网格xs中找x所在区间的下标i与权重w（x = xs[i] + w (xs[i+1] - xs[i])），区间外取端点
        /// </summary>
        internal static void Locate(double[] xs, double x, out int i, out double w)
        {
            // xs must be ascending; a grid of one point always yields index 0 with weight 0.
            i = 0;
            w = 0;
            if (xs.Length < 2 || x <= xs[0])
                return;
            // At or above the last point the last index is returned with weight 0, so callers must
            // clamp i+1 themselves.
            if (x >= xs[xs.Length - 1])
            {
                i = xs.Length - 1;
                return;
            }
            // The loop stops before the end because x is now known to be below the last point.
            while (x > xs[i + 1])
                i++;
            // E.g. xs {1, 2, 5} and x 3: i becomes 1 and w = (3-2)/(5-2) ≈ 0.333.
            w = (x - xs[i]) / (xs[i + 1] - xs[i]);
        }
    }
}
