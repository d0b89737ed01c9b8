/*
 * Provides the shared base for FX option pricers. It caches two maps, from currency pair to
 * volatility surface name and from surface name to surface record, and supplies closed-form
 * helpers that turn strike labels such as ATMF, 2%OTMS or 25D into strikes, and strikes back into
 * labels. Concrete subclasses implement the payoff, price, Greeks, strike-from-premium and
 * implied-volatility members. LoadConfig fills the caches once from the injected IFxoPair and
 * IVolSurface services, guarded by reLoad, and UnLoad resets that flag and clears the caches so
 * the next Load rebuilds them. The strike, label and delta helpers keep no state and measure time
 * as the year fraction from DateExHelper.Days2Year.
 */
using Brivalin.Common;
using Brivalin.Common.Core;
using Brivalin.Common.Data;
using Brivalin.DX.Common.BaseData;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Option.HisVolCurve;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.Common.Price;
using Galvefen.DAL.Interface.DataManager.StaticData;
using Galvefen.DAL.Interface.DX;
using Galvefen.DAL.Interface.Pricing;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DataManager.StaticData;
using Galvefen.Model.DX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Option
{
   public abstract class BaseFxOptionPricing : IBaseData, IFxOptionPricing
    {
        /// <summary>
        /// Absolute gap below which a strike and a reference price count as equal, which yields an
        /// ATMS, ATMD or ATMF label instead of a percentage.
        /// </summary>
        private const double Tolerance = 0.000000000001;
        /// <summary>
        /// 是否重新加载配置，为了性能考虑，现在对于波动率曲线配置等不会频繁变化的配置需加载一次，然后缓存
        /// </summary>
        protected bool reLoad = true;
        /// <summary>
        /// Pair_Volsurface对应
        /// </summary>
        protected BidirectionalMapping<string, string> dicPair2Surface = new BidirectionalMapping<string, string>();
        /// <summary>
        /// Volsurface_DxVolsurface对应
        /// </summary>
        protected BidirectionalMapping<string, DxVolsurface> dicSurface2Po = new BidirectionalMapping<string, DxVolsurface>();
        /// <summary>
        /// 加载相关配置
        /// </summary>
        public virtual void LoadConfig()
        {
            // Once the caches are built, later calls return at once until UnLoad sets reLoad back
            // to true.
            if (!this.reLoad)
                return;
            // The flag is cleared before any loading, so if a service call below throws, later
            // calls do not retry until UnLoad runs.
            this.reLoad = false;
            // Emptying both maps first keeps a rebuild from mixing in entries from an earlier
            // load.
            this.Clear();
            // Requires the IFxoPair property to be assigned; only pairs that have both a pair code
            // and a volatility curve name enter the pair-to-surface map.
            List<Galvefen.Model.DX.FxoPair> allPairs = this.IFxoPair.GetAllPairs();
            foreach (Galvefen.Model.DX.FxoPair fxoPair in allPairs)
            {
                if (fxoPair != null && !string.IsNullOrEmpty(fxoPair.Pair) && !string.IsNullOrEmpty(fxoPair.Volatilitycurve))
                    this.dicPair2Surface.Add(fxoPair.Pair, fxoPair.Volatilitycurve);
            }
            // Requires IVolSurface to be assigned; surfaces without a short name are skipped,
            // because the short name is the map key.
            List<DxVolsurface> allVolsurface = this.IVolSurface.GetAllVolsurface();
            foreach (DxVolsurface dxVolsurface in allVolsurface)
            {
                if (dxVolsurface != null && !string.IsNullOrEmpty(dxVolsurface.VolsurfaceShortname))
                    this.dicSurface2Po.Add(dxVolsurface.VolsurfaceShortname, dxVolsurface);
            }
        }

        /// <summary>
        /// Empties both caches without touching reLoad, so a later LoadConfig still returns early
        /// unless UnLoad has run.
        /// </summary>
        public virtual void Clear()
        {
            this.dicPair2Surface.Clear();
            this.dicSurface2Po.Clear();
        }
        /// <summary>
        /// 计算期权或结构的损益
        /// </summary>
        /// <param name="payoffPo">期权或结构的相关参数</param>
        /// <returns></returns>
        public abstract PayoffResult CalPayoff(PayoffPo payoffPo);
        /// <summary>
        /// 计算结果
        /// </summary>
        /// <param name="fxoParams">相关的参数</param>
        /// <returns></returns>
        public abstract List<FXOResult> CalcPrice(List<FXOParam> fxoParams);
        /// <summary>
        /// 计算结果
        /// </summary>
        /// <param name="fxoParam">相关的参数</param>
        /// <returns></returns>
        public abstract FXOResult CalcPrice(FXOParam fxoParam);
        /// <summary>
        /// These abstract members, together with CalPayoff and the CalcPrice overloads, are what
        /// each concrete pricer must supply; none of the helpers in this class call them.
        /// </summary>
        public abstract FxGreeks CalAll(FxArguments args);
        public abstract List<FxGreeks> CalAll(List<FxArguments> args);
        public abstract void CalStrikePriceByPremium(FxArguments args);
        public abstract double CalStrikePriceByPremiumAndVol(FxArguments args);
        public abstract double CalImpliedVolatility(FxArguments args);
        /// <summary>
        /// 将参数类型转换为PayoffPo的参数类型
        /// </summary>
        /// <param name="payoffPo"></param>
        /// <returns></returns>
        protected List<FxArguments> ConvertToArgs(PayoffPo payoffPo)
        {
            List<FxArguments> FxArgslist = new List<FxArguments>();
            // Counter for default leg names. It advances only when a leg has no LegNum, so legs
            // named null, A and null become Leg1, A and Leg2.
            int legnum = 1;
            // Legs must be non-null here; CheckPayoffPo rejects a null or empty Legs list. Every
            // leg takes the structure-level Pair.
            foreach (var leg in payoffPo.Legs)
            {
                // Fields are copied one to one from the leg, with ExpireDate becoming ExpiryDate
                // and CallPutFlag becoming Type.
                var item = new FxArguments()
                {
                    Pair = payoffPo.Pair,
                    TradeDate = leg.TradeDate,
                    ExpiryDate = leg.ExpireDate,
                    S = leg.S,
                    rd = leg.rd,
                    rf = leg.rf,
                    Points = leg.Points,
                    LegNum = leg.LegNum,
                    V = leg.V,
                    Type = leg.CallPutFlag,
                    K = leg.K,
                    NotionalAmount = leg.NotionalAmount,
                    DealDirection = leg.DealDirection,
                    NCcy = leg.NCcy,
                    SurfaceShortname = leg.SurfaceShortname,
                    H = leg.H,
                    L = leg.L,
                    Rebate = leg.Rebate,
                    RebateL = leg.RebateL,
                    ExType = leg.ExType,
                    StartWindow = leg.StartWindow,
                    EndWindow = leg.EndWindow,
                    OptionType = leg.OptionType,
                    HDirection = leg.HDirection,
                    LDirection = leg.LDirection,
                    Payment = leg.Payment,
                    DealType = leg.DealType,
                    PricingModel = leg.PricingModel,
                    CommodityCcy = leg.CommodityCcy,
                    F = leg.F
                };
                if (string.IsNullOrEmpty(item.LegNum))
                    item.LegNum = "Leg" + legnum++;
                // A NaN notional falls back to 1; other notionals, including zero, pass through
                // unchanged.
                if (double.IsNaN(item.NotionalAmount))
                    item.NotionalAmount = 1;
                FxArgslist.Add(item);
            }
            return FxArgslist;
        }
        /// <summary>
        /// 校验参数是否符合要求
        /// </summary>
        /// <param name="payoffPo"></param>
        /// <returns></returns>
        protected bool CheckPayoffPo(PayoffPo payoffPo)
        {
            // Each failed check logs a warning and returns false rather than throwing, so callers
            // must test the result before using the legs.
            if (payoffPo == null)
            {
                LogHelper.Warn(string.Format("CheckPayoffPo failed, PayoffPo is null "));
                return false;
            }
            // An empty ExpectDates array fails just as a null one does.
            if (payoffPo.ExpectDates == null || payoffPo.ExpectDates.Length == 0)
            {
                LogHelper.Warn(string.Format("CheckPayoffPo failed, ExpectDates is null "));
                return false;
            }
            if (payoffPo.Legs == null || payoffPo.Legs.Count == 0)
            {
                LogHelper.Warn(string.Format("CheckPayoffPo failed, Legs is null "));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据Tenor, DisplayType计算Delta值
        /// </summary>
        /// <param name="tenorType">SPOT or FWD</param>
        /// <param name="displayType">PIPS or PERCENT(refer to Strategy page into Premium currency)</param>
        /// <param name="callPutFlag">Call or Put</param>
        /// <param name="S">Spot Reference</param>
        /// <param name="fwdRate">Forward Rate</param>
        /// <param name="rd">Domestic Ccy Rate</param>
        /// <param name="rf">Foreign Ccy Rate</param>
        /// <param name="K">Strike</param>
        /// <param name="V">Volatility</param>
        /// <param name="tradeDate">tradeDate</param>
        /// <param name="expireDate">expireDate</param>
        /// <returns></returns>
        public double CalDeltaByTenorType(string tenorType, string displayType, string callPutFlag,
            double S, double fwdRate,double rd, double rf, double K, double V, string tradeDate, string expireDate)
        {
            // NaN is the result when a flag is null or empty, when callPutFlag starts with neither
            // c nor p, or when the tenor/display pair is not one of spot or fwd with pips or
            // percent.
            double Delta = double.NaN;
            if (string.IsNullOrEmpty(tenorType) || string.IsNullOrEmpty(displayType) || string.IsNullOrEmpty(callPutFlag))
            {
                Galvefen.Foundation.Utils.Logger.LoggerManager.Instance().GetRootLogger().Warn($"tenorType or displayType or callPutFlag is null");
                return Delta;
            }

            // Year fraction between the two dates, used as T both in d1 and in the exp(-rf T)
            // discount factor.
            double Days365 = DateExHelper.Days2Year(tradeDate, expireDate);
            // d1 is taken on the forward. For K equal to the forward, V = 0.1 and T = 1, d1 = (0 +
            // 0.005) / 0.1 = 0.05.
            double d1 = (Math.Log(fwdRate / K) + 0.5 * V * V * Days365) / (V * Math.Sqrt(Days365));
            int phi;
            // phi is +1 for calls and -1 for puts, matched case-insensitively on the first letter,
            // so one formula serves both sides.
            if (callPutFlag.ToLower().StartsWith("c"))
            {
                phi = 1;
            }
            else if (callPutFlag.ToLower().StartsWith("p"))
            {
                phi = -1;
            }
            else
            {
                // An unrecognised flag returns NaN without logging, unlike the empty-flag case
                // above.
                return Delta;
            }
            // Comparisons below use lowercased values, so SPOT, Spot and spot all match.
            tenorType = tenorType.ToLower();
            displayType = displayType.ToLower();
            if (tenorType.Equals("spot") && displayType.Equals("pips"))
            {
                // Spot pips delta: the forward pips delta discounted by exp(-rf T).
                Delta = phi * Math.Exp(-rf * Days365) * MathExHelper.CND(phi * d1);
            }
            else if (tenorType.Equals("spot") && displayType.Equals("percent"))
            {
                // Spot premium-adjusted delta: it uses d2 = d1 - V√T, scales by K / forward and
                // discounts by exp(-rf T).
                Delta = phi * Math.Exp(-rf * Days365) * K / fwdRate * MathExHelper.CND(phi * (d1 - V * Math.Sqrt(Days365)));
            }
            else if (tenorType.Equals("fwd") && displayType.Equals("pips"))
            {
                // Forward pips delta, undiscounted. In the d1 = 0.05 example a call gives N(0.05)
                // ≈ 0.520.
                Delta = phi * MathExHelper.CND(phi * d1);
            }
            else if (tenorType.Equals("fwd") && displayType.Equals("percent"))
            {
                // Forward premium-adjusted delta: the same as the spot percent case without the
                // exp(-rf T) factor.
                Delta = phi * K / fwdRate * MathExHelper.CND(phi * (d1 - V * Math.Sqrt(Days365)));
            }
            return Delta;
        }

        /// <summary>
        /// 根据globalType,strike计算Type
        /// type：ATMS,ATMD,ATMF,ITM value%,OTM value%,strike本身
        /// globaltype:Spot,DNS,Forward
        /// </summary>
        /// <param name="globalType">Spot,DNS and Forward</param>
        /// <param name="strikePrice">strike</param>
        /// <param name="callPutFlag">CALL PUT</param>
        /// <param name="S">即期价格</param>
        /// <param name="rd">本币利率</param>
        /// <param name="rf">外币利率</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">起始日</param>
        /// <param name="expireDate">到期时间</param>
        /// <returns>ATMS,ATMD,ATMF,ITM value%,OTM value%,strike本身</returns>
        public string CalTypebyStrike(string globalType, double strikePrice , string callPutFlag, double S, double rd, double rf, double V, string tradeDate, string expireDate)
        {
            string Type = "";
            // With a global type, the strike is labelled against one reference. Spot uses S with
            // suffix S, dns uses the ATMD level with suffix D, and forward uses the forward rate
            // with suffix F; any other value leaves the result empty.
            if (!string.IsNullOrEmpty(globalType))
            {
                if (globalType.ToLower().Equals("spot"))
                {
                    Type = CalTypebyStrike(strikePrice, callPutFlag, S, "S");
                }
                else if (globalType.ToLower().Equals("dns"))
                {
                    double ATMD = CalATMD(S, rd, rf, V, tradeDate, expireDate);
                    Type = CalTypebyStrike(strikePrice, callPutFlag, ATMD, "D");
                }
                else if (globalType.ToLower().Equals("forward"))
                {
                    double FwdRate = CalFwdRate(S, rd, rf, tradeDate, expireDate);
                    Type = CalTypebyStrike(strikePrice, callPutFlag, FwdRate, "F");
                }
            }
            else
            {
                // Without a global type, exact matches to spot and then to the ATMD level are
                // tried first. Anything else is labelled against the forward, which can still come
                // out as ATMF.
                if (Math.Abs(strikePrice - S) < Tolerance)
                {
                    Type = "ATMS";
                }
                else if (Math.Abs(strikePrice - CalATMD(S, rd, rf, V, tradeDate, expireDate)) < Tolerance)
                {
                    Type = "ATMD";
                }
                else
                {
                    double FwdRate = CalFwdRate(S, rd, rf, tradeDate, expireDate);
                    Type = CalTypebyStrike(strikePrice, callPutFlag, FwdRate, "F");
                }
            }
            return Type;
        }

        /// <summary>
        /// Builds the label from the percentage gap between strike and basePrice. For example,
        /// basePrice 6.40 and a 6.50 call give (6.50 / 6.40 - 1) × 100 = 1.5625, labelled
        /// 1.56%OTMF.
        /// </summary>
        private string CalTypebyStrike(double strikePrice, string callPutFlag, double basePrice, string tailType)
        {
            string Type = "";
            if (Math.Abs(strikePrice - basePrice) < Tolerance)
            {
                Type = "ATM" + tailType;
            }
            else if (strikePrice < basePrice)
            {
                // Below the base, a put is out of the money and a call is in the money. A flag
                // starting with neither letter leaves the side empty, giving a label like 1.56%F.
                double percent = (1 - strikePrice / basePrice) * 100;
                if (callPutFlag.ToLower().StartsWith("p"))
                {
                    Type = "OTM";
                }
                else if (callPutFlag.ToLower().StartsWith("c"))
                {
                    Type = "ITM";
                }
                // The N2 format rounds to two decimals, and that rounded text drives both the zero
                // test and the label.
                string value = string.Format("{0:N2}", percent);
                // A gap that rounds to 0.00 is reported as ATM, so a strike of 6.4001 against 6.40
                // becomes ATM plus the suffix rather than 0.00%.
                if ("0.00".Equals(value))
                {
                    Type = string.Format("ATM{0}", tailType);
                }
                else
                {
                    Type = string.Format("{0:N2}%{1}{2}", percent, Type, tailType);
                }
            }
            else if (strikePrice > basePrice)
            {
                // Above the base the sides swap: a call is out of the money and a put is in the
                // money.
                double percent = (strikePrice / basePrice - 1) * 100;
                if (callPutFlag.ToLower().StartsWith("p"))
                {
                    Type = "ITM";
                }
                else if (callPutFlag.ToLower().StartsWith("c"))
                {
                    Type = "OTM";
                }
                string value = string.Format("{0:N2}", percent);
                if ("0.00".Equals(value))
                {
                    Type = string.Format("ATM{0}", tailType);
                }
                else
                {
                    Type = string.Format("{0:N2}%{1}{2}", percent, Type, tailType);
                }
            }
            return Type;
        }
        /// <summary>
        /// 根据globalType,strike计算Type
        /// type：ATMS,ATMD,ATMF,ITM value%,OTM value%,strike本身
        /// globaltype:Spot,DNS,Forward
        /// </summary>
        /// <param name="strikePrice">strike</param>
        /// <param name="callPutFlag">CALL PUT</param>
        /// <param name="fwdRate">远期价格</param>
        /// <returns>ATMS,ATMD,ATMF,ITM value%,OTM value%,strike本身</returns>
        public string CalTypeByStrike(double strikePrice, string callPutFlag, double fwdRate)
        {
            // Forward-only shortcut; the label always ends in F, such as ATMF or 2.00%ITMF.
            return CalTypebyStrike(strikePrice, callPutFlag, fwdRate, "F");
        }

        /// <summary>
        /// 计算远期价格
        /// </summary>
        /// <param name="S">即期价格</param>
        /// <param name="rd">本币利率</param>
        /// <param name="rf">外币利率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expireDate">到期日</param>
        /// <returns>远期价格</returns>
        public double CalFwdRate(double S, double rd, double rf, string tradeDate, string expireDate)
        {
            // Thin wrapper over MathExHelper.CalFwdRate. Every forward that this class computes
            // from spot and rates goes through here.
            return MathExHelper.CalFwdRate(S, rd, rf, tradeDate, expireDate);
        }
        /// <summary>
        /// 计算dns价格
        /// </summary>
        /// <param name="S">即期价格</param>
        /// <param name="rd">本币利率</param>
        /// <param name="rf">外币利率</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expireDate">到期日</param>
        /// <returns>dns</returns>
        public double CalATMD(double S, double rd, double rf, double V, string tradeDate, string expireDate)
        {
            // Computes the forward first, then applies the delta-neutral adjustment in the
            // overload below.
            double fwdRate = CalFwdRate(S, rd, rf, tradeDate, expireDate);
            return CalATMD(fwdRate, V, tradeDate, expireDate);
        }
        /// <summary>
        /// 计算dns价格
        /// </summary>
        /// <param name="fwdRate">远期价格</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expireDate">到期日</param>
        /// <returns>dns</returns>
        public double CalATMD(double fwdRate, double V, string tradeDate, string expireDate)
        {
            double Year = DateExHelper.Days2Year(tradeDate, expireDate);
            // The delta-neutral level sits above the forward by exp(0.5 V² T). With forward 7.0, V
            // = 0.1 and T = 1, that is 7.0 × 1.00501 ≈ 7.0351.
            return fwdRate * Math.Exp(0.5 * V * V * Year);
        }

        /// <summary>
        /// 计算行权价
        /// ATMF,ITM value%,OTM value%,value%D,行权价格
        /// </summary>
        /// <param name="strikeType">ATMF,ITM value%,OTM value%,value%D,行权价格</param>
        /// <param name="callPutFlag">买卖权</param>
        /// <param name="S">即期价格</param>
        /// <param name="rd">本币利率</param>
        /// <param name="rf">外币利率</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expiryDate">到期日</param>
        /// <returns>行权价格</returns>
        public double CalStrikeByType(string strikeType, string callPutFlag, double S, double rd, double rf, double V, string tradeDate, string expiryDate)
        {
            // Returns NaN for an empty type, for a label it cannot parse, or for a percent label
            // whose side it does not recognise.
            double Strike = double.NaN;
            if (string.IsNullOrEmpty(strikeType))
                return Strike;
            double Days365 = DateExHelper.Days2Year(tradeDate, expiryDate);
            // Labels are matched after ToUpper, so atms and ATMS are the same; ATMS returns the
            // spot unchanged.
            if ("ATMS".Equals(strikeType.ToUpper()))
            {
                Strike = S;
            }
            else if ("ATMF".Equals(strikeType.ToUpper()))
            {
                Strike = CalFwdRate(S, rd, rf, tradeDate, expiryDate);
            }
            else if ("ATMD".Equals(strikeType.ToUpper()) || "DNS".Equals(strikeType.ToUpper()))
            {
                // ATMD and DNS are aliases for the delta-neutral strike.
                Strike = CalATMD(S, rd, rf, V, tradeDate, expiryDate);
            }
            else if (strikeType.ToUpper().Contains("ITM") || strikeType.ToUpper().Contains("OTM"))
            {
                // Percent labels are tested before the delta form, so 2%OTMD takes this branch
                // even though it ends in D. Spaces are removed and the text splits on %. For
                // example, 2%OTMS gives 0.02 and OTMS, which for a call yields S × 1.02.
                string[] strikeTypeStrs = strikeType.Replace(" ", "").Split('%');
                double Percent;
                if (strikeTypeStrs.Length == 2 && double.TryParse(strikeTypeStrs[0], out Percent))
                {
                    Strike = CalStrikeByOtmOrItm(strikeTypeStrs[1], callPutFlag, S, rd, rf, V, tradeDate, expiryDate, Percent / 100);
                }
            }
            else if (strikeType.ToUpper().EndsWith("D"))
            {
                // Any other label ending in D is read as a delta in percent: 25D parses to 25 and
                // is passed on as 0.25.
                string strDelta = strikeType.Substring(0, strikeType.Length - 1);
                double delta;
                if (double.TryParse(strDelta, out delta))
                {
                    Strike = CalStrikeByDelta(callPutFlag, S, delta / 100, rd, rf, V, tradeDate, expiryDate);
                }
            }
            return Strike;
        }
        /// <summary>
        /// 计算行权价
        /// ATMF,ITM value%,OTM value%,value%D,行权价格
        /// </summary>
        /// <param name="strikeType">ATMF,ITM value%,OTM value%,value%D,行权价格</param>
        /// <param name="callPutFlag">买卖权</param>
        /// <param name="fwdRate">远期价格，如果用在NoDelivery, fwdRate为NDF价格</param>
        /// <returns>行权价格</returns>
        public double CalStrikeByType(string strikeType, string callPutFlag, double fwdRate)
        {
            double Strike = double.NaN;
            // This overload handles only forward-based labels, and any type not ending in F
            // returns NaN. ATMF gives fwdRate itself, and 1%ITMF on a call gives fwdRate × 0.99.
            if (string.IsNullOrEmpty(strikeType) || !strikeType.ToLower().EndsWith("f"))
                return Strike;
            if ("ATMF".Equals(strikeType.ToUpper()))
            {
                Strike = fwdRate;
            }
            else if (strikeType.ToUpper().Contains("ITM") || strikeType.ToUpper().Contains("OTM"))
            {
                string[] strikeTypeStrs = strikeType.Replace(" ", "").Split('%');
                double Percent;
                if (strikeTypeStrs.Length == 2 && double.TryParse(strikeTypeStrs[0], out Percent))
                {
                    Strike = CalStrikeByOtmOrItmAndFwd(strikeTypeStrs[1], callPutFlag, Percent / 100, fwdRate);
                }
            }
            return Strike;
        }
        /// <summary>
        /// 计算itm or otm的期值
        /// </summary>
        /// <param name="strikeType">otm or itm</param>
        /// <param name="callPutFlag">买卖权</param>
        /// <param name="S">即期价格</param>
        /// <param name="rd">本币利率</param>
        /// <param name="rf">外币利率</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expiryDate">到期日</param>
        /// <param name="percent">百分比</param>
        /// <returns></returns>
        private double CalStrikeByOtmOrItm(string strikeType, string callPutFlag, double S, double rd, double rf, double V, string tradeDate, string expiryDate, double percent)
        {
            double strike = double.NaN;
            string strikeType_ = strikeType.ToLower();
            // The last letter of the side picks the reference. S uses spot, D uses the
            // delta-neutral level, and anything else, including F, uses the forward.
            if (strikeType_.EndsWith("s"))
            {
                strike = CalStrikeByOtmOrItmAndFwd(strikeType, callPutFlag, percent, S);
            }
            else if (strikeType_.EndsWith("d"))
            {
                double ATMD = CalATMD(S, rd, rf, V, tradeDate, expiryDate);
                strike = CalStrikeByOtmOrItmAndFwd(strikeType, callPutFlag, percent, ATMD);
            }
            else
            {
                double fwdRate = CalFwdRate(S, rd, rf, tradeDate, expiryDate);
                strike = CalStrikeByOtmOrItmAndFwd(strikeType, callPutFlag, percent, fwdRate);
            }
            return strike;
        }
        private double CalStrikeByOtmOrItmAndFwd(string strikeType, string callPutFlag, double percent, double f)
        {
            double strike = double.NaN;
            // An OTM call or ITM put lies above the reference, and an OTM put or ITM call lies
            // below. With f = 7.0 and 2% that is 7.14 or 6.86; any other combination stays NaN.
            if (strikeType.ToLower().StartsWith("otm") && callPutFlag.ToLower().StartsWith("c")
              || (strikeType.ToLower().StartsWith("itm") && callPutFlag.ToLower().StartsWith("p")))//OTM call\ITM Put
            {
                strike = f * (1 + percent);
            }
            else if (strikeType.ToLower().StartsWith("otm") && callPutFlag.ToLower().StartsWith("p")
                || (strikeType.ToLower().StartsWith("itm") && callPutFlag.ToLower().StartsWith("c")))//OTM put\ITM call
            {
                strike = f * (1 - percent);
            }
            return strike;
        }
        /// <summary>
        /// 根据delta计算行权价
        /// </summary>
        /// <param name="callPutFlag">买卖权</param>
        /// <param name="S">即期</param>
        /// <param name="delta">delta值</param>
        /// <param name="rd">本币利率</param>
        /// <param name="rf">外币利率</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expiryDate">到期日</param>
        /// <returns></returns>
        public double CalStrikeByDelta(string callPutFlag, double S,double delta, double rd, double rf, double V, string tradeDate, string expiryDate)
        {
            double strike = double.NaN;
            int phi;
            // callPutFlag must be non-null. A flag starting with neither c nor p returns NaN
            // before the solver is reached.
            if (callPutFlag.ToLower().StartsWith("c"))
            {
                phi = 1;
            }
            else if (callPutFlag.ToLower().StartsWith("p"))
            {
                phi = -1;
            }
            else
            {
                return strike;
            }
            // MathExHelper inverts the delta into a strike from spot, both rates and the year
            // fraction.
            strike = MathExHelper.CalStrikeByDelta(phi,S, delta, rd, rf, V, DateExHelper.Days2Year(tradeDate, expiryDate));
            return strike;
        }
        /// <summary>
        /// 根据delta计算行权价(spot ccy/fwd ccy)
        /// </summary>
        /// <param name="callPutFlag">买卖权</param>
        /// <param name="fwdRate">远期价格，如果用在NoDelivery，fwdRate为NDF价格</param>
        /// <param name="delta">delta</param>
        /// <param name="rf">外币利率</param>
        /// <param name="V">波动率</param>
        /// <param name="tradeDate">交易日</param>
        /// <param name="expiryDate">到期日</param>
        /// <returns></returns>
        public double CalStrikeByDelta(string callPutFlag, double fwdRate, double delta, double rf, double V, string tradeDate, string expiryDate)
        {
            double strike = double.NaN;
            int phi;
            if (callPutFlag.ToLower().StartsWith("c"))
            {
                phi = 1;
            }
            else if (callPutFlag.ToLower().StartsWith("p"))
            {
                phi = -1;
            }
            else
            {
                return strike;
            }
            // Here the solver starts from the given forward and takes only rf, not rd.
            strike = MathExHelper.CalStrikeByDelta(phi, fwdRate, delta, rf, V, DateExHelper.Days2Year(tradeDate, expiryDate));
            return strike;
        }

        /// <summary>
        /// 加载相关配置
        /// </summary>
        public void Load()
        {
            // Builds the caches only on the first call or after UnLoad, because LoadConfig checks
            // reLoad.
            LoadConfig();
        }

        public void UnLoad()
        {
            // Setting reLoad before clearing means the next Load repopulates the maps instead of
            // returning early.
            this.reLoad = true;
            Clear();
        }

        /// <summary>
        /// Data-access services assigned from outside. Within this class only IFxoPair and
        /// IVolSurface are read, by LoadConfig, and both must be set before Load.
        /// </summary>
        public IFloatingRates IFloatingRates { get; set; }

        public IPrice Price { get; set; }

        public IVolSurface IVolSurface { get; set; }

        public IFxoPair IFxoPair { get; set; }

        public IPsSvrDALServer IPsSvrDALServer { get; set; }

        public IRic IRic { get; set; }

        public ITenor ITenor { get; set; }

        public IHisVol IHisVol { get; set; }

        public IPointsDALServer IPointsDALServer { get; set; }

        public IPairQuotes IPairQuotes { get; set; }

        public ICasSvrDALServer ICasSvrDALServer { get; set; }
    }
}
