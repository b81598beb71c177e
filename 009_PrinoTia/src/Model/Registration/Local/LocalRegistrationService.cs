namespace PrinoTia.Model.Registration.Local
{
    using PrinoTia.Model.Models;
    using Helper;
    using Interfaces;
    using Models;
    using Providers.Interfaces;
    using System;
    using System.Linq;

    /// <summary>
    /// Keeps a cached LocalRegistrationData. The query methods reload it from the endpoint on every
    /// call. The change methods work on whatever the cache holds and then write all of it back.
    /// </summary>
    public class LocalRegistrationService : ILocalRegistrationService
    {
        #region Members

        private LocalRegistrationData _localRegistrationData;
        private readonly ILocalRegistrationEndpoint _localRegistrationEndpoint;
        private readonly IRegistrationTimeProvider _registrationTimeProvider;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="localRegistrationEndpoint">The <see cref="ILocalRegistrationEndpoint"/> to read from or write to.</param>
        /// <param name="registrationTimeProvider"><see cref="IRegistrationTimeProvider"/></param>
        public LocalRegistrationService(ILocalRegistrationEndpoint localRegistrationEndpoint, IRegistrationTimeProvider registrationTimeProvider)
        {
            Guard.ThrowIfNull(localRegistrationEndpoint, nameof(localRegistrationEndpoint));
            Guard.ThrowIfNull(registrationTimeProvider, nameof(registrationTimeProvider));

            _localRegistrationEndpoint = localRegistrationEndpoint;
            _registrationTimeProvider = registrationTimeProvider;
            // Starts non-null, so CreateRegistrationDataIfNecessary does nothing until a Read has
            // returned null. Add, Update and SetLocalUser do not read first, so they write
            // whatever the last read, or this constructor, left in the cache.
            _localRegistrationData = new LocalRegistrationData();
        }

        #endregion Constructor

        #region Methods - Public

        /// <summary>
        /// Returns the newest stored registration for the given program and its major version.
        /// </summary>
        /// <param name="appId"> The id of the program, for which we want to get the programregistration. </param>
        /// <param name="versionNumber"> The version of the program, for which we want to get the programregistration. </param>
        /// <returns>A <see cref="ProgramRegistration"/> or null if not found.</returns>
        public ProgramRegistration GetProgramRegistration(int appId, double versionNumber)
        {
            // A failed read also clears the cache. The major version is Math.Floor of the version,
            // so stored 3.0 and 3.7 match a request for 3.2, but 4.0 does not. Among matches, the
            // highest version comes first.
            _localRegistrationData = _localRegistrationEndpoint.Read();

            // ensure reading was successful or return null
            if (_localRegistrationData == null)
            {
                return null;
            }

            // get registrations for appId and version, but oder them by version so the first one is the newest
            IOrderedEnumerable<ProgramRegistration> registeredPrograms = _localRegistrationData.ProgramRegistrations.Where(p => p.ProgramInformation.AppId == appId && Math.Floor(p.ProgramInformation.Version) == Math.Floor(versionNumber)).OrderByDescending(p => p.ProgramInformation.Version);

            //return the newest registration if available or null otherwise
            return registeredPrograms.FirstOrDefault();
        }

        /// <summary>
        /// Checks if the current registration data contains user data.
        /// </summary>
        /// <returns>True if the local user is available, otherwiese false.</returns>
        public bool HasLocalUserEmail()
        {
            // True only when the read succeeded, a user is stored and the address is not blank.
            _localRegistrationData = _localRegistrationEndpoint.Read();
            return _localRegistrationData?.User != null && !string.IsNullOrWhiteSpace(_localRegistrationData.User.Email);
        }

        /// <summary>
        /// Returns the email of the local user or an empty string.
        /// </summary>
        /// <returns>Email as string or an empty string.</returns>
        public string GetLocalUserEmail()
        {
            _localRegistrationData = _localRegistrationEndpoint.Read();
            // Returns the stored Email as it is, which may be null or blank even when a user
            // exists.
            return _localRegistrationData == null || _localRegistrationData.User == null ? string.Empty : _localRegistrationData.User.Email;
        }

        /// <summary>
        /// Checks whether the program is activated for the major version of the passed version number.
        /// </summary>
        /// <param name="appId">Application id of the current app</param>
        /// <param name="versionNumber">Version number of the current app</param>
        /// <returns>True if the program is activated for the major version of the passed versionNumber</returns>
        public bool IsMajorVersionActivated(int appId, double versionNumber)
        {
            _localRegistrationData = _localRegistrationEndpoint.Read();

            if (_localRegistrationData == null)
                return false;

            // Any activated registration of the same app and major version counts. For example, an
            // activated 2.9 makes a request for 2.1 true, but 3.0 false.
            var registrationForMajor = _localRegistrationData.ProgramRegistrations.Where(p =>  p.ProgramInformation.AppId == appId && p.IsActivated && Math.Floor(p.ProgramInformation.Version) == Math.Floor(versionNumber));

            return registrationForMajor.Any();
        }

        /// <summary>
        /// Returns the <see cref="Models.User"/> in the current local registration. 
        /// If no local registration is found a new <see cref="Models.LocalRegistrationData"/> gets created.
        /// </summary>
        /// <returns>Returns the local user.</returns>
        public User GetLocalUser()
        {
            _localRegistrationData = _localRegistrationEndpoint.Read();
            // Only a failed read leads to a new record, which is then written with an empty User.
            // A stored record without a user makes this method return null.
            CreateRegistrationDataIfNecessary();

            return _localRegistrationData.User;
        }

        /// <summary>
        /// Adds the <see cref="Models.ProgramRegistration"/> to the current local registration data and writes it to the data storage.
        /// </summary>
        /// <param name="registration">The registration to be added.</param>
        public void AddProgramRegistration(ProgramRegistration registration)
        {
            Guard.ThrowIfNull(registration, nameof(registration));

            CreateRegistrationDataIfNecessary();

            // DateTime.MinValue marks an unset first launch. The passed object itself is changed
            // to the provider's UTC time, and any other value is kept.
            if (registration.FirstLaunchDateTime == DateTime.MinValue)
            {
                registration.FirstLaunchDateTime = _registrationTimeProvider.UtcNow();
            }

            // Appends without looking for an existing entry with the same app and version.
            // UpdateProgramRegistration later changes only the first such entry.
            _localRegistrationData.ProgramRegistrations.Add(registration);
            _localRegistrationEndpoint.Write(_localRegistrationData);
        }

        /// <summary>
        /// Updates the active status of the registration, links an existing <see cref="Models.User"/> to the <c>_localRegistrationData</c>
        /// and commits the changes to the endpoint.
        /// </summary>
        /// <param name="registration">The updated registration.</param>
        public void UpdateProgramRegistration(ProgramRegistration registration)
        {
            Guard.ThrowIfNull(registration, nameof(registration));

            CreateRegistrationDataIfNecessary();

            // Matches on the exact version value, unlike the major-version lookups, so an update
            // for 3.1 does not touch a stored 3.0.
            ProgramRegistration localRegistration = _localRegistrationData.ProgramRegistrations.FirstOrDefault(d => d.ProgramInformation.AppId == registration.ProgramInformation.AppId && d.ProgramInformation.Version == registration.ProgramInformation.Version);

            if (localRegistration != null)
            {
                // Only these two fields are copied. The passed object is not stored, and a
                // MinValue launch time is copied as it is, not replaced.
                localRegistration.FirstLaunchDateTime = registration.FirstLaunchDateTime;
                localRegistration.IsActivated = registration.IsActivated;
            }
            else
            {
                // Without a match, the passed object itself goes into the list.
                _localRegistrationData.ProgramRegistrations.Add(registration);
            }

            _localRegistrationEndpoint.Write(_localRegistrationData);
        }

        /// <summary>
        /// Links an existing <see cref="Models.User"/> to the <c>_localRegistrationData</c>
        /// and commits the changes to the endpoint.
        /// </summary>
        /// <param name="user">The <see cref="Models.User"/> to be set.</param>
        public void SetLocalUser(User user)
        {
            Guard.ThrowIfNull(user, nameof(user));

            CreateRegistrationDataIfNecessary();
            _localRegistrationData.User = user;
            _localRegistrationEndpoint.Write(_localRegistrationData);
        }
        #endregion Methods - Public

        #region Methods - Private
        /// <summary>
        /// Checks if <c>_localRegistrationData</c> is null and creates new <see cref="Models.LocalRegistrationData"/> or reads
        /// the data from <c>_localRegistrationEndpoint</c>.
        /// </summary>
        private void CreateRegistrationDataIfNecessary()
        {
            // Acts only when the cache is null, that is, after a failed Read. A non-null cache is
            // kept even when its User is null.
            if (_localRegistrationData == null)
            {
                if (_localRegistrationEndpoint != null)
                {
                    // Reads once more and starts from an empty record if that read also fails. It
                    // writes right away only when a user had to be added.
                    _localRegistrationData = _localRegistrationEndpoint.Read() ?? new LocalRegistrationData();
                    if (_localRegistrationData.User == null)
                    {
                        _localRegistrationData.User = new User();
                        _localRegistrationEndpoint.Write(_localRegistrationData);
                    }
                }
                else
                {
                    _localRegistrationData = new LocalRegistrationData();
                    if (_localRegistrationData.User == null)
                    {
                        _localRegistrationData.User = new User();
                    }
                }
            }
        }
        #endregion Methods - Private
    }
}
