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
            double fs = S * Math.Exp((b - r) * T);
            double dk = K * Math.Exp(-r * T);
            double s = v * Math.Sqrt(T);
            if (!(s > 0))
                return Math.Max(phi * (fs - dk), 0);
            double d1 = (Math.Log(S / K) + (b + v * v / 2) * T) / s;
            return phi * (fs * NormalDist.Cdf(phi * d1) - dk * NormalDist.Cdf(phi * (d1 - s)));
        }

        public static double CalDelta(string type, double S, double K, double r, double b, double T, double v)
        {
            int phi = Phi(type);
            double s = v * Math.Sqrt(T);
            double d1 = (Math.Log(S / K) + (b + v * v / 2) * T) / s;
            return phi * Math.Exp((b - r) * T) * NormalDist.Cdf(phi * d1);
        }

        public static int Phi(string type)
        {
            return type != null && type.ToLower().StartsWith("p") ? -1 : 1;
        }
    }
}
