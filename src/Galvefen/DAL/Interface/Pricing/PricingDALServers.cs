using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using Galvefen.Model.DX.PeSvr;
using System.Collections.Generic;

namespace Galvefen.DAL.Interface.Pricing
{
    /// <summary>
    /// The pricing server: option prices, vol surfaces, yield and swap curves, date functions.
    /// </summary>
    public interface IPsSvrDALServer
    {
        GalvefenMsg<TRFXOResult> RequestPricing(TRFXOParam param);

        GalvefenMsg<List<VolSurfReply>> RequestVolSurface(VolSurfRequest request);

        GalvefenMsg<List<YieldCurveReply>> RequestYieldCurve(YieldCurveRequest request);

        GalvefenMsg<List<CurveData>> RequestSwapCurve(SwapCurveRequest request);

        GalvefenMsg<List<FuncReply>> RequestFunc(FuncRequest request);
    }

    /// <summary>
    /// The CAS pricing server.
    /// </summary>
    public interface ICasSvrDALServer
    {
        GalvefenMsg<TRFXOResult> RequestPricing(TRFXOParam param);
    }
}
