/*
 * Caches swap curve definitions and manual bid/ask overrides, then builds per-tenor inputs for a
 * subclass's curve calculation. Load reads every curve row and every manual row through the
 * injected DAL servers into two dictionaries. GetData looks a curve up by short name and pulls the
 * points for its pair. For each tenor it prefers a manual quote over the market one, then passes
 * the list to the abstract GetData overload. UnLoad empties both caches, so GetData returns null
 * for every name until Load runs again. The IPoints and DAL server properties must be set before
 * Load or GetData is called.
 */
using Brivalin.Common;
using Brivalin.Common.Core;
using Brivalin.DX.Common.BaseData;
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Utils;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.SwapCurve
{
    public abstract class BaseSwapCurve : ISwapCurve, IBaseData
    {
        /// <summary>
        /// Manual quotes keyed first by curve short name, then by maturity short name; a later row
        /// with the same pair of keys replaces the earlier one.
        /// </summary>
        Dictionary<string, Dictionary<string, Galvefen.Model.DX.DxSwapmanualdata>> dicManualData = new Dictionary<string, Dictionary<string, Galvefen.Model.DX.DxSwapmanualdata>>();
        /// <summary>
        /// Curve definitions keyed by short name; filled only by Load, where a later row with the
        /// same short name overwrites an earlier one.
        /// </summary>
        Dictionary<string, Galvefen.Model.DX.DxSwapcurve> dicCurve = new Dictionary<string, Galvefen.Model.DX.DxSwapcurve>();


        #region Load
        public IPoints IPoints
        {
            get; set;
        }
        public IDxSwapmanualdataDALServer IDxSwapmanualdataDALServer
        {
            get;
            set;
        }

        public IDxSwapcurveDALServer IDxSwapcurveDALServer
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null when the short name was not loaded or when its pair has no points, so the
        /// abstract overload is never called with an empty input list.
        /// </summary>
        public List<SwapDataOut> GetData(string curveShortname, string[] maturitys)
        {
            Galvefen.Model.DX.DxSwapcurve dxSwapcurve = new Galvefen.Model.DX.DxSwapcurve();

            if (dicCurve.ContainsKey(curveShortname))
                dxSwapcurve = dicCurve[curveShortname];
            else
            {
                return null;
            }
            List<SwapDataIn> inputs = new List<SwapDataIn>();

            List<Galvefen.Model.DX.Points> listPoints = IPoints.GetPoints(dxSwapcurve.Pair);
            if (listPoints != null && listPoints.Count > 0)
            {
                foreach (Galvefen.Model.DX.Points point in listPoints)
                {
                    SwapDataIn sdItem = new SwapDataIn() { Tenor = point.MaturityShortname };
                    // A manual entry needs both the curve and the tenor to match; otherwise the
                    // market point is used, and a missing bid or ask becomes 0 rather than
                    // dropping the tenor.
                    if (dicManualData.ContainsKey(dxSwapcurve.Shortname) && dicManualData[dxSwapcurve.Shortname].ContainsKey(sdItem.Tenor))
                    {
                        sdItem.Bid = dicManualData[dxSwapcurve.Shortname][sdItem.Tenor].Bid;
                        sdItem.Ask = dicManualData[dxSwapcurve.Shortname][sdItem.Tenor].Ask;
                    }
                    else
                    {
                        sdItem.Bid = point.Bid.HasValue ? point.Bid.Value : 0;
                        sdItem.Ask = point.Ask.HasValue ? point.Ask.Value : 0;
                    }

                    inputs.Add(sdItem);
                }
                return GetData(dxSwapcurve, inputs, maturitys);
            }
            else
                return null;
        }

        protected BaseSwapCurve()
        {

        }


        /// <summary>
        /// Receives one input per point of the curve's pair, in the order IPoints returned them,
        /// plus the requested maturities passed through unchanged.
        /// </summary>
        public abstract List<SwapDataOut> GetData(Galvefen.Model.DX.DxSwapcurve swapcurve, List<SwapDataIn> inputs, string[] maturitys);
        #endregion



        protected bool IsBid(string side)
        {
            // The match ignores case, so "b" and "B" both count as bid.
            return side.ToUpper().Equals("B");
        }

        public void Load()
        {
            var msg = IDxSwapcurveDALServer.Select(new Condition() { TableName = "DxSwapcurve" });
            // A failed result or a null body leaves the cache as it was; entries are overwritten
            // by short name, never cleared here.
            if (WebServicesHelper.CheckResult(msg.Header, false) && msg.Body != null)
                foreach (var po in msg.Body)
                    dicCurve[po.Shortname] = po;
            var msg2 = IDxSwapmanualdataDALServer.Select(new Condition() { TableName = "DxSwapmanualdata" });
            if (WebServicesHelper.CheckResult(msg2.Header, false) && msg2.Body != null)
                foreach (var po in msg2.Body)
                {
                    if (!dicManualData.ContainsKey(po.Shortname))
                        dicManualData.Add(po.Shortname, new Dictionary<string, Galvefen.Model.DX.DxSwapmanualdata>());
                    dicManualData[po.Shortname][po.MaturityShortname] = po;
                }
        }

        public void UnLoad()
        {
            this.dicManualData.Clear();
            this.dicCurve.Clear();
        }
    }
}
