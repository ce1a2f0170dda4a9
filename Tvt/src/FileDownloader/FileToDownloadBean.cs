using System;

namespace Tvt.FileDownloader
{
    /// <summary>
    /// One file of a package: where it lies in the repository and where it is copied to.
    /// </summary>
    [Serializable]
    public class FileToDownloadBean
    {
        public string ServerPath { get; set; }

        public string LocalPath { get; set; }

        /// <summary>
        /// The repository folder the file comes from; a \\server\share path goes through the share
        /// connector.
        /// </summary>
        public string RepositoryLocation { get; set; } = string.Empty;

        /// <summary>
        /// CRC-32 of the file, as 8 hex digits.
        /// </summary>
        public string CRC { get; set; }

        public DownloadStatus Status { get; set; }

        /// <summary>Where the share connector writes the file before it is moved to LocalPath.</summary>
        public string TempLocalPath
        {
            get { return LocalPath + ".unctmp"; }
        }
    }
}
