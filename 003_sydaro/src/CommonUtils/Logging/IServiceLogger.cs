using System;
using System.Net.Sockets;

namespace Sydaro.CommonUtils.Logging
{
    [Obsolete( "Not in use by parsers, may still be used externally. Scheduled for removal", false )]
    public interface IServiceLogger : IDisposable
    {
        /// <summary>
        /// The timestamp is passed in by the caller rather than taken when the call is made.
        /// </summary>
        void Log( DateTime timestamp, LogLevel level, string tag, string message );
        void Flush();
    }

    [Obsolete( "Not in use by parsers, may still be used externally. Scheduled for removal", false )]
    public enum LogLevel
    {
        None = 0,

        /// <summary>
        /// This shares value 0 with None, so a stored value of 0 cannot tell the two apart, and
        /// converting 0 back to a name may give either one.
        /// </summary>
        Malware = 0,

        Error = 1,

        Warning = 2,

        /// <summary>
        /// Used to log messages that might be especially useful for
        /// reconstructing an incident or tracking code flow through
        /// various services.
        /// </summary>
        Info = 3,

        /// <summary>
        /// Message to help isolate problems or by our developers to track 
        /// down root cause of a problem. Not usually found in industry log
        /// format, this is our extension to help manage log during development.
        /// </summary>
        Debug = 4,

        /// <summary>
        /// The values rise as messages grow more detailed, so a numeric threshold can filter by
        /// level.
        /// </summary>
        Verbose = 5,
    }


    /// <summary>
    ///  Facilities used in RFC 3164/RFC 5424 spec describing different
    ///  log message types / classifications for Syslog
    /// </summary>
    [Obsolete( "Not in use by parsers, may still be used externally. Scheduled for removal", false )]
    public enum SyslogFacility
    {
        /// <summary>
        /// The numbers are the syslog facility codes and must not be renumbered.
        /// </summary>
        Kernel = 0,
        User = 1,
        Mail = 2,
        System = 3,
        Security = 4,
        Internal = 5,
        Printer = 6,
        News = 7,
        UUCP = 8,
        Clock = 9,
        Security2 = 10,
        Ftp = 11,
        Ntp = 12,
        Audit = 13,
        Alert = 14,
        Clock2 = 15,
        Local0 = 16,
        Local1 = 17,
        Local2 = 18,
        Local3 = 19,
        Local4 = 20,
        Local5 = 21,
        Local6 = 22,
        Local7 = 23,
    }

    /// <summary>
    /// Severity used in RFC 3164/RFC 5424
    /// </summary>
    [Obsolete( "Not in use by parsers, may still be used externally. Scheduled for removal", false )]
    public enum SyslogSeverity
    {
        /// <summary>
        /// Lower numbers mean higher severity, the reverse of LogLevel, so the two cannot be mapped
        /// by value.
        /// </summary>
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7
    }
    
    [Obsolete( "Not in use by parsers, may still be used externally. Scheduled for removal", false )]
    public enum SyslogRFC
    {
        /// <summary>
        /// Each value equals its RFC number.
        /// </summary>
        RFC3164 = 3164,
        RFC5424 = 5424
    }
}
