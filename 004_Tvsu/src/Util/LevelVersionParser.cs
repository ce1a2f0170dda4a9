using System;

namespace Tvsu.Util
{
    /// <summary>
    /// Compares dotted versions part by part as numbers, so "05.1" and "5.01" both read 5.1.
    /// </summary>
    public static class LevelVersionParser
    {
        /// <summary>True when both versions are the same, missing parts counting as 0.</summary>
        public static bool parseVersion(string version, string actual)
        {
            long[] wanted = Parts(version), found = Parts(actual);
            for (int i = 0; i < Math.Max(wanted.Length, found.Length); i++)
            {
                if ((i < wanted.Length ? wanted[i] : 0) != (i < found.Length ? found[i] : 0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the actual version starts with the level's parts: 5.1.1 matches 5.1.1.100 but
        /// not 5.1.100.1; a level 0 matches 0.0.0.0.
        /// </summary>
        public static bool parseLevel(string level, string actual)
        {
            long[] wanted = Parts(level), found = Parts(actual);
            for (int i = 0; i < wanted.Length; i++)
            {
                if (wanted[i] != (i < found.Length ? found[i] : 0))
                {
                    return false;
                }
            }
            return true;
        }

        private static long[] Parts(string version)
        {
            string[] parts = version.Trim().Split('.');
            long[] numbers = new long[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                numbers[i] = long.Parse(parts[i]);
            }
            return numbers;
        }
    }
}
