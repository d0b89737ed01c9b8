/*
 * FxArguments is the flat per-leg input that the engines read, including the quanto inputs that
 * QuantoEngine combines; FxGreeks holds one leg's premium and greeks.
 */
namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// Inputs of one option leg; doubles left NaN are looked up by the pricing (rates, spot, vol ...).
    /// </summary>
    public class FxArguments
    {
        public string LegNum { get; set; }
        public string Pair { get; set; }
        public string TradeDate { get; set; }
        public string ExpiryDate { get; set; }
        /// <summary>Call or Put</summary>
        public string Type { get; set; }
        public int T_Days { get; set; }
        /// <summary>
        /// T is separate from the integer T_Days and starts as NaN; QuantoEngine and VanillaEngine
        /// pass it to GBlackScholesHelper as it stands.
        /// </summary>
        public double T { get; set; } = double.NaN;
        public double S { get; set; } = double.NaN;
        /// <summary>
        /// VanillaEngine prices on F only when F is not NaN and the deal is a commodity or the
        /// model is GarmanKohlhagen; otherwise it uses S with drift rd - rf.
        /// </summary>
        public double F { get; set; } = double.NaN;
        public double K { get; set; } = double.NaN;
        public double V { get; set; } = double.NaN;
        public double rd { get; set; } = double.NaN;
        public double rf { get; set; } = double.NaN;
        public double Points { get; set; } = double.NaN;
        public double P { get; set; } = double.NaN;
        public double NotionalAmount { get; set; } = double.NaN;
        public string NCcy { get; set; }
        public DealDirection DealDirection { get; set; }
        public BankClient BankClient { get; set; }
        public OptionType OptionType { get; set; }
        public ExType ExType { get; set; }
        public DealType DealType { get; set; }
        public PricingModel PricingModel { get; set; }
        public string SurfaceShortname { get; set; }
        /// <summary>
        /// TouchEngine treats H above S as an up barrier, and H equal to S as already touched,
        /// which gives touch probability 1.
        /// </summary>
        public double H { get; set; } = double.NaN;
        public double L { get; set; } = double.NaN;
        public double Rebate { get; set; }
        public double RebateL { get; set; }
        public BarrierDirection HDirection { get; set; }
        public BarrierDirection LDirection { get; set; }
        public string StartWindow { get; set; }
        public string EndWindow { get; set; }
        public string Payment { get; set; }
        public string CommodityCcy { get; set; }
        public string FuturesCodeShortname { get; set; }
        public int VolDays { get; set; }
        public bool IsQuanto { get; set; }
        public string QuantoCurrency { get; set; }
        /// <summary>
        /// QuantoEngine discounts at rq and uses drift rd - rf - Correlation * V * QuantoV. For rd
        /// 0.05, rf 0.02, Correlation 0.5, V 0.1 and QuantoV 0.2 that is 0.03 - 0.01 = 0.02. Any of
        /// these left NaN makes the premium NaN.
        /// </summary>
        public double rq { get; set; } = double.NaN;
        public double ExchangeRate { get; set; } = double.NaN;
        public double QuantoV { get; set; } = double.NaN;
        public double Correlation { get; set; } = double.NaN;

        public FxArguments Copy()
        {
            // A shallow copy, but every member is a value type or an immutable string, so changing
            // the copy never alters the original.
            return (FxArguments)MemberwiseClone();
        }
    }

    /// <summary>
    /// Premium and greeks of one leg; NaN where not computed.
    /// </summary>
    public class FxGreeks
    {
        public string LegNum { get; set; }
        public double P { get; set; } = double.NaN;
        public double Delta { get; set; } = double.NaN;
        public double Gamma { get; set; } = double.NaN;
        public double Vega { get; set; } = double.NaN;
        public double Theta { get; set; } = double.NaN;
        public double Rho { get; set; } = double.NaN;
        public double Rho_d { get; set; } = double.NaN;
        public double Rho_f { get; set; } = double.NaN;
        public double Vanna { get; set; } = double.NaN;
        public double Volga { get; set; } = double.NaN;
    }
}
