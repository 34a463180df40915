namespace dive
{
    partial class FormFavorites
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.ListBoxEx lsMain;
        private System.Windows.Forms.MenuItem mnClose;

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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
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
            // lsMain
            // 
            this.lsMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsMain.InertiaScroll = true;
            this.lsMain.Location = new System.Drawing.Point(0, 0);
            this.lsMain.Name = "lsMain";
            this.lsMain.Size = new System.Drawing.Size(480, 536);
            this.lsMain.TabIndex = 0;
            this.lsMain.Text = "listBoxEx1";
            this.lsMain.Click += new System.EventHandler(this.lsStatuses_Click);
            // 
            // FormFavorites
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Location = new System.Drawing.Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormFavorites";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormFavorites_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormFavorites_Closing);
            this.ResumeLayout(false);
        }
    }
}
