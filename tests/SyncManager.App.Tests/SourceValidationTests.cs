using System.IO;
using SyncManager.Global.Model;
using SyncManager.Helper;
using Xunit;

namespace SyncManager.App.Tests
{
    public class SourceValidationTests
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "smv");

        private static SyncSource Source(string path) => new SyncSource { Location = path };

        [Fact]
        public void IsSubDirectory_MatchesTheSameFolderOrAParentOfTheCandidate()
        {
            var folder = Path.Combine(Root, "a", "b");
            Assert.True(SourceValidationHelper.IsSubDirectory(Source(folder), folder.ToUpperInvariant()));
            Assert.True(SourceValidationHelper.IsSubDirectory(Source(folder), Path.Combine(folder, "c", "d")));
            // A deeper source, a sibling with the same prefix and blanks do not count.
            Assert.False(SourceValidationHelper.IsSubDirectory(Source(Path.Combine(folder, "c")), folder));
            Assert.False(SourceValidationHelper.IsSubDirectory(Source(folder), folder + "c"));
            Assert.False(SourceValidationHelper.IsSubDirectory(null, folder));
            Assert.False(SourceValidationHelper.IsSubDirectory(Source(folder), " "));
        }
    }
}
