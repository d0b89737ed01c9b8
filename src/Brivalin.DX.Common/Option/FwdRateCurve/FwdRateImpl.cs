/*
 * Keeps named forward-rate curves in memory and interpolates a rate for any date. FwdRateSet
 * validates a curve and converts its dated points into day offsets from the day it was set,
 * replacing any curve with the same Shortname; GetFwdRate turns a valuation date into the same
 * kind of offset and interpolates between two neighbouring points, logarithmically or linearly;
 * Clear drops all curves.
 */
using Galvefen.Foundation.Utils;
using Brivalin.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Option.FwdRateCurve
{
    /// <summary>
    /// FwdRateImpl
    /// </summary>
    public class FwdRateImpl : IFwdRate
    {
        /// <summary>
        /// Curves keyed by Shortname; a later set with the same name replaces the earlier one.
        /// </summary>
        private Dictionary<string, FwdModel> dic = new Dictionary<string, FwdModel>();
        /// <summary>
        /// FwdRateSet
        /// </summary>
        /// <param name="fwdPo"></param>
        /// <returns></returns>
        public int FwdRateSet(FwdPo fwdPo)
        {
            // Returns -1 and leaves the stored curves untouched unless there is a name, an
            // interpolation method, at least two points and every point date parses; two points
            // are the minimum because interpolation always reads a pair.
            if (fwdPo == null || string.IsNullOrEmpty(fwdPo.Shortname) || string.IsNullOrEmpty(fwdPo.InterpolationMethod) || fwdPo.FwdRateIns == null || fwdPo.FwdRateIns.Length < 2
                || fwdPo.FwdRateIns.Any(o => !DateExHelper.TryParseExact(o.Date, out DateTime _)))
                return -1;


            if (dic.ContainsKey(fwdPo.Shortname)) dic.Remove(fwdPo.Shortname);

            FwdModel fwdModel = ConvertTo(fwdPo);
            dic.Add(fwdPo.Shortname, fwdModel);

            return 1;
        }

        private FwdModel ConvertTo(FwdPo fwdPo)
        {
            FwdModel model = new FwdModel();
            // Offsets are measured from the day of the set, so a curve set yesterday and queried
            // today is still read relative to yesterday's BaseDate.
            model.BaseDate = DateTime.Today;
            model.Shortname = fwdPo.Shortname;
            model.InterpolationMethod = fwdPo.InterpolationMethod;

            // Points are sorted by their Date text, and the sorted array replaces the caller's
            // FwdRateIns.
            fwdPo.FwdRateIns = fwdPo.FwdRateIns.OrderBy(o => o.Date).ToArray();
            model.Days = new int[fwdPo.FwdRateIns.Length];
            model.Rates = new double[fwdPo.FwdRateIns.Length];
            DateTime dateTime;
            for (int i = 0; i < fwdPo.FwdRateIns.Length; i++)
            {
                if (DateExHelper.TryParseExact(fwdPo.FwdRateIns[i].Date, out dateTime))
                {
                    // A point dated ten days after today is stored as day 10, with its rate at the
                    // same index.
                    model.Days[i] = (dateTime - DateTime.Today).Days;
                    model.Rates[i] = fwdPo.FwdRateIns[i].Rate;
                }
            }

            return model;
        }

        private class FwdModel
        {
            public string Shortname { get; set; }
            public DateTime BaseDate { get; set; }
            public string InterpolationMethod { get; set; }
            public double[] Rates { get; set; }
            public int[] Days { get; set; }
        }

        /// <summary>
        /// GetFwdRate
        /// </summary>
        /// <param name="shortname"></param>
        /// <param name="valDate"></param>
        /// <returns></returns>
        public double GetFwdRate(string shortname, string valDate)
        {
            // NaN is the result for an empty or unknown shortname or an unparsable valDate.
            double forwardRate = double.NaN;
            DateTime dt;

            if (!string.IsNullOrEmpty(shortname) && dic.ContainsKey(shortname) &&
                DateExHelper.TryParseExact(valDate, out dt))
            {
                FwdModel model = dic[shortname];

                int day = (dt - model.BaseDate).Days;
                int point1Idx = day.Match(model.Days);
                // Whatever index Match returns is capped at Length - 2 so point1Idx + 1 stays
                // valid; with five points an index of 4 becomes 3 and the last two points are
                // used.
                if (point1Idx > model.Days.Length - 2) point1Idx = model.Days.Length - 2;

                switch (model.InterpolationMethod)
                {
                    // Only the exact text "Logarithmic" selects log interpolation; any other
                    // method, including unknown ones, falls to linear.
                    case "Logarithmic":
                        forwardRate = day.LogarithmicInterpolation(model.Days[point1Idx], model.Days[point1Idx + 1], model.Rates[point1Idx], model.Rates[point1Idx + 1]);
                        break;

                    default:
                        forwardRate = day.LinearInterpolation(model.Days[point1Idx], model.Days[point1Idx + 1], model.Rates[point1Idx], model.Rates[point1Idx + 1]);
                        break;
                }
            }

            return forwardRate;
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            dic.Clear();
        }
    }


    /// <summary>
    /// FwdRateIn
    /// </summary>
    public class FwdRateIn
    {
        /// <summary>
        /// Date
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Rate
        /// </summary>
        public double Rate { get; set; }
    }

    /// <summary>
    /// FwdPo
    /// </summary>
    public class FwdPo
    {
        /// <summary>
        /// Shortname
        /// </summary>
        public string Shortname { get; set; }

        /// <summary>
        /// InterpolationMethod 插值方式
        /// </summary>
        public string InterpolationMethod { get; set; }

        /// <summary>
        /// FwdRateIns
        /// </summary>
        public FwdRateIn[] FwdRateIns { get; set; }

    }
}
