/*
 * Holds one output maturity and its computed swap points value.
 */
namespace Brivalin.DX.Common.Option.SwapCurve
{
   public class SwapDataOut
    {
        public string Maturity { get; set; }
        public decimal Points { get; set; }
    }
}
