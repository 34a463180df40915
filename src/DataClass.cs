/*
 * Plain value structs that carry data for display. SearchResult holds the fields of one search
 * result entry, mostly as strings. TwitterList holds a list's details, with its owner kept both as
 * an id and as a TwitterUser, and its counts kept as strings that ListBoxExRowList parses when
 * drawing.
 */
using System;

namespace dive
{
    public struct SearchResult
    {
        public long status_id;
        public string id;
        public DateTime published;
        public string alternate;
        public string title;
        public string content;
        public string updated;
        public string image;
        public string twitter_geo;
        public string twitter_source;
        public string twitter_lang;
        public string author_name;
        public string screen_name;
        public string author_uri;
        public string footer;
    }

    public struct TwitterList
    {
        public long Id;
        public string Name;
        public string FullName;
        public string Slug;
        public string Description;
        public string SubscriberCount;
        public string MemberCount;
        public string Uri;
        public string Mode;

        /// <summary>
        /// User of the list
        /// </summary>
        public long UserId;
        public TwitterUser User;
    }
}
