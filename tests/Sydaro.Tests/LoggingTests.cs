/*
 * Tests SyslogClient by sending real UDP datagrams to a loopback receiver and checking both
 * message formats. It also tests Profile's timing report for tasks that are finished, unmatched,
 * started twice, or made while profiling was off. Profile keeps its records in static state shared
 * across tests, so every task name used here is unique to this test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sydaro.CommonUtils.Logging;
using Sydaro.CommonUtils.Profiling;
using Xunit;

namespace Sydaro.Tests
{
    public class LoggingTests
    {
        private static string Receive(UdpClient receiver)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            return Encoding.UTF8.GetString(receiver.Receive(ref from));
        }

        [Fact]
        public void SyslogDatagramsReachTheConfiguredPort()
        {
            // Binding to port 0 lets the system pick a free port, which is then read back from
            // LocalEndPoint. The five-second timeout makes a lost datagram fail the test instead
            // of hanging it.
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var client = new SyslogClient())
            {
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                Assert.True(client.ConfigureDestination("127.0.0.1", port));

                // Security facility (4) and Error severity (3) give priority 35.
                client.Log(DateTime.UtcNow, LogLevel.Error, "my tag", "hello syslog");
                string rfc5424 = Receive(receiver);
                // The expected prefix is priority 35 followed by protocol version 1.
                Assert.StartsWith("<35>1 ", rfc5424);
                // The header ends in the UTF-8 byte order mark, EF BB BF.
                Assert.EndsWith(" my_tag - \uFEFFhello syslog", rfc5424);

                // Switches to the older format. The Debug message is expected to be dropped,
                // because the next datagram received is the Warning.
                client.Protocol = SyslogRFC.RFC3164;
                client.Log(DateTime.UtcNow, LogLevel.Debug, "my tag", "filtered out");
                // The month is the English abbreviation, whatever the culture.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                try
                {
                    // A Warning in the same facility gives priority 36, that is 4 times 8 plus 4.
                    client.Log(new DateTime(2026, 2, 3, 4, 5, 6, DateTimeKind.Local), LogLevel.Warning, "my tag", "hello again");
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                string rfc3164 = Receive(receiver);
                Assert.StartsWith("<36>Feb 03 04:05:06 ", rfc3164);
                // The space in the tag is expected to become an underscore in both formats.
                Assert.EndsWith(" my_tag: hello again", rfc3164);
            }
        }

        [Fact]
        public void ProfileReportsTimedTasks()
        {
            // Disposing the Profile ends its timing, so the using block records one call.
            using (new Profile("profile-using", "artifact-1"))
            {
                Thread.Sleep(2);
            }
            Profile.Start("profile-start", "artifact-2");
            Profile.Finish("profile-start", "artifact-2");
            // Finishing a task that was never started records nothing.
            Profile.Finish("profile-never-started", "artifact-3");
            // A second start before the finish restarts the timing; one call is recorded.
            Profile.Start("profile-started-twice", "artifact-4");
            Profile.Start("profile-started-twice", "artifact-4");
            Profile.Finish("profile-started-twice", "artifact-4");
            // Made while profiling was off: nothing to record when disposed once it is on again.
            Profile.Enable = Profile.EnableEnum.Off;
            var madeOff = new Profile("profile-made-off", "artifact-5");
            Profile.Enable = Profile.EnableEnum.Production;
            madeOff.Dispose();

            string path = Path.GetTempFileName();
            try
            {
                Profile.ShowPerformance("test", path, -1);
                string report = File.ReadAllText(path);

                Assert.Contains("Task: 'profile-using' Count:    1 Ave: ", report);
                Assert.Contains(" Artifact: artifact-1", report);
                Assert.Contains("Task: 'profile-start' Count:    1 Ave: ", report);
                Assert.DoesNotContain("profile-never-started", report);
                Assert.Contains("Task: 'profile-started-twice' Count:    1 Ave: ", report);
                Assert.DoesNotContain("profile-made-off", report);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
