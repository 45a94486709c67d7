/*
 * Results of splitting areas and of deleting a selection.
 */
using TalleRia.InterActive.Editor.TextInterface;

namespace TalleRia.InterActive.Internal
{
	public class SmIaSplitInfo : ISplitInfo
	{
		private readonly int areaId;
		private readonly int[] areaIds;
		private readonly int[] lengths;

		public SmIaSplitInfo(int areaId, int[] areaIds, int[] lengths)
		{
			this.areaId = areaId;
			this.areaIds = areaIds;
			this.lengths = lengths;
		}

		public int AreaId { get { return areaId; } }
		public int[] AreaIds { get { return areaIds; } }
		public int[] Lengths { get { return lengths; } }
	}

	/// <summary>
	/// What a deletion took from one area, with offsets relative to the area's start.
	/// </summary>
	public class SmIaAreaDeletionInfo
	{
		public int AreaId;
		public int DeletedFrom;
		public int DeletedTo;
		public string RawText;
	}

	public class SmIaDeletionInfo : IDeletionInfo
	{
		private readonly SmIaAreaDeletionInfo[] areaDeletionInfos;

		public SmIaDeletionInfo(SmIaAreaDeletionInfo[] areaDeletionInfos)
		{
			this.areaDeletionInfos = areaDeletionInfos;
		}

		public SmIaAreaDeletionInfo[] AreaDeletionInfos { get { return areaDeletionInfos; } }
	}
}
