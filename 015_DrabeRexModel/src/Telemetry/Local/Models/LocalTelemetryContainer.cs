namespace DrabeRex.Model.Telemetry.Local.Models
{
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The container class for local telemetry.
    /// </summary>
    public class LocalTelemetryContainer
    {
        /// <summary>
        /// Gets or sets the local telemetry event data.
        /// </summary>
        /// <value>
        /// The local telemetry event data.
        /// </value>
        public List<LocalTelemetryEventData> LocalTelemetryEventData { get; set; }

        /// <summary>
        /// Gets the flow id.
        /// </summary>
        /// <value>
        /// The flow id.
        /// </value>
        public int FlowId { get; set; }

        /// <summary>
        /// Gets the user uuid.
        /// </summary>
        /// <value>
        /// The uuid.
        /// </value>
        public string Uuid { get; set; }

        /// <summary>
        /// Gets or sets the retry after.
        /// </summary>
        /// <value>
        /// The retry after.
        /// </value>
        public DateTime? RetryAfterDateTime { get; set; }

        /// <summary>
        /// Gets or sets the next local upload date time.
        /// </summary>
        /// <value>
        /// The next local upload date time.
        /// </value>
        public DateTime NextLocalUploadDateTime { get; set; }

        /// <summary>
        /// Guards the event list within this instance; a container that is serialised and read back
        /// gets a fresh lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryContainer"/> class.
        /// </summary>
        public LocalTelemetryContainer()
        {
            // Parameterless constructor leaves flow id at 0 and next upload time at
            // DateTime.MinValue, so a container built this way is never blocked by upload time.
            LocalTelemetryEventData = new List<LocalTelemetryEventData>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryContainer"/> class.
        /// </summary>
        /// <param name="flowId">The flow id.</param>
        public LocalTelemetryContainer(int flowId)
        {
            // Used when a fresh container is created; flow id comes from the caller and the first
            // upload is due two days from now.
            LocalTelemetryEventData = new List<LocalTelemetryEventData>();
            FlowId = flowId;
            NextLocalUploadDateTime = DateTime.Now.AddDays(2);
        }

        /// <summary>
        /// Adds the telemetry data point.
        /// </summary>
        /// <param name="pointBase">The telemetry event data point.</param>
        public void AddTelemetryDataPoint(TelemetryDataPointBase pointBase)
        {
            Guard.ThrowIfNull(pointBase, nameof(pointBase));

            lock (_lock)
            {
                // Only event data points are stored; any other data point type is ignored
                // silently.
                if (!(pointBase is TelemetryEventDataPoint telemetryEventDataPoint))
                {
                    return;
                }

                // Events are grouped by app id, promo tag, version, purpose and user; all five
                // must match, so a different version or user starts a new group.
                LocalTelemetryEventData eventData = GetExistingEventDataPoint(
                    telemetryEventDataPoint.AppId,
                    telemetryEventDataPoint.AppPromoTag,
                    telemetryEventDataPoint.AppVersion,
                    telemetryEventDataPoint.AppPurpose,
                    telemetryEventDataPoint.UserId);

                // Each new group starts with the event that created it, so a stored group is never
                // empty when first added.
                if (eventData == null)
                {
                    // We have no data for this application, add new object
                    eventData = new LocalTelemetryEventData(
                        telemetryEventDataPoint.AppId,
                        telemetryEventDataPoint.AppPromoTag,
                        telemetryEventDataPoint.AppVersion,
                        telemetryEventDataPoint.AppPurpose,
                        telemetryEventDataPoint.UserId);
                    eventData.AddEvent(
                        new LocalTelemetryEvent(
                            telemetryEventDataPoint.EventCategory,
                            telemetryEventDataPoint.EventAction,
                            telemetryEventDataPoint.EventLabel,
                            telemetryEventDataPoint.EventValue,
                            telemetryEventDataPoint.EventDate, 
                            telemetryEventDataPoint.EventNonInteraction,
                            telemetryEventDataPoint.SessionId));
                    // New groups go to the end of the list, keeping first-seen order.
                    LocalTelemetryEventData.Add(eventData);
                }
                else
                {
                    // We have data for this applications: add to existing object
                    eventData.AddEvent(
                        new LocalTelemetryEvent(
                            telemetryEventDataPoint.EventCategory,
                            telemetryEventDataPoint.EventAction,
                            telemetryEventDataPoint.EventLabel,
                            telemetryEventDataPoint.EventValue,
                            telemetryEventDataPoint.EventDate, 
                            telemetryEventDataPoint.EventNonInteraction,
                            telemetryEventDataPoint.SessionId));
                }
            }
        }

        /// <summary>
        /// Sets the next local upload date time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        public void SetNextLocalUploadDateTime(DateTime dateTime)
        {
            lock (_lock)
            {
                NextLocalUploadDateTime = dateTime;
            }
        }

        /// <summary>
        /// Sets the Retry-after date time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        public void SetRetryAfter(DateTime dateTime)
        {
            lock (_lock)
            {
                RetryAfterDateTime = dateTime;
            }
        }

        /// <summary>
        /// Removes all local telemetry data, but no other data of the container.
        /// </summary>
        public void RemoveAllData()
        {
            lock (_lock)
            {
                LocalTelemetryEventData.Clear();
            }
        }

        /// <summary>
        /// Removes the data.
        /// </summary>
        /// <param name="pointBase">The telemetry data point.</param>
        public void RemoveData(TelemetryDataPointBase pointBase)
        {
            // Removes the whole group the point belongs to, with all its events, not only the
            // matching event.
            Guard.ThrowIfNull(pointBase, nameof(pointBase));

            lock (_lock)
            {
                if (!(pointBase is TelemetryEventDataPoint telemetryEventDataPoint))
                {
                    return;
                }

                // Non-event points return above without change, as in the add path.
                LocalTelemetryEventData eventData = GetExistingEventDataPoint(
                    telemetryEventDataPoint.AppId,
                    telemetryEventDataPoint.AppPromoTag,
                    telemetryEventDataPoint.AppVersion,
                    telemetryEventDataPoint.AppPurpose,
                    telemetryEventDataPoint.UserId);
                if (eventData == null)
                {
                    // Object not found, do nothing
                    return;
                }

                // Remove the object
                LocalTelemetryEventData.Remove(eventData);
            }
        }

        /// <summary>
        /// Removes the event.
        /// </summary>
        /// <param name="eventData">The telemetry event data point.</param>
        /// <param name="removeDataIfNoEvents">If set to true and no events are left, the local telemetry data is being removed as well</param>
        public void RemoveEvent(TelemetryEventDataPoint eventData, bool removeDataIfNoEvents = false)
        {
            Guard.ThrowIfNull(eventData, nameof(eventData));

            lock (_lock)
            {
                LocalTelemetryEventData localTelemetryData = GetExistingEventDataPoint(
                    eventData.AppId,
                    eventData.AppPromoTag,
                    eventData.AppVersion,
                    eventData.AppPurpose,
                    eventData.UserId);
                if (localTelemetryData == null)
                {
                    // Object not found, do nothing
                    return;
                }

                // Removes only the first matching event; duplicates stay. The session id is not
                // part of the match.
                localTelemetryData.RemoveEvent(
                    eventData.EventCategory,
                    eventData.EventAction,
                    eventData.EventLabel,
                    eventData.EventValue,
                    eventData.EventDate,
                    eventData.EventNonInteraction);

                // An emptied group stays in the list unless the caller asks for its removal.
                if (removeDataIfNoEvents && localTelemetryData.Events.Count == 0)
                {
                    LocalTelemetryEventData.Remove(localTelemetryData);
                }
            }
        }

        /// <summary>
        /// Gets the existing event data point.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <param name="appPromoTag">The application promo tag.</param>
        /// <param name="appVersion">The application version.</param>
        /// <param name="appPurpose">The application purpose.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>Existing event data point</returns>
        private LocalTelemetryEventData GetExistingEventDataPoint(
            int appId, 
            string appPromoTag, 
            string appVersion, 
            string appPurpose, 
            string userId) 
        {
            // Null strings match only null; string comparison is ordinal and case-sensitive.
            return LocalTelemetryEventData.FirstOrDefault(x =>
                x.AppId == appId && 
                x.AppPromoTag == appPromoTag &&
                x.AppVersion == appVersion &&
                x.AppPurpose == appPurpose &&
                x.UserUuid == userId);
        }
    }
}
