using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// One-touch / no-touch of the barrier H (up when H is above the spot), paying the spot at expiry: the spot
    /// discounted at rf times the probability, under the foreign measure, that H is (is not) touched.
    /// </summary>
    public class TouchEngine : BaseEngine
    {
        public override double CalPremium(FxArguments args)
        {
            double S = args.S, T = Years(args), v = args.V, nu = args.rd - args.rf + v * v / 2;
            double s = v * Math.Sqrt(T), h = Math.Log(args.H / S);
            int eta = args.H > S ? 1 : -1;
            double touch = h == 0 ? 1 : N(eta * (nu * T - h) / s) + Math.Exp(2 * nu * h / (v * v)) * N(-eta * (h + nu * T) / s);
            double asset = S * Math.Exp(-args.rf * T);
            return OptionType.NoTouch.Equals(args.OptionType) ? asset * (1 - touch) : asset * touch;
        }
    }
}
