/*
 * Prices interest-rate caps and floors from a caplet volatility surface kept in static fields, so
 * it is shared by every caller. initSurfaceData must run first: it turns maturity dates into OLE
 * Automation day numbers and keeps the strike, per-strike vol and ATM arrays. SurfaceInterp then
 * fills three aligned lists with one entry per payment date: an interpolated vol, the notional and
 * the accrual fraction. capfloorbyblk sums discounted Black caplet or floorlet values built from
 * those lists.
 */
using System;
using System.Collections.Generic;
using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.IRCurve;
using Galvefen.Fundation.Common.Quant;

namespace Galvefen.Fundation.Common.IRO
{
    /// <summary>
    /// 利率上限/下限：caplet波动率曲面（到期日 x 行权价）线性插值，Black caplet/floorlet 求和
    /// </summary>
    public class CapFloor
    {
        /// <summary>
        /// Held as OLE Automation day numbers so Locate can compare them with pay dates converted
        /// the same way in SurfaceInterp.
        /// </summary>
        private static double[] surfaceMaturities;
        private static double[] surfaceStrikes;
        private static List<double>[] surfaceVols;
        private static double[] atmVols;

        /// <summary>
        /// 初始化曲面：vols[k][i] 为行权价strikes[k]、到期日maturities[i]的波动率；atm[i] 为到期日maturities[i]的平值波动率（无行权价列时使用）
        /// </summary>
        public static int initSurfaceData(int[] maturities, List<double>[] vols, double[] strikes, double[] atm)
        {
            // Returns -1 for no maturities or when strikes and vol lists don't pair one to one;
            // each vols[k], and atm when strikes is empty, must hold one value per maturity.
            if (maturities.Length == 0 || vols.Length != strikes.Length)
                return -1;
            surfaceMaturities = new double[maturities.Length];
            for (int i = 0; i < maturities.Length; i++)
                surfaceMaturities[i] = ZeroCurve.ToDate(maturities[i]).ToOADate();
            // The caller's arrays are kept by reference, so later changes to them alter every
            // following interpolation.
            surfaceStrikes = strikes;
            surfaceVols = vols;
            atmVols = atm;
            return 0;
        }

        /// <summary>
        /// 每个caplet（start起、付息日payTimes）的波动率sigma（按付息日和行权价插值）、本金N与计息期P
        /// </summary>
        public static int SurfaceInterp(string curve, double notional, int start, int[] payTimes, double strike,
            ref List<double> sigma, ref List<double> N, ref List<double> P)
        {
            // Fails with -1 before initSurfaceData has run or when there are no pay dates.
            if (surfaceMaturities == null || payTimes.Length == 0)
                return -1;
            // The first accrual period runs from start to the first pay date; each later one
            // starts at the previous pay date.
            int prev = start;
            foreach (int pay in payTimes)
            {
                int i, k;
                double wi, wk;
                Swaption.Locate(surfaceMaturities, ZeroCurve.ToDate(pay).ToOADate(), out i, out wi);
                // Locate returns the last index with weight 0 beyond the grid, so clamping i1
                // keeps the second corner in range without changing the result.
                int i1 = Math.Min(i + 1, surfaceMaturities.Length - 1);
                double vol;
                // With no strike columns the strike argument is ignored and only the ATM vols are
                // interpolated over maturity.
                if (surfaceStrikes.Length == 0)
                {
                    vol = (1 - wi) * atmVols[i] + wi * atmVols[i1];
                }
                else
                {
                    Swaption.Locate(surfaceStrikes, strike, out k, out wk);
                    int k1 = Math.Min(k + 1, surfaceStrikes.Length - 1);
                    // Bilinear blend, e.g. wk 0.25, wi 0.5, corners 0.20/0.22 (row k) and
                    // 0.24/0.26 (row k1): rows give 0.21 and 0.25, result 0.75*0.21 + 0.25*0.25 =
                    // 0.22.
                    vol = (1 - wk) * ((1 - wi) * surfaceVols[k][i] + wi * surfaceVols[k][i1])
                        + wk * ((1 - wi) * surfaceVols[k1][i] + wi * surfaceVols[k1][i1]);
                }
                // The lists are appended to, not cleared, so they stay aligned only if the caller
                // passes them in empty or equally long.
                sigma.Add(vol);
                N.Add(notional);
                P.Add(GalvefenFoundationCommon.YearFrac(prev, pay));
                prev = pay;
            }
            return 0;
        }

        /// <summary>
        /// 上限（isCap）或下限价格 = Σ N P DF(付息日) Black(F, K, sigma, 定息期限)，F = (DF(起息)/DF(付息) - 1) / P；Gk 为各期价格
        /// </summary>
        public static int capfloorbyblk(string curve, bool isCap, int start, int[] payTimes, double[] vol, double[] N,
            double strike, double[] P, ref double price, ref List<double> Gk)
        {
            // Discounting and option time are measured from the machine's current date.
            int today = GalvefenFoundationCommon.Today;
            double sum = 0;
            int prev = start;
            for (int i = 0; i < payTimes.Length; i++)
            {
                double df0 = GalvefenFoundationCommon.DF(curve, today, prev);
                double df1 = GalvefenFoundationCommon.DF(curve, today, payTimes[i]);
                // Simple forward for the period, e.g. df0 0.99, df1 0.975, P 0.25: (0.99/0.975 -
                // 1)/0.25 ≈ 0.0615.
                double f = (df0 / df1 - 1) / P[i];
                // Caps price calls and floors price puts on that forward; the ACT/365 fraction
                // from today to the period start enters as the option term.
                double g = N[i] * P[i] * df1 * GBlackScholesHelper.CalPrice(isCap ? "call" : "put", f, strike, 0, 0, GalvefenFoundationCommon.YearFrac(today, prev), vol[i]);
                // A failed discount factor gives NaN and aborts with -1; Gk keeps the periods
                // already added and price is left unchanged.
                if (double.IsNaN(g))
                    return -1;
                Gk.Add(g);
                sum += g;
                prev = payTimes[i];
            }
            price = sum;
            return 0;
        }
    }
}
