/*
 * Runs a Twitter search inside a Windows CE form and shows the results in a list framed by two
 * marker rows. The top row has Id "GETTING" and holds the newest status id. The bottom row has Id
 * "MORE" and holds one below the oldest. A search, or a tap on either marker, goes to GetResult,
 * which starts one AsyncWebRequest, reports download progress in the tapped marker, and when the
 * download completes rebuilds both markers from the ids received. A low-priority background thread
 * then fills in profile images from a per-form cache keyed by screen name; AbortLoadSearchImages
 * stops it before any new fetch or close touches the list.
 */
namespace dive
{
    using Json;
    using Microsoft.WindowsCE.Forms;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Search Form
    /// </summary>
    public class FormSearch : Form
    {
        /// <summary>thread for loading profile image</summary>
        private System.Threading.Thread _threadLoadImage = null;
        /// <summary>Search string</summary>
        private string _searchText = null;
        /// <summary>All Images</summary>
        private Dictionary<string, System.Drawing.Image> _images = null;
        /// <summary>Async Web Request</summary>
        private AsyncWebRequest async = null;

        /// <summary>
        /// Wraps _SaveIcons, which starts false.
        /// </summary>
        public bool SaveIcons { get { return _SaveIcons; } set { _SaveIcons = value; } }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnTwitter;
        private System.Windows.Forms.MenuItem mnAddBookmark;
        private System.Windows.Forms.Panel plMain;
        private System.Windows.Forms.MenuItem mnClose;
        private System.Windows.Forms.ContextMenu cmPopup;
        private ListBoxEx lsResult;
        private System.Windows.Forms.MenuItem miSearchTextBox;
        private InputPanel ipMain;
        private System.Windows.Forms.Panel plInput;
        private System.Windows.Forms.TextBox txSearch;
        private System.Windows.Forms.CheckBox ckKeepTextBox;
        private System.Windows.Forms.Button btSearch;
        private bool _SaveIcons=false;

        #region Windows Form デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnTwitter = new System.Windows.Forms.MenuItem();
            this.miSearchTextBox = new System.Windows.Forms.MenuItem();
            this.mnAddBookmark = new System.Windows.Forms.MenuItem();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.plMain = new System.Windows.Forms.Panel();
            this.plInput = new System.Windows.Forms.Panel();
            this.txSearch = new System.Windows.Forms.TextBox();
            this.ckKeepTextBox = new System.Windows.Forms.CheckBox();
            this.btSearch = new System.Windows.Forms.Button();
            this.lsResult = new System.Windows.Forms.ListBoxEx();
            this.cmPopup = new System.Windows.Forms.ContextMenu();
            this.ipMain = new Microsoft.WindowsCE.Forms.InputPanel();
            this.plMain.SuspendLayout();
            this.plInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnTwitter);
            this.mainMenu1.MenuItems.Add(this.mnClose);
            // 
            // mnTwitter
            // 
            this.mnTwitter.MenuItems.Add(this.miSearchTextBox);
            this.mnTwitter.MenuItems.Add(this.mnAddBookmark);
            this.mnTwitter.Text = "Twitter";
            // 
            // miSearchTextBox
            // 
            this.miSearchTextBox.Text = "検索文字列";
            this.miSearchTextBox.Click += new System.EventHandler(this.miSearchTextBox_Click);
            // 
            // mnAddBookmark
            // 
            this.mnAddBookmark.Text = "検索をブックマークする";
            this.mnAddBookmark.Click += new System.EventHandler(this.mnAddBookmark_Click);
            // 
            // mnClose
            // 
            this.mnClose.Text = "閉じる";
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            // 
            // plMain
            // 
            this.plMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plMain.Controls.Add(this.plInput);
            this.plMain.Controls.Add(this.lsResult);
            this.plMain.Location = new System.Drawing.Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(480, 536);
            // 
            // plInput
            // 
            this.plInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plInput.Controls.Add(this.txSearch);
            this.plInput.Controls.Add(this.ckKeepTextBox);
            this.plInput.Controls.Add(this.btSearch);
            this.plInput.Location = new System.Drawing.Point(0, 472);
            this.plInput.Name = "plInput";
            this.plInput.Size = new System.Drawing.Size(480, 64);
            // 
            // txSearch
            // 
            this.txSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txSearch.Location = new System.Drawing.Point(45, 13);
            this.txSearch.Name = "txSearch";
            this.txSearch.Size = new System.Drawing.Size(323, 41);
            this.txSearch.TabIndex = 1;
            this.txSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txSearch_KeyPress);
            this.txSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txSearch_KeyDown);
            // 
            // ckKeepTextBox
            // 
            this.ckKeepTextBox.Location = new System.Drawing.Point(0, 13);
            this.ckKeepTextBox.Name = "ckKeepTextBox";
            this.ckKeepTextBox.Size = new System.Drawing.Size(60, 42);
            this.ckKeepTextBox.TabIndex = 6;
            this.ckKeepTextBox.TabStop = false;
            this.ckKeepTextBox.CheckStateChanged += new System.EventHandler(this.ckKeepTextBox_CheckStateChanged);
            // 
            // btSearch
            // 
            this.btSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btSearch.Location = new System.Drawing.Point(374, 0);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(106, 64);
            this.btSearch.TabIndex = 1;
            this.btSearch.Text = "検索";
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // lsResult
            // 
            this.lsResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsResult.ContextMenu = this.cmPopup;
            this.lsResult.InertiaScroll = true;
            this.lsResult.Location = new System.Drawing.Point(0, 0);
            this.lsResult.Name = "lsResult";
            this.lsResult.Size = new System.Drawing.Size(480, 536);
            this.lsResult.TabIndex = 4;
            this.lsResult.Text = "listBoxEx1";
            this.lsResult.Click += new System.EventHandler(this.lsResult_Click);
            // 
            // cmPopup
            // 
            this.cmPopup.Popup += new System.EventHandler(this.cmPopup_Popup);
            // 
            // ipMain
            // 
            this.ipMain.EnabledChanged += new System.EventHandler(this.ipMain_EnabledChanged);
            // 
            // FormSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.plMain);
            this.Location = new System.Drawing.Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormSearch";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormSearch_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSearch_Closing);
            this.plMain.ResumeLayout(false);
            this.plInput.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        
        /// <summary>
        /// Constructor
        /// </summary>
        public FormSearch()
        {
            // Must run first, because every statement below touches controls that it creates.
            InitializeComponent();
            // Localized strings replace the fixed Japanese texts set by the designer code.
            this.btSearch.Text = Language.GetString("Search", "SEARCH");
            this.mnTwitter.Text = Language.GetString("Word", "TWITTER");
            this.miSearchTextBox.Text = Language.GetString("Search", "SEARCH_STRING");
            this.mnAddBookmark.Text = Language.GetString("Word", "ADD_SEARCHSTRING_TO_BOOKMARKS");
            this.mnClose.Text = Language.GetString("Word", "CLOSE");
            // The image cache is created once per form, so avatars fetched for one search are
            // reused by later searches in the same window.
            this._images = new Dictionary<string, Image>();
            // Theme colors are applied to both panels and the list so the areas around the result
            // rows match the theme.
            this.plMain.BackColor = Conf.CurrentTheme.BackgroundColor;

            this.lsResult.Border.Top = true;
            this.lsResult.Border.Bottom = true;
            this.lsResult.BackColor = Conf.CurrentTheme.BackgroundColor;
            this.lsResult.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            this.lsResult.LineColor = Conf.CurrentTheme.LineColor;
            this.lsResult.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
            this.plInput.BackColor = Conf.CurrentTheme.BackgroundColor;
        }

        /// <summary>
        /// Loaded Window
        /// </summary>
        private void FormSearch_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Search String
        /// </summary>
        /// <param name="search_text">Search String</param>
        public void Search(string search_text)
        {
            // Only fills the text box; no request is sent until the search button or Enter is
            // used.
            this.txSearch.Text = search_text;
        }

        /// <summary>
        /// Search Button Event
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            // Hides the soft input panel first, which also triggers ipMain_EnabledChanged to give
            // plMain back its full height.
            if (this.ipMain.Enabled)
            {
                this.ipMain.Enabled = false;
            }
            // The input strip stays on screen only when the keep box is checked; otherwise
            // miSearchTextBox_Click is the way to bring it back.
            if (!this.ckKeepTextBox.Checked)
            {
                this.plInput.Visible = false;
            }
            SearchText(this.txSearch.Text);
        }

        /// <summary>
        /// Search word
        /// </summary>
        /// <param name="text">Search word</param>
        private void SearchText(string text)
        {
            // The image thread is stopped before the list is cleared, so it never walks rows that
            // are being removed.
            AbortLoadSearchImages();
            // Stored here because later MORE and GETTING taps reuse this text, not whatever the
            // text box holds by then.
            this._searchText = text;

            //Clear
            this.lsResult.SelectedIndex = -1;
            this.lsResult.Items.Clear();
            // -1 tells GetResult that this is a fresh search with no tapped marker row.
            GetResult(-1);
        }

        /// <summary>
        /// Menu of Add to bookmark click
        /// </summary>
        private void mnAddBookmark_Click(object sender, EventArgs e)
        {
            Bookmark item = new Bookmark();
            // Bookmarks the text box contents as they are now, which can differ from the last
            // search actually run.
            item.SetSearch(this.txSearch.Text);
            Conf.AddBookmark(item);
        }

        /// <summary>
        /// Close
        /// </summary>
        private void mnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closing Search Window
        /// </summary>
        private void FormSearch_Closing(object sender, CancelEventArgs e)
        {
            // Hides the soft input panel and stops the image thread so neither outlives the form.
            if (this.ipMain.Enabled)
            {
                this.ipMain.Enabled = false;
            }
            AbortLoadSearchImages();
        }

        /// <summary>
        /// Click List
        /// </summary>
        private void lsResult_Click(object sender, EventArgs e)
        {
            int i = this.lsResult.SelectedIndex;
            // SelectedIndex is -1 when no row is selected, and then the tap does nothing.
            if (i != -1)
            {
                var selected = this.lsResult.Items[i];
                switch (selected.Id)
                {
                    // Both marker rows go to GetResult with their index; GetResult decides from
                    // the row's Id whether to page older or newer.
                    case "MORE":
                        GetResult(i);
                        break;
                    case "GETTING":
                        GetResult(i);
                        break;
                    default:
                        // Any other row is taken to be a result row, and its status id is looked
                        // up again by FormStatus.
                        long item_id = (selected as ListBoxExRowResult).Item.status_id;

                        using (FormStatus f = new FormStatus())
                        {
                            // The dialog is shown only when GetStatus reports success; the using
                            // block disposes the form either way.
                            if (f.GetStatus(item_id))
                            {
                                f.ShowDialog();
                                this.Activate();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Get results
        /// </summary>
        /// <param name="idxMore">Index of 'More'</param>
        private void GetResult(int idxMore)
        {
            // cursor is the marker row that shows progress and status text; the callbacks below
            // capture it, together with max_id, since_id and idxMore.
            ListBoxExRowMore cursor = null;
            AbortLoadSearchImages();

            // A tap while a request is still running cancels it instead of starting a second one.
            // The tapped row goes back to the MORE text with no progress, and nothing is fetched.
            // A new search (idxMore -1) cancels the running request and goes on to fetch.
            if (this.async != null && !this.async.IsCompleted)
            {
                this.async.Abort();
                this.async = null;

                if (this.lsResult.Items.Count > 0)
                {
                    cursor = (this.lsResult.Items[idxMore] as ListBoxExRowMore);
                    cursor.ProgressValue = 0;
                    cursor.Text = Language.GetString("Word", "MORE");
                    this.lsResult.SelectedIndex = -1;
                }

                this.btSearch.Enabled = true;
                if (idxMore != -1)
                {
                    return;
                }
            }

            // Stays disabled until the completion or error callback turns it back on.
            this.btSearch.Enabled = false;


            // For request variables
            long max_id = 0;
            long since_id = 0;
            this.lsResult.SelectedIndex = -1;

            //'More'
            if (idxMore != -1)
            {
                // The tapped marker changes to the "getting" text while its request runs.
                cursor = this.lsResult.Items[idxMore] as ListBoxExRowMore;
                cursor.Text = Language.GetString("Word", "GETTING");

                //'More' or 'Getting' chage cursor
                if (this.lsResult.Items[idxMore].Id == "MORE")
                {
                    // A MORE tap asks for older results, up to the bottom cursor; a GETTING tap
                    // asks for newer ones, after the top cursor.
                    max_id = long.Parse((this.lsResult.Items[idxMore] as ListBoxExRowMore).Cursor);
                }
                else
                {
                    since_id = long.Parse((this.lsResult.Items[idxMore] as ListBoxExRowMore).Cursor);
                }

                // The request is built from the ids read above; max_id and since_id are then
                // changed again below for use by the callbacks only.
                this.async = Twitter.make_async_search(this._searchText, Conf.SearchLang, max_id, since_id);

                //'More' or 'Getting' chage cursor
                if (idxMore != -1)
                {
                    // The folds in the completion callback start from the list's current bottom
                    // and top cursors, so the rebuilt markers cover both old and new rows.
                    if (this.lsResult.Items[this.lsResult.Items.Count - 1].Id == "MORE")
                    {
                        max_id = long.Parse((this.lsResult.Items[this.lsResult.Items.Count - 1] as ListBoxExRowMore).Cursor);
                    }
                    if (this.lsResult.Items[0].Id == "GETTING")
                    {
                        since_id = long.Parse((this.lsResult.Items[0] as ListBoxExRowMore).Cursor);
                    }
                }
            }
            else
            {
                // A fresh search shows a temporary GETTING row at index 0 with cursor "0", and its
                // progress is drawn there.
                cursor = new ListBoxExRowMore(Language.GetString("Word", "GETTING"));

                cursor.Id = "GETTING";
                cursor.Cursor = "0";

                if (this.lsResult.Items.Count > 0)
                {
                    this.lsResult.Items.Insert(0, cursor);
                }
                else
                {
                    this.lsResult.Items.Add(cursor);
                }

                // With idxMore set to 0, the completion callback inserts results at the top
                // instead of appending them.
                idxMore = 0;

                this.async = Twitter.make_async_search(this._searchText, Conf.SearchLang, max_id, since_id);
            }


            // The response body collects here; all the callbacks are set and DataStream is
            // attached before BeginDownload starts the transfer.
            MemoryStream responseData = new MemoryStream();
            this.async.ResponseFunction = new AsyncWebRequest.Callback(()
                =>
                {
                    return;
                });
            // Called as data arrives; the progress bar update is marshalled to the UI thread with
            // Invoke, and any exception from a disposed row or form is swallowed.
            this.async.ReadingFunction = new AsyncWebRequest.Callback(()
                =>
                {
                    FormInvokeControl fic = null;
                    if (cursor != null)
                    {
                        if (fic == null)
                        {
                            fic = delegate
                            {
                                try
                                {
                                    cursor.ProgressMax = this.async.ContentLength;
                                    cursor.ProgressValue = (int)responseData.Length;
                                }
                                catch (System.ObjectDisposedException) { }
                                catch { }

                                return;
                            };
                        }
                        this.Invoke(fic);
                    }
                    return;
                });
            this.async.CompleteFunction = new AsyncWebRequest.Callback(()
                =>
                {
                    // Cleared first so the next tap starts a new request instead of cancelling.
                    this.async = null;
                    List<SearchResult> result = new List<SearchResult>();
                    
                    // The first element of the parsed JSON is handed to JsonParseSearchResult,
                    // which fills the result list.
                    JsonObject jsonob = Json.Parse(responseData)[0];
                    Twitter.JsonParseSearchResult(jsonob, result);
                    responseData.Close();

                    //Recovery MainWindow
                    this.Invoke(new FormInvokeControl(
                        () =>
                            {
                                //Delete 'More'
                                if (this.lsResult.Items.Count > 0)
                                {
                                    // The old markers are removed before results go in, so that
                                    // index 0 and the last index are plain result slots while
                                    // inserting.
                                    if (this.lsResult.Items[this.lsResult.Items.Count - 1].Id == "MORE")
                                    {
                                        this.lsResult.Items.RemoveAt(this.lsResult.Items.Count - 1);
                                    }
                                }

                                //Delete 'Getting'
                                if (this.lsResult.Items.Count > 0)
                                {
                                    if (this.lsResult.Items[0].Id == "GETTING")
                                    {
                                        this.lsResult.Items.RemoveAt(0);
                                    }
                                }

                                // With idxMore 0, result i is inserted at position i, which keeps
                                // the received order above the rows already there; otherwise
                                // results are appended below.
                                for (int i = 0; i < result.Count; i++)
                                {
                                    if (idxMore == 0)
                                    {
                                        if (lsResult.ScrollTop == 0)
                                        {
                                            lsResult.ScrollTop = 1;
                                        }
                                        this.lsResult.Items.Insert(i, new ListBoxExRowResult(result[i]));
                                    }
                                    else
                                    {
                                        this.lsResult.Items.Add(new ListBoxExRowResult(result[i]));
                                    }

                                    //max_id min
                                    if (max_id == 0)
                                    {
                                        // max_id folds down to the smallest id and since_id up to
                                        // the largest; zero means not set yet.
                                        max_id = result[i].status_id;
                                    }
                                    else
                                    {
                                        max_id = Math.Min(max_id, result[i].status_id);
                                    }

                                    //since_id max
                                    if (since_id == 0)
                                    {
                                        since_id = result[i].status_id;
                                    }
                                    else
                                    {
                                        since_id = Math.Max(since_id, result[i].status_id);
                                    }
                                }

                                // Example: a fresh search returning ids 105, 103 and 101 leaves
                                // since_id 105 and max_id 101, so the top cursor is "105" and the
                                // bottom cursor is "100".
                                this.lsResult.Items.Insert(0, new ListBoxExRowMore(Language.GetString("Word", "NEW_TWEETS")));
                                (this.lsResult.Items[0] as ListBoxExRowMore).Id = "GETTING";
                                (this.lsResult.Items[0] as ListBoxExRowMore).Cursor = since_id.ToString();

                                // The bottom marker's cursor is max_id minus one, one below the
                                // oldest id shown.
                                this.lsResult.Items.Add(new ListBoxExRowMore(Language.GetString("Word", "MORE")));
                                (this.lsResult.Items[this.lsResult.Items.Count - 1] as ListBoxExRowMore).Id = "MORE";
                                (this.lsResult.Items[this.lsResult.Items.Count - 1] as ListBoxExRowMore).Cursor = (max_id - 1).ToString();


                                // The button comes back only after the list has been rebuilt.
                                this.btSearch.Enabled = true;

                                return;
                            }
                    ));

                    // Images are fetched only when the theme shows icons; the thread starts after
                    // Invoke has returned, so it sees the rebuilt list.
                    if (Conf.CurrentTheme.IconSize != 0)
                    {
                        this._threadLoadImage = new System.Threading.Thread(
                             () =>
                                 {
                                     LoadSearchImages();
                                 }
                             );

                        // As a background thread it does not keep the process alive, and at the
                        // lowest priority it gives way to the UI.
                        this._threadLoadImage.IsBackground = true;
                        this._threadLoadImage.Priority = System.Threading.ThreadPriority.Lowest;
                        this._threadLoadImage.Start();
                    }

                    return;
                });
            this.async.ErrorFunction = new AsyncWebRequest.Callback(
                () =>
                {
                    // On failure the marker goes back to its MORE text and the button is enabled
                    // again, and then a message box reports that no data could be fetched.
                    this.async = null;
                    this.Invoke(new FormInvokeControl(
                        () =>
                        {
                            cursor.Text = Language.GetString("Word", "MORE");
                            this.btSearch.Enabled = true;

                            return;
                        }
                    ));

                    System.Windows.Forms.MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                });
            this.async.DataStream = responseData;
            this.async.BeginDownload();
        }

        /// <summary>
        /// Stops loading Search Images
        /// </summary>
        private void AbortLoadSearchImages()
        {
            if (this._threadLoadImage != null)
            {
                // Join waits until the aborted thread has ended, so once this returns, nothing
                // else is reading the list or writing the cache.
                this._threadLoadImage.Abort();
                this._threadLoadImage.Join();
                this._threadLoadImage = null;
            }
        }

        /// <summary>
        /// Loading Search Images
        /// </summary>
        private void LoadSearchImages()
        {
            FormInvokeControl fic = null;

            for (int i = 0; i < this.lsResult.Items.Count; i++)
            {
                // Only result rows are visited: the type name must end in ListBoxExRowResult and
                // the Id must be empty, which leaves out both markers.
                if (this.lsResult.Items[i].ToString().EndsWith("ListBoxExRowResult") && string.IsNullOrEmpty(this.lsResult.Items[i].Id))
                {
                    ListBoxExRowResult item = this.lsResult.Items[i] as ListBoxExRowResult;

                    // Rows with no image address are skipped.
                    if (string.IsNullOrEmpty(item.Item.image))
                    {
                        continue;
                    }

                    Image img = null;

                    if (!string.IsNullOrEmpty(item.Item.screen_name))
                    {
                        // Each screen name is downloaded only once; later rows by the same user
                        // take the cached image.
                        if (!this._images.ContainsKey(item.Item.screen_name))
                        {
                            // The download runs on this worker thread; the key is checked again
                            // before Add so a duplicate key cannot throw.
                            img = Twitter.LoadScreenImage(item.Item.image);

                            if ((img != null) && (!this._images.ContainsKey(item.Item.screen_name)))
                            {
                                this._images.Add(item.Item.screen_name, img);
                            }
                        }
                        else
                        {
                            img = this._images[item.Item.screen_name];
                        }
                    }


                    if (img != null)
                    {
                        // The image is put on the row, and the list is repainted on the UI thread
                        // through Invoke.
                        item.ScreenImage = img;

                        if (fic == null)
                        {
                            fic = delegate
                            {
                                this.lsResult.Invalidate();
                                return;
                            };
                        }

                        this.Invoke(fic);
                    }
                    else if (item.Item.image != "http://static.twitter.com/images/default_profile_normal.png")
                    {
                        // When no image was obtained and the address is not the one compared
                        // above, the whole pass ends here, and the rows after it stay without
                        // images.
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// search text input
        /// </summary>
        private void txSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter runs the same path as the search button; Handled stops the key from reaching
            // the text box.
            if (e.KeyChar == (char)Keys.Enter)
            {
                btSearch_Click(this.btSearch, new System.EventArgs());
                e.Handled = true;
            }

        }

        /// <summary>
        /// Search text key down
        /// </summary>
        private void txSearch_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // The down key moves focus from the text box to the search button.
                case Keys.Down:
                    this.btSearch.Focus();
                    break;
            }

        }

        /// <summary>
        /// Menu popup
        /// </summary>
        private void cmPopup_Popup(object sender, EventArgs e)
        {
            System.Windows.Forms.ListBoxEx lx = (System.Windows.Forms.ListBoxEx)(((System.Windows.Forms.ContextMenu)sender).SourceControl);
            int listboxIndex = lx.SelectedIndex;
            if (listboxIndex != -1)
            {
                // Cleared on every popup so items do not pile up across openings. A MORE or
                // GETTING row gets no items at all.
                this.cmPopup.MenuItems.Clear();

                // Result rows get six entries, each handled by a static FrotherUI handler.
                switch (this.lsResult.Items[listboxIndex].Id)
                {
                    case "MORE":
                    case "GETTING":
                        break;
                    default:
                        var item = new System.Windows.Forms.MenuItem();
                        item.Text = Language.GetString("Word", "OPEN");
                        item.Click += new System.EventHandler(FrotherUI.ContextMenuOpenTweet);
                        this.cmPopup.MenuItems.Add(item);

                        item = new System.Windows.Forms.MenuItem();
                        item.Text = Language.GetString("Word", "RETWEET");
                        item.Click += new System.EventHandler(FrotherUI.ContextMenuRetweet);
                        this.cmPopup.MenuItems.Add(item);

                        item = new System.Windows.Forms.MenuItem();
                        item.Text = Language.GetString("Word", "REPLY");
                        item.Click += new System.EventHandler(FrotherUI.ContextMenuReply);
                        this.cmPopup.MenuItems.Add(item);

                        item = new System.Windows.Forms.MenuItem();
                        item.Text = Language.GetString("Word", "ADD_TO_FAVORITES");
                        item.Click += new System.EventHandler(FrotherUI.ContextMenuAddFavorite);
                        this.cmPopup.MenuItems.Add(item);

                        item = new System.Windows.Forms.MenuItem();
                        item.Text = Language.GetString("Word", "PROFILE");
                        item.Click += new System.EventHandler(FrotherUI.ContextMenuProfile);
                        this.cmPopup.MenuItems.Add(item);

                        item = new System.Windows.Forms.MenuItem();
                        item.Text = Language.GetString("Word", "TIMELINE");
                        item.Click += new System.EventHandler(FrotherUI.ContextMenuUserTL);
                        this.cmPopup.MenuItems.Add(item);

                        break;
                }
            }

        }

        private void miSearchTextBox_Click(object sender, EventArgs e)
        {
            // Brings back the input strip that btSearch_Click hides when the keep box is
            // unchecked.
            this.plInput.Visible = true;
        }

        /// <summary>
        /// Enabled changed event for inputpanel
        /// </summary>
        private void ipMain_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.ipMain.Enabled)
                {
                    // Example: a form 536 high with a soft input panel 160 high leaves plMain 376
                    // high, so the input strip stays above the keyboard.
                    this.plMain.Height = this.Height - this.ipMain.Bounds.Height;
                }
                else
                {
                    this.plMain.Height = this.Height;
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
        }

        private void ckKeepTextBox_CheckStateChanged(object sender, EventArgs e)
        {
            // When checked, the list ends where the input strip begins (472 with the designer
            // layout); when unchecked it runs to the strip's bottom (536) and fills the space
            // behind it.
            if (this.ckKeepTextBox.Checked)
            {
                this.lsResult.Height = this.plInput.Top;
            }
            else
            {
                this.lsResult.Height = this.plInput.Top + this.plInput.Height;
            }

        }

        /// <summary>
        /// Form Invoke Control
        /// </summary>
        private delegate void FormInvokeControl();

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when called from Dispose, then lets the base
            // form release its own resources.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
