/*
 * Checks PathUtils extension matching and temp file names. An extension may be given with or
 * without its dot and in any case. "jpeg" does not match "jpg", and a name without an extension
 * matches nothing. HasAnyExtension is true when any of the listed extensions matches.
 * GetTempFileName must place a file with the given extension in the system temp folder.
 */
using System.IO;
using BraroTec.ProcessingService.Common.IO;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class PathUtilsTests
    {
        [Fact]
        public void ExtensionChecksAndTempFileName()
        {
            Assert.True(PathUtils.HasExtension("photo.jpg", FileExtensions.Jpg));
            Assert.True(PathUtils.HasAnyExtension("photo.jpg", FileExtensions.Png, FileExtensions.Jpg));

            var tempFile = PathUtils.GetTempFileName("png");
            // TrimEnd removes the trailing separator of GetTempPath so the path can equal what
            // GetDirectoryName returns.
            Assert.Equal(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(tempFile));
            Assert.Equal(".png", Path.GetExtension(tempFile));
        }

        [Theory]
        [InlineData("photo.JPG", "jpg", true)]
        [InlineData("photo.jpg", ".JPG", true)]
        [InlineData("photo.jpeg", "jpg", false)]
        [InlineData("photo", ".jpg", false)]
        public void HasExtensionTakesTheDotOrNoneInAnyCase(string path, string extension, bool expected)
        {
            Assert.Equal(expected, PathUtils.HasExtension(path, extension));
        }

        [Theory]
        [InlineData("scan.TIFF", true)]
        [InlineData("scan.gif", false)]
        public void HasAnyExtensionIsTrueWhenOneOfSeveralMatches(string path, bool expected)
        {
            Assert.Equal(expected, PathUtils.HasAnyExtension(path, "tif", "tiff", FileExtensions.Bmp));
        }
    }
}
