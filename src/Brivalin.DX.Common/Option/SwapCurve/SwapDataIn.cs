/*
 * Carries one tenor's bid and ask quote into a swap curve calculation.
 */
namespace Brivalin.DX.Common.Option.SwapCurve
{
    public class SwapDataIn
    {
        public string Tenor { get; set; }
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
    }
}
