/*
 * Builds a USD/CNY pricing setup from data.json and prices one vanilla call with it. Each
 * top-level property of the file names a table, and its rows are deserialized into the model type
 * of the same name. They are kept in one TableStore that serves every DAL interface, and the
 * Pairquotes rows also set bid and ask in the PriceFeed. The components are wired through property
 * setters, and each one is loaded after the components it is given. The option is priced for
 * premium and Greeks, and that premium is then solved back for an implied vol.
 */
using System;
using System.IO;
using System.Linq;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.DX.Common.Stubs;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Model.YuKon;
using Newtonsoft.Json.Linq;

namespace Brivalin.DX.Common.Example
{
    /// <summary>
    /// The host's part: seed the stand-ins from data.json, wire the library's classes to them by property
    /// injection, load them, and price one USD/CNY call whose market data the library looks up.
    /// </summary>
    public static class Program
    {
        private const string Pair = "USD/CNY";

        public static void Main()
        {
            // data.json: table name -> rows, each row read into the Galvefen.Model type of that name
            TableStore store = new TableStore();
            PriceFeed feed = new PriceFeed();
            // The candidate row types are the types in the assembly that defines Pairquotes whose
            // namespace starts with the model prefix.
            Type[] rowTypes = typeof(Pairquotes).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("Galvefen.Model")).ToArray();
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            foreach (JProperty table in data.Properties())
            {
                // Single throws when a table name matches no type or more than one, so every table
                // in data.json needs exactly one model type with that simple name.
                Type rowType = rowTypes.Single(t => t.Name == table.Name);
                // Each JSON row becomes an instance of the table's type, held as object so that
                // one store can keep rows of every table.
                object[] rows = table.Value.Select(r => r.ToObject(rowType)).ToArray();
                store.Add(table.Name, rows);
                // The loop runs for every table, but only Pairquotes rows match, and each one sets
                // the feed's bid and ask under its Pair.
                foreach (Pairquotes q in rows.OfType<Pairquotes>())
                    feed.SetPrice(q.Pair, q.Spotbid.Value, q.Spotask.Value);
            }

            Calender calender = new Calender();
            // The same store object answers both the pair table and the reference-market table.
            FxoPair pairs = new FxoPair { IYukonFxoPairDALServer = store, IYukonFxoRefMktDALServer = store };
            PairQuotesImpl quotes = new PairQuotesImpl { IPairquotesDALServer = store };
            FloatingRatesImpl rates = new FloatingRatesImpl { ICalender = calender, IFloatingRatesDALServer = store };
            VolSurfaceImpl surface = new VolSurfaceImpl { IFxoPair = pairs, IVolsurfaceviewDALServer = store, FloatingRates = rates, Calender = calender, Price = feed };
            FxOptionPricing pricing = new FxOptionPricing { IFxoPair = pairs, IPairQuotes = quotes, IFloatingRates = rates, IVolSurface = surface, Price = feed };
            // Load runs only after every property is set, in the order the components were built,
            // so each one comes after those wired into it.
            pairs.Load();
            quotes.Load();
            rates.Load();
            surface.Load();
            pricing.Load();

            // a 4-month USD call / CNY put struck at 7.15 on 1,000,000 USD, bought by the bank
            // (it pays the spot bid and the vol bids)
            string today = DateTime.Today.ToString("yyyyMMdd");
            // The trade date as a yyyyMMdd integer is moved four months forward. A weekend end
            // date rolls to the next business day, or back if that would change the month.
            string expiry = calender.AdvanceDateSimple(Pair, int.Parse(today), "4M", 1).ToString("yyyyMMdd");
            FxArguments option = Vanilla(today, expiry);
            // After this call, option is read again for S, rd, rf, V and T_Days, which is the
            // market data the premium was priced with.
            FxGreeks g = pricing.CalAll(option);

            Console.WriteLine("{0} call, strike {1}, notional {2:N0} USD, trade {3}, expiry {4} ({5} days)", Pair, option.K, option.NotionalAmount, today, expiry, option.T_Days);
            Console.WriteLine("market data the library picked: spot {0:F4}, rd (CNY) {1:P4}, rf (USD) {2:P4}, vol {3:P4}", option.S, option.rd, option.rf, option.V);
            // P is per USD of notional, so the total is P times 1,000,000: for example, P = 0.12
            // gives 120,000.00 CNY.
            Console.WriteLine("premium      {0:F6} CNY per USD = {1:N2} CNY", g.P, g.P * option.NotionalAmount);
            Console.WriteLine("delta {0:F6}  gamma {1:F6}  vega {2:F6}  theta {3:F6}", g.Delta, g.Gamma, g.Vega, g.Theta);
            Console.WriteLine("rho_d {0:F6}  rho_f {1:F6}  vanna {2:F6}  volga {3:F6}", g.Rho_d, g.Rho_f, g.Vanna, g.Volga);

            // the vol that gives back that premium
            FxArguments back = Vanilla(today, expiry);
            // back is built fresh from the contract terms, and only the premium is copied over, so
            // the solve does not start from fields the first pricing filled in.
            back.P = g.P;
            // The solved vol is printed next to the surface vol option.V so the two can be
            // compared.
            Console.WriteLine("implied vol  {0:P4} (surface vol {1:P4})", pricing.CalImpliedVolatility(back), option.V);
        }

        /// <summary>
        /// These are the contract terms both runs share: a call bought by the bank, struck at 7.15
        /// on 1,000,000 USD.
        /// </summary>
        private static FxArguments Vanilla(string tradeDate, string expiryDate)
        {
            return new FxArguments
            {
                Pair = Pair, Type = "Call", DealDirection = DealDirection.Buy, TradeDate = tradeDate, ExpiryDate = expiryDate,
                K = 7.15, NotionalAmount = 1000000
            };
        }
    }
}
