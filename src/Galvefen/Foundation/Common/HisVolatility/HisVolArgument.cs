using System.Collections.Generic;

namespace Galvefen.Foundation.Common.HisVolatility
{
    public enum HisVolMethod
    {
        None,
        Close,
        EWMA
    }

    /// <summary>
    /// A price of the future on a date (yyyyMMdd).
    /// </summary>
    public class HisRate
    {
        public string Date { get; set; }
        public double Rate { get; set; }
    }

    public class HisVolArgument
    {
        public string FuturesCodeShortname { get; set; }
        /// <summary>
        /// Latest price; NaN: the latest price held for the code.
        /// </summary>
        public double FuturesNewPrice { get; set; } = double.NaN;
        /// <summary>
        /// Window lengths in calendar days.
        /// </summary>
        public int[] VolDays { get; set; }
        /// <summary>
        /// How many of the most recent end dates to compute.
        /// </summary>
        public int CalcCount { get; set; }
        public HisVolMethod Method { get; set; }
        public double Lambda { get; set; } = double.NaN;
        public double AnnualFactor { get; set; } = double.NaN;
        /// <summary>
        /// Prices, newest first.
        /// </summary>
        public List<HisRate> Rates { get; set; }
        /// <summary>
        /// [window, end date]: the first date of the window.
        /// </summary>
        public string[,] VolStartRateDates { get; set; }
    }

    public class HisVolResult
    {
        /// <summary>
        /// One item a window, in the order of the argument's VolDays.
        /// </summary>
        public VolItem[] VolResult { get; set; }

        public class VolItem
        {
            /// <summary>
            /// One annualised vol per end date, newest first.
            /// </summary>
            public double[] Vol { get; set; }
        }
    }

    public interface IHisVolEngine
    {
        HisVolResult CalHisVol(HisVolArgument arg);
    }
}
