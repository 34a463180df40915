/*
 * Shared helpers for the app's forms: a single background thread downloads user icon images, URLs
 * are opened in a maps app, a configured browser or the shell, and context-menu handlers act on
 * the selected row of a ListBoxEx. The only shared state is _threadImageDownload, which holds the
 * running download thread or null. DownloadUsersIconImage always aborts any earlier download
 * before starting its own, so two downloads never overlap. Each menu handler finds the list box
 * that opened the menu, reads its selected row, and picks an action by the row's type. Most
 * actions then open a modal form or make a Twitter call.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Web;
using System.Threading;

namespace dive {
    class FrotherUI {
        private delegate void FormInvokeControl();

        // Form Methods
        public delegate void FormUpdateCallback();

        // Threads
        private static Thread _threadImageDownload = null;
        /// <summary>
        /// Starts a new icon download for the given users, stopping any earlier one first. The work
        /// runs on a new thread, so this method returns before the download finishes.
        /// </summary>
        public static void DownloadUsersIconImage(Dictionary<long, TwitterUser> users, bool tosave, FormUpdateCallback callback) {
            // Aborting and joining first keeps at most one download thread running and stops the
            // field from being overwritten while an old thread is still live.
            AbortDownloadUsersIconImage();
            _threadImageDownload = new Thread(delegate() {
                Twitter.DownloadUsersImages(users, tosave,
                    delegate() {
                        if (callback != null) {
                            callback();
                        }
                    }
                );
                // Reached only after DownloadUsersImages returns normally. A thread that is
                // aborted skips this line and leaves the clearing to AbortDownloadUsersIconImage.
                _threadImageDownload = null;
            });
            // As a background thread it does not keep the process alive at exit. Lowest priority
            // gives it less CPU time than the UI thread.
            _threadImageDownload.IsBackground = true;
            _threadImageDownload.Priority = ThreadPriority.Lowest;
            _threadImageDownload.Start();
        }
        /// <summary>
        /// Join blocks the caller until the aborted thread has really stopped. Only then is the
        /// field cleared, so a following start never races with the old thread.
        /// </summary>
        public static void AbortDownloadUsersIconImage() {
            // The thread clears the field when it ends, so it is read once.
            Thread thread = _threadImageDownload;
            if (thread != null) {
                thread.Abort();
                thread.Join();
                _threadImageDownload = null;
            }
        }
        /// <summary>
        /// Tries three routes in order and uses the first that applies. First the GoogleMaps app
        /// for maps URLs, then the configured browser executable, then the shell's default handler.
        /// </summary>
        public static void OpenBrowser(String url, bool openBrowserWithGoogleMobileProxy) {
            // Googleマップモバイルに地図じゃないURL食わせるとエラーになる
            String[] googleMapsPath = { "\\Program Files\\GoogleMaps\\GoogleMaps.exe", "\\Storage Card\\Program Files\\GoogleMaps\\GoogleMaps.exe" };
            if (Conf.UseMobileGoogleMaps) {
                if (url.StartsWith("http://maps.google.com/")) {
                    for (int i = 0; i < googleMapsPath.Length; i++) {
                        if (File.Exists(googleMapsPath[i])) {
                            Match match = Regex.Match(url, "(\\d+\\.\\d+|-\\d+\\.\\d+)(,|%2C)(\\d+\\.\\d+|-\\d+\\.\\d+)");
                            if (match.Success) {
                                String lat = match.Groups[1].ToString();
                                String lon = match.Groups[3].ToString();
                                String googleMapsArg = String.Format("-URL \"?action=locn&a=@latlon:{0},{1}\"", lat, lon);
                                Process.Start(googleMapsPath[i], googleMapsArg);
                                // Returning here skips the proxy wrapping and the browser prompt,
                                // so the app opens without asking the user.
                                return;
                            }
                        }
                    }
                }
            }

            // The proxy is applied only after the maps route has been skipped. The wrapped string
            // is never empty, so the empty-url checks below stop an empty url only when the proxy
            // is off.
            if (openBrowserWithGoogleMobileProxy) {
                // Googleモバイルプロキシ
                url = String.Format("http://www.google.co.jp/gwt/n?u={0}", HttpUtility.UrlEncode(url));
            }

            // The configured executable is used only when it is set and exists on disk. In every
            // other case the shell is used.
            if (!String.IsNullOrEmpty(Conf.BrowserExe) && File.Exists(Conf.BrowserExe)) {
                if (!String.IsNullOrEmpty(url))
                {
                    // The user must confirm before the browser starts. Answering No does nothing.
                    if (MessageBox.Show(Language.GetString("MessageBox", "Q_OPEN_BROWSER_A"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        Process.Start(Conf.BrowserExe, url);
                    }
                }

            } else {
                if (!String.IsNullOrEmpty(url) && MessageBox.Show(Language.GetString("MessageBox", "Q_OPEN_BROWSER"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                    // Passing the URL as the file name lets the shell open it with whatever
                    // program is registered for it.
                    Process.Start(url, null);
                }
            }
        }
        // =========================================
        // ContextMenu
        // =========================================
        public static void ContextMenuOpenTweet(Object sender, EventArgs e) {
            // Assumes the handler is attached to a MenuItem directly under a ContextMenu whose
            // SourceControl is a ListBoxEx. Any other setup throws InvalidCastException. Every
            // handler below uses the same lookup.
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            // SelectedIndex -1 means no row is selected, and the handler then does nothing.
            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];
                // The row kind is found by the end of its ToString text, which by default is the
                // type's full name. Status rows carry a full status. Result rows carry only a
                // status_id, so the form fetches the status by that id.
                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    using (FormStatus fo = new FormStatus()) {
                        fo.SetStatus(((ListBoxExRowStatus)row).Status, ((ListBoxExRowStatus)row).Status.User);
                        fo.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    using (FormStatus fo = new FormStatus()) {
                        fo.GetStatus(((ListBoxExRowResult)row).Item.status_id);
                        fo.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Asks for confirmation, then retweets the selected status through Twitter.status_retweet,
        /// using Status.Id or the result's status_id.
        /// </summary>
        public static void ContextMenuRetweet(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];
                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    if (MessageBox.Show(Language.GetString("MessageBox", "Q_RETWEET"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                        // The wait cursor shows while the call runs on the UI thread. The call is
                        // synchronous, so the UI is blocked until it returns.
                        Cursor.Current = Cursors.WaitCursor;
                        Twitter.status_retweet(((ListBoxExRowStatus)row).Status.Id);
                        Cursor.Current = Cursors.Default;
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    if (MessageBox.Show(Language.GetString("MessageBox", "Q_RETWEET"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                        Cursor.Current = Cursors.WaitCursor;
                        Twitter.status_retweet(((ListBoxExRowResult)row).Item.status_id);
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
        }
        /// <summary>
        /// Opens the compose form pre-filled to quote the selected tweet, unlike
        /// ContextMenuRetweet, which calls the API directly.
        /// </summary>
        public static void ContextMenuRT(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];
                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    // Protected is compared as a string. Only the exact text "false" skips the
                    // prompt, and any other value asks before quoting. Result rows are never
                    // checked this way.
                    if (((ListBoxExRowStatus)row).Status.User.Protected == "false" || (MessageBox.Show(Language.GetString("MessageBox", "Q_RT_PROTECTED_USER"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)) {
                        using (FormUpdate fu = new FormUpdate()) {
                            fu.SetRT(((ListBoxExRowStatus)row).Status);
                            fu.ShowDialog();
                        }
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    using (FormUpdate fu = new FormUpdate()) {
                        fu.SetRTToResult(((ListBoxExRowResult)row).Item);
                        fu.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Handles three row kinds, each with its own FormUpdate setter to pre-fill the reply.
        /// </summary>
        public static void ContextMenuReply(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];

                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    using (FormUpdate fu = new FormUpdate()) {
                        fu.SetReplyToStatus(((ListBoxExRowStatus)row).Status);
                        fu.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowUser")) {
                    using (FormUpdate fu = new FormUpdate()) {
                        fu.SetReplyToUser(((ListBoxExRowUser)row).Item);
                        fu.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    using (FormUpdate fu = new FormUpdate()) {
                        fu.SetReplyToResult(((ListBoxExRowResult)row).Item);
                        fu.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Only Status and User rows open a direct message form. Result rows are ignored.
        /// </summary>
        public static void ContextMenuDM(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];

                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    using (FormUpdate fu = new FormUpdate()) {
                        fu.SetDirect(((ListBoxExRowStatus)row).Status.User);
                        fu.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowUser")) {
                    using (FormUpdate fu = new FormUpdate()) {
                        fu.SetDirect(((ListBoxExRowUser)row).Item);
                        fu.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Same confirmation and wait-cursor pattern as ContextMenuRetweet, but calls
        /// favorites_create.
        /// </summary>
        public static void ContextMenuAddFavorite(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];

                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    if (MessageBox.Show(Language.GetString("MessageBox", "Q_ADD_TO_FAVORITES"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                        Cursor.Current = Cursors.WaitCursor;
                        Twitter.favorites_create(((ListBoxExRowStatus)row).Status.Id);
                        Cursor.Current = Cursors.Default;
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    if (MessageBox.Show(Language.GetString("MessageBox", "Q_ADD_TO_FAVORITES"), "Frother", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                        Cursor.Current = Cursors.WaitCursor;
                        Twitter.favorites_create(((ListBoxExRowResult)row).Item.status_id);
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
        }
        /// <summary>
        /// Result rows pass only screen_name, so FormUser.SetUser is called here with either a user
        /// object or a string.
        /// </summary>
        public static void ContextMenuProfile(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];

                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    using (FormUser form = new FormUser()) {
                        form.SetUser(((ListBoxExRowStatus)row).Status.User);
                        form.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowUser")) {
                    using (FormUser form = new FormUser()) {
                        form.SetUser(((ListBoxExRowUser)row).Item);
                        form.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    using (FormUser form = new FormUser()) {
                        form.SetUser(((ListBoxExRowResult)row).Item.screen_name);
                        form.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// All three row kinds come down to a screen name, which FormUserTL uses to show that
        /// user's timeline.
        /// </summary>
        public static void ContextMenuUserTL(Object sender, EventArgs e) {
            ListBoxEx lbexParent = (ListBoxEx)((ContextMenu)((MenuItem)sender).Parent).SourceControl;

            Int32 selectIdx = lbexParent.SelectedIndex;

            if (selectIdx != -1) {
                ListBoxExRow row = lbexParent.Items[lbexParent.SelectedIndex];

                if (row.ToString().EndsWith("ListBoxExRowStatus")) {
                    using (FormUserTL form = new FormUserTL()) {
                        form.SetUser(((ListBoxExRowStatus)row).Status.User.ScreenName);
                        form.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowUser")) {
                    using (FormUserTL form = new FormUserTL()) {
                        form.SetUser(((ListBoxExRowUser)row).Item.ScreenName);
                        form.ShowDialog();
                    }
                } else if (row.ToString().EndsWith("ListBoxExRowResult")) {
                    using (FormUserTL form = new FormUserTL()) {
                        form.SetUser(((ListBoxExRowResult)row).Item.screen_name);
                        form.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Shows a fixed message box and takes no other action.
        /// </summary>
        public static void ContextMenuUnsupported(Object sender, EventArgs e) {
            MessageBox.Show("Unpopulated.", "Frother");
        }
    }
}
