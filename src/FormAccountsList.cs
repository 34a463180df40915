/*
 * Lists the accounts in Conf.Accounts and lets the user add, edit, delete, mark one as default or
 * pick one. ShowAccounts rebuilds every row from Conf after each change and flags the rows that
 * match Conf.SelectedUser and Conf.DefaultUser. SelectedName maps the list selection back to an
 * account key, and every action that needs an account returns early when it is null. Each change
 * to Conf is written with Conf.Save at once. Picking a row through the menu or by a tap closes the
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// The accounts: add (through FormAccountAdmin), edit, delete, set default, and select, which
    /// sets Conf.SelectedUser and saves Conf. Closing without a selection leaves
    /// Conf.SelectedUser as it was.
    /// </summary>
    public class FormAccountsList : Form
    {
        private MainMenu mainMenu1;
        private MenuItem mnSelect;
        private MenuItem mnMenu;
        private MenuItem miAdd;
        private MenuItem miEdit;
        private MenuItem miDelete;
        private MenuItem miDefault;
        private MenuItem miCancel;
        private ListBoxEx lsMain;

        public FormAccountsList()
        {
            // Menu texts and list colours are set here because InitializeComponent must first
            // create the controls they belong to.
            InitializeComponent();
            this.Text = Language.GetString("AccountManagement", "ACCOUNTS");
            mnSelect.Text = Language.GetString("Word", "SELECT");
            mnMenu.Text = Language.GetString("Word", "MENU");
            miAdd.Text = Language.GetString("AccountManagement", "ADD_ACCOUNT");
            miEdit.Text = Language.GetString("AccountManagement", "EDIT_ACCOUNT");
            miDelete.Text = Language.GetString("AccountManagement", "DELETE_ACCOUNT");
            miDefault.Text = Language.GetString("AccountManagement", "SET_DEFAULT");
            miCancel.Text = Language.GetString("Word", "CANCEL");
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
            ShowAccounts();
        }

        /// <summary>
        /// A tap on a list row is wired to the same handler as the Select menu item, so tapping an
        /// account selects it and closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnSelect = new System.Windows.Forms.MenuItem();
            this.mnMenu = new System.Windows.Forms.MenuItem();
            this.miAdd = new System.Windows.Forms.MenuItem();
            this.miEdit = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.miDefault = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.mnSelect);
            this.mainMenu1.MenuItems.Add(this.mnMenu);
            this.mnSelect.Click += new System.EventHandler(this.mnSelect_Click);
            this.mnMenu.MenuItems.Add(this.miAdd);
            this.mnMenu.MenuItems.Add(this.miEdit);
            this.mnMenu.MenuItems.Add(this.miDelete);
            this.mnMenu.MenuItems.Add(this.miDefault);
            this.mnMenu.MenuItems.Add(this.miCancel);
            this.miAdd.Click += new System.EventHandler(this.miAdd_Click);
            this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            this.miDefault.Click += new System.EventHandler(this.miDefault_Click);
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            this.lsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsMain.Name = "lsMain";
            this.lsMain.Click += new System.EventHandler(this.mnSelect_Click);
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormAccountsList";
            this.ResumeLayout(false);
        }

        private void ShowAccounts()
        {
            // The list is rebuilt from scratch, so after any add, edit or delete the rows match
            // Conf.Accounts exactly.
            lsMain.Items.Clear();
            foreach (string name in Conf.Accounts.Keys)
            {
                Account account = Conf.Accounts[name];
                // The dictionary key is the row's first value and is read back as ScreenName by
                // SelectedName. The two flags mark the current account and the default account.
                lsMain.Items.Add(new ListBoxExRowSelectUser(name, account.name, "", name == Conf.SelectedUser, name == Conf.DefaultUser));
            }
        }

        private string SelectedName
        {
            get
            {
                int index = lsMain.SelectedIndex;
                // An index of -1 means no row is selected. The null result then turns select,
                // edit, delete and set default into no-ops.
                return index == -1 ? null : ((ListBoxExRowSelectUser)lsMain.Items[index]).ScreenName;
            }
        }

        private void mnSelect_Click(object sender, EventArgs e)
        {
            string name = SelectedName;
            if (name == null)
                return;
            Conf.SelectedUser = name;
            Conf.Save();
            Close();
        }

        private void miAdd_Click(object sender, EventArgs e)
        {
            EditAccount("");
        }

        private void miEdit_Click(object sender, EventArgs e)
        {
            if (SelectedName != null)
                EditAccount(SelectedName);
        }

        private void EditAccount(string name)
        {
            using (FormAccountAdmin form = new FormAccountAdmin())
            {
                form.UserName = name;
                form.ShowDialog();
            }
            // The dialog may have changed Conf.Accounts, so the rows are rebuilt after it closes.
            // Activate brings this form back to the front.
            ShowAccounts();
            Activate();
        }

        private void miDelete_Click(object sender, EventArgs e)
        {
            string name = SelectedName;
            if (name == null)
                return;
            // Clearing DefaultUser and SelectedUser to an empty string stops them from naming the
            // account that was just removed.
            Conf.Accounts.Remove(name);
            if (Conf.DefaultUser == name)
                Conf.DefaultUser = "";
            if (Conf.SelectedUser == name)
                Conf.SelectedUser = "";
            Conf.Save();
            ShowAccounts();
        }

        private void miDefault_Click(object sender, EventArgs e)
        {
            string name = SelectedName;
            if (name == null)
                return;
            Conf.DefaultUser = name;
            Conf.Save();
            ShowAccounts();
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
