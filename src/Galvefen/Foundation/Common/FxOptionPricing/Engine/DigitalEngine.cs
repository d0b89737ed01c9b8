using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// Digital settled in the asset: pays the spot at expiry when it ends above (call) or below (put) K.
    /// </summary>
    public class DigitalEngine : BaseEngine
    {
        public override double CalPremium(FxArguments args)
        {
            double T = Years(args), b = args.rd - args.rf, v = args.V;
            int phi = IsCall(args) ? 1 : -1;
            double d1 = (Math.Log(args.S / args.K) + (b + v * v / 2) * T) / (v * Math.Sqrt(T));
            return args.S * Math.Exp(-args.rf * T) * N(phi * d1);
        }
    }
}
