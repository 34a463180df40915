/*
 * Shows Conf.Bookmarks in order and edits that list in place. ShowBookmarks always rebuilds every
 * row from Conf.Bookmarks and then selects a given index. After an add the last row is selected,
 * after a move the moved bookmark stays selected, and after a delete nothing is selected. Removals
 * and swaps are written through Conf.SaveBookmark; additions go through Conf.AddBookmark.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dive
{
    /// <summary>
    /// Edits Conf.Bookmarks: add (through FormEditBookmarkInsert), delete, move up and down. Every
    /// change is saved at once.
    /// </summary>
    public class FormEditBookmarks : Form
    {
        private MainMenu mainMenu1;
        private MenuItem mnClose;
        private MenuItem mnMenu;
        private MenuItem miAdd;
        private MenuItem miDelete;
        private MenuItem miUp;
        private MenuItem miDown;
        private ListBoxEx lsMain;

        public FormEditBookmarks()
        {
            InitializeComponent();
            this.Text = Language.GetString("Word", "EDIT_BOOKMARKS");
            mnClose.Text = Language.GetString("Word", "CLOSE");
            mnMenu.Text = Language.GetString("Word", "MENU");
            miAdd.Text = Language.GetString("Word", "ADD");
            miDelete.Text = Language.GetString("Word", "DELETE");
            miUp.Text = Language.GetString("Word", "UP");
            miDown.Text = Language.GetString("Word", "DOWN");
            lsMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            lsMain.ForeColor = Conf.CurrentTheme.TextFontColor;
            lsMain.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            lsMain.LineColor = Conf.CurrentTheme.LineColor;
            lsMain.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
            // An index of -1 opens the form with no row selected.
            ShowBookmarks(-1);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.mnMenu = new System.Windows.Forms.MenuItem();
            this.miAdd = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.miUp = new System.Windows.Forms.MenuItem();
            this.miDown = new System.Windows.Forms.MenuItem();
            this.lsMain = new System.Windows.Forms.ListBoxEx();
            this.SuspendLayout();
            this.mainMenu1.MenuItems.Add(this.mnClose);
            this.mainMenu1.MenuItems.Add(this.mnMenu);
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            this.mnMenu.MenuItems.Add(this.miAdd);
            this.mnMenu.MenuItems.Add(this.miDelete);
            this.mnMenu.MenuItems.Add(this.miUp);
            this.mnMenu.MenuItems.Add(this.miDown);
            this.miAdd.Click += new System.EventHandler(this.miAdd_Click);
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            this.miUp.Click += new System.EventHandler(this.miUp_Click);
            this.miDown.Click += new System.EventHandler(this.miDown_Click);
            this.lsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lsMain.Name = "lsMain";
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.lsMain);
            this.Menu = this.mainMenu1;
            this.Name = "FormEditBookmarks";
            this.ResumeLayout(false);
        }

        private void ShowBookmarks(int selected)
        {
            lsMain.Items.Clear();
            foreach (Bookmark bookmark in Conf.Bookmarks)
                lsMain.Items.Add(new ListBoxExRowBookmark(bookmark));
            // The selection is set after the rows exist, so the index refers to the new rows; -1
            // clears it.
            lsMain.SelectedIndex = selected;
        }

        private void miAdd_Click(object sender, EventArgs e)
        {
            using (FormEditBookmarkInsert form = new FormEditBookmarkInsert())
            {
                form.ShowDialog();
                // A cancelled insert dialog returns before any bookmark is built, so nothing is
                // added and the rows are not rebuilt.
                if (form.Cancel)
                    return;
                Bookmark bookmark = new Bookmark();
                // SelectedIndex chooses the kind of bookmark: 1 is a user, 2 a list and 3 a
                // search. Any other value returns without adding anything.
                switch (form.SelectedIndex)
                {
                    case 1:
                        bookmark.SetUser(form.UserName);
                        break;
                    case 2:
                        // A list bookmark is stored as a single string. For example, user u and
                        // list l give "@u/l".
                        bookmark.SetList(string.Format("@{0}/{1}", form.UserName, form.ListName));
                        break;
                    case 3:
                        bookmark.SetSearch(form.SearchText);
                        break;
                    default:
                        return;
                }
                Conf.AddBookmark(bookmark);
            }
            // The rows are rebuilt and the last one is selected. Activate returns focus to this
            // form after the dialog.
            ShowBookmarks(Conf.Bookmarks.Count - 1);
            Activate();
        }

        private void miDelete_Click(object sender, EventArgs e)
        {
            int index = lsMain.SelectedIndex;
            if (index == -1)
                return;
            // The row index is used directly as the bookmark index. This holds because
            // ShowBookmarks adds one row per bookmark in list order.
            Conf.Bookmarks.RemoveAt(index);
            Conf.SaveBookmark();
            ShowBookmarks(-1);
        }

        private void miUp_Click(object sender, EventArgs e)
        {
            Move(lsMain.SelectedIndex, -1);
        }

        private void miDown_Click(object sender, EventArgs e)
        {
            Move(lsMain.SelectedIndex, 1);
        }

        /// <summary>
        /// Swaps the bookmark at index with its neighbour in the given direction.
        /// </summary>
        private void Move(int index, int direction)
        {
            int other = index + direction;
            // No selection and moves past either end are rejected. With 3 bookmarks, Up on index 0
            // gives other = -1 and Down on index 2 gives other = 3, and both are ignored.
            if (index == -1 || other < 0 || other >= Conf.Bookmarks.Count)
                return;
            Bookmark bookmark = Conf.Bookmarks[index];
            Conf.Bookmarks[index] = Conf.Bookmarks[other];
            Conf.Bookmarks[other] = bookmark;
            Conf.SaveBookmark();
            // Selecting other keeps the moved bookmark highlighted, so pressing Up or Down again
            // keeps moving the same item.
            ShowBookmarks(other);
        }

        private void mnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
