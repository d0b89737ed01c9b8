/*
 * Gives every caller one shared root logger, which forwards warnings to an external LogHelper.
 */
namespace Galvefen.Foundation.Utils.Logger
{
    public class LoggerManager
    {
        private static readonly LoggerManager instance = new LoggerManager();
        /// <summary>
        /// GetRootLogger returns this same writer on every call.
        /// </summary>
        private readonly LogWriter root = new LogWriter();

        public static LoggerManager Instance()
        {
            return instance;
        }

        public LogWriter GetRootLogger()
        {
            return root;
        }
    }

    /// <summary>
    /// Writes through LogHelper.
    /// </summary>
    public class LogWriter
    {
        public void Warn(string message)
        {
            Brivalin.Common.LogHelper.Warn(message);
        }
    }
}
