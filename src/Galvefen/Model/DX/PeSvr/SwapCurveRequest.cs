/*
 * Request to build a swap curve: calculation date, curve name, side, interpolation, data source,
 * type and underlying, with quote points in DATALIST and solver dates in SOLVERLIST.
 */
using System.Collections.Generic;

namespace Galvefen.Model.DX.PeSvr
{
    public class SwapCurveRequest
    {
        public string CALCDATE { get; set; }
        public string SHORTNAME { get; set; }
        public string CURVESIDE { get; set; }
        public string INTERPOLATIONMETHOD { get; set; }
        public string DATASOURCE { get; set; }
        public string TYPE { get; set; }
        public string UNDERLYING { get; set; }
        public List<CurveData> DATALIST { get; set; }
        public List<CurveData> SOLVERLIST { get; set; }
    }
}
