/*
 * Obtains swap points from the remote pricing service: the curve's identity, today's server date,
 * the tenor quotes and the wanted maturities go out in one SwapCurveRequest, and each returned row
 * becomes a SwapDataOut holding the bid or ask value per the curve side.
 */
using Brivalin.Common;
using Galvefen.DAL.Interface.Pricing;
using Galvefen.Foundation.Message;
using Galvefen.Model.DX;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.SwapCurve
{
    /// <summary>
    /// TrSwapCurveImpl
    /// </summary>
    public class TrSwapCurveImpl : BaseSwapCurve
    {
        /// <summary>
        /// IPsSvrDALServer
        /// </summary>
        public IPsSvrDALServer IPsSvrDalServer { get; set; }

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="swapcurve"></param>
        /// <param name="inputs"></param>
        /// <param name="maturitys"></param>
        /// <returns></returns>
        public override List<SwapDataOut> GetData(DxSwapcurve swapcurve, List<SwapDataIn> inputs, string[] maturitys)
        {
            Galvefen.Model.DX.PeSvr.SwapCurveRequest req = new Galvefen.Model.DX.PeSvr.SwapCurveRequest();
            // CALCDATE is always the server date; this method takes no date parameter.
            req.CALCDATE = DateTimeEx.ServerTime.ToString("yyyyMMdd");
            req.SHORTNAME = swapcurve.Shortname;
            req.CURVESIDE = swapcurve.Curveside;
            req.INTERPOLATIONMETHOD = swapcurve.Interpolationmethod;
            req.DATASOURCE = swapcurve.Datasource;
            req.TYPE = swapcurve.Type;
            req.UNDERLYING = swapcurve.Pair;

            // With null or empty inputs DATALIST is left unset rather than sent as an empty list.
            if (inputs != null && inputs.Count > 0)
            {
                req.DATALIST = new List<Galvefen.Model.DX.PeSvr.CurveData>();
                foreach (var m in inputs)
                {
                    var c = new Galvefen.Model.DX.PeSvr.CurveData();
                    c.TENOR = m.Tenor;
                    c.BID = m.Bid;
                    c.ASK = m.Ask;
                    req.DATALIST.Add(c);
                }
            }

            // maturitys must be non-null here; an empty array leaves SOLVERLIST unset.
            if (maturitys.Length > 0)
            {
                req.SOLVERLIST = new List<Galvefen.Model.DX.PeSvr.CurveData>();
                foreach (var maturity in maturitys)
                {
                    var c = new Galvefen.Model.DX.PeSvr.CurveData();
                    c.MATURITY = maturity;
                    req.SOLVERLIST.Add(c);
                }
            }

            // The side is fixed once; each reply row may carry both BID and ASK, and only the
            // chosen one is kept.
            bool isBid = IsBid(swapcurve.Curveside);

            var resp = IPsSvrDalServer.RequestSwapCurve(req);
            List<SwapDataOut> outs = new List<SwapDataOut>();
            // Rows come back in the service's order, one output each, with no check against the
            // requested maturities.
            if (resp.Body != null)
            {
                foreach (var m in resp.Body)
                {
                    var dataOut = new SwapDataOut();
                    dataOut.Maturity = m.MATURITY;
                    if (isBid)
                    {
                        // A missing value on the chosen side becomes 0 points, indistinguishable
                        // from a genuine zero quote.
                        dataOut.Points = m.BID.HasValue ? m.BID.Value : 0;
                    }
                    else
                    {
                        dataOut.Points = m.ASK.HasValue ? m.ASK.Value : 0;
                    }
                    outs.Add(dataOut);
                }
            }
            return outs;
        }
    }
}
