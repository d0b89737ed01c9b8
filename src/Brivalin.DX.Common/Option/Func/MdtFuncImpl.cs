/*
 * Computes maturity dates locally: each requested tenor is advanced from the calculation date with
 * the injected calendar for the given underlying, and the results come back in tenor order.
 */
using Brivalin.Common;
using Brivalin.Common.Calender;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.Func
{
    /// <summary>
    /// MdtFuncImpl
    /// </summary>
    public class MdtFuncImpl : BaseFunc
    {
        /// <summary>
        /// ICalender
        /// </summary>
        public ICalender ICalender { get; set; }


        /// <summary>
        /// CalcDate
        /// </summary>
        /// <param name="funcIn"></param>
        /// <returns></returns>
        public override List<FuncOut> CalcDate(FuncIn funcIn)
        {
            // An empty CalcDate is filled with today's server date and written back onto the
            // caller's FuncIn.
            if (string.IsNullOrEmpty(funcIn.CalcDate))
            {
                funcIn.CalcDate = DateTimeEx.ServerTime.ToString("yyyyMMdd");
            }

            List<FuncOut> lstOut = new List<FuncOut>();
            // CalcDate must be purely digits; anything else makes int.Parse throw out of this
            // method.
            int calcDate = int.Parse(funcIn.CalcDate);

            foreach (var tenor in funcIn.Tenors)
            {
                var item = new FuncOut();
                item.Tenor = tenor;
                item.Maturity = ICalender.AdvanceDateSimple(funcIn.Underlying, calcDate, tenor, 1).ToString("yyyyMMdd");
                lstOut.Add(item);
            }

            return lstOut;
        }
    }
}
