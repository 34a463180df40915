/*
 * Main window of a Windows CE Twitter client: it keeps one ListBoxEx per view in _listbox, keyed
 * by a mode string, and ChangeMode shows exactly one of them while hiding and disabling the rest.
 * Data arrives in two ways. LoadStatuses rebuilds the home and mentions views from saved logs, and
 * GetTwitterData builds one AsyncWebRequest in _async whose callbacks parse the JSON and then
 * Invoke back to insert rows, with a "MORE" row marking where further pages or gaps can be
 * fetched. Only one request runs at a time: GetTwitterData returns while _async is set, and every
 * completion or error callback clears it. SetMenu rebuilds the Twitter menu and the title popup
 * from Conf.MenuItems, and a separate background thread reads the user stream line by line into
 * its own view, while status and user data are shared through the Twitter.Statuses and
 * Twitter.Users dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;

namespace dive
{
	public partial class FormFrother : Form
	{
		// ホームタイムライン
		private const string ViewMode_HomeTimeline = "HOME";

		// 返信
		private const string ViewMode_Mentions = "MENT";

		// 受信メッセージ
		private const string ViewMode_DirectMessage = "MSGS";

		// 送信メッセージ
		private const string ViewMode_SentMessage = "SENT";

		// お気に入り
		private const string ViewMode_Favorites = "FAVO";

		// ReTweetされたもの
		private const string ViewMode_RetweetedToMe = "RTTO";

		// ReTweetしたもの
		private const string ViewMode_RetweetedByMe = "RTBY";

		// ReTweetされた自分の発言
		private const string ViewMode_RetweetedOfMe = "RTOF";

		// 投稿ユーザーのリスト一覧
		private const string ViewMode_List = "LIST";

		// 参加するリスト一覧
		private const string ViewMode_ListSubscribers = "LSUB";

		// 検索
		private const string ViewMode_Search = "SRCH";

        // フォロー
        private const string ViewMode_Friends = "FRED";

        // フォロワー
        private const string ViewMode_Followers = "FLOW";

        // ブロック
        private const string ViewMode_Blocking = "BLCK";

        // ブックマーク
        private const string ViewMode_Bookmarks = "BKMK";

		// ユーザーストーリーム
		private const string ViewMode_UserStream = "STRM";

        // リストタイムライン
        private const string ViewMode_ListTL = "LSTL";

        /// <summary>
        /// Windows message numbers. The cut, copy and paste handlers and EditReplace send the last
        /// three to txTweet's handle through MessageWindow.SendMessage, so the text box itself
        /// performs the clipboard edit at its caret and selection.
        /// </summary>
        private const int WM_MENUSELECT = 287;
        private const int BM_CLICK = 245;
        private const int WM_CUT = 768;
        private const int WM_COPY = 769;
        private const int WM_PASTE = 770;

        private Dictionary<string, ListBoxEx> _listbox = new Dictionary<string, ListBoxEx>();
        /// <summary>
        /// Key of the view now on screen. ChangeMode returns at once when asked for this same key,
        /// and btReload_Click, the multi-select items and the text box arrow keys act on the box
        /// stored under it.
        /// </summary>
        private string _viewMode;
        /// <summary>
        /// Highest status id shown in the home view. A newer fetch asks for statuses since this id
        /// minus one, so the newest known status comes back too and shows that no gap is left.
        /// LoadStatuses and the home branch of mnClearTL reset it to 0.
        /// </summary>
        private long _max_id_in_hometimeline;
        /// <summary>
        /// Set while the user stream thread runs, and cleared when it ends or is stopped from the
        /// menu. A non-null value keeps the stream view from offering a second start row.
        /// </summary>
        private Thread _threadUserStream;
        /// <summary>
        /// The one pending web request. While it is non-null, GetTwitterData refuses to start
        /// another fetch. Completion and error callbacks, the abort menu and an account switch set
        /// it back to null.
        /// </summary>
        private AsyncWebRequest _async;
        /// <summary>
        /// Checked by btTweet_Click together with the account's add_signature flag before the
        /// account signature is appended to a tweet.
        /// </summary>
        private bool _signature = true;
        /// <summary>
        /// Background bitmap shared by every list box. SetupScreen detaches it from all boxes
        /// before disposing it and decodes a new one from the theme bytes, and ChangeMode hands the
        /// current one to each box it creates.
        /// </summary>
        private Bitmap _backgroundImage = null;

		#region form

		/// <summary>
		/// Single dialog instances created once in the constructor and reachable through the class.
		/// Their setters are private, so only this class can replace them.
		/// </summary>
		public static FormUpdate FormStatusUpdate { get; private set; }
		public static FormGps FormGps { get; private set; }

		public FormFrother()
		{
			// Twitter.Statuses gets a fresh dictionary right after the controls exist. This
			// happens before Frother_Load runs LoadStatuses and the fetch callbacks, which clear
			// and fill it.
			InitializeComponent();

			Twitter.Statuses = new Dictionary<long, TwitterStatus>();
		 	FormStatusUpdate = new FormUpdate();
		 	FormGps = new FormGps();
        }

		/// <summary>
		/// Startup order matters. The consumer credentials go first, and the designer boxes enter
		/// _listbox before SetupScreen themes them. Next, menus and fonts are set, and an account
		/// is chosen or the program quits. Its tokens are then set, and only after that are the
		/// saved logs loaded and the optional fetch started. Old PNG files in the data folder are
		/// pruned last.
		/// </summary>
		private void Frother_Load(object sender, EventArgs e)
		{
            // OAuth consumer credentials are set before any request is signed. The access token
            // and secret for the chosen account follow once an account is known.
            OAuthHelper.SetConsumerKey("YOUR_CONSUMER_KEY");
            OAuthHelper.SetConsumerSecret("YOUR_CONSUMER_SECRET");

			this._viewMode = ViewMode_HomeTimeline;
			txTweet.Text = "";

            // Only these three views use designer controls. Their keys must be in the dictionary
            // before SetupScreen, which themes, sizes, shows and hides each entry.
            _listbox[ViewMode_HomeTimeline] = lsStatuses;
            _listbox[ViewMode_Mentions] = lsMentions;
            _listbox[ViewMode_UserStream] = lsUserStream;

            SetupScreen();

            // Menu captions come from the language table and replace the designer's built-in
            // texts.
            mnTwitter.Text = Language.GetString("Word", "TWITTER");
            mnMenu.Text = Language.GetString("Word", "MENU");

            mnClearTL.Text = Language.GetString("Main", "HOME_TL_CLEAR");
            miMultiSelect.Text = Language.GetString("Main", "MULTI_SELECT");
            miMultiSelected.Text = Language.GetString("Main", "MULTI_SELECT");
            miUserListToClipboard.Text = Language.GetString("Main", "USERS_TO_CLIPBOARD");
            miAdminUser.Text = Language.GetString("Main", "ACCOUNT_MANAGEMENT");
            mnEditBookmarks.Text = Language.GetString("Main", "EDIT_BOOKMARK");
            mnConf.Text = Language.GetString("Main", "SETTING");
            miTest.Text = Language.GetString("Main", "TWITTER_TEST");
            miAbortAPI.Text = Language.GetString("Main", "COMM_CUT");
            mnQuit.Text = Language.GetString("Main", "QUIT");

            miCut.Text = Language.GetString("EditPopup", "CUT");
            miCopy.Text = Language.GetString("EditPopup", "COPY");
            miPaste.Text = Language.GetString("EditPopup", "PASTE");
            miInsertUser.Text = Language.GetString("Update", "INS_USER");
            miInsertTag.Text = Language.GetString("Update", "INS_TAG");
            btTweet.Text = Language.GetString("Word", "TWEET");

			// SetMenu replaces the designer's Twitter menu items with the configured ones. It runs
			// before the account check, so the mentions caption is formatted with whatever
			// Conf.SelectedUser holds at this point.
			this.SetMenu();

            // The bold information font built from the theme is handed to Twitter. mnConf_Click
            // rebuilds it when the theme's info font changes.
            Twitter.SetInformationFont(new Font(Conf.CurrentTheme.InfoFontName, Conf.CurrentTheme.InfoFontSize, FontStyle.Bold));

            // ユーザーが未登録なら登録
            if (String.IsNullOrEmpty(Conf.SelectedUser))
            {
                // With no account selected, the account dialog is shown modally. If the user
                // leaves it without choosing one, ProgramExit posts the quit message, and the
                // check below then returns before any account is read.
                using (var f = new FormAccountsList())
                {
                    f.ShowDialog();
                    if (String.IsNullOrEmpty(Conf.SelectedUser))
                    {
                        // 登録キャンセルなら終了する
                        ProgramExit();
                    }
                    f.Dispose();
                    Activate();
                }
            }

            // ユーザーが登録されていない場合は終了する
            if (String.IsNullOrEmpty(Conf.SelectedUser))
            {
                // Returning here keeps the code below from indexing Conf.Accounts with an empty
                // key.
                Application.Exit();
                return;
            }

            // The selected account's access token and secret must be set before LoadStatuses and
            // any fetch, since every API call is signed with them. miAdminUser_Click sets them
            // again after an account change.
            OAuthHelper.SetAccessToken(Conf.Accounts[Conf.SelectedUser].access_token);
            OAuthHelper.SetAccessTokenSecret(Conf.Accounts[Conf.SelectedUser].access_token_secret);

            // Saved logs are shown first. With GetTLAtWakeup, a newer home fetch (selectedIndex
            // -1) then runs on top of them.
            this.LoadStatuses();

            if (Conf.GetTLAtWakeup)
            {
                GetTwitterData(ViewMode_HomeTimeline, -1 , Conf.HomeTimeLineCount);
            }

            // 古い画像ファイルは削除
            {
                // All names are collected before any file is deleted. Each file is tried on its
                // own, and errors on one file are swallowed so the rest are still checked.
                List<string> delFileNames = new List<string>();
                foreach (string fileName in Directory.GetFiles(Conf.DataFolder, "*.png"))
                {
                    delFileNames.Add(fileName);
                }
                foreach (string fileName in delFileNames)
                {
                    try
                    {
                        // Files last written before midnight two days ago are removed. With today
                        // at 00:00 on day D, a file written on D-2 at 10:00 is kept and one
                        // written on D-3 is deleted.
                        if (File.GetLastWriteTime(fileName) < DateTime.Today.AddDays(-2))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        // 画面の背景色などを変更
        private void SetupScreen()
        {
            // Timeline requests take the connection settings from these defaults.
            AsyncWebRequest settings = new AsyncWebRequest();
            settings.SetConnectionTimeoutSec(Conf.ConnectionTimeoutSec);
            // The proxy address is passed only when Conf.ProxyEnabled is true; otherwise an empty
            // string is set.
            settings.SetProxyAddress(Conf.ProxyEnabled ? Conf.ProxyAddress : "");
            // Every list box drops its reference to the old bitmap before the bitmap is disposed,
            // so none paints with a disposed image.
            if (_backgroundImage != null)
            {
                foreach (String key in _listbox.Keys)
                {
                    _listbox[key].BackGroundImage = null;
                }
                _backgroundImage.Dispose();
                // A theme without an image leaves no disposed bitmap to hand on below.
                _backgroundImage = null;
            }
            // A new bitmap is decoded from the theme's image bytes. With no bytes,
            // _backgroundImage stays null and the boxes get no background picture.
            if (Conf.CurrentTheme.BackGroundImage != null)
            {
                using (var stream = new MemoryStream(Conf.CurrentTheme.BackGroundImage))
                {
                    _backgroundImage = new Bitmap(stream);
                    stream.Close();
                }
            }
            // Height is worked out once, from the first entry, and applied to every box. With the
            // designer sizes (plMain 536, panels 64): a shown home bar gives 536 - 64 = 472; a
            // hidden home bar with the tweet box gives client height 536 - 64 = 472; a hidden home
            // bar without the tweet box gives the full 536.
            int height = 0;
            foreach (string key in _listbox.Keys)
            {
                _listbox[key].Border.Top = true;
                _listbox[key].Border.Bottom = true;
                _listbox[key].BackColor = Conf.CurrentTheme.BackgroundColor;
                _listbox[key].SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
                _listbox[key].LineColor = Conf.CurrentTheme.LineColor;
                _listbox[key].ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
                _listbox[key].BackGroundImage = _backgroundImage;
                _listbox[key].BackGroundAlignment = Conf.CurrentTheme.BackGroundAlign;
                // Only the current view's box is shown. The others stay hidden but keep their
                // rows.
                if (_viewMode == key)
                {
                    _listbox[key].Visible = true;
                }
                else
                {
                    _listbox[key].Visible = false;
                }
                // 高さは最初だけ計算しなおして、それ以降はその高さにあわせる
                if (height == 0)
                {
                    if (Conf.HideHomebar)
                    {
                        if (Conf.VisibleTweetBox)
                        {
                            height = this.ClientSize.Height - plTweet.Height;
                        }
                        else
                        {
                            height = plMain.Height;
                        }
                    }
                    else
                    {
                        height = plMain.Height - plControl.Height;
                    }
                }
                _listbox[key].Height = height;
            }
            // プラスボタンの設定
            plTweet.Visible = false;
            // plTweet was just hidden and is shown again only when the home bar is hidden and the
            // tweet box is wanted. In that case the count buttons move so their bottom edge meets
            // the list area: a 472-high home list and 64-high buttons give Top 408. btMCount uses
            // btCount's height here; both are 64 in the designer.
            if (Conf.HideHomebar)
            {
                plControl.Visible = false;
                if (Conf.VisibleTweetBox)
                {
                    plTweet.Visible = true;
                }
                btCount.Top = _listbox[ViewMode_HomeTimeline].Height - btCount.Height;
                btMCount.Top = _listbox[ViewMode_HomeTimeline].Height - btCount.Height;
            }
            else
            {
                // With the home bar shown, both buttons sit in the bottom 64 pixels of plMain (Top
                // 536 - 64 = 472), the same strip that plControl occupies.
                plControl.Visible = true;
                btCount.Top = plMain.Height - btCount.Height;
                btMCount.Top = plMain.Height - btMCount.Height;
            }
        }

        /// <summary>
        /// Twitterメニューの設定
        /// </summary>
        public void SetMenu()
        {
            // Rebuilds both mnTwitter and cmMainMenu (the popup opened from the title label) from
            // Conf.MenuItems, in order. Known keys get a caption and handler from the maps below,
            // and any other entry is treated as a list view named by its own text. Built-in keys
            // that the configuration does not use go under the "Another" item, if one is
            // configured.
            string val = "";

            mnTwitter.MenuItems.Clear();
            cmMainMenu.MenuItems.Clear();
            MenuItem anotherItem = null;
            MenuItem anotherItem2 = null;

            // Every built-in key. Each key placed directly in the menu is removed, and the rest
            // become the submenu of "Another". Example: with Conf.MenuItems of "Home" and
            // "Another", the submenu gets the other 16 of these 17 keys, in this order.
            List<string> setmenu = new List<string>
            {
                "NewTL",
                "Whats",
                "Home",
                "Mentions",
                "Messages",
                "MessagesSent",
                "Favorites",
                "Lists",
                "Search",
                "Following",
                "Followers",
                "Blocking",
                "Bookmark",
                "RetweetedToMe",
                "RetweetedByMe",
                "RetweetesOfMe",
                "UserStream"
            };
            // Caption and click handler per key. "Another" and "-" have no handler: "Another" only
            // carries a submenu, and a menu item whose text is "-" is drawn as a separator.
            Dictionary<string, string> itemname = new Dictionary<string, string>();
            Dictionary<string, EventHandler> itemeventhandler = new Dictionary<string, EventHandler>();
            itemname.Add("NewTL", Language.GetString("Word", "NEW_TWEETS"));
            itemeventhandler.Add("NewTL", new EventHandler(this.btReload_Click));
            itemname.Add("Whats", Language.GetString("Word", "WHATS_HAPPENING"));
            itemeventhandler.Add("Whats", new EventHandler(this.btSend_Click));
            itemname.Add("Home", Language.GetString("Word", ViewMode_HomeTimeline));
            itemeventhandler.Add("Home", new EventHandler(this.mnHome_Click));
            itemname.Add("Mentions", string.Format(Language.GetString("Word", "MENTIONS"), Conf.SelectedUser));
            itemeventhandler.Add("Mentions", new EventHandler(this.mnReplies_Click));
            itemname.Add("Messages", Language.GetString("Word", "DM"));
            itemeventhandler.Add("Messages", new EventHandler(this.mnInbox_Click));
            itemname.Add("MessagesSent", Language.GetString("Word", "DM_SENT"));
            itemeventhandler.Add("MessagesSent", new EventHandler(this.mnSent_Click));
            itemname.Add("Favorites", Language.GetString("Word", "FAVORITES"));
            itemeventhandler.Add("Favorites", new EventHandler(this.mnFavorites_Click));
            itemname.Add("Lists", Language.GetString("Word", "LISTS"));
            itemeventhandler.Add("Lists", new EventHandler(this.mnLists_Click));
            itemname.Add("Search", Language.GetString("Word", "SEARCH"));
            itemeventhandler.Add("Search", new EventHandler(this.mnSearch_Click));
            itemname.Add("Following", Language.GetString("Word", "FOLLOWING"));
            itemeventhandler.Add("Following", new EventHandler(this.mnFollowing_Click));
            itemname.Add("Followers", Language.GetString("Word", "FOLLOWERS"));
            itemeventhandler.Add("Followers", new EventHandler(this.mnFollowers_Click));
            itemname.Add("Blocking", Language.GetString("Word", "BLOCKING"));
            itemeventhandler.Add("Blocking", new EventHandler(this.mnBlocking_Click));
            itemname.Add("Bookmark", Language.GetString("Word", "BOOKMARKS"));
            itemeventhandler.Add("Bookmark", new EventHandler(this.mnBookmark_Click));
            itemname.Add("RetweetedToMe", Language.GetString("Word", "RETWEETED_TO_ME"));
            itemeventhandler.Add("RetweetedToMe", new EventHandler(this.mnRetweetedToMe_Click));
            itemname.Add("RetweetedByMe", Language.GetString("Word", "RETWEETED_BY_ME"));
            itemeventhandler.Add("RetweetedByMe", new EventHandler(this.mnRetweetedByMe_Click));
            itemname.Add("RetweetesOfMe", Language.GetString("Word", "RETWEETS_OF_ME"));
            itemeventhandler.Add("RetweetesOfMe", new EventHandler(this.mnRetweetsOfMe_Click));
            itemname.Add("UserStream", Language.GetString("Word", "USER_STREAM"));
            itemeventhandler.Add("UserStream", new EventHandler(this.mnUserStream_Click));
            itemname.Add("Another", Language.GetString("Word", "OTHER"));
            itemeventhandler.Add("Another", null);
            itemname.Add("-", "-");
            itemeventhandler.Add("-", null);

            for (int cnt = 0; cnt < Conf.MenuItems.Count; cnt++)
			{
                string menuItem = Conf.MenuItems[cnt];
                MenuItem item = new MenuItem();
                MenuItem item2 = null;
                // The second copy goes to cmMainMenu, which is opened from the title label in
                // plControl. It is built only when the home bar is shown; otherwise item2 stays
                // null, so every use of it is guarded by the same test.
                if (!Conf.HideHomebar)
                {
                    item2 = new MenuItem();
                }

                if (itemname.ContainsKey(menuItem))
                {
                    val = itemname[menuItem];
                    item.Text = val;
                    if (itemeventhandler[menuItem] != null)
                    {
                        item.Click += itemeventhandler[menuItem];
                    }
                    if (!Conf.HideHomebar)
                    {
                        item2.Text = val;
                        if (itemeventhandler[menuItem] != null)
                        {
                            item2.Click += itemeventhandler[menuItem];
                        }
                    }

                    // mnReload is pointed at the configured "NewTL" item, so
                    // SetVisualForReloadButton enables and disables the item the user actually
                    // sees. If the key is absent, mnReload keeps referring to the previous item.
                    if (menuItem == "NewTL")
                    {
                        this.mnReload = item;
                    }

                    // If "Another" is listed more than once, the last such item receives the
                    // leftover keys.
                    if (menuItem == "Another")
                    {
                        anotherItem = item;
                    }

                    mnTwitter.MenuItems.Add(item);
                    if (!Conf.HideHomebar)
                    {
                        cmMainMenu.MenuItems.Add(item2);
                        if (menuItem == "Another")
                        {
                            anotherItem2 = item2;
                        }
                    }
                    // Removing the key keeps it out of the "Another" submenu. A key listed twice
                    // is added twice to the menu and removed once.
                    if (setmenu.IndexOf(menuItem) != -1)
                    {
                        setmenu.Remove(menuItem);
                    }
                }
                else
                {
                    // Unknown entries are list views. The text is both caption and view key, and
                    // miList_Click passes it to ChangeMode and GetTwitterData, which treats keys
                    // starting with "@" as "@owner/slug".
                    val = menuItem;
                    item.Text = val;
                    item.Click += new EventHandler(this.miList_Click);
                    if (!Conf.HideHomebar)
                    {
                        item2.Text = val;
                        item2.Click += new EventHandler(this.miList_Click);
                    }
                    mnTwitter.MenuItems.Add(item);
                    if (!Conf.HideHomebar)
                    {
                        cmMainMenu.MenuItems.Add(item2);
                    }
                }
            }
            // Leftover keys are offered only when an "Another" item exists; otherwise built-in
            // keys missing from the configuration cannot be reached from these menus.
            if (anotherItem != null)
            {
                foreach (string key in setmenu)
                {
                    MenuItem item = new MenuItem();
                    MenuItem item2 = null;
                    if (!Conf.HideHomebar)
                    {
                        item2 = new MenuItem();
                    }
                    // Every key left in setmenu has an entry in itemname, so this lookup always
                    // finds a caption.
                    val = itemname[key];
                    item.Text = val;
                    if (itemeventhandler[key] != null)
                    {
                        item.Click += itemeventhandler[key];
                    }
                    if (key == "NewTL")
                    {
                        this.mnReload = item;
                    }
                    if (!Conf.HideHomebar)
                    {
                        item2.Text = val;
                        if (itemeventhandler[key] != null)
                        {
                            item2.Click += itemeventhandler[key];
                        }
                    }
                    anotherItem.MenuItems.Add(item);
                    if (!Conf.HideHomebar)
                    {
                        anotherItem2.MenuItems.Add(item2);
                    }
                }
            }
		}

        /// <summary>
        /// ローカルログ表示
        /// </summary>
		private void LoadStatuses()
		{
			// The view is reset to the home timeline and every box is emptied, with only the home
			// box shown and drawn. The shared user and status caches are cleared, then mentions
			// and the home timeline are rebuilt from the logs saved for Conf.SelectedUser.
			Cursor.Current = Cursors.WaitCursor;
            this._viewMode = ViewMode_HomeTimeline;
			this._max_id_in_hometimeline = 0L;
            lbTitle.Text = Language.GetString("Word",ViewMode_HomeTimeline);
			foreach (string viewmode in _listbox.Keys)
			{
                _listbox[viewmode].Items.Clear();
				if (viewmode == ViewMode_HomeTimeline)
				{
                    _listbox[viewmode].Visible = true;
                    _listbox[viewmode].ScreenUpdating = true;
                    _listbox[viewmode].Enabled = true;
                }
				else
				{
                    _listbox[viewmode].Visible = false;
                    _listbox[viewmode].ScreenUpdating = false;
                    _listbox[viewmode].Enabled = false;
				}
			}
            // The shared caches must be cleared before loading, because home_timeline_load fills
            // Twitter.Statuses directly and the home rows are built from it.
            Twitter.Users.Clear();
            Twitter.Statuses.Clear();
			try
			{
                ListBoxExRowMore rowMore = null;

                // 返信
                {
                    // Mentions load into a local dictionary, and the returned id list sets the row
                    // order. A "MORE" row at the end reads 20 more mentions on click.
                    Dictionary<Int64, TwitterStatus> replies = new Dictionary<Int64, TwitterStatus>();
                    List<Int64> sort_replies = Twitter.mentions_load(Conf.SelectedUser, replies);
                    ListBoxEx replyListBox = _listbox[ViewMode_Mentions];

                    foreach (Int64 id in sort_replies)
                    {
                        replyListBox.Items.Add(new ListBoxExRowStatus(replies[id]));
                    }
                    // 返信のもっと表示
                    rowMore = new ListBoxExRowMore(Language.GetString("Word", "MORE"));
                    rowMore.Id = "MORE";
                    rowMore.Click += delegate(Object sender, EventArgs args)
                    {
                        this.ReadMoreMentions(20);
                    };
                    replyListBox.Items.Add(rowMore);
                }

				List<Int64> statuses = Twitter.home_timeline_load(Conf.SelectedUser, Twitter.Statuses);
                // Repainting is off while rows are added. It is turned back on after the catch,
                // even when loading failed.
                _listbox[ViewMode_HomeTimeline].ScreenUpdating = false;

				// ホームタイムラインのもっと表示
                rowMore = new ListBoxExRowMore(Language.GetString("Word", "MORE"));
                rowMore.Id = "MORE";
                rowMore.Click += delegate(Object sender, EventArgs args)
                {
                    this.ReadMoreHomeTimeLine(20);
                };
				// Ids are sorted ascending, then reversed unless ReverseView, so the newest is on
				// top by default and at the bottom in reverse view. Sorting puts duplicate ids
				// next to each other, which lets the loop skip them: [5, 3, 5] becomes [3, 5, 5],
				// then [5, 5, 3], and rows 5 and 3 are each added once.
				statuses.Sort();
				if(Conf.ReverseView == false)
				{
					statuses.Reverse();
				}
				Int64 id1 = 0;
				for (int i = 0; i < statuses.Count; i++)
				{
                    if (id1 != statuses[i])
                    {
                        // _max_id_in_hometimeline ends as the largest id shown, which is the
                        // starting point of the next newer fetch.
                        _max_id_in_hometimeline = Math.Max(this._max_id_in_hometimeline, Twitter.Statuses[statuses[i]].Id);
                        _listbox[ViewMode_HomeTimeline].Items.Add(new ListBoxExRowStatus(Twitter.Statuses[statuses[i]]));
                        id1 = statuses[i];
                    }
				}

				// The "MORE" row always sits at the oldest end: first in reverse view, last
				// otherwise.
				if(Conf.ReverseView)
				{
                    _listbox[ViewMode_HomeTimeline].Items.Insert(0, rowMore);
				}
				else
				{
                    _listbox[ViewMode_HomeTimeline].Items.Add(rowMore);
				}
            }
			catch(Exception e)
			{
				// Any failure while loading shows two message boxes and keeps the rows already
				// added.
				MessageBox.Show("Can not loading, old log.");
				MessageBox.Show(e.Message);
            }
            _listbox[ViewMode_HomeTimeline].ScreenUpdating = true;
			_listbox[ViewMode_HomeTimeline].Refresh();
            _listbox[ViewMode_HomeTimeline].Enabled = true;
            _listbox[ViewMode_HomeTimeline].Focus();
			GC.Collect();
			Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Twitter から各リスト情報を取得
        /// </summary>
        /// <param name="viewmode"></param>
        private void GetTwitterData(string viewmode, int selectedIndex, int count)
        {
            // Fetches one page for a view and inserts it when the request completes. selectedIndex
            // -1 means the newest items; any other value is the index of the tapped "MORE" row,
            // which marks where older rows or a gap are to be filled. Nothing happens while
            // another request is pending or for search and bookmark views, which have no fetch
            // here. In those cases the selection is cleared so the tapped row is not left
            // highlighted.
            if (_async != null || viewmode == ViewMode_Search || viewmode == ViewMode_Bookmarks)
			{
                _listbox[viewmode].SelectedIndex = -1;
				return;
            }

			// The reload button and menu item are disabled now. Whichever callback ends the
			// request re-enables them.
			SetVisualForReloadButton(false);

            // Buffer that the request writes the response body into (set as DataStream below). The
            // callbacks parse it and then close it.
            MemoryStream responseData = new MemoryStream();

            ListBoxEx listbox = null;
            // Subscribed lists are appended to the box holding the user's own lists, so both
            // results share one view.
            if (viewmode != ViewMode_ListSubscribers)
            {
                listbox = _listbox[viewmode];
            }
            else
            {
                listbox = _listbox[ViewMode_List];
            }

            ListBoxExRowMore rowMore = null;
            string lastLabel = "";
            // Scroll position before the fetch. The home insert code uses it to tell whether the
            // user was at the very top.
            int scrollTop = listbox != null ? listbox.ScrollTop : 0;
            int addHeight = 0;
            // A tapped row is expected to be a "MORE" row. Its current text is kept so the error
            // callback can restore it, and the selection is cleared.
            if (selectedIndex != -1 && listbox.Items.Count > 0)
            {
                rowMore = listbox.Items[selectedIndex] as ListBoxExRowMore;
                lastLabel = rowMore.Text;
                listbox.SelectedIndex = -1;
            }

			// getnewer marks a fetch of the newest items. getmiddle marks a home fetch that fills
			// a gap bounded by known statuses on both sides.
			bool getnewer = false;
			bool getmiddle = false;
            string listName = "";
            string userName = "";
            string listId = "";
            // List timeline keys look like "@owner/slug": the text between "@" and the first "/"
            // is the owner, and the rest is the list id. The box was already looked up with the
            // full key, so renaming viewmode to the list timeline mode here only selects the
            // branch below.
            if (viewmode.StartsWith("@"))
            {
                listName = viewmode;
                userName = listName.Substring(1, listName.IndexOf('/') - 1);
                listId = listName.Substring(listName.IndexOf('/') + 1);
                viewmode = ViewMode_ListTL;
            }
			Int64 since_id = 0;

			if (viewmode == ViewMode_HomeTimeline)
			{
                // The new-count button is hidden and every status row loses its LastGet mark, so
                // only this fetch's rows will be marked for btCount_Click. ToString gives the
                // row's type name here, the same names that list_Click switches on.
                btCount.Visible = false;
                foreach (ListBoxExRow row in listbox.Items)
				{
					if (row.ToString().EndsWith("ListBoxExRowStatus"))
					{
                        (row as ListBoxExRowStatus).LastGet = false;
					}
				}
				// Newer fetch: the request starts at the largest known id minus one, so the newest
				// shown status comes back again when no gap remains. Example: with 1000 shown,
				// since 999 is sent. If 1000 is the smallest id in the reply, the batch joins the
				// old rows and the gap row is dropped.
				if(selectedIndex == -1)
				{
					getnewer = true;
					since_id = this._max_id_in_hometimeline;
                    _async = Twitter.make_async_home_timeline(since_id - 1L, 0L,Conf.HomeTimeLineCount);

					rowMore = null;
					// A "MORE" row at the newest end is a gap row left by an earlier newer fetch,
					// and it is reused. Otherwise a new row labelled as fetching is placed there,
					// first in normal view and last in reverse view, and selectedIndex is pointed
					// at it.
					if(Conf.ReverseView)
					{
						if(listbox.Items.Count > 0 && listbox.Items[listbox.Items.Count - 1].Id == "MORE")
						{
							rowMore = listbox.Items[listbox.Items.Count - 1] as ListBoxExRowMore;
							rowMore.Text = Language.GetString("Word", "GETTING");
						}
					}
					else
					{
						if(listbox.Items.Count > 0 && listbox.Items[0].Id == "MORE")
						{
							rowMore = listbox.Items[0] as ListBoxExRowMore;
							rowMore.Text = Language.GetString("Word", "GETTING");
						}
					}
					if(rowMore == null)
					{
                        rowMore = new ListBoxExRowMore(Language.GetString("Word", "GETTING"));
						rowMore.Id = "MORE";
						if(Conf.ReverseView)
						{
							listbox.Items.Add(rowMore);
							selectedIndex = listbox.Items.Count - 1;
						}
						else
						{
							listbox.Items.Insert(0, rowMore);
							selectedIndex = 0;
						}
					}
                    listbox.Invalidate();
				}
				else
				{
                    // ホームタイムラインのもっと読み
                    rowMore.Text = Language.GetString("Word", "GETTING");
                    listbox.Invalidate();

                    // Gap or older fetch: the bounds come from the nearest status rows on either
                    // side of the tapped row. Walking down gives since_id in normal view (older
                    // rows are below) and max_id in reverse view; walking up gives the other
                    // bound. Running past either end throws and is caught, which leaves that bound
                    // 0. Example in normal view: rows 120, MORE, 80 with index 1 give since 80 and
                    // max 120.
                    Int64 max_id = 0;
                    if (listbox.Items.Count > 0)
                    {
                        int di = 1;
                        int ii = selectedIndex;
                        try
                        {
                            while (true)
                            {
                                if (listbox.Items[ii].ToString().EndsWith("ListBoxExRowStatus"))
                                {
                                    Int64 tid = (listbox.Items[ii] as ListBoxExRowStatus).StatusId;
                                    if (Conf.ReverseView)
                                    {
                                        max_id = tid;
                                    }
                                    else
                                    {
                                        since_id = tid;
                                    }
                                    break;
                                }
                                ii = ii + di;
                            }
                        }
                        catch { }

                        di = -1;
                        ii = selectedIndex;
                        try
                        {
                            while (true)
                            {

                                if (listbox.Items[ii].ToString().EndsWith("ListBoxExRowStatus"))
                                {
                                    Int64 tid = (listbox.Items[ii] as ListBoxExRowStatus).StatusId;
                                    if (Conf.ReverseView)
                                    {
                                        since_id = tid;
                                    }
                                    else
                                    {
                                        max_id = tid;
                                    }
                                    break;
                                }
                                ii = ii + di;
                            }
                        }
                        catch { }
                    }
                    // max_id is lowered by one so the known status at that bound is not returned
                    // again; 120 becomes 119. This counts as a gap between known statuses only
                    // when both bounds were found. A tap on the oldest-end row finds no since_id.
                    if (max_id > 0)
                    {
                        max_id--;
                    }
                    if (since_id > 0 && max_id > 0)
                    {
                        getmiddle = true;
                    }

                    // since_id - 1 again lets the lower-bound status come back as proof that the
                    // gap is closed. With since_id 0, this sends -1.
                    _async = Twitter.make_async_home_timeline(since_id - 1L, max_id, count);
                }
                _async.CallReadingFunctionCount = 10;
                // Runs when the download finishes. It shows final progress, clears _async so new
                // fetches are allowed, and saves a newer batch to disk. It then parses the
                // statuses into the shared cache, merges users, and inserts rows through Invoke.
                _async.CompleteFunction = delegate()
                {
                    ListBoxExRowMore more = rowMore;
                    if (more != null)
                    {
                        Invoke(new FormInvokeControl(delegate()
                        {
                            try
                            {
                                // Invoke blocks until the UI work has run, so this still reads
                                // _async before it is cleared below.
                                more.ProgressMax = this._async.ContentLength;
                                more.ProgressValue = (int)responseData.Length;
                            }
                            catch (ObjectDisposedException) { }
                            catch { }
                        }));
                    }
                    _async = null;
                    string responseText = "";

                    if (getnewer)
                    {
                        // 取得したJSONをファイルに保存する
                        string fileName = Path.Combine(Conf.DataFolder, string.Format("{0}_tl_{1}.json", Conf.SelectedUser, System.DateTime.Now.ToString("yyyyMMddHHmmss")));
                        try
                        {
                            // A newer batch is also written as "<user>_tl_<yyyyMMddHHmmss>.json"
                            // in the data folder, and a failed save is ignored. The reader is not
                            // disposed, because disposing it would close responseData. The stream
                            // is then rewound so the parser reads it from the start.
                            responseText = new StreamReader(responseData).ReadToEnd();
                            responseData.Seek(0, SeekOrigin.Begin);
                            using (StreamWriter sw = new StreamWriter(fileName))
                            {
                                sw.Write(responseText);
                                sw.Close();
                            }
                        }
                        catch
                        {
                        }
                    }

                    Dictionary<Int64, TwitterUser> users = new Dictionary<Int64, TwitterUser>();
                    // Parse returns a sequence of values, and the first one is the reply. The
                    // statuses go straight into the shared Twitter.Statuses cache; users go into a
                    // local dictionary that is merged below.
                    Json.JsonObject jso = Json.Json.Parse(responseData)[0];
                    List<Int64> ids = Twitter.JsonParseStatuses(jso, Twitter.Statuses, users);
                    responseData.Close();
                    foreach (Int64 id in users.Keys)
                    {
                        // A cached user is replaced only by a refresh (getnewer; selectedIndex
                        // may point at the placeholder row by now); older pages only add users
                        // not yet known.
                        if (Twitter.Users.ContainsKey(id))
                        {
                            if (getnewer)
                            {
                                Twitter.Users[id] = users[id];
                            }
                        }
                        else
                        {
                            Twitter.Users.Add(id, users[id]);
                        }
                    }
                    Invoke(new FormInvokeControl(delegate()
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        // Ids are sorted ascending. If the smallest equals since_id, that overlap
                        // status is already shown and the gap is closed, so the id is dropped and
                        // the "MORE" row will be removed. An empty reply also ends the gap.
                        ids.Sort();
                        bool isStop = false;
                        if (ids.Count > 0)
                        {
                            if (ids[0] == since_id)
                            {
                                isStop = true;
                                ids.RemoveAt(0);
                            }
                        }
                        else
                        {
                            isStop = true;
                        }

                        ListBoxExRowStatus status = null;
                        int index = 0;
                        // Insert point. A newer batch goes at the newest end: the end of the box
                        // in reverse view, index 0 otherwise. A gap or older batch goes at the
                        // tapped row, or just after it in reverse view.
                        if (getnewer)
                        {
                            if (Conf.ReverseView)
                            {
                                index = this._listbox[ViewMode_HomeTimeline].Items.Count;
                            }
                            else
                            {
                                index = 0;
                            }
                        }
                        else
                        {
                            index = selectedIndex;
                            if (Conf.ReverseView)
                            {
                                index = index + 1;
                            }
                        }

                        // In normal view di is 0, so each ascending id is inserted at the same
                        // index and pushes the previous one down, leaving the newest on top.
                        // Inserting 90 then 100 at index 1 of 120, MORE, 80 gives 120, 100, 90,
                        // MORE, 80. In reverse view di is 1 and rows follow one another in
                        // ascending order.
                        int di = 0;
                        if (Conf.ReverseView)
                        {
                            di = 1;
                        }
                        for (int i = 0; i < ids.Count; i++)
                        {
                            status = new ListBoxExRowStatus(Twitter.Statuses[ids[i]]);
                            // Rows from a newer or gap batch carry LastGet, which btCount_Click
                            // uses to find them.
                            if (getnewer || getmiddle)
                            {
                                status.LastGet = true;
                            }
                            listbox.Items.Insert(index, status);
                            addHeight += status.Height;
                            // since_id now tracks the smallest id inserted. The reverse-view
                            // scroll check below only looks at whether it is above 0.
                            this._max_id_in_hometimeline = Math.Max(this._max_id_in_hometimeline, ids[i]);
                            since_id = Math.Min(since_id, ids[i]);
                            index = index + di;
                        }

                        if (isStop)
                        {
                            // The gap row's height is taken off so the scroll shift below counts
                            // only real rows. In this branch rowMore is always set, either to the
                            // tapped row or to the newest-end row.
                            addHeight -= rowMore.Height;
                            listbox.Items.Remove(rowMore);
                        }

                        if (rowMore != null)
                        {
                            // A row that stays becomes a normal "MORE" row again: progress is
                            // reset and a click reads 20 more.
                            rowMore.Text = Language.GetString("Word", "MORE");
                            rowMore.ProgressValue = 0;
                            rowMore.Click += delegate(Object sender, EventArgs args)
                            {
                                this.ReadMoreHomeTimeLine(20);
                            };
                        }

                        // Scroll compensation applies when rows were added above the visible part:
                        // a newer batch in normal view, or an older or gap batch in reverse view.
                        // If the box was and still is at the top, it scrolls down by the added
                        // height so the same rows stay in sight (5 rows of 60 pixels give
                        // ScrollTop 300). The offset is then clamped so the view does not pass the
                        // last row, and a reverse-view gap batch shifts once more by the added
                        // height.
                        if ((Conf.ReverseView && getnewer == false) || (Conf.ReverseView == false && getnewer))
                        {
                            if (scrollTop == 0 && listbox.ScrollTop == 0)
                            {
                                listbox.ScrollTop = addHeight;
                            }
                            if (listbox.Height > listbox.RowsHeight - listbox.ScrollTop)
                            {
                                listbox.ScrollTop = listbox.RowsHeight - listbox.Height;
                            }
                            if (Conf.ReverseView && since_id > 0 && getnewer == false)
                            {
                                listbox.ScrollTop = listbox.ScrollTop + addHeight;
                            }
                        }

                        // 今回取得したのが、最新のリストならば通知ボタンに現在件数をセットする
                        if (getnewer)
                        {
                            // The count shown is the number of new rows after the overlap id was
                            // dropped, for example "12". An empty batch leaves the button hidden.
                            if (ids.Count > 0)
                            {
                                this.btCount.Text = ids.Count.ToString();
                                this.btCount.Visible = true;
                            }
                        }
                        listbox.Invalidate();

                        // ユーザーイメージはNewTLならば次の取得でメンションも取得しなければならない
                        if (Conf.HomeTimelineWithMentions && getnewer)
                        {
                            // With HomeTimelineWithMentions, a newer mentions fetch is chained;
                            // _async was cleared above, so it is not refused. That fetch's
                            // completion downloads icons for the shared Twitter.Users and repaints
                            // the home box, so no download starts here.
                            GetTwitterData(ViewMode_Mentions, -1, 0);
                        }
                        else
                        {
                            // Otherwise icons are downloaded for every cached user. The callback
                            // repaints through Invoke, so it can be called from another thread.
                            FrotherUI.DownloadUsersIconImage(
                                Twitter.Users,
                                true,
                                delegate()
                                {
                                    this.Invoke(new FormInvokeControl(delegate()
                                    {
                                        listbox.Invalidate();
                                    }));
                                });
                        }
                        SetVisualForReloadButton(true);
                        GC.Collect();
                        Cursor.Current = Cursors.Default;
                    }));
                };
            }
			else if (viewmode == ViewMode_Mentions ||
				viewmode == ViewMode_DirectMessage ||
				viewmode == ViewMode_SentMessage ||
				viewmode == ViewMode_Favorites ||
				viewmode == ViewMode_RetweetedToMe ||
				viewmode == ViewMode_RetweetedByMe ||
				viewmode == ViewMode_RetweetedOfMe ||
				viewmode == ViewMode_ListTL)
			{
				// Any mentions fetch hides the unread mentions count.
				if (viewmode == ViewMode_Mentions)
				{
                    btMCount.Visible = false;
                }

				if (selectedIndex == -1)
				{
                    getnewer = true;
					// With no braces, the inner if belongs to this one, so only mentions and list
					// timelines fetch incrementally. Their since_id is the first status row, which
					// is the newest, and count rises to 200; a top mention with id 500 sends since
					// 500 with 200. The other modes keep since 0, and their box is replaced on
					// completion.
					if (viewmode == ViewMode_Mentions ||
						viewmode == ViewMode_ListTL)
					if (listbox.Items.Count > 0)
					{
						try
						{
							for (int ii = 0; ii < listbox.Items.Count; ii++)
							{
								if (listbox.Items[ii].ToString().EndsWith("ListBoxExRowStatus"))
								{
									since_id = (listbox.Items[ii] as ListBoxExRowStatus).StatusId;
                                    count = 200;
									break;
								}
							}
						}
						catch{}
					}

					// Favorites are paged rather than counted, so a newer favorites fetch asks for
					// page 0.
					switch (viewmode)
					{
						case ViewMode_Mentions:
							this._async = Twitter.make_async_mentions(since_id, 0L, count);
							break;
						case ViewMode_DirectMessage:
							this._async = Twitter.make_async_direct_messages(0L, 0L, count);
                            break;
						case ViewMode_SentMessage:
							this._async = Twitter.make_async_direct_messages_sent(0L, count);
                            break;
						case ViewMode_Favorites:
							this._async = Twitter.make_async_favorites(0);
                            break;
						case ViewMode_RetweetedToMe:
							this._async = Twitter.make_async_retweeted_to_me(0L, 0L, count);
                            break;
						case ViewMode_RetweetedByMe:
							this._async = Twitter.make_async_retweeted_by_me(0L, 0L, count);
                            break;
						case ViewMode_RetweetedOfMe:
							this._async = Twitter.make_async_retweets_of_me(0L, 0L, count);
                            break;
						case ViewMode_ListTL:
							this._async = Twitter.make_async_lists_statuses(userName, listId, since_id, 0L, count);
                            break;
                    }

                    // A fetching row goes on top. The completion removes it, together with the old
                    // end row, before adding rows.
                    rowMore = new ListBoxExRowMore(Language.GetString("Word", "GETTING"));
					rowMore.Id = "MORE";
					listbox.Items.Insert(0, rowMore);
                    listbox.Invalidate();
                }
				else
				{
                    rowMore.Text = Language.GetString("Word", "GETTING");
                    // Older fetch: max_id is the last status or sent-message row, found by
                    // scanning up from the bottom, minus one. A bottom row 300 therefore asks for
                    // ids up to 299.
                    Int64 max_id = 0L;
                    if (listbox.Items.Count > 0)
                    {
                        try
                        {
                            for (int ii = listbox.Items.Count - 1; ii >= 0; ii--)
                            {
                                if (listbox.Items[ii].ToString().EndsWith("ListBoxExRowStatus"))
                                {
                                    max_id = (listbox.Items[ii] as ListBoxExRowStatus).StatusId;
                                    break;
                                }
                                else if (listbox.Items[ii].ToString().EndsWith("ListBoxExRowSentDM"))
                                {
                                    max_id = (listbox.Items[ii] as ListBoxExRowSentDM).StatusId;
                                    break;
                                }
                            }
                        }
                        catch { }
                        if (max_id > 0)
                        {
                            max_id--;
                        }
                    }
					switch (viewmode)
					{
						case ViewMode_Mentions:
							this._async = Twitter.make_async_mentions(0L, max_id, count);
                            break;
						case ViewMode_DirectMessage:
							this._async = Twitter.make_async_direct_messages(0L, max_id, count);
                            break;
						case ViewMode_SentMessage:
							this._async = Twitter.make_async_direct_messages_sent(max_id, count);
                            break;
						case ViewMode_Favorites:
                            // Favorites are paged by row count at 20 per page, not counting the
                            // "MORE" row. 40 rows plus MORE give rows 40 and page 3.
                            int rows = listbox.Items.Count - 1;
                            int page = (rows / 20) + 1;
                            this._async = Twitter.make_async_favorites(page);
                            break;
						case ViewMode_RetweetedToMe:
							this._async = Twitter.make_async_retweeted_to_me(0L, max_id, count);
                            break;
						case ViewMode_RetweetedByMe:
							this._async = Twitter.make_async_retweeted_by_me(0L, max_id, count);
                            break;
						case ViewMode_RetweetedOfMe:
							this._async = Twitter.make_async_retweets_of_me(0L, max_id, count);
                            break;
						case ViewMode_ListTL:
							this._async = Twitter.make_async_lists_statuses(userName, listId, 0, max_id, count);
                            break;
                    }

                }
				this._async.CallReadingFunctionCount = 10;
				// Same flow as the home callback, except that statuses go into a local dictionary
				// and only mentions merge their users straight into Twitter.Users.
				this._async.CompleteFunction = delegate()
				{
					ListBoxExRowMore more = rowMore;
                    if (more != null)
                    {
                        Invoke(new FormInvokeControl(delegate()
                        {
                            try
                            {
                                more.ProgressMax = this._async.ContentLength;
                                more.ProgressValue = (int)responseData.Length;
                            }
                            catch (ObjectDisposedException) { }
                            catch { }
                        }));
                    }
                    _async = null;
					string responseText = "";

					// 最新の返信取得時だけ取得したJSONをファイルに書き出す
					string fileName = Path.Combine(Conf.DataFolder, string.Format("{0}_mention_{1}.json", Conf.SelectedUser, System.DateTime.Now.ToString("yyyyMMddHHmmss")));
                    // This has no braces, so only the try belongs to the if. responseText holds
                    // JSON only for a newer mentions fetch, and the file below is written only
                    // then, and only if the reply held statuses.
                    if (viewmode == ViewMode_Mentions && selectedIndex == -1)
						try
						{
							responseText = new StreamReader(responseData).ReadToEnd();
							responseData.Seek(0, SeekOrigin.Begin);
						}
						catch
						{
						}

					// Statuses of these views are not added to Twitter.Statuses. Mentions parse
					// their users into the shared cache; the other views use a fresh dictionary,
					// and only those users' icons are downloaded.
					Dictionary<Int64, TwitterStatus> statuses = new Dictionary<Int64, TwitterStatus>();
                    Dictionary<Int64, TwitterUser> users;
                    if (viewmode == ViewMode_Mentions)
					{
						users  = Twitter.Users;
					}else{
						users = new Dictionary<Int64, TwitterUser>();
					}
                    Json.JsonObject jso = Json.Json.Parse(responseData)[0];
                    responseData.Close();
					List<Int64> ids = Twitter.JsonParseStatuses(jso, statuses, users);

					if (!String.IsNullOrEmpty(responseText) && ids.Count > 0)	// json文字列があり、レスポンスがあったなら
					{
						try
						{
							using (StreamWriter sw = new StreamWriter(fileName))
							{
								sw.Write(responseText);
								sw.Close();
							}
						}
						catch
						{
						}
					}

					Invoke(new FormInvokeControl(delegate ()
					{
						Cursor.Current = Cursors.WaitCursor;
                        // On a newer fetch, non-incremental views are replaced, while mentions and
                        // list timelines keep their rows and get new ones on top. Any "MORE" row
                        // at either end is then removed. This drops both the fetching row and the
                        // old end row before a fresh end row is added.
                        if (selectedIndex == -1 && viewmode != ViewMode_Mentions && viewmode != ViewMode_ListTL)
                        {
                            listbox.Items.Clear();
                        }
                        if (listbox.Items.Count > 0 && listbox.Items[listbox.Items.Count - 1].Id == "MORE")
                        {
                            listbox.Items.RemoveAt(listbox.Items.Count - 1);
                        }
                        if (listbox.Items.Count > 0 && listbox.Items[0].Id == "MORE")
                        {
                            listbox.Items.RemoveAt(0);
                        }

						// Newer rows: ascending ids are each inserted at 0, so [7, 8, 9] ends as
						// 9, 8, 7 above the old rows. Older rows: the ids are reversed and
						// appended, which continues the newest-first order. Sent messages use
						// their own row type.
						ids.Sort();
						ListBoxExRow row = null;

						if (selectedIndex == -1)
						{
							for (int i = 0; i < ids.Count; i++)
							{
								if (viewmode != ViewMode_SentMessage)
								{
									row = new ListBoxExRowStatus(statuses[ids[i]]);
								}
								else
								{
									row = new ListBoxExRowSentDM(statuses[ids[i]]);
								}
                                listbox.Items.Insert(0, row);
                                addHeight += row.Height;
                            }
						}else{
							ids.Reverse();
							for (int i = 0; i < ids.Count; i++)
							{
								if (viewmode != ViewMode_SentMessage)
								{
									row = new ListBoxExRowStatus(statuses[ids[i]]);
								}
								else
								{
									row = new ListBoxExRowSentDM(statuses[ids[i]]);
								}
                                listbox.Items.Add(row);
							}
						}

						// 次のもっと表示
                        rowMore = new ListBoxExRowMore(Language.GetString("Word", "MORE"));
						rowMore.Id = "MORE";
						switch (viewmode)
						{
							case ViewMode_Mentions:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreMentions(20);
								};
								break;
							case ViewMode_DirectMessage:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreDirectMessage(20);
								};
								break;
							case ViewMode_SentMessage:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreSentMessage(20);
                                };
                                break;
                            case ViewMode_Favorites:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreFavorites(20);
								};
                                break;
                            case ViewMode_RetweetedToMe:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreRetweetedToMe(20);
                                };
                                break;
                            case ViewMode_RetweetedByMe:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreRetweetedByMe(20);
                                };
                                break;
                            case ViewMode_RetweetedOfMe:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreRetweetedOfMe(20);
                                };
                                break;
                            case ViewMode_ListTL:
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
                                    this.ReadMoreListTL(20, listName);
                                };
                                break;
                        }
                        listbox.Items.Add(rowMore);

                        // A replaced list scrolls back to the top, while incremental views keep
                        // their position.
                        if (selectedIndex == -1 && viewmode != ViewMode_Mentions && viewmode != ViewMode_ListTL)
                        {
                            listbox.ScrollTop = 0;
                        }

                        // Only a newer mentions fetch with results shows its count on btMCount,
                        // such as "3".
                        if (viewmode == ViewMode_Mentions && selectedIndex == -1 && ids.Count > 0)
                        {
                            this.btMCount.Text = ids.Count.ToString();
                            this.btMCount.Visible = true;
                        }
                        listbox.Invalidate();

                        // For mentions, users is the shared cache, so the home box is repainted
                        // too, since it shows the same icons.
                        FrotherUI.DownloadUsersIconImage(
							users, 
							true,
							delegate()
							{
                                this.Invoke(new FormInvokeControl(delegate()
                                {
                                    this._listbox[ViewMode_HomeTimeline].Invalidate();
                                    listbox.Invalidate();
                                }));
							});
						SetVisualForReloadButton(true);
						GC.Collect();
						Cursor.Current = Cursors.Default;
					}));
				};
			}
			else if (viewmode == ViewMode_Friends ||
				viewmode == ViewMode_Followers ||
				viewmode == ViewMode_Blocking)
			{
				// Blocking pages are numbered and stored as text in the "MORE" row's Cursor.
				// newpage is the page the next row will ask for, which is 2 after the first page.
				// Following and followers use the cursor strings returned with each page.
				string newpage = "2";
				if (selectedIndex == -1)
				{
					switch (viewmode)
					{
						case ViewMode_Friends:
							this._async = Twitter.make_async_friends("0", 0L);
							break;
						case ViewMode_Followers:
							this._async = Twitter.make_async_followers("0", 0L);
							break;
						case ViewMode_Blocking:
							this._async = Twitter.make_async_blocks_blocking(0);
							break;
					}
					rowMore = new ListBoxExRowMore(Language.GetString("Word", "GETTING"));
					rowMore.Id = "MORE";
					listbox.Items.Insert(0, rowMore);
                    listbox.Invalidate();
                }
				else
				{
                    rowMore.Text = Language.GetString("Word", "GETTING");
                    string cursor = "0";
					// Example for blocking: a row with Cursor "2" requests page 2, and the next
					// row gets "3". For following and followers, the row's cursor is passed
					// through unchanged.
					if (!String.IsNullOrEmpty(rowMore.Cursor))
					{
                        cursor = rowMore.Cursor;
						if (viewmode == ViewMode_Blocking)
						{
							newpage = (int.Parse(rowMore.Cursor) + 1).ToString();
						}
					}

					switch (viewmode)
					{
						case ViewMode_Friends:
							this._async = Twitter.make_async_friends(cursor, 0L);
							break;
						case ViewMode_Followers:
							this._async = Twitter.make_async_followers(cursor, 0L);
							break;
						case ViewMode_Blocking:
							int page = 0;
							try
							{
								page = int.Parse(cursor);
							}
							catch
							{
							}
							this._async = Twitter.make_async_blocks_blocking(page);
							break;
					}
				}
				this._async.CallReadingFunctionCount = 5;
				this._async.CompleteFunction = delegate ()
				{
					// The users reply is parsed into a fresh dictionary, and rows follow the order
					// of the returned ids.
					ListBoxExRowMore more = rowMore;
					if (more != null)
					{
						Invoke(new FormInvokeControl(delegate ()
						{
							try
							{
								more.ProgressMax = this._async.ContentLength;
								more.ProgressValue = (int)responseData.Length;
							}
							catch (ObjectDisposedException) { }
							catch { }
						}));
					}
					this._async = null;

					Dictionary<Int64, TwitterUser> users = new Dictionary<Int64, TwitterUser>();
					Json.JsonObject jso = Json.Json.Parse(responseData)[0];
					List<Int64> ids = Twitter.JsonParseUsers(jso, users);
					responseData.Close();

					Invoke(new FormInvokeControl(delegate ()
					{
						Cursor.Current = Cursors.WaitCursor;
						// Following and followers show one page at a time and always replace it.
						// Blocking clears only on a newer fetch; otherwise it appends after
						// removing the old end row.
						if (viewmode != ViewMode_Blocking || selectedIndex == -1)
						{
							listbox.Items.Clear();
						}
						if (listbox.Items.Count > 0 && listbox.Items[listbox.Items.Count - 1].Id == "MORE")
						{
							listbox.Items.RemoveAt(listbox.Items.Count - 1);
						}

						ListBoxExRow row = null;
						for (int i = 0; i < ids.Count; i++)
						{
							row = new ListBoxExRowUser(users[ids[i]]);
                            listbox.Items.Add(row);
							addHeight += row.Height;
						}

						switch (viewmode)
						{
							case ViewMode_Friends:
								// Cursors come from Twitter.previous_cursor and
								// Twitter.next_cursor after parsing; empty or "0" means there is
								// no page that way. A previous page gets a "PREV" row on top and a
								// next page a "NEXT" row at the end. Both rows read through their
								// own Cursor when tapped.
								if (!String.IsNullOrEmpty(Twitter.previous_cursor) && Twitter.previous_cursor != "0")
								{
									rowMore = new ListBoxExRowMore(Language.GetString("Word", "PREV"));
									rowMore.Id = "MORE";
									rowMore.Cursor = Twitter.previous_cursor;
									rowMore.Click += delegate(Object sender, EventArgs args)
									{
										this.ReadMoreFriends();
									};
                                    listbox.Items.Insert(0, rowMore);
								}
								if(!String.IsNullOrEmpty(Twitter.next_cursor) && Twitter.next_cursor != "0")
								{
									rowMore = new ListBoxExRowMore(Language.GetString("Word", "NEXT"));
									rowMore.Id = "MORE";
									rowMore.Cursor = Twitter.next_cursor;
									rowMore.Click += delegate(Object sender, EventArgs args)
									{
										this.ReadMoreFriends();
									};
                                    listbox.Items.Add(rowMore);
								}
								break;
							case ViewMode_Followers:
								if (!String.IsNullOrEmpty(Twitter.previous_cursor) && Twitter.previous_cursor != "0")
								{
									rowMore = new ListBoxExRowMore(Language.GetString("Word", "PREV"));
									rowMore.Id = "MORE";
									rowMore.Cursor = Twitter.previous_cursor;
									rowMore.Click += delegate(Object sender, EventArgs args)
									{
										this.ReadMoreFollowers();
									};
                                    listbox.Items.Insert(0, rowMore);
								}
								if(!String.IsNullOrEmpty(Twitter.next_cursor) && Twitter.next_cursor != "0")
								{
									rowMore = new ListBoxExRowMore(Language.GetString("Word", "NEXT"));
									rowMore.Id = "MORE";
									rowMore.Cursor = Twitter.next_cursor;
									rowMore.Click += delegate(Object sender, EventArgs args)
									{
										this.ReadMoreFollowers();
									};
                                    listbox.Items.Add(rowMore);
								}
								break;
							case ViewMode_Blocking:
								// Blocking always gets a "MORE" row carrying the next page number,
								// even after a short page.
								rowMore = new ListBoxExRowMore(Language.GetString("Word", "MORE"));
								rowMore.Id = "MORE";
								rowMore.Cursor = newpage;
								rowMore.Click += delegate(Object sender, EventArgs args)
								{
									this.ReadMoreBlocking(20);
								};
                                listbox.Items.Add(rowMore);
								break;
						}
                        if (viewmode != ViewMode_Blocking || selectedIndex == -1)
						{
                            listbox.ScrollTop = 0;
						}

                        listbox.Invalidate();
						FrotherUI.DownloadUsersIconImage(users, true, delegate()
						{
							this.Invoke(new FormInvokeControl(listbox.Invalidate));
						});

						SetVisualForReloadButton(true);
						GC.Collect();
						Cursor.Current = Cursors.Default;
					}));
				};
			}
            else if (viewmode == ViewMode_List || viewmode == ViewMode_ListSubscribers)
            {
                // Own lists are fetched first and replace the box. Their completion then chains
                // the subscribed lists, which are appended under them with a fetching row of their
                // own.
                switch (viewmode)
                {
                    case ViewMode_List:
                        this._async = Twitter.make_async_lists_index(Conf.SelectedUser, -1L);
                        break;
                    case ViewMode_ListSubscribers:
                        this._async = Twitter.make_async_lists_subscriptions(Conf.SelectedUser, -1L);
                        break;
                }
                // 次のもっと表示
                this._async.CallReadingFunctionCount = 5;
                rowMore = new ListBoxExRowMore(Language.GetString("Word", "GETTING"));
                rowMore.Id = "MORE";
                listbox.Items.Add(rowMore);
                listbox.Invalidate();
                this._async.CompleteFunction = delegate()
                {
                    ListBoxExRowMore more = rowMore;
                    if (more != null)
                    {
                        Invoke(new FormInvokeControl(delegate()
                        {
                            try
                            {
                                more.ProgressMax = this._async.ContentLength;
                                more.ProgressValue = (int)responseData.Length;
                            }
                            catch (ObjectDisposedException) { }
                            catch { }
                        }));
                    }
                    this._async = null;

                    Dictionary<Int64, TwitterList> lists = new Dictionary<Int64, TwitterList>();
                    Json.JsonObject jso = Json.Json.Parse(responseData)[0];
                    // List owners go into the shared Twitter.Users, so the icon download after the
                    // second fetch covers them.
                    List<Int64> ids = Twitter.JsonParseLists(jso, lists, Twitter.Users);
                    responseData.Close();

                    Invoke(new FormInvokeControl(delegate()
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        if (viewmode == ViewMode_List)
                        {
                            listbox.Items.Clear();
                        }
                        else if (listbox.Items.Count > 0 && listbox.Items[listbox.Items.Count - 1].Id == "MORE")
                        {
                            listbox.Items.RemoveAt(listbox.Items.Count - 1);
                        }

                        ListBoxExRow row = null;
                        for (int i = 0; i < ids.Count; i++)
                        {
                            row = new ListBoxExRowList(lists[ids[i]]);
                            listbox.Items.Add(row);
                            addHeight += row.Height;
                        }

                        listbox.ScrollTop = 0;
                        listbox.Invalidate();
                        if (viewmode == ViewMode_List)
                        {
                            // _async is already null, so this chained fetch is accepted. Icons are
                            // downloaded only once it completes.
                            this.GetTwitterData(ViewMode_ListSubscribers, -1, 20);
                        }
                        else
                        {
                            FrotherUI.DownloadUsersIconImage(Twitter.Users, true, delegate()
                            {
                                this.Invoke(new FormInvokeControl(listbox.Invalidate));
                            });
                        }

                        SetVisualForReloadButton(true);
                        GC.Collect();
                        Cursor.Current = Cursors.Default;

                    }));
                };
            }

            // Wiring common to all branches: the body goes into responseData, the reading callback
            // updates the end row's progress, and the error callback undoes the visual state. The
            // download starts last.
            this._async.DataStream = responseData;
			this._async.ReadingFunction = delegate()
			{
				// Progress is ContentLength against the bytes received so far, drawn on the
				// current end row through Invoke.
				Invoke(new FormInvokeControl(delegate()
				{
					ListBoxExRowMore more = rowMore;
					if (more != null)
					{
						try
						{
							more.ProgressMax = this._async.ContentLength;
							more.ProgressValue = (int)responseData.Length;
							listbox.Invalidate();
						}
						catch (ObjectDisposedException) { }
						catch { }
					}
				}));
            };
            this._async.ErrorFunction = delegate ()
			{
				// The message is read before _async is cleared. On an older fetch the tapped row
				// gets its old text back so it can be tapped again. On a newer fetch the fetching
				// row is removed, including a reused home gap row. The error box then shows the
				// message in parentheses.
				string error = this._async.ErrorMessage;
				this._async = null;

				try
				{
					Invoke(new FormInvokeControl(delegate()
					{
                        if (rowMore != null && !getnewer)
                        {
                            rowMore.Text = lastLabel;
                            rowMore.ProgressValue = 0;
                        }
                        else if (rowMore != null)
                        {
                            listbox.Items.Remove(rowMore);
                        }
                    }));
				}
				catch (ObjectDisposedException) { }
				catch
				{
				}
                MessageBox.Show(Language.GetString("MessageBox","CANT_GET_DATA") + "(" + error + ")", "Frother");
                SetVisualForReloadButton(true);
				GC.Collect();
				Cursor.Current = Cursors.Default;
			};
            // Nothing is done when the response arrives; parsing waits for CompleteFunction.
            this._async.ResponseFunction = delegate() { };
            if (listbox != null)
            {
                listbox.Invalidate();
            }
            // The request starts only now, after every callback and the data stream have been set.
            this._async.BeginDownload();
		}

		#endregion

		#region Visual stuff

        private void SetVisualForReloadButton(bool on_off)
		{
			// Goes through Invoke so the fetch callbacks can call it too. While a request runs,
			// pbReload shows the loading image, and both it and mnReload (which SetMenu points at
			// the NewTL item) are disabled.
			Invoke(new FormInvokeControl(delegate ()
			{
				if (on_off)
				{
					this.pbReload.Image = Properties.Resources.TL;
					this.pbReload.Enabled = true;
					this.mnReload.Enabled = true;

				}
				else
				{
					this.pbReload.Image = Properties.Resources.TLLoading;
					this.pbReload.Enabled = false;
					this.mnReload.Enabled = false;
				}
			}));
		}

        /// <summary>
        /// Parameterless delegate used to pass anonymous methods to Invoke.
        /// </summary>
        private delegate void FormInvokeControl();

		#endregion

		#region Menus

		/// <summary>
		/// 設定メニュー
		/// </summary>
		private void mnConf_Click(object sender, EventArgs e)
		{
			FormConf fconf = new FormConf();

			// Theme values are captured before the dialog so changes can be detected. On OK, a
			// change to icon size, text font or view order forces LoadStatuses to rebuild all
			// rows, and an info font change also rebuilds the Twitter info font. SetupScreen and
			// SetMenu always run again, since colours, layout and menu configuration may have
			// changed. Cancel changes nothing.
			int iconSize = Conf.CurrentTheme.IconSize;
			string textFontName = Conf.CurrentTheme.TextFontName;
			int textFontSize = Conf.CurrentTheme.TextFontSize;
			int infoFontSize = Conf.CurrentTheme.InfoFontSize;
			string infoFontName = Conf.CurrentTheme.InfoFontName;
			bool reverseView = Conf.ReverseView;
			fconf.ShowDialog();
			Boolean canceled = fconf.Cancel;
			fconf.Dispose();
			Activate();
			if(!canceled)
			{
				Cursor.Current = Cursors.WaitCursor;
                bool reload = false;
				if(Conf.CurrentTheme.IconSize != iconSize ||
					Conf.CurrentTheme.TextFontName != textFontName ||
					Conf.CurrentTheme.TextFontSize != textFontSize ||
					Conf.ReverseView != reverseView)
				{
					reload = true;
				}
				if (Conf.CurrentTheme.InfoFontName != infoFontName ||
					Conf.CurrentTheme.InfoFontSize != infoFontSize)
				{
                    Twitter.SetInformationFont(new Font(Conf.CurrentTheme.InfoFontName, Conf.CurrentTheme.InfoFontSize, FontStyle.Bold));
                    reload = true;
				}
                SetupScreen();
                if (reload)
				{
					this.LoadStatuses();
					lsStatuses.Invalidate();
				}
				SetMenu();
				GC.Collect();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// ホームTLメニュー
		/// </summary>
		private void mnHome_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_HomeTimeline);
		}

		/// <summary>
		/// 返信メニュー
		/// </summary>
		private void mnReplies_Click(object sender, EventArgs e)
		{
			// ChangeMode runs first because it creates the box on first use. A fetch starts only
			// while the box is empty, so switching back later shows the rows already there, and
			// reloading is left to btReload_Click. The handlers below follow the same pattern.
			this.ChangeMode(ViewMode_Mentions);
            if (_listbox[ViewMode_Mentions].Items.Count == 0)
            {
                this.GetTwitterData(ViewMode_Mentions,-1,20);
            }
		}

		/// <summary>
		/// DMメニュー
		/// </summary>
		private void mnInbox_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_DirectMessage);
            if (_listbox[ViewMode_DirectMessage].Items.Count == 0)
			{
                this.GetTwitterData(ViewMode_DirectMessage, -1, 20);
			}
		}

		/// <summary>
		/// 送信済DMメニュー
		/// </summary>
		private void mnSent_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_SentMessage);
            if (_listbox[ViewMode_SentMessage].Items.Count == 0)
			{
                this.GetTwitterData(ViewMode_SentMessage, -1, 20);
			}
		}

		/// <summary>
		/// お気に入りメニュー
		/// </summary>
		private void mnFavorites_Click(object sender, EventArgs e)
		{
            this.ChangeMode(ViewMode_Favorites);
            if (_listbox[ViewMode_Favorites].Items.Count == 0)
			{
                this.GetTwitterData(ViewMode_Favorites, -1, 20);
			}
		}

		/// <summary>
		/// リストメニュー
		/// </summary>
		private void mnLists_Click(object sender, EventArgs e)
		{
            this.ChangeMode(ViewMode_List);
            if (_listbox[ViewMode_List].Items.Count == 0)
			{
                this.GetTwitterData(ViewMode_List, -1, 20);
			}
		}

		/// <summary>
		/// フォローメニュー
		/// </summary>
		private void mnFollowing_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_Friends);
            if (_listbox[ViewMode_Friends].Items.Count == 0)
			{
                this.GetTwitterData(ViewMode_Friends, -1, 20);
			}
		}

		/// <summary>
		/// フォロワーメニュー
		/// </summary>
		private void mnFollowers_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_Followers);
            if (_listbox[ViewMode_Followers].Items.Count == 0)
			{
				this.GetTwitterData(ViewMode_Followers, -1, 20);
			}
		}

		private void mnBlocking_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_Blocking);
            if (_listbox[ViewMode_Blocking].Items.Count == 0)
			{
				this.GetTwitterData(ViewMode_Blocking, -1, 20);
			}
		}

		private void mnRetweetedToMe_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_RetweetedToMe);
            if (_listbox[ViewMode_RetweetedToMe].Items.Count == 0)
			{
				this.GetTwitterData(ViewMode_RetweetedToMe, -1, 20);
			}
		}

		private void mnRetweetedByMe_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_RetweetedByMe);
            if (_listbox[ViewMode_RetweetedByMe].Items.Count == 0)
			{
				this.GetTwitterData(ViewMode_RetweetedByMe, -1, 20);
			}
		}

		private void mnRetweetsOfMe_Click(object sender, EventArgs e)
		{
			this.ChangeMode(ViewMode_RetweetedOfMe);
            if (_listbox[ViewMode_RetweetedOfMe].Items.Count == 0)
			{
				this.GetTwitterData(ViewMode_RetweetedOfMe, -1, 20);
			}
		}

		/// <summary>
		/// リストメニュー
		/// </summary>
		private void miList_Click(object sender, EventArgs e)
		{
			// The clicked item's text is the view key, for example "@owner/slug". ChangeMode
			// creates its box and titles the view with that text.
			string viewmode = (sender as MenuItem).Text;
            this.ChangeMode(viewmode);
            if (_listbox[viewmode].Items.Count == 0)
			{
				this.GetTwitterData(viewmode, -1, 20);
			}
		}

        /// <summary>
        /// ブックマークメニュー
        /// </summary>
        private void mnBookmark_Click(object sender, EventArgs e)
        {
            // Bookmarks come from Conf.Bookmarks, not the network, so the box is rebuilt on every
            // visit.
            this.ChangeMode(ViewMode_Bookmarks);
            UpdateBookmarks();
        }

		/// <summary>
		/// ユーザーストーリームメニュー
		/// </summary>
		private void mnUserStream_Click(object sender, EventArgs e)
		{
            // The stream starts only on request. An empty stream view with no running thread gets
            // a start row whose click calls StartUserStream_Click. _listbox[this._viewMode] is the
            // stream box here, because ChangeMode has just switched to it.
            this.ChangeMode(ViewMode_UserStream);
            ListBoxEx userStreamListBox = _listbox[ViewMode_UserStream];
            if (userStreamListBox.Items.Count == 0 && _threadUserStream == null)
            {
                ListBoxExRowMore rowStart = new ListBoxExRowMore(Language.GetString("Word", "STREAM_STARTED"));
                rowStart.Id = "START";
                rowStart.Click += StartUserStream_Click;
                _listbox[this._viewMode].Items.Add(rowStart);
            }
		}

        private void ChangeMode(string mode)
        {
            string val = "";
            // Every box is deselected, set back to single selection and hidden, and the
            // multi-select check is cleared. An unknown key gets a new box, themed as SetupScreen
            // does it and placed over lsStatuses with the same size and anchors. The target is
            // then shown, enabled, focused and drawn, the others stop drawing, and the title label
            // gets the view's caption, or the key itself for list keys.
            if (_viewMode == mode)
            {
                return;
            }

            _viewMode = mode;
            miMultiSelected.Checked = false;
            foreach (string key in _listbox.Keys)
            {
                _listbox[key].ClearSelected();
                _listbox[key].SelectionMode = SelectionMode.One;
                _listbox[key].Visible = false;
                _listbox[key].Enabled = false;
            }
            ListBoxEx listbox = null;
            if (!_listbox.ContainsKey(mode))
            {
                listbox = new ListBoxEx();
                listbox.Text = mode;
                listbox.Border.Top = true;
                listbox.Border.Bottom = true;
                listbox.BackColor = Conf.CurrentTheme.BackgroundColor;
                listbox.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
                listbox.LineColor = Conf.CurrentTheme.LineColor;
                listbox.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
                listbox.BackGroundImage = _backgroundImage;
                listbox.BackGroundAlignment = Conf.CurrentTheme.BackGroundAlign;
                listbox.InertiaScroll = true;
                listbox.Click += list_Click;
                listbox.ContextMenu = cmPopup;
                plMain.Controls.Add(listbox);
                // Geometry is copied after the box joins plMain, taking the size of lsStatuses,
                // which SetupScreen computed.
                listbox.Anchor = lsStatuses.Anchor;
                listbox.Height = lsStatuses.Height;
                listbox.Width = lsStatuses.Width;
                listbox.Top = lsStatuses.Top;
                listbox.Left = lsStatuses.Left;
                _listbox.Add(mode, listbox);
            }
            else
            {
                listbox = _listbox[mode];
            }

            listbox.Visible = true;
            listbox.ScreenUpdating = true;
            listbox.Enabled = true;
            listbox.Focus();
            listbox.Refresh();
            foreach (string key in _listbox.Keys)
            {
                if (key != mode)
                {
                    _listbox[key].Visible = false;
                    _listbox[key].ScreenUpdating = false;
                    _listbox[key].Enabled = false;
                }
            }
            switch (mode)
            {
                case ViewMode_HomeTimeline:
                    val = Language.GetString("Word", ViewMode_HomeTimeline);
                    break;
                case ViewMode_Mentions:
                    val = string.Format(Language.GetString("Word", "MENTIONS"), Conf.SelectedUser);
                    break;
                case ViewMode_DirectMessage:
                    val = Language.GetString("Word", "DM");
                    break;
                case ViewMode_Favorites:
                    val = Language.GetString("Word", "FAVORITES");
                    break;
                case ViewMode_RetweetedToMe:
                    val = Language.GetString("Word", "RETWEETED_TO_ME");
                    break;
                case ViewMode_RetweetedByMe:
                    val = Language.GetString("Word", "RETWEETED_BY_ME");
                    break;
                case ViewMode_RetweetedOfMe:
                    val = Language.GetString("Word", "RETWEETS_OF_ME");
                    break;
                case ViewMode_SentMessage:
                    val = Language.GetString("Word", "DM_SENT");
                    break;
                case ViewMode_Friends:
                    val = Language.GetString("Word", "FOLLOWING");
                    break;
                case ViewMode_Followers:
                    val = Language.GetString("Word", "FOLLOWERS");
                    break;
                case ViewMode_Blocking:
                    val = Language.GetString("Word", "BLOCKING");
                    break;
                case ViewMode_List:
                    val = Language.GetString("Word", "LISTS");
                    break;
                case ViewMode_Bookmarks:
                    val = Language.GetString("Word", "BOOKMARKS");
                    break;
                case ViewMode_UserStream:
                    val = Language.GetString("Word", "USER_STREAM");
                    break;
                default:
                    val = mode;
                    break;
            }
            lbTitle.Text = val;
        }

        private void StartUserStream_Click(Object sender, EventArgs args)
        {
            // Started by the start row's click. The selected row, which is that start row, is
            // removed, and streaming runs on a lowest-priority background thread. When
            // StartedUserStreaming returns after a stop, an error or the last retry, a new start
            // row is put at the newest end and _threadUserStream is cleared.
            ListBoxEx userStreamListBox = _listbox[ViewMode_UserStream];
            userStreamListBox.Items.RemoveAt(userStreamListBox.SelectedIndex);
            userStreamListBox.SelectedIndex = -1;
            _threadUserStream = new Thread(delegate ()
            {
                StartedUserStreaming();

                this.Invoke(new FormInvokeControl(delegate()
                {
                    ListBoxExRowMore rowStart = new ListBoxExRowMore(Language.GetString("Word", "STREAM_STARTED"));
                    rowStart.Id = "START";
                    rowStart.Click += StartUserStream_Click;
                    if (Conf.ReverseView)
                    {
                        userStreamListBox.Items.Add(rowStart);
                    }
                    else
                    {
                        userStreamListBox.Items.Insert(0, rowStart);
                    }
                }));
                _threadUserStream = null;
            });
            // As a background thread, it does not keep the process alive at exit.
            _threadUserStream.IsBackground = true;
            _threadUserStream.Priority = ThreadPriority.Lowest;
            _threadUserStream.Start();
        }
		/// <summary>
		/// 終了メニュー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnQuit_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(Language.GetString("Main", "Q_QUIT"), "Frother", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
			{
				// Close raises Closed, whose handler calls ProgramExit.
				Close();
			}
		}

        /// <summary>
        /// プログラム終了
        /// </summary>
		private void Frother_Closed(object sender, EventArgs e)
		{
			ProgramExit();
		}

		/// <summary>
		/// PostQuitMessage from the Windows CE core library puts a quit message on this thread's
		/// queue.
		/// </summary>
		[DllImport("coredll")]
		private static extern void PostQuitMessage(int exitCode);

        /// <summary>
        /// プログラム終了
        /// </summary>
		private void ProgramExit()
		{
			// Both the quit message and Application.Exit are used; Frother_Load can reach here
			// before the form has been shown.
			PostQuitMessage(0);
			Application.Exit();
		}

		/// <summary>
		/// 発信メニュー
		/// </summary>
		private void btSend_Click(object sender, EventArgs e)
		{
            // The view is remembered before the modal dialog. Every box is disabled and stops
            // drawing while the dialog is open; afterwards only that view's box is enabled,
            // focused and drawn again.
            string viewmode = _viewMode;
            foreach (string key in _listbox.Keys)
            {
                _listbox[key].Enabled = false;
                _listbox[key].ScreenUpdating = false;
            }
            using (FormUpdate form = new FormUpdate())
			{
				form.ShowDialog();
				form.Dispose();
				Activate();
            }

            // 分離した_displayの再描画
            {
                ListBoxEx listbox = _listbox[viewmode];
                listbox.Enabled = true;
                listbox.ScreenUpdating = true;
                listbox.Focus();
                listbox.Refresh();
            }
        }

		/// <summary>
		/// 再読み込み
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btReload_Click(object sender, EventArgs e)
		{
			// Reload always asks for the newest items (selectedIndex -1): the home view with
			// Conf.HomeTimeLineCount, the other network views with 20, and bookmarks from the
			// configuration. Keys not listed here do nothing, except list timelines starting with
			// "@".
			switch (_viewMode)
			{
				case ViewMode_HomeTimeline:
					this.GetTwitterData(ViewMode_HomeTimeline, -1, Conf.HomeTimeLineCount);
					break;
				case ViewMode_Mentions:
					this.GetTwitterData(ViewMode_Mentions, -1, 20);
					break;
				case ViewMode_DirectMessage:
					this.GetTwitterData(ViewMode_DirectMessage, -1, 20);
					break;
				case ViewMode_SentMessage:
					this.GetTwitterData(ViewMode_SentMessage, -1, 20);
					break;
				case ViewMode_Favorites:
					this.GetTwitterData(ViewMode_Favorites, -1, 20);
					break;
				case ViewMode_RetweetedToMe:
					this.GetTwitterData(ViewMode_RetweetedToMe, -1, 20);
					break;
				case ViewMode_RetweetedByMe:
					this.GetTwitterData(ViewMode_RetweetedByMe, -1, 20);
					break;
				case ViewMode_RetweetedOfMe:
					this.GetTwitterData(ViewMode_RetweetedOfMe, -1, 20);
					break;
				case ViewMode_Friends:
					this.GetTwitterData(ViewMode_Friends, -1, 20);
					break;
				case ViewMode_Followers:
					this.GetTwitterData(ViewMode_Followers, -1, 20);
					break;
				case ViewMode_Blocking:
					this.GetTwitterData(ViewMode_Blocking, -1, 20);
					break;
				case ViewMode_List:
					this.GetTwitterData(ViewMode_List, -1, 20);
					break;
                case ViewMode_Bookmarks:
                    this.UpdateBookmarks();
                    break;
                default:
                    if(_viewMode.StartsWith("@"))
                    {
                        GetTwitterData(_viewMode, -1, 20);
                    }
					break;
            }
        }

        /// <summary>
        /// ブックマーク内容の更新
        /// </summary>
        private void UpdateBookmarks()
        {
            ListBoxEx l = _listbox[ViewMode_Bookmarks];
            // Drawing is suspended while the box is refilled from Conf.Bookmarks in stored order.
            l.ScreenUpdating = false;
            l.Items.Clear();
            for (int i = 0; i < Conf.Bookmarks.Count; i++)
            {
                l.Items.Add(new ListBoxExRowBookmark(Conf.Bookmarks[i]));
            }
            l.ScreenUpdating = true;
            l.Visible = true;
            l.Enabled = true;
            l.Focus();
            l.Refresh();
        }

        /// <summary>
        /// クリアメニュー
        /// </summary>
        private void mnClearTL_Click(object sender, EventArgs e)
		{
			switch (_viewMode)
			{
				case ViewMode_HomeTimeline:
                    // Clearing the home view keeps one "MORE" row so older statuses can still be
                    // read: the last row if it is one, otherwise the first. The status cache and
                    // highest id are also reset, so the next newer fetch sends since -1.
                    ListBoxExRowMore more = null;
                    ListBoxExRowMore more2 = null;
                    ListBoxEx homelb = _listbox[ViewMode_HomeTimeline];
                    if (homelb.Items.Count > 0 && homelb.Items[0].ToString().EndsWith("ListBoxExRowMore"))
                    {
                        more = homelb.Items[0] as ListBoxExRowMore;
                    }
                    if (homelb.Items.Count > 0 && homelb.Items[homelb.Items.Count - 1].ToString().EndsWith("ListBoxExRowMore"))
                    {
                        more2 = homelb.Items[homelb.Items.Count - 1] as ListBoxExRowMore;
                    }
                    // A box holding a single "MORE" row has it at both ends; clearing more2 keeps
                    // it from being added twice.
                    if (more == more2)
                    {
                        more2 = null;
                    }

                    homelb.Items.Clear();
                    if (more2 != null)
                    {
                        homelb.Items.Add(more2);
                        if (more != null)
                        {
                            more = null;
                        }
                    }
                    else if (more != null)
                    {
                        homelb.Items.Add(more);
                    }
                    Twitter.Statuses.Clear();
                    this._max_id_in_hometimeline = 0L;
                    _listbox[ViewMode_HomeTimeline].Invalidate();
                    break;

				// These views lose every row, including their "MORE" row. Because the box is then
				// empty, the next menu visit fetches it again.
				case ViewMode_Mentions:
				case ViewMode_DirectMessage:
				case ViewMode_SentMessage:
				case ViewMode_Favorites:
				case ViewMode_RetweetedByMe:
				case ViewMode_RetweetedOfMe:
				case ViewMode_RetweetedToMe:
                case ViewMode_ListTL:
				case ViewMode_Friends:
				case ViewMode_Followers:
				case ViewMode_Blocking:
				case ViewMode_List:
					// リストアイテムだけクリアしておく
                    _listbox[_viewMode].Items.Clear();
                    _listbox[_viewMode].Invalidate();
					break;

				case ViewMode_UserStream:
                    // The stream view is emptied and, unless the stream is running, given a fresh
                    // start row.
                    _listbox[ViewMode_UserStream].Items.Clear();
                    if (_threadUserStream == null)
                    {
                        ListBoxExRowMore rowStart = new ListBoxExRowMore(Language.GetString("Word", "STREAM_STARTED"));
                        rowStart.Id = "START";
                        rowStart.Click += StartUserStream_Click;
                        _listbox[ViewMode_UserStream].Items.Add(rowStart);
                    }
                    _listbox[ViewMode_UserStream].Invalidate();
					break;
			}
			GC.Collect();
		}

        /// <summary>
        /// ブックマーク編集メニュー
        /// </summary>
        private void mnEditBookmarks_Click(object sender, EventArgs e)
        {
            using (FormEditBookmarks form = new FormEditBookmarks())
            {
                form.ShowDialog();
                Activate();
            }
        }

        /// <summary>
        /// 検索
        /// </summary>
        private void mnSearch_Click(object sender, EventArgs e)
        {
            using (FormSearch form = new FormSearch())
            {
                form.ShowDialog();
                Activate();
            }
            GC.Collect();
        }

        /// <summary>
        /// ListBoxのクリック
        /// </summary>
        private void list_Click(object sender, EventArgs e)
        {
            // The menu entry count is taken before any dialog opens, so SetMenu runs only if a
            // dialog changed Conf.MenuItems. Only a click in single-selection mode opens anything.
            // The selection is cleared first, and the row's type name picks the dialog.
            int taskCount = Conf.MenuItems.Count;
            ListBoxEx listbox = (ListBoxEx)sender;
            string viewmode = _viewMode;

            if (listbox.SelectedIndex != -1 && listbox.SelectionMode == SelectionMode.One)
            {
                int selectedIndex = listbox.SelectedIndex;
                listbox.SelectedIndex = -1;

                switch (listbox.Items[selectedIndex].ToString())
                {
                    case "dive.ListBoxExRowStatus":
                        using (FormStatus form = new FormStatus())
                        {
                            listbox.Enabled = false;
                            listbox.ScreenUpdating = false;
                            form.SetStatus((listbox.Items[selectedIndex] as ListBoxExRowStatus).Status, (listbox.Items[selectedIndex] as ListBoxExRowStatus).Status.User);
                            form.ShowDialog();
                            listbox.Enabled = true;
                            listbox.ScreenUpdating = true;
                            listbox.Refresh();
                            listbox.Focus();
                            Activate();
                        }
                        break;
                    case "dive.ListBoxExRowList":
                        using (FormListsTL form = new FormListsTL())
                        {
                            form.SaveIcons = true;
                            form.SetFullNameWithLoad((listbox.Items[selectedIndex] as ListBoxExRowList).Item.FullName);
                            form.ShowDialog();
                            Activate();
                        }
                        break;
                    case "dive.ListBoxExRowUser":
                        // In the blocked users view, a user row opens the profile dialog instead
                        // of the user's timeline.
                        if (viewmode == ViewMode_Blocking)
                        {
                            using (FormUser form = new FormUser())
                            {
                                form.SetUser(((ListBoxExRowUser)listbox.Items[selectedIndex]).Item);
                                form.ShowDialog();
                                Activate();
                            }
                            break;
                        }
                        using (FormUserTL f = new FormUserTL())
                        {
                            f.SetUser(((ListBoxExRowUser)listbox.Items[selectedIndex]).Item);
                            f.ShowDialog();
                            Activate();
                        }
                        break;
                    case "dive.ListBoxExRowBookmark":
                        Bookmark bm = ((ListBoxExRowBookmark)listbox.Items[selectedIndex]).Item;
                        switch (bm.Type)
                        {
                            case "User":
                                using (FormUserTL f = new FormUserTL())
                                {
                                    f.SetUser(bm.Value);
                                    f.ShowDialog();
                                    Activate();
                                }
                                break;

                            case "List":
                                using (FormListsTL form = new FormListsTL())
                                {
                                    form.SaveIcons = true;
                                    form.SetFullNameWithLoad(bm.Value);
                                    form.ShowDialog();
                                    Activate();
                                }
                                break;

                            case "Status":
                                using (FormStatus form = new FormStatus())
                                {
                                    // A status bookmark stores its id as text. The dialog opens
                                    // only if GetStatus reports that it loaded the status.
                                    if (form.GetStatus(long.Parse(bm.Id)))
                                    {
                                        form.ShowDialog();
                                        Activate();
                                    }
                                }
                                break;

                            case "Search":
                                using (FormSearch form = new FormSearch())
                                {
                                    form.Search(bm.Value);
                                    form.ShowDialog();
                                    Activate();
                                }
                                break;
                        }
                        break;
                    default:
                        break;
                }
                if (taskCount != Conf.MenuItems.Count)
                {
                    SetMenu();
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// 発信前メニュー設定
        /// </summary>
        private void cmPopup_Popup(object sender, EventArgs e)
        {
            // All status list boxes share cmPopup, so the source control tells which box was
            // pressed. The menu is rebuilt on each popup from the selected row. A "MORE" row in
            // the home or mentions view offers larger reads of 50 to 200, statuses and users get
            // action items, and bookmarks get a remove item. Anything else, or no selection, gives
            // an empty menu.
            ListBoxEx listbox = (ListBoxEx)cmPopup.SourceControl;
            int index = listbox.SelectedIndex;
            ListBoxExRow row;
            if (index != -1)
            {
                row = listbox.Items[index];

                if (row.ToString().EndsWith("ListBoxExRowMore"))
                {
                    cmPopup.MenuItems.Clear();
                    switch (_viewMode)
                    {
                        case ViewMode_HomeTimeline:
                            MenuItem item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_50");
                            // These reads pass the box's SelectedIndex at click time, so they act
                            // on the "MORE" row that was selected when the menu opened.
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreHomeTimeLine(50);
                            };
                            cmPopup.MenuItems.Add(item);
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_100");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreHomeTimeLine(100);
                            };
                            cmPopup.MenuItems.Add(item);
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_150");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreHomeTimeLine(150);
                            };
                            cmPopup.MenuItems.Add(item);
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_200");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreHomeTimeLine(200);
                            };
                            cmPopup.MenuItems.Add(item);
                            break;
                        case ViewMode_Mentions:
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_50");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreMentions(50);
                            };
                            cmPopup.MenuItems.Add(item);
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_100");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreMentions(100);
                            };
                            cmPopup.MenuItems.Add(item);
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_150");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreMentions(150);
                            };
                            cmPopup.MenuItems.Add(item);
                            item = new MenuItem();
                            item.Text = Language.GetString("Main", "MORE_200");
                            item.Click += delegate(Object sender2, EventArgs args)
                            {
                                this.ReadMoreMentions(200);
                            };
                            cmPopup.MenuItems.Add(item);
                            break;
                    }
                }
                else if (row.ToString().EndsWith("ListBoxExRowStatus"))
                {
                    // メッセージ
                    cmPopup.MenuItems.Clear();
                    MenuItem item = new MenuItem();
                    item.Text = Language.GetString("Word", "OPEN");
                    item.Click += FrotherUI.ContextMenuOpenTweet;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "RETWEET");
                    item.Click += FrotherUI.ContextMenuRetweet;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "RT");
                    item.Click += FrotherUI.ContextMenuRT;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "FAVORITES");
                    item.Click += FrotherUI.ContextMenuAddFavorite;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "REPLY");
                    item.Click += FrotherUI.ContextMenuReply;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "SEND_DM");
                    item.Click += FrotherUI.ContextMenuDM;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "PROFILE");
                    item.Click += FrotherUI.ContextMenuProfile;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "TIMELINE");
                    item.Click += FrotherUI.ContextMenuUserTL;
                    cmPopup.MenuItems.Add(item);
                }
                else if (row.ToString().EndsWith("ListBoxExRowUser"))
                {
                    // ユーザのメニュー
                    cmPopup.MenuItems.Clear();
                    MenuItem item = new MenuItem();
                    item.Text = Language.GetString("Word", "REPLY");
                    item.Click += FrotherUI.ContextMenuReply;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "SEND_DM");
                    item.Click += FrotherUI.ContextMenuDM;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "PROFILE");
                    item.Click += FrotherUI.ContextMenuProfile;
                    cmPopup.MenuItems.Add(item);
                    item = new MenuItem();
                    item.Text = Language.GetString("Word", "TIMELINE");
                    item.Click += FrotherUI.ContextMenuUserTL;
                    cmPopup.MenuItems.Add(item);
                }
                else if (row.ToString().EndsWith("ListBoxExRowBookmark"))
                {
                    cmPopup.MenuItems.Clear();
                    // ブックマーク
                    MenuItem item = new MenuItem();
                    item.Text = Language.GetString("Main", "REMOVE");
                    item.Click += BookmarkRemove;
                    cmPopup.MenuItems.Add(item);
                }
                else
                {
                    cmPopup.MenuItems.Clear();
                }
            }
            else
            {
                cmPopup.MenuItems.Clear();
            }
        }

        /// <summary>
        /// 指定のブックマークを削除する
        /// </summary>
        private void BookmarkRemove(object sender, EventArgs e)
        {
            // Acts only when the selected row is a bookmark row. The bookmark is removed from the
            // configuration, which is saved, and then from the box that holds it.
            int index = _listbox[ViewMode_Bookmarks].SelectedIndex;
            if (index != -1 && _listbox[ViewMode_Bookmarks].Items[index].ToString().EndsWith("ListBoxExRowBookmark"))
            {
                ListBoxExRowBookmark row = _listbox[ViewMode_Bookmarks].Items[index] as ListBoxExRowBookmark;
                Conf.Bookmarks.Remove(row.Item);
                Conf.SaveBookmark();
                row.Parent.Items.Remove(row);
                _listbox[ViewMode_Bookmarks].SelectedIndex = -1;
            }
        }

		#endregion

		#region Read more

		/// <summary>
		/// ホームTLのもっと読み
		/// </summary>
		private void ReadMoreHomeTimeLine(int count)
		{
			// Every read-more helper passes the box's SelectedIndex, which is the tapped "MORE"
			// row, as GetTwitterData's selectedIndex.
			GetTwitterData(ViewMode_HomeTimeline, _listbox[ViewMode_HomeTimeline].SelectedIndex, count);
		}

		/// <summary>
		/// 返信のもっと読み
		/// </summary>
		private void ReadMoreMentions(int count)
		{
			GetTwitterData(ViewMode_Mentions, _listbox[ViewMode_Mentions].SelectedIndex, count);
		}

		/// <summary>
		/// DMのもっと読み
		/// </summary>
		private void ReadMoreDirectMessage(int count)
		{
			GetTwitterData(ViewMode_DirectMessage, _listbox[ViewMode_DirectMessage].SelectedIndex, count);
		}

		/// <summary>
		/// 送信済みDMのもっと読み
		/// </summary>
		private void ReadMoreSentMessage(int count)
		{
			GetTwitterData(ViewMode_SentMessage, _listbox[ViewMode_SentMessage].SelectedIndex, count);
        }

		/// <summary>
		/// お気に入りのもっと読み
		/// </summary>
		private void ReadMoreFavorites(int count)
		{
			GetTwitterData(ViewMode_Favorites, _listbox[ViewMode_Favorites].SelectedIndex, count);
        }

		private void ReadMoreRetweetedToMe(int count)
		{
			GetTwitterData(ViewMode_RetweetedToMe, _listbox[ViewMode_RetweetedToMe].SelectedIndex, count);
        }

		private void ReadMoreRetweetedByMe(int count)
		{
			GetTwitterData(ViewMode_RetweetedByMe, _listbox[ViewMode_RetweetedByMe].SelectedIndex, count);
        }

		private void ReadMoreRetweetedOfMe(int count)
		{
			GetTwitterData(ViewMode_RetweetedOfMe, _listbox[ViewMode_RetweetedOfMe].SelectedIndex, count);
        }

        /// <summary>
        /// リストタイムラインのもっと読む
        /// </summary>
        private void ReadMoreListTL(int count, string listName)
        {
            // List timelines use the full "@owner/slug" key both for the box and for
            // GetTwitterData, which splits it.
            GetTwitterData(listName, _listbox[listName].SelectedIndex, count);
        }

		/// <summary>
		/// フォローのもっと読む
		/// </summary>
		private void ReadMoreFriends()
		{
			// Following and followers ignore count and move by cursor, so a fixed 20 is passed.
			GetTwitterData(ViewMode_Friends, _listbox[ViewMode_Friends].SelectedIndex, 20);
		}

		/// <summary>
		/// フォロワーのもっと読む
		/// </summary>
		private void ReadMoreFollowers()
		{
			GetTwitterData(ViewMode_Followers, _listbox[ViewMode_Followers].SelectedIndex, 20);
		}

		private void ReadMoreBlocking(int count)
		{
			GetTwitterData(ViewMode_Blocking, _listbox[ViewMode_Blocking].SelectedIndex, count);
		}
		#endregion

		private void lbTitle_Click(object sender, EventArgs e)
		{
			// The popup opens at a point given relative to lbTitle, the form's height below its
			// top edge.
			cmMainMenu.Show(lbTitle, new Point(0, this.Height));
		}

		private void btCount_Click(object sender, EventArgs e)
		{
			// Jumps to the rows of the last newer fetch, which are marked with LastGet. In reverse
			// view they are at the bottom: the first marked row goes to the top of the view,
			// clamped to the largest offset (the last row's bottom minus the box height; a bottom
			// at 2060 with height 472 gives 1588). In normal view they are at the top: the scan
			// stops at the first unmarked status, and the offset puts the lowest marked row at the
			// bottom of the view. Three 60-pixel rows give 180 - 472 = -292, clamped to 0.
			this.ChangeMode(ViewMode_HomeTimeline);
            ListBoxEx listbox = _listbox[ViewMode_HomeTimeline];
            int scrollTop = -1;
            bool found = false;

			if (Conf.ReverseView)
			{
                for (int i = 0; i < listbox.Items.Count; i++)
				{
                    if (listbox.Items[i].ToString().EndsWith("ListBoxExRowStatus"))
					{
                        ListBoxExRowStatus row = (ListBoxExRowStatus)listbox.Items[i];
						if (row.LastGet)
						{
							scrollTop = row.Top;
                            if (scrollTop > listbox.Items[listbox.Items.Count - 1].Top + listbox.Items[listbox.Items.Count - 1].Height - listbox.Height)
							{
                                scrollTop = listbox.Items[listbox.Items.Count - 1].Top + listbox.Items[listbox.Items.Count - 1].Height - listbox.Height;
							}

                            found = true;
							break;
						}
					}
				}
			}
			else
			{
                for (int i = 0; i < listbox.Items.Count; i++)
				{
                    if (listbox.Items[i].ToString().EndsWith("ListBoxExRowStatus"))
					{
                        ListBoxExRowStatus row = (ListBoxExRowStatus)listbox.Items[i];
						if (!row.LastGet)
						{
							break;
						}
						scrollTop = row.Top + row.Height - listbox.Height;						
                        found = true;
					}
				}
			}
			if (found)
			{
                if (scrollTop < 0)
                {
                    scrollTop = 0;
                }
                listbox.ScrollTop = scrollTop;
                listbox.Invalidate();
			}
			this.btCount.Visible = false;
		}

		private void btMCount_Click(object sender, EventArgs e)
		{
			// Goes through the mentions menu handler, so an empty mentions view is fetched, then
			// hides the count.
			this.mnReplies_Click(
				null,
				new EventArgs());
			this.btMCount.Visible = false;
		}

		private void miAdminUser_Click(object sender, EventArgs e)
		{
			using (FormAccountsList f = new FormAccountsList())
			{
				// The selected account is remembered before the dialog. No selection afterwards
				// exits the application; otherwise the chosen account's tokens are set. A changed
				// account aborts a pending request, rebuilds the menus (whose mentions caption
				// holds the account name) and reloads the saved logs of the new account.
				string user = Conf.SelectedUser;
				f.ShowDialog();
				if(String.IsNullOrEmpty(Conf.SelectedUser))
				{
					Application.Exit();
				}
                else
                {
                    OAuthHelper.SetAccessToken(Conf.Accounts[Conf.SelectedUser].access_token);
                    OAuthHelper.SetAccessTokenSecret(Conf.Accounts[Conf.SelectedUser].access_token_secret);
                }	
				if (Conf.SelectedUser != user)
				{
					if (this._async != null && !this._async.IsCompleted)
					{
                        this._async.Abort();
                        this._async = null;
                        SetVisualForReloadButton(true);
					}
					SetMenu();
					this.LoadStatuses();
				}
				f.Dispose();
				Activate();
			}
			GC.Collect();
		}

		private void miTest_Click(object sender, EventArgs e)
		{
            Cursor.Current = Cursors.WaitCursor;
			// Runs synchronously on the UI thread. The reply counts as OK when it begins with the
			// quoted word ok, and Twitter's rate limit counters are shown with the result.
			string reply = Twitter.test();
			string result = "NG";
			if(reply.StartsWith("\"ok\""))
			{
				result = "OK";
			}
            Cursor.Current = Cursors.Default;
            string message = String.Format("Twitter: {0}\nRate Limit: {1} / {2}",result, Twitter.RateLimitRemaining, Twitter.RateLimitLimit);

			MessageBox.Show(message, "Frother");
		}

		private void miAbortAPI_Click(object sender, EventArgs e)
		{
            if (_viewMode == ViewMode_UserStream)
            {
                if (_threadUserStream != null)
                {
                    // Stopping is cooperative: the reader checks Twitter.AbortThread before each
                    // byte and returns from there, so the stop takes effect only when the next byte
                    // arrives. _threadUserStream is cleared at once.
                    Twitter.AbortThread = true;
                    _threadUserStream = null;
                }
            }
            else if (this._async != null && !this._async.IsCompleted)
			{
                // Outside the stream view, the pending request is aborted and cleared at once, and
                // the reload visuals are restored.
                this._async.Abort();
                this._async = null;
                SetVisualForReloadButton(true);
			}
        }

        private void miMultiSelected_Click(object sender, EventArgs e)
        {
            // Toggles the current box between single and multiple selection, starting from an
            // empty selection. ChangeMode resets the box to single selection.
            ListBoxEx listbox = _listbox[_viewMode];
            listbox.ClearSelected();
            if (miMultiSelected.Checked)
            {
                listbox.SelectionMode = SelectionMode.One;
                miMultiSelected.Checked = false;
            }
            else
            {
                listbox.SelectionMode = SelectionMode.MultiSimple;
                miMultiSelected.Checked = true;
            }
        }

        private void miUserListToClipboard_Click(object sender, EventArgs e)
        {
            // Collects names from the selected rows of the current box: each status author, each
            // user row, and, for bookmarks, the stored value or user. Example: selected statuses
            // by b, a and b give "@a @b ".
            List<string> users = new List<string>();
            ListBoxEx listbox = _listbox[_viewMode];
            string str;
            for (int i = 0; i < listbox.Items.Count; i++)
            {
                if (listbox.Items[i].Selected)
                {
                    ListBoxExRow row = listbox.Items[i];
                    if (row.ToString().EndsWith("ListBoxExRowStatus"))
                    {
                        str = "@" + ((ListBoxExRowStatus)row).Status.User.ScreenName;
                        if (!users.Contains(str))
                        {
                            users.Add(str);
                        }
                    }
                    else if (row.ToString().EndsWith("ListBoxExRowUser"))
                    {
                        str = "@" + ((ListBoxExRowUser)row).Item.ScreenName;
                        if (!users.Contains(str))
                        {
                            users.Add(str);
                        }
                    }
                    else if (row.ToString().EndsWith("ListBoxExRowBookmark"))
                    {
                        string name = "";
                        switch (((ListBoxExRowBookmark)row).Item.Type)
                        {
                            case "Search":
                                break;

                            case "User":
                                name = ((ListBoxExRowBookmark)row).Item.Value;
                                break;

                            case "List":
                                name = ((ListBoxExRowBookmark)row).Item.Value;
                                break;

                            case "Status":
                                name = ((ListBoxExRowBookmark)row).Item.User;
                                break;
                        }
                        if (!String.IsNullOrEmpty(name) && !users.Contains(name))
                        {
                            users.Add(name);
                        }
                    }
                }
            }
            users.Sort();
            // Names are unique and sorted, joined by spaces with one space at the end. Bookmark
            // entries add the name they store, with no "@"; search bookmarks add nothing.
            str = String.Join(" ", users.ToArray()) + " ";
            Clipboard.SetDataObject(str);
        }

        /// <summary>
        /// TextBoxに文字列を貼り付ける
        /// </summary>
        /// <param name="str"></param>
        private void EditReplace(string str)
        {
            // Inserts text at txTweet's caret through the clipboard. The current clipboard object
            // is saved, the text is put on the clipboard, WM_PASTE is sent to the text box
            // synchronously, and the saved object is put back. If restoring fails, the clipboard
            // is set to an empty string.
            IDataObject backup_cdo = Clipboard.GetDataObject();
            Clipboard.SetDataObject(str);
            Microsoft.WindowsCE.Forms.Message msg = Microsoft.WindowsCE.Forms.Message.Create(txTweet.Handle, WM_PASTE, global::System.IntPtr.Zero, global::System.IntPtr.Zero);
            Microsoft.WindowsCE.Forms.MessageWindow.SendMessage(ref msg);
            try
            {
                Clipboard.SetDataObject(backup_cdo);
            }
            catch
            {
                Clipboard.SetDataObject("");
            }
        }

        private void miCut_Click(object sender, EventArgs e)
        {
            // Each edit item sends its message straight to the text box handle, so the text box
            // cuts, copies or pastes its own selection.
            Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create(txTweet.Handle, WM_CUT, global::System.IntPtr.Zero, global::System.IntPtr.Zero);
            Microsoft.WindowsCE.Forms.MessageWindow.SendMessage(ref m);
        }

        private void miCopy_Click(object sender, EventArgs e)
        {
            Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create(txTweet.Handle, WM_COPY, global::System.IntPtr.Zero, global::System.IntPtr.Zero);
            Microsoft.WindowsCE.Forms.MessageWindow.SendMessage(ref m);
        }

        private void miPaste_Click(object sender, EventArgs e)
        {
            Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create(txTweet.Handle, WM_PASTE, global::System.IntPtr.Zero, global::System.IntPtr.Zero);
            Microsoft.WindowsCE.Forms.MessageWindow.SendMessage(ref m);
        }

        // Tweetを送信する
        private void btTweet_Click(object sender, EventArgs e)
        {
            // Empty text is ignored. Otherwise the box and button are disabled and the input panel
            // is hidden until the post ends. The account's signature is appended if both switches
            // allow it, and the post runs on a lowest-priority background thread.
            string tweet = txTweet.Text;
            if (!String.IsNullOrEmpty(tweet))
            {
                txTweet.Enabled = false;
                btTweet.Enabled = false;
                if (ipOnOff.Enabled)
                {
                    ipOnOff.Enabled = false;
                }
                
                // シグネチャの追加
                Account account = Conf.Accounts[Conf.SelectedUser];
                if (_signature && account.add_signature)
                {
                    tweet = tweet + account.signature;
                }

                Status status = new Status();
                status.status = tweet;
                new Thread(delegate()
                {
                    // A reported error or any other exception shows the failure message from the
                    // worker thread; a disposed form or an aborted thread is ignored. Only success
                    // clears the text, and the finally block always asks, through Invoke, to
                    // re-enable the controls.
                    try
                    {
                        Twitter.status_update(account, status);

                        if (!String.IsNullOrEmpty(Twitter.ErrorMessage))
                        {
                            MessageBox.Show(Language.GetString("Update", "FAILT_TWEET"));
                        }
                        else
                        {
                            this.Invoke(new FormInvokeControl(delegate()
                            {
                                txTweet.Text = "";
                            }));
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Language.GetString("Update", "FAILT_TWEET"));
                    }
                    finally
                    {
                        this.Invoke(new FormInvokeControl(delegate() 
                        {
                            txTweet.Enabled = true;
                            btTweet.Enabled = true;
                        }));
                    }
                }){IsBackground = true, Priority = ThreadPriority.Lowest}.Start();
            }
            GC.Collect();
        }

        private void ipOnOff_EnabledChanged(object sender, EventArgs e)
        {
            // plMain is resized so its anchored lists and panels stay above the soft input panel.
            // A 600-pixel form with a 200-pixel panel leaves 400.
            if (ipOnOff.Enabled)
            {
                // Input Panelを表示状態
                plMain.Height = this.Height - ipOnOff.Bounds.Height;
            }
            else
            {
                // Input Panelを非表示状態
                plMain.Height = this.Height;
            }
        }

        private void txTweet_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys leave the multi-line box at its edges. Up with no newline before the
            // caret (caret on the first line) focuses the current list, and Down with no newline
            // at or after the caret focuses the send button. With "ab\ncd", caret 1 plus Up goes
            // to the list, and caret 4 plus Down goes to the button.
            switch (e.KeyCode) {
                // 上端で上が押されたらリストボックスへ
                case Keys.Up:
                    if (txTweet.Text.IndexOf("\n", 0, txTweet.SelectionStart) == -1) {
                        e.Handled = true;
                        _listbox[_viewMode].Focus();
                    }
                    break;
                case Keys.Down:
                    if (txTweet.Text.IndexOf("\n", txTweet.SelectionStart) == -1) {
                        e.Handled = true;
                        btTweet.Focus();
                    }
                    break;
            }
        }

        private void miInsertUser_Click(object sender, EventArgs e)
        {
            using (FormItemSelect fs = new FormItemSelect())
            {
                // Offers every cached user's screen name once, sorted and prefixed with "@". A
                // chosen entry is inserted at the caret through EditReplace.
                fs.ClearItems();
                List<string> names = new List<string>();
                foreach (long id in Twitter.Users.Keys)
                {
                    string name = Twitter.Users[id].ScreenName;
                    if (!names.Contains(name))
                    {
                        names.Add(name);
                    }
                }
                names.Sort();
                foreach (string name in names)
                {
                    fs.AddItem(String.Format("@{0}", name));
                }
                fs.ShowDialog();
                if (!fs.Cancel)
                {
                    EditReplace(fs.SelectedItem);
                }
                fs.Dispose();
                Activate();
            }
        }

        private void miInsertTag_Click(object sender, EventArgs e)
        {
            using (FormItemSelect fs = new FormItemSelect())
            {
                fs.ClearItems();
                // Tags are Conf.Tags split on commas and listed as they are, spaces included. An
                // empty setting yields one empty entry.
                string[] tags = Conf.Tags.Split(',');
                foreach (string tag in tags)
                {
                    fs.AddItem(String.Format("{0}", tag));
                }
                fs.ShowDialog();
                if (!fs.Cancel)
                {
                    EditReplace(fs.SelectedItem);
                }
                fs.Dispose();
                Activate();
            }
        }

        /// <summary>
        /// Certificate policy installed globally before each stream connection attempt. It accepts
        /// a server certificate only when the platform reports problem code 0.
        /// </summary>
        public class MyPolicy : ICertificatePolicy
        {
            public bool CheckValidationResult(ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int certificateProblem)
            {
                // 証明書エラーがない場合のみ許可する
                return certificateProblem == 0;
            } 
        }  
        /// <summary>
        /// Runs on the stream thread until it is stopped or out of retries. The request is signed
        /// once through OAuthHelper, and its parameters are joined into a form body reused by every
        /// attempt. Each pass of the loop opens a connection and reads CR LF separated JSON
        /// messages: tweets become rows in the stream view, and a message with a friends array
        /// fills friendIds.
        /// </summary>
        private void StartedUserStreaming()
        {
            // The stop flag is cleared first so that a stop left over from an earlier run does not
            // end this one.
            Twitter.AbortThread = false;
            string url = "https://userstream.twitter.com/2/user.json";
            Dictionary<string, string> request = new Dictionary<string, string>();
            // replies=all is requested only with Conf.RepliesAll; entities are always requested.
            if (Conf.RepliesAll)
            {
                request.Add("replies", "all");
            }
            request.Add("include_entities", "1");
            string method = "POST";
            int retryCount = 0;
            string res = "";
            string error = "";
            OAuthHelper oAuthHelper = new OAuthHelper(method, url, request);
            oAuthHelper.Update();
            string parameters = Twitter.JoinParameters(request);
            string authorize = "";

            string uri;
            // The method is always POST here, so the parameters go in the body and the address
            // stays bare. The other branches would build a query string for GET.
            if (method == "POST")
            {
                uri = url;
            }
            else if (string.IsNullOrEmpty(parameters))
            {
                uri = url;
            }
            else
            {
                uri = string.Format("{0}?{1}", url, parameters);
            }

            while (true)
            {
                // Every retry calls Twitter.ClearAccess before reconnecting.
                if (retryCount > 0)
                {
                    Twitter.ClearAccess();
                }
                ServicePointManager.CertificatePolicy = new MyPolicy();

                WebRequest req = WebRequest.Create(uri);
                req.Method = method;
                // The OAuth parameters travel in the body; an empty header is not sent.
                if (!string.IsNullOrEmpty(authorize))
                {
                    req.Headers["Authorization"] = authorize;
                }

                // Conf.ConnectionTimeoutSec is in seconds and Timeout is in milliseconds, so 30
                // becomes 30000.
                req.Timeout = Conf.ConnectionTimeoutSec * 1000;
                if (Conf.ProxyEnabled)
                {
                    req.Proxy = new WebProxy(Conf.ProxyAddress);
                }
                else
                {
                    req.Proxy = new WebProxy();
                }
                // Expect100Continue is turned off so the body is sent without waiting for a 100
                // Continue reply.
                ServicePointManager.FindServicePoint(url, req.Proxy).Expect100Continue = false;

                // POSTの場合はポストパラメータをRequest Bodyに設定する
                if (method == "POST")
                {
                    // The body is ASCII form data with a matching length. If sending it fails, the
                    // method ends at once with the message in res, without any retry.
                    byte[] reqBodyBytes = Encoding.ASCII.GetBytes(parameters);
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = reqBodyBytes.Length;
                    if (reqBodyBytes.Length > 0)
                    {
                        try
                        {
                            Stream reqStream = req.GetRequestStream();
                            reqStream.Write(reqBodyBytes, 0, reqBodyBytes.Length);
                            reqStream.Close();

                        }
                        catch (ObjectDisposedException e)
                        {
                            res = e.Message;
                            return;
                        }
                        catch (WebException e)
                        {
                            if (e.Response != null)
                            {
                                res = res + e.Response.Headers["Status"] + "\n";
                            }
                            else
                            {
                                res = res + e.Message + "\n";
                            }
                            return;
                        }
                        catch (Exception e)
                        {
                            res = res + e.Message + "\n";
                            return;
                        }
                    }
                }
                // Friend ids come from the first non-tweet message that carries them, and they are
                // reset on every new connection.
                List<long> friendIds = new List<long>();

                try
                {
                    using (WebResponse wRes = req.GetResponse())
                    using (Stream s = wRes.GetResponseStream())
                    {
                        while (true)
                        {
                            byte b;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // Reads one message byte by byte, checking the stop flag before
                                // each byte. CR ends the message, and the byte after it (the LF)
                                // is consumed and dropped. A CR with nothing collected is a blank
                                // line, and reading goes on. Bytes "{...}\r\n\r\n" therefore yield
                                // one message and skip the empty line.
                                while (true)
                                {
                                    if (Twitter.AbortThread)
                                    {
                                        Twitter.AbortThread = false;
                                        return;
                                    }
                                    int read = s.ReadByte();
                                    // The server closing the stream ends this attempt, which
                                    // counts toward the retries below.
                                    if (read < 0)
                                    {
                                        throw new EndOfStreamException();
                                    }
                                    b = (byte)read;
                                    if (b != 13)
                                    {
                                        ms.WriteByte(b);
                                    }
                                    else
                                    {
                                        b = (byte)s.ReadByte();
                                        if (ms.Length > 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                                ms.Seek(0, SeekOrigin.Begin);
                                using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                                {
                                    string strJson = sr.ReadToEnd();
                                    Json.JsonObject jsonObject = Json.Json.Parse(strJson)[0];
                                    // A message counts as a tweet only if it contains "text and
                                    // its text field is non-empty. Anything else is checked for
                                    // the friends list.
                                    if (strJson.IndexOf("\"text") > -1 && !String.IsNullOrEmpty((string)jsonObject["text"]))
                                    {
                                        TwitterStatus newtweet = Twitter.JsonParseStatus(jsonObject);
                                        TwitterUser user = newtweet.User;
                                        TwitterUser retweeted_user = null;
                                        if (newtweet.ReTweeted != null)
                                        {
                                            retweeted_user = newtweet.ReTweeted.User;
                                        }
                                        new Thread(delegate()
                                        {
                                            // Icons load on their own thread so the reader keeps
                                            // up with the stream. LoadUserImage is told whether
                                            // the author's id is in friendIds.
                                            Twitter.LoadUserImage(user, friendIds.Contains(user.Id));
                                            this.Invoke(new FormInvokeControl(delegate()
                                            {
                                                _listbox[ViewMode_UserStream].Invalidate();
                                            }));

                                            if (retweeted_user != null)
                                            {
                                                Twitter.LoadUserImage(retweeted_user, friendIds.Contains(retweeted_user.Id));
                                                this.Invoke(new FormInvokeControl(delegate()
                                                {
                                                    _listbox[ViewMode_UserStream].Invalidate();
                                                }));
                                            }

                                        }){ IsBackground = true, Priority = ThreadPriority.Lowest }.Start();
                                        // In reverse view the tweet is appended, and the box
                                        // follows it only if it was already at the bottom.
                                        // RowsHeight 1000, ScrollTop 528 and Height 472 give 472
                                        // <= 472, so after a 60-pixel row ScrollTop becomes 1060 -
                                        // 472 = 588. In normal view the tweet goes on top with no
                                        // scrolling.
                                        this.Invoke(new FormInvokeControl(delegate()
                                        {
                                            if (Conf.ReverseView)
                                            {
                                                bool bottom = false;
                                                if (_listbox[ViewMode_UserStream].RowsHeight - _listbox[ViewMode_UserStream].ScrollTop <= _listbox[ViewMode_UserStream].Height)
                                                {
                                                    bottom = true;
                                                }
                                                _listbox[ViewMode_UserStream].Items.Add(new ListBoxExRowStatus(newtweet));
                                                if (bottom)
                                                {
                                                    if (_listbox[ViewMode_UserStream].RowsHeight - _listbox[ViewMode_UserStream].Height > 0)
                                                    {
                                                        _listbox[ViewMode_UserStream].ScrollTop = _listbox[ViewMode_UserStream].RowsHeight - _listbox[ViewMode_UserStream].Height;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                _listbox[ViewMode_UserStream].Items.Insert(0, new ListBoxExRowStatus(newtweet));
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        if (friendIds.Count == 0)
                                        {
                                            foreach (Json.JsonObject jo in jsonObject["friends"].Values)
                                            {
                                                friendIds.Add(long.Parse(jo.Value));
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (ObjectDisposedException e)
                {
                    // A disposed object ends streaming at once.
                    error = e.Message + "\n";
                    break;
                }
                catch (WebException e)
                {
                    // A web error carrying a Status header ends streaming without a retry; other
                    // web errors count as retries.
                    error = error + e.Message + "\n";
                    if (e.Response != null && e.Response.Headers["Status"] != null)
                    {
                        error = e.Response.Headers["Status"] + "\n";
                        break;
                    }
                    else
                    {
                        retryCount++;
                        if (retryCount > Conf.ConnectionRetryNum)
                        {
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other error counts as a retry, including the server closing the stream.
                    // With ConnectionRetryNum 3, the fourth failure makes retryCount 4, above 3,
                    // and the loop ends, so at most four connections are tried.
                    error = error + e.Message + "\n";
                    retryCount++;
                    if (retryCount > Conf.ConnectionRetryNum)
                    {
                        break;
                    }
                }
                finally
                {
                    // Each attempt's request is aborted in finally, which releases its connection
                    // after a failure, a stop or a return from inside the read loop.
                    req.Abort();
                }
            }
            // The stop flag is cleared when the loop ends, so the next start is not stopped at
            // once.
            Twitter.AbortThread = false;
        }

        private void FormFrother_KeyUp(object sender, KeyEventArgs e)
        {
        }

	}
}
