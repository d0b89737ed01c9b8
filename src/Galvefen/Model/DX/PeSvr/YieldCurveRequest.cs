/*
 * Request and reply shapes for building a yield curve: the request carries day count, discount
 * factor form, interpolation and spread settings as strings, with quotes in DATALIST and solver
 * dates in SOLVERLIST; each reply gives the rates at one solver date.
 */
using System.Collections.Generic;

namespace Galvefen.Model.DX.PeSvr
{
    public class YieldCurveRequest
    {
        public string SHORTNAME { get; set; }
        public string CALCDATE { get; set; }
        public string INTERPOLATIONMETHOD { get; set; }
        public string DAYCOUNT { get; set; }
        public string CURVESIDE { get; set; }
        public string UNDERLYING { get; set; }
        public string SPREAD { get; set; }
        public string DISCOUNTFACTORFORM { get; set; }
        public string EMC { get; set; }
        public string DMC { get; set; }
        public List<CurveData> DATALIST { get; set; }
        public List<CurveData> SOLVERLIST { get; set; }
    }

    /// <summary>
    /// Rates at one solver date, in percent; Dfrate the discount factor.
    /// </summary>
    public class YieldCurveReply
    {
        public string MATURITY { get; set; }
        /// <summary>
        /// Nullable, so a solver date can come back without a value for any of the three figures.
        /// </summary>
        public decimal? ZERORATE { get; set; }
        public decimal? FWDRATE { get; set; }
        public decimal? Dfrate { get; set; }
    }
}
