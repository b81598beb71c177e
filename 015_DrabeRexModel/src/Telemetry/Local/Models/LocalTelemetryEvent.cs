namespace DrabeRex.Model.Telemetry.Local.Models
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// LocalTelemetryEvent
    /// </summary>
    public class LocalTelemetryEvent
    {
        /// <summary>
        /// Gets or sets the event category.
        /// Category name should be defined in CategoryNameAttribute.
        /// </summary>
        /// <value>
        /// The event category.
        /// </value>
        [JsonProperty(PropertyName = "category"), JsonRequired]
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the event action.
        /// Action name defined in ActionNameAttribute.
        /// </summary>
        /// <value>
        /// The event action.
        /// </value>
        [JsonProperty(PropertyName = "action"), JsonRequired]
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the event label.
        /// Optional, but might be important for the business analysis.
        /// </summary>
        /// <value>
        /// The event label.
        /// </value>
        [JsonProperty(PropertyName = "label")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// Optional, but might be important for the business analysis
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [JsonProperty(PropertyName = "value")]
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [JsonProperty(PropertyName = "date")]
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the NonInteraction value.
        /// Optional, but might be important for the business analysis.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [JsonProperty(PropertyName = "nonInteraction")]
        public bool NonInteraction { get; set; }

        /// <summary>
        /// Gets or sets the session ID
        /// </summary>
        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryEvent"/> class.
        /// </summary>
        public LocalTelemetryEvent()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryEvent"/> class.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="action">The action.</param>
        /// <param name="label">The label.</param>
        /// <param name="value">The value.</param>
        /// <param name="date">The date.</param>
        /// <param name="nonInteraction">If set to true the event ism visitor-initiated</param>
        /// <param name="sessionId">Optional session-ID to link events</param>
        public LocalTelemetryEvent(string category, string action, string label = null, double value = 0.0, string date = null, bool nonInteraction = false, string sessionId = null)
        {
            // Category and action are required when serialised; this constructor does not check
            // them, so nulls fail only on deserialisation.
            Category = category;
            Action = action;
            Label = label;
            Value = value;
            // Date is kept as a string, already formatted by the data point; no parsing happens
            // here.
            Date = date;
            NonInteraction = nonInteraction;
            SessionId = sessionId;
        }
    }
}
