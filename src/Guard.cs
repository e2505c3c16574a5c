/*
 * Argument checks that throw on invalid input and return silently otherwise. Strings are rejected
 * when they are null, empty or whitespace only, and numbers or time spans are rejected when they
 * are zero or negative.
 */
using System;

namespace BraroTec.ProcessingService.Common
{
    public static class Guard
    {
        public static void ValidatePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path cannot be empty.");
            }
        }

        /// <summary>
        /// Performs the same check as the one-argument overload, but also records parameterName as
        /// the exception's ParamName.
        /// </summary>
        public static void ValidatePath(string path, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path cannot be empty.", parameterName);
            }
        }

        public static void ValidateFileExtension(string fileExtension)
        {
            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                // ParamName is always the literal fileExtension here, whatever the caller's own
                // argument is called.
                throw new ArgumentException($"Invalid file extension. Value '{fileExtension}' is not valid.",
                    nameof(fileExtension));
            }
        }

        public static void CheckForNull(object obj, string parameterName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(parameterName, "Parameter cannot be null.");
            }
        }

        /// <summary>
        /// Zero is rejected as well as negative spans, so an interval of TimeSpan.Zero throws.
        /// </summary>
        public static void CheckGreaterThanZero(TimeSpan interval, string parameterName)
        {
            if (interval <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(parameterName, "Time span must be greater than zero.");
            }
        }

        public static void CheckGreaterThanZero(int parameter, string parameterName)
        {
            if (parameter <= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, $"{parameter} must be greater than zero.");
            }
        }

        public static void CheckNotEmtpy(string str, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                // parameterName appears only in the message text; unlike the other checks, this
                // leaves the exception's ParamName unset.
                throw new ArgumentException($"Parameter {parameterName} cannot be null or empty. Current value is '{str}'");
            }
        }
    }
}
