/*
 * Caches volatility-surface headers, quoted vol rates, implied-vol points, manual calibration
 * rows, convention rows and wf rows in maps keyed by surface short name, and answers surface, rate
 * and strike-range queries from them; subclasses supply the actual surface and implied-vol
 * computations. LoadVolSurface clears the caches, maps each currency pair to its surface name,
 * then passes one bulk fetch through AlterDic, which indexes every row by its own surface short
 * name. InputView later replaces one surface's categories by removing its entries and running the
 * same AlterDic. Lookups such as GetSigmaParams4C take a tenor's value either from manual data or
 * from market rates, depending on the surface's Ismanualcalibration flag. Load and UnLoad gate
 * reloading through a private flag, so a second Load does nothing until UnLoad resets it.
 */
using Brivalin.Common;
using Brivalin.Common.Core;
using Brivalin.Common.Data;
using Brivalin.Common.Price;
using Brivalin.DX.Common.Option.FloatingRates;
using Brivalin.DX.Common.Option.Func;
using Brivalin.DX.Common.Option.Model;
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Common.FxOptionPricing.Math;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DX;
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.Common.Calender;

namespace Brivalin.DX.Common.Option.VolSurface
{
    //base class for volsurface
    public abstract class BaseVolSurface : IBaseData, IVolSurface
    {
        //============================ DEPENDENCY INJECTION BEGIN =================================

        public IFloatingRates FloatingRates { get; set; }
        public IPrice Price { get; set; }
        public ICalender Calender { get; set; }
        public IVolsurfaceviewDALServer IVolsurfaceviewDALServer { get; set; }
        public ITenor ITenor { get; set; }
        public IFxoPairDALServer IYukonFxoPairDALServer { get; set; }

        public IFxoPair IFxoPair { get; set; }
        public IFunc IFunc { get; set; }

        //============================ DEPENDENCY INJECTION END =================================

        private bool reLoad = true;
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, FuncOut> dicVolTenordate = new Galvefen.Foundation.Utils.BidirectionalMapping<string, FuncOut>();
        /// <summary>
        /// Surface header row per short name; most lookups here return NaN, null or an empty list
        /// when the name is absent from this map.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, DxVolsurface> dicVolsurface = new Galvefen.Foundation.Utils.BidirectionalMapping<string, DxVolsurface>();
        /// <summary>
        /// Implied-vol rows per surface short name, appended in input order by AlterDic; each row
        /// may point through VolatilitiesId to a quote in dicVolatilitiesrates.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfaceimpliedv>> dicVolsurfaceimpliedv = new Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfaceimpliedv>>();
        /// <summary>
        /// Quote rows keyed by VolatilitiesId; AlterDic skips rows that have no id.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<decimal, DxVolatilitiesrates> dicVolatilitiesrates = new Galvefen.Foundation.Utils.BidirectionalMapping<decimal, DxVolatilitiesrates>();
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfacemanualdata>> dicVolsurfacemanualdata = new Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfacemanualdata>>();
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfaceconv>> dicVolsurfaceconv = new Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfaceconv>>();
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfacewf>> dicVolsurfacewf = new Galvefen.Foundation.Utils.BidirectionalMapping<string, List<DxVolsurfacewf>>();

        /// <summary>
        /// Surface short name to tenor to the distinct price-term codes seen in that surface's
        /// manual rows.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, Dictionary<string, List<string>>> dicShortname2TenorManual = new Galvefen.Foundation.Utils.BidirectionalMapping<string, Dictionary<string, List<string>>>();
        /// <summary>
        /// Same shape as the manual index, but it records only implied-vol rows whose quote was
        /// already loaded; GetDateList reads it to find tenors that have a complete set of quotes.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, Dictionary<string, List<string>>> dicShortname2TenorMarket = new Galvefen.Foundation.Utils.BidirectionalMapping<string, Dictionary<string, List<string>>>();
        /// <summary>
        /// Surface short name to a key made by joining MaturityclassesShortname and Priceterm with
        /// no separator, mapped to the first manual row with that key; GetSigmaParams4C builds the
        /// same key to find a manual override.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, Dictionary<string, DxVolsurfacemanualdata>> dicShortname2TenorData = new Galvefen.Foundation.Utils.BidirectionalMapping<string, Dictionary<string, DxVolsurfacemanualdata>>();
        /// <summary>
        /// Pair to surface short name, filled from IFxoPair.GetAllPairs on each load.
        /// </summary>
        protected Galvefen.Foundation.Utils.BidirectionalMapping<string, string> dicPair2Surface = new Galvefen.Foundation.Utils.BidirectionalMapping<string, string>();
        /// <summary>
        /// Base date as an integer in yyyyMMdd form; it starts from the local date and is replaced
        /// by the server date on each LoadVolSurface, then serves as the start date for tenor
        /// advancement and rate lookups.
        /// </summary>
        protected int bDate = Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd"));
        /// <summary>
        /// 计算指定货币对波动率
        /// </summary>
        /// <param name="pair">货币对</param>
        /// <param name="dealDirection">Buy Sell Mid</param>
        /// <param name="rd">国内利率</param>
        /// <param name="rf">国外利率</param>
        /// <param name="callputFlag">看涨看跌标识</param>
        /// <param name="xParam">敲定价格</param>
        public abstract double GetImpliedVolByPair(string pair, DealDirection dealDirection, string callputFlag, double S, double rd, double rf, double xParam, string baseDate, string valDate, string stickyRule);
        public abstract double GetImpliedVol(string shortName, string pair, double S, double rd, double rf, DealDirection dealDirection, string callputFlag, double delta, string baseDate, string valDate, string stickyRule);
        /// <summary>
        /// 批量计算隐含波动率曲面
        /// </summary>
        /// <param name="arrayValue">返回计算结果</param>
        public abstract int GetBatchImpliedVolSurface(ArrayVolatility arrayValue, VolSurfaceInput surfaceInput);

        public abstract List<VolSurfOut> GetSurface(VolSurfIn inparams);

        public abstract BidirectionalMapping<string, FuncOut> GetSurfaceTennorDate(DxVolsurface Volsurface);

        /// <summary>
        /// Sorts tenors by day count only, so two entries with equal days compare as equal whatever
        /// their names. A null or non-TennorInfo argument makes the field access throw, and that
        /// error is rethrown as a plain Exception with the same message.
        /// </summary>
        protected class TennorInfo : IComparable
        {
            public int days { get; set; }
            public string tennor { get; set; }
            public string valDate { get; set; }
            public int CompareTo(object obj)
            {
                try
                {
                    TennorInfo comparedData = obj as TennorInfo;
                    return days.CompareTo(comparedData.days);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Full rebuild: it refreshes bDate, empties the caches, indexes pair to surface, then
        /// loads every surface's parameters in one call.
        /// </summary>
        public void LoadVolSurface()
        {
            if (!reLoad)
                return;

            reLoad = false;
            // Uses the server clock, so tenor end dates and rate dates do not depend on the local
            // machine's date.
            bDate = Convert.ToInt32(DateTimeEx.ServerTime.ToString("yyyyMMdd"));
            // Must run before the rebuild because AlterDic appends to lists; without it, rows from
            // an earlier load would remain alongside the new ones.
            Clear();

            //用于货币对查询波动率曲面名称
            var results = IFxoPair.GetAllPairs();
            foreach (var pair in results)//build dic:pair-->Volatilitycurve
            {
                // Pairs with no pair code or no surface name are left out; GetVolsurfaceByPair
                // falls back to IFxoPair.GetPair for them.
                if (pair != null && !string.IsNullOrEmpty(pair.Pair) && !string.IsNullOrEmpty(pair.Volatilitycurve))
                    dicPair2Surface.Add(pair.Pair, pair.Volatilitycurve);
            }

            LogHelper.Info("start SelectAllSurfaceParams");
            var vpMsg = IVolsurfaceviewDALServer.SelectAllSurfaceParams();
            // Applies data only when the header checks out and a body exists. On failure the
            // caches stay empty after Clear and reLoad stays false, so nothing is retried until
            // UnLoad.
            if (WebServicesHelper.CheckResult(vpMsg.Header) && vpMsg.Body != null)
            {
                AlterDic(vpMsg.Body);
            }
            LogHelper.Info("end SelectAllSurfaceParams");
        }

        /// <summary>
        /// Replaces the cached data of one surface, one category at a time. A category is cleared
        /// only when vp carries it (non-null), then AlterDic adds all of vp's rows, keyed by each
        /// row's own surface short name.
        /// </summary>
        public void InputView(string shortname, VolsurfaceParams vp)
        {
            if (!string.IsNullOrEmpty(shortname) && vp.Volsurface != null)
            {
                // Clearing first matters for the list-valued maps below: AlterDic appends, so
                // without the removal the new rows would be added after the old ones and both
                // would be searched.
                if (dicVolsurface.ContainsT1(shortname))
                    dicVolsurface.RemoveByT1(shortname);
            }

            if (!string.IsNullOrEmpty(shortname) && vp.VolsurfaceImpliedvs != null)
            {
                if (dicVolsurfaceimpliedv.ContainsT1(shortname))
                    dicVolsurfaceimpliedv.RemoveByT1(shortname);
                // The market tenor index is dropped only when quotes come too, because AlterDic
                // indexes only those implied rows whose quote id is already in
                // dicVolatilitiesrates.
                if (vp.VolatilitiesRates != null && dicShortname2TenorMarket.ContainsT1(shortname))
                    dicShortname2TenorMarket.RemoveByT1(shortname);
            }

            if (!string.IsNullOrEmpty(shortname) && vp.VolsurfaceManualdatas != null)
            {
                if (dicVolsurfacemanualdata.ContainsT1(shortname))
                    dicVolsurfacemanualdata.RemoveByT1(shortname);
                if (dicShortname2TenorManual.ContainsT1(shortname))
                    dicShortname2TenorManual.RemoveByT1(shortname);
                if (dicShortname2TenorData.ContainsT1(shortname))
                    dicShortname2TenorData.RemoveByT1(shortname);
            }

            if (!string.IsNullOrEmpty(shortname) && vp.VolsurfaceConvs != null)
            {
                if (dicVolsurfaceconv.ContainsT1(shortname))
                    dicVolsurfaceconv.RemoveByT1(shortname);
            }

            if (!string.IsNullOrEmpty(shortname) && vp.VolsurfaceWfs != null)
            {
                if (dicVolsurfacewf.ContainsT1(shortname))
                    dicVolsurfacewf.RemoveByT1(shortname);
            }

            AlterDic(vp);
        }

        /// <summary>
        /// Defaults to the mid side and no call/put flag. The return value is 0 when both strikes
        /// were computed and -1 otherwise; on -1 the outputs may still be NaN.
        /// </summary>
        public virtual int GetMinMaxStrikePrice(string shortName, string pair, double S, out double minK, out double maxK)
        {
            return GetMinMaxStrikePrice(shortName, pair, S, DealDirection.MidValue, "", out minK, out maxK);
        }

        public List<DxVolsurfacewf> GetVolsurfacewfs(string surfaceShortname)
        {
            // An empty or unknown name gives a new empty list, never null.
            if(!string.IsNullOrEmpty(surfaceShortname) && dicVolsurfacewf.ContainsT1(surfaceShortname))
                return dicVolsurfacewf.GetT2(surfaceShortname);
            return new List<DxVolsurfacewf>();
        }

        /// <summary>
        /// For manually calibrated surfaces it returns the stored manual rows. For other surfaces
        /// it builds manual-style rows from implied-vol points joined to their quotes, taking Bid2
        /// and Ask2 through String2Dec, so text that does not parse becomes 0. Points with no id,
        /// or whose quote is not loaded, are dropped.
        /// </summary>
        public List<DxVolsurfacemanualdata> GetVolsurfacemanualdata(string surfaceShortname)
        {
            List<DxVolsurfacemanualdata> result = new List<DxVolsurfacemanualdata>();
            if (string.IsNullOrEmpty(surfaceShortname) || !dicVolsurface.ContainsT1(surfaceShortname))
                return result;
            var volsurface = dicVolsurface.GetT2(surfaceShortname);
            if ("Y".Equals(volsurface.Ismanualcalibration))
            {
                if (dicVolsurfacemanualdata.ContainsT1(surfaceShortname))
                {
                    result = dicVolsurfacemanualdata.GetT2(surfaceShortname);
                }
            }
            else
            {
                if (dicVolsurfaceimpliedv.ContainsT1(surfaceShortname))
                {
                    var impliedVlist = dicVolsurfaceimpliedv.GetT2(surfaceShortname);
                    foreach (var impliedV in impliedVlist)
                    {
                        if (impliedV.VolsurfaceShortname.Equals(surfaceShortname) && impliedV.VolatilitiesId.HasValue && dicVolatilitiesrates.ContainsT1(impliedV.VolatilitiesId.Value))
                        {
                            var rates = dicVolatilitiesrates.GetT2(impliedV.VolatilitiesId.Value);
                            DxVolsurfacemanualdata manualData = new DxVolsurfacemanualdata()
                            {
                                Bid = String2Dec(rates.Bid2),
                                Ask = String2Dec(rates.Ask2),
                                VolsurfaceShortname = impliedV.VolsurfaceShortname,
                                Priceterm = impliedV.Priceterm,
                                MaturityclassesShortname = impliedV.MaturityclassesShortname
                            };
                            result.Add(manualData);
                        }
                    }
                }
            }
            return result;
        }

        public List<DxVolsurface> GetAllVolsurface()
        {
            return dicVolsurface.GetAllT2();
        }
        public DxVolsurface GetVolsurfaceByShortname(string volsurfaceShortname)
        {
            DxVolsurface result = null;
            if (!string.IsNullOrEmpty(volsurfaceShortname) && dicVolsurface.ContainsT1(volsurfaceShortname))
                result = dicVolsurface.GetT2(volsurfaceShortname);
            return result;
        }
        /// <summary>
        /// Tries the pair map built at load first; otherwise it asks IFxoPair directly, which
        /// covers pairs skipped at load. The result is null if the named surface has no cached
        /// header.
        /// </summary>
        public DxVolsurface GetVolsurfaceByPair(string pair)
        {
            DxVolsurface result = null;
            if (!string.IsNullOrEmpty(pair) && dicPair2Surface.ContainsT1(pair))
            {
                var volsurfaceShortname = dicPair2Surface.GetT2(pair);
                result = GetVolsurfaceByShortname(volsurfaceShortname);
            }
            else if (!string.IsNullOrEmpty(pair))
            {
                var ratePair = IFxoPair.GetPair(pair);
                if (ratePair != null)
                    result = GetVolsurfaceByShortname(ratePair.Volatilitycurve);
            }
            return result;
        }

        /// <summary>
        /// Estimates the strike range from the shortest complete tenor. It takes that tenor's ATM,
        /// RR10 and BF10 values and solves for the 10-delta put strike (minimum) and the 10-delta
        /// call strike (maximum). Returns 0 on success and -1 when no tenor has all its quotes or
        /// any step throws. The error is logged, and minK may already be set if the call-side solve
        /// throws.
        /// </summary>
        private int GetMinMaxStrikePrice(string shortName, string pair, double S, DealDirection dealDirection, string callputFlag, out double minK, out double maxK)
        {
            int result = -1;
            maxK = double.NaN;
            minK = double.NaN;
            // Only tenors with all five price terms qualify, so the ATM, RR10 and BF10 lookups
            // below can find a value.
            var tennors = GetDateList(shortName);
            BidirectionalMapping<string, int> dicTenor = new BidirectionalMapping<string, int>();
            foreach (var tenor in tennors)
            {
                var endDate = Calender.AdvanceDateSimple(pair, bDate, tenor, 1);
                // Days are counted from the current server date, while the end date is advanced
                // from bDate; the two are the same date on the day of the last load.
                var days = (endDate - DateTimeEx.ServerTime.Date).Days;
                dicTenor.Add(tenor, days);
            }
            if (dicTenor.Count > 0)
            {
                try
                {
                    // Picks the smallest day count and maps it back to its tenor through the
                    // bidirectional map.
                    var day = dicTenor.GetAllT2().Min();
                    var minTenor = dicTenor.GetT1(day);//短期的波动率
                    var atm = GetSigmaParams4C(shortName, minTenor, dealDirection, callputFlag, OptionPriceTerm.ATM);
                    var rr10 = GetSigmaParams4C(shortName, minTenor, dealDirection, callputFlag, OptionPriceTerm.RR10);
                    var bf10 = GetSigmaParams4C(shortName, minTenor, dealDirection, callputFlag, OptionPriceTerm.BF10);
                    // Standard smile wings from broker quotes: for example, atm 0.10, bf10 0.01
                    // and rr10 0.02 give a call-wing vol of 0.12 and a put-wing vol of 0.10.
                    var p10_call = atm + bf10 + rr10 / 2;
                    var p10_put = atm + bf10 - rr10 / 2;
                    // A NaN spot means the caller did not supply one, so it is read from the price
                    // feed for the same side and flag.
                    if (double.IsNaN(S))
                    {
                        S = GetSpotRate(pair, dealDirection, callputFlag);
                    }
                    double rf = 0;
                    double rd = 0;
                    if (dicVolsurface.ContainsT1(shortName))
                    {
                        var volsurface = dicVolsurface.GetT2(shortName);
                        // Rates are read out to the same end date as the chosen tenor. The ccy1
                        // curve is used as the foreign rate and the ccy2 curve as the domestic
                        // rate; either is 0 if the curve lookup fails.
                        var calDate = Convert.ToInt32(Calender.AdvanceDateSimple(pair, bDate, minTenor, 1).ToString("yyyyMMdd"));
                        rf = GetInterestRate(volsurface.Ccy1depocurve, bDate, calDate);
                        rd = GetInterestRate(volsurface.Ccy2depocurve, bDate, calDate);
                    }
                    var t = DateExHelper.Days2Year(day);
                    // The first argument picks put (-1) or call (1), and the signed delta matches
                    // it: -0.1 for the put that sets minK, 0.1 for the call that sets maxK.
                    minK = MathExHelper.CalStrikeByDelta(-1, S, -0.1, rd, rf, p10_put, t);
                    maxK = MathExHelper.CalStrikeByDelta(1, S, 0.1, rd, rf, p10_call, t);
                    result = 0;
                }
                catch (Exception ex)
                {
                    LogHelper.Warn("GetMinMaxStrikePrice failed: " + ex.Message);
                }
            }
            return result;
        }

        public void Clear()
        {
            dicVolsurface.Clear();
            dicVolsurfaceimpliedv.Clear();
            dicVolatilitiesrates.Clear();
            dicVolsurfacemanualdata.Clear();
            dicVolsurfaceconv.Clear();
            dicVolsurfacewf.Clear();
            dicPair2Surface.Clear();
        }
        /// <summary>
        /// Reads the cached latest price for the pair. Entries marked "B" set the bid and "S" the
        /// offer, and a later entry on the same side overwrites an earlier one. RuleHelper then
        /// picks the spot for the deal side and call/put flag. The result is NaN when no price or
        /// no entries come back.
        /// </summary>
        protected double GetSpotRate(string pair, DealDirection dealDirection, string callPutFlag)
        {
            var newPrice =
                Price.GetNewPrice(new PriceParas()
                {
                    Instrument = "1",
                    Symbol = pair,
                    Type = "01",
                    Tenor = null,
                    IsCache = true
                });
            double spotPrice = double.NaN;
            if (newPrice != null && newPrice.NOMDEntries != null)
            {
                double priceBid = double.NaN, priceOffer = double.NaN;
                foreach (var entry in newPrice.NOMDEntries)
                {
                    if ("B".Equals(entry.BySlDrc_Cd))
                    {
                        priceBid = Convert.ToDouble(entry.Ofr_Prc.ToString());
                    }
                    else
                    if ("S".Equals(entry.BySlDrc_Cd))
                    {
                        priceOffer = Convert.ToDouble(entry.Ofr_Prc.ToString());
                    }
                }
                spotPrice = RuleHelper.GetSpotPrice(dealDirection, callPutFlag, priceBid, priceOffer);
            }
            return spotPrice;
        }
        /// <summary>
        /// Returns the vol for one surface, tenor and price term as a fraction: RuleHelper combines
        /// bid and ask by side and flag, and the result is divided by 100, so a combined 10.5
        /// returns 0.105. Bid and ask stay NaN when nothing matches, and the last matching row wins
        /// when several match.
        /// </summary>
        protected double GetSigmaParams4C(string shortName, string tenor, DealDirection dealDirection, string callputFlag, OptionPriceTerm priceTerm)
        {
            if (string.IsNullOrEmpty(shortName) || !dicVolsurface.ContainsT1(shortName))
                return double.NaN;
            double result = double.NaN;
            string strPriceTerm = "";
            // Maps the five quoted terms to the one-letter codes stored in Priceterm; any other
            // value maps to an empty code.
            switch (priceTerm)
            {
                case OptionPriceTerm.ATM:
                    strPriceTerm = "a";
                    break;
                case OptionPriceTerm.RR25:
                    strPriceTerm = "b";
                    break;
                case OptionPriceTerm.BF25:
                    strPriceTerm = "c";
                    break;
                case OptionPriceTerm.RR10:
                    strPriceTerm = "d";
                    break;
                case OptionPriceTerm.BF10:
                    strPriceTerm = "e";
                    break;
            }
            double dBid = double.NaN;
            double dAsk = double.NaN;
            var volsurface = dicVolsurface.GetT2(shortName);
            // For manual surfaces, the implied-vol rows still decide which tenor and term exist. A
            // manual row with the same tenor-plus-code key overrides the market quote, and the
            // market quote is used only when no manual row exists.
            if ("Y".Equals(volsurface.Ismanualcalibration))
            {
                Dictionary<string, DxVolsurfacemanualdata> dic = new Dictionary<string, DxVolsurfacemanualdata>();
                if (dicShortname2TenorData.ContainsT1(shortName))
                {
                    dic = dicShortname2TenorData.GetT2(shortName);
                }
                if (dicVolsurfaceimpliedv.ContainsT1(shortName))
                {
                    var impliedVlist = dicVolsurfaceimpliedv.GetT2(shortName);
                    foreach (var impliedV in impliedVlist)
                    {
                        if (impliedV.VolsurfaceShortname.Equals(shortName) && strPriceTerm.Equals(impliedV.Priceterm) && tenor.Equals(impliedV.MaturityclassesShortname))
                        {
                            string dicKey = string.Format("{0}{1}", impliedV.MaturityclassesShortname, impliedV.Priceterm);
                            if (dic.ContainsKey(dicKey))
                            {
                                var data = dic[dicKey];
                                dBid = Convert.ToDouble(data.Bid);
                                dAsk = Convert.ToDouble(data.Ask);
                            }
                            else if (impliedV.VolatilitiesId.HasValue && dicVolatilitiesrates.ContainsT1(impliedV.VolatilitiesId.Value))
                            {
                                var rates = dicVolatilitiesrates.GetT2(impliedV.VolatilitiesId.Value);
                                dBid = Convert.ToDouble(rates.Bid);
                                dAsk = Convert.ToDouble(rates.Ask);
                            }
                        }
                    }
                }
            }
            else
            {
                if (dicVolsurfaceimpliedv.ContainsT1(shortName))
                {
                    var impliedVlist = dicVolsurfaceimpliedv.GetT2(shortName);
                    foreach (var impliedV in impliedVlist)
                    {
                        if (impliedV.VolsurfaceShortname.Equals(shortName) && strPriceTerm.Equals(impliedV.Priceterm)
                               && tenor.Equals(impliedV.MaturityclassesShortname) 
                               && impliedV.VolatilitiesId.HasValue && dicVolatilitiesrates.ContainsT1(impliedV.VolatilitiesId.Value))
                        {
                            var rates = dicVolatilitiesrates.GetT2(impliedV.VolatilitiesId.Value);
                            dBid = Convert.ToDouble(rates.Bid);
                            dAsk = Convert.ToDouble(rates.Ask);
                        }
                    }
                }
            }
            result = RuleHelper.GetVolPrice(dealDirection, callputFlag, dBid, dAsk) / 100;
            return result;
        }

        /// <summary>
        /// Indexes one parameter bundle into the caches; a null bundle changes nothing and rows
        /// with an empty surface name are skipped. Quotes are loaded before implied-vol rows so
        /// that the market tenor index can see quotes from the same bundle. List entries are
        /// appended, so callers clear them first, as LoadVolSurface and InputView do.
        /// </summary>
        private void AlterDic(VolsurfaceParams vp)
        {
            LogHelper.Info("start.......................AlterDic");
            if (vp == null)
                return;
            if (vp.Volsurface != null)
            {
                foreach (var d in vp.Volsurface)
                {
                    if (!string.IsNullOrEmpty(d.VolsurfaceShortname))
                    {
                        dicVolsurface.Add(d.VolsurfaceShortname, d);
                    }
                }
            }
            if (vp.VolatilitiesRates != null)
            {
                foreach (var d in vp.VolatilitiesRates)
                {
                    if (d.VolatilitiesId.HasValue)
                    {
                        dicVolatilitiesrates.Add(d.VolatilitiesId.Value, d);
                    }
                }
            }
            if (vp.VolsurfaceImpliedvs != null)
            {
                foreach (var d in vp.VolsurfaceImpliedvs)
                {
                    if (!string.IsNullOrEmpty(d.VolsurfaceShortname))
                    {
                        if (!dicVolsurfaceimpliedv.ContainsT1(d.VolsurfaceShortname))
                        {
                            dicVolsurfaceimpliedv.Add(d.VolsurfaceShortname, new List<DxVolsurfaceimpliedv>());
                        }
                        dicVolsurfaceimpliedv.GetT2(d.VolsurfaceShortname).Add(d);
                        // A tenor enters the market index only once its quote is present, so
                        // GetDateList never offers a tenor whose values are missing.
                        if (d.VolatilitiesId.HasValue && dicVolatilitiesrates.ContainsT1(d.VolatilitiesId.Value))
                        {
                            if (!dicShortname2TenorMarket.ContainsT1(d.VolsurfaceShortname))
                                dicShortname2TenorMarket.Add(d.VolsurfaceShortname, new Dictionary<string, List<string>>());
                            if(!dicShortname2TenorMarket.GetT2(d.VolsurfaceShortname).ContainsKey(d.MaturityclassesShortname))
                                dicShortname2TenorMarket.GetT2(d.VolsurfaceShortname).Add(d.MaturityclassesShortname, new List<string>());
                            // Price-term codes are kept distinct per tenor, so a repeated row does
                            // not push the count that GetDateList compares with 5.
                            if (!dicShortname2TenorMarket.GetT2(d.VolsurfaceShortname)[d.MaturityclassesShortname].Contains(d.Priceterm))
                                dicShortname2TenorMarket.GetT2(d.VolsurfaceShortname)[d.MaturityclassesShortname].Add(d.Priceterm);
                        }
                    }
                }
            }
            if (vp.VolsurfaceManualdatas != null)
            {
                foreach (var d in vp.VolsurfaceManualdatas)
                {
                    if (!string.IsNullOrEmpty(d.VolsurfaceShortname))
                    {
                        if (!dicVolsurfacemanualdata.ContainsT1(d.VolsurfaceShortname))
                        {
                            dicVolsurfacemanualdata.Add(d.VolsurfaceShortname, new List<DxVolsurfacemanualdata>());
                        }
                        dicVolsurfacemanualdata.GetT2(d.VolsurfaceShortname).Add(d);
                        if (!dicShortname2TenorManual.ContainsT1(d.VolsurfaceShortname))
                            dicShortname2TenorManual.Add(d.VolsurfaceShortname, new Dictionary<string, List<string>>());
                        if (!dicShortname2TenorManual.GetT2(d.VolsurfaceShortname).ContainsKey(d.MaturityclassesShortname))
                            dicShortname2TenorManual.GetT2(d.VolsurfaceShortname).Add(d.MaturityclassesShortname, new List<string>());
                        if (!dicShortname2TenorManual.GetT2(d.VolsurfaceShortname)[d.MaturityclassesShortname].Contains(d.Priceterm))
                            dicShortname2TenorManual.GetT2(d.VolsurfaceShortname)[d.MaturityclassesShortname].Add(d.Priceterm);
                        // Same key format as the lookup in GetSigmaParams4C; only the first manual
                        // row per key is kept here, while every row still goes into the list
                        // above.
                        string dicKey = string.Format("{0}{1}", d.MaturityclassesShortname, d.Priceterm);
                        if (!dicShortname2TenorData.ContainsT1(d.VolsurfaceShortname))
                            dicShortname2TenorData.Add(d.VolsurfaceShortname, new Dictionary<string, DxVolsurfacemanualdata>());
                        if (!dicShortname2TenorData.GetT2(d.VolsurfaceShortname).ContainsKey(dicKey))
                            dicShortname2TenorData.GetT2(d.VolsurfaceShortname).Add(dicKey, d);
                    }
                }
            }
            if (vp.VolsurfaceConvs != null)
            {
                foreach (var d in vp.VolsurfaceConvs)
                {
                    if (!string.IsNullOrEmpty(d.VolsurfaceShortname))
                    {
                        if (!dicVolsurfaceconv.ContainsT1(d.VolsurfaceShortname))
                        {
                            dicVolsurfaceconv.Add(d.VolsurfaceShortname, new List<DxVolsurfaceconv>());
                        }
                        dicVolsurfaceconv.GetT2(d.VolsurfaceShortname).Add(d);
                    }
                }
            }
            if (vp.VolsurfaceWfs != null)
            {
                foreach (var d in vp.VolsurfaceWfs)
                {
                    if (!string.IsNullOrEmpty(d.VolsurfaceShortname))
                    {
                        if (!dicVolsurfacewf.ContainsT1(d.VolsurfaceShortname))
                        {
                            dicVolsurfacewf.Add(d.VolsurfaceShortname, new List<DxVolsurfacewf>());
                        }
                        dicVolsurfacewf.GetT2(d.VolsurfaceShortname).Add(d);
                    }
                }
            }
            LogHelper.Info("end.......................AlterDic");
        }

        /// <summary>
        /// Null or unparseable text gives 0 instead of an exception; parsing uses the current
        /// culture.
        /// </summary>
        protected decimal String2Dec(string str)
        {
            decimal dec;
            if (!Decimal.TryParse(str, out dec))
            {
                dec = 0;
            }
            return dec;
        }

        /// <summary>
        /// Returns tenors whose market index holds exactly five distinct price-term codes, which
        /// lets GetMinMaxStrikePrice find ATM, RR10 and BF10 values. Tenors come back in the
        /// index's enumeration order, and an unknown surface gives an empty list.
        /// </summary>
        protected List<string> GetDateList(string shortName)
        {
            List<string> result = new List<string>();
            //获取Volsurface
            //根据Shortname获取maturityclasses
            //获取每个maturityclasses的值
            //如果不符合要求，则过滤
            if (dicVolsurface.ContainsT1(shortName))
            {
                
                var tenorPriceTerms = dicShortname2TenorMarket.GetT2(shortName);
                if (tenorPriceTerms != null)
                {
                    foreach (var kv in tenorPriceTerms)
                    {
                        if (kv.Value.Count == 5)
                        {
                            result.Add(kv.Key);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Unlike GetDateList, this keeps every tenor that has at least one loaded quote, without
        /// the five-term filter.
        /// </summary>
        protected List<string> GetAllDateList(string shortName)
        {
            List<string> result = new List<string>();
            //获取Volsurface
            //根据Shortname获取maturityclasses
            //获取每个maturityclasses的值
            if (dicVolsurface.ContainsT1(shortName))
            {

                var tenorPriceTerms = dicShortname2TenorMarket.GetT2(shortName);
                if (tenorPriceTerms != null)
                {
                    foreach (var kv in tenorPriceTerms)
                    {
                        result.Add(kv.Key);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 获取利率
        /// </summary>
        /// <param name="curveShortName">曲线名称</param>
        /// <param name="baseDate">基准日期</param>
        /// <param name="calDate">需要计算的日期</param>
        protected double GetInterestRate(string curveShortName, int baseDate, int calDate)
        {
            double dRate = 0;
            try
            {
                dRate = FloatingRates.GetFloatingRate(curveShortName, baseDate, calDate);
            }
            catch (Exception ex)
            {
                LogHelper.Warn("Curve is " + curveShortName + ",  " + ex.Message);
            }
            return dRate;
        }

        public void Load()
        {
            LoadVolSurface();
        }

        /// <summary>
        /// Resets the reload flag and empties the caches, so the next Load fetches everything
        /// again.
        /// </summary>
        public void UnLoad()
        {
            reLoad = true;
            Clear();
        }
    }
}
