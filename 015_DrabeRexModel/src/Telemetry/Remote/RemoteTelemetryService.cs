namespace DrabeRex.Model.Telemetry.Remote
{
    using CytaLin.Commons.Interfaces;
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Local.Models;
    using DrabeRex.Model.Telemetry.Model;
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using DrabeRex.Model.Telemetry.Remote.Interfaces;
    using DrabeRex.Model.Telemetry.Remote.Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Posts telemetry event data to the remote endpoint and translates the answer into a
    /// <see cref="TelemetrySendResponse"/>.
    /// </summary>
    public class RemoteTelemetryService : IRemoteTelemetryService
    {
        /// <summary>
        /// The route events are posted to.
        /// </summary>
        public const string EventsRoute = "/telemetry/events";

        /// <summary>
        /// Retry delay in milliseconds when the server asks to retry later without a Retry-After header.
        /// </summary>
        public const int DefaultRetryAfterMilliseconds = 60 * 60 * 1000;

        private readonly IRemoteTelemetryEndpoint _remoteTelemetryEndpoint;
        private readonly ICytaLin _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteTelemetryService"/> class.
        /// </summary>
        public RemoteTelemetryService(IRemoteTelemetryEndpoint remoteTelemetryEndpoint, ICytaLin logger)
        {
            Guard.ThrowIfNull(remoteTelemetryEndpoint, nameof(remoteTelemetryEndpoint));

            _remoteTelemetryEndpoint = remoteTelemetryEndpoint;
            _logger = logger;
        }

        /// <inheritdoc />
        public TelemetrySendResponse SendLocalTelemetryData(List<LocalTelemetryEventData> localTelemetryEventData)
        {
            if (localTelemetryEventData == null || localTelemetryEventData.Count == 0) return new TelemetrySendResponse(TelemetrySendStatus.NoData);

            try
            {
                var body = JsonConvert.SerializeObject(localTelemetryEventData);
                var response = _remoteTelemetryEndpoint.Request(new RemoteEndpointRequest(EventsRoute, null, body), RemoteRequestType.Post);
                return TranslateResponse(response);
            }
            catch (Exception e)
            {
                _logger?.Error("Sending telemetry failed.", e);
                return new TelemetrySendResponse(TelemetrySendStatus.LocalException);
            }
        }

        /// <inheritdoc />
        public Task<TelemetrySendResponse> SendLocalTelemetryDataAsync(List<LocalTelemetryEventData> localTelemetryEventData, CancellationToken cancellationToken)
        {
            return Task.Run(() => SendLocalTelemetryData(localTelemetryEventData), cancellationToken);
        }

        /// <inheritdoc />
        public TelemetrySendResponse SendSingleTelemetry(TelemetryDataPointBase pointBase)
        {
            Guard.ThrowIfNull(pointBase, nameof(pointBase));
            if (!(pointBase is TelemetryEventDataPoint)) return new TelemetrySendResponse(TelemetrySendStatus.UnknownDataPointClass);

            // A single point is sent in the same shape as local data: one group with one event.
            var container = new LocalTelemetryContainer();
            container.AddTelemetryDataPoint(pointBase);
            return SendLocalTelemetryData(container.LocalTelemetryEventData);
        }

        /// <inheritdoc />
        public Task<TelemetrySendResponse> SendSingleTelemetryAsync(TelemetryDataPointBase pointBase, CancellationToken cancellationToken)
        {
            return Task.Run(() => SendSingleTelemetry(pointBase), cancellationToken);
        }

        /// <summary>
        /// 2xx is Ok. 429 and 503 ask to retry later, at the Retry-After time if the header is there.
        /// Status 0 means the server was not reached.
        /// </summary>
        private TelemetrySendResponse TranslateResponse(RemoteEndpointResponse response)
        {
            int code = response.ResponseCode;
            if (code >= 200 && code < 300) return new TelemetrySendResponse(TelemetrySendStatus.Ok);

            switch (code)
            {
                case 0:
                    return new TelemetrySendResponse(TelemetrySendStatus.LocalException);
                case 400:
                case 422:
                    return new TelemetrySendResponse(TelemetrySendStatus.InvalidInformation);
                case 401:
                case 403:
                    return new TelemetrySendResponse(TelemetrySendStatus.InvalidAccess);
                case 429:
                    return new TelemetrySendResponse(TelemetrySendStatus.TooManyRequests, RetryAfter(response));
                case 500:
                    return new TelemetrySendResponse(TelemetrySendStatus.InternalServerError);
                case 503:
                    return new TelemetrySendResponse(TelemetrySendStatus.ServerMaintenance, RetryAfter(response));
                default:
                    return new TelemetrySendResponse(TelemetrySendStatus.GeneralServerError);
            }
        }

        private DateTime RetryAfter(RemoteEndpointResponse response)
        {
            return response.Headers == null
                ? DateTime.Now.AddMilliseconds(DefaultRetryAfterMilliseconds)
                : TelemetryHelper.GetRetryAfterHeaderValue(response.Headers, DefaultRetryAfterMilliseconds, _logger);
        }
    }
}
