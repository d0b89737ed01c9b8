using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// American vanilla, Barone-Adesi-Whaley quadratic approximation on the same underlying as VanillaEngine.
    /// </summary>
    public class AmericanEngine : VanillaEngine
    {
        public override double CalPremium(FxArguments args)
        {
            double euro = base.CalPremium(args);
            bool fwd = OnForward(args);
            double S = fwd ? args.F : args.S, K = args.K, r = args.rd, b = fwd ? 0 : args.rd - args.rf;
            double v = args.V, T = args.T;
            int phi = IsCall(args) ? 1 : -1;
            if (!(v * Math.Sqrt(T) > 0) || r <= 0 || (phi > 0 && b >= r))
                return euro;
            double n = 2 * b / (v * v), m = 2 * r / (v * v), k = 1 - Math.Exp(-r * T);
            double q = (1 - n + phi * Math.Sqrt((n - 1) * (n - 1) + 4 * m / k)) / 2;

            // early-exercise premium at s: phi*(1 - e^((b-r)T) N(phi d1(s))) s / q
            double Early(double s)
            {
                double d1 = (Math.Log(s / K) + (b + v * v / 2) * T) / (v * Math.Sqrt(T));
                return phi * (1 - Math.Exp((b - r) * T) * N(phi * d1)) * s / q;
            }
            double Gap(double s)
            {
                return phi * (s - K) - GBlackScholesHelper.CalPrice(args.Type, s, K, r, b, T, v) - Early(s);
            }

            // critical price: Gap < 0 at the strike, > 0 deep in the money
            double lo = K, hi = phi > 0 ? 2 * K : K / 2;
            for (int i = 0; i < 60 && Gap(hi) < 0; i++)
                hi = phi > 0 ? hi * 2 : hi / 2;
            for (int i = 0; i < 100; i++)
            {
                double mid = (lo + hi) / 2;
                if (Gap(mid) < 0)
                    lo = mid;
                else
                    hi = mid;
            }
            double sc = (lo + hi) / 2;
            if (phi * (S - sc) >= 0)
                return phi * (S - K);
            return euro + Early(sc) * Math.Pow(S / sc, q);
        }
    }
}
