/*
 * Builds a fixed-size modal form that asks for a share's user name and password. Every caption
 * comes from the UNCAuthenticator passed in, and the user box is pre-filled. After ShowDialog the
 * caller reads User, Password and SavePassword; the form itself neither connects nor stores
 * anything.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Tvt.UNC_Authenticator
{
    /// <summary>Asks for the user name and password of a share, with the texts the authenticator holds.</summary>
    internal class CredentialsDialog : Form
    {
        private readonly TextBox user = new TextBox { Name = "user", Location = new Point(120, 50), Width = 200 };
        /// <summary>
        /// UseSystemPasswordChar masks the typed characters with the system password glyph.
        /// </summary>
        private readonly TextBox password = new TextBox { Name = "password", Location = new Point(120, 80), Width = 200, UseSystemPasswordChar = true };
        private readonly CheckBox save = new CheckBox { Name = "save", Location = new Point(120, 110), Width = 200 };

        /// <summary>
        /// The authenticator supplies only texts, including ShareName for the heading, so its
        /// Dialog properties should be set before the dialog is built; unset ones give empty
        /// captions.
        /// </summary>
        public CredentialsDialog(UNCAuthenticator authenticator, string userName)
        {
            Text = authenticator.DialogTitle;
            ClientSize = new Size(340, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // A null user name, as when no stored credentials matched the share, leaves the box
            // empty.
            user.Text = userName ?? "";
            save.Text = authenticator.DialogSavePassword;
            Button ok = new Button { Name = "ok", Text = authenticator.DialogOk, DialogResult = DialogResult.OK, Location = new Point(150, 140) };
            Button cancel = new Button { Name = "cancel", Text = authenticator.DialogCancel, DialogResult = DialogResult.Cancel, Location = new Point(240, 140) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = authenticator.DialogHeading + " " + authenticator.ShareName, Location = new Point(10, 15), Width = 320 },
                new Label { Text = authenticator.DialogUser, Location = new Point(10, 53), Width = 105 },
                new Label { Text = authenticator.DialogPassword, Location = new Point(10, 83), Width = 105 },
                user, password, save, ok, cancel
            });
            // Enter presses OK and Escape presses Cancel. Each button's DialogResult closes the
            // modal form and becomes what ShowDialog returns, which Connect checks against OK.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string User { get { return user.Text; } }

        public string Password { get { return password.Text; } }

        public bool SavePassword { get { return save.Checked; } }
    }
}
