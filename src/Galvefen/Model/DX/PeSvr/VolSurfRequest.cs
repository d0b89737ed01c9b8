/*
 * Request and reply shapes for building a volatility surface. VolSurfRequest carries the surface
 * settings, nearly all as strings, and four VolData lists whose meaning depends on the list a row
 * sits in. VolSurfReply returns, for each maturity, the vol at each requested x axis value.
 */
using System.Collections.Generic;

namespace Galvefen.Model.DX.PeSvr
{
    public class VolSurfRequest
    {
        public string SHORTNAME { get; set; }
        public string UNDERLYING { get; set; }
        /// <summary>
        /// The only numeric setting; flags such as ALLOWEXTERPOLATION or ISMANUALCALIBRATION travel
        /// as text.
        /// </summary>
        public double SPOTRATE { get; set; }
        public string CALCDATE { get; set; }
        public string SWAPCURVE { get; set; }
        public string TERMCURVE { get; set; }
        public string BASECURVE { get; set; }
        public string CALCCURVE { get; set; }
        public string SMILEINTERP { get; set; }
        public string TERMINTERP { get; set; }
        public string ALLOWEXTERPOLATION { get; set; }
        public string CURVESIDE { get; set; }
        /// <summary>
        /// Weighting settings; the day-type weight factors that follow are strings as well.
        /// </summary>
        public string APPLYWEIGHT { get; set; }
        public string WEEKDAYSWF { get; set; }
        public string WEEKENDSWF { get; set; }
        public string HOLIDAYSWF { get; set; }
        public string ISMANUALCALIBRATION { get; set; }
        public string STICKYRULE { get; set; }
        public string INTERPSPACE { get; set; }
        public string Cutofftime { get; set; }
        public string Cutofftimezone { get; set; }
        public string Endofdaytime { get; set; }
        public string Endofdaytimezone { get; set; }
        public string Endofdayshift { get; set; }
        public string OPTIONDATECONVENTION { get; set; }
        public string EXPIRYCALENDAR { get; set; }
        public string DELTACONVENTION { get; set; }
        public string PREMIUMADJUSTCONVENTION { get; set; }
        public List<VolData> CONVLIST { get; set; }
        public List<VolData> WEIGHTLIST { get; set; }
        public List<VolData> SOLVERLIST { get; set; }
        public List<VolData> DATALIST { get; set; }
    }

    /// <summary>
    /// One row of a vol surface request: convention (CONVLIST), weight (WEIGHTLIST), x axis (SOLVERLIST, comma
    /// separated) or quote (DATALIST).
    /// </summary>
    public class VolData
    {
        /// <summary>
        /// Used by all four list kinds to name the maturity of the row.
        /// </summary>
        public string TENOR { get; set; }
        public string STRANGLE { get; set; }
        public string PA { get; set; }
        public string ATMF { get; set; }
        public string SPOTFWD { get; set; }
        public string EventDate { get; set; }
        public string WEIGHTFACTOR { get; set; }
        public string XAXIS { get; set; }
        public string PRICETERM { get; set; }
        /// <summary>
        /// Nullable, so a row without a quote on one side carries null there.
        /// </summary>
        public decimal? BID { get; set; }
        public decimal? ASK { get; set; }
    }

    /// <summary>
    /// The vols of one maturity at the requested x axis values.
    /// </summary>
    public class VolSurfReply
    {
        public string Maturity { get; set; }
        public List<VolSurfPoint> DataList { get; set; }
    }

    public class VolSurfPoint
    {
        /// <summary>
        /// A number here, while the request's XAXIS is comma-separated text.
        /// </summary>
        public double XAXIS { get; set; }
        /// <summary>
        /// The vol is returned as text, not as a number.
        /// </summary>
        public string VOL { get; set; }
    }
}
