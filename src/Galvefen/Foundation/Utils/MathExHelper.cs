using System;
using Galvefen.Foundation.Common.FxOptionPricing.Math;

namespace Galvefen.Foundation.Utils
{
    /// <summary>
    /// Normal distribution, forward rate and delta-strike conventions (continuous rates, t in years).
    /// </summary>
    public static class MathExHelper
    {
        public static double CND(double x)
        {
            return NormalDist.Cdf(x);
        }

        /// <summary>
        /// S * exp((rd - rf) * t), t = days between the dates / 365.
        /// </summary>
        public static double CalFwdRate(double S, double rd, double rf, string tradeDate, string expireDate)
        {
            return S * Math.Exp((rd - rf) * DateExHelper.Days2Year(tradeDate, expireDate));
        }

        /// <summary>
        /// Strike of a spot delta phi * exp(-rf t) * N(phi * d1), d1 from the spot and rd - rf.
        /// </summary>
        public static double CalStrikeByDelta(int phi, double S, double delta, double rd, double rf, double V, double t)
        {
            return CalStrikeByDelta(phi, S * Math.Exp((rd - rf) * t), delta, rf, V, t);
        }

        /// <summary>
        /// Strike of the same spot delta, d1 from the forward rate. A put's delta counts by its size (-0.25 or 0.25).
        /// </summary>
        public static double CalStrikeByDelta(int phi, double fwdRate, double delta, double rf, double V, double t)
        {
            double d1 = phi * NormalDist.Inverse(Math.Abs(delta) * Math.Exp(rf * t));
            return fwdRate * Math.Exp(-d1 * V * Math.Sqrt(t) + V * V / 2 * t);
        }

        /// <summary>
        /// Index of the last point not above value in an ascending axis (0 below the first point).
        /// </summary>
        public static int Match(double value, double[] array)
        {
            int i = 0;
            while (i < array.Length - 1 && array[i + 1] <= value)
                i++;
            return i;
        }

        /// <summary>
        /// Second derivatives of the natural cubic spline through (x, y), x ascending.
        /// </summary>
        public static double[] CubicSpline(double[] x, double[] y)
        {
            int n = x.Length;
            double[] y2 = new double[n], u = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double sig = (x[i] - x[i - 1]) / (x[i + 1] - x[i - 1]), p = sig * y2[i - 1] + 2;
                y2[i] = (sig - 1) / p;
                u[i] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]) - (y[i] - y[i - 1]) / (x[i] - x[i - 1]);
                u[i] = (6 * u[i] / (x[i + 1] - x[i - 1]) - sig * u[i - 1]) / p;
            }
            for (int k = n - 2; k >= 0; k--)
                y2[k] = y2[k] * y2[k + 1] + u[k];
            return y2;
        }

        /// <summary>
        /// The spline of CubicSpline at k, flat beyond the first and last x.
        /// </summary>
        public static double CubicSplineValue(double[] x, double[] y, double[] y2, double k)
        {
            int n = x.Length, i = 1;
            if (k <= x[0])
                return y[0];
            if (k >= x[n - 1])
                return y[n - 1];
            while (x[i] < k)
                i++;
            double h = x[i] - x[i - 1], a = (x[i] - k) / h, b = 1 - a;
            return a * y[i - 1] + b * y[i] + ((a * a * a - a) * y2[i - 1] + (b * b * b - b) * y2[i]) * h * h / 6;
        }
    }
}
