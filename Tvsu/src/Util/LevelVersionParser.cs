using System;

namespace Tvsu.Util
{
    /// <summary>
    /// Compares dotted versions part by part as numbers, so "05.1" and "5.01" both read 5.1; a part
    /// that is not a number compares as text, ignoring case.
    /// </summary>
    public static class LevelVersionParser
    {
        /// <summary>True when both versions are the same, missing parts counting as 0.</summary>
        public static bool parseVersion(string version, string actual)
        {
            string[] wanted = Parts(version), found = Parts(actual);
            for (int i = 0; i < Math.Max(wanted.Length, found.Length); i++)
            {
                if (!Same(Part(wanted, i), Part(found, i)))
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
            string[] wanted = Parts(level), found = Parts(actual);
            for (int i = 0; i < wanted.Length; i++)
            {
                if (!Same(wanted[i], Part(found, i)))
                {
                    return false;
                }
            }
            return true;
        }

        private static string[] Parts(string version)
        {
            return version.Trim().Split('.');
        }

        private static string Part(string[] parts, int i)
        {
            return i < parts.Length ? parts[i] : "0";
        }

        private static bool Same(string wanted, string found)
        {
            long a, b;
            return long.TryParse(wanted, out a) && long.TryParse(found, out b) ? a == b : string.Compare(wanted, found, true) == 0;
        }
    }
}
