/*
 * Caches curve definitions and their rate points from a data service, and registers each curve
 * with the GalvefenSwapCurve library, which then answers forward-rate and discount-factor queries.
 * LoadFloatingRates does its work once, and again only after UnLoad sets the reload flag. It
 * clears both dictionaries, fills them from SelectAll and SelectCurveRatesValues, and passes each
 * curve that has rate points to the private InitCurves. The public InitCurves overload also stores
 * the curve and its list, replacing any entry with the same short name. GetFloatingRate starts a
 * pending load first, but GetDiscountFactor does not.
 */
using Brivalin.Common;
using Brivalin.Common.Calender;
using Brivalin.Common.Core;
using Galvefen.DAL.Interface.DataManager.StaticData.FxOptionPricing;
using Galvefen.Fundation.Common.SwapCurve;
using Galvefen.Model.YuKon;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Brivalin.DX.Common.Option.FloatingRates
{
    public class FloatingRatesImpl : IBaseData, IFloatingRates
    {

        public ICalender ICalender
        { get; set; }


        /// <summary>
        /// 静态数据库数据提供服务接口
        /// </summary>
        public IFloatingRatesDALServer IFloatingRatesDALServer { get; set; }

        public void LoadFloatingRates()
        {
            // The flag is cleared before loading begins, so a later call returns at once even if
            // this load stops part way.
            if (!reLoad) return;
            reLoad = false;

            // Local time plus a configured tick offset gives server time, formatted as an
            // eight-digit yyyyMMdd integer that becomes the base date for every curve registered
            // afterwards.
            DateTime serTime = new DateTime(DateTime.Now.Ticks + Pingo.Utils.Constants.LocalParams.ADD_ServerTimeTicks);
            bDate = Convert.ToInt32(serTime.ToString("yyyyMMdd"));

            // 重新加载 
            Clear();

            var curvesRespMsg = IFloatingRatesDALServer.SelectAll();
            if (WebServicesHelper.CheckResult(curvesRespMsg.Header, false) && curvesRespMsg.Body != null)
            {
                foreach (var item in curvesRespMsg.Body)
                {
                    // Curves with an empty short name are skipped, and when names repeat the first
                    // one is kept.
                    if (!string.IsNullOrEmpty(item.CurvesShortname) && !dicCurves.ContainsKey(item.CurvesShortname))
                        dicCurves.Add(item.CurvesShortname, item);
                }
            }

            var curvesRateRespMsg = IFloatingRatesDALServer.SelectCurveRatesValues("", "0");
            if (WebServicesHelper.CheckResult(curvesRateRespMsg.Header, false) && curvesRateRespMsg.Body != null && curvesRateRespMsg.Body.Count > 0)
            {
                foreach (var item in curvesRateRespMsg.Body)
                {
                    if (!dicCurvesRates.ContainsKey(item.CurvesShortname))
                    {
                        dicCurvesRates.Add(item.CurvesShortname, new List<CurvesRates>());
                    }
                    // Rate points are grouped by short name and keep the order the service
                    // returned them in, which is the order passed to the library.
                    dicCurvesRates[item.CurvesShortname].Add(item);
                }
            }

            if (dicCurves.Count > 0)
            {
                foreach (var item in dicCurves.Values)
                {
                    // A curve with no rate points stays in dicCurves but is never registered with
                    // the library.
                    if (dicCurvesRates.ContainsKey(item.CurvesShortname) && dicCurvesRates[item.CurvesShortname].Count > 0)
                    {
                        // reStore is false because the dictionaries already hold this curve and
                        // its list.
                        InitCurves(item, dicCurvesRates[item.CurvesShortname], false);
                    }
                }
            }
        }

        public bool InitCurves(Curves curves, List<CurvesRates> list)
        {
            return InitCurves(curves, list, true);
        }

        public double GetFloatingRate(string curveShortname, int baseDate, int calDate)
        {
            if (reLoad) LoadFloatingRates();
            double value = 0;
            int iRet = GalvefenSwapCurve.GetForwardRate(curveShortname, baseDate, calDate, ref value);
            // Return codes 1 and 0 are both accepted; any other code throws.
            if (iRet != 1 && iRet != 0)
            {
                throw new Exception(string.Format("GetFloatingRate Failed! CurveShortname:{0},baseDate:{1},calDate:{2}",
                            curveShortname, baseDate, calDate));
            }
            // The library value is divided by 100, so 3.5 is returned as 0.035.
            return value / 100;
        }

        /// <summary>
        /// No reload check is made here, so the curve must already have been registered by a load
        /// or by InitCurves.
        /// </summary>
        public double GetDiscountFactor(string curveShortname, int baseDate, int calDate)
        {
            double value = 0;
            int iRet = GalvefenSwapCurve.GetDiscountFactor(curveShortname, baseDate, calDate, ref value);
            if (iRet != 1 && iRet != 0)
            {
                throw new Exception(string.Format("GetDiscountFactor Failed! ccy:{0},baseDate:{1},calDate:{2}",
                            curveShortname, baseDate, calDate));
            }
            return value;
        }

        /// <summary>
        /// Returns null for an unknown short name.
        /// </summary>
        public Curves GetCurves(string curvesShortname)
        {
            Curves curves = null;
            if (dicCurves.ContainsKey(curvesShortname))
                curves = dicCurves[curvesShortname];
            return curves;
        }

        /// <summary>
        /// An unknown name gives a new empty list; a known name gives the cached list itself, so
        /// changes made by the caller alter the cache.
        /// </summary>
        public List<CurvesRates> GetCurvesRates(string curvesShortname)
        {
            List<CurvesRates> curvesRates = new List<CurvesRates>();
            if (dicCurvesRates.ContainsKey(curvesShortname))
                curvesRates = dicCurvesRates[curvesShortname];
            return curvesRates;
        }

        public List<Curves> GetAllCurves()
        {
            List<Curves> curves = new List<Curves>();
            if (dicCurves.Values.Count > 0)
            {
                curves = dicCurves.Values.ToList();
            }
            return curves;
        }

        /// <summary>
        /// The reload flag is left unchanged, so later queries do not refill the caches; UnLoad
        /// does both steps.
        /// </summary>
        public void Clear()
        {
            dicCurvesRates.Clear();
            dicCurves.Clear();
        }

        #region Private Method

        private Dictionary<string, Curves> dicCurves = new Dictionary<string, Curves>();

        /// <summary>
        /// Today's local date is used if a curve is registered before any load sets the server
        /// date.
        /// </summary>
        private int bDate = Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd"));

        private Dictionary<string, List<CurvesRates>> dicCurvesRates = new Dictionary<string, List<CurvesRates>>();

        private bool reLoad = true;

        /// <summary>
        /// Returns false for null arguments or when FloatingRateSet does not return 1.
        /// </summary>
        private bool InitCurves(Curves curves, List<CurvesRates> list, bool reStore)
        {
            if (curves == null || list == null)
                return false;

            GalvefenSwapCurve.strRateIn[] strRateIn = new GalvefenSwapCurve.strRateIn[list.Count];

            for (int i = 0; i < list.Count; i++)
            {
                // Each array element is a struct, so it is filled in place without being created
                // first.
                strRateIn[i].cTennor = list[i].Tenor;
                strRateIn[i].dvalue = Convert.ToDouble(list[i].Zerorate);
            }

            if (reStore)
            {
                if (dicCurves.ContainsKey(curves.CurvesShortname))
                    dicCurves.Remove(curves.CurvesShortname);
                dicCurves.Add(curves.CurvesShortname, curves);

                if (dicCurvesRates.ContainsKey(curves.CurvesShortname))
                    dicCurvesRates.Remove(curves.CurvesShortname);
                dicCurvesRates.Add(curves.CurvesShortname, list);
            }

            GalvefenSwapCurve.strCurverData strCurverData = new GalvefenSwapCurve.strCurverData
            {
                ccy = curves.Currencies,
                InterpolationMethod = GetInterpolationMethod(curves.Interpolationmethod),
                discountFactorForm = GetDFForm(curves.Discountfactorform),
                dayCount = GetDayCount(curves.Zcbasis)
            };

            // On failure only a warning is logged; with reStore true the dictionaries still keep
            // the curve and its list.
            if (GalvefenSwapCurve.FloatingRateSet(curves.CurvesShortname, ref strCurverData, bDate, strRateIn, strRateIn.Length) != 1)
            {
                LogHelper.Warn(string.Format("Curve:{0},Ccy:{1},FloatingRate Init failed!", curves.CurvesShortname, curves.Currencies));
                return false;
            }
            return true;
        }

        /// <summary>
        /// "O" gives Logarithmic; any other value, null included, gives Linear.
        /// </summary>
        private string GetInterpolationMethod(string type)
        {
            string result = "Linear";
            if ("O".Equals(type))
            {
                result = "Logarithmic";
            }
            return result;
        }

        /// <summary>
        /// "C" gives Compound, "E" gives Exponential, and anything else gives Simple.
        /// </summary>
        private string GetDFForm(string type)
        {
            string result = "Simple";
            if ("C".Equals(type))
            {
                result = "Compound";
            }
            else if ("E".Equals(type))
            {
                result = "Exponential";
            }
            return result;
        }

        /// <summary>
        /// "5" gives a 365-day basis; every other value gives 360.
        /// </summary>
        private string GetDayCount(string type)
        {
            string result = "360";
            if ("5".Equals(type))
            {
                result = "365";
            }
            return result;
        }

        #endregion

        #region IBaseData 成员
        public void Load()
        {
            LoadFloatingRates();
        }

        /// <summary>
        /// The next Load or GetFloatingRate call fills the emptied caches again.
        /// </summary>
        public void UnLoad()
        {
            reLoad = true;
            Clear();
        }
        #endregion
    }
}
