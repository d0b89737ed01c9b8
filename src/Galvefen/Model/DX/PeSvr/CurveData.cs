namespace Galvefen.Model.DX.PeSvr
{
    /// <summary>
    /// One point of a curve request (DATALIST), solver date (SOLVERLIST) or swap curve reply.
    /// </summary>
    public class CurveData
    {
        public string TENOR { get; set; }
        public string MATURITY { get; set; }
        public decimal? BID { get; set; }
        public decimal? ASK { get; set; }
        public string CURVETYPE { get; set; }
        public string SHORTNAME { get; set; }
        public string SPREAD { get; set; }
        public string STARTDATECONVENTION { get; set; }
    }
}
