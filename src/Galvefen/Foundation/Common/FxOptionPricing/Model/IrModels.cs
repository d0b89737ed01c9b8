/*
 * Input and output records for interest-rate deals: IrArgument describes up to two legs, and
 * IrResult returns the price, ATM strike, implied vol, NPVs and per-date CashFlow rows.
 */
using System.Collections.Generic;

namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// Interest-rate deal: Type swaption, cap, floor, irs or crs. Dates yyyyMMdd, PayFreq payments a year,
    /// RP "pay"/"receive", LegType 1 fixed / 0 floating, QuoteTarget 1 or 2 solves that leg's rate.
    /// </summary>
    public class IrArgument
    {
        public string Type { get; set; }
        public string Pair { get; set; }
        /// <summary>
        /// Spot alone defaults to NaN; Strike, Fee and the other doubles default to 0, so an unset
        /// Strike cannot be told from a zero strike.
        /// </summary>
        public double Spot { get; set; } = double.NaN;
        public int QuoteTarget { get; set; }
        public double Strike { get; set; }
        public double Fee { get; set; }
        public string VolCube { get; set; }
        public string SwapStart { get; set; }
        public string SwapEnd { get; set; }
        public string Leg1Ccy { get; set; }
        /// <summary>
        /// Leg 1 defaults to fixed (1) and to "pay", while Leg2Type defaults to 0 (floating) and
        /// Leg2RP stays null unless set.
        /// </summary>
        public int Leg1Type { get; set; } = 1;
        public string Leg1Effective { get; set; }
        public string Leg1Maturity { get; set; }
        public string Leg1Tenor2 { get; set; }
        public double Leg1Notional { get; set; }
        public string Leg1RP { get; set; } = "pay";
        public double Leg1Coupon { get; set; }
        public double Leg1Spread { get; set; }
        public int Leg1PayFreq { get; set; }
        public string Leg1DfCurve { get; set; }
        public string Leg1FwdCurve { get; set; }
        public string Leg2Ccy { get; set; }
        public int Leg2Type { get; set; }
        public string Leg2RP { get; set; }
        public double Leg2Coupon { get; set; }
        public double Leg2Spread { get; set; }
        public int Leg2PayFreq { get; set; }
        public double Leg2Notional { get; set; }
        public string Leg2DfCurve { get; set; }
        public string Leg2FwdCurve { get; set; }
    }

    public class IrResult
    {
        /// <summary>
        /// P and ImpliedVol default to 0 rather than NaN, so a zero here does not by itself show
        /// that nothing was computed.
        /// </summary>
        public double P { get; set; }
        public double ATMStrike { get; set; }
        public double ImpliedVol { get; set; }
        public double NPV { get; set; }
        public double NPVwithoutFee { get; set; }
        /// <summary>
        /// Not initialised: null until cash flows are assigned.
        /// </summary>
        public List<CashFlow> CashFlows { get; set; }
    }

    /// <summary>
    /// One payment date: received and paid amounts, their net, discount factor and present value.
    /// </summary>
    public class CashFlow
    {
        public string PayDate { get; set; }
        public double PaymentR { get; set; }
        public double PaymentP { get; set; }
        public double NetPayments { get; set; }
        public double Discount { get; set; }
        public double PV { get; set; }
    }
}
