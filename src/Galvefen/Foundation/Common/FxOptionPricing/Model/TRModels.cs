/*
 * Wire format of the pricing server: TRFXOParam wraps TRResuset requests, each with TRLegParam
 * legs whose values are all strings. TRFXOResult returns one Result per request, with per-leg
 * TRLegResult entries. Premiums and greeks come back as BidAsk and Greek objects rather than text.
 */
using System.Collections.Generic;

namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// Pricing-server request: one TRResuset per option or structure.
    /// </summary>
    public class TRFXOParam
    {
        /// <summary>
        /// No initialiser: REQUESTDATALIST is null until assigned, unlike RespDataList in the
        /// result.
        /// </summary>
        public List<TRResuset> REQUESTDATALIST { get; set; }
    }

    /// <summary>
    /// One structure: flags are "Y"/"N", BankClient its first letter ("B"/"C"), ExpectDates comma separated.
    /// </summary>
    public class TRResuset
    {
        public string OptionId { get; set; }
        /// <summary>M(id), B(id) or A(sk)</summary>
        public string FIELD { get; set; }
        /// <summary>
        /// The only typed member besides IsCustom and OPTIONLIST; None and none share value 0.
        /// </summary>
        public ParamElement TARGETTYPE { get; set; }
        public string TARGETOPTION { get; set; }
        public string PREMIUMORGREEK { get; set; }
        /// <summary>
        /// These flags are strings, so "Y", "N", null or any other text may arrive here.
        /// </summary>
        public string needCalcPayoff { get; set; }
        public string needcalcGreeks { get; set; }
        /// <summary>
        /// Range bounds arrive as text, with differing capitalisation in minX and MaxX; either may
        /// be null or empty.
        /// </summary>
        public string minX { get; set; }
        public string MaxX { get; set; }
        public string ExpectDates { get; set; }
        /// <summary>
        /// CALCDATE and ExpectDates are plain text; ExpectDates packs several dates into one
        /// comma-separated string rather than the array used by FXOParam.
        /// </summary>
        public string CALCDATE { get; set; }
        public string BankClient { get; set; }
        public string OverrideType { get; set; }
        public string OverrideTarget { get; set; }
        /// <summary>"bid:ask"</summary>
        public string OverrideOption { get; set; }
        public string PreChangePos { get; set; }
        public bool IsCustom { get; set; }
        /// <summary>
        /// OPTIONLIST is null until assigned.
        /// </summary>
        public List<TRLegParam> OPTIONLIST { get; set; }
    }

    /// <summary>
    /// One leg, all as text: pairs of values are "bid:ask", SIDE "B"/"A", CALLPUT "C"/"P", EXTYPE "A"/"E".
    /// </summary>
    public class TRLegParam
    {
        public string LegNum { get; set; }
        public string VOLSHORTNAME { get; set; }
        public string UNDERLYING { get; set; }
        /// <summary>
        /// STRIKE is a single string here, whereas TRLegResult returns Strike as a bid/ask pair.
        /// </summary>
        public string STRIKE { get; set; }
        public string STRIKETYPE { get; set; }
        public string BankClient { get; set; }
        public string OPTIONTYPE { get; set; }
        public string DEALTYPE { get; set; }
        public string SPOT { get; set; }
        public string SIDE { get; set; }
        public string CALLPUT { get; set; }
        public string MATURITY { get; set; }
        public string EXTYPE { get; set; }
        public string Notional { get; set; }
        public string Vol { get; set; }
        public string CALCCURVE { get; set; }
        public string SwapPoint { get; set; }
        public string DomRate { get; set; }
        public string ForeRate { get; set; }
        public string DomDF { get; set; }
        public string ForeDF { get; set; }
        public string Exchange { get; set; }
        public string FutureendDate { get; set; }
        public string CmdtyCcy { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// A single Barrier and Rebate, unlike the H/L and Rebate/RebateL pairs of LegParam.
        /// </summary>
        public string Barrier { get; set; }
        /// <summary>"U"/"D"</summary>
        public string BarrierDirection { get; set; }
        public string Rebate { get; set; }
        public string PayoutType { get; set; }
        public string MarketType { get; set; }
    }

    public class TRFXOResult
    {
        /// <summary>
        /// Starts empty, so a response with no results has Count 0 rather than null.
        /// </summary>
        public List<Result> RespDataList { get; set; } = new List<Result>();
    }

    /// <summary>
    /// Premiums (spot and forward, per cent, pips and amount, each currency) and greeks answered by the server.
    /// </summary>
    public class TRPremium
    {
        /// <summary>
        /// Every member starts as a zero-valued object. Unlike PremiumResult there is a single Rho,
        /// with no Rho_d or Rho_f, and the premium names use Spot/Fwd and AmountPre.
        /// </summary>
        public BidAsk Premium { get; set; } = new BidAsk();
        public BidAsk SpotCcy1PerPre { get; set; } = new BidAsk();
        public BidAsk SpotCcy2PerPre { get; set; } = new BidAsk();
        public BidAsk SpotCcy1PipsPre { get; set; } = new BidAsk();
        public BidAsk SpotCcy2PipsPre { get; set; } = new BidAsk();
        public BidAsk SpotCcy1AmountPre { get; set; } = new BidAsk();
        public BidAsk SpotCcy2AmountPre { get; set; } = new BidAsk();
        public BidAsk FwdCcy1PerPre { get; set; } = new BidAsk();
        public BidAsk FwdCcy2PerPre { get; set; } = new BidAsk();
        public BidAsk FwdCcy1PipsPre { get; set; } = new BidAsk();
        public BidAsk FwdCcy2PipsPre { get; set; } = new BidAsk();
        public BidAsk FwdCcy1AmountPre { get; set; } = new BidAsk();
        public BidAsk FwdCcy2AmountPre { get; set; } = new BidAsk();
        public GreekPo Delta { get; set; } = new GreekPo();
        public GreekPo Gamma { get; set; } = new GreekPo();
        public Greek Vega { get; set; } = new Greek();
        public Greek Theta { get; set; } = new Greek();
        public Greek Volga { get; set; } = new Greek();
        public Greek Vanna { get; set; } = new Greek();
        public Greek Rho { get; set; } = new Greek();
    }

    public class Result : TRPremium
    {
        /// <summary>
        /// Both lists start empty, whereas FXOResult.Payoffs starts null.
        /// </summary>
        public List<PayoffCurve> PayoffList { get; set; } = new List<PayoffCurve>();
        public List<TRLegResult> LegResultList { get; set; } = new List<TRLegResult>();
    }

    /// <summary>
    /// One leg of a Result, with the same premium and greek members as the structure.
    /// </summary>
    public class TRLegResult : TRPremium
    {
        public string LegNum { get; set; }
        public string ExpiryDate { get; set; }
        public string ExpiryTenor { get; set; }
        public string DeliveryDate { get; set; }
        public string SpotDate { get; set; }
        /// <summary>
        /// Market data come back as bid/ask pairs, including Strike, which LegResult holds as a
        /// single double K.
        /// </summary>
        public BidAsk Spot { get; set; } = new BidAsk();
        public BidAsk Swappoint { get; set; } = new BidAsk();
        public BidAsk Dcurverate { get; set; } = new BidAsk();
        public BidAsk Fcurverate { get; set; } = new BidAsk();
        public BidAsk Strike { get; set; } = new BidAsk();
        public BidAsk Volatility { get; set; } = new BidAsk();
        public BidAsk DomDF { get; set; } = new BidAsk();
        public BidAsk ForeDF { get; set; } = new BidAsk();
    }
}
