/*
 * Sends telemetry events to a remote service, either one at a time or by uploading the events
 * gathered in a local store. Every send first asks GetBlockingStatus, which consults the local
 * service for a pending Retry-After time, the flow id threshold and, unless forced, the next daily
 * upload time. A local upload reads the stored groups and cuts them into chunks with CreateChunks.
 * It posts the chunks in order, then rewrites the store so only unsent events remain, converting
 * them back with ToDataPoint. Adding, uploading and resetting local data all hold _lock, so an add
 * waits while an upload, including its network calls, is running.
 */
namespace DrabeRex.Model.Telemetry
{
    using CytaLin.Commons.Interfaces;
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Enums;
    using DrabeRex.Model.Telemetry.Interfaces;
    using DrabeRex.Model.Telemetry.Local.Interfaces;
    using DrabeRex.Model.Telemetry.Local.Models;
    using DrabeRex.Model.Telemetry.Model;
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using DrabeRex.Model.Telemetry.Remote.Interfaces;
    using DrabeRex.Model.Telemetry.Remote.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps telemetry events locally and sends them to the remote service, honouring the flow id
    /// threshold, the next local upload time and a Retry-After answer of the server.
    /// </summary>
    public class TelemetryManager : ITelemetryManager
    {
        /// <summary>
        /// Maximum number of events per request.
        /// </summary>
        public const int ChunkSize = 100;

        private readonly ILocalTelemetryService _localTelemetryService;
        private readonly IRemoteTelemetryService _remoteTelemetryService;
        /// <summary>
        /// May be null; its only use goes through ?., so a missing logger just drops the failure
        /// message.
        /// </summary>
        private readonly ICytaLin _logger;
        private readonly object _lock = new object();
        /// <summary>
        /// Not readonly, because SetFlowIdThreshold replaces it; a new value applies from the next
        /// GetBlockingStatus call.
        /// </summary>
        private int _flowIdThreshold;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryManager"/> class.
        /// </summary>
        public TelemetryManager(ILocalTelemetryService localTelemetryService, IRemoteTelemetryService remoteTelemetryService, int flowIdThreshold, ICytaLin logger)
        {
            Guard.ThrowIfNull(localTelemetryService, nameof(localTelemetryService));
            Guard.ThrowIfNull(remoteTelemetryService, nameof(remoteTelemetryService));

            _localTelemetryService = localTelemetryService;
            _remoteTelemetryService = remoteTelemetryService;
            _flowIdThreshold = flowIdThreshold;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task<TelemetrySendStatus> SendTelemetryDataPointAsync(TelemetryDataPointBase pointBase, CancellationToken cancellationToken)
        {
            // The token only keeps the work from starting; once SendTelemetryDataPoint runs, the
            // token is not observed.
            return Task.Run(() => SendTelemetryDataPoint(pointBase), cancellationToken);
        }

        /// <inheritdoc />
        public TelemetrySendStatus SendTelemetryDataPoint(TelemetryDataPointBase pointBase)
        {
            Guard.ThrowIfNull(pointBase, nameof(pointBase));

            // Passing true skips the next upload time check, so a single point goes out at any
            // time unless a Retry-After or the flow id blocks it.
            var blocked = GetBlockingStatus(true);
            if (blocked.HasValue) return blocked.Value;

            var response = _remoteTelemetryService.SendSingleTelemetry(pointBase);
            // Any Retry-After in the answer is stored whatever the status, in the local service
            // that GetBlockingStatus consults first on each send.
            HandleRetryAfter(response);
            return response.Status;
        }

        /// <inheritdoc />
        public void AddLocalTelemetryDataPoint(TelemetryDataPointBase pointBase)
        {
            lock (_lock)
            {
                _localTelemetryService.AddTelemetryData(pointBase);
            }
        }

        /// <inheritdoc />
        public Task<TelemetrySendStatus> SendLocalTelemetryAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() => SendLocalTelemetry(), cancellationToken);
        }

        /// <summary>
        /// Sends the local events in chunks of <see cref="ChunkSize"/>. Sending stops at the first
        /// chunk that fails; only the chunks sent before it are removed from the local telemetry.
        /// Force skips only the next local upload time, never the flow id or a Retry-After answer.
        /// </summary>
        public TelemetrySendStatus SendLocalTelemetry(bool force = false)
        {
            var blocked = GetBlockingStatus(force);
            if (blocked.HasValue) return blocked.Value;

            // Only one process of the machine uploads at a time; the others try again later.
            if (!UploadMutex.Register()) return TelemetrySendStatus.BlockedByNextUploadDateTime;

            try
            {
                lock (_lock)
                {
                    // Reading and chunking happen under the lock, so an event added during the
                    // upload waits and is not lost when the container is cleared below.
                    var chunks = CreateChunks(_localTelemetryService.GetTelemetryContainer().LocalTelemetryEventData, ChunkSize);
                    // No chunks means no events, or only groups with null or empty event lists;
                    // the next upload time is then left as it was.
                    if (chunks.Count == 0) return TelemetrySendStatus.NoData;

                    var status = TelemetrySendStatus.Ok;
                    int sent = 0;
                    foreach (var chunk in chunks)
                    {
                        var response = _remoteTelemetryService.SendLocalTelemetryData(chunk);
                        // Chunks go out in order and the first failure ends the loop, so sent
                        // counts a leading run of chunks; for example, a failure on the third of
                        // five leaves sent at 2 and chunks 3 to 5 to be stored again.
                        if (response.Status != TelemetrySendStatus.Ok)
                        {
                            _logger?.Info("Telemetry not sent: " + response.Status);
                            HandleRetryAfter(response);
                            status = response.Status;
                            break;
                        }

                        sent++;
                    }

                    // With sent at 0 the container is left untouched, so a failing first chunk
                    // keeps every event as it was.
                    if (sent > 0)
                    {
                        // The container is emptied and the chunks not sent are stored again.
                        _localTelemetryService.ClearTelemetryContainerData();
                        // Skip(sent) drops the chunks that reached the server; each remaining
                        // event is turned back into a single data point and added again.
                        foreach (var data in chunks.Skip(sent).SelectMany(c => c))
                        {
                            foreach (var telemetryEvent in data.Events)
                            {
                                _localTelemetryService.AddTelemetryData(ToDataPoint(data, telemetryEvent));
                            }
                        }
                    }

                    // Only a complete upload moves the next upload time a day ahead, by the local
                    // clock; after a failure it stays as it was.
                    if (status == TelemetrySendStatus.Ok) _localTelemetryService.SetNextLocalUploadDateTime(DateTime.Now.AddDays(1));
                    return status;
                }
            }
            finally
            {
                // Runs on every exit, including the returns inside the lock, so the registration
                // made above is released.
                UploadMutex.Unregister();
            }
        }

        /// <inheritdoc />
        public void ResetLocalTelemetry()
        {
            lock (_lock)
            {
                _localTelemetryService.ResetTelemetryContainer();
            }
        }

        /// <inheritdoc />
        public int GetTelemetryEntryCount()
        {
            // Counts events over all groups, with a null event list counting as 0; the groups
            // themselves add nothing to the count.
            return _localTelemetryService.GetTelemetryContainer().LocalTelemetryEventData.Sum(d => d.Events?.Count ?? 0);
        }

        /// <inheritdoc />
        public void SetFlowIdThreshold(int threshold)
        {
            _flowIdThreshold = threshold;
        }

        /// <summary>
        /// Null when sending is allowed, otherwise the status that tells why not.
        /// </summary>
        private TelemetrySendStatus? GetBlockingStatus(bool force)
        {
            // The order decides which status is returned when several blocks hold: Retry-After
            // first, then flow id, then the upload time.
            if (_localTelemetryService.TelemetryCallBlockedByRetryAfterHeader()) return TelemetrySendStatus.TooManyRequests;
            if (_localTelemetryService.TelemetryCallBlockedByFlowId(_flowIdThreshold)) return TelemetrySendStatus.BlockedByFlowId;
            if (!force && _localTelemetryService.TelemetryCallBlockedByNextUploadDateTime()) return TelemetrySendStatus.BlockedByNextUploadDateTime;
            return null;
        }

        private void HandleRetryAfter(TelemetrySendResponse response)
        {
            if (response.RetryAfter.HasValue) _localTelemetryService.SetRetryAfterDateTime(response.RetryAfter.Value);
        }

        /// <summary>
        /// Splits the event groups into chunks of at most chunkSize events, keeping each group's
        /// application data.
        /// </summary>
        internal static List<List<LocalTelemetryEventData>> CreateChunks(List<LocalTelemetryEventData> eventData, int chunkSize)
        {
            var chunks = new List<List<LocalTelemetryEventData>>();
            List<LocalTelemetryEventData> chunk = null;
            int count = 0;

            foreach (var data in eventData.Where(d => d.Events != null))
            {
                LocalTelemetryEventData part = null;
                foreach (var telemetryEvent in data.Events)
                {
                    // A new chunk starts on the first event and whenever the current one holds
                    // chunkSize events, so no chunk is empty; part is reset because a group split
                    // across chunks needs its own copy in the next one.
                    if (chunk == null || count == chunkSize)
                    {
                        chunks.Add(chunk = new List<LocalTelemetryEventData>());
                        count = 0;
                        part = null;
                    }

                    // Each group gets at most one part per chunk, created on its first event
                    // there; a group with an empty event list adds nothing.
                    if (part == null)
                    {
                        part = new LocalTelemetryEventData(data.AppId, data.AppPromoTag, data.AppVersion, data.AppPurpose, data.UserUuid);
                        chunk.Add(part);
                    }

                    part.AddEvent(telemetryEvent);
                    count++;
                }
            }

            // For example, with chunkSize 100, a group A of 150 events and a group B of 70, the
            // chunks are [A 100], [A 50, B 50] and [B 20].
            return chunks;
        }

        private static TelemetryEventDataPoint ToDataPoint(LocalTelemetryEventData data, LocalTelemetryEvent telemetryEvent)
        {
            // The type is always Event, and EventDate and SessionId are copied, so a re-stored
            // event keeps its own date and session.
            return new TelemetryEventDataPoint(TelemetryType.Event, telemetryEvent.Category, telemetryEvent.Action, data.AppId,
                telemetryEvent.Label, telemetryEvent.Value, null, data.AppVersion, data.AppPromoTag, data.AppPurpose, data.UserUuid,
                telemetryEvent.NonInteraction)
            {
                EventDate = telemetryEvent.Date,
                SessionId = telemetryEvent.SessionId
            };
        }
    }
}
