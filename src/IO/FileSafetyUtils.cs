/*
 * Routes common file operations through the shared IoRetryPolicy.Default, so I/O, access and COM
 * failures are retried with growing waits before being rethrown or passed to a caller's handler.
 * Each method checks its arguments through Guard, logs an info line through LogFactory.IO, and
 * then hands the File or stream call to the matching policy method. Stream-based methods let the
 * policy open and dispose a new stream on every attempt. Exists also retries while a network drive
 * appears disconnected; when the drive stays unavailable it logs an error and returns false.
 */
using BraroTec.ProcessingService.Common.ErrorHandling;
using BraroTec.ProcessingService.Common.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class FileSafetyUtils
    {
        public static bool Exists(string fullFilePath)
        {
            Guard.ValidatePath(fullFilePath);

            LogFactory.IO.Info($"Checking existence of '{fullFilePath}'");

            // File.Exists returns false rather than throwing for most problems, so retries here
            // come mainly from the drive check below.
            var fileExists = IoRetryPolicy.Default.TryGet(
                actionToRetry: delegate
                {
                    var fileExistsInternal = File.Exists(fullFilePath);

                    if (!fileExistsInternal)
                    {
                        // For "C:\dir\a.txt" the root is "C:\"; for a UNC path
                        // "\\server\share\a.txt" it is "\\server\share".
                        var drive = Path.GetPathRoot(fullFilePath);
                        var hasDriveBecomeDisconnected = DriveUtils.HasNetworkDriveBecomeDisconneted(drive);
                        if (hasDriveBecomeDisconnected)
                        {
                            // DriveNotFoundException derives from IOException, so IoRetryPolicy
                            // retries it; under Default that means up to six waits totalling 63
                            // seconds before the handler receives it.
                            throw new DriveNotFoundException($"Drive '{drive}' is not available.");
                        }
                    }

                    return fileExistsInternal;
                },
                exceptionHandling: (exception, logger) =>
                {
                    // After the last attempt a missing drive gives false with an error log; any
                    // other final or non-retryable exception is logged and rethrown out of Exists.
                    if (exception is DriveNotFoundException)
                    {
                        logger.Error($"Failed to check existence of '{fullFilePath}'. Drive seems to be unavailable. Error:{exception}");
                        return false;
                    }
                    logger.Error($"Failed to check existence of '{fullFilePath}'. Error:{exception}");
                    throw exception;
                });
            return fileExists;
        }

        public static void Delete(string path)
        {
            Guard.ValidatePath(path);

            // The method group lets the parameterised Execute overload pass the path to
            // File.Delete and to the log formatter.
            Action<string> fileDelete = File.Delete;

            LogFactory.IO.Info($"Deleting '{path}'");

            // FileNotFoundException is an IOException, so the policy retries it and logs an error
            // before rethrowing it; only then is it swallowed here, so Delete ends quietly in that
            // case.
            try
            {
                IoRetryPolicy.Default.Execute(fileDelete, path, (exception, filePath) =>
                    $"Deletion of '{filePath}' has failed. Error: {exception}");
            }
            catch (FileNotFoundException)
            {
            }
        }

        public static void DeleteIfExists(string path)
        {
            Guard.ValidatePath(path);

            // Exists and Delete each run their own retry loop, and the file can change between the
            // two calls.
            if (Exists(path))
            {
                Delete(path);
            }
        }

        public static byte[] ReadAllBytes(string path)
        {
            Guard.ValidatePath(path);

            Func<string, byte[]> readAllBytes = File.ReadAllBytes;

            LogFactory.IO.Info($"Reading '{path}'");

            // Each attempt reads the whole file again from the start.
            var bytes = IoRetryPolicy.Default.Get(readAllBytes, path, (exception, filePath) =>
                $"Reading of a whole file '{filePath}' has failed. Error: {exception}");

            return bytes;
        }

        public static void CopyAndOverwrite(string sourceFileName, string destinationFileName)
        {
            Guard.ValidatePath(sourceFileName, nameof(sourceFileName));
            Guard.ValidatePath(destinationFileName, nameof(destinationFileName));

            LogFactory.IO.Info($"Copying '{sourceFileName}' to '{destinationFileName}'");

            // With overwrite set to true an existing destination is replaced, and a failed attempt
            // is repeated as a whole new copy.
            IoRetryPolicy.Default.Execute(
                    actionToRetry: () => File.Copy(sourceFileName, destinationFileName, true),
                    logExceptionFormatter: exception =>
                        $"Copying of '{sourceFileName}' to '{destinationFileName}' has failed. Error: {exception}");
        }

        public static void Create(string filePath, Action<FileStream> streamOperation)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            // Adds a default message formatter; the overload below repeats the argument checks.
            Create(filePath, streamOperation,
                ex => $"Failed to create file '{filePath}'. Error: {ex}");
        }

        public static void Create(string filePath, Action<FileStream> streamOperation,
            Func<Exception, string> exceptionLogFormatter)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            Guard.CheckForNull(exceptionLogFormatter, nameof(exceptionLogFormatter));

            LogFactory.IO.Info($"Creating '{filePath}'");

            // FileMode.CreateNew throws an IOException when the file already exists, and
            // IoRetryPolicy retries that, including for a file created by an earlier attempt whose
            // streamOperation failed.
            IoRetryPolicy.Default.ExecuteAndDispose(
                () => new FileStream
                    (filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None),
                    streamOperation, exceptionLogFormatter);
        }

        public static void CreateOrOverwrite(string filePath, Action<FileStream> streamOperation)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            CreateOrOverwrite(filePath, streamOperation,
                ex => $"Failed to create a file '{filePath}'. Error: {ex}");
        }

        public static void CreateOrOverwrite(string filePath, Action<FileStream> streamOperation,
            Func<Exception, string> exceptionLogFormatter)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            Guard.CheckForNull(exceptionLogFormatter, nameof(exceptionLogFormatter));

            LogFactory.IO.Info($"Creating '{filePath}'");

            // FileMode.Create truncates an existing file, so each attempt starts writing into an
            // empty file; FileShare.None makes other opens fail while it is written.
            IoRetryPolicy.Default.ExecuteAndDispose(
                () => new FileStream
                    (filePath, FileMode.Create, FileAccess.Write, FileShare.None),
                    streamOperation, exceptionLogFormatter);
        }

        public static T Read<T>(string filePath, Func<FileStream, T> streamOperation)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));

            return Read(filePath, streamOperation,
                ex => $"Failed to read content of file '{filePath}'. Error: {ex}");
        }

        public static T Read<T>(string filePath, Func<FileStream, T> streamOperation,
            Func<Exception, string> exceptionLogFormatter)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            Guard.CheckForNull(exceptionLogFormatter, nameof(exceptionLogFormatter));

            LogFactory.IO.Info($"Reading '{filePath}'");

            // FileShare.Read allows other readers but not writers while the stream is open; the
            // stream is disposed once streamOperation returns.
            return IoRetryPolicy.Default.GetAndDispose(
                    streamFactory: () => new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read),
                    actionToRetry: streamOperation,
                    loggingExceptionFormatter: exceptionLogFormatter);
        }

        public static void OpenRead(string filePath, Action<FileStream> streamOperation)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));

            LogFactory.IO.Info($"Reading '{filePath}'");

            IoRetryPolicy.Default.ExecuteAndDispose(
                () => new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read),
                streamOperation, ex => $"Failed to open file '{filePath}' for reading. Error: {ex}");
        }

        public static T OpenReader<T>(string filePath, Func<StreamReader, T> streamOperation)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));

            LogFactory.IO.Info($"Reading '{filePath}'");

            // Each attempt opens a new StreamReader on the path, so streamOperation always reads
            // from the start of the file.
            return IoRetryPolicy.Default.GetAndDispose(
                () => new StreamReader(filePath), streamOperation,
                ex => $"Failed to open file '{filePath}' for reading. Error: {ex}");
        }

        public static T TryOpenReader<T>(string filePath, Func<StreamReader, T> streamOperation,
            Func<Exception, T> errorHandling)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            Guard.CheckForNull(errorHandling, nameof(errorHandling));

            LogFactory.IO.Info($"Reading '{filePath}'");

            // Final or non-retryable failures go to errorHandling, whose value is returned; the
            // policy logs no error for them.
            return IoRetryPolicy.Default.TryGetAndDispose(
                () => new StreamReader(filePath), streamOperation, errorHandling);
        }

        public static void OpenWriter(string filePath, Action<StreamWriter> streamOperation)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));

            LogFactory.IO.Info($"Writing to '{filePath}'");

            // StreamWriter on a path overwrites an existing file, so each attempt rewrites it from
            // the start.
            IoRetryPolicy.Default.ExecuteAndDispose(
                () => new StreamWriter(filePath), streamOperation,
                ex => $"Failed to write to a file '{filePath}'. Error: {ex}");
        }

        public static void TryOpenWriter(string filePath, Action<StreamWriter> streamOperation,
            Action<Exception> errorHandling)
        {
            Guard.ValidatePath(filePath);
            Guard.CheckForNull(streamOperation, nameof(streamOperation));
            Guard.CheckForNull(errorHandling, nameof(errorHandling));

            LogFactory.IO.Info($"Writing to '{filePath}'");

            // The bool result is discarded, so the caller learns of a failure only through
            // errorHandling.
            IoRetryPolicy.Default.TryExecuteAndDispose(
                () => new StreamWriter(filePath), streamOperation, errorHandling);
        }

        public static bool IsFileLockedForReadWrite(string path)
        {
            Guard.ValidatePath(path);

            FileStream fileStream = null;
            try
            {
                // Opens once, without the retry policy; sharing ReadWrite means only an
                // incompatible share mode or a lock held elsewhere causes a violation.
                fileStream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

                return false;
            }
            catch (Exception e)
            {
                int hrForException = Marshal.GetHRForException(e);
                // The low 16 bits of the HRESULT hold the Win32 error code, so HRESULT 0x80070020
                // gives 32; other failures, such as a missing file (code 2), return false.
                int errorCode = hrForException & ushort.MaxValue;

                // 32 == ERROR_SHARING_VIOLATION, 33 == ERROR_LOCK_VIOLATION
                return errorCode == 32 || errorCode == 33;
            }
            finally
            {
                // The probe stream is closed at once so that the check does not hold the file
                // itself.
                fileStream?.Dispose();
            }
        }
    }
}
