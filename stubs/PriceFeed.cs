// Stands in for the market price feed behind IPrice (the live quote service): it serves the bid/offer
// put into it with SetPrice, one price per symbol.
using System.Collections.Generic;
using Brivalin.Common.Price;

namespace Brivalin.DX.Common.Stubs
{
    public class PriceFeed : IPrice
    {
        private readonly Dictionary<string, NewPrice> prices = new Dictionary<string, NewPrice>();

        public void SetPrice(string symbol, decimal bid, decimal offer)
        {
            NewPrice price = new NewPrice();
            price.NOMDEntries.Add(new NewPriceEntry { BySlDrc_Cd = "B", Ofr_Prc = bid });
            price.NOMDEntries.Add(new NewPriceEntry { BySlDrc_Cd = "S", Ofr_Prc = offer });
            prices[symbol] = price;
        }

        public NewPrice GetNewPrice(PriceParas paras)
        {
            NewPrice price;
            return paras != null && paras.Symbol != null && prices.TryGetValue(paras.Symbol, out price) ? price : null;
        }
    }
}
