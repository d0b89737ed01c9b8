using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.Func
{
    /// <summary>
    /// 公式功能处理
    /// </summary>
    public interface IFunc
    {
        /// <summary>
        /// 计算日期
        /// </summary>
        /// <returns></returns>
        List<FuncOut> CalcDate(FuncIn funcIn);
    }
}
