namespace Tvsu.Gur
{
    /// <summary>
    /// Tells which registry level (view) a value that Settings matched was read from.
    /// </summary>
    public static class MatchingTable
    {
        /// <summary>64 when read from the 64-bit view, else the bitness of the process's own view.</summary>
        public static int GetLevel(string root, string key, string field)
        {
            return Tvsu.Method.Wow64.Disabled || System.Environment.Is64BitProcess ? 64 : 32;
        }
    }
}
