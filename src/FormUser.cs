/*
 * Displays one user's profile and runs follow, unfollow, block and unblock for that user. The
 * caller passes either a parsed TwitterUser or a screen name. A screen name is fetched with
 * users_show, parsed, and then takes the same path. Either way _user is stored, the icon is shown
 * and eight two-row entries are listed. The menu actions read _user, and each follow or block
 * action reports failure through Done with a single message box. The rows are for display only: a
 * tap just clears the selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// A user's profile: icon, names, location, description, URL and counts; follow, unfollow,
    /// block and unblock from the menu.
    /// </summary>
    public class FormUser : Form
    {
        private MainMenu mainMenu1;
        private MenuItem mnClose;
        private MenuItem mnMenu;
        private MenuItem miOpenUrl;
        private MenuItem miFollow;
        private MenuItem miUnfollow;
        private MenuItem miBlock;
        private MenuItem miUnblock;
        private PictureBox pbIcon;
        private ListBoxEx lsMain;

        /// <summary>
        /// _user is null until a SetUser call succeeds. Before then the follow and block items
        /// report failure, and opening the URL does nothing.
        /// </summary>
        private TwitterUser _user;

        public FormUser()
        {
            InitializeComponent();
            mnClose.Text = Language.GetString("Word", "CLOSE");
            mnMenu.Text = Language.GetString("Word", "MENU");
            miOpenUrl.Text = Language.GetString("Word", "OPEN_URL");
            miFollow.Text = Language.GetString("Word", "FOLLOW");
            miUnfollow.Text = Language.GetString("Word", "UNFOLLOW");
            miBlock.Text = Language.GetString("Word", "BLOCK");
            miUnblock.Text = Language.GetString("Word", "UNBLOCK");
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
            this.miOpenUrl = new System.Windows.Forms.MenuItem();
            this.miFollow = new System.Windows.Forms.MenuItem();
            this.miUnfollow = new System.Windows.Forms.MenuItem();
            this.miBlock = new System.Windows.Forms.MenuItem();
            this.miUnblock = new System.Windows.Forms.MenuItem();
            this.pbIcon = new System.Windows.Forms.PictureBox();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.mnClose);
            this.mainMenu1.MenuItems.Add(this.mnMenu);
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            this.mnMenu.MenuItems.Add(this.miOpenUrl);
            this.mnMenu.MenuItems.Add(this.miFollow);
            this.mnMenu.MenuItems.Add(this.miUnfollow);
            this.mnMenu.MenuItems.Add(this.miBlock);
            this.mnMenu.MenuItems.Add(this.miUnblock);
            this.miOpenUrl.Click += new System.EventHandler(this.miOpenUrl_Click);
            this.miFollow.Click += new System.EventHandler(this.miFollow_Click);
            this.miUnfollow.Click += new System.EventHandler(this.miUnfollow_Click);
            this.miBlock.Click += new System.EventHandler(this.miBlock_Click);
            this.miUnblock.Click += new System.EventHandler(this.miUnblock_Click);
            this.pbIcon.Location = new System.Drawing.Point(8, 8);
            this.pbIcon.Size = new System.Drawing.Size(96, 96);
            this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.lsMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsMain.Location = new System.Drawing.Point(0, 112);
            this.lsMain.Size = new System.Drawing.Size(480, 424);
            this.lsMain.Name = "lsMain";
            this.lsMain.Click += new System.EventHandler(this.lsMain_Click);
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.lsMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormUser";
            this.Text = "Frother";
            this.ResumeLayout(false);
        }

        public void SetUser(TwitterUser user)
        {
            _user = user;
            this.Text = "@" + user.ScreenName;
            pbIcon.Image = user.ScreenImage;
            lsMain.Items.Clear();
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "NAME"), user.Name, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "SCREEN_NAME"), "@" + user.ScreenName, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "LOCATION"), user.Location, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "BIO"), user.Description, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "URL"), user.Url, user.Url, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "FOLLOWING"), user.FriendsCount, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "FOLLOWERS"), user.FollowersCount, true));
            lsMain.Items.Add(new ListBoxExRowTextTwoRows(Language.GetString("Word", "TWEETS"), user.StatusesCount, true));
        }

        /// <summary>
        /// Loads the profile of a screen name with users/show.
        /// </summary>
        public void SetUser(string screenName)
        {
            // The request uses the selected account from Conf.Accounts, so Conf.SelectedUser must
            // name an existing account.
            string res = Twitter.users_show(screenName, Conf.Accounts[Conf.SelectedUser]);
            if (string.IsNullOrEmpty(res))
            {
                // On an empty response the form keeps its previous content and _user is left
                // unchanged.
                MessageBox.Show(Language.GetString("MessageBox", "CANT_GET_DATA"), "Frother");
                return;
            }
            SetUser(Twitter.JsonParseUser(Json.Json.Parse(res)[0], Twitter.Users));
        }

        private void lsMain_Click(object sender, EventArgs e)
        {
            // The selection is cleared on every tap, so no row stays highlighted in this
            // display-only list.
            lsMain.SelectedIndex = -1;
        }

        private void miOpenUrl_Click(object sender, EventArgs e)
        {
            if (_user != null && !string.IsNullOrEmpty(_user.Url))
                FrotherUI.OpenBrowser(_user.Url, Conf.UsingGoogleMobileProxy);
        }

        private void miFollow_Click(object sender, EventArgs e)
        {
            // Follow and unfollow count any non-empty response as success, while block and unblock
            // return a bool directly.
            Done(_user != null && !string.IsNullOrEmpty(Twitter.friendships_create(_user.Id)));
        }

        private void miUnfollow_Click(object sender, EventArgs e)
        {
            Done(_user != null && !string.IsNullOrEmpty(Twitter.friendships_destroy(_user.Id)));
        }

        private void miBlock_Click(object sender, EventArgs e)
        {
            Done(_user != null && Twitter.blocks_create(_user.Id.ToString()));
        }

        private void miUnblock_Click(object sender, EventArgs e)
        {
            Done(_user != null && Twitter.blocks_destroy(_user.Id.ToString()));
        }

        private void Done(bool success)
        {
            // Only failure is reported; a successful action shows nothing.
            if (!success)
                MessageBox.Show(Language.GetString("MessageBox", "FAILED"), "Frother");
        }

        private void mnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
