/*
 * Builds strings of lowercase letters and digits picked from a shared random generator.
 */
using System;
using System.Linq;

namespace BraroTec.ProcessingService.Common
{
    public static class RandomStringGenerator
    {
        private static readonly Random random = new Random();

        public static string Get(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            // Random is not thread-safe, so calls are serialized here. A length of 0 gives an
            // empty string, and a negative length throws.
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, length)
                    .Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }
    }
}
