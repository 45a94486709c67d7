/*
 * Base of the text documents: the selection store, the children of an area, and the attribute
 * string in which an area's attributes are saved ("key=value;" pairs, with '\' escaping '\', '='
 * and ';').
 */
using System.Collections;
using System.Text;
using TalleRia.InterActive.Editor.TextInterface;

namespace TalleRia.InterActive.Internal
{
	public abstract class SmIaTextDocumentBase
	{
		public abstract void StoreSelection();
		public abstract bool RestoreSelection();
		public abstract ArrayList GetChildren(IArea parent, AreaType[] types, bool recursive);

		public static string AttributesToString(IDictionary dictionary)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry e in dictionary)
			{
				sb.Append(Escape(e.Key.ToString())).Append('=').Append(Escape(e.Value.ToString())).Append(';');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Adds the pairs of an attribute string to the dictionary; false if the string is not one.
		/// </summary>
		public static bool AttributesFromString(string attributes, IDictionary dictionary)
		{
			if (attributes == null)
			{
				return true;
			}
			StringBuilder part = new StringBuilder();
			string key = null;
			for (int i = 0; i < attributes.Length; i++)
			{
				char c = attributes[i];
				if (c == '\\')
				{
					if (++i == attributes.Length)
					{
						return false;
					}
					part.Append(attributes[i]);
				}
				else if (c == '=')
				{
					if (key != null)
					{
						return false;
					}
					key = part.ToString();
					part.Length = 0;
				}
				else if (c == ';')
				{
					if (key == null)
					{
						return false;
					}
					dictionary[key] = part.ToString();
					key = null;
					part.Length = 0;
				}
				else
				{
					part.Append(c);
				}
			}
			return key == null && part.Length == 0;
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("=", "\\=").Replace(";", "\\;");
		}
	}
}
