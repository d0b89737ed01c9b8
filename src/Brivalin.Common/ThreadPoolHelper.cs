using System.Threading;

namespace Brivalin.Common
{
    public static class ThreadPoolHelper
    {
        public static bool QueueUserWorkItem(WaitCallback callBack)
        {
            return ThreadPool.QueueUserWorkItem(callBack);
        }
    }
}
