/*
 * Carries one tenor's computed maturity date and derives its day count from it, counting whole
 * days from the server's current date to Maturity.
 */
using Brivalin.Common;
using Galvefen.Foundation.Utils;
using System;

namespace Brivalin.DX.Common.Option.Func
{
    /// <summary>
    /// FuncOut
    /// </summary>
    public class FuncOut
    {
        /// <summary>
        /// 输入Tenor
        /// </summary>
        public string Tenor { get; set; }

        /// <summary>
        /// 到期日
        /// </summary>
        public string Maturity { get; set; }

        /// <summary>
        /// D天数
        /// </summary>
        public int Days
        {
            get
            {
                DateTime dateTime;
                // Unparsable Maturity text yields 0, and a maturity three days before the server
                // date gives -3.
                if (DateExHelper.TryParseExact(Maturity, out dateTime))
                    return (dateTime.Date - DateTimeEx.ServerTime.Date).Days;
                return 0;
            }
        }
    }
}
