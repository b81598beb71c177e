/*
 * Exercises static helpers through their public results: a round trip of JSON through a zip entry
 * with and without a password, email validity and spam checks, and culture lookup by name.
 */
using System;
using System.IO;
using AlbeLix.Helper;
using Xunit;

namespace AlbeLix.Tests
{
    public class HelperTests
    {
        public class Data
        {
            public string Email { get; set; }
            public DateTime Until { get; set; }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("secret")]
        public void ZippedJsonRoundTripsAndRefusesAWrongPassword(string password)
        {
            // The temp name has no extension, so the helper is not given a .zip name to rely on.
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // Equal on DateTime compares ticks only, so the value passes even if its
                // Unspecified kind is not kept.
                var until = new DateTime(2026, 1, 2, 3, 4, 5);
                Assert.True(ZippedJsonSerializationHelper.SerializeToFileInZip(new Data { Email = "a@b.de", Until = until }, ".programData", zip, password));

                var back = ZippedJsonSerializationHelper.DeserializeFromFileInZip<Data>(".programData", zip, password);
                Assert.Equal("a@b.de", back.Email);
                Assert.Equal(until, back.Until);
                // An entry name that is not in the archive gives null rather than an exception.
                Assert.Null(ZippedJsonSerializationHelper.DeserializeFromFileInZip<Data>("other", zip, password));
                // The wrong-password case is checked only for the archive written with "secret".
                if (password != null)
                    Assert.Null(ZippedJsonSerializationHelper.DeserializeFromFileInZip<Data>(".programData", zip, "wrong"));
            }
            finally
            {
                File.Delete(zip);
            }
        }

        [Theory]
        [InlineData("john.doe@example.com", true, false)]
        [InlineData("john@sub.mailinator.com", true, true)]
        [InlineData("john@example", false, false)]
        [InlineData("john doe@example.com", false, false)]
        [InlineData("", false, false)]
        public void EmailChecks(string email, bool valid, bool spam)
        {
            // By these cases an address needs a dot in its domain and no spaces to be valid, a
            // mailinator subdomain counts as spam, and an empty string is neither valid nor spam.
            Assert.Equal(valid, InternetHelper.IsEmailValidRegex(email));
            Assert.Equal(spam, InternetHelper.IsEmailSpam(email));
        }

        [Theory]
        [InlineData("de", true)]
        [InlineData("de-AT", true)]
        [InlineData("en-us", true)]
        [InlineData("xx-YY", false)]
        [InlineData(null, false)]
        public void CultureExists(string name, bool exists)
        {
            // The lookup accepts lower case ("en-us") and gives false, not an exception, for null
            // and for an unknown name.
            Assert.Equal(exists, CultureHelper.IsCultureExist(name));
        }
    }
}
