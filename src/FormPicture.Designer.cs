namespace dive
{
    partial class FormPicture
    {
        private System.ComponentModel.IContainer components = null;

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
            this.miPicture = new System.Windows.Forms.MenuItem();
            this.miDispFit = new System.Windows.Forms.MenuItem();
            this.miDisp100P = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miOpenBrowser = new System.Windows.Forms.MenuItem();
            this.miSavePic = new System.Windows.Forms.MenuItem();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.pbThumbnail = new System.Windows.Forms.PictureBox();
            this.plThumbnail = new System.Windows.Forms.Panel();
            this.pbDownload = new System.Windows.Forms.ProgressBar();
            this.plThumbnail.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miPicture);
            this.mainMenu1.MenuItems.Add(this.miClose);
            // 
            // miPicture
            // 
            this.miPicture.MenuItems.Add(this.miDispFit);
            this.miPicture.MenuItems.Add(this.miDisp100P);
            this.miPicture.MenuItems.Add(this.menuItem5);
            this.miPicture.MenuItems.Add(this.miOpenBrowser);
            this.miPicture.MenuItems.Add(this.miSavePic);
            this.miPicture.Text = "画像";
            // 
            // miDispFit
            // 
            this.miDispFit.Text = "表示領域に合わせる";
            this.miDispFit.Click += new System.EventHandler(this.miDispFit_Click);
            // 
            // miDisp100P
            // 
            this.miDisp100P.Text = "100%";
            this.miDisp100P.Click += new System.EventHandler(this.miDisp100P_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "-";
            // 
            // miOpenBrowser
            // 
            this.miOpenBrowser.Text = "ブラウザで開く";
            this.miOpenBrowser.Click += new System.EventHandler(this.miOpenBrowser_Click);
            // 
            // miSavePic
            // 
            this.miSavePic.Text = "画像を保存";
            this.miSavePic.Click += new System.EventHandler(this.miSavePic_Click);
            // 
            // miClose
            // 
            this.miClose.Text = "閉じる";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // pbThumbnail
            // 
            this.pbThumbnail.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pbThumbnail.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pbThumbnail.Location = new System.Drawing.Point(0, 0);
            this.pbThumbnail.Name = "pbThumbnail";
            this.pbThumbnail.Size = new System.Drawing.Size(240, 268);
            this.pbThumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbThumbnail.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbThumbnail_MouseMove);
            this.pbThumbnail.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbThumbnail_MouseDown);
            this.pbThumbnail.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbThumbnail_MouseUp);
            // 
            // plThumbnail
            // 
            this.plThumbnail.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plThumbnail.BackColor = System.Drawing.Color.DarkGray;
            this.plThumbnail.Controls.Add(this.pbDownload);
            this.plThumbnail.Controls.Add(this.pbThumbnail);
            this.plThumbnail.Location = new System.Drawing.Point(0, 0);
            this.plThumbnail.Name = "plThumbnail";
            this.plThumbnail.Size = new System.Drawing.Size(240, 268);
            // 
            // pbDownload
            // 
            this.pbDownload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pbDownload.Location = new System.Drawing.Point(0, 255);
            this.pbDownload.Name = "pbDownload";
            this.pbDownload.Size = new System.Drawing.Size(240, 13);
            this.pbDownload.Visible = false;
            // 
            // FormPicture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.plThumbnail);
            this.Menu = this.mainMenu1;
            this.Name = "FormPicture";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormPicture_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormPicture_Closing);
            this.Resize += new System.EventHandler(this.FormPicture_Resize);
            this.plThumbnail.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.PictureBox pbThumbnail;
        private System.Windows.Forms.MenuItem miPicture;
        private System.Windows.Forms.MenuItem miDisp100P;
        private System.Windows.Forms.MenuItem miDispFit;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem miSavePic;
        private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.Panel plThumbnail;
        private System.Windows.Forms.MenuItem miOpenBrowser;
        private System.Windows.Forms.ProgressBar pbDownload;
    }
}
