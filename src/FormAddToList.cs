/*
 * Shows the selected account's own lists as check boxes and changes whether the user UserId
 * belongs to each one. On load it reads the owned lists and, restricted to those, the lists UserId
 * is a member of, filling both into one id-to-list dictionary. It records each slug's starting
 * check in _member. OK then compares each row with _member and sends an add or remove request only
 * for rows that changed. UserId must be set before the form loads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// The account's own lists, checked where the user UserId is a member. OK adds the user to the
    /// lists newly checked and removes it from those unchecked.
    /// </summary>
    public class FormAddToList : Form
    {
        private MainMenu mainMenu1;
        private MenuItem mnOK;
        private MenuItem mnCancel;
        private ListBoxEx lsMain;

        /// <summary>
        /// The check each list had when it was shown, by slug.
        /// </summary>
        private Dictionary<string, bool> _member = new Dictionary<string, bool>();

        public FormAddToList()
        {
            InitializeComponent();
            this.Text = Language.GetString("Word", "ADD_TO_LIST");
            mnOK.Text = Language.GetString("Word", "OK");
            mnCancel.Text = Language.GetString("Word", "CANCEL");
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnOK = new System.Windows.Forms.MenuItem();
            this.mnCancel = new System.Windows.Forms.MenuItem();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.mnOK);
            this.mainMenu1.MenuItems.Add(this.mnCancel);
            this.mnOK.Click += new System.EventHandler(this.mnOK_Click);
            this.mnCancel.Click += new System.EventHandler(this.mnCancel_Click);
            this.lsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsMain.Name = "lsMain";
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormAddToList";
            this.Load += new System.EventHandler(this.FormAddToList_Load);
            this.ResumeLayout(false);
        }

        public long UserId { get; set; }

        private void FormAddToList_Load(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            Dictionary<long, TwitterList> lists = new Dictionary<long, TwitterList>();
            // Both calls fill the same lists dictionary. Only the owned ids decide which rows
            // appear; the membership ids only decide which rows start ticked.
            List<long> owned = ReadLists(Twitter.lists_index(Conf.SelectedUser, -1), lists);
            List<long> memberships = ReadLists(Twitter.lists_memberships_filter_to_owned_lists(UserId.ToString()), lists);
            lsMain.Items.Clear();
            foreach (long id in owned)
            {
                TwitterList list = lists[id];
                bool member = memberships.Contains(id);
                _member[list.Slug] = member;
                lsMain.Items.Add(new ListBoxExRowCheckBox(list.Slug, list.Name, list.FullName, member));
            }
            Cursor.Current = Cursors.Default;
        }

        private static List<long> ReadLists(string response, Dictionary<long, TwitterList> lists)
        {
            // A null or empty response yields no ids. A failed owned-lists request therefore shows
            // no rows, and a failed membership request shows every row unticked.
            if (string.IsNullOrEmpty(response))
                return new List<long>();
            return Twitter.JsonParseLists(Json.Json.Parse(response)[0], lists, Twitter.Users);
        }

        private void mnOK_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            foreach (ListBoxExRow row in lsMain.Items)
            {
                ListBoxExRowCheckBox check = (ListBoxExRowCheckBox)row;
                // A row whose check matches its starting state is skipped, so no request is sent
                // for it.
                if (check.Value == _member[check.Name])
                    continue;
                string result = check.Value
                    ? Twitter.lists_members_post(Conf.SelectedUser, check.Name, UserId.ToString())
                    : Twitter.lists_members_delete(Conf.SelectedUser, check.Name, UserId.ToString());
                // _member is updated only when the call returns "OK". The form closes after the
                // loop either way.
                if (result == "OK")
                    _member[check.Name] = check.Value;
            }
            Cursor.Current = Cursors.Default;
            Close();
        }

        private void mnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
