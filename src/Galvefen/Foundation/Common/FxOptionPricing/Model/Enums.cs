namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// Deal side. Aliases share one value; the first name declared is the one ToString() gives.
    /// </summary>
    public enum DealDirection
    {
        Buy = 0,
        DealOut = 0,
        Sell = 1,
        Mid = 2,
        MidValue = 2
    }

    /// <summary>
    /// Who quotes: BankBuyClientSell (alias OurBank) cuts to "B", ClientBank to "C".
    /// </summary>
    public enum BankClient
    {
        BankBuyClientSell = 0,
        OurBank = 0,
        ClientBank = 1
    }

    public enum CallPut
    {
        Call,
        Put
    }

    public enum OptionType
    {
        Vanilla,
        Digital,
        OneTouch,
        NoTouch,
        DoubleTouch,
        BarrierReverseUpOut,
        BarrierReverseUpIn,
        BarrierReverseDownIn,
        BarrierReverseDownOut,
        DoubleBarrierKnockIn,
        DoubleBarrierKnockOut,
        DoubleBarrierDownKnockOutUpKnockIn,
        DoubleBarrierDownKnockInUpKnockOut,
        ForwardStart
    }

    public enum ExType
    {
        European,
        American
    }

    public enum DealType
    {
        FX,
        Commodity
    }

    /// <summary>
    /// BlackScholes prices from the spot S, GarmanKohlhagen from the forward F.
    /// </summary>
    public enum PricingModel
    {
        BlackScholes,
        GarmanKohlhagen
    }

    public enum BarrierDirection
    {
        Up,
        Down
    }

    /// <summary>
    /// What a target request solves for.
    /// </summary>
    public enum ParamElement
    {
        None = 0,
        none = 0,
        Strike,
        Volatility
    }
}
