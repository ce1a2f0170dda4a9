/******************************************

   This interface defines an object that can download files from
   the internet.
   
   Some implementations may have the ability to resume interrupted
   transfers, provide progress status, or implement the http 1.1
   protocols.

   *******************************************/

namespace Tvt.FileDownloader
{
    /// <summary>
    /// This interface defines an object that takes a ConnectionSettingsBean and a FileToDownloadBean as its attribute objects,  and will download the file using that information.   This interface supports several download protocols including http.
    /// </summary>
    public interface IFileDownloader
    {
        void AddHeader(string header, string val);
        string GetHeader(string headerKey);

		void StartDownload();
        void CancelDownload();
        void SetDownloadDelegate(downloadingDelegate downDelegate);
        int ResponseStatus {get;}

        /// <summary>
        /// Write-only: callers set the connection and file details before StartDownload.
        /// </summary>
        Tvt.ConnectionSettings.ConnectionSettingsBean connectionSettingsBean{set; }

        FileToDownloadBean fileToDownloadBean {set;}

		bool AllowRedirect {set;}

		bool WriteResponseErrorStream {set;}

		string Request {set;}

		string Method {set;}

		/// <summary>
		/// TotalBytes can be set as well as read, unlike DownloadedBytes.
		/// </summary>
		long TotalBytes {get;set;}

        long DownloadedBytes { get; }

		string[] Certificates {set;}

		int MaxRedirects {set;}

        int BlockSize{set;}

        Tvt.Util.Log.ILogger Logger { get; set; }
    }


}
