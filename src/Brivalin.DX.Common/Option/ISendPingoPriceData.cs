/*
 * Has the same single-method shape as ISendFxoPricData and takes FX option price data to show.
 */
namespace Brivalin.DX.Common.Option
{
    public interface ISendPingoPriceData
    {
        void PriceDataShow(FxOptionPriceData data);
    }
}
