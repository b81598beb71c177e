using AlbeLix.Models;
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace PrinoTia.Model.Models
{
    /// <summary>
    /// Information about an application.
    /// </summary>
    public class ProgramInformation
    {
        /// <summary>
        /// The appId of the application.
        /// </summary>
        [JsonProperty]
        public int AppId { get; private set; }

        /// <summary>
        /// The name of the application.
        /// </summary>
        [JsonProperty]
        public string AppName { get; private set; }

        /// <summary>
        /// The version of the application.
        /// </summary>
        [JsonProperty]
        public double Version { get; private set; }

        /// <summary>
        /// The promotional name of the application.
        /// </summary>
        [JsonProperty]
        public string PromoTag { get; private set; }

        /// <summary>
        /// Lets Json.NET rebuild the object and fill the private setters through the JsonProperty
        /// attributes.
        /// </summary>
        [JsonConstructor]
        private ProgramInformation()
        {
        }

        /// <summary>
        /// Creates a new ProgramInformation object.
        /// </summary>
        /// <param name="appInformation">The AppInformation to create the ProgramInformation.</param>
        public ProgramInformation(AppInformation appInformation)
        {
            // Fails early so that no half-filled instance with a zero AppId can be created.
            if (appInformation == null)
                throw new ArgumentNullException(nameof(appInformation));

            AppId = appInformation.AppId;
            AppName = appInformation.AppName;
            Version = appInformation.Version;
            PromoTag = appInformation.PromoTag;
        }

        /// <summary>
        /// Returns the string representation of the programinformation.
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the decimal point stable, e.g. version 2.5 of "App" with id
            // 7 and tag "X" gives "2.5-App-(7)-X" on every locale.
            string processedString = string.Format(CultureInfo.InvariantCulture,"{0}-{1}-({2})-{3}", Version, AppName, AppId, PromoTag);
            return processedString;
        }

        /// <summary>
        /// Compares two programinformations by gethashcode.
        /// </summary>
        /// <param name="obj">The programinformation to compare to.</param>
        /// <returns>True, if equal.</returns>
        public override bool Equals(object obj)
        {
            var otherProgramInformation = obj as ProgramInformation;
            if (otherProgramInformation == null)
                return false;

            // Equality rests only on the hash, so two different objects whose hashes happen to
            // collide count as equal.
            return otherProgramInformation.GetHashCode() == GetHashCode();
        }

        /// <summary>
        /// Generates a custom defined hashcode of the programinformation.
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode()
        {
            // Blank AppName or PromoTag are skipped rather than hashed, so null, empty and
            // whitespace values all give the same result.
            int hash = 13;

            hash = hash * 7 + AppId.GetHashCode();

            if (!string.IsNullOrWhiteSpace(AppName))
                hash = hash * 7 + AppName.GetHashCode();

            hash = hash * 7 + Version.GetHashCode();

            if (!string.IsNullOrWhiteSpace(PromoTag))
                hash = hash * 7 + PromoTag.GetHashCode();

            return hash;
        }
    }
}
