/*
 * Checks SourceValidationHelper's folder rules on path strings under a temp root that the tests
 * never create. The private static GetForbiddenLeftSource and GetForbiddenRightSource methods are
 * reached through reflection. Each is given a job and a list holding that job and one other, and
 * must return the conflicting other job. IsSubDirectory is called directly with case, nesting,
 * prefix and blank cases.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using SyncManager.Helper;
using Xunit;

namespace SyncManager.App.Tests
{
    public class SourceValidationTests
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "smv");

        private static SyncSource Source(string path) => new SyncSource { Location = path };

        /// <summary>
        /// Both sides sit under Root, so jobs conflict only through the short folder names given
        /// here.
        /// </summary>
        private static SyncJob Job(string left, string right, SyncDirection direction) => new SyncJob("job", new SyncSourceConnection
        {
            LeftSyncSource = Source(Path.Combine(Root, left)),
            RightSyncSource = Source(Path.Combine(Root, right)),
            SyncDirection = direction
        }, true, false, true, true, 120);

        // The lists behind the dialogs; the dialogs themselves need WPF.
        private static List<SyncJob> Forbidden(string side, SyncJob job, SyncJob other) =>
            (List<SyncJob>)typeof(SourceValidationHelper).GetMethod("GetForbidden" + side + "Source", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { job, new List<SyncJob> { job, other } });

        [Fact]
        public void ForbiddenRightSource_ListsABidirectionalJobSharingTheRightFolder()
        {
            var other = Job("b", "c", SyncDirection.Bidirectional);
            // a→b one-way and b↔c bidirectional share folder b, as the first's right side and the
            // other's left side.
            Assert.Equal(new[] { other }, Forbidden("Right", Job("a", "b", SyncDirection.LeftToRight), other));
        }

        [Fact]
        public void ForbiddenSources_ListAOneWayJobWritingIntoAFolderOfABidirectionalJob()
        {
            var job = Job("a", "b", SyncDirection.Bidirectional);
            var intoLeft = Job("c", "a", SyncDirection.LeftToRight);
            var intoRight = Job("b", "d", SyncDirection.RightToLeft);
            Assert.Equal(new[] { intoLeft }, Forbidden("Left", job, intoLeft));
            Assert.Equal(new[] { intoRight }, Forbidden("Right", job, intoRight));
        }

        [Fact]
        public void IsSubDirectory_MatchesTheSameFolderOrAParentOfEitherPath()
        {
            var folder = Path.Combine(Root, "a", "b");
            // The upper-cased path still matches, so the comparison ignores case.
            Assert.True(SourceValidationHelper.IsSubDirectory(Source(folder), folder.ToUpperInvariant()));
            Assert.True(SourceValidationHelper.IsSubDirectory(Source(folder), Path.Combine(folder, "c", "d")));
            Assert.True(SourceValidationHelper.IsSubDirectory(Source(Path.Combine(folder, "c")), folder));
            // A sibling with the same prefix and blanks do not count.
            Assert.False(SourceValidationHelper.IsSubDirectory(Source(folder), folder + "c"));
            Assert.False(SourceValidationHelper.IsSubDirectory(null, folder));
            Assert.False(SourceValidationHelper.IsSubDirectory(Source(folder), " "));
        }
    }
}
