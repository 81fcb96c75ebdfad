using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Sydaro.CommonUtils.Profiling {
    /// <summary>
    /// Not in use by parsers, may still be used externally. Scheduled for removal
    /// </summary>
    [Obsolete("Not in use by parsers, may still be used externally. Scheduled for removal", false)]
    public class Profile : IDisposable {
        /// <summary>
        /// Used to determine if profile records anything.
        /// </summary>
        public enum EnableEnum {
            Off = 0,
            Production = 10, // Useful for use in deployed systems
            Quantiles = 20, // Slower but more info than needed for production
            Diagnostic = 50 // For use in development diagnostics
        }

        private ProfilingKey _ProfilingKey;
        /// <summary>
        /// Set to -1 once disposed or discarded, so Dispose records a given instance at most once.
        /// </summary>
        private long _startTimeTicks;

        #region Shared Data
        private static volatile EnableEnum _Enable = EnableEnum.Production;
        private static volatile Stopwatch _SharedStopwatch;
        private static long _InitFrequency;
        private static Dictionary<string, ProfilingResults> _DataByTask;
        private static Dictionary<ulong, long> _InFlight;

        public static EnableEnum Enable {
            get { return _Enable; }
            set {
                _Enable = value;
            }
        }

        static Profile() {
            _InitFrequency = Stopwatch.Frequency;
            _DataByTask = new Dictionary<string, ProfilingResults>(100);
            _InFlight = new Dictionary<ulong, long>(20);
            _SharedStopwatch = Stopwatch.StartNew();
            _Enable = EnableEnum.Production;
        }
        #endregion // Shared Data

        public static string CodeLocation() {
            return "CodeLocation not available";
        }

        public delegate string AppStringDelegate();

        // Methods to compute conversion factors that can convert raw timing deltas into
        // times in various units.
        public static double FactorForMilliSeconds() {
            // Multiplying a tick delta by this factor gives milliseconds. Example: at 10,000,000
            // ticks per second the factor is 0.0001, so 25,000 ticks is 2.5 ms.
            long freq = Stopwatch.Frequency;
            return 1000.0 / freq;
        }

        public static double FactorForSeconds() {
            long freq = Stopwatch.Frequency;
            return 1.0 / freq;
        }

        public static double FactorForMicroSeconds() {
            long freq = Stopwatch.Frequency;
            return 1000000.0 / freq;
        }

        public static void Start(string task, string artifact) {
            if (_Enable == EnableEnum.Off)
                return;

            // Task and artifact hash codes are combined here exactly as in ProfilingKey, so that
            // Finish and FinishDiscard can find the same entry again.
            ulong key = ProfilingKey.ComputeHash(task, artifact);

            lock (_InFlight) {
                // Start keys only on the hash of task and artifact, so a second Start for the same
                // pair before its Finish restarts that pair's timing.
                _InFlight[key] = _SharedStopwatch.ElapsedTicks;
            }
        }

        public static void Finish(string task, string artifact) {
            if (_Enable == EnableEnum.Off)
                return;

            long endTime = _SharedStopwatch.ElapsedTicks;
            ProfilingKey key = new ProfilingKey(task, artifact, null);
            StoreFinishResult(endTime, key);
        }

        public static void Finish(string task, string artifact, AppStringDelegate appStringDelegate) {
            if (_Enable == EnableEnum.Off)
                return;

            long endTime = _SharedStopwatch.ElapsedTicks;
            ProfilingKey key = new ProfilingKey(task, artifact, appStringDelegate);
            StoreFinishResult(endTime, key);
        }

        public static void Finish(string task, string artifact, string format, params object[] parameters) {
            if (_Enable == EnableEnum.Off)
                return;

            long endTime = _SharedStopwatch.ElapsedTicks;
            ProfilingKey key = new ProfilingKey(task, artifact, format, parameters);
            StoreFinishResult(endTime, key);
        }

        public static void FinishDiscard(string task, string artifact) {
            if (_Enable == EnableEnum.Off)
                return;

            ulong key = ProfilingKey.ComputeHash(task, artifact);
            lock (_InFlight) {
                if (_InFlight.ContainsKey(key))
                    _InFlight.Remove(key);
            }
        }

        private static void StoreFinishResult(long endTime, ProfilingKey key) {
            long elapsed = -1;
            lock (_InFlight) {
                long startTime;
                // A Finish with no matching Start finds no entry, so elapsed stays -1 and nothing
                // is recorded.
                if (_InFlight.TryGetValue(key.Hash, out startTime)) {
                    elapsed = endTime - startTime;
                    _InFlight.Remove(key.Hash);
                }
            }
            if (elapsed != -1)
                StoreResult(key, elapsed);
        }

        /// <summary>
        /// Compatibility constructor to maintain source compatibility with existing code
        /// </summary>
        /// <param name="task">Identifies the code doing work (see @remarks)</param>
        /// <param name="artifact">A string as unique as needed to distinguish the instance being operated on (see @remarks)</param>
        public Profile(string task, string artifact)
        {
            if (_Enable == EnableEnum.Off)
                return;

            _ProfilingKey = new ProfilingKey(task, artifact, null);
            _startTimeTicks = _SharedStopwatch.ElapsedTicks;
        }

        /// <summary>
        /// NOTE: This constructor DOES NOT call ToString() on the argument. It is intended for buildtime defined
        ///       System.String's.
        /// </summary>
        /// <param name="task">Identifies the code doing work (see @remarks)</param>
        /// <param name="artifact">A string as unique as needed to distinguish the instance being operated on (see @remarks)</param>
        /// <param name="appStringDelegate">A delegate to call to compute a string to associate with a slow call</param>
        public Profile(string task, string artifact, AppStringDelegate appStringDelegate)
        {
            if (_Enable == EnableEnum.Off)
                return;

            _ProfilingKey = new ProfilingKey(task, artifact, appStringDelegate);
            _startTimeTicks = _SharedStopwatch.ElapsedTicks;
        }

        /// <summary>
        /// Construct that incurs runtime costs to always build diagnostic messages. Use only when
        /// diagnostic message info is required. Other constructors avoid these costs by deferring
        /// until needed.
        /// <param name="task">Identifies the code doing work</param>
        /// <param name="artifact">A string as unique as needed to distinguish the instance being operated on</param>
        /// <param name="format">A format string for String.Format</param>
        /// <param name="parameters">parameters to use as args to String.Format</param>
        /// </summary>
        public Profile(string task, string artifact, string format, params object[] parameters)
        {
            if (_Enable == EnableEnum.Off)
                return;

            _ProfilingKey = new ProfilingKey(task, artifact, format, parameters);
            _startTimeTicks = _SharedStopwatch.ElapsedTicks;
        }

        public void Dispose() {
            if (_Enable == EnableEnum.Off)
                return;
            // -1 marks an instance that has already been disposed or discarded. When profiling was
            // Off at construction, the key stays null and there is nothing to record.
            if (_startTimeTicks == -1 || _ProfilingKey == null)
                return; // Already disposed or discarded, or never started.

            // From here to the end of the function we'd like to minimize execution time as much as possible.
            // To reduce noise, the overhead of the Dispose() method is added to the profile results (though
            // unavoidable, it is less than a microsecond)
            long endTimeTicks = _SharedStopwatch.ElapsedTicks;
            long totalTicks = endTimeTicks - _startTimeTicks;

            StoreResult(_ProfilingKey, totalTicks);

            _startTimeTicks = -1;   // Make sure a second call to dispose doesn't record the same event again
        }

        public void Discard() {
            if (_Enable == EnableEnum.Off)
                return;

            _startTimeTicks = -1;  // Avoid futur Dispose
        }

        /// <summary>
        /// Results are aggregated per task only; the artifact and details are kept just for the
        /// single worst call.
        /// </summary>
        internal static void StoreResult(ProfilingKey key, long elapsedTicks) {
            lock (_DataByTask) {
                ProfilingResults results;
                if (_DataByTask.TryGetValue(key.Task, out results)) {
                    results.Count += 1;
                    results.Sum += elapsedTicks;
                    // EachTime exists only if the task's first result arrived at Quantiles level
                    // or above. Raising Enable later never starts collecting per-call times for
                    // tasks already present.
                    if (results.EachTime != null)
                        results.EachTime.Add((float)(elapsedTicks * Profile.FactorForMilliSeconds()));
                    if (elapsedTicks > results.WorstTicks) {
                        results.WorstTicks = elapsedTicks;
                        results.WorstArtifact = key.Artifact;
                        if (key.DetailDelegate != null)
                            results.WorstDetails = key.DetailDelegate();
                        else if (key.DetailFormat != null && key.DetailParams != null && key.DetailParams.Length > 0)
                            results.WorstDetails = String.Format(key.DetailFormat, key.DetailParams);
                        else if (key.DetailFormat != null)
                            results.WorstDetails = key.DetailFormat;
                        else
                            results.WorstDetails = null;
                    }
                } else {
                    results = new ProfilingResults();
                    results.Count = 1;
                    results.Sum = elapsedTicks;
                    results.WorstTicks = elapsedTicks;
                    results.WorstArtifact = key.Artifact;
                    if (Profile.Enable >= EnableEnum.Quantiles) {
                        results.EachTime = new List<float>(1000);
                        results.EachTime.Add((float)(elapsedTicks * Profile.FactorForMilliSeconds()));
                    }
                    if (key.DetailDelegate != null) {
                        results.WorstDetails = key.DetailDelegate();
                    } else if (key.DetailFormat != null && key.DetailParams != null && key.DetailParams.Length > 0)
                        results.WorstDetails = String.Format(key.DetailFormat, key.DetailParams);
                    else if (key.DetailFormat != null)
                        results.WorstDetails = key.DetailFormat;
                    else
                        results.WorstDetails = null;
                    _DataByTask.Add(key.Task, results);
                }
            }
        }

        internal class ProfilingResults {
            public long Count;
            /// <summary>
            /// Sum is kept as a double so long runs cannot overflow a long tick total. The average
            /// divides it by Count.
            /// </summary>
            public double Sum; // in ticks, not scaled to seconds or anything
            public List<float> EachTime;
            public long WorstTicks;
            public string WorstArtifact;
            public string WorstDetails;
        }

        internal class ProfilingKey {
            internal readonly String Task;
            internal readonly String Artifact;
            internal readonly ulong Hash;

            internal readonly AppStringDelegate DetailDelegate;
            internal readonly String DetailFormat;
            internal readonly Object[] DetailParams;

            /// <param name="task">Must be a string that doesn't change round to round (so no instance data)</param>
            /// <param name="artifact">Artifact's id, can be null</param>
            internal ProfilingKey(String task, String artifact, AppStringDelegate detailDelegate) {
                this.Task = task;
                this.Artifact = artifact;
                if (artifact == null)
                    this.Hash = (ulong)task.GetHashCode();
                else
                    this.Hash = (ulong)task.GetHashCode() + ((ulong)artifact.GetHashCode() << 32);
                this.DetailDelegate = detailDelegate;
            }

            /// <param name="task">Must be a string that doesn't change round to round (so no instance data)</param>
            /// <param name="artifact">Artifact's id, can be null</param>
            internal ProfilingKey(String task, String artifact, String detailFormat, Object[] detailParams) {
                this.Task = task;
                this.Artifact = artifact;
                if (artifact == null)
                    this.Hash = (ulong)task.GetHashCode();
                else
                    this.Hash = (ulong)task.GetHashCode() + ((ulong)artifact.GetHashCode() << 32);
                DetailFormat = detailFormat;
                DetailParams = detailParams;
            }

            internal static UInt64 ComputeHash(string task, string artifact) {
                if (artifact == null)
                    return (ulong)task.GetHashCode();
                else
                    return ((ulong)task.GetHashCode()) + (((ulong)artifact.GetHashCode()) << 32);
            }
        }

        public static void ShowPerformance(string command, string outputPath, int quantileCount) {
            Stream outputStream = null;
            if (string.IsNullOrEmpty(outputPath)) {
                outputStream = Console.OpenStandardOutput();
                Console.WriteLine(Process.GetCurrentProcess().ProcessName + " - " + Process.GetCurrentProcess().MainWindowTitle);
                Console.WriteLine("App Name - " + AppDomain.CurrentDomain.FriendlyName);
            } else
                outputStream = new FileStream(outputPath, FileMode.Create);

            UTF8Encoding utf8Encoding = new UTF8Encoding(false, true);
            // Disposing the writer also closes outputStream, including the standard output stream
            // when no path is given.
            using (BinaryWriter bw = new BinaryWriter(outputStream, utf8Encoding)) {
                double conversionFactorToMilliSeconds = Profile.FactorForMilliSeconds();
                lock (_DataByTask) {
                    List<String> taskList = _DataByTask.Keys.ToList();
                    taskList.Sort();
                    foreach (string task in taskList) {
                        string quantiles = "";
                        ProfilingResults results = _DataByTask[task];
                        // Count is at least 1 for every stored task, so this division is never by
                        // zero. Example: Sum 30000 ticks, Count 3, freq 10 MHz gives 1.0 ms.
                        double average = results.Sum / results.Count * conversionFactorToMilliSeconds;
                        double worst = results.WorstTicks * conversionFactorToMilliSeconds;

                        List<float> times = results.EachTime;
                        if (quantileCount > 0 && results.EachTime != null && results.EachTime.Count > 0) {
                            double percentDelta = (1.0 / quantileCount);  // EG: quantileCount == 4 -> percentDelta = 0.25
                            double percentIncrementAmount = 100.0 / quantileCount; // EG: quantileCount == 4 -> wordingPercentIndex Added each iteration = 25
                            StringBuilder sb = new StringBuilder();
                            int timeCount = times.Count;
                            // This sorts the stored list in place, so later Quantiles reports keep
                            // the sorted order and new times get appended after it.
                            times.Sort();

                            if (quantileCount == 1) {
                                // Return the median
                                sb.Append(String.Format(" Q50: {0:0.0}", times[Math.Min((int)Math.Round(0.5 * timeCount), timeCount - 1)]));
                            } else {
                                for (int idx = 0; idx <= quantileCount; idx++)
                                    sb.Append(String.Format(" Q{0}: {1:0.0}", (int)Math.Round(idx * percentIncrementAmount), times[Math.Min((int)Math.Round(idx * percentDelta * timeCount), timeCount - 1)]));
                            }
                            quantiles = sb.ToString();
                        }
                        string str = null;
                        // Any quantileCount of 0 or more gives the short line without the worst
                        // case; only a negative count prints Worst, Artifact and Details.
                        if (quantileCount >= 0)
                            str = String.Format("Task: '{0}' Count: {1,4} Ave: {2:0.0}{3}\n", task, results.Count, average, quantiles);
                        else
                            str = String.Format("Task: '{0}' Count: {1,4} Ave: {2:0.0} Worst: {3:0.0}{4}{5}{6}{7}\n", task, results.Count, average, worst, (results.WorstArtifact != null ? " Artifact: " : ""), results.WorstArtifact, (results.WorstDetails != null ? " Details: " : ""), results.WorstDetails);
                        bw.Write(utf8Encoding.GetBytes(str));
                    }
                }
            }
        }
        public static void DisplayTimerProperties() {
            if (Stopwatch.IsHighResolution)
                Console.WriteLine("Operations timed using the system's high-resolution performance counter.");
            else
                Console.WriteLine("Operations timed using the DateTime class.");
            long finalFreq = Stopwatch.Frequency;
            if (finalFreq != _InitFrequency)
                Console.WriteLine("Init Freq: {0} != Final Freq: {1}", _InitFrequency, finalFreq);
            Console.WriteLine("  Timer frequency in ticks per second = {0}", finalFreq);
            // This is integer division, so frequencies above 1 GHz print 0 ns per tick.
            long nanosecPerTick = (1000L * 1000L * 1000L) / finalFreq;
            Console.WriteLine("  Timer resolution is {0} nanoseconds per tick", nanosecPerTick);
        }
    }
}
