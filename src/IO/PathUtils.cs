/*
 * Compares a file path's extension with expected extensions case-insensitively, accepting them
 * with or without a leading dot, and builds random temporary file paths.
 */
using System;
using System.IO;
using System.Linq;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class PathUtils
    {
        public const string NetworkPathSeparator = @"\\";

        private const char Dot = '.';

        public static bool HasExtension(string filePath, string fileExtension)
        {
            Guard.ValidatePath(filePath);
            Guard.ValidateFileExtension(fileExtension);

            // Example: txt becomes .txt and then equals the .TXT that Path.GetExtension returns
            // for report.TXT. A path without an extension yields an empty string and never
            // matches.
            FormatFileExtension(ref fileExtension);
            var extension = Path.GetExtension(filePath);

            return fileExtension.Equals(extension, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool HasAnyExtension(string filePath, params string[] exptectedFileExtensions)
        {
            Guard.ValidatePath(filePath);

            Array.ForEach(exptectedFileExtensions, Guard.ValidateFileExtension);

            // The dot is added in place, so the caller's own array elements are changed. An empty
            // array makes the result false.
            for (var i = 0; i < exptectedFileExtensions.Length; i++)
            {
                FormatFileExtension(ref exptectedFileExtensions[i]);
            }

            var obtainedExtension = Path.GetExtension(filePath);

            return exptectedFileExtensions.Any(x => x.Equals(obtainedExtension, StringComparison.InvariantCultureIgnoreCase));
        }

        public static string GetTempFileName(string extension)
        {
            // Only the path is built, from a new GUID under the temp folder; no file is created.
            var randomFileName = Path.ChangeExtension(Guid.NewGuid().ToString(), extension);
            var filePath = Path.Combine(Path.GetTempPath(), randomFileName);
            return filePath;
        }

        private static void FormatFileExtension(ref string fileExtension)
        {
            if (fileExtension[0] != Dot)
            {
                fileExtension = Dot + fileExtension;
            }
        }
    }
}
