// Stand-in for the maker's TELTATRO.CoreKit (PropertyBag, PropertyPath): only the members this project calls.
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
	public class PropertyPath
	{
		readonly string mPath;

		public PropertyPath(string path)
		{
			mPath = path;
		}

		public override string ToString()
		{
			return mPath;
		}
	}

	/// <summary>
	/// Named values; a name is a path whose parts the delimiter separates.
	/// </summary>
	public class PropertyBag
	{
		readonly char mDelimiter;
		readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

		public PropertyBag(char delimiter)
		{
			mDelimiter = delimiter;
		}

		public object this[string path]
		{
			get { return TryGetProperty(new PropertyPath(path), null); }
			set { mValues[Normalize(path)] = value; }
		}

		public object TryGetProperty(PropertyPath path, object defaultValue)
		{
			object value;
			return mValues.TryGetValue(Normalize(path.ToString()), out value) && value != null ? value : defaultValue;
		}

		string Normalize(string path)
		{
			return path.Trim(mDelimiter);
		}
	}
}
