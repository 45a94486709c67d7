/*
 * One area as stored in the metadata: id, type, range and serialized attributes, and the order of
 * such entries by start position.
 */
using System.Collections;

namespace TalleRia.InterActive.Editor.TextInterface
{
	public struct AreaData
	{
		public int id;
		public AreaType type;
		public int from;
		public int to;
		/// <summary>written by SmIaTextDocumentBase.AttributesToString</summary>
		public string attributes;
	}

	/// <summary>
	/// Orders AreaData by start, then by end position.
	/// </summary>
	public class AreaDataCompareClass : IComparer
	{
		public int Compare(object x, object y)
		{
			AreaData a = (AreaData)x;
			AreaData b = (AreaData)y;
			return a.from != b.from ? a.from.CompareTo(b.from) : a.to.CompareTo(b.to);
		}
	}
}
