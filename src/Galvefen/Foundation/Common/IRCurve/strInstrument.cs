namespace Galvefen.Foundation.Common.IRCurve
{
    /// <summary>
    /// An instrument to bootstrap from: "deposit", "fra" (decimal rate), "futures" (price, the rate period 12/Period
    /// months from MaturityDate), "swap" (decimal par rate, fixed every 12/Period months), "bond" (clean price per 100,
    /// CouponRate decimal). Basis as IrDataCurve's.
    /// </summary>
    public class strInstrument
    {
        public string InstrumentType;
        public int Basis;
        public int Period;
        public int SettleDate;
        public int MaturityDate;
        public double Rate = double.NaN;
        public double CouponRate = double.NaN;
        /// <summary>Short-rate volatility of the futures convexity adjustment (forward = futures rate - sigma^2 t1 t2 / 2).</summary>
        public double ConvexityAdjustment;
    }
}
