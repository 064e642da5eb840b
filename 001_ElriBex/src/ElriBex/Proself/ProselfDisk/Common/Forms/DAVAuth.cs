/*
 * A modal login dialog for a server or a proxy. It collects a user name and a password, and writes
 * them into the caller's AuthInfomation only when OK is pressed. The constructor builds every
 * control in code at fixed pixel positions and takes its captions from ResourceMessage by number.
 * It can also show a red retry warning and prefill the current user name. Cancel, Escape or
 * closing the window leaves the passed object as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection;

namespace ElriBex.Proself.ProselfDisk.Common.Forms
{
    /// <summary>
    /// ログイン（サーバー、またはプロキシ）の認証ダイアログ
    /// </summary>
    public class DAVAuth : Form
    {
        private AuthInfomation authInfo;
        private TextBox userTextBox = new TextBox();
        private TextBox passwordTextBox = new TextBox();

        /// <param name="authInfo">入力された名前とパスワードを書き込む認証情報</param>
        /// <param name="retry">前回の認証に失敗したか</param>
        /// <param name="isProxy">プロキシの認証か</param>
        /// <param name="showUserID">ユーザー名欄に現在のユーザー名を表示するか</param>
        public DAVAuth(AuthInfomation authInfo, bool retry, bool isProxy, bool showUserID)
        {
            this.authInfo = authInfo;

            // The title comes from key DAVAuth_2 for a proxy or DAVAuth_1 otherwise, and is null
            // if no resource is registered for this namespace.
            this.Text = ResourceMessage.GetMessage(typeof(DAVAuth), isProxy ? 2 : 1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(320, 150);

            Label retryLabel = new Label();
            retryLabel.Text = ResourceMessage.GetMessage(typeof(DAVAuth), 3);
            retryLabel.ForeColor = Color.Red;
            retryLabel.SetBounds(10, 10, 300, 20);
            // The warning label is always added and laid out. Only its visibility follows retry,
            // so the other controls keep their positions either way.
            retryLabel.Visible = retry;

            Label userLabel = new Label();
            userLabel.Text = ResourceMessage.GetMessage(typeof(DAVAuth), 4);
            userLabel.SetBounds(10, 40, 100, 20);
            this.userTextBox.SetBounds(110, 38, 200, 20);
            // Without showUserID the name box starts empty, even when authInfo already holds a
            // name.
            if (showUserID)
            {
                this.userTextBox.Text = authInfo.UsrAcc;
            }

            Label passwordLabel = new Label();
            passwordLabel.Text = ResourceMessage.GetMessage(typeof(DAVAuth), 5);
            passwordLabel.SetBounds(10, 70, 100, 20);
            this.passwordTextBox.SetBounds(110, 68, 200, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.SetBounds(150, 110, 75, 25);
            okButton.Click += new EventHandler(this.okButton_Click);

            Button cancelButton = new Button();
            cancelButton.Text = ResourceMessage.GetMessage(typeof(DAVAuth), 6);
            cancelButton.SetBounds(235, 110, 75, 25);
            // Setting DialogResult on the button closes the modal dialog by itself, so Cancel
            // needs no click handler. OK needs one because it must copy the text first.
            cancelButton.DialogResult = DialogResult.Cancel;

            // Enter activates OK and Escape activates Cancel.
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Controls.AddRange(new Control[] { retryLabel, userLabel, this.userTextBox, passwordLabel, this.passwordTextBox, okButton, cancelButton });
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // This handler is the only place the dialog writes to the authentication info, and it
            // overwrites both values, even with empty text.
            this.authInfo.UsrAcc = this.userTextBox.Text;
            this.authInfo.Password = this.passwordTextBox.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
