/*
 * Enums used as calculation choices: tenor price terms, discount factor forms and interpolation
 * methods.
 */
namespace Brivalin.DX.Common.Option.Model
{
    /// <summary>
    /// Tenor牌价类型
    /// </summary>
    public enum OptionPriceTerm
    {
        ATM,
        RR25,
        BF25,
        RR10,
        BF10,
    }

    /// <summary>
    /// Maturity类型
    /// </summary>
    public enum DiscountFactor
    {
        Simple,
        Compound,
        Exponential
    }
    /// <summary>
    /// 插值方法
    /// </summary>
    public enum InterpolationMethod
    {
        Linear,
        Logarithmic,
        CubicSpline,
        VannaVolga,
        /// <summary>
        /// None is the last member, so a default-valued InterpolationMethod is Linear, not None.
        /// </summary>
        None
    }
}
