using System;
using System.Diagnostics;


namespace BraneVik.Helpers
{
    internal static class LogEx
    {
        public static string Format(string source, string msg)
        {
            return string.Format("[{0}] {1}", source, msg);
        }

        public static void Message(string source, string msg)
        {
            // Written through Trace.WriteLine, which the file listener records only at Verbose
            // level.
            Trace.WriteLine(Format(source, msg));
        }

        public static void Error(string source, string msg)
        {
            Trace.TraceError(msg);
        }

        /// <summary>
        /// Sent as an Error trace event, which passes the listener level check at Verbose and at
        /// every stricter setting.
        /// </summary>
        public static void Exception(string source, Exception ex, string msg = "")
        {
            // The second parameter passed to ExceptionExtensions.Stringify signifies whether or not
            // to include a stack trace. It is set to `false` to keep the logs small.
            Trace.TraceError(Format(source, ex.Stringify(false, msg)));
        }

        internal static void Initialize(string logFolder)
        {
            LogFacility.Initialize(false, logFolder);
        }

        internal static void Dispose()
        {
            LogFacility.Stop();
        }
    }
}
