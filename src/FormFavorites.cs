/*
 * Shows the favorites of one user in a list that grows one request at a time. SetUser stores the
 * user and calls GetFavorites, which starts an asynchronous download whose callbacks run off the
 * UI thread and make every list change through Invoke. Each finished request replaces the tapped
 * MORE row with status rows and a new MORE row that carries the last status id as its cursor.
 * _async holds the request in flight and is null when none is running. That lets a tap on MORE
 * either start the next request or cancel the current one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

using Json;

namespace dive
{
    public partial class FormFavorites : Form
    {
        /// <summary>
        /// Status cache keyed by id. JsonParseStatuses fills it and the user cache below on every
        /// request, and both are kept across requests, so rows and icon downloads for later pages
        /// read from the same dictionaries.
        /// </summary>
        private Dictionary<long, TwitterStatus> _statuses = null;
        private Dictionary<long, TwitterUser> _users = null;
        /// <summary>
        /// Passed to make_async_favorites on every request; only SetUser sets it.
        /// </summary>
        private string _userid = null;
        /// <summary>
        /// The request in flight, or null when none is; the MORE click handler and the closing
        /// handler both read it.
        /// </summary>
        private AsyncWebRequest _async = null;

        private delegate void FormInvokeControl();

        public FormFavorites()
        {
            InitializeComponent();
            // Replaces the designer's menu text with the localized word.
            this.mnClose.Text = Language.GetString("Word", "CLOSE");

            _statuses = new Dictionary<long, TwitterStatus>();
            _users = new Dictionary<long, TwitterUser>();
            this.lsMain.Border.Top = true;
            this.lsMain.Border.Bottom = true;

            this.lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            this.lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            this.lsMain.LineColor = Conf.CurrentTheme.LineColor;
            this.lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        private void FormFavorites_Load(object sender, EventArgs e)
        {
        }

        private void FormFavorites_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_async != null)
                _async.Abort();
            // Stops both the favorites request and any icon downloads started by earlier pages.
            FrotherUI.AbortDownloadUsersIconImage();
        }


        /// <summary>
        /// Starts loading with idx -1, which tells GetFavorites that no MORE row was tapped.
        /// </summary>
        public void SetUser(string username)
        {
            _userid = username;
            GetFavorites(-1);
        }

        /// <summary>
        /// idx is the index of the tapped MORE row, or -1 for the first load.
        /// </summary>
        private void GetFavorites(int idx)
        {
            int count = 0;
            List<long> ids;
            long status_id = 0;

            ListBoxExRowMore more = null;
            // For a tapped MORE row, shows the row as loading and derives count from the rows
            // already listed. With 20 statuses and one MORE row, l is 20 and count is 2; on the
            // first load count stays 0.
            if (idx != -1)
            {
                more = lsMain.Items[idx] as ListBoxExRowMore;
                more.Text = Language.GetString("Word", "GETTING");
                more.Cursor = "0";
                if (!string.IsNullOrEmpty(more.Cursor))
                {
                    status_id = long.Parse(more.Cursor) - 1;
                }
                int l = lsMain.Items.Count - 1;
                count = l / 20 + 1;
            }
            else if (lsMain.Items.Count == 0)
            {
                // On a first load into an empty list, adds a placeholder MORE row with the loading
                // text and points idx at it, so a successful response removes it the same way as a
                // tapped MORE row.
                more = new ListBoxExRowMore(Language.GetString("Word", "GETTING")) { Id = "MORE" };
                lsMain.Items.Add(more);
                idx = 0;
            }
            // Clears the selection so the tapped row does not stay highlighted while loading.
            lsMain.SelectedIndex = -1;

            // Receives the response body. The reading callback reports its length as progress, and
            // the completion handler parses it and then closes it.
            MemoryStream responseData = new MemoryStream();
            // Callbacks and the stream are attached before BeginDownload is called last.
            _async = Twitter.make_async_favorites(count, _userid);
            _async.ResponseFunction = (
                delegate()
                {
                }
            );
            // Runs as data arrives and updates the MORE row's progress bar on the UI thread.
            // ObjectDisposedException and any other error are swallowed so a row or form that is
            // gone does not break the download.
            _async.ReadingFunction = (
                delegate()
                {
                    FormInvokeControl lsInvoke = null;
                    if (more != null)
                    {
                        if (lsInvoke == null)
                        {
                            lsInvoke =
                                delegate()
                                {
                                    try
                                    {
                                        more.ProgressMax = _async.ContentLength;
                                        more.ProgressValue = (int)responseData.Length;
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        ;
                                    }
                                    catch
                                    {
                                    }
                                }
                                ;
                        }
                        Invoke(lsInvoke);
                    }
                }
            );
            // Fills the progress bar, parses the body, and, when the response holds at least one
            // status, rebuilds the end of the list on the UI thread.
            _async.CompleteFunction = (
                delegate()
                {
                    if (more != null)
                    {
                        FormInvokeControl lsInvoke
                            = delegate()
                                {
                                    try
                                    {
                                        more.ProgressValue = _async.ContentLength;
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        ;
                                    }
                                    catch
                                    {
                                    }
                                }
                         ;
                        Invoke(lsInvoke);
                    }
                    var response = Json.Json.Parse(responseData);

                    // The first element of the parsed response goes to JsonParseStatuses, which
                    // returns this response's status ids in order.
                    JsonObject list = response[0];
                    ids = Twitter.JsonParseStatuses(list, _statuses, _users);
                    responseData.Close();
                    // With no ids the list is left as it was, including the MORE row and its
                    // loading text.
                    if (ids.Count > 0)
                    {
                        FormInvokeControl lsInvoke
                            = delegate()
                                {
                                    if (idx != -1)
                                    {
                                        // Removes the MORE row that started this request, or the
                                        // first-load placeholder, before the new rows are
                                        // appended.
                                        lsMain.Items.RemoveAt(idx);
                                    }

                                    // After the loop, status_id holds the id of the last status
                                    // added, which becomes the new MORE row's cursor.
                                    status_id = 0;
                                    for (int i = 0; i < ids.Count; ++i)
                                    {
                                        lsMain.Items.Add(new ListBoxExRowStatus(_statuses[ids[i]]));
                                        status_id = ids[i];
                                    }
                                    lsMain.Items.Add(new ListBoxExRowMore(Language.GetString("Word", "MORE"))
                                                        { Id = "MORE", Cursor = status_id.ToString() }
                                                    );
                                    // Icon downloads finish later on another thread, so the
                                    // callback invalidates the list through Invoke rather than
                                    // directly.
                                    FrotherUI.DownloadUsersIconImage(_users, false,
                                        new FrotherUI.FormUpdateCallback
                                        ( delegate()
                                          {
                                                Invoke(
                                                    new FormInvokeControl(lsMain.Invalidate)
                                                );
                                          }
                                        )
                                    );
                                    lsMain.Invalidate();
                                }
                         ;
                        Invoke(lsInvoke);
                    }
                    // Cleared once the page is in the list, so a click on MORE from here on
                    // starts a request for the next page.
                    _async = null;
                }
            );
            // On failure the request is dropped so MORE can be tapped again, and a message box
            // reports the error.
            _async.ErrorFunction = (
                delegate()
                {
                    _async = null;
                    try
                    {
                        // An empty delegate marshalled with the same guards as the progress
                        // updates; Invoke on a disposed form throws ObjectDisposedException, which
                        // is caught here.
                        Invoke(
                            new FormInvokeControl(
                                delegate()
                                {
                                }
                            )
                        );
                    }
                    catch (ObjectDisposedException)
                    {
                        ;
                    }
                    catch (Exception)
                    {
                    }

                    MessageBox.Show(
                        Language.GetString("MessageBox", "CANT_GET_DATA")
                        , "Frother");
                }
            );
            _async.DataStream = responseData;
            _async.BeginDownload();
        }

        private void mnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void lsStatuses_Click(object sender, EventArgs e)
        {
            ListBoxEx lsMain = sender as ListBoxEx;
            int idx = lsMain.SelectedIndex;

            if (idx != -1)
            {
                if (lsMain.Items[idx].Id == "MORE")
                {
                    // A tap on MORE with no request running starts the next request. A tap while
                    // one is running aborts it and restores the row's MORE text and empty progress
                    // bar.
                    if (_async == null || _async.IsCompleted)
                    {
                        GetFavorites(idx);
                    }
                    else
                    {
                        _async.Abort();
                        var more = lsMain.Items[idx] as ListBoxExRowMore;
                        more.Text = Language.GetString("Word", "MORE");
                        more.ProgressValue = 0;
                        _async = null;
                        lsMain.SelectedIndex = -1;
                    }
                }
                else if (lsMain.Items[idx].ToString().EndsWith("ListBoxExRowStatus"))
                {
                    // Reached for rows whose ToString ends in the type name ListBoxExRowStatus;
                    // other row types do nothing on a tap.
                    using (FormStatus form = new FormStatus())
                    {
                        // Screen updating is off while the modal status form is open and turned
                        // back on after it closes; Activate then returns focus to this list form.
                        lsMain.ScreenUpdating = false;
                        form.SetStatus(((ListBoxExRowStatus)lsMain.Items[idx]).Status
                            , (lsMain.Items[idx] as ListBoxExRowStatus).Status.User);
                        form.ShowDialog();
                        lsMain.ScreenUpdating = true;
                        this.Activate();
                    }
                }
            }
        }
    }
}
