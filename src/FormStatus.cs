/*
 * Shows one tweet in a modal form: the author's icon and names at the top, and below them a list
 * of rows for the post body, each link, mention, list or hashtag found in it, the geotag, the
 * reply parent, the client, profile fields and counters. Callers fill the form with SetStatus or
 * GetStatus before ShowDialog, and both end in SetDisplay, which unwraps a retweet, builds the
 * rows and enables menu commands. The Load handler then localizes menu text, applies theme colors
 * and builds regexLinks. Tapping a row passes its link string to openLinkPage, which matches it
 * against regexLinks and opens the matching form, picture viewer or browser, while in-reply rows
 * fetch the parent tweet and insert it in place. Icons load on worker threads and reach controls
 * only through Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using dive;
using System.Threading;
using System.Collections.Generic;

namespace dive
{
	public partial class FormStatus : Form
	{
		/// <summary>
		/// The status whose text and rows are shown; after SetDisplay unwraps a retweet, it is the
		/// retweeted status rather than the wrapper.
		/// </summary>
		private TwitterStatus _status;
		/// <summary>
		/// The user shown in the header and profile rows; SetDisplay replaces it with the retweeted
		/// author when the status is a retweet.
		/// </summary>
		private TwitterUser _user;
		/// <summary>
		/// Set only when the displayed status was a retweet, and holds the wrapper; Undo Retweet
		/// deletes this wrapper's Id.
		/// </summary>
		private TwitterStatus _originalStatus;
		/// <summary>
		/// Built in FormStatus_Load and used only by openLinkPage, so row taps depend on Load
		/// having run, which ShowDialog ensures.
		/// </summary>
		private Regex regexLinks;
		/// <summary>
		/// Statuses fetched by tapping in-reply rows; it is created in Load and appended to in
		/// lsStatus_Click.
		/// </summary>
		private List<TwitterStatus> _statuses;

		public FormStatus()
		{
			InitializeComponent();
			// The handle exists once the form is built, as on the device, so the icon thread's
			// Invoke can run before ShowDialog.
			CreateHandle();
		}

		/// <summary>
		/// Disposes the designer container when disposing is true, then lets the base Form release
		/// the rest.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the menus, the header controls and the ListBoxEx. The designer menu texts here
		/// are replaced by localized strings in FormStatus_Load, and cmLink's single item is
		/// rebuilt on every Popup.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnTwitter = new System.Windows.Forms.MenuItem();
			this.miRetweet = new System.Windows.Forms.MenuItem();
			this.miUndoRetweet = new System.Windows.Forms.MenuItem();
			this.mnRT = new System.Windows.Forms.MenuItem();
			this.mnFavorite = new System.Windows.Forms.MenuItem();
			this.mnDestroy = new System.Windows.Forms.MenuItem();
			this.mnSplit1 = new System.Windows.Forms.MenuItem();
			this.mnReply = new System.Windows.Forms.MenuItem();
			this.mnDM = new System.Windows.Forms.MenuItem();
			this.mnSplit2 = new System.Windows.Forms.MenuItem();
            this.mnAddFollow = new System.Windows.Forms.MenuItem();
            this.mnDelFollow = new System.Windows.Forms.MenuItem();
            this.mnUserInfo = new System.Windows.Forms.MenuItem();
            this.miGetIcon = new System.Windows.Forms.MenuItem();
            this.miTweetURLCopyToClipboard = new System.Windows.Forms.MenuItem();
			this.mnSplit3 = new System.Windows.Forms.MenuItem();
            this.mnAddBookmarkUser = new System.Windows.Forms.MenuItem();
			this.mnAddBookmark = new System.Windows.Forms.MenuItem();
			this.mnClose = new System.Windows.Forms.MenuItem();
			this.pbImage = new System.Windows.Forms.PictureBox();
			this.plMain = new System.Windows.Forms.Panel();
			this.lsStatus = new System.Windows.Forms.ListBoxEx();
			this.cmLink = new System.Windows.Forms.ContextMenu();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.lbScreenName = new System.Windows.Forms.Label();
			this.lbFullName = new System.Windows.Forms.Label();
            this.miAddToList = new System.Windows.Forms.MenuItem();
			this.plMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnTwitter);
			this.mainMenu1.MenuItems.Add(this.mnClose);
			// 
			// mnTwitter
			// 
			this.mnTwitter.MenuItems.Add(this.miRetweet);
            this.mnTwitter.MenuItems.Add(this.miUndoRetweet);
			this.mnTwitter.MenuItems.Add(this.mnRT);
			this.mnTwitter.MenuItems.Add(this.mnFavorite);
			this.mnTwitter.MenuItems.Add(this.mnDestroy);
			this.mnTwitter.MenuItems.Add(this.mnSplit1);
			this.mnTwitter.MenuItems.Add(this.mnReply);
			this.mnTwitter.MenuItems.Add(this.mnDM);
			this.mnTwitter.MenuItems.Add(this.mnSplit2);
            this.mnTwitter.MenuItems.Add(this.mnAddFollow);
            this.mnTwitter.MenuItems.Add(this.mnDelFollow);
            this.mnTwitter.MenuItems.Add(this.miAddToList);
            this.mnTwitter.MenuItems.Add(this.mnUserInfo);
            this.mnTwitter.MenuItems.Add(this.miGetIcon);
			this.mnTwitter.MenuItems.Add(this.miTweetURLCopyToClipboard);
			this.mnTwitter.MenuItems.Add(this.mnSplit3);
            this.mnTwitter.MenuItems.Add(this.mnAddBookmarkUser);
			this.mnTwitter.MenuItems.Add(this.mnAddBookmark);
			this.mnTwitter.Text = "Twitter";
			// 
			// miRetweet
			// 
			this.miRetweet.Text = "Retweet";
			this.miRetweet.Click += new System.EventHandler(this.miRetweet_Click);
			// 
            // miUndoRetweet
            // 
            this.miUndoRetweet.Text = "Undo Retweet";
            this.miUndoRetweet.Click += new System.EventHandler(this.miUndoRetweet_Click);
            //
			// mnRT
			// 
			this.mnRT.Text = "RT";
			this.mnRT.Click += new System.EventHandler(this.mnRT_Click);
			// 
			// mnFavorite
			// 
			this.mnFavorite.Text = "お気に入り";
			this.mnFavorite.Click += new System.EventHandler(this.mnFavorite_Click);
			// 
			// mnDestroy
			// 
			this.mnDestroy.Text = "削除";
			this.mnDestroy.Click += new System.EventHandler(this.mnDestroy_Click);
			// 
			// mnSplit1
			// 
			this.mnSplit1.Text = "-";
			// 
			// mnReply
			// 
			this.mnReply.Text = "返信";
			this.mnReply.Click += new System.EventHandler(this.mnReply_Click);
			// 
			// mnDM
			// 
			this.mnDM.Text = "DM";
			this.mnDM.Click += new System.EventHandler(this.mnDM_Click);
			// 
			// mnSplit2
			// 
			this.mnSplit2.Text = "-";
			// 
            // mnAddFollow
            // 
            this.mnAddFollow.Text = "フォローする";
            this.mnAddFollow.Click += new System.EventHandler(this.mnAddFollow_Click);
            // 
            // mnDelFollow
            // 
            this.mnDelFollow.Text = "フォロー解除";
            this.mnDelFollow.Click += new System.EventHandler(this.mnDelFollow_Click);
            // 
			// mnUserInfo
			// 
			this.mnUserInfo.Text = "プロフィールを見る";
			this.mnUserInfo.Click += new System.EventHandler(this.mnUserInfo_Click);
			// 
            // miGetIcon
            // 
            this.miGetIcon.Text = "アイコンの更新";
            this.miGetIcon.Click += new System.EventHandler(this.miGetIcon_Click);
            // 
			// miTweetURLCopyToClipboard
			// 
			this.miTweetURLCopyToClipboard.Text = "ツイートのURLをクリップボードにコピー";
			this.miTweetURLCopyToClipboard.Click += new System.EventHandler(this.miTweetURLCopyToClipboard_Click);
			// 
			// mnSplit3
			// 
			this.mnSplit3.Text = "-";
			// 
            // mnAddBookmarkUser
            // 
            this.mnAddBookmarkUser.Text = "ユーザーをブックマークする";
            this.mnAddBookmarkUser.Click += new System.EventHandler(this.mnAddBookmarkUser_Click);
			// 
			// mnAddBookmark
			// 
			this.mnAddBookmark.Text = "ツイートをブックマークする";
			this.mnAddBookmark.Click += new System.EventHandler(this.mnAddBookmark_Click);
			// 
			// mnClose
			// 
			this.mnClose.Text = "閉じる";
			this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
			// 
			// pbImage
			// 
			this.pbImage.Location = new System.Drawing.Point(6, 6);
			this.pbImage.Name = "pbImage";
			this.pbImage.Size = new System.Drawing.Size(96, 96);
			this.pbImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbImage.Click += new System.EventHandler(this.pbImage_Click);
			// 
			// plMain
			// 
			this.plMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.plMain.AutoScroll = true;
			this.plMain.Controls.Add(this.lsStatus);
			this.plMain.Controls.Add(this.pbImage);
			this.plMain.Controls.Add(this.lbScreenName);
			this.plMain.Controls.Add(this.lbFullName);
			this.plMain.Location = new System.Drawing.Point(0, 0);
			this.plMain.Name = "plMain";
			this.plMain.Size = new System.Drawing.Size(480, 536);
			// 
			// lsStatus
			// 
			this.lsStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lsStatus.ContextMenu = this.cmLink;
			this.lsStatus.InertiaScroll = true;
			this.lsStatus.Location = new System.Drawing.Point(0, 108);
			this.lsStatus.Name = "lsStatus";
			this.lsStatus.Size = new System.Drawing.Size(480, 428);
			this.lsStatus.TabIndex = 23;
			this.lsStatus.Text = "listBoxEx1";
			this.lsStatus.Click += new System.EventHandler(this.lsStatus_Click);
			// 
			// cmLink
			// 
			this.cmLink.MenuItems.Add(this.miCopy);
			this.cmLink.Popup += new System.EventHandler(this.StatusPopupMenu_Click);
			// 
			// miCopy
			// 
			this.miCopy.Text = "";
			// 
			// lbScreenName
			// 
			this.lbScreenName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lbScreenName.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.lbScreenName.Location = new System.Drawing.Point(114, 6);
			this.lbScreenName.Name = "lbScreenName";
			this.lbScreenName.Size = new System.Drawing.Size(366, 60);
			this.lbScreenName.Text = "screen_name";
			// 
			// lbFullName
			// 
			this.lbFullName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lbFullName.Location = new System.Drawing.Point(114, 66);
			this.lbFullName.Name = "lbFullName";
			this.lbFullName.Size = new System.Drawing.Size(366, 36);
			this.lbFullName.Text = "name";
			// 
            // miAddToList
            // 
            this.miAddToList.Text = "Add to list";
            this.miAddToList.Click += new System.EventHandler(this.miAddToList_Click);
            // 
			// FormStatus
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 536);
			this.Controls.Add(this.plMain);
			this.Location = new System.Drawing.Point(0, 52);
			this.Menu = this.mainMenu1;
			this.Name = "FormStatus";
			this.Text = "Frother";
			this.Load += new System.EventHandler(this.FormStatus_Load);
			this.plMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Runs when ShowDialog first shows the form, which is after SetStatus or GetStatus have
		/// filled the rows, so it only changes text, colors and the link regex.
		/// </summary>
		private void FormStatus_Load(object sender, System.EventArgs e)
		{
			mnTwitter.Text = Language.GetString( "Word", "TWITTER" );
			miRetweet.Text = Language.GetString( "Word", "RETWEET" );
            miUndoRetweet.Text = Language.GetString("Word", "UNDORETWEET");
			mnRT.Text = Language.GetString( "Word", "RT" );
			mnFavorite.Text = Language.GetString( "Word", "FAVORITES" );
			mnDestroy.Text = Language.GetString( "Word", "DESTROY" );
			mnReply.Text = Language.GetString( "Word", "REPLY" );
			mnDM.Text = Language.GetString( "Word", "SEND_DM" );
			mnAddFollow.Text = Language.GetString( "Word", "ADD_FOLLOWING" );
			mnDelFollow.Text = Language.GetString( "Word", "DEL_FOLLOWING" );
            miAddToList.Text = Language.GetString("Word", "ADD_TO_LIST");
			mnUserInfo.Text = Language.GetString( "Word", "PROFILE" );
			miGetIcon.Text = Language.GetString( "Word", "LATEST_ICON" );
			miTweetURLCopyToClipboard.Text = Language.GetString("Status", "TWEET_URL_COPY_TO_CLIPBOARD");
			mnAddBookmark.Text = Language.GetString( "Word", "ADD_TWEET_TO_BOOKMARKS" );
            mnAddBookmarkUser.Text = Language.GetString("Word", "ADD_USER_TO_BOOKMARKS");
			mnClose.Text = Language.GetString( "Word", "CLOSE" );

			// Created here rather than in the constructor, so lsStatus_Click, which appends to it,
			// relies on Load having run first.
			_statuses = new List<TwitterStatus>();

            plMain.BackColor = Conf.CurrentTheme.BackgroundColor;
			lbScreenName.ForeColor = Conf.CurrentTheme.TextFontColor;
			lbFullName.ForeColor = Conf.CurrentTheme.TextFontColor;
			lsStatus.ForeColor = Conf.CurrentTheme.TextFontColor;
			lsStatus.BackColor = Conf.CurrentTheme.BackgroundColor;
			lsStatus.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
			lsStatus.LineColor = Conf.CurrentTheme.LineColor;
			lsStatus.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;

			// The outer "^(...)$" forces the whole row link to match a single alternative, and
			// alternatives are tried left to right, so earlier ones take priority. For example, a
			// twitter.com status URL matches "tweet" before the shorter "user", and a twitpic URL
			// matches "twitpic" before the catch-all "http". The fixed words friends, followers,
			// tweet, favorites, listed, lists and bio are the link values SetDisplay gives its
			// counter and bio rows.
			StringBuilder regstr = new StringBuilder();
			regstr.Append( "^(" );
			regstr.Append( "(?<friends>^friends$)" );
			regstr.Append( "|" );
			regstr.Append( "(?<followers>^followers$)" );
			regstr.Append( "|" );
			regstr.Append( "(?<tweets>^tweet$)" );
			regstr.Append( "|" );
			regstr.Append( "(?<favorites>^favorites$)" );
            regstr.Append("|");
            regstr.Append("(?<listed>^listed$)");
            regstr.Append("|");
			regstr.Append( "(?<lists>^lists$)" );
			regstr.Append( "|" );
			regstr.Append( "(?<bio>^bio$)" );
			regstr.Append( "|" );
            // Captures the screen name as user_id and the number as status_id, with an optional
            // "/#!" segment, so both hash-bang and plain status URLs open in a nested FormStatus.
            regstr.Append("(?<tweet>^https?://twitter.com(/#!)*/(?<user_id>[A-Za-z0-9_]+)/status(es)?/(?<status_id>\\d+))");
            regstr.Append("|");
            regstr.Append("(?<user>^https?://twitter.com(/#!)*/(?<user_id>[A-Za-z0-9_]+))");
            regstr.Append("|");
			regstr.Append( "(?<twitpic>^http://twitpic.com/\\w+)" );
			regstr.Append( "|" );
			regstr.Append("(?<tweetphoto>^http://tweetphoto.com/\\w+)");
			regstr.Append( "|" );
			regstr.Append("(?<plixi>^http://plixi.com/p/\\w+)");
			regstr.Append("|");
            regstr.Append("(?<lockerz>^http://lockerz.com/s/\\w+)");
            regstr.Append("|");
			regstr.Append("(?<yfrog>http://yfrog.(us|com)/\\w+)");
			regstr.Append("|");
            regstr.Append("(?<instagram>http://instagr.am/p/\\w+/)");
            regstr.Append("|");
			regstr.Append("(?<movapic>http://movapic.com/pic/\\w+)");
			regstr.Append( "|" );
			regstr.Append("(?<picplz>http://picplz.com/\\w+)");
			regstr.Append( "|" );
            regstr.Append("(?<flickr>http://flic.kr/p/\\w+$|^http://www.flickr.com/photos/\\w+)");
			regstr.Append("|");
			regstr.Append("(?<mobypicture>http://moby.to/\\w+)");
			regstr.Append("|");
			regstr.Append("(?<pic_im>http://pic.im/\\w+)");
			regstr.Append("|");
			regstr.Append("(?<ow_ly>http://ow.ly/i/\\w+)");
			regstr.Append("|");
            regstr.Append("(?<imgur>http://imgur.com/\\w+)");
			regstr.Append("|");
			regstr.Append("(?<fotolife>http://f.hatena.ne.jp/.+/\\w+)");
			regstr.Append("|");
            regstr.Append("(?<twitgoo>http://twitgoo.com/\\w+)");
            regstr.Append("|");
			regstr.Append("(?<twipple>http://p.twipple.jp/\\w+)");
			regstr.Append("|");
			regstr.Append("(?<imgly>http://img.ly/\\w+)");
            regstr.Append("|");
            regstr.Append("(?<photozou>http://photozou.jp/photo/show/\\w+/\\w+)");
			regstr.Append("|");
			// Any http URL whose whole text ends in jpg, png or gif, because of the outer "$", is
			// previewed as a plain image unless a named service above matched first.
			regstr.Append("(?<normal_image>http://.*\\.(jpg|png|gif))");
			regstr.Append("|");
			// Catch-all for any remaining http or https link, which openLinkPage opens in the
			// browser.
			regstr.Append("(?<http>^http.*)");
			regstr.Append("|");
			// "@name" opens a user timeline and "@owner/slug" opens a list timeline; openLinkPage
			// tells them apart by the slash.
			regstr.Append("(?<at_string>^@.*)");
			regstr.Append("|");
			regstr.Append("(?<hashtag>^#.*)");
			regstr.Append("|");
			// A geotag is two decimal numbers separated by a comma, latitude first, as Twitter.cs
			// writes it, e.g. "35.6,139.7".
			regstr.Append("(?<geotag>(?<lat>\\d+\\.\\d+|-\\d+\\.\\d+),(?<long>\\d+\\.\\d+|-\\d+\\.\\d+))");
			regstr.Append( ")$" );
			regexLinks = new Regex(regstr.ToString());
		}

		/// <summary>
		/// When user is null, the author falls back to the status's own User. SetDisplay then
		/// builds all rows at once, so this must be called only once per form.
		/// </summary>
		public void SetStatus( TwitterStatus status, TwitterUser user )
		{
            _status = status;
            if (user != null)
            {
                _user = user;
            }
            else
            {
                _user = _status.User;
            }

            SetDisplay();
	        // Pumps pending window messages right after the rows have been added.
	        Application.DoEvents();
        }

		/// <summary>
		/// Fetches the status by id and fills the form. It returns false when the fetch gives null,
		/// so the caller can skip ShowDialog. A message box appears only if Twitter.ErrorMessage is
		/// set; otherwise the failure is silent.
		/// </summary>
		public bool GetStatus( long statusid )
		{
			Cursor.Current = Cursors.WaitCursor;
			_status = Twitter.status_show( statusid );
			Cursor.Current = Cursors.Default;

            if ( _status == null )
            {
                if ( !string.IsNullOrEmpty(Twitter.ErrorMessage) )
				{
					MessageBox.Show( Language.GetString( "MessageBox", "CANT_GET_DATA" ), "Frother" );
				}
				return false;
			}

            // The author always comes from the fetched status here, unlike SetStatus, which can
            // take a separate user.
            _user = _status.User;

			SetDisplay();
			return true;
		}

        /// <summary>
        /// Fills every row and sets menu states from _status and _user. It adds rows without
        /// clearing lsStatus, and cmLink is cleared because StatusPopupMenu_Click rebuilds it on
        /// each open.
        /// </summary>
        public void SetDisplay()
		{
			List<string> entities = new List<string>();

			// A retweet is unwrapped before anything is drawn, so the header, body and counters
			// show the retweeted author and tweet. The wrapper stays in _originalStatus for Undo
			// Retweet.
			if ( _status.ReTweeted != null )
			{
				_originalStatus = _status;
				_user = _status.ReTweeted.User;
				_status = _status.ReTweeted;
			}

			// A missing icon is loaded on a worker thread, first from the local cache with
			// LoadIconImage and then from the network with LoadUserImage. Any exception is
			// swallowed, including one from Invoke if the form has already closed.
			if (_user.ScreenImage == null)
			{
				ThreadStart thread = () =>
				{
					try
					{
                        _user.LoadIconImage();
                        if (_user.ScreenImage == null)
                        {
                            Twitter.LoadUserImage(_user, false);
                        }
                        if (_user.ScreenImage != null)
                        {
                            // Controls are set on the UI thread only.
                            this.Invoke(new FormInvokeControl(delegate()
                            {
                                pbImage.Image = _user.ScreenImage;
                            }));
					    }
                    }
					catch { }
                };

                Thread t = new Thread(thread);
                t.Start();
			}
			else
			{
				pbImage.Image = _user.ScreenImage;
			}

			lbScreenName.Text = _user.ScreenName;
			lbFullName.Text = _user.Name;

            lsStatus.Border.Top = true;
            lsStatus.Border.Bottom = true;

			// Alternation order matters here. "list" is tried before "username" so that
			// "@owner/slug" is not cut short at "@owner". The wider "tag" alternative, any word
			// characters including non-ASCII ones, is tried first, so a tag is not cut short at
			// its first non-ASCII letter.
			StringBuilder regstr = new StringBuilder();
			regstr.Append( "(" );
			regstr.Append( "(?<urllink>((?<url>https?|ftp|news)(:\\/\\/[-_.!~'a-zA-Z0-9;\\/?:\\@&=+\\$,%#]+)))" );
			regstr.Append( "|" );
			regstr.Append( "(?<list>@[a-zA-Z0-9_]+/[a-zA-Z0-9\\-]+)" );
			regstr.Append( "|" );
			regstr.Append( "(?<username>@[a-zA-Z0-9_]+)" );
			regstr.Append( "|" );
            regstr.Append("(?<tag>#\\w+)");
            regstr.Append("|");
            regstr.Append("(?<tag>#[a-zA-Z0-9_]+)");
            regstr.Append(")");
			Regex regex = new Regex( regstr.ToString() );

			// buf is used up during the scan below, while body keeps the full expanded text for
			// the body row.
			string buf = _status.Text;

			// URLの短縮を解除する
			if ( _status.EntitiesUrls != null )
			{
				// Each short URL key is replaced in the text by its ExpandedUrl; keys with an
				// empty expansion are left as they are.
				foreach (string url in _status.EntitiesUrls.Keys)
				{
					if ( !string.IsNullOrEmpty(_status.EntitiesUrls[url].ExpandedUrl) )
					{
						buf = buf.Replace(url, _status.EntitiesUrls[url].ExpandedUrl);
					}
				}
			}

			// リンクを取得
			string body = buf;
            cmLink.MenuItems.Clear();
			while ( true )
			{
				Match match = regex.Match( buf );
				if ( !match.Success )
					break;

                if (!string.IsNullOrEmpty(match.Groups["urllink"].Value))
				{
                    if (!entities.Contains(match.Groups["urllink"].Value))
                    {
                        entities.Add(match.Groups["urllink"].Value);
                    }

                    buf = buf.Substring(match.Groups["urllink"].Index + match.Groups["urllink"].Length);
				}

                if (!string.IsNullOrEmpty(match.Groups["list"].Value))
                {
                    if (!entities.Contains(match.Groups["list"].Value))
                    {
                        entities.Add(match.Groups["list"].Value);
                    }

                    buf = buf.Substring(match.Groups["list"].Index + match.Groups["list"].Length);
                }

                if (!string.IsNullOrEmpty(match.Groups["username"].Value))
				{
                    if (!entities.Contains(match.Groups["username"].Value))
                    {
                        entities.Add(match.Groups["username"].Value);
                    }

                    buf = buf.Substring(match.Groups["username"].Index + match.Groups["username"].Length);
				}

                if (!string.IsNullOrEmpty(match.Groups["tag"].Value))
				{
                    if (!entities.Contains(match.Groups["tag"].Value))
                    {
                        entities.Add(match.Groups["tag"].Value);
                    }

                    buf = buf.Substring(match.Groups["tag"].Index + match.Groups["tag"].Length);
				}
			}

            // The body row gets Id "BODY" so the context menu offers Copy for it; link rows get
            // "LINK:" plus the link, which the copy, unshorten and open handlers strip with
            // Substring(5).
            lsStatus.Items.Add(new ListBoxExRowUserTweet( this._status, body ) { Id = "BODY" });

            // ハッシュタグのリストを並べ替え
            entities.Sort();
            foreach (string entity in entities)
            {
                lsStatus.Items.Add(new ListBoxExRowText("Link:", entity, entity, true) { Id= "LINK:" + entity });
            }

            // Geo Tag
            if ( !string.IsNullOrEmpty(_status.GeoTag) )
			{
				// The geotag row's link is the "lat,long" text itself, which regexLinks' geotag
				// group turns into a map URL.
				lsStatus.Items.Add( new ListBoxExRowText( "Geo:", _status.GeoTag, _status.GeoTag, true ) );
			}

            // The link "in_reply_to:<id>" is handled in lsStatus_Click rather than by
            // openLinkPage. A trailing "*" on the header means the parent is already in the
            // Twitter.Statuses cache, so the tap needs no fetch. long.Parse throws if the id is
            // not numeric.
            if (!string.IsNullOrEmpty(_status.InReplyToStatusId))
            {
                string exists = "";
                if (Twitter.Statuses.ContainsKey(long.Parse(_status.InReplyToStatusId)))
                {
                    exists = "*";
                }
                lsStatus.Items.Add(new ListBoxExRowText(string.Format(Language.GetString("Status", "IN_REPLY_TO") + exists, _status.InreplyToScreenName), "", "in_reply_to:" + _status.InReplyToStatusId, true));
            }
			if ( !string.IsNullOrEmpty(_status.ClientName) )
			{
				if ( !string.IsNullOrEmpty(_status.ClientUrl) )
				{
					// With a client URL the row becomes a LINK: row, so it can be opened or
					// copied; without one it is plain text.
					lsStatus.Items.Add( new ListBoxExRowText( "", string.Format( Language.GetString( "Word", "VIA" ), _status.ClientName ), _status.ClientUrl, true ) { Id = "LINK:" + _status.ClientUrl } );
				}
				else
				{
					lsStatus.Items.Add( new ListBoxExRowText( "", string.Format( Language.GetString( "Word", "VIA" ), _status.ClientName ), true ) );
				}
			}

			// 場所を表示
			if ( !string.IsNullOrEmpty(_user.Location) )
			{
				lsStatus.Items.Add( new ListBoxExRowText( "", string.Format( Language.GetString( "User", "LOCATION" ), _user.Location ) ) );
			}
			// サイトを表示
			if ( !string.IsNullOrEmpty(_user.Url) )
			{
				lsStatus.Items.Add( new ListBoxExRowText( "", string.Format( Language.GetString( "User", "WEB" ), _user.Url ), _user.Url ) { Id = "LINK:" + _user.Url } );
			}
			// 説明文を表示
			if ( !string.IsNullOrEmpty(_user.Description) )
			{
				lsStatus.Items.Add( new ListBoxExRowText( "", string.Format( Language.GetString( "User", "BIO" ), _user.Description ), "bio", true ) );
			}

			// 統計情報を表示
			lsStatus.Items.Add( new ListBoxExRowText( Language.GetString( "Status", "FOLLOWING" ), string.Format( "{0:N0}", int.Parse( _user.FriendsCount ) ), "friends", true ) );
			lsStatus.Items.Add( new ListBoxExRowText( Language.GetString( "Status", "FOLLOWERS" ), string.Format( "{0:N0}", int.Parse( _user.FollowersCount ) ), "followers", true ) );
			lsStatus.Items.Add( new ListBoxExRowText( Language.GetString( "Status", "TWEETS" ), string.Format( "{0:N0}", int.Parse( _user.StatusesCount ) ), "tweet", true ) );
			lsStatus.Items.Add( new ListBoxExRowText( Language.GetString( "Word", "FAVORITES" ), string.Format( "{0:N0}", int.Parse( _user.FavouritesCount ) ), "favorites", true ) );
            lsStatus.Items.Add(new ListBoxExRowText(Language.GetString("Word", "LISTED"), string.Format("{0:N0}", int.Parse(_user.ListedCount)), "listed", true));
			// The lists row has no value and only serves as a link to FormLists.
			lsStatus.Items.Add( new ListBoxExRowText( Language.GetString( "Word", "LISTS" ), "", "lists", true ) );

			// メニューの表示設定
            if (_originalStatus != null && _originalStatus.User.ScreenName == Conf.SelectedUser)
			{
				miUndoRetweet.Enabled = true;
			}
			else
			{
				miUndoRetweet.Enabled = false;
			}

			// For the selected account's own tweets, favorite, DM, follow and unfollow are
			// disabled, while RT and Reply keep their current state. Delete is enabled only while
			// Truncated is "false"; mnDestroy_Click sets it to "true" after deleting, so the same
			// status object is not offered for deletion again.
			if ( _user.ScreenName == Conf.SelectedUser )
			{
				mnFavorite.Enabled = false;
				mnDM.Enabled = false;
				mnAddFollow.Enabled = false;
				mnDelFollow.Enabled = false;
				if ( _status.Truncated == "false" )
					mnDestroy.Enabled = true;
			}
			else
			{
				mnRT.Enabled = true;
				mnFavorite.Enabled = true;
				mnReply.Enabled = true;
				mnDM.Enabled = true;
				mnDestroy.Enabled = false;
				mnAddFollow.Enabled = true;
				mnDelFollow.Enabled = true;

				// The check mark makes mnFavorite_Click toggle: a checked item asks to remove the
				// favorite, and an unchecked one asks to add it.
				if ( _status.Favorited == "true" )
					mnFavorite.Checked = true;
			}

            // Native retweet is turned off for protected authors, while the quoted RT stays
            // available behind a confirmation in mnRT_Click.
            if (_user.Protected == "true")
            {
                miRetweet.Enabled = false;
            }
		}

		private void mnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Confirmation is skipped only when Protected is exactly "false"; any other value, null
		/// included, asks first. The RT editor opens modally, and Activate brings this form back to
		/// the front afterward.
		/// </summary>
		private void mnRT_Click(object sender, System.EventArgs e)
		{
			if ( _user.Protected == "false" || MessageBox.Show( Language.GetString( "MessageBox", "Q_RT_PROTECTED_USER" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
			{
				using ( FormUpdate form = new FormUpdate() )
				{
					form.SetRT( _status );
					form.ShowDialog();
					this.Activate();
				}
			}
		}

		/// <summary>
		/// Checked is updated after the API call returns, without looking at its result.
		/// </summary>
		private void mnFavorite_Click(object sender, System.EventArgs e)
		{
			if ( mnFavorite.Checked )
			{
				if ( MessageBox.Show( Language.GetString( "MessageBox", "Q_REMOVE_FROM_FAVORITES" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
				{
					Cursor.Current = Cursors.WaitCursor;
					Twitter.favorites_destroy( _status.Id );
					mnFavorite.Checked = false;
				}
			}
			else
			{
				if ( MessageBox.Show( Language.GetString( "MessageBox", "Q_ADD_TO_FAVORITES" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
				{
					Cursor.Current = Cursors.WaitCursor;
					Twitter.favorites_create( _status.Id );
					mnFavorite.Checked = true;
				}
			}
			Cursor.Current = Cursors.Default;
		}

		private void mnReply_Click( object sender, System.EventArgs e )
		{
			using ( FormUpdate form = new FormUpdate() )
			{
				form.SetReplyToStatus( _status );
				form.ShowDialog();
				this.Activate();
			}
		}

		private void mnDM_Click( object sender, System.EventArgs e )
		{
			using ( FormUpdate form = new FormUpdate() )
			{
				// The DM target is _status.User, which after a retweet is the retweeted status's
				// author.
				form.SetDirect( _status.User );
				form.ShowDialog();
				this.Activate();
			}
		}

		private void mnUserInfo_Click( object sender, System.EventArgs e )
		{
			ShowUserInfo();
		}

		/// <summary>
		/// Opens the profile URL, using the Google mobile proxy when the configuration enables it.
		/// </summary>
		private void mnUserSite_Click( object sender, System.EventArgs e )
		{
			FrotherUI.OpenBrowser( _user.Url, Conf.UsingGoogleMobileProxy );
		}

		private void mnUserTL_Click( object sender, System.EventArgs e )
		{
			using ( FormUserTL form = new FormUserTL() )
			{
				form.SetUser( _user );
				form.ShowDialog();
				this.Activate();
			}
		}

		private void pbImage_Click( object sender, System.EventArgs e )
		{
			ShowUserInfo();
		}

		/// <summary>
		/// Shared by the profile menu item, the icon tap and the bio row.
		/// </summary>
		private void ShowUserInfo()
		{
			using ( FormUser form = new FormUser() )
			{
				form.SetUser( _user );
				form.ShowDialog();
				this.Activate();
			}
		}

		private void mnDestroy_Click( object sender, System.EventArgs e )
		{
			if ( MessageBox.Show( Language.GetString( "MessageBox", "Q_REMOVE_TWEET" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
			{
				Cursor.Current = Cursors.WaitCursor;
				// Marks the status as deleted through Truncated and disables the item, so the menu
				// cannot delete it twice.
				Twitter.status_destroy( _status.Id );
				_status.Truncated = "true";
				mnDestroy.Enabled = false;
				Cursor.Current = Cursors.Default;
			}
		}

		private void mnAddBookmark_Click( object sender, System.EventArgs e )
		{
			Bookmark bookmark = new Bookmark();
			// Line breaks are removed from the text before it is stored in the bookmark.
			bookmark.SetStatus( _user.ScreenName, _status.Id.ToString(), _status.Text.Replace( "\r\n", "" ) );
			Conf.AddBookmark( bookmark );
		}

        private void mnAddBookmarkUser_Click(object sender, System.EventArgs e)
        {
            Bookmark bookmark = new Bookmark();
            // A user bookmark is stored under the "@" form of the screen name.
            bookmark.SetUser( "@" + _user.ScreenName );
            Conf.AddBookmark(bookmark);
        }

		private void miRetweet_Click(object sender, System.EventArgs e)
		{
			if ( MessageBox.Show( Language.GetString( "MessageBox", "Q_RETWEET" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
			{
				Cursor.Current = Cursors.WaitCursor;
				Twitter.status_retweet( _status.Id );
				Cursor.Current = Cursors.Default;
			}
		}

		private void miUndoRetweet_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(Language.GetString("MessageBox", "Q_UNDORETWEET"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				Cursor.Current = Cursors.WaitCursor;
				// The wrapper retweet's id is deleted, not the retweeted tweet's id.
				Twitter.status_destroy(_originalStatus.Id);
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// selecteditem is a row's Link value. Only one top-level group of regexLinks is non-empty
		/// per match, so the order of the else-if tests does not change which one runs. When
		/// nothing matches, nothing happens.
		/// </summary>
		private void openLinkPage(string selecteditem, bool openBrowserWithGoogleMobileProxy)
		{
			Match match = regexLinks.Match( selecteditem );

			if ( match.Success )
			{
				if ( !string.IsNullOrEmpty(match.Groups["bio"].Value) )
				{
					ShowUserInfo();
				}
				else if ( !string.IsNullOrEmpty(match.Groups["friends"].Value) )
				{
					using ( FormUserList form = new FormUserList() )
					{
						form.SetFriends( _user );
						form.ShowDialog();
						this.Activate();
						return;
					}
				}
				else if ( !string.IsNullOrEmpty(match.Groups["followers"].Value) )
				{
					using ( FormUserList form = new FormUserList() )
					{
						form.SetFollowers( _user );
						form.ShowDialog();
						this.Activate();
						return;
					}
				}
				else if ( !string.IsNullOrEmpty(match.Groups["tweets"].Value) )
				{
					using ( FormUserTL form = new FormUserTL() )
					{
						form.SetUser( _user );
						form.ShowDialog();
						this.Activate();
						return;
					}
				}
				else if ( !string.IsNullOrEmpty(match.Groups["favorites"].Value) )
				{
					using ( FormFavorites form = new FormFavorites() )
					{
						form.SetUser( _user.ScreenName );
						form.ShowDialog();
						this.Activate();
						return;
					}
                }
                else if (!string.IsNullOrEmpty(match.Groups["listed"].Value))
                {
                    using (FormLists form = new FormLists())
                    {
                        form.SetUserListed(_user.ScreenName);
                        form.ShowDialog();
                        this.Activate();
                        return;
                    }
				}
				else if ( !string.IsNullOrEmpty(match.Groups["lists"].Value) )
				{
					using ( FormLists form = new FormLists() )
					{
						form.SetUser( _user.ScreenName );
						form.ShowDialog();
						this.Activate();
						return;
					}
				}
                else if (!string.IsNullOrEmpty(match.Groups["tweet"].Value))
                {
                    using ( FormStatus form = new FormStatus() )
                    {
                        // A status that can't be fetched has been reported; no empty form opens.
                        if (form.GetStatus(long.Parse(match.Groups["status_id"].ToString())))
                        {
                            form.ShowDialog();
                            this.Activate();
                        }
                        return;
                    }
                }
                else if (!string.IsNullOrEmpty(match.Groups["user"].Value))
                {
                    using ( FormUserTL form = new FormUserTL() )
                    {
                        // The screen name captured from the profile URL is passed straight to
                        // FormUserTL.
                        form.SetUser(match.Groups["user_id"].ToString());
                        form.ShowDialog();
                        this.Activate();
                        return;
                    }
                }
				else if ( !string.IsNullOrEmpty(match.Groups["twitpic"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.TwitPic);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["lockerz"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.Lockerz);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["plixi"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.Plixi);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["tweetphoto"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.TweetPhoto);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["yfrog"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.YFrog);
					return;
				}
                else if ( !string.IsNullOrEmpty(match.Groups["instagram"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.instagram);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["movapic"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.Movapic);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["picplz"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.Picplz);
					return;
				}
                else if (!string.IsNullOrEmpty(match.Groups["flickr"].Value))
				{
				    ShowFormPicture(selecteditem, FormPicture.PreviewService.Flickr);
				    return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["mobypicture"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.Mobypicture);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["pic_im"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.pic_im);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["ow_ly"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.Ow_ly);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["imgur"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.imgur);
					return;
				}
                else if ( !string.IsNullOrEmpty(match.Groups["fotolife"].Value) )
                {
                    ShowFormPicture(selecteditem, FormPicture.PreviewService.Fotolife);
                    return;
                }
				else if (!string.IsNullOrEmpty(match.Groups["twitgoo"].Value))
				{
				 	ShowFormPicture(selecteditem, FormPicture.PreviewService.Twitgoo);
				 	return;
				}
                else if ( !string.IsNullOrEmpty(match.Groups["twipple"].Value) )
                {
                    ShowFormPicture(selecteditem, FormPicture.PreviewService.Twipple);
                    return;
                }
				else if ( !string.IsNullOrEmpty(match.Groups["imgly"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.ImgLy);
					return;
				}
                else if ( !string.IsNullOrEmpty(match.Groups["photozou"].Value) )
                {
                    ShowFormPicture(selecteditem, FormPicture.PreviewService.PhotoZou);
                    return;
                }
				else if ( !string.IsNullOrEmpty(match.Groups["skydrive"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.SkydriveImage);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["normal_image"].Value) )
				{
					ShowFormPicture(selecteditem, FormPicture.PreviewService.NormalImage);
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["http"].Value) )
				{
					// The proxy choice comes from the caller: lsStatus_Click passes the configured
					// setting.
					FrotherUI.OpenBrowser( selecteditem, openBrowserWithGoogleMobileProxy );
					return;
				}
				else if ( !string.IsNullOrEmpty(match.Groups["at_string"].Value) )
				{
					// "@owner/slug" opens the list timeline by its full name, and "@name" opens
					// the user timeline with the "@" removed.
					if ( selecteditem.IndexOf("/") != -1 )
					{
						using ( FormListsTL form = new FormListsTL() )
						{
							form.SetFullNameWithLoad( selecteditem );
							form.ShowDialog();
							this.Activate();
						}
						return;
					}
					else
					{
						using ( FormUserTL form = new FormUserTL() )
						{
							form.SetUser( selecteditem.Substring(1) );
							form.ShowDialog();
							this.Activate();
						}
						return;
					}
				}
				else if ( !string.IsNullOrEmpty(match.Groups["hashtag"].Value) )
				{
					using ( FormSearch form = new FormSearch() )
					{
						// The whole tag, "#" included, is used as the search query.
						form.Search( selecteditem);
						form.ShowDialog();
						this.Activate();
					}
				}
				else if ( !string.IsNullOrEmpty(match.Groups["geotag"].Value) )
				{
					// For "35.6,-139.7", lat is "35.6" and long is "-139.7", which gives the query
					// "q=35.6,-139.7".
					string latitude = match.Groups["lat"].ToString();
					string longitude = match.Groups["long"].ToString();
					string url = string.Format( "http://maps.google.com/m/?q={0},{1}", latitude, longitude);
					FrotherUI.OpenBrowser( url, openBrowserWithGoogleMobileProxy );
				}
			}
		}

		/// <summary>
		/// Starts the download before the modal viewer opens, and then brings this form back to the
		/// front.
		/// </summary>
		private void ShowFormPicture(string url, FormPicture.PreviewService service)
		{
			using ( FormPicture form = new FormPicture() )
			{
				form.Download( url, service );
				form.ShowDialog();
				this.Activate();
			}
		}

		private void mnAddFollow_Click(object sender, EventArgs e)
		{
			if ( MessageBox.Show( Language.GetString( "MessageBox", "Q_FOLLOW" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
			{
				Cursor.Current = Cursors.WaitCursor;
				// Follow and unfollow use the status's UserId, not _user.
				Twitter.friendships_create( _status.UserId );
                Cursor.Current = Cursors.Default;
			}
		}

		private void mnDelFollow_Click(object sender, EventArgs e)
		{
			if ( MessageBox.Show( Language.GetString( "MessageBox", "Q_UNFOLLOW" ), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
			{
				Cursor.Current = Cursors.WaitCursor;
				Twitter.friendships_destroy( _status.UserId );
                Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Dispatches on the row type through ToString, which relies on rows returning their type
		/// name. Text rows open their link or expand a reply, status rows open a nested FormStatus,
		/// and the selection is always cleared afterward.
		/// </summary>
		private void lsStatus_Click(object sender, System.EventArgs e)
		{
			int index = lsStatus.SelectedIndex;
			if ( index != -1 )
			{
				if ( lsStatus.Items[index].ToString().EndsWith("ListBoxExRowText") )
				{
                    string link = ((ListBoxExRowText)lsStatus.Items[index]).Link;
					// Each tap on the in-reply row inserts the parent tweet above the row and
					// points the row at the next ancestor, so repeated taps walk up the
					// conversation. When the parent has no parent of its own, the row is removed,
					// and Insert puts the fetched tweet where the row was.
					if (link.StartsWith("in_reply_to"))
                    {
                        ListBoxExRowText item = (ListBoxExRowText)lsStatus.Items[index];

                        Cursor.Current = Cursors.WaitCursor;
                        lsStatus.ScreenUpdating = false;
                        // Strips the "in_reply_to:" prefix; for "in_reply_to:123" the id is 123.
                        long statusId = long.Parse(link.Substring("in_reply_to:".Length, link.Length - "in_reply_to:".Length));

                        // 新しく取得したステータスを使う
                        TwitterStatus status;
                        // The cache is checked first to avoid a network call; status_show may
                        // return null, which is reported after drawing is restored.
                        if (Twitter.Statuses.ContainsKey(statusId))
                        {
                            status = Twitter.Statuses[statusId];
                        }
                        else
                        {
                            status = Twitter.status_show(statusId);
                        }

                        if (status != null)
                        {
                            if (!string.IsNullOrEmpty(status.InReplyToStatusId))
                            {
                                string inReplyToUserId = status.InReplyToStatusId;
                                string exists = "";
                                item.Link = "in_reply_to:" + inReplyToUserId;
                                if (Twitter.Statuses.ContainsKey(long.Parse(inReplyToUserId)))
                                {
                                    exists = "*";
                                }
                                item.Header = string.Format(Language.GetString("Status", "IN_REPLY_TO") + exists, status.InreplyToScreenName);
                            }
                            else
                            {
                                lsStatus.Items.RemoveAt(index);
                            }

                            _statuses.Add(status);
                            ListBoxExRowStatus insertItem = new ListBoxExRowStatus(status);
                            lsStatus.Items.Insert(index, insertItem);

                            // 取得したツイートを表示
                            ListBoxExRow item2 = lsStatus.Items[index];
                            // Centers the inserted row in the list. For a list 428 high, a row 100
                            // high and Top 300, top is 300 - 164 = 136. Negative values clamp to
                            // 0, and top can exceed the row's Top only when the row is taller than
                            // the list, in which case it aligns to the row's top.
                            int top = item2.Top - ((lsStatus.Height - item2.Height) / 2);

                            if (top < 0)
                            {
                                top = 0;
                            }
                            else if (top > item2.Top)
                            {
                                top = item2.Top;
                            }

                            lsStatus.ScrollTop = top;

                            // The icon fetch runs only when the theme shows icons. It runs as a
                            // background thread at lowest priority, so it does not keep the app
                            // alive, and the list is redrawn through Invoke on the UI thread.
                            if (Conf.CurrentTheme.IconSize > 0)
							{
                                ThreadStart thread = () =>
                                {
                                    Image bitmap = Twitter.LoadScreenImage(insertItem.Status.User.ProfileImageUrl);
                                    if (bitmap != null)
                                    {
                                        insertItem.Status.User.ScreenImage = bitmap;
                                        try
                                        {
                                            Invoke(new FormInvokeControl(lsStatus.Refresh));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                };

                                Thread t = new Thread(thread) { IsBackground = true, Priority = ThreadPriority.Lowest };
                                t.Start();
                            }
                        }

                        // Drawing is turned back on before the message box, so the list is
                        // consistent whether or not the fetch succeeded.
                        lsStatus.SelectedIndex = -1;
                        lsStatus.ScreenUpdating = true;
                        if (status != null)
                        {
                            lsStatus.Refresh();
                        }
                        Cursor.Current = Cursors.Default;

                        if (status == null)
                        {
                            MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                        }
                        return;
                    }
                    else
                    {
                        openLinkPage(link, Conf.UsingGoogleMobileProxy);
                    }
				}
                else if ( lsStatus.Items[index].ToString().EndsWith("ListBoxExRowStatus") )
                {
                    // The list is disabled and frozen while the nested form is open, then redrawn
                    // and refocused. The author is looked up in Twitter.Users by the status's
                    // UserId.
                    using (FormStatus form = new FormStatus())
                    {
                        lsStatus.Enabled = false;
                        lsStatus.ScreenUpdating = false;
                        form.SetStatus(((ListBoxExRowStatus)lsStatus.Items[index]).Status, Twitter.Users[((ListBoxExRowStatus)lsStatus.Items[index]).Status.UserId]);
                        form.ShowDialog();
                        lsStatus.Enabled = true;
                        lsStatus.ScreenUpdating = true;
                        lsStatus.Refresh();
                        lsStatus.Focus();
                        this.Activate();
                    }
                }

                lsStatus.SelectedIndex = -1;
			}
		}
		
		/// <summary>
		/// Always downloads the icon, bypassing the cache. On success it updates the user object,
		/// the header picture and the saved copy, and records the time; on failure nothing changes.
		/// </summary>
		private void miGetIcon_Click(object sender, EventArgs e)
		{
			TwitterUser user = _status.User;
			Cursor.Current = Cursors.WaitCursor;

			Bitmap image = (Bitmap)Twitter.LoadScreenImage( user.ProfileImageUrl );
			if ( image != null )
			{
				user.ScreenImage = image;
				pbImage.Image = image;
				user.SaveIconImage();
				user.ImageTimestamp = DateTime.Now;
			}
			Cursor.Current = Cursors.Default;
		}

		private void miTweetURLCopyToClipboard_Click(object sender, EventArgs e)
		{
			string url = string.Format("http://twitter.com/#!/{0}/status/{1}", _status.User.ScreenName, _status.Id);
			Clipboard.SetDataObject(url);
		}

		/// <summary>
		/// Rebuilds the context menu each time it opens, based on the selected row: the body row
		/// gets Copy, and LINK: rows get Copy, Unshorten, Open and Open-with-proxy. With no
		/// selection, the menu is left empty.
		/// </summary>
		private void StatusPopupMenu_Click(object sender, EventArgs e)
		{
			int index = lsStatus.SelectedIndex;
			((ContextMenu)sender).MenuItems.Clear();

			if ( index != -1 )
			{
				if ( lsStatus.Items[lsStatus.SelectedIndex].Id == "BODY" )
				{
					MenuItem mi = new MenuItem();
					mi.Text = Language.GetString( "EditPopup", "COPY" );
					mi.Click += new EventHandler( miClickBodyCopy );
					((ContextMenu)sender).MenuItems.Add( mi );
				}
				if ( lsStatus.Items[index].Id != null && lsStatus.Items[index].Id.StartsWith("LINK:") )
				{
					MenuItem mi = new MenuItem();
					mi.Text = Language.GetString( "EditPopup", "COPY" );
					mi.Click += new EventHandler( mi_ClickCopy );
					((ContextMenu)sender).MenuItems.Add( mi );

					mi = new MenuItem();
					mi.Text = Language.GetString( "Status", "UNSHORTEN_URL" );
					mi.Click += new EventHandler( mi_ClickUnshorten );
					((ContextMenu)sender).MenuItems.Add( mi );

					mi = new MenuItem();
					mi.Text = Language.GetString( "Status", "OPEN_URL" );
					mi.Click += new EventHandler( mi_OpenUrl );
					((ContextMenu)sender).MenuItems.Add( mi );

					mi = new MenuItem();
					mi.Text = Language.GetString( "Status", "OPEN_WITH_GMP" );
					mi.Click += new EventHandler( mi_OpenWithGoogleMobileProxy );
					((ContextMenu)sender).MenuItems.Add( mi );
				}
			}
		}

		/// <summary>
		/// Resolves a short link by sending a GET request and reading ResponseUri, the final
		/// address after any redirects. The row's Id, Body and Link all take the result, so later
		/// copy, open and tap actions use it. The request times out after 15 seconds, and any
		/// failure leaves the row unchanged.
		/// </summary>
		private void mi_ClickUnshorten( object sender, EventArgs e )
		{
			int index = lsStatus.SelectedIndex;
			if ( index != -1 && lsStatus.Items[index].Id != null && lsStatus.Items[index].Id.StartsWith("LINK:") )
			{
				Cursor.Current = Cursors.WaitCursor;
				string url = lsStatus.Items[index].Id.Substring(5);
				string unshorten = "";

				System.Net.WebRequest request = System.Net.WebRequest.Create( url );
				request.Method = "GET";
				request.Timeout = 15000;
				if ( Conf.ProxyEnabled )
				{
					request.Proxy = new System.Net.WebProxy( Conf.ProxyAddress );
				}
				else
				{
					// An empty WebProxy makes the request go directly, without any default system
					// proxy.
					request.Proxy = new System.Net.WebProxy();	// プロキシを使わなくする
				}
				// Turns off the Expect: 100-continue handshake for this host and proxy.
				System.Net.ServicePointManager.FindServicePoint(url, request.Proxy).Expect100Continue = false;

				try
				{
					using ( System.Net.WebResponse response = request.GetResponse() )
					{
						unshorten = response.ResponseUri.ToString();
						response.Close();

						lsStatus.Items[index].Id = "LINK:" + unshorten;
						((ListBoxExRowText)lsStatus.Items[index]).Body = unshorten;
						((ListBoxExRowText)lsStatus.Items[index]).Link = unshorten;
						lsStatus.SelectedIndex = -1;
						lsStatus.Invalidate();
					}
				}
				catch
				{
				}

				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Always opens without the Google mobile proxy, whatever the configuration says;
		/// mi_OpenWithGoogleMobileProxy always uses it.
		/// </summary>
		private void mi_OpenUrl( object sender, EventArgs e )
		{
			int index = lsStatus.SelectedIndex;
			if ( index != -1 && lsStatus.Items[index].Id != null && lsStatus.Items[index].Id.StartsWith("LINK:") )
			{
				string url = lsStatus.Items[index].Id.Substring(5);
				FrotherUI.OpenBrowser( url, false );
			}
		}

		private void mi_OpenWithGoogleMobileProxy( object sender, EventArgs e )
		{
			int index = lsStatus.SelectedIndex;
			if ( index != -1 && lsStatus.Items[index].Id != null && lsStatus.Items[index].Id.StartsWith("LINK:") )
			{
				string url = lsStatus.Items[index].Id.Substring(5);
				FrotherUI.OpenBrowser( url, true );
			}
		}

		private void miClickBodyCopy(object sender, EventArgs e)
		{
			int index = lsStatus.SelectedIndex;
			if ( index != -1 && lsStatus.Items[index].Id != null && lsStatus.Items[index].Id == "BODY" )
			{
				// This copies the post text held by the body row, which is the expanded-URL
				// version built in SetDisplay, with the '&' doubled for drawing made single again.
				Clipboard.SetDataObject(((ListBoxExRowUserTweet)(lsStatus.Items[index])).Item.Text.Replace("&&", "&"));
			}
		}

		private void mi_ClickCopy(object sender, EventArgs e)
		{
			int index = lsStatus.SelectedIndex;
			if ( index != -1 && lsStatus.Items[index].Id != null && lsStatus.Items[index].Id.StartsWith("LINK:") )
			{
				// Copies the link without its "LINK:" prefix.
				Clipboard.SetDataObject(lsStatus.Items[index].Id.Substring(5));
			}
		}

        private void miAddToList_Click(object sender, System.EventArgs e)
        {
            using (FormAddToList form = new FormAddToList())
            {
                // The list dialog gets the status's UserId; nothing here refreshes the form when
                // it closes.
                form.UserId = _status.UserId;
                form.ShowDialog();
            }
        }

    /// <summary>
    /// Parameterless delegate used to marshal icon and refresh updates from worker threads onto the
    /// UI thread.
    /// </summary>
    private delegate void FormInvokeControl();
  }
}
