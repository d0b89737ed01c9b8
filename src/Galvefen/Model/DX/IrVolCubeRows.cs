/*
 * Row shapes of an interest-rate volatility cube: a header with the cube name and currency, plus
 * manual ATM swaption, off-the-money swaption and cap volatility rows, each carrying the cube's
 * VolcubeShortname.
 */
namespace Galvefen.Model.DX
{
    public class Irvolcube
    {
        public string VolcubeShortname { get; set; }
        public string Currency { get; set; }
    }

    public class Irvolcubeatmswapmnuldata
    {
        public string VolcubeShortname { get; set; }
        public string Tenor { get; set; }
        public string Term { get; set; }
        /// <summary>
        /// Decimal here, while the IRO pricers work in double, so values need an explicit
        /// conversion on load.
        /// </summary>
        public decimal Volatility { get; set; }
    }

    public class Irvolcubeotmswapmnuldata
    {
        public string VolcubeShortname { get; set; }
        public string Termxtenor { get; set; }
        public string Rate { get; set; }
        public decimal Volatility { get; set; }
    }

    public class Irvolcubecapvolmnuldata
    {
        public string VolcubeShortname { get; set; }
        public string Tenor { get; set; }
        public string Rate { get; set; }
        public decimal Volatility { get; set; }
        public string Modifiedby { get; set; }
        public string Updatetime { get; set; }
    }
}
