/*
 * Computes FX implied volatilities from quoted vol surfaces held in the base class caches: for one
 * strike or delta, for a tenor-by-x grid, or as a pair of strike bounds. Each public path fills in
 * a missing spot and the two deposit rates, derives a forward and calls GetImpliedVol4C. That
 * method builds a five-point smile per tenor from ATM, risk reversal and butterfly quotes. When
 * needed it interpolates the smile across time to the target day, then across the smile with
 * Vanna-Volga or cubic spline. Tenor day counts run from the server's current date to maturities
 * rolled from bDate. GetSurface resets bDate to the server date, while the other entry points use
 * whatever bDate already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Common.Option.VolSurface;
using Galvefen.Foundation.Utils;
using Brivalin.DX.Common.Option.Model;
using Brivalin.Common;
using Galvefen.Foundation.Common.Option.Option;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.DX;
using Galvefen.DAL.Interface.DX;
using Brivalin.DX.Common.Option.Func;

namespace Brivalin.DX.Common.Option.VolSurface
{
    public class VolSurfaceImpl : BaseVolSurface
    {
        /// <summary>
        /// Resolves the pair to a surface short name and caches it in dicPair2Surface, so later
        /// calls skip GetVolsurfaceByPair. A NaN spot, rd or rf is filled from the spot rate and
        /// from the surface's deposit curves. valDate must be a yyyyMMdd integer string for those
        /// rate lookups. Returns NaN when no surface is found for the pair.
        /// </summary>
        public override double GetImpliedVolByPair(string pair, DealDirection dealDirection, string callputFlag, double S, double rd, double rf, double xParam, string baseDate, string valDate, string stickyRule)
        {
            double vol = double.NaN;
            string surfaceName = null;
            if (!this.dicPair2Surface.ContainsT1(pair))
            {
                DxVolsurface volsurface = this.GetVolsurfaceByPair(pair);
                if (volsurface != null)
                {
                    this.dicPair2Surface.Add(pair, volsurface.VolsurfaceShortname);
                }
            }
            // A failed lookup caches nothing, so the next call for the same pair tries
            // GetVolsurfaceByPair again.
            if (this.dicPair2Surface.ContainsT1(pair)) surfaceName = this.dicPair2Surface.GetT2(pair);
            if (double.IsNaN(S)) S = GetSpotRate(pair, dealDirection, callputFlag);
            // rd is read from the ccy2 deposit curve and rf below from the ccy1 curve, each only
            // when the caller passed NaN for it.
            if (double.IsNaN(rd)&&!string.IsNullOrEmpty(surfaceName) && this.dicVolsurface.ContainsT1(surfaceName))
            {
                Galvefen.Model.DX.DxVolsurface dx = this.dicVolsurface.GetT2(surfaceName);
                rd = GetInterestRate(dx.Ccy2depocurve, this.bDate, int.Parse(valDate));
            }
            if (double.IsNaN(rf) && !string.IsNullOrEmpty(surfaceName) && this.dicVolsurface.ContainsT1(surfaceName))
            {
                Galvefen.Model.DX.DxVolsurface dx = this.dicVolsurface.GetT2(surfaceName);
                rf = GetInterestRate(dx.Ccy1depocurve, this.bDate, int.Parse(valDate));
            }
            if(!string.IsNullOrEmpty(surfaceName)) vol = GetImpliedVol(surfaceName, pair, S, rd, rf, dealDirection, callputFlag, xParam, baseDate, valDate, stickyRule);
            return vol;

        }

        /// <summary>
        /// Returns NaN unless the spot, both rates and a cached surface are all present; unlike
        /// GetImpliedVolByPair, it fills none of them in. The delta argument is treated as one x
        /// value and sent as a one-element array.
        /// </summary>
        public override double GetImpliedVol(string shortName, string pair, double S, double rd, double rf, DealDirection dealDirection, string callputFlag, double delta, string baseDate, string valDate, string stickyRule)
        {
            double impliedVol = double.NaN;
            if (!double.IsNaN(S)
                && !double.IsNaN(rd)
                && !double.IsNaN(rf)
                && !string.IsNullOrEmpty(shortName)
                && this.dicVolsurface.ContainsT1(shortName)
                )
            {
                Brivalin.DX.Common.Option.Model.InterpolationMethod interpolationMethod;
                string interpolation = this.dicVolsurface.GetT2(shortName).Smileinterpolation;
                // Only "V" selects Vanna-Volga; any other value, including null, falls through to
                // cubic spline.
                switch (interpolation)
                {
                    case "V":                        
                        interpolationMethod = Brivalin.DX.Common.Option.Model.InterpolationMethod.VannaVolga;
                        break;
                    default:
                        interpolationMethod = Brivalin.DX.Common.Option.Model.InterpolationMethod.CubicSpline;
                        break;

                }
                // This day count decides whether GetImpliedVol4C hits a tenor pillar exactly or
                // interpolates in time, and it also sets the year fraction.
                int days = Galvefen.Foundation.Utils.DateExHelper.DaysBetween(valDate, baseDate);
                double fwdRate = MathExHelper.CalFwdRate(S, rd, rf, baseDate, valDate);

                double[] results = GetImpliedVol4C(shortName, pair, fwdRate, rd, rf, dealDirection, callputFlag, interpolationMethod, new double[] { delta }, days, stickyRule);
                impliedVol = results[0];
            }

            return impliedVol;
        }
        /// <summary>
        /// Fills arrayValue with a grid of vols, one column per sorted tenor and one row per value
        /// in surfaceInput.xAxis. Returns 0 on success. Returns -1 when the pair is empty, when
        /// Vanna-Volga is requested with a sticky rule other than "S", or when the surface has
        /// fewer than three tenors.
        /// </summary>
        public override int GetBatchImpliedVolSurface(ArrayVolatility arrayValue, VolSurfaceInput surfaceInput)
        {
            LogHelper.Info("getBatchImpliedVolSurface begin ");
            int nReturn = -1;
            if (string.IsNullOrEmpty(surfaceInput.pair))
            {
                return nReturn;
            }
            if (double.IsNaN(surfaceInput.S))
            {
                surfaceInput.S = this.GetSpotRate(surfaceInput.pair, surfaceInput.dealDirection, surfaceInput.CallPutFlag);
            }

            if (surfaceInput.interpolation == Brivalin.DX.Common.Option.Model.InterpolationMethod.VannaVolga)
            {
                if (!"S".Equals(surfaceInput.stickyRule))
                {
                    LogHelper.Info("[VolSurface] only support stickRule S");
                    return nReturn;
                }

            }

            // With two or fewer tenors the method stops; for example, a surface quoted only at 1M
            // and 3M returns -1.
            List<string> Tennors = GetDateList(surfaceInput.shortName);
            if (Tennors.Count < 3)
            {
                LogHelper.Info("[VolSurface] complete tennor must large than 2");
                return nReturn;
            }
            List<TennorInfo> listTennor = new List<TennorInfo>();
            foreach (string tennor in Tennors)
            {
                // Each tenor is rolled forward from bDate on the pair's calendar, and its day
                // count is measured from the server's current date.
                DateTime valdate = Calender.AdvanceDateSimple(surfaceInput.pair, this.bDate, tennor, 1);

                TennorInfo tennorInfo = new TennorInfo();
                tennorInfo.days = (valdate - DateTimeEx.ServerTime.Date).Days;
                tennorInfo.valDate = valdate.ToString("yyyyMMdd");
                tennorInfo.tennor = tennor;

                listTennor.Add(tennorInfo);
            }
            // Sorting uses TennorInfo's own comparison. yDateAxis and the valueArray columns both
            // follow this order, so column yIndex always matches yDateAxis[yIndex].
            listTennor.Sort();
            arrayValue.yDateAxis = new Tennor[listTennor.Count];
            int nIndex = 0;

            foreach (TennorInfo tennorInfo in listTennor)
            {
                Tennor t = new Tennor();
                t.days = tennorInfo.days;
                t.name = tennorInfo.tennor;
                arrayValue.yDateAxis[nIndex] = t;
                nIndex++;
            }

            // Both rates stay 0 for every tenor when the surface short name is not cached.
            double rd = 0;
            double rf = 0;
            arrayValue.valueArray = new double[surfaceInput.xAxis.Length, arrayValue.yDateAxis.Length];
            int yIndex = 0;
            foreach (TennorInfo tennorInfo in listTennor)
            {

                if (this.dicVolsurface.ContainsT1(surfaceInput.shortName))
                {
                    Galvefen.Model.DX.DxVolsurface dx = this.dicVolsurface.GetT2(surfaceInput.shortName);
                    rf = GetInterestRate(dx.Ccy1depocurve, this.bDate, int.Parse(tennorInfo.valDate));
                    rd = GetInterestRate(dx.Ccy2depocurve, this.bDate, int.Parse(tennorInfo.valDate));
                }
                // The forward for this tenor comes from the spot and this tenor's rates between
                // bDate and its maturity.
                double fwdRate = MathExHelper.CalFwdRate(surfaceInput.S, rd, rf, this.bDate.ToString(), tennorInfo.valDate);

                double[] impliedVols = GetImpliedVol4C(surfaceInput.shortName, surfaceInput.pair, fwdRate, rd, rf, surfaceInput.dealDirection, surfaceInput.CallPutFlag, surfaceInput.interpolation, surfaceInput.xAxis, tennorInfo.days, surfaceInput.stickyRule);

                for (int xIndex = 0; xIndex < surfaceInput.xAxis.Length; xIndex++)
                {
                    // A failed point is logged and stored as 0, so the grid holds no NaN cells,
                    // but a 0 cell may mean a failed calculation.
                    if (double.IsNaN(impliedVols[xIndex]))
                    {
                        LogHelper.Warn(string.Format("[VolSurface] pair:{0} tennor:{1}  x:{2}  cal fail", surfaceInput.pair, tennorInfo.tennor, surfaceInput.xAxis[xIndex]));

                        impliedVols[xIndex] = 0;
                    }
                    arrayValue.valueArray[xIndex, yIndex] = impliedVols[xIndex];
                }
                yIndex++;
            }
            nReturn = 0;
            LogHelper.Info("getBatchImpliedVolSurface end ");
            return nReturn;
        }

        /// <summary>
        /// Core smile calculation shared by every entry point; it returns one vol per entry of xs
        /// for a target day count. An empty short name or pair, or a surface with no tenors,
        /// returns a zero-filled array of xs.Length after a warning, not NaN. Otherwise it gets the
        /// five smile vols at the target day, either from a tenor whose day count equals day or by
        /// time interpolation across all tenors. It then picks delta and ATM conventions and hands
        /// the smile to the chosen interpolator, which writes into impliedVols.
        /// </summary>
        double[] GetImpliedVol4C(string shortName, string pair, double fwdRate, double rd, double rf, DealDirection dealDirection, string callputFlag, InterpolationMethod interpolationMethod, double[] xs, int day, string stickyRule)
        {

            double[] impliedVols = new double[xs.Length];
            if (string.IsNullOrEmpty(shortName) || string.IsNullOrEmpty(pair))
            {
                LogHelper.Warn(string.Format("can't find surface data,pair:{0},surfaceShortname:{1}.", pair, shortName));
                return impliedVols;
            }
            // Year fraction on a 365-day basis; for example, 91 days gives about 0.249.
            double t = day / 365.0;
            List<String> listTenors = GetDateList(shortName);
            if (listTenors == null || listTenors.Count == 0)
            {
                LogHelper.Warn(string.Format("can't find surface data,pair:{0},surfaceShortname:{1}.", pair, shortName));
                return impliedVols;
            }

            BidirectionalMapping<string, int> dicTenor = new BidirectionalMapping<string, int>();
            List<int> listNewDays = new List<int>();
            foreach (string tenor in listTenors)
            {
                int d = GetDays(pair, tenor);

                // Several tenors can land on the same day count, so listNewDays keeps each count
                // once and, after sorting, serves as the ascending time axis for term_interp.
                if (!listNewDays.Contains(d)) listNewDays.Add(d);

                dicTenor.Add(tenor, d);
            }
            listNewDays.Sort();

            Convention convR = default(Convention);
            Convention convV = default(Convention);


            // Base conventions are spot delta under 366 days and forward delta from 366 days on,
            // with DNS ATM either way; for example, day 400 gives "Forward". convR keeps these
            // values, while convV may be changed below by the surface's convention rows.
            if (day < 366)
            {
                convR.AtmConv = "DNS";
                convR.DeltaConv = "Spot";
                convV.AtmConv = "DNS";
                convV.DeltaConv = "Spot";

            }
            else
            {
                convR.AtmConv = "DNS";
                convR.DeltaConv = "Forward";
                convV.AtmConv = "DNS";
                convV.DeltaConv = "Forward";
            }

            // Rows are applied in list order, so a later row can override an earlier one. "ATMF"
            // and "Forward" rows set convV outright, while "DNS" and "Spot" rows depend on a
            // tenor's day count. For example, a "DNS" row with Setconve "<" on a 30-day tenor
            // gives DNS at day 20 and ATMF at day 30; "<=" would keep DNS at day 30. Any other
            // Setconve leaves convV unchanged.
            if (this.dicVolsurfaceconv.ContainsT1(shortName))
            {
                List<Galvefen.Model.DX.DxVolsurfaceconv> listConv = this.dicVolsurfaceconv.GetT2(shortName);
                foreach (Galvefen.Model.DX.DxVolsurfaceconv vcItem in listConv)
                {
                    if ("ATMF".Equals(vcItem.Convtype))
                    {
                        convV.AtmConv = vcItem.Convtype;
                    }
                    else if ("Forward".Equals(vcItem.Convtype))
                    {
                        convV.DeltaConv = vcItem.Convtype;
                    }
                    else if (!string.IsNullOrEmpty(vcItem.Setconve) && !string.IsNullOrEmpty(vcItem.MaturityclassesShortname))
                    {
                        int d = GetDays(pair, vcItem.MaturityclassesShortname);
                        if ("DNS".Equals(vcItem.Convtype))
                        {
                            if ("<".Equals(vcItem.Setconve))
                            {
                                convV.AtmConv = day < d ? vcItem.Convtype : "ATMF";
                            }
                            else if ("<=".Equals(vcItem.Setconve))
                            {
                                convV.AtmConv = day <= d ? vcItem.Convtype : "ATMF";
                            }

                        }
                        else if ("Spot".Equals(vcItem.Convtype))
                        {
                            if ("<".Equals(vcItem.Setconve))
                            {
                                convV.DeltaConv = day < d ? vcItem.Convtype : "Forward";
                            }
                            else if ("<=".Equals(vcItem.Setconve))
                            {
                                convV.DeltaConv = day <= d ? vcItem.Convtype : "Forward";
                            }
                        }
                    }
                }
            }
            double Vatm = double.NaN;

            // Deltas paired position by position with the GetVs output: positive entries for the
            // call wings, 0.5 for the ATM slot at index 2, and negative entries for the put wings.
            double[] ds = new double[5] { 0.1, 0.25, 0.5, -0.25, -0.10 };
            double[] vs = new double[5];
            // An exact tenor hit uses that tenor's quotes directly, with dicTenor.GetT1 mapping
            // the day count back to a tenor name.
            if (listNewDays.Contains(day))
            {
                string tenor = dicTenor.GetT1(day);
                vs = this.GetVs(shortName, tenor, dealDirection, callputFlag);


            }
            else
            {
                // One row per distinct day count, in listNewDays order, holding that tenor's five
                // smile vols as input to term_interp.
                double[,] volDayArray = new double[listNewDays.Count, 5];

                for (int i = 0; i < listNewDays.Count; i++)
                {
                    string tenor = dicTenor.GetT1(listNewDays[i]);
                    double[] volItem = this.GetVs(shortName, tenor, dealDirection, callputFlag);


                    for (int j = 0; j < volItem.Length; j++)
                    {
                        volDayArray[i, j] = volItem[j];
                    }
                }

                DxVolsurface dx = this.dicVolsurface.GetT2(shortName);
                Galvefen.Foundation.Common.Option.VolSurface.VolSurface.strDateWeigth[] strDateArray = new Galvefen.Foundation.Common.Option.VolSurface.VolSurface.strDateWeigth[0];
                // By default weekdays weigh 1 and weekends and holidays weigh 0; the surface's own
                // factors replace these only when Applyweight is "Y".
                double dWeightWDay = 1;
                double dWeightWe = 0;
                double dWeightHday = 0;
                if ("Y".Equals(dx.Applyweight))
                {

                    // TryParse sets its out value to 0 on failure, so each default is restored
                    // explicitly; for example, a blank weekday factor still yields 1.
                    if (!double.TryParse(dx.Weekdayswf, out dWeightWDay)) dWeightWDay = 1;
                    if (!double.TryParse(dx.Weekendwf, out dWeightWe)) dWeightWe = 0;
                    if (!double.TryParse(dx.Holidaywf, out dWeightHday)) dWeightHday = 0;

                    List<Galvefen.Model.DX.DxVolsurfacewf> wfList = this.dicVolsurfacewf.GetT2(shortName);
                    if (wfList != null && wfList.Count > 0)
                    {
                        strDateArray = new Galvefen.Foundation.Common.Option.VolSurface.VolSurface.strDateWeigth[wfList.Count];
                        for (int i = 0; i < wfList.Count; i++)
                        {
                            int n;
                            // An unparsable date or factor leaves that field at its default rather
                            // than skipping the entry.
                            if (int.TryParse(wfList[i].Maturitydate, out n)) strDateArray[i].nDate = n;
                            double d;
                            if (double.TryParse(wfList[i].Weightfactor, out d)) strDateArray[i].dWeight = d;
                        }

                    }

                }

                double[,] volC = new double[1, 5];
                // Interpolates the five smile vols across the tenor day counts to the single
                // target day, applying the day weights and dated factors, and writes the result
                // into the one-row volC.
                Galvefen.Foundation.Common.Option.VolSurface.VolSurface.term_interp(pair, this.bDate, listNewDays.ToArray(), volDayArray, new int[1] { day }, dWeightWDay, dWeightWe, dWeightHday, strDateArray, volC);

                for (int j = 0; j < vs.Length; j++)
                {
                    vs[j] = volC[0, j];
                }
            }




            // The ATM vol is the middle smile point, and only the cubic spline path uses it.
            if (vs.Length == 5)
            {
                Vatm = vs[2];
            }

            // Any code not listed passes through unchanged to the interpolator.
            switch (stickyRule)
            {
                case "D": //sticky delta
                    stickyRule = "Delta";
                    break;
                case "S": // sticky strike
                    stickyRule = "Strike";
                    break;
                case "A": // moneyness
                    stickyRule = "MONEYNESS";
                    break;
                case "C":
                    stickyRule = "CallD";
                    break;
                case "P":
                    stickyRule = "PutD";
                    break;
            }


            // Vanna-Volga uses only convR and ignores Vatm, convV and the sticky rule. An
            // interpolation value matching neither case leaves impliedVols at zero.
            switch (interpolationMethod)
            {
                case InterpolationMethod.VannaVolga:
                    Galvefen.Foundation.Common.Option.VolSurface.VolSurface.smile_interp_vv(fwdRate, rd, rf, t, ds, ds.Length, vs, vs.Length, xs, xs.Length, convR, impliedVols);
                    break;
                case InterpolationMethod.CubicSpline:
                    Galvefen.Foundation.Common.Option.VolSurface.VolSurface.smile_interp_cs(fwdRate, rd, rf, t, ds, ds.Length, vs, vs.Length, Vatm, xs, xs.Length, stickyRule, convR, convV, impliedVols);
                    break;
            }

            // Every call logs its inputs, conventions, the five smile points and the results at
            // Info level; the logged stickyRule is the mapped name.
            var sb = new StringBuilder();
            sb.AppendLine("GetImpliedVolNew  Params");
            sb.AppendLine("{");
            sb.AppendFormat("  Surface       {0}", shortName).AppendLine();
            sb.AppendFormat("  pair          {0}", pair).AppendLine();
            sb.AppendFormat("  Fwd rate      {0}", fwdRate).AppendLine();
            sb.AppendFormat("  ccy2 rate(rd) {0}", rd).AppendLine();
            sb.AppendFormat("  ccy1 rate(rf) {0}", rf).AppendLine();
            sb.AppendFormat("  dealDirection {0}", dealDirection).AppendLine();
            sb.AppendFormat("  callputFlag   {0}", callputFlag).AppendLine();
            sb.AppendFormat("  interpolation {0}", interpolationMethod).AppendLine();
            sb.AppendFormat("  day           {0}", day).AppendLine();
            sb.AppendFormat("  stickyRule    {0}", stickyRule).AppendLine();
            sb.AppendFormat("  Vatm          {0}", Vatm).AppendLine();
            sb.AppendFormat("  AtmConv S     {0}", convR.AtmConv).AppendLine();
            sb.AppendFormat("  DeltaConv S   {0}", convR.DeltaConv).AppendLine();
            sb.AppendFormat("  AtmConv T     {0}", convV.AtmConv).AppendLine();
            sb.AppendFormat("  DeltaConv T   {0}", convV.DeltaConv).AppendLine();
            sb.AppendLine("  Sample");
            sb.AppendLine("    ds      vs");
            if (ds != null && vs != null)
            {
                for (int i = 0; i < ds.Length; i++)
                {
                    sb.AppendFormat("    {0:N8}    {1:N8}", ds[i], vs[i]).AppendLine();
                }
            }

            sb.AppendLine("}").AppendLine("result").AppendLine("{");
            sb.AppendLine("    X       Y");
            if (impliedVols != null)
            {
                for (int i = 0; i < xs.Length; i++)
                {
                    sb.AppendFormat("    {0:N8}    {1:N8}", xs[i], impliedVols[i]).AppendLine();
                }
            }

            sb.AppendLine("}");
            LogHelper.Info(sb.ToString());
            return impliedVols;
        }


        /// <summary>
        /// Days from the server's current date to the tenor maturity rolled from bDate. The grid
        /// builders measure their tenor days the same way, so their day values hit a pillar
        /// exactly.
        /// </summary>
        private int GetDays(string pair, string tenor)
        {
            DateTime valdate = Calender.AdvanceDateSimple(pair, this.bDate, tenor, 1);

            return (valdate - DateTimeEx.ServerTime.Date).Days;

        }




        /// <summary>
        /// Turns ATM, 25-delta and 10-delta risk reversal and butterfly quotes into five vols
        /// ordered 10 call, 25 call, ATM, 25 put, 10 put. For example, ATM 10, BF25 0.5 and RR25 1
        /// give a 25 call of 11 and a 25 put of 10.
        /// </summary>
        double[] GetVs(string shortName, string tenor, DealDirection dealDirection, string callputFlag)
        {
            double atm = GetSigmaParams4C(shortName, tenor, dealDirection, callputFlag, OptionPriceTerm.ATM);
            double rr25 = GetSigmaParams4C(shortName, tenor, dealDirection, callputFlag, OptionPriceTerm.RR25);
            double bf25 = GetSigmaParams4C(shortName, tenor, dealDirection, callputFlag, OptionPriceTerm.BF25);

            double rr10 = GetSigmaParams4C(shortName, tenor, dealDirection, callputFlag, OptionPriceTerm.RR10);
            double bf10 = GetSigmaParams4C(shortName, tenor, dealDirection, callputFlag, OptionPriceTerm.BF10);
            double p25_call = atm + bf25 + rr25 / 2;
            double p25_put = atm + bf25 - rr25 / 2;
            double p10_call = atm + bf10 + rr10 / 2;
            double p10_put = atm + bf10 - rr10 / 2;

            return new double[] { p10_call, p25_call, atm, p25_put, p10_put };
        }



        public override int GetMinMaxStrikePrice(string shortName, string pair, double S, out double minK, out double maxK)
        {
            // The public form prices off mid quotes with an empty call/put flag.
            return GetMinMaxStrikePrice(shortName, pair, S, DealDirection.Mid, "", out minK, out maxK);
        }

        /// <summary>
        /// Derives strike bounds from the shortest tenor's 10-delta wings: the put wing vol feeds
        /// minK and the call wing vol feeds maxK. Returns -1 with both bounds NaN when the surface
        /// has no tenors. An exception is logged as a warning and also returns -1.
        /// </summary>
        int GetMinMaxStrikePrice(string shortName, string pair, double S, DealDirection dealDirection, string callputFlag, out double minK, out double maxK)
        {
            int nRet = -1;

            maxK = double.NaN;
            minK = double.NaN;


            List<String> listTenors = GetDateList(shortName);

            BidirectionalMapping<string, int> dicTenor = new BidirectionalMapping<string, int>();
            foreach (string tenor in listTenors)
            {
                DateTime valdate = Calender.AdvanceDateSimple(pair, this.bDate, tenor, 1);

                int d = (valdate - DateTimeEx.ServerTime.Date).Days;

                dicTenor.Add(tenor, d);
            }

            if (dicTenor.Count > 0)
            {
                try
                {
                    int minDays = dicTenor.GetAllT2().Min();
                    string minTenor = dicTenor.GetT1(minDays);

                    double atm = GetSigmaParams4C(shortName, minTenor, dealDirection, callputFlag, OptionPriceTerm.ATM);
                    double rr10 = GetSigmaParams4C(shortName, minTenor, dealDirection, callputFlag, OptionPriceTerm.RR10);
                    double bf10 = GetSigmaParams4C(shortName, minTenor, dealDirection, callputFlag, OptionPriceTerm.BF10);

                    double p10_call = atm + bf10 + rr10 / 2;
                    double p10_put = atm + bf10 - rr10 / 2;

                    if (double.IsNaN(S))
                    {
                        S = GetSpotRate(pair, dealDirection, callputFlag);
                    }

                    // Rates stay 0 when the surface is not cached; otherwise both are read at the
                    // shortest tenor's maturity, given as a yyyyMMdd integer.
                    double rd = 0;
                    double rf = 0;
                    if (this.dicVolsurface.ContainsT1(shortName))
                    {
                        Galvefen.Model.DX.DxVolsurface dx = this.dicVolsurface.GetT2(shortName);

                        int calDate = Convert.ToInt32(Calender.AdvanceDateSimple(pair, this.bDate, minTenor, 1).ToString("yyyyMMdd"));

                        rf = GetInterestRate(dx.Ccy1depocurve, bDate, calDate);
                        rd = GetInterestRate(dx.Ccy2depocurve, bDate, calDate);
                    }

                    // Time to the shortest tenor in years, from its day count.
                    double t = DateExHelper.Days2Year(minDays);

                    minK = MathExHelper.CalStrikeByDelta(-1, S, -0.1, rd, rf, p10_put, t);
                    maxK = MathExHelper.CalStrikeByDelta(1, S, 0.1, rd, rf, p10_call, t);
                    nRet = 0;
                }
                catch (Exception ex)
                {
                    LogHelper.Warn("GetMinMaxStrikePrice failed: " + ex.Message);
                }
            }
            return nRet;

        }

        /// <summary>
        /// Builds per-tenor output rows from the data carried in surfaceInput. It resets bDate to
        /// the server's current date and passes the surface, rates, conventions, implied and manual
        /// data and weight factors to InputView under the surface short name before any tenor is
        /// read. Returns an empty list when the input, its surface or its pair is missing, when the
        /// spot is NaN, when Vanna-Volga is paired with a sticky rule other than "S", or when there
        /// are fewer than three tenors.
        /// </summary>
        public override List<VolSurfOut> GetSurface(VolSurfIn surfaceInput)
        {
            List<VolSurfOut> list = new List<VolSurfOut>();
            LogHelper.Info("GetSurface begin ");
            this.bDate = int.Parse(DateTimeEx.ServerTime.ToString("yyyyMMdd"));
            if (surfaceInput == null || surfaceInput.DxVolsurface == null || string.IsNullOrEmpty(surfaceInput.DxVolsurface.Pair) || double.IsNaN(surfaceInput.SpotRate))
            {
                return list;
            }
            VolsurfaceParams p = new VolsurfaceParams();
            p.VolatilitiesRates = surfaceInput.RatesList;
            p.Volsurface = new List<DxVolsurface>() { surfaceInput.DxVolsurface };
            p.VolsurfaceConvs = surfaceInput.ConvList;
            p.VolsurfaceImpliedvs = surfaceInput.ImpliedvList;
            p.VolsurfaceManualdatas = surfaceInput.ManualDataList;
            p.VolsurfaceWfs = surfaceInput.WfList;
            this.InputView(surfaceInput.DxVolsurface.VolsurfaceShortname, p);


            Brivalin.DX.Common.Option.Model.InterpolationMethod interpolationMethod = Brivalin.DX.Common.Option.Model.InterpolationMethod.CubicSpline;
            // Both "S" and any unknown value keep the initial cubic spline choice.
            switch (surfaceInput.DxVolsurface.Smileinterpolation)
            {
                case "V":
                    interpolationMethod = Brivalin.DX.Common.Option.Model.InterpolationMethod.VannaVolga;
                    break;
                case "S":
                    interpolationMethod = Brivalin.DX.Common.Option.Model.InterpolationMethod.CubicSpline;
                    break;

            }
            if (interpolationMethod.Equals(Brivalin.DX.Common.Option.Model.InterpolationMethod.VannaVolga))
            {
                if (!"S".Equals(surfaceInput.StickyRule))
                {
                    LogHelper.Info("[VolSurface] only support stickRule S");
                    return list;
                }


            }
            List<string> Tennors = GetDateList(surfaceInput.DxVolsurface.VolsurfaceShortname);
            if (Tennors.Count < 3)
            {
                LogHelper.Info("[VolSurface] complete tennor must large than 2");
                return list;
            }
            List<TennorInfo> listTennor = new List<TennorInfo>();
            foreach (string tennor in Tennors)
            {
                DateTime valdate = Calender.AdvanceDateSimple(surfaceInput.DxVolsurface.Pair, this.bDate, tennor, 1);

                TennorInfo tennorInfo = new TennorInfo();
                tennorInfo.days = (valdate - DateTimeEx.ServerTime.Date).Days;
                tennorInfo.valDate = valdate.ToString("yyyyMMdd");
                tennorInfo.tennor = tennor;

                listTennor.Add(tennorInfo);
            }
            listTennor.Sort();
            foreach (TennorInfo tennorInfo in listTennor)
            {
                // The row joins the list before its values exist, and zValues is filled in place
                // afterwards.
                VolSurfOut surfaceOut = new VolSurfOut();
                surfaceOut.Tenor = tennorInfo.tennor;
                surfaceOut.Days = tennorInfo.days;
                surfaceOut.Maturity = tennorInfo.valDate;
                surfaceOut.xAxis = surfaceInput.xAxis;
                surfaceOut.zValues = new string[surfaceInput.xAxis.Length];
                list.Add(surfaceOut);

                DxVolsurface dx = surfaceInput.DxVolsurface;
                // Rates are read straight from the input surface's deposit curves, so no cache
                // miss can leave them at 0 here.
                double rf = GetInterestRate(dx.Ccy1depocurve, this.bDate, int.Parse(tennorInfo.valDate));
                double rd = GetInterestRate(dx.Ccy2depocurve, this.bDate, int.Parse(tennorInfo.valDate));
                double fwdRate = MathExHelper.CalFwdRate(surfaceInput.SpotRate, rd, rf, this.bDate.ToString(), tennorInfo.valDate);

                double[] impliedVols = GetImpliedVol4C(dx.VolsurfaceShortname, dx.Pair, fwdRate, rd, rf, surfaceInput.DealDirection, surfaceInput.CallPutFlag, interpolationMethod, surfaceInput.xAxis, tennorInfo.days, surfaceInput.StickyRule);

                for (int index = 0; index < surfaceInput.xAxis.Length; index++)
                {
                    if (double.IsNaN(impliedVols[index]))
                    {
                        LogHelper.Warn(string.Format("[VolSurface] pair:{0} tennor:{1}  x:{2}  cal fail", surfaceInput.DxVolsurface.Pair, tennorInfo.tennor, surfaceInput.xAxis[index]));

                        // Failed points are logged and reported as the string "0".
                        impliedVols[index] = 0;
                    }

                    surfaceOut.zValues[index] = impliedVols[index].ToString();

                }
            }
            LogHelper.Info("GetSurface end ");
            return list;
        }



        /// <summary>
        /// Rebuilds the shared dicVolTenordate map from every tenor GetAllDateList returns for the
        /// surface, rolling each maturity from bDate as yyyyMMdd. It returns that same field
        /// instance, so a later call clears the map an earlier caller is holding.
        /// </summary>
        public override BidirectionalMapping<string, FuncOut> GetSurfaceTennorDate(DxVolsurface Volsurface)
        {
            this.dicVolTenordate.Clear();
            foreach (string tenor in GetAllDateList(Volsurface.VolsurfaceShortname))
            {
                DateTime valdate = Calender.AdvanceDateSimple(Volsurface.Pair, this.bDate, tenor, 1);
                this.dicVolTenordate.Add(tenor, new FuncOut { Tenor = tenor, Maturity = valdate.ToString("yyyyMMdd") });
            }
            return this.dicVolTenordate;
        }
    }
}
