/*
 * Opens the smaller forms one at a time inside Ui.Run, reaching their private controls through
 * Ui.Field and their handlers through Ui.Call or Ui.Click. Afterwards each test checks what
 * reached the shared StandIn fixture or the global Conf. Several tests pause the fixture around a
 * click so that a second action lands while the first request is still held, and they always
 * unpause in finally. Tests that change list memberships, blocks, accounts, bookmarks or settings
 * put them back at the end, so later tests in the collection see the same starting state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
    [Collection("StandIn")]
    public class FormsTests
    {
        private readonly StandIn _standIn;

        public FormsTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void AddToListAddsTheUserToACheckedListAndRemovesAnUnchecked()
        {
            Ui.Run(() =>
            {
                using (FormAddToList form = new FormAddToList())
                {
                    // UserId is set before Show. The rows read right afterwards are expected to
                    // reflect that user's memberships: friends checked and divers not.
                    form.UserId = 1003;
                    form.Show();
                    ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsMain");
                    ListBoxExRowCheckBox friends = list.Items.Cast<ListBoxExRowCheckBox>().Single(r => r.Name == "friends");
                    ListBoxExRowCheckBox divers = list.Items.Cast<ListBoxExRowCheckBox>().Single(r => r.Name == "divers");
                    Assert.True(friends.Value);
                    Assert.False(divers.Value);
                    // Clicking a row toggles its check, so divers becomes checked and friends
                    // unchecked; mnOK then applies both changes.
                    list.ClickRow(list.Items.ToList().IndexOf(divers));
                    list.ClickRow(list.Items.ToList().IndexOf(friends));
                    Ui.Click(form, "mnOK");
                }
            });
            // Memberships are read back after the form is disposed, to see that OK added carol to
            // divers and removed her from friends.
            string memberships = Twitter.lists_memberships_filter_to_owned_lists("carol");
            Assert.Contains("@alice/divers", memberships);
            Assert.DoesNotContain("@alice/friends", memberships);
            // These two calls restore the original memberships, each answering "OK", so the test
            // can run again.
            Assert.Equal("OK", Twitter.lists_members_post(StandIn.User, "friends", "carol"));
            Assert.Equal("OK", Twitter.lists_members_delete(StandIn.User, "divers", "carol"));
        }

        [Fact]
        public void UserProfileLoadsByNameAndUnblocks()
        {
            Ui.Run(() =>
            {
                using (FormUser form = new FormUser())
                {
                    // No Ui.Until follows, so SetUser must have set the title and the eight rows
                    // before it returns.
                    form.SetUser("mallory");
                    Assert.Equal("@mallory", form.Text);
                    Assert.Equal(8, Ui.Field<ListBoxEx>(form, "lsMain").Items.Count);
                    Ui.Click(form, "miUnblock");
                }
            });
            // After miUnblock, the raw blocking list must no longer name mallory. blocks_create
            // then puts the block back so the next run starts from the same state.
            Assert.DoesNotContain("mallory", Twitter.TwitterAPI("GET", "https://api.twitter.com/1/blocks/blocking.json", new System.Collections.Generic.Dictionary<string, string>(), true));
            Assert.True(Twitter.blocks_create("1005"));
        }

        [Fact]
        public void AccountsListSetsTheDefaultAndDeletes()
        {
            Account extra = new Account();
            extra.screen_name = "extra";
            extra.name = "Extra";
            // The extra account is added directly to Conf.Accounts so the list form has a row for
            // it; finally removes it again.
            Conf.Accounts["extra"] = extra;
            try
            {
                Ui.Run(() =>
                {
                    using (FormAccountsList form = new FormAccountsList())
                    {
                        ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsMain");
                        int index = list.Items.Cast<ListBoxExRowSelectUser>().ToList().FindIndex(r => r.ScreenName == "extra");
                        list.SelectedIndex = index;
                        Ui.Click(form, "miDefault");
                        Assert.Equal("extra", Conf.DefaultUser);
                        // The index is looked up again after miDefault rather than reusing the
                        // earlier one.
                        list.SelectedIndex = list.Items.Cast<ListBoxExRowSelectUser>().ToList().FindIndex(r => r.ScreenName == "extra");
                        Ui.Click(form, "miDelete");
                        Assert.False(Conf.Accounts.ContainsKey("extra"));
                        // Deleting the account that is the default clears DefaultUser to the empty
                        // string.
                        Assert.Equal("", Conf.DefaultUser);
                        Assert.DoesNotContain(list.Items.Cast<ListBoxExRowSelectUser>(), r => r.ScreenName == "extra");

                        // Clicking an account row makes that account Conf.SelectedUser.
                        list.ClickRow(list.Items.Cast<ListBoxExRowSelectUser>().ToList().FindIndex(r => r.ScreenName == StandIn.User));
                        Assert.Equal(StandIn.User, Conf.SelectedUser);
                    }
                });
                // Calling Load after clearing MenuItems re-reads the stored settings, so this
                // check proves the deletion was saved and not only made in memory.
                Conf.MenuItems.Clear();
                Conf.Load();
                Assert.False(Conf.Accounts.ContainsKey("extra"));
            }
            finally
            {
                // The fixture's account and selection are restored whether the test passed or not,
                // since the clicks and Load above changed both.
                Conf.Accounts.Remove("extra");
                Conf.Accounts[StandIn.User] = _standIn.Account;
                Conf.SelectedUser = StandIn.User;
            }
        }

        [Fact]
        public void SearchAgainWhileAPageLoadsFetchesTheNewSearch()
        {
            Ui.Run(() =>
            {
                using (FormSearch form = new FormSearch())
                {
                    form.Show();
                    TextBox text = Ui.Field<TextBox>(form, "txSearch");
                    Button search = Ui.Field<Button>(form, "btSearch");
                    ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsResult");
                    // With the fixture paused, the "shed" search is still in flight when the
                    // "song" search starts.
                    _standIn.Pause(true);
                    try
                    {
                        text.Text = "shed";
                        search.PerformClick();
                        text.Text = "song";
                        // The second search calls btSearch_Click directly, which runs the handler
                        // whatever state the button is in while the first search is held.
                        Ui.Call(form, "btSearch_Click", search, EventArgs.Empty);
                    }
                    finally
                    {
                        _standIn.Pause(false);
                    }
                    // Exactly one result, carol's, must appear. The search button must be enabled
                    // again afterwards.
                    Ui.Until(() => list.Items.OfType<ListBoxExRowResult>().Any());
                    Assert.True(search.Enabled);
                    Assert.Equal("carol", Assert.Single(list.Items.OfType<ListBoxExRowResult>()).Item.screen_name);
                    form.Close();
                }
            });
        }

        [Fact]
        public void ListMembershipsTakeATapOnTheirProgressRow()
        {
            Ui.Run(() =>
            {
                using (FormLists form = new FormLists())
                {
                    form.Show();
                    ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsMain");
                    // The pause keeps the memberships request held, so row 0 is still the progress
                    // row when the tap lands on it.
                    _standIn.Pause(true);
                    try
                    {
                        form.SetUserListed(StandIn.User);
                        list.ClickRow(0);
                    }
                    finally
                    {
                        _standIn.Pause(false);
                    }
                    // Rows of lists appearing after the unpause show that the tap on the progress
                    // row did not stop the load.
                    Ui.Until(() => list.Items.OfType<ListBoxExRowList>().Any());
                    form.Close();
                }
            });
        }

        [Fact]
        public void SettingsOkAfterARefusedCancelSaves()
        {
            // The current timeout is kept so it can be written back and saved after the check.
            int timeout = Conf.ConnectionTimeoutSec;
            Ui.Run(() =>
            {
                using (FormConf form = new FormConf())
                {
                    form.Show();
                    TextBox box = Ui.Field<TextBox>(form, "txTimeoutSec");
                    // Entering 999 makes the form's check refuse the Cancel that follows. Its
                    // message is answered with "OK", and the form stays open.
                    box.Text = "999";
                    Ui.Answer("OK");
                    Ui.Click(form, "mnCancel");
                    box.Text = "45";
                    Ui.Click(form, "mnOK");
                    Assert.False(form.Cancel);
                }
            });
            // The value 45 reaching Conf proves that the later OK saved it. The old timeout is
            // then restored and saved.
            Assert.Equal(45, Conf.ConnectionTimeoutSec);
            Conf.ConnectionTimeoutSec = timeout;
            Conf.Save();
        }

        [Fact]
        public void ItemSelectGivesThePickedItemOrCancel()
        {
            Ui.Run(() =>
            {
                using (FormItemSelect form = new FormItemSelect())
                {
                    form.ClearItems();
                    form.AddItem("@bob");
                    form.AddItem("@carol");
                    form.Show();
                    // mnCancel on a form with two items closes it with Cancel set.
                    Ui.Click(form, "mnCancel");
                    Assert.True(form.Cancel);
                }
                using (FormItemSelect form = new FormItemSelect())
                {
                    form.AddItem("@bob");
                    form.AddItem("@carol");
                    form.Show();
                    // Clicking row 1 picks the second item, so Cancel is false and SelectedItem is
                    // "@carol".
                    Ui.Field<ListBoxEx>(form, "lsMain").ClickRow(1);
                    Assert.False(form.Cancel);
                    Assert.Equal("@carol", form.SelectedItem);
                }
            });
        }

        [Fact]
        public void EditBookmarksMovesAndDeletesAndSaves()
        {
            // Starting from an empty list fixes the order as index 0, bob's user bookmark, then
            // index 1, the "tea" search.
            Conf.Bookmarks.Clear();
            Bookmark user = new Bookmark();
            user.SetUser("bob");
            Bookmark search = new Bookmark();
            search.SetSearch("tea");
            Conf.AddBookmark(user);
            Conf.AddBookmark(search);
            Ui.Run(() =>
            {
                using (FormEditBookmarks form = new FormEditBookmarks())
                {
                    ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsMain");
                    list.SelectedIndex = 1;
                    // Up moves the selected search to index 0 and keeps it selected. A second Up
                    // at the top leaves the order unchanged.
                    Ui.Click(form, "miUp");
                    Assert.Same(search, Conf.Bookmarks[0]);
                    Assert.Equal(0, list.SelectedIndex);
                    Ui.Click(form, "miUp");
                    Assert.Same(search, Conf.Bookmarks[0]);
                    list.SelectedIndex = 1;
                    // Index 1 now holds the user bookmark, so deleting it leaves only the search.
                    Ui.Click(form, "miDelete");
                }
            });
            Conf.Bookmarks.Clear();
            // Reloading proves the delete was saved. Clearing and saving afterwards leaves no
            // bookmarks behind for other tests.
            Conf.LoadBookmark();
            Assert.Equal("Search", Assert.Single(Conf.Bookmarks).Type);
            Conf.Bookmarks.Clear();
            Conf.SaveBookmark();
        }

        [Fact]
        public void UserTimelineShowsTheUsersStatusesAndMore()
        {
            Ui.Run(() =>
            {
                using (FormUserTL form = new FormUserTL())
                {
                    form.Show();
                    form.SetUser("carol");
                    ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsMain");
                    // More than two rows means statuses arrived between the NEW_TWEETS row at the
                    // top and the MORE row at the bottom.
                    Ui.Until(() => list.Items.Count > 2);
                    Assert.Equal("NEW_TWEETS", list.Items[0].Id);
                    Assert.Equal("MORE", list.Items[list.Items.Count - 1].Id);
                    Assert.All(list.Items.OfType<ListBoxExRowStatus>(), r => Assert.Equal("carol", r.Status.User.ScreenName));
                    Assert.Contains(list.Items.OfType<ListBoxExRowStatus>(), r => r.StatusId == 5012);
                    form.Close();
                }
            });
        }
    }
}
