/*
 * Data-access contracts for the DX tables. Every interface except the last has one Select that
 * takes a Condition filter and returns the matching rows of one model type inside a GalvefenMsg.
 * Shown callers check that message's header for success before they use the body, as AdbChoices
 * does with WebServicesHelper.CheckResult.
 */
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.DX;
using System.Collections.Generic;

namespace Galvefen.DAL.Interface.DX
{
    public interface IPointsDALServer
    {
        GalvefenMsg<List<Points>> Select(Condition condition);
    }

    public interface IFxoPairDALServer
    {
        GalvefenMsg<List<FxoPair>> Select(Condition condition);
    }

    public interface IIrvolcubeDALServer
    {
        GalvefenMsg<List<Irvolcube>> Select(Condition condition);
    }

    public interface IIrvolcubeatmswapmnuldataDALServer
    {
        GalvefenMsg<List<Irvolcubeatmswapmnuldata>> Select(Condition condition);
    }

    public interface IIrvolcubeotmswapmnuldataDALServer
    {
        GalvefenMsg<List<Irvolcubeotmswapmnuldata>> Select(Condition condition);
    }

    public interface IIrvolcubecapvolmnuldataDALServer
    {
        GalvefenMsg<List<Irvolcubecapvolmnuldata>> Select(Condition condition);
    }

    public interface IDxSwapcurveDALServer
    {
        GalvefenMsg<List<DxSwapcurve>> Select(Condition condition);
    }

    public interface IDxSwapmanualdataDALServer
    {
        GalvefenMsg<List<DxSwapmanualdata>> Select(Condition condition);
    }

    public interface IDxYieldcurvePropertyDALServer
    {
        GalvefenMsg<List<DxYieldcurveProperty>> Select(Condition condition);
    }

    public interface IDxYieldcurveCurvedataDALServer
    {
        GalvefenMsg<List<DxYieldcurveCurvedata>> Select(Condition condition);
    }

    public interface IDxYieldcurveDatavaluesDALServer
    {
        GalvefenMsg<List<DxYieldcurveDatavalues>> Select(Condition condition);
    }

    /// <summary>
    /// Volatility surfaces with their implied vols, rates, manual data, conventions and weights, all at once.
    /// </summary>
    public interface IVolsurfaceviewDALServer
    {
        /// <summary>
        /// Unlike the Select methods, this takes no filter and returns one aggregate
        /// VolsurfaceParams instead of a list. VolSurfaceImpl reaches it through its
        /// IVolsurfaceviewDALServer property, which the example host points at its table store.
        /// </summary>
        GalvefenMsg<VolsurfaceParams> SelectAllSurfaceParams();
    }
}
