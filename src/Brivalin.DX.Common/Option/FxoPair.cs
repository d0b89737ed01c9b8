/*
 * Caches currency-pair definitions and reference-market records from two data-access services and
 * answers lookups from memory. Load reads the FxoPair table into a map keyed by pair code and the
 * FxoRefMkt table into a map keyed by reference market. GetRefMktByPair joins the two maps through
 * each pair's RererenceMarket field. Lookups return null or an empty list until Load has run, and
 * UnLoad only clears both maps.
 */
using Brivalin.Common;
using Brivalin.Common.Core;
using Galvefen.DAL.Interface.DataManager.StaticData;
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.DataManager.StaticData;
using Galvefen.Model.DX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Option
{
    public class FxoPair : IBaseData, IFxoPair
    {
        /// <summary>
        /// Keyed by pair code; when codes repeat, the first record loaded wins.
        /// </summary>
        private Dictionary<string, Galvefen.Model.DX.FxoPair> dicPair = new Dictionary<string, Galvefen.Model.DX.FxoPair>();

        private Dictionary<string, FxoRefMkt> dicRefMkt = new Dictionary<string, FxoRefMkt>();

        public IFxoPairDALServer IYukonFxoPairDALServer { get; set; }

        public IFxoRefMktDALServer IYukonFxoRefMktDALServer { get; set; }

        public void Load()
        {
            try
            {
                // The Condition names only the table and sets no other criteria here.
                Condition cond = new Condition();
                cond.TableName = "FxoPair";
                GalvefenMsg<List<Galvefen.Model.DX.FxoPair>> msg = IYukonFxoPairDALServer.Select(cond);
                // A header that fails CheckResult skips that table's rows, and the second query
                // still runs.
                if (WebServicesHelper.CheckResult(msg.Header, false))
                {
                    List<Galvefen.Model.DX.FxoPair> list = msg.Body;
                    if (list != null)
                    {
                        foreach (Galvefen.Model.DX.FxoPair po in list)
                        {
                            // Duplicate pair codes are logged and dropped. Load does not clear
                            // first, so calling it twice without Clear reports every pair as a
                            // duplicate and keeps the earlier entries.
                            if (!dicPair.ContainsKey(po.Pair))
                            {
                                dicPair.Add(po.Pair, po);
                            }
                            else
                            {
                                LogHelper.Warn(string.Format("FxoPair-{0} is exist.", po.Pair));
                            }
                        }
                    }
                }
                cond = new Condition();
                cond.TableName = "FxoRefMkt";
                GalvefenMsg<List<FxoRefMkt>> msg2 = IYukonFxoRefMktDALServer.Select(cond);
                if (WebServicesHelper.CheckResult(msg2.Header, false))
                {
                    List<FxoRefMkt> list = msg2.Body;
                    if (list != null)
                    {
                        foreach (FxoRefMkt po in list)
                        {
                            if (!dicRefMkt.ContainsKey(po.RererenceMarket))
                            {
                                dicRefMkt.Add(po.RererenceMarket, po);
                            }
                            else
                            {
                                LogHelper.Warn(string.Format("FxoRefMkt-{0} is exist.", po.RererenceMarket));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends loading with the error logged, and whatever was added before
                // it stays; for example, pairs may be present with no reference markets.
                LogHelper.Error(ex);
            }
        }

        public void Clear()
        {
            dicPair.Clear();
            dicRefMkt.Clear();
        }

        public List<string> GetPairs()
        {
            List<string> list = new List<string>();
            foreach (var kvp in dicPair)
            {
                list.Add(kvp.Key);
            }
            return list;
        }
        public FxoRefMkt GetRefMktByPair(string pair)
        {
            FxoRefMkt po = null;
            if (!string.IsNullOrEmpty(pair) && dicPair.ContainsKey(pair))
            {
                // Two-step lookup: the pair's RererenceMarket code is the key into the
                // reference-market map. An unknown pair, an empty code or a missing market gives
                // null.
                string key = dicPair[pair].RererenceMarket;
                if (!string.IsNullOrEmpty(key) && dicRefMkt.ContainsKey(key))
                {
                    po = dicRefMkt[key];
                }
            }
            return po;
        }

        public List<Galvefen.Model.DX.FxoPair> GetAllPairs()
        {
            // Returns a new list built from the cached values, so adding to or removing from it
            // leaves the map unchanged.
            return dicPair.Values.ToList();
        }

        public Galvefen.Model.DX.FxoPair GetPair(string pair)
        {
            Galvefen.Model.DX.FxoPair po = null;
            if (!string.IsNullOrEmpty(pair) && dicPair.ContainsKey(pair))
                po = dicPair[pair];
            return po;
        }

        public void UnLoad()
        {
            // Only empties the maps; the next Load refills them.
            Clear();
        }
    }
}
