using System;

namespace PrinoTia.Model.Models
{
    /// <summary>
    ///  This class stores all user relevant informations which are necessary to create a User.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets the email adresse of the user.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the firstname of the user.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the lastname of the user.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the unique ixnotec of the user.
        /// </summary>
        public string IxnoTec { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
            // Each new user gets a fresh random identifier, so two separately created users with
            // the same names and e-mail never compare equal.
            IxnoTec = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets the string representation of the object.
        /// </summary>
        /// <returns>The formatted string.</returns>
        public override string ToString()
        {
            return "Email: " + Email + " FirstName: " + FirstName + " LastName: " + LastName + " IxnoTec: " + IxnoTec;
        }

        /// <summary>
        /// Compares the generated hash codes for both instances.
        /// </summary>
        /// <param name="obj">The other instance.</param>
        /// <returns>true, if hashcodes are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var otherUser = obj as User;
            if (otherUser == null)
                return false;

            // Equality rests only on the hash, so a hash collision makes two different users
            // equal.
            return otherUser.GetHashCode() == GetHashCode();
        }

        /// <summary>
        /// Computes a hash code of all instance variables.
        /// </summary>
        /// <returns>The computed hashcode.</returns>
        public override int GetHashCode()
        {
            int hash = 13;

            // Blank fields are left out of the hash, so null, empty and whitespace values are
            // treated the same.
            if (!string.IsNullOrWhiteSpace(Email))
                hash = hash * 7 + Email.GetHashCode();

            if (!string.IsNullOrWhiteSpace(FirstName))
                hash = hash * 7 + FirstName.GetHashCode();

            if (!string.IsNullOrWhiteSpace(LastName))
                hash = hash * 7 + LastName.GetHashCode();

            if (!string.IsNullOrWhiteSpace(IxnoTec))
                hash = hash * 7 + IxnoTec.GetHashCode();

            return hash;
        }
    }
}
