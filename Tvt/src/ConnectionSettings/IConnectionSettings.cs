/**********************************

    The IConnectionSettings interface defines the title of the IConnectionSettings object.

    This interface returns the directions to connect to any given service.
    It has one method.   One may create integration implementations for this interface
    to have the settings and connection information retrieved from the deployment system.

   ********************************/

namespace Tvt.ConnectionSettings
{
    /// <summary>
    /// This interface defines the title of the IConnectionSettings object.
    /// 
    /// This interface returns the directions to connect to any given service.
    /// It has one method.   One may create integration implementations for this interface
    /// to have the settings and connection information retrieved from the deployment system.
    /// </summary>
	public interface IConnectionSettings
	{
        /// <summary>
        /// Returns the settings for a given connection
        /// </summary>
        /// <returns>
        /// The connection settings to use for the given URL.
        /// </returns>
        ConnectionSettingsBean GetConnectionForURL(string url);
	}
}
