/*
 * Request types for option pricing: FXOParam carries request-wide settings and a list of LegParam,
 * and each leg holds contract terms plus optional bid/ask market inputs. BidAsk is the shared pair
 * type and derives its mid.
 */
using System.Collections.Generic;

namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// A bid/ask pair.
    /// </summary>
    public class BidAsk
    {
        public double Bid { get; set; }
        public double Ask { get; set; }
        /// <summary>
        /// Computed on every read, so it follows later changes to Bid or Ask; NaN on either side
        /// gives NaN. Example: 1.10 and 1.12 give 1.11.
        /// </summary>
        public double Mid { get { return (Bid + Ask) / 2; } }
    }

    /// <summary>
    /// Pricing request of an option or structure (one LegParam per leg).
    /// </summary>
    public class FXOParam
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string PricingDate { get; set; }
        public BankClient BankClient { get; set; }
        public bool NeedCalcPayoff { get; set; }
        public bool NeedCalcGreeks { get; set; }
        public string[] ExpectDates { get; set; }
        /// <summary>
        /// minX and maxX default to NaN rather than 0, so an unset bound can be told apart from a
        /// real bound of zero.
        /// </summary>
        public double minX { get; set; } = double.NaN;
        public double maxX { get; set; } = double.NaN;
        public string Field { get; set; }
        /// <summary>
        /// Defaults to None, which shares value 0 with the alias none.
        /// </summary>
        public ParamElement TargetType { get; set; }
        public string TargetLeg { get; set; }
        public string PremiumOrGreek { get; set; }
        public string PreChangePos { get; set; }
        public string OverrideType { get; set; }
        public string OverrideTarget { get; set; }
        public string OverrideValue { get; set; }
        public bool IsCustom { get; set; }
        /// <summary>
        /// Starts as an empty list, so a request without legs has Count 0 rather than null, unless
        /// a caller assigns null.
        /// </summary>
        public List<LegParam> Legs { get; set; } = new List<LegParam>();
    }

    /// <summary>
    /// One leg of a request; market inputs are bid/ask pairs (null: looked up).
    /// </summary>
    public class LegParam
    {
        public string LegNum { get; set; }
        public string Pair { get; set; }
        public string TradeDate { get; set; }
        public string ExpiryDate { get; set; }
        /// <summary>
        /// Unset enum members here take their 0 value: Call, Buy, BankBuyClientSell, Vanilla,
        /// European, FX, BlackScholes, and Up for both barrier directions.
        /// </summary>
        public CallPut CallPut { get; set; }
        /// <summary>
        /// K, NotionalAmount, H and L default to NaN; Rebate and RebateL default to 0.
        /// </summary>
        public double K { get; set; } = double.NaN;
        public string KTYPE { get; set; }
        public double NotionalAmount { get; set; } = double.NaN;
        public string NCcy { get; set; }
        public DealDirection DealDirection { get; set; }
        public BankClient BankClient { get; set; }
        public OptionType OptionType { get; set; }
        public ExType ExType { get; set; }
        public DealType DealType { get; set; }
        public PricingModel PricingModel { get; set; }
        public string SurfaceShortname { get; set; }
        public string CALCCURVE { get; set; }
        public double H { get; set; } = double.NaN;
        public double L { get; set; } = double.NaN;
        public double Rebate { get; set; }
        public double RebateL { get; set; }
        public BarrierDirection HDirection { get; set; }
        public BarrierDirection LDirection { get; set; }
        public string StartWindow { get; set; }
        public string EndWindow { get; set; }
        public string Payment { get; set; }
        public string PayoutType { get; set; }
        public string MarketType { get; set; }
        public string ExChange { get; set; }
        public string CommodityCcy { get; set; }
        public string FuturesCodeShortname { get; set; }
        public string FutureendDate { get; set; }
        /// <summary>
        /// Unlike the result types, these BidAsk inputs start as null; reading Bid or Mid before
        /// checking for null throws NullReferenceException.
        /// </summary>
        public BidAsk SpotRate { get; set; }
        public BidAsk V { get; set; }
        public BidAsk rd { get; set; }
        public BidAsk rf { get; set; }
        public BidAsk SwapPoints { get; set; }
        public BidAsk FwdRate { get; set; }
        public BidAsk DomDF { get; set; }
        public BidAsk ForeDF { get; set; }
    }
}
