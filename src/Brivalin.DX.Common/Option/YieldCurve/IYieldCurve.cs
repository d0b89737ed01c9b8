using Galvefen.Model.DX;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.YieldCurve
{
    /// <summary>
    /// 收益率曲线
    /// </summary>
    public interface IYieldCurve
    {
        /// <summary>
        /// 加载收益率曲线配置
        /// </summary>
        void Load();
        /// <summary>
        /// 初始条件
        /// </summary>
        /// <param name="curves">收益率曲线信息</param>
        /// <param name="list">收益率曲线折现因子list</param>
        /// <returns></returns>
        bool InitCurves(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list);

        /// <summary>
        /// 创建收益率曲线
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="dates"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        bool CreateCurve(DxYieldcurveProperty curves, int[] dates, Double[] datas);

        /// <summary>
        /// 获取零息
        /// </summary>
        /// <param name="curveShortName"></param>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        double[] GetZeroRates(string curveShortName, int[] inputDates);

        /// <summary>
        /// 获取远期利率
        /// </summary>
        /// <param name="curveShortName"></param>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        double[] GetForwardRates(string curveShortName, int[] inputDates);

        /// <summary>
        /// 获取折现因子
        /// </summary>
        /// <param name="curveShortname">浮动短期利率</param>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        double[] GetDiscountFactors(string curveShortname, int[] inputDates);

        void Clear();

        /// <summary>
        /// 获取图形显示的数据,如果改收益率没有权限则，返回null
        /// </summary>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        List<YieldCurveOut> GetCurveData(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list, int[] inputDates);

        /// <summary>
        /// Despite the plural method name, this returns one property record, the type InitCurves,
        /// CreateCurve and GetCurveData take as curves.
        /// </summary>
        DxYieldcurveProperty GetYieldCurves(string curvesShortname);

        /// <summary>
        /// Returns curve data as the list InitCurves and GetCurveData accept, so both of their
        /// inputs can be fetched by short name.
        /// </summary>
        List<DxYieldcurveCurvedata> GetCurvedatas(string curvesShortname);
    }
}
