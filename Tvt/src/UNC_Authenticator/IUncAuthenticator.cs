namespace Tvt.UNC_Authenticator
{
    /// <summary>
    /// Connects to and disconnects from a network share.
    /// </summary>
    public interface IUncAuthenticator
    {
        /// <summary>
        /// Disconnect takes no share, so one instance looks after one connection at a time.
        /// </summary>
        void Connect(string share);

        void Disconnect();
    }

    /// <summary>
    /// Runs a command through a Windows service.
    /// </summary>
    public interface IWindowsServiceCommandExecutor
    {
        int ExecuteCommand(string cmd, string args);
    }
}
