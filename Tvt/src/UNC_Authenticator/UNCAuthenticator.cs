/*
 * Makes a network share usable. Connect first pings the share through the static share connector
 * and, on success, records the share as reached that way. Otherwise it runs net use with
 * credentials read from HKLM, retrying up to MaxFail times and, when ShowDialog is set, asking for
 * new credentials between attempts. Every instance shares the static ConnectStatusTable, which
 * holds true for connector shares and false for net use shares. Disconnect uses that flag to
 * decide whether a net use /delete is needed, and Shutdown uses the table to release all shares.
 * StoreCredentials and Unprotect keep the password base64-encoded and DPAPI-protected for the
 * local machine.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Tvt.Util.Log;
using UNCRemoting;

namespace Tvt.UNC_Authenticator
{
    /// <summary>
    /// Connects an application to a network share: through the share connector when it can reach
    /// the share, else with "net use" through the CommandExecutor, using the credentials stored for
    /// the share and, when ShowDialog is set, asking for others after a failure. The share path and
    /// credentials are kept under SOFTWARE\Evritra\MND\(application) in HKLM.
    /// </summary>
    public class UNCAuthenticator
    {
        /// <summary>
        /// The application id is appended to this base, so each application has its own key holding
        /// NETPATH, USER and PASSWORD.
        /// </summary>
        private const string KEY = "SOFTWARE\\Evritra\\MND\\";

        /// <summary>The share client shared by every connection.</summary>
        public static Connector UNCConnector = new Connector();

        /// <summary>The shares connected, each true when reached through the connector.</summary>
        public static Hashtable ConnectStatusTable = new Hashtable();

        /// <summary>
        /// These flags are static, so they reflect successful connections made by any instance, and
        /// any Disconnect clears both of them.
        /// </summary>
        public static bool ConnectFromConnector;

        public static bool ConnectFromMapDrv;

        private readonly string applicationId;

        /// <summary>
        /// MaxFail starts at 3. CommandExecutor has no default and is used without a null check
        /// once the ping fails, so it must be set before Connect.
        /// </summary>
        public UNCAuthenticator(string applicationId, string shareName)
        {
            this.applicationId = applicationId;
            ShareName = shareName;
            MaxFail = 3;
        }

        public string ShareName { get; set; }
        public IWindowsServiceCommandExecutor CommandExecutor { get; set; }
        public bool ShowDialog { get; set; }
        public int MaxFail { get; set; }
        public string DialogTitle { get; set; }
        public string DialogHeading { get; set; }
        public string DialogUser { get; set; }
        public string DialogPassword { get; set; }
        public string DialogSavePassword { get; set; }
        public string DialogOk { get; set; }
        public string DialogCancel { get; set; }
        public ILogger Logger { get; set; }
        public string InstallDirectory { get; set; }

        /// <summary>
        /// Throws when the application id or share name is null, MaxAttemptException after MaxFail
        /// failed net use runs, and ConnectionFailureException when the dialog is cancelled.
        /// </summary>
        public void Connect()
        {
            if (applicationId == null)
            {
                throw new NullReferenceApplicationIDException("The application id is null");
            }
            if (ShareName == null)
            {
                throw new NullReferenceShareNameException("The share name is null");
            }
            // The connector gives its answer through Current, which after a ping holds a
            // GeneralStatus.
            UNCConnector.DoEvent(UNCAction.PINGUNC, ShareName);
            if (((GeneralStatus)UNCConnector.Current).IsSuccess)
            {
                ConnectStatusTable[ShareName] = true;
                ConnectFromConnector = true;
                return;
            }
            string user = null, password = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KEY + applicationId))
            {
                // Stored credentials are used only when they were saved for this exact share path,
                // compared case-sensitively; otherwise user stays null.
                if (key != null && ShareName.Equals(key.GetValue("NETPATH")))
                {
                    user = (string)key.GetValue("USER");
                    // A missing or empty PASSWORD value becomes an empty string, not null.
                    password = Unprotect((string)key.GetValue("PASSWORD"));
                }
            }
            for (int attempt = 1; ; attempt++)
            {
                // Without a user, net use runs as the current identity. With user u and password
                // p, the args become "use \\srv\share /user:u p".
                string args = "use " + ShareName + (user == null ? "" : " /user:" + user + " " + password);
                if (CommandExecutor.ExecuteCommand("net.exe", args) == 0)
                {
                    ConnectStatusTable[ShareName] = false;
                    ConnectFromMapDrv = true;
                    return;
                }
                Log(Level.Warning, "Attempt " + attempt + " to connect " + ShareName + " failed");
                // With MaxFail 3, attempts 1 and 2 may each be followed by the dialog, and a
                // failed attempt 3 throws. A MaxFail of 1 or less throws after the first failure.
                if (attempt >= MaxFail)
                {
                    throw new MaxAttemptException("Could not connect " + ShareName + " in " + MaxFail + " attempts");
                }
                // Without ShowDialog, the same arguments are retried unchanged until MaxFail is
                // reached.
                if (ShowDialog)
                {
                    // The dialog is pre-filled with the user from the last attempt.
                    using (CredentialsDialog dialog = new CredentialsDialog(this, user))
                    {
                        if (dialog.ShowDialog() != DialogResult.OK)
                        {
                            throw new ConnectionFailureException("The user cancelled the connection to " + ShareName);
                        }
                        user = dialog.User;
                        password = dialog.Password;
                        // Saving happens before the next net use run, whether or not that run
                        // succeeds.
                        if (dialog.SavePassword)
                        {
                            StoreCredentials(user, password);
                        }
                    }
                }
            }
        }

        /// <summary>Disconnects the share: a share mapped with net use is deleted.</summary>
        public void Disconnect()
        {
            // Only shares in the table are touched. A connector share (true) is just removed from
            // the table. A net use share (false) is deleted first and stays in the table if the
            // deletion fails.
            if (ShareName != null && ConnectStatusTable.ContainsKey(ShareName))
            {
                if (!(bool)ConnectStatusTable[ShareName] && CommandExecutor.ExecuteCommand("net.exe", "use " + ShareName + " /delete") != 0)
                {
                    throw new ConnectionFailureException("Could not disconnect " + ShareName);
                }
                ConnectStatusTable.Remove(ShareName);
            }
            // Both flags are reset even when the share was not in the table.
            ConnectFromConnector = false;
            ConnectFromMapDrv = false;
        }

        /// <summary>Disconnects every share that this program connected.</summary>
        public void Shutdown()
        {
            // Keys are copied first because Disconnect removes entries during the loop. A failed
            // deletion throws and stops the loop, and ShareName is left at the last share tried.
            foreach (string share in new ArrayList(ConnectStatusTable.Keys))
            {
                ShareName = share;
                Disconnect();
            }
        }

        /// <summary>Keeps the share path and credentials; the password is protected for this machine.</summary>
        public void StoreCredentials(string user, string password)
        {
            // CreateSubKey opens the key or creates it; writing under HKLM needs administrative
            // rights.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY + applicationId))
            {
                key.SetValue("NETPATH", ShareName);
                key.SetValue("USER", user);
                // LocalMachine scope lets any account on this machine unprotect the value. Without
                // entropy, Unprotect can reverse it with the same null argument. A null password
                // throws in GetBytes.
                key.SetValue("PASSWORD", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.LocalMachine)));
            }
        }

        private static string Unprotect(string value)
        {
            // This reverses StoreCredentials: base64 decode, DPAPI unprotect with the same scope
            // and no entropy, then UTF-8 decode.
            return string.IsNullOrEmpty(value) ? "" : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Messages are dropped silently when no Logger is set.
        /// </summary>
        private void Log(Level level, string message)
        {
            if (Logger != null)
            {
                Logger.Log(level, message);
            }
        }
    }

    /// <summary>
    /// Thrown when the user cancels the credentials dialog or when net use /delete fails.
    /// </summary>
    public class ConnectionFailureException : Exception
    {
        public ConnectionFailureException() { }
        public ConnectionFailureException(string message) : base(message) { }
    }

    public class MaxAttemptException : Exception
    {
        public MaxAttemptException(string message) : base(message) { }
    }

    public class NullReferenceApplicationIDException : Exception
    {
        public NullReferenceApplicationIDException(string message) : base(message) { }
    }

    public class NullReferenceShareNameException : Exception
    {
        public NullReferenceShareNameException(string message) : base(message) { }
    }
}
