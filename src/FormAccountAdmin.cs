/*
 * Edits one account's settings in a dialog and writes them to Conf when it closes without
 * cancelling. The caller sets UserName to an existing key in Conf.Accounts to edit that account,
 * or leaves it empty for a new one, and the Load handler fills the controls from the stored
 * account. btOauth_Click runs authorization and puts tokens and profile data into the private
 * fields. ckOauth shows whether those tokens are current, and editing the name or password
 * unchecks it and clears them. The Closing handler keeps the dialog open until authorization
 * succeeds, and the Closed handler copies the fields and controls into the account and saves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;

namespace dive
{
    public class FormAccountAdmin : Form
    {
        /// <summary>
        /// Numeric user id as text, from the profile reply or the stored account; the Closed
        /// handler parses it and stores 0 when it is empty or not a number.
        /// </summary>
        private string _userid = "";
        /// <summary>
        /// Key into Conf.Accounts for the account being edited; empty means a new account. On a
        /// confirmed close it is replaced by the typed name.
        /// </summary>
        private string _username = "";
        private string _name = "";
        /// <summary>
        /// Tokens from the last successful authorization or from the stored account; unchecking
        /// ckOauth empties both.
        /// </summary>
        private string _access_token = "";
        private string _access_token_secret = "";
        /// <summary>
        /// Set only by the Cancel menu item; it skips the authorization check on closing and the
        /// save on close.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// While true, checking ckOauth from code is accepted instead of being reverted by
        /// ckOauth_CheckStateChanged; it is raised only around programmatic sets.
        /// </summary>
        private bool _checkthrough;
        /// <summary>
        /// Keeps its previous value when the profile reply has no offset that parses as an integer.
        /// </summary>
        private int _utc_offset;

        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private Panel plMain;
        private TextBox txPassword;
        private Label lbPassword;
        private Label lbUser;
        private TextBox txUserName;
        private MenuItem miOk;
        private CheckBox ckOauth;
        private Label lbOauthResult;
        private Button btOauth;
        private CheckBox ckDefaultUser;
        private TextBox txPostSig;
        private CheckBox ckPostSig;
        private MenuItem miCancel;
        private InputPanel inputPanel1;

        #region フォームデザイナ用
        public FormAccountAdmin()
        {
            InitializeComponent();
            lbUser.Text = Language.GetString("AccountManagement", "USER_ID");
            lbPassword.Text = Language.GetString("AccountManagement", "PASSWORD");
            ckOauth.Text = Language.GetString("AccountManagement", "CHECK_OAUTH");
            btOauth.Text = Language.GetString("AccountManagement", "OAUTH_PROCESS");
            ckPostSig.Text = Language.GetString("AccountManagement", "SIGNATURE");
            ckDefaultUser.Text = Language.GetString("AccountManagement", "DEFAULT");
            miOk.Text = Language.GetString("Word", "OK");
            miCancel.Text = Language.GetString("Word", "CANCEL");

            _cancel = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.miOk = new MenuItem();
            this.miCancel = new MenuItem();
            this.plMain = new Panel();
            this.btOauth = new Button();
            this.ckDefaultUser = new CheckBox();
            this.txPostSig = new TextBox();
            this.ckPostSig = new CheckBox();
            this.ckOauth = new CheckBox();
            this.lbOauthResult = new Label();
            this.txPassword = new TextBox();
            this.lbPassword = new Label();
            this.lbUser = new Label();
            this.txUserName = new TextBox();
            this.inputPanel1 = new InputPanel();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miOk);
            this.mainMenu1.MenuItems.Add(this.miCancel);
            // 
            // miOk
            // 
            this.miOk.Text = "OK";
            this.miOk.Click += new System.EventHandler(this.miOK_Click);
            // 
            // miCancel
            // 
            this.miCancel.Text = "Cancel";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // plMain
            // 
            this.plMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.plMain.AutoScroll = true;
            this.plMain.Controls.Add(this.btOauth);
            this.plMain.Controls.Add(this.ckDefaultUser);
            this.plMain.Controls.Add(this.txPostSig);
            this.plMain.Controls.Add(this.ckPostSig);
            this.plMain.Controls.Add(this.ckOauth);
            this.plMain.Controls.Add(this.lbOauthResult);
            this.plMain.Controls.Add(this.txPassword);
            this.plMain.Controls.Add(this.lbPassword);
            this.plMain.Controls.Add(this.lbUser);
            this.plMain.Controls.Add(this.txUserName);
            this.plMain.Location = new Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new Size(480, 536);
            // 
            // btOauth
            // 
            this.btOauth.Location = new Point(254, 126);
            this.btOauth.Name = "btOauth";
            this.btOauth.Size = new Size(200, 48);
            this.btOauth.TabIndex = 3;
            this.btOauth.Text = "認証処理";
            this.btOauth.Click += new System.EventHandler(this.btOauth_Click);
            // 
            // ckDefaultUser
            // 
            this.ckDefaultUser.Location = new Point(16, 326);
            this.ckDefaultUser.Name = "ckDefaultUser";
            this.ckDefaultUser.Size = new Size(282, 42);
            this.ckDefaultUser.TabIndex = 6;
            this.ckDefaultUser.Text = "デフォルトユーザー";
            // 
            // txPostSig
            // 
            this.txPostSig.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txPostSig.Location = new Point(171, 272);
            this.txPostSig.Name = "txPostSig";
            this.txPostSig.Size = new Size(283, 41);
            this.txPostSig.TabIndex = 5;
            // 
            // ckPostSig
            // 
            this.ckPostSig.Location = new Point(16, 272);
            this.ckPostSig.Name = "ckPostSig";
            this.ckPostSig.Size = new Size(178, 42);
            this.ckPostSig.TabIndex = 4;
            this.ckPostSig.Text = "シグネチャ";
            // 
            // ckOauth
            // 
            this.ckOauth.Location = new Point(16, 132);
            this.ckOauth.Name = "ckOauth";
            this.ckOauth.Size = new Size(252, 42);
            this.ckOauth.TabIndex = 7;
            this.ckOauth.TabStop = false;
            this.ckOauth.Text = "OAuth認証";
            this.ckOauth.CheckStateChanged += new System.EventHandler(this.ckOauth_CheckStateChanged);
            // 
            // lbOauthResult
            // 
            this.lbOauthResult.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.lbOauthResult.Location = new Point(16, 186);
            this.lbOauthResult.Name = "lbOauthResult";
            this.lbOauthResult.Size = new Size(448, 62);
            // 
            // txPassword
            // 
            this.txPassword.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txPassword.Location = new Point(162, 72);
            this.txPassword.Name = "txPassword";
            this.txPassword.PasswordChar = '*';
            this.txPassword.Size = new Size(292, 41);
            this.txPassword.TabIndex = 2;
            this.txPassword.TextChanged += new System.EventHandler(this.txPassword_TextChanged);
            // 
            // lbPassword
            // 
            this.lbPassword.Location = new Point(6, 72);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new Size(144, 42);
            this.lbPassword.Text = "Password";
            this.lbPassword.TextAlign = ContentAlignment.TopRight;
            // 
            // lbUser
            // 
            this.lbUser.Location = new Point(6, 18);
            this.lbUser.Name = "lbUser";
            this.lbUser.Size = new Size(144, 42);
            this.lbUser.Text = "User Id";
            this.lbUser.TextAlign = ContentAlignment.TopRight;
            // 
            // txUserName
            // 
            this.txUserName.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txUserName.Location = new Point(162, 18);
            this.txUserName.Name = "txUserName";
            this.txUserName.Size = new Size(292, 41);
            this.txUserName.TabIndex = 1;
            this.txUserName.TextChanged += new System.EventHandler(this.txUserName_TextChanged);
            // 
            // inputPanel1
            // 
            this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
            // 
            // FormAccountAdmin
            // 
            this.AutoScaleDimensions = new SizeF(192F, 192F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(480, 536);
            this.Controls.Add(this.plMain);
            this.Location = new Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormAccountAdmin";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormAccountAdmin_Load);
            this.Closed += new System.EventHandler(this.FormAccountAdmin_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormAccountAdmin_Closing);
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// Fills the dialog before it shows, and the first account ever added is offered as the
        /// default. For an existing account the stored password is not shown: the box starts empty,
        /// and an empty box on close keeps the stored one.
        /// </summary>
        private void FormAccountAdmin_Load(object sender, System.EventArgs e)
        {
            if (Conf.Accounts.Count == 0)
            {
                this.ckDefaultUser.Checked = true;
            }
            if (string.IsNullOrEmpty(_username) == true)
            {
                ckPostSig.Checked = false;
                txPostSig.Text = "[Frother]";

                txUserName.Focus();
            }
            else
            {
                // Keeps values the dialog cannot edit, so the Closed handler writes them back
                // unchanged unless a new authorization replaces them.
                _userid = Conf.Accounts[_username].id.ToString();
                _name = Conf.Accounts[_username].name;
                _utc_offset = Conf.Accounts[_username].utc_offset;
                _access_token = Conf.Accounts[_username].access_token;
                _access_token_secret = Conf.Accounts[_username].access_token_secret;

                // The name is set before the OAuth box because setting the text fires
                // txUserName_TextChanged, which unchecks ckOauth, so the other order would lose
                // the stored state. The name is locked because it is the dictionary key.
                txUserName.Text = _username;
                txUserName.Enabled = false;
                _checkthrough = true;
                ckOauth.Checked = Conf.Accounts[_username].oauth;
                _checkthrough = false;
                ckPostSig.Checked = Conf.Accounts[_username].add_signature;
                txPostSig.Text = Conf.Accounts[_username].signature;
                if (_username == Conf.DefaultUser)
                {
                    ckDefaultUser.Checked = true;
                }

                txPassword.Focus();
            }
        }
        /// <summary>
        /// Set before showing to choose which account is edited; read after closing to get the
        /// saved key.
        /// </summary>
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        public bool Cancel
        {
            get { return _cancel; }
        }

        private void miOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void miCancel_Click(object sender, System.EventArgs e)
        {
            _cancel = true;
            Close();
        }

        /// <summary>
        /// A close without Cancel requires authorization. The user can run it now, and if it fails
        /// or is declined the close is cancelled, so OK never saves an unauthorized account. The
        /// input panel is hidden first.
        /// </summary>
        private void FormAccountAdmin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (inputPanel1.Enabled == true)
            {
                inputPanel1.Enabled = false;
            }

            if (_cancel == false && ckOauth.Checked == false)
            {
                if (MessageBox.Show(Language.GetString("AccountManagement", "NOT_AUTHORIZED"), "Frother",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // Runs the same authorization as the button; afterwards ckOauth is checked
                    // only if it succeeded.
                    btOauth_Click(sender, e);
                    if (ckOauth.Checked == false)
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Runs only after a close that was not cancelled, which the Closing handler allows only
        /// with ckOauth checked. An existing entry under the typed name is updated in place;
        /// otherwise a new Account is added under it.
        /// </summary>
        private void FormAccountAdmin_Closed(object sender, System.EventArgs e)
        {
            if (_cancel == false)
            {
                _username = txUserName.Text;
                Account account;
                if (Conf.Accounts.ContainsKey(_username))
                {
                    account = Conf.Accounts[_username];
                    account.screen_name = _username;
                }
                else
                {
                    account = new Account();
                    Conf.Accounts.Add(_username, account);
                    account.screen_name = _username;
                }
                // An empty password box leaves the stored password as it is.
                if (string.IsNullOrEmpty(txPassword.Text) == false)
                {
                    account.password = txPassword.Text;
                }
                account.oauth = ckOauth.Checked;
                if (ckOauth.Checked == true)
                {
                    if (string.IsNullOrEmpty(_access_token) == false)
                    {
                        account.access_token = _access_token;
                    }
                    if (string.IsNullOrEmpty(_access_token_secret) == false)
                    {
                        account.access_token_secret = _access_token_secret;
                    }
                }
                else
                {
                    account.access_token = "";
                    account.access_token_secret = "";
                }
                // Example: an empty _userid makes long.Parse throw, so the account id becomes 0.
                try
                {
                    account.id = long.Parse(_userid);
                }
                catch
                {
                    account.id = 0;
                }
                account.name = _name;

                // This second pass sets the final values; with OAuth on, the form's tokens are
                // written as they stand.
                if (string.IsNullOrEmpty(txPassword.Text) == false)
                {
                    account.password = txPassword.Text;
                }
                account.oauth = ckOauth.Checked;
                if (account.oauth == true)
                {
                    account.access_token = _access_token;
                    account.access_token_secret = _access_token_secret;
                }
                else
                {
                    account.access_token = "";
                    account.access_token_secret = "";
                }
                account.add_signature = ckPostSig.Checked;
                account.signature = txPostSig.Text;
                account.utc_offset = _utc_offset;
                // Unchecking the default box clears Conf.DefaultUser only when it named this
                // account, so a different default is kept.
                if (ckDefaultUser.Checked == true)
                {
                    Conf.DefaultUser = _username;
                }
                else
                {
                    if (Conf.DefaultUser == _username)
                    {
                        Conf.DefaultUser = "";
                    }
                }

                Conf.Save();
            }
        }

        /// <summary>
        /// The user cannot check this box by hand: without the guard, a check is reverted and a
        /// message is shown. Any uncheck, whether by the user or by code, drops the tokens.
        /// </summary>
        private void ckOauth_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (ckOauth.Checked == true)
            {
                if (_checkthrough == false)
                {
                    MessageBox.Show(Language.GetString("AccountManagement", "TO_ENABLE_CHECK"));
                    ckOauth.Checked = false;
                }
            }
            else
            {
                _access_token = "";
                _access_token_secret = "";
            }
        }

        /// <summary>
        /// Needs both a name and a password; if either is missing it shows a message and returns
        /// with nothing changed. ckOauth is unchecked before the request, which clears old tokens,
        /// so a failed attempt leaves no authorization. On "OK" the new tokens are kept and used at
        /// once to read the profile.
        /// </summary>
        private void btOauth_Click(object sender, System.EventArgs e)
        {
            string username = txUserName.Text;
            string password = txPassword.Text;

            if (string.IsNullOrEmpty(username) == true)
            {
                MessageBox.Show(Language.GetString("AccountManagement", "INPUT_ACCOUNT_NAME"), "Frother");
                return;
            }
            if (string.IsNullOrEmpty(password) == true)
            {
                MessageBox.Show(Language.GetString("AccountManagement", "INPUT_PASSWORD"), "Frother");
                return;
            }
            lbOauthResult.Text = Language.GetString("AccountManagement", "AUTHENTICATING");
            Cursor.Current = Cursors.WaitCursor;
            ckOauth.Checked = false;
            string res = Twitter.GetAccessToken(username, password);
            if (res == "OK")
            {
                lbOauthResult.Text = res;
                this._checkthrough = true;
                ckOauth.Checked = true;
                this._checkthrough = false;
                this._access_token = Twitter.oauth_access_token;
                this._access_token_secret = Twitter.oauth_access_token_secret;
                // A temporary account carries the new tokens for the profile request; it is not
                // added to Conf.
                Account account = new Account();
                account.oauth = true;
                account.access_token = this._access_token;
                account.access_token_secret = this._access_token_secret;
                string s = Twitter.users_show(username, account);
                string image_url = "";
                // A failed or unreadable profile reply is reported like a failed icon and leaves
                // the id empty; the authorization stays.
                try
                {
                    Json.JsonObject root = Json.Json.Parse(s)[0];
                    this._userid = (string)root["id"];
                    image_url = (string)root["profile_image_url"];
                    try
                    {
                        // A missing or non-numeric offset is ignored and the previous value stays.
                        this._utc_offset = int.Parse((string)root["utc_offset"]);
                    }
                    catch
                    {
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(string.Format("Error:{0}", ex.Message));
                }
                if (string.IsNullOrEmpty(image_url) == false)
                {
                    try
                    {
                        using (Image screen = Twitter.LoadScreenImage(image_url))
                        {
                            // The icon is saved as a PNG named after the typed account name in
                            // Conf.UserInfoFolder.
                            string filename = Path.Combine(Conf.UserInfoFolder, string.Format("{0}.png", username));
                            screen.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(string.Format("Error:{0}", ex.Message));
                    }
                }
            }
            else
            {
                lbOauthResult.Text = Twitter.ErrorMessage;
                MessageBox.Show(Language.GetString("AccountManagement", "AUTH_ERROR"), "Frother");
            }

            // Restored after both outcomes; the early returns above happen before the wait cursor
            // is set.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Changing the name or the password voids authorization, because the tokens were issued
        /// for the old credentials.
        /// </summary>
        private void txUserName_TextChanged(object sender, System.EventArgs e)
        {
            ckOauth.Checked = false;
        }

        private void txPassword_TextChanged(object sender, System.EventArgs e)
        {
            ckOauth.Checked = false;
        }
        /// <summary>
        /// Shrinks the panel by the soft input panel's height so its scroll area stays above it.
        /// Example: a form 536 high with an input panel 160 high leaves 376. The exception is
        /// swallowed, so a change that arrives after disposal is ignored.
        /// </summary>
        private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (inputPanel1.Enabled == true)
                {
                    this.plMain.Height = this.Height - inputPanel1.Bounds.Height;
                }
                else
                {
                    this.plMain.Height = this.Height;
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
        #endregion

        #region コンダクタ
        #endregion
        #region パブリックメソッド
        #endregion
        #region パブリックプロパティ
        #endregion
        #region プロテクテッドメソッド
        #endregion
        #region デリゲート
        #endregion

    }
}
