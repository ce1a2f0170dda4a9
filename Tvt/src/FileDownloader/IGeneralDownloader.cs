/*
 * A downloader configured by Initialize, whose tuning values arrive as strings, then driven by
 * Download calls that can report progress through a delegate, and halted by Stop.
 */
using System.ServiceProcess;
using Tvt.ConnectionSettings;
using Tvt.UNC_Authenticator;
using Tvt.Util.Log;

namespace Tvt.FileDownloader
{
    public interface IGeneralDownloader
    {

        bool Initialize(IConnectionSettings isetting, ILogger logger, string[] pkgDomains, string httpsBlockSize, string httpsRetryLimit, string httpsRetryWaitTime, string httpsAgent, string localBlockSize, IUncAuthenticator iunc);

        bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate);

        bool Download(FileToDownloadBean bean);

        void Stop();
    }
}
