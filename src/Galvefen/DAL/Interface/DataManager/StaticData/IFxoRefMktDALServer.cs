/*
 * Data-access contract for FxoRefMkt rows: Select filters them by a Condition and returns them
 * inside a GalvefenMsg.
 */
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.DataManager.StaticData;
using System.Collections.Generic;

namespace Galvefen.DAL.Interface.DataManager.StaticData
{
    public interface IFxoRefMktDALServer
    {
        GalvefenMsg<List<FxoRefMkt>> Select(Condition condition);
    }
}
