using System;
using System.Runtime.CompilerServices;
using System.Text;


namespace BraneVik.Helpers
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Returns a string representation of the specified exception.
        /// </summary>
        /// <param name="self">The exception instance.</param>
        /// <param name="includeStackTrace">If true include the inner exception stack trace, otherwise do not.</param>
        /// <param name="msg">optional message to include.</param>
        /// <returns>A string representation of the specified exception.</returns>
        public static string Stringify(this Exception self, bool includeStackTrace = true, string msg = "")
        {
            
            var builder = new StringBuilder();

            builder.AppendLine("EXCEPTION");

            builder.AppendLine("\nMESSAGE");
            builder.AppendLine(self.Message);


            if (self.InnerException != null)
            {
                builder.AppendLine("\nINNER EXCEPTION MESSAGE");
                // Inner exceptions are formatted recursively with the same stack-trace choice but
                // without msg, so the additional information appears once, after the outermost
                // stack trace.
                builder.AppendLine(Stringify(self.InnerException, includeStackTrace));
            }


            if (includeStackTrace)
            {
                builder.AppendLine("\nSTACK TRACE");
                builder.AppendLine(self.StackTrace);
            }


            // A null or empty msg adds no section.
            if (!string.IsNullOrEmpty(msg))
            {
                builder.AppendFormat("ADDITIONAL INFORMATION: {0}{1}", msg, Environment.NewLine);
            }

            return builder.ToString();
        }
    }
}
