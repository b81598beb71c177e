namespace DrabeRex.Model.Telemetry.Local.Models
{
    using DrabeRex.Model.Helper;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// LocalTelemetryEventData
    /// </summary>
    public class LocalTelemetryEventData
    {
        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>
        /// The events.
        /// </value>
        [JsonProperty(PropertyName = "events")]
        public List<LocalTelemetryEvent> Events { get; private set; }

        /// <summary>
        /// Gets or sets the application identifier.
        /// </summary>
        /// <value>
        /// The application identifier.
        /// </value>
        [JsonProperty(PropertyName = "appId")]
        public int AppId { get; private set; }

        /// <summary>
        /// Gets or sets the application promo tag.
        /// </summary>
        /// <value>
        /// The application promo tag.
        /// </value>
        [JsonProperty(PropertyName = "appPromoTag")]
        public string AppPromoTag { get; private set; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion { get; private set; }

        /// <summary>
        /// Gets or sets the application purpose.
        /// </summary>
        /// <value>
        /// The application purpose.
        /// </value>
        [JsonProperty(PropertyName = "appPurpose")]
        public string AppPurpose { get; private set; }

        /// <summary>
        /// Gets or sets the user uuid.
        /// </summary>
        /// <value>
        /// The user uuid.
        /// </value>
        [JsonProperty(PropertyName = "userUuid")]
        public string UserUuid { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryEventData"/> class.
        /// </summary>
        public LocalTelemetryEventData() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryEventData"/> class.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <param name="appPromoTag">The promo tag of the application.</param>
        /// <param name="appVersion">The version of the application.</param>
        /// <param name="appPurpose">The purpose of the application.</param>
        /// <param name="userUuid">The user uuid.</param>
        public LocalTelemetryEventData(
            int appId,
            string appPromoTag,
            string appVersion,
            string appPurpose,
            string userUuid)
        {
            // Created only here; the parameterless constructor leaves Events null until
            // deserialisation fills it.
            Events = new List<LocalTelemetryEvent>();
            AppId = appId;
            AppPromoTag = appPromoTag;
            AppPurpose = appPurpose;
            AppVersion = appVersion;
            UserUuid = userUuid;
        }

        /// <summary>
        /// Adds an event.
        /// </summary>
        /// <param name="telemetryEvent">The telemetry event.</param>
        public void AddEvent(LocalTelemetryEvent telemetryEvent)
        {
            // A null event is rejected; the overload below builds its own event and needs no
            // check.
            Guard.ThrowIfNull(telemetryEvent, nameof(telemetryEvent));
            Events.Add(telemetryEvent);
        }

        /// <summary>
        /// Adds an event.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="action">The action.</param>
        /// <param name="label">The label.</param>
        /// <param name="value">The value.</param>
        /// <param name="date">The date.</param>
        /// <param name="nonInteraction">If set to true the event ism visitor-initiated.</param>
        public void AddEvent(string category, string action, string label = null, double value = 0.0, string date = null, bool nonInteraction = false)
        {
            // This overload has no session id parameter, so events added through it always carry a
            // null session id.
            LocalTelemetryEvent telemetryEvent = new LocalTelemetryEvent(category, action, label, value, date, nonInteraction);
            Events.Add(telemetryEvent);
        }

        /// <summary>
        /// Removes an event.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="action">The action.</param>
        /// <param name="label">The label.</param>
        /// <param name="value">The value.</param>
        /// <param name="date">The date.</param>
        /// <param name="nonInteraction">If set to true the event ism visitor-initiated.</param>
        public void RemoveEvent(string category, string action, string label = null, double value = 0.0, string date = null, bool nonInteraction = false)
        {
            // Values count as equal within 0.001, as in the data point's Equals; e.g. 1.0004
            // matches 1.0.
            LocalTelemetryEvent telemetryEvent = Events.FirstOrDefault(x => x.Category == category && x.Action == action && x.Label == label && Math.Abs(x.Value - value) < 0.001 && x.Date == date && x.NonInteraction == nonInteraction);
            // If nothing matches, Remove gets null and returns false, so the call is a no-op.
            Events.Remove(telemetryEvent);
        }
    }
}
