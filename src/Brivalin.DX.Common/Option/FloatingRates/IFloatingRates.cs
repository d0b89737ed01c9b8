using Galvefen.Model.YuKon;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.FloatingRates
{
    /// <summary>
    /// 浮动期限利率接口
    /// </summary>
    public interface IFloatingRates
    {
        void LoadFloatingRates();

        /// <summary>
        /// 初始条件
        /// </summary>
        /// <param name="curves">浮动期限信息</param>
        /// <param name="list">浮动期限折现因子list</param>
        /// <returns></returns>
        bool InitCurves(Curves curves, List<CurvesRates> list);

        /// <summary>
        /// 获取折现因子
        /// </summary>
        /// <param name="curveShortName">浮动短期利率</param>
        /// <param name="baseDate">The exact value or the resulting date of a calculation equals the value of this input variable.</param>
        /// <param name="valDate">The exact value or the resulting date of a calculation equals the value of this input variable.</param>
        /// <returns>折现因子</returns>
        double GetFloatingRate(string curveShortName, int baseDate, int valDate);

        /// <summary>
        /// Takes the same curve short name and int dates as GetFloatingRate but returns a discount
        /// factor rather than a rate.
        /// </summary>
        double GetDiscountFactor(string curveShortname, int baseDate, int calDate);

        void Clear();

        /// <summary>
        /// A curve's definition and its rate points are fetched separately, keyed by the same short
        /// name.
        /// </summary>
        Curves GetCurves(string curvesShortname);

        List<CurvesRates> GetCurvesRates(string curvesShortname);

        List<Curves> GetAllCurves();
    }
}
