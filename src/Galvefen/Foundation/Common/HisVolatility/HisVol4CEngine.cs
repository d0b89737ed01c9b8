using System;
using System.Collections.Generic;

namespace Galvefen.Foundation.Common.HisVolatility
{
    /// <summary>
    /// Historical volatility of the log returns of the prices in each window, annualised by sqrt(AnnualFactor).
    /// </summary>
    public class HisVol4CEngine : IHisVolEngine
    {
        public HisVolResult CalHisVol(HisVolArgument arg)
        {
            int windows = arg.VolStartRateDates.GetLength(0);
            int ends = arg.VolStartRateDates.GetLength(1);
            HisVolResult result = new HisVolResult() { VolResult = new HisVolResult.VolItem[windows] };
            for (int i = 0; i < windows; i++)
            {
                HisVolResult.VolItem item = new HisVolResult.VolItem() { Vol = new double[ends] };
                for (int j = 0; j < ends; j++)
                {
                    item.Vol[j] = CalVol(arg, j, arg.VolStartRateDates[i, j]);
                }
                result.VolResult[i] = item;
            }
            return result;
        }

        /// <summary>
        /// Vol of the returns between Rates[j] and the oldest price not before startDate.
        /// </summary>
        private double CalVol(HisVolArgument arg, int j, string startDate)
        {
            if (string.IsNullOrEmpty(startDate))
                return double.NaN;
            List<double> returns = new List<double>();//newest first
            for (int k = j; k + 1 < arg.Rates.Count && string.CompareOrdinal(arg.Rates[k + 1].Date, startDate) >= 0; k++)
            {
                returns.Add(Math.Log(arg.Rates[k].Rate / arg.Rates[k + 1].Rate));
            }

            double variance;
            if (arg.Method == HisVolMethod.EWMA)
            {
                //RiskMetrics: zero mean, weight lambda^k on the k-th newest squared return, weights normalised
                if (returns.Count < 1)
                    return double.NaN;
                double sum = 0, weights = 0, w = 1;
                foreach (double r in returns)
                {
                    sum += w * r * r;
                    weights += w;
                    w *= arg.Lambda;
                }
                variance = sum / weights;
            }
            else
            {
                //close-to-close: sample variance of the returns
                if (returns.Count < 2)
                    return double.NaN;
                double mean = 0;
                foreach (double r in returns)
                    mean += r;
                mean /= returns.Count;
                double sum = 0;
                foreach (double r in returns)
                    sum += (r - mean) * (r - mean);
                variance = sum / (returns.Count - 1);
            }
            return Math.Sqrt(variance * arg.AnnualFactor);
        }
    }
}
