using Galvefen.Model.DX;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.SwapCurve
{
    /// <summary>
    /// 掉期曲线
    /// </summary>
    public interface ISwapCurve
    {
        /// <summary>
        /// 掉期曲线-批量
        /// </summary>
        /// <param name="swapcurve"></param>
        /// <param name="inputs"></param>
        /// <returns></returns>
        List<SwapDataOut> GetData(DxSwapcurve swapcurve, List<SwapDataIn> inputs, string[] maturitys);

        /// <summary>
        /// This overload is keyed by curve short name and takes no SwapDataIn list; both overloads
        /// take maturities.
        /// </summary>
        List<SwapDataOut> GetData(string curveShortname , string[] maturitys);
    }
}
