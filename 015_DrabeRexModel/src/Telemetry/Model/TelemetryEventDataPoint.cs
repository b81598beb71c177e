namespace DrabeRex.Model.Telemetry.Model
{
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Enums;
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// TelemetryEventDataPoint
    /// </summary>
    public class TelemetryEventDataPoint : TelemetryDataPointBase
    {
        /// <summary>
        /// Gets or sets the event category.
        /// </summary>
        /// <value>
        /// The event category.
        /// </value>
        [JsonProperty(PropertyName = "eventCategory"), JsonRequired]
        public string EventCategory { get; set; }

        /// <summary>
        /// Gets or sets the event action.
        /// </summary>
        /// <value>
        /// The event action.
        /// </value>
        [JsonProperty(PropertyName = "eventAction"), JsonRequired]
        public string EventAction { get; set; }

        /// <summary>
        /// Gets or sets the application identifier.
        /// </summary>
        /// <value>
        /// The application identifier.
        /// </value>
        [JsonProperty(PropertyName = "appId"), JsonRequired]
        public int AppId { get; set; }

        /// <summary>
        /// Gets or sets the event label.
        /// </summary>
        /// <value>
        /// The event label.
        /// </value>
        [JsonProperty(PropertyName = "eventLabel")]
        public string EventLabel { get; set; }

        /// <summary>
        /// Gets or sets the event value.
        /// </summary>
        /// <value>
        /// The event value.
        /// </value>
        [JsonProperty(PropertyName = "eventValue")]
        public double EventValue { get; set; }

        /// <summary>
        /// Gets or sets the event date.
        /// </summary>
        /// <value>
        /// The event date.
        /// </value>
        [JsonProperty(PropertyName = "eventDate")]
        public string EventDate { get; set; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// Gets or sets the application promo tag.
        /// </summary>
        /// <value>
        /// The application promo tag.
        /// </value>
        [JsonProperty(PropertyName = "appPromoTag")]
        public string AppPromoTag { get; set; }

        /// <summary>
        /// Gets or sets the purpose of the application.
        /// </summary>
        /// <value>
        /// The purpose of the application.
        /// </value>
        [JsonProperty(PropertyName = "appPurpose")]
        public string AppPurpose { get; set; }

        /// <summary>
        /// Gets or sets the event NonInteraction flag.
        /// </summary>
        /// <value>
        /// True if the event is visitor-initiated
        /// </value>
        [JsonProperty(PropertyName = "eventNonInteraction")]
        public bool EventNonInteraction { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventDataPoint"/> class.
        /// </summary>
        public TelemetryEventDataPoint() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventDataPoint"/> class.
        /// </summary>
        /// <param name="telemetryType">Type of the telemetry.</param>
        /// <param name="eventCategory">The event category.</param>
        /// <param name="eventAction">The event action.</param>
        /// <param name="appId">The application identifier.</param>
        /// <param name="eventLabel">The event label.</param>
        /// <param name="eventValue">The event value.</param>
        /// <param name="eventDate">The event date.</param>
        /// <param name="appVersion">The application version.</param>
        /// <param name="appPromoTag">The application promo tag.</param>
        /// <param name="appPurpose">The purpose of the application.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="eventNonInteraction">If set to true, the event is visitor-initiated.</param>
        public TelemetryEventDataPoint(
            TelemetryType telemetryType,
            string eventCategory,
            string eventAction,
            int appId,
            string eventLabel = null,
            double eventValue = 0.0,
            DateTime? eventDate = null,
            string appVersion = null,
            string appPromoTag = null,
            string appPurpose = null,
            string userId = null,
            bool eventNonInteraction = false)
        {
            TelemetryType = telemetryType;
            EventCategory = eventCategory;
            EventAction = eventAction;
            AppId = appId;
            EventLabel = eventLabel;
            EventValue = eventValue;
            // Without a date, EventDate stays null and the stored event has no date.
            if (eventDate.HasValue)
            {
                // Formatted with its UTC offset, e.g. 2020-03-05T14:07:09+01:00, so the string
                // keeps the local offset.
                var isoDateString = TelemetryHelper.ConvertDateTimeToIso8601String(eventDate);
                EventDate = isoDateString;
            }
            AppVersion = appVersion;
            AppPromoTag = appPromoTag;
            AppPurpose = appPurpose;
            UserId = userId;
            EventNonInteraction = eventNonInteraction;
        }

        /// <summary>
        /// Checks if <paramref name="obj" /> is equal to this object.
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>True if obj equals this object, false if it does not</returns>
        public override bool Equals(object obj)
        {
            var telemetry = obj as TelemetryEventDataPoint;
            if (telemetry == null) return false;

            // Value equality uses a 0.001 tolerance.
            return TelemetryType == telemetry.TelemetryType &&
                   string.Equals(EventCategory, telemetry.EventCategory) &&
                   string.Equals(EventAction, telemetry.EventAction) &&
                   AppId == telemetry.AppId &&
                   string.Equals(EventLabel, telemetry.EventLabel) &&
                   Math.Abs(EventValue - telemetry.EventValue) < 0.001 &&
                   string.Equals(EventDate, telemetry.EventDate) &&
                   string.Equals(AppVersion, telemetry.AppVersion) &&
                   string.Equals(AppPromoTag, telemetry.AppPromoTag) &&
                   string.Equals(AppPurpose, telemetry.AppPurpose) &&
                   string.Equals(UserId, telemetry.UserId) &&
                   EventNonInteraction == telemetry.EventNonInteraction;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // Hash combines every field by multiply by 397 and xor; unchecked overflow wraps.
            var hash = (int)TelemetryType;
            hash = (hash * 397) ^ (EventCategory?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (EventAction?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ AppId;
            hash = (hash * 397) ^ (EventLabel?.GetHashCode() ?? 0);
            // The exact double hash is used, so two values equal within the 0.001 tolerance can
            // hash differently.
            hash = (hash * 397) ^ EventValue.GetHashCode();
            hash = (hash * 397) ^ (EventDate?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (AppVersion?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (AppPromoTag?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (AppPurpose?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (UserId?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ EventNonInteraction.GetHashCode();
            return hash;
        }
    }
}
