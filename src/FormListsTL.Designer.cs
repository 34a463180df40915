namespace dive
{
    partial class FormListsTL
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Dispose

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。コードの変更は行わないでください。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnTwitter = new System.Windows.Forms.MenuItem();
            this.miAddBookmark = new System.Windows.Forms.MenuItem();
            this.miAddToMenu = new System.Windows.Forms.MenuItem();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnTwitter);
            this.mainMenu1.MenuItems.Add(this.mnClose);
            // 
            // mnTwitter
            // 
            this.mnTwitter.MenuItems.Add(this.miAddBookmark);
            this.mnTwitter.MenuItems.Add(this.miAddToMenu);
            this.mnTwitter.Text = "Twitter";
            // 
            // miAddBookmark
            // 
            this.miAddBookmark.Text = "リストをブックマークする";
            this.miAddBookmark.Click += new System.EventHandler(this.mnAddBookmark_Click);
            // 
            // miAddToMenu
            // 
            this.miAddToMenu.Text = "リストをメニューに追加する";
            this.miAddToMenu.Click += new System.EventHandler(this.miAddToMenu_Click);
            // 
            // mnClose
            // 
            this.mnClose.Text = "閉じる";
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            // 
            // lsMain
            // 
            this.lsMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsMain.InertiaScroll = true;
            this.lsMain.Location = new System.Drawing.Point(0, 0);
            this.lsMain.Name = "lsMain";
            this.lsMain.ScreenUpdating = true;
            this.lsMain.Size = new System.Drawing.Size(480, 536);
            this.lsMain.TabIndex = 0;
            this.lsMain.Text = "listBoxEx1";
            this.lsMain.Click += new System.EventHandler(this.lsListsTL_Click);
            // 
            // FormListsTL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Location = new System.Drawing.Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormListsTL";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormListsTL_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormListsTL_Closing);
            this.ResumeLayout(false);
        }

        #endregion
        
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.ListBoxEx lsMain;
        private System.Windows.Forms.MenuItem mnTwitter;
        private System.Windows.Forms.MenuItem miAddBookmark;
        private System.Windows.Forms.MenuItem mnClose;
        private System.Windows.Forms.MenuItem miAddToMenu;
    }
}
