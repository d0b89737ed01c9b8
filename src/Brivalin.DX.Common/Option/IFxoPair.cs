using Ats.Foundation.Message;
using Ats.Model.DataManager.StaticData;
using Ats.Model.DX;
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
        List<FxoPair> GetAllPairs();
        FxoPair GetPair(string pair);
    }
}
