/*
 * Drives the application's forms and API wrappers against the StandIn account to check replies to
 * search results, quote retweets, deletion, bookmarks, request cancellation, signature length and
 * tag insertion. Posted tweets are read back through Timeline. Timeline parses the response into a
 * dictionary keyed by status id and returns the statuses in the order of the id list that
 * JsonParseStatuses gives back, so index 0 is the first status of the response. Tests that change
 * Conf.Bookmarks, Conf.Accounts or the settings file restore them in finally blocks, because that
 * state outlives each test in the shared collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
    [Collection("StandIn")]
    public class SlipTests
    {
        private readonly StandIn _standIn;

        public SlipTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        private static List<TwitterStatus> Timeline(string target)
        {
            string body = Twitter.TwitterAPI("GET", target, new Dictionary<string, string>(), true);
            Dictionary<long, TwitterStatus> statuses = new Dictionary<long, TwitterStatus>();
            // JsonParseStatuses fills the statuses dictionary and returns ids. An id without a
            // dictionary entry would throw KeyNotFoundException in the Select.
            return Twitter.JsonParseStatuses(Json.Json.Parse(body)[0], statuses, new Dictionary<long, TwitterUser>()).Select(id => statuses[id]).ToList();
        }

        [Fact]
        public void ReplyToASearchResultPostsWithTheResultsId()
        {
            string body = Twitter.TwitterAPI("GET", "https://search.twitter.com/search.json?q=song", new Dictionary<string, string>(), false);
            List<SearchResult> results = new List<SearchResult>();
            Twitter.JsonParseSearchResult(Json.Json.Parse(body)[0], results);
            // Assert.Single both checks that the search gave exactly one result and returns it.
            SearchResult result = Assert.Single(results);
            Ui.Run(() =>
            {
                using (FormUpdate form = new FormUpdate())
                {
                    form.SetReplyToResult(result);
                    form.Show();
                    Ui.Click(form, "mnSend");
                }
            });
            TwitterStatus reply = Timeline("https://api.twitter.com/1/statuses/user_timeline.json")[0];
            // No text is typed before sending, so the posted text is expected to be only the
            // prefilled mention with its trailing space.
            Assert.Equal("@carol ", reply.Text);
            // The reply must point at the search result's id, not at any timeline status.
            Assert.Equal(result.id, reply.InReplyToStatusId);
        }

        [Fact]
        public void QuoteRTSendsOneAmpersand()
        {
            Status post = new Status();
            post.status = "bread & butter";
            Twitter.status_update(_standIn.Account, post);
            // The quoted status is the one just posted, read back so it carries the id and text
            // the form receives in a real RT.
            TwitterStatus quoted = Timeline("https://api.twitter.com/1/statuses/user_timeline.json")[0];
            Ui.Run(() =>
            {
                using (FormUpdate form = new FormUpdate())
                {
                    form.SetRT(quoted);
                    form.Show();
                    Ui.Click(form, "mnSend");
                }
            });
            // Read back, each '&' is doubled for drawing once more.
            Assert.EndsWith("RT @alice: bread && butter", Timeline("https://api.twitter.com/1/statuses/user_timeline.json")[0].Text);
        }

        [Fact]
        public void OwnTweetCanBeDeleted()
        {
            Status post = new Status();
            post.status = "A tweet to delete";
            Twitter.status_update(_standIn.Account, post);
            TwitterStatus own = Timeline("https://api.twitter.com/1/statuses/user_timeline.json")[0];
            // Truncated is held as a string, so it is compared with "false" rather than a bool.
            Assert.Equal("false", own.Truncated);
            Ui.Run(() =>
            {
                using (FormStatus form = new FormStatus())
                {
                    form.SetStatus(own, null);
                    // The menu item is only checked for being enabled. The deletion itself goes
                    // through Twitter.status_destroy below, and the timeline is then searched for
                    // the old id.
                    Assert.True(Ui.Field<MenuItem>(form, "mnDestroy").Enabled);
                }
            });
            Assert.NotNull(Twitter.status_destroy(own.Id));
            Assert.DoesNotContain(Timeline("https://api.twitter.com/1/statuses/user_timeline.json"), s => s.Id == own.Id);
        }

        /// <summary>
        /// Shows the main form with its bookmarks view, as the bookmarks menu item does.
        /// </summary>
        private static ListBoxEx ShowBookmarks(FormFrother form)
        {
            form.Show();
            Ui.Call(form, "mnBookmark_Click", null, EventArgs.Empty);
            // The bookmarks view is the list stored under the "BKMK" key of the form's _listbox
            // dictionary.
            ListBoxEx bookmarks = Ui.Field<Dictionary<string, ListBoxEx>>(form, "_listbox")["BKMK"];
            // The condition compares the row count with Conf.Bookmarks.Count. Bookmarks left over
            // in Conf would change the count the rows must reach.
            Ui.Until(() => bookmarks.Items.Count == Conf.Bookmarks.Count);
            return bookmarks;
        }

        [Fact]
        public void SelectedBookmarksCopyTheirNames()
        {
            // Clearing first makes these two bookmarks the only rows. The finally block clears
            // again so later tests start empty.
            Conf.Bookmarks.Clear();
            Bookmark user = new Bookmark();
            user.SetUser("bob");
            Bookmark list = new Bookmark();
            list.SetList("@alice/friends");
            Conf.Bookmarks.Add(user);
            Conf.Bookmarks.Add(list);
            try
            {
                Ui.Run(() =>
                {
                    using (FormFrother form = new FormFrother())
                    {
                        ListBoxEx bookmarks = ShowBookmarks(form);
                        foreach (ListBoxExRow row in bookmarks.Items)
                            row.Selected = true;
                        Ui.Call(form, "miUserListToClipboard_Click", null, EventArgs.Empty);
                        // Each copied name is followed by one space. The list name comes before
                        // the user name, although the user bookmark was added first.
                        Assert.Equal("@alice/friends bob ", Clipboard.GetDataObject().GetData(typeof(string)));
                        form.Close();
                    }
                });
            }
            finally
            {
                Conf.Bookmarks.Clear();
            }
        }

        [Fact]
        public void UserBookmarkWithOrWithoutAtOpensTheTimeline()
        {
            Conf.Bookmarks.Clear();
            // Two user bookmarks are added, one spelled without and one with the leading @. Both
            // must open the same "@carol" timeline.
            foreach (string name in new[] { "carol", "@carol" })
            {
                Bookmark user = new Bookmark();
                user.SetUser(name);
                Conf.Bookmarks.Add(user);
            }
            try
            {
                Ui.Run(() =>
                {
                    using (FormFrother form = new FormFrother())
                    {
                        ListBoxEx bookmarks = ShowBookmarks(form);
                        for (int i = 0; i < 2; i++)
                        {
                            string title = null;
                            int statuses = 0;
                            // The callback pumps messages until the timeline's lsMain holds at
                            // least one status by carol. It then records the window title and
                            // closes the window.
                            Ui.WhenOpen("FormUserTL", timeline =>
                            {
                                ListBoxEx rows = Ui.Field<ListBoxEx>(timeline, "lsMain");
                                // The 30-second bound ends the loop with statuses still 0 if the
                                // timeline never loads, so the assertion below fails instead of
                                // hanging.
                                DateTime end = DateTime.Now.AddSeconds(30);
                                while (statuses == 0 && DateTime.Now < end)
                                {
                                    Application.DoEvents();
                                    statuses = rows.Items.OfType<ListBoxExRowStatus>().Count(r => r.Status.User.ScreenName == "carol");
                                }
                                title = timeline.Text;
                                timeline.Close();
                            });
                            bookmarks.SelectedIndex = i;
                            Ui.Call(form, "list_Click", bookmarks, EventArgs.Empty);
                            // The expected title is "@carol" for both spellings. The bookmark name
                            // is therefore normalised to one leading @.
                            Assert.Equal("@carol", title);
                            Assert.True(statuses > 0);
                        }
                        form.Close();
                    }
                });
            }
            finally
            {
                Conf.Bookmarks.Clear();
            }
        }

        [Fact]
        public void ClosingFavoritesStopsItsRequest()
        {
            Ui.Run(() =>
            {
                // The form is not in a using block. Close on a modeless WinForms form also
                // disposes it.
                FormFavorites form = new FormFavorites();
                form.Show();
                form.SetUser(StandIn.User);
                AsyncWebRequest request = Ui.Field<AsyncWebRequest>(form, "_async");
                // Cancel must be false while the form is open and become true once Close has run.
                Assert.False(request.Cancel);
                form.Close();
                Assert.True(request.Cancel);
            });
        }

        [Fact]
        public void ChangingTheSendingAccountCountsItsSignature()
        {
            Account signing = new Account();
            signing.screen_name = "signing";
            signing.add_signature = true;
            // The signature is 13 characters long, so with add_signature set the counter should
            // show 140 - 13 = 127.
            signing.signature = " [twelve chr]";
            Conf.Accounts["signing"] = signing;
            try
            {
                Ui.Run(() =>
                {
                    using (FormUpdate form = new FormUpdate())
                    {
                        form.Show();
                        ComboBox accounts = Ui.Field<ComboBox>(form, "cbAccount");
                        Label length = Ui.Field<Label>(form, "lbLength");
                        accounts.SelectedIndex = accounts.Items.IndexOf("signing");
                        Assert.Equal("127", length.Text);
                        accounts.SelectedIndex = accounts.Items.IndexOf(StandIn.User);
                        // Switching back to the StandIn user, who has no signature here, must
                        // restore the full 140.
                        Assert.Equal("140", length.Text);
                        Ui.Click(form, "mnCancel");
                    }
                });
            }
            finally
            {
                // Removing the extra account keeps the account combo of later forms unchanged.
                Conf.Accounts.Remove("signing");
            }
        }

        [Fact]
        public void InsertTagWorksBeforeTheSettingsWereEverSaved()
        {
            string file = Path.Combine(Conf.UserFolder, "frother.xml");
            string saved = file + ".saved";
            // The real settings file is moved aside to simulate a first start. The finally block
            // deletes whatever file the test wrote and moves the saved one back.
            File.Move(file, saved);
            try
            {
                // As at a first start: nothing set, no settings file.
                Conf.Tags = null;
                // The static constructor of Conf is invoked again through reflection so its
                // defaults are rebuilt without a settings file. It runs again in the finally block
                // after the file is restored.
                typeof(Conf).TypeInitializer.Invoke(null, null);
                _standIn.Apply();
                List<string> items = null;
                Ui.Run(() =>
                {
                    using (FormUpdate form = new FormUpdate())
                    {
                        form.Show();
                        ListBoxEx more = Ui.Field<ListBoxEx>(form, "lsMore");
                        // Every 200 ms the timer looks for an open FormItemSelect, reads the
                        // headers of its rows, stops itself and cancels the dialog.
                        Timer timer = new Timer { Interval = 200 };
                        timer.Tick += delegate
                        {
                            foreach (Form open in Application.OpenForms.Cast<Form>().OfType<FormItemSelect>().ToList())
                            {
                                timer.Stop();
                                items = Ui.Field<ListBoxEx>(open, "lsMain").Items.Cast<ListBoxExRowText>().Select(r => r.Header).ToList();
                                Ui.Click(open, "mnCancel");
                            }
                        };
                        timer.Start();
                        // The "More" list row with Id "INS_TAG" is the one clicked. FindIndex
                        // returns -1 if no such row exists.
                        more.ClickRow(more.Items.ToList().FindIndex(r => r.Id == "INS_TAG"));
                        timer.Dispose();
                        Ui.Click(form, "mnCancel");
                    }
                });
                // With no tags ever set, the selection dialog is expected to offer exactly one row
                // with an empty header.
                Assert.Equal(new[] { "" }, items);
            }
            finally
            {
                File.Delete(file);
                File.Move(saved, file);
                typeof(Conf).TypeInitializer.Invoke(null, null);
                _standIn.Apply();
            }
        }
    }
}
