/*
 * Builds a volatility-surface request from a surface definition plus market, manual, weight and
 * conversion lists, sends it through IPsSvrDALServer, and reshapes the reply into one row of x
 * values and volatility strings per maturity. A second entry point turns the surface's tenor
 * labels into dates through IFunc and stores them in the inherited dicVolTenordate mapping.
 * GetSurface also sets the inherited bDate from the calculation date it sends. IPsSvrDALServer
 * must be assigned before GetSurface is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brivalin.DX.Common.Option.Func;
using Galvefen.DAL.Interface.Pricing;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DX;
using Galvefen.Model.DX.PeSvr;
using Brivalin.Common;

namespace Brivalin.DX.Common.Option.VolSurface
{
    /// <summary>
    /// Surface implementation that delegates calibration to a remote service rather than computing
    /// the surface locally.
    /// </summary>
    public class TrVolSurfaceImpl : VolSurfaceImpl
    {
        /// <summary>
        /// Used without a null check in GetSurface, so it has to be injected before that method
        /// runs.
        /// </summary>
        public IPsSvrDALServer IPsSvrDALServer { get; set; }
        /// <summary>
        /// Server date as yyyyMMdd, fixed when the instance is created.
        /// </summary>
        private string baseDate = DateTimeEx.ServerTime.ToString("yyyyMMdd");

        #region 绘制波动率曲面
        public override List<VolSurfOut> GetSurface(VolSurfIn surfaceInput)
        {
            List<VolSurfOut> volSurfaceList = new List<VolSurfOut>();
            // Missing input, a missing surface definition, an empty pair or a NaN spot all return
            // an empty list rather than null, and the service is not called.
            if (surfaceInput == null || surfaceInput.DxVolsurface == null || string.IsNullOrEmpty(surfaceInput.DxVolsurface.Pair) || double.IsNaN(surfaceInput.SpotRate))
            {
                return volSurfaceList;
            }

            VolSurfRequest svrRequest = new VolSurfRequest();
            svrRequest.SHORTNAME = surfaceInput.DxVolsurface.VolsurfaceShortname;//下划线方式命名，驼峰命令对后台无法识别
            svrRequest.UNDERLYING = surfaceInput.DxVolsurface.Pair;
            svrRequest.SPOTRATE = surfaceInput.SpotRate;
            svrRequest.CALCDATE = DateTimeEx.ServerTime.ToString("yyyyMMdd");
            svrRequest.SWAPCURVE = surfaceInput.DxVolsurface.Swapdepocurve;
            svrRequest.TERMCURVE = surfaceInput.DxVolsurface.Ccy2depocurve;
            svrRequest.BASECURVE = surfaceInput.DxVolsurface.Ccy1depocurve;
            svrRequest.CALCCURVE = surfaceInput.DxVolsurface.Calccurve;
            svrRequest.SMILEINTERP = surfaceInput.DxVolsurface.Smileinterpolation;
            svrRequest.TERMINTERP = surfaceInput.DxVolsurface.Terminterp;
            svrRequest.ALLOWEXTERPOLATION = surfaceInput.DxVolsurface.Allowexterpolation;

            svrRequest.CURVESIDE = surfaceInput.CURVESIDE;
            svrRequest.APPLYWEIGHT = surfaceInput.DxVolsurface.Applyweight;
            svrRequest.WEEKDAYSWF = surfaceInput.DxVolsurface.Weekdayswf;
            svrRequest.WEEKENDSWF = surfaceInput.DxVolsurface.Weekendwf;
            svrRequest.HOLIDAYSWF = surfaceInput.DxVolsurface.Holidaywf;
            svrRequest.ISMANUALCALIBRATION = surfaceInput.DxVolsurface.Ismanualcalibration;


            svrRequest.STICKYRULE = surfaceInput.StickyRule;

            // Collapses the sticky rule: "D", "P" and "C" are all sent as "D", "S" and "A" pass
            // through unchanged, and any other value keeps the raw value already set above. For
            // example, "P" goes out as "D".
            switch (surfaceInput.StickyRule)
            {
                case "D":
                case "P":
                case "C":
                    svrRequest.STICKYRULE = "D";
                    break;

                case "S":
                case "A":
                    svrRequest.STICKYRULE = surfaceInput.StickyRule;
                    break;
                default:
                    break;
            }


            svrRequest.INTERPSPACE = surfaceInput.DxVolsurface.Termspace;

            svrRequest.Cutofftime = surfaceInput.DxVolsurface.CutoffTime;
            // "+" is percent-encoded so the sign survives transport, e.g. "+08:00" becomes
            // "%2B08:00". Both zone strings must be non-null here.
            svrRequest.Cutofftimezone = surfaceInput.DxVolsurface.TimeZone.Replace("+", "%2B");
            svrRequest.Endofdaytime = surfaceInput.DxVolsurface.EndofDaytime;
            svrRequest.Endofdaytimezone = surfaceInput.DxVolsurface.EndofDaytimeZone.Replace("+", "%2B");
            svrRequest.Endofdayshift = surfaceInput.DxVolsurface.Endofdayshift;
            svrRequest.OPTIONDATECONVENTION = surfaceInput.DxVolsurface.Optiondateconvention;
            svrRequest.EXPIRYCALENDAR = surfaceInput.DxVolsurface.Expirycalendar;
            svrRequest.DELTACONVENTION = surfaceInput.DxVolsurface.Deltaconvention;
            svrRequest.PREMIUMADJUSTCONVENTION = surfaceInput.DxVolsurface.Deltaadjconv;

            #region conversion  (label--> .....)
            if (surfaceInput.ConvList != null && surfaceInput.ConvList.Count > 0)
            {
                // Only conversion rows whose surface short name equals this surface are copied. If
                // none match, CONVLIST is an empty list, while a null or empty input list leaves
                // it null.
                svrRequest.CONVLIST = new List<VolData>();
                foreach (var item in surfaceInput.ConvList)
                {
                    if (surfaceInput.DxVolsurface.VolsurfaceShortname.Equals(item.VolsurfaceShortname))
                    {
                        VolData volData = new VolData
                        {
                            TENOR = item.MaturityclassesShortname,
                            STRANGLE = item.Strangle,
                            PA = item.Pa,
                            ATMF = item.Atmf,
                            SPOTFWD = item.Spotfwd
                        };
                        svrRequest.CONVLIST.Add(volData);
                    }
                }
            }
            #endregion

            #region weightlist
            //只有Weight==Y，svr接口wight值才送值，否则为null
            if (surfaceInput.WfList != null && surfaceInput.WfList.Count > 0 && "Y".Equals(svrRequest.APPLYWEIGHT))
            {
                // Weight rows are filtered by surface short name in the same way and carry only
                // the maturity date and its factor.
                svrRequest.WEIGHTLIST = new List<VolData>();
                foreach (var wfItem in surfaceInput.WfList)
                {
                    if (surfaceInput.DxVolsurface.VolsurfaceShortname.Equals(wfItem.VolsurfaceShortname))
                    {
                        VolData wfdata = new VolData()
                        {
                            EventDate = wfItem.Maturitydate,
                            WEIGHTFACTOR = wfItem.Weightfactor
                        };
                        svrRequest.WEIGHTLIST.Add(wfdata);
                    }
                }
            }
            #endregion

            #region  solverlist
            if (surfaceInput.xAxis != null && surfaceInput.xAxis.Length > 0)
            {
                svrRequest.SOLVERLIST = new List<VolData>();
                // Joins all x-axis points into one comma-separated string, with no trailing comma.
                // For example, {10, 25, 50} becomes "10,25,50", sent as a single SOLVERLIST entry.
                StringBuilder xAxisStr = new StringBuilder();
                int xAxisCount = 0;
                foreach (var item in surfaceInput.xAxis)
                {
                    xAxisCount++;
                    xAxisStr.Append(item.ToString());
                    if (xAxisCount < surfaceInput.xAxis.Length)
                        xAxisStr.Append(",");
                }
                VolData volData = new VolData()
                {
                    XAXIS = xAxisStr.ToString()
                };
                svrRequest.SOLVERLIST.Add(volData);
            }
            #endregion

            #region data
            if (surfaceInput.ImpliedvList != null && surfaceInput.ImpliedvList.Count > 0)
            {
                svrRequest.DATALIST = new List<VolData>();
                foreach (var imItem in surfaceInput.ImpliedvList)
                {
                    // One data row is sent per implied-volatility item. Bid and ask are filled in
                    // afterwards, first from market rates and then possibly from manual data.
                    VolData volData = new VolData();
                    volData.TENOR = imItem.MaturityclassesShortname;
                    volData.PRICETERM = imItem.Priceterm;
                    svrRequest.DATALIST.Add(volData);

                    if (surfaceInput.RatesList != null)
                    {
                        foreach (var rates in surfaceInput.RatesList)
                        {
                            // The first rate whose VolatilitiesId matches supplies bid and ask. An
                            // item with no match keeps them unset.
                            if (rates.VolatilitiesId.Equals(imItem.VolatilitiesId))
                            {
                                volData.BID = rates.Bid;
                                volData.ASK = rates.Ask;
                                break;
                            }
                        }
                    }

                    // Manual calibration runs after the market lookup, so a manual entry with the
                    // same tenor and price term overrides the market bid and ask.
                    if ("Y".Equals(surfaceInput.DxVolsurface.Ismanualcalibration) && surfaceInput.ManualDataList != null
                        && surfaceInput.ManualDataList.Count > 0)
                    {
                        foreach (var md in surfaceInput.ManualDataList)
                        {
                            if (imItem.MaturityclassesShortname.Equals(md.MaturityclassesShortname) && imItem.Priceterm.Equals(md.Priceterm))
                            {
                                volData.BID = md.Bid;
                                volData.ASK = md.Ask;
                                break;
                            }
                        }
                    }
                }
            }

            #endregion
            // A null reply or a null body leaves the result list empty.
            GalvefenMsg<List<VolSurfReply>> responseObj = IPsSvrDALServer.RequestVolSurface(svrRequest);
            if (responseObj != null && responseObj.Body != null)
            {
                // The yyyyMMdd calculation date sent to the service is stored as an integer in the
                // inherited bDate. This only happens when a reply body exists.
                bDate = int.Parse(svrRequest.CALCDATE);
                foreach (var item in responseObj.Body)
                {
                    // Maturities without a DataList are skipped, so the output can have fewer rows
                    // than the reply.
                    if (item.DataList != null)
                    {
                        VolSurfOut volSurface = new VolSurfOut
                        {
                            Tenor = item.Maturity,
                            xAxis = new double[item.DataList.Count],
                            zValues = new string[item.DataList.Count]
                        };
                        for (int i = 0; i < item.DataList.Count; i++)
                        {
                            volSurface.xAxis[i] = item.DataList[i].XAXIS;
                            // A null volatility becomes an empty string, so zValues never holds
                            // null. xAxis and zValues stay index-aligned.
                            volSurface.zValues[i] = item.DataList[i].VOL ?? "";
                        }
                        volSurfaceList.Add(volSurface);
                    }
                }
            }
            return volSurfaceList;
        }
        #endregion

        /// <summary>
        /// Looks up the surface's tenor labels, asks IFunc to resolve them as type "1" for the pair
        /// on the current server date, and adds each result to dicVolTenordate keyed by its tenor.
        /// The shared mapping itself is returned. It is not cleared here, so entries from earlier
        /// calls remain.
        /// </summary>
        public override BidirectionalMapping<string, FuncOut> GetSurfaceTennorDate(DxVolsurface Volsurface)
        {
            List<string> tenorList = GetAllDateList(Volsurface.VolsurfaceShortname);

            FuncIn funcIn = new FuncIn();

            funcIn.Type = "1";
            funcIn.Underlying = Volsurface.Pair;
            funcIn.CalcDate = DateTimeEx.ServerTime.ToString("yyyyMMdd");
            funcIn.Tenors = tenorList;
            List<FuncOut> funcOutsList = IFunc.CalcDate(funcIn);

            // A null or empty result adds nothing, and the mapping is returned as it stands.
            if (funcOutsList != null && funcOutsList.Count > 0)
            {
                foreach (var item in funcOutsList)
                {
                    // Entries are keyed by the tenor label echoed back in each result, not by
                    // position in tenorList.
                    dicVolTenordate.Add(item.Tenor, item);
                }
            }
            return dicVolTenordate;
        }
    }
}
