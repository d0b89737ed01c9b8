using Galvefen.Foundation.Common.HisVolatility;
using Brivalin.Common;

namespace Brivalin.DX.Common.Option.HisVolCurve
{
    /// <summary>
    /// 接口类
    /// </summary>
    public interface IHisVol
    {
        /// <summary>
        /// 从数据库读取历史波动率配置
        /// </summary>
        void Load();

        /// <summary>
        /// 获取历史波动率
        /// </summary>
        /// <returns></returns>
        double GetHisVol(HisVolArgument arg);

        /// <summary>
        /// 批量获取历史波动率
        /// </summary>
        /// <returns></returns>
        HisVolResult GetBatchHisVol(HisVolArgument arg);

        void Clear();
    }
}
