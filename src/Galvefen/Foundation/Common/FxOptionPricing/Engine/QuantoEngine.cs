using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    /// <summary>
    /// Quanto vanilla (fixed exchange rate): paid in the quanto currency at ExchangeRate per unit of CCY2,
    /// discounted at rq, drift rd - rf - Correlation * V * QuantoV.
    /// </summary>
    public class QuantoEngine : BaseEngine
    {
        public override double CalPremium(FxArguments args)
        {
            double b = args.rd - args.rf - args.Correlation * args.V * args.QuantoV;
            return args.ExchangeRate * GBlackScholesHelper.CalPrice(args.Type, args.S, args.K, args.rq, b, args.T, args.V);
        }
    }
}
