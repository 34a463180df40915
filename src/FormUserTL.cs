/*
 * Shows a user's timeline with a paging row at each end. SetUser puts a placeholder row at index 0
 * and loads the first page. Every load goes through GetTL, which starts one AsyncWebRequest and
 * collects the body in memory. While reading, GetTL updates the progress of the paging row that
 * was tapped. On completion it parses the statuses into _statuses and _users and rebuilds the rows
 * through Invoke. Only one request runs at a time; it is tracked in async and aborted when the
 * form closes. The User property finds the profile among the parsed users when it was not passed
 * in, and the menu items pass it, or the screen name, on to other forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Json;

namespace dive
{
    /// <summary>
    /// A user's timeline with a "new tweets" row at the top and a "more" row at the end; rows
    /// open FormStatus. The menu opens the user's profile, favourites, lists, following and
    /// followers.
    /// </summary>
    public class FormUserTL : Form
    {
        /// <summary>
        /// A parameterless delegate passed to Invoke so that row and list updates from the request
        /// callbacks run through the form.
        /// </summary>
        private delegate void FormInvokeControl();

        private MainMenu mainMenu1;
        private MenuItem mnClose;
        private MenuItem mnMenu;
        private MenuItem miProfile;
        private MenuItem miFavorites;
        private MenuItem miLists;
        private MenuItem miFollowing;
        private MenuItem miFollowers;
        private ContextMenu cmPopup;
        private ListBoxEx lsMain;

        private Dictionary<long, TwitterStatus> _statuses = new Dictionary<long, TwitterStatus>();
        private Dictionary<long, TwitterUser> _users = new Dictionary<long, TwitterUser>();
        /// <summary>
        /// The request in flight, or null when there is none. It is checked before a paging tap
        /// starts another request and is aborted on close.
        /// </summary>
        private AsyncWebRequest async = null;
        private string _screenName;
        /// <summary>
        /// Set by SetUser(TwitterUser), or filled later by User from parsed statuses. It can stay
        /// null.
        /// </summary>
        private TwitterUser _user;

        public FormUserTL()
        {
            InitializeComponent();
            mnClose.Text = Language.GetString("Word", "CLOSE");
            mnMenu.Text = Language.GetString("Word", "MENU");
            miProfile.Text = Language.GetString("Word", "PROFILE");
            miFavorites.Text = Language.GetString("Word", "FAVORITES");
            miLists.Text = Language.GetString("Word", "LISTS");
            miFollowing.Text = Language.GetString("Word", "FOLLOWING");
            miFollowers.Text = Language.GetString("Word", "FOLLOWERS");
            // The context menu items are built here in code, each wired to a shared handler that
            // acts on tweets.
            AddPopup("OPEN", FrotherUI.ContextMenuOpenTweet);
            AddPopup("RETWEET", FrotherUI.ContextMenuRetweet);
            AddPopup("RT", FrotherUI.ContextMenuRT);
            AddPopup("FAVORITES", FrotherUI.ContextMenuAddFavorite);
            AddPopup("REPLY", FrotherUI.ContextMenuReply);
            AddPopup("SEND_DM", FrotherUI.ContextMenuDM);
            lsMain.Border.Top = true;
            lsMain.Border.Bottom = true;
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.mnMenu = new System.Windows.Forms.MenuItem();
            this.miProfile = new System.Windows.Forms.MenuItem();
            this.miFavorites = new System.Windows.Forms.MenuItem();
            this.miLists = new System.Windows.Forms.MenuItem();
            this.miFollowing = new System.Windows.Forms.MenuItem();
            this.miFollowers = new System.Windows.Forms.MenuItem();
            this.cmPopup = new System.Windows.Forms.ContextMenu();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.mnClose);
            this.mainMenu1.MenuItems.Add(this.mnMenu);
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            this.mnMenu.MenuItems.Add(this.miProfile);
            this.mnMenu.MenuItems.Add(this.miFavorites);
            this.mnMenu.MenuItems.Add(this.miLists);
            this.mnMenu.MenuItems.Add(this.miFollowing);
            this.mnMenu.MenuItems.Add(this.miFollowers);
            this.miProfile.Click += new System.EventHandler(this.miProfile_Click);
            this.miFavorites.Click += new System.EventHandler(this.miFavorites_Click);
            this.miLists.Click += new System.EventHandler(this.miLists_Click);
            this.miFollowing.Click += new System.EventHandler(this.miFollowing_Click);
            this.miFollowers.Click += new System.EventHandler(this.miFollowers_Click);
            this.lsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsMain.InertiaScroll = true;
            this.lsMain.Name = "lsMain";
            this.lsMain.ContextMenu = this.cmPopup;
            this.lsMain.Click += new System.EventHandler(this.lsMain_Click);
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormUserTL";
            this.Text = "Frother";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormUserTL_Closing);
            this.ResumeLayout(false);
        }

        private void AddPopup(string key, EventHandler handler)
        {
            MenuItem item = new MenuItem();
            item.Text = Language.GetString("Word", key);
            item.Click += handler;
            cmPopup.MenuItems.Add(item);
        }

        public void SetUser(TwitterUser user)
        {
            _user = user;
            // Passing the screen name on keeps a single loading path for both overloads.
            SetUser(user.ScreenName);
        }

        public void SetUser(string screenName)
        {
            // A user bookmark made from the status view keeps the "@"; one made in the editor
            // does not.
            _screenName = screenName.TrimStart('@');
            this.Text = "@" + _screenName;
            lsMain.Items.Clear();
            // This placeholder gives GetTL a ListBoxExRowMore at index 0 on which to show progress
            // during the first load.
            lsMain.Items.Add(new ListBoxExRowMore(Language.GetString("Word", "GETTING")) { Id = "NEW_TWEETS" });
            // A since_id and max_id of 0 put no bound on the first page, and index 0 is the
            // placeholder row.
            GetTL(0, 0, 0);
        }

        private void FormUserTL_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (async != null && !async.IsCompleted)
            {
                // An unfinished request is aborted when the form closes, and so are the icon
                // downloads.
                async.Abort();
            }
            FrotherUI.AbortDownloadUsersIconImage();
        }

        private void lsMain_Click(object sender, EventArgs e)
        {
            int n = lsMain.SelectedIndex;
            if (n == -1)
                return;
            // The selection is cleared at once so the tapped row does not stay highlighted, while
            // n still holds the tapped index.
            lsMain.SelectedIndex = -1;
            string id = lsMain.Items[n].Id;
            if (id == "NEW_TWEETS" || id == "MORE")
            {
                // While a request is running, taps on the paging rows are ignored, so the same
                // page is never requested twice at once.
                if (async != null && !async.IsCompleted)
                    return;
                // The status next to a paging row marks the page boundary. The one below
                // NEW_TWEETS is the newest shown, and the one above MORE is the oldest shown.
                ListBoxExRowStatus next = n + 1 < lsMain.Items.Count ? lsMain.Items[n + 1] as ListBoxExRowStatus : null;
                ListBoxExRowStatus prev = n > 0 ? lsMain.Items[n - 1] as ListBoxExRowStatus : null;
                // Newer tweets use the top status id as since_id. Older tweets use the bottom id
                // minus 1 as max_id; for example, a bottom status 500 asks for ids up to 499, so
                // that status is not fetched again. A missing neighbour gives 0, meaning no bound.
                if (id == "NEW_TWEETS")
                    GetTL(next != null ? next.StatusId : 0, 0, n);
                else
                    GetTL(0, prev != null ? prev.StatusId - 1 : 0, n);
                return;
            }
            ListBoxExRowStatus row = lsMain.Items[n] as ListBoxExRowStatus;
            if (row != null)
            {
                // Status rows open FormStatus as a modal dialog, and Activate brings this form
                // back after it closes.
                using (FormStatus formSt = new FormStatus())
                {
                    formSt.SetStatus(row.Status, null);
                    formSt.ShowDialog();
                    this.Activate();
                }
            }
        }

        /// <summary>
        /// Fetches one page of the timeline, showing progress on the row at more_index. Newer
        /// statuses (since_id set) go at the top, older ones at the end.
        /// </summary>
        private void GetTL(long since_id, long max_id, int more_index)
        {
            // more_index must be the index of a ListBoxExRowMore row, which is what both callers
            // pass.
            ListBoxExRowMore more = lsMain.Items[more_index] as ListBoxExRowMore;
            more.Text = Language.GetString("Word", "GETTING");
            // Holds the whole response body. It is handed to the request as DataStream before the
            // download begins.
            MemoryStream responseData = new MemoryStream();

            AsyncWebRequest request = Twitter.make_async_user_timeline(_screenName, since_id, max_id, 20);
            // The request is also kept in the local request, so the reading callback can still
            // read ContentLength after async is reset to null.
            async = request;
            async.ResponseFunction = new AsyncWebRequest.Callback(delegate() { });
            async.ReadingFunction = new AsyncWebRequest.Callback(delegate()
            {
                // Progress is copied onto the row through Invoke, using the request's
                // ContentLength and the number of bytes buffered so far.
                this.Invoke(new FormInvokeControl(delegate()
                {
                    // The last call comes after the data is read and closed.
                    try
                    {
                        more.ProgressMax = request.ContentLength;
                        more.ProgressValue = responseData.Length;
                    }
                    catch (ObjectDisposedException) { }
                }));
            });
            async.CompleteFunction = new AsyncWebRequest.Callback(delegate()
            {
                // The stream was written to its end during the download, so it is rewound before
                // parsing.
                responseData.Seek(0, SeekOrigin.Begin);
                // Statuses and authors accumulate in _statuses and _users across pages, while tl
                // holds only this page's ids in response order.
                List<long> tl = Twitter.JsonParseStatuses(Json.Json.Parse(responseData)[0], _statuses, _users);
                responseData.Close();
                // async is cleared before the rows are rebuilt, so the next paging tap can start a
                // new request.
                async = null;
                this.Invoke(new FormInvokeControl(delegate()
                {
                    lsMain.ScreenUpdating = false;
                    // Both paging rows are removed before the new rows are inserted and added back
                    // afterwards, so NEW_TWEETS always ends at index 0 and MORE at the end.
                    if (lsMain.Items[lsMain.Items.Count - 1].Id == "MORE")
                        lsMain.Items.RemoveAt(lsMain.Items.Count - 1);
                    if (lsMain.Items[0].Id == "NEW_TWEETS")
                        lsMain.Items.RemoveAt(0);
                    for (int j = 0; j < tl.Count; j++)
                    {
                        // Newer statuses are inserted at index j from the top, which keeps their
                        // response order above the old first status; older statuses are appended.
                        // For example, page ids [30, 29] fetched with since_id set land at indexes
                        // 0 and 1, and NEW_TWEETS is then inserted above them.
                        if (since_id > 0)
                            lsMain.Items.Insert(j, new ListBoxExRowStatus(_statuses[tl[j]]));
                        else
                            lsMain.Items.Add(new ListBoxExRowStatus(_statuses[tl[j]]));
                    }
                    lsMain.Items.Insert(0, new ListBoxExRowMore(Language.GetString("Word", "NEW_TWEETS")) { Id = "NEW_TWEETS" });
                    lsMain.Items.Add(new ListBoxExRowMore(Language.GetString("Word", "MORE")) { Id = "MORE" });
                    lsMain.ScreenUpdating = true;
                }));
                // Icons are downloaded for every user seen so far, after the rows exist, and each
                // arrival only repaints the list.
                FrotherUI.DownloadUsersIconImage(_users, false, new FrotherUI.FormUpdateCallback(delegate()
                {
                    this.Invoke(new FormInvokeControl(lsMain.Invalidate));
                }));
            });
            async.ErrorFunction = new AsyncWebRequest.Callback(delegate()
            {
                // Clearing async and resetting the row's text and progress let the user tap the
                // row again to retry.
                async = null;
                this.Invoke(new FormInvokeControl(delegate()
                {
                    more.Text = Language.GetString("Word", "MORE");
                    more.ProgressValue = 0;
                }));
                MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
            });
            async.DataStream = responseData;
            async.BeginDownload();
        }

        private TwitterUser User
        {
            get
            {
                // The search runs only while _user is null, and the last parsed user with a
                // matching screen name wins. The result stays null until a page with one of that
                // user's statuses has loaded.
                if (_user == null)
                {
                    foreach (TwitterUser user in _users.Values)
                        if (user.ScreenName == _screenName)
                            _user = user;
                }
                return _user;
            }
        }

        private void miProfile_Click(object sender, EventArgs e)
        {
            using (FormUser form = new FormUser())
            {
                // Without a parsed user, the profile form fetches the user by screen name.
                if (User != null)
                    form.SetUser(User);
                else
                    form.SetUser(_screenName);
                form.ShowDialog();
                this.Activate();
            }
        }

        private void miFavorites_Click(object sender, EventArgs e)
        {
            using (FormFavorites form = new FormFavorites())
            {
                form.SetUser(_screenName);
                form.ShowDialog();
                this.Activate();
            }
        }

        private void miLists_Click(object sender, EventArgs e)
        {
            using (FormLists form = new FormLists())
            {
                form.SetUser(_screenName);
                form.ShowDialog();
                this.Activate();
            }
        }

        private void miFollowing_Click(object sender, EventArgs e)
        {
            // Following and followers need the TwitterUser object, so these items do nothing until
            // it is known.
            if (User == null)
                return;
            using (FormUserList form = new FormUserList())
            {
                form.SetFriends(User);
                form.ShowDialog();
                this.Activate();
            }
        }

        private void miFollowers_Click(object sender, EventArgs e)
        {
            if (User == null)
                return;
            using (FormUserList form = new FormUserList())
            {
                form.SetFollowers(User);
                form.ShowDialog();
                this.Activate();
            }
        }

        private void mnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
