/*
 * Result types: Greek and GreekPo hold one sensitivity in four units and add member by member.
 * PremiumResult groups bid/ask premiums and greeks. FXOResult, for a whole structure, and
 * LegResult, for one leg, extend it with identifying fields.
 */
using System.Collections.Generic;

namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// A greek: the value, in percent, in the foreign and in the domestic currency.
    /// </summary>
    public class Greek
    {
        public double greek { get; set; }
        public double Percent { get; set; }
        public double Fore { get; set; }
        public double Dom { get; set; }

        /// <summary>
        /// Returns a new object whose four members are the sums and leaves both operands unchanged;
        /// a null operand throws NullReferenceException. Example: greek 1 plus greek 3 gives greek
        /// 4.
        /// </summary>
        public static Greek operator +(Greek a, Greek b)
        {
            return new Greek { greek = a.greek + b.greek, Percent = a.Percent + b.Percent, Fore = a.Fore + b.Fore, Dom = a.Dom + b.Dom };
        }
    }

    /// <summary>
    /// Delta and gamma.
    /// </summary>
    public class GreekPo : Greek
    {
        /// <summary>
        /// Needed so that adding two GreekPo values yields a GreekPo that can be assigned to Delta
        /// or Gamma; with only the base operator the sum would be typed Greek.
        /// </summary>
        public static GreekPo operator +(GreekPo a, GreekPo b)
        {
            return new GreekPo { greek = a.greek + b.greek, Percent = a.Percent + b.Percent, Fore = a.Fore + b.Fore, Dom = a.Dom + b.Dom };
        }
    }

    /// <summary>
    /// Prices of one leg or of a whole structure, bid and ask (F...: forward premium).
    /// </summary>
    public class PremiumResult
    {
        /// <summary>
        /// Every member starts as a zero-valued object, so a fresh result can be read, or
        /// accumulated into with the greek + operators, without null checks.
        /// </summary>
        public BidAsk P { get; set; } = new BidAsk();
        public BidAsk Ccy1PerPrice { get; set; } = new BidAsk();
        public BidAsk Ccy2PerPrice { get; set; } = new BidAsk();
        public BidAsk Ccy1PipsPrice { get; set; } = new BidAsk();
        public BidAsk Ccy2PipsPrice { get; set; } = new BidAsk();
        public BidAsk Ccy1Premium { get; set; } = new BidAsk();
        public BidAsk Ccy2Premium { get; set; } = new BidAsk();
        public BidAsk FCcy1PerPrice { get; set; } = new BidAsk();
        public BidAsk FCcy2PerPrice { get; set; } = new BidAsk();
        public BidAsk FCcy1PipsPrice { get; set; } = new BidAsk();
        public BidAsk FCcy2PipsPrice { get; set; } = new BidAsk();
        public BidAsk FCcy1Premium { get; set; } = new BidAsk();
        public BidAsk FCcy2Premium { get; set; } = new BidAsk();
        public GreekPo Delta { get; set; } = new GreekPo();
        public GreekPo Gamma { get; set; } = new GreekPo();
        public Greek Vega { get; set; } = new Greek();
        public Greek Theta { get; set; } = new Greek();
        public Greek Rho { get; set; } = new Greek();
        public Greek Rho_d { get; set; } = new Greek();
        public Greek Rho_f { get; set; } = new Greek();
        public Greek Vanna { get; set; } = new Greek();
        public Greek Volga { get; set; } = new Greek();
    }

    /// <summary>
    /// Inherits PremiumResult's premium and greek members for the whole structure, with per-leg
    /// detail in Legs.
    /// </summary>
    public class FXOResult : PremiumResult
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public List<LegResult> Legs { get; set; } = new List<LegResult>();
        /// <summary>
        /// Not initialised, unlike Legs: null until payoffs are assigned.
        /// </summary>
        public List<PayoffCurve> Payoffs { get; set; }
    }

    /// <summary>
    /// Per-leg result: the same premium and greek members as the structure, plus the leg's dates
    /// and market data as bid/ask pairs.
    /// </summary>
    public class LegResult : PremiumResult
    {
        public string LegNum { get; set; }
        public DealDirection DealDirection { get; set; }
        public string ExpiryDate { get; set; }
        public string ExpiryTenor { get; set; }
        public string DeliveryDate { get; set; }
        public string SpotDate { get; set; }
        /// <summary>
        /// NaN marks a strike that is not set, while the BidAsk members below start at zero.
        /// </summary>
        public double K { get; set; } = double.NaN;
        public BidAsk SpotRate { get; set; } = new BidAsk();
        public BidAsk Volatility { get; set; } = new BidAsk();
        public BidAsk DomRate { get; set; } = new BidAsk();
        public BidAsk ForeRate { get; set; } = new BidAsk();
        public BidAsk SwapPoints { get; set; } = new BidAsk();
        public BidAsk FwdRate { get; set; } = new BidAsk();
        public BidAsk DomDF { get; set; } = new BidAsk();
        public BidAsk ForeDF { get; set; } = new BidAsk();
    }
}
