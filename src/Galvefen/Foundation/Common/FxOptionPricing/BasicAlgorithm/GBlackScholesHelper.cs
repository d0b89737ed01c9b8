/*
 * Closed forms for the generalized Black-Scholes price and spot delta, shared by the pricing
 * engines. The barrier, digital and American engines build on them.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Math;

namespace Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm
{
    using Math = System.Math;

    /// <summary>
    /// Generalized Black-Scholes: rate r, cost of carry b (b = rd - rf Garman-Kohlhagen, b = 0 Black on a forward).
    /// </summary>
    public static class GBlackScholesHelper
    {
        public static double CalPrice(string type, double S, double K, double r, double b, double T, double v)
        {
            int phi = Phi(type);
            // With b = rd - rf this is S e^(-rf T), the spot discounted at the foreign rate.
            double fs = S * Math.Exp((b - r) * T);
            double dk = K * Math.Exp(-r * T);
            double s = v * Math.Sqrt(T);
            // A zero, negative or NaN total vol fails this test, and the price then falls back to
            // discounted intrinsic value: for a call with S = 7.2, K = 7.15 and r = b = 0, that is
            // 0.05.
            if (!(s > 0))
                return Math.Max(phi * (fs - dk), 0);
            double d1 = D1(S, K, b, T, v);
            return phi * (fs * NormalDist.Cdf(phi * d1) - dk * NormalDist.Cdf(phi * (d1 - s)));
        }

        public static double CalDelta(string type, double S, double K, double r, double b, double T, double v)
        {
            int phi = Phi(type);
            return phi * Math.Exp((b - r) * T) * NormalDist.Cdf(phi * D1(S, K, b, T, v));
        }

        public static int Phi(string type)
        {
            // Any type starting with "p" in any case is a put (-1); everything else, null
            // included, is a call (+1).
            return type != null && type.ToLower().StartsWith("p") ? -1 : 1;
        }

        private static double D1(double S, double K, double b, double T, double v)
        {
            // d1 = (ln(S/K) + (b + v²/2)T) / (v√T); d2 is taken in CalPrice as d1 - v√T.
            return (Math.Log(S / K) + (b + v * v / 2) * T) / (v * Math.Sqrt(T));
        }
    }
}
