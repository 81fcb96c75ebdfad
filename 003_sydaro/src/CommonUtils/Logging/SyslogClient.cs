using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sydaro.CommonUtils.Logging {
    /// <summary>
    /// Not in use by parsers, may still be used externally. Scheduled for removal
    /// </summary>
    [Obsolete("Not in use by parsers, may still be used externally. Scheduled for removal", false)]
    public class SyslogClient : IServiceLogger, IDisposable {
        const int DefaultSyslogPort = 514;               // syslog udp port (default)
        const int TagStringMaxLength = 32;
        const SyslogSeverity DefaultMalwareSeverity = SyslogSeverity.Alert;
        const SyslogSeverity DefaultSeverityFilter = SyslogSeverity.Warning;
        const SyslogFacility DefaultSyslogFacility = SyslogFacility.Security;
        const SyslogRFC DefaultSyslogProtocol = SyslogRFC.RFC5424;
        const int DefaultRefreshInterval = 300;          // seconds
        const int MinimumRefreshInterval = 60;           // seconds

        #region Private fields

        private Thread _UpdateConfigThread;
        private volatile bool _ExitUpdateConfigThread;

        private readonly string _MachineName;
        private readonly string _ApplicationName;
        private readonly int _ProcessId;

        private volatile UdpClient _UdpClient;
        /// <summary>
        /// This string holds the UTF-8 byte order mark. It is written into the RFC 5424 header just
        /// before the message, and it is the last thing in that header.
        /// </summary>
        private readonly string _ByteOrderMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

        private readonly Object _ConfigLock = new Object();
        private EventWaitHandle _UpdateConfigThreadWakeEvent = new AutoResetEvent(false); 
        #endregion

        #region Public properties
        public SyslogSeverity SeverityFilter { get; set; }        // set to the lowest acceptable severity (Debug/7|All to disable filter)
        public SyslogSeverity MalwareSeverity { get; set; }       // syslog severity level for MALWARE_FOUND messages (normally Alert/1)
        public SyslogFacility Facility { get; set; }              // set to an appropriate facility (unused facilities may be re-definable)
        public SyslogRFC Protocol { get; set; }                   // RFC 3164 means hostname is included in the initial chunk, 
                                                                  //                         UTF-8 is not available, 
                                                                  //                         currently essential for syslog-ng, rsyslog at least
        public int RefreshInterval { get; private set; }          // seconds between synchronisation attempts
        public string Hostname { get; private set; }
        public int Port { get; private set; } 
        #endregion

        public SyslogClient() {
            RefreshInterval = 0;    // do not refresh by default

            _MachineName = ToASCIINoSpace(Environment.MachineName, 255);

            _ApplicationName = ToASCIINoSpace(AppDomain.CurrentDomain.FriendlyName, 48);

            _ProcessId = Process.GetCurrentProcess().Id;

            // Defaults
            SeverityFilter = DefaultSeverityFilter;
            MalwareSeverity = DefaultMalwareSeverity;
            Facility = DefaultSyslogFacility;
            Protocol = DefaultSyslogProtocol;
            Port = DefaultSyslogPort;
        }

        /// <summary>
        /// Constructor which also sets synchronisation mode.
        /// </summary>
        /// <param name="requestRefreshInterval">0 disables synchronisation, 1 uses the default interval
        /// (a value of at least 60 sets the number of seconds between synchronisation attempts)</param>
        public SyslogClient(int requestRefreshInterval) {
            _MachineName = ToASCIINoSpace(Environment.MachineName, 255);

            _ApplicationName = ToASCIINoSpace(AppDomain.CurrentDomain.FriendlyName, 48);

            _ProcessId = Process.GetCurrentProcess().Id;

            // Defaults
            SeverityFilter = DefaultSeverityFilter;
            MalwareSeverity = DefaultMalwareSeverity;
            Facility = DefaultSyslogFacility;
            Protocol = DefaultSyslogProtocol;
            Port = DefaultSyslogPort;

            if (requestRefreshInterval == 0)
                RefreshInterval = 0;
            else if (requestRefreshInterval == 1)
                RefreshInterval = DefaultRefreshInterval;
            else if (requestRefreshInterval >= MinimumRefreshInterval)
                RefreshInterval = requestRefreshInterval;
            else {
                Console.Error.WriteLine("SyslogClient - Invalid requested RefreshInterval: {0}, using default of {1}", requestRefreshInterval, DefaultRefreshInterval);
                RefreshInterval = DefaultRefreshInterval;
            }

            if (RefreshInterval > 0) {
                _UpdateConfigThread = new Thread(UpdateConfigThreadProc);
                _UpdateConfigThread.Name = "SyslogClient.UpdateConfigThread";
                _UpdateConfigThread.IsBackground = true;    // does not keep the process alive
                _UpdateConfigThread.Start();
            }
        }

        /// <summary>
        /// Synchronise the syslog configuration now. The method handles parameter validation.
        /// </summary>
        public void UpdateDestination() {
            // validate settings
            if (String.IsNullOrEmpty(Hostname) ||
                    Port <= 0 ||
                    Port > 65535)
                return;

            UdpClient newUdpClient = null;
            try {
                newUdpClient = new UdpClient(Hostname, Port);
            } catch (SocketException) {
                return;
            }

            UdpClient oldUdpClient;
            lock (_ConfigLock) {
                oldUdpClient = _UdpClient;
                _UdpClient = newUdpClient;  // atomic
            }

            // close outside the lock
            try {
                if (oldUdpClient != null)
                    oldUdpClient.Close();
            } catch (SocketException) { }
        }

        /// <summary>
        /// ConfigureDestination configures the host and port the SyslogClient sends to.
        ///  
        /// Typically this is paired with the no-arg constructor as a means of providing "static" configuration
        /// for the syslog client.
        /// 
        /// Returns true if successful. If it returns false, the last configuration may have become invalid.
        /// </summary>
        public bool ConfigureDestination(string hostname, int port = DefaultSyslogPort) {
            // This is true only when the same non-null host and port are being set again. Only in
            // that case does a socket failure return early and keep the current client.
            bool explicitConfigRetained = (Hostname != null && hostname != null && Hostname.Equals(hostname) && Port == port);

            // Hostname and Port are updated even when creating the socket fails, so the refresh
            // thread keeps retrying the new destination.
            Hostname = hostname;
            Port = port;

            UdpClient newUdpClient = null;

            if (hostname != null) {
                try {
                    newUdpClient = new UdpClient(hostname, port);
                } catch (SocketException) {
                    if (explicitConfigRetained)
                        return false;
                }
            }
            UdpClient oldUdpClient;
            lock (_ConfigLock) {
                oldUdpClient = _UdpClient;
                _UdpClient = newUdpClient;  // atomic
            }

            // close oustide the lock
            try {
                if (oldUdpClient != null)
                    oldUdpClient.Close();
            } catch (SocketException) { }

            return newUdpClient != null;
        }

        public void Log(DateTime timestamp, LogLevel level, string tag, string message) {
            if (_UdpClient == null)
                return;

            SyslogSeverity severity = SyslogSeverityFromLogLevel(level);
            // A numerically larger syslog severity is less severe, so this drops anything below
            // the filter.
            if (severity > SeverityFilter)
                return;

            // prepare the syslog message header
            byte[] header = null;
            if (Protocol == SyslogRFC.RFC3164) {
                // from http://tools.ietf.org/html/rfc3164
                // timestamp is local time
                // time zone is omitted
                header = Encoding.ASCII.GetBytes(String.Format("<{0}>{1} {2} {3}: ",
                    ComputePriority(Facility, severity),
                    timestamp.ToLocalTime().ToString("MMM dd HH':'mm':'ss", CultureInfo.InvariantCulture),
                    _MachineName,
                    ToASCIINoSpace(tag, TagStringMaxLength)
                    ));
            } else {
                if (String.IsNullOrEmpty(tag))
                    tag = "-";

                // ignore MSGID - Syslog.TagMaxLength enforced by calling ToASCIINoSpace(...)
                // ignore STRUCTURED-DATA - helpful project stuff, e.g. Sydaro product name/version
                header = Encoding.UTF8.GetBytes(String.Format("<{0}>{1} {2} {3} {4} {5} {6} - {7}",
                    ComputePriority(Facility, severity),
                    1, // versionNumber = 1
                    timestamp.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"),   // Zulu required for udp transport
                    _MachineName,       // HOSTNAME is machine at the start of the BSOD
                    _ApplicationName,   // APP-NAME is sensor exe, (disambiguate sensor.exe and c:\program_files\sydaro\desktop\sydarosvc.exe)
                    _ProcessId,         // PROCID is process pid
                    ToASCIINoSpace(tag, TagStringMaxLength),    // Core uses MSGID for the MALWARE_FOUND filter already
                    _ByteOrderMarkUtf8  // trigger writing BOM in UTF-8 (absence of BOM means native endianness/charset)

                    ));
            }

            // prepare the byte array for the message
            byte[] messageBytes = null;
            if (message != null) {
                // The whole datagram is kept to 1024 bytes; the message gets whatever the header
                // leaves over.
                int messageSize = 1024 - header.Length;

                // Convert string to UTF-8 and ensure it fits in a UDP packet
                char[] messageArray = message.ToCharArray();
                int idx = (messageArray.Length <= messageSize) ? messageArray.Length : messageSize;
                while (idx > 0) {
                    // UTF-8 can take up to 4 bytes per char, so the char count is cut back until
                    // the encoded size fits. Example: 1100 bytes against a 1000 limit drops 25
                    // chars. UTF8Encoding(true) only controls the preamble, and GetBytes does not
                    // emit it.
                    messageBytes = new UTF8Encoding(true).GetBytes(messageArray, 0, idx);
                    if (messageBytes.Length <= messageSize)
                        break;
                    // too long, shorten by a quarter of the excess each time (may take some iterations)
                    int delta = (messageBytes.Length - messageSize) / 4;
                    // Cutting a char count that splits a surrogate pair leaves an unpaired
                    // surrogate, which this encoder writes as a replacement character.
                    idx -= (delta > 0) ? delta : 1;
                    messageBytes = null;
                }
            }

            // concatenate header and message parts
            byte[] outputBuffer;
            if (messageBytes != null) {
                outputBuffer = new byte[header.Length + messageBytes.Length];
                Array.Copy(header, 0, outputBuffer, 0, header.Length);
                Array.Copy(messageBytes, 0, outputBuffer, header.Length, messageBytes.Length);
            } else {
                outputBuffer = header;
            }

            // Assignment is atomic, no more lock-free GC causing a crash
            lock (_ConfigLock) {
                var localUdpClient = _UdpClient;

                if (localUdpClient != null) {
                    try {
                        localUdpClient.Send(outputBuffer, outputBuffer.Length);
                    } catch (SocketException) {
                        // ignore transport failures until another log is sent, or die gracefully on close
                    }
                }
            }
        }

        public void Flush() { /* no-op */ }

        /// <summary>
        /// Close the native synchronisation event and the underlying connection. There is no way to undo this.
        /// </summary>
        public void Dispose() {
            // stop using the members first, avoiding race conditions
            _ExitUpdateConfigThread = true;
            // Setting the wake event lets the refresh thread see the exit flag without waiting out
            // the interval; the event is closed only once that thread has ended.
            _UpdateConfigThreadWakeEvent?.Set();
            _UpdateConfigThread?.Join();

            // release this thread's reference provisionally
            _UpdateConfigThreadWakeEvent?.Close();
            _UpdateConfigThreadWakeEvent = null;

            _UpdateConfigThread = null;

            UdpClient udpClient;
            lock (_ConfigLock) {
                udpClient = _UdpClient;
                _UdpClient = null;
            }

            try {
                if (udpClient != null)
                    udpClient.Close();
            } catch (Exception) { }
        }

        internal int ComputePriority(SyslogFacility facility, SyslogSeverity severity) {
            // Example: facility 4 with severity 1 gives priority 33.
            return (int)facility * 8 + (int)severity;
        }

        internal SyslogSeverity SyslogSeverityFromLogLevel(LogLevel level) {
            switch (level) {
                case LogLevel.None:
                    return MalwareSeverity;
                case LogLevel.Error:
                    return SyslogSeverity.Error;
                case LogLevel.Warning:
                    return SyslogSeverity.Warning;
                case LogLevel.Info:
                    return SyslogSeverity.Notice;
                case LogLevel.Debug:
                    return SyslogSeverity.Informational;
                case LogLevel.Verbose:
                    return SyslogSeverity.Debug;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateConfigThreadProc() {
            while (!_ExitUpdateConfigThread) {
                // Wait until next synchronisation due
                _UpdateConfigThreadWakeEvent.WaitOne(RefreshInterval * 1000);

                if (_ExitUpdateConfigThread)
                    break;

                UpdateDestination();
            }
        }

        #region Private string manipulation methods

        /// <summary>
        /// Truncate the string if maxLength is specified.
        /// 
        /// Replace space with underscore (space is the separator between named fields in the message header.
        /// 
        /// Replace anything outside US-ASCII printing characters with question marks ('?')
        /// </summary>
        /// <param name="s"></param>
        /// <param name="maxLength">-1 for no limit</param>
        /// <returns></returns>
        internal static string ToASCIINoSpace(string s, int maxLength) {
            if (s == null)
                return null;

            char[] chars;

            // A negative maxLength keeps the whole string.
            if (maxLength >= 0 && maxLength < s.Length)
                chars = s.ToCharArray(0, maxLength);
            else
                chars = s.ToCharArray();

            for (int i = 0; i < chars.Length; ++i) {
                if (chars[i] == ' ')
                    chars[i] = '_';
                else if (chars[i] < 32 || chars[i] > 126)
                    chars[i] = '?';
            }

            // Dots replace the last three kept chars only when truncation happened and at least 6
            // chars remain. Example: maxLength 8 on a 20-char name gives 5 chars plus "...".
            if (chars.Length < s.Length && chars.Length >= 6) {
                // inform viewer that the string has been truncated
                for (int i = chars.Length - 3; i < chars.Length; ++i)
                    chars[i] = '.';
            }

            return new string(chars);
        }

        internal static string ToASCIINoSpace(string s) {
            return ToASCIINoSpace(s, -1);
        }
        #endregion
    }
}
