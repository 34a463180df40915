/*
 * Plain data holders for one status and for three kinds of entities attached to it; nothing here
 * computes or validates. The status links its user, recipient and reposted status as objects
 * beside separate numeric ids. Ids start at -1 and strings at empty, so unset values can be told
 * apart from parsed ones. Each entity class wraps its fields in trivial properties: two int bounds
 * plus one or more strings, with no rule tying Start to End.
 */
namespace dive {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Twitter User Status class
	/// </summary>
	public class TwitterStatus {
		/// <summary>
		/// Status Id
		/// </summary>
		public long Id = -1;

		/// <summary>
		/// post date
		/// </summary>
		public DateTime CreateAt;

		/// <summary>
		/// Tweet string
		/// </summary>
		public string Text = "";

		public string Source = "";
		public string ClientName = "";
		public string ClientUrl = "";

		/// <summary>
		/// Flags and reply ids are kept as strings that default to empty, unlike the long ids,
		/// which use -1.
		/// </summary>
		public string Truncated = "";
		public string Favorited = "";
		public string InReplyToStatusId = "";
		public string InReplyToUserId = "";
		public string InreplyToScreenName = "";
		public string GeoTag = "";

		/// <summary>
		/// Tweet user
		/// </summary>
		public TwitterUser User;
		/// <summary>
		/// Starts at -1 like Id; nothing here keeps it equal to User.Id, and User may stay null
		/// while this is set.
		/// </summary>
		public long UserId = -1;

		/// <summary>
		/// DireclyTweet user
		/// </summary>
		public TwitterUser Recipient;
		public long RecipientId = -1;

		/// <summary>
		/// ReTweet
		/// </summary>
		public TwitterStatus ReTweeted;

		public string Footer = "";

		/// <summary>
		/// The three entity maps stay null until assigned, so readers must check for null before
		/// use; each is keyed by a string.
		/// </summary>
		public Dictionary<string, EntitiesUserMention> EntitiesUserMentions;
		public Dictionary<string, EntitiesUrl> EntitiesUrls;
		public Dictionary<string, EntitiesHashTag> EntitiesHashTags;
	}

	public class EntitiesUserMention {
		private int _start;
		private int _end;
		private string _id;
		private string _screenName;
		private string _name;

		public int Start
		{
			get {
				return _start;
			}
			set {
				_start = value;
			}
		}
		public int End
		{
			get {
				return _end;
			}
			set {
				_end = value;
			}
		}
		public string Id
		{
			get {
				return _id;
			}
			set {
				_id = value;
			}
		}
		public string ScreenName
		{
			get {
				return _screenName;
			}
			set {
				_screenName = value;
			}
		}
		public string Name
		{
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}
	}

	public class EntitiesUrl {
		private int _start;
		private int _end;
		private string _url;
		private string _expandedUrl;

		public int Start
		{
			get {
				return _start;
			}
			set {
				_start = value;
			}
		}
		public int End
		{
			get {
				return _end;
			}
			set {
				_end = value;
			}
		}
		public string Url
		{
			get {
				return _url;
			}
			set {
				_url = value;
			}
		}
		public string ExpandedUrl
		{
			get {
				return _expandedUrl;
			}
			set {
				_expandedUrl = value;
			}
		}
	}

	public class EntitiesHashTag {
		private int _start;
		private int _end;
		private string _text;

		public int Start
		{
			get {
				return _start;
			}
			set {
				_start = value;
			}
		}
		public int End
		{
			get {
				return _end;
			}
			set {
				_end = value;
			}
		}
		public string Text
		{
			get {
				return _text;
			}
			set {
				_text = value;
			}
		}
	}
}
