namespace DrabeRex
{
    using AlbeLix.Models;
    using CytaLin.Commons.Interfaces;
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry;
    using DrabeRex.Model.Telemetry.Enums;
    using DrabeRex.Model.Telemetry.Interfaces;
    using DrabeRex.Model.Telemetry.Local;
    using DrabeRex.Model.Telemetry.Model;
    using DrabeRex.Model.Telemetry.Remote;
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Entry point of the applications: composes the telemetry parts once and records events for
    /// the composed application. Calls before <see cref="Compose"/> do nothing.
    /// </summary>
    public static class DrabeRexFacade
    {
        public static string TelemetryToken = "YOUR_TELEMETRY_TOKEN";
        public static string RemoteTelemetryHost = "https://datahub.example/v1";

        private static ITelemetryManager _telemetryManager;
        private static AppInformation _appInformation;
        private static string _userId;

        /// <summary>
        /// Gets the culture the telemetry was composed with.
        /// </summary>
        public static CultureInfo CultureInfo { get; private set; }

        /// <summary>
        /// The local events of every application of the company are kept in one file per user:
        /// LocalApplicationData\CompanyName\Telemetry\telemetry.json.
        /// </summary>
        public static string GetLocalTelemetryFilePath(AppInformation appInformation)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInformation.CompanyName, "Telemetry", "telemetry.json");
        }

        /// <summary>
        /// Composes the telemetry for the application. Sending is blocked while the stored flow id
        /// (1 to 99) is above flowIdThreshold.
        /// </summary>
        public static void Compose(AppInformation appInformation, CultureInfo cultureInfo, int flowIdThreshold, ICytaLin logger)
        {
            Guard.ValidateAppInformation(appInformation);

            var localTelemetryService = new LocalTelemetryService(new LocalTelemetryEndpoint(GetLocalTelemetryFilePath(appInformation)), logger);
            // The user id is made once and then kept with the local telemetry.
            var userId = localTelemetryService.GetUuid();
            if (!TelemetryHelper.IsUuid(userId)) localTelemetryService.SetUuid(userId = Guid.NewGuid().ToString());

            _userId = userId;
            _appInformation = appInformation;
            CultureInfo = cultureInfo;
            _telemetryManager = new TelemetryManager(
                localTelemetryService,
                new RemoteTelemetryService(new RemoteTelemetryEndpoint(appInformation, logger, RemoteTelemetryHost, TelemetryToken), logger),
                flowIdThreshold,
                logger);
        }

        /// <summary>
        /// Sends the event at once; if it cannot be sent it is kept locally.
        /// </summary>
        public static TelemetrySendStatus SendOrAddEventTelemetry(string category, string action, string label = null, double value = 0, DateTime? date = null, bool nonInteraction = false)
        {
            if (_telemetryManager == null) return TelemetrySendStatus.LocalException;

            var dataPoint = CreateEventDataPoint(category, action, label, value, date, nonInteraction);
            var status = _telemetryManager.SendTelemetryDataPoint(dataPoint);
            if (status != TelemetrySendStatus.Ok) _telemetryManager.AddLocalTelemetryDataPoint(dataPoint);
            return status;
        }

        public static void AddLocalEventTelemetry(string category, string action, bool nonInteraction)
        {
            AddLocalEventTelemetry(category, action, null, 0, null, nonInteraction);
        }

        public static void AddLocalEventTelemetry(string category, string action, string label = null, double value = 0, DateTime? date = null, bool nonInteraction = false)
        {
            _telemetryManager?.AddLocalTelemetryDataPoint(CreateEventDataPoint(category, action, label, value, date, nonInteraction));
        }

        public static int GetTelemetryEntryCount()
        {
            return _telemetryManager?.GetTelemetryEntryCount() ?? 0;
        }

        public static TelemetrySendStatus SendLocalTelemetry(bool force = false)
        {
            return _telemetryManager?.SendLocalTelemetry(force) ?? TelemetrySendStatus.LocalException;
        }

        /// <summary>
        /// Without a date the event is dated now.
        /// </summary>
        private static TelemetryEventDataPoint CreateEventDataPoint(string category, string action, string label, double value, DateTime? date, bool nonInteraction)
        {
            return new TelemetryEventDataPoint(TelemetryType.Event, category, action, _appInformation.AppId, label, value,
                TelemetryHelper.GetDateTime(date), _appInformation.VersionString, _appInformation.PromoTag,
                _appInformation.Purpose.ToString().ToLowerInvariant(), _userId, nonInteraction);
        }
    }
}
