using System;
using System.Collections.Generic;
using Brivalin.Common;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option.SwapCurve;
using Brivalin.DX.Common.Stubs;
using Galvefen.Model.DX;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    public class SwapCurveTests
    {
        // USDCNY swap points (bid/ask) at 1M, 3M, 6M; curve SW_B reads bids linearly and has 3M set by hand,
        // curve SW_A reads asks log-linearly and has 6M set by hand; more feed points, if given, stand after 1M.
        private static MdtSwapCurveImpl Wire(params Points[] more)
        {
            TableStore store = new TableStore();
            store.Add("Points", P("1M", 10, 12));
            // Extra feed points go between 1M and 3M. With none, an empty array is added.
            store.Add("Points", more);
            store.Add("Points", P("3M", 30, 36), P("6M", 60, 70));
            store.Add("DxSwapcurve", new DxSwapcurve { Shortname = "SW_B", Pair = "USDCNY", Curveside = "B", Interpolationmethod = "L" },
                new DxSwapcurve { Shortname = "SW_A", Pair = "USDCNY", Curveside = "A", Interpolationmethod = "O" });
            // Each curve has its own hand-set row; another curve's rows must not apply.
            store.Add("DxSwapmanualdata", new DxSwapmanualdata { Shortname = "SW_B", MaturityShortname = "3M", Bid = 40, Ask = 44 },
                new DxSwapmanualdata { Shortname = "SW_A", MaturityShortname = "6M", Bid = 75, Ask = 80 });
            PointsImpl points = new PointsImpl { IPointsDALServer = store };
            points.Load();
            MdtSwapCurveImpl impl = new MdtSwapCurveImpl { IPoints = points, ICalender = new Calender(), IDxSwapcurveDALServer = store, IDxSwapmanualdataDALServer = store };
            impl.Load();
            return impl;
        }

        private static Points P(string tenor, decimal bid, decimal ask)
        {
            return new Points { Pair = "USDCNY", MaturityShortname = tenor, Bid = bid, Ask = ask, Location = "PINGO", Replicatedupdate = "R" };
        }

        // tenor dates from today, the node dates of the curve; k days after 1M and n days from 1M to 3M
        private static DateTime[] Dates(out int k, out int n)
        {
            // The expected dates start from server time, the same "today" the curve dates its
            // nodes from.
            int today = int.Parse(DateTimeEx.ServerTime.ToString("yyyyMMdd"));
            Calender cal = new Calender();
            DateTime d1 = cal.AdvanceDateSimple("USDCNY", today, "1M", 1);
            DateTime d3 = cal.AdvanceDateSimple("USDCNY", today, "3M", 1);
            DateTime d6 = cal.AdvanceDateSimple("USDCNY", today, "6M", 1);
            n = (d3 - d1).Days;
            // Integer halving: for an odd n, k is less than n / 2. This is why the expectations
            // use k / n, not 0.5.
            k = n / 2;
            return new[] { d1, d1.AddDays(k), d3, d6 };
        }

        private static List<SwapDataOut> Get(MdtSwapCurveImpl impl, string curve, DateTime[] dates)
        {
            return impl.GetData(curve, Array.ConvertAll(dates, d => d.ToString("yyyyMMdd")));
        }

        [Fact]
        public void BidCurveTakesManualPointsOverFeedAndInterpolatesLinearly()
        {
            int k, n;
            DateTime[] dates = Dates(out k, out n);
            List<SwapDataOut> res = Get(Wire(), "SW_B", dates);

            Assert.Equal(4, res.Count);
            Assert.Equal(dates[1].ToString("yyyyMMdd"), res[1].Maturity);
            Assert.Equal(10.0, (double)res[0].Points, 9);
            // halfway from 1M (10) to 3M, where the manual bid 40 replaces the feed's 30
            Assert.Equal(10 + 30.0 * k / n, (double)res[1].Points, 9);
            Assert.Equal(40.0, (double)res[2].Points, 9);
            // SW_B has no manual 6M, so the feed bid 60 stands.
            Assert.Equal(60.0, (double)res[3].Points, 9);
            // a tenor the calendar cannot date is left out of the curve
            Assert.Equal(10 + 30.0 * k / n, (double)Get(Wire(P("1Q", 15, 16)), "SW_B", dates)[1].Points, 9);
        }

        [Fact]
        public void AskCurveUsesOnlyItsOwnManualDataAndInterpolatesLogarithmically()
        {
            int k, n;
            DateTime[] dates = Dates(out k, out n);
            List<SwapDataOut> res = Get(Wire(), "SW_A", dates);

            Assert.Equal(12.0, (double)res[0].Points, 9);
            // ln(points) linear from 12 to 36 (SW_B's manual 3M does not apply here)
            Assert.Equal(12 * Math.Pow(3, (double)k / n), (double)res[1].Points, 9);
            Assert.Equal(36.0, (double)res[2].Points, 9);
            // The manual ask 80 replaces the feed's 6M ask of 70.
            Assert.Equal(80.0, (double)res[3].Points, 9);
        }

        [Fact]
        public void UnknownCurveOrBadMaturityGivesNothing()
        {
            MdtSwapCurveImpl impl = Wire();
            // An unknown curve gives null, while a date that cannot be parsed gives an empty list.
            Assert.Null(impl.GetData("NOSUCH", new[] { "20300101" }));
            Assert.Empty(impl.GetData("SW_B", new[] { "2030-13-45" }));
        }
    }
}
