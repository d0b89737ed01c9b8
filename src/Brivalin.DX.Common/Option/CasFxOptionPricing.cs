/*
 * Turns one option pricing request into the flat, mostly string-coded request form, sends it
 * through ICasSvrDALServer.RequestPricing and maps the first returned result back into an
 * FXOResult. The list overload prices each parameter set in turn through the single overload, so
 * every option becomes its own remote request and the results keep input order. Within a request,
 * legs are named Leg1, Leg2 and so on, in the order of fxoParam.Legs.
 */
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using System;
using System.Collections.Generic;
using System.Text;

namespace Brivalin.DX.Common.Option {
    public class CasFxOptionPricing : FxOptionPricing {
        public override List<FXOResult> CalcPrice(List<FXOParam> fxoParams) {
            List<FXOResult> fxoResult = new List<FXOResult>();
            foreach (FXOParam fxoParam in fxoParams)
            {
                FXOResult result = CalcPrice(fxoParam);
                fxoResult.Add(result);
            }
            return fxoResult;
        }

        public override FXOResult CalcPrice(FXOParam fxoParam) {
            TRFXOParam trParam = new TRFXOParam();
            trParam.REQUESTDATALIST = new List<TRResuset>();
            TRResuset r = new TRResuset();
            r.OptionId = fxoParam.Id;
            // Only the first character of Field is sent, and a null or empty Field defaults to
            // "M", so "Mid" and "M" give the same request.
            r.FIELD = string.IsNullOrEmpty(fxoParam.Field) ? "M" : fxoParam.Field.Substring(0, 1);
            // With a target type set, the target fields come from TargetLeg and PremiumOrGreek
            // loses its commas, e.g. "1,250.5" becomes "1250.5"; without one, TARGETOPTION falls
            // back to OverrideTarget, or "Leg1" when that is null.
            if (fxoParam.TargetType != ParamElement.None)
            {
                r.TARGETTYPE = fxoParam.TargetType;
                r.TARGETOPTION = fxoParam.TargetLeg;
                r.PREMIUMORGREEK = fxoParam.PremiumOrGreek.Replace(",", "");
            }
            else
            {
                r.TARGETTYPE = ParamElement.None;
                r.TARGETOPTION = fxoParam.OverrideTarget==null? "Leg1": fxoParam.OverrideTarget;
            }
            
            r.needCalcPayoff = fxoParam.NeedCalcPayoff ? "Y" : "N";
            r.needcalcGreeks = fxoParam.NeedCalcGreeks ? "Y" : "N";
            // Payoff bounds and dates go out only when a payoff is requested. double.NaN.CompareTo
            // returns 0 only for NaN, so a NaN minX or maxX leaves that bound unset. ExpectDates
            // are joined with commas between them and none at the end, e.g. a, b, c gives "a,b,c".
            if (r.needCalcPayoff.Equals("Y"))
            {
                if (!double.NaN.CompareTo(fxoParam.minX).Equals(0))
                    r.minX = fxoParam.minX.ToString();
                if (!double.NaN.CompareTo(fxoParam.maxX).Equals(0))
                    r.MaxX = fxoParam.maxX.ToString();
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string expectDate in fxoParam.ExpectDates)
                {
                    i++;
                    sb.Append(expectDate.ToString());
                    if (i < fxoParam.ExpectDates.Length)
                        sb.Append(",");
                }
                r.ExpectDates = sb.ToString();
            }
           
            r.CALCDATE = fxoParam.PricingDate;
            r.BankClient = fxoParam.BankClient.ToString().Substring(0,1);
            r.OverrideType = fxoParam.OverrideType;
            r.OverrideTarget = fxoParam.OverrideTarget;
            // An override value without a colon is sent paired with itself, e.g. "1,000" becomes
            // "1000:1000", while "1,000:2,000" becomes "1000:2000"; commas are removed in both
            // cases.
            if (fxoParam.OverrideValue != null)
            {
                if (fxoParam.OverrideValue.Contains(":"))
                    r.OverrideOption = fxoParam.OverrideValue.Replace(",", "");
                else
                    r.OverrideOption = string.Format("{0}:{1}", fxoParam.OverrideValue, fxoParam.OverrideValue).Replace(",", "");

            }
            // PreChangePos is sent only in the target case, matching the branch above.
            if (fxoParam.TargetType != ParamElement.None)
                r.PreChangePos = fxoParam.PreChangePos;
            r.IsCustom = fxoParam.IsCustom;

            r.OPTIONLIST = new List<TRLegParam>();

            // Numbering starts at 1, so the first leg is "Leg1", which is also the default
            // TARGETOPTION above.
            int legNum = 1;
            foreach (LegParam legP in fxoParam.Legs)
            {
                TRLegParam legPNew = new TRLegParam();
                legPNew.LegNum = "Leg" + legNum.ToString();
                legPNew.STRIKE = legP.KTYPE;
                legPNew.BankClient = legP.BankClient.ToString().Substring(0, 1);
                legPNew.OPTIONTYPE = legP.OptionType.ToString();
                legPNew.DEALTYPE = legP.DealType.ToString();
                // Pair and expiry lose their separators, e.g. "EUR/USD" becomes "EURUSD" and a
                // yyyy-MM-dd or yyyy/MM/dd expiry becomes yyyyMMdd; a null pair or expiry stays
                // null.
                legPNew.UNDERLYING = legP.Pair != null ? legP.Pair.Replace("/", "") : legP.Pair;
                // Each bid/ask quote (spot, vol, swap points, domestic and foreign rate) is sent
                // as "bid:ask", and only when its quote object is present.
                if (legP.SpotRate != null)
                    legPNew.SPOT = legP.SpotRate.Bid.ToString() + ":" + legP.SpotRate.Ask.ToString();
                // Enums shrink to one-letter codes: DealOut becomes "B" and every other direction
                // "A", American exercise "A" and anything else "E", while CALLPUT and BankClient
                // take the first letter of the enum name.
                legPNew.SIDE = DealDirection.DealOut.Equals(legP.DealDirection) ? "B" : "A";
                legPNew.CALLPUT = legP.CallPut.ToString().Substring(0, 1);
                legPNew.MATURITY = legP.ExpiryDate != null ? legP.ExpiryDate.Replace("/", "").Replace("-", "") : null;
                legPNew.EXTYPE = ExType.American.Equals(legP.ExType) ? "A" : "E";
                // A NaN notional leaves Notional unset, because CompareTo treats NaN as equal only
                // to NaN.
                if (legP.NotionalAmount.CompareTo(Double.NaN) != 0)
                    legPNew.Notional = legP.NotionalAmount.ToString();
                if (legP.V != null)
                    legPNew.Vol = string.Format("{0}:{1}", legP.V.Bid, legP.V.Ask);
                if (!string.IsNullOrEmpty(legP.CALCCURVE))
                    legPNew.CALCCURVE = legP.CALCCURVE;
                //deposit
                if (legP.SwapPoints != null)
                    legPNew.SwapPoint = string.Format("{0}:{1}", legP.SwapPoints.Bid ,legP.SwapPoints.Ask);
                if (legP.rd != null)
                    legPNew.DomRate = string.Format("{0}:{1}", legP.rd.Bid, legP.rd.Ask);
                if (legP.rf != null)
                    legPNew.ForeRate = string.Format("{0}:{1}", legP.rf.Bid, legP.rf.Ask);
                //NDF
                legPNew.Exchange = legP.ExChange;

                //comm
                 legPNew.FutureendDate = legP.FutureendDate;

                legPNew.CmdtyCcy = legP.CommodityCcy;

                //Forward Starting
                if (legP.OptionType.Equals(OptionType.ForwardStart))
                    legPNew.StartDate = fxoParam.PricingDate;
                else
                    legPNew.StartDate = legP.StartWindow;
                // A ForwardStart leg takes the pricing date as its start, other legs take
                // StartWindow; every leg takes EndWindow as its end.
                legPNew.EndDate = legP.EndWindow;

                // Barrier and Rebate are sent as ToString text on every leg. The direction is "U"
                // only for BarrierDirection.Up and "D" otherwise.
                legPNew.Barrier = legP.H.ToString();
                legPNew.BarrierDirection = legP.HDirection.Equals(BarrierDirection.Up)?"U":"D";

                legPNew.Rebate = legP.Rebate.ToString();

                legPNew.PayoutType = legP.PayoutType;
                legPNew.MarketType = legP.MarketType;



                r.OPTIONLIST.Add(legPNew);
                legNum += 1;
            }
            trParam.REQUESTDATALIST.Add(r);

            // The request holds exactly one entry, so only RespDataList[0] is read back.
            GalvefenMsg<TRFXOResult> trResult = ICasSvrDALServer.RequestPricing(trParam);

            FXOResult fxoResult = new FXOResult();

            // When the response has no body, an empty FXOResult is returned with Id left at its
            // default and no payoffs or greeks.
            if (trResult.Body != null)
            {
                Result result = trResult.Body.RespDataList[0];
                fxoResult.Payoffs = new List<PayoffCurve>();
                fxoResult.Payoffs.AddRange(result.PayoffList);

                fxoResult.Ccy2Premium = result.SpotCcy2AmountPre;
                fxoResult.Delta = result.Delta;
                fxoResult.Gamma = result.Gamma;
                fxoResult.Vega = result.Vega;
                fxoResult.Theta = result.Theta;
                fxoResult.Volga = result.Volga;
                fxoResult.Vanna = result.Vanna;
                fxoResult.Rho = result.Rho;
                // Per-leg premium and greeks are copied in the order the response lists them,
                // keyed by the LegNum it returns.
                foreach (TRLegResult legResult in result.LegResultList)
                {
                    LegResult legR = new LegResult();
                    legR.LegNum = legResult.LegNum;
                    legR.Ccy2Premium = legResult.SpotCcy2AmountPre;
                    legR.Delta = legResult.Delta;
                    legR.Gamma = legResult.Gamma;
                    legR.Vega = legResult.Vega;
                    legR.Theta = legResult.Theta;
                    legR.Volga = legResult.Volga;
                    legR.Vanna = legResult.Vanna;
                    legR.Rho = legResult.Rho;
                    fxoResult.Legs.Add(legR);
                }
                fxoResult.Id = fxoParam.Id;
            }
            return fxoResult;
        }

    }
}
