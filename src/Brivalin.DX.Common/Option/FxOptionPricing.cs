/*
 * Prices FX and commodity options. Each request becomes an FxArguments object, and any missing
 * market data (spot, domestic and foreign rates, volatility, quanto inputs) is filled from quote,
 * curve and surface services. A pricing engine chosen from the completed arguments then yields the
 * premium and Greeks. Payoff charts are built on a price grid: at expiry from intrinsic value, and
 * on earlier dates by repricing copies with a moved spot or forward and trade date. Bisection
 * routines invert the premium to a strike or an implied volatility. CalcPrice ties these together:
 * it prices every leg in both directions and nets bid, ask, Greeks and payoff curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.Common;
using Galvefen.DAL.Interface;
using Galvefen.Foundation.Common.FxOptionPricing;
using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Engine;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Common.HisVolatility;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Utils;
using Galvefen.Foundation.Utils.Logger;
using Galvefen.Model.DX;
using Galvefen.Model.YuKon;

namespace Brivalin.DX.Common.Option
{
    /// <summary>
    /// Overrides the public entry points of BaseFxOptionPricing and uses members not declared here:
    /// the maps dicPair2Surface and dicSurface2Po, the reLoad flag with LoadConfig, and helpers
    /// such as ConvertToArgs and CheckPayoffPo. Most private methods mutate the FxArguments they
    /// receive, so callers work on a Copy whenever the original must stay untouched.
    /// </summary>
    public class FxOptionPricing : BaseFxOptionPricing
    {
        #region		IMA:  Method Implementation Area

        /// <summary>
        /// 计算期限天数与年化期限
        /// </summary>
        private void CalTDays(FxArguments args)
        {
            // T_Days is the day count between ExpiryDate and TradeDate from DaysBetween, and T is
            // that count as a year fraction from Days2Year. Both are recomputed on every check, so
            // a copy whose TradeDate was moved to a later curve date gets a shorter tenor without
            // extra code.
            args.T_Days = DateExHelper.DaysBetween(args.ExpiryDate, args.TradeDate);
            args.T = DateExHelper.Days2Year(args.T_Days);
        }

        /// <summary>
        /// 查实时报价
        /// </summary>
        /// <param name="pair"></param>
        /// <param name="dealDirection"></param>
        /// <param name="callPutFlag"></param>
        /// <param name="bankClient"></param>
        /// <returns></returns>
        private double GetSpotPrice(string pair, DealDirection dealDirection, string callPutFlag,
                BankClient bankClient)
        {
            // Any flag whose lower-case form starts with "p" counts as a put. Everything else,
            // including "Call" and unexpected text, defaults to a call. RuleHelper picks bid or
            // ask from the direction, call/put and client type, so this choice affects which side
            // of the quote is used.
            CallPut callPut = CallPut.Call;
            if (callPutFlag.ToLower().StartsWith("p"))
                callPut = CallPut.Put;
            // NaN is the "not found" marker used throughout this class. When the pair has no live
            // quote the method returns NaN, and CheckArgs turns that into a failed check rather
            // than an exception.
            double spot = double.NaN;

            //获取实时行情
            Pairquotes PQ = IPairQuotes.GetPairquotes(pair);
            if (PQ != null)
            {
                // A missing bid or ask becomes NaN before it reaches RuleHelper, so the helper
                // receives NaN for an absent side rather than a default of zero.
                double bid = PQ.Spotbid.HasValue ? (double)PQ.Spotbid.Value : double.NaN;
                double ask = PQ.Spotask.HasValue ? (double)PQ.Spotask.Value : double.NaN;
                spot = RuleHelper.GetSpotPrice(dealDirection, callPut, bid, ask, bankClient);
            }
            return spot;
        }

        /// <summary>
        /// 查无风险利率
        /// </summary>
        /// <param name="curveShortName"></param>
        /// <param name="baseDate"></param>
        /// <param name="calDate"></param>
        /// <returns></returns>
        private double GetInterestRate(string curveShortName, string baseDate, string calDate)
        {
            // Starting from NaN lets callers tell a failed lookup apart from a genuine zero rate.
            double rate = double.NaN;
            try
            {
                // baseDate and calDate are parsed with Convert.ToInt32 before the curve lookup, so
                // they must be integer-formatted strings. A parse failure or a lookup exception is
                // caught just below.
                rate = IFloatingRates.GetFloatingRate(curveShortName, Convert.ToInt32(baseDate), Convert.ToInt32(calDate));
            }
            catch(Exception e)
            {
                // Only the exception message is logged and NaN is returned. A bad curve name or
                // date inside the try block therefore never escapes as an exception into the
                // pricing path.
                LogHelper.Warn(e.Message);
            }

            return rate;
        }

        /// <summary>
        /// Validates and completes FxArguments in place. Each market input that is NaN is looked
        /// up, and each one still NaN afterwards is logged and makes the result false. Apart from
        /// the tenor fields and the commodity branch (which sets rf equal to rd), inputs the caller
        /// already supplied are left as they are. This is why payoff and bisection code can reprice
        /// copies cheaply. The FX checks do not stop at the first failure, so the log lists every
        /// missing input.
        /// </summary>
        private bool CheckArgs(FxArguments args)
        {
            bool isOk = true;

            // When reLoad is set, LoadConfig runs before any map lookup below. The flag is tested
            // on every call, so it takes effect at the next check.
            if (reLoad)
                LoadConfig();
            //计算期限t
            CalTDays(args);

            // Commodity deals take their own path, using curve-based rates and historical
            // volatility, and return at once, skipping every FX lookup below.
            if (DealType.Commodity.Equals(args.DealType))
            {
                return CheckCommodity(args);
            }
       
            //以下为外汇期权

            //国内利率rd
            if(double.IsNaN(args.rd) && !string.IsNullOrEmpty(args.Pair) && dicPair2Surface.ContainsT1(args.Pair))
            {
                // The domestic rate is read from the deposit curve named in the Ccy2depocurve
                // field of the surface mapped to this pair, for the trade-to-expiry dates. If the
                // pair has no surface mapping, this block is skipped silently and the NaN check
                // that follows catches it.
                string surfaceName = dicPair2Surface.GetT2(args.Pair);
                if(dicSurface2Po.ContainsT1(surfaceName))
                {
                    DxVolsurface depos = dicSurface2Po.GetT2(surfaceName);
                    args.rd = GetInterestRate(depos.Ccy2depocurve, args.TradeDate, args.ExpiryDate);
                }
                else
                {
                    // The pair maps to a surface name that has no entry in dicSurface2Po. The rate
                    // stays NaN and the check below fails.
                    LogHelper.Warn(string.Format("Pair:{0},Surface {1} is null",args.Pair,surfaceName));
                }
            }
            // A NaN domestic rate fails the check without stopping it; the remaining inputs are
            // still fetched, so one call logs every gap.
            if (double.IsNaN(args.rd))
            {
                LogHelper.Warn(string.Format("CheckArgs  Pair:{0},rd is NA!", args.Pair));
                isOk = false;
            }

            //国外利率rf
            if (double.IsNaN(args.rf) && args.Pair!=null && dicPair2Surface.ContainsT1(args.Pair))
            {
                // The foreign rate mirrors the domestic lookup but uses the surface's
                // Ccy1depocurve field.
                string surfaceName = dicPair2Surface.GetT2(args.Pair);
                if (dicSurface2Po.ContainsT1(surfaceName))
                {
                    DxVolsurface depos = dicSurface2Po.GetT2(surfaceName);
                    args.rf = GetInterestRate(depos.Ccy1depocurve, args.TradeDate, args.ExpiryDate);
                }
                else
                {
                    LogHelper.Warn(string.Format("Pair:{0},Surface {1} is null", args.Pair, surfaceName));
                }
         
            }
            if (double.IsNaN(args.rf))
            {
                LogHelper.Warn(string.Format("CheckArgs  Pair:{0},rf is NA!", args.Pair));
                isOk = false;
            }

            //即期S    内部真实价格0，外部看涨1买入看跌2卖出
            if (double.IsNaN(args.S))
            {
                // Spot is fetched only after both rates, and volatility only after spot, because
                // the surface lookup below takes S, rd and rf as inputs. If these blocks were
                // reordered, NaN would be passed into IVolSurface. Live spot depends on the leg's
                // direction, call/put type and client, so the same pair can price off either bid
                // or ask.
                args.S = GetSpotPrice(args.Pair, args.DealDirection, args.Type, args.BankClient);
            }
			if(double.IsNaN(args.S))
			{
				LogHelper.Warn(string.Format("CheckArgs  Pair:{0},Spot is NA!", args.Pair));
                isOk = false;
			}
            //波动率
            if (double.IsNaN(args.V) && args.Pair != null && dicPair2Surface.ContainsT1(args.Pair))
            {
                // The surface call passes the strike K with mode "S", while the quanto lookups
                // pass a delta with mode "D". The leg's own direction and call/put type are
                // forwarded so the surface can return the matching side.
                args.V = IVolSurface.GetImpliedVol(dicPair2Surface.GetT2(args.Pair),args.Pair, args.S, args.rd, args.rf, args.DealDirection, args.Type, args.K, args.TradeDate, args.ExpiryDate, "S");
            }
			if(double.IsNaN(args.V))
			{
				LogHelper.Warn(string.Format("CheckArgs  Pair:{0},ValueDate:{1},Volatility is NA!", args.Pair, args.ExpiryDate));
                isOk = false;
			}

            // The quanto block runs only for vanilla options with a QuantoCurrency that is not
            // already part of Pair. Example: pair "EUR/USD" with quanto "JPY" is checked, while
            // quanto "USD" is skipped because the pair string contains it. It runs even when an
            // earlier input failed, and &= keeps that earlier failure.
            if (args.IsQuanto)
                if (OptionType.Vanilla.Equals(args.OptionType) && !string.IsNullOrEmpty(args.Pair) && !string.IsNullOrEmpty(args.QuantoCurrency) && args.Pair?.Contains(args.QuantoCurrency) == false)
                {
                    isOk &= CheckQuantoArgs(args);
                }
            return isOk;
        }

        /// <summary>
        /// Commodity options use one rate for both sides of the carry. rd comes from the first
        /// curve whose Currencies equals CommodityCcy, and rf is then set equal to it, so rd − rf
        /// is zero. Volatility is historical, computed from the futures contract rather than read
        /// from a surface.
        /// </summary>
        private bool CheckCommodity(FxArguments args)
        {
            bool isOk = true;
            //无风险利率 商品期权   采用期货 外汇的（CNY,USD,GBP,EUR,JPY） 货币市场 无风险利率
            if (double.IsNaN(args.rd) && !string.IsNullOrEmpty(args.CommodityCcy))
            {
                // All curves are scanned and the first exact match on Currencies wins; later
                // curves with the same currency are ignored. With no match, rd stays NaN and the
                // check below fails.
                List<Curves> curves = IFloatingRates.GetAllCurves();
                foreach (Curves curve in curves)
                {
                    if (args.CommodityCcy.Equals(curve.Currencies))
                    {
                        args.rd = GetInterestRate(curve.CurvesShortname, args.TradeDate, args.ExpiryDate);
                        break;
                    }
                }
            }
            if (!double.IsNaN(args.rd))
            {
                // rf is overwritten with rd even when the caller supplied an rf of its own, so an
                // explicit foreign rate has no effect on commodity pricing.
                args.rf = args.rd;
            }
            else
            {
                LogHelper.Warn(string.Format("CheckCommodity CommodityCcy:{0},rd is NA!", args.CommodityCcy));
                isOk = false;
            }
            //波动率
            if (double.IsNaN(args.V) && !string.IsNullOrEmpty(args.FuturesCodeShortname))
            {
                // The historical-volatility request uses a single window of args.VolDays days and
                // the current futures price F. CalcCount is 1 and AnnualFactor is passed as NaN.
                HisVolArgument hisVolArgument = new HisVolArgument();
                hisVolArgument.FuturesCodeShortname = args.FuturesCodeShortname;
                hisVolArgument.VolDays = new int[] { args.VolDays };
                hisVolArgument.FuturesNewPrice = args.F;
                //是否根据当前价格调整
                hisVolArgument.CalcCount = 1;
                hisVolArgument.AnnualFactor = double.NaN;
                args.V = IHisVol.GetHisVol(hisVolArgument);
            }
            // A missing futures code and a failed volatility calculation both end here, with NaN
            // volatility and a false result.
            if (double.IsNaN(args.V))
            {
                LogHelper.Warn(string.Format("CheckCommodity FuturesCodeShortname:{0},Hisvol is NA!",
                    args.FuturesCodeShortname));
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// Completes the quanto inputs in order: the quanto-currency rate rq, the forward F, a
        /// delta, the conversion rate, the conversion-pair volatility and the correlation. Unlike
        /// CheckArgs it returns false at the first missing input, so any later fields stay NaN when
        /// an earlier one fails.
        /// </summary>
        private bool CheckQuantoArgs(FxArguments args)
        {
            if (string.IsNullOrEmpty(args.QuantoCurrency))
            {
                LogHelper.Warn(string.Format("CheckQuantoArgs  Pair:{0},QuantoCurrency is null!", args.Pair));
                return false;
            }
            //计价补偿
            // 便于计价时取 QUANTO 币种之间的无风险利率
            if (double.IsNaN(args.rq))
            {
                // This is the same first-match curve scan as the commodity rate, keyed on
                // QuantoCurrency instead.
                List<Curves> curves = IFloatingRates.GetAllCurves();
                foreach (Curves curve in curves)
                {
                    if (args.QuantoCurrency.Equals(curve.Currencies))
                    {
                        args.rq = GetInterestRate(curve.CurvesShortname, args.TradeDate, args.ExpiryDate);
                        break;
                    }
                }
            }
            if (double.IsNaN(args.rq))
            {
                LogHelper.Warn(string.Format("CheckQuantoArgs  Pair:{0},rq is NA!", args.Pair));
                return false;
            }
            //FS=Fd/Ff=S(La(0,t)/La(t) = S exp ((rd-rf)T)
            if (double.IsNaN(args.F))
                args.F = args.S*Math.Exp((args.rd - args.rf)*args.T);
            // The delta is computed on the forward, with rd as the discount rate and zero as the
            // second rate. It then serves as the delta coordinate for both quanto volatility
            // lookups below, so a NaN delta makes both impossible.
            double delta = GBlackScholesHelper.CalDelta(args.Type, args.F, args.K, args.rd, 0, args.T,
                args.V);
            if (double.IsNaN(delta))
            {
                LogHelper.Warn(string.Format("CheckQuantoArgs  Pair:{0}, delta is NA!",args.Pair));
                return false;
            }
            //quanto特殊直接查询外汇报价，USD/CNY   TWD  CNY  CNH  HKD  MXN  RUB  SEK  TRY  ZAR计算的外汇期权
            string[] currencies = args.Pair.Split('/', '.');
            // Pair is split on '/' or '.', so "EUR/USD" and "EUR.USD" both give [EUR, USD]. A Pair
            // with no separator has no currencies[1], and indexing it throws
            // IndexOutOfRangeException. The first candidate conversion pair is the second currency
            // against the quanto currency.
            string quantoPair1 = string.Format("{0}/{1}", currencies[1], args.QuantoCurrency);
            //此处考虑兑换汇率已输入情况
            if (double.IsNaN(args.ExchangeRate))
            {
                // A caller-supplied ExchangeRate is kept. Otherwise "second/quanto" is tried
                // first, then the inverted pair, whose spot is reciprocated. Example: for
                // "EUR/USD" with quanto JPY, "USD/JPY" is tried first. If only "JPY/USD" has a
                // surface and it quotes 0.0068, the rate becomes 1/0.0068 ≈ 147.06. Each candidate
                // is chosen by having a surface entry, not by having a quote.
                double exchangeRate = double.NaN;
                if (dicPair2Surface.ContainsT1(quantoPair1))
                {
                    exchangeRate = GetSpotPrice(quantoPair1, args.DealDirection, args.Type, args.BankClient);
                    args.ExchangeRate = exchangeRate;
                }
                else
                {
                    quantoPair1 = string.Format("{0}/{1}", args.QuantoCurrency, currencies[1]);
                    if (dicPair2Surface.ContainsT1(quantoPair1))
                    {
                        exchangeRate = GetSpotPrice(quantoPair1, args.DealDirection, args.Type, args.BankClient);
                        if (!double.IsNaN(exchangeRate))
                            args.ExchangeRate = 1/exchangeRate;
                    }
                }
            }

            if (double.IsNaN(args.ExchangeRate))
            {
                LogHelper.Warn(string.Format("CheckQuantoArgs  Pair:{0}, QuantoCurrency:{1}, ExchangeRate is NA!",
                    args.Pair, args.QuantoCurrency));
                return false;
            }
            //兑换汇率波动率
            if (double.IsNaN(args.QuantoV))
            {
                // The conversion-pair volatility is read with a spot of 1 and the delta above in
                // "D" mode, passing rf and rq as the two rates. quantoPair1 holds whichever name
                // the exchange-rate step assigned last.
                if (dicPair2Surface.ContainsT1(quantoPair1))
                {
                    args.QuantoV = IVolSurface.GetImpliedVol(dicPair2Surface.GetT2(quantoPair1), quantoPair1, 1, args.rf, args.rq, args.DealDirection, args.Type, delta, args.TradeDate, args.ExpiryDate, "D");
                }
            }
            if (double.IsNaN(args.QuantoV))
            {
                LogHelper.Warn(string.Format("CheckArgs  Pair:{0},ValueDate:{1},Quanto Volatility is NA!", quantoPair1,
                    args.ExpiryDate));
                return false;
            }
            //兑换汇率与对应指数相关系数
            //公式为：(sA^2-sS^2-sE^2)/(2*sS*sE)
            //其中：sA是quanto货币与计价货币兑换汇率的波动率，sS是期货标的与计价货币兑换汇率的波动率，sE是quanto兑换汇率的波动率。
            //两两相关系数与币种方向未限制
            if (double.IsNaN(args.Correlation))
            {
                // With no correlation supplied, a third volatility is needed: the first currency
                // against the quanto currency. It is again tried in both orders and read with rd
                // and rq.
                string quantoPair2 = string.Format("{0}/{1}", currencies[0], args.QuantoCurrency);
                if (!dicPair2Surface.ContainsT1(quantoPair2))
                {
                    quantoPair2 = string.Format("{0}/{1}", args.QuantoCurrency, currencies[0]);
                }
                double quantoV = double.NaN;
                if (dicPair2Surface.ContainsT1(quantoPair2))
                {
                    quantoV = IVolSurface.GetImpliedVol(dicPair2Surface.GetT2(quantoPair2), quantoPair2, 1, args.rd, args.rq, args.DealDirection, args.Type, delta, args.TradeDate, args.ExpiryDate, "D");
                }
                if (double.IsNaN(quantoV))
                {
                    LogHelper.Warn(string.Format("CheckArgs  Pair:{0},ValueDate:{1},Quanto Volatility is NA!", quantoPair2,
                        args.ExpiryDate));
                    return false;
                }
                //对应指数，即Pair与quantoV相关，Pair与args.QuantoCurrency相关，args.QuantoCurrency与quantoV相关
                args.Correlation = (quantoV*quantoV - args.V*args.V - args.QuantoV*args.QuantoV)/(2*args.V*args.QuantoV);
            }
            // Worked example of the formula in the comment above: quantoV = 0.12, V = 0.08 and
            // QuantoV = 0.06 give (0.0144 − 0.0064 − 0.0036)/(2 × 0.08 × 0.06) = 0.0044/0.0096 ≈
            // 0.458. A zero V or QuantoV divides by zero, and only a NaN outcome fails this test.
            if (double.IsNaN(args.Correlation))
            {
                LogHelper.Warn(
                    string.Format("CheckArgs  Pair:{0}, Quanto Currency:{1},Quanto Correlation is NA!", args.Pair,
                        args.QuantoCurrency));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prices one leg. CheckArgs fills the arguments, then the engine chosen by
        /// PricingEngineFactory computes the premium and fills the Greeks. On a failed check args.P
        /// becomes NaN and the returned FxGreeks carries only LegNum, with all other fields at
        /// their defaults. args is changed in place, so the caller sees the looked-up market data
        /// afterwards.
        /// </summary>
        public override FxGreeks CalAll(FxArguments args)
        {
            // Logging the arguments before and after the check shows which inputs the caller
            // supplied and which were looked up.
            LogHelper.Info(string.Format("FxOptionPricing args before check:{0}", MsgHelper.Serializer(args)));
            FxGreeks greeks = new FxGreeks();
            greeks.LegNum = args.LegNum;
            if (!CheckArgs(args))
            {
                args.P = double.NaN;
            }
            else
            {
                LogHelper.Info(string.Format("FxOptionPricing args after check:{0}", MsgHelper.Serializer(args)));
                // The engine is selected from the completed arguments, so the check must run
                // first. The same engine object then computes both the premium and the Greeks.
                IPricingEngine pricingEngine = PricingEngineFactory.GetPricingModel(args);
                args.P = pricingEngine.CalPremium(args);

                pricingEngine.CalFxGreeks(args, greeks);
                // greeks.P is set after CalFxGreeks, so the reported premium is the value
                // CalPremium returned.
                greeks.P = args.P;
            }
            LogHelper.Info(string.Format("FxOptionPricing greeks:{0}", MsgHelper.Serializer(greeks)));
            return greeks;
        }


        /// <summary>
        /// Each argument is priced independently, in list order. A null list gives an empty result,
        /// and a leg that fails its check still contributes an entry.
        /// </summary>
        public override List<FxGreeks> CalAll(List<FxArguments> args)
        {
            List<FxGreeks> greeks = new List<FxGreeks>();
            if (args != null)
            {
                foreach (FxArguments arg in args)
                {
                    FxGreeks greek = CalAll(arg);
                    greeks.Add(greek);
                }
            }
            return greeks;
        }

        /// <summary>
        /// Premium-only pricing used by the payoff and bisection code. A failed check returns NaN,
        /// while an engine result of NaN is reported as 0; args.P is NaN in both cases. Because
        /// CheckArgs writes missing inputs into args, the first call on an argument set stores its
        /// market data there for any copies taken afterwards.
        /// </summary>
        private double CalPremium(FxArguments args)
        {
            if (!CheckArgs(args))
            {
                args.P = Double.NaN;
                return args.P;
            }

            IPricingEngine pricingEngine = PricingEngineFactory.GetPricingModel(args);
            args.P = pricingEngine.CalPremium(args);
            return double.IsNaN(args.P) ? 0 : args.P;
        }

        /// <summary>
        /// Builds profit-and-loss curves for the legs in PayoffPo, with one row per ExpectDates
        /// entry and XNum columns over the price grid. Returns null when CheckPayoffPo rejects the
        /// input. Every value is negated at the end when BankClient names ClientBank.
        /// </summary>
        public override PayoffResult CalPayoff(PayoffPo payoffPo)
        {
            if (!CheckPayoffPo(payoffPo))
            {
                return null;
            }
            // XAxis is allocated with the static PayoffPo.XNum length. The Calc helpers fill it,
            // and ValueArray is allocated later with the same column count.
            PayoffResult result = new PayoffResult
            {
                DateAxis = new string[payoffPo.ExpectDates.Length],
                XAxis = new double[PayoffPo.XNum]
            };
            for (int i = 0; i < payoffPo.ExpectDates.Length; i++)
            {
                result.DateAxis[i] = payoffPo.ExpectDates[i];
            }
            //-------- Calculate the payoff of the combination-------
            if (payoffPo.Legs.Count > 1)
            {
                // Any structure with more than one leg is charted as a sum of vanilla legs,
                // whatever the individual option types. Only single-leg requests reach the exotic
                // helpers below.
                CalcVanillaPayoff(payoffPo, result);
            }
            //------------option single payoff------------
            else
            {
                // Types not listed here, Vanilla included, fall through to the vanilla payoff in
                // the default case.
                switch (payoffPo.Legs[0].OptionType)
                {
                    case OptionType.BarrierReverseUpOut:
                    case OptionType.BarrierReverseUpIn:
                    case OptionType.BarrierReverseDownIn:
                    case OptionType.BarrierReverseDownOut:
                        CalcStandardBarrierPayoff(payoffPo, result);
                        break;
                    case OptionType.DoubleBarrierKnockIn:
                    case OptionType.DoubleBarrierKnockOut:
                        CalcDoubleBarrierPayoff(payoffPo, result);
                        break;
                    case OptionType.DoubleBarrierDownKnockOutUpKnockIn:
                    case OptionType.DoubleBarrierDownKnockInUpKnockOut:
                        CalcKikoPayoff(payoffPo, result);
                        break;
                    case OptionType.Digital:
                        CalcDigitalPayoff(payoffPo, result);
                        break;
                    case OptionType.OneTouch:
                        CalcOneTouchPayoff(payoffPo, result);
                        break;
                    case OptionType.NoTouch:
                        CalcNoTouchPayoff(payoffPo, result);
                        break;

                    // DoubleTouch is charted by the double-no-touch helper.
                    case OptionType.DoubleTouch:
                        CalcDoubleNoTouchPayoff(payoffPo, result);
                        break;
                    default:
                        CalcVanillaPayoff(payoffPo, result);
                        break;
                }
            }
            LogHelper.Info(string.Format("CalPayoff,paras: {0}", MsgHelper.Serializer(payoffPo)));
            LogHelper.Info(result.ToString());
            // The flip compares the enum name of ClientBank with the string stored in
            // PayoffPo.BankClient, which CalcPrice fills with BankClient.ToString(). Each value
            // changes sign, so a gain of 500 is reported as −500.
            if (BankClient.ClientBank.ToString().Equals(payoffPo.BankClient))
            {
                if (result.XAxis != null && result.ValueArray != null)
                {
                    // Rows are counted from ValueArray and columns from XAxis. Both were sized
                    // from DateAxis and XNum, so the bounds agree.
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        for (int i = 0; i < result.ValueArray.GetLength(0); i++)
                        {
                            result.ValueArray[i, j] = -result.ValueArray[i, j];
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the double-no-touch grid. It is centred on the midpoint of L and H unless the
        /// caller gave a valid minX &lt; maxX range, and K, H and L are then written into it before
        /// values are computed. The H and L writes run after the strike write, so they overwrite it
        /// when they land on the same index.
        /// </summary>
        private void CalcDoubleNoTouchPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            // Example centre: L = 6.8 and H = 7.2 give optionPrice = 7.0.
            double optionPrice = (payoffPo.Legs[0].L + payoffPo.Legs[0].H)/2;
            // The caller's range is used only when both ends are numbers and maxX > minX. The step
            // divides by XNum − 1 so the last point lands exactly on maxX. Example: minX = 6.5 and
            // maxX = 7.5 with 101 points give a step of 0.01.
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                // The default grid moves 0.3% per point around the centre, and XNum/2 uses integer
                // division. Example with 101 points and centre 7.0: n = 0 gives 7.0 × (1 − 50 ×
                // 0.003) = 5.95, n = 50 gives 7.0 and n = 100 gives 8.05.
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.K, result.XAxis);
                // The strike replaces whichever is nearer, the point at the index
                // MathExHelper.Match returned or the next one, or the last point when Match
                // returns the final index. Example: neighbours 6.99 and 7.02 with K = 7.0 replace
                // 6.99, since 0.01 < 0.02.
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.K;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    if (leg.K - d1 < d2 - leg.K)
                    {
                        result.XAxis[index] = leg.K;
                    }
                    else
                    {
                        result.XAxis[index + 1] = leg.K;
                    }
                }
                // 比较strike和points(high)
                int j = MathExHelper.Match(leg.H, result.XAxis);
                // The barrier H is written as a pair, H and H + 0.0001, so the grid has adjacent
                // points on either side of the level. When Match returns the final index, the pair
                // moves to the last two slots.
                if (j == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 2] = leg.H;

                    result.XAxis[result.XAxis.Length - 1] = leg.H + 0.0001;
                }
                else
                {
                    result.XAxis[j] = leg.H;
                    result.XAxis[j + 1] = leg.H + 0.0001;
                }
                // 比较strike和points(low)
                int k = MathExHelper.Match(leg.L, result.XAxis);
                // The lower barrier gets the mirrored pair L − 0.0001 and L, again moved to the
                // last two slots when Match returns the final index.
                if (k == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 2] = leg.L - 0.0001;
                    result.XAxis[result.XAxis.Length - 1] = leg.L;
                }
                else
                {
                    result.XAxis[k] = leg.L - 0.0001;
                    result.XAxis[k + 1] = leg.L;
                }
            }
            // ConvertToArgs builds the FxArguments list from the PayoffPo legs. Only the first
            // entry is used for this single-leg type.
            List<FxArguments> paras = ConvertToArgs(payoffPo);
            CalcDoubleNoTouchPayoff(paras[0], result);
        }

        /// <summary>
        /// Fills ValueArray for a double-no-touch leg and returns 1, or −1 when an axis is missing.
        /// The initial premium is priced once on paras, so paras holds its looked-up market data
        /// before any copy is taken. At expiry the value comes from the grid price against the
        /// barriers; on earlier dates each grid point is repriced.
        /// </summary>
        private int CalcDoubleNoTouchPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            // ValueArray is created only if absent, with one row per date and XNum columns. A new
            // double array starts at all zeros.
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            // premium is the total for the notional. Example: a unit premium of 0.02 on a notional
            // of 1,000,000 gives 20,000.
            double premium = CalPremium(paras) * paras.NotionalAmount;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                // A curve date is treated as expiry only when its string equals ExpiryDate
                // exactly, so both must use the same date format.
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoff = 0;
                        // At expiry the leg pays x × NotionalAmount strictly between L and H, and
                        // nothing on or outside the barriers.
                        if (x > paras.L && x < paras.H)
                        {
                            payoff = x * paras.NotionalAmount;
                        }
                        else
                        {
                            payoff = 0;
                        }
                        // The buyer's value is payoff minus premium, floored at −premium. The
                        // seller's value is premium minus payoff, capped at +premium. Example:
                        // premium 20,000 and payoff 0 give −20,000 for the buyer and +20,000 for
                        // the seller.
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = payoff - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - payoff;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        // Each grid point is priced on a copy with spot set to the grid value and
                        // TradeDate set to the curve date, so CheckArgs recomputes the shorter
                        // tenor and looks up only fields that are still NaN. Income is the change
                        // against the initial premium, with the same floor and cap as at expiry.
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = CalPremium(para) * paras.NotionalAmount;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }


        /// <summary>
        /// Builds the no-touch grid. It is centred on the barrier H, H and a neighbour 0.0001 away
        /// are written into it, and values are then computed for the first converted leg.
        /// </summary>
        private void CalcNoTouchPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double optionPrice = payoffPo.Legs[0].H;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.H, result.XAxis);
                // When H is nearer the lower neighbour, the pair becomes H and H + 0.0001;
                // otherwise it becomes H − 0.0001 and H. Example: neighbours 7.18 and 7.21 with H
                // = 7.2 fail the test 0.02 < 0.01, so they become 7.1999 and 7.2.
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.H;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    if (leg.H - d1 < d2 - leg.H)
                    {
                        result.XAxis[index] = leg.H;
                        result.XAxis[index + 1] = leg.H + 0.0001;
                    }
                    else
                    {
                        result.XAxis[index] = leg.H - 0.0001;
                        result.XAxis[index + 1] = leg.H;
                    }
                }
            }

            List<FxArguments> paras = ConvertToArgs(payoffPo);
            CalcNoTouchPayoff(paras[0], result);
        }

        /// <summary>
        /// No-touch values. A grid price that lies beyond H on the far side from the current spot
        /// counts as touched. Example with S = 7.0 and H = 7.2: x = 7.25 is touched and x = 7.15 is
        /// not.
        /// </summary>
        private int CalcNoTouchPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            double premium = CalPremium(paras) * paras.NotionalAmount;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoff = 0;
                        // At expiry a touched point pays nothing and an untouched one pays
                        // NotionalAmount × x. When S equals H, both conditions apply, so only x =
                        // H pays.
                        if ((paras.S <= paras.H && x > paras.H)
                                || paras.S >= paras.H && x < paras.H)
                        {
                            payoff = 0;
                        }
                        else
                        {
                            payoff = paras.NotionalAmount * x;
                        }
                        double income = 0;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            income = payoff - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            income = premium - payoff;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = 0;
                        // Before expiry a touched point is worth zero and only untouched points
                        // are repriced, which saves an engine call for every touched point.
                        if ((paras.S <= paras.H && x > paras.H)
                                || paras.S >= paras.H && x < paras.H)
                        {
                            tempPremium = 0;
                        }
                        else
                        {
                            tempPremium = CalPremium(para) * paras.NotionalAmount;
                        }

                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the one-touch grid, centred on H like the no-touch chart, but with the barrier
        /// pair placed the other way round. When H is nearer the lower neighbour the pair is H −
        /// 0.0001 and H; otherwise it is H and H + 0.0001.
        /// </summary>
        private void CalcOneTouchPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double optionPrice = payoffPo.Legs[0].H;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.H, result.XAxis);
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.H;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    if (leg.H - d1 < d2 - leg.H)
                    {
                        result.XAxis[index] = leg.H - 0.0001;
                        result.XAxis[index + 1] = leg.H;
                    }
                    else
                    {
                        result.XAxis[index] = leg.H;
                        result.XAxis[index + 1] = leg.H + 0.0001;
                    }
                }
            }
            List<FxArguments> paras = ConvertToArgs(payoffPo);
            CalcOneTouchPayoff(paras[0], result);
        }

        /// <summary>
        /// One-touch values use the opposite test to the no-touch chart: a point that has not
        /// passed H from the spot's side is untouched. Example with S = 7.0 and H = 7.2: x = 7.1 is
        /// untouched and x = 7.3 is touched.
        /// </summary>
        private int CalcOneTouchPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            double premium = CalPremium(paras) * paras.NotionalAmount;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoff = 0;
                        // At expiry untouched points pay nothing and touched ones pay
                        // NotionalAmount × x.
                        if ((paras.S <= paras.H && x < paras.H)
                                || paras.S >= paras.H && x > paras.H)
                        {
                            payoff = 0;
                        }
                        else
                        {
                            payoff = paras.NotionalAmount * x;
                        }
                        double income = 0;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            income = payoff - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            income = premium - payoff;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = 0;
                        // Before expiry an untouched point is repriced by the engine, while a
                        // touched one takes NotionalAmount × x directly, without repricing.
                        if ((paras.S <= paras.H && x < paras.H)
                                || paras.S >= paras.H && x > paras.H)
                        {
                            tempPremium = CalPremium(para) * paras.NotionalAmount;
                        }
                        else
                        {
                            tempPremium = paras.NotionalAmount * x;
                        }

                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the digital grid. It is centred on the strike K, K is snapped into it, and values
        /// are then computed for the first converted leg.
        /// </summary>
        private void CalcDigitalPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double optionPrice = payoffPo.Legs[0].K;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.K, result.XAxis);
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.K;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    // The 0.0001 neighbour goes on a different side for puts and calls. With K
                    // nearer the lower neighbour, a put gets K and K + 0.0001 while a call gets K
                    // − 0.0001 and K; the placement reverses when K is nearer the upper neighbour.
                    // Put is detected case-insensitively from the first letter of CallPutFlag.
                    if (payoffPo.Legs[0].CallPutFlag.ToLower().StartsWith("p"))
                    {
                        if (leg.K - d1 < d2 - leg.K)
                        {
                            result.XAxis[index] = leg.K;
                            result.XAxis[index + 1] = leg.K + 0.0001;
                        }
                        else
                        {
                            result.XAxis[index] = leg.K - 0.0001;
                            result.XAxis[index + 1] = leg.K;
                        }
                    }
                    else
                    {
                        if (leg.K - d1 < d2 - leg.K)
                        {
                            result.XAxis[index] = leg.K - 0.0001;
                            result.XAxis[index + 1] = leg.K;
                        }
                        else
                        {
                            result.XAxis[index] = leg.K;
                            result.XAxis[index + 1] = leg.K + 0.0001;
                        }
                    }
                }
            }
            List<FxArguments> paras = ConvertToArgs(payoffPo);
            CalcDigitalPayoff(paras[0], result);
        }

        /// <summary>
        /// Digital values. At expiry a call pays NotionalAmount × x for x ≥ K, a put pays for x ≤
        /// K, and every other point pays nothing. A Type starting with neither "c" nor "p" pays at
        /// every point. Before expiry every point is repriced.
        /// </summary>
        private int CalcDigitalPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            double premium = CalPremium(paras) * paras.NotionalAmount;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoff = 0;
                        if ((paras.Type.ToLower().StartsWith("c") && x < paras.K)
                                || paras.Type.ToLower().StartsWith("p") && x > paras.K)
                        {
                            payoff = 0;
                        }
                        else
                        {
                            payoff = paras.NotionalAmount * x;
                        }
                        double income = 0;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            income = payoff - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            income = premium - payoff;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = CalPremium(para) * paras.NotionalAmount;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the grid for the two KIKO variants. It is centred on the midpoint of L and H, the
        /// strike is snapped in, and both barriers are written as pairs 0.0001 apart, in the order
        /// K, H, L.
        /// </summary>
        private void CalcKikoPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double optionPrice = (payoffPo.Legs[0].L + payoffPo.Legs[0].H)/2;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.K, result.XAxis);
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.K;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    if (leg.K - d1 < d2 - leg.K)
                    {
                        result.XAxis[index] = leg.K;
                    }
                    else
                    {
                        result.XAxis[index + 1] = leg.K;
                    }
                }
                // 比较strike和points(high)
                int j = MathExHelper.Match(leg.H, result.XAxis);
                if (j == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 2] = leg.H;
                    result.XAxis[result.XAxis.Length - 1] = leg.H + 0.0001;
                }
                else
                {
                    result.XAxis[j] = leg.H;
                    result.XAxis[j + 1] = leg.H + 0.0001;
                }

                // 比较strike和points(low)
                int k = MathExHelper.Match(leg.L, result.XAxis);
                if (k == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 2] = leg.L - 0.0001;
                    result.XAxis[result.XAxis.Length - 1] = leg.L;
                }
                else
                {
                    result.XAxis[k] = leg.L - 0.0001;
                    result.XAxis[k + 1] = leg.L;
                }
            }
            List<FxArguments> paras = ConvertToArgs(payoffPo);
            CalcKikoPayoff(paras[0], result);
        }

        /// <summary>
        /// KIKO values. flag is +1 for a buy and −1 for a sell, so each branch computes the buyer's
        /// profit and flips it for the seller before the floor and cap. Example: premium 1,000 and
        /// a rebate payoff of 3,000 give +2,000 for the buyer and −2,000 for the seller.
        /// </summary>
        private int CalcKikoPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            double premium = CalPremium(paras) * paras.NotionalAmount;
            int flag = 1;
            if (paras.DealDirection == DealDirection.Sell)
                flag = -1;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoffTemp = 0;
                        // H below L and H above L are handled as mirror images. Between the
                        // barriers the buyer loses the premium. Beyond H the rebate is paid
                        // (RebateL when H < L, Rebate otherwise), and beyond L the vanilla
                        // intrinsic value applies. When H equals L neither branch runs and the
                        // value stays 0 before clamping.
                        if (paras.H < paras.L)
                        {
                            if (x < paras.L && x > paras.H)
                            {
                                payoffTemp = flag*(0 - premium);
                            }
                            else if (x <= paras.H)
                            {
                                payoffTemp = flag*(paras.RebateL*paras.NotionalAmount - premium);
                            }
                            else
                            {
                                if (paras.Type.ToLower().StartsWith("c"))
                                {
                                    // Intrinsic value is not floored at zero here; the clamp below
                                    // provides the floor at −premium. Example: call K = 7.0, x =
                                    // 7.3, notional 10,000 and premium 1,000 give 3,000 − 1,000 =
                                    // 2,000.
                                    payoffTemp = flag*((x - paras.K)*paras.NotionalAmount - premium);
                                }
                                else
                                {
                                    payoffTemp = flag*((paras.K - x)*paras.NotionalAmount - premium);
                                }
                            }
                        }
                        else if (paras.H > paras.L)
                        {
                            if (x > paras.L && x < paras.H)
                            {
                                payoffTemp = flag*(0 - premium);
                            }
                            else if (x >= paras.H)
                            {
                                payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                            }
                            else
                            {
                                if (paras.Type.ToLower().StartsWith("c"))
                                {
                                    payoffTemp = flag*((x - paras.K)*paras.NotionalAmount - premium);
                                }
                                else
                                {
                                    payoffTemp = flag*((paras.K - x)*paras.NotionalAmount - premium);
                                }
                            }
                        }

                        // For a seller, payoffTemp already carries the sign flip from flag, and
                        // the cap at premium keeps a seller's gain from exceeding the premium
                        // received.
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            result.ValueArray[i, j] = (payoffTemp > -premium ? payoffTemp : -premium);
                        }
                        else
                        {
                            result.ValueArray[i, j] = payoffTemp < premium ? payoffTemp : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = CalPremium(para) * paras.NotionalAmount;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the double-barrier grid the same way as the KIKO grid: centred on the L/H
        /// midpoint, with the strike snapped in, then the H pair, then the L pair.
        /// </summary>
        private void CalcDoubleBarrierPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double optionPrice = (payoffPo.Legs[0].L + payoffPo.Legs[0].H)/2;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.K, result.XAxis);
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.K;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    if (leg.K - d1 < d2 - leg.K)
                    {
                        result.XAxis[index] = leg.K;
                    }
                    else
                    {
                        result.XAxis[index + 1] = leg.K;
                    }
                }
                // 比较strike和points(high)
                int j = MathExHelper.Match(leg.H, result.XAxis);
                if (j == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 2] = leg.H;
                    result.XAxis[result.XAxis.Length - 1] = leg.H + 0.0001;
                }
                else
                {
                    result.XAxis[j] = leg.H;
                    result.XAxis[j + 1] = leg.H + 0.0001;
                }

                // 比较strike和points(low)
                int k = MathExHelper.Match(leg.L, result.XAxis);
                if (k == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 2] = leg.L - 0.0001;
                    result.XAxis[result.XAxis.Length - 1] = leg.L;
                }
                else
                {
                    result.XAxis[k] = leg.L - 0.0001;
                    result.XAxis[k + 1] = leg.L;
                }
            }
            List<FxArguments> paras = ConvertToArgs(payoffPo);

            CalcDoubleBarrierPayoff(paras[0], result);
        }

        /// <summary>
        /// Double-barrier values at expiry. A knock-in pays the rebate on or inside [L, H] and
        /// vanilla intrinsic outside. A knock-out pays intrinsic strictly inside and the rebate on
        /// or outside the barriers. Any other OptionType leaves the value at 0. Signs and clamps
        /// follow the KIKO scheme.
        /// </summary>
        private int CalcDoubleBarrierPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            // The premium is priced before the loops so that paras carries its filled market data
            // into every copy below.
            double premium = CalPremium(paras) * paras.NotionalAmount;
            int flag = 1;
            if (paras.DealDirection == DealDirection.Sell)
                flag = -1;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoffTemp = 0;
                        if (paras.OptionType.Equals(OptionType.DoubleBarrierKnockIn))
                        {
                            if (x >= paras.L && x <= paras.H)
                            {
                                payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                            }
                            else
                            {
                                if (paras.Type.ToLower().StartsWith("c"))
                                {
                                    payoffTemp = flag*((x - paras.K)*paras.NotionalAmount - premium);
                                }
                                else
                                {
                                    payoffTemp = flag*((paras.K - x)*paras.NotionalAmount - premium);
                                }
                            }
                        }
                        else if (paras.OptionType.Equals(OptionType.DoubleBarrierKnockOut))
                        {
                            if (x > paras.L && x < paras.H)
                            {
                                if (paras.Type.ToLower().StartsWith("c"))
                                {
                                    payoffTemp = flag*((x - paras.K)*paras.NotionalAmount - premium);
                                }
                                else
                                {
                                    payoffTemp = flag*((paras.K - x)*paras.NotionalAmount - premium);
                                }
                            }
                            else
                            {
                                payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                            }
                        }

                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            result.ValueArray[i, j] = (payoffTemp > -premium ? payoffTemp : -premium);
                        }
                        else
                        {
                            result.ValueArray[i, j] = payoffTemp < premium ? payoffTemp : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = CalPremium(para) * paras.NotionalAmount;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] = income > -premium ? income : -premium;
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] = income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }


        /// <summary>
        /// Builds the single-barrier grid. It is centred between K and H, K is snapped in, and H is
        /// written with its 0.0001 neighbour on the side away from the leg's spot S: above H when H
        /// &gt; S, below H otherwise. Example: S = 7.0 and H = 7.3 give 7.3 and 7.3001.
        /// </summary>
        private void CalcStandardBarrierPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double optionPrice = (payoffPo.Legs[0].K + payoffPo.Legs[0].H)/2;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }
            if (payoffPo.Legs.Count > 0)
            {
                Leg leg = payoffPo.Legs[0];
                int index;
                // 比较strike和points(high)
                index = MathExHelper.Match(leg.K, result.XAxis);
                if (index == result.XAxis.Length - 1)
                {
                    result.XAxis[result.XAxis.Length - 1] = leg.K;
                }
                else
                {
                    double d1 = result.XAxis[index];
                    double d2 = result.XAxis[index + 1];
                    if (leg.K - d1 < d2 - leg.K)
                    {
                        result.XAxis[index] = leg.K;
                    }
                    else
                    {
                        result.XAxis[index + 1] = leg.K;
                    }
                }
                // 比较strike和points(high)
                int j = MathExHelper.Match(leg.H, result.XAxis);
                if (j == result.XAxis.Length - 1)
                {
                    if (leg.H > leg.S)
                    {
                        result.XAxis[result.XAxis.Length - 2] = leg.H;
                        result.XAxis[result.XAxis.Length - 1] = leg.H + 0.0001;
                    }
                    else
                    {
                        result.XAxis[result.XAxis.Length - 2] = leg.H - 0.0001;
                        result.XAxis[result.XAxis.Length - 1] = leg.H;
                    }
                }
                else
                {
                    if (leg.H > leg.S)
                    {
                        result.XAxis[j] = leg.H;
                        result.XAxis[j + 1] = leg.H + 0.0001;
                    }
                    else
                    {
                        result.XAxis[j] = leg.H - 0.0001;
                        result.XAxis[j + 1] = leg.H;
                    }
                }
            }
            List<FxArguments> paras = ConvertToArgs(payoffPo);
            CalcStandardBarrierPayoff(paras[0], result);
        }

        private int CalcStandardBarrierPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];
            double premium = CalPremium(paras) * paras.NotionalAmount;
            // BarrierEngine.GetTypeFlag reduces the option type, call/put, spot, barrier and
            // barrier direction to one flag string. The "c" flags below use x − K, the "p" flags
            // use K − x, and a flag matching none of the eight strings leaves the value at 0.
            string typeFlag = BarrierEngine.GetTypeFlag(paras.OptionType, paras.Type, paras.S, paras.H, paras.HDirection);
            int flag = 1;
            if (paras.DealDirection == DealDirection.Sell)
                flag = -1;
            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoffTemp = 0;
                        // Each flag splits the grid at H into a rebate side and an intrinsic side.
                        // Example with flag "cuo" and H = 7.3: x ≥ 7.3 gets Rebate × notional −
                        // premium, and x < 7.3 gets (x − K) × notional − premium. A point exactly
                        // at H takes the first branch whose test it meets.
                        if ("cui".Equals(typeFlag) && x <= paras.H
                                || "cuo".Equals(typeFlag) && x >= paras.H)
                        {
                            payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                        }
                        else if ("cui".Equals(typeFlag) && x >= paras.H
                                 || "cuo".Equals(typeFlag) && x < paras.H)
                        {
                            payoffTemp = flag*((x - paras.K)*paras.NotionalAmount - premium);
                        }
                        else if ("cdi".Equals(typeFlag) && x < paras.H
                                 || "cdo".Equals(typeFlag) && x >= paras.H)
                        {
                            payoffTemp = flag*((x - paras.K)*paras.NotionalAmount - premium);
                        }
                        else if ("cdi".Equals(typeFlag) && x >= paras.H
                                 || "cdo".Equals(typeFlag) && x <= paras.H)
                        {
                            payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                        }
                        else if ("pui".Equals(typeFlag) && x <= paras.H
                                 || "puo".Equals(typeFlag) && x >= paras.H)
                        {
                            payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                        }
                        else if ("pui".Equals(typeFlag) && x >= paras.H
                                 || "puo".Equals(typeFlag) && x < paras.H)
                        {
                            payoffTemp = flag*((paras.K - x)*paras.NotionalAmount - premium);
                        }
                        else if ("pdi".Equals(typeFlag) && x < paras.H
                                 || "pdo".Equals(typeFlag) && x >= paras.H)
                        {
                            payoffTemp = flag*((paras.K - x)*paras.NotionalAmount - premium);
                        }
                        else if ("pdi".Equals(typeFlag) && x >= paras.H
                                 || "pdo".Equals(typeFlag) && x <= paras.H)
                        {
                            payoffTemp = flag*(paras.Rebate*paras.NotionalAmount - premium);
                        }


                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            result.ValueArray[i, j] = (payoffTemp > -premium ? payoffTemp : -premium);
                        }
                        else
                        {
                            result.ValueArray[i, j] = payoffTemp < premium ? payoffTemp : premium;
                        }
                    }
                }
                else
                {
                    // Before expiry the clamped income is added to the cell, which starts at zero
                    // when this method allocated ValueArray.
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        double x = result.XAxis[j];
                        para.S = x;
                        para.TradeDate = date;
                        double tempPremium = CalPremium(para) * paras.NotionalAmount;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] += (income > -premium ? income : -premium);
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] += income < premium ? income : premium;
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the vanilla and multi-leg grid. It is centred on the mean strike of all legs,
        /// each strike is snapped in turn, and every converted leg is then accumulated into the
        /// same ValueArray. Example: strikes 6.9 and 7.1 centre the grid on 7.0. A later leg's snap
        /// can overwrite an earlier one's point.
        /// </summary>
        private void CalcVanillaPayoff(PayoffPo payoffPo, PayoffResult result)
        {
            double k = 0;
            foreach (Leg leg in payoffPo.Legs)
            {
                k += leg.K;
            }
            double optionPrice = k / payoffPo.Legs.Count;
            if (!double.IsNaN(payoffPo.minX) && !double.IsNaN(payoffPo.maxX) && payoffPo.maxX > payoffPo.minX)
            {
                double step = (payoffPo.maxX - payoffPo.minX)/(PayoffPo.XNum - 1);
                for (int n = 0; n < PayoffPo.XNum; n++)
                {
                    result.XAxis[n] = payoffPo.minX + n*step;
                }
            }
            else
            {
                for (int n = 0; n < result.XAxis.Length; n++)
                {
                    result.XAxis[n] = optionPrice*(1 + (n - PayoffPo.XNum/2)*0.003);
                }
            }

            if (payoffPo.Legs.Count > 0)
            {
                foreach (Leg leg in payoffPo.Legs)
                {
                    int index;
                    index = MathExHelper.Match(leg.K, result.XAxis);
                    if (index == result.XAxis.Length - 1)
                    {
                        result.XAxis[result.XAxis.Length - 1] = leg.K;
                    }
                    else
                    {
                        double d1 = result.XAxis[index];
                        double d2 = result.XAxis[index + 1];
                        if (leg.K - d1 < d2 - leg.K)
                        {
                            result.XAxis[index] = leg.K;
                        }
                        else
                        {
                            result.XAxis[index + 1] = leg.K;
                        }
                    }
                }
            }
            LogHelper.Info(payoffPo.ToString());
            List<FxArguments> paras = ConvertToArgs(payoffPo);
            // The list overload adds the legs cell by cell, so a spread's curve is the sum of its
            // legs' curves.
            CalPayoff(paras, result);
        }

        /// <summary>
        /// Adds one leg's contribution into ValueArray with +=, so several legs can share the
        /// array. At expiry a buyer gets intrinsic minus premium, floored at −premium. Example: buy
        /// call K = 7.0, notional 10,000 and premium 1,000 give 1,000 at x = 7.2, and −2,000
        /// floored to −1,000 at x = 6.9.
        /// </summary>
        private int CalPayoff(FxArguments paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];

            double premium = CalPremium(paras) * paras.NotionalAmount;

            for (int i = 0; i < result.DateAxis.Length; i++)
            {
                string date = result.DateAxis[i];
                if (date.Equals(paras.ExpiryDate))
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        double x = result.XAxis[j];
                        double payoff;
                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            if (paras.Type.ToLower().StartsWith("c"))
                            {
                                payoff = (x - paras.K)*paras.NotionalAmount - premium;
                            }
                            else
                            {
                                payoff = (paras.K - x)*paras.NotionalAmount - premium;
                            }
                            // The floor applies per leg before summing, so a combination's total
                            // can fall below the floor of any single leg.
                            result.ValueArray[i, j] += (payoff > -premium ? payoff : -premium);
                        }
                        else
                        {
                            if (paras.Type.ToLower().StartsWith("c"))
                            {
                                // Seller example for a call with the same numbers: x = 7.2 gives
                                // 1,000 + (−0.2 × 10,000) = −1,000, and x = 6.8 gives 3,000,
                                // capped to 1,000.
                                payoff = premium + (paras.K - x)*paras.NotionalAmount;
                            }
                            else
                            {
                                payoff = premium - (paras.K - x)*paras.NotionalAmount;
                            }
                            result.ValueArray[i, j] += payoff < premium ? payoff : premium;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < result.XAxis.Length; j++)
                    {
                        FxArguments para = paras.Copy();
                        // Garman-Kohlhagen and commodity legs move the forward F along the grid;
                        // other models move the spot S. The choice follows the leg's PricingModel
                        // and DealType.
                        if (para.PricingModel.Equals(PricingModel.GarmanKohlhagen) || para.DealType.Equals(DealType.Commodity))
                        {
                            para.F = result.XAxis[j];
                        }
                        else
                        {
                            para.S = result.XAxis[j];
                        }
                        para.TradeDate = date;

                        double tempPremium = CalPremium(para) * paras.NotionalAmount;

                        if (paras.DealDirection == DealDirection.Buy)
                        {
                            double income = tempPremium - premium;
                            result.ValueArray[i, j] += (income > -premium ? income : -premium);
                        }
                        else
                        {
                            double income = premium - tempPremium;
                            result.ValueArray[i, j] += income < premium ? income : premium;
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// ValueArray is allocated once, before any leg, so every leg adds into the same
        /// zero-initialised array. Returns −1 without touching the array when an axis is missing.
        /// </summary>
        private int CalPayoff(List<FxArguments> paras, PayoffResult result)
        {
            if (result.DateAxis == null || result.XAxis == null)
            {
                LoggerManager.Instance().GetRootLogger().Warn( "CalPayoff failed,because DateAxis or XAxis is null,Please initialize them with XNum of PayoffFormula before Using them. ");
                return -1;
            }
            if (result.ValueArray == null)
                result.ValueArray = new double[result.DateAxis.Length, PayoffPo.XNum];

            foreach (FxArguments para in paras)
            {
                CalPayoff(para, result);
            }
            return 1;
        }


        /// <summary>
        /// Solves for the strike whose premium equals args.P, with volatility read from the surface
        /// at each trial strike, using up to 10,000 rounds and a tolerance of 1e-9. Example: S =
        /// 7.0 searches from 1.75 to 12.25. The results land in args.K and args.V, both NaN on
        /// failure.
        /// </summary>
        public override void CalStrikePriceByPremium(FxArguments args)
        {
            LogHelper.Info(string.Format("CalStrikePriceByPremium,args: {0}", MsgHelper.Serializer(args)));
            //这里设定了 0.25-1.75之间表示 行权价格范围，实际有时可能会超出了这个范围
            CalStrikePriceByPremium(args, 0.25 * args.S, args.S * 1.75, 10000, 0.000000001);
            LogHelper.Info(string.Format("CalStrikePriceByPremium,result: Strike={0},Vol={1}", args.K, args.V));
        }

        /// <summary>
        /// 已知期权费，隐含波动率，反算行权价
        /// 计算的参数 vol，ccy1rrvc/ccy1bfvc/ccy1rrvp/ccy1bfvp
        /// </summary>
        /// <param name="strikeLow"></param>
        /// <param name="strikeHigh"></param>
        /// <param name="args"></param>
        /// <param name="CyclMax"></param>
        /// <param name="Ctrl"></param>
        private void CalStrikePriceByPremium(FxArguments args, double strikeLow, double strikeHigh, int CyclMax,
            double Ctrl)
        {
            // Bisection on strike with a volatility smile: each trial strike gets its own surface
            // volatility at Mid, and the premium difference against args.P drives the interval.
            // The work is done on a copy, so only K and V of args change. Without a surface for
            // the pair there is no smile to sample, so the method sets NaN and returns.
            if (string.IsNullOrEmpty(args.Pair) || !dicPair2Surface.ContainsT1(args.Pair))
            {
                LogHelper.Warn(string.Format("CalStrikePriceByPremium,pair:{0},can't find the surface!", args.Pair));
                args.V = double.NaN;
                args.K = double.NaN;
                return;
            }
            FxArguments arg = args.Copy();
            string surfaceName = dicPair2Surface.GetT2(args.Pair);
            double years = DateExHelper.Days2Year(args.TradeDate, args.ExpiryDate);
            double vol_high = IVolSurface.GetImpliedVol(surfaceName, arg.Pair, arg.S, arg.rd, arg.rf, DealDirection.Mid, arg.Type, strikeHigh, arg.TradeDate, arg.ExpiryDate, "S");
            double vol_low = IVolSurface.GetImpliedVol(surfaceName, arg.Pair, arg.S, arg.rd, arg.rf, DealDirection.Mid, arg.Type, strikeLow, arg.TradeDate, arg.ExpiryDate, "S");
            arg.K = strikeHigh;
            arg.V = vol_high;
            double value_high = CalPremium(arg) - args.P;
            arg.K = strikeLow;
            arg.V = vol_low;
            double value_low = CalPremium(arg) - args.P;
            // Bisection needs a sign change between the two ends. If both ends share a sign, the
            // target premium lies outside the interval and the search gives up with NaN outputs.
            if (Math.Sign(value_high) == Math.Sign(value_low))
            {
                LogHelper.Warn(
                    string.Format(
                        "CalStrikePriceByPremium,the interval is not appropriate,strikeLow:{0},strikeHigh:{1}",
                        strikeLow, strikeHigh));
                args.V = double.NaN;
                args.K = double.NaN;
                return;
            }
            double strikeMiddle = (strikeLow + strikeHigh)/2;
            double vol_middle = IVolSurface.GetImpliedVol(surfaceName, arg.Pair, arg.S, arg.rd, arg.rf, DealDirection.Mid, arg.Type, strikeMiddle, arg.TradeDate, arg.ExpiryDate, "S");
            arg.K = strikeMiddle;
            arg.V = vol_middle;
            double value = CalPremium(arg) - args.P;
            // The loop stops when the premium error is within Ctrl or after CyclMax rounds. The
            // end whose difference shares the midpoint's sign is replaced. Example: for the range
            // 1.75–12.25 the midpoint is 7.0; if 7.0 has the sign of the high end, the next
            // midpoint is 4.375.
            for (int i = 0; Math.Abs(value) > Ctrl && i < CyclMax; i++)
            {
                if (Math.Sign(value) == Math.Sign(value_high))
                {
                    strikeHigh = strikeMiddle;
                    value_high = value;
                }
                else
                {
                    strikeLow = strikeMiddle;
                    value_low = value;
                }
                strikeMiddle = (strikeLow + strikeHigh)/2;
                vol_middle = IVolSurface.GetImpliedVol(surfaceName, arg.Pair, arg.S, arg.rd, arg.rf, DealDirection.Mid, arg.Type, strikeMiddle, arg.TradeDate, arg.ExpiryDate, "S");
                arg.K = strikeMiddle;
                arg.V = vol_middle;
                value = CalPremium(arg) - args.P;
            }
            // The last midpoint is returned even when CyclMax ran out before the tolerance was
            // met.
            args.V = vol_middle;
            args.K = strikeMiddle;
        }

        /// <summary>
        /// 已知期权费和波动率(其他参数已知)，计算行权价 K；
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override double CalStrikePriceByPremiumAndVol(FxArguments args)
        {
            LogHelper.Info(string.Format("CalStrikePriceByPremiumAndVol,args: {0}", MsgHelper.Serializer(args)));
            // This is the same strike search with a fixed volatility, over strikes from 0.01 to
            // three times the forward. Example: F = 7.0 gives a range of 0.01 to 21.0.
            double strike = CalStrikePriceByPremiumAndVol(args, 0.01, args.F*3, 10000, 0.000000001);
            LogHelper.Info(string.Format("CalStrikePriceByPremiumAndVol,result: Strike={0}", strike));
            return strike;
        }

        /// <summary>
        /// Bisects the strike on a copy of args, keeping its V, and writes the final midpoint into
        /// args.K. Returns NaN and leaves args.K unchanged when the premium differences at both
        /// ends share a sign.
        /// </summary>
        private double CalStrikePriceByPremiumAndVol(FxArguments args, double strike_low, double strike_high,
            int CyclMax, double Ctrl)
        {
            FxArguments arg = args.Copy();
            arg.K = strike_high;
            double value_high = CalPremium(arg) - args.P;
            arg.K = strike_low;
            double value_low = CalPremium(arg) - args.P;
            if (Math.Sign(value_high) == Math.Sign(value_low))
            {
                return Double.NaN;
            }
            double strikeMiddle = (strike_low + strike_high)/2;
            arg.K = strikeMiddle;
            double value = CalPremium(arg) - args.P;
            for (int i = 0; Math.Abs(value) > Ctrl && i < CyclMax; i++)
            {
                if (Math.Sign(value) == Math.Sign(value_high))
                {
                    strike_high = strikeMiddle;
                    value_high = value;
                }
                else
                {
                    strike_low = strikeMiddle;
                    value_low = value;
                }
                strikeMiddle = (strike_low + strike_high)/2;
                arg.K = strikeMiddle;
                value = CalPremium(arg) - args.P;
            }
            args.K = strikeMiddle;
            return strikeMiddle;
        }

        /// <summary>
        /// Implied volatility by bisection over 0 to 4, with up to 10,000 rounds and a premium
        /// tolerance of 1e-8. The first midpoint is 2, the next is 1 or 3, and so on.
        /// </summary>
        public override double CalImpliedVolatility(FxArguments args)
        {
            LogHelper.Info(string.Format("CalImpliedVolatility,args: {0}", MsgHelper.Serializer(args)));
            double imVol = CalImpliedVolatility(args, 0, 4, 10000, 0.00000001);
            LogHelper.Info(string.Format("CalImpliedVolatility,result: Vol={0}", imVol));
            return imVol;
        }

        /// <summary>
        /// Bisects volatility on a copy of args, writes the result to args.V and returns it.
        /// Returns NaN with args.V untouched when the premium differences at both ends share a
        /// sign.
        /// </summary>
        private double CalImpliedVolatility(FxArguments args, double intvl_low, double intvl_high, int CyclMax,
            double Ctrl)
        {
            FxArguments arg = args.Copy();
            arg.V = intvl_high;
            double value_high = CalPremium(arg) - args.P;
            arg.V = intvl_low;
            double value_low = CalPremium(arg) - args.P;
            if (Math.Sign(value_high) == Math.Sign(value_low))
            {
                return Double.NaN;
            }
            double intvlMiddle = (intvl_low + intvl_high)/2;
            arg.V = intvlMiddle;
            double value = CalPremium(arg) - args.P;
            for (int i = 0; Math.Abs(value) > Ctrl && i < CyclMax; i++)
            {
                if (Math.Sign(value) == Math.Sign(value_high))
                {
                    intvl_high = intvlMiddle;
                    value_high = value;
                }
                else
                {
                    intvl_low = intvlMiddle;
                    value_low = value;
                }
                intvlMiddle = (intvl_low + intvl_high)/2;
                arg.V = intvlMiddle;
                value = CalPremium(arg) - args.P;
            }
            args.V = intvlMiddle;
            return intvlMiddle;
        }


        /// <summary>
        /// Prices each request in order, giving one FXOResult per FXOParam.
        /// </summary>
        public override List<FXOResult> CalcPrice(List<FXOParam> fxoParams)
        {
            List<FXOResult> fxoResults = new List<FXOResult>();

            foreach (FXOParam fxoParam in fxoParams)
            {
                FXOResult fxoResult = CalcPrice(fxoParam);
                fxoResults.Add(fxoResult);
            }

            return fxoResults;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fxoParam"></param>
        /// <returns></returns>
        public override FXOResult CalcPrice(FXOParam fxoParam)
        {
            // Prices a structure. Each leg is priced in its own direction and again in the
            // opposite direction, so every LegResult gets both a bid and an ask. The legs are then
            // netted into structure-level prices, with optional Greeks and optional payoff curves.
            FXOResult fxoResult = new FXOResult
            {
                Id = fxoParam.Id,
                Type = fxoParam.Type
            };
            PayoffPo payoffPo = new PayoffPo();
            // Payoff settings are copied only when a payoff is requested. Pair comes from the
            // first leg, or is null when there are no legs.
            if (fxoParam.NeedCalcPayoff)
            {
                payoffPo.BankClient = fxoParam.BankClient.ToString();
                payoffPo.ExpectDates = fxoParam.ExpectDates;
                payoffPo.Pair = fxoParam.Legs?.FirstOrDefault()?.Pair;
                payoffPo.minX = fxoParam.minX;
                payoffPo.maxX = fxoParam.maxX;
            }

            if (fxoParam.Legs != null && fxoParam.Legs.Any())
            {
                foreach (LegParam leg in fxoParam.Legs)
                {
                    FxArguments arg = ConvertTo(leg);
                    // CalAll fills arg with looked-up market data, so the Greek scaling and the
                    // payoff leg built below use the completed values.
                    FxGreeks greek = CalAll(arg);
                    LegResult legResult = new LegResult();
                    legResult.LegNum = arg.LegNum;
                    //增加是买还是卖
                    legResult.DealDirection = arg.DealDirection;
                    // Greek scaling uses arg.S and NotionalAmount from the priced arguments.
                    // Without NeedCalcGreeks, the leg's Greek fields stay at their defaults.
                    if (fxoParam.NeedCalcGreeks)
                    {
                        legResult.Delta = GetGreekPo(greek.Delta, arg);
                        legResult.Gamma = GetGreekPo(greek.Gamma, arg);
                        legResult.Theta = GetGreek(greek.Theta, arg);
                        legResult.Rho = GetGreek(greek.Rho, arg);
                        legResult.Rho_d = GetGreek(greek.Rho_d, arg);
                        legResult.Rho_f = GetGreek(greek.Rho_f, arg);
                        legResult.Vanna = GetGreek(greek.Vanna, arg);
                        legResult.Volga = GetGreek(greek.Volga, arg);
                        legResult.Vega = GetGreek(greek.Vega, arg);
                    }
                    SetLegResult(legResult, arg, greek);
                    fxoResult.Legs.Add(legResult);

                    if (fxoParam.NeedCalcPayoff)
                    {
                        // Only the original-direction leg feeds the payoff chart; the reversed
                        // pricing below is used for quotes only.
                        payoffPo.Legs.Add(ConvertTo(arg));
                    }

                    //在计算礽生的时候，反向交易也要再算一遍，要包含其在内
                    FxArguments arg2 = ConvertTo(leg);
                    // The reversed leg is rebuilt from the LegParam rather than copied from arg,
                    // so its market inputs are picked again for the opposite direction. For
                    // example, an OurBank buy call that read the spot bid reprices as a sell that
                    // reads the ask. SetLegResult then writes the other side of each price field.
                    arg2.DealDirection = DealDirection.Buy.Equals(arg2.DealDirection) ? DealDirection.Sell : DealDirection.Buy;
                    FxGreeks greek2 = CalAll(arg2);

                    SetLegResult(legResult, arg2, greek2);
                    
                }
            }
            if (fxoParam.NeedCalcPayoff)
            {
                PayoffResult payoffResult = CalPayoff(payoffPo);
                // Curves are copied only when the matrix shape matches both axes; otherwise
                // Payoffs stays unset even though a payoff was requested.
                if (payoffResult != null && payoffResult.DateAxis.Length == payoffResult.ValueArray.GetLength(0) &&
                    payoffResult.XAxis.Length == payoffResult.ValueArray.GetLength(1))
                {
                    fxoResult.Payoffs = new List<PayoffCurve>();
                    for (int i = 0; i < payoffResult.DateAxis.Length; i++)
                    {
                        PayoffCurve payoffCurve = new PayoffCurve();
                        payoffCurve.Date = payoffResult.DateAxis[i];
                        payoffCurve.XAxis = new double[payoffResult.XAxis.Length];
                        payoffCurve.YValues = new double[payoffResult.XAxis.Length];
                        for (int j = 0; j < payoffResult.XAxis.Length; j++)
                        {
                            payoffCurve.XAxis[j] = payoffResult.XAxis[j];
                            payoffCurve.YValues[j] = payoffResult.ValueArray[i, j];
                        }
                        fxoResult.Payoffs.Add(payoffCurve);
                    }
                }
            }
            //Bid ~ Ask
            DealDirection dealDirection = fxoParam.Legs?.FirstOrDefault()?.DealDirection ?? DealDirection.Buy;
            // Netting is oriented by the first leg's direction, or Buy when there are no legs.
            // With a buy first leg, buy legs add their Bid to the structure Bid and subtract their
            // Ask from its Ask, while sell legs subtract their Ask from Bid and add their Bid to
            // Ask. Example: a buy leg at 0.10/0.12 and a sell leg at 0.05/0.06 give Bid 0.10 −
            // 0.06 = 0.04 and Ask −0.12 + 0.05 = −0.07.
            foreach (LegResult legResult in fxoResult.Legs)
            {
                if (DealDirection.Buy.Equals(dealDirection))
                {

                    if (DealDirection.Buy.Equals(legResult.DealDirection))
                    {
                        fxoResult.P.Bid += legResult.P.Bid;
                        fxoResult.Ccy1PerPrice.Bid += legResult.Ccy1PerPrice.Bid;
                        fxoResult.Ccy1PipsPrice.Bid += legResult.Ccy1PipsPrice.Bid;
                        fxoResult.Ccy1Premium.Bid += legResult.Ccy1Premium.Bid;
                        fxoResult.Ccy2PerPrice.Bid += legResult.Ccy2PerPrice.Bid;
                        fxoResult.Ccy2PipsPrice.Bid += legResult.Ccy2PipsPrice.Bid;
                        fxoResult.Ccy2Premium.Bid += legResult.Ccy2Premium.Bid;

                        fxoResult.P.Ask -= legResult.P.Ask;
                        fxoResult.Ccy1PerPrice.Ask -= legResult.Ccy1PerPrice.Ask;
                        fxoResult.Ccy1PipsPrice.Ask -= legResult.Ccy1PipsPrice.Ask;
                        fxoResult.Ccy1Premium.Ask -= legResult.Ccy1Premium.Ask;
                        fxoResult.Ccy2PerPrice.Ask -= legResult.Ccy2PerPrice.Ask;
                        fxoResult.Ccy2PipsPrice.Ask -= legResult.Ccy2PipsPrice.Ask;
                        fxoResult.Ccy2Premium.Ask -= legResult.Ccy2Premium.Ask;
                    }
                    else
                    {
                        fxoResult.P.Bid -= legResult.P.Ask;
                        fxoResult.Ccy1PerPrice.Bid -= legResult.Ccy1PerPrice.Ask;
                        fxoResult.Ccy1PipsPrice.Bid -= legResult.Ccy1PipsPrice.Ask;
                        fxoResult.Ccy1Premium.Bid -= legResult.Ccy1Premium.Ask;
                        fxoResult.Ccy2PerPrice.Bid -= legResult.Ccy2PerPrice.Ask;
                        fxoResult.Ccy2PipsPrice.Bid -= legResult.Ccy2PipsPrice.Ask;
                        fxoResult.Ccy2Premium.Bid -= legResult.Ccy2Premium.Ask;

                        fxoResult.P.Ask += legResult.P.Bid;
                        fxoResult.Ccy1PerPrice.Ask += legResult.Ccy1PerPrice.Bid;
                        fxoResult.Ccy1PipsPrice.Ask += legResult.Ccy1PipsPrice.Bid;
                        fxoResult.Ccy1Premium.Ask += legResult.Ccy1Premium.Bid;
                        fxoResult.Ccy2PerPrice.Ask += legResult.Ccy2PerPrice.Bid;
                        fxoResult.Ccy2PipsPrice.Ask += legResult.Ccy2PipsPrice.Bid;
                        fxoResult.Ccy2Premium.Ask += legResult.Ccy2Premium.Bid;
                    }
                }
                else
                {
                    // With a sell first leg, buy legs add their Bid to the structure Ask, and sell
                    // legs subtract their Ask from Ask and add their Bid to Bid.
                    if (DealDirection.Buy.Equals(legResult.DealDirection))
                    {
                        fxoResult.P.Ask += legResult.P.Bid;
                        fxoResult.Ccy1PerPrice.Ask += legResult.Ccy1PerPrice.Bid;
                        fxoResult.Ccy1PipsPrice.Ask += legResult.Ccy1PipsPrice.Bid;
                        fxoResult.Ccy1Premium.Ask += legResult.Ccy1Premium.Bid;
                        fxoResult.Ccy2PerPrice.Ask += legResult.Ccy2PerPrice.Bid;
                        fxoResult.Ccy2PipsPrice.Ask += legResult.Ccy2PipsPrice.Bid;
                        fxoResult.Ccy2Premium.Ask += legResult.Ccy2Premium.Bid;
                    }
                    else
                    {
                        fxoResult.P.Ask -= legResult.P.Ask;
                        fxoResult.Ccy1PerPrice.Ask -= legResult.Ccy1PerPrice.Ask;
                        fxoResult.Ccy1PipsPrice.Ask -= legResult.Ccy1PipsPrice.Ask;
                        fxoResult.Ccy1Premium.Ask -= legResult.Ccy1Premium.Ask;
                        fxoResult.Ccy2PerPrice.Ask -= legResult.Ccy2PerPrice.Ask;
                        fxoResult.Ccy2PipsPrice.Ask -= legResult.Ccy2PipsPrice.Ask;
                        fxoResult.Ccy2Premium.Ask -= legResult.Ccy2Premium.Ask;

                        fxoResult.P.Bid += legResult.P.Bid;
                        fxoResult.Ccy1PerPrice.Bid += legResult.Ccy1PerPrice.Bid;
                        fxoResult.Ccy1PipsPrice.Bid += legResult.Ccy1PipsPrice.Bid;
                        fxoResult.Ccy1Premium.Bid += legResult.Ccy1Premium.Bid;
                        fxoResult.Ccy2PerPrice.Bid += legResult.Ccy2PerPrice.Bid;
                        fxoResult.Ccy2PipsPrice.Bid += legResult.Ccy2PipsPrice.Bid;
                        fxoResult.Ccy2Premium.Bid += legResult.Ccy2Premium.Bid;
                    }
                }
            }
            // Greeks are summed as they stand, with no sign change by leg direction, unlike the
            // bid and ask netting above.
            if (fxoParam.NeedCalcGreeks)
            {
                foreach (LegResult legResult in fxoResult.Legs)
                {
                    fxoResult.Delta += legResult.Delta;
                    fxoResult.Gamma += legResult.Gamma;
                    fxoResult.Vega += legResult.Vega;
                    fxoResult.Rho_d += legResult.Rho_d;
                    fxoResult.Rho_f += legResult.Rho_f;
                    fxoResult.Theta += legResult.Theta;
                    fxoResult.Volga += legResult.Volga;
                    fxoResult.Vanna += legResult.Vanna;
                    fxoResult.Rho += legResult.Rho;
                }
            }
            return fxoResult;
        }


        /// <summary>
        /// Scales a raw Greek into four views: the value itself, the value × 100, the value ×
        /// notional, and −value × notional × S / 10,000. Example: 0.5 with notional 1,000,000 and S
        /// = 7.0 gives 50, 500,000 and −350. A NaN Greek returns an object with default fields.
        /// </summary>
        private GreekPo GetGreekPo(double greek, FxArguments arg)
        {
            GreekPo result = new GreekPo();
            if (!double.IsNaN(greek))
            {
                result.greek = greek;
                result.Percent = greek*100;
                result.Fore = greek*arg.NotionalAmount;
                result.Dom = -greek*arg.NotionalAmount*arg.S/10000;
            }
            return result;
        }

        /// <summary>
        /// Applies the same scaling as GetGreekPo but returns a Greek instead of a GreekPo.
        /// </summary>
        private Greek GetGreek(double greek, FxArguments arg)
        {
            Greek result = new Greek();
            if (!double.IsNaN(greek))
            {
                result.greek = greek;
                result.Percent = greek*100;
                result.Fore = greek*arg.NotionalAmount;
                result.Dom = -greek*arg.NotionalAmount*arg.S/10000;
            }
            return result;
        }

        /// <summary>
        /// Maps completed FxArguments to a payoff Leg, carrying the looked-up S, V, rd, rf, Points
        /// and F alongside the trade terms. Pair and BankClient are not among the copied fields.
        /// </summary>
        private Leg ConvertTo(FxArguments leg)
        {
            Leg newleg = new Leg
            {
                LegNum = leg.LegNum,
                TradeDate = leg.TradeDate,
                ExpireDate = leg.ExpiryDate,
                CallPutFlag = leg.Type,
                K = leg.K,
                NotionalAmount = leg.NotionalAmount,
                DealDirection = leg.DealDirection,//买卖方向，含义由参考币种和计价币种决定
                NCcy = leg.NCcy,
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
                FuturesCodeShortname = leg.FuturesCodeShortname,
                SurfaceShortname = leg.SurfaceShortname,
                S = leg.S,
                V = leg.V,
                rd = leg.rd,
                rf = leg.rf,
                Points = leg.Points,
                F = leg.F
            };
            return newleg;
        }

        /// <summary>
        /// Builds FxArguments from a request leg. Each market field is taken from the side of its
        /// two-sided quote that matches client type, direction and call/put. A missing quote gives
        /// NaN, which CheckArgs later fills from live sources.
        /// </summary>
        private FxArguments ConvertTo(LegParam leg)
        {
             
            FxArguments newleg = new FxArguments
            {
                LegNum = leg.LegNum,
                Pair = leg.Pair,
                TradeDate = leg.TradeDate,//交易日,formate:yyyy-MM-dd
                ExpiryDate = leg.ExpiryDate,//行权日,formate:yyyy-MM-dd
                Type = leg.CallPut.ToString(),  //看涨看跌
                K = leg.K,//行权价
                NotionalAmount = leg.NotionalAmount,//名义本金
                DealDirection = leg.DealDirection,//买卖方向
                NCcy = leg.NCcy,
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
                FuturesCodeShortname = leg.FuturesCodeShortname,
                SurfaceShortname = leg.SurfaceShortname,
                BankClient = leg.BankClient,
                S = GetSpotRate(leg),
                V = GetVol(leg),
                rd = GetDomRate(leg),
                rf = GetForeRate(leg),
                Points = GetSwapPoints(leg),
                F = GetFwdRate(leg)
            };
            return newleg;
        }


        /// <summary>
        /// Writes one side of a LegResult. Price fields go to Bid for a buy and to Ask for a sell,
        /// and the market inputs go back to the side they were read from. The method is called once
        /// per direction, so together the two calls fill both sides. Example: P = 0.1, S = 7.0, K =
        /// 7.2 and notional 1,000,000 give Ccy2Premium 100,000, Ccy1Premium ≈ 14,285.71 and
        /// Ccy1PerPrice ≈ 1.4286.
        /// </summary>
        private void SetLegResult(LegResult legResult, FxArguments fx, FxGreeks greeks)
        {
            if (DealDirection.Buy.Equals(fx.DealDirection))
            {
                legResult.P.Bid = greeks.P;
                legResult.Ccy1PipsPrice.Bid = greeks.P/fx.S*10000/fx.K;
                legResult.Ccy1PerPrice.Bid = greeks.P*100/fx.S;
                legResult.Ccy1Premium.Bid = greeks.P/fx.S*fx.NotionalAmount;
                legResult.Ccy2PipsPrice.Bid = greeks.P*10000;
                legResult.Ccy2PerPrice.Bid = greeks.P/fx.K;
                legResult.Ccy2Premium.Bid = greeks.P*fx.NotionalAmount;
            }
            else
            {
                legResult.P.Ask = greeks.P;
                legResult.Ccy1PipsPrice.Ask = greeks.P/fx.S*10000/fx.K;
                legResult.Ccy1PerPrice.Ask = greeks.P*100/fx.S; //百分比
                legResult.Ccy1Premium.Ask = greeks.P/fx.S*fx.NotionalAmount;
                legResult.Ccy2PipsPrice.Ask = greeks.P*10000;
                legResult.Ccy2PerPrice.Ask = greeks.P/fx.K;
                legResult.Ccy2Premium.Ask = greeks.P*fx.NotionalAmount;
            }

            // For OurBank, a buy call and a sell put write spot to Bid, and a buy put and a sell
            // call write it to Ask. Volatility follows direction only, and the foreign rate always
            // sits on the opposite side to the domestic rate.
            if (BankClient.OurBank.Equals(fx.BankClient))
            {
                if (DealDirection.Buy.Equals(fx.DealDirection))
                {
                    // Type holds CallPut.ToString() from ConvertTo, so the comparison is with the
                    // exact text "Call"; any other value takes the put branch.
                    if ("Call".Equals(fx.Type))
                    {
                        legResult.SpotRate.Bid = fx.S;
                        legResult.Volatility.Bid = fx.V;
                        legResult.DomRate.Bid = fx.rd;
                        legResult.ForeRate.Ask = fx.rf;
                        legResult.SwapPoints.Bid = fx.Points;
                        legResult.FwdRate.Bid = fx.F;
                    }
                    else
                    {
                        legResult.SpotRate.Ask = fx.S;
                        legResult.Volatility.Bid = fx.V;
                        legResult.DomRate.Ask = fx.rd;
                        legResult.ForeRate.Bid = fx.rf;
                        legResult.SwapPoints.Ask = fx.Points;
                        legResult.FwdRate.Ask = fx.F;
                    }
                }
                else
                {
                    if ("Call".Equals(fx.Type))
                    {
                        legResult.SpotRate.Ask = fx.S;
                        legResult.Volatility.Ask = fx.V;
                        legResult.DomRate.Ask = fx.rd;
                        legResult.ForeRate.Bid = fx.rf;
                        legResult.SwapPoints.Ask = fx.Points;
                        legResult.FwdRate.Ask = fx.F;
                    }
                    else
                    {
                        legResult.SpotRate.Bid = fx.S;
                        legResult.Volatility.Ask = fx.V;
                        legResult.DomRate.Bid = fx.rd;
                        legResult.ForeRate.Ask = fx.rf;
                        legResult.SwapPoints.Bid = fx.Points;
                        legResult.FwdRate.Bid = fx.F;
                    }
                }
            }
            else
            {
                // For any client other than OurBank, the sides are those of OurBank with the
                // direction swapped. For example, a buy call here fills the same fields as an
                // OurBank sell call.
                if (DealDirection.Buy.Equals(fx.DealDirection))
                {
                    if ("Call".Equals(fx.Type))
                    {
                        legResult.SpotRate.Ask = fx.S;
                        legResult.Volatility.Ask = fx.V;
                        legResult.DomRate.Ask = fx.rd;
                        legResult.ForeRate.Bid = fx.rf;
                        legResult.SwapPoints.Ask = fx.Points;
                        legResult.FwdRate.Ask = fx.F;
                    }
                    else
                    {
                        legResult.SpotRate.Bid = fx.S;
                        legResult.Volatility.Ask = fx.V;
                        legResult.DomRate.Bid = fx.rd;
                        legResult.ForeRate.Ask = fx.rf;
                        legResult.SwapPoints.Bid = fx.Points;
                        legResult.FwdRate.Bid = fx.F;
                    }
                }
                else
                {
                    if ("Call".Equals(fx.Type))
                    {
                        legResult.SpotRate.Bid = fx.S;
                        legResult.Volatility.Bid = fx.V;
                        legResult.DomRate.Bid = fx.rd;
                        legResult.ForeRate.Ask = fx.rf;
                        legResult.SwapPoints.Bid = fx.Points;
                        legResult.FwdRate.Bid = fx.F;
                    }
                    else
                    {
                        legResult.SpotRate.Ask = fx.S;
                        legResult.Volatility.Bid = fx.V;
                        legResult.DomRate.Ask = fx.rd;
                        legResult.ForeRate.Bid = fx.rf;
                        legResult.SwapPoints.Ask = fx.Points;
                        legResult.FwdRate.Ask = fx.F;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the spot from the quoted pair. For OurBank, a buy call or sell put takes Bid and a
        /// buy put or sell call takes Ask. A null quote gives NaN.
        /// </summary>
        private double GetSpotRate(LegParam leg)
        {
            double result = double.NaN;
            if (leg.SpotRate == null)
                return result;
            if (BankClient.OurBank.Equals(leg.BankClient))
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.SpotRate.Bid : leg.SpotRate.Ask;
                }
                else
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.SpotRate.Ask : leg.SpotRate.Bid;
                }
            }
            else
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    // The negated test mirrors the OurBank rule: for these clients a buy put takes
                    // Bid and a buy call takes Ask.
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.SpotRate.Bid : leg.SpotRate.Ask;
                }
                else
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.SpotRate.Ask : leg.SpotRate.Bid;
                }
            }
            return result;
        }

        /// <summary>
        /// Volatility depends on direction only: OurBank buys take Bid and sells take Ask, and
        /// other clients take the reverse.
        /// </summary>
        private double GetVol(LegParam leg)
        {
            double result = double.NaN;
            if (leg.V == null)
                return result;
            if (BankClient.OurBank.Equals(leg.BankClient))
            {
                result = DealDirection.Buy.Equals(leg.DealDirection) ? leg.V.Bid : leg.V.Ask;
            }
            else
            {
                result = !DealDirection.Buy.Equals(leg.DealDirection) ? leg.V.Bid : leg.V.Ask;
            }
            return result;
        }

        /// <summary>
        /// Uses the same side rule as the spot, so the domestic rate always comes from the side the
        /// spot would use.
        /// </summary>
        private double GetDomRate(LegParam leg)
        {
            double result = double.NaN;
            if (leg.rd == null)
                return result;
            //询价方内部
            if (BankClient.OurBank.Equals(leg.BankClient))
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.rd.Bid : leg.rd.Ask;
                }
                else
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.rd.Ask : leg.rd.Bid;
                }
            }
            else//询价方外部
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.rd.Bid : leg.rd.Ask;
                }
                else
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.rd.Ask : leg.rd.Bid;
                }
            }
            return result;
        }

        /// <summary>
        /// The foreign rate takes the side opposite to the domestic rate in every case. For
        /// example, an OurBank buy call reads rd.Bid and rf.Ask.
        /// </summary>
        private double GetForeRate(LegParam leg)
        {
            double result = double.NaN;
            if (leg.rf == null)
                return result;
            if (BankClient.OurBank.Equals(leg.BankClient))
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.rf.Ask : leg.rf.Bid;
                else
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.rf.Bid : leg.rf.Ask;
                }
            }
            else
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.rf.Ask : leg.rf.Bid;
                }
                else
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.rf.Bid : leg.rf.Ask;
                }
            }
            return result;
        }

        /// <summary>
        /// Swap points follow the spot's side rule.
        /// </summary>
        private double GetSwapPoints(LegParam leg)
        {
            double result = double.NaN;
            if (leg.SwapPoints == null)
                return result;
            if (BankClient.OurBank.Equals(leg.BankClient))
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.SwapPoints.Bid : leg.SwapPoints.Ask;
                else
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.SwapPoints.Ask : leg.SwapPoints.Bid;
                }
            }
            else
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.SwapPoints.Bid : leg.SwapPoints.Ask;
                }
                else
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.SwapPoints.Ask : leg.SwapPoints.Bid;
                }
            }
            return result;
        }

        /// <summary>
        /// The forward rate follows the spot's side rule as well, so S, rd, Points and F come from
        /// one side while rf comes from the other.
        /// </summary>
        private double GetFwdRate(LegParam leg)
        {
            double result = double.NaN;
            if (leg.FwdRate == null)
                return result;
            if (BankClient.OurBank.Equals(leg.BankClient))
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.FwdRate.Bid : leg.FwdRate.Ask;
                else
                {
                    result = CallPut.Call.Equals(leg.CallPut) ? leg.FwdRate.Ask : leg.FwdRate.Bid;
                }
            }
            else
            {
                if (DealDirection.Buy.Equals(leg.DealDirection))
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.FwdRate.Bid : leg.FwdRate.Ask;
                }
                else
                {
                    result = !CallPut.Call.Equals(leg.CallPut) ? leg.FwdRate.Ask : leg.FwdRate.Bid;
                }
            }
            return result;
        }

        #endregion		IMAE:  Method Implementation Area
    }
}
