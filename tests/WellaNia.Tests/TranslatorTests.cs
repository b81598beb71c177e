/*
 * Tests the translation tool: how rows are ordered and compared, how languages are sorted, and how
 * older XAML resource dictionary language files are read. The comparers are wrapped in
 * Comparer<object> so they can drive LINQ OrderBy and List.Sort. The file tests write a temporary
 * file, read it back through the legacy helper, and check both the metadata it returns through the
 * out parameter and the key and text pairs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LordaNia.Model;
using WellaNia.Legacy;
using WellaNia.Model;
using WellaNia.ViewModel.ViewModels;
using Xunit;

namespace WellaNia.Tests
{
    public class TranslatorTests
    {
        [Fact]
        public void RowsSortByKeyAndOnRequestUntranslatedFirst()
        {
            // The keys differ in letter case. One row has a null translation and one an empty
            // translation, and both count as untranslated.
            var rows = new[] { new LanguageRow("App.b", "B", "b"), new LanguageRow("app.C", "C", null), new LanguageRow("App.a", "A", "a"), new LanguageRow("App.d", "D", "") };

            var byKey = rows.OrderBy(r => r, Comparer<object>.Create(new LanguageRowComparer(false).Compare)).Select(r => r.Key);
            var untranslatedFirst = rows.OrderBy(r => r, Comparer<object>.Create(new LanguageRowComparer(true).Compare)).Select(r => r.Key);

            // app.C sorts between App.b and App.d, so the key order ignores case.
            Assert.Equal(new[] { "App.a", "App.b", "app.C", "App.d" }, byKey);
            // With true the two untranslated rows come first, null before empty here, and then the
            // translated rows in key order.
            Assert.Equal(new[] { "app.C", "App.d", "App.a", "App.b" }, untranslatedFirst);
        }

        [Fact]
        public void RowWithoutKeyIsNotEqualToRowWithKey()
        {
            Assert.False(new LanguageRow("App.a", "A", "a").Equals(new LanguageRow()));
        }

        [Fact]
        public void LanguagesSortByShownName()
        {
            // The null element is sorted first, ahead of every named language.
            var languages = new List<LanguageMeta> { new LanguageMeta { LanguageName = "fr" }, new LanguageMeta { LanguageName = "en" }, null, new LanguageMeta { LanguageName = "de" } };

            languages.Sort(new LanguageMetaComparer());

            Assert.Equal(new[] { null, "de", "en", "fr" }, languages.Select(l => l?.LanguageName));
        }

        [Fact]
        public void OldLanguageFileIsReadWithItsMetaAndTexts()
        {
            var file = Path.GetTempFileName();
            try
            {
                // The metadata element uses an older namespace, and the &#x0A; entity inside the
                // text has to come back as a newline.
                File.WriteAllText(file, @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    xmlns:sys=""clr-namespace:System;assembly=mscorlib"" xmlns:old=""clr-namespace:Old.Model;assembly=Old"">
  <old:LanguageMeta x:Key=""App.LanguageMeta"" LanguageName=""de"" AssemblyName=""App"" Translator=""Ann"" Version=""2.5"" />
  <sys:String x:Key=""App.Hello"">Hallo&#x0A;Welt</sys:String>
  <sys:String x:Key=""App.Bye"">Tschüss</sys:String>
</ResourceDictionary>");

                var entries = LegacyLanguageSerializationHelper.ReadOldLanguageFile(file, out LanguageMeta meta);

                // Version 2.5 is read as the float 2.5f, and FilePath is set to the path that was
                // read.
                Assert.Equal(("de", "App", "Ann", 2.5f, file), (meta.LanguageName, meta.AssemblyName, meta.Translator, meta.Version, meta.FilePath));
                Assert.Equal(new Dictionary<string, string> { { "App.Hello", "Hallo\nWelt" }, { "App.Bye", "Tschüss" } }, entries);

                // This String element is not bound to the system namespace, and reading it has to
                // fail with InvalidDataException.
                File.WriteAllText(file, @"<ResourceDictionary xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""><String x:Key=""App.Hello"">Hallo</String></ResourceDictionary>");
                Assert.Throws<InvalidDataException>(() => LegacyLanguageSerializationHelper.ReadOldLanguageFile(file, out meta));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LanguageFileWithNullMetaValuesIsRead()
        {
            var file = Path.GetTempFileName();
            try
            {
                // {x:Null} markup must produce null properties instead of the literal text.
                File.WriteAllText(file, @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:ln=""clr-namespace:LordaNia.Model;assembly=LordaNia"">
  <ln:LanguageMeta x:Key=""App.LanguageMeta"" LanguageName=""de"" AssemblyName=""App"" Translator=""{x:Null}"" DateOfTranslation=""{x:Null}"" />
</ResourceDictionary>");

                LegacyLanguageSerializationHelper.ReadOldLanguageFile(file, out LanguageMeta meta);

                Assert.Null(meta.Translator);
                Assert.Null(meta.DateOfTranslation);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
