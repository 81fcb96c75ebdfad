/*
 * Routes System.Diagnostics.Trace output into daily text files in one folder. Initialize replaces
 * all registered trace listeners with a single LogFileTraceListener set to Verbose. The listener
 * opens, appends to and closes the file for every message, retrying briefly when the file is busy.
 * It prefixes each line with local time, process tag, managed thread id and event type.
 */
using System;
using System.Diagnostics;
using System.Xml.XPath;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace BraneVik.Helpers
{
    public class LogFacility
    {
        #region Private

        /// <summary>
        /// Computed once per process from the app domain's friendly name without extension plus the
        /// process id in parentheses, so lines from different processes in a shared file can be
        /// told apart.
        /// </summary>
        private static string processName = String.Format("{0}({1})", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName), Process.GetCurrentProcess().Id);

        private const int   MaxLogWriteRetries = 5;
        private const int   RetrySleepMs = 100;

        private class LogFileTraceListener : TextWriterTraceListener
        {
            private string _logFolder;

            public TraceEventType LogLevel { get; set; }

            public LogFileTraceListener(string logFolder)
            {
                _logFolder = logFolder;

            }

            /// <summary>
            /// Adds an Allow rule giving the built-in Users group Modify rights on the log file;
            /// any failure is swallowed so the write still proceeds.
            /// </summary>
            static private void ReleaseFileSecurity(string filePath)
            {
                try
                {
                    // Get user's file security object.
                    FileSecurity fSecurity = File.GetAccessControl(filePath);

                    //// Add the FileSystemAccessRule to the security settings.
                    fSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                                                     FileSystemRights.Modify, AccessControlType.Allow));

                    //// Set the new access settings.
                    File.SetAccessControl(filePath, fSecurity);
                }
                catch { }
            }

            /// <summary>
            /// Writes to one file per local calendar day, named from DateTime.Now, so a message
            /// after local midnight starts a new file. Makes up to five attempts 100 ms apart on
            /// IOException or UnauthorizedAccessException; if all of them fail, the message is
            /// dropped silently.
            /// </summary>
            private void WriteLog(string logMsg)
            {
                string logFilePath = Path.Combine(_logFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

                var fileExists = File.Exists(logFilePath);

                for (int i = 0; i < MaxLogWriteRetries; i++)
                {
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(logFilePath, true))
                        {
                            // fileExists was sampled before opening, so the ACL change runs only
                            // when the file did not exist before this message.
                            if (!fileExists)
                            {
                                ReleaseFileSecurity(logFilePath);
                            }
                            sw.WriteLine(logMsg);
                            break;
                        }
                    }
                    catch (IOException) { Thread.Sleep(RetrySleepMs); }
                    catch (UnauthorizedAccessException) { Thread.Sleep(RetrySleepMs); }
                }
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                // TraceEventType values grow as severity drops, from Critical lowest to Verbose
                // highest. A test of <= LogLevel therefore passes the level and everything more
                // severe, and at Verbose all events pass.
                if (eventType <= LogLevel)
                {
                    WriteLog(String.Format("{0} {1}[{2}] {3}: {4}", DateTime.Now.ToString("HH:mm:ss"), processName, Thread.CurrentThread.ManagedThreadId, eventType, message));
                }
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                if (eventType <= LogLevel)
                {
                    TraceEvent(eventCache, source, eventType, id, String.Format(format, args));
                }
            }

            /// <summary>
            /// Plain Write and WriteLine output, which Trace.WriteLine produces, is kept only at
            /// Verbose and tagged Debug.
            /// </summary>
            public override void Write(string message)
            {
                if (LogLevel == TraceEventType.Verbose)
                {
                    WriteLog(String.Format("{0} {1}[{2}] Debug: {3}", DateTime.Now.ToString("HH:mm:ss"), processName, Thread.CurrentThread.ManagedThreadId, message));
                }
            }

            public override void WriteLine(string message)
            {
                if (LogLevel == TraceEventType.Verbose)
                {
                    WriteLog(String.Format("{0} {1}[{2}] Debug: {3}", DateTime.Now.ToString("HH:mm:ss"), processName, Thread.CurrentThread.ManagedThreadId, message));
                }
            }
        }

        private static LogFileTraceListener _logListener;

        private static string _logFolder;

        #endregion

        #region Public

        static public void Initialize(bool asMaster, string logFolder)
        {
            _logFolder = logFolder;

            if (!Directory.Exists(_logFolder))
            {
                Directory.CreateDirectory(_logFolder);
            }

            //// Create and register trace listeners
            Trace.Listeners.Clear();
            // Clear has already removed the default listener, so from here on trace output goes
            // only to this file listener.
            _logListener = new LogFileTraceListener(_logFolder);
            _logListener.LogLevel = TraceEventType.Verbose;
            Trace.Listeners.Add(_logListener);
            Trace.AutoFlush = true;
        }

        static public void Stop()
        {
            if (_logListener != null && _logListener.Writer != null)
            {
                _logListener.Writer.Close();
                _logListener.Writer = null;
            }
        }

        #endregion
    }
}
