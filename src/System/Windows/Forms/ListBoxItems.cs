/*
 * Wraps a list of objects for a ListBoxTouch; Add, Clear, Insert, Remove and RemoveAt each tell
 * the parent to recount its scroll bar when Parent is set, while the indexer setter does not.
 */
using System;
using System.Collections.Generic;

namespace System.Windows.Forms
{
    internal class ListBoxItems
    {
        private List<object> _objects;
        
        /// <summary>
        /// ListBoxTouch's constructor sets this; while it is null, changes refresh nothing.
        /// </summary>
        private ListBoxTouch _parent;

        public ListBoxTouch Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ListBoxItems()
        {
            _objects = new List<object>();
        }

        /// <summary>
        /// Out-of-range reads give null and out-of-range writes are ignored, whereas Insert and
        /// RemoveAt pass bad indexes on to List&lt;T&gt;, which throws.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (0 <= index && index < _objects.Count)
                    return _objects[index];

                return null;
            }
            set
            {
                if (0 <= index && index < _objects.Count)
                    _objects[index] = value;
            }
        }

        public void Add(object item)
        {
            _objects.Add(item);

            if (_parent != null)
                _parent.UpdateScrollBar();
        }

        public void Clear()
        {
            _objects.Clear();

            if (_parent != null)
                _parent.UpdateScrollBar();
        }

        public Int32 Count
        {
            get { return this._objects.Count; }
        }

        public void Insert(int index, object item)
        {
            this._objects.Insert(index, item);

            if (_parent != null)
                _parent.UpdateScrollBar();
        }

        public void Remove(object item)
        {
            // An item that isn't in the list leaves it unchanged, but the scroll bar is still
            // updated.
            this._objects.Remove(item);

            if (_parent != null)
                _parent.UpdateScrollBar();
        }

        public void RemoveAt(int index)
        {
            _objects.RemoveAt(index);

            if (_parent != null)
                _parent.UpdateScrollBar();
        }
    }
}
