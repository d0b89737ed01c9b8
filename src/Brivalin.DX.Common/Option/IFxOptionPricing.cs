/*
 * Declares the FX option pricing contract. It covers Greeks computed singly or in batch, payoff,
 * and solving strike or implied volatility back from a premium. It also covers conversions between
 * delta, strike and strike-type labels, forward rates and ATM delta, and FXO price calculation.
 * Dates are passed as strings throughout.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using System.Collections.Generic;
using Galvefen.Model.YuKon;

namespace Brivalin.DX.Common.Option
{
    /// <summary>
    /// Many methods come in overload pairs: one takes spot S with rd, rf and dates, the other takes
    /// a forward rate directly, so a caller that already holds a forward can skip those inputs.
    /// </summary>
    public interface IFxOptionPricing
    {
        /// <summary>
        /// 初始化配置参数
        /// </summary>
        void LoadConfig();

        /// <summary>
        /// 期权定价计算
        /// </summary>
        /// <returns>期权计算结果</returns>
        FxGreeks CalAll(FxArguments args);


        /// <summary>
        /// Batch counterpart of the single CalAll: it takes a list of FxArguments and returns a
        /// list of FxGreeks.
        /// </summary>
        List<FxGreeks> CalAll(List<FxArguments> args);

        void Clear();

        /// <summary>
        /// 期权损益计算
        /// </summary>
        /// <param name="payoffPo"></param>
        /// <returns></returns>
        PayoffResult CalPayoff(PayoffPo payoffPo);

        /// <summary>
        /// 通过Premium反解行使价并设置到args的Strike中
        /// </summary>
        /// <param name="args"></param>
        void CalStrikePriceByPremium(FxArguments args);

        /// <summary>
        /// 通过Premium+Vol反解行使价
        /// </summary>
        /// <param name="args"></param>
        double CalStrikePriceByPremiumAndVol(FxArguments args);

        /// <summary>
        /// 通过Premium反解隐含波动率
        /// </summary>
        /// <param name="args"></param>
        double CalImpliedVolatility(FxArguments args);

        /// <summary>
        /// 按照Tenor Type计算Delta
        /// </summary>
        /// <returns>Delta值</returns>
        double CalDeltaByTenorType(string tenorType, string displayType, string callPutFlag, double S, double fwdRate, double rd, double rf, double K, double V, string tradeDate, string expireDate);

        /// <summary>
        /// 根据Strike反推出相应的Type
        /// </summary>
        /// <returns></returns>
        string CalTypebyStrike(string globalType, double strikePrice, string callPutFlag, double S, double rd, double rf, double V, string tradeDate, string expireDate);

        /// <summary>
        /// 根据Strike反推出相应的Type
        /// </summary>
        /// <returns></returns>
        string CalTypeByStrike(double strikePrice, string callPutFlag, double fwdRate);

        /// <summary>
        /// 根据Spot计算出Fwd Rate
        /// </summary>
        double CalFwdRate(double S, double rd, double rf, string tradeDate, string expireDate);

        /// <summary>
        /// 根据Spot计算出ATM波动率对应的Delta值
        /// </summary>
        double CalATMD(double S, double rd, double rf, double V, string tradeDate, string expireDate);
        /// <summary>
        /// 根据ForwardRate计算出ATM波动率对应的Delta值
        /// </summary>
        double CalATMD(double fwdRate, double V, string tradeDate, string expireDate);

        /// <summary>
        /// 根据Striketype计算出相应的Strike
        /// </summary>
        double CalStrikeByType(string strikeType, string callPutFlag, double S, double rd, double rf, double V, string tradeDate, string expiryDate);

        /// <summary>
        /// 根据Striketype计算出相应的Strike
        /// </summary>
        double CalStrikeByType(string strikeType, string callPutFlag, double fwdRate);

        /// <summary>
        /// 根据Delta计算出相应的Strike
        /// </summary>
        double CalStrikeByDelta(string callPutFlag, double S, double delta, double rd, double rf, double V, string tradeDate, string expiryDate);
        /// <summary>
        /// 根据Delta计算出相应的Strike
        /// </summary>
        double CalStrikeByDelta(string callPutFlag, double fwdRate, double delta, double rf, double V, string tradeDate, string expiryDate);

        /// <summary>
        /// Batch counterpart of the single-parameter CalcPrice below, working on a list of
        /// FXOParam.
        /// </summary>
        List<FXOResult> CalcPrice(List<FXOParam> fxoParams);

        FXOResult CalcPrice(FXOParam fxoParam);
    }
}
