using System;

namespace Tvt.PackageTrustManager
{
    /// <summary>The configured update server is not one the program trusts.</summary>
    public class HelpCenterInvalidServerException : Exception
    {
        public HelpCenterInvalidServerException() : base("The update server URL is invalid")
        {
        }
    }
}
