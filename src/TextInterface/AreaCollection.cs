/*
 * Base class of a collection of areas: a list sorted by start position, a table by id and the
 * filter options with which the collection is enumerated. Slaves share the list and the table.
 */
using System.Collections;

namespace TalleRia.InterActive.Editor.TextInterface
{
	public abstract class AreaCollection : IAreaCollection
	{
		/// <summary>
		/// What an enumeration of the collection returns: the area types, whether only areas at the
		/// selection count, whether sorted, the direction from the cursor, whether enclosing areas
		/// are left out, and further options.
		/// </summary>
		public struct AreaFilterOptions
		{
			public AreaType AreaTypes { get; private set; }
			public bool RestrictToSelection { get; private set; }
			public bool Sorted { get; private set; }
			public Direction ExpandDirection { get; private set; }
			public bool ExcludeEnclosingAreas { get; private set; }
			public object FurtherOptions { get; private set; }

			public AreaFilterOptions(AreaType areaTypes, bool restrictToSelection, bool sorted,
				Direction expandDirection, bool excludeEnclosingAreas, object furtherOptions) : this()
			{
				AreaTypes = areaTypes;
				RestrictToSelection = restrictToSelection;
				Sorted = sorted;
				ExpandDirection = expandDirection;
				ExcludeEnclosingAreas = excludeEnclosingAreas;
				FurtherOptions = furtherOptions;
			}

			public AreaFilterOptions(AreaFilterOptions options)
				: this(options.AreaTypes, options.RestrictToSelection, options.Sorted,
					options.ExpandDirection, options.ExcludeEnclosingAreas, options.FurtherOptions)
			{
			}
		}

		protected ArrayList areaList = new ArrayList();
		protected Hashtable areaTable = new Hashtable();
		private AreaFilterOptions filterOptions;

		protected AreaCollection()
		{
			ResetFilterOptions();
		}

		public AreaFilterOptions FilterOptions
		{
			get { return filterOptions; }
			set { filterOptions = value; }
		}

		/// <summary>
		/// Sets the filter to every area type, unrestricted.
		/// </summary>
		public void ResetFilterOptions()
		{
			filterOptions = new AreaFilterOptions(AreaType.All, false, false, Direction.Ignore, false, null);
		}

		/// <summary>the sorted list of all areas, without filter</summary>
		public ArrayList RawAreaArrayList
		{
			get { return areaList; }
		}

		public Area GetArea(int id)
		{
			return (Area)areaTable[id];
		}

		/// <summary>
		/// Inserts an area at the index; -1 puts it where the list stays sorted.
		/// </summary>
		public void Insert(int index, Area area)
		{
			if (index < 0)
			{
				Add(area);
				return;
			}
			areaTable.Add(area.Id, area);
			areaList.Insert(index, area);
		}

		public void Remove(Area area)
		{
			areaTable.Remove(area.Id);
			areaList.Remove(area);
		}

		public abstract AreaCollection GetSlave(AreaFilterOptions options);
		public abstract IEnumerator GetEnumerator();
		public abstract void Add(Area area, bool asParent);
		public abstract void Add(Area area);
	}
}
