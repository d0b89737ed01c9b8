/*
 * Tests three curve layers against rows put into an in-memory TableStore or passed in directly:
 * the floating-rate service that holds zero curves by tenor, the yield-curve service that builds
 * curves from dates and rates or bootstraps them from quoted instruments, and the static
 * swap-curve functions that report status codes and write results through ref arguments. Each test
 * first loads or creates a curve under a shortname, then checks rates and discount factors against
 * formulas worked by hand. Dates travel as yyyyMMdd integers. Tenor dates come from the USD
 * calendar, so expected values are computed from the same dates the code uses rather than fixed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Option.YieldCurve;
using Brivalin.DX.Common.Stubs;
using Galvefen.Fundation.Common.SwapCurve;
using Galvefen.Model.DX;
using Galvefen.Model.YuKon;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    public class CurveTests
    {
        /// <summary>
        /// Every tenor date and hand-worked expected value derives from this one captured date, so
        /// Cal results and the dates passed to the curves share a base.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Packs a date into the yyyyMMdd integer the curve APIs take, e.g. 1 January 2026 becomes
        /// 20260101.
        /// </summary>
        private static int D(DateTime d)
        {
            return int.Parse(d.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Returns the date a tenor string reaches from today on the USD calendar, so expected
        /// values use the same business-day dates the curve code assigns to its nodes.
        /// </summary>
        private static DateTime Cal(string tenor)
        {
            return new Calender().AdvanceDateSimple("USD", D(Today), tenor, 1);
        }

        [Fact]
        public void FloatingRatesLoadsCurvesAndAnswersRatesAndDiscountFactors()
        {
            // The store stands in for the data-access server: rows added under a table name are
            // what Load reads.
            TableStore store = new TableStore();
            store.Add("Curves", new Curves { CurvesShortname = "CT_USD3M", Currencies = "USD", Interpolationmethod = "L", Discountfactorform = "S", Zcbasis = "0" });
            // Zero rates are in percent: 2, 3 and 4 are checked below as 0.02, 0.03 and 0.04.
            store.Add("CurvesRates", new CurvesRates { CurvesShortname = "CT_USD3M", Tenor = "1M", Zerorate = 2m },
                new CurvesRates { CurvesShortname = "CT_USD3M", Tenor = "3M", Zerorate = 3m },
                new CurvesRates { CurvesShortname = "CT_USD3M", Tenor = "1Y", Zerorate = 4m });
            FloatingRatesImpl fr = new FloatingRatesImpl { ICalender = new Calender(), IFloatingRatesDALServer = store };
            // Load reads the Curves and CurvesRates rows through the store and builds each curve;
            // queries made before it find nothing.
            fr.Load();

            // tenors are business days from today; from the curve's date the floating rate is the zero rate, as a decimal
            Assert.Equal(0.03, fr.GetFloatingRate("CT_USD3M", D(Today), D(Cal("3M"))), 12);
            // simple form, 360 days: DF = 1 / (1 + r t)
            Assert.Equal(1 / (1 + 0.04 * (Cal("1Y") - Today).Days / 360.0), fr.GetDiscountFactor("CT_USD3M", D(Today), D(Cal("1Y"))), 12);

            // The header row, the three node rows and the single loaded curve come back unchanged.
            Assert.Equal("USD", fr.GetCurves("CT_USD3M").Currencies);
            Assert.Equal(3, fr.GetCurvesRates("CT_USD3M").Count);
            Assert.Single(fr.GetAllCurves());

            // a new curve: logarithmic, exponential, 365 days; at a node DF = exp(-r t)
            Curves eur = new Curves { CurvesShortname = "CT_EUR6M", Currencies = "EUR", Interpolationmethod = "O", Discountfactorform = "E", Zcbasis = "5" };
            // InitCurves adds a curve without going through the store; its node rows carry no
            // shortname, and it is queried by the header's shortname.
            Assert.True(fr.InitCurves(eur, new List<CurvesRates> { new CurvesRates { Tenor = "6M", Zerorate = 1m }, new CurvesRates { Tenor = "2Y", Zerorate = 2m } }));
            // The 2Y date is a node, so no interpolation enters: DF = exp(-0.02 * days / 365).
            Assert.Equal(Math.Exp(-0.02 * (Cal("2Y") - Today).Days / 365.0), fr.GetDiscountFactor("CT_EUR6M", D(Today), D(Cal("2Y"))), 12);
            // The count rises to two, so InitCurves added a curve beside the loaded one rather
            // than replacing it.
            Assert.Equal(2, fr.GetAllCurves().Count);

            // An unknown shortname throws a plain Exception rather than returning a value.
            Exception ex = Assert.Throws<Exception>(() => fr.GetFloatingRate("CT_NONE", D(Today), D(Today.AddMonths(3))));
            Assert.StartsWith("GetFloatingRate Failed!", ex.Message);

            // After UnLoad, a second Load rebuilds the store-backed curve from the same rows.
            fr.UnLoad();
            fr.Load();
            Assert.Equal("USD", fr.GetCurves("CT_USD3M").Currencies);
        }

        /// <summary>
        /// Builds a yield-curve header with day count "M", exponential discount form, bid side and
        /// settlement 20260101; tests pick the name and interpolation and change other fields
        /// afterwards.
        /// </summary>
        private static DxYieldcurveProperty Property(string name, string interp)
        {
            return new DxYieldcurveProperty
            {
                CurvesShortname = name, Currencies = "USD", Daycount = "M", Discountfactorform = "E",
                Interpolationmethod = interp, Settlementdate = "20260101", Curveside = "Bid"
            };
        }

        [Fact]
        public void YieldCurveCreateCurveAnswersZeroForwardAndDiscount()
        {
            // No calendar or data-access server is set, because CreateCurve works from the given
            // dates and rates alone.
            YieldCurveImpl yc = new YieldCurveImpl();
            // act/360 from 20260101: t = 1, 2, 3 years at 360, 720, 1080 days
            DateTime s = new DateTime(2026, 1, 1);
            int[] dates = { D(s.AddDays(360)), D(s.AddDays(720)), D(s.AddDays(1080)) };
            // Rates go in as decimals, but GetZeroRates answers in percent: 0.04 at 720 days comes
            // back as 4.0.
            Assert.True(yc.CreateCurve(Property("CT_Z", "L"), dates, new[] { 0.02, 0.04, 0.05 }));

            Assert.Equal(4.0, yc.GetZeroRates("CT_Z", new[] { dates[1] })[0], 10);
            // At t = 3 the exponential form gives DF = exp(-0.05 * 3) = exp(-0.15).
            Assert.Equal(Math.Exp(-0.15), yc.GetDiscountFactors("CT_Z", new[] { dates[2] })[0], 12);
            // exponential forwards: 0.02 to t = 1, then (0.04 * 2 - 0.02 * 1) / 1 = 0.06
            double[] f = yc.GetForwardRates("CT_Z", new[] { dates[0], dates[1] });
            Assert.Equal(0.02, f[0], 12);
            Assert.Equal(0.06, f[1], 12);
            // With only two dates CreateCurve returns false, just as InitCurves does below when
            // only two usable points remain.
            Assert.False(yc.CreateCurve(Property("CT_Z2", "L"), new[] { dates[0], dates[1] }, new[] { 0.02, 0.04 }));
        }

        [Fact]
        public void YieldCurveBootstrapsFromRowsAndRepricesItsDeposit()
        {
            TableStore store = new TableStore();
            DxYieldcurveProperty p = Property("CT_USDBOOT", "L");
            // Day count "A" and the simple form: the checks below use act/360 for the deposit and
            // act/365 for the zero rate.
            p.Daycount = "A";
            p.Discountfactorform = "S";
            store.Add("DxYieldcurveProperty", p);
            // Each row is key, curve type and term: the D rows carry type 2, the S rows type 6.
            string[][] rows = { new[] { "D3M", "2", "3M" }, new[] { "D6M", "2", "6M" }, new[] { "S2Y", "6", "2Y" }, new[] { "S3Y", "6", "3Y" } };
            foreach (string[] r in rows)
            {
                store.Add("DxYieldcurveCurvedata", new DxYieldcurveCurvedata { CurvesShortname = "CT_USDBOOT", DatakeysShortname = r[0], Curvetype = r[1], Term = r[2] });
            }
            // Quotes are in percent; the curve side is "Bid", and the deposit check below uses the
            // bid, 3.0.
            store.Add("DxYieldcurveDatavalues", new DxYieldcurveDatavalues { DatakeysShortname = "D3M", Bid = 3.0m, Ask = 3.2m, Rate = 3.1m },
                new DxYieldcurveDatavalues { DatakeysShortname = "D6M", Bid = 3.3m, Ask = 3.5m, Rate = 3.4m },
                new DxYieldcurveDatavalues { DatakeysShortname = "S2Y", Bid = 3.6m, Ask = 3.8m, Rate = 3.7m },
                new DxYieldcurveDatavalues { DatakeysShortname = "S3Y", Bid = 3.9m, Ask = 4.1m, Rate = 4.0m });
            YieldCurveImpl yc = new YieldCurveImpl
            {
                ICalender = new Calender(), IYieldcurvePropertyDALServer = store,
                IYieldcurveDatavaluesDALServer = store, IYieldcurveCurvedataDALServer = store
            };
            // Load needs the calendar and all three data-access servers set before it runs.
            yc.Load();

            DxYieldcurveProperty curve = yc.GetYieldCurves("CT_USDBOOT");
            List<DxYieldcurveCurvedata> list = yc.GetCurvedatas("CT_USDBOOT");
            // The service hands back the stored instance itself, not a copy.
            Assert.Same(p, curve);
            Assert.Equal(4, list.Count);
            Assert.True(yc.InitCurves(curve, list));
            // InitCurves keeps the list it was given by reference.
            Assert.Same(list, yc.GetCurvedatas("CT_USDBOOT"));

            // the 3M deposit (bid, act/360) from spot: DF(3M) = 1 / (1 + 3% * days / 360)
            DateTime spot = Cal("SPOT"), m3 = Cal("3M");
            // From spot, not today: for 91 days, 1 / (1 + 0.03 * 91 / 360) = 1 / 1.0075833 =
            // 0.992474.
            double df = 1 / (1 + 0.03 * (m3 - spot).Days / 360);
            Assert.Equal(df, yc.GetDiscountFactors("CT_USDBOOT", new[] { D(m3) })[0], 10);
            // simple form, act/365: zero rate in percent
            Assert.Equal((1 / df - 1) / ((m3 - spot).Days / 365.0) * 100, yc.GetZeroRates("CT_USDBOOT", new[] { D(m3) })[0], 8);

            int[] dates = { D(Cal("1Y")), D(Cal("2Y")) };
            // One output per requested date, each with its maturity as a yyyyMMdd string.
            List<YieldCurveOut> outs = yc.GetCurveData(curve, list, dates);
            Assert.Equal(2, outs.Count);
            Assert.Equal(dates[1].ToString(), outs[1].Maturity);

            // without the swaps' quotes only two points are usable
            DxYieldcurveProperty p2 = Property("CT_USDFEW", "L");
            // A copy, so the loaded curve's own list is left unchanged.
            List<DxYieldcurveCurvedata> few = new List<DxYieldcurveCurvedata>(list);
            // The 2Y swap is swapped for a key with no quote row, and the 3Y swap is dropped.
            few[2] = new DxYieldcurveCurvedata { DatakeysShortname = "NONE", Curvetype = "6", Term = "2Y" };
            few.RemoveAt(3);
            Assert.False(yc.InitCurves(p2, few));

            // After a reload, the stored header instance is returned again.
            yc.UnLoad();
            yc.Load();
            Assert.Same(p, yc.GetYieldCurves("CT_USDBOOT"));
        }

        [Theory]
        [InlineData("L", 0.03)]
        // ln DF linear in t: (-0.02 - 0.08) / 2 = -0.05 at t = 1.5
        [InlineData("O", 0.05 / 1.5)]
        // natural spline: M1 = 6 * (0.01 - 0.02) / 4 = -0.015; 0.03 + (0.125 - 0.5) * M1 / 6
        [InlineData("C", 0.03 + 0.375 * 0.015 / 6)]
        public void InterpolationChoice(string interp, double zero)
        {
            YieldCurveImpl yc = new YieldCurveImpl();
            DateTime s = new DateTime(2026, 1, 1);
            string name = "CT_I" + interp;
            Assert.True(yc.CreateCurve(Property(name, interp), new[] { D(s.AddDays(360)), D(s.AddDays(720)), D(s.AddDays(1080)) }, new[] { 0.02, 0.04, 0.05 }));
            // Nodes are 0.02 at t = 1 and 0.04 at t = 2, and 540 days is t = 1.5; expected is
            // times 100 because the zero rate comes back in percent.
            Assert.Equal(zero * 100, yc.GetZeroRates(name, new[] { D(s.AddDays(540)) })[0], 10);
        }

        [Theory]
        [InlineData("Simple", 0.909090909090909)]
        [InlineData("Compound", 0.907029478458050)]
        [InlineData("Exponential", 0.904837418035960)]
        public void DiscountFactorForms(string form, double df)
        {
            // 5% flat, 20260101 to 20280101 is 730 days = 2 years at 365: 1 / 1.1, 1.05^-2, exp(-0.1)
            GalvefenSwapCurve.strCurverData data = new GalvefenSwapCurve.strCurverData { ccy = "USD", InterpolationMethod = "Linear", discountFactorForm = form, dayCount = "365" };
            // FloatingRateSet returns 1 on success; the last argument is the count of rate rows
            // passed.
            Assert.Equal(1, GalvefenSwapCurve.FloatingRateSet("CT_F" + form, ref data, 20260101, new[] { new GalvefenSwapCurve.strRateIn { cTennor = "2Y", dvalue = 5 } }, 1));
            double v = 0;
            // Status 1 on success, with the discount factor written through the ref argument.
            Assert.Equal(1, GalvefenSwapCurve.GetDiscountFactor("CT_F" + form, 20260101, 20280101, ref v));
            Assert.Equal(df, v, 12);
        }

        [Fact]
        public void ForwardBetweenTwoFutureDates()
        {
            GalvefenSwapCurve.strCurverData data = new GalvefenSwapCurve.strCurverData { ccy = "USD", InterpolationMethod = "Linear", discountFactorForm = "Simple", dayCount = "360" };
            GalvefenSwapCurve.strRateIn[] rates = { new GalvefenSwapCurve.strRateIn { cTennor = "6M", dvalue = 3 }, new GalvefenSwapCurve.strRateIn { cTennor = "1Y", dvalue = 4 } };
            // Both rows are given, so the count is 2.
            Assert.Equal(1, GalvefenSwapCurve.FloatingRateSet("CT_FWD", ref data, 20260101, rates, 2));
            double v = 0;
            // 20260701 is 181 days, 20270101 365 days: ((1 + 0.04 * 365 / 360) / (1 + 0.03 * 181 / 360) - 1) * 360 / 184 = 4.909642%
            Assert.Equal(1, GalvefenSwapCurve.GetForwardRate("CT_FWD", 20260701, 20270101, ref v));
            Assert.Equal(4.909642, v, 5);
            // Start after end gives -2; an unknown curve gives -1, as the next line shows.
            Assert.Equal(-2, GalvefenSwapCurve.GetForwardRate("CT_FWD", 20270101, 20260701, ref v));
            Assert.Equal(-1, GalvefenSwapCurve.GetForwardRate("CT_NONE", 20260701, 20270101, ref v));
        }
    }
}
