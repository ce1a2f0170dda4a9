namespace Tvt.ConnectionSettings
{
    /// <summary>
    /// The way a connection is opened.
    /// </summary>
    public enum CONNECTION_TYPE
    {
        /// <summary>
        /// DIRECT is the default value of 0.
        /// </summary>
        DIRECT,
        PROXY,
        SOCK
    }
}
