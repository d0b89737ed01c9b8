/*
 * Holds one maturity's zero rate, forward rate and discount factor from a yield-curve reply.
 */
namespace Brivalin.DX.Common.Option.YieldCurve
{
    public class YieldCurveOut
    {
        public string Maturity { get; set; }
        public double ZeroRate { get; set; }
        public double ForwardRate { get; set; }
        public double DiscountFactor { get; set; }
    }
}
