/*
 * Runs the DirSafetyUtils folder calls against one temporary folder. It checks existence, creating
 * a folder (including a repeat create of one that exists), listing folders and files by pattern,
 * telling folders from files, and deleting an empty folder, a non-empty folder and a nested one.
 * Each step relies on the state the steps before it left behind, so the order of calls matters.
 */
using System.IO;
using System.Linq;
using BraroTec.ProcessingService.Common.IO;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class DirSafetyUtilsTests
    {
        [Fact]
        public void CreatesListsAndDeletesFolders()
        {
            using (var folder = new TestFolder())
            {
                var sub = folder.Combine("sub");
                Assert.False(DirSafetyUtils.Exists(sub));
                DirSafetyUtils.Create(sub);
                // CreateIfNotExists on a folder that already exists is expected not to throw.
                DirSafetyUtils.CreateIfNotExists(sub);
                DirSafetyUtils.CreateIfNotExists(folder.Combine("other"));
                Assert.True(DirSafetyUtils.Exists(sub));
                File.WriteAllText(folder.Combine("a.txt"), "a");
                File.WriteAllText(folder.Combine("b.log"), "b");

                Assert.Equal(new[] { "other", "sub" }, DirSafetyUtils.GetDirectories(folder.Path).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(folder.Combine("a.txt"), Assert.Single(DirSafetyUtils.GetFiles(folder.Path, "*.txt")));
                Assert.Equal(folder.Combine("b.log"), Assert.Single(DirSafetyUtils.EnumerateFiles(folder.Path, "*.log")));
                Assert.True(DirSafetyUtils.IsDirectory(sub));
                Assert.False(DirSafetyUtils.IsDirectory(folder.Combine("a.txt")));

                DirSafetyUtils.Delete(sub);
                Assert.False(Directory.Exists(sub));
                File.WriteAllText(Path.Combine(folder.Combine("other"), "c.txt"), "c");
                // The folder now holds c.txt, and the second argument is passed for this non-empty
                // case.
                DirSafetyUtils.Delete(folder.Combine("other"), true);
                Assert.False(Directory.Exists(folder.Combine("other")));

                // The parent of x/y is x, so DeleteRecursively has to remove x together with its
                // child y.
                var nested = Directory.CreateDirectory(folder.Combine("x/y")).Parent.FullName;
                DirSafetyUtils.DeleteRecursively(nested);
                Assert.False(Directory.Exists(nested));
            }
        }
    }
}
