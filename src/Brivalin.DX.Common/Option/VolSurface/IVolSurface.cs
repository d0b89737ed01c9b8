/*
 * Declares the volatility surface service. It loads surfaces and their data, applies view
 * parameters, and reads implied volatility for a single point. It also provides batch surfaces and
 * strike bounds, and returns stored surface records, wing-fly and manual data, and tenor dates.
 * Implied-vol lookups take spot S, rates rd and rf, a deal direction, a call/put flag, base and
 * value dates as strings, and a sticky rule.
 */
using Galvefen.Model.DX;
using System.Collections.Generic;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Utils;
using Brivalin.DX.Common.Option.Func;

namespace Brivalin.DX.Common.Option.VolSurface
{
    public interface IVolSurface
    {
        /// <summary>
        /// 从数据库读取波动率曲面及相应的数据类表
        /// </summary>
        void LoadVolSurface();

        /// <summary>
        /// 根据波动率曲名加载参数曲面
        /// </summary>
        /// <param name="shortname"></param>
        /// <param name="vp"></param>
        void InputView(string shortname, VolsurfaceParams vp);

        /// <summary>
        /// Differs from GetImpliedVol by selecting the surface from the pair alone, and by taking
        /// xParam where that method takes an explicit delta.
        /// </summary>
        double GetImpliedVolByPair(string pair, DealDirection dealDirection, string callputFlag, double S, double rd, double rf, double xParam, string baseDate, string valDate, string stickyRule);

        double GetImpliedVol(string shortName, string pair, double S, double rd, double rf, DealDirection dealDirection, string callputFlag, double delta, string baseDate, string valDate, string stickyRule);

        /// <summary>
        /// 批量计算波动率面
        /// </summary>
        /// <param name="arrayValue"></param>
        /// <param name="surfaceInput"></param>
        /// <returns></returns>
        int GetBatchImpliedVolSurface(ArrayVolatility arrayValue, VolSurfaceInput surfaceInput);

        void Clear();

        /// <summary>
        /// Returns an int and hands back two strikes, strikeP10P and strikeP10C, through out
        /// parameters for the given surface, pair and spot S.
        /// </summary>
        int GetMinMaxStrikePrice(string shortName, string pair, double S, out double strikeP10P, out double strikeP10C);

        /// <summary>
        /// Returns a list of VolSurfOut rows computed from a single VolSurfIn.
        /// </summary>
        List<VolSurfOut> GetSurface(VolSurfIn inparams);

        /// <summary>
        /// 按照Volsurface获取WingFly数据
        /// </summary>
        /// <param name="surfaceShortname"></param>
        /// <returns></returns>
        List<DxVolsurfacewf> GetVolsurfacewfs(string surfaceShortname);

        /// <summary>
        /// 按照Volsurface获取Manualdata数据
        /// </summary>
        /// <param name="surfaceShortname"></param>
        /// <returns></returns>
        List<DxVolsurfacemanualdata> GetVolsurfacemanualdata(string surfaceShortname);

        /// <summary>
        ///获取所有波动率，如果当前没有权限，则返回null
        /// </summary>
        /// <returns></returns>
        List<DxVolsurface> GetAllVolsurface();

        /// <summary>
        /// 通过shortname获取一个波动率，如果当前没有权限，则返回null
        /// </summary>
        /// <param name="volsurfaceShortname"></param>
        /// <returns></returns>
        DxVolsurface GetVolsurfaceByShortname(string volsurfaceShortname);

        /// <summary>
        /// Pair-keyed counterpart of GetVolsurfaceByShortname.
        /// </summary>
        DxVolsurface GetVolsurfaceByPair(string pair);

        /// <summary>
        /// 获取波动率曲面日期列表
        /// </summary>
        /// <param name="Volsurface"></param>
        /// <returns>波动率曲面日期列表</returns>
        BidirectionalMapping<string, FuncOut> GetSurfaceTennorDate(DxVolsurface Volsurface);
    }
}
