/*
 * VolSurfOut holds one computed row of a surface: strikes on xAxis and vol values as text in
 * zValues, labelled with tenor, day count and maturity.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.VolSurface
{
    public class VolSurfOut : IComparer<VolSurfOut>
    {
        public double[] xAxis;
        public string[] zValues;

        public string Tenor { get; set; }

        public int Days { get; set; }

        public string Maturity { get; set; }

        public int MaturityOrder { get; set; }

        /// <summary>
        /// Null sorts first, then rows sort by Days ascending, with ties broken by MaturityOrder.
        /// For example, Days 30 and 30 with orders 2 and 1 returns 1, so the second row sorts
        /// first.
        /// </summary>
        public int Compare(VolSurfOut x, VolSurfOut y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            int result = x.Days.CompareTo(y.Days);
            if (result > 0)
                return 1;
            if (result < 0)
                return -1;
            if (x.MaturityOrder > y.MaturityOrder)
                return 1;
            if (x.MaturityOrder < y.MaturityOrder)
                return -1;
            return 0;
        }
    }
}
