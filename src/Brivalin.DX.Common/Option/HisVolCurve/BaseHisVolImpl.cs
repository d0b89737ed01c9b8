/*
 * Computes historical volatility for a futures code by filling a HisVolArgument from cached market
 * data and settings and handing it to a HisVol4CEngine. Load reads current futures rows and
 * per-futures vol settings into dictionaries, once until UnLoad re-arms it. Each request runs
 * through Check, which defaults lambda, method, annual factor and sample windows from the setting,
 * assembles a newest-first price series from the supplied or latest price plus lazily fetched
 * history, builds the start-date matrix and rejects thin data. GetHisVol is the single-value
 * wrapper around GetBatchHisVol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivalin.Common.Core;
using Galvefen.DAL.Interface.YuKon.StaticData;
using Galvefen.DAL.Interface.DX;
using Brivalin.Common.Data;
using Galvefen.Model.YuKon;
using Galvefen.Model.DX;
using Galvefen.Model.Common;
using Brivalin.Common;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Common.HisVolatility;
using Galvefen.Foundation.Utils;

namespace Brivalin.DX.Common.Option.HisVolCurve
{
    /// <summary>
    /// BaseHisVolImpl
    /// </summary>
    public abstract class BaseHisVolImpl : IBaseData, IHisVol
    {
        #region Prop

        /// <summary>
        /// Price history per futures code, filled on first request for that code rather than by
        /// Load.
        /// </summary>
        private readonly Dictionary<string, List<Futureshistdata>> dicHisData = new Dictionary<string, List<Futureshistdata>>();
        /// <summary>
        /// Latest futures row per futures code; supplies the newest price when the caller passes
        /// none.
        /// </summary>
        private readonly Dictionary<string, Futuresdata> dicNewData = new Dictionary<string, Futuresdata>();
        /// <summary>
        /// Futures code to futures shortname; the first step GetSetting uses to reach a vol
        /// setting.
        /// </summary>
        private readonly Dictionary<string, string> dicCodeFutures = new Dictionary<string, string>();
        /// <summary>
        /// Vol settings keyed by futures shortname, not by code.
        /// </summary>
        private readonly Dictionary<string, Historicalvolsetting> dicHistoricalvolsetting = new Dictionary<string, Historicalvolsetting>();
        /// <summary>
        /// Sample-window names mapped to day counts from the HistoricalVolDays choice list, loaded
        /// on first need.
        /// </summary>
        private readonly Dictionary<string, int> dicVolDays = new Dictionary<string, int>();

        /// <summary>
        /// FutureshistdataDALServer
        /// </summary>
        public IFutureshistdataDALServer FutureshistdataDALServer { get; set; }

        /// <summary>
        /// FuturesdataDALServer
        /// </summary>
        public IFuturesdataDALServer FuturesdataDALServer { get; set; }

        /// <summary>
        /// AdbChoices
        /// </summary>
        public IAdbChoices AdbChoices { get; set; }

        /// <summary>
        /// HistoricalvolsettingDALServer
        /// </summary>
        public IHistoricalvolsettingDALServer HistoricalvolsettingDALServer { get; set; }

        private IHisVolEngine hisVolEngine = new HisVol4CEngine();

        /// <summary>
        /// Guards Load so it runs only once until UnLoad sets it back to true.
        /// </summary>
        private bool reload = true;

        #endregion Prop

        #region IBaseData
        /// <summary>
        /// Load
        /// </summary>
        public void Load()
        {
            // Repeated Load calls are no-ops; Clear runs first so rows no longer returned by the
            // data layer do not linger.
            if (!reload) return;
            reload = false;
            //先Clear再load
            Clear();

            Condition futuredataCondition = new Condition() { TableName = "Futuresdata" };

            GalvefenMsg<List<Futuresdata>> rf = FuturesdataDALServer.Select(futuredataCondition);
            // A failed header check or null body leaves that cache empty without error; for
            // duplicate codes the last row wins.
            if (WebServicesHelper.CheckResult(rf.Header, false) && rf.Body != null)
            {
                foreach (Futuresdata item in rf.Body)
                {
                    if (dicNewData.ContainsKey(item.FuturescodeShortname)) dicNewData.Remove(item.FuturescodeShortname);
                    dicNewData.Add(item.FuturescodeShortname, item);

                    if (dicCodeFutures.ContainsKey(item.FuturescodeShortname)) dicCodeFutures.Remove(item.FuturescodeShortname);
                    dicCodeFutures.Add(item.FuturescodeShortname, item.FuturesShortname);
                }
            }

            Condition histvolCondition = new Condition() { TableName = "Historicalvolsetting" };
            GalvefenMsg<List<Historicalvolsetting>> rhv = HistoricalvolsettingDALServer.Select(histvolCondition);
            if (WebServicesHelper.CheckResult(rhv.Header, false) && rhv.Body != null)
            {
                foreach (Historicalvolsetting item in rhv.Body)
                {
                    if (dicHistoricalvolsetting.ContainsKey(item.FuturesShortname)) dicHistoricalvolsetting.Remove(item.FuturesShortname);
                    dicHistoricalvolsetting.Add(item.FuturesShortname, item);
                }
            }
        }
        #endregion IBaseData

        #region IHisVol

        /// <summary>
        /// GetHisVol
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public virtual double GetHisVol(HisVolArgument arg)
        {
            // Forces a single calculation date, overwriting the caller's CalcCount, then reads the
            // first vol of the first window; a null result gives NaN, and an index error on empty
            // lists is logged and also gives NaN.
            arg.CalcCount = 1;
            HisVolResult result = GetBatchHisVol(arg);
            double vol = double.NaN;
            try
            {
                if (result != null)
                    vol = result.VolResult[0].Vol[0];
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return vol;
        }

        /// <summary>
        /// GetBatchHisVol
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public virtual HisVolResult GetBatchHisVol(HisVolArgument arg)
        {
            HisVolResult hisVolResult = null;
            try
            {
                // A failed Check returns null without calling the engine; any exception from Check
                // or the engine is logged and also yields null.
                if (!Check(arg))
                    return null;
                LogHelper.Info("HisVolImpl BatchHisVol arg:" + Galvefen.Foundation.Message.MsgHelper.Serializer(arg));
                hisVolResult = hisVolEngine.CalHisVol(arg);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            LogHelper.Info("HisVolImpl BatchHisVol result:" + Galvefen.Foundation.Message.MsgHelper.Serializer(arg));
            return hisVolResult;
        }

        #endregion IHisVol

        #region Method

        private bool Check(HisVolArgument arg)
        {
            // Check both validates and fills arg in place, so the caller's argument object comes
            // back altered.
            if (arg == null || string.IsNullOrEmpty(arg.FuturesCodeShortname)) return false;

            if (double.IsNaN(arg.Lambda))
            {
                // 0.94 is the default Lambda when the caller leaves it as NaN.
                arg.Lambda = 0.94;
            }

            #region 取对应期货代码的维度设置

            Historicalvolsetting setting = GetSetting(arg.FuturesCodeShortname);

            // Without a setting for the code, Method, AnnualFactor and VolDays keep whatever the
            // caller passed, so empty VolDays then fails the final check.
            if (setting != null)
            {
                if (arg.Method == HisVolMethod.None)
                {
                    #region 计算方式
                    // Model "C" maps to Close and "E" to EWMA; any other model leaves Method as
                    // None.
                    switch (setting.Model)
                    {
                        case "C":
                            arg.Method = HisVolMethod.Close;
                            break;

                        case "E":
                            arg.Method = HisVolMethod.EWMA;
                            break;
                    }

                    #endregion 计算方式
                }

                if (double.IsNaN(arg.AnnualFactor))
                {
                    // A setting without Annlfactor gives 252.
                    arg.AnnualFactor = (double)(setting.Annlfactor.HasValue ? setting.Annlfactor.Value : 252);
                }

                //计算noDays
                if (arg.VolDays == null || arg.VolDays.Length == 0)
                {
                    arg.VolDays = new int[4];
                    // Vol-day names are loaded lazily once; Clear empties them, so the next
                    // request reloads.
                    if (dicVolDays.Count == 0)
                        GetVolDays();

                    // A sample name absent from the choice list throws KeyNotFoundException here,
                    // which GetBatchHisVol catches and turns into null.
                    arg.VolDays[0] = dicVolDays[setting.Volsample1];
                    arg.VolDays[1] = dicVolDays[setting.Volsample2];
                    arg.VolDays[2] = dicVolDays[setting.Volsample3];
                    arg.VolDays[3] = dicVolDays[setting.Volsample4];
                }
            }

            #endregion 取对应期货代码的维度设置

            #region 取一组数据
            arg.Rates = new List<HisRate>();
            // A caller-supplied price becomes today's rate; otherwise the cached latest row
            // contributes its price date and Spotbid, with a missing Spotbid counted as 0.
            if (!double.IsNaN(arg.FuturesNewPrice))
            {
                HisRate rate = new HisRate();
                rate.Date = DateTime.Today.ToString("yyyyMMdd");
                rate.Rate = arg.FuturesNewPrice;
                arg.Rates.Add(rate);

            }
            else if (double.IsNaN(arg.FuturesNewPrice) && dicNewData.ContainsKey(arg.FuturesCodeShortname))
            {
                Futuresdata newData = dicNewData[arg.FuturesCodeShortname];
                string date = GetDate(newData.Pricedate);
                if (!string.IsNullOrEmpty(date))
                {
                    HisRate rate = new HisRate();
                    rate.Date = date;
                    rate.Rate = (double)(newData.Spotbid.HasValue ? newData.Spotbid.Value : 0);
                    arg.Rates.Add(rate);
                }
            }

            // History is fetched per code on first use and reused until Clear or UnLoad.
            if (!dicHisData.ContainsKey(arg.FuturesCodeShortname))
            {
                GetHisData(arg.FuturesCodeShortname);
            }

            if (dicHisData.ContainsKey(arg.FuturesCodeShortname))
            {
                List<Futureshistdata> hisData = dicHisData[arg.FuturesCodeShortname];
                foreach (Futureshistdata item in hisData)
                {
                    string date = GetDate(item.Pricedate);
                    if (!string.IsNullOrEmpty(date))
                    {
                        HisRate rate = new HisRate();
                        rate.Date = date;
                        rate.Rate = (double)(item.Spotbid.HasValue ? item.Spotbid.Value : 0);
                        arg.Rates.Add(rate);
                    }
                }
            }

            #endregion 取一组数据

            #region 根据arg数据计算VolStartRateDates

            // Sorting by date text puts the newest rate at index 0, so Rates[j] for j below
            // CalcCount are the most recent dates.
            arg.Rates = arg.Rates.OrderByDescending(o => o.Date).ToList();

            #region Calc

            // A non-positive CalcCount asks for every usable date: with 30 rates it becomes 29;
            // with 5 or fewer it stays non-positive and Check fails.
            if (arg.CalcCount <= 0)
            {
                if (arg.Rates.Count > 5)
                {
                    arg.CalcCount = arg.Rates.Count - 1;
                }
            }

            if (arg.CalcCount > 0 && arg.VolDays != null && arg.VolDays.Length > 0)
            {
                // Row i holds, for each of the CalcCount newest rates, that rate's date minus
                // VolDays[i] calendar days; a window of 30 on a rate dated day D gives D minus 30
                // days.
                arg.VolStartRateDates = new string[arg.VolDays.Length, arg.CalcCount];
                for (int i = 0; i < arg.VolStartRateDates.GetLength(0); i++)
                {
                    for (int j = 0; j < arg.VolStartRateDates.GetLength(1); j++)
                    {
                        string strDate = GetStartDate(arg.Rates[j].Date, arg.VolDays[i]);
                        if (!string.IsNullOrEmpty(strDate))
                            arg.VolStartRateDates[i, j] = strDate;
                    }
                }
            }

            #endregion Calc

            #endregion 根据arg数据计算VolStartRateDates

            #region Check
            bool flag = true;
            // More than five rates, a positive CalcCount and at least one window are all required;
            // each failure is logged separately before false is returned.
            if (!(arg.Rates.Count > 5))
            {
                flag = false;
                LogHelper.Warn("HisVolImpl Check Data, Rates Count is:" + arg.Rates.Count.ToString());
            }

            if (!(arg.CalcCount > 0))
            {
                flag = false;
                LogHelper.Warn("HisVolImpl Check Data, Calc Count is:" + arg.CalcCount.ToString());
            }

            if (arg.VolDays == null || arg.VolDays.Length == 0)
            {
                flag = false;
                LogHelper.Warn("HisVolImpl Check Data, VolDays Length is:" + (arg.VolDays == null ? 0 : arg.VolDays.Length).ToString());
            }

            return flag;
            #endregion Check
        }

        /// <summary>
        /// Loads every history row for one code and groups rows by their own code; an unsuccessful
        /// call leaves the code absent, so the next request tries again.
        /// </summary>
        private void GetHisData(string futuresCodeShortname)
        {
            Condition condition = new Condition() { TableName = "Futureshistdata" };
            condition.AndCondition("FuturescodeShortname", futuresCodeShortname, ConditionOperator.EqualTo);

            GalvefenMsg<List<Futureshistdata>> rhv = FutureshistdataDALServer.Select(condition);
            if (WebServicesHelper.CheckResult(rhv.Header, false) && rhv.Body != null)
            {
                if (dicHisData.ContainsKey(futuresCodeShortname)) dicHisData.Clear();

                foreach (Futureshistdata item in rhv.Body)
                {
                    if (!dicHisData.ContainsKey(item.FuturescodeShortname))
                        dicHisData.Add(item.FuturescodeShortname, new List<Futureshistdata>());

                    dicHisData[item.FuturescodeShortname].Add(item);
                }
            }
        }

        private string GetStartDate(string endDate, double span)
        {
            string startDate = null;
            DateTime dt;
            if (DateExHelper.TryParseExact(endDate, out dt))
            {
                // Subtracts calendar days, not trading days; an unparsable end date returns null
                // and the matrix cell stays null.
                startDate = dt.AddDays(-span).ToString("yyyyMMdd");
            }

            return startDate;
        }

        private string GetDate(DateTime? date)
        {
            string strDate = null;
            if (date.HasValue)
                strDate = date.Value.ToString("yyyyMMdd");
            return strDate;
        }

        /// <summary>
        /// Each choice maps its Internalvalue to its display name parsed as an integer; non-numeric
        /// names are skipped and duplicate names keep the last value.
        /// </summary>
        private void GetVolDays()
        {
            dicVolDays.Clear();
            List<Adbchoicesvalues> adbchoicesvalues = AdbChoices.GetAdbchoicesvalues("HistoricalVolDays");

            foreach (Adbchoicesvalues item in adbchoicesvalues)
            {
                int val;
                if (int.TryParse(item.Itemdisplayname, out val))
                {
                    if (dicVolDays.ContainsKey(item.Internalvalue)) dicVolDays.Remove(item.Internalvalue);
                    dicVolDays.Add(item.Internalvalue, val);
                }
            }
        }

        /// <summary>
        /// Two lookups, code to futures shortname then shortname to setting; a miss at either step
        /// returns null.
        /// </summary>
        private Historicalvolsetting GetSetting(string codeShortname)
        {
            Historicalvolsetting setting = null;
            if (!string.IsNullOrEmpty(codeShortname) && dicCodeFutures.ContainsKey(codeShortname))
            {
                string futuresShortname = dicCodeFutures[codeShortname];
                if (dicHistoricalvolsetting.ContainsKey(futuresShortname))
                    setting = dicHistoricalvolsetting[futuresShortname];
            }
            return setting;
        }
        #endregion

        #region Clear

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Clear does not touch reload, so a Load after a bare Clear returns at once and only
            // the lazily filled caches refill.
            dicNewData.Clear();
            dicHisData.Clear();
            dicCodeFutures.Clear();
            dicVolDays.Clear();
            dicHistoricalvolsetting.Clear();
        }

        /// <summary>
        /// UnLoad
        /// </summary>
        public void UnLoad()
        {
            // Re-arms Load so the next call rereads futures data and settings.
            reload = true;
            Clear();
        }
        #endregion
    }
}
