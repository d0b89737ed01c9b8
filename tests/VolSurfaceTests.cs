/*
 * Tests VolSurfaceImpl over a TableStore holding four surfaces, flat deposit curves and a spot
 * feed. Surface builds a smile surface, a Vanna-Volga surface, a manually calibrated one and a
 * two-tenor one, then loads pairs, rates and the surface in that order, since the surface takes
 * the first two as dependencies. The tests read pillar vols under each sticky rule, interpolation
 * across tenors with and without weights, lookups by pair, batch and per-tenor outputs, tenor
 * dates and 10-delta strike bounds. Later tests check that InputView replaces a single surface and
 * that FxOptionPricing built on the surface fills market data and solves a strike back from a
 * premium. Fwd and AtmK rebuild the forward and ATM strike by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Option.Func;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.DX.Common.Stubs;
using Galvefen.Foundation.Common.FxOptionPricing.Math;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DX;
using Galvefen.Model.YuKon;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    /// <summary>
    /// USD/CNY surface, spot 7.09 / 7.11, flat curves CNY 2 % (rd) and USD 4 % (rf); per tenor ATM, RR25 0.5,
    /// BF25 0.3, RR10 1.0, BF10 0.9 (vol %, bid / ask 0.1 around): 25-delta call = ATM + 0.55, put = ATM + 0.05;
    /// 10-delta call = ATM + 1.4, put = ATM + 0.4; ATM 6, 7, 8, 9 % at 1M, 3M, 6M, 1Y.
    /// </summary>
    public class VolSurfaceTests
    {
        /// <summary>
        /// S is the mid of the 7.09 / 7.11 feed and pair quote.
        /// </summary>
        private const string Pair = "USD/CNY", Vs = "VS_USDCNY";
        private const double S = 7.10, Rd = 0.02, Rf = 0.04;
        private static readonly string[] Tenors = { "1M", "3M", "6M", "1Y" };
        private static readonly string Today = DateTime.Today.ToString("yyyyMMdd");

        /// <summary>
        /// The calendar date of a tenor for the pair, counted from today.
        /// </summary>
        private static string Date(string tenor)
        {
            return new Calender().AdvanceDateSimple(Pair, int.Parse(Today), tenor, 1).ToString("yyyyMMdd");
        }

        /// <summary>
        /// Act/365 year fraction from today, used for forwards, strikes and deltas.
        /// </summary>
        private static double Years(string date)
        {
            return (DateTime.ParseExact(date, "yyyyMMdd", null) - DateTime.Today).Days / 365.0;
        }

        /// <summary>
        /// Adds the pair-to-surface link, the surface row and tenors × 5 quotes. Ids are id + i × 5
        /// + j, so offsets 0, 100, 200 and 300 keep the four surfaces apart. The bid is 0.1 below
        /// the value and the ask 0.1 above, with ATM 6 + i + shift; e.g. 3M ATM with no shift has
        /// bid 6.9, ask 7.1, mid 7.0.
        /// </summary>
        private static void AddSurface(TableStore store, string name, string pair, int id, string smile, string manual, int tenors, double shift = 0)
        {
            store.Add("FxoPair", new Galvefen.Model.DX.FxoPair { Pair = pair, Volatilitycurve = name });
            store.Add("DxVolsurface", new DxVolsurface { VolsurfaceShortname = name, Pair = pair, Ccy1depocurve = "VS_USD", Ccy2depocurve = "VS_CNY", Smileinterpolation = smile, Ismanualcalibration = manual });
            // Index 0 is not read, because the ATM value comes from the tenor.
            double[] quotes = { 0, 0.5, 0.3, 1.0, 0.9 };
            for (int i = 0; i < tenors; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    decimal q = (decimal)((j == 0 ? 6 + i + shift : quotes[j]) - 0.1), vid = id + i * 5 + j;
                    store.Add("DxVolsurfaceimpliedv", new DxVolsurfaceimpliedv { VolsurfaceShortname = name, MaturityclassesShortname = Tenors[i], Priceterm = "abcde".Substring(j, 1), VolatilitiesId = vid });
                    store.Add("DxVolatilitiesrates", new DxVolatilitiesrates { VolatilitiesId = vid, Bid = q, Ask = q + 0.2m, Bid2 = q.ToString(), Ask2 = (q + 0.2m).ToString() });
                }
            }
        }

        /// <summary>
        /// VS_MAN gets one manual row, 3M ATM 7.4 / 7.6, and VS_TWO has only 1M and 3M; the CNY and
        /// USD curves are flat at 2 and 4.
        /// </summary>
        private static VolSurfaceImpl Surface(out TableStore store)
        {
            store = new TableStore();
            AddSurface(store, Vs, Pair, 0, "S", "N", 4);
            AddSurface(store, "VS_VV", "EUR/CNY", 100, "V", "N", 4);
            AddSurface(store, "VS_MAN", "GBP/CNY", 200, "S", "Y", 4);
            AddSurface(store, "VS_TWO", "JPY/CNY", 300, "S", "N", 2);
            store.Add("DxVolsurfacemanualdata", new DxVolsurfacemanualdata { VolsurfaceShortname = "VS_MAN", MaturityclassesShortname = "3M", Priceterm = "a", Bid = 7.4m, Ask = 7.6m });
            store.Add("Curves", new Curves { CurvesShortname = "VS_CNY", Currencies = "CNY", Interpolationmethod = "L", Discountfactorform = "E", Zcbasis = "5" },
                new Curves { CurvesShortname = "VS_USD", Currencies = "USD", Interpolationmethod = "L", Discountfactorform = "E", Zcbasis = "5" });
            foreach (string t in new[] { "1M", "1Y", "5Y" })
                store.Add("CurvesRates", new CurvesRates { CurvesShortname = "VS_CNY", Tenor = t, Zerorate = 2m }, new CurvesRates { CurvesShortname = "VS_USD", Tenor = t, Zerorate = 4m });
            store.Add("Pairquotes", new Pairquotes { Pair = Pair, Location = "PINGO", Quotetype = "R", Spotbid = 7.09m, Spotask = 7.11m });
            Brivalin.DX.Common.Option.FxoPair pairs = new Brivalin.DX.Common.Option.FxoPair { IYukonFxoPairDALServer = store, IYukonFxoRefMktDALServer = store };
            pairs.Load();
            FloatingRatesImpl rates = new FloatingRatesImpl { ICalender = new Calender(), IFloatingRatesDALServer = store };
            rates.Load();
            PriceFeed feed = new PriceFeed();
            feed.SetPrice(Pair, 7.09m, 7.11m);
            VolSurfaceImpl surface = new VolSurfaceImpl { IFxoPair = pairs, IVolsurfaceviewDALServer = store, FloatingRates = rates, Calender = new Calender(), Price = feed };
            surface.Load();
            return surface;
        }

        /// <summary>
        /// Mid, call side, spot 7.10 and flat rd and rf; x is a strike or a delta, depending on the
        /// rule.
        /// </summary>
        private static double Vol(VolSurfaceImpl s, string name, double x, string tenor, string rule)
        {
            return s.GetImpliedVol(name, Pair, S, Rd, Rf, DealDirection.Mid, "Call", x, Today, Date(tenor), rule);
        }

        // F = S exp((rd - rf) t), DNS ATM strike F exp(v^2 t / 2), 25-delta call strike (spot delta) by hand
        private static double Fwd(string tenor)
        {
            // E.g. with about 0.25 years to 3M: 7.10 × exp(-0.02 × 0.25) ≈ 7.0646.
            return S * Math.Exp((Rd - Rf) * Years(Date(tenor)));
        }

        private static double AtmK(string tenor, double v)
        {
            return Fwd(tenor) * Math.Exp(v * v * Years(Date(tenor)) / 2);
        }

        [Fact]
        public void LoadVolSurfaceServesSurfacesAndManualOrMarketRows()
        {
            VolSurfaceImpl s = Surface(out _);
            // Four surfaces were added; an unknown pair answers null, and no weight rows were
            // stored.
            Assert.Equal(4, s.GetAllVolsurface().Count);
            Assert.Equal("VS_CNY", s.GetVolsurfaceByShortname(Vs).Ccy2depocurve);
            Assert.Equal("VS_MAN", s.GetVolsurfaceByPair("GBP/CNY").VolsurfaceShortname);
            Assert.Null(s.GetVolsurfaceByPair("AUD/CNY"));
            Assert.Empty(s.GetVolsurfacewfs(Vs));
            // market: one row a quote, from Bid2 / Ask2; manual calibration: the manual rows only
            List<DxVolsurfacemanualdata> market = s.GetVolsurfacemanualdata(Vs);
            // Four tenors × five price terms.
            Assert.Equal(20, market.Count);
            // The 3M ATM bid is 7.0 - 0.1.
            Assert.Equal(6.9m, market.Single(r => r.MaturityclassesShortname == "3M" && r.Priceterm == "a").Bid);
            Assert.Equal(7.6m, s.GetVolsurfacemanualdata("VS_MAN").Single().Ask);
            // Unloading and reloading rebuilds the same four surfaces.
            s.UnLoad();
            s.Load();
            Assert.Equal(4, s.GetAllVolsurface().Count);
        }

        [Fact]
        public void GetImpliedVolGivesQuotesAtPillarsUnderEveryStickyRule()
        {
            VolSurfaceImpl s = Surface(out _);
            // 3M ATM is 7 %; the 25-delta call is 7 + 0.55 and the put 7 + 0.05. Under "S" x is a
            // strike, under "D" a delta, under "A" strike over forward, and under "C" and "P"
            // signed deltas.
            double atm = AtmK("3M", 0.07);
            Assert.Equal(0.07, Vol(s, Vs, atm, "3M", "S"), 9);
            Assert.Equal(0.07, Vol(s, Vs, 0.5, "3M", "D"), 9);
            Assert.Equal(0.07, Vol(s, Vs, atm / Fwd("3M"), "3M", "A"), 9);
            Assert.Equal(0.0755, Vol(s, Vs, 0.25, "3M", "C"), 9);
            Assert.Equal(0.0705, Vol(s, Vs, -0.25, "3M", "P"), 9);
            // 25-delta call strike: spot delta exp(-rf t) N(d1) = 0.25, d1 from the forward
            double t = Years(Date("3M")), sq = 0.0755 * Math.Sqrt(t);
            double k25 = Fwd("3M") * Math.Exp(-sq * NormalDist.Inverse(0.25 * Math.Exp(Rf * t)) + sq * sq / 2);
            Assert.Equal(0.0755, Vol(s, Vs, k25, "3M", "S"), 9);
            // Vanna-Volga meets the 25-delta pillars and ATM too; the wings are steeper than ATM
            Assert.Equal(0.0755, Vol(s, "VS_VV", k25, "3M", "S"), 9);
            Assert.Equal(0.07, Vol(s, "VS_VV", atm, "3M", "S"), 9);
            Assert.True(Vol(s, "VS_VV", atm * 1.05, "3M", "S") > 0.0755);
            // the spline is flat beyond the 10-delta wings
            Assert.Equal(0.084, Vol(s, Vs, atm * 1.5, "3M", "S"), 9);
            Assert.Equal(0.074, Vol(s, Vs, atm * 0.6, "3M", "S"), 9);
            // manual data (3M ATM 7.5) overrides the market quote
            Assert.Equal(0.075, Vol(s, "VS_MAN", 0.5, "3M", "D"), 9);
        }

        [Fact]
        public void TermInterpolationLiesBetweenTenorsAndIsFlatBeyond()
        {
            VolSurfaceImpl s = Surface(out _);
            // The date halfway, in calendar days, between the 3M and 6M dates.
            string mid = DateTime.Today.AddDays(((DateTime.ParseExact(Date("3M"), "yyyyMMdd", null) - DateTime.Today).Days + (DateTime.ParseExact(Date("6M"), "yyyyMMdd", null) - DateTime.Today).Days) / 2).ToString("yyyyMMdd");
            double v = s.GetImpliedVol(Vs, Pair, S, Rd, Rf, DealDirection.Mid, "Call", 0.5, Today, mid, "D");
            Assert.InRange(v, 0.0701, 0.0799);
            // total variance linear in weighted days: v^2 w = 0.07^2 w3 + (0.08^2 w6 - 0.07^2 w3) (w - w3) / (w6 - w3)
            Func<double, double, double, double> tv = (w3, w6, wm) => Math.Sqrt((0.0049 * w3 + (0.0064 * w6 - 0.0049 * w3) * (wm - w3) / (w6 - w3)) / wm);
            // no weights applied: business days
            Func<string, int> w = d => Enumerable.Range(1, (DateTime.ParseExact(d, "yyyyMMdd", null) - DateTime.Today).Days)
                .Count(i => DateTime.Today.AddDays(i).DayOfWeek != DayOfWeek.Saturday && DateTime.Today.AddDays(i).DayOfWeek != DayOfWeek.Sunday);
            Assert.Equal(tv(w(Date("3M")), w(Date("6M")), w(mid)), v, 9);
            // 2Y is past the last tenor, so the vol stays at the 1Y ATM, 9 %.
            Assert.Equal(0.09, s.GetImpliedVol(Vs, Pair, S, Rd, Rf, DealDirection.Mid, "Call", 0.5, Today, Date("2Y"), "D"), 9);
            // weights applied, every day 1: calendar days; then the mid date weighs 10 (its own weight), 9 more from it on
            DxVolsurface dx = s.GetVolsurfaceByShortname(Vs);
            // Changes the loaded surface object in place; the assertion after it shows the surface
            // reads these fields on each call.
            dx.Applyweight = "Y";
            dx.Weekendwf = "1";
            double c3 = Years(Date("3M")) * 365, c6 = Years(Date("6M")) * 365, cm = Years(mid) * 365;
            Assert.Equal(tv(c3, c6, cm), s.GetImpliedVol(Vs, Pair, S, Rd, Rf, DealDirection.Mid, "Call", 0.5, Today, mid, "D"), 9);
            s.InputView(Vs, new VolsurfaceParams { VolsurfaceWfs = new List<DxVolsurfacewf> { new DxVolsurfacewf { VolsurfaceShortname = Vs, Maturitydate = mid, Weightfactor = "10" } } });
            Assert.Equal(tv(c3, c6 + 9, cm + 9), s.GetImpliedVol(Vs, Pair, S, Rd, Rf, DealDirection.Mid, "Call", 0.5, Today, mid, "D"), 9);
        }

        [Fact]
        public void GetImpliedVolByPairTakesRatesFromCurvesAndSpotFromFeed()
        {
            VolSurfaceImpl s = Surface(out _);
            double k = AtmK("6M", 0.08);
            // NaN spot and rates make the lookup fill them; the result equals the explicit call at
            // 7.10, 2 % and 4 %.
            double v = s.GetImpliedVolByPair(Pair, DealDirection.Mid, "Call", double.NaN, double.NaN, double.NaN, k, Today, Date("6M"), "S");
            Assert.Equal(0.08, v, 6);
            Assert.Equal(Vol(s, Vs, k, "6M", "S"), v, 9);
        }

        [Fact]
        public void BatchSurfaceAndGetSurfaceAnswerOneRowATenor()
        {
            VolSurfaceImpl s = Surface(out TableStore store);
            double[] xs = { 6.8, 7.0, 7.2 };
            ArrayVolatility a = new ArrayVolatility();
            VolSurfaceInput input = new VolSurfaceInput { shortName = Vs, pair = Pair, S = double.NaN, dealDirection = DealDirection.Mid, CallPutFlag = "Call", interpolation = Brivalin.DX.Common.Option.Model.InterpolationMethod.CubicSpline, stickyRule = "S", xAxis = xs };
            // Zero means success; valueArray is strikes × tenors, so [1, 2] is strike 7.0 at 6M.
            Assert.Equal(0, s.GetBatchImpliedVolSurface(a, input));
            Assert.Equal(Tenors, a.yDateAxis.Select(t => t.name));
            Assert.Equal(new[] { 3, 4 }, new[] { a.valueArray.GetLength(0), a.valueArray.GetLength(1) });
            Assert.Equal(Vol(s, Vs, 7.0, "6M", "S"), a.valueArray[1, 2], 9);
            input.shortName = "VS_TWO";
            // The test expects -1 both for the two-tenor surface and for Vanna-Volga under rule
            // "D".
            Assert.Equal(-1, s.GetBatchImpliedVolSurface(a, input));
            input.shortName = Vs;
            input.interpolation = Brivalin.DX.Common.Option.Model.InterpolationMethod.VannaVolga;
            input.stickyRule = "D";
            Assert.Equal(-1, s.GetBatchImpliedVolSurface(a, input));

            // Surfaces come back in insertion order: 0 VS_USDCNY, 1 VS_VV, 3 VS_TWO.
            VolsurfaceParams vp = store.SelectAllSurfaceParams().Body;
            VolSurfIn si = new VolSurfIn { DxVolsurface = vp.Volsurface[0], ImpliedvList = vp.VolsurfaceImpliedvs, RatesList = vp.VolatilitiesRates, StickyRule = "S", xAxis = xs, CallPutFlag = "Call", DealDirection = DealDirection.Mid, SpotRate = S };
            List<VolSurfOut> rows = s.GetSurface(si);
            Assert.Equal(Tenors, rows.Select(r => r.Tenor));
            Assert.True(rows[0].Days < rows[1].Days);
            // The per-tenor text equals the batch value for strike 7.2 at 1Y.
            Assert.Equal(a.valueArray[2, 3].ToString(), rows[3].zValues[2]);
            si.DxVolsurface = vp.Volsurface[3];
            // The two-tenor surface and Vanna-Volga under "D" give no rows here, as in the batch
            // call.
            Assert.Empty(s.GetSurface(si));
            si.DxVolsurface = vp.Volsurface[1];
            si.StickyRule = "D";
            Assert.Empty(s.GetSurface(si));
        }

        [Fact]
        public void SurfaceTenorDatesAreTheCalendarDatesOfItsOwnTenors()
        {
            VolSurfaceImpl s = Surface(out _);
            BidirectionalMapping<string, FuncOut> dates = s.GetSurfaceTennorDate(s.GetVolsurfaceByShortname(Vs));
            Assert.Equal(Tenors.Select(Date), Tenors.Select(t => dates.GetT2(t).Maturity));
            Assert.Equal(2, s.GetSurfaceTennorDate(s.GetVolsurfaceByShortname("VS_TWO")).Count);
        }

        [Fact]
        public void MinMaxStrikesAreThe10DeltaStrikesOfTheShortestTenor()
        {
            VolSurfaceImpl s = Surface(out _);
            // The 1M ATM is 6 %, so the 10-delta put is 6.4 % and the call 7.4 %; each strike must
            // give spot delta ∓0.10.
            Assert.Equal(0, s.GetMinMaxStrikePrice(Vs, Pair, S, out double minK, out double maxK));
            // spot delta at the strike: 10-delta put (vol 6.4 %) and call (7.4 %) of 1M
            double t = Years(Date("1M"));
            Func<double, double, double> d1 = (k, v) => (Math.Log(S / k) + (Rd - Rf + v * v / 2) * t) / (v * Math.Sqrt(t));
            Assert.Equal(-0.10, -Math.Exp(-Rf * t) * NormalDist.Cdf(-d1(minK, 0.064)), 9);
            Assert.Equal(0.10, Math.Exp(-Rf * t) * NormalDist.Cdf(d1(maxK, 0.074)), 9);
        }

        [Fact]
        public void InputViewReplacesOneSurface()
        {
            VolSurfaceImpl s = Surface(out _);
            TableStore other = new TableStore();
            // Shift 1 moves ATM to 7, 8, 9, 10 %, so 3M now reads 8 %, while VS_MAN keeps its 7.5.
            AddSurface(other, Vs, Pair, 0, "S", "N", 4, 1);
            s.InputView(Vs, other.SelectAllSurfaceParams().Body);
            Assert.Equal(0.08, Vol(s, Vs, 0.5, "3M", "D"), 9);
            Assert.Equal(0.075, Vol(s, "VS_MAN", 0.5, "3M", "D"), 9);
        }

        [Fact]
        public void CalAllFillsMarketDataAndStrikeComesBackFromPremium()
        {
            VolSurfaceImpl s = Surface(out TableStore store);
            PairQuotesImpl quotes = new PairQuotesImpl { IPairquotesDALServer = store };
            quotes.Load();
            FxOptionPricing p = new FxOptionPricing { IFxoPair = s.IFxoPair, IVolSurface = s, IFloatingRates = s.FloatingRates, IPairQuotes = quotes };
            FxArguments a = new FxArguments { Pair = Pair, TradeDate = Today, ExpiryDate = Date("3M"), Type = "Call", K = 7.0, NotionalAmount = 1000000, DealDirection = DealDirection.Mid };
            // Only the pair, dates, strike and notional are given; CalAll fills S, rd, rf and V on
            // a itself.
            double premium = p.CalAll(a).P;
            // bank buys / client sells a call at mid: the offer; rd, rf from the CNY / USD curves; V from the surface
            Assert.Equal(7.11, a.S, 12);
            Assert.Equal(Rd, a.rd, 9);
            Assert.Equal(Rf, a.rf, 9);
            Assert.Equal(s.GetImpliedVol(Vs, Pair, 7.11, a.rd, a.rf, DealDirection.Mid, "Call", 7.0, Today, Date("3M"), "S"), a.V, 12);
            // Feeding the filled values back reproduces the premium, so filling and pricing agree.
            FxArguments given = new FxArguments { Pair = Pair, TradeDate = Today, ExpiryDate = Date("3M"), Type = "Call", K = 7.0, NotionalAmount = 1000000, S = a.S, rd = a.rd, rf = a.rf, V = a.V };
            Assert.Equal(premium, p.CalAll(given).P, 12);
            given.K = double.NaN;
            given.V = double.NaN;
            given.P = premium;
            // With K and V NaN and P set, the strike is solved back to 7.0 within six places.
            p.CalStrikePriceByPremium(given);
            Assert.Equal(7.0, given.K, 6);
            // UnLoad, then Load: the lookups are there again
            p.UnLoad();
            p.Load();
            Assert.Equal(premium, p.CalAll(new FxArguments { Pair = Pair, TradeDate = Today, ExpiryDate = Date("3M"), Type = "Call", K = 7.0, NotionalAmount = 1000000, DealDirection = DealDirection.Mid }).P, 12);
        }
    }
}
