/*
 * Looks up the stored quote record for one pair, given its pair key.
 */
using Galvefen.Model.YuKon;

namespace Brivalin.DX.Common.BaseData
{
    public interface IPairQuotes
    {
        Pairquotes GetPairquotes(string pair);
    }
}
