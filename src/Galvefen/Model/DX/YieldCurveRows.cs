/*
 * Row shapes that define yield curves: one property row per curve with its day count, discount
 * factor form, interpolation, side, spread and month conventions, instrument rows per curve, and
 * quote rows keyed by DatakeysShortname.
 */
namespace Galvefen.Model.DX
{
    public class DxYieldcurveProperty
    {
        public string CurvesShortname { get; set; }
        public string Currencies { get; set; }
        public string Daycount { get; set; }
        public string Discountfactorform { get; set; }
        public string Interpolationmethod { get; set; }
        public string Settlementdate { get; set; }
        public string Curveside { get; set; }
        public string IrfConvexityadj { get; set; }
        /// <summary>
        /// Nullable decimal, unlike the text settings around it.
        /// </summary>
        public decimal? IrfMrf { get; set; }
        public string Spread { get; set; }
        public string Emc { get; set; }
        public string Dmc { get; set; }
    }

    /// <summary>
    /// One instrument of a curve; its quote is the DxYieldcurveDatavalues row of the same DatakeysShortname.
    /// </summary>
    public class DxYieldcurveCurvedata
    {
        /// <summary>
        /// Ties the instrument to its curve's property row.
        /// </summary>
        public string CurvesShortname { get; set; }
        public string DatakeysShortname { get; set; }
        public string Curvetype { get; set; }
        public string Term { get; set; }
        public string Daycount { get; set; }
        public string Maturitydate { get; set; }
        public string StartDatecov { get; set; }
        public string Spread { get; set; }
        /// <summary>
        /// Bid, Ask and Mid are non-nullable here, so an unset value reads as 0.
        /// </summary>
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
        public decimal Mid { get; set; }
    }

    public class DxYieldcurveDatavalues
    {
        public string DatakeysShortname { get; set; }
        public string Currency { get; set; }
        public string Term { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Nullable, so a quote row can lack any side.
        /// </summary>
        public decimal? Bid { get; set; }
        public decimal? Ask { get; set; }
        public decimal? Rate { get; set; }
        public decimal? CouponRate { get; set; }
    }
}
