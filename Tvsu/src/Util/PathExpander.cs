namespace Tvsu.Util
{
    /// <summary>
    /// Expands %PACKAGEPATH% to the current folder (the package's folder while its rules are
    /// evaluated) and %NAME% environment variables.
    /// </summary>
    public static class PathExpander
    {
        public static string getExpandedPath(string path)
        {
            return getExpandedPath(path, false);
        }

        /// <summary>The same for a whole command line.</summary>
        public static string getExpandedPath(string path, bool commandLine)
        {
            string packagePath = System.Environment.CurrentDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            return System.Environment.ExpandEnvironmentVariables(path.Replace("%PACKAGEPATH%", packagePath));
        }
    }
}
