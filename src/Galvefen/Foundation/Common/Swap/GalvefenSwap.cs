/*
 * Builds the cash flows of a two-leg swap and solves one leg's rate so that both legs are worth
 * the same. Each leg comes from LegFlows, which takes the schedule, today, year fractions and
 * discount factors from GalvefenFoundationCommon and drops periods already paid. A leg whose
 * fxRate is not 1 is converted into the other leg's currency and discounted on that leg's curve.
 * The methods return 0 on success and -1 on any failed schedule or NaN value.
 */
using System.Collections.Generic;
using Galvefen.Fundation.Common.Quant;

namespace Galvefen.Foundation.Common.Swap
{
    /// <summary>
    /// 互换两腿现金流与估值
    /// </summary>
    public class GalvefenSwap
    {
        /// <summary>
        /// 一条腿：曲线名、本金、类型（0浮动，1固定）、每年付息次数、汇率、利率（固定腿票息，浮动腿点差；-1000为待求）
        /// </summary>
        public struct strLegData
        {
            public string shortName;
            public double notional;
            public int legType;
            public int legRest;
            public double fxRate;
            public double legRate;
        }

        /// <summary>
        /// 一期现金流
        /// </summary>
        public struct strPayData
        {
            public int endDay;
            public double accrual;
            public double legCF;
            public double legDF;
            public double fxForward;
        }

        /// <summary>
        /// 两腿现金流：固定腿 本金 x 票息 x 计息期，浮动腿 本金 x (远期 + 点差) x 计息期，折现因子取自腿的曲线（换汇的腿按远期汇率换算，以另一腿的曲线折现）
        /// </summary>
        public static int SwapValue(ref strLegData leg1, ref strLegData leg2, int start, int end, int adjust,
            ref List<strPayData> cf1, ref List<strPayData> cf2)
        {
            // Flows are appended to whatever cf1 and cf2 already hold, and leg2 is built only if
            // leg1 succeeded.
            if (LegFlows(leg1, leg2.shortName, start, end, adjust, cf1) == -1 || LegFlows(leg2, leg1.shortName, start, end, adjust, cf2) == -1)
                return -1;
            return 0;
        }

        /// <summary>
        /// 求标为-1000的腿的利率，使互换价值为零
        /// </summary>
        public static int SwapByZero1(ref strLegData leg1, ref strLegData leg2, int start, int end, int adjust,
            ref List<strPayData> cf1, ref List<strPayData> cf2)
        {
            // leg1 is solved when its rate is -1000; otherwise leg2 is.
            bool first = leg1.legRate == -1000;
            // strLegData is a struct, so solve and other are copies, and only the assignments
            // below change the caller's legs.
            strLegData solve = first ? leg1 : leg2;
            strLegData other = first ? leg2 : leg1;
            // With rate 0, each unit of rate adds notional x accrual per period, so the leg's
            // value is linear in the rate.
            solve.legRate = 0;
            var cfSolve = new List<strPayData>();
            var cfOther = new List<strPayData>();
            if (LegFlows(solve, other.shortName, start, end, adjust, cfSolve) == -1 || LegFlows(other, solve.shortName, start, end, adjust, cfOther) == -1)
                return -1;
            double pv0 = 0, pvOther = 0, annuity = 0;
            foreach (var p in cfSolve)
            {
                pv0 += p.legCF * p.fxForward * p.legDF;
                // The annuity is the value of a rate of 1 on the solving leg, in the same currency
                // and discounting as its flows.
                annuity += solve.notional * p.accrual * p.fxForward * p.legDF;
            }
            foreach (var p in cfOther)
                pvOther += p.legCF * p.fxForward * p.legDF;
            if (annuity == 0)
                return -1;
            if (first)
                leg1.legRate = (pvOther - pv0) / annuity;
            else
                leg2.legRate = (pvOther - pv0) / annuity;
            // Both legs are rebuilt so that the returned flows carry the solved rate.
            return SwapValue(ref leg1, ref leg2, start, end, adjust, ref cf1, ref cf2);
        }

        private static int LegFlows(strLegData leg, string otherCurve, int start, int end, int adjust, List<strPayData> cf)
        {
            var schedule = new List<GalvefenFoundationCommon.strDateSection>();
            if (GalvefenFoundationCommon.ScheduleGenerator(null, start, end, leg.legRest, adjust, ref schedule) == -1)
                return -1;
            int today = GalvefenFoundationCommon.Today;
            foreach (var s in schedule)
            {
                // Periods ending today or earlier have already paid and are left out.
                if (s.endDay <= today)
                    continue;
                var p = new strPayData() { endDay = s.endDay, fxForward = leg.fxRate };
                p.accrual = GalvefenFoundationCommon.YearFrac(s.startDay, s.endDay);
                p.legDF = GalvefenFoundationCommon.DF(leg.shortName, today, s.endDay);
                if (leg.legType == 0)
                {
                    // 区间远期利率：(DF(起息)/DF(付息) - 1) / 计息期（已起息的区间自今日起）
                    double fwd = (GalvefenFoundationCommon.DF(leg.shortName, today, System.Math.Max(today, s.startDay)) / p.legDF - 1) / p.accrual;
                    // For example, notional 1,000,000 at a forward of 2% plus a spread of 0.001
                    // over accrual 0.5 gives 10,500.
                    p.legCF = leg.notional * (fwd + leg.legRate) * p.accrual;
                }
                else
                {
                    p.legCF = leg.notional * leg.legRate * p.accrual;
                }
                if (leg.fxRate != 1)
                {
                    // 换成另一腿（功能货币）的腿：远期汇率 = 即期 x 本腿DF / 另一腿DF（利率平价），折现取另一腿的曲线
                    double otherDF = GalvefenFoundationCommon.DF(otherCurve, today, s.endDay);
                    // For example, spot 7 with this leg's DF 0.98 and the other DF 0.99 gives
                    // about 6.93.
                    p.fxForward = leg.fxRate * p.legDF / otherDF;
                    p.legDF = otherDF;
                }
                // A NaN fails the leg, but the earlier periods stay in cf.
                if (double.IsNaN(p.legDF) || double.IsNaN(p.legCF))
                    return -1;
                cf.Add(p);
            }
            return 0;
        }
    }
}
