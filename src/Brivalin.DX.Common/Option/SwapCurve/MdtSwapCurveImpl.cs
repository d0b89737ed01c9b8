/*
 * Builds swap points for requested maturities from quoted tenors with the injected calendar: each
 * tenor is dated from today for the curve's pair, the bid or ask quote is taken per the curve
 * side, and each parsable maturity is interpolated between two neighbouring tenor points.
 */
#region Using

using Brivalin.Common;
using Brivalin.Common.Calender;
using Galvefen.Foundation.Utils;
using Galvefen.Model.DX;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using

namespace Brivalin.DX.Common.Option.SwapCurve
{
    /// <summary>
    /// MdtSwapCurveImpl
    /// </summary>
    public class MdtSwapCurveImpl : BaseSwapCurve
    {
        /// <summary>
        /// ICalender
        /// </summary>
        public ICalender ICalender { get; set; }


        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="swapcurve"></param>
        /// <param name="inputs"></param>
        /// <param name="maturities"></param>
        /// <returns></returns>
        public override List<SwapDataOut> GetData(DxSwapcurve swapcurve, List<SwapDataIn> inputs, string[] maturities)
        {
            var result = new List<SwapDataOut>();
            try
            {
                int[] days = new int[inputs.Count];
                decimal[] pts = new decimal[inputs.Count];

                int currentDate = int.Parse(DateTimeEx.ServerTime.ToString("yyyyMMdd"));
                // IsBid, inherited from BaseSwapCurve, decides whether Bid or Ask quotes form the
                // curve.
                var isBid = IsBid(swapcurve.Curveside);
                for (int i = 0; i < inputs.Count; i++)
                {
                    var input = inputs[i];
                    try
                    {
                        DateTime d = ICalender.AdvanceDateSimple(swapcurve.Pair, currentDate, input.Tenor, 1);
                        // Day counts subtract the full server time, time of day included, and
                        // .Days truncates, so a date 9.5 days away counts as 9.
                        days[i] = (d - DateTimeEx.ServerTime).Days;
                        if (isBid)
                        {
                            pts[i] = input.Bid;
                        }
                        else
                        {
                            pts[i] = input.Ask;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        days[i] = int.MinValue;   // a tenor the calendar cannot date is no point of the curve
                    }
                }
                // pts is filtered before days because its mask reads days by index; reversing the
                // two lines would misalign quotes and dates.
                pts = pts.Where((p, k) => days[k] != int.MinValue).ToArray();
                days = days.Where(d => d != int.MinValue).ToArray();

                // Fewer than two usable tenors give an empty result, since interpolation needs a
                // pair.
                if (days.Length < 2) return result;

                for (int i = 0; i < maturities.Length; i++)
                {
                    DateTime dtMaturitiy;
                    // Unparsable maturities are skipped, so the output can be shorter than
                    // maturities; each entry carries its own Maturity.
                    if (DateExHelper.TryParseExact(maturities[i], out dtMaturitiy))
                    {
                        SwapDataOut dataOut = new SwapDataOut();
                        dataOut.Maturity = maturities[i];

                        int day = (dtMaturitiy - DateTimeEx.ServerTime).Days;
                        int point1Idx = day.Match(days);
                        // Index capped at Length - 2 so point1Idx + 1 stays inside days and pts.
                        if (point1Idx > days.Length - 2) point1Idx = days.Length - 2;

                        double pt = 0;
                        switch (swapcurve.Interpolationmethod)
                        {
                            // "Logarithmic" and "O" both select log interpolation; every other
                            // method is linear.
                            case "Logarithmic":
                            case "O":
                                pt = day.LogarithmicInterpolation(days[point1Idx], days[point1Idx + 1], (double)pts[point1Idx], (double)pts[point1Idx + 1]);
                                break;

                            default:
                                pt = day.LinearInterpolation(days[point1Idx], days[point1Idx + 1], (double)pts[point1Idx], (double)pts[point1Idx + 1]);
                                break;
                        }
                        dataOut.Points = (decimal)pt;
                        result.Add(dataOut);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-tenor catch is logged and whatever entries were
                // built so far are returned.
                LogHelper.Error(ex);
            }
            return result;

        }
    }
}
