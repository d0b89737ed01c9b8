/*
 * Sends one pricing request per FX option to IPsSvrDALServer.RequestPricing and converts the reply
 * into FXOResult objects. The request-building and result-mapping steps match McpFxOptionPricing
 * line for line. An FXOParam is flattened into one TRResuset holding option-wide settings plus one
 * TRLegParam per leg. Values are sent as strings: "Y"/"N" flags, single-letter codes and "bid:ask"
 * pairs. The TargetType setting decides whether target-solving fields and discount factors are
 * included. The list overload is a sequential loop over the single-option overload.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brivalin.DX.Common.Option
{
    public class TrFxOptionPricing : FxOptionPricing
    {

        /// <summary>
        /// One request per element, processed in order; the output list lines up index-for-index
        /// with the input.
        /// </summary>
        public override List<FXOResult> CalcPrice(List<FXOParam> fxoParams)
        {
            var results = new List<FXOResult>();
            foreach (var item in fxoParams)
            {
                var fxResult = CalcPrice(item);
                results.Add(fxResult);
            }
            return results;
        }

        public override FXOResult CalcPrice(FXOParam fxoParam)
        {
            var trParam = new TRFXOParam();
            // Holds exactly one TRResuset, built for this single option.
            trParam.REQUESTDATALIST = new List<TRResuset>();
            var trResuset = new TRResuset();
            trResuset.OptionId = fxoParam.Id;
            // Field is reduced to its first character, defaulting to "M" when null or empty.
            trResuset.FIELD = string.IsNullOrEmpty(fxoParam.Field) ? "M" : fxoParam.Field.Substring(0, 1);
            // Target mode: the service solves on TargetLeg toward PremiumOrGreek, whose commas are
            // removed before sending ("2,500" becomes "2500").
            if (fxoParam.TargetType != ParamElement.none)
            {
                trResuset.TARGETTYPE = fxoParam.TargetType;
                trResuset.TARGETOPTION = fxoParam.TargetLeg;
                trResuset.PREMIUMORGREEK = fxoParam.PremiumOrGreek.Replace(",", "");
            }
            else
            {
                trResuset.TARGETTYPE = ParamElement.none;
                // Outside target mode TARGETOPTION takes OverrideTarget, or "Leg1" when that is
                // null.
                trResuset.TARGETOPTION = fxoParam.OverrideTarget == null ? "Leg1" : fxoParam.OverrideTarget;
            }
            // Flags are encoded as "Y"/"N"; the payoff section below tests this encoded string.
            trResuset.needCalcPayoff = fxoParam.NeedCalcPayoff ? "Y" : "N";
            trResuset.needcalcGreeks = fxoParam.NeedCalcGreeks ? "Y" : "N";

            if (trResuset.needCalcPayoff.Equals("Y"))
            {
                // CompareTo treats NaN as equal to NaN and returns 0, so unset range bounds are
                // simply not sent.
                if (double.NaN.CompareTo(fxoParam.minX) != 0)
                    trResuset.minX = fxoParam.minX.ToString();
                if (double.NaN.CompareTo(fxoParam.maxX) != 0)
                    trResuset.MaxX = fxoParam.maxX.ToString();
                // Builds a comma-separated list without a trailing comma: two dates give "d1,d2"
                // because the comma is added only while i is below Length.
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (var item in fxoParam.ExpectDates)
                {
                    i++;
                    sb.Append(item.ToString());
                    if (i < fxoParam.ExpectDates.Length)
                        sb.Append(",");
                }
                trResuset.ExpectDates = sb.ToString();

            }
            trResuset.CALCDATE = fxoParam.PricingDate;
            // The BankClient enum is reduced to the first letter of its name.
            trResuset.BankClient = fxoParam.BankClient.ToString().Substring(0, 1);
            trResuset.OverrideType = fxoParam.OverrideType;
            trResuset.OverrideTarget = fxoParam.OverrideTarget;
            if (fxoParam.OverrideValue != null)
            {
                // Ensures a "bid:ask" form: a value already containing ":" only loses its commas,
                // while "0,5" becomes "05:05".
                trResuset.OverrideOption = fxoParam.OverrideValue.Contains(":") ? fxoParam.OverrideValue.Replace(",", "") : string.Format("{0}:{1}", fxoParam.OverrideValue, fxoParam.OverrideValue).Replace(",", "");
            }
            // PreChangePos is sent only in target mode.
            if (fxoParam.TargetType != ParamElement.none)
                trResuset.PreChangePos = fxoParam.PreChangePos;
            trResuset.IsCustom = fxoParam.IsCustom;
            trResuset.OPTIONLIST = new List<TRLegParam>();
            //leg tag
            int legNum = 1;
            // Each leg is tagged by its 1-based position, e.g. the second leg is "Leg2".
            foreach (var leg in fxoParam.Legs)
            {
                var legParam = new TRLegParam();
                legParam.LegNum = "Leg" + legNum.ToString();

                //VOLSHORTNAME
                if (string.IsNullOrEmpty(leg.SurfaceShortname))
                {
                    // Falls back to a currency-pair lookup for the surface name; a missing surface
                    // leaves VOLSHORTNAME empty.
                    var volsurface = IVolSurface.GetVolsurfaceByPair(leg.Pair);
                    if (volsurface != null)
                        legParam.VOLSHORTNAME = volsurface.VolsurfaceShortname;
                }
                else
                    legParam.VOLSHORTNAME = leg.SurfaceShortname;

                // Domestic and foreign discount factors are only sent when a target is set.
                if (fxoParam.TargetType != ParamElement.none)
                {
                    if (leg.DomDF != null)
                        legParam.DomDF = string.Format("{0}:{1}", leg.DomDF.Bid, leg.DomDF.Ask);
                    if (leg.ForeDF != null)
                        legParam.ForeDF = string.Format("{0}:{1}", leg.ForeDF.Bid, leg.ForeDF.Ask);
                }

                if (!string.IsNullOrEmpty(leg.KTYPE))
                {
                    // "%" is percent-encoded to "%25" before sending, and the strike is flagged as
                    // "double".
                    legParam.STRIKE = leg.KTYPE.Replace("%", "%25");
                    legParam.STRIKETYPE = "double";
                }
                legParam.BankClient = leg.BankClient.ToString().Substring(0, 1);
                legParam.OPTIONTYPE = leg.OptionType.ToString();
                legParam.DEALTYPE = leg.DealType.ToString();
                legParam.UNDERLYING = leg.Pair;
                if (leg.SpotRate != null)
                    legParam.SPOT = leg.SpotRate.Bid.ToString() + ":" + leg.SpotRate.Ask.ToString();
                // Buy maps to "B"; every other direction maps to "A".
                legParam.SIDE = DealDirection.Buy.Equals(leg.DealDirection) ? "B" : "A";
                // The call/put code is the enum name's first letter, "C" for Call.
                legParam.CALLPUT = leg.CallPut.ToString().Substring(0, 1);
                // Removes "/" and "-" so the maturity is sent as a bare digit string.
                legParam.MATURITY = leg.ExpiryDate.Replace("/", "").Replace("-", "");
                // American exercise maps to "A", every other style to "E".
                legParam.EXTYPE = ExType.American.Equals(leg.ExType) ? "A" : "E";
                // A NaN notional is skipped rather than sent.
                if (leg.NotionalAmount.CompareTo(double.NaN) != 0)
                    legParam.Notional = leg.NotionalAmount.ToString();

                // Each optional market input that is present is formatted as "bid:ask"; null
                // inputs are not sent.
                if (leg.V != null)
                    legParam.Vol = string.Format("{0}:{1}", leg.V.Bid, leg.V.Ask);
                if (!string.IsNullOrEmpty(leg.CALCCURVE))
                    legParam.CALCCURVE = leg.CALCCURVE;
                if (leg.SwapPoints != null)
                    legParam.SwapPoint = string.Format("{0}:{1}", leg.SwapPoints.Bid, leg.SwapPoints.Ask);
                if (leg.rd != null)
                    legParam.DomRate = string.Format("{0}:{1}", leg.rd.Bid, leg.rd.Ask);
                if (leg.rf != null)
                    legParam.ForeRate = string.Format("{0}:{1}", leg.rf.Bid, leg.rf.Ask);

                trResuset.OPTIONLIST.Add(legParam);
                legNum += 1;
            }
            trParam.REQUESTDATALIST.Add(trResuset);


            // The single service call that prices the whole structure.
            var resp = IPsSvrDALServer.RequestPricing(trParam);
            var fxoResult = new FXOResult();
            // A null body yields a blank FXOResult with no Id.
            if (resp.Body != null)
            {
                // Reads only index 0, since one option was requested.
                var result = resp.Body.RespDataList[0];

                fxoResult.Payoffs = new List<PayoffCurve>();
                fxoResult.Payoffs.AddRange(result.PayoffList);
                fxoResult.P = result.Premium;
                fxoResult.Ccy1PerPrice = result.SpotCcy1PerPre;
                fxoResult.FCcy1PerPrice = result.FwdCcy1PerPre;
                fxoResult.Ccy2PerPrice = result.SpotCcy2PerPre;
                fxoResult.FCcy2PerPrice = result.FwdCcy2PerPre;
                fxoResult.Ccy1PipsPrice = result.SpotCcy1PipsPre;
                fxoResult.FCcy1PipsPrice = result.FwdCcy1PipsPre;
                fxoResult.Ccy2PipsPrice = result.SpotCcy2PipsPre;
                fxoResult.FCcy2PipsPrice = result.FwdCcy2PipsPre;
                fxoResult.Ccy1Premium = result.SpotCcy1AmountPre;
                fxoResult.Ccy2Premium = result.SpotCcy2AmountPre;
                fxoResult.FCcy1Premium = result.FwdCcy1AmountPre;
                fxoResult.FCcy2Premium = result.FwdCcy2AmountPre;
                fxoResult.Delta = result.Delta;
                fxoResult.Gamma = result.Gamma;
                fxoResult.Vega = result.Vega;
                fxoResult.Theta = result.Theta;
                fxoResult.Volga = result.Volga;
                fxoResult.Vanna = result.Vanna;
                fxoResult.Rho = result.Rho;
                // Each returned leg is copied field by field into a LegResult, preserving the
                // service's ordering.
                foreach (var l in result.LegResultList)
                {
                    var legResult = new LegResult();
                    legResult.LegNum = l.LegNum;
                    legResult.ExpiryDate = l.ExpiryDate;
                    legResult.ExpiryTenor = l.ExpiryTenor;
                    legResult.DeliveryDate = l.DeliveryDate;
                    legResult.SpotDate = l.SpotDate;
                    legResult.SpotRate = l.Spot;
                    legResult.SwapPoints = l.Swappoint;
                    legResult.DomRate = l.Dcurverate;
                    legResult.ForeRate = l.Fcurverate;
                    // Of the returned strike only its Mid value is kept.
                    legResult.K = l.Strike.Mid;
                    legResult.DeliveryDate = l.DeliveryDate;
                    legResult.Volatility = l.Volatility;
                    legResult.P = l.Premium;
                    legResult.Ccy1PerPrice = l.SpotCcy1PerPre;
                    legResult.FCcy1PerPrice = l.FwdCcy1PerPre;
                    legResult.Ccy2PerPrice = l.SpotCcy2PerPre;
                    legResult.FCcy2PerPrice = l.FwdCcy2PerPre;
                    legResult.Ccy1PipsPrice = l.SpotCcy1PipsPre;
                    legResult.FCcy1PipsPrice = l.FwdCcy1PipsPre;
                    legResult.Ccy2PipsPrice = l.SpotCcy2PipsPre;
                    legResult.FCcy2PipsPrice = l.FwdCcy2PipsPre;
                    legResult.Ccy1Premium = l.SpotCcy1AmountPre;
                    legResult.Ccy2Premium = l.SpotCcy2AmountPre;
                    legResult.FCcy1Premium = l.FwdCcy1AmountPre;
                    legResult.FCcy2Premium = l.FwdCcy2AmountPre;
                    legResult.Delta = l.Delta;
                    legResult.Gamma = l.Gamma;
                    legResult.Vega = l.Vega;
                    legResult.Theta = l.Theta;
                    legResult.Volga = l.Volga;
                    legResult.Vanna = l.Vanna;
                    legResult.Rho = l.Rho;
                    legResult.DomDF = l.DomDF;
                    legResult.ForeDF = l.ForeDF;
                    fxoResult.Legs.Add(legResult);
                }
                // Id comes from the input parameters and is set only when a body was returned.
                fxoResult.Id = fxoParam.Id;
            }
            return fxoResult;
        }
    }

}
