/*
 * Thin static front over System.Diagnostics.Trace that prefixes messages with a bracketed source,
 * so Format("Program", "done") gives "[Program] done". It also starts and stops the file logging
 * set up by LogFacility.
 */
using System;
using System.Diagnostics;

namespace BraneVik.Helpers
{
    internal static class LogEx
    {
        static public string Format(string source, string msg)
        {
            return String.Format("[{0}] {1}", source, msg);
        }

        static public void Message(string source, string msg)
        {
            Trace.WriteLine(LogEx.Format(source, msg));
        }

        static public void Error(string source, string msg)
        {
            Trace.TraceError(msg);
        }

        static public void Exception(string source, Exception ex, string msg = "")
        {
            // Exceptions are rendered without stack traces and logged at error level.
            Trace.TraceError(LogEx.Format(source, ex.Stringify(false, msg)));
        }

        #region Log Facility Management

        static internal void Initialize(string logFolder)
        {
            LogFacility.Initialize(false, logFolder);
        }

        static internal void Dispose()
        {
            LogFacility.Stop();
        }

        #endregion Log Facility Management
    }
}
