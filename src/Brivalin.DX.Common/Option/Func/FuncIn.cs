using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.Func
{
    /// <summary>
    /// FuncIn
    /// </summary>
    public class FuncIn
    {
        /// <summary>
        /// 脚本类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 交易对
        /// </summary>
        public string Underlying { get; set; }

        /// <summary>
        /// 计算日期 
        /// </summary>
        public string CalcDate { get; set; }


        /// <summary>
        /// Tenors
        /// </summary>
        public List<string> Tenors
        {
            get { return tenors; }
            set { tenors = value; }
        }
        /// <summary>
        /// Starts as an empty list, so a caller that never sets Tenors gets an empty result from
        /// CalcDate; the setter accepts null as given.
        /// </summary>
        private List<string> tenors = new List<string>();

        /// <summary>
        /// 大假持有日
        /// </summary>
        public string Dmc { get; set; }

        /// <summary>
        /// 小假持有日
        /// </summary>
        public string Emc { get; set; }

    }
}
