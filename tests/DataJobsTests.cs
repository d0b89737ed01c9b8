/*
 * Checks that each loader reads its rows on Load and answers lookups by pair or shortname. When a
 * pair or cube repeats, the first row wins, and a repeated pair is also reported through Trace.
 * Quote rows are kept only for the PINGO location with type R, points are grouped per pair in row
 * order, and unknown keys answer null. Vol cubes, once unloaded, answer an empty list.
 */
using System.Diagnostics;
using System.IO;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option.VolCube;
using Brivalin.DX.Common.Stubs;
using Galvefen.Model.DataManager.StaticData;
using Galvefen.Model.DX;
using Galvefen.Model.YuKon;
using Xunit;

namespace Brivalin.DX.Common.Tests
{
    /// <summary>
    /// Static data, live quotes, swap points and IR vol cubes loaded from rows in the table store.
    /// </summary>
    public class DataJobsTests
    {
        [Fact]
        public void FxoPairLoadsPairsAndReferenceMarketsAndSkipsADuplicatePair()
        {
            TableStore store = new TableStore();
            // The third row repeats USD/CNY with another curve and market, to show which row
            // survives.
            store.Add("FxoPair", new FxoPair { Pair = "USD/CNY", Volatilitycurve = "VS_USDCNY", RererenceMarket = "SH" },
                new FxoPair { Pair = "EUR/USD", Volatilitycurve = "VS_EURUSD", RererenceMarket = "NY" },
                new FxoPair { Pair = "USD/CNY", Volatilitycurve = "VS_OTHER", RererenceMarket = "NY" });
            store.Add("FxoRefMkt", new FxoRefMkt { RererenceMarket = "SH", CutoffTime = "15:00", TimeZone = "+08:00" },
                new FxoRefMkt { RererenceMarket = "NY", CutoffTime = "10:00", TimeZone = "-05:00" });
            // Qualified so the pricing-side service is told apart from the FxoPair row type used
            // just above.
            Option.FxoPair pairs = new Option.FxoPair { IYukonFxoPairDALServer = store, IYukonFxoRefMktDALServer = store };
            // Trace output is captured in a string; the listener is removed in finally so it does
            // not stay attached to the process-wide Trace listeners after the test.
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                pairs.Load();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("FxoPair-USD/CNY is exist.", log.ToString());
            // Pairs keep row order, and the repeat is not added a second time.
            Assert.Equal(new[] { "USD/CNY", "EUR/USD" }, pairs.GetPairs().ToArray());
            Assert.Equal(2, pairs.GetAllPairs().Count);
            // the first row of a pair is kept
            Assert.Equal("VS_USDCNY", pairs.GetPair("USD/CNY").Volatilitycurve);
            // The reference market is found through the pair's own market, SH, so the cutoff is
            // 15:00.
            Assert.Equal("15:00", pairs.GetRefMktByPair("USD/CNY").CutoffTime);
            Assert.Equal("NY", pairs.GetRefMktByPair("EUR/USD").RererenceMarket);
            // An unknown pair gives null for both lookups rather than throwing.
            Assert.Null(pairs.GetPair("GBP/USD"));
            Assert.Null(pairs.GetRefMktByPair("GBP/USD"));
        }

        [Fact]
        public void PairQuotesKeepsPingoRealTimeRowsAndPointsGroupByPair()
        {
            TableStore store = new TableStore();
            // Only the first row is PINGO with type R; the others differ in location or type and
            // are dropped.
            store.Add("Pairquotes", new Pairquotes { Pair = "USD/CNY", Location = "PINGO", Quotetype = "R", Spotbid = 7.1m, Spotask = 7.11m },
                new Pairquotes { Pair = "EUR/USD", Location = "LONDON", Quotetype = "R", Spotbid = 1.08m },
                new Pairquotes { Pair = "USD/JPY", Location = "PINGO", Quotetype = "H", Spotbid = 150m });
            PairQuotesImpl quotes = new PairQuotesImpl { IPairquotesDALServer = store };
            quotes.Load();
            Assert.Equal(7.11m, quotes.GetPairquotes("USD/CNY").Spotask);
            Assert.Null(quotes.GetPairquotes("EUR/USD"));
            Assert.Null(quotes.GetPairquotes("USD/JPY"));

            // Added after the quotes were loaded; PointsImpl reads them on its own Load.
            store.Add("Points", new Points { Pair = "USD/CNY", MaturityShortname = "1M", Bid = -100m, Location = "PINGO", Replicatedupdate = "R" },
                new Points { Pair = "EUR/USD", MaturityShortname = "1M", Bid = 20m, Location = "PINGO", Replicatedupdate = "R" },
                new Points { Pair = "USD/CNY", MaturityShortname = "3M", Bid = -300m, Location = "PINGO", Replicatedupdate = "R" },
                new Points { Pair = "USD/CNY", MaturityShortname = "6M", Bid = -600m, Location = "LONDON", Replicatedupdate = "R" });
            PointsImpl points = new PointsImpl { IPointsDALServer = store };
            points.Load();
            // 1M and 3M stay in row order; 6M is dropped because its location is LONDON.
            Assert.Equal(new[] { "1M", "3M" }, points.GetPoints("USD/CNY").ConvertAll(p => p.MaturityShortname).ToArray());
            Assert.Single(points.GetPoints("EUR/USD"));
            // An unknown pair gives null, not an empty list.
            Assert.Null(points.GetPoints("GBP/USD"));
        }

        [Fact]
        public void IrVolCubeLoadsCubesByShortname()
        {
            TableStore store = new TableStore();
            // CNY_FR007 repeats with currency XXX; the first row is kept, so the count is 2 and
            // the currency CNY.
            store.Add("Irvolcube", new Irvolcube { VolcubeShortname = "CNY_FR007", Currency = "CNY" },
                new Irvolcube { VolcubeShortname = "USD_LIBOR", Currency = "USD" },
                new Irvolcube { VolcubeShortname = "CNY_FR007", Currency = "XXX" });
            IrVolCubeImpl cubes = new IrVolCubeImpl { IrvolcubeDALServer = store };
            cubes.Load();
            Assert.Equal(2, cubes.GetAllVolCube().Count);
            Assert.Equal("CNY", cubes.GetVolCubeByShortname("CNY_FR007").Currency);
            Assert.Null(cubes.GetVolCubeByShortname("EUR_EURIBOR"));
            // After UnLoad the cube list is empty rather than null.
            cubes.UnLoad();
            Assert.Empty(cubes.GetAllVolCube());
        }
    }
}
