/*
 * Tests historical volatility on a futures price series held in an in-memory TableStore. Store
 * fills the tables: today's price, up to seven older prices, one setting row with the model,
 * annual factor and four sample tenors, and the tenor-to-days choices. HisVol points every data
 * source of a HisVolImpl at that one store and calls Load, and the tests compare single and batch
 * vols with the hand figures in the class summary. The last test hands the same store to
 * FloatingRatesImpl and FxoPair so that a commodity option takes its rd from a curve and its V
 * from this history.
 */
using System;
using Brivalin.Common.Data;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Option.HisVolCurve;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.Stubs;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Common.HisVolatility;
using Galvefen.Model.Common;
using Galvefen.Model.YuKon;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    /// <summary>
    /// Futures CU2403 (future CU): today 106, then one price a day back: 105 102 104 103 101 102 100.
    /// Hand figures: r = ln(P[k] / P[k+1]); close-to-close vol = sqrt(AF * sum((r - mean)^2) / (n - 1));
    /// EWMA = sqrt(AF * sum(0.94^k r[k]^2) / sum(0.94^k)), k = 0 the newest return.
    /// </summary>
    public class HisVolTests
    {
        /// <summary>
        /// Prices[i] is dated i + 1 days before today, so index 0 is yesterday; with today's 106
        /// the full series has eight prices and seven returns.
        /// </summary>
        private static readonly decimal[] Prices = { 105, 102, 104, 103, 101, 102, 100 };

        /// <summary>
        /// histRows takes the first histRows entries of Prices, so it must stay within 0..7; the
        /// value 4 leaves five prices in all.
        /// </summary>
        private static TableStore Store(string model, int histRows = 7)
        {
            TableStore store = new TableStore();
            store.Add("Futuresdata", new Futuresdata { FuturescodeShortname = "CU2403", FuturesShortname = "CU", Pricedate = DateTime.Today, Spotbid = 106 });
            for (int i = 0; i < histRows; i++)
                store.Add("Futureshistdata", new Futureshistdata { FuturescodeShortname = "CU2403", Pricedate = DateTime.Today.AddDays(-1 - i), Spotbid = Prices[i] });
            // These four sample tenors are what GetBatchHisVol uses when the argument brings no
            // VolDays, as the test at 209 shows.
            store.Add("Historicalvolsetting", new Historicalvolsetting { FuturesShortname = "CU", Model = model, Annlfactor = 250, Volsample1 = "1W", Volsample2 = "1M", Volsample3 = "1W", Volsample4 = "1M" });
            // Itemdisplayname carries the day count for each tenor code, so 1W maps to 5 days and
            // 1M to 30.
            store.Add("Adbchoicesvalues", new Adbchoicesvalues { AdbchoicesShortname = "HistoricalVolDays", Internalvalue = "1W", Itemdisplayname = "5" },
                new Adbchoicesvalues { AdbchoicesShortname = "HistoricalVolDays", Internalvalue = "1M", Itemdisplayname = "30" });
            return store;
        }

        private static HisVolImpl HisVol(TableStore store)
        {
            HisVolImpl impl = new HisVolImpl
            {
                FuturesdataDALServer = store, FutureshistdataDALServer = store, HistoricalvolsettingDALServer = store,
                AdbChoices = new AdbChoices { IAdbchoicesDALServer = store }
            };
            // Load reads the store's rows into the instance; the test at 219 shows that UnLoad
            // followed by Load gives the same results again.
            impl.Load();
            return impl;
        }

        /// <summary>
        /// Each call builds a fresh store and instance, so only the model string differs between
        /// calls.
        /// </summary>
        private static double Vol(string model, HisVolArgument arg)
        {
            return HisVol(Store(model)).GetHisVol(arg);
        }

        [Fact]
        public void CloseToCloseAndEwmaFollowTheSettingsModel()
        {
            // a 30-day window holds all eight prices: seven returns, annual factor 250 from the setting
            Assert.Equal(0.27303879870889086, Vol("C", new HisVolArgument { FuturesCodeShortname = "CU2403", VolDays = new[] { 30 } }), 12);
            Assert.Equal(0.28715397047911, Vol("E", new HisVolArgument { FuturesCodeShortname = "CU2403", VolDays = new[] { 30 } }), 12);
            // the argument's own method and annual factor win over the setting
            HisVolArgument arg = new HisVolArgument { FuturesCodeShortname = "CU2403", VolDays = new[] { 30 }, Method = HisVolMethod.Close, AnnualFactor = 252 };
            // The setting says E, but the argument's Close method and factor 252 are used:
            // 0.27303879870889086 × sqrt(252 / 250) ≈ 0.2741288, the close-to-close figure scaled
            // by the new factor.
            Assert.Equal(0.2741287782871353, Vol("E", arg), 12);
        }

        /// <summary>
        /// With FuturesNewPrice 110 the newest return becomes ln(110 / 105) instead of ln(106 /
        /// 105), which widens the spread of returns and lifts the vol from about 0.273 to about
        /// 0.357.
        /// </summary>
        [Fact]
        public void GivenFuturesNewPriceIsTheLatestPrice()
        {
            // 110 replaces today's 106
            Assert.Equal(0.3565336033593366, Vol("C", new HisVolArgument { FuturesCodeShortname = "CU2403", VolDays = new[] { 30 }, FuturesNewPrice = 110 }), 12);
        }

        [Fact]
        public void BatchUsesTheSettingsSamplesAndGivesOneValueAWindowAndEndDate()
        {
            // With no VolDays given, GetBatchHisVol fills arg.VolDays in place from the setting,
            // which the next assertion reads back.
            HisVolArgument arg = new HisVolArgument { FuturesCodeShortname = "CU2403" };
            HisVolResult result = HisVol(Store("C")).GetBatchHisVol(arg);
            // samples 1W, 1M, 1W, 1M = 5, 30, 5, 30 days; end dates: every price but the oldest
            Assert.Equal(new[] { 5, 30, 5, 30 }, arg.VolDays);
            // One VolResult per window, in the order of VolDays.
            Assert.Equal(4, result.VolResult.Length);
            Assert.All(result.VolResult, v => Assert.Equal(7, v.Vol.Length));
            // 5 days back from today: 106 .. 101 (five returns); from yesterday: 105 .. 102
            Assert.Equal(0.2870206471283729, result.VolResult[0].Vol[0], 12);
            // VolResult[2] is the second 5-day window; Vol[1] ends on yesterday's price, so its
            // returns run from 105 back to 102.
            Assert.Equal(0.31860990170116216, result.VolResult[2].Vol[1], 12);
            // ending on the second-oldest price one return is left: no sample vol
            Assert.True(double.IsNaN(result.VolResult[0].Vol[6]));
            // UnLoad, then Load: the settings and latest prices are there again
            HisVolImpl impl = HisVol(Store("C"));
            impl.UnLoad();
            impl.Load();
            Assert.Equal(result.VolResult[0].Vol[0], impl.GetBatchHisVol(new HisVolArgument { FuturesCodeShortname = "CU2403" }).VolResult[0].Vol[0], 12);
        }

        [Fact]
        public void TooFewPricesOrAnUnknownCodeAnswerNothing()
        {
            // today's price and four older ones: five prices
            HisVolImpl few = HisVol(Store("C", 4));
            // The test expects this short series to give null from the batch call and NaN from the
            // single call.
            Assert.Null(few.GetBatchHisVol(new HisVolArgument { FuturesCodeShortname = "CU2403", VolDays = new[] { 30 } }));
            Assert.True(double.IsNaN(few.GetHisVol(new HisVolArgument { FuturesCodeShortname = "CU2403", VolDays = new[] { 30 } })));
            Assert.True(double.IsNaN(Vol("C", new HisVolArgument { FuturesCodeShortname = "XX9999", VolDays = new[] { 30 } })));
            // An argument with no futures code makes the batch call return null.
            Assert.Null(HisVol(Store("C")).GetBatchHisVol(new HisVolArgument()));
        }

        [Fact]
        public void CommodityOptionTakesRdFromItsCurrencysCurveAndVolFromHistory()
        {
            TableStore store = Store("C");
            store.Add("Curves", new Curves { CurvesShortname = "CT_CNYHV", Currencies = "CNY", Interpolationmethod = "L", Discountfactorform = "S", Zcbasis = "5" });
            // Zero rates are given in percent: 3 here is read back as 0.03 at 254.
            store.Add("CurvesRates", new CurvesRates { CurvesShortname = "CT_CNYHV", Tenor = "1M", Zerorate = 2m },
                new CurvesRates { CurvesShortname = "CT_CNYHV", Tenor = "3M", Zerorate = 3m });
            FloatingRatesImpl rates = new FloatingRatesImpl { ICalender = new Calender(), IFloatingRatesDALServer = store };
            rates.Load();
            FxoPair pairs = new FxoPair { IYukonFxoPairDALServer = store, IYukonFxoRefMktDALServer = store };
            // IHisVol reads the same store, so V comes from the CU2403 history under model C.
            FxOptionPricing pricing = new FxOptionPricing { IFxoPair = pairs, IVolSurface = new VolSurfaceImpl(), IFloatingRates = rates, IHisVol = HisVol(store) };
            DateTime expiry = DateTime.Today.AddMonths(3);
            // The expiry is three months out, where the curve has its 3M point, and the test
            // expects rd of exactly 0.03 from it.
            FxArguments args = new FxArguments
            {
                DealType = DealType.Commodity, CommodityCcy = "CNY", FuturesCodeShortname = "CU2403", VolDays = 30, F = 106, K = 105,
                Type = "Call", TradeDate = DateTime.Today.ToString("yyyyMMdd"), ExpiryDate = expiry.ToString("yyyyMMdd"), NotionalAmount = 1
            };
            // CalAll writes rd, V and T back into args, which the lines below read to rebuild the
            // price.
            double p = pricing.CalAll(args).P;
            // rd is the curve's 3M zero rate; V the 30-day close-to-close vol above; Black on F
            Assert.Equal(0.03, args.rd, 12);
            Assert.Equal(0.27303879870889086, args.V, 12);
            // Black on the forward: s = V sqrt(T), d1 = (ln(F / K) + s² / 2) / s, and the whole is
            // discounted at rd over T.
            double t = args.T, s = args.V * Math.Sqrt(t), d1 = (Math.Log(106 / 105.0) + s * s / 2) / s;
            double black = Math.Exp(-0.03 * t) * (106 * Galvefen.Foundation.Utils.MathExHelper.CND(d1) - 105 * Galvefen.Foundation.Utils.MathExHelper.CND(d1 - s));
            Assert.Equal(black, p, 10);
        }
    }
}
