/*
 * Thin wrappers that send log lines to Trace at information, warning or error level. An exception
 * is logged as its ToString text, which carries type, message and stack trace.
 */
using System;
using System.Diagnostics;

namespace Brivalin.Common
{
    /// <summary>
    /// Writes the library's log lines to System.Diagnostics.Trace.
    /// </summary>
    public static class LogHelper
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Warn(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Error(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
