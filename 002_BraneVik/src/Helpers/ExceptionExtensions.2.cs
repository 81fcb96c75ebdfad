/*
 * Renders an exception as labelled text sections: its message, the inner exception rendered
 * recursively, an optional stack trace, and an optional caller note at the end.
 */
using System;
using System.Text;

namespace BraneVik.Helpers
{
    public static class ExceptionExtensions
    {
        static public string Stringify(this Exception self, bool includeStackTrace = true, string msg = "")
        {
            var es = new StringBuilder();
            es.AppendLine("EXCEPTION");
            es.AppendLine("\nMESSAGE");
            es.AppendLine(self.Message);

            if (self.InnerException != null)
            {
                es.AppendLine("\nINNER EXCEPTION MESSAGE");
                // The recursion passes includeStackTrace but not msg, so the note appears once,
                // after the outermost exception's sections.
                es.AppendLine(self.InnerException.Stringify(includeStackTrace));
            }

            if (includeStackTrace)
            {
                es.AppendLine("\nSTACK TRACE");
                es.AppendLine(self.StackTrace);
            }

            if (!String.IsNullOrEmpty(msg))
            {
                es.AppendFormat("ADDITIONAL INFORMATION: {0}{1}", msg, Environment.NewLine);
            }

            return es.ToString();
        }
    }
}
