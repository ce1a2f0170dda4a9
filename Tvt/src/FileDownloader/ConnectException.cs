using System;

namespace Tvt.FileDownloader
{
    /// <summary>The repository could not be connected.</summary>
    public class ConnectException : Exception
    {
        public ConnectException(string message) : base(message)
        {
        }
    }
}
