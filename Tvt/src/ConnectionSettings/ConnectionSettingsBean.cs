namespace Tvt.ConnectionSettings
{
    /// <summary>
    /// The settings of one connection, as IConnectionSettings returns them.
    /// </summary>
    public class ConnectionSettingsBean
    {
    }
}
