/*
 * Holds one user's profile, mostly as strings, with count fields defaulting to "0" and ids to -1.
 * It also caches the user's icon as a PNG named after the numeric Id in Conf.DataFolder.
 * LoadIconImage and SaveIconImage build the same file name, so an icon saved once is found on a
 * later load.
 */
namespace dive {
	using System;
	using System.IO;

	using System.Drawing;
	using System.Drawing.Imaging;

	/// <summary>
	/// Twitter User class
	/// </summary>
	public class TwitterUser {
		/// <summary>
		/// ユーザーID
		/// </summary>
		public long Id = -1;
		/// <summary>
		/// 表示名
		/// </summary>
		public string Name = "";
		/// <summary>
		/// ユーザー名
		/// </summary>
		public string ScreenName = "";

		public string Location = "";
		public string Description = "";
		public string ProfileImageUrl = "";
		public string Url = "";
		public string Protected = "";
		public string FollowersCount = "0";
		public string FriendsCount = "0";
		public string CreatedAt = "";
		public string FavouritesCount = "0";
		public string ListedCount = "0";
		public string UtcOffset = "";
		public string TimeZone = "";
		public string StatusesCount = "0";
		public string Notifications = "";
		public string Following = "";

		/// <summary>
		/// POSTした最終のStatusId
		/// </summary>
		public long StatusId = -1;

		public bool Updated = true;

		/// <summary>
		/// 最新のTwitterStatus
		/// </summary>
		public TwitterStatus Status;

		/// <summary>
		/// アイコン画像
		/// </summary>
		public Image ScreenImage;

		public DateTime ImageTimestamp;

		public void LoadIconImage()
		{
			// Skipped entirely when the theme's IconSize is 0. A missing or undecodable file
			// leaves ScreenImage and ImageTimestamp as they were. Example: Id 12345 reads
			// 12345.png in DataFolder.
			if (Conf.CurrentTheme.IconSize != 0) {
				string imageFile = Path.Combine(Conf.DataFolder, this.Id + ".png");
				if (File.Exists(imageFile)) {
					try {
						// GDI+ needs the stream of a bitmap read from one for the bitmap's life, so
						// a copy is kept and the file is closed, also when it doesn't decode.
						using (Stream strm = File.OpenRead(imageFile))
						using (Bitmap loaded = new Bitmap(strm))
							ScreenImage = new Bitmap(loaded);
						// Taken only after the image decoded, so the timestamp belongs to the icon
						// just loaded.
						ImageTimestamp = System.IO.File.GetLastWriteTime(imageFile);
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// ScreenImage must be set; this writes regardless of IconSize and overwrites any earlier
		/// file of the same name.
		/// </summary>
		public void SaveIconImage()
		{
			string imageFile = Path.Combine(Conf.DataFolder, string.Format("{0}.png", Id));
			ScreenImage.Save(imageFile, ImageFormat.Png);
		}
	}
}
