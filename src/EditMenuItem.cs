/*
 * Stores a key and a name; Swap exchanges both values with another instance in place, so each
 * object keeps its identity while its contents move, and Value returns the name.
 */
using System.Windows.Forms;

namespace dive
{
	internal class EditMenuItem
	{
		private string _key;
		private string _name;

		public EditMenuItem(string key, string name)
		{
			_key = key;
			_name = name;
		}

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public void Swap(EditMenuItem item)
		{
			string tmpkey = item.Key;
			string tmpname = item.Name;

			item.Key = _key;
			item.Name = _name;
			_key = tmpkey;
			_name = tmpname;
		}

		public string Value()
		{
			return _name;
		}
	}
}
