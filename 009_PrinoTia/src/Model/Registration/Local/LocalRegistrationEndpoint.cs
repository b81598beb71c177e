namespace PrinoTia.Model.Registration.Local
{
    using AlbeLix.Helper;
    using PrinoTia.Helper;
    using PrinoTia.Model.Registration.Local.Interfaces;
    using PrinoTia.Model.Registration.Local.Models;
    using System.IO;

    /// <summary>
    /// Keeps LocalRegistrationData as JSON inside a password-protected zip at
    /// sourceFolder/.programData. The entry inside the archive has the same name as the file.
    /// </summary>
    public class LocalRegistrationEndpoint : ILocalRegistrationEndpoint
    {
        #region Members

        private string _sourceFolder;
        private string _password = "YOUR_ARCHIVE_PASSWORD";
        private string _registrationFile = ".programData";
        #endregion Members

        #region Constructors

        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="sourceFolder">The <see cref="Models.LocalRegistrationData"/> to write or read from.</param>
        public LocalRegistrationEndpoint(string sourceFolder)
        {
            // A blank folder is rejected here, because every Path.Combine below depends on it.
            Guard.ThrowIfNullOrWhitespace(sourceFolder, nameof(sourceFolder));
            _sourceFolder = sourceFolder;
        }
        #endregion

        #region Methods - Public
        /// <summary>
        /// Reads the file from local directory containing the registration data.
        /// </summary>
        /// <returns>
        /// Registration data contained in a local file.
        /// </returns>
        public LocalRegistrationData Read()
        {
            // check if directory exists
            if (!Directory.Exists(_sourceFolder))
            {
                // A missing folder, a missing file and unreadable content all return null, so
                // callers cannot tell "never written" from "unreadable".
                return null;
            }

            if (!File.Exists(Path.Combine(_sourceFolder, _registrationFile)))
            {
                return null;
            }

            // ensure content in file is valid or return null
            try
            {
                // Any exception from opening, decrypting or deserializing ends in the null result
                // below.
                LocalRegistrationData localRegistrationData = ZippedJsonSerializationHelper.DeserializeFromFileInZip<LocalRegistrationData>(
                                                                        _registrationFile, Path.Combine(_sourceFolder, _registrationFile), _password);
                return localRegistrationData;
            }
            catch (System.Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Writes the <see cref="Models.LocalRegistrationData"/> to the file with the given info.
        /// </summary>
        /// <param name="data">The <see cref="Models.LocalRegistrationData"/> which shall be written.</param>
        public void Write(LocalRegistrationData data)
        {
            Guard.ThrowIfNull(data, nameof(data));

            // Does nothing when the folder exists and creates any missing parent folders.
            Directory.CreateDirectory(_sourceFolder);
            try
            {
                ZippedJsonSerializationHelper.SerializeToFileInZip(data, _registrationFile, Path.Combine(_sourceFolder, _registrationFile), _password);
            }
            catch (System.Exception)
            {
            }
        }

        #endregion
    }
}
