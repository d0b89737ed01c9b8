/*
 * Standard normal probabilities: Cdf evaluates a rational approximation, or a continued fraction
 * in the far tail, for the tail below -|x| and reflects it for positive x. Inverse bisects on Cdf,
 * so its accuracy is bounded by Cdf's.
 */
namespace Galvefen.Foundation.Common.FxOptionPricing.Math
{
    /// <summary>
    /// Standard normal distribution: cumulative (Hart, double precision) and its inverse.
    /// </summary>
    public static class NormalDist
    {
        public static double Cdf(double x)
        {
            double y = System.Math.Abs(x);
            double c = 0;
            // From |x| = 37 on, c stays 0 and Cdf returns exactly 0 or 1; a NaN x also fails this
            // test and returns 0.
            if (y < 37)
            {
                double e = System.Math.Exp(-y * y / 2);
                if (y < 7.07106781186547)
                {
                    double n = ((((((0.0352624965998911 * y + 0.700383064443688) * y + 6.37396220353165) * y
                        + 33.912866078383) * y + 112.079291497871) * y + 221.213596169931) * y + 220.206867912376);
                    double d = (((((((0.0883883476483184 * y + 1.75566716318264) * y + 16.064177579207) * y
                        + 86.7807322029461) * y + 296.564248779674) * y + 637.333633378831) * y + 793.826512519948) * y
                        + 440.413735824752);
                    // At x = 0: e = 1 and n / d = 220.206867912376 / 440.413735824752 = 0.5, so
                    // Cdf(0) = 0.5.
                    c = e * n / d;
                }
                else
                {
                    double s = y + 1 / (y + 2 / (y + 3 / (y + 4 / (y + 0.65))));
                    c = e / s / 2.506628274631;
                }
            }
            return x > 0 ? 1 - c : c;
        }

        /// <summary>
        /// x with Cdf(x) = p, by bisection; NaN outside (0, 1).
        /// </summary>
        public static double Inverse(double p)
        {
            if (!(p > 0 && p < 1))
                return double.NaN;
            double lo = -40, hi = 40;
            // The cap of 200 ends the loop where doubles near mid are spaced wider than 1e-15,
            // because there hi - lo cannot shrink below 1e-15.
            for (int i = 0; i < 200 && hi - lo > 1e-15; i++)
            {
                double mid = (lo + hi) / 2;
                if (Cdf(mid) < p)
                    lo = mid;
                else
                    hi = mid;
            }
            return (lo + hi) / 2;
        }
    }
}
