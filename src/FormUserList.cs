/*
 * Shows the friends or followers of a user one page at a time, using id 0 when no user is given,
 * and opens a profile or timeline for a chosen row. SetFriends or SetFollowers records the list
 * kind and the user id, then loads the first page. GetUsers starts an asynchronous request whose
 * callbacks run off the UI thread and reach the list through Invoke. The reply fills the _users
 * cache, and the list is rebuilt as an optional PREV row, the user rows and an optional NEXT row,
 * each paging row holding its cursor. Tapping a paging row loads its page, or cancels a page that
 * is still loading.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Json;

namespace dive
{
    public class FormUserList : Form
    {
        /// <summary>
        /// Users keyed by id, filled by Twitter.JsonParseUsers; the list rows and the icon download
        /// read users from here.
        /// </summary>
        private Dictionary<long, TwitterUser> _users;
        /// <summary>
        /// List kind and user id from the last SetFriends or SetFollowers call, reused for every
        /// later page.
        /// </summary>
        private string _type;
        private string _userid;
        /// <summary>
        /// Request for the page being loaded; set to null when it completes, fails or is cancelled.
        /// </summary>
        private AsyncWebRequest async;

        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private ListBoxEx lsMain;
        private MenuItem mnTwitter;
        private MenuItem mnUserInfo;
        private MenuItem mnUserTL;
        private MenuItem mnClose;

        #region フォームデザイナ用
        /// <summary>
        /// Applies the current theme's colors to the form and the list.
        /// </summary>
        public FormUserList()
        {
            InitializeComponent();
            mnTwitter.Text = Language.GetString("Word", "TWITTER");
            mnUserInfo.Text = Language.GetString("Word", "PROFILE");
            mnUserTL.Text = Language.GetString("Word", "TIMELINE");
            mnClose.Text = Language.GetString("Word", "CLOSE");

            _users = new Dictionary<long, TwitterUser>();
            this.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.Border.Top = true;
            lsMain.Border.Bottom = true;
            lsMain.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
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
            this.mnTwitter = new MenuItem();
            this.mnUserInfo = new MenuItem();
            this.mnUserTL = new MenuItem();
            this.mnClose = new MenuItem();
            this.lsMain = new ListBoxEx();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnTwitter);
            this.mainMenu1.MenuItems.Add(this.mnClose);
            // 
            // mnTwitter
            // 
            this.mnTwitter.MenuItems.Add(this.mnUserInfo);
            this.mnTwitter.MenuItems.Add(this.mnUserTL);
            this.mnTwitter.Text = "Twitter";
            // 
            // mnUserInfo
            // 
            this.mnUserInfo.Text = "プロフィールを見る";
            this.mnUserInfo.Click += new System.EventHandler(this.mnUserInfo_Click);
            // 
            // mnUserTL
            // 
            this.mnUserTL.Text = "タイムラインを見る";
            this.mnUserTL.Click += new System.EventHandler(this.mnUserTL_Click);
            // 
            // mnClose
            // 
            this.mnClose.Text = "閉じる";
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            // 
            // lsMain
            // 
            this.lsMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.lsMain.InertiaScroll = true;
            this.lsMain.Location = new Point(0, 0);
            this.lsMain.Name = "lsMain";
            this.lsMain.Size = new Size(480, 536);
            this.lsMain.TabIndex = 1;
            this.lsMain.Text = "listBoxEx1";
            this.lsMain.Click += new System.EventHandler(this.lsMain_Click);
            // 
            // FormUserList
            // 
            this.AutoScaleDimensions = new SizeF(192F, 192F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Location = new Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormUserList";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormUserList_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormUserList_Closing);
            this.ResumeLayout(false);
        }
        #endregion

        #region イベントハンドラ
        private void FormUserList_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Loads the first page with cursor "0"; a null user is sent as id 0.
        /// </summary>
        public void SetFriends(TwitterUser user)
        {
            _type = "friends";
            if (user == null)
            {
                _userid = "";
            }
            else
            {
                _userid = user.Id.ToString();
            }
            GetUsers(_type, _userid, "0");
        }

        /// <summary>
        /// Same as SetFriends, for the followers list.
        /// </summary>
        public void SetFollowers(TwitterUser user)
        {
            _type = "followers";
            if (user == null)
            {
                _userid = "";
            }
            else
            {
                _userid = user.Id.ToString();
            }
            GetUsers(_type, _userid, "0");
        }

        /// <summary>
        /// Needs a paging row to show progress. With nothing selected this is the first load, and a
        /// placeholder row is appended. Otherwise the selected row must be the tapped paging row,
        /// which is why lsMain_Click calls this while the selection is still set. The selection is
        /// then cleared so that the row can be tapped again.
        /// </summary>
        private void GetUsers(string type, string id, string cursor)
        {
            List<long> ids;

            // Icon downloads for the current page are stopped before the list is replaced.
            FrotherUI.AbortDownloadUsersIconImage();
            MemoryStream responseData = new MemoryStream();
            ListBoxExRowMore more = null;
            if (lsMain.SelectedIndex == -1)
            {
                more = new ListBoxExRowMore(Language.GetString("Word", "GETTING"));
                more.Id = "MORE";
                more.Cursor = "0";
                lsMain.Items.Add(more);
            }
            else
            {
                more = lsMain.Items[lsMain.SelectedIndex] as ListBoxExRowMore;
                more.Text = Language.GetString("Word", "GETTING");
                lsMain.SelectedIndex = -1;
            }
            if (type == "friends")
            {
                if (string.IsNullOrEmpty(id) == true)
                {
                    async = Twitter.make_async_friends(cursor, 0);
                }
                else
                {
                    async = Twitter.make_async_friends(cursor, long.Parse(id));
                }
            }
            else
            {
                if (string.IsNullOrEmpty(id) == true)
                {
                    async = Twitter.make_async_followers(cursor, 0);
                }
                else
                {
                    async = Twitter.make_async_followers(cursor, long.Parse(id));
                }
            }
            // The response callback does nothing; progress and results come from the reading and
            // complete callbacks.
            async.ResponseFunction = delegate()
            {
            };
            // Runs while data arrives. Progress is copied to the row on the UI thread, and any
            // error there, such as a disposed row after closing, is ignored.
            async.ReadingFunction = delegate()
            {
                FormInvokeControl control = null;
                if (more != null)
                {
                    if (control == null)
                    {
                        control = new FormInvokeControl(delegate()
                        {
                            try
                            {
                                more.ProgressMax = async.ContentLength;
                                more.ProgressValue = (int)responseData.Length;
                            }
                            catch (System.ObjectDisposedException)
                            {
                            }
                            catch
                            {
                            }
                        });
                    }
                    this.Invoke(control);
                }
            };
            async.CompleteFunction = delegate()
            {
                FormInvokeControl control = null;
                // Parsing runs on the request's thread. JsonParseUsers adds the page's users to
                // _users and returns their ids in page order, or null when it fails.
                JsonObject res = Json.Json.Parse(responseData)[0];
                ids = Twitter.JsonParseUsers(res, _users);
                responseData.Close();
                async = null;

                if (ids == null)
                {
                    MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                    return;
                }
                if (control == null)
                {
                    control = new FormInvokeControl(delegate()
                    {
                        int i;

                        if (ids == null)
                        {
                            MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                            return;
                        }
                        this.lsMain.Items.Clear();
                        // Cursor "0" means there is no page in that direction, so no paging row is
                        // added. Example: a first page with more results gets no PREV row and a
                        // NEXT row holding next_cursor.
                        if (Twitter.previous_cursor != "0")
                        {
                            this.lsMain.Items.Add(new ListBoxExRowMore(Language.GetString("Word", "PREV")) { Id = "MORE", Cursor = Twitter.previous_cursor });
                        }
                        for (i = 0; i < ids.Count; i++)
                        {
                            this.lsMain.Items.Add(new ListBoxExRowUser(_users[ids[i]]));
                        }
                        if (Twitter.next_cursor != "0")
                        {
                            this.lsMain.Items.Add(new ListBoxExRowMore(Language.GetString("Word", "NEXT")) { Id = "MORE", Cursor = Twitter.next_cursor });
                        }
                        // With an icon size of 0, no icons are downloaded; otherwise each download
                        // callback repaints the list on the UI thread.
                        if (Conf.CurrentTheme.IconSize != 0)
                        {
                            FrotherUI.DownloadUsersIconImage(_users, false, delegate()
                            {
                                this.Invoke(new FormInvokeControl(this.lsMain.Invalidate));
                            });
                        }
                        this.lsMain.Invalidate();
                    });
                }
                this.Invoke(control);
            };
            // Example: on a first load the placeholder is the only row, so it becomes NEXT and,
            // still holding cursor "0", reloads the first page when tapped. The error message is
            // shown after the row is reset.
            async.ErrorFunction = delegate()
            {
                async = null;
                try
                {
                    this.Invoke(new FormInvokeControl(delegate()
                    {
                        // The row leaves its getting state, named as a tap that cancels names it.
                        more.ProgressValue = 0;
                        more.Text = Language.GetString("Word", lsMain.Items[0] == more && lsMain.Items.Count > 1 ? "PREV" : "NEXT");
                    }));
                }
                catch (System.ObjectDisposedException)
                {
                }
                catch (System.Exception)
                {
                }
                MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
            };
            async.DataStream = responseData;
            async.BeginDownload();
        }

        /// <summary>
        /// Stops icon downloads, whose callbacks invoke on this form.
        /// </summary>
        private void FormUserList_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FrotherUI.AbortDownloadUsersIconImage();
        }

        /// <summary>
        /// Opens the selected user's profile modally and then returns focus to this list.
        /// </summary>
        private void mnUserInfo_Click(object sender, System.EventArgs e)
        {
            if (lsMain.SelectedIndex != -1)
            {
                using (FormUser frmU = new FormUser())
                {
                    frmU.SetUser(((ListBoxExRowUser)lsMain.Items[lsMain.SelectedIndex]).Item);
                    frmU.ShowDialog();
                    this.Activate();
                }
            }
        }

        /// <summary>
        /// Opens the selected user's timeline modally and then returns focus to this list.
        /// </summary>
        private void mnUserTL_Click(object sender, System.EventArgs e)
        {
            if (lsMain.SelectedIndex != -1)
            {
                using (FormUserTL frmTL = new FormUserTL())
                {
                    frmTL.SetUser((lsMain.Items[lsMain.SelectedIndex] as ListBoxExRowUser).Item);
                    frmTL.ShowDialog();
                    this.Activate();
                }
            }
        }
        private void mnClose_Click(object sender, System.EventArgs e)
        {
            // Stops the page download first so none of its callbacks run against a closed form.
            // The request's callback clears the field when it ends, so it is read once.
            AsyncWebRequest running = async;
            if (running != null && running.IsCompleted == false)
            {
                running.Abort();
            }
            FrotherUI.AbortDownloadUsersIconImage();
            Close();
        }
        /// <summary>
        /// Only paging rows react to a tap; user rows are acted on through the menu. Example:
        /// tapping the last row while no load is running loads the page at its cursor and reuses
        /// the row as the progress row.
        /// </summary>
        private void lsMain_Click(object sender, System.EventArgs e)
        {
            int index = lsMain.SelectedIndex;
            if (index != -1)
            {
                if (lsMain.Items[index].Id == "MORE")
                {
                    ListBoxExRowMore more = lsMain.Items[index] as ListBoxExRowMore;
                    FrotherUI.AbortDownloadUsersIconImage();

                    // Tapping a "MORE" row while a page is loading cancels the load instead of
                    // starting another. The row text is restored from its position: the last row
                    // is NEXT and the first is PREV. The field is read once, because the request's
                    // callback clears it when it ends.
                    AsyncWebRequest running = async;
                    if (running != null && running.IsCompleted == false)
                    {
                        running.Abort();
                        // Cleared here as well, so the next tap on a paging row starts a new load
                        // at once.
                        async = null;
                        more.ProgressValue = 0;
                        if (index == lsMain.Items.Count - 1)
                        {
                            more.Text = Language.GetString("Word", "NEXT");
                        }
                        else if (index == 0)
                        {
                            more.Text = Language.GetString("Word", "PREV");
                        }
                        lsMain.SelectedIndex = -1;
                    }
                    else
                    {
                        GetUsers(_type, _userid, more.Cursor);
                    }
                }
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
        /// <summary>
        /// Parameterless method type passed to Invoke so that callback code runs on the form's
        /// thread.
        /// </summary>
        private delegate void FormInvokeControl();
        #endregion
    }
}
