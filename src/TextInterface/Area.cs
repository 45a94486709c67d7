/*
 * Base class of all areas: an id, a type, a start and end position and string attributes. Setting
 * an attribute notifies the area through OnAttributeChanged. While an area is hidden, the positions
 * of the areas inside it are kept relative to its start, so they can be put back when it is shown.
 */
using System.Collections;

namespace TalleRia.InterActive.Editor.TextInterface
{
	public abstract class Area : IArea
	{
		/// <summary>id given by Initialize</summary>
		protected int areaId;
		private Hashtable attributes = new Hashtable();
		private bool visible = true;
		/// <summary>id of each stored sub area to its start and end offsets from this area's start</summary>
		private Hashtable subAreaPositions = new Hashtable();

		public int Id
		{
			get { return areaId; }
		}

		public abstract AreaType Type { get; }
		public abstract int StartPosition { get; set; }
		public abstract int EndPosition { get; set; }

		/// <summary>
		/// String attribute; null when not set. Setting null removes the attribute.
		/// </summary>
		public string this[string key]
		{
			get { return (string)attributes[key]; }
			set
			{
				if (value == null)
				{
					attributes.Remove(key);
				}
				else
				{
					attributes[key] = value;
				}
				OnAttributeChanged(key, value);
			}
		}

		/// <summary>all attributes of the area, as saved in the metadata</summary>
		public IDictionary Attributes
		{
			get { return attributes; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public bool IsVisible()
		{
			return visible;
		}

		public abstract void OnAttributeChanged(string key, string val);
		public abstract void Initialize(TextDocument doc, int id, object info);
		public abstract void Delete(bool bDeleteText);
		public abstract void Select();
		public abstract void SetCursorToStart();
		public abstract void SetCursorToEnd();
		public abstract void Show(bool showArea);

		/// <summary>
		/// Stores the positions of the areas inside this one relative to its start.
		/// </summary>
		protected void StoreSubAreaPositions(TextDocument doc, bool recursive)
		{
			subAreaPositions.Clear();
			foreach (Area a in doc.GetChildren(this, null, recursive))
			{
				subAreaPositions[a.Id] = new int[] { a.StartPosition - StartPosition, a.EndPosition - StartPosition };
			}
		}

		/// <summary>
		/// Puts the areas stored by StoreSubAreaPositions back at their offsets from this area's
		/// start.
		/// </summary>
		protected void RestoreSubAreaPositions(TextDocument doc, bool recursive)
		{
			foreach (Area a in doc.GetChildren(this, null, recursive))
			{
				int[] offsets = (int[])subAreaPositions[a.Id];
				if (offsets != null)
				{
					a.StartPosition = StartPosition + offsets[0];
					a.EndPosition = StartPosition + offsets[1];
				}
			}
		}

		/// <summary>
		/// Moves the areas that are no sub areas but lie inside this area to its end, keeping their
		/// length, so they follow the shown text again.
		/// </summary>
		protected void RestoreFollowingAreaPositions(TextDocument doc)
		{
			foreach (Area a in doc.GetAreas(AreaType.All, true))
			{
				if (a != this && !subAreaPositions.ContainsKey(a.Id)
					&& a.StartPosition >= StartPosition && a.StartPosition < EndPosition
					&& a.EndPosition <= EndPosition)
				{
					int shift = EndPosition - a.StartPosition;
					a.EndPosition += shift;
					a.StartPosition += shift;
				}
			}
			subAreaPositions.Clear();
		}
	}
}
