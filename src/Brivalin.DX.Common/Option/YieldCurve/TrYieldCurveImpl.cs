/*
 * Serves zero rates, forward rates and discount factors for named yield curves, either from a
 * local YieldCurveImpl or by posting the curve definition to the pricing service. Load fills the
 * price-field and month code maps at once. Then, on a thread-pool thread, it caches curve
 * properties, quotes per currency and a tenor-to-maturity map per curve. GetDicCurvedata later
 * joins each stored curve point with those cached quotes and maturities, and GetCurveData sends
 * the points plus the requested dates to IPsSvrDALServer.RequestYieldCurve. Curves built by
 * CreateCurve, or with no known property, are answered locally.
 */
using Brivalin.Common;
using Brivalin.Common.Core;
using Brivalin.Common.Data;
using Brivalin.DX.Common.Option.Func;
using Galvefen.DAL.Interface;
using Galvefen.DAL.Interface.DX;
using Galvefen.DAL.Interface.Pricing;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Utils;
using Galvefen.Model;
using Galvefen.Model.Common;
using Galvefen.Model.DX;
using Galvefen.Model.DX.PeSvr;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Option.YieldCurve
{
    public class TrYieldCurveImpl :IBaseData, IYieldCurve
    {
        public IPsSvrDALServer IPsSvrDALServer { get; set; }

        public IAdbChoices IAdbChoices { get; set; }
        /// <summary>
        /// Pairs each DXPriceField internal value with its display name. GetCurveData uses it so
        /// that a curve side stored as a display name is sent as its internal value.
        /// </summary>
        BidirectionalMapping<string, string> fieldMap = new BidirectionalMapping<string, string>();

        /// <summary>
        /// Holds the Month_Code choices. It is looked up with the two-digit month of a maturity to
        /// build tenors for curve type "3".
        /// </summary>
        BidirectionalMapping<string, string> MonthMap = new BidirectionalMapping<string, string>();

        /// <summary>
        /// Curve properties by short name, filled by Load and by GetYieldCurves on a miss and
        /// overwritten by InitCurves. A name's presence here is what keeps it off the local path in
        /// IsLocal.
        /// </summary>
        ConcurrentDictionary<string, DxYieldcurveProperty> dicYieldcurve = new ConcurrentDictionary<string, DxYieldcurveProperty>();



        /// <summary>
        /// Point lists registered through InitCurves; CurveOut prefers these to a fresh database
        /// read.
        /// </summary>
        Dictionary<string, List<DxYieldcurveCurvedata>> dicCurvedata = new Dictionary<string, List<DxYieldcurveCurvedata>>();

        /// <summary>
        /// Holds the server date when the instance is built, so the T+0/T+1/T+2 dates from
        /// LoadStartDates are anchored to it rather than to when Load runs. GetCurveData instead
        /// stamps the current server date on each request.
        /// </summary>
        string baseDate = DateTimeEx.ServerTime.ToString("yyyyMMdd");
        /// <summary>
        /// startdate, sdateconvMap and MdtMap are scratch state rewritten for each curve inside
        /// Load's background loop. LoadStartDates must fill sdateconvMap before
        /// SetShortTenorMaturity reads it, one curve at a time.
        /// </summary>
        string startdate ="T+2";
        BidirectionalMapping<string, string> sdateconvMap = new BidirectionalMapping<string, string>();

        BidirectionalMapping<string, string> MdtMap = new BidirectionalMapping<string, string>();
        /// <summary>
        /// Quotes and tenor-to-maturity maps per curve short name. Both are first-write-wins, so a
        /// later Load leaves entries already present untouched.
        /// </summary>
        ConcurrentDictionary<string, List<DxYieldcurveDatavalues>> dicCurveValues = new ConcurrentDictionary<string, List<DxYieldcurveDatavalues>>();
        ConcurrentDictionary<string, BidirectionalMapping<string, string>> dicMdt = new ConcurrentDictionary<string, BidirectionalMapping<string, string>>();

        // CreateCurve建的曲线在本地（IrDataCurve）建立和取值，同YieldCurveImpl
        HashSet<string> createdCurves = new HashSet<string>();
        YieldCurveImpl localCurves = new YieldCurveImpl();

        public TrFuncImpl ICalender { get; set; }

        public IDxYieldcurvePropertyDALServer IDxYieldcurvePropertyDALServer { get; set; }

        public IDxYieldcurveDatavaluesDALServer IDxYieldcurveDatavaluesDALServer { get; set; }

        public IDxYieldcurveCurvedataDALServer IDxYieldcurveCurvedataDALServer { get; set; }



        public void Load()
        {
                try
                {
                    List<Adbchoicesvalues> priceFields=IAdbChoices.GetAdbchoicesvalues("DXPriceField");
                    List<Adbchoicesvalues> Month = IAdbChoices.GetAdbchoicesvalues("Month_Code");
                    if (priceFields.Count>0)
                    {
                        foreach (Adbchoicesvalues item in priceFields)
                        {
                            fieldMap.Add(item.Internalvalue, item.Itemdisplayname);

                        }


                    }
                    if (Month.Count > 0)
                    {
                        foreach (Adbchoicesvalues item in Month)
                        {
                            MonthMap.Add(item.Internalvalue, item.Itemdisplayname);

                        }


                    }

                    // The database reads run on the thread pool, so Load returns before these
                    // caches exist. Until then GetDicCurvedata finds no quotes or maturities and
                    // returns points with their stored values.
                    ThreadPoolHelper.QueueUserWorkItem(o =>
                    {
                        Condition c = new Condition();
                        c.TableName = typeof(DxYieldcurveProperty).Name;
                        GalvefenMsg<List<DxYieldcurveProperty>> msg = IDxYieldcurvePropertyDALServer.Select(c);

                        if (WebServicesHelper.CheckResult(msg.Header, false) && msg.Body != null)
                        {
                            foreach (var item in msg.Body)
                            {
                                // Properties without a short name are skipped, and the first
                                // property seen for a name is kept.
                                if (!string.IsNullOrEmpty(item.CurvesShortname)&& !dicYieldcurve.ContainsKey(item.CurvesShortname))
                                    dicYieldcurve.TryAdd(item.CurvesShortname, item);
                            }
                        }

                        List<DxYieldcurveDatavalues> curvelist = new List<DxYieldcurveDatavalues>();
                        Condition c1 = new Condition();
                        c1.TableName = typeof(DxYieldcurveDatavalues).Name;
                        // Only quote rows with Location "PINGO" are loaded. They are fetched once
                        // for all curves and split below by currency.
                        c1.AndCondition("Location", "PINGO");
                        GalvefenMsg<List<DxYieldcurveDatavalues>> msg1 = IDxYieldcurveDatavaluesDALServer.Select(c1);

                        if (WebServicesHelper.CheckResult(msg1.Header, false) && msg1.Body != null)
                        {
                            curvelist = msg1.Body;
                        }

                     

                        // The property list is walked a second time now that all quotes are in
                        // hand.
                        if (WebServicesHelper.CheckResult(msg.Header, false) && msg.Body != null)
                        {
                            
                            foreach (DxYieldcurveProperty item in msg.Body)
                            {
                                // Each curve takes every quote whose Currency equals its
                                // Currencies, so two curves in the same currency get the same
                                // quote rows.
                                List<DxYieldcurveDatavalues> curveval= curvelist.Where(a =>
                                {
                                    if (item.Currencies == a.Currency)
                                    {
                                        return true;
                                    }
                                    return false;
                                }).ToList();

                                // HKD curves start at T+0 and all others at T+2. This choice sets
                                // both the base date for the tenor maturities and the start of SN.
                                if (item.Currencies.Equals("HKD"))
                                    startdate = "T+0";
                                else
                                    startdate = "T+2";


                                // A new map per curve is needed because the map built here is
                                // stored in dicMdt by reference.
                                MdtMap = new BidirectionalMapping<string, string>();

                                // Must run before CalcDate and SetShortTenorMaturity, which read
                                // sdateconvMap for this currency.
                                LoadStartDates(item.Currencies);

                                // Maturities are computed once per distinct term, counted from the
                                // date of the curve's start convention.
                                List<string> tenors = curveval.Select(po => po.Term).Distinct().ToList();
                                
                                FuncIn fn = new FuncIn();
                                fn.Type = "2";
                                fn.Underlying = item.Currencies;
                                fn.CalcDate = sdateconvMap.GetT2(startdate);
                                fn.Tenors = tenors;

                                List<FuncOut> lst= ICalender.CalcDate(fn);


                                // If several maturities come back for the same tenor, the first
                                // one wins; it is stored as yyyy/MM/dd.
                                foreach (FuncOut item1 in lst)
                                {
                                    if(!MdtMap.ContainsT1(item1.Tenor))
                                        MdtMap.Add(item1.Tenor, FormatDate(item1.Maturity));
                                }

                                // ON, TN and SN are each one working day after T+0, T+1 and the
                                // curve's start date, replacing any maturity the calendar gave
                                // under those names. For HKD, SN therefore equals ON.
                                SetShortTenorMaturity("ON","T+0",item.Currencies);
                                SetShortTenorMaturity("TN", "T+1", item.Currencies);
                                SetShortTenorMaturity("SN", startdate, item.Currencies);


                                

                                if (!dicMdt.ContainsKey(item.CurvesShortname))
                                    dicMdt.TryAdd(item.CurvesShortname, MdtMap);

                                if (!dicCurveValues.ContainsKey(item.CurvesShortname))
                                {
                                    dicCurveValues.TryAdd(item.CurvesShortname, curveval);
                                }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }

            

        }

        /// <summary>
        /// Reads the curve's points from the database on every call, since nothing is cached here.
        /// Each point gets the first cached quote with a matching data key and the maturity of its
        /// term. Points without a matching quote keep their stored values, and an error or empty
        /// result gives an empty list.
        /// </summary>
        private List<DxYieldcurveCurvedata> GetDicCurvedata(string curvesShortname)
        {
            List<DxYieldcurveCurvedata> curvedatas = new List<DxYieldcurveCurvedata>();
            Condition c = new Condition();

            c.TableName = typeof(DxYieldcurveCurvedata).Name;
            c.AndCondition("CurvesShortname", curvesShortname);
            GalvefenMsg<List<DxYieldcurveCurvedata>> msg = IDxYieldcurveCurvedataDALServer.Select(c);

            if (WebServicesHelper.CheckResult(msg.Header, false) && msg.Body != null && msg.Body.Count>0)
            {
                foreach (DxYieldcurveCurvedata item in msg.Body)
                {

                    // Before Load has cached quotes for this curve, GetValueOrDefault yields an
                    // empty list, so curveval is empty.
                    List<DxYieldcurveDatavalues> curveval = dicCurveValues.GetValueOrDefault(item.CurvesShortname, new List<DxYieldcurveDatavalues>()).Where(a =>
                     {
                         if (item.DatakeysShortname == a.DatakeysShortname)
                         {
                             return true;
                         }
                         return false;
                     }).ToList();

                    BidirectionalMapping<string, string> mdtMap = new BidirectionalMapping<string, string>();
                    mdtMap=dicMdt.GetValueOrDefault(item.CurvesShortname, mdtMap);

                    if (curveval.Count>0)
                    {
                        // A missing side counts as zero: Ask 1.2 and Bid 1.0 give Mid 1.1, but Ask
                        // 1.2 with no Bid gives 0.6.
                        item.Ask = curveval[0].Ask.HasValue ? curveval[0].Ask.Value : decimal.Zero;
                        item.Bid = curveval[0].Bid.HasValue ? curveval[0].Bid.Value : decimal.Zero;
                        item.Mid = (item.Ask + item.Bid)/2;

                        // The cached maturity replaces Maturitydate only when the term is known
                        // and its mapped date is non-empty.
                        if (item.Term != null&& mdtMap.ContainsT1(item.Term)) 
                            if (!string.IsNullOrEmpty(mdtMap.GetT2(item.Term)))
                                item.Maturitydate = mdtMap.GetT2(item.Term);
                    }
                    curvedatas.Add(item);
                }
            }
            return curvedatas;
        }

        /// <summary>
        /// Fills sdateconvMap with the dates zero, one and two working days after baseDate in the
        /// pair's calendar, under the keys T+0, T+1 and T+2. A tenor returned without a maturity is
        /// left out.
        /// </summary>
        private void LoadStartDates(string pair)
        {
            string[] tenors = new string[3] { "0WD", "1WD", "2WD" };
            FuncIn fn = new FuncIn();
            fn.Type = "2";
            fn.Underlying = pair;
            fn.CalcDate = baseDate;
            fn.Tenors = tenors.ToList();
            List<FuncOut> lst = ICalender.CalcDate(fn);
            sdateconvMap = new BidirectionalMapping<string, string>();

            foreach (FuncOut item in lst)
            {
                if (item.Maturity != null)
                {
                    switch (item.Tenor)
                    {
                        case "0WD":
                            sdateconvMap.Add("T+0", item.Maturity);
                            break;
                        case "1WD":
                            sdateconvMap.Add("T+1", item.Maturity);
                            break;
                        case "2WD":
                            sdateconvMap.Add("T+2", item.Maturity);
                            break;
                    }
                }

            }
        }
        /// <summary>
        /// Sets MdtMap[tenor] to the date one working day after the date of startConvention, e.g.
        /// TN is counted from the T+1 date. Any existing entry for the tenor is removed before the
        /// new one is added, and sdateconvMap must already hold this currency's start dates.
        /// </summary>
        private void SetShortTenorMaturity(string tenor, string startConvention,string pair)
        {
            string[] tenors = new string[1] { "1WD" };
            FuncIn fn = new FuncIn();
            fn.Type = "2";
            fn.Underlying = pair;
            fn.CalcDate = sdateconvMap.GetT2(startConvention);
            fn.Tenors = tenors.ToList();
            List<FuncOut> lst = ICalender.CalcDate(fn);

            foreach (FuncOut item in lst)
            {
                if(!MdtMap.ContainsT1(tenor))
                    MdtMap.Add(tenor, FormatDate(item.Maturity));
                else
                {
                    MdtMap.RemoveByT1(tenor);
                    MdtMap.Add(tenor, FormatDate(item.Maturity));
                }
            }
        }

        /// <summary>
        /// Inserts slashes into a yyyyMMdd value to give yyyy/MM/dd. Null or empty gives "", and a
        /// non-empty value shorter than eight characters makes Substring throw.
        /// </summary>
        private string FormatDate(string Maturity)
        {
            string maturity = "";
            if (!string.IsNullOrEmpty(Maturity))
                maturity = string.Format("{0}/{1}/{2}", Maturity.Substring(0, 4), Maturity.Substring(4, 2), Maturity.Substring(6, 2));
            
            return maturity;
        }

        /// <summary>
        /// Returns the cached property, or loads it by short name and caches it. On a miss the
        /// result is non-null only if this call adds the row itself; when nothing matches it
        /// returns null, which IsLocal treats as a local curve.
        /// </summary>
        public DxYieldcurveProperty GetYieldCurves(string curvesShortname)
        {
            DxYieldcurveProperty dxYieldcurve = null;
            if (dicYieldcurve.ContainsKey(curvesShortname))
            {
                dxYieldcurve = dicYieldcurve[curvesShortname];
            }
            else
            {
                Condition c = new Condition();
                
                c.TableName = typeof(DxYieldcurveProperty).Name;
                c.AndCondition("CurvesShortname", curvesShortname);
                GalvefenMsg<List<DxYieldcurveProperty>> msg = IDxYieldcurvePropertyDALServer.Select(c);

                if (WebServicesHelper.CheckResult(msg.Header, false) && msg.Body != null)
                {
                    foreach (var item in msg.Body)
                    {
                        if (!string.IsNullOrEmpty(item.CurvesShortname) && !dicYieldcurve.ContainsKey(item.CurvesShortname))
                        {
                            dicYieldcurve.TryAdd(item.CurvesShortname, item);
                            dxYieldcurve = item;
                        }
                    }
                }
            }

            return dxYieldcurve;
        }
        public List<DxYieldcurveCurvedata> GetCurvedatas(string curvesShortname)
        {
            return GetDicCurvedata(curvesShortname);
        }

        /// <summary>
        /// Registers a property and its points for pricing-service calls, and returns false without
        /// changes when either is null or the list is empty. Removing the name from createdCurves
        /// sends later rate requests to the service instead of to a curve built by CreateCurve.
        /// </summary>
        public bool InitCurves(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list)
        {
            if (curves == null || list == null || list.Count == 0) return false;
            createdCurves.Remove(curves.CurvesShortname);
            dicYieldcurve[curves.CurvesShortname] = curves;
            dicCurvedata[curves.CurvesShortname] = list;
            return true;
        }

        /// <summary>
        /// The curve is marked local only when YieldCurveImpl reports success, so a failed build
        /// leaves routing unchanged.
        /// </summary>
        public bool CreateCurve(DxYieldcurveProperty curves, int[] dates, double[] datas)
        {
            bool created = localCurves.CreateCurve(curves, dates, datas);
            if (created) createdCurves.Add(curves.CurvesShortname);
            return created;
        }

        /// <summary>
        /// 本地曲线：CreateCurve建的曲线，或未知的曲线（答NaN）；其余经定价服务。利率单位同定价服务（百分数）
        /// </summary>
        private bool IsLocal(string curveShortName)
        {
            // GetYieldCurves may query the database here: a found curve is cached after one
            // lookup, but an unknown name is queried again on every call.
            return createdCurves.Contains(curveShortName) || GetYieldCurves(curveShortName) == null;
        }

        public double[] GetZeroRates(string curveShortName, int[] inputDates)
        {
            if (IsLocal(curveShortName)) return localCurves.GetZeroRates(curveShortName, inputDates);
            return CurveOut(curveShortName, inputDates).Select(o => o.ZeroRate).ToArray();
        }

        public double[] GetForwardRates(string curveShortName, int[] inputDates)
        {
            // Local forward rates are multiplied by 100 to match the percent units of the service,
            // e.g. 0.025 becomes 2.5. Local zero rates and discount factors are returned unscaled.
            if (IsLocal(curveShortName)) return localCurves.GetForwardRates(curveShortName, inputDates).Select(r => r * 100).ToArray();
            return CurveOut(curveShortName, inputDates).Select(o => o.ForwardRate).ToArray();
        }

        public double[] GetDiscountFactors(string curveShortName, int[] inputDates)
        {
            if (IsLocal(curveShortName)) return localCurves.GetDiscountFactors(curveShortName, inputDates);
            return CurveOut(curveShortName, inputDates).Select(o => o.DiscountFactor).ToArray();
        }

        /// <summary>
        /// Uses the InitCurves list when one exists and otherwise reads the points from the
        /// database on each call. Rates come back in reply order, and a failed request gives the
        /// Get* callers an empty array.
        /// </summary>
        private List<YieldCurveOut> CurveOut(string curveShortName, int[] inputDates)
        {
            List<DxYieldcurveCurvedata> list;
            if (!dicCurvedata.TryGetValue(curveShortName, out list)) list = GetCurvedatas(curveShortName);
            return GetCurveData(GetYieldCurves(curveShortName), list, inputDates);
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Builds one request with one DATALIST entry per point and one SOLVERLIST entry per
        /// requested date, then maps each reply row to a YieldCurveOut. curves must be non-null,
        /// and every point needs Maturitydate and StartDatecov set.
        /// </summary>
        public List<YieldCurveOut> GetCurveData(DxYieldcurveProperty curves, List<DxYieldcurveCurvedata> list, int[] inputDates)
        {
            List<YieldCurveOut> res = new List<YieldCurveOut>();

            YieldCurveRequest req = new YieldCurveRequest();
            // '+' is percent-encoded as %2B in the short name and in start conventions, e.g. "T+2"
            // is sent as "T%2B2".
            req.SHORTNAME = curves.CurvesShortname.Replace("+","%2B");
            req.CALCDATE = DateTimeEx.ServerTime.ToString("yyyyMMdd");
            req.INTERPOLATIONMETHOD = curves.Interpolationmethod;
            req.DAYCOUNT = curves.Daycount;
            // A curve side stored as a display name is sent as its internal value; any other value
            // goes out unchanged.
            req.CURVESIDE = fieldMap.ContainsT2(curves.Curveside)?fieldMap.GetT1(curves.Curveside):curves.Curveside;
            req.UNDERLYING = curves.Currencies;
            req.SPREAD = curves.Spread;
            req.DISCOUNTFACTORFORM = curves.Discountfactorform;
            req.EMC = curves.Emc;
            req.DMC = curves.Dmc;
            req.DATALIST = new List<CurveData>();

            foreach (DxYieldcurveCurvedata c in list)
            {
                CurveData curveData = new CurveData();
                curveData.CURVETYPE = c.Curvetype;
                curveData.SHORTNAME = c.DatakeysShortname;
                curveData.SPREAD = c.Spread;
                curveData.MATURITY = c.Maturitydate.Replace("/", "").Replace("-", "");
                if (c.StartDatecov.Contains("+"))
                    curveData.STARTDATECONVENTION = c.StartDatecov.Replace("+", "%2B");
                else
                    curveData.STARTDATECONVENTION = c.StartDatecov;
                // Type 3 points send the month code for the maturity's month followed by its year,
                // type 7 points send the yyyyMMdd maturity itself, and all other types send their
                // term.
                switch (c.Curvetype)
                {
                    case "3":
                        curveData.TENOR = string.Format("{0}{1}", MonthMap.GetT2(curveData.MATURITY.Substring(4, 2)),curveData.MATURITY.Substring(0, 4));
                        break;
                    case "7":
                        curveData.TENOR = curveData.MATURITY;
                        break;
                    default:
                        curveData.TENOR = c.Term;
                        break;
                }


                req.DATALIST.Add(curveData);
            }
            req.SOLVERLIST = new List<CurveData>();
            foreach (int date in inputDates)
            {
                CurveData solverData = new CurveData();
                // Each requested date is sent as the decimal text of the integer.
                solverData.MATURITY = date+"";
                req.SOLVERLIST.Add(solverData);
            }

            GalvefenMsg<List<YieldCurveReply>> msg = IPsSvrDALServer.RequestYieldCurve(req);

            // On a null message, a failed header or an empty body the list stays empty, so callers
            // get no rows rather than an exception.
            if (msg != null && WebServicesHelper.CheckResult(msg.Header) && msg.Body != null)
            {
                foreach (YieldCurveReply item in msg.Body)
                {
                    YieldCurveOut yield = new YieldCurveOut();
                    yield.Maturity = item.MATURITY;
                    yield.ZeroRate = Convert(item.ZERORATE);
                    yield.ForwardRate = Convert(item.FWDRATE);
                    yield.DiscountFactor = Convert(item.Dfrate);
                    res.Add(yield);
                }
            }

            return res;
        }

        /// <summary>
        /// Formats the decimal as text and parses it as a double. Null becomes an empty string,
        /// which fails to parse and yields 0.
        /// </summary>
        private double Convert(decimal? source)
        {
            double result = 0;
            if (!double.TryParse(source + "", out result))
            {
                result = 0;
            }
            return result;
        }

        public void UnLoad()
        {
            Clear();
        }

        
    }
}
