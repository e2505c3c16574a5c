/*
 * Exercises FileSafetyUtils in temporary folders. It covers existence checks, byte reads, copy
 * with overwrite and repeatable deletes. It covers callbacks for streams, readers and writers,
 * including the Try variants, whose handler supplies the fallback value. It also covers detecting
 * a file held exclusively by another handle, the retry warning when Create meets an existing file,
 * truncation on overwrite, and argument checks that must fail before any file is touched.
 */
using System;
using System.IO;
using System.Text;
using BraroTec.ProcessingService.Common.IO;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class FileSafetyUtilsTests
    {
        /// <summary>
        /// Writes the UTF-8 bytes of text at the stream's current position, with no byte order mark
        /// in front.
        /// </summary>
        private static void Write(FileStream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void ChecksReadsCopiesAndDeletesFiles()
        {
            using (var folder = new TestFolder())
            {
                var file = folder.Combine("a.txt");
                var copy = folder.Combine("b.txt");
                File.WriteAllText(file, "abc");
                File.WriteAllText(copy, "old content");

                Assert.True(FileSafetyUtils.Exists(file));
                Assert.Equal(Encoding.UTF8.GetBytes("abc"), FileSafetyUtils.ReadAllBytes(file));
                FileSafetyUtils.CopyAndOverwrite(file, copy);
                Assert.Equal("abc", File.ReadAllText(copy));

                FileSafetyUtils.Delete(file);
                Assert.False(FileSafetyUtils.Exists(file));
                // A second Delete of a file that is already gone is expected not to throw. The
                // same holds for the repeated DeleteIfExists below.
                FileSafetyUtils.Delete(file);
                FileSafetyUtils.DeleteIfExists(copy);
                FileSafetyUtils.DeleteIfExists(copy);
                Assert.False(File.Exists(copy));
            }
        }

        [Fact]
        public void WritesAndReadsThroughStreams()
        {
            using (var folder = new TestFolder())
            {
                var file = folder.Combine("a.txt");
                var other = folder.Combine("b.txt");

                FileSafetyUtils.Create(file, s => Write(s, "created"));
                Assert.Equal("created", FileSafetyUtils.Read(file, s => new StreamReader(s).ReadToEnd()));
                FileSafetyUtils.CreateOrOverwrite(other, s => Write(s, "overwritten"));
                FileSafetyUtils.OpenRead(other, s => Assert.Equal("overwritten", new StreamReader(s).ReadToEnd()));

                FileSafetyUtils.OpenWriter(file, w => w.Write("written"));
                Assert.Equal("written", FileSafetyUtils.OpenReader(file, r => r.ReadToEnd()));
                // The error handler rethrows, so a failed write would fail the test instead of
                // passing silently.
                FileSafetyUtils.TryOpenWriter(other, w => w.Write("tried"), e => throw e);
                Assert.Equal("tried", FileSafetyUtils.TryOpenReader(other, r => r.ReadToEnd(), e => "failed"));
                // The FormatException thrown inside the callback reaches the handler, and the
                // handler's "failed" becomes the result.
                Assert.Equal("failed", FileSafetyUtils.TryOpenReader<string>(other, r => throw new FormatException(), e => "failed"));
            }
        }

        [Fact]
        public void IsFileLockedForReadWriteWhileAnotherHandleHoldsIt()
        {
            using (var folder = new TestFolder())
            {
                var file = folder.Combine("a.txt");
                // The file does not exist yet, and a missing file is expected to count as not
                // locked.
                Assert.False(FileSafetyUtils.IsFileLockedForReadWrite(file));

                // FileShare.None makes every other open of the file fail while this stream is
                // alive.
                using (new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.True(FileSafetyUtils.IsFileLockedForReadWrite(file));
                }

                // Once the stream is disposed, the file must read as unlocked again.
                Assert.False(FileSafetyUtils.IsFileLockedForReadWrite(file));
            }
        }

        [Fact]
        public void CreateFailsOnAnExistingFile()
        {
            using (var folder = new TestFolder())
            {
                var file = folder.Combine("a.txt");
                File.WriteAllText(file, "old");
                TestLogger.Shared.Warnings.Clear();
                // With StopAtWarning set, the test expects the first retry warning to end the call
                // with OperationCanceledException, so exactly one warning is recorded.
                TestLogger.Shared.StopAtWarning = true;

                Assert.Throws<OperationCanceledException>(() => FileSafetyUtils.Create(file, s => Write(s, "new")));

                // "Retry 1/7" reflects the default retry limit of seven. The old content has to
                // survive the failed create.
                Assert.Contains($"Retry 1/7 failed: Failed to create file '{file}'", Assert.Single(TestLogger.Shared.Warnings));
                Assert.Equal("old", File.ReadAllText(file));
            }
        }

        [Fact]
        public void OverwritingLeavesOnlyTheNewContent()
        {
            using (var folder = new TestFolder())
            {
                var file = folder.Combine("a.txt");
                // The old content is longer than "new", so any leftover bytes would show if the
                // overwrite did not truncate the file.
                File.WriteAllText(file, "a longer old content");

                FileSafetyUtils.CreateOrOverwrite(file, s => Write(s, "new"));
                Assert.Equal("new", File.ReadAllText(file));

                File.WriteAllText(file, "a longer old content");
                FileSafetyUtils.OpenWriter(file, w => w.Write("new"));
                Assert.Equal("new", File.ReadAllText(file));
            }
        }

        [Theory]
        [InlineData("Create")]
        [InlineData("CreateOrOverwrite")]
        [InlineData("OpenRead")]
        [InlineData("OpenWriter")]
        [InlineData("TryOpenWriter")]
        public void GuardRunsBeforeAnyIo(string operation)
        {
            using (var folder = new TestFolder())
            {
                var file = folder.Combine("a.txt");
                // run maps the operation name to one call. Stream operations get onStream, writer
                // operations get onWriter, and TryOpenWriter also gets a handler that ignores
                // errors.
                Action<string, Action<FileStream>, Action<StreamWriter>> run = (path, onStream, onWriter) =>
                {
                    switch (operation)
                    {
                        case "Create": FileSafetyUtils.Create(path, onStream); break;
                        case "CreateOrOverwrite": FileSafetyUtils.CreateOrOverwrite(path, onStream); break;
                        case "OpenRead": FileSafetyUtils.OpenRead(path, onStream); break;
                        case "OpenWriter": FileSafetyUtils.OpenWriter(path, onWriter); break;
                        default: FileSafetyUtils.TryOpenWriter(path, onWriter, e => { }); break;
                    }
                };

                // A blank path must be rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => run(" ", s => { }, w => { }));
                // A valid path with null callbacks must fail with ParamName "streamOperation", for
                // the writer operations too.
                Assert.Equal("streamOperation", Assert.Throws<ArgumentNullException>(() => run(file, null, null)).ParamName);
                // Neither failure may leave a file behind, which shows that the checks run before
                // any file is opened.
                Assert.False(File.Exists(file));
            }
        }
    }
}
