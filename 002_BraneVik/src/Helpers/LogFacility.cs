/*
 * Routes System.Diagnostics.Trace output into one log file per local calendar day. Initialize
 * creates the folder, replaces every registered trace listener with a single LogFileTraceListener
 * set to Verbose, and turns on AutoFlush, so the Trace calls in LogEx reach it. Each message is
 * prefixed with local time, process name and id, and thread id. It is then appended by opening,
 * writing and closing the day's file, with short retries on I/O or access errors. Stop touches
 * only the base listener's Writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;


namespace BraneVik.Helpers
{
    public class LogFacility
    {
        private const int MaxLogWriteRetries = 5;
        private const int RetrySleepMs = 100;


        private class LogFileTraceListener : TextWriterTraceListener
        {
            /// <summary>
            /// Computed once per process, for example Name(4812): the app domain name without its
            /// extension, followed by the process id.
            /// </summary>
            private static string processName = string.Format(
                "{0}({1})",
                Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName),
                Process.GetCurrentProcess().Id);


            private readonly string _logFolder;


            /// <summary>
            /// Gets or sets the log level.
            /// </summary>
            /// <value>
            /// The log level.
            /// </value>
            public TraceEventType LogLevel { get; set; }


            public LogFileTraceListener(string logFolder)
            {
                _logFolder = logFolder;
            }

            /// <summary>
            /// Grants the built-in Users group Modify on a newly created log file; any failure is
            /// swallowed so logging continues.
            /// </summary>
            private static void ReleaseFileSecurity(string filePath)
            {
                try
                {
                    FileSecurity fSecurity = File.GetAccessControl(filePath);

                    fSecurity.AddAccessRule(new FileSystemAccessRule(
                                            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                            FileSystemRights.Modify,
                                            AccessControlType.Allow));

                    File.SetAccessControl(filePath, fSecurity);
                }
                catch { }
            }

            private void WriteLog(string logMsg)
            {
                // Named from the local date in yyyy-MM-dd form, so writes after midnight start a
                // new file.
                string filePath = Path.Combine(_logFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

                // Checked once before the attempts, so a file created by this call has its
                // permissions widened again on every retry.
                bool fileExisted = File.Exists(filePath);

                // Up to five attempts, 100 ms apart; if all of them fail the message is dropped,
                // and exceptions other than IOException and UnauthorizedAccessException reach the
                // Trace caller.
                for (int i = 0; i < MaxLogWriteRetries; i++)
                {
                    try
                    {
                        using (var writer = new StreamWriter(filePath, true))
                        {
                            if (!fileExisted)
                            {
                                ReleaseFileSecurity(filePath);
                            }

                            writer.WriteLine(logMsg);
                            // Leaves the retry loop; the using block still closes the writer
                            // first.
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(RetrySleepMs);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Thread.Sleep(RetrySleepMs);
                    }
                }
            }


            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                // TraceEventType values shrink as severity rises (Critical 1, Error 2, Warning 4,
                // Information 8, Verbose 16), so this passes the set level and everything more
                // severe; Start, Stop and other activity types are above 16 and never pass.
                if (eventType <= LogLevel)
                {
                    WriteLog(string.Format("{0} {1}[{2}] {3}: {4}",
                                            DateTime.Now.ToString("HH:mm:ss"),
                                            processName,
                                            Thread.CurrentThread.ManagedThreadId,
                                            eventType,
                                            message));
                }
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                if (eventType <= LogLevel)
                {
                    // Formats the message first and reuses the single-message overload, which
                    // repeats the level check.
                    TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
                }
            }

            public override void Write(string message)
            {
                // Plain Write and WriteLine output, which is what Trace.WriteLine in LogEx.Message
                // produces, is kept only at Verbose and tagged Debug.
                if (LogLevel == TraceEventType.Verbose)
                {
                    WriteLog(string.Format("{0} {1}[{2}] Debug: {3}",
                                            DateTime.Now.ToString("HH:mm:ss"),
                                            processName,
                                            Thread.CurrentThread.ManagedThreadId,
                                            message));
                }
            }

            public override void WriteLine(string message)
            {
                if (LogLevel == TraceEventType.Verbose)
                {
                    WriteLog(string.Format("{0} {1}[{2}] Debug: {3}",
                                            DateTime.Now.ToString("HH:mm:ss"),
                                            processName,
                                            Thread.CurrentThread.ManagedThreadId,
                                            message));
                }
            }
        }


        /// <summary>
        /// Initializes the log facility with the specified log folder.
        /// </summary>
        /// <param name="asMaster">Not used.</param>
        /// <param name="logFolder">The log folder.</param>
        public static void Initialize(bool asMaster, string logFolder)
        {
            _logFolder = logFolder;

            // Create the log folder if necessary.
            if (!Directory.Exists(_logFolder))
            {
                Directory.CreateDirectory(_logFolder);
            }


            // Clearing first also removes the default listener, so trace output goes only to the
            // log file; calling Initialize again replaces the previous listener.
            System.Diagnostics.Trace.Listeners.Clear();
            _logListener = new LogFileTraceListener(_logFolder);
            _logListener.LogLevel = TraceEventType.Verbose;
            System.Diagnostics.Trace.Listeners.Add(_logListener);
            System.Diagnostics.Trace.AutoFlush = true;
        }


        /// <summary>
        /// Stops this instance.
        /// </summary>
        public static void Stop()
        {
            // Closes and clears the inherited Writer only if one was assigned; WriteLog uses its
            // own StreamWriter for each message, and the listener stays registered.
            if (_logListener != null && _logListener.Writer != null)
            {
                _logListener.Writer.Close();
                _logListener.Writer = null;
            }
        }


        private static LogFileTraceListener _logListener;
        private static string _logFolder;
    }
}
