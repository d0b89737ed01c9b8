/*
 * Reference market cut-off and end-of-day times with their time zones; DxVolsurface inherits these
 * fields.
 */
namespace Galvefen.Model.DataManager.StaticData
{
    public class FxoRefMkt
    {
        public string RererenceMarket { get; set; }
        public string CutoffTime { get; set; }
        public string TimeZone { get; set; }
        public string EndofDaytime { get; set; }
        public string EndofDaytimeZone { get; set; }
    }
}
