using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// Digital settled in the asset: pays the spot at expiry when it ends above (call) or below (put) K, worth
    /// S exp(-rf T) N(phi d1), the spot times the size of the vanilla's spot delta.
    /// </summary>
    public class DigitalEngine : BaseEngine
    {
        public override double CalPremium(FxArguments args)
        {
            return args.S * Math.Abs(GBlackScholesHelper.CalDelta(args.Type, args.S, args.K, args.rd, args.rd - args.rf, Years(args), args.V));
        }
    }
}
