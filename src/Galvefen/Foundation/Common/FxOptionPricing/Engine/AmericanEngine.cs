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
            bool fwd = OnForward(args);
            double S = fwd ? args.F : args.S, r = args.rd, b = fwd ? 0 : args.rd - args.rf;
            int phi = IsCall(args) ? 1 : -1;
            // the quadratic needs r > 0: else price by the put-call symmetry C(S, K, r, b) = P(K, S, r - b, -b)
            if (r <= 0)
                return Price(-phi, args.K, S, r - b, -b, args.V, args.T);
            return Price(phi, S, args.K, r, b, args.V, args.T);
        }

        private static double Price(int phi, double S, double K, double r, double b, double v, double T)
        {
            string type = phi > 0 ? "Call" : "Put";
            double euro = GBlackScholesHelper.CalPrice(type, S, K, r, b, T, v);
            if (!(v * Math.Sqrt(T) > 0) || r <= 0 || (phi > 0 && b >= r))
                return euro;
            double n = 2 * b / (v * v), m = 2 * r / (v * v), k = 1 - Math.Exp(-r * T);
            double q = (1 - n + phi * Math.Sqrt((n - 1) * (n - 1) + 4 * m / k)) / 2;

            // early-exercise premium at s: phi*(1 - e^((b-r)T) N(phi d1(s))) s / q
            double Early(double s)
            {
                return phi * (1 - Math.Abs(GBlackScholesHelper.CalDelta(type, s, K, r, b, T, v))) * s / q;
            }
            double Gap(double s)
            {
                return phi * (s - K) - GBlackScholesHelper.CalPrice(type, s, K, r, b, T, v) - Early(s);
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
