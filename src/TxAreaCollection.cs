/*
 * Keeps a document's areas in a list ordered by start position, plus a table keyed by area id, and
 * enumerates the areas that pass a filter. Add scans the list for the first area that should
 * follow the new one and inserts it there, and the enumerator relies on that order when it stops
 * early. Each GetEnumerator call builds a TxAreaEnumerator over the list with the collection's
 * filter options. The enumerator keeps an index into the list and tests each area's type flags
 * and, when asked, its position against the text control's current selection. GetSlave returns
 * another collection over the same list and table with its own filter options.
 */
namespace TalleRia.InterActive.Editor.Internal.Tx
{
  using System;
  using System.Collections;
  using TextInterface = TalleRia.InterActive.Editor.TextInterface;

  using Helper = TalleRia.InterActive.Internal.Helper;
  using SmIaErrorLevel = TalleRia.InterActive.Internal.SmIaErrorLevel;

  /// <summary>
  /// Walks areaList from index 0 upward, returning areas whose type passes the filter and,
  /// depending on the options, whose position fits the control's live selection.
  /// </summary>
  internal sealed class TxAreaEnumerator : IEnumerator
  {
    private const string className = "TxAreaEnumerator";
    private ArrayList areaList;
    private TextInterface.AreaCollection.AreaFilterOptions filterOptions;
		private TxArea currentArea;
    /// <summary>
    /// -1 means before the first area; a null currentArea makes the next MoveNext start over from
    /// GetFirst.
    /// </summary>
    private int currentIndex = -1;
    private TxDocument txDocument;


    /// <summary>
    /// A null document or list throws ArgumentNullException; the options are kept for every later
    /// filter test.
    /// </summary>
    public TxAreaEnumerator(TxDocument doc, ArrayList areas,
                                TextInterface.AreaCollection.AreaFilterOptions options)
    {
			using (new TxDocumentLog(className, "TxAreaEnumerator"))
			{
			  if (doc == null) 
			  { 
			    TxDocumentLog.Trace(className, "TxAreaEnumerator", "TxDocument is null", SmIaErrorLevel.Error);
			    throw new System.ArgumentNullException("TxAreaEnumerator: TxDocument is null" ); 
			  }
			  if (areas == null) 
			  { 
			    TxDocumentLog.Trace(className, "TxAreaEnumerator", "areas array is null", SmIaErrorLevel.Error);
			    throw new System.ArgumentNullException("TxAreaEnumerator: areas array is null" ); 
			  }
				if (filterOptions.ExcludeEnclosingAreas)
				{
					TxDocumentLog.Trace(className, "TxAreaEnumerator", "filterOptions.ExcludeEnclosingAreas not implemented", SmIaErrorLevel.Error);
					throw new NotImplementedException("ExcludeEnclosingAreas not implemented");
				}
				if (filterOptions.FurtherOptions != null)
				{
					TxDocumentLog.Trace(className, "TxAreaEnumerator", "filterOptions.FurtherOptions not implemented", SmIaErrorLevel.Error);
					throw new NotImplementedException("filterOptions.FurtherOptions not implemented");
				}
			  this.areaList = areas;
			  this.filterOptions = options;
			  this.txDocument = doc;
			}
    } // TxAreaEnumerator


		/// <summary>
		/// calculates and returns the first area that is a candidate for the current selection
		/// </summary>
		private TxArea GetFirst()
		{
			this.currentIndex = -1;
			if (this.areaList.Count == 0) 
				return null;		
			// Without RestrictToSelection, the first area whose type passes is returned.
			if (!filterOptions.RestrictToSelection)
			{
				for(int i = 0; i < this.areaList.Count; i++)
				{
					TxArea area = (TxArea)this.areaList[i];
					// An area passes when every flag of its type is also set in AreaTypes, so a
					// mask holding more flags still accepts it.
					if ((area.Type & filterOptions.AreaTypes) == area.Type)
					{
						currentIndex = i;
						currentArea = area;
						return currentArea;
					}
				}
				return null;
			}
			else
			{
				bool result = false;
				for(int i = 0; i < this.areaList.Count; i++)
				{
					TxArea area = (TxArea)this.areaList[i];
					if ((area.Type & filterOptions.AreaTypes) == area.Type)
					{
						result = false;
						bool bEmptyArea = area.StartPosition == area.EndPosition;

						// Backwards accepts an area ending after the cursor, or at it when the
						// area is empty: with SelStart 50, [40,50] is rejected and [50,50]
						// accepted.
						if (filterOptions.ExpandDirection == TextInterface.Direction.Backwards)
						{
							if (bEmptyArea)
								result = (area.EndPosition >= txDocument.TX.SelStart);
							else
								result = (area.EndPosition > txDocument.TX.SelStart);
						}
						else if (filterOptions.ExpandDirection == TextInterface.Direction.Forwards)
						{
							// Forwards accepts an area starting before the cursor, or at it when
							// empty: with SelStart 50, [50,60] is rejected and [50,50] accepted.
							if (bEmptyArea)
								result = (area.StartPosition <= txDocument.TX.SelStart);
							else
								result = (area.StartPosition < txDocument.TX.SelStart);
						}
						else 
						{
							// With neither direction set, a selection and a non-empty area need a
							// positive Helper.Intersection over SelStart..SelStart+SelLength. An
							// empty area passes when the cursor is at or between its ends.
							// Otherwise the cursor must lie strictly inside, so SelStart 50 misses
							// both [50,60] and [40,50].
							if (this.txDocument.IsSelection() && !bEmptyArea)
								result = Helper.Intersection(area.StartPosition, area.EndPosition, 
									this.txDocument.TX.SelStart, this.txDocument.TX.SelStart + this.txDocument.TX.SelLength) > 0;
							else if (bEmptyArea)
							{
								//here we accept the area if offset is equal to its start or end
								//this is important for input, which (to get input into an area) splits it
								//into two new areas (old is truncated), there is one position shared by
								//the area that is in back, hence we accept both
								result = (this.txDocument.TX.SelStart >= area.StartPosition && 
									this.txDocument.TX.SelStart <= area.EndPosition);
							}
							else
							{
								result = (this.txDocument.TX.SelStart > area.StartPosition && 
									this.txDocument.TX.SelStart < area.EndPosition);
							}
						}	//if direction == both
						if (result == true)
						{
							// The index is kept so that GetNext continues after this area.
							currentIndex = i;
							currentArea = area;
							return currentArea;
						}
					}	//if area type is right
				}	//for areaList
			}	//if restrict to selection
		
			return null;
		}

		/// <summary>
		/// calculates and returns the next area that is a candidate for the current selection
		/// </summary>
		private TxArea GetNext()
		{
			// At the last index the enumeration ends, and Reset clears the state.
			if (currentIndex == this.areaList.Count-1) 
			{
				Reset();
				return null;
			}

			TxArea retArea = null;
			// The selection bounds are read again on each call, so moving the selection between
			// steps changes which areas match.
			int iSelStart = txDocument.TX.SelStart;
			int iSelEnd = iSelStart + txDocument.TX.SelLength;
			currentArea = null;
			
			while (currentArea == null)
			{
				// Advances until an area passes or the list runs out.
				currentIndex++;
				if (currentIndex >= areaList.Count)
				{
					Reset();
					return null;
				}
				TxArea area = (TxArea)this.areaList[currentIndex];

				if ((area.Type & filterOptions.AreaTypes) == area.Type)
				{
					// As in GetFirst, the directions only count with RestrictToSelection, and an
					// empty area is accepted at the cursor too.
					bool bEmptyArea = area.StartPosition == area.EndPosition;
					if (filterOptions.RestrictToSelection && filterOptions.ExpandDirection == TextInterface.Direction.Backwards)
					{
						retArea = (area.EndPosition > iSelStart || (bEmptyArea && area.EndPosition == iSelStart))? area: null;
						if (retArea != null)
							currentArea = retArea;
					}
					else if (filterOptions.RestrictToSelection && filterOptions.ExpandDirection == TextInterface.Direction.Forwards)
					{
						retArea = (area.StartPosition < iSelStart || (bEmptyArea && area.StartPosition == iSelStart))? area: null;
						if (retArea != null)
							currentArea = retArea;
					}
					else if (filterOptions.RestrictToSelection)
					{
						// Stopping at the first area that starts beyond the selection end relies
						// on Add keeping the list sorted by start position.
						if (area.StartPosition > iSelEnd)
							//no more matching areas
							break;

						// Any Intersection result of zero or more is accepted here.
						if (Helper.Intersection(area.StartPosition, area.EndPosition, iSelStart, iSelEnd) >= 0)
							currentArea = area;
					}
					else
					{
						//no restrict to selection
						currentArea = area;
					}
				}	//if area type is right
			} //while (currentArea == null)

			// Reached only through the break, which leaves currentArea null, so the state is reset
			// and null returned.
			if (currentArea == null)
				this.Reset();
			return currentArea;
		}

    /// <summary>
    /// Reset
    /// </summary>
    public void Reset()
    {
      this.currentIndex = -1;
	  this.currentArea = null;
    } // Reset

    /// <summary>
    /// Current
    /// </summary>
    public Object Current
    {
      get { return this.currentArea; }
    } // Current
    /// <summary>
    /// MoveNext
    /// </summary>
    public bool MoveNext()
    {
			// A null currentArea, before the first call or after any Reset, starts over with
			// GetFirst; otherwise enumeration continues from currentIndex.
			if (currentArea == null)
				GetFirst();
			else
				GetNext();

			return (currentArea != null);
		} // MoveNext
	} // TxAreaEnumerator




  /// <summary>
  /// Representation of a collection of RichEdit Areas.
  /// </summary>
  public sealed class TxAreaCollection : TextInterface.AreaCollection
  {
    private const string className = "TxAreaCollection";
    private TxDocument txDocument;

    /// <summary>
    /// txDocument is set only by Initialize, which must be called before enumerating or slaving.
    /// </summary>
    public TxAreaCollection()
    {
      TxDocumentLog.MethodTrace(className, "TxAreaCollection");
    }

    /// <summary>
    /// Initialize
    /// </summary>
    public void Initialize(TxDocument doc)
    {
			using (new TxDocumentLog(className, "Initialize"))
			{
			  // A null document throws ArgumentNullException and leaves txDocument unset.
			  if (doc == null) 
			  {
			    TxDocumentLog.Trace(className, "Initialize", "TxDocument is null", SmIaErrorLevel.Error);
			    throw new System.ArgumentNullException("TxAreaCollection, Initialize: TxDocument is null" );
			  }
			  this.txDocument = doc;
			}
    } // Initialize

		/// <summary>
		/// Returns a collection of the same areas as the original collection (i.e.
		/// with connection to the TxDocument) that have different options.
		/// </summary>
		public override TextInterface.AreaCollection GetSlave(AreaFilterOptions options)
		{
			using (new TxDocumentLog(className, "GetSlave", 
				"types:", options.AreaTypes,
				"selection:", options.RestrictToSelection,
				"sorted:", options.Sorted,
				"expand:", options.ExpandDirection,
				"exclEnclosing:", options.ExcludeEnclosingAreas
				))
			{
				TxAreaCollection result = new TxAreaCollection();
				result.Initialize(this.txDocument);
				// The slave gets the same ArrayList object, so areas added through either
				// collection appear in both; only the filter options differ.
				result.areaList = this.areaList;
				result.areaTable = this.areaTable;
				result.FilterOptions = options;
				return result;
			}
		} // GetSlave

    /// <summary>
    /// GetEnumerator
    /// </summary>
    public override IEnumerator GetEnumerator ()
    {
		
      TxDocumentLog.MethodTrace(className, "GetEnumerator");
		// Each call makes a fresh enumerator over the live list with the current FilterOptions, so
		// adding areas while enumerating shifts indices under it.
		return new TxAreaEnumerator(this.txDocument, this.areaList, base.FilterOptions);
    } // GetEnumerator

    /// <summary>
    /// Appends an area to the collection. As Tx does not have a concept of
		/// collections per se and relies on the document's structure, this method determines
		/// the place where to insert the given area under the condition that the collection
		/// should be sorted by document position. 
    /// </summary>
    /// <param name="area"> the area to add to the collection</param>
    /// <param name="asParent">add as a parent area, regardless of whether this
    ///            area has the same range (start & end) as other areas (default is FALSE)</param>
    public override void Add(TextInterface.Area area, bool asParent)
    {
			using (new TxDocumentLog(className, "Add", area == null ? null : (object)area.Id))
			{
			  if (area == null) 
			  { 
			    TxDocumentLog.Trace(className, "Add", "Area is null", SmIaErrorLevel.Error);
			    throw new System.ArgumentNullException("TxAreaCollection, Add: Area is null" ); 
			  }		
			  // The area goes into the id table first; the list insertion below keeps areaList
			  // ordered by start position.
			  areaTable.Add(area.Id, area);

				int pos = ((TxArea)area).StartPosition;
				int pos_end = ((TxArea)area).EndPosition;
				
				int iCurSize = this.areaList.Count;
				/** find the index where we can insert this area so that this
				 * collection remains sorted **/
				int insertIndex = -1;
				// Finds the first area that ends after the new start and either starts after it,
				// lies within the new range when asParent is set, or shares the start of an empty
				// new area. With [0,10] and [10,20], adding [5,8] goes between them, and adding
				// [10,20] as a parent goes before the existing one but after it otherwise. An
				// empty [10,10] goes before [10,20].
				for (int i=0; i<iCurSize; ++i)
				{
					TxArea otherArea = (TxArea)this.areaList[i];
					if (otherArea.EndPosition > pos)
					{
						if ((otherArea.StartPosition > pos) || 
								(asParent && otherArea.StartPosition >= pos &&
								 otherArea.EndPosition <= pos_end) ||
								(pos == pos_end && pos == otherArea.StartPosition) )
						{
							/* otherArea starts after pos is not before the area we check,
							 * so insert it before this one.
							 * or we want to add the other area as parent and current
							 * area has the same range.
							 * or we have an empty area at our position */

							insertIndex = i;
							break;
						}
					}
				} //for (i)


				// With no such area, the new one is appended at the end.
				if (insertIndex >= 0)
					areaList.Insert(insertIndex, area);
				else 
					areaList.Add(area);
			}
    } // Add

    /// <summary>
    /// Appends an area to the collection.
    /// </summary>
    /// <param name="area"> the area to add to the collection</param>
    public override void Add(TextInterface.Area area)
    {
      // Plain Add never places the area as a parent of an area with the same range.
      Add(area, false);
    } // Add
  };	// TxAreaCollection
};	// namespace
