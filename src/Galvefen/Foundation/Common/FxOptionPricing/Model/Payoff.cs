/*
 * Payoff-chart request and result: PayoffPo names the structure's legs, the dates and the spot
 * range, and each Leg mirrors most pricing fields of FxArguments. PayoffResult holds the profit
 * values as a date-by-spot grid, and PayoffCurve holds one line of x and y values.
 */
using System.Collections.Generic;

namespace Galvefen.Foundation.Common.FxOptionPricing.Model
{
    /// <summary>
    /// Payoff request: legs of a structure, the dates to draw and the spot range (NaN: around the strikes).
    /// </summary>
    public class PayoffPo
    {
        /// <summary>Points on the spot axis.</summary>
        public const int XNum = 101;

        public string Pair { get; set; }
        /// <summary>BankClient name; "ClientBank" turns the values round.</summary>
        public string BankClient { get; set; }
        /// <summary>
        /// ExpectDates has no initialiser and stays null unless set; Legs starts empty.
        /// </summary>
        public string[] ExpectDates { get; set; }
        public double minX { get; set; } = double.NaN;
        public double maxX { get; set; } = double.NaN;
        public List<Leg> Legs { get; set; } = new List<Leg>();
    }

    public class Leg
    {
        public string LegNum { get; set; }
        public string TradeDate { get; set; }
        public string ExpireDate { get; set; }
        public string CallPutFlag { get; set; }
        /// <summary>
        /// Leg has no T, Type string or quanto members, and its option side is CallPutFlag text
        /// rather than the CallPut enum.
        /// </summary>
        public double S { get; set; } = double.NaN;
        public double F { get; set; } = double.NaN;
        public double K { get; set; } = double.NaN;
        public double V { get; set; } = double.NaN;
        public double rd { get; set; } = double.NaN;
        public double rf { get; set; } = double.NaN;
        public double Points { get; set; } = double.NaN;
        public double NotionalAmount { get; set; } = double.NaN;
        public string NCcy { get; set; }
        /// <summary>
        /// Unset enums take their 0 value: Buy, Vanilla, European, FX, BlackScholes and Up.
        /// </summary>
        public DealDirection DealDirection { get; set; }
        public OptionType OptionType { get; set; }
        public ExType ExType { get; set; }
        public DealType DealType { get; set; }
        public PricingModel PricingModel { get; set; }
        public string SurfaceShortname { get; set; }
        public double H { get; set; } = double.NaN;
        public double L { get; set; } = double.NaN;
        public double Rebate { get; set; }
        public double RebateL { get; set; }
        public BarrierDirection HDirection { get; set; }
        public BarrierDirection LDirection { get; set; }
        public string StartWindow { get; set; }
        public string EndWindow { get; set; }
        public string Payment { get; set; }
        public string CommodityCcy { get; set; }
        public string FuturesCodeShortname { get; set; }
    }

    /// <summary>
    /// ValueArray[date, x]: profit of the structure at each date of DateAxis and spot of XAxis.
    /// </summary>
    public class PayoffResult
    {
        public string[] DateAxis { get; set; }
        public double[] XAxis { get; set; }
        /// <summary>
        /// A rectangular array: every date row has the same length, unlike a jagged array.
        /// </summary>
        public double[,] ValueArray { get; set; }
    }

    public class PayoffCurve
    {
        /// <summary>
        /// XAxis and YValues are separate arrays, both null unless assigned.
        /// </summary>
        public string Date { get; set; }
        public double[] XAxis { get; set; }
        public double[] YValues { get; set; }
    }
}
