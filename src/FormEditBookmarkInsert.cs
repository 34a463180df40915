/*
 * Dialog that asks which kind of bookmark to add: a user, a list given by owner and list name, or
 * a search string, chosen with radio buttons. After it closes, the caller reads Cancel and
 * SelectedIndex, then the text property for that kind. OK only closes the form, and the Closing
 * handler does the validation. That handler keeps the form open until the selected kind's fields
 * pass, while the Cancel menu sets the flag first so the checks are skipped.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace dive
{
    public class FormEditBookmarkInsert : Form
    {
        /// <summary>
        /// Reset to false on Load, so a value set through Cancel before the form is shown is lost.
        /// </summary>
        private bool _cancel;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.RadioButton rbUser;
        private System.Windows.Forms.TextBox txUserName;
        private System.Windows.Forms.MenuItem mnInsert;
        private System.Windows.Forms.MenuItem mnCancel;
        private System.Windows.Forms.Label lbUserName;
        private System.Windows.Forms.RadioButton rbList;
        private System.Windows.Forms.TextBox txListUser;
        private System.Windows.Forms.Label lbListUser;
        private System.Windows.Forms.TextBox txListName;
        private System.Windows.Forms.Label lbListName;
        private System.Windows.Forms.RadioButton rbSearch;
        private System.Windows.Forms.TextBox txSearchText;

        public FormEditBookmarkInsert()
        {
            InitializeComponent();
            // Replaces the designer texts with localized strings; USER_NAME labels both user-name
            // fields.
            rbUser.Text = Language.GetString("EditBookmarkInsert", "USER");
            lbUserName.Text = Language.GetString("EditBookmarkInsert", "USER_NAME");
            rbList.Text = Language.GetString("EditBookmarkInsert", "LIST");
            lbListUser.Text = Language.GetString("EditBookmarkInsert", "USER_NAME");
            lbListName.Text = Language.GetString("EditBookmarkInsert", "LIST_NAME");
            rbSearch.Text = Language.GetString("EditBookmarkInsert", "SEARCH_STRING");
            mnInsert.Text = Language.GetString("Word", "OK");
            mnCancel.Text = Language.GetString("Word", "CANCEL");
        }

        private void FormEditBookmarkInsert_Load(object sender, EventArgs e)
        {
            _cancel = false;
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }
        /// <summary>
        /// 1 for user, 2 for list, 3 for search; 0 only if no button is checked, which cannot
        /// happen at start because rbUser begins checked.
        /// </summary>
        public int SelectedIndex
        {
            get { 
                if( rbUser.Checked ) return 1;
                if( rbList.Checked ) return 2;
                if( rbSearch.Checked ) return 3;
                return 0; }
        }
        /// <summary>
        /// For a list this is the list owner's name; for search it is empty.
        /// </summary>
        public string UserName
        {
            get
            {
                if (rbUser.Checked) return txUserName.Text;
                if (rbList.Checked) return txListUser.Text;
                return "";
            }
        }
        /// <summary>
        /// Returns the box text whatever kind is selected, so it is meaningful only when
        /// SelectedIndex is 2; SearchText likewise only for 3.
        /// </summary>
        public string ListName
        {
            get { return txListName.Text; }
        }
        public string SearchText
        {
            get { return txSearchText.Text; }
        }

        private void mnInsert_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void mnCancel_Click(object sender, EventArgs e)
        {
            _cancel = true;
            Close();
        }

        /// <summary>
        /// Runs on every close, not only on OK. Setting e.Cancel keeps the form open, and the first
        /// failing field gets a message, a selection and focus.
        /// </summary>
        private void FormEditBookmarkInsert_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_cancel) return;
            if (rbUser.Checked)
            {
                // A name needs one or more ASCII letters, digits or underscores: "abc_12" passes,
                // while "a b" and "" fail.
                if (string.IsNullOrEmpty(txUserName.Text) || !Regex.Match(txUserName.Text, @"^[a-zA-Z0-9_]+$").Success)
                {
                    MessageBox.Show(Language.GetString("EditBookmarkInsert", "USER_NAME_ERROR"), "Frother");
                    txUserName.SelectAll();
                    txUserName.Focus();
                    e.Cancel = true;
                    return;
                }
            }
            else if (rbList.Checked)
            {
                if (string.IsNullOrEmpty(txListUser.Text) || !Regex.Match(txListUser.Text, @"^[a-zA-Z0-9_]+$").Success)
                {
                    MessageBox.Show(Language.GetString("EditBookmarkInsert", "USER_NAME_ERROR"), "Frother");
                    txListUser.SelectAll();
                    txListUser.Focus();
                    e.Cancel = true;
                    return;
                }
                // The list name only has to be non-empty; there is no pattern check.
                if (string.IsNullOrEmpty(txListName.Text))
                {
                    MessageBox.Show(Language.GetString("EditBookmarkInsert", "LIST_NAME_ERROR"), "Frother");
                    txListName.SelectAll();
                    txListName.Focus();
                    e.Cancel = true;
                    return;
                }
            }
            else if (rbSearch.Checked)
            {
                if (string.IsNullOrEmpty(txSearchText.Text))
                {
                    MessageBox.Show(Language.GetString("EditBookmarkInsert", "SEARCH_STRING_ERROR"), "Frother");
                    txSearchText.SelectAll();
                    txSearchText.Focus();
                    e.Cancel = true;
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls and wires the Load and Closing handlers; the constructor
        /// overwrites the texts set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnInsert = new System.Windows.Forms.MenuItem();
            this.mnCancel = new System.Windows.Forms.MenuItem();
            this.rbUser = new System.Windows.Forms.RadioButton();
            this.txUserName = new System.Windows.Forms.TextBox();
            this.lbUserName = new System.Windows.Forms.Label();
            this.rbList = new System.Windows.Forms.RadioButton();
            this.txListUser = new System.Windows.Forms.TextBox();
            this.lbListUser = new System.Windows.Forms.Label();
            this.txListName = new System.Windows.Forms.TextBox();
            this.lbListName = new System.Windows.Forms.Label();
            this.rbSearch = new System.Windows.Forms.RadioButton();
            this.txSearchText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnInsert);
            this.mainMenu1.MenuItems.Add(this.mnCancel);
            // 
            // mnInsert
            // 
            this.mnInsert.Text = "追加";
            this.mnInsert.Click += new System.EventHandler(this.mnInsert_Click);
            // 
            // mnCancel
            // 
            this.mnCancel.Text = "キャンセル";
            this.mnCancel.Click += new System.EventHandler(this.mnCancel_Click);
            // 
            // rbUser
            // 
            this.rbUser.Checked = true;
            this.rbUser.Location = new System.Drawing.Point(3, 17);
            this.rbUser.Name = "rbUser";
            this.rbUser.Size = new System.Drawing.Size(147, 23);
            this.rbUser.TabIndex = 0;
            this.rbUser.Text = "ユーザー";
            // 
            // txUserName
            // 
            this.txUserName.Location = new System.Drawing.Point(77, 46);
            this.txUserName.Name = "txUserName";
            this.txUserName.Size = new System.Drawing.Size(149, 21);
            this.txUserName.TabIndex = 1;
            // 
            // lbUserName
            // 
            this.lbUserName.Location = new System.Drawing.Point(12, 49);
            this.lbUserName.Name = "lbUserName";
            this.lbUserName.Size = new System.Drawing.Size(69, 18);
            this.lbUserName.Text = "ユーザー名";
            // 
            // rbList
            // 
            this.rbList.Location = new System.Drawing.Point(3, 82);
            this.rbList.Name = "rbList";
            this.rbList.Size = new System.Drawing.Size(147, 23);
            this.rbList.TabIndex = 2;
            this.rbList.Text = "リスト";
            // 
            // txListUser
            // 
            this.txListUser.Location = new System.Drawing.Point(77, 111);
            this.txListUser.Name = "txListUser";
            this.txListUser.Size = new System.Drawing.Size(149, 21);
            this.txListUser.TabIndex = 3;
            // 
            // lbListUser
            // 
            this.lbListUser.Location = new System.Drawing.Point(12, 114);
            this.lbListUser.Name = "lbListUser";
            this.lbListUser.Size = new System.Drawing.Size(69, 18);
            this.lbListUser.Text = "ユーザー名";
            // 
            // txListName
            // 
            this.txListName.Location = new System.Drawing.Point(77, 138);
            this.txListName.Name = "txListName";
            this.txListName.Size = new System.Drawing.Size(149, 21);
            this.txListName.TabIndex = 4;
            // 
            // lbListName
            // 
            this.lbListName.Location = new System.Drawing.Point(12, 141);
            this.lbListName.Name = "lbListName";
            this.lbListName.Size = new System.Drawing.Size(69, 18);
            this.lbListName.Text = "リスト名";
            // 
            // rbSearch
            // 
            this.rbSearch.Location = new System.Drawing.Point(3, 178);
            this.rbSearch.Name = "rbSearch";
            this.rbSearch.Size = new System.Drawing.Size(147, 23);
            this.rbSearch.TabIndex = 5;
            this.rbSearch.Text = "検索文字列";
            // 
            // txSearchText
            // 
            this.txSearchText.Location = new System.Drawing.Point(77, 207);
            this.txSearchText.Name = "txSearchText";
            this.txSearchText.Size = new System.Drawing.Size(149, 21);
            this.txSearchText.TabIndex = 6;
            // 
            // FormEditBookmarkInsert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.AutoScrollMargin = new System.Drawing.Size(0, 3);
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txSearchText);
            this.Controls.Add(this.rbSearch);
            this.Controls.Add(this.txListName);
            this.Controls.Add(this.lbListName);
            this.Controls.Add(this.txListUser);
            this.Controls.Add(this.lbListUser);
            this.Controls.Add(this.rbList);
            this.Controls.Add(this.txUserName);
            this.Controls.Add(this.lbUserName);
            this.Controls.Add(this.rbUser);
            this.Menu = this.mainMenu1;
            this.Name = "FormEditBookmarkInsert";
            this.Text = "Frother";
            this.Load += new System.EventHandler(this.FormEditBookmarkInsert_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormEditBookmarkInsert_Closing);
            this.ResumeLayout(false);
        }
    }
}
