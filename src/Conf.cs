/*
 * Keeps the program's settings and bookmarks as static state, filled once by the static
 * constructor. That constructor fixes folder paths beside the executable, sets defaults, lets Load
 * overwrite them from the config XML, then loads the theme and bookmarks and picks a language
 * file. Load and Save mirror each other element by element, so a name changed in one must change
 * in the other. Account passwords stay in their stored encrypted form through both; EncryptString
 * and DecryptString convert between that form and plain text, with ResizeBytesArray building their
 * key and IV. AddBookmark and SaveBookmark rewrite the whole bookmark file on each change.
 */
namespace dive
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using System.IO;

	using System.Xml;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using System.Reflection;
	using System.Security.Cryptography;

	public static class Conf
	{
		private const string _confName = "frother.xml";
		private const string _bookmarkName = "bookmark.xml";

		/// <summary>
		/// Set once in the static constructor and never changed; Load, Save, LoadBookmark and
		/// SaveBookmark all work on these fixed paths.
		/// </summary>
		private static string _appFolder;
		private static string _confFile;
		private static string _bookmarkFile;

		public static string UserFolder
		{
			get;
			private set;
		}

		public static string UserInfoFolder
		{
			get;
			private set;
		}

		public static string DataFolder
		{
			get;
			private set;
		}

		public static string LangFolder
		{
			get;
			private set;
		}

		public static FrotherTheme CurrentTheme
		{
			get;
			set;
		}

		public static int HomeTimeLineCount
		{
			get;
			set;
		}

		public static int TimeFormat
		{
			get;
			set;
		}

		public static bool RepliesAll
		{
			get;
			set;
		}

		public static int IconImageRemainingMinutes
		{
			get;
			private set;
		}

		public static int ConnectionTimeoutSec
		{
			get;
			set;
		}

		public static int ConnectionRetryNum
		{
			get;
			set;
		}

		public static bool ReverseView
		{
			get;
			set;
		}

		public static int PhotoService
		{
			get;
			set;
		}

		public static int ShortenService
		{
			get;
			set;
		}

		public static bool UsingGoogleMobileProxy
		{
			get;
			set;
		}

		public static bool GetTLAtWakeup
		{
			get;
			set;
		}

		public static bool UseMobileGoogleMaps
		{
			get;
			set;
		}

		public static string BrowserExe
		{
			get;
			set;
		}

		public static string SearchLang
		{
			get;
			set;
		}

		public static bool TweetFiltering
		{
			get;
			set;
		}

		/// <summary>
		/// Holds only non-empty patterns that each compiled on their own when read; FilterRegex is
		/// built from them at the end of Load.
		/// </summary>
		public static IList<string> FilterString
		{
			get;
			private set;
		}

		public static Regex FilterRegex
		{
			get;
			set;
		}

		/// <summary>
		/// Keyed by the screen name that Load reads from ScreenName or from a UserId outside any
		/// Account element.
		/// </summary>
		public static Dictionary<string, Account> Accounts
		{
			get;
			private set;
		}

		public static IList<string> MenuItems
		{
			get;
			private set;
		}

		public static string SelectedUser
		{
			get;
			set;
		}

		public static string DefaultUser
		{
			get;
			set;
		}

		public static IList<Bookmark> Bookmarks
		{
			get;
			private set;
		}

		public static string DeviceCulture
		{
			get;
			set;
		}

		public static string SelectCulture
		{
			get;
			set;
		}

		public static bool ProxyEnabled
		{
			get;
			set;
		}

		public static string ProxyAddress
		{
			get;
			set;
		}

		public static string RTFormat
		{
			get;
			set;
		}

		public static bool HideHomebar
		{
			get;
			set;
		}

		public static bool VisibleTweetBox
		{
			get;
			set;
		}

		public static bool HomeTimelineWithMentions
		{
			get;
			set;
		}

		public static string Tags
		{
			get;
			set;
		}

		public static int AutoUpdateTime
		{
			get;
			set;
		}

		public static bool ExtRetryProcessForMobile
		{
			get;
			set;
		}

		static Conf()
		{
			// Every path derives from the folder of the running assembly; UserFolder equals it, so
			// the config, bookmarks, data and userinfo all sit beside the executable.
			_appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			UserFolder = _appFolder;

			_confFile = Path.Combine(UserFolder, _confName);
			_bookmarkFile = Path.Combine(UserFolder, _bookmarkName);
			UserInfoFolder = Path.Combine(UserFolder, "userinfo");
			DataFolder = Path.Combine(UserFolder, "data");
			LangFolder = Path.Combine(_appFolder, "lang");

			// Both folders are created up front, so code that writes under them needs no existence
			// check.
			if (!Directory.Exists(DataFolder))
				Directory.CreateDirectory(DataFolder);
			if (!Directory.Exists(UserInfoFolder))
				Directory.CreateDirectory(UserInfoFolder);

			// Example: with UI culture ja-JP, a Frother.ja-JP.txt in LangFolder makes ja-JP the
			// initial choice, otherwise en-US; Load may then replace it with the saved
			// SelectCulture.
			DeviceCulture = CultureInfo.CurrentUICulture.ToString();
			string path = Path.Combine(LangFolder, string.Format("Frother.{0}.txt", DeviceCulture));
			if (File.Exists(path))
				SelectCulture = DeviceCulture;
			else
				SelectCulture = "en-US";

			// These defaults must be set before Load, which only overwrites settings whose
			// elements appear in the file; a missing or unparsable element keeps the value set
			// here.
			CurrentTheme = new FrotherTheme();
			IconImageRemainingMinutes = 2880;
			HomeTimeLineCount = 20;
			TimeFormat = 0;
			PhotoService = 0;
			ReverseView = false;
			GetTLAtWakeup = false;
			ConnectionTimeoutSec = 30;
			ConnectionRetryNum = 0;
			HomeTimelineWithMentions = true;
			AutoUpdateTime = -1;
			UseMobileGoogleMaps = false;
			MenuItems = new List<string>();
			Bookmarks = new List<Bookmark>();
			Accounts = new Dictionary<string, Account>();

			// 検索の言語指定
			SearchLang = "";
			// フィルタ
			TweetFiltering = false;
			FilterString = new List<string>();
			RTFormat = " RT @{0}: {1}";
			Tags = "";

			Load();

			// The Default theme needs no loading; any other name comes from Load, so this must run
			// after it.
			if (CurrentTheme.Name != "Default")
				CurrentTheme.LoadTheme(UserInfoFolder);

			LoadBookmark();

			// The default menu is added only after Load, because Load appends saved MenuItem
			// entries; adding these earlier would stack them on top of the saved ones.
			if (MenuItems.Count == 0) {
				MenuItems.Add("NewTL");
				MenuItems.Add("Whats");
				MenuItems.Add("-");
				MenuItems.Add("Home");
				MenuItems.Add("Mentions");
				MenuItems.Add("Favorites");
				MenuItems.Add("Lists");
				MenuItems.Add("Search");
				MenuItems.Add("Another");
				MenuItems.Add("-");
				MenuItems.Add("Bookmark");
			}


			// Fallback chain: the selected culture's file, else the device culture's file when
			// that differs, else en-US. Example: SelectCulture fr-FR with no file and device
			// culture de-DE with a file loads Frother.de-DE.txt.
			path = Path.Combine(LangFolder, string.Format("Frother.{0}.txt", SelectCulture));
			if (!File.Exists(path)) {
				if (SelectCulture != DeviceCulture) {
					path = Path.Combine(LangFolder, string.Format("Frother.{0}.txt", DeviceCulture));
					if (!File.Exists(path))
						path = Path.Combine(LangFolder, "Frother.en-US.txt");
				} else
					path = Path.Combine(LangFolder, "Frother.en-US.txt");
			}
			Language.Load(path);
		}

		/// <summary>設定を読む</summary>
		public static void Load()
		{
			// Reads the file as a flat stream of nodes, each element's LocalName picking a
			// setting, so nesting is ignored except for Account, whose start and end tags bracket
			// one account's fields. With no file, Save writes the current defaults instead.
			if (File.Exists(_confFile)) {
				XmlTextReader xmlr = new XmlTextReader(_confFile);
				xmlr.XmlResolver = null;

				// ac gathers the current account's fields and OldUserId the key it will be stored
				// under. Only this first instance has id -1; new Account() starts at 0.
				Account ac = new Account();
				ac.id = -1;
				string OldUserId = "";

				// A truncated or malformed file ends the reading; what was read before it stays.
				try {
				while (xmlr.Read()) {
					// An exception from one element skips just that node, and the setting keeps
					// its earlier value. Causes include a bad number or bool, an invalid filter
					// pattern or a duplicate key.
					try {
						switch (xmlr.LocalName) {
							case "Account":
								// A closing Account tag stores the account under its screen name,
								// with a later duplicate replacing the earlier one; an account
								// closed without a screen name is dropped.
								if (xmlr.NodeType == XmlNodeType.EndElement) {
									if (!string.IsNullOrEmpty(OldUserId)) {
										if (Accounts.ContainsKey(OldUserId) == true)
											Accounts[OldUserId] = ac;
										else
											Accounts.Add(OldUserId, ac);
									}
									ac = new Account();
									OldUserId = "";
								} else {
									// The id -1 test can only hold at the first opening tag:
									// fields keyed by a UserId read before any Account element are
									// stored as their own account first. After any closing tag
									// ac.id is 0, so a fresh Account is always started.
									if (ac.id == -1) {
										if (!string.IsNullOrEmpty(OldUserId)) {
											Accounts.Add(OldUserId, ac);
											ac = new Account();
										}
									} else
										ac = new Account();
								}
								break;
							// Sets both the default and the selected user.
							case "DefaultUser":
								DefaultUser = xmlr.ReadString();
								SelectedUser = DefaultUser;
								break;
							// A UserId outside any Account element keys the pending account and
							// makes it both the default and the selected user.
							case "UserId":	// ScreenName
								OldUserId = xmlr.ReadString();
								SelectedUser = OldUserId;
								DefaultUser = OldUserId;
								ac.screen_name = OldUserId;
								ac.utc_offset = 32400; //9h = 32400sec
								break;
							case "Id":	// UserId
								ac.id = long.Parse(xmlr.ReadString());
								break;
							case "Name":
								ac.name = xmlr.ReadString();
								break;
							case "ScreenName":
								// The screen name becomes the dictionary key. Name falls back to
								// it only when empty or not yet read, and Save writes Name first,
								// so an empty saved Name loads as the screen name.
								OldUserId = xmlr.ReadString();
								ac.screen_name = OldUserId;
								if (string.IsNullOrEmpty(ac.name))
									ac.name = OldUserId;
								break;
							case "UtcOffset":
								ac.utc_offset = int.Parse(xmlr.ReadString());
								break;

							// Passwd and Password both fill password_, keeping the stored
							// encrypted text as it is; it is decrypted only when Account.password
							// is read.
							case "Passwd":
								ac.password_ = xmlr.ReadString();
								break;
							case "Password":
								ac.password_ = xmlr.ReadString();
								break;
							case "Oauth":
								// bool.Parse ignores case, so it accepts the True and False that
								// Save writes through bool.ToString().
								ac.oauth = bool.Parse(xmlr.ReadString());
								break;
							case "OauthAccessToken":
								ac.access_token = xmlr.ReadString();
								break;
							case "OauthAccessTokenSecret":
								ac.access_token_secret = xmlr.ReadString();
								break;
							case "AddSignature":
								ac.add_signature = bool.Parse(xmlr.ReadString());
								break;
							case "PostSignature":
								ac.signature = xmlr.ReadString();
								break;
							case "Theme":
								CurrentTheme.Name = xmlr.ReadString();
								break;
							case "HomeTimeLineCount":
								HomeTimeLineCount = int.Parse(xmlr.ReadString());
								break;
							case "RepliesAll":
								RepliesAll = bool.Parse(xmlr.ReadString());
								break;
							case "TimeFormat":
								TimeFormat = int.Parse(xmlr.ReadString());
								break;
							case "ConnectionTimeoutSec":
								ConnectionTimeoutSec = int.Parse(xmlr.ReadString());
								break;
							case "ConnectionRetryNum":
								ConnectionRetryNum = int.Parse(xmlr.ReadString());
								break;
							case "GetTlAtWakeup":
								GetTLAtWakeup = bool.Parse(xmlr.ReadString());
								break;
							case "WebBrowser":
								BrowserExe = xmlr.ReadString();
								break;
							case "UseMobileGoogleMaps":
								UseMobileGoogleMaps = bool.Parse(xmlr.ReadString());
								break;
							case "MenuItem":
								MenuItems.Add(xmlr.ReadString());
								break;
							case "SearchLang":
								SearchLang = xmlr.ReadString();
								break;
							case "TweetFiltering":
								TweetFiltering = bool.Parse(xmlr.ReadString());
								break;
							case "FilterString":
								string f = xmlr.ReadString();
								if (!string.IsNullOrEmpty(f)) {
									// A filter that isn't a valid pattern throws here and is skipped.
									new Regex(f);
									FilterString.Add(f);
								}
								break;
							case "PhotoService":
								try {
									PhotoService = int.Parse(xmlr.ReadString());
								} catch {
								}
								break;
							case "ShortenService":
								ShortenService = int.Parse(xmlr.ReadString());
								break;
							case "ViaGoogleMobileProxy":
								try {
									UsingGoogleMobileProxy = bool.Parse(xmlr.ReadString());
								} catch {
								}
								break;
							case "SelectCulture":
								SelectCulture = xmlr.ReadString();
								break;
							case "ProxyEnabled":
								// Cleared first, so an unparsable value leaves the proxy off
								// rather than at a value set earlier.
								ProxyEnabled = false;
								ProxyEnabled = bool.Parse(xmlr.ReadString());
								break;
							case "ProxyAddress":
								ProxyAddress = xmlr.ReadString();
								break;
							case "RTFormat":
								RTFormat = xmlr.ReadString();
								break;
							case "HideHomebar":
								HideHomebar = bool.Parse(xmlr.ReadString());
								break;
							case "VisibleTweetBox":
								VisibleTweetBox = bool.Parse(xmlr.ReadString());
								break;
							case "HomeTimelineWithMentions":
								HomeTimelineWithMentions = bool.Parse(xmlr.ReadString());
								break;
							case "AutoUpdateTime":
								AutoUpdateTime = int.Parse(xmlr.ReadString());
								break;
							case "TimelineReverseView":
								ReverseView = bool.Parse(xmlr.ReadString());
								break;
							case "Tags":
								Tags = xmlr.ReadString();
								break;
							case "ExtRetryProcessForMobile":
								ExtRetryProcessForMobile = bool.Parse(xmlr.ReadString());
								break;
						}
					} catch {
						continue;
					}
				}
				} catch (XmlException) {
				}

				xmlr.Close();

				// 複数アカウントの読み込みに失敗した場合のため
				if (Accounts.Count == 0 && !string.IsNullOrEmpty(SelectedUser))
					Accounts.Add(SelectedUser, ac);

				// Example: filters foo and ba+r give the single pattern foo|ba+r. The cast holds
				// because FilterString is only ever the List created in the static constructor.
				FilterRegex = new Regex(string.Join("|", (FilterString as List<string>).ToArray()));
			} else
				Save();
		}

		/// <summary>設定を保存</summary>
		public static void Save()
		{
			// Rewrites the whole file from the current static state; new UTF8Encoding() writes
			// UTF-8 without a byte order mark.
			XmlTextWriter xmlw = new XmlTextWriter(_confFile, new UTF8Encoding());
			xmlw.Formatting = Formatting.Indented;
			xmlw.Indentation = 4;

			xmlw.WriteStartElement("FrotherConfig");

			// Load keys each account by its ScreenName element, not by this dictionary key.
			// password_ writes the stored encrypted text unchanged, so a load and save round trip
			// keeps it byte for byte.
			foreach (string key in Accounts.Keys) {
				xmlw.WriteStartElement("Account");
				xmlw.WriteElementString("Id", Accounts[key].id.ToString());
				xmlw.WriteElementString("Name", Accounts[key].name);
				xmlw.WriteElementString("ScreenName", Accounts[key].screen_name);
				xmlw.WriteElementString("UtcOffset", Accounts[key].utc_offset.ToString());

				// アクセストークン利用の場合はパスワードを保存しない
				if (!Accounts[key].oauth)
					xmlw.WriteElementString("Password", Accounts[key].password_);

				xmlw.WriteElementString("Oauth", Accounts[key].oauth.ToString()); // 旧バージョン互換用
				xmlw.WriteElementString("OauthAccessToken", Accounts[key].access_token);
				xmlw.WriteElementString("OauthAccessTokenSecret", Accounts[key].access_token_secret);
				xmlw.WriteElementString("AddSignature", Accounts[key].add_signature.ToString());
				xmlw.WriteElementString("PostSignature", Accounts[key].signature);

				xmlw.WriteEndElement();
			}

			xmlw.WriteElementString("DefaultUser", DefaultUser);
			xmlw.WriteElementString("Theme", CurrentTheme.Name);
			xmlw.WriteElementString("HomeTimeLineCount", HomeTimeLineCount.ToString());
			xmlw.WriteElementString("TimeFormat", TimeFormat.ToString());
			// One MenuItem element per entry, in list order; Load appends them back in the same
			// order.
			for (int i = 0; i < MenuItems.Count; i++)
				xmlw.WriteElementString("MenuItem", MenuItems[i]);
			xmlw.WriteElementString("ConnectionTimeoutSec", ConnectionTimeoutSec.ToString());
			xmlw.WriteElementString("ConnectionRetryNum", ConnectionRetryNum.ToString());
			// The element name GetTlAtWakeup differs in case from the property but matches Load's
			// case label, and the two must stay in step.
			xmlw.WriteElementString("GetTlAtWakeup", GetTLAtWakeup.ToString());
			xmlw.WriteElementString("RepliesAll", RepliesAll.ToString());
			xmlw.WriteElementString("WebBrowser", BrowserExe);
			xmlw.WriteElementString("UseMobileGoogleMaps", UseMobileGoogleMaps.ToString());
			xmlw.WriteElementString("SearchLang", SearchLang);
			xmlw.WriteElementString("TweetFiltering", TweetFiltering.ToString());
			foreach (string f in FilterString) {
				xmlw.WriteElementString("FilterString", f);
			}
			xmlw.WriteElementString("PhotoService", PhotoService.ToString());
			xmlw.WriteElementString("ShortenService", ShortenService.ToString());
			xmlw.WriteElementString("ViaGoogleMobileProxy", UsingGoogleMobileProxy.ToString());
			xmlw.WriteElementString("SelectCulture", SelectCulture);
			xmlw.WriteElementString("ProxyEnabled", ProxyEnabled.ToString());
			xmlw.WriteElementString("ProxyAddress", ProxyAddress);
			xmlw.WriteElementString("TimelineReverseView", ReverseView.ToString());
			xmlw.WriteElementString("RTFormat", RTFormat);
			xmlw.WriteElementString("HideHomebar", HideHomebar.ToString());
			xmlw.WriteElementString("VisibleTweetBox", VisibleTweetBox.ToString());
			xmlw.WriteElementString("HomeTimelineWithMentions", HomeTimelineWithMentions.ToString());
			xmlw.WriteElementString("AutoUpdateTime", AutoUpdateTime.ToString());
			xmlw.WriteElementString("Tags", Tags);
			xmlw.WriteElementString("ExtRetryProcessForMobile", ExtRetryProcessForMobile.ToString());
			// Load has no case for LastUpdate, so it is written but never read back.
			xmlw.WriteElementString("LastUpdate", string.Format("{0} {1}", DateTime.Today.ToShortDateString(), DateTime.Now.ToShortTimeString()));
			xmlw.WriteEndElement();
			xmlw.Close();
		}




		/// <summary>
		/// Encrypts the UTF-8 bytes of str with DES and returns the ciphertext as Base64. Key and
		/// IV are both the UTF-8 bytes of key fitted by ResizeBytesArray to the provider's sizes,
		/// so DecryptString with the same key string reverses it.
		/// </summary>
		public static string EncryptString(string str, string key)
		{
			byte[] TextByteArray = Encoding.UTF8.GetBytes(str);

			DESCryptoServiceProvider cryptProv = new DESCryptoServiceProvider();
			// パスワードからキーと初期化ベクタ取得
			// DESの場合、キーは64bit, 初期化ベクタは64bit
			byte[] keys = Encoding.UTF8.GetBytes(key);
			cryptProv.Key = ResizeBytesArray(keys, cryptProv.Key.Length);
			cryptProv.IV = ResizeBytesArray(keys, cryptProv.IV.Length);

			MemoryStream msTextFile = new MemoryStream();
			ICryptoTransform ct = cryptProv.CreateEncryptor();
			CryptoStream crpto = new CryptoStream(msTextFile, ct, CryptoStreamMode.Write);

			crpto.Write(TextByteArray, 0, TextByteArray.Length);
			// FlushFinalBlock writes the last padded block into the MemoryStream; ToArray must
			// come after it, or that block would be missing.
			crpto.FlushFinalBlock();

			byte[] bytEncrypted = msTextFile.ToArray();

			crpto.Close();
			msTextFile.Close();

			return Convert.ToBase64String(bytEncrypted);
		}

		/// <summary>
		/// Reverses EncryptString by deriving key and IV the same way. Any failure, such as input
		/// that isn't Base64 or padding that doesn't match, returns str unchanged. Example: hello
		/// has 5 characters, not a multiple of 4, so FromBase64String throws and hello comes back
		/// as it is.
		/// </summary>
		public static string DecryptString(string str, string key)
		{
			string DecryptedStr = "";
			try {
				DESCryptoServiceProvider cryptProv = new DESCryptoServiceProvider();
				// パスワードからキーと初期化ベクタ取得
				// DESの場合、キーは64bit, 初期化ベクタは64bit
				byte[] keys = Encoding.UTF8.GetBytes(key);
				cryptProv.Key = ResizeBytesArray(keys, cryptProv.Key.Length);
				cryptProv.IV = ResizeBytesArray(keys, cryptProv.IV.Length);

				byte[] TextByteArray = Convert.FromBase64String(str);
				MemoryStream msTextFile = new MemoryStream(TextByteArray);
				ICryptoTransform ct = cryptProv.CreateDecryptor();
				CryptoStream crpto = new CryptoStream(msTextFile, ct, CryptoStreamMode.Read);
				StreamReader srCrpto = new StreamReader(crpto, Encoding.UTF8);
				DecryptedStr = srCrpto.ReadToEnd();
				srCrpto.Close();
				crpto.Close();
				msTextFile.Close();
			} catch {
				DecryptedStr = str;
			}
			return DecryptedStr;
		}

		/// <summary>
		/// Returns exactly newSize bytes. Shorter input is copied and zero-padded, and longer input
		/// is folded by XORing byte i into slot i mod newSize. Example with newSize 8 and 10 bytes:
		/// bytes 0 to 7 land in place, byte 8 is XORed into slot 0 and byte 9 into slot 1.
		/// </summary>
		private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
		{
			byte[] newBytes = new byte[newSize];

			if (bytes.Length <= newSize) {
				for (int i = 0; i < bytes.Length; i++)
					newBytes[i] = bytes[i];
			} else {
				int j = 0;
				for (int i = 0; i < bytes.Length; i++) {
					newBytes[j++] ^= bytes[i];
					if (j >= newBytes.Length)
						j = 0;
				}
			}

			return newBytes;
		}


		/// <summary>
		/// Saves at once, rewriting the whole bookmark file with the new entry at the end.
		/// </summary>
		public static void AddBookmark(Bookmark bookmark)
		{
			Bookmarks.Add(bookmark);
			SaveBookmark();
		}

		/// <summary>
		/// Appends to Bookmarks without clearing it, so each call adds every stored entry again.
		/// Only elements named exactly Bookmark are read; the Bookmarks root and LastUpdate pass
		/// by.
		/// </summary>
		public static void LoadBookmark()
		{
			if (File.Exists(_bookmarkFile)) {
				XmlTextReader xmlr = new XmlTextReader(_bookmarkFile);
				xmlr.XmlResolver = null;

				string bookmarkType;
				string userName = "";
				string statusId = "";

				// As in Load, a truncated or malformed file keeps the bookmarks read before it.
				try {
				while (xmlr.Read()) {
					try {
						if (xmlr.LocalName == "Bookmark") {
							// A missing or unknown Type matches no case below, and a Bookmark on
							// which no setter ran is still added. userName and statusId carry over
							// between elements but are read only for Status, which sets them
							// first.
							bookmarkType = xmlr.GetAttribute("Type");
							if (bookmarkType == "Status") {
								userName = xmlr.GetAttribute("User");
								statusId = xmlr.GetAttribute("Id");
							}

							string value = xmlr.ReadString();

							Bookmark bookmark = new Bookmark();
							switch (bookmarkType) {
								case "User":
									bookmark.SetUser(value);
									break;
								case "List":
									bookmark.SetList(value);
									break;
								case "Status":
									bookmark.SetStatus(userName, statusId, value);
									break;
								case "Search":
									bookmark.SetSearch(value);
									break;
							}

							Bookmarks.Add(bookmark);
						}
					} catch {
					}
				}
				} catch (XmlException) {
				}

				xmlr.Close();
			}
		}

		public static void SaveBookmark()
		{
			// Rewrites the whole file in list order with the attributes LoadBookmark expects; only
			// Status carries User and Id. An entry of any other Type becomes a bare Bookmark
			// element with no Type.
			XmlTextWriter xmlw = new XmlTextWriter(_bookmarkFile, new UTF8Encoding());
			xmlw.Formatting = Formatting.Indented;
			xmlw.Indentation = 4;

			xmlw.WriteStartElement("Bookmarks");

			for (int i = 0; i < Bookmarks.Count; i++) {
				xmlw.WriteStartElement("Bookmark");

				switch (Bookmarks[i].Type) {
					case "User":
						xmlw.WriteAttributeString("Type", "User");
						xmlw.WriteString(Bookmarks[i].Value);
						break;
					case "List":
						xmlw.WriteAttributeString("Type", "List");
						xmlw.WriteString(Bookmarks[i].Value);
						break;
					case "Status":
						xmlw.WriteAttributeString("Type", "Status");
						xmlw.WriteAttributeString("User", Bookmarks[i].User);
						xmlw.WriteAttributeString("Id", Bookmarks[i].Id);
						xmlw.WriteString(Bookmarks[i].Value);
						break;
					case "Search":
						xmlw.WriteAttributeString("Type", "Search");
						xmlw.WriteString(Bookmarks[i].Value);
						break;
				}
				xmlw.WriteEndElement();
			}

			// LoadBookmark reads only Bookmark elements, so this LastUpdate is never read back.
			xmlw.WriteElementString("LastUpdate", DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
			xmlw.WriteEndElement();
			xmlw.Close();
		}
	}
}
