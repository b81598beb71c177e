/*
 * Round-trips an object through XML stored in a zip archive, with and without a password, and
 * checks the failure paths. Entry names match regardless of case; a missing entry, a wrong
 * password or a missing archive gives null rather than an exception; and a failed save leaves the
 * archive intact. Each test uses a random temp path and deletes it.
 */
using System;
using System.IO;
using Xunit;

namespace ZalneTix.Serialization.Tests
{
    public class ZipedXmlSerializationHelperTests
    {
        public class Data
        {
            public string Email { get; set; }
            public int Days { get; set; }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("secret")]
        public void RoundTripsAndRefusesAWrongPassword(string password)
        {
            // Nothing exists at this path yet, so the first save creates the archive.
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Assert.True(ZipedXmlSerializationHelper.SerializeToFileInZip(new Data { Email = "a@b.de", Days = 30 }, "reg.xml", zip, password));

                // The name differs in case from the saved entry and still loads.
                var back = (Data)ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Data), "REG.xml", zip, password);
                Assert.Equal("a@b.de", back.Email);
                Assert.Equal(30, back.Days);
                Assert.Null(ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Data), "other.xml", zip, password));
                // Without a password there is nothing to get wrong, so only the protected case is
                // checked.
                if (password != null)
                    Assert.Null(ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Data), "reg.xml", zip, "wrong"));
            }
            finally
            {
                File.Delete(zip);
            }
            // Once the archive is deleted, loading gives null instead of throwing.
            Assert.Null(ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Data), "reg.xml", zip, password));
        }

        [Fact]
        public void AFailedSaveKeepsTheArchive()
        {
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Assert.True(ZipedXmlSerializationHelper.SerializeToFileInZip(new Data { Email = "a@b.de" }, "reg.xml", zip));
                // Saving null gives false instead of throwing.
                Assert.False(ZipedXmlSerializationHelper.SerializeToFileInZip(null, "reg.xml", zip));

                // The earlier contents survive, so the failed save did not replace the archive.
                Assert.Equal("a@b.de", ((Data)ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Data), "reg.xml", zip)).Email);
            }
            finally
            {
                File.Delete(zip);
            }
        }
    }
}
