/*
 * Checks that LanguageMeta derives its culture, file name and display text from its properties,
 * and that equality compares the language and assembly names.
 */
using System;
using LordaNia.Model;
using Xunit;

namespace LordaNia.Tests
{
    public class LanguageMetaTests
    {
        [Fact]
        public void NameGivesTheCultureAndEqualityNeedsTheSameAssembly()
        {
            var meta = new LanguageMeta { LanguageName = "de-AT", AssemblyName = "MinoDor", FilePath = "/x/MinoDor.de-AT.lang" };

            Assert.Equal("de-AT", meta.CultureInfo.Name);
            Assert.Equal("MinoDor.de-AT.lang", meta.FileName);
            Assert.Equal(meta.CultureInfo.NativeName, meta.ToString());
            // FilePath differs here, yet the objects are equal, so it plays no part in equality.
            Assert.Equal(meta, new LanguageMeta { LanguageName = "de-AT", AssemblyName = "MinoDor" });
            Assert.NotEqual(meta, new LanguageMeta { LanguageName = "de-AT", AssemblyName = "PrinoTia" });
            Assert.NotEqual(meta, new LanguageMeta { LanguageName = "de", AssemblyName = "MinoDor" });
            // Assert.Throws wants this exact type, so a whitespace-only name must raise
            // ArgumentNullException rather than a plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new LanguageMeta { LanguageName = " " });
        }
    }
}
