namespace dive
{
    partial class FormFrother
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mmMain;
        private Microsoft.WindowsCE.Forms.InputPanel ipOnOff;
        private System.Windows.Forms.ListBoxEx lsStatuses;
        private System.Windows.Forms.MenuItem mnTwitter;
        private System.Windows.Forms.MenuItem mnMenu;
        private System.Windows.Forms.MenuItem mnConf;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem mnQuit;
        private System.Windows.Forms.MenuItem mnHome;
        private System.Windows.Forms.MenuItem mnReplies;
        private System.Windows.Forms.MenuItem mnInbox;
        private System.Windows.Forms.MenuItem mnFavorites;
        private System.Windows.Forms.ListBoxEx lsMentions;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem mnFollowing;
        private System.Windows.Forms.MenuItem mnFollowers;
        private System.Windows.Forms.PictureBox pbSend;
        private System.Windows.Forms.PictureBox pbReload;
        private System.Windows.Forms.MenuItem mnReload;
        private System.Windows.Forms.MenuItem mnSend;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem mnClearTL;
        private System.Windows.Forms.MenuItem mnLists;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem mnBookmark;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem mnEditBookmarks;
        private System.Windows.Forms.MenuItem mnSearch;
        private System.Windows.Forms.ContextMenu cmPopup;
        private System.Windows.Forms.ContextMenu cmMainMenu;
        private System.Windows.Forms.LinkLabel lbTitle;
        private System.Windows.Forms.MenuItem miAdminUser;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem miTest;
        private System.Windows.Forms.MenuItem miAbortAPI;
        private System.Windows.Forms.MenuItem miMultiSelect;
        private System.Windows.Forms.MenuItem miMultiSelected;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem miUserListToClipboard;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.ButtonEx btCount;
        private System.Windows.Forms.Panel plTweet;
        private System.Windows.Forms.TextBox txTweet;
        private System.Windows.Forms.Button btTweet;
        private System.Windows.Forms.Panel plControl;
        private System.Windows.Forms.Panel plMain;
        private System.Windows.Forms.ContextMenu cmEdit;
        private System.Windows.Forms.MenuItem miCut;
        private System.Windows.Forms.MenuItem miCopy;
        private System.Windows.Forms.MenuItem miPaste;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem miInsertUser;
        private System.Windows.Forms.MenuItem miInsertTag;
        private System.Windows.Forms.ListBoxEx lsUserStream;
        private System.Windows.Forms.ButtonEx btMCount;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFrother));
            this.mmMain = new System.Windows.Forms.MainMenu();
            this.mnTwitter = new System.Windows.Forms.MenuItem();
            this.mnFollowing = new System.Windows.Forms.MenuItem();
            this.mnFollowers = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.mnHome = new System.Windows.Forms.MenuItem();
            this.mnReplies = new System.Windows.Forms.MenuItem();
            this.mnInbox = new System.Windows.Forms.MenuItem();
            this.mnFavorites = new System.Windows.Forms.MenuItem();
            this.mnLists = new System.Windows.Forms.MenuItem();
            this.mnSearch = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnSend = new System.Windows.Forms.MenuItem();
            this.mnReload = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.mnBookmark = new System.Windows.Forms.MenuItem();
            this.mnMenu = new System.Windows.Forms.MenuItem();
            this.mnClearTL = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.miMultiSelect = new System.Windows.Forms.MenuItem();
            this.miMultiSelected = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.miUserListToClipboard = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.miAdminUser = new System.Windows.Forms.MenuItem();
            this.mnEditBookmarks = new System.Windows.Forms.MenuItem();
            this.mnConf = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miTest = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.miAbortAPI = new System.Windows.Forms.MenuItem();
            this.mnQuit = new System.Windows.Forms.MenuItem();
            this.ipOnOff = new Microsoft.WindowsCE.Forms.InputPanel();
            this.pbSend = new System.Windows.Forms.PictureBox();
            this.pbReload = new System.Windows.Forms.PictureBox();
            this.cmPopup = new System.Windows.Forms.ContextMenu();
            this.cmMainMenu = new System.Windows.Forms.ContextMenu();
            this.lbTitle = new System.Windows.Forms.LinkLabel();
            this.lsStatuses = new System.Windows.Forms.ListBoxEx();
            this.lsMentions = new System.Windows.Forms.ListBoxEx();
            this.btCount = new System.Windows.Forms.ButtonEx();
            this.plTweet = new System.Windows.Forms.Panel();
            this.btTweet = new System.Windows.Forms.Button();
            this.txTweet = new System.Windows.Forms.TextBox();
            this.cmEdit = new System.Windows.Forms.ContextMenu();
            this.miCut = new System.Windows.Forms.MenuItem();
            this.miCopy = new System.Windows.Forms.MenuItem();
            this.miPaste = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.miInsertUser = new System.Windows.Forms.MenuItem();
            this.miInsertTag = new System.Windows.Forms.MenuItem();
            this.plControl = new System.Windows.Forms.Panel();
            this.plMain = new System.Windows.Forms.Panel();
            this.btMCount = new System.Windows.Forms.ButtonEx();
            this.lsUserStream = new System.Windows.Forms.ListBoxEx();
            this.plTweet.SuspendLayout();
            this.plControl.SuspendLayout();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mmMain
            // 
            this.mmMain.MenuItems.Add(this.mnTwitter);
            this.mmMain.MenuItems.Add(this.mnMenu);
            // 
            // mnTwitter
            // 
            this.mnTwitter.MenuItems.Add(this.mnFollowing);
            this.mnTwitter.MenuItems.Add(this.mnFollowers);
            this.mnTwitter.MenuItems.Add(this.menuItem5);
            this.mnTwitter.MenuItems.Add(this.mnHome);
            this.mnTwitter.MenuItems.Add(this.mnReplies);
            this.mnTwitter.MenuItems.Add(this.mnInbox);
            this.mnTwitter.MenuItems.Add(this.mnFavorites);
            this.mnTwitter.MenuItems.Add(this.mnLists);
            this.mnTwitter.MenuItems.Add(this.mnSearch);
            this.mnTwitter.MenuItems.Add(this.menuItem1);
            this.mnTwitter.MenuItems.Add(this.mnSend);
            this.mnTwitter.MenuItems.Add(this.mnReload);
            this.mnTwitter.MenuItems.Add(this.menuItem3);
            this.mnTwitter.MenuItems.Add(this.mnBookmark);
            this.mnTwitter.Text = "Twitter";
            // 
            // mnFollowing
            // 
            this.mnFollowing.Text = "フォローしている";
            this.mnFollowing.Click += new System.EventHandler(this.mnFollowing_Click);
            // 
            // mnFollowers
            // 
            this.mnFollowers.Text = "フォローされている";
            this.mnFollowers.Click += new System.EventHandler(this.mnFollowers_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "-";
            // 
            // mnHome
            // 
            this.mnHome.Text = "ホーム";
            this.mnHome.Click += new System.EventHandler(this.mnHome_Click);
            // 
            // mnReplies
            // 
            this.mnReplies.Text = "@username";
            this.mnReplies.Click += new System.EventHandler(this.mnReplies_Click);
            // 
            // mnInbox
            // 
            this.mnInbox.Text = "メッセージ";
            this.mnInbox.Click += new System.EventHandler(this.mnInbox_Click);
            // 
            // mnFavorites
            // 
            this.mnFavorites.Text = "お気に入り";
            this.mnFavorites.Click += new System.EventHandler(this.mnFavorites_Click);
            // 
            // mnLists
            // 
            this.mnLists.Text = "リスト";
            this.mnLists.Click += new System.EventHandler(this.mnLists_Click);
            // 
            // mnSearch
            // 
            this.mnSearch.Text = "検索";
            this.mnSearch.Click += new System.EventHandler(this.mnSearch_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // mnSend
            // 
            this.mnSend.Text = "いまどうしてる？";
            this.mnSend.Click += new System.EventHandler(this.btSend_Click);
            // 
            // mnReload
            // 
            this.mnReload.Text = "最新TL取得";
            this.mnReload.Click += new System.EventHandler(this.btReload_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "-";
            // 
            // mnBookmark
            // 
            this.mnBookmark.Text = "ブックマーク";
            this.mnBookmark.Click += new System.EventHandler(this.mnBookmark_Click);
            // 
            // mnMenu
            // 
            this.mnMenu.MenuItems.Add(this.mnClearTL);
            this.mnMenu.MenuItems.Add(this.menuItem7);
            this.mnMenu.MenuItems.Add(this.miMultiSelect);
            this.mnMenu.MenuItems.Add(this.menuItem9);
            this.mnMenu.MenuItems.Add(this.miAdminUser);
            this.mnMenu.MenuItems.Add(this.mnEditBookmarks);
            this.mnMenu.MenuItems.Add(this.mnConf);
            this.mnMenu.MenuItems.Add(this.menuItem2);
            this.mnMenu.MenuItems.Add(this.miTest);
            this.mnMenu.MenuItems.Add(this.menuItem4);
            this.mnMenu.MenuItems.Add(this.miAbortAPI);
            this.mnMenu.MenuItems.Add(this.mnQuit);
            this.mnMenu.Text = "Menu";
            // 
            // mnClearTL
            // 
            this.mnClearTL.Text = "ホームTLクリア";
            this.mnClearTL.Click += new System.EventHandler(this.mnClearTL_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "-";
            // 
            // miMultiSelect
            // 
            this.miMultiSelect.MenuItems.Add(this.miMultiSelected);
            this.miMultiSelect.MenuItems.Add(this.menuItem12);
            this.miMultiSelect.MenuItems.Add(this.miUserListToClipboard);
            this.miMultiSelect.Text = "複数選択";
            // 
            // miMultiSelected
            // 
            this.miMultiSelected.Text = "複数選択";
            this.miMultiSelected.Click += new System.EventHandler(this.miMultiSelected_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Text = "-";
            // 
            // miUserListToClipboard
            // 
            this.miUserListToClipboard.Text = "選択ユーザーをクリップボードへ";
            this.miUserListToClipboard.Click += new System.EventHandler(this.miUserListToClipboard_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "-";
            // 
            // miAdminUser
            // 
            this.miAdminUser.Text = "ユーザー管理";
            this.miAdminUser.Click += new System.EventHandler(this.miAdminUser_Click);
            // 
            // mnEditBookmarks
            // 
            this.mnEditBookmarks.Text = "ブックマークの編集";
            this.mnEditBookmarks.Click += new System.EventHandler(this.mnEditBookmarks_Click);
            // 
            // mnConf
            // 
            this.mnConf.Text = "設定";
            this.mnConf.Click += new System.EventHandler(this.mnConf_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // miTest
            // 
            this.miTest.Text = "Twitter test";
            this.miTest.Click += new System.EventHandler(this.miTest_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "-";
            // 
            // miAbortAPI
            // 
            this.miAbortAPI.Text = "通信中断(テスト)";
            this.miAbortAPI.Click += new System.EventHandler(this.miAbortAPI_Click);
            // 
            // mnQuit
            // 
            this.mnQuit.Text = "終了";
            this.mnQuit.Click += new System.EventHandler(this.mnQuit_Click);
            // 
            // ipOnOff
            // 
            this.ipOnOff.EnabledChanged += new System.EventHandler(this.ipOnOff_EnabledChanged);
            // 
            // pbSend
            // 
            this.pbSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pbSend.Image = ((System.Drawing.Image)(resources.GetObject("pbSend.Image")));
            this.pbSend.Location = new System.Drawing.Point(364, 0);
            this.pbSend.Name = "pbSend";
            this.pbSend.Size = new System.Drawing.Size(116, 64);
            this.pbSend.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbSend.Click += new System.EventHandler(this.btSend_Click);
            // 
            // pbReload
            // 
            this.pbReload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pbReload.Image = ((System.Drawing.Image)(resources.GetObject("pbReload.Image")));
            this.pbReload.Location = new System.Drawing.Point(248, 0);
            this.pbReload.Name = "pbReload";
            this.pbReload.Size = new System.Drawing.Size(116, 64);
            this.pbReload.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbReload.Click += new System.EventHandler(this.btReload_Click);
            // 
            // cmPopup
            // 
            this.cmPopup.Popup += new System.EventHandler(this.cmPopup_Popup);
            // 
            // lbTitle
            // 
            this.lbTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTitle.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lbTitle.ForeColor = System.Drawing.Color.Black;
            this.lbTitle.Location = new System.Drawing.Point(0, 8);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(251, 54);
            this.lbTitle.TabIndex = 3;
            this.lbTitle.Text = "ホーム";
            this.lbTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lbTitle.Click += new System.EventHandler(this.lbTitle_Click);
            // 
            // lsStatuses
            // 
            this.lsStatuses.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lsStatuses.ContextMenu = this.cmPopup;
            this.lsStatuses.InertiaScroll = true;
            this.lsStatuses.Location = new System.Drawing.Point(0, 0);
            this.lsStatuses.Name = "lsStatuses";
            this.lsStatuses.Size = new System.Drawing.Size(480, 473);
            this.lsStatuses.TabIndex = 1;
            this.lsStatuses.Text = "HOME";
            this.lsStatuses.Click += new System.EventHandler(this.list_Click);
            // 
            // lsMentions
            // 
            this.lsMentions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lsMentions.ContextMenu = this.cmPopup;
            this.lsMentions.InertiaScroll = true;
            this.lsMentions.Location = new System.Drawing.Point(0, 0);
            this.lsMentions.Name = "lsMentions";
            this.lsMentions.Size = new System.Drawing.Size(480, 473);
            this.lsMentions.TabIndex = 2;
            this.lsMentions.Text = "MENT";
            this.lsMentions.Click += new System.EventHandler(this.list_Click);
            // 
            // btCount
            // 
            this.btCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCount.BackColor = System.Drawing.Color.Blue;
            this.btCount.BorderColor = System.Drawing.Color.Blue;
            this.btCount.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.btCount.ForeColor = System.Drawing.Color.White;
            this.btCount.Location = new System.Drawing.Point(209, 473);
            this.btCount.Name = "btCount";
            this.btCount.PressingBackColor = System.Drawing.Color.Blue;
            this.btCount.PressingForeColor = System.Drawing.Color.Red;
            this.btCount.Size = new System.Drawing.Size(64, 64);
            this.btCount.TabIndex = 13;
            this.btCount.TabStop = false;
            this.btCount.Text = "888";
            this.btCount.Visible = false;
            this.btCount.Click += new System.EventHandler(this.btCount_Click);
            // 
            // plTweet
            // 
            this.plTweet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.plTweet.Controls.Add(this.btTweet);
            this.plTweet.Controls.Add(this.txTweet);
            this.plTweet.Location = new System.Drawing.Point(0, 472);
            this.plTweet.Name = "plTweet";
            this.plTweet.Size = new System.Drawing.Size(480, 64);
            // 
            // btTweet
            // 
            this.btTweet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btTweet.Location = new System.Drawing.Point(376, 0);
            this.btTweet.Name = "btTweet";
            this.btTweet.Size = new System.Drawing.Size(104, 64);
            this.btTweet.TabIndex = 6;
            this.btTweet.Text = "Send";
            this.btTweet.Click += new System.EventHandler(this.btTweet_Click);
            // 
            // txTweet
            // 
            this.txTweet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txTweet.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txTweet.ContextMenu = this.cmEdit;
            this.txTweet.Location = new System.Drawing.Point(0, 0);
            this.txTweet.Multiline = true;
            this.txTweet.Name = "txTweet";
            this.txTweet.Size = new System.Drawing.Size(378, 64);
            this.txTweet.TabIndex = 5;
            this.txTweet.Text = "Tweet\r\nTweet";
            this.txTweet.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txTweet_KeyDown);
            // 
            // cmEdit
            // 
            this.cmEdit.MenuItems.Add(this.miCut);
            this.cmEdit.MenuItems.Add(this.miCopy);
            this.cmEdit.MenuItems.Add(this.miPaste);
            this.cmEdit.MenuItems.Add(this.menuItem6);
            this.cmEdit.MenuItems.Add(this.miInsertUser);
            this.cmEdit.MenuItems.Add(this.miInsertTag);
            // 
            // miCut
            // 
            this.miCut.Text = "切り取り";
            this.miCut.Click += new System.EventHandler(this.miCut_Click);
            // 
            // miCopy
            // 
            this.miCopy.Text = "コピー";
            this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
            // 
            // miPaste
            // 
            this.miPaste.Text = "貼り付け";
            this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "-";
            // 
            // miInsertUser
            // 
            this.miInsertUser.Text = "ユーザー追加";
            this.miInsertUser.Click += new System.EventHandler(this.miInsertUser_Click);
            // 
            // miInsertTag
            // 
            this.miInsertTag.Text = "タグ追加";
            this.miInsertTag.Click += new System.EventHandler(this.miInsertTag_Click);
            // 
            // plControl
            // 
            this.plControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.plControl.Controls.Add(this.pbSend);
            this.plControl.Controls.Add(this.pbReload);
            this.plControl.Controls.Add(this.lbTitle);
            this.plControl.Location = new System.Drawing.Point(0, 472);
            this.plControl.Name = "plControl";
            this.plControl.Size = new System.Drawing.Size(480, 64);
            // 
            // plMain
            // 
            this.plMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.plMain.Controls.Add(this.btMCount);
            this.plMain.Controls.Add(this.btCount);
            this.plMain.Controls.Add(this.lsStatuses);
            this.plMain.Controls.Add(this.plTweet);
            this.plMain.Controls.Add(this.lsMentions);
            this.plMain.Controls.Add(this.plControl);
            this.plMain.Controls.Add(this.lsUserStream);
            this.plMain.Location = new System.Drawing.Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(480, 536);
            // 
            // btMCount
            // 
            this.btMCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btMCount.BackColor = System.Drawing.Color.Red;
            this.btMCount.BorderColor = System.Drawing.Color.Red;
            this.btMCount.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.btMCount.ForeColor = System.Drawing.Color.White;
            this.btMCount.Location = new System.Drawing.Point(146, 473);
            this.btMCount.Name = "btMCount";
            this.btMCount.PressingBackColor = System.Drawing.Color.Orange;
            this.btMCount.PressingForeColor = System.Drawing.Color.Yellow;
            this.btMCount.Size = new System.Drawing.Size(64, 64);
            this.btMCount.TabIndex = 14;
            this.btMCount.TabStop = false;
            this.btMCount.Text = "888";
            this.btMCount.Visible = false;
            this.btMCount.Click += new System.EventHandler(this.btMCount_Click);
            // 
            // lsUserStream
            // 
            this.lsUserStream.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lsUserStream.ContextMenu = this.cmPopup;
            this.lsUserStream.InertiaScroll = true;
            this.lsUserStream.Location = new System.Drawing.Point(0, 0);
            this.lsUserStream.Name = "lsUserStream";
            this.lsUserStream.Size = new System.Drawing.Size(480, 473);
            this.lsUserStream.TabIndex = 16;
            this.lsUserStream.Text = "STRM";
            this.lsUserStream.Click += new System.EventHandler(this.list_Click);
            // 
            // FormFrother
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.plMain);
            this.Location = new System.Drawing.Point(0, 52);
            this.Menu = this.mmMain;
            this.Name = "FormFrother";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.Frother_Load);
            this.Closed += new System.EventHandler(this.Frother_Closed);
            this.plTweet.ResumeLayout(false);
            this.plControl.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
