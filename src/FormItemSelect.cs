/*
 * A picker that the caller fills through ClearItems and AddItem and then shows. Afterwards, Cancel
 * tells whether a row was tapped and SelectedItem gives that row's text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// A list to pick one item from. Cancel stays true unless a row is picked.
    /// </summary>
    public class FormItemSelect : Form
    {
        private MainMenu mainMenu1;
        private MenuItem mnCancel;
        private ListBoxEx lsMain;

        public FormItemSelect()
        {
            InitializeComponent();
            mnCancel.Text = Language.GetString("Word", "CANCEL");
            // Cancel starts as true, so closing the form in any way other than tapping a row
            // reports a cancel.
            Cancel = true;
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnCancel = new System.Windows.Forms.MenuItem();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.mnCancel);
            this.mnCancel.Click += new System.EventHandler(this.mnCancel_Click);
            this.lsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsMain.InertiaScroll = true;
            this.lsMain.Name = "lsMain";
            this.lsMain.Click += new System.EventHandler(this.lsMain_Click);
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormItemSelect";
            this.Text = "Frother";
            this.ResumeLayout(false);
        }

        public bool Cancel { get; private set; }

        public string SelectedItem { get; private set; }

        public void ClearItems()
        {
            lsMain.Items.Clear();
        }

        public void AddItem(string item)
        {
            lsMain.Items.Add(new ListBoxExRowText(item, "", true));
        }

        private void lsMain_Click(object sender, EventArgs e)
        {
            if (lsMain.SelectedIndex == -1)
                return;
            // The header is the string passed to AddItem, so the caller gets back exactly the text
            // it added.
            SelectedItem = ((ListBoxExRowText)lsMain.Items[lsMain.SelectedIndex]).Header;
            Cancel = false;
            Close();
        }

        private void mnCancel_Click(object sender, EventArgs e)
        {
            Cancel = true;
            Close();
        }
    }
}
