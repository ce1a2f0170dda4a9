/*
 * Tests LocalDownload, which copies the file named by a bean's ServerPath into its LocalPath,
 * reports cumulative progress through a callback and records the outcome in
 * FileDownloadInfo.DlStatus. xUnit builds a new instance for each test, so each test gets a
 * 10000-byte random source in its own Sandbox. With BlockSize 1000, the copy takes ten blocks. The
 * tests cover resuming after a cancel, a cached local file judged by its CRC, a missing source,
 * and a source on a share reached through TvsuUNCAuthenticator.
 */
using System;
using System.IO;
using Tests.Support;
using Tvsu.FileDownloader;
using Tvsu.FileNetwork;
using Tvsu.UNC_Authenticator;
using Tvt.FileDownloader;
using Tvt.Util;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class LocalDownloadTests : IDisposable
    {
        private readonly Sandbox box = new Sandbox();
        private readonly byte[] content = new byte[10000];
        private readonly string source;

        public LocalDownloadTests()
        {
            // The fixed seed 7 gives the same bytes on every run, so a failure repeats.
            new Random(7).NextBytes(content);
            source = box.PathIn("repo", "pkg", "a.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, content);
        }

        public void Dispose()
        {
            box.Dispose();
        }

        private FileToDownloadBean Bean(string server)
        {
            // The CRC comes from the real source, so a local file counts as matching only when it
            // has the same bytes. Every bean built here shares one LocalPath, which the resume and
            // cache tests depend on.
            return new FileToDownloadBean { ServerPath = server, LocalPath = box.PathIn("local", "a.bin"), CRC = CrcGenerator.Crc(source) };
        }

        private static LocalDownload Downloader()
        {
            return new LocalDownload(new TvsuUNCAuthenticator()) { BlockSize = 1000 };
        }

        [Fact]
        public void T12_CopiesInBlocks_ResumesAfterCancel()
        {
            LocalDownload downloader = Downloader();
            FileDownloadInfo first = new FileDownloadInfo(Bean(source));
            int calls = 0;
            // Cancel is called inside the third progress report, so 3 x 1000 = 3000 bytes are
            // counted and the final file is not created.
            downloader.StartDownload(first, size => { if (++calls == 3) downloader.Cancel(); });
            Assert.Equal(FileDownloadStatus.Cancel, first.DlStatus);
            Assert.Equal(3000, first.DownloadSize);
            Assert.False(File.Exists(first.Bean.LocalPath));

            FileDownloadInfo second = new FileDownloadInfo(Bean(source));
            long firstReport = -1;
            // A new downloader on the same bean resumes. Its first report is already 3000, and the
            // temp and info files are gone when it finishes.
            Downloader().StartDownload(second, size => { if (firstReport < 0) firstReport = size; });
            Assert.Equal(3000, firstReport);
            Assert.Equal(FileDownloadStatus.DownLoadFinished, second.DlStatus);
            Assert.Equal(content, File.ReadAllBytes(second.Bean.LocalPath));
            Assert.False(File.Exists(second.TempFilePath) || File.Exists(second.InfoFilePath));
        }

        [Fact]
        public void CachedFile_RightCrcIsKept_WrongCrcIsCopiedAgain()
        {
            FileToDownloadBean bean = Bean(source);
            Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
            File.WriteAllBytes(bean.LocalPath, content);
            // The fixed write time shows below that a matching CRC leaves the cached file
            // untouched.
            File.SetLastWriteTimeUtc(bean.LocalPath, new DateTime(2020, 1, 1));
            FileDownloadInfo cached = new FileDownloadInfo(bean);
            Downloader().StartDownload(cached, null);
            Assert.Equal(FileDownloadStatus.AlreadyDownloaded, cached.DlStatus);
            Assert.Equal(new DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(bean.LocalPath));

            // Overwriting with other bytes breaks the CRC match, so the next download copies the
            // source again.
            File.WriteAllText(bean.LocalPath, "stale");
            FileDownloadInfo stale = new FileDownloadInfo(bean);
            Downloader().StartDownload(stale, null);
            Assert.Equal(FileDownloadStatus.DownLoadFinished, stale.DlStatus);
            Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
        }

        [Fact]
        public void MissingFileEndsNotFoundAlready()
        {
            FileDownloadInfo info = new FileDownloadInfo(Bean(box.PathIn("repo", "pkg", "missing.bin")));
            // StartDownload throws for the missing source, yet DlStatus still ends as
            // NotFoundAlready.
            Assert.ThrowsAny<Exception>(() => Downloader().StartDownload(info, null));
            Assert.Equal(FileDownloadStatus.NotFoundAlready, info.DlStatus);
        }

        [Fact]
        public void ShareRepositoryIsCopiedThroughTheConnector()
        {
            // A share path such as \\srv\repo\pkg is laid out as srv/repo/pkg under the UNC_ROOT
            // folder.
            string share = Path.Combine(Environment.GetEnvironmentVariable("UNC_ROOT"), "srv", "repo", "pkg");
            Directory.CreateDirectory(share);
            File.Copy(source, Path.Combine(share, "a.bin"), true);
            FileToDownloadBean bean = Bean(@"\\srv\repo\pkg\a.bin");
            bean.RepositoryLocation = @"\\srv\repo";
            new TvsuUNCAuthenticator().Connect(@"\\srv\repo");
            FileDownloadInfo info = new FileDownloadInfo(bean);
            long reported = 0;
            Downloader().StartDownload(info, size => reported = size);
            Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
            Assert.Equal(content.Length, reported);
            Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));

            // This bean names a repository share holding no copy while its ServerPath is the local
            // source, and the download still finishes.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("UNC_ROOT"), "srv", "other"));
            FileToDownloadBean other = Bean(source);
            other.RepositoryLocation = @"\\srv\other";
            other.LocalPath = box.PathIn("other", "a.bin");
            FileDownloadInfo copied = new FileDownloadInfo(other);
            Downloader().StartDownload(copied, null);
            Assert.Equal(FileDownloadStatus.DownLoadFinished, copied.DlStatus);
        }
    }
}
