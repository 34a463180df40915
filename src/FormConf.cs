/*
 * Builds a tabbed settings dialog that loads values from the static Conf store into controls, lets
 * the user edit them, and writes them back only when the dialog closes without Cancel. The theme
 * tab edits a private FrotherTheme copy, and the guard flags _setTheme and _setThemeName stop
 * control events raised by code from renaming that copy to "Customize" or reloading it over an
 * edit. The menu tab keeps the key list _editingmenu and the rows of lsSetMenu in step by applying
 * every insert, remove or move to both at the same index. Closing runs FormConf_Closing to check
 * the timeout and retry numbers, and only when that passes does FormConf_Closed copy everything
 * into Conf and call Conf.Save.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.Text;

namespace dive
{
    /// <summary>
    /// FormConf の概要の説明です。
    /// </summary>
    public class FormConf : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem mnOK;
        private MenuItem mnCancel;
        private TabControl tbConf;
        private TabPage tpView;
        private Label lbFontSize;
        private Label lbFont;
        private Label lbIconSize;
        private TabPage tpAbout;
        private Label lbVersionInfo;
        private Label lbTitle;
        private Label lbCopyRight;
        private Label lbBuild;
        /// <summary>
        /// True only when the Cancel menu started the close; FormConf_Closed reads it to decide
        /// whether anything is saved.
        /// </summary>
        private bool _cancel;
        private InputPanel ipOnOff;
        /// <summary>
        /// Icon sizes in pixels, in the same order as the cbIconSize rows, so a row index maps
        /// straight to a size; 0 is shown as the no-icon entry and 48 as "48x48".
        /// </summary>
        private int[] _iconSizes = new int[] { 0, 32, 48, 64, 96, 128 };
        private Label lbDescription;
        private TabPage tpMenu;
        private Button btAdd;
        private Button btDown;
        private Button btUp;
        private Button btDel;
        private Button btResetMenu;
        private Button btDefaultMenu;
        /// <summary>
        /// Every item the menu editor offers, keyed by the short key that is stored in
        /// Conf.MenuItems and holding its display name.
        /// </summary>
        private Dictionary<string, EditMenuItem> _menuitems;
        private Dictionary<string, EditMenuItem> _menusetitems;
        /// <summary>
        /// The menu being edited as an ordered list of keys; each edit applies the same insert,
        /// remove or move to this list and to the rows of lsSetMenu at the same index.
        /// </summary>
        private List<string> _editingmenu;
        private Button btColor;
        private TabPage tpCtrl;
        private Label lbHomeTLCount;
        private CheckBox ckGetTLAtWakeup;
        private TextBox txRetryNum;
        private Label lbConnRetry;
        private Label lbSec;
        private TextBox txTimeoutSec;
        private Label lbConnTimeout;
        private CheckBox ckUseMobileGoogleMaps;
        private TextBox txWebBrowser;
        private Label lbSelectedBrowser;
        private Button btSelectBrowser;
        private Label lbTimeFormat;
        private ComboBox cbTheme;
        private Label lbColor;
        private Button btBgImage;
        private PictureBox pbBackGround;
        private Label lbBgImage;
        private Button btRemoveBgImage;
        private TabPage tpFilter;
        private ListBox lsFilter;
        private CheckBox ckFilter;
        private TextBox txAddText;
        private Button btDelFilter;
        private Button btAddFilter;
        private TabPage tpLang;
        private Label label7;
        private Label lbDeviceLang;
        private Label label5;
        private ListBoxTouch lsSetMenu;
        private ComboBoxTouch cbMenu;
        private Label lbLang;
        private Label lbLangSample;
        private TextBox txLang;
        private ComboBoxTouch cbTLCount;
        private ComboBoxTouch cbUserLang;
        private ComboBoxTouch cbTimeFormat;
        private ComboBoxTouch cbTarget;
        private ComboBoxTouch cbIconSize;
        private ComboBoxTouch cbFontSize;
        private ComboBoxTouch cbFontName;
        private ComboBoxTouch cbBackgroundAlign;
        private Label lbLangComment;
        private CheckBox ckReverseView;
        private CheckBox ckHideButton;
        private CheckBox ckVisibleTweetBox;
        /// <summary>
        /// Working copy of the theme; all theme controls write here, and Conf.CurrentTheme receives
        /// a fresh clone of it only on OK.
        /// </summary>
        private FrotherTheme _theme;
        /// <summary>
        /// Set when the user types a theme name that is not in the list; on OK it makes
        /// FormConf_Closed save the theme even if its name is not "Customize".
        /// </summary>
        private bool _saveTheme;
        private TextBox txTags;
        private Label lbTags;
        /// <summary>
        /// While true, ChangeThemeName does nothing and cbTheme_SelectedIndexChanged returns at
        /// once, so control changes made by code do not count as user edits.
        /// </summary>
        private bool _setTheme;
        private CheckBox ckUserStreamRepliesAll;
        /// <summary>
        /// True only inside ChangeThemeName, so the combo box events raised by its own Text change
        /// do not load a theme over the edited one.
        /// </summary>
        private bool _setThemeName;
        /// <summary>
        /// Set while one of the two linked check boxes changes the other, so the other box's
        /// handler does not change it back.
        /// </summary>
        private bool checkupdating;
        private LinkLabel lbWebSite;
        private TabPage tpService;
        private ComboBoxTouch cbPhotoService;
        private Label lbPhotoService;
        private CheckBox ckUsingGoogleMobileProxy;

        public FormConf()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent(); 

            // Version 表示
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Version ver = myAssembly.GetName().Version;
            int major = 2;
            if ((ver.Revision > 0) || (ver.Build > 0))
            {
                major++;
                if (ver.Revision > 0)
                {
                    major++;
                }
            }
            lbVersionInfo.Text = string.Format("Version {0}", ver.ToString(major));


            // The fixed captions set in InitializeComponent are replaced by text from the language
            // tables.
            mnOK.Text = Language.GetString("Word", "OK");
            mnCancel.Text = Language.GetString("Word", "CANCEL");
            _cancel = false;

            // The screen edits a copy, so the live theme stays unchanged until OK. FormConf_Closed
            // copies it back.
            this._theme = (FrotherTheme)Conf.CurrentTheme.Clone();

            // Control
            this.tpCtrl.Text = Language.GetString("Setting", "TAB_ACTION");
            this.ckGetTLAtWakeup.Text = Language.GetString("Setting", "GET_TL_WITH_START");
            this.lbHomeTLCount.Text = Language.GetString("Setting", "GET_NUM_HOME_TL");
            this.lbTimeFormat.Text = Language.GetString("Setting", "TIME_DISP_FORMAT");
            this.lbSelectedBrowser.Text = Language.GetString("Setting", "USE_THE_SPECIFIED_BROWSER");
            this.ckUseMobileGoogleMaps.Text = Language.GetString("Setting", "USE_MOBILE_GOOGLE_MAP");
            this.lbConnTimeout.Text = Language.GetString("Setting", "CONNECTION_TIMEOUT");
            this.lbSec.Text = Language.GetString("Setting", "SEC");
            this.lbConnRetry.Text = Language.GetString("Setting", "CONNECTION_RETRY");
            this.ckHideButton.Text = Language.GetString("Setting", "HIDE_BUTTON_ON_MAIN_SCREEN");
            this.ckReverseView.Text = Language.GetString("Setting", "HOME_TL_OLD_ORDER");
            this.ckVisibleTweetBox.Text = Language.GetString("Setting", "VISIBLE_TWEET_BOX");

            // 時刻表示形式
            this.cbTimeFormat.Items.Clear();
            this.cbTimeFormat.Items.Add(Language.GetString("Setting", "ABSOLUTE_TWEET"));
            this.cbTimeFormat.Items.Add(Language.GetString("Setting", "RELATIVE"));
            this.cbTimeFormat.Items.Add(Language.GetString("Setting", "ABSOLUTE_LOGIN"));
            // The selected row is the stored format number, so the three items must keep the order
            // of the keys above.
            this.cbTimeFormat.SelectedIndex = Conf.TimeFormat;

            // 接続タイムアウト
            this.txTimeoutSec.Text = Conf.ConnectionTimeoutSec.ToString();

            // 接続リトライ数
            this.txRetryNum.Text = Conf.ConnectionRetryNum.ToString();

            // TL起動時取得
            this.ckGetTLAtWakeup.Checked = Conf.GetTLAtWakeup;

            // WEBブラウザ
            this.txWebBrowser.Text = Conf.BrowserExe;

            // モバイルGoogleマップ使用
            this.ckUseMobileGoogleMaps.Checked = Conf.UseMobileGoogleMaps;

            // 取得件数
            this.cbTLCount.Items.Clear();
            this.cbTLCount.Items.Add("20");
            this.cbTLCount.Items.Add("50");
            this.cbTLCount.Items.Add("100");
            this.cbTLCount.Items.Add("150");
            this.cbTLCount.Items.Add("200");
            // Counts are compared as text with Conf.HomeTimeLineCount; a stored count not in this
            // list, such as 30, matches nothing and falls back to the first row "20", which is
            // then saved on OK.
            for (int index = 0; index < this.cbTLCount.Items.Count; index++)
            {
                if (Conf.HomeTimeLineCount.ToString() == this.cbTLCount.Items[index].ToString())
                {
                    this.cbTLCount.SelectedIndex = index;
                    break;
                }
            }
            if (this.cbTLCount.SelectedIndex == -1)
            {
                this.cbTLCount.SelectedIndex = 0;
            }

            // User Stream
            this.ckUserStreamRepliesAll.Checked = Conf.RepliesAll;
            this.txTags.Text = Conf.Tags;

            this.ckHideButton.Checked = Conf.HideHomebar;
            this.ckReverseView.Checked = Conf.ReverseView;

            this.ckVisibleTweetBox.Checked = Conf.VisibleTweetBox;

            // Theme
            // Filling the theme controls below must not rename the theme to "Customize".
            this._setTheme = true;
            this.tpView.Text = Language.GetString("Setting", "TAB_THEME");
            this.lbIconSize.Text = Language.GetString("Setting", "ICON_SIZE");
            this.lbFont.Text = Language.GetString("Setting", "FONT");
            this.lbFontSize.Text = Language.GetString("Setting", "FONT_SIZE");
            this.lbColor.Text = Language.GetString("Setting", "COLOR");
            this.lbBgImage.Text = Language.GetString("Setting", "BACKGROUND");
            
            this.cbIconSize.Items.Clear();
            // Each size becomes a row and is selected if it equals the current theme's size; a
            // size not in _iconSizes leaves no row selected.
            for (int index = 0; index < _iconSizes.Length; index++)
            {
                if (_iconSizes[index] == 0)
                {
                    cbIconSize.Items.Add(Language.GetString("Setting", "NO_ICON"));
                } else {
                    cbIconSize.Items.Add(_iconSizes[index].ToString() + "x" + _iconSizes[index].ToString());
                }
                if (_iconSizes[index] == Conf.CurrentTheme.IconSize)
                {
                    this.cbIconSize.SelectedIndex = index;
                }
            }

            // Lists every installed font family by name; count tracks the row index so the family
            // equal to the theme's text font is selected.
            this.cbFontName.Items.Clear();
            System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
            System.Drawing.FontFamily[] ffs = fonts.Families;
            int count = 0;
            foreach (System.Drawing.FontFamily ff in ffs)
            {
                this.cbFontName.Items.Add(ff.Name);

                if (ff.Name == Conf.CurrentTheme.TextFontName)
                {
                    this.cbFontName.SelectedIndex = count;
                }
                count++;
            }

            this.cbFontSize.Items.Clear();
            this.cbFontSize.Items.Add("7");
            this.cbFontSize.Items.Add("8");
            this.cbFontSize.Items.Add("9");
            this.cbFontSize.Items.Add("10");
            this.cbFontSize.Items.Add("11");
            this.cbFontSize.Items.Add("12");
            this.cbFontSize.Items.Add("13");
            this.cbFontSize.Items.Add("14");
            this.cbFontSize.Items.Add("15");
            this.cbFontSize.Items.Add("16");
            // The fixed sizes 7 to 16 are searched for the theme's text size and the first equal
            // row is selected.
            for (int index = 0; index < this.cbFontSize.Items.Count; index++)
            {
                if (int.Parse(this.cbFontSize.Items[index].ToString()) == Conf.CurrentTheme.TextFontSize)
                {
                    this.cbFontSize.SelectedIndex = index;
                    break;
                }
            }
            // A size outside the list, such as 18, is appended as an extra row "18" and selected,
            // so the current value stays available.
            if (this.cbFontSize.SelectedIndex == -1)
            {
                this.cbFontSize.Items.Add(Conf.CurrentTheme.TextFontSize.ToString());
                this.cbFontSize.SelectedIndex = this.cbFontSize.Items.Count -1;
            }

            // Rows 0 and 1 are always "Default" and "Customize", followed by the names of saved
            // theme files in the user folder.
            this.cbTheme.Items.Clear();
            this.cbTheme.Items.Add("Default");
            this.cbTheme.Items.Add("Customize");
            List<string> files = new List<string>();
            foreach (string f in Directory.GetFiles(Conf.UserInfoFolder, "FrotherTheme_*.xml"))
            {
                files.Add(f);
            }
            // Sorting and then reversing lists the names in descending order, so "Night" comes
            // before "Blue".
            files.Sort();
            files.Reverse();
            foreach (string f in files)
            {
                // "FrotherTheme_Night.xml" gives "Night".
                string name = Path.GetFileNameWithoutExtension(f).Substring("FrotherTheme_".Length);
                // A saved "Customize" file is skipped because row 1 already stands for it.
                if (name != "Customize")
                {
                    this.cbTheme.Items.Add(name);
                }
            }

            // The row order here is the index used by cbTarget_SelectedIndexChanged, btColor_Click
            // and the font handlers: 0 normal text, 1 account text, 2 info text, and 3 to 9 the
            // colors in the order listed; those switches use the same numbers.
            this.cbTarget.Items.Clear();
            this.cbTarget.Items.Add(Language.GetString("Setting", "NORMAL_TEXT"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "ACCOUNT_TEXT"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "INFO_TEXT"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "NORMAL_BACKGROUND"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "SELECTED_BACKGROUND"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "NEW_BACKGROUND"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "LINE"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "TWEET_BY_ME"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "TWEET_TO_ME"));
            this.cbTarget.Items.Add(Language.GetString("Setting", "SCROLL_BAR"));
            // Selecting row 0 while _setTheme is true fills the color button and font boxes from
            // the theme without renaming it.
            this.cbTarget.SelectedIndex = 0;

            // The row index is the stored alignment number, 0 upper left through 8 lower right,
            // read row by row.
            this.cbBackgroundAlign.Items.Clear();
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "UPPER_LEFT"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "UPPER_CENTER"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "UPPER_RIGHT"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "LEFT"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "CENTER"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "RIGHT"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "LOWER_LEFT"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "LOWER_CENTER"));
            this.cbBackgroundAlign.Items.Add(Language.GetString("Setting", "LOWER_RIGHT"));
            this.cbBackgroundAlign.SelectedIndex = Conf.CurrentTheme.BackGroundAlign;

            // The preview shows the saved background decoded from the theme's bytes; with no image
            // it stays empty.
            if (Conf.CurrentTheme.BackGroundImage != null)
            {
                using (MemoryStream ms = new MemoryStream(Conf.CurrentTheme.BackGroundImage))
                {
                    this.pbBackGround.Image = new Bitmap(ms);
                    ms.Close();
                }
            }

            // Finds the row whose text equals Conf.CurrentTheme.Name; if several match the last
            // one wins, and if none does count stays 0, selecting "Default".
            count = 0;
            for (int i = 0; i < this.cbTheme.Items.Count; i++)
            {
                if (this.cbTheme.Items[i].ToString() == Conf.CurrentTheme.Name)
                {
                    count = i;
                }
            }
            // _setTheme is cleared first so that setting SelectedIndex raises
            // cbTheme_SelectedIndexChanged, which reloads _theme from the chosen entry (a new
            // default theme or the saved one) and refreshes the theme controls from it.
            this._setTheme = false;
            this.cbTheme.SelectedIndex = count;

            // メニュー設定
            this.tpMenu.Text = Language.GetString("Setting", "TAB_MENU");
            this.btDefaultMenu.Text = Language.GetString("Setting", "DEFAULT_MENU");
            this.btResetMenu.Text = Language.GetString("Setting", "RESET");
            this.btAdd.Text = Language.GetString("Setting", "INS");
            this.btDel.Text = Language.GetString("Setting", "DEL");
            this._menuitems = new Dictionary<string, EditMenuItem>();
            this._menusetitems = new Dictionary<string, EditMenuItem>();
            this._editingmenu = new List<string>();
            // Insertion order here becomes the row order of cbMenu, and btAdd_Click relies on the
            // dictionary's key order matching those rows.
            EditMenuItem item = new EditMenuItem("NewTL", Language.GetString("Word", "NEW_TWEETS"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Whats", Language.GetString("Word", "WHATS_HAPPENING"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Home", Language.GetString("Word", "HOME"));
            _menuitems.Add(item.Key, item);
            // The mentions text is a format string, filled here with the placeholder "User".
            item = new EditMenuItem("Mentions", string.Format(Language.GetString("Word", "MENTIONS"), "User"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Messages", Language.GetString("Word", "DM"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("MessagesSent", Language.GetString("Word", "DM_SENT"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Favorites", Language.GetString("Word", "FAVORITES"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Lists", Language.GetString("Word", "LISTS"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Search", Language.GetString("Word", "SEARCH"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Following", Language.GetString("Word", "FOLLOWING"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Followers", Language.GetString("Word", "FOLLOWERS"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Blocking", Language.GetString("Word", "BLOCKING"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Bookmark", Language.GetString("Word", "BOOKMARKS"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("RetweetedToMe", Language.GetString("Word", "RETWEETED_TO_ME"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("RetweetedByMe", Language.GetString("Word", "RETWEETED_BY_ME"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("RetweetesOfMe", Language.GetString("Word", "RETWEETS_OF_ME"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("Another", Language.GetString("Word", "OTHER"));
            _menuitems.Add(item.Key, item);
            item = new EditMenuItem("UserStream", Language.GetString("Word", "USER_STREAM"));
            _menuitems.Add(item.Key, item);
            // "-" is the separator key, the only item btAdd_Click lets appear more than once in a
            // menu.
            item = new EditMenuItem("-", "----");
            _menuitems.Add(item.Key, item);

            this.cbMenu.Items.Clear();
            foreach(string k in _menuitems.Keys)
            {
                cbMenu.Items.Add(_menuitems[k].Name);
            }
            cbMenu.SelectedIndex = 0;

            // The editor starts from the saved menu: btResetMenu_Click copies Conf.MenuItems into
            // _editingmenu and fills the list.
            this._editingmenu.Clear();
            btResetMenu_Click(null, null);
            this.SetMenuList();

            // サービス
            this.tpService.Text = Language.GetString("Setting", "TAB_SERVICE");
            this.lbPhotoService.Text = Language.GetString("Setting", "PHOTO_SHARE");
            this.cbPhotoService.Items.Clear();
            this.cbPhotoService.Items.Add(Language.GetString("Setting", "TWITPIC"));
            this.cbPhotoService.Items.Add(Language.GetString("Setting", "TWEETPHOTO"));
            this.cbPhotoService.Items.Add(Language.GetString("Setting", "YFROG"));
            this.cbPhotoService.Items.Add(Language.GetString("Setting", "TWITTER"));
            try
            {
                // Four services are listed, so valid stored values are 0 to 3; an out-of-range
                // value throws, and the catch falls back to the first service and corrects Conf as
                // well.
                cbPhotoService.SelectedIndex = Conf.PhotoService;
            }
            catch
            {
                cbPhotoService.SelectedIndex = 0;
                Conf.PhotoService = 0;
            }
            
            this.ckUsingGoogleMobileProxy.Text = Language.GetString("Setting", "USING_GOOGLEMOBILEPROXY"); 
            this.ckUsingGoogleMobileProxy.Checked = Conf.UsingGoogleMobileProxy;

            // フィルタ
            this.tpFilter.Text = Language.GetString("Setting", "TAB_FILTER");
            this.ckFilter.Text = Language.GetString("Setting", "FILTER_ENABLED");
            this.btAddFilter.Text = Language.GetString("Setting", "INS");
            this.btDelFilter.Text = Language.GetString("Setting", "DEL");
            this.lbLang.Text = Language.GetString("Setting", "SEARCH_LANG");
            this.ckFilter.Checked = Conf.TweetFiltering;
            this.lsFilter.Items.Clear();
            // Each stored filter pattern becomes one list row; FormConf_Closed rebuilds
            // Conf.FilterString from these rows.
            foreach (string filterstr in Conf.FilterString)
            {
                lsFilter.Items.Add(filterstr);
            } 
            this.txLang.Text = Conf.SearchLang;

            // 言語
            this.tpLang.Text = Language.GetString("Setting", "TAB_LANG");
            this.lbDeviceLang.Text = Conf.DeviceCulture;
            this.cbUserLang.Items.Clear();
            List<string> langfiles = new List<string>();
            // Language names come from files in the language folder named Frother.<name>.txt, so
            // "Frother.en.txt" gives "en"; they are listed in descending order and the one equal
            // to Conf.SelectCulture is selected.
            foreach (string f in Directory.GetFiles(Conf.LangFolder, "Frother.*.txt"))
            {
                langfiles.Add(f);
            }
            langfiles.Sort();
            langfiles.Reverse();
            count = 0;
            foreach (string f in langfiles)
            {
                string name = Path.GetFileNameWithoutExtension(f).Substring("Frother.".Length);
                this.cbUserLang.Items.Add(name);
                if (name == Conf.SelectCulture)
                {
                    this.cbUserLang.SelectedIndex = count;
                }
                count++;
            }

            //メニューアイテム高さ
            int height = lsSetMenu.Height / 5;
            lsSetMenu.RowHeight = height;

            // About
            this.tpAbout.Text = Language.GetString("Setting", "TAB_INFO"); 
        }

        /// <summary>
        /// 設定済みメニュー一覧を作る
        /// </summary>
        private void SetMenuList()
        {
            // Rebuilds the rows from _editingmenu: a known key shows its display name, a key
            // starting with "@" shows as it is, and any other key adds no row.
            this.lsSetMenu.Items.Clear();
            foreach (string key in _editingmenu)
            {
                try
                {
                    if (_menuitems.ContainsKey(key))
                    {
                        this.lsSetMenu.Items.Add(this._menuitems[key].Name);
                    }
                    else if (key.StartsWith("@"))
                    {
                        this.lsSetMenu.Items.Add(key);
                    }
                }
                catch
                {
                    // なんもしない
                }
            }
        }

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The container of designer components is released only on explicit disposal, not from
            // the finalizer path.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows フォーム デザイナ生成のコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnOK = new System.Windows.Forms.MenuItem();
            this.mnCancel = new System.Windows.Forms.MenuItem();
            this.tbConf = new System.Windows.Forms.TabControl();
            this.tpCtrl = new System.Windows.Forms.TabPage();
            this.ckUserStreamRepliesAll = new System.Windows.Forms.CheckBox();
            this.txTags = new System.Windows.Forms.TextBox();
            this.lbTags = new System.Windows.Forms.Label();
            this.ckVisibleTweetBox = new System.Windows.Forms.CheckBox();
            this.ckReverseView = new System.Windows.Forms.CheckBox();
            this.ckHideButton = new System.Windows.Forms.CheckBox();
            this.cbTimeFormat = new System.Windows.Forms.ComboBoxTouch();
            this.cbTLCount = new System.Windows.Forms.ComboBoxTouch();
            this.lbTimeFormat = new System.Windows.Forms.Label();
            this.btSelectBrowser = new System.Windows.Forms.Button();
            this.txWebBrowser = new System.Windows.Forms.TextBox();
            this.lbSelectedBrowser = new System.Windows.Forms.Label();
            this.ckUseMobileGoogleMaps = new System.Windows.Forms.CheckBox();
            this.lbSec = new System.Windows.Forms.Label();
            this.txTimeoutSec = new System.Windows.Forms.TextBox();
            this.lbConnTimeout = new System.Windows.Forms.Label();
            this.txRetryNum = new System.Windows.Forms.TextBox();
            this.lbConnRetry = new System.Windows.Forms.Label();
            this.lbHomeTLCount = new System.Windows.Forms.Label();
            this.ckGetTLAtWakeup = new System.Windows.Forms.CheckBox();
            this.tpView = new System.Windows.Forms.TabPage();
            this.cbBackgroundAlign = new System.Windows.Forms.ComboBoxTouch();
            this.cbFontSize = new System.Windows.Forms.ComboBoxTouch();
            this.cbFontName = new System.Windows.Forms.ComboBoxTouch();
            this.cbTarget = new System.Windows.Forms.ComboBoxTouch();
            this.cbIconSize = new System.Windows.Forms.ComboBoxTouch();
            this.lbBgImage = new System.Windows.Forms.Label();
            this.btRemoveBgImage = new System.Windows.Forms.Button();
            this.btBgImage = new System.Windows.Forms.Button();
            this.lbColor = new System.Windows.Forms.Label();
            this.cbTheme = new System.Windows.Forms.ComboBox();
            this.btColor = new System.Windows.Forms.Button();
            this.lbIconSize = new System.Windows.Forms.Label();
            this.lbFont = new System.Windows.Forms.Label();
            this.lbFontSize = new System.Windows.Forms.Label();
            this.pbBackGround = new System.Windows.Forms.PictureBox();
            this.tpMenu = new System.Windows.Forms.TabPage();
            this.cbMenu = new System.Windows.Forms.ComboBoxTouch();
            this.lsSetMenu = new System.Windows.Forms.ListBoxTouch();
            this.btResetMenu = new System.Windows.Forms.Button();
            this.btDefaultMenu = new System.Windows.Forms.Button();
            this.btUp = new System.Windows.Forms.Button();
            this.btDel = new System.Windows.Forms.Button();
            this.btDown = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.tpService = new System.Windows.Forms.TabPage();
            this.ckUsingGoogleMobileProxy = new System.Windows.Forms.CheckBox();
            this.cbPhotoService = new System.Windows.Forms.ComboBoxTouch();
            this.lbPhotoService = new System.Windows.Forms.Label();
            this.tpFilter = new System.Windows.Forms.TabPage();
            this.lbLangSample = new System.Windows.Forms.Label();
            this.txLang = new System.Windows.Forms.TextBox();
            this.lbLang = new System.Windows.Forms.Label();
            this.btDelFilter = new System.Windows.Forms.Button();
            this.btAddFilter = new System.Windows.Forms.Button();
            this.txAddText = new System.Windows.Forms.TextBox();
            this.lsFilter = new System.Windows.Forms.ListBox();
            this.ckFilter = new System.Windows.Forms.CheckBox();
            this.tpLang = new System.Windows.Forms.TabPage();
            this.lbLangComment = new System.Windows.Forms.Label();
            this.cbUserLang = new System.Windows.Forms.ComboBoxTouch();
            this.label7 = new System.Windows.Forms.Label();
            this.lbDeviceLang = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tpAbout = new System.Windows.Forms.TabPage();
            this.lbWebSite = new System.Windows.Forms.LinkLabel();
            this.lbDescription = new System.Windows.Forms.Label();
            this.lbBuild = new System.Windows.Forms.Label();
            this.lbTitle = new System.Windows.Forms.Label();
            this.lbVersionInfo = new System.Windows.Forms.Label();
            this.lbCopyRight = new System.Windows.Forms.Label();
            this.ipOnOff = new Microsoft.WindowsCE.Forms.InputPanel();
            this.tbConf.SuspendLayout();
            this.tpCtrl.SuspendLayout();
            this.tpView.SuspendLayout();
            this.tpMenu.SuspendLayout();
            this.tpService.SuspendLayout();
            this.tpFilter.SuspendLayout();
            this.tpLang.SuspendLayout();
            this.tpAbout.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnOK);
            this.mainMenu1.MenuItems.Add(this.mnCancel);
            // 
            // mnOK
            // 
            this.mnOK.Text = "OK";
            this.mnOK.Click += new System.EventHandler(this.mnOK_Click);
            // 
            // mnCancel
            // 
            this.mnCancel.Text = "キャンセル";
            this.mnCancel.Click += new System.EventHandler(this.mnCancel_Click);
            // 
            // tbConf
            // 
            this.tbConf.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbConf.Controls.Add(this.tpCtrl);
            this.tbConf.Controls.Add(this.tpView);
            this.tbConf.Controls.Add(this.tpMenu);
            this.tbConf.Controls.Add(this.tpService);
            this.tbConf.Controls.Add(this.tpFilter);
            this.tbConf.Controls.Add(this.tpLang);
            this.tbConf.Controls.Add(this.tpAbout);
            this.tbConf.Dock = System.Windows.Forms.DockStyle.None;
            this.tbConf.Location = new System.Drawing.Point(0, 0);
            this.tbConf.Name = "tbConf";
            this.tbConf.SelectedIndex = 0;
            this.tbConf.Size = new System.Drawing.Size(480, 536);
            this.tbConf.TabIndex = 1;
            // 
            // tpCtrl
            // 
            this.tpCtrl.AutoScroll = true;
            this.tpCtrl.Controls.Add(this.ckUserStreamRepliesAll);
            this.tpCtrl.Controls.Add(this.txTags);
            this.tpCtrl.Controls.Add(this.lbTags);
            this.tpCtrl.Controls.Add(this.ckVisibleTweetBox);
            this.tpCtrl.Controls.Add(this.ckReverseView);
            this.tpCtrl.Controls.Add(this.ckHideButton);
            this.tpCtrl.Controls.Add(this.cbTimeFormat);
            this.tpCtrl.Controls.Add(this.cbTLCount);
            this.tpCtrl.Controls.Add(this.lbTimeFormat);
            this.tpCtrl.Controls.Add(this.btSelectBrowser);
            this.tpCtrl.Controls.Add(this.txWebBrowser);
            this.tpCtrl.Controls.Add(this.lbSelectedBrowser);
            this.tpCtrl.Controls.Add(this.ckUseMobileGoogleMaps);
            this.tpCtrl.Controls.Add(this.lbSec);
            this.tpCtrl.Controls.Add(this.txTimeoutSec);
            this.tpCtrl.Controls.Add(this.lbConnTimeout);
            this.tpCtrl.Controls.Add(this.txRetryNum);
            this.tpCtrl.Controls.Add(this.lbConnRetry);
            this.tpCtrl.Controls.Add(this.lbHomeTLCount);
            this.tpCtrl.Controls.Add(this.ckGetTLAtWakeup);
            this.tpCtrl.Location = new System.Drawing.Point(0, 0);
            this.tpCtrl.Name = "tpCtrl";
            this.tpCtrl.Size = new System.Drawing.Size(480, 492);
            this.tpCtrl.Text = "動作";
            // 
            // ckUserStreamRepliesAll
            // 
            this.ckUserStreamRepliesAll.Location = new System.Drawing.Point(14, 124);
            this.ckUserStreamRepliesAll.Name = "ckUserStreamRepliesAll";
            this.ckUserStreamRepliesAll.Size = new System.Drawing.Size(428, 54);
            this.ckUserStreamRepliesAll.TabIndex = 3;
            this.ckUserStreamRepliesAll.Text = "User stream  replies=all";
            // 
            // txTags
            // 
            this.txTags.Location = new System.Drawing.Point(14, 620);
            this.txTags.Name = "txTags";
            this.txTags.Size = new System.Drawing.Size(370, 41);
            this.txTags.TabIndex = 11;
            // 
            // lbTags
            // 
            this.lbTags.Location = new System.Drawing.Point(14, 574);
            this.lbTags.Name = "lbTags";
            this.lbTags.Size = new System.Drawing.Size(408, 40);
            this.lbTags.Text = "Tags ex) #tag1,#tag2,#tag3_";
            // 
            // ckVisibleTweetBox
            // 
            this.ckVisibleTweetBox.Location = new System.Drawing.Point(14, 736);
            this.ckVisibleTweetBox.Name = "ckVisibleTweetBox";
            this.ckVisibleTweetBox.Size = new System.Drawing.Size(428, 54);
            this.ckVisibleTweetBox.TabIndex = 13;
            this.ckVisibleTweetBox.Text = "ツイートボックスの表示";
            this.ckVisibleTweetBox.CheckStateChanged += new System.EventHandler(this.ckVisibleTweetBox_CheckStateChanged);
            // 
            // ckReverseView
            // 
            this.ckReverseView.Location = new System.Drawing.Point(14, 802);
            this.ckReverseView.Name = "ckReverseView";
            this.ckReverseView.Size = new System.Drawing.Size(428, 54);
            this.ckReverseView.TabIndex = 14;
            this.ckReverseView.Text = "ホームTLの表示順の反転";
            // 
            // ckHideButton
            // 
            this.ckHideButton.Location = new System.Drawing.Point(14, 670);
            this.ckHideButton.Name = "ckHideButton";
            this.ckHideButton.Size = new System.Drawing.Size(428, 54);
            this.ckHideButton.TabIndex = 12;
            this.ckHideButton.Text = "メイン画面のボタン非表示";
            this.ckHideButton.CheckStateChanged += new System.EventHandler(this.ckHideButton_CheckStateChanged);
            // 
            // cbTimeFormat
            // 
            this.cbTimeFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTimeFormat.Location = new System.Drawing.Point(182, 190);
            this.cbTimeFormat.Name = "cbTimeFormat";
            this.cbTimeFormat.Size = new System.Drawing.Size(260, 64);
            this.cbTimeFormat.TabIndex = 4;
            this.cbTimeFormat.Text = "comboBoxTouch1";
            // 
            // cbTLCount
            // 
            this.cbTLCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTLCount.Location = new System.Drawing.Point(290, 54);
            this.cbTLCount.Name = "cbTLCount";
            this.cbTLCount.Size = new System.Drawing.Size(118, 64);
            this.cbTLCount.TabIndex = 2;
            this.cbTLCount.Text = "comboBoxTouch1";
            // 
            // lbTimeFormat
            // 
            this.lbTimeFormat.Location = new System.Drawing.Point(14, 206);
            this.lbTimeFormat.Name = "lbTimeFormat";
            this.lbTimeFormat.Size = new System.Drawing.Size(202, 34);
            this.lbTimeFormat.Text = "時刻表示形式";
            // 
            // btSelectBrowser
            // 
            this.btSelectBrowser.Location = new System.Drawing.Point(396, 348);
            this.btSelectBrowser.Name = "btSelectBrowser";
            this.btSelectBrowser.Size = new System.Drawing.Size(46, 42);
            this.btSelectBrowser.TabIndex = 7;
            this.btSelectBrowser.Text = "...";
            this.btSelectBrowser.Visible = false;
            this.btSelectBrowser.Click += new System.EventHandler(this.btSelectBrowser_Click);
            // 
            // txWebBrowser
            // 
            this.txWebBrowser.Location = new System.Drawing.Point(14, 348);
            this.txWebBrowser.Name = "txWebBrowser";
            this.txWebBrowser.Size = new System.Drawing.Size(370, 41);
            this.txWebBrowser.TabIndex = 6;
            // 
            // lbSelectedBrowser
            // 
            this.lbSelectedBrowser.Location = new System.Drawing.Point(14, 318);
            this.lbSelectedBrowser.Name = "lbSelectedBrowser";
            this.lbSelectedBrowser.Size = new System.Drawing.Size(428, 48);
            this.lbSelectedBrowser.Text = "指定したブラウザで開く";
            // 
            // ckUseMobileGoogleMaps
            // 
            this.ckUseMobileGoogleMaps.Location = new System.Drawing.Point(14, 394);
            this.ckUseMobileGoogleMaps.Name = "ckUseMobileGoogleMaps";
            this.ckUseMobileGoogleMaps.Size = new System.Drawing.Size(428, 54);
            this.ckUseMobileGoogleMaps.TabIndex = 8;
            this.ckUseMobileGoogleMaps.Text = "モバイルGoogleマップを使用する";
            // 
            // lbSec
            // 
            this.lbSec.Location = new System.Drawing.Point(400, 454);
            this.lbSec.Name = "lbSec";
            this.lbSec.Size = new System.Drawing.Size(42, 36);
            this.lbSec.Text = "秒";
            // 
            // txTimeoutSec
            // 
            this.txTimeoutSec.Location = new System.Drawing.Point(300, 448);
            this.txTimeoutSec.Name = "txTimeoutSec";
            this.txTimeoutSec.Size = new System.Drawing.Size(84, 41);
            this.txTimeoutSec.TabIndex = 9;
            // 
            // lbConnTimeout
            // 
            this.lbConnTimeout.Location = new System.Drawing.Point(14, 454);
            this.lbConnTimeout.Name = "lbConnTimeout";
            this.lbConnTimeout.Size = new System.Drawing.Size(298, 36);
            this.lbConnTimeout.Text = "接続タイムアウト時間";
            // 
            // txRetryNum
            // 
            this.txRetryNum.Location = new System.Drawing.Point(300, 502);
            this.txRetryNum.Name = "txRetryNum";
            this.txRetryNum.Size = new System.Drawing.Size(84, 41);
            this.txRetryNum.TabIndex = 10;
            // 
            // lbConnRetry
            // 
            this.lbConnRetry.Location = new System.Drawing.Point(14, 508);
            this.lbConnRetry.Name = "lbConnRetry";
            this.lbConnRetry.Size = new System.Drawing.Size(298, 36);
            this.lbConnRetry.Text = "接続リトライ回数";
            // 
            // lbHomeTLCount
            // 
            this.lbHomeTLCount.Location = new System.Drawing.Point(14, 62);
            this.lbHomeTLCount.Name = "lbHomeTLCount";
            this.lbHomeTLCount.Size = new System.Drawing.Size(264, 36);
            this.lbHomeTLCount.Text = "ホームTL取得件数";
            this.lbHomeTLCount.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ckGetTLAtWakeup
            // 
            this.ckGetTLAtWakeup.Location = new System.Drawing.Point(14, 6);
            this.ckGetTLAtWakeup.Name = "ckGetTLAtWakeup";
            this.ckGetTLAtWakeup.Size = new System.Drawing.Size(394, 42);
            this.ckGetTLAtWakeup.TabIndex = 1;
            this.ckGetTLAtWakeup.Text = "起動時にホーム最新TL取得";
            // 
            // tpView
            // 
            this.tpView.AutoScroll = true;
            this.tpView.AutoScrollMargin = new System.Drawing.Size(3, 3);
            this.tpView.Controls.Add(this.cbBackgroundAlign);
            this.tpView.Controls.Add(this.cbFontSize);
            this.tpView.Controls.Add(this.cbFontName);
            this.tpView.Controls.Add(this.cbTarget);
            this.tpView.Controls.Add(this.cbIconSize);
            this.tpView.Controls.Add(this.lbBgImage);
            this.tpView.Controls.Add(this.btRemoveBgImage);
            this.tpView.Controls.Add(this.btBgImage);
            this.tpView.Controls.Add(this.lbColor);
            this.tpView.Controls.Add(this.cbTheme);
            this.tpView.Controls.Add(this.btColor);
            this.tpView.Controls.Add(this.lbIconSize);
            this.tpView.Controls.Add(this.lbFont);
            this.tpView.Controls.Add(this.lbFontSize);
            this.tpView.Controls.Add(this.pbBackGround);
            this.tpView.Location = new System.Drawing.Point(0, 0);
            this.tpView.Name = "tpView";
            this.tpView.Size = new System.Drawing.Size(472, 498);
            this.tpView.Text = "テーマ";
            // 
            // cbBackgroundAlign
            // 
            this.cbBackgroundAlign.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBackgroundAlign.Location = new System.Drawing.Point(181, 406);
            this.cbBackgroundAlign.Name = "cbBackgroundAlign";
            this.cbBackgroundAlign.Size = new System.Drawing.Size(144, 64);
            this.cbBackgroundAlign.TabIndex = 26;
            this.cbBackgroundAlign.Text = "comboBoxTouch1";
            this.cbBackgroundAlign.SelectedIndexChanged += new System.EventHandler(this.cbBackgroundAlign_SelectedIndexChanged);
            // 
            // cbFontSize
            // 
            this.cbFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFontSize.Location = new System.Drawing.Point(181, 263);
            this.cbFontSize.Name = "cbFontSize";
            this.cbFontSize.Size = new System.Drawing.Size(144, 64);
            this.cbFontSize.TabIndex = 24;
            this.cbFontSize.Text = "comboBoxTouch1";
            this.cbFontSize.SelectedIndexChanged += new System.EventHandler(this.cbFontSize_SelectedIndexChanged);
            // 
            // cbFontName
            // 
            this.cbFontName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFontName.Location = new System.Drawing.Point(181, 193);
            this.cbFontName.Name = "cbFontName";
            this.cbFontName.Size = new System.Drawing.Size(180, 64);
            this.cbFontName.TabIndex = 23;
            this.cbFontName.Text = "comboBoxTouch1";
            this.cbFontName.SelectedIndexChanged += new System.EventHandler(this.cbFontName_SelectedIndexChanged);
            // 
            // cbTarget
            // 
            this.cbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTarget.Location = new System.Drawing.Point(60, 123);
            this.cbTarget.Name = "cbTarget";
            this.cbTarget.Size = new System.Drawing.Size(320, 64);
            this.cbTarget.TabIndex = 22;
            this.cbTarget.Text = "comboBoxTouch1";
            this.cbTarget.SelectedIndexChanged += new System.EventHandler(this.cbTarget_SelectedIndexChanged);
            // 
            // cbIconSize
            // 
            this.cbIconSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIconSize.Location = new System.Drawing.Point(181, 53);
            this.cbIconSize.Name = "cbIconSize";
            this.cbIconSize.Size = new System.Drawing.Size(180, 64);
            this.cbIconSize.TabIndex = 21;
            this.cbIconSize.Text = "comboBoxTouch1";
            this.cbIconSize.SelectedIndexChanged += new System.EventHandler(this.cbIconSize_SelectedIndexChanged);
            // 
            // lbBgImage
            // 
            this.lbBgImage.BackColor = System.Drawing.Color.Transparent;
            this.lbBgImage.Location = new System.Drawing.Point(47, 422);
            this.lbBgImage.Name = "lbBgImage";
            this.lbBgImage.Size = new System.Drawing.Size(128, 36);
            this.lbBgImage.Text = "背景指定";
            this.lbBgImage.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // btRemoveBgImage
            // 
            this.btRemoveBgImage.Location = new System.Drawing.Point(416, 406);
            this.btRemoveBgImage.Name = "btRemoveBgImage";
            this.btRemoveBgImage.Size = new System.Drawing.Size(50, 64);
            this.btRemoveBgImage.TabIndex = 28;
            this.btRemoveBgImage.Text = "x";
            this.btRemoveBgImage.Click += new System.EventHandler(this.btRemoveBgImage_Click);
            // 
            // btBgImage
            // 
            this.btBgImage.Location = new System.Drawing.Point(356, 406);
            this.btBgImage.Name = "btBgImage";
            this.btBgImage.Size = new System.Drawing.Size(52, 64);
            this.btBgImage.TabIndex = 27;
            this.btBgImage.Text = "...";
            this.btBgImage.Click += new System.EventHandler(this.btBgImage_Click);
            // 
            // lbColor
            // 
            this.lbColor.Location = new System.Drawing.Point(47, 342);
            this.lbColor.Name = "lbColor";
            this.lbColor.Size = new System.Drawing.Size(128, 36);
            this.lbColor.Text = "カラー";
            this.lbColor.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbTheme
            // 
            this.cbTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cbTheme.Location = new System.Drawing.Point(14, 6);
            this.cbTheme.Name = "cbTheme";
            this.cbTheme.Size = new System.Drawing.Size(366, 41);
            this.cbTheme.TabIndex = 20;
            this.cbTheme.SelectedIndexChanged += new System.EventHandler(this.cbTheme_SelectedIndexChanged);
            this.cbTheme.TextChanged += new System.EventHandler(this.cbTheme_TextChanged);
            // 
            // btColor
            // 
            this.btColor.Location = new System.Drawing.Point(181, 333);
            this.btColor.Name = "btColor";
            this.btColor.Size = new System.Drawing.Size(144, 64);
            this.btColor.TabIndex = 25;
            this.btColor.Click += new System.EventHandler(this.btColor_Click);
            // 
            // lbIconSize
            // 
            this.lbIconSize.Location = new System.Drawing.Point(14, 70);
            this.lbIconSize.Name = "lbIconSize";
            this.lbIconSize.Size = new System.Drawing.Size(161, 38);
            this.lbIconSize.Text = "アイコンサイズ";
            this.lbIconSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbFont
            // 
            this.lbFont.Location = new System.Drawing.Point(47, 207);
            this.lbFont.Name = "lbFont";
            this.lbFont.Size = new System.Drawing.Size(128, 36);
            this.lbFont.Text = "フォント";
            this.lbFont.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbFontSize
            // 
            this.lbFontSize.Location = new System.Drawing.Point(47, 272);
            this.lbFontSize.Name = "lbFontSize";
            this.lbFontSize.Size = new System.Drawing.Size(128, 36);
            this.lbFontSize.Text = "サイズ";
            this.lbFontSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // pbBackGround
            // 
            this.pbBackGround.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbBackGround.Location = new System.Drawing.Point(0, 0);
            this.pbBackGround.Name = "pbBackGround";
            this.pbBackGround.Size = new System.Drawing.Size(472, 505);
            this.pbBackGround.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // tpMenu
            // 
            this.tpMenu.AutoScroll = true;
            this.tpMenu.AutoScrollMargin = new System.Drawing.Size(3, 5);
            this.tpMenu.Controls.Add(this.cbMenu);
            this.tpMenu.Controls.Add(this.lsSetMenu);
            this.tpMenu.Controls.Add(this.btResetMenu);
            this.tpMenu.Controls.Add(this.btDefaultMenu);
            this.tpMenu.Controls.Add(this.btUp);
            this.tpMenu.Controls.Add(this.btDel);
            this.tpMenu.Controls.Add(this.btDown);
            this.tpMenu.Controls.Add(this.btAdd);
            this.tpMenu.Location = new System.Drawing.Point(0, 0);
            this.tpMenu.Name = "tpMenu";
            this.tpMenu.Size = new System.Drawing.Size(472, 498);
            this.tpMenu.Text = "メニュー";
            // 
            // cbMenu
            // 
            this.cbMenu.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbMenu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMenu.Location = new System.Drawing.Point(14, 422);
            this.cbMenu.Name = "cbMenu";
            this.cbMenu.Size = new System.Drawing.Size(334, 64);
            this.cbMenu.TabIndex = 36;
            this.cbMenu.Text = "comboBoxTouch1";
            // 
            // lsSetMenu
            // 
            this.lsSetMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lsSetMenu.Location = new System.Drawing.Point(14, 74);
            this.lsSetMenu.Name = "lsSetMenu";
            this.lsSetMenu.RowHeight = 32;
            this.lsSetMenu.Size = new System.Drawing.Size(334, 312);
            this.lsSetMenu.TabIndex = 32;
            this.lsSetMenu.Text = "listBoxTouch1";
            // 
            // btResetMenu
            // 
            this.btResetMenu.Location = new System.Drawing.Point(170, 6);
            this.btResetMenu.Name = "btResetMenu";
            this.btResetMenu.Size = new System.Drawing.Size(144, 56);
            this.btResetMenu.TabIndex = 31;
            this.btResetMenu.Text = "リセット";
            this.btResetMenu.Click += new System.EventHandler(this.btResetMenu_Click);
            // 
            // btDefaultMenu
            // 
            this.btDefaultMenu.Location = new System.Drawing.Point(14, 6);
            this.btDefaultMenu.Name = "btDefaultMenu";
            this.btDefaultMenu.Size = new System.Drawing.Size(144, 56);
            this.btDefaultMenu.TabIndex = 30;
            this.btDefaultMenu.Text = "標準設定";
            this.btDefaultMenu.Click += new System.EventHandler(this.btDefaultMenu_Click);
            // 
            // btUp
            // 
            this.btUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btUp.Location = new System.Drawing.Point(381, 7);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(64, 64);
            this.btUp.TabIndex = 33;
            this.btUp.Text = "￪";
            this.btUp.Click += new System.EventHandler(this.btUp_Click);
            // 
            // btDel
            // 
            this.btDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btDel.Location = new System.Drawing.Point(361, 322);
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(84, 64);
            this.btDel.TabIndex = 35;
            this.btDel.Text = "削除";
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btDown
            // 
            this.btDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btDown.Location = new System.Drawing.Point(381, 77);
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(64, 64);
            this.btDown.TabIndex = 34;
            this.btDown.Text = "￬";
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // btAdd
            // 
            this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btAdd.Location = new System.Drawing.Point(361, 422);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(84, 64);
            this.btAdd.TabIndex = 37;
            this.btAdd.Text = "追加";
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // tpService
            // 
            this.tpService.Controls.Add(this.ckUsingGoogleMobileProxy);
            this.tpService.Controls.Add(this.cbPhotoService);
            this.tpService.Controls.Add(this.lbPhotoService);
            this.tpService.Location = new System.Drawing.Point(0, 0);
            this.tpService.Name = "tpService";
            this.tpService.Size = new System.Drawing.Size(472, 498);
            this.tpService.Text = "サービス";
            // 
            // ckUsingGoogleMobileProxy
            // 
            this.ckUsingGoogleMobileProxy.Location = new System.Drawing.Point(7, 137);
            this.ckUsingGoogleMobileProxy.Name = "ckUsingGoogleMobileProxy";
            this.ckUsingGoogleMobileProxy.Size = new System.Drawing.Size(466, 83);
            this.ckUsingGoogleMobileProxy.TabIndex = 9;
            this.ckUsingGoogleMobileProxy.Text = "Using GoogleMobileProxy";
            // 
            // cbPhotoService
            // 
            this.cbPhotoService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPhotoService.Location = new System.Drawing.Point(175, 58);
            this.cbPhotoService.Name = "cbPhotoService";
            this.cbPhotoService.Size = new System.Drawing.Size(260, 64);
            this.cbPhotoService.TabIndex = 7;
            this.cbPhotoService.Text = "comboBoxTouch1";
            // 
            // lbPhotoService
            // 
            this.lbPhotoService.Location = new System.Drawing.Point(7, 72);
            this.lbPhotoService.Name = "lbPhotoService";
            this.lbPhotoService.Size = new System.Drawing.Size(134, 38);
            this.lbPhotoService.Text = "写真共有";
            // 
            // tpFilter
            // 
            this.tpFilter.Controls.Add(this.lbLangSample);
            this.tpFilter.Controls.Add(this.txLang);
            this.tpFilter.Controls.Add(this.lbLang);
            this.tpFilter.Controls.Add(this.btDelFilter);
            this.tpFilter.Controls.Add(this.btAddFilter);
            this.tpFilter.Controls.Add(this.txAddText);
            this.tpFilter.Controls.Add(this.lsFilter);
            this.tpFilter.Controls.Add(this.ckFilter);
            this.tpFilter.Location = new System.Drawing.Point(0, 0);
            this.tpFilter.Name = "tpFilter";
            this.tpFilter.Size = new System.Drawing.Size(472, 498);
            this.tpFilter.Text = "フィルタ";
            // 
            // lbLangSample
            // 
            this.lbLangSample.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbLangSample.Location = new System.Drawing.Point(65, 446);
            this.lbLangSample.Name = "lbLangSample";
            this.lbLangSample.Size = new System.Drawing.Size(386, 34);
            this.lbLangSample.Text = "ex) en, ja, ...";
            // 
            // txLang
            // 
            this.txLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txLang.Location = new System.Drawing.Point(7, 441);
            this.txLang.Name = "txLang";
            this.txLang.Size = new System.Drawing.Size(52, 41);
            this.txLang.TabIndex = 46;
            // 
            // lbLang
            // 
            this.lbLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbLang.Location = new System.Drawing.Point(7, 404);
            this.lbLang.Name = "lbLang";
            this.lbLang.Size = new System.Drawing.Size(278, 34);
            this.lbLang.Text = "検索言語指定";
            // 
            // btDelFilter
            // 
            this.btDelFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btDelFilter.Location = new System.Drawing.Point(348, 120);
            this.btDelFilter.Name = "btDelFilter";
            this.btDelFilter.Size = new System.Drawing.Size(84, 42);
            this.btDelFilter.TabIndex = 45;
            this.btDelFilter.Text = "削除";
            this.btDelFilter.Click += new System.EventHandler(this.btDelFilter_Click);
            // 
            // btAddFilter
            // 
            this.btAddFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btAddFilter.Location = new System.Drawing.Point(348, 66);
            this.btAddFilter.Name = "btAddFilter";
            this.btAddFilter.Size = new System.Drawing.Size(84, 42);
            this.btAddFilter.TabIndex = 43;
            this.btAddFilter.Text = "追加";
            this.btAddFilter.Click += new System.EventHandler(this.btAddFilter_Click);
            // 
            // txAddText
            // 
            this.txAddText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txAddText.Location = new System.Drawing.Point(14, 66);
            this.txAddText.Name = "txAddText";
            this.txAddText.Size = new System.Drawing.Size(328, 41);
            this.txAddText.TabIndex = 42;
            // 
            // lsFilter
            // 
            this.lsFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lsFilter.Location = new System.Drawing.Point(14, 120);
            this.lsFilter.Name = "lsFilter";
            this.lsFilter.Size = new System.Drawing.Size(328, 205);
            this.lsFilter.TabIndex = 44;
            // 
            // ckFilter
            // 
            this.ckFilter.Location = new System.Drawing.Point(7, 7);
            this.ckFilter.Name = "ckFilter";
            this.ckFilter.Size = new System.Drawing.Size(452, 40);
            this.ckFilter.TabIndex = 41;
            this.ckFilter.Text = "フィルタを有効にする";
            // 
            // tpLang
            // 
            this.tpLang.Controls.Add(this.lbLangComment);
            this.tpLang.Controls.Add(this.cbUserLang);
            this.tpLang.Controls.Add(this.label7);
            this.tpLang.Controls.Add(this.lbDeviceLang);
            this.tpLang.Controls.Add(this.label5);
            this.tpLang.Location = new System.Drawing.Point(0, 0);
            this.tpLang.Name = "tpLang";
            this.tpLang.Size = new System.Drawing.Size(480, 492);
            this.tpLang.Text = "言語";
            // 
            // lbLangComment
            // 
            this.lbLangComment.Location = new System.Drawing.Point(48, 216);
            this.lbLangComment.Name = "lbLangComment";
            this.lbLangComment.Size = new System.Drawing.Size(390, 42);
            this.lbLangComment.Text = "* Please restart after it change.";
            // 
            // cbUserLang
            // 
            this.cbUserLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUserLang.Location = new System.Drawing.Point(244, 108);
            this.cbUserLang.Name = "cbUserLang";
            this.cbUserLang.Size = new System.Drawing.Size(194, 64);
            this.cbUserLang.TabIndex = 51;
            this.cbUserLang.Text = "comboBoxTouch1";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(14, 122);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(218, 36);
            this.label7.Text = "Select Language:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbDeviceLang
            // 
            this.lbDeviceLang.Location = new System.Drawing.Point(244, 34);
            this.lbDeviceLang.Name = "lbDeviceLang";
            this.lbDeviceLang.Size = new System.Drawing.Size(194, 36);
            this.lbDeviceLang.Text = "lbDeviceLang";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(14, 34);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(218, 36);
            this.label5.Text = "Device Language:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tpAbout
            // 
            this.tpAbout.AutoScroll = true;
            this.tpAbout.AutoScrollMargin = new System.Drawing.Size(10, 10);
            this.tpAbout.Controls.Add(this.lbWebSite);
            this.tpAbout.Controls.Add(this.lbDescription);
            this.tpAbout.Controls.Add(this.lbBuild);
            this.tpAbout.Controls.Add(this.lbTitle);
            this.tpAbout.Controls.Add(this.lbVersionInfo);
            this.tpAbout.Controls.Add(this.lbCopyRight);
            this.tpAbout.Location = new System.Drawing.Point(0, 0);
            this.tpAbout.Name = "tpAbout";
            this.tpAbout.Size = new System.Drawing.Size(480, 492);
            this.tpAbout.Text = "情報";
            // 
            // lbWebSite
            // 
            this.lbWebSite.Location = new System.Drawing.Point(42, 270);
            this.lbWebSite.Name = "lbWebSite";
            this.lbWebSite.Size = new System.Drawing.Size(394, 36);
            this.lbWebSite.TabIndex = 6;
            this.lbWebSite.Text = "http://www.sample-site.example/app/";
            this.lbWebSite.Click += new System.EventHandler(this.lbWebSite_Click);
            // 
            // lbDescription
            // 
            this.lbDescription.Location = new System.Drawing.Point(42, 148);
            this.lbDescription.Name = "lbDescription";
            this.lbDescription.Size = new System.Drawing.Size(300, 32);
            // 
            // lbBuild
            // 
            this.lbBuild.Location = new System.Drawing.Point(42, 116);
            this.lbBuild.Name = "lbBuild";
            this.lbBuild.Size = new System.Drawing.Size(394, 32);
            // 
            // lbTitle
            // 
            this.lbTitle.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lbTitle.Location = new System.Drawing.Point(14, 30);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(370, 52);
            this.lbTitle.Text = "Frother";
            // 
            // lbVersionInfo
            // 
            this.lbVersionInfo.Location = new System.Drawing.Point(42, 82);
            this.lbVersionInfo.Name = "lbVersionInfo";
            this.lbVersionInfo.Size = new System.Drawing.Size(394, 34);
            this.lbVersionInfo.Text = "Version 1.3.4";
            // 
            // lbCopyRight
            // 
            this.lbCopyRight.Location = new System.Drawing.Point(42, 210);
            this.lbCopyRight.Name = "lbCopyRight";
            this.lbCopyRight.Size = new System.Drawing.Size(394, 36);
            this.lbCopyRight.Text = "(C)2009 - 2011 Sample Author";
            // 
            // ipOnOff
            // 
            this.ipOnOff.EnabledChanged += new System.EventHandler(this.ipOnOff_EnabledChanged);
            // 
            // FormConf
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 536);
            this.Controls.Add(this.tbConf);
            this.Location = new System.Drawing.Point(0, 52);
            this.Menu = this.mainMenu1;
            this.Name = "FormConf";
            this.Text = "Frother";
            this.Closed += new System.EventHandler(this.FormConf_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormConf_Closing);
            this.tbConf.ResumeLayout(false);
            this.tpCtrl.ResumeLayout(false);
            this.tpView.ResumeLayout(false);
            this.tpMenu.ResumeLayout(false);
            this.tpService.ResumeLayout(false);
            this.tpFilter.ResumeLayout(false);
            this.tpLang.ResumeLayout(false);
            this.tpAbout.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// キャンセルされたかどうか
        /// </summary>
        public bool Cancel
        {
            // This is true only after the Cancel menu. After OK, the settings have been saved in
            // FormConf_Closed.
            get { return this._cancel; }
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        private void mnCancel_Click(object sender, EventArgs e)
        {
            this._cancel = true;
            // _cancel is set before Close so FormConf_Closed skips saving.
            this.Close();
        }

        /// <summary>
        /// OK
        /// </summary>
        private void mnOK_Click(object sender, EventArgs e)
        {
            // Validation runs in FormConf_Closing and saving in FormConf_Closed, both raised by
            // Close. A Cancel that the checks refused earlier no longer holds.
            this._cancel = false;
            this.Close();
        }

        /// <summary>
        /// Runs on every close, including one started by Cancel; setting e.Cancel keeps the form
        /// open, so FormConf_Closed never sees values that fail these checks.
        /// </summary>
        private void FormConf_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Defaults that int.Parse overwrites; the values are only checked here and parsed
            // again in FormConf_Closed.
            int timeout = 15;
            int retry = 3;
            try
            {
                // The allowed timeout is 0 to 180 seconds inclusive; text like "abc" or an empty
                // box makes int.Parse throw, which the catch reports as an invalid value rather
                // than out of range.
                timeout = int.Parse(this.txTimeoutSec.Text);
                if ((timeout < 0) || (timeout > 180))
                {
                    MessageBox.Show(Language.GetString("Setting", "CONNECTION_TIME_OUT_OF_RANGE"), "Frother");
                    this.txTimeoutSec.Focus();
                    e.Cancel = true;
                    return;
                }
            }
            catch
            {
                MessageBox.Show(Language.GetString("Setting", "CONNECTION_TIME_INVALID_VALUE"), "Frother");
                e.Cancel = true;
                this.txTimeoutSec.Focus();
                return;
            }
            // The retry count is checked only after the timeout passed, so one close attempt shows
            // at most one message; allowed retries are 0 to 10 inclusive.
            try
            {
                retry = int.Parse(this.txRetryNum.Text);
                if ((retry < 0) || (retry > 10))
                {
                    MessageBox.Show(Language.GetString("Setting", "CONNECTION_RETRY_OUT_OF_RANGE"), "Frother");
                    this.txRetryNum.Focus();
                    e.Cancel = true;
                    return;
                }
            }
            catch
            {
                MessageBox.Show(Language.GetString("Setting", "CONNECTION_RETRY_INVALID_VALUE"), "Frother");
                e.Cancel = true;
                this.txRetryNum.Focus();
            }
        }

        /// <summary>
        /// 閉じたイベント
        /// </summary>
        private void FormConf_Closed(object sender, EventArgs e)
        {
            // The soft keyboard is turned off whether the dialog was saved or cancelled.
            if (this.ipOnOff.Enabled == true)
            {
                this.ipOnOff.Enabled = false;
            }
            // Everything below runs only after a close that Closing did not stop, so the int.Parse
            // calls on the two text boxes get text that already passed the checks.
            if (this._cancel == false)
            {
                Conf.ConnectionTimeoutSec = int.Parse(this.txTimeoutSec.Text);
                Conf.ConnectionRetryNum = int.Parse(this.txRetryNum.Text);
                // cbTLCount holds only numeric rows, so its text parses.
                Conf.HomeTimeLineCount = int.Parse(this.cbTLCount.Text);
                // The time format and photo service are stored as row indexes, not as text.
                Conf.TimeFormat = cbTimeFormat.SelectedIndex;
                Conf.PhotoService = cbPhotoService.SelectedIndex;
                Conf.UsingGoogleMobileProxy = ckUsingGoogleMobileProxy.Checked;
                Conf.RepliesAll = ckUserStreamRepliesAll.Checked;
                // Conf receives a clone, not _theme itself, so the stored theme stays separate
                // from this form's working copy.
                Conf.CurrentTheme = (FrotherTheme)this._theme.Clone();
                // The theme is saved when it is the edited "Customize" theme or the user typed a
                // new name; picking an existing named theme without edits does not save it.
                if ((Conf.CurrentTheme.Name == "Customize") || this._saveTheme)
                {
                    Conf.CurrentTheme.SaveTheme();
                }
                Conf.GetTLAtWakeup = this.ckGetTLAtWakeup.Checked;
                Conf.BrowserExe = this.txWebBrowser.Text;
                Conf.UseMobileGoogleMaps = this.ckUseMobileGoogleMaps.Checked;
                // The saved menu is replaced in edited order, skipping null or empty keys.
                Conf.MenuItems.Clear();
                for(int index=0; index < this._editingmenu.Count; index++)
                {
                    if (!string.IsNullOrEmpty(this._editingmenu[index]))
                    {
                        Conf.MenuItems.Add(this._editingmenu[index]);
                    }
                }
                Conf.SearchLang = this.txLang.Text;
                Conf.TweetFiltering = this.ckFilter.Checked;

                Conf.FilterString.Clear();
                foreach (string f in this.lsFilter.Items)
                {
                    Conf.FilterString.Add(f);
                }
                // All filters are joined into one alternation, so rows "foo" and "b.r" give the
                // pattern "foo|b.r", matching text that contains either.
                Conf.FilterRegex = new System.Text.RegularExpressions.Regex(String.Join("|", (Conf.FilterString as List<String>).ToArray()));

                // The combo box text is the language name taken from the file names.
                Conf.SelectCulture = this.cbUserLang.Text;

                Conf.Tags = this.txTags.Text;

                Conf.HideHomebar = this.ckHideButton.Checked;
                Conf.ReverseView = this.ckReverseView.Checked;

                Conf.VisibleTweetBox = this.ckVisibleTweetBox.Checked;

                // Persists all the values set above in one call.
                Conf.Save();
            }
        }

        /// <summary>
        /// Any font choice renames the theme to "Customize"; the name goes into the text font for
        /// target 0 or the info font for target 2, and other targets change nothing else.
        /// </summary>
        private void cbFontName_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ChangeThemeName("Customize");
            int index = this.cbTarget.SelectedIndex;
            if (index != -1)
            {
                switch (index)
                {
                    case 0:
                        {
                            this._theme.TextFontName = this.cbFontName.Text;
                        }
                        break;
                    case 2:
                        {
                            this._theme.InfoFontName = this.cbFontName.Text;
                        }
                        break;
                }
            }
        }

        private void cbFontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ChangeThemeName("Customize");
            int index = this.cbTarget.SelectedIndex;
            if (index != -1)
            {
                switch (index)
                {
                    case 0:
                        {
                            // The size is parsed from the selected row, so an appended row such as
                            // "18" works the same as a listed one.
                            this._theme.TextFontSize = int.Parse(this.cbFontSize.Items[this.cbFontSize.SelectedIndex].ToString());
                        }
                        break;
                    case 2:
                        {
                            this._theme.InfoFontSize = int.Parse(this.cbFontSize.Items[this.cbFontSize.SelectedIndex].ToString());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// When the soft keyboard opens, the tab control is shortened by the keyboard's height so
        /// fields stay above it; when it closes, the full form height is restored. A change that
        /// arrives after the form is disposed is ignored.
        /// </summary>
        private void ipOnOff_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.ipOnOff.Enabled)
                {
                    this.tbConf.Height = this.Height - this.ipOnOff.Bounds.Height;
                }
                else
                {
                    this.tbConf.Height = this.Height;
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Moves the selected row up by taking out the row above it and putting it back after: with
        /// row 3 selected, the old row 2 becomes row 3 and the selection moves to row 2, with the
        /// same moves made in _editingmenu.
        /// </summary>
        private void btUp_Click(object sender, EventArgs e)
        {
            // With no selection or the first row selected, nothing happens.
            if(lsSetMenu.SelectedIndex != -1 && lsSetMenu.SelectedIndex > 0)
            {
                int index = lsSetMenu.SelectedIndex;

                string str = this._editingmenu[index - 1];
                this._editingmenu.RemoveAt(index - 1);
                this._editingmenu.Insert(index, str);

                string name = lsSetMenu.Items[index - 1].ToString();
                this.lsSetMenu.Items.RemoveAt(index - 1);
                this.lsSetMenu.Items.Insert(index, name);

                this.lsSetMenu.SelectedIndex = index - 1;
            }
        }

        /// <summary>
        /// Mirror of btUp_Click: the row below is taken out and put back before the selection; with
        /// row 1 selected, the old row 2 moves to row 1 and the selection follows to row 2. The
        /// last row cannot move down.
        /// </summary>
        private void btDown_Click(object sender, EventArgs e)
        {
            if (lsSetMenu.SelectedIndex != -1 && lsSetMenu.SelectedIndex < lsSetMenu.Items.Count - 1)
            {
                int index = lsSetMenu.SelectedIndex;

                string str = this._editingmenu[index +1];
                this._editingmenu.RemoveAt(index +1);
                this._editingmenu.Insert(index, str);

                string name = lsSetMenu.Items[index +1].ToString();
                this.lsSetMenu.Items.RemoveAt(index +1);
                this.lsSetMenu.Items.Insert(index, name);

                lsSetMenu.SelectedIndex = index +1;
            }
        }

        /// <summary>
        /// Removes the same index from _editingmenu and from the list so they stay in step; with
        /// nothing selected it does nothing.
        /// </summary>
        private void btDel_Click(object sender, EventArgs e)
        {
            if (lsSetMenu.SelectedIndex != -1)
            {
                int index = this.lsSetMenu.SelectedIndex;
                this._editingmenu.RemoveAt(index);
                this.lsSetMenu.Items.RemoveAt(index);
            }
        }

        /// <summary>
        /// Adds the item chosen in cbMenu above the selected row, or at the end when nothing is
        /// selected.
        /// </summary>
        private void btAdd_Click(object sender, EventArgs e)
        {
            // The chosen display name is mapped back to its key only to check for duplicates; an
            // item already in the menu is refused unless it is the "-" separator.
            string addstr = "";

            foreach (string k in this._menuitems.Keys)
            {
                if (this.cbMenu.Text == this._menuitems[k].Name)
                {
                    addstr = this._menuitems[k].Key;
                    break;
                }
            }
            if(this._editingmenu.IndexOf(addstr) != -1 && addstr != "-")
            {
                return;
            }

            // The inserted key is taken by position: keys[i] comes from the same dictionary
            // enumeration that filled row i of cbMenu, so both name the same item.
            string[] keys = new string[this._menuitems.Keys.Count];
            int count = 0;
            foreach (string k in this._menuitems.Keys)
            {
                keys[count] = k;
                count++;
            }

            if (this.lsSetMenu.SelectedIndex != -1)
            {
                // Inserting at the selected index puts the new item above the selected row in both
                // lists.
                this._editingmenu.Insert(this.lsSetMenu.SelectedIndex, keys[this.cbMenu.SelectedIndex]);
                this.lsSetMenu.Items.Insert(this.lsSetMenu.SelectedIndex, this.cbMenu.Items[this.cbMenu.SelectedIndex]);
            }
            else
            {
                this._editingmenu.Add(keys[this.cbMenu.SelectedIndex]);
                this.lsSetMenu.Items.Add(this.cbMenu.Items[this.cbMenu.SelectedIndex]);
            }
        }

        /// <summary>
        /// Replaces the edited menu with a fixed default of eleven items and three separators, then
        /// redraws the list; nothing is saved until OK.
        /// </summary>
        private void btDefaultMenu_Click(object sender, EventArgs e)
        {
            this._editingmenu.Clear();
            this._editingmenu.Add("NewTL");
            this._editingmenu.Add("Whats");
            this._editingmenu.Add("-");
            this._editingmenu.Add("Home");
            this._editingmenu.Add("Mentions");
            this._editingmenu.Add("Messages");
            this._editingmenu.Add("Favorites");
            this._editingmenu.Add("Lists");
            this._editingmenu.Add("Search");
            this._editingmenu.Add("-");
            this._editingmenu.Add("Following");
            this._editingmenu.Add("Followers");
            this._editingmenu.Add("-");
            this._editingmenu.Add("Bookmark");
            this.SetMenuList();
        }

        /// <summary>
        /// Drops the edits and reloads the menu saved in Conf.MenuItems; the constructor also calls
        /// it to fill the list first.
        /// </summary>
        private void btResetMenu_Click(object sender, EventArgs e)
        {
            this._editingmenu.Clear();
            for (int index = 0; index < Conf.MenuItems.Count; index++)
            {
                _editingmenu.Add(Conf.MenuItems[index]);
            }
            this.SetMenuList();
        }

        /// <summary>
        /// Opens the color picker preset to the button's color, which shows the color of the
        /// selected target.
        /// </summary>
        private void btColor_Click(object sender, EventArgs e)
        {
            using (FormColorDialog cdlg = new FormColorDialog())
            {
                cdlg.Red = this.btColor.BackColor.R;
                cdlg.Green = this.btColor.BackColor.G;
                cdlg.Blue = this.btColor.BackColor.B;
                cdlg.ShowDialog();
                // A cancelled picker changes nothing; otherwise the color goes into the theme
                // field chosen by the cbTarget row, 0 normal text through 9 scroll bar, the theme
                // is renamed to "Customize" and the button shows the new color.
                if (cdlg.Cancel == false)
                {
                    this.ChangeThemeName("Customize");
                    int index = this.cbTarget.SelectedIndex;
                    switch (index)
                    {
                        case 0:
                            {
                                this._theme.TextFontColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 1:
                            {
                                this._theme.HeadFontColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 2:
                            {
                                this._theme.InfoFontColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 3:
                            {
                                this._theme.BackgroundColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 4:
                            {
                                this._theme.SelectedBackColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 5:
                            {
                                this._theme.NewerBackColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 6:
                            {
                                this._theme.LineColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 7:
                            {
                                this._theme.MyTweetColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 8:
                            {
                                this._theme.ReplyColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                        case 9:
                            {
                                this._theme.ScrollBarColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                            }
                            break;
                    }
                    this.btColor.BackColor = Color.FromArgb(cdlg.Red, cdlg.Green, cdlg.Blue);
                }
                cdlg.Dispose();
                // Brings this form back to the front after the picker closes.
                this.Activate();
            }
        }

        /// <summary>
        /// Renames the working theme and shows the name in cbTheme, for edits that turn it into a
        /// custom theme; it does nothing while code is filling the theme controls.
        /// </summary>
        private void ChangeThemeName(string themeName)
        {
            if (_setTheme)
            {
                return;
            }
            // _setThemeName makes cbTheme_SelectedIndexChanged ignore the change of cbTheme.Text,
            // which would otherwise load a theme by name and drop the edit in progress.
            _setThemeName = true;
            _theme.Name = themeName;
            cbTheme.Text = themeName;
            _setThemeName = false;
        }

        /// <summary>
        /// Loads the chosen theme into _theme and refreshes the theme controls from it; it returns
        /// at once when the change comes from ChangeThemeName or from code already filling the
        /// controls.
        /// </summary>
        private void cbTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._setThemeName)
            {
                return;
            }
            if (this._setTheme)
            {
                return;
            }
            // Setting _setTheme keeps the font and icon handlers, raised by the control updates
            // below, from renaming the freshly loaded theme to "Customize".
            this._setTheme = true;
            // Rows starting with "Default" get a new FrotherTheme; any other row, including
            // "Customize", sets the name and calls LoadTheme for it.
            if(this.cbTheme.Items[this.cbTheme.SelectedIndex].ToString().StartsWith("Default"))
            {
                this._theme = new FrotherTheme();
            }
            else
            {
                this._theme.Name = this.cbTheme.Items[this.cbTheme.SelectedIndex].ToString();
                this._theme.LoadTheme();
            }
            // Selects the icon size row of the loaded theme; a size not in _iconSizes keeps the
            // previous row.
            for (int i = 0; i < _iconSizes.Length; i++)
            {
                if (_iconSizes[i] == _theme.IconSize)
                {
                    this.cbIconSize.SelectedIndex = i;
                    break;
                }
            }
            // Going through -1 makes the selection change even when row 0 was already selected, so
            // cbTarget_SelectedIndexChanged runs and the font boxes and color button show the new
            // theme.
            this.cbTarget.SelectedIndex = -1;
            this.cbTarget.SelectedIndex = 0;

            this.cbBackgroundAlign.SelectedIndex = this._theme.BackGroundAlign;
            // The preview is rebuilt from the loaded theme's bytes after disposing the old bitmap,
            // and a theme without an image clears the preview.
            if (this._theme.BackGroundImage != null)
            {
                using (MemoryStream ms = new MemoryStream(this._theme.BackGroundImage))
                {
                    if (this.pbBackGround.Image != null)
                    {
                        this.pbBackGround.Image.Dispose();
                    }
                    this.pbBackGround.Image = new Bitmap(ms);
                    ms.Close();
                }
            }
            else
            {
                if (this.pbBackGround.Image != null)
                {
                    this.pbBackGround.Image.Dispose();
                    this.pbBackGround.Image = null;
                }
            }
            this._setTheme = false;
        }

        /// <summary>
        /// Shows the values of the chosen target: rows 0 and 2 have a font name and size, so the
        /// font boxes are enabled and filled, while other rows only have a color. A row of -1
        /// disables the font boxes and sets nothing else.
        /// </summary>
        private void cbTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = this.cbTarget.SelectedIndex;
            if (index == 0 || index == 2)
            {
                this.cbFontName.Enabled = true;
                this.cbFontSize.Enabled = true;
                this.btAdd.Enabled = true;
            }
            else
            {
                this.cbFontName.Enabled = false;
                this.cbFontSize.Enabled = false;
                this.btAdd.Enabled = true;
            }
            switch (index)
            {
                case 0:
                    {
                        // SetFontName and SetFontSize select rows, which raises the font handlers;
                        // they write the selected values back into the matching _theme field.
                        this.SetFontName(_theme.TextFontName);
                        this.SetFontSize(this._theme.TextFontSize.ToString());
                        this.btColor.BackColor = this._theme.TextFontColor;
                    }
                    break;
                case 1:
                    {
                        this.btColor.BackColor = this._theme.HeadFontColor;
                    }
                    break;
                case 2:
                    {
                        this.SetFontName(_theme.InfoFontName);
                        this.SetFontSize(this._theme.InfoFontSize.ToString());
                        this.btColor.BackColor = this._theme.InfoFontColor;
                    }
                    break;
                case 3:
                    {
                        this.btColor.BackColor = this._theme.BackgroundColor;
                    }
                    break;
                case 4:
                    {
                        this.btColor.BackColor = this._theme.SelectedBackColor;
                    }
                    break;
                case 5:
                    {
                        this.btColor.BackColor = this._theme.NewerBackColor;
                    }
                    break;
                case 6:
                    {
                        this.btColor.BackColor = this._theme.LineColor;
                    }
                    break;
                case 7:
                    {
                        this.btColor.BackColor = this._theme.MyTweetColor;
                    }
                    break;
                case 8:
                    {
                        this.btColor.BackColor = this._theme.ReplyColor;
                    }
                    break;
                case 9:
                    {
                        this.btColor.BackColor = this._theme.ScrollBarColor;
                    }
                    break;
            }
        }

        /// <summary>
        /// A prefix match where the first hit wins.
        /// </summary>
        private void SetFontName(string name)
        {
            for (int index = 0; index < this.cbFontName.Items.Count; index++)
            {
                if (this.cbFontName.Items[index].ToString().StartsWith(name) == true)
                {
                    this.cbFontName.SelectedIndex = index;
                    break;
                }
            }
        }

        /// <summary>
        /// A prefix match as in SetFontName. For the listed sizes 7 to 16, the match is exact.
        /// </summary>
        private void SetFontSize(string size)
        {
            for (int index = 0; index < this.cbFontSize.Items.Count; index++)
            {
                if (this.cbFontSize.Items[index].ToString().StartsWith(size) == true)
                {
                    this.cbFontSize.SelectedIndex = index;
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps the theme name equal to the text shown; a typed name that is not a row leaves
        /// SelectedIndex at -1 and marks the theme, so typing "Night2" gets it saved by
        /// FormConf_Closed under that name.
        /// </summary>
        private void cbTheme_TextChanged(object sender, EventArgs e)
        {
            this._theme.Name = this.cbTheme.Text;
            if (this.cbTheme.SelectedIndex == -1)
            {
                this._saveTheme = true;
            }
        }

        /// <summary>
        /// Lets the user pick a picture file, keeps its bytes as the theme's background and shows
        /// it in the preview.
        /// </summary>
        private void btBgImage_Click(object sender, System.EventArgs e)
        {
            using (Microsoft.WindowsMobile.Forms.SelectPictureDialog spd = new Microsoft.WindowsMobile.Forms.SelectPictureDialog())
            {
                // Camera capture is turned off, so only stored pictures can be picked.
                spd.CameraAccess = false;
                spd.Owner = this.Owner;
                // Nothing happens when the dialog is dismissed or the chosen file does not exist.
                if (spd.ShowDialog() == DialogResult.OK && File.Exists(spd.FileName) == true)
                {
                    try
                    {
                        byte[] image;
                        using (FileStream fs = new FileStream(spd.FileName, FileMode.Open, FileAccess.Read))
                        {
                            using (BinaryReader br = new BinaryReader(fs))
                            {

                                try
                                {
                                    // The whole file is read and decoded for the preview before
                                    // the theme takes its bytes. A failure to read or decode
                                    // shows one message and leaves the theme as it was.
                                    image = new byte[fs.Length];
                                    br.Read(image, 0, image.Length);
                                }
                                finally
                                {
                                    br.Close();
                                    fs.Close();
                                }
                            }
                        }
                        using (MemoryStream ms = new MemoryStream(image))
                        {
                            Bitmap preview = new Bitmap(ms);
                            // Reading the size decodes the picture now, so a file that is no
                            // picture fails here under Mono too, not later when it is drawn.
                            int width = preview.Width;
                            ms.Close();
                            // The old preview bitmap is disposed before the new one replaces it.
                            if (this.pbBackGround.Image != null)
                            {
                                this.pbBackGround.Image.Dispose();
                            }
                            this.pbBackGround.Image = preview;
                        }
                        // The theme takes the bytes only after they decoded, and choosing an image
                        // counts as a custom theme.
                        this._theme.BackGroundImage = image;
                        this.ChangeThemeName("Customize");
                    }
                    catch 
                    {
                        MessageBox.Show(Language.GetString("Setting", "FAILED_LOAD_IMAGE"), "Frother");
                    }
                }
                spd.Dispose();
                // Brings this form back to the front after the picture dialog closes.
                this.Activate();
            }
        }

        /// <summary>
        /// Stores the row index as the theme's alignment number; unlike the other theme edits it
        /// does not rename the theme.
        /// </summary>
        private void cbBackgroundAlign_SelectedIndexChanged(object sender, EventArgs e)
        {
            this._theme.BackGroundAlign = this.cbBackgroundAlign.SelectedIndex;
        }

        /// <summary>
        /// Clears both the theme's image bytes and the preview, disposing the bitmap; it does not
        /// rename the theme.
        /// </summary>
        private void btRemoveBgImage_Click(object sender, EventArgs e)
        {
            if (this._theme.BackGroundImage != null)
            {
                this._theme.BackGroundImage = null;
            }
            if (this.pbBackGround.Image != null)
            {
                this.pbBackGround.Image.Dispose();
                this.pbBackGround.Image = null;
            }
        }

        /// <summary>
        /// Maps the row to a pixel size through _iconSizes, so row 2 sets 48 and row 0 sets 0.
        /// </summary>
        private void cbIconSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ChangeThemeName("Customize");
            this._theme.IconSize = this._iconSizes[this.cbIconSize.SelectedIndex];
        }

        /// <summary>
        /// Adds the typed pattern as a new filter row; empty text is ignored.
        /// </summary>
        private void btAddFilter_Click(object sender, EventArgs e)
        {
            if(String.IsNullOrEmpty(txAddText.Text))
            {
                return;
            }

            // The new entry is joined with the existing filters and compiled the same way
            // FormConf_Closed builds FilterRegex. A pattern such as "a(b" throws and is refused.
            // The text stays in the box for correction.
            try
            {
                List<String> stmp = new List<string>();
                foreach(string s in this.lsFilter.Items)
                {
                    stmp.Add(s);
                }
                stmp.Add(txAddText.Text);
                string f = String.Join("|", stmp.ToArray());

                System.Text.RegularExpressions.Regex test = new System.Text.RegularExpressions.Regex(f);
                System.Text.RegularExpressions.Match m = test.Match("test");
            }
            catch (Exception)
            {
                MessageBox.Show(Language.GetString("Setting", "INVALID_FILTER_STRING"), "Frother");
                this.txAddText.Focus();
                return;
            }

            // The row is added only after the combined pattern compiled, and the box is then
            // emptied for the next entry.
            this.lsFilter.Items.Add(txAddText.Text);
            
            txAddText.Text = "";
        }

        /// <summary>
        /// Removes the selected filter row; with nothing selected it does nothing.
        /// </summary>
        private void btDelFilter_Click(object sender, EventArgs e)
        {
            int index = this.lsFilter.SelectedIndex;
            if (index != -1)
            {
                lsFilter.Items.RemoveAt(index);
            }
        }

        private void btSelectBrowser_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Checking the tweet box also checks the hide button box; unchecking it changes nothing
        /// else.
        /// </summary>
        private void ckVisibleTweetBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkupdating)
            {
                return;
            }
            checkupdating = true;
            if (ckVisibleTweetBox.Checked)
            {
                ckHideButton.Checked = true;
            }
            checkupdating = false;
        }

        /// <summary>
        /// Unchecking the hide button box also unchecks the tweet box; with
        /// ckVisibleTweetBox_CheckStateChanged this keeps a checked tweet box from standing next to
        /// an unchecked hide button box.
        /// </summary>
        private void ckHideButton_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkupdating)
            {
                return;
            }
            checkupdating = true;
            if (!ckHideButton.Checked)
            {
                ckVisibleTweetBox.Checked = false;
            }
            checkupdating = false;
        }

        /// <summary>
        /// Opens the link text in the browser, passing the proxy setting saved in Conf rather than
        /// the current state of the box on the service tab.
        /// </summary>
        private void lbWebSite_Click(object sender, EventArgs e)
        {
            FrotherUI.OpenBrowser(this.lbWebSite.Text, Conf.UsingGoogleMobileProxy);
        }
        
    }
}
