/*
 * Writes a one-line text file into the folder named on the command line, reads it back and prints
 * every file that DirUtils.GetFilesRecursive finds in that folder. Before any file call it
 * installs ConsoleLogger through LogFactory. ConsoleLogger writes each message to the console with
 * its level in front.
 */
using System;
using System.IO;
using BraroTec.ProcessingService.Common.IO;
using BraroTec.ProcessingService.Common.Logging;

namespace BraroTec.ProcessingService.Common.Example
{
    /// <summary>
    /// A caller's own logger: it writes every message to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void Error(string message) => Console.WriteLine($"error: {message}");

        public void Info(string message) => Console.WriteLine($"info: {message}");

        public void Trace(string message) => Console.WriteLine($"trace: {message}");

        public void Warning(string message) => Console.WriteLine($"warning: {message}");
    }

    public static class Program
    {
        /// <summary>
        /// Writes a small text file into the folder given, reads it back and lists the folder.
        /// </summary>
        public static int Main(string[] args)
        {
            // A missing or blank folder argument gives exit code 1. A successful run returns 0 at
            // the end.
            if (args.Length == 0 || string.IsNullOrWhiteSpace(args[0]))
            {
                Console.WriteLine("Usage: Example.exe FOLDER");
                return 1;
            }

            // This runs before the first file call because LogFactory.IO throws until Initialize
            // has run, as LogFactoryTests checks.
            LogFactory.Initialize(new ConsoleLogger());

            var folder = args[0];
            var filePath = Path.Combine(folder, "example.txt");

            FileSafetyUtils.OpenWriter(filePath, writer => writer.WriteLine("Hello from the example."));
            Console.WriteLine($"Wrote '{filePath}'.");

            var text = FileSafetyUtils.OpenReader(filePath, reader => reader.ReadToEnd());
            // Trim drops the line break that WriteLine added when the file was written.
            Console.WriteLine($"Read back: {text.Trim()}");

            Console.WriteLine($"Files in '{folder}':");
            foreach (var file in DirUtils.GetFilesRecursive(folder))
            {
                Console.WriteLine($"  {file}");
            }

            return 0;
        }
    }
}
