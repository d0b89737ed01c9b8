/*
 * Builds named yield curves and reads values back from them. Load fills in-memory dictionaries
 * with every curve definition and market quote from the DAL services, and it does this only once
 * per load cycle. InitCurves caches one curve's definition and points, turns each point into an
 * instrument descriptor priced from the cached quotes, and bootstraps them in the shared
 * IrDataCurve engine under the curve's short name. CreateCurve instead hands ready date and value
 * arrays straight to the engine. The query methods read zero rates, forward rates and discount
 * factors back by that same name, and GetCurveData chains initialisation and all three queries.
 * Value dates are advanced from the business date set by Load, and Clear lets the next Load fetch
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.Common;
using Brivalin.Common.Calender;
using Brivalin.Common.Core;
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Common.IRCurve;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DX;

namespace Brivalin.DX.Common.Option.YieldCurve
{
    public class YieldCurveImpl : IBaseData, IYieldCurve
    {

        /// <summary>
        /// Market quotes keyed by DatakeysShortname. BootStrap looks up each curve point's Bid, Ask
        /// or Rate here, so Load must run first or every point ends up without a quote.
        /// </summary>
        private Dictionary<string, DxYieldcurveDatavalues> dicDatavalues = new Dictionary<string, DxYieldcurveDatavalues>();
        /// <summary>
        /// Curve definitions keyed by CurvesShortname. Load keeps the first row for a duplicate
        /// name, while InitCurves replaces any existing entry.
        /// </summary>
        private Dictionary<string, DxYieldcurveProperty> dicCurveProperty = new Dictionary<string, DxYieldcurveProperty>();
        /// <summary>
        /// Curve points keyed by CurvesShortname. Only InitCurves fills this, and GetCurvedatas
        /// checks it before querying the DAL.
        /// </summary>
        private Dictionary<string, List<DxYieldcurveCurvedata>> dicCurveDatas = new Dictionary<string, List<DxYieldcurveCurvedata>>();
        /// <summary>
        /// Business date as an eight-digit yyyyMMdd integer. It starts from the local date and Load
        /// overwrites it with server time; every value date computed by GetValueDate is advanced
        /// from it.
        /// </summary>
        private int bDate = Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd"));
        /// <summary>
        /// Makes repeated Load calls no-ops until Clear resets it.
        /// </summary>
        private bool hasLoad = false;
        /// <summary>
        /// The three DAL services and the calendar are assigned from outside and must be set before
        /// Load, GetCurvedatas or BootStrap use them.
        /// </summary>
        public IDxYieldcurveDatavaluesDALServer IYieldcurveDatavaluesDALServer { get; set; }
        public IDxYieldcurveCurvedataDALServer IYieldcurveCurvedataDALServer { get; set; }
        public IDxYieldcurvePropertyDALServer IYieldcurvePropertyDALServer { get; set; }
        public ICalender ICalender { get; set; }

        #region IBaseData
        /// <summary>
        /// 加载
        /// </summary>
        public void Load()
        {
            // The flag is set before any query runs, so a Load whose queries returned nothing
            // still counts as loaded until Clear.
            if (hasLoad) return;
            hasLoad = true;
            // Refreshes the business date from server time so value dates follow the server's day.
            bDate = Convert.ToInt32(DateTimeEx.ServerTime.ToString("yyyyMMdd"));
            //加载所有曲线
            Condition cond = new Condition()
            {
                TableName = "DxYieldcurveProperty"
            };
            // Unfiltered select: every curve definition row is fetched.
            GalvefenMsg<List<DxYieldcurveProperty>> resp = IYieldcurvePropertyDALServer.Select(cond);
            // Rows are used only when the header check passes and the body is non-null; otherwise
            // the dictionary stays empty and no error is raised.
            if (WebServicesHelper.CheckResult(resp.Header, false) && resp.Body != null)
            {
                foreach (DxYieldcurveProperty curves in resp.Body)
                {
                    // Null rows and rows without a short name are skipped, and for duplicate names
                    // the first row read is kept.
                    if (curves != null && !string.IsNullOrEmpty(curves.CurvesShortname) && !dicCurveProperty.ContainsKey(curves.CurvesShortname))
                    {
                        dicCurveProperty.Add(curves.CurvesShortname, curves);
                    }
                }
            }

            //加载所有数据

            Condition cond1 = new Condition()
            {
                TableName = "DxYieldcurveDatavalues"
            };
            // Unfiltered select of every quote row.
            GalvefenMsg<List<DxYieldcurveDatavalues>> resp1 = IYieldcurveDatavaluesDALServer.Select(cond1);
            if (WebServicesHelper.CheckResult(resp1.Header, false) && resp1.Body != null)
            {
                foreach (DxYieldcurveDatavalues dataValues in resp1.Body)
                {
                    // Keyed by DatakeysShortname; for duplicate keys the first row read wins.
                    if (!string.IsNullOrEmpty(dataValues.DatakeysShortname) && !dicDatavalues.ContainsKey(dataValues.DatakeysShortname))
                    {
                        dicDatavalues.Add(dataValues.DatakeysShortname, dataValues);
                    }
                }
            }
        }
        #endregion IBaseData

        /// <summary>
        /// 查询曲线属性
        /// </summary>
        /// <param name="curvesShortname">曲线标识</param>
        /// <returns>曲线属性</returns>
        public DxYieldcurveProperty GetYieldCurves(string curvesShortname)
        {
            DxYieldcurveProperty curves = null;
            // TryGetValue leaves curves null when the name is unknown, so callers get null rather
            // than an exception.
            dicCurveProperty.TryGetValue(curvesShortname, out curves);
            return curves;
        }

        /// <summary>
        /// 查询曲线
        /// </summary>
        /// <param name="curvesShortname">曲线标识</param>
        /// <returns>曲线数据</returns>
        public List<DxYieldcurveCurvedata> GetCurvedatas(string curvesShortname)
        {
            List<DxYieldcurveCurvedata> list = new List<DxYieldcurveCurvedata>();
            // Returns the cached list instance from InitCurves when present; otherwise it queries
            // points filtered by short name, and the fetched list is returned without being
            // stored.
            if (dicCurveDatas.ContainsKey(curvesShortname)) return dicCurveDatas[curvesShortname];
            Condition cond = new Condition() { TableName = "DxYieldcurveCurvedata" };
            cond.AndCondition("CurvesShortname", curvesShortname);
            GalvefenMsg<List<DxYieldcurveCurvedata>> resp = IYieldcurveCurvedataDALServer.Select(cond);
            // On a failed check or null body the fresh empty list is returned.
            if (WebServicesHelper.CheckResult(resp.Header, false) && resp.Body != null) list = resp.Body;
            return list;
        }
        /// <summary>
        /// 使用参数创建曲线
        /// </summary>
        /// <param name="curves">曲线属性</param>
        /// <param name="list">曲线点数据</param>
        /// <returns>true：成功；false：失败</returns>
        public bool InitCurves(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list)
        {
            // Rejects missing or empty input before either cache is touched.
            if (curves == null || list == null|| list.Count == 0) return false;
            // Remove then Add so re-initialising a curve overwrites it. The points stay cached
            // even when BootStrap later fails.
            if (dicCurveDatas.ContainsKey(curves.CurvesShortname)) dicCurveDatas.Remove(curves.CurvesShortname);
            dicCurveDatas.Add(curves.CurvesShortname, list);

            if (dicCurveProperty.ContainsKey(curves.CurvesShortname)) dicCurveProperty.Remove(curves.CurvesShortname);
            dicCurveProperty.Add(curves.CurvesShortname, curves);

            // The result reflects only whether the engine curve was built.
            return BootStrap(curves, list);
        }

        /// <summary>
        /// 创建曲线
        /// </summary>
        /// <param name="curves">曲线属性</param>
        /// <param name="dates">期限</param>
        /// <param name="datas">数值</param> 
        /// <returns>true：成功；false：失败</returns>
        public bool CreateCurve(DxYieldcurveProperty curves, int[] dates, double[] datas)
        {
            // Logs the full input before validation so rejected calls are still traceable.
            LogHelper.Info(string.Format("YieldCurve CreateCurve begin, YieldcurveProperty:{0},dates:{1},datas:{2}",  MsgHelper.Serializer(curves), MsgHelper.Serializer(dates), MsgHelper.Serializer(datas)
            ));
            //数据不完整，不能建立收益率曲线
            if (string.IsNullOrEmpty(curves.Currencies)) return false;//货币
            if (string.IsNullOrEmpty(curves.Daycount)) return false;//天数
            if (string.IsNullOrEmpty(curves.Discountfactorform)) return false;//贴现系数
            if (string.IsNullOrEmpty(curves.Interpolationmethod)) return false;//插值方法
            if (string.IsNullOrEmpty(curves.Settlementdate)) return false;//结算日
            // The arrays must be parallel and hold at least three points: three dates with three
            // values pass, while three dates with two values or two of each fail.
            if (dates.Length != datas.Length || dates.Length < 3) return false;//长度不对，或长度少于3

            // int.Parse throws FormatException on a non-numeric Settlementdate rather than
            // returning false.
            int settle = int.Parse(curves.Settlementdate);
            int componding = GetComponding(curves.Discountfactorform);
            int basis = GetBasis(curves.Daycount);
            string interp = GetInterp(curves.Interpolationmethod);

            // The curve is registered under its short name with the label "zero", and a
            // non-negative engine return code counts as success.
            int ret = IrDataCurve.Instance().CreateCurve(curves.CurvesShortname, "zero", dates, datas, settle, componding, basis, interp);
            LogHelper.Info(string.Format("YieldCurve CreateCurve end, result:{0},settle:{1},componding:{2},basis:{3},interp:{4},dates:{5},datas:{6}",
               ret, settle, componding, basis, interp, MsgHelper.Serializer(dates), MsgHelper.Serializer(datas)
            ));
            return ret >= 0;
        }

        /// <summary>
        /// 利用直接数据，线性插值计算
        /// </summary>
        /// <param name="curves">曲线定义</param>
        /// <param name="list">曲线数据</param>
        /// <returns>true：成功；false失败</returns>
        private bool BootStrap(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list)
        {
            LogHelper.Info(string.Format("YieldCurve.BootStrap begin,YieldcurveProperty:{0},YieldcurveCurvedata:{1}", MsgHelper.Serializer(curves), MsgHelper.Serializer(list)
            ));
            //数据不完整，不能建立收益率曲线
            if (string.IsNullOrEmpty(curves.Currencies)) return false;//货币
            if (string.IsNullOrEmpty(curves.Discountfactorform)) return false;//贴现系数
            if (string.IsNullOrEmpty(curves.Interpolationmethod)) return false;//插值方法
            if (string.IsNullOrEmpty(curves.Settlementdate)) return false;//结算日
            if (string.IsNullOrEmpty(curves.Curveside)) return false;//类型
            
            // Checked on the raw list here and again at 279 after invalid points are filtered out.
            if (list.Count < 3) return false;//长度少于3

            // The curve's settlement date is the SPOT tenor advanced from bDate; GetValueDate
            // yields 0 when the calendar call throws, which aborts the build.
            int settleDate = GetValueDate(curves.Currencies, "SPOT");//结算日
            if (settleDate == 0) return false;
            int componding = GetComponding(curves.Discountfactorform);
            // Daycount is not validated above; GetBasis maps any value other than "M", including
            // null, to 3.
            int basis = GetBasis(curves.Daycount);
            string interp = GetInterp(curves.Interpolationmethod);

            List<strInstrument> strInsts = new List<strInstrument>();

            foreach (DxYieldcurveCurvedata curveData in list)
            {
                // Points without a term cannot be dated, so they are skipped.
                if (string.IsNullOrEmpty(curveData.Term)) continue;

                strInstrument strIns = new strInstrument();
                switch (curveData.Curvetype)
                {
                    case "1"://1-GC货币市场回购
                    case "2"://2-SHIBOR
                        strIns.InstrumentType = "deposit";
                        // A point without its own day count gets basis 2; otherwise its code is
                        // mapped through GetBasis.
                        strIns.Basis = string.IsNullOrEmpty(curveData.Daycount) ? 2 : GetBasis(curveData.Daycount);
                        strIns.Period = 0;
                        strIns.SettleDate = settleDate; 
                        strIns.MaturityDate = GetValueDate(curves.Currencies, curveData.Term); 
                        break;
                    case "3"://1-合约月（与交割日配合）/2-合约月（你代我算）/3-IMM（独立匹配）
                        strIns.InstrumentType = "futures";
                        strIns.Basis = string.IsNullOrEmpty(curveData.Daycount) ? 2 : GetBasis(curveData.Daycount);
                        // The term with M removed gives months, and Period becomes 12 divided by
                        // it: "3M" gives 3 and Period 4, "6M" gives Period 2. A non-numeric term
                        // falls back to 4.
                        string strTimeUnit = curveData.Term.Replace("M","").Replace("m","");
                        int dTimeUnit = 0;
                        if (int.TryParse(strTimeUnit, out dTimeUnit))
                        {
                            strIns.Period = (int)(12d / dTimeUnit);
                        }
                        else
                        {
                            strIns.Period =4;
                        }
                        strIns.SettleDate = settleDate;
                        DateTime dt = new DateTime();
                        // Futures use the point's explicit Maturitydate; an unparseable value
                        // gives 0, which drops the point at 250.
                        strIns.MaturityDate = DateExHelper.TryParseExact(curveData.Maturitydate, out dt) ? int.Parse(dt.ToString("yyyyMMdd")) : 0;
                        if ("Y".Equals(curves.IrfConvexityadj))
                        {
                            // The convexity adjustment is set only when IrfConvexityadj is "Y",
                            // using IrfMrf or 0.03 when it has no value.
                            strIns.ConvexityAdjustment = curves.IrfMrf.HasValue ? (double)curves.IrfMrf.Value : 0.03;
                        }
                        break;
                    case "5"://5-FRA
                        strIns.InstrumentType = "fra";
                        strIns.Basis = string.IsNullOrEmpty(curveData.Daycount) ? 2 : GetBasis(curveData.Daycount); 
                        strIns.Period = 4;
                        // "3X6" splits into "3" and "6", giving settle = value date of "3M" and
                        // maturity = value date of "6M". Any other shape sets both dates to 0 and
                        // drops the point.
                        string[] fraMonths = curveData.Term.Split('X','x');
                        if (fraMonths.Length == 2)
                        {
                            strIns.SettleDate = GetValueDate(curves.Currencies,fraMonths[0]+"M");
                            strIns.MaturityDate = GetValueDate(curves.Currencies,fraMonths[1]+"M");
                        }
                        else
                        {
                            strIns.SettleDate = 0;
                            strIns.MaturityDate = 0;
                        }
                        break;
                    case "6"://6-Swap
                        strIns.InstrumentType = "swap";
                        strIns.Basis = string.IsNullOrEmpty(curveData.Daycount) ? 2 : GetBasis(curveData.Daycount);
                        strIns.Period = 2;
                        strIns.SettleDate = settleDate;
                        strIns.MaturityDate = GetValueDate(curves.Currencies, curveData.Term);
                        break;
                    case "7"://7-Link Bond
                        strIns.InstrumentType = "bond";
                        strIns.Basis = string.IsNullOrEmpty(curveData.Daycount) ? 0 : GetBasis(curveData.Daycount);
                        strIns.Period = 2;
                        strIns.SettleDate = settleDate;
                        strIns.MaturityDate = GetValueDate(curves.Currencies, curveData.Term);
                        break;
                    // An unrecognised Curvetype leaves the instrument's type and dates unset.
                    default: 
                        break;
                }

                //期限出错
                if ( strIns.MaturityDate == 0 || strIns.SettleDate == 0)
                {
                    continue;
                }

                // The quote is found through the point's DatakeysShortname in the cache filled by
                // Load.
                if (dicDatavalues.ContainsKey(curveData.DatakeysShortname))
                {
                    DxYieldcurveDatavalues dataValues = dicDatavalues[curveData.DatakeysShortname];
                    // Curveside picks the Bid or Ask column, and any other side reads Rate. A
                    // missing value becomes NaN, which drops the point at 274.
                    strIns.Rate = curves.Curveside switch
                    {
                        "Bid" => dataValues.Bid == null ? double.NaN : (double)dataValues.Bid,
                        "Ask" => dataValues.Ask == null ? double.NaN : (double)dataValues.Ask,
                        _ => dataValues.Rate == null ? double.NaN : (double)dataValues.Rate,
                    };
                    // Bonds convert the coupon from percent to a fraction, for example 2.5 to
                    // 0.025, and keep their Rate unscaled; futures rates are also left unscaled.
                    if ("7".Equals(curveData.Curvetype))//利率债有Couponrate
                    {
                        strIns.CouponRate = dataValues.CouponRate == null ? double.NaN : (double)dataValues.CouponRate/100;
                    }
                    else if ("1".Equals(curveData.Curvetype) || "2".Equals(curveData.Curvetype) || "5".Equals(curveData.Curvetype) || "6".Equals(curveData.Curvetype))
                    {
                        //因bootstrap算完插值，直接返回这个Rate
                        strIns.Rate = strIns.Rate / 100;
                    }
                }
                // Points with a NaN rate never reach the engine.
                if (double.IsNaN(strIns.Rate)) continue;
                strInsts.Add(strIns);
            }

            //数据个数<3个时，不建立收益率曲线
            if (strInsts.Count < 3) return false;

            // Instruments are sorted by ascending maturity because the input points arrive in
            // arbitrary order.
            var strInstruments = strInsts.OrderBy(o => o.MaturityDate).ToArray();

            // The settle date, compounding, basis and interpolation come from the curve
            // definition; a non-negative return code counts as success.
            int ret = IrDataCurve.Instance().bootstrap(curves.CurvesShortname, "zero", strInstruments, strInstruments.Length,
                settleDate, componding, basis, interp);
            LogHelper.Info(string.Format("YieldCurve.BootStrap end,result:{6},shortname:{0},settle:{1},componding:{2},basis:{3},interp:{4},strInsts:{5}",
                curves.CurvesShortname, settleDate, componding, basis, interp, MsgHelper.Serializer(strInstruments), ret
             ));
            return ret >= 0;
        }
        /// <summary>
        /// /获取起息日
        /// </summary>
        /// <param name="ccy"></param>
        /// <param name="tenor"></param>
        /// <returns></returns>
        private int GetValueDate(string ccy, string tenor) {
            int result;
            try
            {
                // Advances bDate by the tenor on the currency's calendar and returns it as a
                // yyyyMMdd integer.
                result = int.Parse(ICalender.AdvanceDateSimple(ccy,bDate,tenor,1).ToString("yyyyMMdd"));
            }
            catch (Exception)
            {
                // Any exception becomes 0 plus a warning; every caller treats 0 as an invalid
                // date.
                result = 0;
                LogHelper.Warn(string.Format("YieldCurveImpl.GetValueDate failed, ccy:{0},bDate:{1},tenor:{2}", ccy, bDate, tenor));
            }
            return result;
        }
        /// <summary>
        /// 获取贴现曲线
        /// </summary>
        /// <param name="discountfactorform"></param>
        /// <returns></returns>
        private static int GetComponding(string discountfactorform)
        {
            int componding;
            // "S" maps to 1 and "E" to -1; anything else, including null, maps to 2.
            switch (discountfactorform)
            {
                case "S":
                    componding = 1;
                    break;
                case "E":
                    componding = -1;
                    break;
                default:
                    componding = 2;
                    break;
            }

            return componding;
        }

        /// <summary>
        /// 获取日期基准
        /// </summary>
        /// <param name="daycount"></param>
        /// <returns></returns>
        private static int GetBasis(string daycount)
        {
            int basis;
            // Only "M" maps to 2; every other code, including null, maps to 3.
            switch (daycount)
            {
                case "M":
                    basis = 2;
                    break;
                default:
                    basis = 3;
                    break;
            }

            return basis;
        }

        /// <summary>
        /// 获取插值方式
        /// </summary>
        /// <param name="interpolationmethod"></param>
        /// <returns></returns>
        private static string GetInterp(string interpolationmethod)
        {
            string interp;
            // "O" maps to logarithmic and "C" to spline; "L", null and unknown codes all fall back
            // to linear.
            switch (interpolationmethod)
            {
                case "O":
                    interp = "logarithmic";
                    break;
                case "C":
                    interp = "spline";
                    break;
                case "L":
                default:
                    interp = "linear";
                    break;
            }

            return interp;
        }

        /// <summary>
        /// 得到曲线上的即期利率，返回到输入数据期限对应的值，单位变为百分数
        /// </summary>
        /// <param name="curveShortName"></param>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        public double[] GetZeroRates(string curveShortName, int[] inputDates)
        {
            double[] zeroRates =  IrDataCurve.Instance().GetZeroRates(curveShortName, inputDates);
            for (var i = 0; i < zeroRates.Length; i++)
            {
                // Scales the engine's fractions to percent in place, for example 0.0235 to 2.35,
                // and leaves NaN entries as NaN.
                if (!double.IsNaN(zeroRates[i])) zeroRates[i] = zeroRates[i] * 100;
            }
            return zeroRates;
        }

        /// <summary>
        /// 得到曲线上的远期利率
        /// </summary>
        /// <param name="curveShortName"></param>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        public double[] GetForwardRates(string curveShortName, int[] inputDates)
        {
           // Returned exactly as the engine gives them, without the percent scaling applied to
           // zero rates.
           return IrDataCurve.Instance().GetForwardRates(curveShortName, inputDates);
        }

        /// <summary>
        /// 得到曲线上的贴现系数，返回到输入数据期限对应的值
        /// </summary>
        /// <param name="curveShortName"></param>
        /// <param name="inputDates"></param>
        /// <returns></returns>
        public double[] GetDiscountFactors(string curveShortName, int[] inputDates)
        {
           // Also returned unscaled, straight from the engine.
           return IrDataCurve.Instance().GetDiscountFactors(curveShortName, inputDates);
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            // Resetting the flag makes the next Load re-query everything. bDate and curves already
            // built in the engine are left as they are.
            hasLoad = false;
            dicCurveProperty.Clear();
            dicCurveDatas.Clear();
            dicDatavalues.Clear();
        }

        /// <summary>
        /// 得到收益率曲线的数据
        /// </summary>
        /// <returns></returns>
        public List<YieldCurveOut> GetCurveData(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list, int[] inputDates)
        {
            List<YieldCurveOut> res = new List<YieldCurveOut>();
            // When initialisation fails, an empty list is returned without querying the engine.
            bool flag = this.InitCurves(curves, list);
            if (flag)
            {
                double[] zeroRates = this.GetZeroRates(curves.CurvesShortname, inputDates);
                double[] forwardRates = this.GetForwardRates(curves.CurvesShortname, inputDates);
                double[] discountFactors = this.GetDiscountFactors(curves.CurvesShortname, inputDates);

                // The loop runs over the zero-rate array and pairs index i of each result array
                // with inputDates[i]; Maturity holds that yyyyMMdd integer as text.
                for (int i = 0; i < zeroRates.Length; i ++ )
                {
                    YieldCurveOut model = new YieldCurveOut();
                    model.Maturity = inputDates[i].ToString();
                    model.ZeroRate = zeroRates[i];
                    model.ForwardRate = forwardRates[i];
                    model.DiscountFactor = discountFactors[i];
                    res.Add(model);
                }
            }
            return res;
        }

        public void UnLoad()
        {
            // Unloading just clears the caches and resets the load flag.
            Clear();
        }
    }
}
