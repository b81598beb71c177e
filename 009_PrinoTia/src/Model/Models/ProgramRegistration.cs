using AlbeLix.Models;
using System;
using Newtonsoft.Json;

namespace PrinoTia.Model.Models
{
    /// <summary>
    /// Used to determine the activation of the given programs.
    /// </summary>
	public class ProgramRegistration
    {
        /// <summary>
        /// The ProgramInformation on which the activation is based.
        /// </summary>
        [JsonProperty]
        public ProgramInformation ProgramInformation { get; private set; }

        /// <summary>
        /// Determines, if the given program is activated.
        /// </summary>
        [JsonProperty]
        public bool IsActivated { get; set; }

        /// <summary>
        /// When was the program first launched.
        /// </summary>
        [JsonProperty]
        public DateTime FirstLaunchDateTime { get; set; }

        /// <summary>
        /// Creates a new ProgramRegistration object.
        /// </summary>
        /// <param name="appInformation">AppInformation of the current program.</param>
        public ProgramRegistration(AppInformation appInformation)
        {
            // The nested constructor throws ArgumentNullException when appInformation is null.
            this.ProgramInformation = new ProgramInformation(appInformation);

            IsActivated = false;
        }

        /// <summary>
        /// Used by Json.NET when registrations are read back from storage.
        /// </summary>
        [JsonConstructor]
        private ProgramRegistration()
        {
        }

        /// <summary>
        ///  Determines whether the specified object is equal to the current object based on the ProgramInformation and the activation.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true, if both objects are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var otherProgramRegistration = obj as ProgramRegistration;
            if (otherProgramRegistration == null)
                return false;

            var equalsProgramInformation = false;
            var equalsActivated = false;

            // Delegates to ProgramInformation.Equals, which compares hash codes.
            if (otherProgramRegistration.ProgramInformation != null
                && this.ProgramInformation != null)
            {
                equalsProgramInformation = Object.Equals(otherProgramRegistration.ProgramInformation, this.ProgramInformation);
            }
            else
            {
                // Two missing ProgramInformation values count as equal; exactly one missing counts
                // as different.
                if (otherProgramRegistration.ProgramInformation == null) equalsProgramInformation = false;
                if (this.ProgramInformation == null) equalsProgramInformation = false;
                if (this.ProgramInformation == null && otherProgramRegistration.ProgramInformation == null)
                    equalsProgramInformation = true;
            }

            // FirstLaunchDateTime is not compared, so registrations differing only in launch time
            // are equal.
            equalsActivated = otherProgramRegistration.IsActivated == this.IsActivated;

            return equalsProgramInformation && equalsActivated;
        }

        /// <summary>
        /// Returns the HashCode of the current object
        /// </summary>
        /// <returns>HashCode of the ProgramInformation and the activation.</returns>
        public override int GetHashCode()
        {
            int hash = 13;

            // Same field set as Equals: ProgramInformation and IsActivated, but not
            // FirstLaunchDateTime.
            if (this.ProgramInformation != null)
                hash = hash * 7 + this.ProgramInformation.GetHashCode();

            hash = hash * 7 + this.IsActivated.GetHashCode();

            return hash;

        }
    }

}
