namespace DrabeRex.Model.Telemetry.Local
{
    using CytaLin.Commons.Interfaces;
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Local.Interfaces;
    using DrabeRex.Model.Telemetry.Local.Models;
    using DrabeRex.Model.Telemetry.Model;
    using System;

    /// <summary>
    /// LocalTelemetryService
    /// </summary>
    /// <seealso cref="DrabeRex.Model.Telemetry.Local.Interfaces.ILocalTelemetryService" />
    public class LocalTelemetryService : ILocalTelemetryService
    {
        /// <summary>
        /// The endpoint is the store of record: every public method re-reads it under the lock, so
        /// the cached container is only a scratch copy for the current call.
        /// </summary>
        private readonly ILocalTelemetryEndpoint _localTelemetryEndpoint;
        private readonly ICytaLin _logger;

        private LocalTelemetryContainer _localTelemetryContainer;

        /// <summary>
        /// Serialises read-modify-write cycles within this process only; other processes sharing
        /// the same endpoint are not covered by this lock.
        /// </summary>
        private readonly object _dataLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryService"/> class.
        /// </summary>
        /// <param name="localTelemetryEndpoint">The local telemetry endpoint.</param>
        /// <param name="logger">The logger.</param>
        public LocalTelemetryService(ILocalTelemetryEndpoint localTelemetryEndpoint, ICytaLin logger)
        {
            _localTelemetryEndpoint = localTelemetryEndpoint;
            _logger = logger;
        }

        /// <summary>
        /// Adds the telemetry data.
        /// </summary>
        /// <param name="telemetryDataPointBase">The telemetry data point.</param>
        public void AddTelemetryData(TelemetryDataPointBase telemetryDataPointBase)
        {
            // Rejected before taking the lock, so a null point never causes a read or write of the
            // store.
            Guard.ThrowIfNull(telemetryDataPointBase, nameof(telemetryDataPointBase));

            // Read, change and write happen under one lock so two adds in this process cannot
            // overwrite each other's events.
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // Add the new data
                _localTelemetryContainer.AddTelemetryDataPoint(telemetryDataPointBase);
                // Save the data file to the endpoint
                _localTelemetryEndpoint.Write(_localTelemetryContainer);
            }
        }

        /// <summary>
        /// Gets the telemetry container.
        /// </summary>
        /// <returns></returns>
        public LocalTelemetryContainer GetTelemetryContainer()
        {
            // The returned container is the live object just read; changes a caller makes to it
            // are not persisted unless written back elsewhere.
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // No need to save, not data was changed
                return _localTelemetryContainer;
            }
        }

        /// <summary>
        /// Clears the telemetry container data.
        /// </summary>
        /// <returns></returns>
        public void ClearTelemetryContainerData()
        {
            // Only event data is cleared; flow id, uuid and the upload times survive and are
            // written back.
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // Clear
                _localTelemetryContainer.RemoveAllData();
                // Save
                _localTelemetryEndpoint.Write(_localTelemetryContainer);
            }
        }

        /// <summary>
        /// Resets the telemetry container.
        /// </summary>
        public void ResetTelemetryContainer()
        {
            // The cached copy is nulled before the delete so that the init step below builds a
            // fresh container with a new flow id instead of reusing the old one.
            lock (_dataLock)
            {
                // Delete old data 
                _localTelemetryContainer = null;
                // Deleting first means the init step's own read finds nothing and creates and
                // writes a new container, so the write below stores it a second time.
                _localTelemetryEndpoint.Delete();
                // Init
                CreateTelemetryContainerIfNecessary();
                // Save the data file to the endpoint
                _localTelemetryEndpoint.Write(_localTelemetryContainer);
            }
        }

        /// <summary>
        /// Returns the uuid.
        /// </summary>
        /// <returns>The uuid as string</returns>
        public string GetUuid()
        {
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // No need to save, not data was changed
                return _localTelemetryContainer.Uuid;
            }
        }

        /// <summary>
        /// Sets the uuid.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        public void SetUuid(string uuid)
        {
            // Accepts only strings that parse as a Guid; anything else throws before the store is
            // touched.
            Guard.ThrowIfNoUuid(uuid, nameof(uuid));

            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // Stored as given; the container does not reformat or validate it again.
                _localTelemetryContainer.Uuid = uuid;
                // Save the data file to the endpoint
                _localTelemetryEndpoint.Write(_localTelemetryContainer);
            }
        }

        /// <summary>
        /// Check if telemetry call is blocked.
        /// </summary>
        /// <returns>True if telemetry call is blocked, false if not</returns>
        public bool TelemetryCallBlockedByRetryAfterHeader()
        {
            // Blocked, retry after datetime has not changed yet
            DateTime? retryAfterDateTime = GetRetryAfterDateTime();
            // With no retry-after time stored the call is never blocked; otherwise it stays
            // blocked until local time reaches the stored value.
            bool telemetryCallBlocked = retryAfterDateTime.HasValue && DateTime.Compare(DateTime.Now, retryAfterDateTime.Value) < 0;
            return telemetryCallBlocked;
        }

        /// <summary>
        /// Check if telemetry call is blocked.
        /// </summary>
        /// <returns>True if telemetry call is blocked, false if not</returns>
        public bool TelemetryCallBlockedByNextUploadDateTime()
        {
            // A new container sets this two days ahead, so uploads stay blocked for the first two
            // days after a container is created or reset.
            bool telemetryCallBlocked = DateTime.Compare(DateTime.Now, GetNextLocalUploadDateTime()) < 0;
            return telemetryCallBlocked;
        }

        /// <summary>
        /// Check if telemetry call is blocked. Tells how often a local agent is used.
        /// </summary>
        /// <returns>True if telemetry call is blocked, false if not</returns>        
        public bool TelemetryCallBlockedByFlowId(int threshold)
        {
            // Blocked only when the flow id is strictly greater: with flow id 40, threshold 40
            // allows the call and threshold 39 blocks it.
            bool telemetryCallBlocked = GetFlowId() > threshold;
            return telemetryCallBlocked;
        }

        /// <summary>
        /// Returns the flow id from the container.
        /// </summary>
        /// <returns>The flow id.</returns>
        private int GetFlowId()
        {
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // No need to save, not data was changed
                return _localTelemetryContainer.FlowId;
            }
        }

        /// <summary>
        /// Returns the retry after date time.
        /// </summary>
        /// <returns>The retry after date time.</returns>
        private DateTime? GetRetryAfterDateTime()
        {
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // No need to save, not data was changed
                return _localTelemetryContainer.RetryAfterDateTime;
            }
        }

        /// <summary>
        /// Sets the Retry-after date time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        public void SetRetryAfterDateTime(DateTime dateTime)
        {
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                _localTelemetryContainer.SetRetryAfter(dateTime);
                // Save the data file to the endpoint
                _localTelemetryEndpoint.Write(_localTelemetryContainer);
            }
        }

        /// <summary>
        /// Returns the next local date time.
        /// </summary>
        /// <returns>The next local date time.</returns>
        private DateTime GetNextLocalUploadDateTime()
        {
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                // No need to save, not data was changed
                return _localTelemetryContainer.NextLocalUploadDateTime;
            }
        }

        /// <summary>
        /// Sets the next local date time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        public void SetNextLocalUploadDateTime(DateTime dateTime)
        {
            lock (_dataLock)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // Init if necessary
                CreateTelemetryContainerIfNecessary();
                _localTelemetryContainer.SetNextLocalUploadDateTime(dateTime);
                // Save the data file to the endpoint
                _localTelemetryEndpoint.Write(_localTelemetryContainer);
            }
        }

        /// <summary>
        /// Inits TelemetryContainer as needed
        /// </summary>
        private void CreateTelemetryContainerIfNecessary()
        {
            // A non-null cached container is taken as current; every caller refreshes it from the
            // endpoint just before calling this.
            if (_localTelemetryContainer != null)
            {
                // All good, no need to init
                return;
            }

            // Without an endpoint the container lives only in memory and nothing is persisted.
            if (_localTelemetryEndpoint != null)
            {
                // Get latest data file from endpoint
                _localTelemetryContainer = _localTelemetryEndpoint.Read();
                // A null read means no stored data, so a new container is created and persisted
                // right away to keep its flow id and upload time stable.
                if (_localTelemetryContainer == null)
                {
                    // Init
                    _localTelemetryContainer = new LocalTelemetryContainer(new Random().Next(1, 100));
                    _localTelemetryEndpoint.Write(_localTelemetryContainer);
                }

                // Returns whether the read found data or a new container was created.
                return;
            }

            // Init
            _localTelemetryContainer = new LocalTelemetryContainer(new Random().Next(1, 100));
        }
    }
}
