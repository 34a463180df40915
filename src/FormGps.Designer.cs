namespace dive
{
    partial class FormGps
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.Panel plMain;
        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Button btGps;
        private System.Windows.Forms.TextBox txHtml;
        private System.Windows.Forms.ListBoxEx lsGps;
        private System.Windows.Forms.MenuItem miSelect;
        private System.Windows.Forms.MenuItem miCancel;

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
            this.miSelect = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.lbTitle = new System.Windows.Forms.Label();
            this.plMain = new System.Windows.Forms.Panel();
            this.lsGps = new System.Windows.Forms.ListBoxEx();
            this.txHtml = new System.Windows.Forms.TextBox();
            this.btGps = new System.Windows.Forms.Button();
            this.lbMessage = new System.Windows.Forms.Label();
            this.plMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miSelect);
            this.mainMenu1.MenuItems.Add(this.miCancel);
            // 
            // miSelect
            // 
            this.miSelect.Text = "選択";
            this.miSelect.Click += new System.EventHandler(this.miSelect_Click);
            // 
            // miCancel
            // 
            this.miCancel.Text = "キャンセル";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // lbTitle
            // 
            this.lbTitle.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lbTitle.Location = new System.Drawing.Point(12, 0);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(47, 24);
            this.lbTitle.Text = "GPS";
            // 
            // plMain
            // 
            this.plMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plMain.Controls.Add(this.lsGps);
            this.plMain.Controls.Add(this.txHtml);
            this.plMain.Controls.Add(this.btGps);
            this.plMain.Controls.Add(this.lbMessage);
            this.plMain.Controls.Add(this.lbTitle);
            this.plMain.Location = new System.Drawing.Point(0, 0);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(240, 268);
            // 
            // lsGps
            // 
            this.lsGps.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lsGps.InertiaScroll = true;
            this.lsGps.Location = new System.Drawing.Point(0, 27);
            this.lsGps.Name = "lsGps";
            this.lsGps.Size = new System.Drawing.Size(240, 182);
            this.lsGps.TabIndex = 22;
            this.lsGps.Text = "listBoxEx1";
            this.lsGps.Click += new System.EventHandler(this.lsGps_Click);
            // 
            // txHtml
            // 
            this.txHtml.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txHtml.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.txHtml.Location = new System.Drawing.Point(0, 215);
            this.txHtml.Multiline = true;
            this.txHtml.Name = "txHtml";
            this.txHtml.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txHtml.Size = new System.Drawing.Size(185, 29);
            this.txHtml.TabIndex = 16;
            // 
            // btGps
            // 
            this.btGps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btGps.Location = new System.Drawing.Point(191, 215);
            this.btGps.Name = "btGps";
            this.btGps.Size = new System.Drawing.Size(49, 53);
            this.btGps.TabIndex = 10;
            this.btGps.Text = "取得";
            this.btGps.Click += new System.EventHandler(this.btGps_Click);
            // 
            // lbMessage
            // 
            this.lbMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbMessage.Location = new System.Drawing.Point(0, 247);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(185, 21);
            this.lbMessage.Text = "...";
            // 
            // FormGps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.plMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormGps";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormGps_Load);
            this.Closed += new System.EventHandler(this.FormGps_Closed);
            this.plMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
