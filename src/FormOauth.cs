/*
 * Runs a PIN-based OAuth sign-in inside a Windows CE form and exposes the resulting credentials.
 * GetToken starts a worker thread that fetches a request token, then hands the authorize address
 * to the embedded browser on the UI thread. PIN entry stays disabled until wbOAuth_Navigated sees
 * the bare authorize address. btNext_Click exchanges the typed PIN and the stored OauthToken for
 * the access token, secret, user id and screen name, then sets Ok and closes. Callers read Ok
 * after the form closes to learn whether those properties hold a completed sign-in, and the input
 * panel handlers resize the main panel around the soft keyboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;


namespace dive
{
    public class FormOauth : Form
    {
        /// <summary>
        /// Parameterless delegate used to pass work from the worker thread to the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void FormInvokeControl();

        private System.ComponentModel.IContainer components = null;
        private MainMenu mainMenu1;
        private Panel plMain;
        private TextBox txPinCode;
        private Label lbPin;
        private WebBrowser wbOAuth;
        private InputPanel ipOnOff;
        private Button btNext;

        /// <summary>
        /// False from construction until btNext_Click has parsed a non-empty screen name; it is the
        /// only signal that the token properties hold a finished sign-in.
        /// </summary>
        private bool   _ok;
        // while to obtain the value needed to publish to Twitter
        private String _oauthToken;
        /// <summary>
        /// These fields are filled only from the access-token reply in btNext_Click; any field
        /// missing from that reply keeps its previous value, which is null on a fresh form.
        /// </summary>
        private String _accessToken;
        private String _accessTokenSecret;
        private String _userId;
        private String _screenName;

        public bool   Ok { get { return _ok; } private set { _ok = value; } }
        public String OauthToken { get { return _oauthToken; } private set { _oauthToken = value; } }
        public String AccessToken { get { return _accessToken; } private set { _accessToken = value; } }
        public String AccessTokenSecret { get { return _accessTokenSecret; } private set { _accessTokenSecret = value; } }
        public String UserId { get { return _userId; } private set { _userId = value; } }
        public String ScreenName { get { return _screenName; } private set { _screenName = value; } }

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
            this.plMain = new Panel();
            this.btNext = new Button();
            this.txPinCode = new TextBox();
            this.lbPin = new Label();
            this.wbOAuth = new WebBrowser();
            this.ipOnOff = new InputPanel();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // plMain
            // 
            this.plMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.plMain.BackColor = Color.Silver;
            this.plMain.Controls.Add(this.btNext);
            this.plMain.Controls.Add(this.txPinCode);
            this.plMain.Controls.Add(this.lbPin);
            this.plMain.Controls.Add(this.wbOAuth);
            this.plMain.Location = new Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new Size(480, 536);
            // 
            // btNext
            // 
            this.btNext.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btNext.Location = new Point(298, 491);
            this.btNext.Name = "btNext";
            this.btNext.Size = new Size(141, 41);
            this.btNext.TabIndex = 5;
            this.btNext.Text = ">>";
            this.btNext.Click += new EventHandler(this.btNext_Click);
            // 
            // txPinCode
            // 
            this.txPinCode.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txPinCode.Location = new Point(78, 491);
            this.txPinCode.Name = "txPinCode";
            this.txPinCode.Size = new Size(214, 41);
            this.txPinCode.TabIndex = 2;
            // 
            // lbPin
            // 
            this.lbPin.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.lbPin.Location = new Point(16, 495);
            this.lbPin.Name = "lbPin";
            this.lbPin.Size = new Size(56, 30);
            this.lbPin.Text = "PIN";
            this.lbPin.TextAlign = ContentAlignment.TopCenter;
            // 
            // wbOAuth
            // 
            this.wbOAuth.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.wbOAuth.Location = new Point(0, 0);
            this.wbOAuth.Name = "wbOAuth";
            this.wbOAuth.Size = new Size(480, 486);
            this.wbOAuth.Navigated += new WebBrowserNavigatedEventHandler(this.wbOAuth_Navigated);
            // 
            // ipOnOff
            // 
            this.ipOnOff.EnabledChanged += new EventHandler(this.ipOnOff_EnabledChanged);
            // 
            // FormOauth
            // 
            this.AutoScaleDimensions = new SizeF(192F, 192F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(480, 536);
            this.Controls.Add(this.plMain);
            this.Location = new Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormOauth";
            this.Text = "Frother";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormOauth_Closing);
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        // パブリック メソッド
        public FormOauth()
        {
            InitializeComponent();
            Ok = false;
        }

        // イベント ハンドラ
        private void FormOauth_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Disabling the panel raises EnabledChanged, so ipOnOff_EnabledChanged restores plMain
            // to the full form height while the form closes.
            if ( ipOnOff.Enabled )
            {
                ipOnOff.Enabled = false;
            }
        }

        /// <summary>
        /// Must be called after the form's window exists, because the worker thread calls Invoke on
        /// the form; btNext_Click depends on the OauthToken this sets.
        /// </summary>
        public void GetToken()
        {
            // PIN entry stays off until wbOAuth_Navigated sees the bare authorize address and
            // turns it back on.
            txPinCode.Enabled = false;
            btNext.Enabled = false;


            // ブラウザでの認証が必要なのでスレッドで実行する
            Thread thr = new Thread(new ThreadStart(delegate()
            {
//			    リクエストトークンの取得 1
//			    引数に指定できるのは、POST、PUT、GET、DELETEがあります。
//			    返り値で指定したURLにリクエストしてレスポンスを取得することができます。

                Cursor.Current = Cursors.WaitCursor;

                string requestTokenUrl = "https://api.twitter.com/oauth/request_token";
                string authorizeUrl    = "https://api.twitter.com/oauth/authorize";

                // oauth_callback は指定しない(有効にする場合は、Callbackのurlである必要があるため)
                Dictionary<string, string> dic = new Dictionary<string, string>();

                // Both token values are set empty before Update for the request-token step, where
                // no user token exists yet.
                OAuthHelper helper = new OAuthHelper("GET", requestTokenUrl, dic);
                helper.AccessToken = "";
                helper.AccessTokenSecret = "";
                helper.Update();

                string session = Twitter.TwitterAPI("GET", requestTokenUrl, helper.PostParameters, false);

                // A null or empty reply counts as failure: the message is shown and the form is
                // closed through Invoke, leaving Ok false.
                if (string.IsNullOrEmpty(session))
                {
                    Cursor.Current = Cursors.Default;

                    MessageBox.Show(
						  Language.GetString("AccountManagement", "OAUTH_FAILED_GET_TOKEN")
						, "Frother");

                    this.Invoke(new FormInvokeControl(delegate { Close(); }));
                    return;
                }

                //取得項目を取得 oauth_token=xxx&oauth_token_secret=xxx でレスポンスが返ります
                string oauthToken = "";
                string oauthTokenSecret = "";
                string oauthCallbackConfirmed = "";
                // Splits the form-encoded reply on '&' and each pair on '=', ignoring unknown
                // names; for oauth_token=A&oauth_token_secret=B&oauth_callback_confirmed=true,
                // oauthToken becomes A and the check below passes.
                foreach (string pair in session.Split('&'))
                {
                    string[] items = pair.Split('=');
                    switch (items[0])
                    {
                        case "oauth_token":
                            oauthToken = items[1];
                            // while to obtain the value needed to publish to Twitter
                            OauthToken = oauthToken;
                            break;
                        case "oauth_token_secret":
                            oauthTokenSecret = items[1];
                            break;
                        case "oauth_callback_confirmed":
                            oauthCallbackConfirmed = items[1];
                            break;
                    }
                }

                // oauth_callback_confirmedがない場合もエラー
                if (oauthCallbackConfirmed != "true")
                {
                    Cursor.Current = Cursors.Default;

                    MessageBox.Show(
						  Language.GetString("AccountManagement", "OAUTH_FAILED_GET_TOKEN")
						, "Frother");

                    this.Invoke(new FormInvokeControl(delegate { Close(); }));
                    return;
                }


                // ユーザー認証を行い、PinCodeを取得 2
                //
                // oauth_tokenに対してユーザー認証を行う。
                // ユーザーが認証を許可することで、Consumerは認証が完了したAccessTokenをTwitterに対して
                // リクエストできるようになる。
                dic = new Dictionary<string, string>();
                // A fresh helper signs the authorize request with the request token just received,
                // and its parameters become the query string of the address loaded in the browser.
                helper = new OAuthHelper("GET", authorizeUrl, dic);
                helper.AccessToken = oauthToken;
                helper.Update();
                string authorize= string.Format("{0}?{1}",authorizeUrl, Twitter.JoinParameters(helper.PostParameters) );
                // The browser is a UI control, so its Url is set through Invoke on the form's
                // thread rather than from the worker.
                this.Invoke(new FormInvokeControl(delegate
                {
                    wbOAuth.Url = new Uri(authorize);
                }));

                Cursor.Current = Cursors.Default;
            }));
            thr.Start();
        }

        private void wbOAuth_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
			string authorize_url = "https://api.twitter.com/oauth/authorize";
            // The comparison is on exact strings. The first load carries the query string built in
            // GetToken and does not match, so PIN entry opens only on a page at this address with
            // no query.
            if ( e.Url.ToString() == authorize_url  )
            {
                txPinCode.Enabled = true;
                btNext.Enabled = true;
            }
        }

        private void btNext_Click(object sender, EventArgs e)
        {
            String access_url = "https://api.twitter.com/oauth/access_token";

            // An empty PIN is rejected before any request, and the form stays open for another
            // try.
            if ( string.IsNullOrEmpty(txPinCode.Text) )
            {
                MessageBox.Show(
						  Language.GetString("AccountManagement", "ENTER_PIN_CODE")
						, "Frother");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            //取得したPinCodeから AccessTokenを取得
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The PIN is sent as oauth_verifier alongside the request token stored by GetToken.
            dic.Add("oauth_verifier", txPinCode.Text);
            OAuthHelper helper = new OAuthHelper("GET", access_url, dic);
            helper.AccessToken = OauthToken;
            helper.Update();
            string session = Twitter.TwitterAPI("GET", access_url, helper.PostParameters, false);

            // On an empty reply the form stays open with Ok false, so the user can retry with
            // another PIN.
            if (string.IsNullOrEmpty(session))
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(
						Language.GetString("AccountManagement", "OAUTH_FAILED_GET_TOKEN")
						, "Frother");
                return;
            }

            //取得項目を取得 oauth_token=xxx&oauth_token_secret=xxx&user_id=xxx&screen_name=xxx でレスポンスが返ります
            foreach (string pair in session.Split('&'))
            {
                // This parses the same way as the request-token reply; here oauth_token and
                // oauth_token_secret become the access token and its secret.
                string[] items = pair.Split('=');
                switch (items[0])
                {
                    case "oauth_token":
                        AccessToken = items[1];
                        break;
                    case "oauth_token_secret":
                        AccessTokenSecret = items[1];
                        break;
                    case "user_id":
                        UserId = items[1];
                        break;
                    case "screen_name":
                        ScreenName = items[1];
                        break;
                }
            }

            Cursor.Current = Cursors.Default;
            // ScreenName is the success test: a reply without screen_name shows the failure
            // message and leaves Ok false even if the tokens were parsed.
            if (string.IsNullOrEmpty(ScreenName))
            {
                MessageBox.Show(
							Language.GetString("AccountManagement", "OAUTH_FAILED_GET_TOKEN")
							, "Frother");
                return;
            }
			// Ok is set before Close so a caller checking it after the form closes sees the
			// success.
			Ok = true;
            Close();
        }

        private void ipOnOff_EnabledChanged(object sender, EventArgs e)
        {
            // ObjectDisposedException is swallowed, so a change that arrives while the form is
            // being torn down does nothing.
            try
            {
                if( ipOnOff.Enabled )
                {
                    // While the soft keyboard is up, plMain shrinks by its height so the
                    // bottom-anchored PIN box and button stay visible above it.
                    plMain.Height = this.Height - ipOnOff.Bounds.Height;
                }
                else
                {
                    plMain.Height = this.Height;
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }


    }
}
