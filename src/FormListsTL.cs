/*
 * Shows the statuses of one Twitter list in a scrolling list box and lets the user bookmark the
 * list or add it to the menu. SetFullNameWithLoad sets the owner and list name and starts the
 * first fetch. Tapping the marker row at the top or bottom fetches newer or older statuses through
 * GetTL. Tapping any other row opens that status. GetTL sets up callbacks on a shared
 * AsyncWebRequest. These callbacks rebuild the rows on the UI thread and clear the field when the
 * request ends, so only one request runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.WindowsMobile.Forms;

using Json;

namespace dive
{
    public partial class FormListsTL : System.Windows.Forms.Form
    {
        /// <summary>
        /// Lets request callbacks, which run off the UI thread, marshal code onto it through
        /// Invoke.
        /// </summary>
        private delegate void FormInvokeControl();

        /// <summary>
        /// Caches filled by Twitter.JsonParseStatuses and keyed by id. Rows are built by looking up
        /// the ids it returns, and the user map is handed to the icon download.
        /// </summary>
        private Dictionary<long, dive.TwitterStatus> _statuses;
        private Dictionary<long, dive.TwitterUser> _users;
        /// <summary>
        /// The running request, or null when none runs. GetTL sets it, and the complete and error
        /// callbacks or a cancelling tap set it back to null.
        /// </summary>
        private AsyncWebRequest async = null;

        private string user;
        public string User
        {
            get { return this.user; }
            set { this.user = value; }
        }

        private string id;
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        private bool saveIcons = false;
        public bool SaveIcons
        {
            get { return this.saveIcons; }
            set { this.saveIcons = value; }
        }

        public FormListsTL()
        {
            InitializeComponent();
            mnTwitter.Text = Language.GetString("Word", "TWITTER");
            miAddBookmark.Text = Language.GetString("Word", "ADD_LIST_TO_BOOKMARKS");
            miAddToMenu.Text = Language.GetString("Word", "ADD_LIST_TO_MENU");
            mnClose.Text = Language.GetString("Word", "CLOSE");

            _statuses = new Dictionary<long, dive.TwitterStatus>();
            _users = new Dictionary<long, dive.TwitterUser>();

            lsMain.Border.Top = true;
            lsMain.Border.Bottom = true;

            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        private void FormListsTL_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops an unfinished request and any icon downloads so no callback keeps working on a
        /// closed form.
        /// </summary>
        private void FormListsTL_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (async != null && !async.IsCompleted)
            {
                async.Abort();
            }
            FrotherUI.AbortDownloadUsersIconImage();
        }

        public void SetFullNameWithLoad(string value)
        {
            // The greedy user group splits at the last slash: "@abc/def" gives user "abc" and id
            // "def". With no match, the previous User and Id stay and still form the title.
            Match m = Regex.Match(value, "@(?<user>.*)\\/(?<id>.*)");
            if (m.Success)
            {
                User = m.Groups["user"].ToString();
                Id = m.Groups["id"].ToString();
            }
            this.Text = String.Format("@{0}/{1}", User, Id);

            // This placeholder is row 0, and GetTL(0, 0, 0) uses it as the progress row. The first
            // fetch has no bounds, so its statuses are appended after it.
            lsMain.Items.Insert(0, new ListBoxExRowMore(Language.GetString("Word", "GETTING")) { Id = "NEW_TWEETS" });
            GetTL(0, 0, 0);
        }

        private void mnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void mnAddBookmark_Click(object sender, System.EventArgs e)
        {
            dive.Bookmark bm = new dive.Bookmark();
            bm.SetList(String.Format("@{0}/{1}", User, Id));
            dive.Conf.AddBookmark(bm);
        }

        private void miAddToMenu_Click(object sender, System.EventArgs e)
        {
            // The wait cursor covers the synchronous Conf.Save.
            Cursor.Current = Cursors.WaitCursor;
            dive.Conf.MenuItems.Add(String.Format("@{0}/{1}", User, Id));
            dive.Conf.Save();
            Cursor.Current = Cursors.Default;
        }

        private void lsListsTL_Click(object sender, EventArgs e)
        {
            long max_id = 0;
            long since_id = 0;

            // SelectedIndex is -1 when no row is selected, and then nothing happens.
            int n = lsMain.SelectedIndex;
            // The request's callback clears the field when it ends, so it is read once here.
            AsyncWebRequest running = async;
            if (n != -1)
            {
                // The selection is cleared before acting on row n, which is held in a local.
                lsMain.SelectedIndex = -1;


                // The top marker fetches newer statuses, or cancels the fetch if one is running.
                if (lsMain.Items[n].Id == "NEW_TWEETS")
                {
                    if (running == null || running.IsCompleted)
                    {
                        if (n + 1 < lsMain.Items.Count)
                        {
                            // The row just below the marker is the newest shown status. If it has
                            // id 900, since_id becomes 901. With no status row there, since_id
                            // stays 0 and the fetch is unbounded.
                            dive.ListBoxExRow last_status = lsMain.Items[n + 1];
                            // The row's string form is checked against the status row type name
                            // before the cast.
                            if (last_status.ToString().EndsWith("ListBoxExRowStatus"))
                            {
                                since_id = (last_status as dive.ListBoxExRowStatus).StatusId + 1;
                            }
                        }
                        GetTL(since_id, 0, n);
                    }
                    else
                    {
                        // Tapping a marker during a fetch aborts it and restores the row's label
                        // and progress. Clearing async lets the next tap start a new fetch.
                        running.Abort();
                        (lsMain.Items[n] as ListBoxExRowMore).Text = Language.GetString("Word", "NEW_TWEETS");
                        (lsMain.Items[n] as ListBoxExRowMore).ProgressValue = 0;
                        async = null;
                        lsMain.SelectedIndex = -1;
                    }
                    return;
                }

                if (lsMain.Items[n].Id == "MORE")
                {
                    if (running == null || running.IsCompleted)
                    {
                        // The row above the bottom marker is the oldest shown status. If its id is
                        // 500, max_id becomes 499. If that row is not a status row, max_id stays
                        // 0.
                        dive.ListBoxExRowStatus prev_status = lsMain.Items[n - 1] as dive.ListBoxExRowStatus;
                        if (prev_status != null)
                        {
                            max_id = prev_status.StatusId - 1;
                        }
                        GetTL(0, max_id, n);
                    }
                    else {
                        running.Abort();
                        (lsMain.Items[n] as ListBoxExRowMore).Text = Language.GetString("Word", "MORE");
                        (lsMain.Items[n] as ListBoxExRowMore).ProgressValue = 0;
                        async = null;
                        lsMain.SelectedIndex = -1;
                    }
                    return;
                }

                // Any row that is not a marker is treated as a status row and opened in a modal
                // dialog. This form is reactivated once the dialog closes.
                using (FormStatus formSt = new FormStatus())
                {
                    formSt.SetStatus((lsMain.Items[n] as ListBoxExRowStatus).Status, null);
                    formSt.ShowDialog();
                    this.Activate();
                }
            }
        }

        /// <summary>
        /// more_index names the marker row used to show progress. since_id and max_id are passed to
        /// the request, and 0 means no bound.
        /// </summary>
        private void GetTL(long since_id, long max_id, int more_index)
        {
            List<long> tl;
            ListBoxExRowMore more = null;
            // Each request asks for 20 statuses.
            int count = 20;
            bool itemToTail = true;

            if (more_index >= 0)
            {
                more = lsMain.Items[more_index] as ListBoxExRowMore;
                more.Text = Language.GetString("Word", "GETTING");
            }

            // Only a newer fetch (since_id set, no max_id) puts its statuses at the head. Every
            // other fetch appends them at the tail.
            if (max_id == 0 && since_id > 0)
            {
                itemToTail = false;
            }
            // This buffer is the request's DataStream. The reading callback reports its growing
            // length as progress, and the complete callback parses it.
            MemoryStream responseData = new MemoryStream();

            // The request is stored before its callbacks are attached. Nothing is downloaded until
            // BeginDownload at the end.
            async = Twitter.make_async_lists_statuses(User, Id, since_id, max_id, count);

            async.ResponseFunction = new AsyncWebRequest.Callback(delegate()
            {
                return;
            });

            async.ReadingFunction = new AsyncWebRequest.Callback(delegate()
            {
                FormInvokeControl formInvoke = null;
                // Progress is only shown when a marker row was given.
                if (more != null) {
                    formInvoke = new FormInvokeControl(delegate()
                    {
                        try
                        {
                            // Both values are set on the UI thread. Exceptions are ignored so a
                            // progress update cannot break the download.
                            more.ProgressMax = async.ContentLength;
                            more.ProgressValue = (int)responseData.Length;
                        }
                        catch (System.ObjectDisposedException) { }
                        catch { }
                    });
                    this.Invoke(formInvoke);
                }
                return;
            });

            async.CompleteFunction = new AsyncWebRequest.Callback(delegate()
            {
                // Only the first parsed JSON value is passed on as the status array.
                JsonObject jsonObj = Json.Json.Parse(responseData)[0];

                tl = Twitter.JsonParseStatuses(jsonObj, _statuses, _users);
                responseData.Close();
                // The request is cleared before the null check, so a failed parse still allows a
                // new tap.
                async = null;

                if (tl == null) {
                    System.Windows.Forms.MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                    return;
                }

                // Both markers are removed, the new statuses are placed, and then both markers are
                // added again. A newer fetch of ids a, b, c inserts them at 0, 1, 2, keeping their
                // order above the old rows.
                FormInvokeControl formInvoke = new FormInvokeControl(delegate()
                {
                    // Redrawing is paused while many rows change and restored before one
                    // Invalidate.
                    lsMain.ScreenUpdating = false;
                    if (lsMain.Items.Count > 0)
                    {
                        if (lsMain.Items[lsMain.Items.Count - 1].Id == "MORE")
                        {
                            lsMain.Items.RemoveAt(lsMain.Items.Count - 1);
                        }
                        if (lsMain.Items[0].Id == "NEW_TWEETS")
                        {
                            lsMain.Items.RemoveAt(0);
                        }
                    }

                    for (int j = 0; j < tl.Count; j++)
                    {
                        if (itemToTail)
                        {
                            lsMain.Items.Add(new ListBoxExRowStatus(_statuses[tl[j]]));
                        }
                        else
                        {
                            lsMain.Items.Insert(j, new ListBoxExRowStatus(_statuses[tl[j]]));
                        }
                    }

                    lsMain.Items.Insert(0, 
                    new ListBoxExRowMore(Language.GetString("Word", "NEW_TWEETS")) { Id = "NEW_TWEETS" });
                    lsMain.Items.Add(
                    new ListBoxExRowMore(Language.GetString("Word", "MORE")) { Id = "MORE" });

                    lsMain.ScreenUpdating = true;
                    lsMain.Invalidate();

                    return;
                });
                this.Invoke(formInvoke);

                // Icons arrive after the rows exist, so each finished download just repaints the
                // list.
                FrotherUI.FormUpdateCallback formCallback = new FrotherUI.FormUpdateCallback(delegate()
                {
                    this.Invoke(new FormInvokeControl(lsMain.Invalidate));
                });
                FrotherUI.DownloadUsersIconImage(_users, SaveIcons, formCallback);

                return;
            });

            async.ErrorFunction = new AsyncWebRequest.Callback(delegate()
            {
                async = null;
                try
                {
                    // Invoke can throw if the form is already disposed. That exception is caught
                    // so the message below is still shown.
                    this.Invoke(new FormInvokeControl(delegate()
                    {
                        // The row leaves its getting state, so it can be tapped again.
                        if (more != null)
                        {
                            // more.Id is NEW_TWEETS or MORE and doubles as the language key for
                            // the row's normal label.
                            more.Text = Language.GetString("Word", more.Id);
                            more.ProgressValue = 0;
                        }
                        return;
                    }));
                }
                catch (System.ObjectDisposedException) { }
                catch (Exception) { }

                System.Windows.Forms.MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                return;
            });

            async.DataStream = responseData;
            // The buffer and all callbacks must be in place before the download starts.
            async.BeginDownload();
        }
    }
}
