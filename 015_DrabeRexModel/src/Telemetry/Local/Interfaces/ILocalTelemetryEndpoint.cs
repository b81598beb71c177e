namespace DrabeRex.Model.Telemetry.Local.Interfaces
{
    using DrabeRex.Model.Telemetry.Local.Models;
    using DrabeRex.Model.Telemetry.Model;

    /// <summary>
    /// ILocalTelemetryEndpoint Interface.
    /// </summary>
    public interface ILocalTelemetryEndpoint
    {
        /// <summary>
        /// Reads data from local file system.
        /// </summary>
        /// <returns>LocalTelemetryContainer object</returns>
        LocalTelemetryContainer Read();

        /// <summary>
        /// Writes data to local file system.
        /// </summary>
        /// <param name="data">The data.</param>
        void Write(LocalTelemetryContainer data);

        /// <summary>
        /// Deletes the data of local file system if exists.
        /// </summary>
        void Delete();
    }
}
