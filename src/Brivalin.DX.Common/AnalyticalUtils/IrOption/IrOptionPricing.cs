/*
 * Prices interest-rate products from an IrArgument into an IrResult: swaptions, interest-rate and
 * cross-currency swaps, and caps or floors. Load reads four volatility tables whole into maps
 * grouped by cube short name, and Cal sends each request down one of three paths chosen by Type.
 * Swap-style cash flows come from the Galvefen swap routines, and cap/floor cash flows come from
 * the forward and discount curves. Each volatility cube or surface is built once per cube name and
 * cached, then passed to IRO routines called in order: init, then interpolate, then price. Load
 * must run before Cal, and UnLoad empties the maps and caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.Option.FloatingRates;
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Utils;

namespace Brivalin.DX.Common.IrOption
{
    /// <summary>
    /// 利率类衍生品计算
    /// </summary>
    public class IrOptionPricing : Brivalin.Common.Core.IBaseData, IIrOptionPricing
    {
        /// <summary>
        /// 波动率曲面数据库连接接口
        /// </summary>
        public IIrvolcubeDALServer IrvolcubeDALServer { get; set; }

        /// <summary>
        /// 互换报价矩阵数据库连接接口
        /// </summary>
        public IIrvolcubeatmswapmnuldataDALServer IrvolcubeatmswapmnuldataDALServer { get; set; }

        /// <summary>
        /// 利率CAP波动率报价矩阵数据库连接接口
        /// </summary>
        public IIrvolcubecapvolmnuldataDALServer IrvolcubecapvolmnuldataDALServer { get; set; }

        /// <summary>
        /// 互换波动率报价矩阵数据库连接接口
        /// </summary>
        public IIrvolcubeotmswapmnuldataDALServer IrvolcubeotmswapmnuldataDALServer { get; set; }

        /// <summary>
        /// 日历接口
        /// </summary>
        public ICalender Calender { get; set; }

        /// <summary>
        /// 远期和贴现曲线接口
        /// </summary>
        public IFloatingRates FloatingRates { get; set; }
        /// <summary>
        /// One Irvolcube row per short name; ConvertTo(cap) reads its Currency to roll cap tenors
        /// forward into maturity dates.
        /// </summary>
        private BidirectionalMapping<string, Galvefen.Model.DX.Irvolcube> mapCube = new BidirectionalMapping<string, Galvefen.Model.DX.Irvolcube>();
        /// <summary>
        /// ATM swaption volatility rows grouped by cube short name; they give the cube its ATM
        /// points and also its term and tenor axes.
        /// </summary>
        private BidirectionalMapping<string, List<Galvefen.Model.DX.Irvolcubeatmswapmnuldata>> mapAtmSwap = new BidirectionalMapping<string, List<Galvefen.Model.DX.Irvolcubeatmswapmnuldata>>();
        /// <summary>
        /// Cap volatility rows grouped by cube short name; CalCapFloor2 turns them into
        /// CapFloorData the first time a cube is priced.
        /// </summary>
        private BidirectionalMapping<string, List<Galvefen.Model.DX.Irvolcubecapvolmnuldata>> mapCap = new BidirectionalMapping<string, List<Galvefen.Model.DX.Irvolcubecapvolmnuldata>>();
        /// <summary>
        /// OTM swaption volatility rows grouped by cube short name; CalSwaption2 uses them only
        /// when ATM rows exist for the same cube.
        /// </summary>
        private BidirectionalMapping<string, List<Galvefen.Model.DX.Irvolcubeotmswapmnuldata>> mapOtmSwap = new BidirectionalMapping<string, List<Galvefen.Model.DX.Irvolcubeotmswapmnuldata>>();

        /// <summary>
        ///加载基础配置数据
        /// </summary>
        public void LoadConfig()
        {
            // Each of the four tables is read whole, because the condition carries only a table
            // name and no filter.
            Galvefen.Foundation.Condition.Condition condition;
            Galvefen.Foundation.Message.GalvefenMsg<List<Galvefen.Model.DX.Irvolcube>> msgCube;
            condition = new Galvefen.Foundation.Condition.Condition();
            condition.TableName = "Irvolcube";
            msgCube = IrvolcubeDALServer.Select(condition);
            // If the header check fails or the body is null, this map is left as it was and
            // loading moves on to the next table; a cube with no rows later gets cash flows but no
            // option price.
            if (Brivalin.Common.WebServicesHelper.CheckResult(msgCube.Header) && msgCube.Body != null)
            {
                foreach (var cube in msgCube.Body)
                {
                    // The cube short name is the key that every other map and cache uses to find
                    // this cube.
                    mapCube.Add(cube.VolcubeShortname, cube);
                }
            }
            Galvefen.Foundation.Condition.Condition conditionAtmSwap;
            Galvefen.Foundation.Message.GalvefenMsg<List<Galvefen.Model.DX.Irvolcubeatmswapmnuldata>> msgAtmSwap;
            conditionAtmSwap = new Galvefen.Foundation.Condition.Condition();
            conditionAtmSwap.TableName = "Irvolcubeatmswapmnuldata";
            msgAtmSwap = IrvolcubeatmswapmnuldataDALServer.Select(conditionAtmSwap);
            if (Brivalin.Common.WebServicesHelper.CheckResult(msgAtmSwap.Header) && msgAtmSwap.Body != null)
            {
                foreach (var item in msgAtmSwap.Body)
                {
                    // Rows are grouped by cube name: the first row for a name creates its list and
                    // later rows are appended in the order the DAL returned them. With three rows
                    // for cube A and one for B, A holds a list of three.
                    if (!mapAtmSwap.ContainsT1(item.VolcubeShortname))
                        mapAtmSwap.Add(item.VolcubeShortname, new List<Galvefen.Model.DX.Irvolcubeatmswapmnuldata>());
                    mapAtmSwap.GetT2(item.VolcubeShortname).Add(item);
                }
            }
            Galvefen.Foundation.Condition.Condition conditionOtmSwap;
            Galvefen.Foundation.Message.GalvefenMsg<List<Galvefen.Model.DX.Irvolcubeotmswapmnuldata>> msgOtmSwap;
            conditionOtmSwap = new Galvefen.Foundation.Condition.Condition();
            conditionOtmSwap.TableName = "Irvolcubeotmswapmnuldata";
            msgOtmSwap = IrvolcubeotmswapmnuldataDALServer.Select(conditionOtmSwap);
            if (Brivalin.Common.WebServicesHelper.CheckResult(msgOtmSwap.Header) && msgOtmSwap.Body != null)
            {
                foreach (var item in msgOtmSwap.Body)
                {
                    if (!mapOtmSwap.ContainsT1(item.VolcubeShortname))
                        mapOtmSwap.Add(item.VolcubeShortname, new List<Galvefen.Model.DX.Irvolcubeotmswapmnuldata>());
                    mapOtmSwap.GetT2(item.VolcubeShortname).Add(item);
                }
            }
            Galvefen.Foundation.Condition.Condition conditionCap;
            Galvefen.Foundation.Message.GalvefenMsg<List<Galvefen.Model.DX.Irvolcubecapvolmnuldata>> msgCap;
            conditionCap = new Galvefen.Foundation.Condition.Condition();
            conditionCap.TableName = "Irvolcubecapvolmnuldata";
            msgCap = IrvolcubecapvolmnuldataDALServer.Select(conditionCap);
            if (Brivalin.Common.WebServicesHelper.CheckResult(msgCap.Header) && msgCap.Body != null)
            {
                foreach (var item in msgCap.Body)
                {
                    if (!mapCap.ContainsT1(item.VolcubeShortname))
                        mapCap.Add(item.VolcubeShortname, new List<Galvefen.Model.DX.Irvolcubecapvolmnuldata>());
                    mapCap.GetT2(item.VolcubeShortname).Add(item);
                }
            }
        }
        /// <summary>
        /// Copies one cap row and derives three values from it: a yyyyMMdd maturity date, the rate
        /// as a fraction, and the volatility as a double.
        /// </summary>
        private CapFloorData ConvertTo(Galvefen.Model.DX.Irvolcubecapvolmnuldata cap)
        {
            var capFloor = new CapFloorData();
            capFloor.VolcubeShortname = cap.VolcubeShortname;
            capFloor.Tenor = cap.Tenor;
            capFloor.Rate = cap.Rate;
            capFloor.Volatility = cap.Volatility;
            capFloor.Modifiedby = cap.Modifiedby;
            capFloor.Updatetime = cap.Updatetime;
            // Today as an eight-digit yyyyMMdd integer, the start date that the tenor is rolled
            // forward from.
            int baseDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
            // A maturity is set only when the cube is known and the tenor is not empty; otherwise
            // MaturityDate stays null and CalCapFloor2 leaves that slot at 0.
            if (mapCube.ContainsT1(capFloor.VolcubeShortname) && !string.IsNullOrEmpty(capFloor.Tenor))
            {
                var ccy = mapCube.GetT2(capFloor.VolcubeShortname).Currency;
                // TrimEnd drops every trailing 'r' before the tenor goes to the calendar for the
                // cube's currency.
                var tenor = capFloor.Tenor.TrimEnd('r');
                capFloor.MaturityDate = Calender.AdvanceDateSimple(ccy, baseDate, tenor, 1).ToString("yyyyMMdd");
            }
            // Rates are quoted in percent, so "2.5" becomes 0.025 and "0" becomes 0, which
            // CalCapFloor2 treats as the ATM row; an empty rate leaves Rate1 at 0.
            if (!string.IsNullOrEmpty(capFloor.Rate))
                capFloor.Rate1 = double.Parse(capFloor.Rate) / 100;
            capFloor.Volatility1 = (double)capFloor.Volatility;
            return capFloor;
        }

        /// <summary>
        /// 利率计算
        /// </summary>
        public IrResult Cal(IrArgument args)
        {
            // A null argument is logged as a warning and returns null before anything is
            // serialized.
            if (args == null)
            {
                Brivalin.Common.LogHelper.Warn("Cal IrOptionPricing, args is null!");
                return null;
            }
            // The whole argument is written to the info log before pricing and the result after
            // it, so every call can be traced from the log.
            Brivalin.Common.LogHelper.Info(Galvefen.Foundation.Message.MsgHelper.Serializer(args));
            IrResult result = new IrResult();
            try
            {
                // ATMStrike echoes the input strike, and ImpliedVol starts as NaN; only the
                // swaption path overwrites it.
                result.ATMStrike = args.Strike;
                result.ImpliedVol = double.NaN;
                // Type is compared in lower case: "swaption" goes to CalSwaption2, "irs" or "crs"
                // to CalIrs2, which builds only cash flows, and any other value goes to the
                // cap/floor path. A null Type throws, and the catch below turns that into a null
                // result.
                if (args.Type.ToLower().Equals("swaption"))
                {
                    //互换 （ATM 是tenor（期权期限）+term（互换期限）组成的，例如:2Y2Y等等 OTM是tenor（期权期限）组成的+rate组成，例如：10y -10bps）
                    CalSwaption2(args, result);
                }
                else if (args.Type.ToLower().Equals("irs") || args.Type.ToLower().Equals("crs"))
                {
                    CalIrs2(args, result);
                }
                else
                {
                    CalCapFloor2(args, result);
                }
                // Every cash flow's PV is added to NPVwithoutFee. For swaptions and caps these are
                // the underlying's flows, and the option price goes to P separately.
                if (result.CashFlows != null)
                {
                    foreach (var item in result.CashFlows)
                    {
                        result.NPVwithoutFee += item.PV;
                    }
                }
                // For example, PVs of 120 and -20 add 100 to NPVwithoutFee, and with Fee 5, NPV
                // ends up 5 below that total.
                result.NPV = result.NPVwithoutFee - args.Fee;
            }
            catch (Exception ex)
            {
                // Any exception from the three pricing paths, such as an unparseable date or empty
                // volatility data, is logged and the caller gets null.
                Brivalin.Common.LogHelper.Error(ex);
                return null;
            }
            Brivalin.Common.LogHelper.Info(Galvefen.Foundation.Message.MsgHelper.Serializer(result));
            return result;
        }

        /// <summary>
        /// 清除缓存数据
        /// </summary>
        public void Clear()
        {
            // Empties the four loaded maps and the two per-cube caches so the next Load starts
            // from nothing; the strike and tenor-year lookups are kept, and the tenor-year lookup
            // is reset at the start of each swaption cube build instead.
            mapCap.Clear();
            dicCapFloor.Clear();
            mapCube.Clear();
            mapAtmSwap.Clear();
            mapOtmSwap.Clear();
            dicSwaption.Clear();
        }

        private List<Galvefen.Foundation.Common.FxOptionPricing.Model.CashFlow> CalSwaption(IrArgument args)
        {
            /* Generate Cash flow*/
            Dictionary<string, CashFlow> mapCf = new Dictionary<string, CashFlow>();
            if (DateTime.TryParseExact(args.SwapStart, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _) && DateTime.TryParseExact(args.SwapEnd, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
            {
                decimal tenor = 0;
                if (args.Leg1Tenor2.ToUpper().EndsWith("Y"))
                {
                    var strTenor = args.Leg1Tenor2.ToUpper().Replace("Y", "");
                    tenor = decimal.Parse(strTenor);
                }
                else if (args.Leg1Tenor2.ToUpper().EndsWith("M"))
                {
                    var strTenor = args.Leg1Tenor2.ToUpper().Replace("M", "");
                    tenor = decimal.Parse(strTenor) / 12;
                }
                var leg1Times = tenor * args.Leg1PayFreq;
                var leg2Times = tenor * args.Leg2PayFreq;
                var cfStart = new CashFlow();
                cfStart.PayDate = args.SwapStart;
                cfStart.PaymentP = args.Leg1Notional;
                cfStart.PaymentR = -args.Leg1Notional;
                mapCf.Add(cfStart.PayDate, cfStart);

                int effective = int.Parse(args.SwapStart);
                for (int i = 0; i < leg1Times; i++)
                {
                    DateTime payDate = Calender.AdvanceDate(args.Leg1Ccy, effective, ((i + 1) * 12 / args.Leg1PayFreq) + "M");
                    CashFlow cashFlow = new CashFlow();
                    cashFlow.PayDate = payDate.ToString("yyyyMMdd");
                    if ("receive".Equals(args.Leg1RP.ToLower()))
                    {
                        cashFlow.PaymentR = args.Leg1Coupon * args.Leg1Notional / args.Leg1PayFreq;
                        if (i == leg1Times - 1) cashFlow.PaymentR += args.Leg1Notional;
                    }
                    else
                    {
                        cashFlow.PaymentP = -args.Leg1Coupon * args.Leg1Notional / args.Leg1PayFreq;
                        if (i == leg1Times - 1) cashFlow.PaymentP -= args.Leg1Notional;
                    }
                    if (!mapCf.ContainsKey(cashFlow.PayDate))
                        mapCf.Add(cashFlow.PayDate, cashFlow);
                }
                for (int i = 0; i < leg2Times; i++)
                {
                    DateTime payDate = Calender.AdvanceDate(args.Leg1Ccy, effective, ((i + 1) * 12 / args.Leg2PayFreq) + "M");
                    string payDateStr = payDate.ToString("yyyyMMdd");
                    CashFlow cashFlow = null;
                    if (mapCf.ContainsKey(payDateStr))
                    {
                        cashFlow = mapCf[payDateStr];
                    }
                    else
                    {
                        cashFlow = new CashFlow();
                        cashFlow.PayDate = payDateStr;
                    }
                    //互换远期利率，通过远期曲线中得到远期利率值
                    var rate = FloatingRates.GetFloatingRate(args.Leg1FwdCurve, effective, int.Parse(payDateStr));
                    if ("receive".Equals(args.Leg2RP.ToLower()))
                    {
                        cashFlow.PaymentR = rate * args.Leg1Notional / args.Leg2PayFreq;
                        if (i == leg2Times - 1) cashFlow.PaymentR += args.Leg1Notional;
                    }
                    else
                    {
                        cashFlow.PaymentP = -rate * args.Leg1Notional / args.Leg2PayFreq;
                        if (i == leg2Times - 1) cashFlow.PaymentP -= args.Leg1Notional;
                    }
                    if (!mapCf.ContainsKey(cashFlow.PayDate))
                        mapCf.Add(cashFlow.PayDate, cashFlow);
                }

                foreach (var item in mapCf.Values)
                {
                    item.NetPayments = item.PaymentR + item.PaymentP;
                    item.Discount = FloatingRates.GetDiscountFactor(args.Leg1DfCurve, int.Parse(DateTime.Today.ToString("yyyyMMdd")), int.Parse(item.PayDate));
                    item.PV = item.NetPayments * item.Discount;
                }
            }
            return mapCf.Values.ToList();
        }
        private void CalSwaption2(IrArgument args, IrResult result)
        {
            // Cash flows come first, over SwapStart to SwapEnd, with both legs discounted on
            // Leg1DfCurve through ConvertTo, so they are returned even if a volatility step below
            // fails.
            result.CashFlows = CalCashFlow(ConvertTo(args));

            // The cube point list is built once per VolCube and kept in dicSwaption. It needs both
            // ATM and OTM rows; if either is missing, no cache entry is made and no price is set.
            // Later calls reuse the cached list until Clear runs.
            if ((!dicSwaption.ContainsKey(args.VolCube))
                && mapAtmSwap.ContainsT1(args.VolCube)
                && mapOtmSwap.ContainsT1(args.VolCube))
            {
                var cubeDatas = new List<SwaptionData>();
                // The list is registered before it is filled; it is the same reference, so the
                // cache ends up with every point added below.
                dicSwaption.Add(args.VolCube, cubeDatas);
                var atmDatas = mapAtmSwap.GetT2(args.VolCube);
                foreach (var atm in atmDatas)
                {
                    SwaptionData data = new SwaptionData()
                    {
                        Tenor = atm.Tenor,
                        Term = atm.Term,
                        Rate = "ATM",
                        Volatility = atm.Volatility,
                        VolcubeShortname = atm.VolcubeShortname
                    };
                    // ATM points are deduplicated on Tenor and Term, so the first row for a pair
                    // wins. The "ATM" label is what GetStrike maps to the zero offset.
                    var d = cubeDatas.Where(swaptionData => data.Tenor.Equals(swaptionData.Tenor)
                                    && data.Term.Equals(swaptionData.Term)
                                    && "ATM".Equals(swaptionData.Rate));
                    if (!d.Any())
                    {
                        cubeDatas.Add(data);
                    }
                }
                var otmDatas = mapOtmSwap.GetT2(args.VolCube);
                foreach (var otm in otmDatas)
                {
                    SwaptionData data = new SwaptionData()
                    {
                        Rate = otm.Rate,
                        Volatility = otm.Volatility,
                        VolcubeShortname = otm.VolcubeShortname,
                    };
                    // Termxtenor is split on an uppercase 'X': part 0 becomes Term and part 1
                    // becomes Tenor. A label without exactly one 'X' is dropped, and OTM points
                    // are deduplicated on Tenor, Term and Rate.
                    var tenorArr = otm.Termxtenor.Split('X');
                    if (tenorArr.Length == 2)
                    {
                        data.Term = tenorArr[0].Trim();
                        data.Tenor = tenorArr[1].Trim();
                        var d = cubeDatas.Where(swaptionData => data.Tenor.Equals(swaptionData.Tenor)
                                    && data.Term.Equals(swaptionData.Term)
                                    && data.Rate.Equals(swaptionData.Rate));
                        if (!d.Any())
                        {
                            cubeDatas.Add(data);
                        }
                    }

                }
            }
            // Pricing goes ahead only with a non-empty cached list; otherwise P stays unset and
            // ImpliedVol stays NaN.
            if (dicSwaption.ContainsKey(args.VolCube) && dicSwaption[args.VolCube].Count > 0)
            {
                var atmDatas = mapAtmSwap.GetT2(args.VolCube);

                // The tenor-year lookup is reset on each build, so the reverse lookups below see
                // only the tenor and term labels converted in this call.
                dicTenor2Years.Clear();
                //初始化Tenor2Years的数据字典
                var atmTenors = atmDatas.Select(atm => atm.Tenor).Distinct().ToList();
                // The tenor axis comes from the ATM rows only: each distinct label is turned into
                // years from baseDate on the Leg1Ccy calendar and sorted ascending. It gives the
                // columns of every matrix.
                var cubeTenors = new List<double>();
                foreach (var tenor in atmTenors)
                {
                    cubeTenors.Add(GetYears(args.Leg1Ccy, tenor));
                }
                cubeTenors.Sort();

                //初始化Terms2Years的数据字典
                var atmTerms = atmDatas.Select(atm => atm.Term).Distinct().ToList();
                // Distinct ATM term labels, in years and sorted ascending, give the matrix rows.
                var cubeTerms = new List<double>();
                foreach (var term in atmTerms)
                {
                    cubeTerms.Add(GetYears(args.Leg1Ccy, term));
                }
                cubeTerms.Sort();
                var volSurfaces = dicSwaption[args.VolCube];
                //初始化Strikes数据字典
                var otmRates = volSurfaces.Select(otm => otm.Rate).Distinct().ToList();
                // The strike axis holds every Rate label in the cached list as a numeric offset.
                // For example, "-10bps", "ATM" and "25bps" give [-10, 0, 25] after sorting.
                var cubeStrikes = new List<double>();
                foreach (var rate in otmRates)
                {
                    cubeStrikes.Add(GetStrike(rate));
                }
                cubeStrikes.Sort();

                // There is one term-by-tenor matrix per strike, in the same order as the sorted
                // strike axis.
                Galvefen.Fundation.Common.Matrix[] cubeDatas = new Galvefen.Fundation.Common.Matrix[cubeStrikes.Count];
                var datas = dicSwaption[args.VolCube];
                for (int k = 0; k < cubeStrikes.Count; k++)
                {  //初始化波动率数据到数组中
                    Galvefen.Fundation.Common.Matrix data = new Galvefen.Fundation.Common.Matrix(cubeTerms.Count, cubeTenors.Count);
                    cubeDatas[k] = data;
                    for (int i = 0; i < cubeTerms.Count; i++)
                    {
                        for (int j = 0; j < cubeTenors.Count; j++)
                        {
                            // A cell stays NaN unless a cached point matches its tenor, term and
                            // rate labels exactly; the year and strike values are turned back into
                            // labels through the reverse lookups, so the labels must be spelled
                            // alike in the ATM and OTM data.
                            data[i, j] = Double.NaN;
                            var term = dicTenor2Years.GetT1(cubeTerms[i]);
                            var tenor = dicTenor2Years.GetT1(cubeTenors[j]);
                            var strike = dicStrike.GetT1(cubeStrikes[k]);
                            foreach (var item in datas)
                            {
                                if (tenor.Equals(item.Tenor) && term.Equals(item.Term) && strike.Equals(item.Rate))
                                {
                                    // The decimal volatility is turned into a double by way of its
                                    // string form.
                                    data[i, j] = double.Parse(item.Volatility.ToString());
                                    break;
                                }
                            }
                        }
                    }
                }
                // The position of the zero offset on the sorted strike axis; in the example above
                // it is 1. At least one "ATM" point always exists here, because ATM rows are
                // required.
                var atmPosition = cubeStrikes.IndexOf(GetStrike("ATM"));
                //init volCube
                var ret = Galvefen.Fundation.Common.IRO.Swaption.initCubeData(cubeTerms.ToArray(), cubeTenors.ToArray(),
                     cubeStrikes.ToArray(), cubeDatas, atmPosition, "linear");
                // A -1 from the cube init ends pricing; the cash flows stay in the result and P
                // stays unset.
                if (ret == -1)
                {
                    Brivalin.Common.LogHelper.Warn($"Swaption.initCubeData failed,volCube:{args.VolCube}");
                    return;
                }
                // Periods run from SwapStart to SwapEnd at Leg1PayFreq; their end days are the
                // payment dates of the underlying swap.
                List<Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.strDateSection> paySchedule = new List<Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.strDateSection>();
                /*付息日为年标时该方法才有效*/
                Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.ScheduleGenerator(args.Leg1Ccy,
                     int.Parse(args.SwapStart), int.Parse(args.SwapEnd), args.Leg1PayFreq, 1, ref paySchedule);

                /* calculate Annuity for strike*/
                var DiscountFactors = new List<double>();
                // Each discount factor runs from baseDate, the day the instance was constructed,
                // to a period end.
                foreach (var item in paySchedule)
                {
                    double DF = FloatingRates.GetDiscountFactor(args.Leg1DfCurve, baseDate, item.endDay);
                    DiscountFactors.Add(DF);
                }
                // The annuity takes every period as 1/freq of a year: with freq 2 and DFs 0.99 and
                // 0.98 it is 1.97/2 = 0.985. With an empty schedule, Last() below throws, and Cal
                // catches it.
                var annuity = DiscountFactors.Sum() / args.Leg1PayFreq;

                // Forward swap rate = (DF to start − DF to last payment) / annuity; with 0.995,
                // 0.98 and 0.985 that gives about 0.01523.
                var forward = (FloatingRates.GetDiscountFactor(args.Leg1DfCurve, baseDate, int.Parse(args.SwapStart)) - DiscountFactors.Last()) / annuity;
                var expiry = DateExHelper.ParseExact(args.SwapStart);
                var maturity = DateExHelper.ParseExact(args.SwapEnd);
                // Expiry and maturity become year fractions from today through GetYears(DateTime).
                var tExpiry = GetYears(expiry);
                var tMaturity = GetYears(maturity);
                double impliedVolatility = Double.NaN;
                var sb = new StringBuilder();
                sb.Append("tExpiry:").Append(tExpiry).AppendLine();
                sb.Append("tMaturity:").Append(tMaturity).AppendLine();
                sb.Append("Strike:").Append(args.Strike).AppendLine();
                sb.Append("currentForwardSwapRate:").Append(forward).AppendLine();
                // These inputs are written to standard output, not to the log.
                Console.WriteLine(sb.ToString());
                // InterpXYZ is passed no cube, so it reads the one set up by initCubeData above;
                // that call must come first.
                ret = Galvefen.Fundation.Common.IRO.Swaption.InterpXYZ(tExpiry, tMaturity,
                   args.Strike, forward, ref impliedVolatility);
                if (ret == -1)
                {
                    Brivalin.Common.LogHelper.Warn($"Swaption.InterpXYZ failed,volCube:{args.VolCube}");
                    return;
                }
                result.ImpliedVol = impliedVolatility;
                double price = Double.NaN;
                // Black pricing on Leg1DfCurve over SwapStart to SwapEnd at the interpolated
                // volatility, with the option side fixed to "call".
                ret = Galvefen.Fundation.Common.IRO.Swaption.swaptionbyblk1(args.Leg1DfCurve,
                      "call", args.Strike, baseDate, int.Parse(args.SwapStart), int.Parse(args.SwapEnd),
                      impliedVolatility, args.Leg1PayFreq, ref price);
                if (ret == -1)
                {
                    Brivalin.Common.LogHelper.Warn($"Swaption.swaptionbyblk1 failed,volCube:{args.VolCube}");
                    return;
                }
                // P is set only after all three IRO calls have returned something other than -1.
                result.P = price;
            }

        }
        /// <summary>
        /// Turns a strike label into a number and caches it in dicStrike, keyed by the raw label,
        /// so CalSwaption2 can map numbers back to labels. "ATM" gives 0; otherwise the label is
        /// trimmed and "bps" removed, so "-10bps" gives -10. A label that does not parse gives 0,
        /// because TryParse sets its out value to 0 on failure.
        /// </summary>
        private double GetStrike(string strike)
        {
            if (dicStrike.ContainsT1(strike))
                return dicStrike.GetT2(strike);
            double v = double.NaN;
            if ("ATM".Equals(strike))
            {
                v = 0;
            }
            else
            {
                var strValue = strike.Trim().Replace("bps", "");
                double.TryParse(strValue, out v);
            }
            dicStrike.Add(strike, v);
            return v;
        }
        /// <summary>
        /// Turns a tenor label into years and caches it by the raw label. Every 'o' and 'r' is
        /// removed before the calendar rolls baseDate forward on the currency's calendar, and the
        /// resulting date is measured from today.
        /// </summary>
        private double GetYears(string ccy, string tenor)
        {
            string key = tenor;
            if (dicTenor2Years.ContainsT1(key))
            {
                return dicTenor2Years.GetT2(key);
            }
            var expiry = Calender.AdvanceDateSimple(ccy, baseDate, tenor.Replace("o", "").Replace("r", ""), 1);
            var t = GetYears(expiry);
            dicTenor2Years.Add(key, t);
            return t;
        }
        /// <summary>
        /// Whole days from today divided by 365: a date 730 days ahead gives 2.0, and a past date
        /// gives a negative value.
        /// </summary>
        private double GetYears(DateTime dt)
        {
            return (dt - DateTime.Today).Days / 365.0;
        }
        /// <summary>
        /// Builds the floating payments of the cap/floor underlying, one per schedule period, with
        /// no notional exchange.
        /// </summary>
        private List<Galvefen.Foundation.Common.FxOptionPricing.Model.CashFlow> CalCapFloor(IrArgument args)
        {
            /* Generate Cash flow*/
            List<CashFlow> cashFlows = new List<CashFlow>();
            List<Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.strDateSection> cashFlowPeriods =
               new List<Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.strDateSection>();
            /*付息日为年标时该方法才有效*/
            Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.ScheduleGenerator(args.Leg1Ccy,
               int.Parse(args.Leg1Effective), int.Parse(args.Leg1Maturity), args.Leg1PayFreq, 1, ref cashFlowPeriods);
            // A null or empty schedule gives an empty list, so Cal adds nothing to NPVwithoutFee.
            if (cashFlowPeriods != null && cashFlowPeriods.Count > 0)
            {
                int baseDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
                foreach (var item in cashFlowPeriods)
                {
                    CashFlow cashFlow = new CashFlow();
                    cashFlow.PayDate = item.endDay + "";
                    //互换远期利率，通过远期曲线中得到远期利率值
                    var rate = FloatingRates.GetFloatingRate(args.Leg1FwdCurve, baseDate, item.endDay);
                    // One period's payment: rate 0.03, notional 1,000,000 and frequency 4 give
                    // 7,500.
                    cashFlow.NetPayments = rate * args.Leg1Notional / args.Leg1PayFreq;
                    cashFlow.Discount = FloatingRates.GetDiscountFactor(args.Leg1DfCurve, baseDate, item.endDay);
                    cashFlow.PV = cashFlow.NetPayments * cashFlow.Discount;
                    cashFlows.Add(cashFlow);
                }
            }
            return cashFlows;
        }

        private void CalCapFloor2(IrArgument args, IrResult result)
        {
            // Cash flows are set first so they reach the result even when the volatility steps
            // fail.
            result.CashFlows = CalCapFloor(args);
            // Cap rows for the cube are converted once and cached; their maturity dates are fixed
            // when they are first converted and reused after that.
            if (!dicCapFloor.ContainsKey(args.VolCube) && mapCap.ContainsT1(args.VolCube))
            {
                //获取波动率曲面配置数据
                var capDatas = mapCap.GetT2(args.VolCube);

                foreach (var cap in capDatas)
                {
                    var data = ConvertTo(cap);
                    if (!dicCapFloor.ContainsKey(args.VolCube))
                    {
                        dicCapFloor.Add(args.VolCube, new List<CapFloorData>());
                    }
                    dicCapFloor[args.VolCube].Add(data);
                }
            }
            // A cube with no cap rows gets cash flows but no price.
            if (dicCapFloor.ContainsKey(args.VolCube))
            {
                List<CapFloorData> datas = dicCapFloor[args.VolCube];
                //初始化波动率数据到数组中
                var capFloorDatas = datas.Where(data => data.Rate == "0").OrderBy(o => o.MaturityDate).ToList();
                // Rows with Rate "0" are the ATM points. They are sorted by yyyyMMdd string, which
                // is chronological, and fill the parallel maturities and atmVols arrays.
                int[] maturities = new int[capFloorDatas.Count];//对应的Tenor
                double[] atmVols = new double[capFloorDatas.Count];
                int j = 0;
                for (; j < capFloorDatas.Count; j++)
                {
                    // A missing maturity date leaves 0 in its slot.
                    if (!string.IsNullOrEmpty(capFloorDatas[j].MaturityDate))
                    {
                        maturities[j] = int.Parse(capFloorDatas[j].MaturityDate);
                    }
                    atmVols[j] = capFloorDatas[j].Volatility1;
                }
                // The strike axis comes from rows sharing the first ATM row's tenor, ordered by
                // Rate1. With no ATM rows, indexing [0] throws and Cal returns null.
                var rateDatas = datas.Where(data => data.Tenor == capFloorDatas[0].Tenor).OrderBy(o => o.Rate1);
                // The array has one slot fewer than that tenor's rows, room for every row except a
                // single Rate "0" row. Rates "0", "1" and "2" give strikes [0.01, 0.02].
                double[] strikes = new double[rateDatas.Count() - 1];
                j = 0;
                foreach (var data in rateDatas)
                {
                    if (!"0".Equals(data.Rate))
                        strikes[j++] = data.Rate1;
                }
                // vols[j] lists the volatility for strike j at each maturity, matched within 1e-12
                // on rate and exactly on date string; a missing pair adds nothing, so that list is
                // shorter than maturities.
                List<double>[] vols = new List<double>[strikes.Length];
                j = 0;
                for (; j < strikes.Length; j++)
                {
                    List<double> vol = new List<double>();
                    vols[j] = vol;
                    for (int i = 0; i < maturities.Length; i++)
                    {
                        foreach (var data in datas)
                        {
                            if (Math.Abs(data.Rate1 - strikes[j]) < 1e-12 &&
                                (maturities[i] + "").Equals(data.MaturityDate))
                            {
                                vol.Add(data.Volatility1);
                                break;
                            }
                        }
                    }
                }

                //init volCube
                var ret = Galvefen.Fundation.Common.IRO.CapFloor.initSurfaceData(maturities, vols, strikes, atmVols);
                // A -1 from the surface init ends pricing with P unset.
                if (ret == -1)
                {
                    Brivalin.Common.LogHelper.Warn($"CapFloor.initSurfaceData failed,volCube:{args.VolCube}");
                    return;
                }

                List<Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.strDateSection> paySchedule = new List<Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.strDateSection>();
                /*付息日为年标时该方法才有效*/
                Galvefen.Fundation.Common.Quant.GalvefenFoundationCommon.ScheduleGenerator(args.Leg1Ccy,
                     int.Parse(args.Leg1Effective), int.Parse(args.Leg1Maturity), args.Leg1PayFreq, 1, ref paySchedule);
                // Payment times are the period end dates as yyyyMMdd integers, from Leg1Effective
                // to Leg1Maturity.
                int[] payTimes = new int[paySchedule.Count];
                j = 0;
                foreach (var item in paySchedule)
                {
                    payTimes[j++] = item.endDay;
                }

                //Interp sigma,波动率曲面输入的Strike的单位是百分数，需要进行归一化
                var strike = args.Strike / 100;
                // The input strike is divided by 100 to match Rate1, so 2.5 becomes 0.025.
                // SurfaceInterp reads the surface set by initSurfaceData and fills sigma, N and P
                // for each payment time.
                List<double> sigma = new List<double>();
                List<double> N = new List<double>();
                List<double> P = new List<double>();
                ret = Galvefen.Fundation.Common.IRO.CapFloor.SurfaceInterp(args.Leg1DfCurve,
                        1, int.Parse(args.Leg1Effective), payTimes, strike, ref sigma, ref N, ref P);
                if (ret == -1)
                {
                    Brivalin.Common.LogHelper.Warn($"CapFloor.SurfaceInterp failed,volCube:{args.VolCube}");
                    return;
                }
                // The list results are copied into arrays, the form capfloorbyblk takes.
                double[] tmpVol = sigma.ToArray();
                double[] tmpN = N.ToArray();
                double[] tmpP = P.ToArray();

                List<double> Gk = new List<double>();
                double price = 0.0f;
                // Only a Type of "cap", in any case, is priced as a cap; any other Type on this
                // path is priced with isCap false.
                bool isCap = "cap".Equals(args.Type.ToLower());
                ret = Galvefen.Fundation.Common.IRO.CapFloor.capfloorbyblk(args.Leg1DfCurve, isCap,
                        int.Parse(args.Leg1Effective), payTimes, tmpVol, tmpN, strike, tmpP, ref price, ref Gk);
                if (ret == -1)
                {
                    Brivalin.Common.LogHelper.Warn($"CapFloor.capfloorbyblk failed,volCube:{args.VolCube}");
                    return;
                }
                // P is set only when the Black pricing returns something other than -1.
                result.P = price;
            }

        }

        private List<Galvefen.Foundation.Common.FxOptionPricing.Model.CashFlow> CalCrs(IrArgument args)
        {
            /* Generate Cash flow*/
            Dictionary<string, CashFlow> mapCf = new Dictionary<string, CashFlow>();
            if (DateTime.TryParseExact(args.Leg1Effective, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _) && DateTime.TryParseExact(args.Leg1Maturity, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
            {
                decimal tenor = 0;
                if (args.Leg1Tenor2.ToUpper().EndsWith("Y"))
                {
                    var strTenor = args.Leg1Tenor2.ToUpper().Replace("Y", "");
                    tenor = decimal.Parse(strTenor);
                }
                else if (args.Leg1Tenor2.ToUpper().EndsWith("M"))
                {
                    var strTenor = args.Leg1Tenor2.ToUpper().Replace("M", "");
                    tenor = decimal.Parse(strTenor) / 12;
                }
                var leg1Times = tenor * args.Leg1PayFreq;
                var leg2Times = tenor * args.Leg2PayFreq;
                int effective = int.Parse(args.Leg1Effective);
                for (int i = 0; i < leg1Times; i++)
                {
                    DateTime payDate = Calender.AdvanceDate(args.Leg1Ccy, effective, ((i + 1) * 12 / args.Leg1PayFreq) + "M");
                    CashFlow cashFlow = new CashFlow();
                    cashFlow.PayDate = payDate.ToString("yyyyMMdd");
                    if ("receive".Equals(args.Leg1RP.ToLower()))
                    {
                        cashFlow.PaymentR = args.Leg1Coupon * args.Leg1Notional / args.Leg1PayFreq;
                        if (i == leg1Times - 1) cashFlow.PaymentR += args.Leg1Notional;
                    }
                    else
                    {
                        cashFlow.PaymentP = -args.Leg1Coupon * args.Leg1Notional / args.Leg1PayFreq;
                        if (i == leg1Times - 1) cashFlow.PaymentP -= args.Leg1Notional;
                    }
                    if (!mapCf.ContainsKey(cashFlow.PayDate))
                        mapCf.Add(cashFlow.PayDate, cashFlow);
                }
                for (int i = 0; i < leg2Times; i++)
                {
                    DateTime payDate = Calender.AdvanceDate(args.Leg2Ccy, effective, ((i + 1) * 12 / args.Leg2PayFreq) + "M");
                    string payDateStr = payDate.ToString("yyyyMMdd");
                    CashFlow cashFlow = null;
                    if (mapCf.ContainsKey(payDateStr))
                    {
                        cashFlow = mapCf[payDateStr];
                    }
                    else
                    {
                        cashFlow = new CashFlow();
                        cashFlow.PayDate = payDateStr;
                    }
                    //互换远期利率，通过远期曲线中得到远期利率值
                    var rate = FloatingRates.GetFloatingRate(args.Leg2FwdCurve, effective, int.Parse(payDateStr));
                    if ("receive".Equals(args.Leg2RP.ToLower()))
                    {
                        cashFlow.PaymentR = rate * args.Leg2Notional / args.Leg2PayFreq;
                        if (i == leg2Times - 1) cashFlow.PaymentR += args.Leg2Notional;
                    }
                    else
                    {
                        cashFlow.PaymentP = -rate * args.Leg2Notional / args.Leg2PayFreq;
                        if (i == leg2Times - 1) cashFlow.PaymentP -= args.Leg2Notional;
                    }
                    if (!mapCf.ContainsKey(cashFlow.PayDate))
                        mapCf.Add(cashFlow.PayDate, cashFlow);
                }
                double exchangeRate1 = 1;
                double exchangeRate2 = 1;
                if (string.IsNullOrEmpty(args.Pair) || double.IsNaN(args.Spot))
                {
                    Brivalin.Common.LogHelper.Warn($"Calculate CRS NetPayment,pair:{args.Pair},Exchange Rate:{args.Spot}");
                }
                else
                {
                    if (args.Pair.EndsWith(args.Leg1Ccy))
                    {
                        exchangeRate2 = args.Spot;
                    }
                    else
                    {
                        exchangeRate1 = args.Spot;
                    }
                }
                foreach (var item in mapCf.Values)
                {
                    //for CRS，Leg1R币种为Leg1Ccy，Leg1币种为功能货币，因此Leg1币种金额（NetPayments），需要乘以汇率值exchangeRate得到等价的功能货币金额
                    if ("receive".Equals(args.Leg2RP.ToLower()))
                    {
                        item.NetPayments = item.PaymentR * exchangeRate2 + item.PaymentP * exchangeRate1;
                    }
                    else
                    {
                        item.NetPayments = item.PaymentR * exchangeRate1 + item.PaymentP * exchangeRate2;
                    }
                    if (args.Pair.EndsWith(args.Leg1Ccy))
                    {
                        item.Discount = FloatingRates.GetDiscountFactor(args.Leg1DfCurve, int.Parse(DateTime.Today.ToString("yyyyMMdd")), int.Parse(item.PayDate));
                    }
                    else
                    {
                        item.Discount = FloatingRates.GetDiscountFactor(args.Leg2DfCurve, int.Parse(DateTime.Today.ToString("yyyyMMdd")), int.Parse(item.PayDate));
                    }

                    item.PV = item.NetPayments * item.Discount;
                }
            }
            return mapCf.Values.ToList();
        }

        private List<Galvefen.Foundation.Common.FxOptionPricing.Model.CashFlow> CalIrs(IrArgument args)
        {
            /* Generate Cash flow*/
            Dictionary<string, CashFlow> mapCf = new Dictionary<string, CashFlow>();
            if (DateTime.TryParseExact(args.Leg1Effective, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _) && DateTime.TryParseExact(args.Leg1Maturity, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
            {
                decimal tenor = 0;
                if (args.Leg1Tenor2.ToUpper().EndsWith("Y"))
                {
                    var strTenor = args.Leg1Tenor2.ToUpper().Replace("Y", "");
                    tenor = decimal.Parse(strTenor);
                }
                else if (args.Leg1Tenor2.ToUpper().EndsWith("M"))
                {
                    var strTenor = args.Leg1Tenor2.ToUpper().Replace("M", "");
                    tenor = decimal.Parse(strTenor) / 12;
                }
                var leg1Times = tenor * args.Leg1PayFreq;
                var leg2Times = tenor * args.Leg2PayFreq;
                int effective = int.Parse(args.Leg1Effective);
                for (int i = 0; i < leg1Times; i++)
                {
                    DateTime payDate = Calender.AdvanceDate(args.Leg1Ccy, effective, ((i + 1) * 12 / args.Leg1PayFreq) + "M");
                    CashFlow cashFlow = new CashFlow();
                    cashFlow.PayDate = payDate.ToString("yyyyMMdd");
                    if ("receive".Equals(args.Leg1RP.ToLower()))
                    {
                        cashFlow.PaymentR = args.Leg1Coupon * args.Leg1Notional / args.Leg1PayFreq;
                        if (i == leg1Times - 1) cashFlow.PaymentR += args.Leg1Notional;
                    }
                    else
                    {
                        cashFlow.PaymentP = -args.Leg1Coupon * args.Leg1Notional / args.Leg1PayFreq;
                        if (i == leg1Times - 1) cashFlow.PaymentP -= args.Leg1Notional;
                    }
                    if (!mapCf.ContainsKey(cashFlow.PayDate))
                        mapCf.Add(cashFlow.PayDate, cashFlow);
                }
                for (int i = 0; i < leg2Times; i++)
                {
                    DateTime payDate = Calender.AdvanceDate(args.Leg2Ccy, effective, ((i + 1) * 12 / args.Leg2PayFreq) + "M");
                    string payDateStr = payDate.ToString("yyyyMMdd");
                    CashFlow cashFlow = null;
                    if (mapCf.ContainsKey(payDateStr))
                    {
                        cashFlow = mapCf[payDateStr];
                    }
                    else
                    {
                        cashFlow = new CashFlow();
                        cashFlow.PayDate = payDateStr;
                    }
                    //互换远期利率，通过远期曲线中得到远期利率值
                    var rate = FloatingRates.GetFloatingRate(args.Leg2FwdCurve, effective, int.Parse(payDateStr));
                    if ("receive".Equals(args.Leg2RP.ToLower()))
                    {
                        cashFlow.PaymentR = rate * args.Leg2Notional / args.Leg2PayFreq;
                        if (i == leg2Times - 1) cashFlow.PaymentR += args.Leg2Notional;
                    }
                    else
                    {
                        cashFlow.PaymentP = -rate * args.Leg2Notional / args.Leg2PayFreq;
                        if (i == leg2Times - 1) cashFlow.PaymentP -= args.Leg2Notional;
                    }
                    if (!mapCf.ContainsKey(cashFlow.PayDate))
                        mapCf.Add(cashFlow.PayDate, cashFlow);
                }

                foreach (var item in mapCf.Values)
                {
                    item.NetPayments = item.PaymentR + item.PaymentP;
                    item.Discount = FloatingRates.GetDiscountFactor(args.Leg1DfCurve, int.Parse(DateTime.Today.ToString("yyyyMMdd")), int.Parse(item.PayDate));
                    item.PV = item.NetPayments * item.Discount;
                }
            }
            return mapCf.Values.ToList();
        }
        private void CalIrs2(IrArgument args, IrResult result)
        {
            // Swaps get cash flows only; P and ImpliedVol are left as Cal set them.
            result.CashFlows = CalCashFlow(ConvertTo(args));
        }
        /// <summary>
        /// The flat input that CalCashFlow needs. A leg type of 0 makes the leg use its spread as
        /// legRate, and any other type uses its coupon.
        /// </summary>
        private class CashFlowArg
        {
            public string Type;
            public string Pair;
            private int leg1Type = 1;
            public int Leg1Type { get { return leg1Type; } set { leg1Type = value; } }
            public string Leg1Ccy;
            public string Effective;
            public string Maturity;
            public double Leg1Notional;
            private string leg1RP = "pay";
            public string Leg1RP { get { return leg1RP; } set { leg1RP = value; } }
            public double Leg1Coupon;
            public int Leg1PayFreq;
            public double Leg1Spread;
            public string Leg1DfCurve;
            private int leg2Type = 0;
            public int Leg2Type { get { return leg2Type; } set { leg2Type = value; } }
            public string Leg2RP;
            public double Leg2Coupon;
            public double Leg2Spread;
            public int Leg2PayFreq;
            public double Leg2Notional;
            public string Leg2DfCurve;
            public int QuoteTarget = 0;
            public double Spot = Double.NaN;
        }
        /// <summary>
        /// Copies the request into a CashFlowArg; only the dates and the second discount curve
        /// depend on Type.
        /// </summary>
        private CashFlowArg ConvertTo(IrArgument args)
        {
            CashFlowArg arg = new CashFlowArg();
            arg.Type = args.Type;
            arg.Pair = args.Pair;
            arg.QuoteTarget = args.QuoteTarget;
            arg.Spot = args.Spot;
            arg.Leg1Type = args.Leg1Type;
            arg.Leg1Ccy = args.Leg1Ccy;
            // For a swaption, the swap runs from SwapStart to SwapEnd and both legs discount on
            // Leg1DfCurve; other types use Leg1Effective to Leg1Maturity and Leg2DfCurve. Both
            // legs always share one date range.
            if ("swaption".Equals(args.Type.ToLower()))
            {
                arg.Effective = args.SwapStart;
                arg.Maturity = args.SwapEnd;
                arg.Leg2DfCurve = args.Leg1DfCurve;
            }
            else
            {
                arg.Effective = args.Leg1Effective;
                arg.Maturity = args.Leg1Maturity;
                arg.Leg2DfCurve = args.Leg2DfCurve;
            }
            arg.Leg1Notional = args.Leg1Notional;
            arg.Leg1RP = args.Leg1RP;
            arg.Leg1Coupon = args.Leg1Coupon;
            arg.Leg1PayFreq = args.Leg1PayFreq;
            arg.Leg1Spread = args.Leg1Spread;
            arg.Leg1DfCurve = args.Leg1DfCurve;

            arg.Leg2Type = args.Leg2Type;
            arg.Leg2RP = args.Leg2RP;
            arg.Leg2Coupon = args.Leg2Coupon;
            arg.Leg2Spread = args.Leg2Spread;
            arg.Leg2PayFreq = args.Leg2PayFreq;
            arg.Leg2Notional = args.Leg2Notional;
            return arg;
        }
        /// <summary>
        /// Values the two legs with the Galvefen swap routines and merges their payments into one
        /// cash flow per pay date, sorted by date.
        /// </summary>
        private List<Galvefen.Foundation.Common.FxOptionPricing.Model.CashFlow> CalCashFlow(CashFlowArg args)
        {
            /* Generate Cash flow*/
            Dictionary<string, CashFlow> mapCf = new Dictionary<string, CashFlow>();
            // shortName carries the leg's discount curve and legRest its payment frequency; fxRate
            // starts at 1 for both legs.
            var leg1 = new Galvefen.Foundation.Common.Swap.GalvefenSwap.strLegData()
            {
                shortName = args.Leg1DfCurve,
                notional = args.Leg1Notional,
                legType = args.Leg1Type,
                legRest = args.Leg1PayFreq,
                fxRate = 1,
                legRate = args.Leg1Type == 0 ? args.Leg1Spread : args.Leg1Coupon,
            };
            var leg2 = new Galvefen.Foundation.Common.Swap.GalvefenSwap.strLegData()
            {
                shortName = args.Leg2DfCurve,
                notional = args.Leg2Notional,
                legType = args.Leg2Type,
                legRest = args.Leg2PayFreq,
                fxRate = 1,
                legRate = args.Leg2Type == 0 ? args.Leg2Spread : args.Leg2Coupon,
            };
            // QuoteTarget 1 or 2 marks which leg's rate is solved for; its rate is overwritten
            // before the call.
            if (args.QuoteTarget == 1)
            {
                leg1.legRate = -1000;
            }
            else if (args.QuoteTarget == 2)
            {
                leg2.legRate = -1000;
            }
            // For a CRS with a pair, Spot goes to the leg whose currency starts the pair, and the
            // other leg keeps 1; every other type keeps 1 on both legs.
            if ("crs".Equals(args.Type.ToLower()) && !string.IsNullOrEmpty(args.Pair))
            {
                if (args.Pair.StartsWith(args.Leg1Ccy))
                {
                    leg1.fxRate = args.Spot;
                }
                else
                {
                    leg2.fxRate = args.Spot;
                }
            }
            List<Galvefen.Foundation.Common.Swap.GalvefenSwap.strPayData> cfPayDate1 = new List<Galvefen.Foundation.Common.Swap.GalvefenSwap.strPayData>();
            List<Galvefen.Foundation.Common.Swap.GalvefenSwap.strPayData> cfPayDate2 = new List<Galvefen.Foundation.Common.Swap.GalvefenSwap.strPayData>();
            int ret;
            // Solving uses SwapByZero1 and plain valuation uses SwapValue; both fill the two pay
            // lists by ref.
            if (args.QuoteTarget == 1 || args.QuoteTarget == 2)
            {
                ret = Galvefen.Foundation.Common.Swap.GalvefenSwap.SwapByZero1(ref leg1, ref leg2, int.Parse(args.Effective), int.Parse(args.Maturity),
                    2, ref cfPayDate1, ref cfPayDate2);
            }
            else
            {
                ret = Galvefen.Foundation.Common.Swap.GalvefenSwap.SwapValue(ref leg1, ref leg2, int.Parse(args.Effective), int.Parse(args.Maturity),
                    2, ref cfPayDate1, ref cfPayDate2);
            }
            // On success, the solved rate is copied back into the CashFlowArg's spread or coupon,
            // chosen by the leg's type.
            if (ret != -1)
            {
                if (args.QuoteTarget == 1)
                {
                    if (args.Leg1Type == 0)
                    {
                        args.Leg1Spread = leg1.legRate;
                    }
                    else
                    {
                        args.Leg1Coupon = leg1.legRate;
                    }
                }
                else if (args.QuoteTarget == 2)
                {
                    if (args.Leg2Type == 0)
                    {
                        args.Leg2Spread = leg2.legRate;
                    }
                    else
                    {
                        args.Leg2Coupon = leg2.legRate;
                    }
                }
            }
            // Each leg-1 payment is legCF times fxForward. It goes to PaymentR when Leg1RP is
            // "receive" in any case; otherwise it is negated into PaymentP.
            foreach (var item in cfPayDate1)
            {
                CashFlow cashFlow = new CashFlow();
                cashFlow.PayDate = item.endDay + "";
                cashFlow.Discount = item.legDF;
                //for CRS，Leg1R币种为Leg1币种，Leg1币种为功能货币，因此Leg1币种金额（NetPayments），需要乘以汇率值exchangeRate得到等价的功能货币金额
                if ("receive".Equals(args.Leg1RP.ToLower()))
                {
                    cashFlow.PaymentR = item.legCF * item.fxForward;
                }
                else
                {
                    cashFlow.PaymentP = -item.legCF * item.fxForward;
                }
                // Only the first leg-1 payment on a date is kept; a later one on the same date is
                // dropped.
                if (!mapCf.ContainsKey(cashFlow.PayDate))
                    mapCf.Add(cashFlow.PayDate, cashFlow);
            }
            foreach (var item in cfPayDate2)
            {
                CashFlow cashFlow = null;
                string payDateStr = item.endDay + "";
                // A leg-2 payment on a leg-1 date shares that entry and overwrites its Discount
                // with leg 2's factor. If both legs receive, leg 2's amount replaces PaymentR.
                if (mapCf.ContainsKey(payDateStr))
                {
                    cashFlow = mapCf[payDateStr];
                }
                else
                {
                    cashFlow = new CashFlow();
                    cashFlow.PayDate = payDateStr;
                }
                cashFlow.Discount = item.legDF;
                //for CRS，Leg1R币种为Leg1币种，Leg1币种为功能货币，因此Leg1币种金额（NetPayments），需要乘以汇率值exchangeRate得到等价的功能货币金额
                if ("receive".Equals(args.Leg2RP.ToLower()))
                {
                    cashFlow.PaymentR = item.legCF * item.fxForward;
                }
                else
                {
                    cashFlow.PaymentP = -item.legCF * item.fxForward;
                }
                if (!mapCf.ContainsKey(cashFlow.PayDate))
                    mapCf.Add(cashFlow.PayDate, cashFlow);
            }

            // Net = PaymentR + PaymentP, and PV = net × discount: 500 and -300 at a factor of 0.98
            // give 196.
            foreach (var item in mapCf.Values)
            {
                item.NetPayments = item.PaymentR + item.PaymentP;
                item.PV = item.NetPayments * item.Discount;
            }
            // Pay dates are yyyyMMdd strings, so ordering them as text also orders them by date.
            return mapCf.Values.OrderBy(o => o.PayDate).ToList();
        }

        /// <summary>
        /// Per-cube caches built lazily on the first pricing of each cube and reused until Clear
        /// runs.
        /// </summary>
        private Dictionary<string, List<CapFloorData>> dicCapFloor = new Dictionary<string, List<CapFloorData>>();
        private Dictionary<string, List<SwaptionData>> dicSwaption = new Dictionary<string, List<SwaptionData>>();
        /// <summary>
        /// Maps tenor and term labels to years; it is reset at the start of each swaption cube
        /// build.
        /// </summary>
        private BidirectionalMapping<string, double> dicTenor2Years = new BidirectionalMapping<string, double>();
        /// <summary>
        /// Maps strike labels to numeric offsets and is kept across Clear.
        /// </summary>
        private BidirectionalMapping<string, double> dicStrike = new BidirectionalMapping<string, double>();
        /// <summary>
        /// One cap row plus its derived yyyyMMdd maturity, its rate as a fraction and its
        /// volatility as a double.
        /// </summary>
        private class CapFloorData
        {
            public string VolcubeShortname { get; set; }
            public string Tenor { get; set; }
            public string Rate { get; set; }
            public decimal Volatility { get; set; }
            public string Modifiedby { get; set; }
            public string Updatetime { get; set; }
            public string MaturityDate { get; set; }
            public double Rate1 { get; set; }
            public double Volatility1 { get; set; }
        }
        /// <summary>
        /// One point of a swaption cube; Rate is "ATM" or a bps offset label.
        /// </summary>
        private class SwaptionData
        {
            public string VolcubeShortname { get; set; }
            public string Tenor { get; set; }
            public string Term { get; set; }
            public string Rate { get; set; }
            public decimal Volatility { get; set; }
            public string Modifiedby { get; set; }
            public string Updatetime { get; set; }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void Load()
        {
            // Fills the maps from the four DAL properties, which must be set first.
            LoadConfig();

        }
        /// <summary>
        /// 卸载数据
        /// </summary>
        public void UnLoad()
        {
            // Empties the loaded maps and the per-cube caches through Clear.
            Clear();
        }
        private Random random = new Random();
        /// <summary>
        /// Today as yyyyMMdd, fixed when the instance is constructed. GetYears and the swaption
        /// discount factors use it, while ConvertTo(cap) and CalCapFloor read today afresh on each
        /// call.
        /// </summary>
        private int baseDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));

        /// <summary>
        /// 构造函数
        /// </summary>
        public IrOptionPricing()
        {

        }
    }
}
