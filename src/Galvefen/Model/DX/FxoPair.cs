/*
 * Holds a currency pair with its volatility curve and reference market names.
 */
namespace Galvefen.Model.DX
{
    public class FxoPair
    {
        public string Pair { get; set; }
        public string Volatilitycurve { get; set; }
        public string RererenceMarket { get; set; }
    }
}
