/*
 * Thin wrappers over File and Directory: CopyFile overwrites an existing destination, and
 * DeleteDirectory removes the folder with all of its contents.
 */
using System.IO;

namespace Tvt.Util
{
    public static class DiskUtilities
    {
        public static void CopyFile(string source, string destination)
        {
            File.Copy(source, destination, true);
        }

        public static void DeleteFile(string file)
        {
            File.Delete(file);
        }

        /// <summary>Deletes the folder with everything in it.</summary>
        public static void DeleteDirectory(string folder)
        {
            Directory.Delete(folder, true);
        }
    }
}
