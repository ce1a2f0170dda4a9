namespace Tvt.FileDownloader
{
    /// <summary>
    /// Callback from the FileDownload.  increases the download progress bar by some bytes
    /// </summary> 
    public delegate void downloadingDelegate(long DownloadedSize);

}
