namespace DrabeRex.Model.Telemetry.Local
{
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Local.Interfaces;
    using DrabeRex.Model.Telemetry.Local.Models;
    using Newtonsoft.Json;
    using System;
    using System.IO;

    /// <summary>
    /// Keeps the local telemetry container as a .json file.
    /// </summary>
    public class LocalTelemetryEndpoint : ILocalTelemetryEndpoint
    {
        private readonly string _filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTelemetryEndpoint"/> class.
        /// </summary>
        /// <param name="filePath">Path of the .json file; its folder is created on the first write.</param>
        public LocalTelemetryEndpoint(string filePath)
        {
            Guard.ThrowIfNullOrWhitespace(filePath, nameof(filePath));
            _filePath = filePath;
        }

        /// <summary>
        /// Null when there is no file or it cannot be read as a container.
        /// </summary>
        public LocalTelemetryContainer Read()
        {
            if (!File.Exists(_filePath)) return null;

            try
            {
                return JsonConvert.DeserializeObject<LocalTelemetryContainer>(File.ReadAllText(_filePath));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <inheritdoc />
        public void Write(LocalTelemetryContainer data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(data));
        }

        /// <inheritdoc />
        public void Delete()
        {
            if (File.Exists(_filePath)) File.Delete(_filePath);
        }
    }
}
