/*
 * Tests date and curve helpers. MdtFuncImpl.CalcDate turns a list of tenors into maturity dates
 * through Calender. Calender's AdvanceDateSimple and AdvanceDate are also checked directly from
 * fixed dates. FwdRateImpl stores a named forward curve with FwdRateSet and reads it back by name
 * and date with GetFwdRate. The curve points are offsets from today, so the interpolation checks
 * hold whatever day the tests run.
 */
using System;
using System.Collections.Generic;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.Option.Func;
using Brivalin.DX.Common.Option.FwdRateCurve;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    public class InfraJobsTests
    {
        private static List<FuncOut> CalcDate(string calcDate, params string[] tenors)
        {
            var func = new MdtFuncImpl { ICalender = new Calender() };
            // CalcDate returns one FuncOut per tenor, in the order the tenors were given, as the
            // test at 286 checks.
            return func.CalcDate(new FuncIn { Type = "2", Underlying = "USDCNY", CalcDate = calcDate, Tenors = new List<string>(tenors) });
        }

        [Fact]
        public void CalcDateFromAFridayLandsOnBusinessDays()
        {
            // 20250530 is a Friday. 1W: Fri 6 Jun. 1M: Mon 30 Jun.
            // 1Y: Sat 30 May 2026 -> next business day is in June, so modified following rolls back to Fri 29 May.
            var outs = CalcDate("20250530", "1W", "1M", "1Y");
            Assert.Equal(new[] { "1W", "1M", "1Y" }, outs.ConvertAll(o => o.Tenor).ToArray());
            Assert.Equal(new[] { "20250606", "20250630", "20260529" }, outs.ConvertAll(o => o.Maturity).ToArray());
        }

        [Fact]
        public void EmptyCalcDateMeansToday()
        {
            // CalcDate is left unset here; CalcDate fills it with today's date, which 295 reads
            // back.
            var funcIn = new FuncIn { Underlying = "USDCNY", Tenors = new List<string> { "1W" } };
            var outs = new MdtFuncImpl { ICalender = new Calender() }.CalcDate(funcIn);
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), funcIn.CalcDate);
            DateTime m = DateTime.ParseExact(outs[0].Maturity, "yyyyMMdd", null);
            // One week is seven days; the range leaves room for a roll of up to two days either
            // way around a weekend.
            Assert.InRange((m - DateTime.Today).Days, 5, 9);
            Assert.NotEqual(DayOfWeek.Saturday, m.DayOfWeek);
            Assert.NotEqual(DayOfWeek.Sunday, m.DayOfWeek);
        }

        [Theory]
        [InlineData("ON", "20250602")]   // Fri -> Mon
        [InlineData("SPOT", "20250603")] // two business days
        [InlineData("TN", "20250603")]
        [InlineData("SN", "20250604")]
        [InlineData("5WD", "20250606")]  // five business days: next Friday
        [InlineData("3D", "20250602")]   // Mon 2 Jun, no roll
        [InlineData("1D", "20250602")]   // Sat 31 May: day tenors roll following, into June
        public void CalendarTenorsFromAFriday(string tenor, string expected)
        {
            // The start date goes in as a yyyyMMdd integer and the result is a DateTime.
            Assert.Equal(expected, new Calender().AdvanceDateSimple("USD", 20250530, tenor, 1).ToString("yyyyMMdd"));
        }

        /// <summary>
        /// AdvanceDate, unlike AdvanceDateSimple, takes no count argument; a Sunday landing moves
        /// forward to Monday when Monday is still in the same month.
        /// </summary>
        [Fact]
        public void CalendarRollsWeekendForwardWithinTheMonth()
        {
            // 6M from 20250607 (Sat) lands Sun 7 Dec -> Mon 8 Dec.
            Assert.Equal("20251208", new Calender().AdvanceDate("USD", 20250607, "6M").ToString("yyyyMMdd"));
        }

        private static FwdPo Curve(string method, params (int days, double rate)[] points)
        {
            // Each point's date is today plus its day offset, in yyyyMMdd form.
            var ins = Array.ConvertAll(points, p => new FwdRateIn { Date = DateTime.Today.AddDays(p.days).ToString("yyyyMMdd"), Rate = p.rate });
            return new FwdPo { Shortname = "C1", InterpolationMethod = method, FwdRateIns = ins };
        }

        private static string Day(int days)
        {
            return DateTime.Today.AddDays(days).ToString("yyyyMMdd");
        }

        [Fact]
        public void FwdRateLinear()
        {
            // FwdRateSet returns 1 when the curve is stored and -1 when it is rejected.
            var fwd = new FwdRateImpl();
            // given out of order: FwdRateSet sorts by date
            Assert.Equal(1, fwd.FwdRateSet(Curve("Linear", (30, 0.04), (10, 0.02), (60, 0.07))));
            Assert.Equal(0.03, fwd.GetFwdRate("C1", Day(20)), 12);   // 0.02 + 0.02 * 10/20
            Assert.Equal(0.055, fwd.GetFwdRate("C1", Day(45)), 12);  // 0.04 + 0.03 * 15/30
            Assert.Equal(0.08, fwd.GetFwdRate("C1", Day(70)), 12);   // last segment extended
            Assert.Equal(0.01, fwd.GetFwdRate("C1", Day(0)), 12);    // first segment extended
            // A curve name that was never set gives NaN, not an exception.
            Assert.True(double.IsNaN(fwd.GetFwdRate("C2", Day(20))));
        }

        [Fact]
        public void FwdRateLogarithmic()
        {
            var fwd = new FwdRateImpl();
            Assert.Equal(1, fwd.FwdRateSet(Curve("Logarithmic", (10, 0.02), (30, 0.04))));
            // ln r linear in days: 0.02 * 2^(10/20) = 0.02 * sqrt 2
            Assert.Equal(0.028284271247461901, fwd.GetFwdRate("C1", Day(20)), 12);
            // Day 15 is a quarter of the way from day 10 to day 30, so the rate is 0.02 × 2^(5 /
            // 20).
            Assert.Equal(0.02 * Math.Pow(2, 0.25), fwd.GetFwdRate("C1", Day(15)), 12);
        }

        [Fact]
        public void FwdRateSetNeedsTwoPoints()
        {
            var fwd = new FwdRateImpl();
            // A single point is rejected.
            Assert.Equal(-1, fwd.FwdRateSet(Curve("Linear", (10, 0.02))));
            // This instance never stored C1, so a lookup still gives NaN.
            Assert.True(double.IsNaN(fwd.GetFwdRate("C1", Day(10))));
            // a point whose date cannot be read
            FwdPo bad = Curve("Linear", (10, 0.02), (30, 0.04));
            // Month 13 cannot be parsed, which makes the whole set fail.
            bad.FwdRateIns[1].Date = "2027-13-45";
            Assert.Equal(-1, fwd.FwdRateSet(bad));
            Assert.True(double.IsNaN(fwd.GetFwdRate("C1", Day(10))));
        }
    }
}
