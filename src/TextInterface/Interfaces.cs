/*
 * Interfaces of the text interface: an area with its id, type, range and string attributes, a
 * collection of areas, the typed area kinds, and the results of splits and deletions.
 */
using System.Collections;
using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.TextInterface
{
	public interface IArea
	{
		int Id { get; }
		AreaType Type { get; }
		int StartPosition { get; }
		int EndPosition { get; }
		string this[string key] { get; set; }
	}

	public interface IAreaCollection : IEnumerable
	{
	}

	public interface IAreaSelection
	{
	}

	public interface IDictationArea : IArea
	{
	}

	public interface IAutotextArea : IArea
	{
	}

	public interface IJumpPointArea : IArea
	{
	}

	public interface IJumpPointAreaEx
	{
	}

	public interface IBitmapArea : IArea
	{
	}

	public interface IHybridArea : IArea
	{
	}

	/// <summary>
	/// Result of a split: the split area, the ids of all parts (the split area first) and the
	/// lengths of the parts measured from the split area's start.
	/// </summary>
	public interface ISplitInfo
	{
		int AreaId { get; }
		int[] AreaIds { get; }
		int[] Lengths { get; }
	}

	/// <summary>
	/// Result of deleting a selection: one record for each area that lost text.
	/// </summary>
	public interface IDeletionInfo
	{
		SmIaAreaDeletionInfo[] AreaDeletionInfos { get; }
	}
}
