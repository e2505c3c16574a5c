/*
 * Exercises DirUtils housekeeping on a temporary tree. It covers creating subfolders, recursive
 * file search by pattern, listing directories to a given depth, relative paths, deleting files and
 * clearing a folder. It also checks that the TryDeleteFiles overload taking a list of paths
 * returns the paths it failed on when errors are suppressed, and rethrows when they are not.
 */
using System;
using System.IO;
using System.Linq;
using BraroTec.ProcessingService.Common.IO;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class DirUtilsTests
    {
        [Fact]
        public void HousekeepsFolders()
        {
            using (var folder = new TestFolder())
            {
                var sub = DirUtils.CreateSubFolder(folder.Path, "sub");
                var deeper = DirUtils.CreateSubFolder(sub, "deeper");
                File.WriteAllText(folder.Combine("a.txt"), "a");
                File.WriteAllText(Path.Combine(deeper, "b.txt"), "b");
                File.WriteAllText(Path.Combine(sub, "c.log"), "c");

                Assert.Equal(new[] { "a.txt", "b.txt" },
                    DirUtils.GetFilesRecursive(folder.Path, "*.txt").Select(Path.GetFileName).OrderBy(n => n));
                // With a depth of 2 the expected list is the root, then sub, without deeper.
                Assert.Equal(new[] { folder.Path, sub }, DirUtils.GetSubDirectories(folder.Path, 2));
                // The expected relative path uses backslash separators.
                Assert.Equal(@"sub\deeper\b.txt", DirUtils.GetRelativePath(Path.Combine(deeper, "b.txt"), folder.Path));
                Assert.Empty(DirUtils.TryClearDirectory(@"C:\"));

                // The DirectoryInfo form deletes a.txt at the top level but is expected to leave
                // c.log inside sub.
                Assert.Empty(new DirectoryInfo(folder.Path).TryDeleteFiles());
                Assert.False(File.Exists(folder.Combine("a.txt")));
                Assert.True(File.Exists(Path.Combine(sub, "c.log")));
                Assert.Empty(DirUtils.TryDeleteFiles(new[] { Path.Combine(sub, "c.log") }));
                Assert.False(File.Exists(Path.Combine(sub, "c.log")));

                // After clearing, no file or folder may remain in the root.
                Assert.Empty(DirUtils.TryClearDirectory(folder.Path));
                Assert.Empty(Directory.EnumerateFileSystemEntries(folder.Path));
            }
        }

        [Fact]
        public void GetRelativePathKeepsASpaceInAName()
        {
            using (var folder = new TestFolder())
            {
                // The forward slashes in the input come back as backslashes, and the space in "a
                // b.txt" is kept.
                Assert.Equal(@"new\a b.txt", DirUtils.GetRelativePath(folder.Path + "/new/a b.txt", folder.Path));
            }
        }

        [Fact]
        public void TryDeleteFilesOnPathsReturnsFailuresWhenSuppressedAndRethrowsWhenNot()
        {
            using (var folder = new TestFolder())
            {
                // A blank path fails Guard at once, before any retry.
                var paths = new[] { " ", folder.Combine("missing.txt") };

                // With suppression, the blank path is the only failure returned, so deleting the
                // absent missing.txt counts as a success.
                Assert.Equal(new[] { " " }, DirUtils.TryDeleteFiles(paths, true));
                // Without the flag, the ArgumentException from Guard escapes instead.
                Assert.Throws<ArgumentException>(() => DirUtils.TryDeleteFiles(paths));
            }
        }
    }
}
