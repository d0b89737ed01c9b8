/*
 * Computes maturity dates remotely by packing the FuncIn fields into a pricing-service request,
 * sending it through IPsSvrDalServer and copying each returned tenor and end date into a FuncOut.
 */
using Brivalin.Common;
using Galvefen.DAL.Interface.Pricing;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.Func
{
    /// <summary>
    /// TrFuncImpl
    /// </summary>
    public class TrFuncImpl : BaseFunc
    {
        /// <summary>
        /// IPsSvrDALServer
        /// </summary>
        public IPsSvrDALServer IPsSvrDalServer { get; set; }


        /// <summary>
        /// CalcDate
        /// </summary>
        /// <param name="funcIn"></param>
        /// <returns></returns>
        public override List<FuncOut> CalcDate(FuncIn funcIn)
        {
            List<FuncOut> lstOut = new List<FuncOut>();

            Galvefen.Model.DX.PeSvr.FuncRequest req = new Galvefen.Model.DX.PeSvr.FuncRequest();
            req.TYPE = funcIn.Type;

            // As in the calendar version, a missing CalcDate is defaulted to the server date and
            // stored back on funcIn.
            if (string.IsNullOrEmpty(funcIn.CalcDate))
            {
                funcIn.CalcDate = DateTimeEx.ServerTime.ToString("yyyyMMdd");
            }

            req.CALCDATE = funcIn.CalcDate;
            req.UNDERLYING = funcIn.Underlying;
            req.DMC = funcIn.Dmc;
            req.EMC = funcIn.Emc;
            req.TENORLIST = new List<Galvefen.Model.DX.PeSvr.FuncReply>();
            // Each tenor is sent as a FuncReply row with only TENOR set.
            foreach (var tenor in funcIn.Tenors)
            {
                var item = new Galvefen.Model.DX.PeSvr.FuncReply();
                item.TENOR = tenor;
                req.TENORLIST.Add(item);
            }

            var resp = IPsSvrDalServer.RequestFunc(req);

            // A null response or body gives an empty list; otherwise outputs follow the response
            // order, not the Tenors order, and tenors missing from the reply are simply absent.
            if (resp != null && resp.Body != null)
            {
                foreach (var reply in resp.Body)
                {
                    var item = new FuncOut();
                    item.Tenor = reply.TENOR;
                    item.Maturity = reply.ENDDATE;
                    lstOut.Add(item);
                }
            }

            return lstOut;
        }
    }
}
