using Brivalin.Common.Core;
using System;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.Func
{
    /// <summary>
    /// BaseFunc
    /// </summary>
    public abstract class BaseFunc: IFunc, IBaseData
    {
        /// <summary>
        /// CalcDate
        /// </summary>
        /// <param name="funcIn"></param>
        /// <returns></returns>
        public abstract List<FuncOut> CalcDate(FuncIn funcIn);

        /// <summary>
        /// Load
        /// </summary>
        public void Load()
        {

        }

        /// <summary>
        /// UnLoad
        /// </summary>
        public void UnLoad()
        {

        }
    }
}
