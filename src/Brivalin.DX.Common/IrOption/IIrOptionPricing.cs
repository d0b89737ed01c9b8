using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Brivalin.DX.Common.IrOption
{
    /// <summary>
    /// 通过利率期权的参数计算
    /// </summary>
    public interface IIrOptionPricing
    {
        /// <summary>
        /// 初始化配置参数
        /// </summary>
        void LoadConfig();

        /// <summary>
        /// 利率期权定价计算
        /// </summary>
        /// <returns>利率期权计算结果</returns>
        IrResult Cal(IrArgument args);

        void Clear();

    }
}
