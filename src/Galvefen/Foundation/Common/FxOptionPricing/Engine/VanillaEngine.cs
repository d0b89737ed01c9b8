using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    /// <summary>
    /// European vanilla: Garman-Kohlhagen on S; Black on the forward F for a commodity (futures price, rf = rd)
    /// and for PricingModel.GarmanKohlhagen when F is given.
    /// </summary>
    public class VanillaEngine : BaseEngine
    {
        public override double CalPremium(FxArguments args)
        {
            if (OnForward(args))
                return GBlackScholesHelper.CalPrice(args.Type, args.F, args.K, args.rd, 0, args.T, args.V);
            return GBlackScholesHelper.CalPrice(args.Type, args.S, args.K, args.rd, args.rd - args.rf, args.T, args.V);
        }

        protected override bool OnForward(FxArguments args)
        {
            return !double.IsNaN(args.F)
                && (DealType.Commodity.Equals(args.DealType) || PricingModel.GarmanKohlhagen.Equals(args.PricingModel));
        }
    }
}
