/*
 * Pairs a Mid, Bid or Ask tag with a DataTable of price data.
 */
using System.Data;

namespace Brivalin.DX.Common.Option
{
    public class FxOptionPriceData
    {
        /// <summary>
        /// Mid/Bid/Ask
        /// </summary>
        public string AssetType { get; set; }

        public DataTable DT { get; set; }
    }
}
