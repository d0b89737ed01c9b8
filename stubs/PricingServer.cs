using Brivalin.Common;
using Brivalin.Common.Calender;
using Brivalin.DX.Common.Option;
using Brivalin.DX.Common.Option.FloatingRates;
using Galvefen.DAL.Interface.Pricing;
using Galvefen.Foundation.Common.FxOptionPricing.Model;
using Galvefen.Foundation.Message;
using System;
using System.Linq;

namespace Brivalin.DX.Common.Stubs
{
    /// <summary>
    /// Stands in for the pricing servers behind IPsSvrDALServer (TR/MCP option prices, vol surfaces, yield and swap
    /// curves, tenor dates) and ICasSvrDALServer (CAS option prices). Each request is computed with this library's
    /// own classes from the values it carries: options by FxOptionPricing (PricingEngineFactory, CalStrikeByType,
    /// CalPayoff), vol surfaces by VolSurfaceImpl, yield curves by YieldCurveImpl (IrDataCurve bootstrap; the rates
    /// of the data keys from Store's DxYieldcurveDatavalues rows), swap points by MdtSwapCurveImpl, tenor dates by
    /// MdtFuncImpl, all on Calender. Wire Calender, Store and (for the rates of vol surfaces, else 0) FloatingRates.
    /// </summary>
    public partial class PricingServer : IPsSvrDALServer, ICasSvrDALServer
    {
        public ICalender Calender { get; set; }

        public TableStore Store { get; set; }

        public IFloatingRates FloatingRates { get; set; }

        /// <summary>Every market value is in the request: no pair, surface or curve lookups.</summary>
        private class Analytics : FxOptionPricing
        {
            public override void LoadConfig()
            {
            }
        }

        private readonly Analytics analytics = new Analytics();

        /// <summary>
        /// Each structure priced as given (a TARGETTYPE other than none is refused); FIELD M, B or A prices every
        /// "bid:ask" input at its mid, bid or ask; STRIKE is a number or a strike type ("%25" is "%").
        /// </summary>
        public GalvefenMsg<TRFXOResult> RequestPricing(TRFXOParam param)
        {
            GalvefenMsg<TRFXOResult> msg = new GalvefenMsg<TRFXOResult> { Body = new TRFXOResult() };
            foreach (TRResuset r in param.REQUESTDATALIST)
            {
                if (r.TARGETTYPE != ParamElement.None)
                    return new GalvefenMsg<TRFXOResult> { Header = new MsgHeader { Code = -1, Message = "TARGETTYPE " + r.TARGETTYPE + " is not served" } };
                FXOParam p = new FXOParam
                {
                    Id = r.OptionId,
                    PricingDate = string.IsNullOrEmpty(r.CALCDATE) ? DateTimeEx.ServerTime.ToString("yyyyMMdd") : Date(r.CALCDATE),
                    BankClient = "C".Equals(r.BankClient) ? BankClient.ClientBank : BankClient.OurBank,
                    NeedCalcGreeks = "Y".Equals(r.needcalcGreeks),
                    NeedCalcPayoff = "Y".Equals(r.needCalcPayoff),
                    ExpectDates = (r.ExpectDates ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Date).ToArray(),
                    minX = Num(r.minX),
                    maxX = Num(r.MaxX)
                };
                foreach (TRLegParam l in r.OPTIONLIST)
                    p.Legs.Add(Leg(l, r.FIELD, p.PricingDate));

                FXOResult f = analytics.CalcPrice(p);
                Result result = Fill(new Result(), f);
                result.PayoffList.AddRange(f.Payoffs ?? Enumerable.Empty<PayoffCurve>());
                for (int i = 0; i < f.Legs.Count; i++)
                {
                    LegResult l = f.Legs[i];
                    LegParam lp = p.Legs[i];
                    result.LegResultList.Add(Fill(new TRLegResult
                    {
                        LegNum = l.LegNum, ExpiryDate = lp.ExpiryDate, Spot = l.SpotRate, Swappoint = l.SwapPoints,
                        Dcurverate = l.DomRate, Fcurverate = l.ForeRate, Strike = new BidAsk { Bid = lp.K, Ask = lp.K },
                        Volatility = l.Volatility, DomDF = l.DomDF, ForeDF = l.ForeDF
                    }, l));
                }
                msg.Body.RespDataList.Add(result);
            }
            return msg;
        }

        private LegParam Leg(TRLegParam l, string field, string tradeDate)
        {
            LegParam leg = new LegParam
            {
                LegNum = l.LegNum, Pair = l.UNDERLYING, TradeDate = tradeDate, ExpiryDate = Date(l.MATURITY),
                CallPut = "P".Equals(l.CALLPUT) ? CallPut.Put : CallPut.Call,
                DealDirection = "A".Equals(l.SIDE) ? DealDirection.Sell : DealDirection.Buy,
                BankClient = "C".Equals(l.BankClient) ? BankClient.ClientBank : BankClient.OurBank,
                OptionType = Enum.Parse<OptionType>(l.OPTIONTYPE),
                DealType = Enum.Parse<DealType>(l.DEALTYPE),
                ExType = "A".Equals(l.EXTYPE) ? ExType.American : ExType.European,
                NotionalAmount = Num(l.Notional),
                H = Num(l.Barrier),
                HDirection = "U".Equals(l.BarrierDirection) ? BarrierDirection.Up : BarrierDirection.Down,
                Rebate = double.IsNaN(Num(l.Rebate)) ? 0 : Num(l.Rebate),
                StartWindow = l.StartDate, EndWindow = l.EndDate, PayoutType = l.PayoutType, MarketType = l.MarketType,
                ExChange = l.Exchange, CommodityCcy = l.CmdtyCcy, FutureendDate = l.FutureendDate, CALCCURVE = l.CALCCURVE,
                SurfaceShortname = l.VOLSHORTNAME,
                SpotRate = Side(l.SPOT, field), V = Side(l.Vol, field), rd = Side(l.DomRate, field),
                rf = Side(l.ForeRate, field), SwapPoints = Side(l.SwapPoint, field)
            };
            string strike = (l.STRIKE ?? "").Replace("%25", "%");
            leg.K = Num(strike);
            if (double.IsNaN(leg.K) && strike.Length > 0)
                leg.K = analytics.CalStrikeByType(strike, leg.CallPut.ToString(), Bid(leg.SpotRate), Bid(leg.rd), Bid(leg.rf), Bid(leg.V), tradeDate, leg.ExpiryDate);
            return leg;
        }

        /// <summary>"bid:ask" at the side FIELD picks (M or none: the mid), the same value on both sides.</summary>
        private static BidAsk Side(string s, string field)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            string[] v = s.Split(':');
            double bid = Num(v[0]), ask = Num(v[v.Length - 1]);
            double x = "B".Equals(field) ? bid : "A".Equals(field) ? ask : (bid + ask) / 2;
            return new BidAsk { Bid = x, Ask = x };
        }

        private static double Bid(BidAsk v)
        {
            return v == null ? double.NaN : v.Bid;
        }

        private static double Num(string s)
        {
            double d;
            return double.TryParse(s, out d) ? d : double.NaN;
        }

        private static string Date(string s)
        {
            return s?.Replace("/", "").Replace("-", "");
        }

        private static T Fill<T>(T t, PremiumResult r) where T : TRPremium
        {
            t.Premium = r.P;
            t.SpotCcy1PerPre = r.Ccy1PerPrice;
            t.SpotCcy2PerPre = r.Ccy2PerPrice;
            t.SpotCcy1PipsPre = r.Ccy1PipsPrice;
            t.SpotCcy2PipsPre = r.Ccy2PipsPrice;
            t.SpotCcy1AmountPre = r.Ccy1Premium;
            t.SpotCcy2AmountPre = r.Ccy2Premium;
            t.FwdCcy1PerPre = r.FCcy1PerPrice;
            t.FwdCcy2PerPre = r.FCcy2PerPrice;
            t.FwdCcy1PipsPre = r.FCcy1PipsPrice;
            t.FwdCcy2PipsPre = r.FCcy2PipsPrice;
            t.FwdCcy1AmountPre = r.FCcy1Premium;
            t.FwdCcy2AmountPre = r.FCcy2Premium;
            t.Delta = r.Delta;
            t.Gamma = r.Gamma;
            t.Vega = r.Vega;
            t.Theta = r.Theta;
            t.Volga = r.Volga;
            t.Vanna = r.Vanna;
            t.Rho = r.Rho;
            return t;
        }
    }
}
