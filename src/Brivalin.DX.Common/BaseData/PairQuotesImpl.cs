/*
 * Caches pair quote records in memory, keyed by pair, so GetPairquotes can answer from the
 * dictionary without querying again. Load selects rows from the Pairquotes table through the
 * injected DAL server, with fixed location and quote-type filters, and fills the dictionary.
 * UnLoad empties it. The DAL property must be set before Load is called, and any lookup made
 * before Load returns null.
 */
using Galvefen.DAL.Interface.YuKon.StaticData;
using Galvefen.Foundation.Condition;
using Galvefen.Model.YuKon;
using Brivalin.Common;
using Brivalin.Common.Core;
using System.Collections.Generic;

namespace Brivalin.DX.Common.BaseData
{
    public class PairQuotesImpl : IBaseData , IPairQuotes
    {
        public IPairquotesDALServer IPairquotesDALServer { get; set; }

        public void Load()
        {
            Condition cp = new Condition()
            {
                TableName = "Pairquotes",
            };
            cp.AndCondition("Location", "PINGO", ConditionOperator.Equal);
            cp.AndCondition("Quotetype", "R", ConditionOperator.Equal);
            var pairquotesResults = IPairquotesDALServer.Select(cp);
            // If the result header check fails or the body is null, the cache is left as it was.
            if (WebServicesHelper.CheckResult(pairquotesResults.Header, false) && pairquotesResults.Body != null)
            {
                foreach (Pairquotes item in pairquotesResults.Body)
                {
                    // Remove-then-add keeps the last row returned for a repeated pair, so
                    // duplicate pairs never make Add throw.
                    if (dicPairQuotes.ContainsKey(item.Pair))
                        dicPairQuotes.Remove(item.Pair);
                    dicPairQuotes.Add(item.Pair, item);
                }
            }
        }

        public void UnLoad()
        {
            dicPairQuotes.Clear();
        }

        protected Dictionary<string, Pairquotes> dicPairQuotes = new Dictionary<string, Pairquotes>();
        public Pairquotes GetPairquotes(string pair)
        {
            // A null, empty or unknown pair gives null rather than an exception.
            if (!string.IsNullOrEmpty(pair) && dicPairQuotes.ContainsKey(pair))
                return dicPairQuotes[pair];
            return null;
        }
    }
}
