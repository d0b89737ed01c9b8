/*
 * Row shapes that define FX volatility surfaces: the surface header, which inherits the
 * reference-market times of FxoRefMkt, per-maturity conventions, weight factors by date, manual
 * quotes, rows that carry a VolatilitiesId for a maturity and price term, and rate rows with the
 * same VolatilitiesId field. VolsurfaceParams bundles one list of each.
 */
using Galvefen.Model.DataManager.StaticData;
using System.Collections.Generic;

namespace Galvefen.Model.DX
{
    /// <summary>
    /// A vol surface; it carries the cut-off and end-of-day times of its reference market.
    /// </summary>
    public class DxVolsurface : FxoRefMkt
    {
        /// <summary>
        /// Key shared by the convention, weight, manual-data and implied-vol rows below.
        /// </summary>
        public string VolsurfaceShortname { get; set; }
        public string Pair { get; set; }
        /// <summary>
        /// Curve names, held as text.
        /// </summary>
        public string Ccy1depocurve { get; set; }
        public string Ccy2depocurve { get; set; }
        public string Swapdepocurve { get; set; }
        public string Calccurve { get; set; }
        public string Smileinterpolation { get; set; }
        public string Terminterp { get; set; }
        public string Termspace { get; set; }
        public string Allowexterpolation { get; set; }
        public string Applyweight { get; set; }
        /// <summary>
        /// Day-type weight factors, held as text like the other settings.
        /// </summary>
        public string Weekdayswf { get; set; }
        public string Weekendwf { get; set; }
        public string Holidaywf { get; set; }
        public string Ismanualcalibration { get; set; }
        public string Endofdayshift { get; set; }
        public string Optiondateconvention { get; set; }
        public string Expirycalendar { get; set; }
        public string Deltaconvention { get; set; }
        public string Deltaadjconv { get; set; }
    }

    public class DxVolsurfaceconv
    {
        public string VolsurfaceShortname { get; set; }
        public string MaturityclassesShortname { get; set; }
        public string Convtype { get; set; }
        public string Setconve { get; set; }
        public string Strangle { get; set; }
        public string Pa { get; set; }
        public string Atmf { get; set; }
        public string Spotfwd { get; set; }
    }

    public class DxVolsurfacewf
    {
        public string VolsurfaceShortname { get; set; }
        /// <summary>
        /// Date and factor both as text.
        /// </summary>
        public string Maturitydate { get; set; }
        public string Weightfactor { get; set; }
    }

    public class DxVolsurfacemanualdata
    {
        public string VolsurfaceShortname { get; set; }
        public string MaturityclassesShortname { get; set; }
        public string Priceterm { get; set; }
        /// <summary>
        /// Non-nullable, unlike the Bid and Ask of DxVolatilitiesrates, so a missing quote reads as
        /// 0.
        /// </summary>
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
    }

    public class DxVolsurfaceimpliedv
    {
        public string VolsurfaceShortname { get; set; }
        public string MaturityclassesShortname { get; set; }
        public string Priceterm { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no id.
        /// </summary>
        public decimal? VolatilitiesId { get; set; }
    }

    public class DxVolatilitiesrates
    {
        public decimal? VolatilitiesId { get; set; }
        public decimal? Bid { get; set; }
        public decimal? Ask { get; set; }
        /// <summary>
        /// Text values kept next to the decimal Bid and Ask.
        /// </summary>
        public string Bid2 { get; set; }
        public string Ask2 { get; set; }
    }

    /// <summary>
    /// Everything that defines the vol surfaces, as the view server answers it.
    /// </summary>
    public class VolsurfaceParams
    {
        /// <summary>
        /// Auto-properties start as null, so an unset list is null rather than empty.
        /// </summary>
        public List<DxVolsurface> Volsurface { get; set; }
        public List<DxVolatilitiesrates> VolatilitiesRates { get; set; }
        public List<DxVolsurfaceimpliedv> VolsurfaceImpliedvs { get; set; }
        public List<DxVolsurfacemanualdata> VolsurfaceManualdatas { get; set; }
        public List<DxVolsurfaceconv> VolsurfaceConvs { get; set; }
        public List<DxVolsurfacewf> VolsurfaceWfs { get; set; }
    }
}
