/*
 * Runs the screen for composing a tweet, reply, quote retweet or direct message, and sends it
 * through the account picked in cbAccount. Callers pick a mode with SetReplyToStatus,
 * SetReplyToResult, SetReplyToUser, SetDirect, SetRT, SetRTToResult or FormInit; these fill the
 * text and set _mode, _signature and the reply fields. FormUpdate_Load then builds the option rows
 * in lsMore and offers to restore a saved draft. The option rows add images, a geotag, short URLs,
 * user names and tags. The Send and Cancel menu items only set a flag and close the form, so the
 * real work happens in FormUpdate_Closing. That handler writes a backup XML file, uploads local
 * images, posts through TwitterUpdate or the picture service, and deletes the backup afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Reflection;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.Forms;
using Message = Microsoft.WindowsCE.Forms.Message;

namespace dive
{
    /// <summary>
    /// One instance keeps its fields between showings; FormInit puts the mode, reply fields and
    /// signature flag back to a plain tweet, but nothing here resets _cancel.
    /// </summary>
    public class FormUpdate : Form
    {
        // Contextメニュー使用時の対応
        private const int WM_CUT = 0x300;
        /// <summary>
        /// WM_COPY and WM_PASTE are standard Win32 edit-control messages; they are sent straight to
        /// txSend's window handle because the Compact Framework TextBox has no matching methods.
        /// </summary>
        private const int WM_COPY = 0x301;
        /// <summary>
        /// EditReplace also uses WM_PASTE to insert text at the caret, replacing any current
        /// selection.
        /// </summary>
        private const int WM_PASTE = 0x302;

        // 未送信ツイートのwork用XMLファイル名
        private const string _sendBackupName = "send_tmp.xml";

        // キャンセルフラグ
        private bool _cancel = false;

        // 送信中フラグ
        private bool _sending = false;

        // 署名の追加判定用（GPS等で、署名追加してしまわないように）
        private bool _signature = true;

        // 返信元 id_str
        private string _in_reply_to_status_id = "";

        // 返信元 ユーザー (For Direct message)
        private string _to_user = "";

        // 返信元テキスト
        private string _in_reply_to_text = "";

        // 写真ファイル名
        private string _picture = "";

        // バックアップファイルのパス
        private string _sendBackupFile = "";

        // geo tagging
        private bool _addGeoTagging = false;
        /// <summary>
        /// Used only while _addGeoTagging is true; the Twitter parameters format it with
        /// InvariantCulture so the decimal separator is always a dot.
        /// </summary>
        private double _geoLat = 0;          // geo latitude
        private double _geoLong = 0;         // geo longitude

        // このダイアログの表示がどういう位置づけか
        private UpdateMode _mode = UpdateMode.Normal;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.TextBox txSend;
        private System.Windows.Forms.Label lbLength;
        private System.Windows.Forms.MenuItem mnSend;
        private System.Windows.Forms.MenuItem mnCancel;
        private System.Windows.Forms.Panel plMain;
        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.ContextMenu cmEdit;
        private System.Windows.Forms.MenuItem miPaste;
        private System.Windows.Forms.MenuItem miCut;
        private System.Windows.Forms.MenuItem miCopy;
        /// <summary>
        /// Rows are told apart by their Id string ("IN_REPLY", "IMAGE", "IMAGE_FILE", "GEOTAG",
        /// "CAMERA", "GPS", "SHORTEN_URL", "INS_USER", "INS_TAG"); lsMore_Click and
        /// FormUpdate_Closing switch on these Ids, so a renamed Id must change in every place.
        /// </summary>
        private System.Windows.Forms.ListBoxEx lsMore;
        /// <summary>
        /// The selected text is the key into Conf.Accounts; both LastLengthOfInput and
        /// FormUpdate_Closing look the account up by cbAccount.Text.
        /// </summary>
        private System.Windows.Forms.ComboBoxTouch cbAccount;
        /// <summary>
        /// The soft input panel is turned off in FormUpdate_Closing before any other work.
        /// </summary>
        private Microsoft.WindowsCE.Forms.InputPanel ipSIP;

        // このダイアログの表示がどういう位置づけか
        private enum UpdateMode
        {
            /// <summary>
            /// Normal is the only mode in which FormUpdate_Closing may append the account
            /// signature.
            /// </summary>
            Normal,             // つぶやくとき
            Reply,              // リプライ
            /// <summary>
            /// Direct sends through Twitter.direct_messages_new to _to_user. In this mode
            /// FormUpdate_Load leaves out the GPS row, and it also leaves out the image and camera
            /// rows when the photo service is Twitter.
            /// </summary>
            Direct,             // DM
            /// <summary>
            /// SetRT and SetRTToResult build the text from Conf.RTFormat and turn the signature
            /// off.
            /// </summary>
            RT,                 // 引用RT
            OfficialRT,         // Official RT
        }

        /// <summary>
        /// Localizes the menu and label texts, clears the placeholder text set by the designer, and
        /// applies the current theme colors. It also puts the backup file in the same folder as the
        /// executing assembly.
        /// </summary>
        public FormUpdate()
        {
            InitializeComponent();

            _signature = true;
            this._cancel = false;
            mnSend.Text = Language.GetString("Update", "SEND");
            mnCancel.Text = Language.GetString("Word", "CANCEL");
            miCut.Text = Language.GetString("EditPopup", "CUT");
            miCopy.Text = Language.GetString("EditPopup", "COPY");
            miPaste.Text = Language.GetString("EditPopup", "PASTE");
            lbTitle.Text = Language.GetString("Word", "WHATS_HAPPENING");
            _in_reply_to_text = "";

            txSend.Text = "";
            txSend.Focus();

            // 送信バックアップファイルのパス名をセットしておく
            _sendBackupFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _sendBackupName);

            // テーマ設定
            plMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lbTitle.ForeColor = Conf.CurrentTheme.TextFontColor;
            lbLength.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMore.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMore.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMore.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMore.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
            lsMore.LineColor = Conf.CurrentTheme.LineColor;
            lsMore.Border.Top = true;
            lsMore.Border.Bottom = true;
        }

        /// <summary>
        /// Runs when the form is first shown, so it sees the _mode already set by a Set* call. Set*
        /// calls insert their rows at index 0, and this method appends its rows after them.
        /// </summary>
        private void FormUpdate_Load(object sender, EventArgs e)
        {
            ListBoxExRowMore row;

            // 画像添付欄を一応初期化しておく（Direct（DM）以外）
            if (_mode != UpdateMode.Direct || Conf.PhotoService != PictureShareService.Twitter)
            {
                // Shown unless the mode is Direct and the photo service is Twitter; every other
                // combination gets the image row.
                row = new ListBoxExRowMore(Language.GetString("Update", "IMAGE"));
                row.Id = "IMAGE";
                lsMore.Items.Add(row);
            }

            // カメラ起動
            if (_mode != UpdateMode.Direct || Conf.PhotoService != PictureShareService.Twitter)
            {
                row = new ListBoxExRowMore(Language.GetString("Update", "CAMERA"));
                row.Id = "CAMERA";
                lsMore.Items.Add(row);
            }

            // GPS（Direct（DM）以外）
            if (_mode != UpdateMode.Direct)
            {
                // Geotagging and location text are offered only outside Direct mode.
                row = new ListBoxExRowMore(Language.GetString("Update", "GPS"));
                row.Id = "GPS";
                lsMore.Items.Add(row);
            }

            // URL 短縮
            row = new ListBoxExRowMore(Language.GetString("Update", "URL_SHORT"));
            // These three rows are added in every mode.
            row.Id = "SHORTEN_URL";
            lsMore.Items.Add(row);

            // @ 挿入
            row = new ListBoxExRowMore(Language.GetString("Update", "INS_USER"));
            row.Id = "INS_USER";
            lsMore.Items.Add(row);

            // # 挿入
            row = new ListBoxExRowMore(Language.GetString("Update", "INS_TAG"));
            row.Id = "INS_TAG";
            lsMore.Items.Add(row);

            // アカウント選択
            int i = 0;
            // k counts keys in enumeration order and i records the position of Conf.SelectedUser.
            // For example, with keys a, b, c and SelectedUser b, i becomes 1. If SelectedUser is
            // not found, i stays 0 and the first account is selected.
            int k = 0;
            cbAccount.Items.Clear();
            foreach (string key in Conf.Accounts.Keys)
            {
                cbAccount.Items.Add(key);
                if (key == Conf.SelectedUser)
                {
                    i = k;
                }
                k++;
            }
            cbAccount.SelectedIndex = i;

            // 前回タイムアウトしたときのメッセージがある場合は、再編集するかどうか確認する。
            if (File.Exists(_sendBackupFile))
            {
                // A backup file is left behind when an earlier close did not reach its deletion
                // step.
                string message = "";

                // Reads the file written by FormUpdate_Closing; only in_reply_to_status_id,
                // reply_to and message are read back, and LastUpdate is ignored.
                XmlTextReader reader = new XmlTextReader(_sendBackupFile);

                string in_reply_to = "";
                string in_reply_to_status_id = "";

                try
                {
                    // Each ReadString call consumes the element's text, so the loop moves on to
                    // the next node without reading it twice.
                    while (reader.Read())
                    {
                        switch (reader.LocalName)
                        {
                            case "in_reply_to_status_id":
                                in_reply_to_status_id = reader.ReadString();
                                break;
                            case "reply_to":
                                in_reply_to = reader.ReadString();
                                break;
                            case "message":
                                message = reader.ReadString();
                                break;
                        }
                    }
                    // An empty or missing message element means there is nothing to restore, so no
                    // question is asked.
                    if (!string.IsNullOrEmpty(message))
                    {
                        // 送信に失敗したと思われるツイートが見つかりました。編集しますか？
                        if (MessageBox.Show(Language.GetString("Update", "Q_RESTORE_TWEET"),
                                "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            // On Yes the saved text replaces the current text, including any text
                            // set by a Set* call before the form was shown.
                            txSend.Text = message;

                            // 返信元の情報も復元
                            if (!string.IsNullOrEmpty(in_reply_to))
                            {
                                // Restores only the status id and the shown reply line; _mode and
                                // _to_user keep their current values.
                                _in_reply_to_text = in_reply_to;
                                _in_reply_to_status_id = in_reply_to_status_id;
                                ListBoxExRowText replyRow = new ListBoxExRowText("", _in_reply_to_text);
                                replyRow.Id = "IN_REPLY";
                                replyRow.BorderBottom = true;
                                lsMore.Items.Insert(0, replyRow);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // The empty catch above drops the draft quietly when the XML is malformed;
                    // closing the reader here still frees the file so FormUpdate_Closing can
                    // overwrite or delete it.
                    reader.Close();
                }
            }
        }

        public void SetReplyToStatus(TwitterStatus to_status)
        {
            // レスポンスの設定
            txSend.Text = string.Format("@{0} ", to_status.User.ScreenName);
            _in_reply_to_status_id = to_status.Id.ToString();
            this.lbTitle.Text = string.Format(Language.GetString("Update", "REPLY_TO_"), to_status.User.ScreenName);
            mnSend.Text = Language.GetString("Update", "REPLY");
            // Kept in _in_reply_to_text so the backup file can save it as reply_to and
            // FormUpdate_Load can rebuild the row.
            _in_reply_to_text = "In-Reply-To: " + to_status.Text;
            ListBoxExRowText row = new ListBoxExRowText("", _in_reply_to_text);
            row.Id = "IN_REPLY";
            row.BorderBottom = true;
            lsMore.Items.Insert(0, row);

            // Puts the caret after "@name " so typing continues after the mention.
            this.txSend.SelectionStart = this.txSend.Text.Length;
            // Turning the signature off keeps it out of both the sent text and the
            // remaining-length counter.
            _signature = false;
            _mode = UpdateMode.Reply;
        }

        /// <summary>
        /// Same as SetReplyToStatus for a search result, whose id is already a string.
        /// </summary>
        public void SetReplyToResult(SearchResult to_result)
        {
            // レスポンスの設定
            txSend.Text = string.Format("@{0} ", to_result.screen_name);
            _in_reply_to_status_id = to_result.id;
            this.lbTitle.Text = string.Format(Language.GetString("Update", "REPLY_TO_"), to_result.screen_name);
            mnSend.Text = Language.GetString("Update", "REPLY");
            _in_reply_to_text = "In-Reply-To: " + to_result.title;
            ListBoxExRowText row = new ListBoxExRowText("", _in_reply_to_text);
            row.Id = "IN_REPLY";
            row.BorderBottom = true;
            lsMore.Items.Insert(0, row);

            this.txSend.SelectionStart = this.txSend.Text.Length;
            _signature = false;
            _mode = UpdateMode.Reply;
        }

        /// <summary>
        /// Starts a mention only. No status id is set here and no IN_REPLY row is added;
        /// _in_reply_to_status_id keeps whatever value it already had.
        /// </summary>
        public void SetReplyToUser(TwitterUser to_user)
        {
            // レスポンスの設定
            txSend.Text = string.Format("@{0} ", to_user.ScreenName);
            this.lbTitle.Text = string.Format(Language.GetString("Update", "REPLY_TO_"), to_user.ScreenName);
            mnSend.Text = Language.GetString("Update", "REPLY");
            _in_reply_to_text = "";

            this.txSend.SelectionStart = this.txSend.Text.Length;
            _signature = false;
            _mode = UpdateMode.Reply;
        }

        /// <summary>
        /// _to_user is the recipient that TwitterUpdate trims and passes to direct_messages_new.
        /// The "To:" line is stored as _in_reply_to_text, so it goes into the backup as reply_to.
        /// </summary>
        public void SetDirect(TwitterUser to_user)
        {
            // レスポンスの設定
            TwitterUser user = to_user;
            this.txSend.Text = "";
            _to_user = user.ScreenName;
            this.lbTitle.Text = string.Format(Language.GetString("Update", "REPLY_TO_"), _to_user);
            mnSend.Text = Language.GetString("Update", "REPLY");
            _in_reply_to_text = "To: " + _to_user;
            ListBoxExRowText row = new ListBoxExRowText("", _in_reply_to_text);
            row.Id = "IN_REPLY";
            row.BorderBottom = true;
            lsMore.Items.Insert(0, row);

            _signature = false;
            _mode = UpdateMode.Direct;
        }

        /// <summary>
        /// Quote retweet: Conf.RTFormat gets the screen name as {0} and the status text as {1}; the
        /// text box becomes editable text with no reply id.
        /// </summary>
        public void SetRT(TwitterStatus to_status)
        {
            this.lbTitle.Text = Language.GetString("Update", "RT");
            mnSend.Text = Language.GetString("Update", "SEND");
            // Doubled ampersands in the status text are collapsed to one before formatting.
            this.txSend.Text = string.Format(Conf.RTFormat, to_status.User.ScreenName, to_status.Text.Replace("&&", "&"));

            _signature = false;
            _mode = UpdateMode.RT;
        }

        public void SetRTToResult(SearchResult to_status)
        {
            this.lbTitle.Text = Language.GetString("Update", "RT");
            mnSend.Text = Language.GetString("Update", "SEND");
            this.txSend.Text = string.Format(Conf.RTFormat, to_status.screen_name, to_status.title.Replace("&&", "&"));

            _signature = false;
            _mode = UpdateMode.RT;
        }

        /// <summary>
        /// Resets the form for a plain tweet. List rows, geotag values and _cancel keep their
        /// values.
        /// </summary>
        public void FormInit()
        {
            _in_reply_to_status_id = "";
            _to_user = "";
            this.lbTitle.Text = Language.GetString("Word", "WHATS_HAPPENING");
            mnSend.Text = Language.GetString("Update", "SEND");
            _in_reply_to_text = "";

            _signature = true;
            this.txSend.Text = "";

            _mode = UpdateMode.Normal;
        }

        /// <summary>
        /// Closing does the sending; this flag is what tells FormUpdate_Closing to post rather than
        /// only save a backup.
        /// </summary>
        private void mnSend_Click(object sender, EventArgs e)
        {
            this._sending = true;
            this.Close();
        }

        /// <summary>
        /// With _cancel set, FormUpdate_Closing returns before writing a backup, so any older
        /// backup file stays on disk.
        /// </summary>
        private void mnCancel_Click(object sender, EventArgs e)
        {
            this._cancel = true;
            this.Close();
        }

        /// <summary>
        /// Any close without Cancel writes the backup first. Only a close started by Send posts
        /// anything. Setting e.Cancel keeps the form open so the user can retry.
        /// </summary>
        private void FormUpdate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string text = txSend.Text;
            bool tweetedByFrother = false;

            // The account is taken from the combo text before the cancel check, so the lookup runs
            // even when cancelling.
            Account account = Conf.Accounts[cbAccount.Text];

            if (ipSIP.Enabled)
            {
                ipSIP.Enabled = false;
            }
            if (_cancel)
            {
                return;
            }

            // 送信する前に、送信処理がタイムアウトした場合のことを考えて
            // 送信するメッセージのみをバックアップとして記録しておく。
            XmlTextWriter writer = new XmlTextWriter(_sendBackupFile, new System.Text.UTF8Encoding());
            // The backup is written before any network call, so a send that hangs or times out
            // still leaves the draft for FormUpdate_Load to offer.
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartElement("send");
            // Reply fields are written only when non-empty, matching the IsNullOrEmpty checks
            // FormUpdate_Load uses when restoring.
            if (!string.IsNullOrEmpty(_in_reply_to_status_id))
            {
                writer.WriteElementString("in_reply_to_status_id", _in_reply_to_status_id);
            }
            if (!string.IsNullOrEmpty(_in_reply_to_text))
            {
                writer.WriteElementString("reply_to", _in_reply_to_text);
            }
            writer.WriteElementString("message", text);
            writer.WriteElementString("LastUpdate", DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            writer.WriteEndElement();
            writer.Close();

            // 送信処理
            if (_sending)
            {
                // These parameters go only to pictureShare.Upload; TwitterUpdate builds its own
                // Status object.
                Dictionary<string, string> additionalParams = new Dictionary<string, string>();
                // Added before the truncation below, so the upload parameters carry the full,
                // untruncated text.
                additionalParams.Add("status", text);
                if (!string.IsNullOrEmpty(_in_reply_to_status_id))
                {
                    additionalParams.Add("in_reply_to_status_id", _in_reply_to_status_id);
                }
                if (_addGeoTagging)
                {
                    additionalParams.Add("lat", _geoLat.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    additionalParams.Add("long", _geoLong.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                // Longer text is cut silently; for example, 150 characters become the first 140.
                if (text.Length > 140)
                {
                    text = text.Substring(0, 140);
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                List<string> imageFiles = new List<string>();
                List<string> imageUrls = new List<string>();

                // IMAGE_FILE rows that point to an existing file are uploaded. Rows whose File
                // starts with "http" were replaced by URLs in an earlier attempt, so they are
                // collected in imageUrls and not uploaded again.
                for (int i = 0; i < lsMore.Items.Count; i++)
                {
                    if (lsMore.Items[i].Id == "IMAGE_FILE")
                    {
                        ListBoxExRowImage row = (ListBoxExRowImage)lsMore.Items[i];
                        string filePath = row.File;

                        if (File.Exists(filePath))
                        {
                            imageFiles.Add(filePath);
                        }
                        else if (filePath.StartsWith("http"))
                        {
                            imageUrls.Add(filePath);
                        }
                    }
                }

                // local file のみ
                if (imageFiles.Count > 0)
                {
                    // Chosen from Conf.PhotoService; a service not listed keeps the base
                    // PictureShare instance.
                    PictureShare pictureShare = new PictureShare();
                    switch (Conf.PhotoService)
                    {
                        case PictureShareService.Twitpic:
                            pictureShare = new PictureShareTwitpic();
                            break;
                        case PictureShareService.Plixi:
                            pictureShare = new PictureSharePlixi();
                            break;
                        case PictureShareService.YFrog:
                            pictureShare = new PictureShareYFrog();
                            break;
                        case PictureShareService.Twitter:
                            pictureShare = new PictureShareTwitter();
                            break;
                    }
                    pictureShare.Status = text;
                    if (!string.IsNullOrEmpty(_in_reply_to_status_id))
                    {
                        pictureShare.InReplyToStatusId = _in_reply_to_status_id;
                    }
                    if (_addGeoTagging)
                    {
                        pictureShare.GeoLat = _geoLat.ToString();
                        pictureShare.GeoLong = _geoLong.ToString();
                    }
                    // The result maps each uploaded local path to its URL; a null result skips the
                    // URL step below.
                    Dictionary<string, string> upload = pictureShare.Upload(imageFiles, additionalParams, account.access_token, account.access_token_secret);
                    if (upload != null)
                    {
                        // 上げた画像の URL を本文に追加しておく。
                        for (int i = 0; i < lsMore.Items.Count; i++)
                        {
                            if (lsMore.Items[i].Id == "IMAGE_FILE")
                            {
                                ListBoxExRowImage row = (ListBoxExRowImage)lsMore.Items[i];
                                string filePath = row.File;
                                if (upload.ContainsKey(filePath))
                                {
                                    string url = upload[filePath];
                                    row.File = url;
                                    row.Text = url;
                                    text += " " + url; // 共通部分に追加しておく
                                }
                            }
                        }
                        // Written back so the user sees the added URLs if the form stays open.
                        txSend.Text = text;

                        // Fewer URLs than files means at least one upload failed. The form stays
                        // open and the backup is kept, since this return comes before the delete.
                        if (imageFiles.Count > upload.Count)
                        {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            MessageBox.Show(Language.GetString("Update", "IMAGE_FILE_UPLOAD_FAILED"));

                            // キャンセルフラグを立てて、再度画面を表示しなおす
                            e.Cancel = true;
                            return;
                        }
                    }

                    // ちゃんとTweetできたかどうかだけ判断する
                    tweetedByFrother = pictureShare.Tweeted;
                }

                if (!tweetedByFrother)
                {
                    // 長さチェック
                    if (text.Length > 140 || e.Cancel)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        e.Cancel = true;
                        this._sending = false;
                        return;
                    }

                    // 空文字じゃなかったら Twitter に送信
                    if (!string.IsNullOrEmpty(text))
                    {
                        // The signature is added after the length check, so the final text can
                        // exceed 140; LastLengthOfInput already subtracts the signature length
                        // from the shown counter.
                        if (_signature && account.add_signature && _mode == UpdateMode.Normal)
                        {
                            text += account.signature;
                        }

                        TwitterUpdate(account, text);

                        // Twitter.ErrorMessage is read right after the call to tell whether this
                        // post failed.
                        if (!string.IsNullOrEmpty(Twitter.ErrorMessage))
                        {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            // つぶやきに失敗したようです。
                            MessageBox.Show(Language.GetString("Update", "FAILED_TWEET"));
                            // キャンセルフラグを立てて、再度画面を表示しなおす
                            e.Cancel = true;
                        }
                    }
                }

                // Runs on every path through the send branch that has no early return, including a
                // failed tweet and empty text; a later close writes a new backup anyway.
                File.Delete(_sendBackupFile);

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // Cleared so that closing the reopened form without Send only saves the backup.
            this._sending = false;
        }

        /// <summary>
        /// Twitter にメッセージを送信
        /// </summary>
        /// <param name="account"></param>
        /// <param name="message"></param>
        private void TwitterUpdate(Account account, string message)
        {
            // Direct mode sends a direct message and ignores the reply id and geotag.
            if (_mode == UpdateMode.Direct)
            {
                Twitter.direct_messages_new(message, this._to_user.Trim(), account);
            }
            else
            {
                Status param = new Status();
                param.status = message;
                if (!string.IsNullOrEmpty(_in_reply_to_status_id))
                {
                    try
                    {
                        // An id that does not parse as a long is skipped, and the status goes out
                        // without threading.
                        param.in_reply_to_status_id = long.Parse(_in_reply_to_status_id);
                    }
                    catch
                    {
                    }
                }
                if (_addGeoTagging)
                {
                    param.geo_enable = true;
                    param.geo_lat = _geoLat;
                    param.geo_long = _geoLong;
                }
                Twitter.status_update(account, param);
            }
        }

        /// <summary>
        /// Updates the remaining-character label on every edit; with no account text the plain
        /// limit 140 is shown.
        /// </summary>
        private void txSend_TextChanged(object sender, EventArgs e)
        {
            //残り文字数の表示
            if (!string.IsNullOrEmpty(this.cbAccount.Text))
            {
                LastLengthOfInput();
            }
            else
            {
                this.lbLength.Text = "140";
            }
        }

        /// <summary>
        /// クリップボードを利用して文字列を挿入する。
        /// （.NET Compact Framework では、
        ///  テキスト文字列の一部を置き換えるメソッドは用意されていない）
        /// </summary>
        /// <param name="str"></param>
        private void EditReplace(string str)
        {
            // Saves the clipboard, puts str on it, and pastes it into txSend at the caret with
            // WM_PASTE. It then puts the old clipboard contents back. The text control is changed
            // in place, so TextChanged fires and the counter updates.
            IDataObject prevClipboardObject = Clipboard.GetDataObject();
            Clipboard.SetDataObject(str);
            Message msg = Message.Create((IntPtr)txSend.Handle,
                                         WM_PASTE, IntPtr.Zero, IntPtr.Zero);
            MessageWindow.SendMessage(ref msg);
            try
            {
                // If the old clipboard object cannot be restored, the clipboard is cleared to an
                // empty string.
                Clipboard.SetDataObject(prevClipboardObject);
            }
            catch
            {
                // Clipbord の状態が不正などで正しく復元できなかった場合は、
                // クリアしておく。
                Clipboard.SetDataObject("");
            }
        }

        #region 切り取り・コピー・貼り付け

        /// <summary>
        /// Cut, copy and paste act on txSend's own selection through its window messages.
        /// </summary>
        private void miCut_Click(object sender, EventArgs e)
        {
            int wmCommand = WM_CUT;
            Message msg = Message.Create((IntPtr)txSend.Handle,
                                         wmCommand, IntPtr.Zero, IntPtr.Zero);
            MessageWindow.SendMessage(ref msg);
        }

        private void miCopy_Click(object sender, EventArgs e)
        {
            int wmCommand = WM_COPY;
            Message msg = Message.Create((IntPtr)txSend.Handle,
                                         wmCommand, IntPtr.Zero, IntPtr.Zero);
            MessageWindow.SendMessage(ref msg);
        }

        private void miPaste_Click(object sender, EventArgs e)
        {
            int wmCommand = WM_PASTE;
            Message msg = Message.Create((IntPtr)txSend.Handle,
                                         wmCommand, IntPtr.Zero, IntPtr.Zero);
            MessageWindow.SendMessage(ref msg);
        }

        #endregion


        private void cbAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            LastLengthOfInput();
        }


        /// <summary>
        /// Shows 140 minus the text length minus the signature length when both _signature and the
        /// account's add_signature are set. For example, 100 characters with a 12-character
        /// signature give 28. The value can go negative.
        /// </summary>
        private void LastLengthOfInput()
        {
            if (cbAccount.SelectedIndex != -1)
            {
                //残り文字数の表示
                this.lbLength.Text = (140 - this.txSend.Text.Length -
                    ((this._signature && Conf.Accounts[this.cbAccount.Text].add_signature) ? Conf.Accounts[this.cbAccount.Text].signature.Length : 0)).ToString();
            }
        }

        /// <summary>
        /// Runs the action for the clicked row by its Id; most cases reset SelectedIndex to -1
        /// afterwards.
        /// </summary>
        private void lsMore_Click(object sender, EventArgs e)
        {
            ListBoxEx list = (ListBoxEx)sender;
            int index = list.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            ListBoxExRow row = list.Items[index];
            switch (row.Id)
            {
                case "IN_REPLY":
                    if (MessageBox.Show(Language.GetString("Update", "REMOVE_IN_REPLY_TO_STATUS_ID"),
                        "Frother", MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        // Removes threading only: the status id is cleared, but _in_reply_to_text
                        // and the mode stay, so the backup still stores the reply line.
                        lsMore.Items.RemoveAt(index);
                        _in_reply_to_status_id = "";
                        lsMore.SelectedIndex = -1;
                    }
                    break;
                case "IMAGE_FILE":
                    if (MessageBox.Show(Language.GetString("Update", "REMOVE_IMAGE_FILE"),
                        "Frother", MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        // The image is dropped from the next upload; _signature stays false.
                        lsMore.Items.RemoveAt(index);
                        lsMore.SelectedIndex = -1;
                    }
                    break;
                case "IMAGE":
                    using (SelectPictureDialog pictureDialog = new SelectPictureDialog())
                    {
                        // The picker opens with camera access turned off; the separate CAMERA row
                        // starts the camera instead.
                        pictureDialog.CameraAccess = false; //trueにするとカメラ起動できる
                        pictureDialog.Owner = this.Owner;
                        if (pictureDialog.ShowDialog() == DialogResult.OK)
                        {
                            if (File.Exists(pictureDialog.FileName))
                            {
                                _picture = pictureDialog.FileName;
                                ListBoxExRowImage imageRow = new ListBoxExRowImage("", _picture, true);
                                imageRow.Id = "IMAGE_FILE";
                                imageRow.BorderBottom = true;
                                lsMore.Items.Insert(0, imageRow);
                                // Attaching an image turns off the signature, and the counter is
                                // refreshed to match.
                                _signature = false;
                                LastLengthOfInput();
                            }
                        }
                        Activate();
                    }
                    lsMore.SelectedIndex = -1;
                    break;
                case "CAMERA":
                    using (CameraCaptureDialog camera = new CameraCaptureDialog())
                    {
                        if (camera.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            _picture = camera.FileName;
                            // The camera result is checked for an empty name only, not for the
                            // file existing; FormUpdate_Closing uploads only rows whose file
                            // exists.
                            if (!string.IsNullOrEmpty(_picture))
                            {
                                ListBoxExRowImage imageRow = new ListBoxExRowImage("", _picture, true);
                                imageRow.Id = "IMAGE_FILE";
                                imageRow.BorderBottom = true;
                                lsMore.Items.Insert(0, imageRow);
                                _signature = false;
                                LastLengthOfInput();
                            }
                        }
                        Activate();
                    }
                    lsMore.SelectedIndex = -1;
                    break;
                case "GPS":
                    // FormGps is a shared instance, so Reset clears the previous result before it
                    // is shown again.
                    FormFrother.FormGps.Reset();
                    FormFrother.FormGps.ShowDialog();
                    Activate();
                    if (!FormFrother.FormGps.Cancel)
                    {
                        string val = FormFrother.FormGps.Value;
                        // A Value starting with "AddGeoTagging" means attach coordinates; any
                        // other value is inserted into the text at the caret.
                        if (val.StartsWith("AddGeoTagging"))
                        {
                            _addGeoTagging = true;
                            _geoLat = FormFrother.FormGps.GeoLat;
                            _geoLong = FormFrother.FormGps.GeoLong;
                            // Each confirmed geotag adds a row and overwrites the stored
                            // coordinates.
                            ListBoxExRowText textRow = new ListBoxExRowText("Geo-tag",  string.Format("{0}, {1}", _geoLat, _geoLong));
                            textRow.Id = "GEOTAG";
                            textRow.BorderBottom = true;
                            lsMore.Items.Insert(0, textRow);
                        }
                        else
                        {
                            EditReplace(val);
                        }
                    }
                    lsMore.SelectedIndex = -1;
                    break;
                case "GEOTAG":
                    if (MessageBox.Show(Language.GetString("Update", "REMOVE_GEOTAG"),
                        "Frother", MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        lsMore.Items.RemoveAt(index);
                        lsMore.SelectedIndex = -1;
                        // Only the flag is cleared; the old latitude and longitude stay but are
                        // not sent while the flag is false.
                        _addGeoTagging = false;
                    }
                    break;
                case "SHORTEN_URL":
                    Cursor.Current = Cursors.WaitCursor;

                    bool success = false;
                    List<string> urlList = new List<string>();
                    StringBuilder pattern = new StringBuilder();
                    pattern.Append("(");
                    // The urllink group matches an http, https, ftp or news scheme followed by
                    // "://" and a run of URL characters; whitespace and other characters end the
                    // match.
                    pattern.Append(@"(?<urllink>((?<url>https?|ftp|news)(:\/\/[-_.!~'()a-zA-Z0-9;\/?:\@&=+\$,%#]+)))");
                    pattern.Append(")");
                    Regex r = new Regex(pattern.ToString());
                    string rest = txSend.Text;
                    while (true)
                    {
                        System.Text.RegularExpressions.Match m = r.Match(rest);
                        if (!m.Success) break;
                        if (!string.IsNullOrEmpty(m.Groups["urllink"].Value))
                        {
                            if (!urlList.Contains(m.Groups["urllink"].Value))
                            {
                                urlList.Add(m.Groups["urllink"].Value);
                            }
                            // Cuts the text after the match so the next pass finds the following
                            // URL; the list keeps each distinct URL once.
                            rest = rest.Substring(m.Groups["urllink"].Index + m.Groups["urllink"].Length);
                        }
                    }

                    // Each link is then replaced everywhere it appears in the text, in descending
                    // order, so a link comes before a shorter one that it starts with.
                    urlList.Sort();
                    urlList.Reverse();

                    // 順番に短縮URLに変換し、置き換えを行います。
                    ShortenUrl shortenUrl;
                    // Chosen from Conf.ShortenService; any other value uses the base ShortenUrl.
                    switch (Conf.ShortenService)
                    {
                        case ShortenUrlService.BitLy:
                            shortenUrl = new ShortenUrlBitLy();
                            break;
                        case ShortenUrlService.GooGl:
                            shortenUrl = new ShortenUrlGooGl();
                            break;
                        default:
                            shortenUrl = new ShortenUrl();
                            break;
                    }
                    foreach (string tempUrl in urlList)
                    {
                        string shortUrl = shortenUrl.GetShortenUrl(tempUrl);
                        // A URL that fails to shorten is left unchanged. The NOT_SHORT message
                        // appears only when nothing was shortened, which includes text with no
                        // URL.
                        if (!string.IsNullOrEmpty(shortUrl))
                        {
                            txSend.Text = txSend.Text.Replace(tempUrl, shortUrl);
                            success = true;
                        }
                    }
                    if (!success)
                    {
                        MessageBox.Show(Language.GetString("Update", "NOT_SHORT"));
                    }
                    Cursor.Current = Cursors.Default;
                    lsMore.SelectedIndex = -1;
                    break;
                // Lists each distinct screen name found in the Twitter.Users cache, sorted and
                // prefixed with "@". The chosen name is inserted at the caret.
                case "INS_USER":
                    using (FormItemSelect dialog = new FormItemSelect())
                    {
                        dialog.ClearItems();
                        List<string> screenNames = new List<string>();
                        foreach (long userid in Twitter.Users.Keys)
                        {
                            string screenName = Twitter.Users[userid].ScreenName;
                            if (!screenNames.Contains(screenName))
                            {
                                screenNames.Add(screenName);
                            }
                        }
                        screenNames.Sort();
                        foreach (string name in screenNames)
                        {
                            dialog.AddItem(string.Format("@{0}", name));
                        }
                        dialog.ShowDialog();
                        if (!dialog.Cancel)
                        {
                            EditReplace(dialog.SelectedItem);
                        }
                        dialog.Dispose();
                        Activate();
                    }
                    lsMore.SelectedIndex = -1;
                    break;
                case "INS_TAG":
                    using (FormItemSelect dialog = new FormItemSelect())
                    {
                        dialog.ClearItems();
                        // Conf.Tags is split on commas with no trimming, so spaces around a tag
                        // are kept.
                        string[] tags = Conf.Tags.Split(',');
                        foreach (string tag in tags)
                        {
                            dialog.AddItem(tag);
                        }
                        dialog.ShowDialog();
                        if (!dialog.Cancel)
                        {
                            EditReplace(dialog.SelectedItem);
                        }
                        dialog.Dispose();
                        Activate();
                    }
                    lsMore.SelectedIndex = -1;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the menu and label texts and the placeholder text set here are replaced
        /// or cleared by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnSend = new System.Windows.Forms.MenuItem();
            this.mnCancel = new System.Windows.Forms.MenuItem();
            this.txSend = new System.Windows.Forms.TextBox();
            this.cmEdit = new System.Windows.Forms.ContextMenu();
            this.miCut = new System.Windows.Forms.MenuItem();
            this.miCopy = new System.Windows.Forms.MenuItem();
            this.miPaste = new System.Windows.Forms.MenuItem();
            this.lbLength = new System.Windows.Forms.Label();
            this.plMain = new System.Windows.Forms.Panel();
            this.cbAccount = new System.Windows.Forms.ComboBoxTouch();
            this.lsMore = new System.Windows.Forms.ListBoxEx();
            this.lbTitle = new System.Windows.Forms.Label();
            this.ipSIP = new Microsoft.WindowsCE.Forms.InputPanel();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnSend);
            this.mainMenu1.MenuItems.Add(this.mnCancel);
            // 
            // mnSend
            // 
            this.mnSend.Text = "送信";
            this.mnSend.Click += new System.EventHandler(this.mnSend_Click);
            // 
            // mnCancel
            // 
            this.mnCancel.Text = "キャンセル";
            this.mnCancel.Click += new System.EventHandler(this.mnCancel_Click);
            // 
            // txSend
            // 
            this.txSend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txSend.ContextMenu = this.cmEdit;
            this.txSend.Location = new System.Drawing.Point(3, 33);
            this.txSend.Multiline = true;
            this.txSend.Name = "txSend";
            this.txSend.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txSend.Size = new System.Drawing.Size(234, 52);
            this.txSend.TabIndex = 1;
            this.txSend.Text = "Message data data data data data data data data data data data data data data data data data data data data";
            this.txSend.TextChanged += new System.EventHandler(this.txSend_TextChanged);
            // 
            // cmEdit
            // 
            this.cmEdit.MenuItems.Add(this.miCut);
            this.cmEdit.MenuItems.Add(this.miCopy);
            this.cmEdit.MenuItems.Add(this.miPaste);
            // 
            // miCut
            // 
            this.miCut.Text = "切り取り";
            this.miCut.Click += new System.EventHandler(this.miCut_Click);
            // 
            // miCopy
            // 
            this.miCopy.Text = "コピー";
            this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
            // 
            // miPaste
            // 
            this.miPaste.Text = "貼り付け";
            this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
            // 
            // lbLength
            // 
            this.lbLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbLength.Location = new System.Drawing.Point(206, 15);
            this.lbLength.Name = "lbLength";
            this.lbLength.Size = new System.Drawing.Size(31, 16);
            this.lbLength.Text = "140";
            this.lbLength.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // plMain
            // 
            this.plMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plMain.AutoScroll = true;
            this.plMain.Controls.Add(this.cbAccount);
            this.plMain.Controls.Add(this.lsMore);
            this.plMain.Controls.Add(this.lbTitle);
            this.plMain.Controls.Add(this.lbLength);
            this.plMain.Controls.Add(this.txSend);
            this.plMain.Location = new System.Drawing.Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(240, 268);
            // 
            // cbAccount
            // 
            this.cbAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAccount.Location = new System.Drawing.Point(124, 3);
            this.cbAccount.Name = "cbAccount";
            this.cbAccount.Size = new System.Drawing.Size(91, 28);
            this.cbAccount.TabIndex = 23;
            this.cbAccount.Text = "comboBoxTouch1";
            this.cbAccount.SelectedIndexChanged += new System.EventHandler(this.cbAccount_SelectedIndexChanged);
            // 
            // lsMore
            // 
            this.lsMore.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsMore.LineColor = System.Drawing.Color.Gray;
            this.lsMore.Location = new System.Drawing.Point(0, 91);
            this.lsMore.Name = "lsMore";
            this.lsMore.Size = new System.Drawing.Size(240, 177);
            this.lsMore.TabIndex = 18;
            this.lsMore.Text = "listBoxEx1";
            this.lsMore.Click += new System.EventHandler(this.lsMore_Click);
            // 
            // lbTitle
            // 
            this.lbTitle.Location = new System.Drawing.Point(3, 9);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(130, 16);
            this.lbTitle.Text = "いまどうしてる？";
            // 
            // FormUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.plMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormUpdate";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormUpdate_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormUpdate_Closing);
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
