using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    public interface IPricingEngine
    {
        /// <summary>
        /// Premium per unit of notional, in CCY2 per CCY1.
        /// </summary>
        double CalPremium(FxArguments args);

        void CalFxGreeks(FxArguments args, FxGreeks greeks);
    }
}
