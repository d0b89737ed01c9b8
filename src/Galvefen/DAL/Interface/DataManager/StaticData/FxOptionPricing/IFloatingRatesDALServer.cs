using Galvefen.Foundation.Message;
using Galvefen.Model.YuKon;
using System.Collections.Generic;

namespace Galvefen.DAL.Interface.DataManager.StaticData.FxOptionPricing
{
    public interface IFloatingRatesDALServer
    {
        GalvefenMsg<List<Curves>> SelectAll();

        /// <summary>
        /// Rates of one curve, or of every curve when curvesShortname is empty.
        /// </summary>
        GalvefenMsg<List<CurvesRates>> SelectCurveRatesValues(string curvesShortname, string flag);
    }
}
