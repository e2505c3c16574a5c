/*
 * Deletes directory contents while collecting the paths that could not be removed, and lists
 * files, subdirectories and relative paths. Every deletion method takes suppressExceptions. When
 * it is true, failures are recorded and the walk continues; when it is false, the first failure is
 * rethrown and the collected list is lost with it. Listing goes through DirSafetyUtils, so the IO
 * logger must be initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BraroTec.ProcessingService.Common.ErrorHandling;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class DirUtils
    {
        /// <summary>
        /// Empties the directory but keeps the directory itself. Files go first, then each
        /// subfolder is emptied recursively and deleted non-recursively. A subfolder that still
        /// holds a leftover file therefore fails to delete, and its own path is recorded too.
        /// </summary>
        private static List<string> TryEmpty(this DirectoryInfo directory, bool suppressExceptions = false)
        {
            var remainingEntries = new List<string>();

            var failedFiles = TryDeleteFiles(directory, suppressExceptions);

            remainingEntries.AddRange(failedFiles);

            DirectoryInfo[] directories;
            try
            {
                directories = directory.GetDirectories();
            }
            catch (Exception)
            {
                // With suppression on, a failure to list subfolders ends the walk and returns only
                // the files that could not be deleted so far.
                if (suppressExceptions)
                {
                    return remainingEntries;
                }

                throw;
            }

            // Now remove subfolders for good
            foreach (var subFolder in directories)
            {
                try
                {
                    var failedFilesUnderSubfolder = subFolder.TryEmpty(suppressExceptions);
                    remainingEntries.AddRange(failedFilesUnderSubfolder);
                    subFolder.Delete(false);
                }
                catch (Exception)
                {
                    remainingEntries.Add(subFolder.FullName);
                    if (!suppressExceptions)
                    {
                        throw;
                    }
                }
            }

            return remainingEntries;
        }


        public static IEnumerable<string> TryDeleteFiles(this DirectoryInfo directory, bool suppressExceptions = false)
        {
            var failedFiles = new List<string>();

            FileInfo[] files;

            try
            {
                // The method group binds to the parameterless GetFiles, so only the top level of
                // the directory is listed and deleted here.
                files = IoRetryPolicy.Default.Get(directory.GetFiles,
                    exception => $"Failed to load files from a directory. Error:{exception}");
            }
            catch (Exception)
            {
                if (suppressExceptions)
                {
                    return failedFiles;
                }

                throw;
            }

            foreach (var file in files)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                    failedFiles.Add(file.FullName);

                    if (!suppressExceptions)
                    {
                        throw;
                    }
                }
            }

            return failedFiles;
        }

        /// <summary>
        /// Deletes each path through FileSafetyUtils.Delete; an empty sequence returns an empty
        /// list.
        /// </summary>
        public static IEnumerable<string> TryDeleteFiles(IEnumerable<string> filePathsToDelete, bool suppressExceptions = false)
        {
            var failedFiles = new List<string>();
            foreach (var file in filePathsToDelete)
            {
                try
                {
                    FileSafetyUtils.Delete(file);
                }
                catch (Exception)
                {
                    failedFiles.Add(file);

                    if (!suppressExceptions)
                    {
                        throw;
                    }
                }
            }

            return failedFiles;
        }

        /// <summary>
        /// Clears the directory recursively returning a list of files that are left
        /// </summary>
        public static IEnumerable<string> TryClearDirectory(string pathToDirectory, bool suppressExceptions = false)
        {
            var failedEntries = new List<string>();
            // Exactly the strings C:\, D:\ and E:\ are skipped and yield an empty list. Any other
            // path has its contents cleared, while the directory itself is kept.
            if (pathToDirectory != @"C:\" && pathToDirectory != @"D:\" && pathToDirectory != @"E:\")
            {
                failedEntries = new DirectoryInfo(pathToDirectory).TryEmpty(suppressExceptions);
            }
            return failedEntries;
        }

        /// <summary>
        /// Walks the tree depth first with an explicit stack instead of recursion. A folder whose
        /// listing throws is skipped along with everything beneath it. The mask filters files only
        /// and never limits which folders are entered.
        /// </summary>
        public static List<string> GetFilesRecursive(string path, string mask = "*.*")
        {
            Guard.ValidatePath(path);

            var files = new List<string>();
            var pathsStack = new Stack<string>();
            pathsStack.Push(path);

            while (pathsStack.Count > 0)
            {
                var pop = pathsStack.Pop();
                try
                {
                    files.AddRange(DirSafetyUtils.GetFiles(pop, mask));
                    foreach (var folder in DirSafetyUtils.GetDirectories(pop))
                    {
                        pathsStack.Push(folder);
                    }
                }
                catch
                {
                    // Canno't access the folder no worries
                }
            }
            return files;
        }

        public static string CreateSubFolder(string rootFolder, string subFolderName)
        {
            // Path.Combine returns subFolderName unchanged when it is rooted, so in that case the
            // folder is created outside rootFolder.
            var path = Path.Combine(rootFolder, subFolderName);
            DirSafetyUtils.CreateIfNotExists(path);
            return path;
        }


        public static string GetRelativePath(string fullPath, string basePath)
        {
            // Without the trailing backslash, Uri would treat the last segment of the base as a
            // file and drop it. Example: C:\data\in\a.txt against C:\data becomes a base of
            // C:\data\ and yields in\a.txt, with escapes such as %20 turned back into spaces.
            if (!basePath.EndsWith("\\"))
            {
                basePath += "\\";
            }

            Uri basePathUri = new Uri(basePath);
            Uri fileUri = new Uri(fullPath);

            var relativeUri = basePathUri.MakeRelativeUri(fileUri);
            return Uri.UnescapeDataString(relativeUri.ToString()).Replace("/", "\\");
        }

        public static IEnumerable<string> GetSubDirectories(string dir, int maxLevel)
        {
            return GetSubDirectories(dir, 0, maxLevel);
        }

        /// <summary>
        /// Builds a pre-order list in which dir is depth 0 and only depths below maxLevel are
        /// included. maxLevel 0 gives an empty list, 1 gives dir alone, and 2 adds its direct
        /// subfolders.
        /// </summary>
        private static IEnumerable<string> GetSubDirectories(string dir, int currentDepth, int maxLevel)
        {
            var allPaths = new List<string>();

            if (currentDepth < maxLevel)
            {
                allPaths.Add(dir);

                foreach (var path in DirSafetyUtils.GetDirectories(dir))
                {
                    allPaths.AddRange(GetSubDirectories(path, currentDepth + 1, maxLevel));
                }
            }

            return allPaths;
        }
    }
}
