using System;
using System.Collections.Generic;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.DX.Common.Stubs;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Model.YuKon;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    /// <summary>
    /// Tests FxOptionPricing.CalcPrice on multi-leg deals: the bid or ask each leg uses, the summed
    /// totals, spot filled from pair quotes, and the payoff sign by side.
    /// </summary>
    public class FxStrategyTests
    {
        /// <summary>
        /// Each call builds a new pricer, so two pricings in one test share only the param they are
        /// given.
        /// </summary>
        private static FxOptionPricing Pricing()
        {
            // nothing to look up: every market input comes with the legs
            return new FxOptionPricing { IFxoPair = new Brivalin.DX.Common.Option.FxoPair(), IVolSurface = new VolSurfaceImpl() };
        }

        /// <summary>
        /// Every ask is the bid plus a fixed step (spot +0.02, vol +0.01, rates +0.001). An
        /// asserted value therefore shows which side of each quote a leg used: spot bid 7.10 goes
        /// with ask 7.12. Expiry is 365 days after the trade date.
        /// </summary>
        private static LegParam Leg(DealDirection side, double k, double s, double v, double rd, double rf)
        {
            return new LegParam
            {
                Pair = "USD/CNY",
                TradeDate = DateTime.Today.ToString("yyyyMMdd"),
                ExpiryDate = DateTime.Today.AddDays(365).ToString("yyyyMMdd"),
                CallPut = CallPut.Call,
                K = k,
                NotionalAmount = 1000000,
                DealDirection = side,
                BankClient = BankClient.OurBank,
                SpotRate = new BidAsk { Bid = s, Ask = s + 0.02 },
                V = new BidAsk { Bid = v, Ask = v + 0.01 },
                rd = new BidAsk { Bid = rd, Ask = rd + 0.001 },
                rf = new BidAsk { Bid = rf, Ask = rf + 0.001 }
            };
        }

        [Fact]
        public void CallSpreadTakesEachLegsSideAndSumsTheLegs()
        {
            var param = new FXOParam { Id = "CS1", NeedCalcGreeks = true, BankClient = BankClient.OurBank };
            param.Legs.Add(Leg(DealDirection.Buy, 7.20, 7.10, 0.05, 0.02, 0.04));
            param.Legs.Add(Leg(DealDirection.Sell, 7.40, 7.10, 0.05, 0.02, 0.04));

            FXOResult r = Pricing().CalcPrice(param);

            // Bank buys the call: spot bid 7.10, vol bid 5%, rd bid 2%, rf ask 4.1%; sells the 7.40 call: spot ask
            // 7.12, vol ask 6%, rd ask 2.1%, rf bid 4%. Garman-Kohlhagen over one year (by hand):
            double p1 = 0.0495581019, p2 = 0.0379814078;
            LegResult l1 = r.Legs[0], l2 = r.Legs[1];
            Assert.Equal(2, r.Legs.Count);
            // The bought leg is checked on its bid and the sold leg on its ask, because those are
            // the sides the hand prices use.
            Assert.Equal(p1, l1.P.Bid, 6);
            Assert.Equal(p2, l2.P.Ask, 6);
            Assert.Equal(7.10, l1.SpotRate.Bid);
            Assert.Equal(7.12, l2.SpotRate.Ask, 10);
            // Premium in the second currency is price times the 1,000,000 notional: 0.0495581019
            // gives about 49,558.
            Assert.Equal(p1 * 1000000, l1.Ccy2Premium.Bid, 0);
            // the bank buys the structure: its bid is leg 1 bought less leg 2 sold
            Assert.Equal(p1 - p2, r.P.Bid, 6);
            // Pips are the price times 10,000: p1 - p2 = 0.0115766941 gives about 115.77.
            Assert.Equal(r.P.Bid * 10000, r.Ccy2PipsPrice.Bid, 4);
            // spot deltas e^-rf N(d1), summed over the legs as the code does
            Assert.Equal(0.2398855833, l1.Delta.greek, 4);
            Assert.Equal(0.1693921677, l2.Delta.greek, 4);
            Assert.Equal(l1.Delta.greek + l2.Delta.greek, r.Delta.greek, 10);
            Assert.Equal(l1.Delta.Fore + l2.Delta.Fore, r.Delta.Fore, 6);
            Assert.Equal(l1.Vega.greek + l2.Vega.greek, r.Vega.greek, 10);
        }

        [Theory]
        [InlineData(BankClient.OurBank, 0.0512839053, 0.0563855751)]
        [InlineData(BankClient.ClientBank, 0.0563855751, 0.0512839053)]
        public void MissingSpotIsTheQuoteOfEachSideAndNaNWithoutQuote(BankClient bankClient, double bid, double ask)
        {
            // Only USD/CNY has both quotes. EUR/CNY has no row and GBP/CNY has only an ask.
            var store = new TableStore();
            store.Add("Pairquotes", new Pairquotes { Pair = "USD/CNY", Location = "PINGO", Quotetype = "R", Spotbid = 7.10m, Spotask = 7.12m },
                new Pairquotes { Pair = "GBP/CNY", Location = "PINGO", Quotetype = "R", Spotask = 9.02m });
            var quotes = new PairQuotesImpl { IPairquotesDALServer = store };
            quotes.Load();
            var pricing = Pricing();
            pricing.IPairQuotes = quotes;
            var param = new FXOParam { Id = "Q" };
            param.Legs.Add(Leg(DealDirection.Buy, 7.20, 7.10, 0.05, 0.02, 0.04));
            param.Legs.Add(Leg(DealDirection.Buy, 7.20, 7.10, 0.05, 0.02, 0.04));
            param.Legs.Add(Leg(DealDirection.Buy, 9.00, 9.00, 0.05, 0.02, 0.04));
            // The three legs differ only in pair and strike, so the quote lookup decides any gap
            // between their results.
            param.Legs[1].Pair = "EUR/CNY";
            param.Legs[2].Pair = "GBP/CNY";
            foreach (LegParam leg in param.Legs)
            {
                // With SpotRate cleared, CalcPrice takes spot from IPairQuotes. Flat vol and rates
                // (bid = ask) leave spot as the only input that differs between the two sides.
                leg.SpotRate = null;
                leg.V = new BidAsk { Bid = 0.05, Ask = 0.05 };
                leg.rd = new BidAsk { Bid = 0.02, Ask = 0.02 };
                leg.rf = new BidAsk { Bid = 0.04, Ask = 0.04 };
                leg.BankClient = bankClient;
            }

            FXOResult r = pricing.CalcPrice(param);

            // the bank buying a call prices it on the spot bid, selling on the ask; the client the other way
            Assert.Equal(7.10, r.Legs[0].SpotRate.Bid, 10);
            Assert.Equal(7.12, r.Legs[0].SpotRate.Ask, 10);
            Assert.Equal(bid, r.Legs[0].P.Bid, 8);
            // The InlineData swaps bid and ask between OurBank and ClientBank, because switching
            // the bank's side swaps which spot quote each side uses.
            Assert.Equal(ask, r.Legs[0].P.Ask, 8);
            // A pair with no quote row gives a NaN price, not an exception.
            Assert.True(double.IsNaN(r.Legs[1].P.Bid));
            // GBP/CNY has no bid: the side priced on it has no spot, not a zero one
            Assert.True(double.IsNaN(bankClient == BankClient.OurBank ? r.Legs[2].P.Bid : r.Legs[2].P.Ask));
        }

        [Fact]
        public void ClientBankTurnsThePayoffRound()
        {
            // The single expected date is the expiry, so each curve is the payoff at expiry.
            var param = new FXOParam { Id = "P", NeedCalcPayoff = true, ExpectDates = new[] { DateTime.Today.AddDays(365).ToString("yyyyMMdd") } };
            param.Legs.Add(Leg(DealDirection.Buy, 7.20, 7.10, 0.05, 0.02, 0.04));
            List<PayoffCurve> bank = Pricing().CalcPrice(param).Payoffs;
            param.BankClient = BankClient.ClientBank;
            List<PayoffCurve> client = Pricing().CalcPrice(param).Payoffs;

            Assert.Equal(PayoffPo.XNum, bank[0].XAxis.Length);
            // The strike must be exactly one of the XNum axis points, otherwise IndexOf returns
            // -1.
            int j = Array.IndexOf(bank[0].XAxis, 7.20);
            Assert.True(j >= 0);
            // at the strike the bought call loses its premium; the client side sees the opposite
            Assert.Equal(-0.0495581019 * 1000000, bank[0].YValues[j], 0);
            Assert.Equal(-bank[0].YValues[j], client[0].YValues[j], 6);

            // A param without legs still prices, returning an empty Legs list rather than null.
            param.Legs.Clear();
            Assert.Empty(Pricing().CalcPrice(param).Legs);
        }
    }
}
