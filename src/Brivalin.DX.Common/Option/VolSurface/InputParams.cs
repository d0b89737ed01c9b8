/*
 * Plain data carriers for the surface calculations. ArrayVolatility pairs a tenor axis with a
 * two-dimensional value grid for batch results. VolSurfaceInput describes a batch implied-vol
 * request. VolSurfIn bundles a surface header with its related row lists, side and flag for
 * GetSurface.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Model.DX;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.VolSurface
{
    public class Tennor
    {
        public string name;
        public int days;
    }

    public class ArrayVolatility
    {
        public Tennor[] yDateAxis;
        public double[,] valueArray;
    }

    public class VolSurfaceInput
    {
        public string shortName;
        public string pair;
        public double S;
        public DealDirection dealDirection;
        public string CallPutFlag;
        public Model.InterpolationMethod interpolation;
        public string stickyRule;
        public double[] xAxis;
    }

    public class VolSurfIn
    {
        public DxVolsurface DxVolsurface { get; set; }
        public List<DxVolsurfacemanualdata> ManualDataList { get; set; }
        public List<DxVolsurfaceconv> ConvList { get; set; }
        public List<DxVolsurfaceimpliedv> ImpliedvList { get; set; }
        public List<DxVolsurfacewf> WfList { get; set; }
        public List<DxVolatilitiesrates> RatesList { get; set; }
        public string StickyRule { get; set; }
        public double[] xAxis;
        public string CallPutFlag { get; set; }

        public DealDirection DealDirection { get; set; }

        /// <summary>
        /// Starts as NaN rather than 0; a NaN spot is what GetMinMaxStrikePrice treats as no spot
        /// supplied.
        /// </summary>
        public double SpotRate = double.NaN;

        public string CURVESIDE { get; set; }


    }
}
