namespace dive
{
	partial class FormStatus
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		#endregion

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.PictureBox pbImage;
		private System.Windows.Forms.Panel plMain;
		private System.Windows.Forms.Label lbScreenName;
		private System.Windows.Forms.Label lbFullName;
		private System.Windows.Forms.MenuItem mnTwitter;
		private System.Windows.Forms.MenuItem mnRT;
		private System.Windows.Forms.MenuItem mnFavorite;
		private System.Windows.Forms.MenuItem mnSplit1;
		private System.Windows.Forms.MenuItem mnReply;
		private System.Windows.Forms.MenuItem mnDM;
		private System.Windows.Forms.MenuItem mnClose;
		private System.Windows.Forms.MenuItem mnSplit2;
		private System.Windows.Forms.MenuItem mnUserInfo;
		private System.Windows.Forms.MenuItem mnDestroy;
		private System.Windows.Forms.MenuItem mnSplit3;
		private System.Windows.Forms.MenuItem mnAddBookmark;
		private System.Windows.Forms.MenuItem miRetweet;
		private System.Windows.Forms.ContextMenu cmLink;
		private System.Windows.Forms.MenuItem miCopy;
        private System.Windows.Forms.MenuItem mnAddFollow;
        private System.Windows.Forms.MenuItem mnDelFollow;
        private System.Windows.Forms.MenuItem mnAddBookmarkUser;
        private System.Windows.Forms.ListBoxEx lsStatus;
        private System.Windows.Forms.MenuItem miGetIcon;
        private System.Windows.Forms.MenuItem miTweetURLCopyToClipboard;
        private System.Windows.Forms.MenuItem miUndoRetweet;
        private System.Windows.Forms.MenuItem miAddToList;

	}
}
