/*
 * Declares access to the configured FX option pairs. Load and Clear manage the data, and lookups
 * return pair names, full pair records, a single pair, or a pair's reference market.
 */
using Galvefen.Foundation.Message;
using Galvefen.Model.DataManager.StaticData;
using Galvefen.Model.DX;
using Brivalin.Common;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option
{
    public interface IFxoPair
    {
        void Load();
        void Clear();
        List<string> GetPairs();
        FxoRefMkt GetRefMktByPair(string pair);
        List<Galvefen.Model.DX.FxoPair> GetAllPairs();
        Galvefen.Model.DX.FxoPair GetPair(string pair);
    }
}
