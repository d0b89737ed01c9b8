namespace Galvefen.Model.DX
{
    public class DxSwapcurve
    {
        public string Shortname { get; set; }
        public string Pair { get; set; }
        public string Curveside { get; set; }
        public string Interpolationmethod { get; set; }
        public string Datasource { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Manual swap points of a curve (Shortname) at a tenor (MaturityShortname).
    /// </summary>
    public class DxSwapmanualdata
    {
        public string Shortname { get; set; }
        public string MaturityShortname { get; set; }
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
    }

    /// <summary>
    /// Live swap points of a pair at a tenor.
    /// </summary>
    public class Points
    {
        public string Pair { get; set; }
        public string MaturityShortname { get; set; }
        public decimal? Bid { get; set; }
        public decimal? Ask { get; set; }
        public string Location { get; set; }
        public string Replicatedupdate { get; set; }
    }
}
