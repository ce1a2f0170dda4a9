/*
 * Tests TvsuUNCAuthenticator, which connects to share paths laid out under the UNC_ROOT folder and
 * records each share in UNCAuthenticator.ConnectStatusTable. The constructor creates an open share
 * and a locked one whose .credentials file holds the accepted user and password, and it clears
 * InvokeStyle. The tests cover a plain connect and disconnect, stored credentials against the
 * attempt limit, and manual mode, where credentials are typed into a dialog.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Tests.Support;
using Tvsu.Environment;
using Tvsu.UNC_Authenticator;
using Tvt.UNC_Authenticator;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class UncAuthenticatorTests : IDisposable
    {
        private readonly string root = Environment.GetEnvironmentVariable("UNC_ROOT");

        public UncAuthenticatorTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "srv", "open"));
            Directory.CreateDirectory(Path.Combine(root, "srv", "locked"));
            File.WriteAllText(Path.Combine(root, "srv", "locked", ".credentials"), "alice:secret");
            EnvironmentManager.Instance.InvokeStyle = "";
        }

        public void Dispose()
        {
            EnvironmentManager.Instance.InvokeStyle = "";
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Evritra\\MND", false);
        }

        [Fact]
        public void T13_ConnectsThroughTheConnectorAndDisconnects()
        {
            IUncAuthenticator unc = new TvsuUNCAuthenticator();
            unc.Connect(@"\\srv\open");
            // The open share is recorded as true, and Disconnect removes its entry.
            Assert.True((bool)UNCAuthenticator.ConnectStatusTable[@"\\srv\open"]);
            unc.Disconnect();
            Assert.False(UNCAuthenticator.ConnectStatusTable.ContainsKey(@"\\srv\open"));
        }

        [Fact]
        public void LockedShare_StoredCredentialsMapIt_WrongOnesReachTheAttemptsLimit()
        {
            IUncAuthenticator unc = new TvsuUNCAuthenticator();
            // With no stored credentials, the locked share fails until the attempt limit and ends
            // in MaxAttemptException.
            Assert.Throws<MaxAttemptException>(() => unc.Connect(@"\\srv\locked"));

            // Credentials stored under the TVSUAPPLICATION name for this share are used by the
            // next Connect, which records false for the share.
            UNCAuthenticator stored = new UNCAuthenticator("TVSUAPPLICATION", @"\\srv\locked");
            stored.StoreCredentials("alice", "secret");
            unc.Connect(@"\\srv\locked");
            Assert.False((bool)UNCAuthenticator.ConnectStatusTable[@"\\srv\locked"]);
            unc.Disconnect();
            // An empty path throws ConnectionFailureException.
            Assert.Throws<ConnectionFailureException>(() => unc.Connect(""));
        }

        [Fact]
        public void ManualMode_AsksForCredentialsInADialogAndUsesThem()
        {
            EnvironmentManager.Instance.InvokeStyle = "manual";
            Form shown = null;
            // This thread polls every 100 ms for the first open form. It then fills the user and
            // password fields and clicks ok through Invoke on the form's own thread.
            Thread answer = new Thread(() =>
            {
                while (shown == null)
                {
                    Thread.Sleep(100);
                    shown = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                }
                shown.Invoke((Action)(() =>
                {
                    shown.Controls["user"].Text = "alice";
                    shown.Controls["password"].Text = "secret";
                    ((Button)shown.Controls["ok"]).PerformClick();
                }));
            });
            answer.Start();
            new TvsuUNCAuthenticator().Connect(@"\\srv\locked");
            Assert.Equal("Connect to the update repository", shown.Text);
            Assert.False((bool)UNCAuthenticator.ConnectStatusTable[@"\\srv\locked"]);
        }
    }
}
