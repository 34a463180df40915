using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Json
{
    /// <summary>
    /// One JSON value. An object keeps its members in Children, an array or the root its elements
    /// in order; a string or number keeps its text in Value.
    /// </summary>
    internal class JsonObject
    {
        private List<JsonObject> _items = new List<JsonObject>();

        public JsonObject(JsonObjectType type)
        {
            Type = type;
            Children = new Dictionary<string, JsonObject>();
        }

        public JsonObjectType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// The text of a string (unescaped) or a number (as written).
        /// </summary>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// The members of an object, by name.
        /// </summary>
        public Dictionary<string, JsonObject> Children
        {
            get;
            private set;
        }

        /// <summary>
        /// The members of an object or the elements of an array or the root, in order.
        /// </summary>
        public IEnumerable<JsonObject> Values
        {
            get
            {
                return Type == JsonObjectType.Object ? (IEnumerable<JsonObject>)Children.Values : _items;
            }
        }

        /// <summary>
        /// A member that is not there gives null.
        /// </summary>
        public JsonObject this[string name]
        {
            get
            {
                JsonObject result;
                Children.TryGetValue(name, out result);
                return result;
            }
        }

        public JsonObject this[int index]
        {
            get
            {
                return _items[index];
            }
        }

        public bool IsDefined(string name)
        {
            return Children.ContainsKey(name);
        }

        internal void AddItem(JsonObject item)
        {
            _items.Add(item);
        }

        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            Serialize(sb);
            return sb.ToString();
        }

        private void Serialize(StringBuilder sb)
        {
            switch (Type)
            {
                case JsonObjectType.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (KeyValuePair<string, JsonObject> pair in Children)
                    {
                        if (!first)
                            sb.Append(',');
                        first = false;
                        Quote(sb, pair.Key);
                        sb.Append(':');
                        pair.Value.Serialize(sb);
                    }
                    sb.Append('}');
                    break;
                case JsonObjectType.Array:
                case JsonObjectType.Root:
                    sb.Append('[');
                    for (int i = 0; i < _items.Count; i++)
                    {
                        if (i > 0)
                            sb.Append(',');
                        _items[i].Serialize(sb);
                    }
                    sb.Append(']');
                    break;
                case JsonObjectType.String:
                    Quote(sb, Value);
                    break;
                case JsonObjectType.Number:
                    sb.Append(Value);
                    break;
                case JsonObjectType.True:
                    sb.Append("true");
                    break;
                case JsonObjectType.False:
                    sb.Append("false");
                    break;
                default:
                    sb.Append("null");
                    break;
            }
        }

        private static void Quote(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20 || c > 0x7e)
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static explicit operator string(JsonObject json)
        {
            if (json == null)
                return null;
            switch (json.Type)
            {
                case JsonObjectType.True:
                    return "true";
                case JsonObjectType.False:
                    return "false";
                case JsonObjectType.String:
                case JsonObjectType.Number:
                    return json.Value;
                default:
                    return null;
            }
        }

        public static explicit operator int(JsonObject json)
        {
            return int.Parse((string)json, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
