using System;

namespace Galvefen.Foundation.Utils
{
    public static class IntExtensions
    {
        /// <summary>
        /// Index of the last of the ascending xs not above x (0 when x is below them all).
        /// </summary>
        public static int Match(this int x, int[] xs)
        {
            return MathExHelper.Match(x, Array.ConvertAll(xs, v => (double)v));
        }

        /// <summary>
        /// y at x on the straight line through (x1, y1) and (x2, y2).
        /// </summary>
        public static double LinearInterpolation(this int x, int x1, int x2, double y1, double y2)
        {
            // The division is done in double, so x2 == x1 gives infinity or NaN rather than
            // throwing. Example: x=5 on (0,1)-(10,3) gives 2.
            return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }

        /// <summary>
        /// y at x with ln(y) linear in x through (x1, y1) and (x2, y2): y1 * (y2 / y1)^((x - x1) / (x2 - x1)).
        /// </summary>
        public static double LogarithmicInterpolation(this int x, int x1, int x2, double y1, double y2)
        {
            // The double cast keeps the exponent fractional; integer division would make it 0
            // between x1 and x2. Example: x=5 on (0,1)-(10,4) gives 4^0.5 = 2.
            return y1 * Math.Pow(y2 / y1, (x - x1) / (double)(x2 - x1));
        }
    }
}
