/*
 * Represents one typed section of the text control's document by wrapping a TxRange whose start
 * and end are the section's positions. Initialize binds the area to its TxDocument and range, and
 * the other methods work through that document's text control and range collection. Hiding saves
 * the section's content to an in-memory buffer, records its length in iBufLen and empties the
 * range. Showing loads the buffer back into the emptied range, shifts the ranges behind it and
 * puts back the stored character formatting. Text and selection helpers take positions relative to
 * the area's start and check them against the range before touching the control.
 */
namespace TalleRia.InterActive.Editor.Internal.Tx
{
	using System;
	using System.Configuration;
	using TextDocument  = TalleRia.InterActive.Editor.TextInterface.TextDocument;
	using IAreaSelection= TalleRia.InterActive.Editor.TextInterface.IAreaSelection;
	using SmIaErrorLevel= TalleRia.InterActive.Internal.SmIaErrorLevel;

	/// <summary>
	/// The base class for all RichEdit area types (recommendation: do not implement abstract class directly or
	/// derive from it directly; implement interface instead and (if required) derive from publicly available, documented
	/// class derived from this base class). */
	/// </summary>
	public abstract class TxArea : TalleRia.InterActive.Editor.TextInterface.Area
	{

	  /// <summary>
	  /// text position of the start of this area
	  /// </summary>
		override public int StartPosition {
			get {
				// Reads straight through to the range, so it throws a NullReferenceException once
				// Delete has set textRange to null.
				return textRange.Start;
			}
			set {
				textRange.Start=value;
			}
		}
	  /// <summary>
	  /// text position of the end of this area
	  /// </summary>
		override public int EndPosition {
			get {
				return textRange.End;
			}
			set {
				textRange.End=value;
			}
		}

	  /// <summary>
	  /// Get or set the TxRange object corresponding to this area instance.
		/// Note: when setting a new Range, the old one will be deleted!
	  /// </summary>
		public TxRange Range
		{
		get
		{
		  return textRange;
		}
		set
		{
				// Only a range being replaced by a different one is flagged; assigning the same
				// range again, or setting the first range, leaves it alone.
				if (this.textRange != null && this.textRange != value)
				{
					// do not use textRange.Delete here, as this method is
					// also called from DictationArea::Hide, with a new, non-deletable TxRange.
					this.textRange.Delete = true;
				}

		  this.textRange = value;
		}
		}

  /* name of this class used for logging */
  private const string className = "TxArea";
  /* the length of the string stored in aHideBuffer */
  protected int iBufLen;
  /* a buffer which is used to store this area while it is hidden */
  protected object aHideBuffer;
  /* flag indicating whether a trailing paragraph marker needs to be restored
   * when showing the area */
  protected bool bTrailingPar;
  /* Helper object for storing character formatting */
  private TxCharacterFormatting charFormat;

	/// <summary>
	/// The TxDocument which holds this area.
	/// </summary>
  protected TxDocument txDocument;

	/// <summary>
	/// The range containing the area.
	/// </summary>
  protected TxRange textRange;

	/// <summary>
	/// foreground colour
	/// </summary>
	protected int foreColor = -1;


	/// <summary>
	/// Default constructor.
	/// </summary>
	public TxArea ()
	{
		TxDocumentLog.MethodTrace(className, "TxArea", "");
		// -1 marks the area as visible; IsHidden treats any value of 0 or more as hidden, with
		// that many characters stored in aHideBuffer.
		this.iBufLen = -1;
		this.bTrailingPar = false;
		this.charFormat = new TxCharacterFormatting();
	} // TxArea constructor

	/// <summary>
	/// This method is called by the TextDocument for notification that an attribute of this class has
	/// changed.
	/// </summary>
	/// <param name="key">name of the attribute</param>
	/// <param name="val">value of the attribute, stored in the referencing XMl file; EMPTY_SET if attribute is invalid/deleted</param>
	public override void OnAttributeChanged(string key, string val)
	{
	}

	/// <summary>
	/// Initializes the area.
	/// </summary>
	/// <remarks> 
	/// This is the same as calling TxDocument's TxDocument.CreateArea() on the area's type, but is much faster
	/// (and avoids useless reference marks in the XML file which would slow down the system).
	/// <pre>textdoc.CreateArea(typeof(<i>the area's type</i>),new TxRange(<i>pos1</i>,<i>pos2</i>),<i>the area's ID</i>)
	///     == area.Initialize(textdoc,<i>the area's ID</i>,new TxRange(<i>pos1</i>,<i>pos2</i>))</pre></remarks>
	public override void Initialize(TextDocument doc, int id, object info)
	{
		using (new TxDocumentLog(className, "Initialize", doc, id, info))
		{
			if (doc == null) 
			{ 
				TxDocumentLog.Trace(className, "Initialize", "TextDocument is null", SmIaErrorLevel.Error);
				throw new System.ArgumentNullException("TxArea, Initialize: TextDocument is null" ); 
			}
			this.areaId = id;
			try
			{
				// A failed cast is only logged and not rethrown, so txDocument keeps its previous
				// value.
				this.txDocument = (TxDocument) doc;
			}
			catch(Exception e)
			{
				TxDocumentLog.Trace(className, "TxArea", e.ToString(), SmIaErrorLevel.Error);
			}
			// Assigning through Range flags any earlier range for deletion; without info a fresh
			// range comes from the document's range collection, otherwise info must be a TxRange
			// or the cast throws InvalidCastException.
			if (info == null)
			{
				//create the range of this area but do not touch it (it's non-typed!)
				Range = txDocument.RC.CreateRange();
			}
			else
			{
				Range = (TxRange)info;
			}

			// When the ColourAreas application setting is 1, a foreground colour value is computed
			// from the id, e.g. id 51 gives (51-50)*(10000+51) = 10051.
			String colourKey = ConfigurationSettings.AppSettings.Get("ColourAreas");
			if (colourKey != null && colourKey == "1")
			{
				foreColor = (areaId-50)*(10000+areaId);
			}
			String MarkKey = ConfigurationSettings.AppSettings.Get("MarkAreas");
			// When MarkAreas is 1, the area's text is replaced by its id in brackets, e.g. "[7]"
			// for id 7.
			if (MarkKey != null && MarkKey == "1")
			{
				textRange.SetText("["+ Id + "]");
			}
			//if this is a DictationArea, remove the nested-flag (which is set
			//by the TextDocument when initializing a DictationArea)
			if (this.Type == TextInterface.AreaType.Dictation)
			{
				this.txDocument.FreeNestedArea((TxDictationArea)this);
			}
		}
	} // Initialize

	/// <summary>
	/// Deletes this area.
	/// </summary>
	/// <param name="bDeleteText"> indicates whether area's text should be deleted too</param>
	public override void Delete(bool bDeleteText)
	{
		using (new TxDocumentLog(className, "Delete", "bDeleteText=", bDeleteText))
		{
			if (textRange != null)
			{
				if (bDeleteText)
				{
					// SetText can move the control's selection, so it is saved first and written
					// back afterwards; the stored absolute positions are not adjusted for the
					// removed text.
					TxSelection oldSel = this.StoreSelection();
					textRange.SetText("");
					this.RestoreSelection(oldSel);
				}
				// The range is only flagged and dropped; after this the position properties,
				// Select and the cursor methods can no longer be used on this area.
				textRange.Delete = true;
				textRange = null;
			}
		}
	} // Delete

	/// <summary>
	/// Selects the area's whole text.
	/// </summary>
	public override void Select()
	{
		using (new TxDocumentLog(className, "Select"))
		{
			// Show relies on this to make the area's range the control's selection before saving
			// it to or loading it from memory.
			textRange.Select();
		}
	} // Select

	/// <summary>
	/// Sets the cursor to the start of the area.
	/// </summary>
	public override void SetCursorToStart()
	{
		using (new TxDocumentLog(className, "SetCursorToStart"))
		{
			textRange.GotoStart();
		}
	}

	/// <summary>
	/// Sets the cursor to the end of the area.
	/// </summary>
	public override void SetCursorToEnd()
	{
		using (new TxDocumentLog(className, "SetCursorToEnd"))
		{
			textRange.GotoEnd();
		}
	}

	/// <summary>
	/// Gets whether an area is hidden or visible
	/// </summary>
	/// <returns>true if this area is hidden, false if it is visible</returns>
	public bool IsHidden()
	{
		// Hiding sets iBufLen to the stored length, which is at least 1 because empty areas are
		// never hidden; showing sets it back to -1.
		return this.iBufLen >= 0;
	}

	/// <summary>
	/// Collapses the control's selection at iPos and saves the character formatting found there
	/// into charFormat, leaving the cursor at iPos.
	/// </summary>
	private void StoreFormattingFrom(int iPos)
	{
		/* get character formatting at beginning of area's text */
		txDocument.TX.SelStart = iPos;
		txDocument.TX.SelLength = 0;
		txDocument.TX.FormatSelection = true;	// set formatting selector
		this.charFormat.SaveFormatting(txDocument.TX);
	}

	/// <summary>
	/// Applies whatever charFormat last saved at a collapsed selection on iPos, so
	/// StoreFormattingFrom must run first.
	/// </summary>
	private void RestoreFormattingTo(int iPos)
	{
		/* restore character formatting to end of area's text */
		txDocument.TX.SelStart = iPos;
		txDocument.TX.SelLength = 0;
		txDocument.TX.FormatSelection = true;	// set formatting selector
		this.charFormat.RestoreFormatting(txDocument.TX);
	}

	/// <summary>
	/// Shows or hides an area.
	/// Trailing paragraph markers are stored as well, but currently, there is NO WAY
	/// to get an area to show with any formatting other than the current input formatting.
	/// </summary>
	/// <param name="showArea">whether to show the area (in case of false, hiding will take place)</param>
	override public void Show(bool showArea)
	{
		using (new TxDocumentLog(className, "Show", showArea))
		{
			// Locked is raised for the whole operation and lowered at its end, so the two must
			// stay paired.
			txDocument.Locked++;

			if (showArea)
			{
				// Showing an area that is already visible does nothing.
				if (IsHidden())
				{
					this.txDocument.TX.LockWindowUpdate = true;
					// The hidden area's range is empty, so selecting it puts the insertion point
					// at its start, where LoadFromMemory inserts the buffered content.
					this.Select();

					this.txDocument.TX.LoadFromMemory(this.aHideBuffer, true);

					// End comes from the stored length (start 200 with iBufLen 12 gives 212); the
					// ranges behind are then shifted by iBufLen plus one extra position when the
					// stored text had no trailing paragraph marker, e.g. 13 for 12 such
					// characters, covering the marker that may follow the loaded text and is
					// stripped below.
					this.textRange.End = this.textRange.Start + this.iBufLen;
					//don't let the text resize the range
					this.textRange.Update = false;
					/** update the ranges behind this area (not **this** one though) **/
					this.txDocument.RC.UpdateRanges(textRange.Start, this.iBufLen + (this.bTrailingPar? 0:1), 0, true);

					//area is not hidden anymore
					this.iBufLen = -1;

					/* remove trailing paragraph marker if necessary*/
					if (!this.bTrailingPar)
					{
						// A one-character range just past the area's end is emptied only if its
						// text ends with the document's paragraph marker; the temporary range is
						// flagged for deletion either way.
						TxRange range = txDocument.RC.CreateRange(textRange.End, textRange.End+1);
						/* this is needed as fixup for the formatting problem with paragraph markers */
						String trailingPar = range.GetText();
						if (trailingPar != null && 
								trailingPar.EndsWith( this.txDocument.TXParagraphFormat ))
							range.SetText("");
						range.Delete = true;
					}


					/* restore formatting */
					this.StoreFormattingFrom(textRange.Start);
					// Copies the character formatting at the area's start to its end position,
					// leaving the cursor collapsed there.
					this.RestoreFormattingTo(textRange.End);
					this.txDocument.TX.LockWindowUpdate = false;
					// Sub-area and following-area positions are restored only after the text is
					// back in place and screen updates are unlocked.
					this.RestoreSubAreaPositions(this.txDocument, true);
					this.RestoreFollowingAreaPositions(this.txDocument);
					Visible = true;
				}
			}
			else
			{
				// Only a visible area with text is hidden; an empty area stays visible and iBufLen
				// stays -1.
				if (!IsHidden() && this.textRange.Length>0)
				{
					Visible=false;
					// Sub-area positions are stored while the text is still present, for the show
					// branch to restore later.
					this.StoreSubAreaPositions(this.txDocument, true);
					this.txDocument.TX.LockWindowUpdate = true;

					/* store formatting */
					this.StoreFormattingFrom(textRange.Start);

					/* determine if last char is trailing paragraph marker */
					TxRange range = txDocument.RC.CreateRange(textRange.End-1, textRange.End);
					String lastChar = range.GetText();
					// Records whether the last character equals the paragraph marker text, which
					// decides the extra shift and marker removal when showing.
					this.bTrailingPar = (lastChar == txDocument.TXParagraphFormat);
					range.Delete = true;

					//select the area's text so that it is saved
					this.Select();

					/* save the area to memory */
					this.aHideBuffer = this.txDocument.TX.SaveToMemory(true);
					// The length is taken before the text is deleted; it marks the area as hidden
					// and gives the show branch the range's end position, and the formatting saved
					// above is then applied at the collapsed range.
					this.iBufLen = this.textRange.Length;
					
					//delete text!
					this.textRange.SetText("");

					/* restore formatting */
					this.RestoreFormattingTo(textRange.End);
					this.txDocument.TX.LockWindowUpdate = false;
				}
			}
			txDocument.Locked--;
		}
	} // Show

  /// <summary>
  /// (re-)select text with positions relative to start of the area
  /// </summary>
	protected void SelectText(int fromPos, int toPos)
	{
		using (new TxDocumentLog(className, "SelectText", fromPos, toPos, " of ", this.textRange.Start, this.textRange.End))
		{
			// Offsets are added to the area's start; e.g. an area at 100..120 with fromPos 5 and
			// toPos 8 selects 105..108, while toPos 25 gives 125 and throws.
			int relFrom = textRange.Start+fromPos;
			int relTo = textRange.Start+toPos;

			if (relFrom > textRange.End ||
				relFrom < textRange.Start ||
				relTo > textRange.End ||
				relTo < textRange.Start)
			{
				TxDocumentLog.Trace(className, "SelectText", "Position out of area", SmIaErrorLevel.Error);
				throw new IndexOutOfRangeException("Position out of area");
			}

			txDocument.TX.SelStart = relFrom;
			txDocument.TX.SelLength = relTo - relFrom;
		}
	} // SelectText

  /// <summary>
  /// Replace text area by text.
  /// </summary>
	protected void SetText(string text, bool moveCursorToEnd)
	{
		using (new TxDocumentLog(className, "SetText", text, moveCursorToEnd))
		{
			textRange.SetText(text);
			if (moveCursorToEnd)
			{
				// The new text's length serves as the relative end offset, putting the cursor at
				// the area's end after replacement.
				int pos = textRange.GetText().Length;
				this.SelectText(pos, pos);
			}
		}
	} // SetText

  /// <summary>
  /// Replace text fragment (positions relative to start of the area) by text.
  /// </summary>
	protected void SetText(string text, int fromPos, int toPos)
	{
		using (new TxDocumentLog(className, "SetText", text, fromPos, toPos, " of ", this.textRange.Start, this.textRange.End))
		{
			// Offsets become absolute positions; a reversed pair returns without any change.
			fromPos = textRange.Start + fromPos;
			toPos = textRange.Start + toPos;
			if (toPos < fromPos)
				return;

			if (fromPos < textRange.Start || toPos > textRange.End || fromPos > textRange.End ||
					toPos < textRange.Start)
			{
				TxDocumentLog.Trace(className, "SetText", "Position out of area", SmIaErrorLevel.Error);
				throw new IndexOutOfRangeException("Selection out of area");
			}

			// Since toPos cannot be below fromPos here, the append branch is reached only when
			// both offsets equal the area's length; an empty area with both offsets 0 takes the
			// first branch instead.
			if(fromPos == textRange.Start && toPos == textRange.End)
			{
				this.SetText(text, true);	// replace everything, and leave selection at end
			}
			else if(fromPos == textRange.End)
			{
				this.SetText(textRange.GetText() + text, true);	// append and leave selection at end
			}
			else
			{
				// A temporary range over the fragment is replaced and the cursor set to its end
				// relative to the area start, e.g. area 100..120 and offsets 2..5 replace
				// 102..105, and an end of 105 gives relative 5; the temporary range is then
				// flagged for deletion.
				TxRange range = txDocument.RC.CreateRange(fromPos, toPos);
				range.SetText(text, false);	// replace selected part of text

				int pos = range.End - textRange.Start;	// set cursor to end of new text
				this.SelectText(pos, pos);
				range.Delete = true;
			}
		}
	} // SetText

	/// <summary>
	/// Returns and stores current selection in the document.
	/// </summary>
	/// <returns>current selection in TxDocument</returns>
	protected TxSelection StoreSelection()
	{
		TxDocumentLog.MethodTrace(className, "StoreSelection");
		// The positions are absolute and are not adjusted for edits made before RestoreSelection
		// writes them back.
		return new TxSelection(this.txDocument.TX.SelStart, this.txDocument.TX.SelLength);
	} // StoreSelection

	/// <summary>
	/// Sets the selection in the TxDocument to the <code>selection</code> which has been stored
	/// using <code>TxArea.StoreSelection()</code>
	/// </summary>
	/// <param name="selection">the selection that has been stored with TxArea.StoreSelection()</param>
	protected void RestoreSelection(TxSelection selection)
	{
		TxDocumentLog.MethodTrace(className, "RestoreSelection");
		this.txDocument.TX.SelStart = selection.iSelStart;
		this.txDocument.TX.SelLength = selection.iSelLength;
	} // RestoreSelection
	};
};
