using System;
using System.Threading;

namespace Brivalin.Common
{
    public static class ThreadPoolHelper
    {
        /// <summary>
        /// Queues the work item; an exception it throws is logged, not left to end the process.
        /// </summary>
        public static bool QueueUserWorkItem(WaitCallback callBack)
        {
            // The return value only says whether the item was queued. An exception thrown by
            // callBack reaches the log and nothing else, so the caller never sees it.
            return ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    callBack(o);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            });
        }
    }
}
