using System;
using System.IO;
using Tvt.FileDownloader;

namespace Tvsu.FileNetwork
{
    /// <summary>The outcome of copying one file.</summary>
    public enum FileDownloadStatus
    {
        NotStarted,
        DownLoadFinished,
        AlreadyDownloaded,
        NotFoundAlready,
        Cancel,
        Failed
    }

    /// <summary>Whether a downloader is copying.</summary>
    public enum DOWNLOADING_STATES
    {
        IDLE,
        DOWNLOADING
    }

    /// <summary>Copies one file of a repository to its local path.</summary>
    public interface IFileDownloadBase
    {
        void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate);

        void Cancel();
    }

    /// <summary>
    /// One file copy that can resume: the bytes go to a temp file beside the local path, and the
    /// number copied so far (DownloadSize) is kept in an info file when a copy stops early, so the
    /// next copy of the same file goes on from there.
    /// </summary>
    public class FileDownloadInfo
    {
        public FileDownloadInfo(FileToDownloadBean bean)
        {
            Bean = bean;
        }

        public FileToDownloadBean Bean { get; private set; }

        public FileDownloadStatus DlStatus { get; set; }

        /// <summary>Bytes copied so far, where a resumed copy starts.</summary>
        public long DownloadSize { get; set; }

        public string TempFilePath { get { return Bean.LocalPath + ".tmp"; } }

        public string InfoFilePath { get { return Bean.LocalPath + ".info"; } }

        /// <summary>
        /// Starts a copy: takes the offset of an earlier copy when its temp file still holds it,
        /// else starts the temp file anew.
        /// </summary>
        public void Begin()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Bean.LocalPath)));
            long offset;
            DownloadSize = File.Exists(InfoFilePath) && File.Exists(TempFilePath) && long.TryParse(File.ReadAllText(InfoFilePath), out offset)
                && offset <= new FileInfo(TempFilePath).Length ? offset : 0;
            if (DownloadSize == 0)
            {
                File.Delete(TempFilePath);
            }
            else
            {
                using (FileStream temp = new FileStream(TempFilePath, FileMode.Open))
                {
                    temp.SetLength(DownloadSize);
                }
            }
        }

        /// <summary>Ends a copy: a finished one moves into place, an interrupted one keeps its offset.</summary>
        public void End()
        {
            if (DlStatus == FileDownloadStatus.DownLoadFinished)
            {
                if (File.Exists(TempFilePath))
                {
                    File.Copy(TempFilePath, Bean.LocalPath, true);
                    File.Delete(TempFilePath);
                }
                File.Delete(InfoFilePath);
                Bean.Status = DownloadStatus.DOWNLOADED;
            }
            else if ((DlStatus == FileDownloadStatus.Cancel || DlStatus == FileDownloadStatus.Failed) && File.Exists(TempFilePath))
            {
                File.WriteAllText(InfoFilePath, DownloadSize.ToString());
            }
        }
    }
}
