using Galvefen.Foundation.Message;

namespace Brivalin.Common
{
    public static class WebServicesHelper
    {
        /// <summary>
        /// True when the header says success (Code 0); a failure is logged when log is true.
        /// </summary>
        public static bool CheckResult(MsgHeader header, bool log = true)
        {
            if (header != null && header.Code == 0)
                return true;
            if (log)
                LogHelper.Warn(string.Format("Server call failed, code:{0}, message:{1}", header == null ? "null" : header.Code.ToString(), header == null ? "" : header.Message));
            return false;
        }
    }
}
