/*
 * Prices single-barrier calls and puts. GetTypeFlag turns the option type and barrier direction
 * into a three-letter flag, and Price evaluates the terms A to E from it. A knock-out is derived
 * as the vanilla less the knock-in, adjusted for the rebate, so both kinds share one set of
 * knock-in formulas. DoubleBarrierEngine also calls Price for the single knock-out leg of KIKO
 * options.
 */
using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// Single barrier monitored continuously (Reiner-Rubinstein); the rebate is paid at expiry: by a knock-in
    /// never knocked in, by a knock-out once knocked out.
    /// </summary>
    public class BarrierEngine : BaseEngine
    {
        /// <summary>
        /// "c"/"p" + "u"/"d" + "i"/"o": up or down from the option type, else from HDirection.
        /// </summary>
        public static string GetTypeFlag(OptionType optionType, string type, double S, double H, BarrierDirection hDirection)
        {
            string name = optionType.ToString();
            // The direction is up when the type name contains "Up"; hDirection decides only when
            // the name has neither "Up" nor "Down". For example, a call with BarrierReverseUpOut
            // gives "cuo".
            bool up = name.Contains("Up") || (!name.Contains("Down") && BarrierDirection.Up.Equals(hDirection));
            return (GBlackScholesHelper.Phi(type) > 0 ? "c" : "p") + (up ? "u" : "d") + (name.EndsWith("In") ? "i" : "o");
        }

        public override double CalPremium(FxArguments args)
        {
            string flag = GetTypeFlag(args.OptionType, args.Type, args.S, args.H, args.HDirection);
            // The cost of carry is rd - rf, and Years keeps T above zero so the logs and divisions
            // below stay finite.
            return Price(flag, args.S, args.K, args.H, args.Rebate, args.rd, args.rd - args.rf, args.V, Years(args));
        }

        public static double Price(string flag, double S, double K, double H, double R, double r, double b, double v, double T)
        {
            bool call = flag[0] == 'c', up = flag[1] == 'u', knockIn = flag[2] == 'i';
            double df = Math.Exp(-r * T);
            double vanilla = GBlackScholesHelper.CalPrice(call ? "Call" : "Put", S, K, r, b, T, v);
            // When the spot is already at or past the barrier, a knock-in is the plain vanilla and
            // a knock-out is worth only the rebate discounted from expiry.
            if (up ? S >= H : S <= H)
                return knockIn ? vanilla : R * df;
            // eta is -1 for up barriers, which flips the sign inside the reflected terms C, D and
            // the rebate term.
            int phi = call ? 1 : -1, eta = up ? -1 : 1;
            double s = v * Math.Sqrt(T), mu = (b - v * v / 2) / (v * v), fs = S * Math.Exp((b - r) * T);
            // These are the reflection weights (H/S)^(2(mu+1)) and (H/S)^(2mu), which price the
            // paths that touch the barrier.
            double p1 = Math.Pow(H / S, 2 * (mu + 1)), p2 = Math.Pow(H / S, 2 * mu);
            double x1 = Math.Log(S / K) / s + (1 + mu) * s, x2 = Math.Log(S / H) / s + (1 + mu) * s;
            double y1 = Math.Log(H * H / (S * K)) / s + (1 + mu) * s, y2 = Math.Log(H / S) / s + (1 + mu) * s;
            double A = phi * (fs * N(phi * x1) - K * df * N(phi * (x1 - s)));
            double B = phi * (fs * N(phi * x2) - K * df * N(phi * (x2 - s)));
            double C = phi * (fs * p1 * N(eta * y1) - K * df * p2 * N(eta * (y1 - s)));
            double D = phi * (fs * p1 * N(eta * y2) - K * df * p2 * N(eta * (y2 - s)));
            // E is the value today of the rebate R paid at expiry only if the barrier is never
            // touched.
            double E = R * df * (N(eta * (x2 - s)) - p2 * N(eta * (y2 - s)));
            double knockIn0;
            // For example, for an up-and-in call with K > H, every path ending above K must have
            // crossed H first, so the knock-in equals the vanilla term A.
            if (call)
                knockIn0 = up ? (K > H ? A : B - C + D) : (K > H ? C : A - B + D);
            else
                knockIn0 = up ? (K > H ? A - B + D : C) : (K > H ? B - C + D : A);
            // A knock-out is worth the vanilla less the knock-in without rebate, plus the rebate
            // paid once knocked out. That rebate is R·df less E, the part paid when the barrier is
            // never hit.
            return knockIn ? knockIn0 + E : vanilla - knockIn0 + R * df - E;
        }
    }
}
