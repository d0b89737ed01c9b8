/*
 * Holds a curve as paired lists, times T in years from Date under Basis and zero rates Z, and
 * converts between dates, times, rates and discount factors. ZeroAt interpolates by Interp and
 * underlies DfAt, and it needs T ascending and non-empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galvefen.Foundation.Utils;

namespace Galvefen.Foundation.Common.IRCurve
{
    /// <summary>
    /// Zero rates (decimals) at times in years from the curve's date. Compounding: 1 simple, -1 exponential,
    /// otherwise annual. Basis: 2 actual/360, 0 actual/actual, otherwise actual/365. Interp: "linear" on zero rates,
    /// "logarithmic" on discount factors, "spline" natural cubic on zero rates; flat zero rate outside the nodes.
    /// </summary>
    internal class ZeroCurve
    {
        public int Date;
        public int Compounding;
        public int Basis;
        public string Interp;
        public List<double> T = new List<double>();
        public List<double> Z = new List<double>();

        public static DateTime ToDate(int d)
        {
            // Dates are yyyyMMdd integers, and an invalid one throws a FormatException.
            return DateTime.ParseExact(d.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static int ToInt(DateTime d)
        {
            return int.Parse(d.ToString("yyyyMMdd"));
        }

        public static double YearFrac(int d1, int d2, int basis)
        {
            DateTime a = ToDate(d1), b = ToDate(d2);
            if (basis != 0) return (b - a).TotalDays / (basis == 2 ? 360 : 365);
            if (b < a) return -YearFrac(d2, d1, basis);
            double f = 0;
            // The span is split at each 1 January, and each piece is divided by its own year's
            // length: 20231201 to 20240301 gives 31/365 + 60/366.
            for (DateTime x = a; x < b; x = new DateTime(x.Year + 1, 1, 1))
            {
                DateTime y = new DateTime(x.Year + 1, 1, 1);
                f += ((y < b ? y : b) - x).TotalDays / (DateTime.IsLeapYear(x.Year) ? 366 : 365);
            }
            return f;
        }

        public static double Df(double z, double t, int compounding)
        {
            if (compounding == 1) return 1 / (1 + z * t);
            if (compounding == -1) return Math.Exp(-z * t);
            return Math.Pow(1 + z, -t);
        }

        public static double Zero(double df, double t, int compounding)
        {
            // This inverts Df, so Zero(Df(z, t, c), t, c) returns z for any t other than 0.
            if (compounding == 1) return (1 / df - 1) / t;
            if (compounding == -1) return -Math.Log(df) / t;
            return Math.Pow(df, -1 / t) - 1;
        }

        public double Time(int date)
        {
            return YearFrac(Date, date, Basis);
        }

        public double DfAt(double t)
        {
            return Df(ZeroAt(t), t, Compounding);
        }

        public double ZeroAt(double t)
        {
            // i is the first node at or after t. It is -1 only past the last node, a case the next
            // line handles first.
            int n = T.Count, i = T.FindIndex(x => x >= t);
            if (t >= T[n - 1]) return Z[n - 1];
            if (Interp == "logarithmic")
            {
                // Before the first node, the log discount factor runs from 0 at time zero, so that
                // stretch starts at a df of 1.
                if (t <= 0) return Z[0];
                double t0 = i == 0 ? 0 : T[i - 1], l0 = i == 0 ? 0 : Math.Log(Df(Z[i - 1], t0, Compounding));
                double l = l0 + (Math.Log(Df(Z[i], T[i], Compounding)) - l0) * (t - t0) / (T[i] - t0);
                return Zero(Math.Exp(l), t, Compounding);
            }
            if (Interp == "spline")
            {
                double[] x = T.ToArray(), y = Z.ToArray();
                return MathExHelper.CubicSplineValue(x, y, MathExHelper.CubicSpline(x, y), t);
            }
            // Only linear mode holds the first rate flat before the first node.
            if (t <= T[0]) return Z[0];
            // For example, t 1.5 between nodes at 1 and 2 with rates 3% and 4% gives a = 0.5 and a
            // rate of 3.5%.
            double a = (T[i] - t) / (T[i] - T[i - 1]);
            return a * Z[i - 1] + (1 - a) * Z[i];
        }
    }
}
