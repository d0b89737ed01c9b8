/*
 * Groups point records by pair in memory so GetPoints can return every row for a pair. Load
 * selects rows from the Points table through the injected DAL server, with two fixed filters, and
 * appends each row to its pair's list. UnLoad clears all groups. Load does not clear existing
 * lists first, so UnLoad must run before a reload or the rows accumulate.
 */
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Condition;
using Galvefen.Model.DX;
using Brivalin.Common;
using Brivalin.Common.Core;
using System.Collections.Generic;

namespace Brivalin.DX.Common.BaseData
{
    public class PointsImpl : IBaseData, IPoints
    {
        public IPointsDALServer IPointsDALServer { get; set; }

        public void Load()
        {
            Condition cp = new Condition()
            {
                TableName = "Points",
            };
            cp.AndCondition("Location", "PINGO", ConditionOperator.Equal);
            cp.AndCondition("Replicatedupdate", "R", ConditionOperator.Equal);
            var pointsResults = IPointsDALServer.Select(cp);
            if (WebServicesHelper.CheckResult(pointsResults.Header, false) && pointsResults.Body != null)
            {
                foreach (Points item in pointsResults.Body)
                {
                    // A pair's list is created when its first row arrives; later rows for that
                    // pair are appended in the order the query returned them.
                    if (!dicPairPoints.ContainsKey(item.Pair))
                        dicPairPoints.Add(item.Pair, new List<Points>());
                    dicPairPoints[item.Pair].Add(item);
                }
            }
        }

        public void UnLoad()
        {
            dicPairPoints.Clear();
        }

        private Dictionary<string, List<Points>> dicPairPoints = new Dictionary<string, List<Points>>();
        /// <summary>
        /// Returns the cached list itself, so a caller that changes it changes the cache; a null,
        /// empty or unknown pair gives null.
        /// </summary>
        public List<Points> GetPoints(string pair)
        {
            if (!string.IsNullOrEmpty(pair) && dicPairPoints.ContainsKey(pair))
                return dicPairPoints[pair];
            return null;
        }
    }
}
