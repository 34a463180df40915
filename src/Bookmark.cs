/*
 * A tagged value. Each Set method records a kind (user, list, status or search) with its value,
 * and only the status kind also fills User and Id.
 */
using System;

namespace dive {
    public class Bookmark {
        private string _type;

        public string Type { get { return _type; } private set { _type = value; } }
        public string Value { get; set; }
        public string User { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// A new bookmark has the kind None until a Set method is called, and its other fields stay
        /// null.
        /// </summary>
        public Bookmark() {
            Type = "None";
        }

        public void SetUser(string name) {
            Type = "User";
            Value = name;
        }
        public void SetList(string fullname) {
            Type = "List";
            Value = fullname;
        }
        public void SetStatus(string user, string id, string msg) {
            Type = "Status";

            User = user;
            Id = id;
            Value = msg;
        }
        public void SetSearch(string text) {
            Type = "Search";
            Value = text;
        }
    }
}
