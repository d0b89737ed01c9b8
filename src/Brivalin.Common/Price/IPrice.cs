using System.Collections.Generic;

namespace Brivalin.Common.Price
{
    /// <summary>
    /// The market price feed.
    /// </summary>
    public interface IPrice
    {
        /// <summary>
        /// The latest price of paras.Symbol, or null when the feed has none.
        /// </summary>
        NewPrice GetNewPrice(PriceParas paras);
    }

    public class PriceParas
    {
        public string Instrument { get; set; }

        public string Symbol { get; set; }

        public string Type { get; set; }

        public string Tenor { get; set; }

        public bool IsCache { get; set; }
    }

    public class NewPrice
    {
        /// <summary>
        /// One entry per side: BySlDrc_Cd "B" (bid) or "S" (offer).
        /// </summary>
        public List<NewPriceEntry> NOMDEntries { get; set; } = new List<NewPriceEntry>();
    }

    public class NewPriceEntry
    {
        public string BySlDrc_Cd { get; set; }

        public decimal Ofr_Prc { get; set; }
    }
}
