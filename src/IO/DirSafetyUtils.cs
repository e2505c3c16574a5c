/*
 * Wraps directory operations so that each one validates its path, writes an Info entry to the IO
 * logger, and then runs through IoRetryPolicy.Default. The policy receives a delegate plus a
 * handler that either formats the failure text or decides the outcome. Exists adds a check for
 * mapped network drives that have dropped, Create builds network paths one level at a time, and
 * CreateIfNotExists combines the two. LogFactory.Initialize must have run before any of these
 * methods, since the IO logger getter throws otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraroTec.ProcessingService.Common.ErrorHandling;
using BraroTec.ProcessingService.Common.Logging;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class DirSafetyUtils
    {
        public static bool Exists(string directoryPath)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Checking existence of '{directoryPath}'");
            return IoRetryPolicy.Default.TryGet(
                () =>
                {
                    var dirExists = Directory.Exists(directoryPath);
                    // A missing directory on a known network drive whose root is now gone raises
                    // DriveNotFoundException. This lets the handler tell a lost drive apart from a
                    // folder that is simply absent.
                    if (!dirExists)
                    {
                        var driveName = Path.GetPathRoot(directoryPath);
                        var networkDriveIsDisconnected = DriveUtils.HasNetworkDriveBecomeDisconneted(driveName);
                        if (networkDriveIsDisconnected)
                        {
                            throw new DriveNotFoundException($"Drive '{driveName}' is not available.");
                        }
                    }
                    return dirExists;
                }, OnExistenceCheckFailed);

            // Failure handler for Exists: a DriveNotFoundException is logged and turned into
            // false, while any other exception is logged and rethrown to the caller.
            bool OnExistenceCheckFailed(Exception exception, ILogger logger)
            {
                if (exception is DriveNotFoundException)
                {
                    logger.Error($"Failed to check existence of directory '{directoryPath}'. Drive seems to be unavailable. Error:{exception}");
                    return false;
                }

                logger.Error($"Failed to check existence of '{directoryPath}'. Error:{exception}");
                throw exception;
            }
        }

        public static void Create(string directoryPath)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Creating folder '{directoryPath}'");

            // Paths under a UNC prefix or a mapped network drive are created one level at a time,
            // with each level checked by Exists first. Local paths go straight to a single
            // CreateDirectory call.
            if (DriveUtils.IsOnNetworkDrive(directoryPath))
            {
                CreateDirectoryRecursively(directoryPath);
                return;
            }

            CreateWithRetry(directoryPath);
        }

        public static void CreateIfNotExists(string directoryPath)
        {
            Guard.ValidatePath(directoryPath);

            if (!Exists(directoryPath))
            {
                Create(directoryPath);
            }
        }

        /// <summary>
        /// With recursively false, Directory.Delete throws IOException for a directory that still
        /// holds entries, and that error is handed to the policy together with OnDeleteFailed.
        /// </summary>
        public static void Delete(string directoryPath, bool recursively = false)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Deleting folder '{directoryPath}'. Recursively:{recursively}");
            IoRetryPolicy.Default.Execute(DeleteDir, directoryPath, OnDeleteFailed);

            void DeleteDir(string path) => Directory.Delete(path, recursively);
        }

        public static void DeleteRecursively(string directoryPath)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Deleting recursively folder '{directoryPath}'");

            IoRetryPolicy.Default.Execute(DeleteDir, directoryPath, OnDeleteFailed);

            void DeleteDir(string path) => Directory.Delete(path, true);
        }

        public static string[] GetDirectories(string directoryPath)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Listing subdirectories for '{directoryPath}'");
            // Assigning to a Func picks the single-argument GetDirectories overload, so the method
            // group can be passed to the policy.
            Func<string, string[]> getDirs = Directory.GetDirectories;

            var subDirs = IoRetryPolicy.Default.Get(getDirs, directoryPath,
                (exception, dirPath) => $"Subdirectory retrieval has failed for '{dirPath}'. Error: {exception}");
            return subDirs;
        }

        public static string[] GetFiles(string directoryPath, string mask)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Listing files for '{directoryPath}'");

            var files = IoRetryPolicy.Default.Get(path => Directory.GetFiles(path, mask), directoryPath,
                (exception, dirPath) => $"File retrieval has failed for '{dirPath}'. Error: {exception}");
            return files;
        }

        public static IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern)
        {
            Guard.ValidatePath(directoryPath);

            LogFactory.IO.Info($"Enumerating files from '{directoryPath}' with pattern '{searchPattern}'");

            var files = IoRetryPolicy.Default.Get(path => Directory.EnumerateFiles(path, searchPattern), directoryPath,
                (exception, dirPath) => $"File retrieval has failed for '{dirPath}'. Error: {exception}");
            return files;
        }

        public static bool IsDirectory(string dirOrFilePath)
        {
            Guard.ValidatePath(dirOrFilePath);

            LogFactory.IO.Info($"Getting attributes for '{dirOrFilePath}'");

            // File.GetAttributes also works for directories, so the Directory flag decides the
            // answer. A missing path makes GetAttributes throw, and that exception reaches the
            // policy with OnAttrFailed.
            Func<string, FileAttributes> getAttributes = File.GetAttributes;

            var attributes = IoRetryPolicy.Default.Get(getAttributes, dirOrFilePath, OnAttrFailed);

            return attributes.HasFlag(FileAttributes.Directory);
        }

        private static void CreateWithRetry(string directoryPath)
        {
            IoRetryPolicy.Default.Execute(CreateDir, directoryPath, OnCreateFailed);
            void CreateDir(string path) => Directory.CreateDirectory(path);
        }

        /// <summary>
        /// These formatters receive the exception and the path, and only build the error text
        /// passed to the policy.
        /// </summary>
        private static string OnCreateFailed(Exception exception, string directoryPath) => $"Failed to create folder '{directoryPath}'. Error: {exception}";

        private static string OnDeleteFailed(Exception exception, string directoryPath) => $"Folder deletion '{directoryPath}' has failed. Error: {exception}";

        private static string OnAttrFailed(Exception exception, string path) => $"Failed to retrieve attributes for '{path}'. Error: {exception}";

        private static void CreateDirectoryRecursively(string path)
        {
            var dirStructure = path.Split(Path.DirectorySeparatorChar);
            // aggregatedPath starts as a copy of the segments. Each slot from the root onward is
            // then replaced by the joined path up to that point, so slot i-1 already holds the
            // parent when slot i is combined.
            var aggregatedPath = new string[dirStructure.Length];
            dirStructure.CopyTo(aggregatedPath, 0);
            // A share path (\\server\share\...) starts with the share itself, not with its leading empty segments.
            var rootLength = Path.GetPathRoot(path).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar).Length;

            // Example: \\server\share\a\b splits into six segments that start with two empty ones,
            // and its root \\server\share splits into four, so rootLength is 4. Index 3 becomes
            // \\server\share\, then index 4 becomes \\server\share\a and index 5 becomes
            // \\server\share\a\b. For Z:\a the root gives one segment, so index 0 is Z:\ and index
            // 1 is Z:\a.
            for (var i = rootLength - 1; i < dirStructure.Length; i++)
            {
                if (i == rootLength - 1)
                {
                    aggregatedPath[i] = string.Join(Path.DirectorySeparatorChar.ToString(), dirStructure, 0, rootLength) + Path.DirectorySeparatorChar;
                }
                else
                {
                    aggregatedPath[i] = Path.Combine(aggregatedPath[i - 1], aggregatedPath[i]);
                }

                // Levels that already exist, including the share or drive root, are left
                // untouched.
                if (!Exists(aggregatedPath[i]))
                {
                    CreateWithRetry(aggregatedPath[i]);
                }
            }
        }
    }
}
