/*
 * Data-access contracts for four YuKon tables, each a single Select that filters by a Condition
 * and wraps the rows in a GalvefenMsg.
 */
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.YuKon;
using System.Collections.Generic;

namespace Galvefen.DAL.Interface.YuKon.StaticData
{
    /// <summary>
    /// PairQuotesImpl reads spot quotes through this interface; the example host serves it from
    /// data.json's Pairquotes rows.
    /// </summary>
    public interface IPairquotesDALServer
    {
        GalvefenMsg<List<Pairquotes>> Select(Condition condition);
    }

    public interface IFuturesdataDALServer
    {
        GalvefenMsg<List<Futuresdata>> Select(Condition condition);
    }

    public interface IFutureshistdataDALServer
    {
        GalvefenMsg<List<Futureshistdata>> Select(Condition condition);
    }

    public interface IHistoricalvolsettingDALServer
    {
        GalvefenMsg<List<Historicalvolsetting>> Select(Condition condition);
    }
}
