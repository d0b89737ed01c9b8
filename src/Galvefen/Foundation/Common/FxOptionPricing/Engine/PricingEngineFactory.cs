/*
 * Picks the pricing engine for an FxArguments. The listed exotic option types map straight to
 * their engine; every other type is treated as a vanilla and split by exercise style, then by
 * quanto inputs. Each call creates a new engine.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    public static class PricingEngineFactory
    {
        /// <summary>
        /// The engine for the option type; vanillas by exercise, quanto inputs and model.
        /// </summary>
        public static IPricingEngine GetPricingModel(FxArguments args)
        {
            switch (args.OptionType)
            {
                // Reverse barriers go to the single-barrier engine; the two KIKO types below fall
                // to DoubleBarrierEngine's default branch.
                case OptionType.BarrierReverseUpOut:
                case OptionType.BarrierReverseUpIn:
                case OptionType.BarrierReverseDownIn:
                case OptionType.BarrierReverseDownOut:
                    return new BarrierEngine();
                case OptionType.DoubleBarrierKnockIn:
                case OptionType.DoubleBarrierKnockOut:
                case OptionType.DoubleBarrierDownKnockOutUpKnockIn:
                case OptionType.DoubleBarrierDownKnockInUpKnockOut:
                case OptionType.DoubleTouch:
                    return new DoubleBarrierEngine();
                case OptionType.Digital:
                    return new DigitalEngine();
                case OptionType.OneTouch:
                case OptionType.NoTouch:
                    return new TouchEngine();
            }
            // American exercise is tested before the quanto inputs, so an American quanto gets
            // AmericanEngine.
            if (ExType.American.Equals(args.ExType))
                return new AmericanEngine();
            // A quanto engine is used only when IsQuanto is set and rq, QuantoV, Correlation and
            // ExchangeRate are all not NaN; if any of them is NaN, the plain VanillaEngine is
            // used.
            if (args.IsQuanto && !double.IsNaN(args.rq) && !double.IsNaN(args.QuantoV)
                && !double.IsNaN(args.Correlation) && !double.IsNaN(args.ExchangeRate))
                return new QuantoEngine();
            return new VanillaEngine();
        }
    }
}
