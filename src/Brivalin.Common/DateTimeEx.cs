using System;

namespace Brivalin.Common
{
    public static class DateTimeEx
    {
        /// <summary>
        /// Now on the server's clock: local now plus LocalParams.ADD_ServerTimeTicks.
        /// </summary>
        public static DateTime ServerTime
        {
            get { return new DateTime(DateTime.Now.Ticks + Pingo.Utils.Constants.LocalParams.ADD_ServerTimeTicks); }
        }
    }
}
