/*
 * Tests IrOptionPricing on swaps, swaptions, caps and floors. Wire loads the zero curves into
 * FloatingRatesImpl and the vol cube rows into the pricer from one TableStore, then calls
 * LoadConfig. The helpers rebuild each expected figure by hand from the same curves: DF gives
 * discount factors, Tau act/365 year fractions, Annuity accrual-weighted discount sums and Black
 * an undiscounted Black price. Each test calls Wire first, because Wire sets the rates field that
 * DF reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.IrOption;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Stubs;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DX;
using Galvefen.Model.YuKon;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    public class IrOptionPricingTests
    {
        /// <summary>
        /// Read once when the class is first used, so every helper and test in a run dates from the
        /// same day.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;
        private static readonly Calender Calendar = new Calender();
        /// <summary>
        /// Set by Wire; DF dereferences it, so DF cannot be used before Wire has run.
        /// </summary>
        private FloatingRatesImpl rates;

        /// <summary>
        /// For example, 5 June 2025 becomes 20250605.
        /// </summary>
        private static int D(DateTime d)
        {
            return int.Parse(d.ToString("yyyyMMdd"));
        }

        private static DateTime Add(DateTime d, string tenor)
        {
            return Calendar.AdvanceDateSimple("USD", D(d), tenor, 1);
        }

        private double DF(string curve, DateTime d)
        {
            // The discount factor runs from today, not from spot, to d.
            return rates.GetDiscountFactor(curve, D(Today), D(d));
        }

        // zero curves IRO_USD and IRO_EUR (exponential, act/365); swaption cubes IRO_SWPT and IRO_SWPT2 (OTM rows out of strike order,
        // none at ATM in IRO_SWPT2): vols by expiry and strike offset, equal for both terms; cap surface IRO_CAP: 25% at 2%,
        // 21% at 4%, 17% at 10%, whatever the maturity
        private IrOptionPricing Wire()
        {
            TableStore store = new TableStore();
            store.Add("Curves", new Curves { CurvesShortname = "IRO_USD", Currencies = "USD", Interpolationmethod = "L", Discountfactorform = "E", Zcbasis = "5" },
                new Curves { CurvesShortname = "IRO_EUR", Currencies = "EUR", Interpolationmethod = "L", Discountfactorform = "E", Zcbasis = "5" });
            store.Add("CurvesRates", new CurvesRates { CurvesShortname = "IRO_USD", Tenor = "1Y", Zerorate = 3m },
                new CurvesRates { CurvesShortname = "IRO_USD", Tenor = "5Y", Zerorate = 4m }, new CurvesRates { CurvesShortname = "IRO_USD", Tenor = "10Y", Zerorate = 4.5m },
                new CurvesRates { CurvesShortname = "IRO_EUR", Tenor = "1Y", Zerorate = 2m }, new CurvesRates { CurvesShortname = "IRO_EUR", Tenor = "10Y", Zerorate = 2.5m });
            // Only IRO_SWPT and IRO_CAP get Irvolcube rows, yet the test at 570 still prices off
            // IRO_SWPT2.
            store.Add("Irvolcube", new Irvolcube { VolcubeShortname = "IRO_SWPT", Currency = "USD" }, new Irvolcube { VolcubeShortname = "IRO_CAP", Currency = "USD" });
            foreach (string cube in new[] { "IRO_SWPT", "IRO_SWPT2" })
                foreach (string term in new[] { "2Y", "5Y" })
                {
                    // ATM vols fall with expiry, from 30% at 1Y to 26% at 2Y; they are the same
                    // for both terms.
                    store.Add("Irvolcubeatmswapmnuldata", new Irvolcubeatmswapmnuldata { VolcubeShortname = cube, Tenor = "1Y", Term = term, Volatility = 0.30m },
                        new Irvolcubeatmswapmnuldata { VolcubeShortname = cube, Tenor = "2Y", Term = term, Volatility = 0.26m });
                    foreach (string expiry in new[] { "1Y", "2Y" })
                    {
                        store.Add("Irvolcubeotmswapmnuldata", new Irvolcubeotmswapmnuldata { VolcubeShortname = cube, Termxtenor = term + "X" + expiry, Rate = "50bps", Volatility = 0.22m },
                            new Irvolcubeotmswapmnuldata { VolcubeShortname = cube, Termxtenor = term + "X" + expiry, Rate = "-50bps", Volatility = 0.35m });
                        // This 99% row appears only in IRO_SWPT, and the test at 564 expects 26%
                        // at ATM, so the ATM quote comes from the ATM table rather than from this
                        // row.
                        if (cube == "IRO_SWPT")
                            store.Add("Irvolcubeotmswapmnuldata", new Irvolcubeotmswapmnuldata { VolcubeShortname = cube, Termxtenor = term + "X" + expiry, Rate = "ATM", Volatility = 0.99m });
                    }
                }
            // Strikes are given in percent and the cap tenors use the "Yr" suffix; the 0% row adds
            // a 23% point below 2%.
            foreach (string tenor in new[] { "1Yr", "5Yr" })
                store.Add("Irvolcubecapvolmnuldata", new Irvolcubecapvolmnuldata { VolcubeShortname = "IRO_CAP", Tenor = tenor, Rate = "0", Volatility = 0.23m },
                    new Irvolcubecapvolmnuldata { VolcubeShortname = "IRO_CAP", Tenor = tenor, Rate = "2", Volatility = 0.25m },
                    new Irvolcubecapvolmnuldata { VolcubeShortname = "IRO_CAP", Tenor = tenor, Rate = "4", Volatility = 0.21m },
                    new Irvolcubecapvolmnuldata { VolcubeShortname = "IRO_CAP", Tenor = tenor, Rate = "10", Volatility = 0.17m });
            rates = new FloatingRatesImpl { ICalender = Calendar, IFloatingRatesDALServer = store };
            rates.Load();
            IrOptionPricing pricing = new IrOptionPricing
            {
                IrvolcubeDALServer = store, IrvolcubeatmswapmnuldataDALServer = store, IrvolcubeotmswapmnuldataDALServer = store,
                IrvolcubecapvolmnuldataDALServer = store, Calender = Calendar, FloatingRates = rates
            };
            // LoadConfig runs after every table source has been assigned, since it reads the cube
            // tables.
            pricing.LoadConfig();
            return pricing;
        }

        // pay fixed (leg 1) against receive floating (leg 2), both on IRO_USD, from spot for 3 years
        private static IrArgument Irs(int payFreq, double coupon, int quoteTarget)
        {
            // The swap starts at spot, two business days after today on the USD calendar.
            DateTime eff = Add(Today, "SPOT");
            return new IrArgument
            {
                Type = "IRS", QuoteTarget = quoteTarget, Fee = 100, Leg1Ccy = "USD", Leg2Ccy = "USD",
                Leg1Effective = D(eff).ToString(), Leg1Maturity = D(Add(eff, "3Y")).ToString(),
                Leg1Notional = 1e6, Leg1RP = "pay", Leg1Coupon = coupon, Leg1PayFreq = payFreq, Leg1DfCurve = "IRO_USD", Leg1FwdCurve = "IRO_USD",
                Leg2Type = 0, Leg2RP = "receive", Leg2PayFreq = payFreq, Leg2Notional = 1e6, Leg2DfCurve = "IRO_USD", Leg2FwdCurve = "IRO_USD"
            };
        }

        // the payment dates of a deal from eff: every 12 / payFreq months, modified following
        private static List<DateTime> Dates(DateTime eff, int n, int payFreq)
        {
            // Each date is counted from eff, not from the date before it, so rolls do not build
            // up: with payFreq 4 the dates are eff + 3M, 6M, 9M and so on.
            return Enumerable.Range(1, n).Select(i => Add(eff, i * 12 / payFreq + "M")).ToList();
        }

        private static double Tau(DateTime a, DateTime b)
        {
            return (b - a).Days / 365.0;
        }

        private double Annuity(string curve, DateTime eff, List<DateTime> dates)
        {
            // The sum of tau_i × DF(d_i), where each accrual runs from the date before, starting
            // at eff.
            double a = 0;
            DateTime prev = eff;
            foreach (DateTime d in dates)
            {
                a += Tau(prev, d) * DF(curve, d);
                prev = d;
            }
            return a;
        }

        private static double Black(bool call, double f, double k, double vol, double t)
        {
            // w = 1 gives f N(d1) - k N(d2) for a call, w = -1 the put; there is no discounting
            // here, so callers multiply by an annuity or a discount factor.
            double w = call ? 1 : -1, sd = vol * Math.Sqrt(t), d1 = Math.Log(f / k) / sd + sd / 2;
            return w * (f * MathExHelper.CND(w * d1) - k * MathExHelper.CND(w * (d1 - sd)));
        }

        [Fact]
        public void IrsCashFlowsNpvAndParSolve()
        {
            IrOptionPricing pricing = Wire();
            // QuoteTarget 0 prices the 3.5% coupon as given.
            IrArgument args = Irs(1, 0.035, 0);
            DateTime eff = Add(Today, "SPOT");
            List<DateTime> dates = Dates(eff, 3, 1);
            IrResult r = pricing.Cal(args);

            Assert.Equal(dates.Select(D), r.CashFlows.Select(c => int.Parse(c.PayDate)));
            // Leg 1 pays, so its first fixed payment is negative: notional × coupon × first
            // accrual.
            Assert.Equal(-1e6 * 0.035 * Tau(eff, dates[0]), r.CashFlows[0].PaymentP, 6);
            // floating leg worth N (DF(eff) - DF(end)), fixed leg N c annuity
            double floating = 1e6 * (DF("IRO_USD", eff) - DF("IRO_USD", dates[2]));
            double annuity = Annuity("IRO_USD", eff, dates);
            Assert.Equal(floating - 1e6 * 0.035 * annuity, r.NPVwithoutFee, 6);
            // NPV is the NPV without fee less the fee of 100.
            Assert.Equal(r.NPVwithoutFee - 100, r.NPV, 6);

            // QuoteTarget 1: the par coupon; QuoteTarget 2: the spread on a 5% coupon
            r = pricing.Cal(Irs(1, 0.05, 1));
            // par = floating / (N × annuity) is the coupon that brings the NPV to zero.
            double par = floating / 1e6 / annuity;
            Assert.Equal(0, r.NPVwithoutFee, 6);
            // Under QuoteTarget 1 the 5% coupon is replaced by par in the cash flows.
            Assert.Equal(-1e6 * par * Tau(eff, dates[0]), r.CashFlows[0].PaymentP, 6);
            // QuoteTarget 2 keeps the 5% coupon and solves a spread on the receive leg; zero NPV
            // needs spread = 0.05 - par, added to each forward.
            r = pricing.Cal(Irs(1, 0.05, 2));
            Assert.Equal(0, r.NPVwithoutFee, 6);
            // The first period's simple forward from the discount factors, used to rebuild the
            // first receive payment.
            double fwd1 = (DF("IRO_USD", eff) / DF("IRO_USD", dates[0]) - 1) / Tau(eff, dates[0]);
            Assert.Equal(1e6 * (fwd1 + 0.05 - par) * Tau(eff, dates[0]), r.CashFlows[0].PaymentR, 6);
        }

        [Fact]
        public void CrsDiscountsEachLegOnItsOwnCurve()
        {
            IrOptionPricing pricing = Wire();
            IrArgument args = Irs(1, 0.02, 0);
            args.Type = "CRS";
            // Leg 1 becomes a 1m EUR fixed leg on the EUR curve; leg 2 stays a USD floating leg of
            // 1.1m, quarterly, so its notional equals leg 1's notional at the 1.1 spot.
            args.Pair = "EURUSD";
            args.Spot = 1.1;
            args.Leg1Ccy = "EUR";
            args.Leg1DfCurve = "IRO_EUR";
            args.Leg2Notional = 1.1e6;
            args.Leg2PayFreq = 4;
            DateTime eff = Add(Today, "SPOT");
            List<DateTime> dates = Dates(eff, 3, 1);
            IrResult r = pricing.Cal(args);

            // EUR fixed coupons on the EUR curve, turned into USD at the spot; USD floating leg worth N2 (DF(eff) - DF(end))
            double eur = 1e6 * 0.02 * Annuity("IRO_EUR", eff, dates);
            double usd = 1.1e6 * (DF("IRO_USD", eff) - DF("IRO_USD", dates[2]));
            // The EUR leg's value is turned into USD by multiplying by Spot, then the fee is taken
            // off.
            Assert.Equal(usd - 1.1 * eur - 100, r.NPV, 6);
        }

        // a 5-year annual swap from start, struck at ATM as IrOptionPricing reads it: (DF(start) - DF(end)) / sum of DFs a year
        private double Atm(IrArgument args, DateTime start)
        {
            List<DateTime> dates = Dates(start, 5, 1);
            args.SwapStart = D(start).ToString();
            args.SwapEnd = D(Add(start, "5Y")).ToString();
            // The same value goes into both Strike and Leg1Coupon, and Atm returns it for the
            // price check.
            args.Strike = args.Leg1Coupon = (DF("IRO_USD", start) - DF("IRO_USD", dates[4])) / dates.Sum(d => DF("IRO_USD", d));
            return args.Strike;
        }

        [Fact]
        public void SwaptionAtmVolIsTheQuoteAndPriceIsBlack()
        {
            IrOptionPricing pricing = Wire();
            // A 2Y expiry on a 5Y swap, which the cube quotes at 26% ATM.
            DateTime start = Add(Today, "2Y");
            List<DateTime> dates = Dates(start, 5, 1);
            IrArgument args = new IrArgument
            {
                Type = "Swaption", VolCube = "IRO_SWPT", Leg1Ccy = "USD", Leg1Notional = 1e6, Leg1RP = "pay", Leg1PayFreq = 1,
                Leg1DfCurve = "IRO_USD", Leg2RP = "receive", Leg2PayFreq = 1, Leg2Notional = 1e6
            };
            double atm = Atm(args, start);
            IrResult r = pricing.Cal(args);

            Assert.Equal(0.26, r.ImpliedVol, 12);
            double annuity = Annuity("IRO_USD", start, dates);
            double forward = (DF("IRO_USD", start) - DF("IRO_USD", dates[4])) / annuity;
            // The price is the annuity times the Black value, with the option time running from
            // today to the swap start.
            Assert.Equal(annuity * Black(true, forward, atm, 0.26, Tau(Today, start)), r.P, 12);
            // without an OTM row at ATM the cube's ATM slice still holds the ATM quotes
            args.VolCube = "IRO_SWPT2";
            Assert.Equal(0.26, pricing.Cal(args).ImpliedVol, 12);

            // 25 bps above ATM at a 1.5 year expiry: halfway in both directions
            args.Strike = Atm(args, Today.AddDays(548)) + 0.0025;
            r = pricing.Cal(args);
            // At 548 days the ATM vol lies halfway from 30% to 26%, at 28%; +50bps is 22% at both
            // expiries; 25bps sits halfway between, at (0.28 + 0.22) / 2 = 0.25.
            Assert.Equal(0.25, r.ImpliedVol, 3);
        }

        private IrArgument CapFloor(string type)
        {
            // The strike is given in percent (3 means 3%), and the test at 609 shows that pricing
            // does not change it in the argument.
            DateTime eff = Add(Today, "SPOT");
            return new IrArgument
            {
                Type = type, VolCube = "IRO_CAP", Strike = 3, Leg1Ccy = "USD", Leg1Effective = D(eff).ToString(),
                Leg1Maturity = D(Add(eff, "3Y")).ToString(), Leg1Notional = 1e6, Leg1PayFreq = 4, Leg2PayFreq = 4,
                Leg1DfCurve = "IRO_USD", Leg1FwdCurve = "IRO_USD"
            };
        }

        [Fact]
        public void CapAndFloorSumBlackCapletsAndCapLessFloorIsThePayerSwap()
        {
            IrOptionPricing pricing = Wire();
            DateTime eff = Add(Today, "SPOT");
            // Three years of quarterly dates: 12 caplets.
            List<DateTime> dates = Dates(eff, 12, 4);
            IrArgument capArgs = CapFloor("Cap");
            double cap = pricing.Cal(capArgs).P, floor = pricing.Cal(CapFloor("Floor")).P;

            // 23% at 3%, halfway between the 2% and 4% vols; caplet on (prev, d] fixes at prev
            double expected = 0;
            DateTime prev = eff;
            foreach (DateTime d in dates)
            {
                // The simple forward over (prev, d]; the first caplet has prev = eff, so it fixes
                // at spot.
                double tau = Tau(prev, d), f = (DF("IRO_USD", prev) / DF("IRO_USD", d) - 1) / tau;
                // Per unit of notional: the test at 613 scales by 1e6 before comparing with the
                // swap.
                expected += tau * DF("IRO_USD", d) * Black(true, f, 0.03, 0.23, Tau(Today, prev));
                prev = d;
            }
            Assert.Equal(expected, cap, 12);
            // the same deal priced again: its strike is still 3 (percent)
            Assert.Equal(cap, pricing.Cal(capArgs).P, 12);

            IrArgument swap = Irs(4, 0.03, 0);
            swap.Fee = 0;
            // A cap less a floor at the same 3% strike is worth the payer swap at 3% with the same
            // quarterly schedule, once its fee is set to zero.
            Assert.Equal(pricing.Cal(swap).NPV, (cap - floor) * 1e6, 6);
        }

        [Fact]
        public void NullArgsOrAFailureAnswerNullAndUnknownCubeLeavesPriceAndVolUnset()
        {
            IrOptionPricing pricing = Wire();
            Assert.Null(pricing.Cal(null));

            // The lower-case type name is still priced: the result is not null and has its 12 cash
            // flows.
            IrArgument cap = CapFloor("cap");
            cap.VolCube = "NONE";
            IrResult r = pricing.Cal(cap);
            // With an unknown cube the result still comes back, with P at 0, ImpliedVol NaN and
            // the cash flows filled.
            Assert.Equal(0, r.P);
            Assert.Equal(double.NaN, r.ImpliedVol);
            Assert.Equal(12, r.CashFlows.Count);
            // quarterly: a quarter of a year's floating rate
            Assert.Equal(rates.GetFloatingRate("IRO_USD", D(Today), int.Parse(r.CashFlows[0].PayDate)) * 1e6 / 4, r.CashFlows[0].NetPayments, 6);

            cap.Leg1FwdCurve = "NONE";
            // With an unknown forward curve Cal fails and returns null, not a partial result.
            Assert.Null(pricing.Cal(cap));
        }
    }
}
