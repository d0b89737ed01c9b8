/*
 * Prices FX options through FxOptionPricing, built over a pair service loaded from an empty store
 * and an empty vol surface, so market inputs come from the arguments. Vanilla, barrier, touch,
 * digital, American, forward, commodity and quanto prices are checked against hand-worked
 * Garman-Kohlhagen values, parities between paired products, and figures from other methods.
 * Payoff grids are then checked along the spot axis for each valuation date. The last tests cover
 * the solvers for vol and strike and the conventions that turn strikes into labels and deltas, and
 * labels back into strikes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.DX.Common.Stubs;
using Galvefen.Foundation.Common.FxOptionPricing.Engine;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    /// <summary>
    /// FxOptionPricing with every market input given: S 7.10, rd 2.5 %, rf 4.5 %, vol 6 %, 182 days (T = 182 / 365).
    /// </summary>
    public class FxOptionPricingTests
    {
        /// <summary>
        /// The market constants every Args call fills in; T = 182 / 365 = 0.49863.
        /// </summary>
        private const double S = 7.10, Rd = 0.025, Rf = 0.045, Vol = 0.06, T = 182 / 365.0;
        /// <summary>
        /// Trade, mid and expiry dates as yyyyMMdd strings 0, 91 and 182 days from today, so expiry
        /// matches T on act/365.
        /// </summary>
        private static readonly string Trade = DateTime.Today.ToString("yyyyMMdd");
        private static readonly string Mid = DateTime.Today.AddDays(91).ToString("yyyyMMdd");
        private static readonly string Expiry = DateTime.Today.AddDays(182).ToString("yyyyMMdd");

        /// <summary>
        /// A fresh service on each call; the pair service is loaded before use, here from a store
        /// with no rows.
        /// </summary>
        private static FxOptionPricing Pricing()
        {
            TableStore store = new TableStore();
            FxoPair pairs = new FxoPair { IYukonFxoPairDALServer = store, IYukonFxoRefMktDALServer = store };
            pairs.Load();
            return new FxOptionPricing { IFxoPair = pairs, IVolSurface = new VolSurfaceImpl() };
        }

        /// <summary>
        /// Notional is 1,000,000; P is per unit, which is why tests multiply it by the notional.
        /// </summary>
        private static FxArguments Args(string type, double k, OptionType optionType = OptionType.Vanilla)
        {
            return new FxArguments
            {
                Pair = "USD/CNY", TradeDate = Trade, ExpiryDate = Expiry, Type = type, K = k, S = S, rd = Rd, rf = Rf,
                V = Vol, NotionalAmount = 1000000, OptionType = optionType
            };
        }

        /// <summary>
        /// Price per unit from a new service, so no state carries between calls.
        /// </summary>
        private static double P(FxArguments args)
        {
            return Pricing().CalAll(args).P;
        }

        [Theory]
        [InlineData("Call", 0.0531, 0.2866, 0.9882, -1.0147, -0.0594)]
        [InlineData("Put", 0.2214, -0.6912, -2.5574, 2.4470, -0.1941)]
        public void CalAllVanillaMatchesGarmanKohlhagenByHand(string type, double p, double delta, double rhoD, double rhoF, double theta)
        {
            // Strike 7.20 above spot 7.10: out of the money for the call, in the money for the
            // put.
            FxGreeks g = Pricing().CalAll(Args(type, 7.20));
            // d1 = (ln(7.1/7.2) + (0.025 - 0.045 + 0.0018) T) / (0.06 sqrt T) = -0.5443, n(d1) = 0.34405
            Assert.Equal(p, g.P, 4);
            Assert.Equal(delta, g.Delta, 4);
            Assert.Equal(1.1182, g.Gamma, 4);   // exp(-rf T) n(d1) / (S vol sqrt T)
            Assert.Equal(1.68647, g.Vega, 4);   // S exp(-rf T) n(d1) sqrt T
            Assert.Equal(rhoD, g.Rho_d, 3);     // +-K T exp(-rd T) N(+-d2)
            Assert.Equal(rhoF, g.Rho_f, 3);     // -+S T exp(-rf T) N(+-d1)
            // Rho is checked as the sum of the domestic and foreign rhos.
            Assert.Equal(g.Rho_d + g.Rho_f, g.Rho, 6);
            Assert.Equal(theta, g.Theta, 4);    // per year: -S exp(-rf T) n(d1) vol / (2 sqrt T) +- rf S.. -+ rd K..
        }

        [Fact]
        public void CalAllWithoutRdAndCurveAnswersNaNAndListPricesEach()
        {
            FxArguments noRate = Args("Call", 7.20);
            noRate.rd = double.NaN;
            // The list overload answers one result per argument, in order; a failed item does not
            // stop the ones after it.
            List<FxGreeks> all = Pricing().CalAll(new List<FxArguments> { Args("Call", 7.20), noRate, Args("Put", 7.20) });
            Assert.Equal(3, all.Count);
            Assert.Equal(0.0531, all[0].P, 4);
            Assert.True(double.IsNaN(all[1].P));
            // After the call, the argument's own P is NaN too.
            Assert.True(double.IsNaN(noRate.P));
            Assert.Equal(0.2214, all[2].P, 4);
            // put-call parity: C - P = S exp(-rf T) - K exp(-rd T)
            Assert.Equal(S * Math.Exp(-Rf * T) - 7.2 * Math.Exp(-Rd * T), all[0].P - all[2].P, 10);
        }

        [Fact]
        public void ExoticsPriceAndParitiesHold()
        {
            // The call is struck at 7.00 and the put at 7.20, matching the barrier strikes below.
            double vanillaCall = P(Args("Call", 7.00)), vanillaPut = P(Args("Put", 7.20));
            // 7.10 * exp(-0.045 * 0.49863) = 7.10 * 0.977812 = 6.94247.
            double asset = S * Math.Exp(-Rf * T);
            // single barriers, no rebate: knock-in + knock-out = vanilla
            FxArguments a = Args("Call", 7.00, OptionType.BarrierReverseUpIn);
            a.H = 7.30;
            FxArguments b = Args("Call", 7.00, OptionType.BarrierReverseUpOut);
            b.H = 7.30;
            Assert.Equal(vanillaCall, P(a) + P(b), 10);
            a = Args("Put", 7.20, OptionType.BarrierReverseDownIn);
            a.H = 6.95;
            b = Args("Put", 7.20, OptionType.BarrierReverseDownOut);
            b.H = 6.95;
            Assert.Equal(vanillaPut, P(a) + P(b), 10);
            // a rebate, paid at expiry: the knock-out gains at most its discounted amount
            b.Rebate = 0.01;
            double withRebate = P(b);
            // The gain over the no-rebate knock-out lies between 0.0001 and 0.01 * exp(-0.025 * T)
            // = 0.009876.
            Assert.InRange(withRebate - (vanillaPut - P(a)), 0.0001, 0.01 * Math.Exp(-Rd * T));
            // one-touch + no-touch and digital call + put: the spot paid at expiry, S exp(-rf T)
            a = Args("Call", 7.20, OptionType.OneTouch);
            a.H = 7.30;
            b = Args("Call", 7.20, OptionType.NoTouch);
            b.H = 7.30;
            Assert.Equal(asset, P(a) + P(b), 10);
            Assert.Equal(asset, P(Args("Call", 7.20, OptionType.Digital)) + P(Args("Put", 7.20, OptionType.Digital)), 10);
            // double knock-in + double knock-out = vanilla
            a = Args("Call", 7.00, OptionType.DoubleBarrierKnockIn);
            b = Args("Call", 7.00, OptionType.DoubleBarrierKnockOut);
            // Both legs share the same barriers, and the double knock-out price is kept for the
            // KIKO check below.
            a.L = b.L = 6.95;
            a.H = b.H = 7.40;
            double dko = P(b);
            Assert.Equal(vanillaCall, P(a) + dko, 10);
            // KIKO, knock-in at L 6.95, knock-out at H 7.40: the up-and-out less the double knock-out
            // (Monte Carlo, 200000 paths of 250 steps with bridge correction: 0.02294)
            a = Args("Call", 7.00, OptionType.DoubleBarrierDownKnockInUpKnockOut);
            a.L = 6.95;
            a.H = 7.40;
            b = Args("Call", 7.00, OptionType.BarrierReverseUpOut);
            b.H = 7.40;
            // With L 6.95 and H 7.40, the KIKO equals the up-and-out at H less the double
            // knock-out.
            Assert.Equal(P(b) - dko, P(a), 10);
            Assert.Equal(0.0229, P(a), 3);
            // staying between L and H is rarer than not touching H (Crank-Nicolson, 2000 x 2000 steps: 0.53287)
            a = Args("Call", 7.20, OptionType.DoubleTouch);
            a.L = 6.90;
            a.H = 7.30;
            b = Args("Call", 7.20, OptionType.NoTouch);
            b.H = 7.30;
            Assert.Equal(0.533, P(a), 3);
            Assert.True(P(a) < P(b));
        }

        [Fact]
        public void ForwardCommodityAndQuantoVanillasPrice()
        {
            // GarmanKohlhagen prices off the forward: the same figure when F = S exp((rd - rf) T)
            FxArguments gk = Args("Call", 7.20);
            gk.PricingModel = PricingModel.GarmanKohlhagen;
            gk.F = S * Math.Exp((Rd - Rf) * T);
            // S is set far off to show GarmanKohlhagen prices from F, not S.
            gk.S = 9;
            Assert.Equal(0.0531, P(gk), 4);
            // commodity: Black on the futures price, rf set to rd
            FxArguments cmd = Args("Put", 7.20);
            cmd.DealType = DealType.Commodity;
            cmd.F = 7.0;
            cmd.rf = double.NaN;
            // s = vol sqrt T; for the Black put, -d2 = s - d1, so N(s - d1) is N(-d2).
            double s = Vol * Math.Sqrt(T), d1 = (Math.Log(7.0 / 7.2) + s * s / 2) / s;
            double black = Math.Exp(-Rd * T) * (7.2 * Norm(s - d1) - 7.0 * Norm(-d1));
            Assert.Equal(black, P(cmd), 8);
            // The missing rf has been replaced by rd inside the argument itself.
            Assert.Equal(Rd, cmd.rf);
            // quanto paid in EUR at 2 EUR per CNY: uncorrelated and rq = rd it is twice the vanilla; a positive
            // correlation lowers the drift, so the call
            FxArguments q = Args("Call", 7.20);
            q.IsQuanto = true;
            q.QuantoCurrency = "EUR";
            q.rq = Rd;
            q.ExchangeRate = 2;
            q.QuantoV = 0.08;
            q.Correlation = 0;
            // 0.053082 is the vanilla call price to six places.
            Assert.Equal(2 * 0.053082, P(q), 5);
            q.Correlation = 0.5;
            Assert.True(P(q) < 2 * 0.053082);
        }

        private static double Norm(double x)
        {
            // The library's cumulative normal, so the hand-made Black value uses the same function
            // as the engine.
            return Galvefen.Foundation.Utils.MathExHelper.CND(x);
        }

        [Theory]
        [InlineData("cdi", 90, 95, 7.7627)]
        [InlineData("cui", 100, 105, 8.4482)]
        [InlineData("pdi", 110, 95, 11.9752)]
        [InlineData("pui", 90, 105, 1.4653)]
        public void BarrierInMatchesHaugTable(string flag, double k, double h, double expected)
        {
            // Haug, Reiner-Rubinstein table: S 100, T 0.5, r 8 %, b 4 %, vol 25 %, rebate 3
            Assert.Equal(expected, BarrierEngine.Price(flag, 100, k, h, 3, 0.08, 0.04, 0.25, 0.5), 4);
        }

        [Theory]
        [InlineData("Put", 0.08, 0.02, 0.0618)]
        [InlineData("Call", 0.01, 0.08, 0.0564)]
        [InlineData("Call", -0.01, 0.03, 0.0759)]
        public void AmericanIsWorthAtLeastEuropean(string type, double rd, double rf, double tree)
        {
            FxArguments euro = Args(type, 7.10);
            euro.rd = rd;
            euro.rf = rf;
            FxArguments american = Args(type, 7.10);
            american.rd = rd;
            american.rf = rf;
            american.ExType = ExType.American;
            double e = P(euro), am = P(american);
            // Early exercise adds value in each case, including the negative rd one.
            Assert.True(am > e);
            // Barone-Adesi-Whaley against a 4000-step binomial tree; rd <= 0 through the put-call symmetry
            Assert.InRange(am, tree - 0.001, tree + 0.001);
        }

        /// <summary>
        /// Builds a payoff leg with the same market values as Args, under the leg's own field
        /// names.
        /// </summary>
        private static Leg Leg(string type, double k, DealDirection direction, OptionType optionType = OptionType.Vanilla)
        {
            return new Leg
            {
                TradeDate = Trade, ExpireDate = Expiry, CallPutFlag = type, K = k, S = S, rd = Rd, rf = Rf, V = Vol,
                NotionalAmount = 1000000, DealDirection = direction, OptionType = optionType
            };
        }

        /// <summary>
        /// Values are taken on three dates, trade, mid and expiry, over an axis from 6.6 to 7.6.
        /// </summary>
        private static PayoffPo Po(params Leg[] legs)
        {
            return new PayoffPo
            {
                Pair = "USD/CNY", BankClient = "BankBuyClientSell", ExpectDates = new[] { Trade, Mid, Expiry },
                minX = 6.6, maxX = 7.6, Legs = legs.ToList()
            };
        }

        [Fact]
        public void CalPayoffOfVanillaAndTwoLegStrategy()
        {
            FxOptionPricing pricing = Pricing();
            // ValueArray rows are the dates in DateAxis order and columns the XAxis points; row 2
            // is expiry.
            PayoffResult r = pricing.CalPayoff(Po(Leg("Call", 7.20, DealDirection.Buy)));
            double premium = pricing.CalAll(Args("Call", 7.20)).P * 1000000;
            Assert.Equal(new[] { Trade, Mid, Expiry }, r.DateAxis);
            Assert.Equal(PayoffPo.XNum, r.XAxis.Length);
            Assert.Contains(7.20, r.XAxis);
            for (int j = 0; j < r.XAxis.Length; j++)
            {
                // At expiry the long call is worth its intrinsic value less the premium paid,
                // never below -premium.
                Assert.Equal(Math.Max((r.XAxis[j] - 7.20) * 1000000 - premium, -premium), r.ValueArray[2, j], 6);
                Assert.True(r.ValueArray[1, j] >= -premium - 1e-6);
            }
            int atSpot = Array.FindIndex(r.XAxis, x => Math.Abs(x - S) < 1e-9);
            // On the trade date at spot, value equals the premium paid, so the result is zero.
            Assert.Equal(0, r.ValueArray[0, atSpot], 3);

            // call spread: buy 7.10, sell 7.30; at expiry the sum of both legs, flat beyond the strikes
            PayoffResult s = pricing.CalPayoff(Po(Leg("Call", 7.10, DealDirection.Buy), Leg("Call", 7.30, DealDirection.Sell)));
            Assert.Contains(7.10, s.XAxis);
            Assert.Contains(7.30, s.XAxis);
            double net = Pricing().CalAll(Args("Call", 7.10)).P - Pricing().CalAll(Args("Call", 7.30)).P;
            // At 6.6 both calls expire worthless, leaving minus the net premium; at 7.6 the spread
            // pays its full 0.20.
            Assert.Equal(-net * 1000000, s.ValueArray[2, 0], 2);
            Assert.Equal((0.20 - net) * 1000000, s.ValueArray[2, PayoffPo.XNum - 1], 2);

            // A PayoffPo holding only legs, with no pair, dates or axis bounds, gives null.
            Assert.Null(pricing.CalPayoff(new PayoffPo { Legs = new List<Leg> { Leg("Call", 7.2, DealDirection.Buy) } }));
        }

        /// <summary>
        /// At expiry, point j of the axis pays (a x + c) per unit: x - K, K - x, the spot x, or nothing.
        /// </summary>
        [Theory]
        [InlineData(OptionType.BarrierReverseUpOut, "Call", 7.00, 7.30, double.NaN, 50, 1, -7.00)]
        [InlineData(OptionType.BarrierReverseDownIn, "Put", 7.20, 6.95, double.NaN, 0, -1, 7.20)]
        [InlineData(OptionType.DoubleBarrierKnockOut, "Call", 7.10, 7.30, 6.90, 55, 1, -7.10)]
        [InlineData(OptionType.DoubleBarrierKnockIn, "Put", 7.10, 7.30, 6.90, 0, -1, 7.10)]
        [InlineData(OptionType.DoubleBarrierDownKnockInUpKnockOut, "Put", 7.20, 7.40, 6.95, 0, -1, 7.20)]
        [InlineData(OptionType.Digital, "Call", 7.20, double.NaN, double.NaN, 100, 1, 0)]
        [InlineData(OptionType.OneTouch, "Call", 7.20, 7.30, double.NaN, 100, 1, 0)]
        [InlineData(OptionType.NoTouch, "Call", 7.20, 7.30, double.NaN, 0, 1, 0)]
        [InlineData(OptionType.DoubleTouch, "Call", 7.10, 7.30, 6.90, 50, 1, 0)]
        public void CalPayoffOfExotics(OptionType optionType, string type, double k, double h, double l, int j, double a, double c)
        {
            Leg leg = Leg(type, k, DealDirection.Buy, optionType);
            leg.H = h;
            leg.L = l;
            PayoffPo po = Po(leg);
            // NaN bounds leave the axis to the service, and the barrier, or else the strike, still
            // appears on it.
            po.minX = po.maxX = double.NaN;
            PayoffResult r = Pricing().CalPayoff(po);
            FxArguments args = Args(type, k, optionType);
            args.H = h;
            args.L = l;
            double premium = P(args) * 1000000;
            // The buyer's premium from the same arguments, used as the floor and offset below.
            Assert.True(premium > 0);
            Assert.Equal(PayoffPo.XNum, r.XAxis.Length);
            Assert.Equal(3, r.ValueArray.GetLength(0));
            Assert.Contains(double.IsNaN(h) ? k : h, r.XAxis);
            // the buyer loses at most the premium, on every date
            foreach (double v in r.ValueArray)
                Assert.True(v >= -premium - 1e-6 && !double.IsNaN(v));
            // Expiry value at point j is (a x + c) per unit times notional, less the premium.
            Assert.Equal((a * r.XAxis[j] + c) * 1000000 - premium, r.ValueArray[2, j], 4);
        }

        [Theory]
        [InlineData(OptionType.OneTouch, 7.3019, 7.302)]
        [InlineData(OptionType.NoTouch, 7.302, 7.3021)]
        public void TouchPayoffAxisTakesTheBarrierBesideItsNearestPoint(OptionType optionType, double x70, double x71)
        {
            // no strike; H 7.302 lies nearest the axis point 7.30 (6.6 to 7.6 by 0.01)
            Leg leg = Leg("Call", double.NaN, DealDirection.Buy, optionType);
            leg.H = 7.302;
            double[] x = Pricing().CalPayoff(Po(leg)).XAxis;
            // For one-touch the points around the barrier become 7.3019 and 7.302; for no-touch
            // 7.302 and 7.3021.
            Assert.Equal(x70, x[70], 9);
            Assert.Equal(x71, x[71], 9);
        }

        [Fact]
        public void SolversRecoverVolAndStrike()
        {
            FxOptionPricing pricing = Pricing();
            FxArguments a = Args("Call", 7.20);
            a.P = 0.053082;
            a.V = double.NaN;
            Assert.Equal(0.06, pricing.CalImpliedVolatility(a), 4);
            // The solved vol is returned and also written back into the argument's V.
            Assert.Equal(0.06, a.V, 4);

            FxArguments b = Args("Put", double.NaN);
            b.P = pricing.CalAll(Args("Put", 7.20)).P;
            b.F = S * Math.Exp((Rd - Rf) * T);
            // With P and F given and K NaN, the solver returns the strike and writes it into K.
            Assert.Equal(7.20, pricing.CalStrikePriceByPremiumAndVol(b), 6);
            Assert.Equal(7.20, b.K, 6);
        }

        [Fact]
        public void StrikeConventions()
        {
            FxOptionPricing p = Pricing();
            // f = 7.10 * exp(-0.02 * 0.49863) = 7.02955; dns = f * exp(0.06^2 * T / 2) = 7.03586.
            double f = S * Math.Exp((Rd - Rf) * T), dns = f * Math.Exp(Vol * Vol * T / 2);
            Assert.Equal(f, p.CalFwdRate(S, Rd, Rf, Trade, Expiry), 12);
            Assert.Equal(dns, p.CalATMD(S, Rd, Rf, Vol, Trade, Expiry), 12);
            double spot = p.CalDeltaByTenorType("Spot", "Pips", "Call", S, f, Rd, Rf, 7.2, Vol, Trade, Expiry);
            double fwd = p.CalDeltaByTenorType("Fwd", "Pips", "Call", S, f, Rd, Rf, 7.2, Vol, Trade, Expiry);
            Assert.Equal(0.2866, spot, 4);
            // The forward pips delta is the spot one without the exp(-rf T) factor.
            Assert.Equal(spot * Math.Exp(Rf * T), fwd, 12);
            // premium in the foreign currency: K / F N(d2), d2 = -0.58667; the spot one also times exp(-rf T)
            Assert.Equal(0.285469, p.CalDeltaByTenorType("Fwd", "Percent", "Call", S, f, Rd, Rf, 7.2, Vol, Trade, Expiry), 6);
            Assert.Equal(0.279135, p.CalDeltaByTenorType("Spot", "Percent", "Call", S, f, Rd, Rf, 7.2, Vol, Trade, Expiry), 6);

            Assert.Equal("ATMS", p.CalTypebyStrike("Spot", S, "Call", S, Rd, Rf, Vol, Trade, Expiry));
            Assert.Equal("ATMD", p.CalTypebyStrike("DNS", dns, "Put", S, Rd, Rf, Vol, Trade, Expiry));
            Assert.Equal("ATMF", p.CalTypebyStrike("Forward", f, "Call", S, Rd, Rf, Vol, Trade, Expiry));
            // With no tenor type, a call struck at dns is still labelled ATMD.
            Assert.Equal("ATMD", p.CalTypebyStrike(null, dns, "Call", S, Rd, Rf, Vol, Trade, Expiry));
            // This overload gives the distance from f to two decimals, OTM for the call and ITM
            // for the put.
            Assert.Equal("2.00%OTMF", p.CalTypeByStrike(f * 1.02, "Call", f));
            Assert.Equal("2.00%ITMF", p.CalTypeByStrike(f * 1.02, "Put", f));

            Assert.Equal(S, p.CalStrikeByType("ATMS", "Call", S, Rd, Rf, Vol, Trade, Expiry), 12);
            Assert.Equal(f, p.CalStrikeByType("ATMF", "Call", S, Rd, Rf, Vol, Trade, Expiry), 12);
            Assert.Equal(dns, p.CalStrikeByType("DNS", "Call", S, Rd, Rf, Vol, Trade, Expiry), 12);
            // Labels are parsed as a percent of S or f: 2% OTM lifts a call strike, 2% ITM lowers
            // it.
            Assert.Equal(S * 1.02, p.CalStrikeByType("2%OTMS", "Call", S, Rd, Rf, Vol, Trade, Expiry), 12);
            Assert.Equal(f * 0.98, p.CalStrikeByType("2%ITMF", "Call", S, Rd, Rf, Vol, Trade, Expiry), 12);
            Assert.Equal(f * 0.98, p.CalStrikeByType("2%ITMF", "Call", f), 12);

            // 25-delta call strike, and back: the spot delta of that strike is 0.25
            double k25 = p.CalStrikeByType("25D", "Call", S, Rd, Rf, Vol, Trade, Expiry);
            Assert.True(k25 > f);
            Assert.Equal(0.25, p.CalDeltaByTenorType("Spot", "Pips", "Call", S, f, Rd, Rf, k25, Vol, Trade, Expiry), 10);
            // Solving directly for a -0.25 put delta gives the same strike as the "25D" put label.
            double kPut = p.CalStrikeByDelta("Put", f, -0.25, Rf, Vol, Trade, Expiry);
            Assert.Equal(-0.25, p.CalDeltaByTenorType("Spot", "Pips", "Put", S, f, Rd, Rf, kPut, Vol, Trade, Expiry), 10);
            Assert.Equal(kPut, p.CalStrikeByType("25D", "Put", S, Rd, Rf, Vol, Trade, Expiry), 10);
        }
    }
}
