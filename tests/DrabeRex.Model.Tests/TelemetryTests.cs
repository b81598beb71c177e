/*
 * Runs the DrabeRexFacade telemetry against a local TestServer. Each test composes the facade for
 * a uniquely named app, adds events to the local store and sends them. It then checks the returned
 * send status, the requests and bodies the server received, and how many entries stay stored. The
 * facade's host and composition are static, so each test composes it again before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AlbeLix.Models;
using CytaLin;
using CytaLin.Commons.Enumerations;
using DrabeRex.Model.Helper;
using DrabeRex.Model.Telemetry.Remote.Enums;
using RestSharp;
using TestHelpers;
using Xunit;

namespace DrabeRex.Model.Tests
{
    public class TelemetryTests : IDisposable
    {
        /// <summary>
        /// One log is shared by all tests of the class and writes to a fixed file in the temp
        /// folder.
        /// </summary>
        private static readonly Log Log = new Log(null, "1", CytaLinLevel.Info, Path.Combine(Path.GetTempPath(), "draberex-tests.log"), logSystemInformation: false, logAppInformation: false);
        /// <summary>
        /// Counts posts in the chunk test; xUnit creates an instance per test, so the count starts
        /// at 0.
        /// </summary>
        private int _posts;
        /// <summary>
        /// A unique company name gives each test its own local telemetry store.
        /// </summary>
        private readonly AppInformation _app = new AppInformation { AppName = "SyncManager", CompanyName = "DrabeRexTests-" + Guid.NewGuid().ToString("N"), AppId = 47, Version = 24.5, Purpose = Purpose.Full };

        public void Dispose()
        {
            // Removes the folder two levels above the telemetry file, with everything below it.
            var directory = Path.GetDirectoryName(Path.GetDirectoryName(DrabeRexFacade.GetLocalTelemetryFilePath(_app)));
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
        }

        // As AbstractApplication.InitializeTelemetry composes it, with the host pointed at the test server.
        private void Compose(TestServer server, int flowIdThreshold = 100)
        {
            // The host is static, so it is set before each composition to send this test's
            // requests to this test's server.
            DrabeRexFacade.RemoteTelemetryHost = server.Url;
            DrabeRexFacade.Compose(_app, null, flowIdThreshold, Log);
        }

        /// <summary>
        /// Each event carries one "category" key, so the number of matches in a body is its number
        /// of events.
        /// </summary>
        private static int EventCount(string body) => Regex.Matches(body, "\"category\"").Count;

        [Fact]
        public void EventsAreKeptAcrossRestartsSentAndKeptWhenServerSaysRetryLater()
        {
            var answer = TestServer.Text(200, "{}");
            // The handler reads answer when each request arrives, so reassigning it later changes
            // the server's replies.
            using (var server = new TestServer(r => answer))
            {
                Compose(server);
                DrabeRexFacade.AddLocalEventTelemetry("application", "start", false);
                DrabeRexFacade.AddLocalEventTelemetry("UsageData", "SyncJob created", "SyncDirection:Both");
                Assert.Equal(2, DrabeRexFacade.GetTelemetryEntryCount());

                // The two events survive a new composition, because they are kept in the local
                // store.
                Compose(server);
                Assert.Equal(2, DrabeRexFacade.GetTelemetryEntryCount());

                Assert.Equal(TelemetrySendStatus.Ok, DrabeRexFacade.SendLocalTelemetry(true));
                Assert.Equal(0, DrabeRexFacade.GetTelemetryEntryCount());
                Assert.StartsWith("POST /telemetry/events?access_token=", server.Requests.Single());
                Assert.Contains("\"action\":\"SyncJob created\"", server.Bodies[0]);
                Assert.Contains("\"appId\":47", server.Bodies[0]);

                answer = TestServer.Text(503, "", "120");
                DrabeRexFacade.AddLocalEventTelemetry("application", "shutdown", false);
                // After the 503, the later send and SendOrAddEventTelemetry give TooManyRequests
                // without posting: requests stay at 2 (one 200, one 503), and shutdown plus the
                // added install leave 2 entries.
                Assert.Equal(TelemetrySendStatus.ServerMaintenance, DrabeRexFacade.SendLocalTelemetry(true));
                Assert.Equal(TelemetrySendStatus.TooManyRequests, DrabeRexFacade.SendLocalTelemetry(true));
                Assert.Equal(TelemetrySendStatus.TooManyRequests, DrabeRexFacade.SendOrAddEventTelemetry("application", "install"));
                Assert.Equal(2, server.Requests.Count);
                Assert.Equal(2, DrabeRexFacade.GetTelemetryEntryCount());
            }
        }

        [Fact]
        public void EventsGoInChunksOfHundredAndOnlySentChunksAreRemoved()
        {
            // Only the second post gets 500; every other post gets 200.
            using (var server = new TestServer(r => TestServer.Text(++_posts == 2 ? 500 : 200, "")))
            {
                Compose(server);
                for (int i = 0; i < 250; i++) DrabeRexFacade.AddLocalEventTelemetry("c", "a" + i);

                Assert.Equal(TelemetrySendStatus.InternalServerError, DrabeRexFacade.SendLocalTelemetry(true));
                Assert.Equal(new[] { 100, 100 }, server.Bodies.Select(EventCount));
                // The first chunk of 100 was accepted and the second failed, so only 100 of the
                // 250 are removed, leaving 150.
                Assert.Equal(150, DrabeRexFacade.GetTelemetryEntryCount());

                Assert.Equal(TelemetrySendStatus.Ok, DrabeRexFacade.SendLocalTelemetry(true));
                // The failed chunk is sent again, so the 150 left go out as 100 and 50.
                Assert.Equal(new[] { 100, 100, 100, 50 }, server.Bodies.Select(EventCount));
                Assert.Equal(0, DrabeRexFacade.GetTelemetryEntryCount());
            }
        }

        [Fact]
        public void SendingIsBlockedByFlowIdAndByNextUploadTimeUnlessForced()
        {
            using (var server = new TestServer(r => TestServer.Text(200, "")))
            {
                // A flow id threshold of 0 blocks even a forced send.
                Compose(server, 0);
                DrabeRexFacade.AddLocalEventTelemetry("application", "start", false);
                Assert.Equal(TelemetrySendStatus.BlockedByFlowId, DrabeRexFacade.SendLocalTelemetry(true));

                Compose(server);
                // With the default threshold a forced send goes through, but an unforced one still
                // waits for the next upload time and makes no request.
                Assert.Equal(TelemetrySendStatus.BlockedByNextUploadDateTime, DrabeRexFacade.SendLocalTelemetry(false));
                Assert.Empty(server.Requests);
                Assert.Equal(TelemetrySendStatus.Ok, DrabeRexFacade.SendLocalTelemetry(true));
                // The forced send emptied the store, so nothing is left to send.
                Assert.Equal(TelemetrySendStatus.NoData, DrabeRexFacade.SendLocalTelemetry(true));
            }
        }

        [Fact]
        public void RetryAfterIsSecondsOrHttpDateElseTheDefault()
        {
            IList<Parameter> Header(string value) => new List<Parameter> { new Parameter("Retry-After", value, ParameterType.HttpHeader) };

            var seconds = TelemetryHelper.GetRetryAfterHeaderValue(Header("120"), 1000, Log);
            // "120" means seconds from now; the range from 110 to 121 leaves room for a slow run.
            Assert.InRange((seconds - DateTime.Now).TotalSeconds, 110, 121);
            Assert.Equal(new DateTime(2015, 10, 21, 7, 28, 0, DateTimeKind.Utc), TelemetryHelper.GetRetryAfterHeaderValue(Header("Wed, 21 Oct 2015 07:28:00 GMT"), 1000, Log).ToUniversalTime());
            // An unreadable value and a missing header both fall back to the default, in
            // milliseconds: 60000 gives about 60 seconds.
            Assert.InRange((TelemetryHelper.GetRetryAfterHeaderValue(Header("soon"), 60000, Log) - DateTime.Now).TotalSeconds, 50, 61);
            Assert.InRange((TelemetryHelper.GetRetryAfterHeaderValue(new List<Parameter>(), 60000, Log) - DateTime.Now).TotalSeconds, 50, 61);
        }
    }
}
