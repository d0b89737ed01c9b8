using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// Two barriers L &lt; H monitored continuously, Ikeda-Kunitomo series. Knock-out pays Rebate at expiry once out,
    /// knock-in is the vanilla less the knock-out (Rebate at expiry if never in). KIKO: the knock-out barrier is H,
    /// the knock-in barrier L; priced as the single knock-out at H (up when H &gt; L, rebate Rebate, else RebateL)
    /// less the double knock-out. DoubleTouch pays the spot at expiry while it never leaves (L, H).
    /// </summary>
    public class DoubleBarrierEngine : BaseEngine
    {
        public override double CalPremium(FxArguments args)
        {
            double S = args.S, K = args.K, r = args.rd, b = args.rd - args.rf, v = args.V, T = Years(args);
            double lo = Math.Min(args.L, args.H), hi = Math.Max(args.L, args.H), df = Math.Exp(-r * T);
            bool call = IsCall(args);
            switch (args.OptionType)
            {
                case OptionType.DoubleTouch:
                    return S * Math.Exp((b - r) * T) * Prob(true, S, lo, hi, lo, hi, b, v, T);
                case OptionType.DoubleBarrierKnockOut:
                    return KnockOut(call, S, K, lo, hi, r, b, v, T) + args.Rebate * df * (1 - Prob(false, S, lo, hi, lo, hi, b, v, T));
                case OptionType.DoubleBarrierKnockIn:
                    return GBlackScholesHelper.CalPrice(args.Type, S, K, r, b, T, v) - KnockOut(call, S, K, lo, hi, r, b, v, T)
                        + args.Rebate * df * Prob(false, S, lo, hi, lo, hi, b, v, T);
                default:
                    string flag = (call ? "c" : "p") + (args.H > args.L ? "u" : "d") + "o";
                    double rebate = args.H > args.L ? args.Rebate : args.RebateL;
                    return BarrierEngine.Price(flag, S, K, args.H, rebate, r, b, v, T) - KnockOut(call, S, K, lo, hi, r, b, v, T);
            }
        }

        private static double KnockOut(bool call, double S, double K, double L, double U, double r, double b, double v, double T)
        {
            double a1 = call ? Math.Max(K, L) : L, a2 = call ? U : Math.Min(K, U);
            if (a1 >= a2)
                return 0;
            int phi = call ? 1 : -1;
            return phi * (S * Math.Exp((b - r) * T) * Prob(true, S, a1, a2, L, U, b, v, T)
                - K * Math.Exp(-r * T) * Prob(false, S, a1, a2, L, U, b, v, T));
        }

        /// <summary>
        /// Probability that the spot never leaves (L, U) and ends in [a1, a2]: under the foreign (asset) measure when
        /// asset, else the domestic one.
        /// </summary>
        private static double Prob(bool asset, double S, double a1, double a2, double L, double U, double b, double v, double T)
        {
            if (S <= L || S >= U)
                return 0;
            double s = v * Math.Sqrt(T), mu = 2 * b / (v * v) + (asset ? 1 : -1);
            double c = (b + v * v / 2) * T / s - (asset ? 0 : s), lu = Math.Log(U / L), sum = 0;
            for (int n = -5; n <= 5; n++)
            {
                double p = Math.Log(S) + 2 * n * lu, q = 2 * Math.Log(L) - Math.Log(S) - 2 * n * lu;
                sum += Math.Exp(n * mu * lu) * (N((p - Math.Log(a1)) / s + c) - N((p - Math.Log(a2)) / s + c))
                    - Math.Exp(mu * (Math.Log(L / S) - n * lu)) * (N((q - Math.Log(a1)) / s + c) - N((q - Math.Log(a2)) / s + c));
            }
            return sum;
        }
    }
}
