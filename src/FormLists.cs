/*
 * Shows a user's Twitter lists in a themed list box, fetching them asynchronously and updating
 * rows on the UI thread. SetUser loads the lists the user owns and, once those arrive, chains a
 * second request for the lists the user subscribes to, appending those below. SetUserListed
 * instead loads one page at a time of lists the user belongs to, with previous and next rows that
 * fetch another page. Both paths share the async field, the current request, and route every list
 * box change through Invoke. Clicking a list row opens that list's timeline in a modal form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace dive {
    public class FormLists : Form {
        private const string ViewMode_List = "LIST";
        private const string ViewMode_ListSubscribers = "LSUB";

        private System.ComponentModel.IContainer components;

        private MainMenu mainMenu1;
        private MenuItem mnClose;
        private Panel plMain;
        private ListBoxEx lsMain;
        private string _username;
        /// <summary>
        /// Current request. Each completion and error callback sets it back to null, and GetListed
        /// refuses to start while it is set and not completed.
        /// </summary>
        private AsyncWebRequest async;
        /// <summary>
        /// リソースを破棄する
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.plMain = new System.Windows.Forms.Panel();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnClose);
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
            this.plMain.Controls.Add(this.lsMain);
            this.plMain.Location = new System.Drawing.Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(480, 536);
            // 
            // lsMain
            // 
            this.lsMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                        | System.Windows.Forms.AnchorStyles.Left)
                                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsMain.InertiaScroll = true;
            this.lsMain.Location = new System.Drawing.Point(0, 0);
            this.lsMain.Name = "lsMain";
            this.lsMain.Size = new System.Drawing.Size(480, 536);
            this.lsMain.TabIndex = 36;
            this.lsMain.Text = "listBoxEx1";
            this.lsMain.Click += new System.EventHandler(this.lsLists_Click);
            // 
            // FormLists
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.plMain);
            this.Location = new System.Drawing.Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormLists";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormLists_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormLists_Closing);
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// The designer controls are built first, and then the menu text is replaced by the
        /// localized word and the theme colours are applied. Those controls must exist before these
        /// lines run.
        /// </summary>
        public FormLists() {
            //
            // 必要なコンストラクタ呼び出し
            //
            this.InitializeComponent();

            mnClose.Text = Language.GetString("Word", "CLOSE");

            plMain.BackColor = Conf.CurrentTheme.BackgroundColor;

            lsMain.Border.Top = true;
            lsMain.Border.Bottom = true;
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        private void FormLists_Load(object sender, EventArgs e) {
        }

        /// <summary>
        /// The user is remembered for both chained requests. Loading starts with the owned lists,
        /// and the subscription request follows from the completion callback.
        /// </summary>
        public void SetUser(string username) {
            _username = username;
            GetLists(ViewMode_List);
        }

        /// <summary>
        /// Builds one request for the given view mode, shows a progress row at the bottom while it
        /// downloads, and wires the callbacks. The switch handles only the two list modes.
        /// </summary>
        private void GetLists(string viewmode) {
            if(async != null && async.IsCompleted) {
                lsMain.SelectedIndex = -1;
                return;
            }

            // This stream is shared by the progress callbacks, which read its length, and by the
            // completion callback, which parses it and then closes it.
            MemoryStream responseData = new MemoryStream();
            ListBoxEx listbox = lsMain;
            ListBoxExRowMore more_row = null;

            switch(viewmode) {
                case ViewMode_List:
                case ViewMode_ListSubscribers:
                    switch(viewmode) {
                        case ViewMode_List:
                            async = Twitter.make_async_lists_index(_username, -1);
                            break;
                        case ViewMode_ListSubscribers:
                            async = Twitter.make_async_lists_subscriptions(_username, -1);
                            break;
                    }

                    async.CallReadingFunctionCount = 2;

                    // The progress row is tagged "MORE" so the completion callback can find and
                    // remove it.
                    more_row = new ListBoxExRowMore(Language.GetString("Word", "GETTING")) {
                        Id = "MORE"
                    };
                    listbox.Items.Add(more_row);
                    listbox.Invalidate();

                    // Pushes the final progress, parses the JSON into list and user dictionaries
                    // keyed by id, and then hands the row updates to the UI thread through Invoke.
                    async.CompleteFunction = delegate() {
                        FormInvokeControl invoke_more = null;

                        if(more_row != null) {
                            if(invoke_more == null) {
                                invoke_more = delegate() {
                                    try {
                                        more_row.ProgressMax = async.ContentLength;
                                        more_row.ProgressValue = (int)responseData.Length;
                                    }
                                    catch(ObjectDisposedException) {
                                        // 無視
                                    }
                                    catch {
                                    }
                                };
                            }
                            Invoke(invoke_more);
                        }

                        // Cleared before the UI update, so the chained GetLists call for
                        // subscriptions finds no request and starts a new one.
                        async = null;
                        Dictionary<long, TwitterList> lists = new Dictionary<long, TwitterList>();
                        Dictionary<long, TwitterUser> users = new Dictionary<long, TwitterUser>();
                        Json.JsonObject json = Json.Json.Parse(responseData)[0];
                        List<long> lists_ids = Twitter.JsonParseLists(json, lists, users);
                        responseData.Close();

                        Invoke(new FormInvokeControl( delegate() {
                            Cursor.Current = Cursors.WaitCursor;

                            // Owned lists replace every row, including the progress row.
                            // Subscribed lists keep the owned rows and drop only a trailing "MORE"
                            // row, so both sets end up in one list.
                            if(viewmode == ViewMode_List) {
                                listbox.Items.Clear();
                            }
                            else if(listbox.Items.Count > 0 && listbox.Items[listbox.Items.Count - 1].Id == "MORE") {
                                listbox.Items.RemoveAt(listbox.Items.Count - 1);
                            }

                            ListBoxExRow row = null;
                            for(int i = 0; i < lists_ids.Count; i++) {
                                // Rows follow the id order returned by the parser, and each list
                                // is looked up in the dictionary by its id.
                                row = new ListBoxExRowList(lists[lists_ids[i]]);
                                listbox.Items.Add(row);
                            }

                            listbox.ScrollTop = 0;
                            listbox.Invalidate();

                            // The owned-list pass triggers the subscription request. Icons are
                            // downloaded only for users from the subscription response, and each
                            // arrival repaints the list box.
                            if(viewmode == ViewMode_List) {
                                GetLists(ViewMode_ListSubscribers);
                            }
                            else {
                                FrotherUI.DownloadUsersIconImage(users, false, delegate() {
                                    Invoke(new FormInvokeControl(listbox.Invalidate));
                                    return;
                                });
                            }

                            Cursor.Current = Cursors.Default;
                        }));
                    };
                    break;
            }

            // Response body bytes collect here. The reading and completion callbacks measure and
            // parse this stream.
            async.DataStream = responseData;

            // Called during the download to set the progress row's bar from the expected content
            // length and the bytes received so far. Disposed-object errors from a closed form are
            // swallowed.
            async.ReadingFunction = delegate() {
                FormInvokeControl invoke;

                if(more_row != null) {
                    invoke = delegate() {
                        try {
                            more_row.ProgressMax = async.ContentLength;
                            more_row.ProgressValue = (int)responseData.Length;
                            listbox.Invalidate();
                        }
                        catch(ObjectDisposedException) {
                            // 無視
                        }
                        catch {
                        }
                    };
                    Invoke(invoke);
                }
            };
            // On failure the request is dropped, the progress row is removed on the UI thread, and
            // a localized error box is shown.
            async.ErrorFunction = delegate() {
                FormInvokeControl invoke;

                async = null;
                try {
                    invoke = delegate() {
                        if(more_row != null) {
                            listbox.Items.Remove(more_row);
                        }
                    };
                    Invoke(invoke);
                }
                catch(ObjectDisposedException) {
                    // 無視
                }
                catch(Exception) {
                }
                MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
            };
            // Left empty, since the work happens in the reading and completion callbacks.
            async.ResponseFunction = delegate() { };
            async.BeginDownload();
        }

        /// <summary>
        /// Clearing the selection makes GetListed fetch the first page of memberships.
        /// </summary>
        public void SetUserListed(string username) {
            _username = username;
            lsMain.SelectedIndex = -1;
            GetListed();
        }

        /// <summary>
        /// Loads one page of lists the user is a member of. With no selection it requests the first
        /// page with cursor -1. Otherwise the selected row is taken as a paging row, and its Cursor
        /// string picks the page.
        /// </summary>
        private void GetListed() {
            ListBoxEx listbox = lsMain;
            int index = listbox.SelectedIndex;
            // The selection is read and cleared before the busy check, so a click made during a
            // load is dropped rather than kept.
            lsMain.SelectedIndex = -1;

            // A page still loading takes no second request.
            if(async != null && !async.IsCompleted) {
                return;
            }

            long cursor = -1;

            MemoryStream responseData = new MemoryStream();
            ListBoxExRowMore more_row = null;


            if(index == -1) {
                async = Twitter.make_async_lists_memberships(_username, -1);

                more_row = new ListBoxExRowMore(Language.GetString("Word", "GETTING")) {
                    Id = "MORE"
                };
                listbox.Items.Insert(0, more_row);
                listbox.Invalidate();
            }
            else {
                // The selected row is expected to be a paging row. It shows the "getting" text
                // while its page loads.
                more_row = listbox.Items[index] as ListBoxExRowMore;
                more_row.Text = Language.GetString("Word", "GETTING");
                // An empty or unparsable cursor leaves -1, which requests the first page again.
                if(!string.IsNullOrEmpty(more_row.Cursor)) {
                    try {
                        cursor = long.Parse(more_row.Cursor);
                    }
                    catch { }
                }
                
                async = Twitter.make_async_lists_memberships(_username, cursor);
            }
            async.CallReadingFunctionCount = 3;

            async.CompleteFunction = delegate() {
                FormInvokeControl invoke_more = null;

                if(more_row != null) {
                    if(invoke_more == null) {
                        invoke_more = delegate() {
                            try {
                                more_row.ProgressMax = async.ContentLength;
                                more_row.ProgressValue = (int)responseData.Length;
                            }
                            catch(ObjectDisposedException) {
                                // 無視
                            }
                            catch {
                            }
                        };
                    }
                    Invoke(invoke_more);
                }

                async = null;
                Dictionary<long, TwitterList> lists = new Dictionary<long, TwitterList>();
                Dictionary<long, TwitterUser> users = new Dictionary<long, TwitterUser>();
                Json.JsonObject json = Json.Json.Parse(responseData)[0];
                List<long> lists_ids = Twitter.JsonParseLists(json, lists, users);
                responseData.Close();

                Invoke(new FormInvokeControl( delegate() {

                    Cursor.Current = Cursors.WaitCursor;

                    // Each page replaces every row, including the progress or paging row that
                    // started it.
                    listbox.Items.Clear();

                    ListBoxExRow row = null;
                    for(int i = 0; i < lists_ids.Count; i++) {
                        row = new ListBoxExRowList(lists[lists_ids[i]]);
                        listbox.Items.Add(row);
                    }

                    // A cursor that is empty or "0" means there is no page in that direction, so
                    // no row is added. For example, previous "0" and next "123" give only a
                    // trailing next row.
                    if(!string.IsNullOrEmpty(Twitter.previous_cursor) && Twitter.previous_cursor != "0") {
                        more_row = new ListBoxExRowMore(Language.GetString("Word", "PREV")) {
                            Id = "MORE"
                        };
                        more_row.Cursor = Twitter.previous_cursor;
                        // The click reruns GetListed, which reaches this row's cursor through the
                        // list box selection.
                        more_row.Click += delegate(object sender, EventArgs e) {
                            GetListed();
                        };
                        listbox.Items.Insert(0, more_row);
                    }

                    if(!string.IsNullOrEmpty(Twitter.next_cursor) && Twitter.next_cursor != "0") {
                        more_row = new ListBoxExRowMore(Language.GetString("Word", "NEXT")) {
                            Id = "MORE"
                        };
                        more_row.Cursor = Twitter.next_cursor;
                        more_row.Click += delegate(object sender, EventArgs e) {
                            GetListed();
                        };
                        listbox.Items.Add(more_row);
                    }

                    listbox.ScrollTop = 0;
                    listbox.Invalidate();
                    Cursor.Current = Cursors.Default;

                    // Icons are fetched for this page's users, and each arrival repaints the list
                    // box on the UI thread.
                    FrotherUI.DownloadUsersIconImage(users, false, delegate() {
                        Invoke(new FormInvokeControl(listbox.Invalidate));
                        return;
                    });
                }));
            };
            async.DataStream = responseData;

            async.ReadingFunction = delegate() {
                FormInvokeControl invoke;

                if(more_row != null) {
                    invoke = delegate() {
                        try {
                            more_row.ProgressMax = async.ContentLength;
                            more_row.ProgressValue = (int)responseData.Length;
                            listbox.Invalidate();
                        }
                        catch(ObjectDisposedException) {
                            // 無視
                        }
                        catch {
                        }
                    };
                    Invoke(invoke);
                }
            };
            async.ErrorFunction = delegate() {
                FormInvokeControl invoke;

                async = null;
                try {
                    invoke = delegate() {
                        if(more_row != null) {
                            listbox.Items.Remove(more_row);
                        }
                    };
                    Invoke(invoke);
                }
                catch(ObjectDisposedException) {
                    // 無視
                }
                catch(Exception) {
                }
                MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
            };
            async.ResponseFunction = delegate() { };
            async.BeginDownload();
        }

        private void mnClose_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Stops any user icon downloads started by the completion callbacks before the form
        /// closes.
        /// </summary>
        private void FormLists_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            FrotherUI.AbortDownloadUsersIconImage();
        }

        /// <summary>
        /// Opens the selected list's timeline modally. Other rows, such as the progress row, open
        /// nothing.
        /// </summary>
        private void lsLists_Click(object sender, EventArgs e) {
            int index = lsMain.SelectedIndex;

            if(index != -1 && lsMain.Items[index] is ListBoxExRowList) {
                using(FormListsTL fltl = new FormListsTL()) {
                    fltl.SetFullNameWithLoad(((ListBoxExRowList)lsMain.Items[index]).Item.FullName);
                    fltl.ShowDialog();
                    // Once the modal timeline closes, focus returns to this form.
                    Activate();
                }
            }
        }

        /// <summary>
        /// Parameterless delegate used to pass closures to Control.Invoke, which runs them on the
        /// UI thread.
        /// </summary>
        private delegate void FormInvokeControl();
    }
}
