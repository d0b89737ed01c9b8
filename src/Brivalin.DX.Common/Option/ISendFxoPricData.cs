/*
 * Receives one FX option price data item per call, to be shown.
 */
namespace Brivalin.DX.Common.Option
{
    public interface ISendFxoPricData
    {
        void PriceDataShow(FxOptionPriceData data);
    }
}
