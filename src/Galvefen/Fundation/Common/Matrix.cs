/*
 * Wraps a fixed-size two-dimensional double array behind a row, column indexer; Swaption keeps one
 * per strike offset.
 */
namespace Galvefen.Fundation.Common
{
    /// <summary>
    /// 二维数组（行 x 列）
    /// </summary>
    public class Matrix
    {
        private double[,] data;

        public Matrix(int rows, int cols)
        {
            data = new double[rows, cols];
        }

        public double this[int row, int col]
        {
            get { return data[row, col]; }
            set { data[row, col] = value; }
        }
    }
}
