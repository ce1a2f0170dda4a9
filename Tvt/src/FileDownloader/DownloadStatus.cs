/*
 * Serializable download outcomes; DOWNLOADED is an alias equal to Downloaded.
 */
using System;

namespace Tvt.FileDownloader
{
    [Serializable]
    public enum DownloadStatus
    {
        Downloaded,
        Failed,
        AlreadyDownloaded,
        CHECKING_COMPLETE,
        DOWNLOADED = Downloaded
    }
}
