/*
 * Tests the Tr, Mcp and Cas pricing adapters and the Tr vol surface, date function, swap curve and
 * yield curve, each wired to an in-process PricingServer. Their answers are checked against a
 * locally computed FxOptionPricing result or against numbers worked by hand. The helpers build a
 * server over a TableStore, bid/ask pairs, a one-million USD/CNY leg and a one-option parameter
 * set. Each test builds its own store and server. Only the static dates, tenors and calendar are
 * shared, so every expected date moves with the day the tests run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brivalin.Common.Calender;
using Brivalin.Common.Data;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.Func;
using Brivalin.DX.Common.Option.SwapCurve;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.DX.Common.Option.YieldCurve;
using Brivalin.DX.Common.Stubs;
using Galvefen.DAL.Interface.Pricing;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using Galvefen.Model.Common;
using Galvefen.Model.DataManager.StaticData;
using Galvefen.Model.DX;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    /// <summary>
    /// Tr/Mcp/Cas classes wired with PricingServer. Options: S 7.10, rd 2.5 %, rf 4.5 %, vol 6 %, 182 days (7.20 call 0.0531).
    /// </summary>
    public class PricingServerTests
    {
        /// <summary>
        /// Every date below is counted from this day; Expiry is 182 days on, which gives the 182
        /// days in the summary.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today;
        /// <summary>
        /// Dates travel as yyyyMMdd strings because that is the form the LegParam, FXOParam and
        /// FuncIn fields take here.
        /// </summary>
        private static readonly string Today = Day.ToString("yyyyMMdd"), Expiry = Day.AddDays(182).ToString("yyyyMMdd");
        private static readonly Calender Cal = new Calender();
        private static readonly string[] Tenors = { "1M", "3M", "6M" };

        /// <summary>
        /// Advances by the tenor on the calendar of the given currency or pair; from = 0 means
        /// start from today, otherwise from that yyyyMMdd integer, e.g. At("CNY", "3M", spot)
        /// counts three months from the spot date.
        /// </summary>
        private static string At(string ccy, string tenor, int from = 0)
        {
            return Cal.AdvanceDateSimple(ccy, from == 0 ? int.Parse(Today) : from, tenor, 1).ToString("yyyyMMdd");
        }

        /// <summary>
        /// Passes the shared calendar and the given store, or an empty TableStore when the test
        /// needs no static data.
        /// </summary>
        private static PricingServer Server(TableStore store = null)
        {
            return new PricingServer { Calender = Cal, Store = store ?? new TableStore() };
        }

        /// <summary>
        /// A missing ask arrives as the NaN default and is replaced by the bid, so Ba(7.10) is a
        /// flat 7.10 / 7.10 quote and Ba(7.08, 7.12) a real spread.
        /// </summary>
        private static BidAsk Ba(double bid, double ask = double.NaN)
        {
            return new BidAsk { Bid = bid, Ask = double.IsNaN(ask) ? bid : ask };
        }

        /// <summary>
        /// KTYPE is the strike as text, so a NaN strike gives "NaN"; the strike-type test
        /// overwrites it afterwards.
        /// </summary>
        private static LegParam Leg(CallPut cp, double k)
        {
            return new LegParam
            {
                Pair = "USD/CNY", SurfaceShortname = "USDCNY", TradeDate = Today, ExpiryDate = Expiry, CallPut = cp, K = k, KTYPE = k + "",
                NotionalAmount = 1000000, SpotRate = Ba(7.10), V = Ba(0.06), rd = Ba(0.025), rf = Ba(0.045)
            };
        }

        /// <summary>
        /// One option with Id "O1", priced today with greeks requested; the legs array is copied
        /// into the list.
        /// </summary>
        private static FXOParam Param(params LegParam[] legs)
        {
            return new FXOParam { Id = "O1", PricingDate = Today, NeedCalcGreeks = true, Legs = legs.ToList() };
        }

        /// <summary>
        /// The reference every remote result is compared with: FxOptionPricing computed in process
        /// over an FxoPair loaded from an empty TableStore and a bare VolSurfaceImpl.
        /// </summary>
        private static FXOResult Local(FXOParam p)
        {
            TableStore store = new TableStore();
            Option.FxoPair pairs = new Option.FxoPair { IYukonFxoPairDALServer = store, IYukonFxoRefMktDALServer = store };
            pairs.Load();
            return new FxOptionPricing { IFxoPair = pairs, IVolSurface = new VolSurfaceImpl() }.CalcPrice(p);
        }

        /// <summary>
        /// Runs once through TrFxOptionPricing and once through McpFxOptionPricing; both are held
        /// as FxOptionPricing, so the same batch call and assertions apply to each.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TrAndMcpCalcPriceAsFxOptionPricingWithLegsAndPayoffs(bool mcp)
        {
            FxOptionPricing remote = mcp ? new McpFxOptionPricing { IPsSvrDALServer = Server() } : new TrFxOptionPricing { IPsSvrDALServer = Server() };
            // Strangle: a 7.30 call and a 6.90 put, with payoff curves asked for at today and at
            // expiry over spot 6.5 to 7.7.
            FXOParam strangle = Param(Leg(CallPut.Call, 7.30), Leg(CallPut.Put, 6.90));
            strangle.NeedCalcPayoff = true;
            strangle.ExpectDates = new[] { Today, Expiry };
            (strangle.minX, strangle.maxX) = (6.5, 7.7);
            // Both options go in one request; the results are read back by position, got[0] for
            // the single call and got[1] for the strangle.
            List<FXOResult> got = remote.CalcPrice(new List<FXOParam> { Param(Leg(CallPut.Call, 7.20)), strangle });

            // The summary's 0.0531 to four places, then the local price to twelve, so the adapter
            // neither rounds nor changes inputs.
            Assert.Equal(0.0531, got[0].P.Bid, 4);
            Assert.Equal(Local(Param(Leg(CallPut.Call, 7.20))).P.Bid, got[0].P.Bid, 12);

            FXOResult s = got[1], local = Local(strangle);
            Assert.Equal(local.P.Bid, s.P.Bid, 12);
            // The strangle's vega is the sum of its two legs' vegas.
            Assert.Equal(s.Legs[0].Vega.greek + s.Legs[1].Vega.greek, s.Vega.greek, 12);
            // two curves over 6.5..7.7; at expiry and 6.5 the put pays 0.4 a unit less both premiums
            Assert.Equal(new[] { Today, Expiry }, s.Payoffs.Select(c => c.Date));
            // Worked at spot 6.5: the 6.90 put pays 0.40 CNY on each of 1,000,000 USD, that is
            // 400,000 CNY, and the 7.30 call pays nothing; the premium is then taken off.
            Assert.Equal(0.4e6 - s.Ccy2Premium.Bid, s.Payoffs[1].YValues[0], 4);
            Assert.Equal(local.Payoffs[0].YValues, s.Payoffs[0].YValues);
        }

        /// <summary>
        /// Keeps the last request it receives, then hands it to a fresh PricingServer so the
        /// adapter still gets a real answer.
        /// </summary>
        private class CasRecorder : ICasSvrDALServer
        {
            public TRFXOParam Sent;

            public GalvefenMsg<TRFXOResult> RequestPricing(TRFXOParam param)
            {
                Sent = param;
                return Server().RequestPricing(param);
            }
        }

        [Fact]
        public void CasCalcPriceSendsThePairWithoutSlash()
        {
            CasRecorder cas = new CasRecorder();
            FXOResult r = new CasFxOptionPricing { ICasSvrDALServer = cas }.CalcPrice(Param(Leg(CallPut.Call, 7.20)));
            // The leg's pair is "USD/CNY", but the underlying that goes out is "USDCNY".
            Assert.Equal("USDCNY", cas.Sent.REQUESTDATALIST[0].OPTIONLIST[0].UNDERLYING);
            Assert.Equal(Local(Param(Leg(CallPut.Call, 7.20))).Ccy2Premium.Bid, r.Ccy2Premium.Bid, 8);
        }

        [Fact]
        public void FieldPicksTheSideAndAStrikeTypeIsSolved()
        {
            // Field picks which side of a two-sided spot is priced; both answers are read from
            // P.Bid.
            TrFxOptionPricing tr = new TrFxOptionPricing { IPsSvrDALServer = Server() };
            LegParam wide = Leg(CallPut.Call, 7.20);
            wide.SpotRate = Ba(7.08, 7.12);
            FXOParam p = Param(wide);
            p.Field = "Bid";
            double bid = tr.CalcPrice(p).P.Bid;
            p.Field = "Ask";
            double ask = tr.CalcPrice(p).P.Bid;
            wide.SpotRate = Ba(7.08);
            // The Bid answer equals a local price with spot flat at 7.08, and the Ask answer
            // equals one at 7.12.
            Assert.Equal(Local(Param(wide)).P.Bid, bid, 12);
            wide.SpotRate = Ba(7.12);
            Assert.Equal(Local(Param(wide)).P.Bid, ask, 12);
            // "%" travels as "%25"
            LegParam typed = Leg(CallPut.Call, double.NaN);
            typed.KTYPE = "5%OTMF";
            // Worked: forward 7.10 × exp(-0.02 × 182 / 365) ≈ 7.10 × 0.99008 ≈ 7.0296, and 5 %
            // above it ≈ 7.3810 is the strike the server solves.
            Assert.Equal(7.10 * Math.Exp(-0.02 * 182 / 365.0) * 1.05, tr.CalcPrice(Param(typed)).Legs[0].K, 10);
        }

        /// <summary>
        /// Fifteen quotes for three tenors: i / 5 picks the tenor and i % 5 the price term and base
        /// value, and only term "a" steps up 0.5 a tenor and gets an ask 0.2 above the bid. E.g. i
        /// = 5 gives 3M "a", bid 5.5 and ask 5.7; i = 8 gives 3M "d", 1.0 on both sides.
        /// </summary>
        private static VolsurfaceParams Quotes(out DxVolsurface surface)
        {
            surface = new DxVolsurface { VolsurfaceShortname = "USDCNY", Pair = "USD/CNY", Smileinterpolation = "S", TimeZone = "+8", EndofDaytimeZone = "+8" };
            VolsurfaceParams vp = new VolsurfaceParams { Volsurface = new() { surface }, VolatilitiesRates = new(), VolsurfaceImpliedvs = new() };
            // per tenor ATM (a) 5.0 / 5.5 / 6.0 bid, ask 0.2 more; RR25 (b) 0.5, BF25 (c) 0.2, RR10 (d) 1.0, BF10 (e) 0.6
            decimal[] values = { 5.0m, 0.5m, 0.2m, 1.0m, 0.6m };
            for (int i = 0; i < 15; i++)
            {
                vp.VolsurfaceImpliedvs.Add(new DxVolsurfaceimpliedv { VolsurfaceShortname = "USDCNY", MaturityclassesShortname = Tenors[i / 5], Priceterm = "abcde"[i % 5] + "", VolatilitiesId = i });
                decimal v = values[i % 5] + (i % 5 == 0 ? i / 5 * 0.5m : 0);
                vp.VolatilitiesRates.Add(new DxVolatilitiesrates { VolatilitiesId = i, Bid = v, Ask = v + (i % 5 == 0 ? 0.2m : 0) });
            }
            return vp;
        }

        [Fact]
        public void TrVolSurfaceAnswersEachTenorAtTheXValuesAndTenorDatesThroughTrFunc()
        {
            PricingServer server = Server();
            DxVolsurface surface;   // rates 0: no FloatingRates wired
            VolsurfaceParams vp = Quotes(out surface);
            TrVolSurfaceImpl vol = new TrVolSurfaceImpl { IPsSvrDALServer = server, Calender = Cal, IFunc = new TrFuncImpl { IPsSvrDalServer = server } };
            VolSurfIn input = new VolSurfIn
            {
                DxVolsurface = surface, ImpliedvList = vp.VolsurfaceImpliedvs, RatesList = vp.VolatilitiesRates, StickyRule = "D",
                xAxis = new[] { 0.25, 0.5, -0.25 }, SpotRate = 7.10, CURVESIDE = "M"
            };
            // One output row a tenor, in the order 1M, 3M, 6M.
            List<VolSurfOut> outs = vol.GetSurface(input);
            Assert.Equal(Tenors, outs.Select(o => o.Tenor));
            // at the pillars: 25D call atm + bf + rr / 2, ATM the mid, 25D put atm + bf - rr / 2 (1M atm 5.1 %)
            double[] oneMonth = outs[0].zValues.Select(double.Parse).ToArray();
            // 1M: mid ATM 5.1 + BF25 0.2 + RR25 / 2 0.25 = 5.55 %, and 5.1 + 0.2 - 0.25 = 5.05 %
            // for the put.
            Assert.Equal(0.0555, oneMonth[0], 6);
            Assert.Equal(0.051, oneMonth[1], 6);
            Assert.Equal(0.0505, oneMonth[2], 6);
            input.CURVESIDE = "B";
            // On the bid side the 1M ATM is the bid quote, 5.0 %.
            Assert.Equal(0.05, double.Parse(vol.GetSurface(input)[0].zValues[1]), 8);

            // Loads the quotes into the surface by name; the tenor-date and implied-vol calls
            // below read what this stored.
            vol.InputView("USDCNY", vp);
            string d3M = At("USD/CNY", "3M");
            Assert.Equal(d3M, vol.GetSurfaceTennorDate(surface).GetT2("3M").Maturity);
            // At the 3M pillar with delta 0.5, the mid of 5.5 and 5.7 is 5.6 %.
            Assert.Equal(0.056, vol.GetImpliedVol("USDCNY", "USD/CNY", 7.10, 0, 0, DealDirection.Mid, "", 0.5, Today, d3M, "D"), 8);
        }

        [Fact]
        public void TrFuncCalcDateAnswersATenorEachAndTodayWhenEmpty()
        {
            TrFuncImpl func = new TrFuncImpl { IPsSvrDalServer = Server() };
            FuncIn input = new FuncIn { Type = "2", Underlying = "USD", Tenors = new List<string> { "SPOT", "1M" } };
            List<FuncOut> outs = func.CalcDate(input);
            // CalcDate was left empty and comes back as today; outs[1] answers "1M", the second
            // tenor asked.
            Assert.Equal(Today, input.CalcDate);
            Assert.Equal(At("USD", "1M"), outs[1].Maturity);
        }

        [Fact]
        public void TrSwapCurveGetDataAnswersBidOrAskPointsByTheCurveSide()
        {
            TableStore store = new TableStore();
            // Feed bids 10, 20, 30 and asks 12, 24, 36 for 1M, 3M and 6M.
            store.Add("Points", Tenors.Select((t, i) => (object)new Points { Pair = "USDCNY", MaturityShortname = t, Bid = 10 * (i + 1), Ask = 12 * (i + 1), Location = "PINGO", Replicatedupdate = "R" }).ToArray());
            store.Add("DxSwapcurve", new DxSwapcurve { Shortname = "SW_B", Pair = "USDCNY", Curveside = "B", Interpolationmethod = "L" },
                new DxSwapcurve { Shortname = "SW_A", Pair = "USDCNY", Curveside = "A", Interpolationmethod = "O" });
            PointsImpl points = new PointsImpl { IPointsDALServer = store };
            points.Load();
            TrSwapCurveImpl swap = new TrSwapCurveImpl { IPsSvrDalServer = Server(), IPoints = points, IDxSwapcurveDALServer = store, IDxSwapmanualdataDALServer = store };
            swap.Load();
            string[] dates = { At("USDCNY", "3M"), At("USDCNY", "6M") };
            Assert.Equal(new[] { 20m, 30m }, swap.GetData("SW_B", dates).Select(o => o.Points));
            Assert.Equal(36.0, (double)swap.GetData("SW_A", dates)[1].Points, 8);
        }

        [Fact]
        public void TrYieldCurveLoadsBootstrapsOnTheServerAndKeepsCurves()
        {
            TableStore store = new TableStore();
            // Links the internal value "B" with the display name "Bid", the text the curve
            // property below uses as its Curveside.
            store.Add("Adbchoicesvalues", new Adbchoicesvalues { AdbchoicesShortname = "DXPriceField", Internalvalue = "B", Itemdisplayname = "Bid" });
            store.Add("DxYieldcurveProperty", new DxYieldcurveProperty { CurvesShortname = "CNY_D", Currencies = "CNY", Daycount = "A", Discountfactorform = "E", Interpolationmethod = "L", Settlementdate = Today, Curveside = "Bid" });
            for (int i = 0; i < 3; i++)
            {
                // Bid 2.0, 2.2, 2.4 and ask 2.5, 2.7, 2.9 percent, so the 1M mid is 2.25.
                store.Add("DxYieldcurveDatavalues", new DxYieldcurveDatavalues { DatakeysShortname = Tenors[i], Currency = "CNY", Term = Tenors[i], Location = "PINGO", Bid = 2.0m + 0.2m * i, Ask = 2.5m + 0.2m * i });
                // Each instrument starts T+2, which is why the maturity checked below is counted
                // from spot.
                store.Add("DxYieldcurveCurvedata", new DxYieldcurveCurvedata { CurvesShortname = "CNY_D", DatakeysShortname = Tenors[i], Curvetype = "2", Term = Tenors[i], StartDatecov = "T+2" });
            }
            PricingServer server = Server(store);
            TrYieldCurveImpl yc = new TrYieldCurveImpl
            {
                IPsSvrDALServer = server, IAdbChoices = new AdbChoices { IAdbchoicesDALServer = store }, ICalender = new TrFuncImpl { IPsSvrDalServer = server },
                IDxYieldcurvePropertyDALServer = store, IDxYieldcurveDatavaluesDALServer = store, IDxYieldcurveCurvedataDALServer = store
            };
            List<DxYieldcurveCurvedata> data = yc.GetCurvedatas("CNY_D");   // before the load: the rows, not yet quoted
            Assert.Equal(3, data.Count);
            yc.Load();   // Load reads on the thread pool
            // Polls for up to five seconds until the 3M row has a maturity date, reassigning data
            // each time so the assertions read the loaded rows.
            Assert.True(SpinWait.SpinUntil(() => (data = yc.GetCurvedatas("CNY_D"))[1].Maturitydate != null, 5000));

            Assert.Equal(2.2m, data[1].Bid);
            Assert.Equal(2.25m, data[0].Mid);
            Assert.Equal(At("CNY", "3M", int.Parse(At("CNY", "2WD"))), data[1].Maturitydate.Replace("/", ""));   // from spot

            // deposit to the 3M date m (from today, as YieldCurveImpl): exp(-z t) = 1 / (1 + r d / 360), t = d / 365 from spot
            int date = int.Parse(At("CNY", "3M")), d = (DateTime.ParseExact(date + "", "yyyyMMdd", null) - DateTime.ParseExact(At("CNY", "SPOT"), "yyyyMMdd", null)).Days;
            // Worked for d = 91: 0.022 × 91 / 360 = 0.005561, ln(1.005561) ≈ 0.005546, × 365 / 91
            // ≈ 0.02224, so a zero rate of about 2.224 %.
            double z = Math.Log(1 + 0.022 * d / 360) * 365 / d;
            DxYieldcurveProperty curve = yc.GetYieldCurves("CNY_D");
            Assert.Equal(z * 100, yc.GetCurveData(curve, data, new[] { date })[0].ZeroRate, 8);

            // Keeps the curve under its name; the name-based zero, forward and discount lookups
            // after it rely on this.
            Assert.True(yc.InitCurves(curve, data));
            Assert.Equal(z * 100, yc.GetZeroRates("CNY_D", new[] { date })[0], 8);
            Assert.Equal(z * 100, yc.GetForwardRates("CNY_D", new[] { date })[0], 8);   // from spot, the zero rate
            Assert.Equal(Math.Exp(-z * d / 365), yc.GetDiscountFactors("CNY_D", new[] { date })[0], 8);

            data.RemoveRange(1, 2);   // under three instruments the server builds no curve
            Assert.Empty(yc.GetCurveData(curve, data, new[] { date }));
        }

        [Fact]
        public void TrYieldCurveAnswersACreatedCurveFromItsZeroRatesAndAnUnknownOneWithNaN()
        {
            TableStore store = new TableStore();
            TrYieldCurveImpl yc = new TrYieldCurveImpl { IPsSvrDALServer = Server(store), IDxYieldcurvePropertyDALServer = store, IDxYieldcurveCurvedataDALServer = store };
            DxYieldcurveProperty created = new DxYieldcurveProperty { CurvesShortname = "CNY_Z", Currencies = "CNY", Daycount = "A", Discountfactorform = "E", Interpolationmethod = "L", Settlementdate = Today };
            int[] dates = { int.Parse(At("CNY", "1Y")), int.Parse(At("CNY", "2Y")), int.Parse(At("CNY", "3Y")) };
            // Two points are refused and three accepted, matching the three-instrument minimum
            // seen above.
            Assert.False(yc.CreateCurve(created, new[] { dates[0], dates[1] }, new[] { 0.021, 0.023 }));
            Assert.True(yc.CreateCurve(created, dates, new[] { 0.021, 0.023, 0.025 }));

            // percent, as the server answers; exponential, act/365 from today: DF = exp(-z t)
            Assert.Equal(new[] { 2.1, 2.3, 2.5 }, yc.GetZeroRates("CNY_Z", dates).Select(z => Math.Round(z, 10)));
            // Act/365 from today, not from spot, for the 2Y date.
            double t = (DateTime.ParseExact(dates[1] + "", "yyyyMMdd", null) - Day).Days / 365.0;
            Assert.Equal(Math.Exp(-0.023 * t), yc.GetDiscountFactors("CNY_Z", dates)[1], 12);
            Assert.Equal(2.1, yc.GetForwardRates("CNY_Z", dates)[0], 10);   // from today, the zero rate
            // A name that was never created yields NaN instead of an error.
            Assert.True(double.IsNaN(yc.GetZeroRates("CNY_NONE", dates)[0]));
        }
    }
}
