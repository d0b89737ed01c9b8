/*
 * Answers vol surface, yield curve, swap point and tenor date requests in process. Each method
 * copies the request's fields into the input types of VolSurfaceImpl, YieldCurveImpl,
 * MdtSwapCurveImpl or MdtFuncImpl and runs it on the wired Calender, with Store or FloatingRates
 * where that method sets them. It then copies the output back into reply rows. The yield curve is
 * built under the name "PsSvr " plus SHORTNAME after Load, and a failed InitCurves answers header
 * code -1 with an empty body. Swap points are computed once per side, "A" then "B", and paired by
 * index, with a missing BID or ASK counting as 0.
 */
using Brivalin.DX.Common.Option.Func;
using Brivalin.DX.Common.Option.SwapCurve;
using Brivalin.DX.Common.Option.VolSurface;
using Brivalin.DX.Common.Option.YieldCurve;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using Galvefen.Model.DX;
using Galvefen.Model.DX.PeSvr;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Stubs
{
    /// <summary>
    /// The pricing server's vol surfaces, yield curves, swap points and tenor dates (see PricingServer.cs).
    /// </summary>
    public partial class PricingServer
    {
        /// <summary>
        /// VolSurfaceImpl.GetSurface on the request's quotes (DATALIST), x values (SOLVERLIST), SMILEINTERP,
        /// STICKYRULE, weights and CURVESIDE (B bid, A ask, else mid); one reply a complete tenor, Maturity the tenor.
        /// </summary>
        public GalvefenMsg<List<VolSurfReply>> RequestVolSurface(VolSurfRequest request)
        {
            List<VolData> data = request.DATALIST ?? new List<VolData>();
            VolSurfIn input = new VolSurfIn
            {
                DxVolsurface = new DxVolsurface
                {
                    VolsurfaceShortname = request.SHORTNAME, Pair = request.UNDERLYING, Ccy1depocurve = request.BASECURVE,
                    Ccy2depocurve = request.TERMCURVE, Smileinterpolation = request.SMILEINTERP, Applyweight = request.APPLYWEIGHT,
                    Weekdayswf = request.WEEKDAYSWF, Weekendwf = request.WEEKENDSWF, Holidaywf = request.HOLIDAYSWF
                },
                ImpliedvList = data.Select((d, i) => new DxVolsurfaceimpliedv { VolsurfaceShortname = request.SHORTNAME, MaturityclassesShortname = d.TENOR, Priceterm = d.PRICETERM, VolatilitiesId = i }).ToList(),
                RatesList = data.Select((d, i) => new DxVolatilitiesrates { VolatilitiesId = i, Bid = d.BID, Ask = d.ASK }).ToList(),
                WfList = (request.WEIGHTLIST ?? new List<VolData>()).Select(w => new DxVolsurfacewf { VolsurfaceShortname = request.SHORTNAME, Maturitydate = w.EventDate, Weightfactor = w.WEIGHTFACTOR }).ToList(),
                StickyRule = request.STICKYRULE,
                SpotRate = request.SPOTRATE,
                xAxis = request.SOLVERLIST[0].XAXIS.Split(',').Select(double.Parse).ToArray(),
                CallPutFlag = "C",
                DealDirection = Side(request.CURVESIDE) == "Bid" ? DealDirection.Buy : Side(request.CURVESIDE) == "Ask" ? DealDirection.Sell : DealDirection.Mid
            };
            List<VolSurfOut> outs = new VolSurfaceImpl { Calender = Calender, FloatingRates = FloatingRates }.GetSurface(input);
            return new GalvefenMsg<List<VolSurfReply>>
            {
                Body = outs.Select(o => new VolSurfReply { Maturity = o.Tenor, DataList = o.xAxis.Select((x, i) => new VolSurfPoint { XAXIS = x, VOL = o.zValues[i] }).ToList() }).ToList()
            };
        }

        /// <summary>
        /// YieldCurveImpl bootstraps the DATALIST instruments, each rate the CURVESIDE value of its data key (SHORTNAME)
        /// in Store; ZERORATE and FWDRATE in percent, Dfrate the discount factor, at each SOLVERLIST maturity.
        /// </summary>
        public GalvefenMsg<List<YieldCurveReply>> RequestYieldCurve(YieldCurveRequest request)
        {
            YieldCurveImpl curves = new YieldCurveImpl
            {
                IYieldcurveDatavaluesDALServer = Store, IYieldcurvePropertyDALServer = Store, IYieldcurveCurvedataDALServer = Store, ICalender = Calender
            };
            curves.Load();
            string name = "PsSvr " + request.SHORTNAME;
            DxYieldcurveProperty curve = new DxYieldcurveProperty
            {
                CurvesShortname = name, Currencies = request.UNDERLYING, Daycount = request.DAYCOUNT, Discountfactorform = request.DISCOUNTFACTORFORM,
                Interpolationmethod = request.INTERPOLATIONMETHOD, Settlementdate = request.CALCDATE, Curveside = Side(request.CURVESIDE)
            };
            List<DxYieldcurveCurvedata> points = request.DATALIST.Select(d => new DxYieldcurveCurvedata
            {
                CurvesShortname = name, DatakeysShortname = d.SHORTNAME, Curvetype = d.CURVETYPE, Term = d.TENOR, Maturitydate = d.MATURITY
            }).ToList();
            GalvefenMsg<List<YieldCurveReply>> msg = new GalvefenMsg<List<YieldCurveReply>> { Body = new List<YieldCurveReply>() };
            if (!curves.InitCurves(curve, points))
            {
                msg.Header.Code = -1;
                msg.Header.Message = "curve " + request.SHORTNAME + " not built";
                return msg;
            }
            int[] dates = request.SOLVERLIST.Select(s => int.Parse(s.MATURITY)).ToArray();
            double[] zero = curves.GetZeroRates(name, dates), fwd = curves.GetForwardRates(name, dates), df = curves.GetDiscountFactors(name, dates);
            for (int i = 0; i < dates.Length; i++)
                msg.Body.Add(new YieldCurveReply { MATURITY = request.SOLVERLIST[i].MATURITY, ZERORATE = Dec(zero[i]), FWDRATE = Dec(fwd[i] * 100), Dfrate = Dec(df[i]) });
            return msg;
        }

        /// <summary>
        /// MdtSwapCurveImpl on the DATALIST points, once for the bid and once for the ask, at the SOLVERLIST maturities.
        /// </summary>
        public GalvefenMsg<List<CurveData>> RequestSwapCurve(SwapCurveRequest request)
        {
            List<SwapDataIn> inputs = (request.DATALIST ?? new List<CurveData>()).Select(d => new SwapDataIn { Tenor = d.TENOR, Bid = d.BID ?? 0, Ask = d.ASK ?? 0 }).ToList();
            string[] maturities = (request.SOLVERLIST ?? new List<CurveData>()).Select(s => s.MATURITY).ToArray();
            MdtSwapCurveImpl swap = new MdtSwapCurveImpl { ICalender = Calender };
            Func<string, List<SwapDataOut>> points = side => swap.GetData(new DxSwapcurve
            {
                Shortname = request.SHORTNAME, Pair = request.UNDERLYING, Curveside = side, Interpolationmethod = request.INTERPOLATIONMETHOD
            }, inputs, maturities);
            List<SwapDataOut> ask = points("A");
            return new GalvefenMsg<List<CurveData>>
            {
                Body = points("B").Select((b, i) => new CurveData { MATURITY = b.Maturity, BID = b.Points, ASK = ask[i].Points }).ToList()
            };
        }

        /// <summary>
        /// MdtFuncImpl: the end date of each tenor from CALCDATE.
        /// </summary>
        public GalvefenMsg<List<FuncReply>> RequestFunc(FuncRequest request)
        {
            List<FuncOut> outs = new MdtFuncImpl { ICalender = Calender }.CalcDate(new FuncIn
            {
                Type = request.TYPE, CalcDate = request.CALCDATE, Underlying = request.UNDERLYING, Dmc = request.DMC, Emc = request.EMC,
                Tenors = request.TENORLIST.Select(t => t.TENOR).ToList()
            });
            return new GalvefenMsg<List<FuncReply>> { Body = outs.Select(o => new FuncReply { TENOR = o.Tenor, ENDDATE = o.Maturity }).ToList() };
        }

        /// <summary>"B..." is Bid, "A..." Ask, anything else Mid.</summary>
        private static string Side(string side)
        {
            return side == null ? "Mid" : side.StartsWith("B") ? "Bid" : side.StartsWith("A") ? "Ask" : "Mid";
        }

        private static decimal? Dec(double d)
        {
            return double.IsNaN(d) || double.IsInfinity(d) ? (decimal?)null : (decimal)d;
        }
    }
}
