/*
 * Copies one file from a local or network repository to the local machine, or hands a network
 * share download to the UNC connector. StartDownload chooses the route. The UNC share path goes to
 * UNCDownload. GeneralDownload first runs Init, which checks for a cached copy, connects to the
 * repository and confirms the source file exists. It then copies in blocks, resuming from the
 * recorded download size. The cancel flag and the downloading state are shared between Cancel and
 * the download methods under lock(this), and progress goes to the caller through the delegate as a
 * cumulative byte count.
 */
using System;
using System.IO;
using Tvt.FileDownloader;
using Tvt.UNC_Authenticator;
using UNCRemoting;
using Tvsu.Util.Log;
using Tvt.Util;
using Tvsu.Environment;
using Tvsu.FileNetwork;

namespace Tvsu.FileDownloader
{
    public class LocalDownload : IFileDownloadBase
    {
        protected static EnvironmentManager em = EnvironmentManager.Instance;
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Static, so every instance uses the handler passed to the most recently constructed
        /// LocalDownload.
        /// </summary>
        private static IUncAuthenticator unc = null;
        public TvsuLogger Logger
        {
            get
            {
                return this.logger;
            }
            set
            {
                this.logger = value;
            }
        }
        /// <summary>
        /// The number of bytes read per loop pass in GeneralDownload. Init may replace it with a
        /// positive configured value.
        /// </summary>
        private int blockSize = 8192;
        public int BlockSize
        {
            get
            {
                return this.blockSize;
            }
            set
            {
                this.blockSize = value;
            }
        }
        /// <summary>
        /// Set only by Cancel while a download runs, and reset to false at the start of each
        /// download, so a Cancel issued before a download starts is lost.
        /// </summary>
        private bool cancel;

        private DOWNLOADING_STATES downloadingstates;

        public LocalDownload(IUncAuthenticator uncHandler)
        {
            this.downloadingstates = DOWNLOADING_STATES.IDLE;
            unc = uncHandler;
        }
        public void Cancel()
        {
            lock (this)
            {
                // A request made while the state is IDLE is ignored. The download loop polls the
                // flag between steps, so cancellation is not immediate.
                if (this.downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
                {
                    this.cancel = true;
                }
            }
        }
        /// <summary>
        /// Does the preparation for GeneralDownload. It returns early when a valid cached copy
        /// exists. If it throws, fileInfo.DlStatus tells the caller whether the source was
        /// unreachable (NotFoundAlready).
        /// </summary>
        private void Init(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            try
            {
                if (this.IsAlreadyDownload(fileInfo))
                {
                    return;
                }
                // Taking the directory twice gives the grandparent of the server path. For
                // example, \\srv\repo\pkg\a.exe gives \\srv\repo. A non-empty RepositoryLocation
                // replaces it.
                string repositoryPath = Path.GetDirectoryName(fileInfo.Bean.ServerPath);
                repositoryPath = Path.GetDirectoryName(repositoryPath);

                if (fileInfo.Bean.RepositoryLocation != string.Empty)
                {
                    repositoryPath = fileInfo.Bean.RepositoryLocation;
                }
                if (!Directory.Exists(repositoryPath))
                {
                    try
                    {
                        // The connection is dropped and reopened only when the repository
                        // directory is not visible. A connect failure marks the file
                        // NotFoundAlready, reports progress and throws ConnectException.
                        if (unc != null)
                        {
                            unc.Disconnect();
                            logger.Info("Starting to connect to: " + repositoryPath);
                            unc.Connect(repositoryPath);
                        }
                    }
                    catch (Exception)
                    {
                        logger.Info("Failed to connect to Repository: " + repositoryPath);
                        fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                        if (downDelegate != null && !this.cancel)
                        {
                            downDelegate.Invoke(fileInfo.DownloadSize);
                        }
                        throw new Tvt.FileDownloader.ConnectException("Failed to connect to Local Repository.");
                    }
                }
                if (!File.Exists(fileInfo.Bean.ServerPath))
                {
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    if (downDelegate != null && !this.cancel)
                    {
                        downDelegate.Invoke(fileInfo.DownloadSize);
                    }
                    logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
                    // NotFoundAlready is set before throwing, so the catch in GeneralDownload
                    // keeps that status instead of overwriting it with Failed.
                    throw new Exception("the file does not exist int the server path");
                }
                fileInfo.Begin();
                if (!this.IsCancel(fileInfo))
                {
                    // The configured size is parsed only when it is non-empty. Zero or a negative
                    // value keeps the current size, and non-numeric text makes int.Parse throw,
                    // which the catch below logs and rethrows.
                    if (LocalDownload.em.LocalRepositoryBlockSize != null && LocalDownload.em.LocalRepositoryBlockSize != string.Empty)
                    {
                        int blockSize = int.Parse(LocalDownload.em.LocalRepositoryBlockSize);
                        if (blockSize > 0)
                        {
                            this.BlockSize = blockSize;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Info("some error were found in LocalDownload.Init function", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Besides answering, it marks the file Cancel whenever the flag is set. Each check in the
        /// loop therefore also records the cancelled status.
        /// </summary>
        private bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (this.cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }
        /// <summary>
        /// With a CRC, an existing local file that passes validation is marked AlreadyDownloaded,
        /// and one that fails is deleted so it is fetched again. Without a CRC nothing is checked
        /// or deleted.
        /// </summary>
        private void CacheFiles(FileDownloadInfo info)
        {
            if (info.Bean.CRC == null || info.Bean.CRC == "")
            {
                return;
            }
            if (File.Exists(info.Bean.LocalPath))
            {
                if (CrcGenerator.ValidateCrc(info.Bean.LocalPath, info.Bean.CRC, true))
                {
                    info.Bean.Status = Tvt.FileDownloader.DownloadStatus.CHECKING_COMPLETE;
                    info.DlStatus = FileDownloadStatus.AlreadyDownloaded;
                    return;
                }
                File.Delete(info.Bean.LocalPath);
            }
        }
        /// <summary>
        /// CacheFiles can only set AlreadyDownloaded and never clears it, so once a file is marked
        /// cached this keeps returning true.
        /// </summary>
        private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            this.CacheFiles(fileInfo);
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
            {
                return true;
            }
            return false;
        }
        private void GeneralDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            // Cancel reads the state under the same lock, so it sees either IDLE or DOWNLOADING
            // and never a half-updated pair.
            lock (this)
            {
                this.cancel = false;
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }
            FileStream dest = null;
            FileStream src = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;
            try
            {
                try
                {
                    this.Init(fileInfo, downDelegate);
                    // The check runs again after Init. When Init returned early for a cached file,
                    // this branch only reports the full size and copies nothing.
                    if (this.IsAlreadyDownload(fileInfo))
                    {
                        if (downDelegate != null && !this.cancel)
                        {
                            downDelegate.Invoke(fileInfo.DownloadSize);
                        }
                    }
                    else
                    {
                        if (!this.IsCancel(fileInfo))
                        {
                            // On a resumed download the caller first learns the bytes already
                            // present.
                            if (fileInfo.DownloadSize > 0L && !this.cancel)
                            {
                                if (downDelegate != null)
                                {
                                    downDelegate.Invoke(fileInfo.DownloadSize);
                                }
                            }

                            src = new FileStream(fileInfo.Bean.ServerPath, FileMode.Open, FileAccess.Read);

                            // Both streams are positioned at the recorded size, and the temp file
                            // is opened with OpenOrCreate, so earlier bytes are kept. For example,
                            // with DownloadSize 16384 and blocks of 8192, the next block covers
                            // 16384–24575 and DownloadSize becomes 24576.
                            src.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                            reader = new BinaryReader(src);
                            if (!this.IsCancel(fileInfo))
                            {
                                dest = new FileStream(fileInfo.TempFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                                dest.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                                writer = new BinaryWriter(dest);
                                if (!this.IsCancel(fileInfo))
                                {
                                    byte[] block = reader.ReadBytes(this.BlockSize);
                                    if (!this.IsCancel(fileInfo))
                                    {
                                        // ReadBytes returns an empty array at the end of the
                                        // source, which ends the loop. A shorter final block is
                                        // written as it is.
                                        while (block.Length != 0)
                                        {
                                            if (this.IsCancel(fileInfo))
                                            {
                                                break;
                                            }
                                            writer.Write(block);
                                            // DownloadSize is updated after each write, so if the
                                            // copy stops midway it records how far the temp file
                                            // was written, and a later call resumes from there.
                                            fileInfo.DownloadSize += block.Length;
                                            if (downDelegate != null && !this.cancel)
                                            {
                                                downDelegate.Invoke(fileInfo.DownloadSize);
                                            }
                                            if (this.IsCancel(fileInfo))
                                            {
                                                break;
                                            }
                                            block = reader.ReadBytes(this.BlockSize);
                                            if (this.IsCancel(fileInfo))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // After a cancelled copy the status stays Cancel, as set by IsCancel.
                        // Otherwise the file is marked finished, whether it was copied or found in
                        // the cache.
                        if (!this.cancel)
                        {
                            fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A Failed status is set only when the error did not already mark the file
                    // NotFoundAlready.
                    if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                    {
                        logger.Info("the file did not download, some error were found", ex);
                        fileInfo.DlStatus = FileDownloadStatus.Failed;
                    }
                    throw ex;
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
                if (src != null)
                {
                    src.Close();
                }
                if (dest != null)
                {
                    dest.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                // End runs and the state returns to IDLE even after an exception, so a later
                // Cancel or download is not blocked.
                if (fileInfo != null)
                {
                    fileInfo.End();
                }
                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }
        /// <summary>
        /// Hands the transfer to the UNC connector instead of copying blocks here. On success it
        /// moves the connector's temp output to the local path and reports the connector's download
        /// size as progress.
        /// </summary>
        private void UNCDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            lock (this)
            {
                this.cancel = false;
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }
            FileStream dest = null;
            FileStream src = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;
            try
            {
                if (!this.IsCancel(fileInfo))
                {
                    FileToDownloadBean bean = fileInfo.Bean;
                    string localDirectory = Path.GetDirectoryName(bean.LocalPath);
                    logger.Info("file download directory is:" + localDirectory);
                    if (!Directory.Exists(localDirectory))
                    {
                        logger.Info(localDirectory + "not exist, create");
                        // The local target directory is created first, because the copy below
                        // writes into it.
                        Directory.CreateDirectory(localDirectory);
                    }
                    UNCRemoting.Connector connector = UNCAuthenticator.UNCConnector;
                    try
                    {
                        connector.DoEvent(UNCAction.DOWNLOAD, bean);
                    }
                    catch (Exception ex)
                    {
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, string.Format("When try to download by unc from {0} got exception:{1}", bean.RepositoryLocation, ex.Message));
                        // If the first download attempt throws, the share is connected through the
                        // authenticator and the download is tried once more. A second failure goes
                        // to the outer catch.
                        unc.Connect(bean.RepositoryLocation);
                        connector.DoEvent(UNCAction.DOWNLOAD, bean);
                    }
                    UNCRemoting.DownloadStatus downloadStatus = (UNCRemoting.DownloadStatus)connector.Current;
                    // The info and temp files used by the block-copy path are removed. The
                    // connector's temp file is then copied over the local path and deleted, and
                    // the bean is marked DOWNLOADED only if the local file now exists.
                    File.Delete(fileInfo.InfoFilePath);
                    File.Delete(fileInfo.TempFilePath);
                    File.Copy(fileInfo.Bean.TempLocalPath, fileInfo.Bean.LocalPath, true);
                    if (File.Exists(fileInfo.Bean.TempLocalPath))
                    {
                        File.Delete(fileInfo.Bean.TempLocalPath);
                    }
                    if (File.Exists(fileInfo.Bean.LocalPath))
                    {
                        fileInfo.Bean.Status = Tvt.FileDownloader.DownloadStatus.DOWNLOADED;
                    }
                    if (!this.IsCancel(fileInfo))
                    {

                        if (downDelegate != null && !this.cancel)
                        {
                            downDelegate.Invoke(downloadStatus.DownloadSize);
                        }

                        if (!this.IsCancel(fileInfo))
                        {
                            fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    logger.Info("the file did not download, some error were found", ex);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }
                throw ex;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
                if (src != null)
                {
                    src.Close();
                }
                if (dest != null)
                {
                    dest.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (fileInfo != null)
                {
                    fileInfo.End();
                }
                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }

        /// <summary>
        /// Picks the transfer route, then runs it synchronously on the calling thread.
        /// </summary>
        public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            //not a unc file and unc file don't support in case limit user download unc and fresh installation
            if (fileInfo.Bean.RepositoryLocation.StartsWith(@"\\"))
            {
                bool connectedByUncConnector = false;
                if (UNCAuthenticator.ConnectStatusTable != null && UNCAuthenticator.ConnectStatusTable.Count > 0)
                {
                    // The table is indexed by the exact repository location; a location missing
                    // from it was not connected through the connector.
                    connectedByUncConnector = true.Equals(UNCAuthenticator.ConnectStatusTable[fileInfo.Bean.RepositoryLocation]);
                }

                if (connectedByUncConnector)
                {
                    UNCAuthenticator.ConnectFromConnector = true;
                    UNCAuthenticator.ConnectFromMapDrv = false;
                }
                else if ((!string.IsNullOrEmpty(System.Environment.UserName)) && System.Environment.UserName.Contains("evritra_tmp"))
                {
                    Connector connector = UNCAuthenticator.UNCConnector;
                    connector.DoEvent(UNCAction.PINGUNC, fileInfo.Bean.RepositoryLocation);
                    GeneralStatus connStatus = (GeneralStatus)connector.Current;
                    if (connStatus.IsSuccess)
                    {
                        logger.Logger.Log(Tvt.Util.Log.Level.INFO, "found current is limit user, and share folder could be accessed by UNCConnector");
                        UNCAuthenticator.ConnectFromConnector = true;
                        UNCAuthenticator.ConnectFromMapDrv = false;
                    }
                    else
                    {
                        UNCAuthenticator.ConnectFromConnector = false;
                        UNCAuthenticator.ConnectFromMapDrv = false;
                    }
                }
                else
                {
                    UNCAuthenticator.ConnectFromConnector = false;
                    UNCAuthenticator.ConnectFromMapDrv = false;
                }
            }
            else
            {
                UNCAuthenticator.ConnectFromConnector = false;
                UNCAuthenticator.ConnectFromMapDrv = false;
            }

            //if local unc repository use UNCRemotingAPI manage
            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
            {
                UNCDownload(fileInfo, downDelegate);
            }
            else
            {
                GeneralDownload(fileInfo, downDelegate);
            }

            // This line is reached only when the chosen download returns without throwing.
            logger.Logger.Log(Tvt.Util.Log.Level.INFO, "download file: " + fileInfo.Bean.ServerPath + "connectFromConnector: " + UNCAuthenticator.ConnectFromConnector.ToString() +
                "connectFromMapDrv: " + UNCAuthenticator.ConnectFromMapDrv.ToString());
        }
    }
}
