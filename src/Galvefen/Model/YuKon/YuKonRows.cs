/*
 * Row shapes for pair quotes, curves with their zero rates, futures prices and history, and
 * historical vol settings; System is imported for the DateTime fields of the futures rows.
 */
using System;

namespace Galvefen.Model.YuKon
{
    public class Pairquotes
    {
        public string Pair { get; set; }
        public string Location { get; set; }
        public string Quotetype { get; set; }
        /// <summary>
        /// Nullable, so a quote row may lack either side.
        /// </summary>
        public decimal? Spotbid { get; set; }
        public decimal? Spotask { get; set; }
    }

    public class Curves
    {
        public string CurvesShortname { get; set; }
        public string Currencies { get; set; }
        public string Interpolationmethod { get; set; }
        public string Discountfactorform { get; set; }
        /// <summary>
        /// Basis kept as text.
        /// </summary>
        public string Zcbasis { get; set; }
    }

    /// <summary>
    /// A zero rate (percent) of a curve at a tenor.
    /// </summary>
    public class CurvesRates
    {
        public string CurvesShortname { get; set; }
        public string Tenor { get; set; }
        /// <summary>
        /// Nullable, so a tenor may have no rate.
        /// </summary>
        public decimal? Zerorate { get; set; }
    }

    public class Futuresdata
    {
        public string FuturescodeShortname { get; set; }
        public string FuturesShortname { get; set; }
        /// <summary>
        /// Nullable date and price, so a row may lack either.
        /// </summary>
        public DateTime? Pricedate { get; set; }
        public decimal? Spotbid { get; set; }
    }

    public class Futureshistdata
    {
        public string FuturescodeShortname { get; set; }
        public DateTime? Pricedate { get; set; }
        public decimal? Spotbid { get; set; }
    }

    /// <summary>
    /// Historical vol setting of a future: Model "C" close-to-close or "E" EWMA; Volsample1-4 are HistoricalVolDays codes.
    /// </summary>
    public class Historicalvolsetting
    {
        public string FuturesShortname { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Nullable annualisation factor; the vol samples are text codes.
        /// </summary>
        public decimal? Annlfactor { get; set; }
        public string Volsample1 { get; set; }
        public string Volsample2 { get; set; }
        public string Volsample3 { get; set; }
        public string Volsample4 { get; set; }
    }
}
