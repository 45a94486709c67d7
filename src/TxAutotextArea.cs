/*
 * Manages a template region in the editor. Its text can be loaded from a string, a byte buffer or
 * a file, and jump-point areas listed in accompanying area data are then created inside it. Each
 * load runs between SaveEditorContext, which empties the region and records character formatting,
 * and RestoreEditorContext, which reapplies that formatting; txDocument.Locked stays raised
 * throughout. jumpPointList holds the jump points, and rangesList holds the fixed text segments
 * around them. Highlighting, the change snapshot and HasChanged use those segments, or the whole
 * region when there are none.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TalleRia.InterActive.Editor.Internal;
using TalleRia.InterActive.Editor.TextInterface;
using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public class TxAutotextArea : TxArea, IAutotextArea, IInternalAutotextArea
	{
		/// <summary>
		/// Holds the text and length of the fixed template text at one moment, so that HasChanged
		/// can compare it with a later capture.
		/// </summary>
		internal sealed class SnapShotRange {
			public int length;
			public string text;
			public SnapShotRange(int length, string text) {
				this.length = length;
				this.text = text;
			}
			
			public void Show() {
				MessageBox.Show("Len: " + length.ToString() + "\nText: " + text, "Info");
			}
		}
		
		/// <summary>
		/// Color given to the leading and trailing blanks and reapplied by Delete. It stays null
		/// until a load or Renew sets it, and until then the blanks keep their default color.
		/// </summary>
		private object originalBackColor;
		
		/// <summary>
		/// Snapshot taken after a load or Renew; HasChanged compares the current text against it.
		/// </summary>
		private SnapShotRange originalRange;
		
		//a list of all contained jump points.
		private ArrayList jumpPointList;
		
		/// <summary>
		/// Ranges covering the text before, between and after the jump points, in document order.
		/// The list is empty when there are no jump points, and callers then fall back to
		/// textRange.
		/// </summary>
		private ArrayList rangesList;
		
		/// <summary>
		/// Formatting recorded by SaveEditorContext and written back by RestoreEditorContext, so a
		/// load does not leave the template's formatting at the caret.
		/// </summary>
		private TxCharacterFormatting charFormatting;
			

		public TxAutotextArea()
		{
			TxDocumentLog.MethodTrace("TxAutotextArea", "TxAutotextArea");
			jumpPointList = new ArrayList();
			rangesList = new ArrayList();
			charFormatting = new TxCharacterFormatting();
		}
	
		/// <summary>
		/// Replaces the region text with plain text, highlights it, snapshots it and puts the caret
		/// after the trailing blank, or at the region end without one. An empty string leaves the
		/// region empty apart from the blanks, and no jump points are created here.
		/// </summary>
		public void SetAutotextFromString(string text, bool leadingBlank, bool trailingBlank)
		{
			using(new TxDocumentLog("TxAutotextArea", "SetAutotextFromString", text, leadingBlank, trailingBlank))
			{
				txDocument.Locked++;
				SaveEditorContext();
		
				if (text != "")
				{
					textRange.SetBackColor(txDocument.VisualisationGuard.AutotextHighlightColor);
					textRange.SetText(text);
				}
				
				// The snapshot is taken before the blanks are added, so the blanks are not part of
				// the compared text.
				originalRange = GetSnapShot();
				// Combines the control's background with only the 16777216 bit of the highlight
				// color; the blanks added next get this color.
				originalBackColor = (int)txDocument.TX.BackColor|(txDocument.VisualisationGuard.AutotextHighlightColor&16777216);
	
				if (leadingBlank)
				{
					InsertLeadingBlank(textRange);
				}

				// The end position of the inserted blank, or the region end without one, becomes the
				// caret position.
				int selpos = trailingBlank ? InsertTrailingBlank(textRange) : textRange.End;
			
				txDocument.TX.SelStart = selpos;
				txDocument.TX.SelLength = 0;

				RestoreEditorContext();
				txDocument.Locked--;
			}
		}
		
		/// <summary>
		/// Loads document bytes into the region, reads the area data from metaData and creates the
		/// listed jump points. It then moves to the first jump point, or after the trailing blank
		/// (the region end without one) when there is none.
		/// </summary>
		public void SetAutotextFromMemory(byte[] documentData, byte[] metaData, bool leadingBlank, bool trailingBlank)
		{
			using(new TxDocumentLog("TxAutotextArea", "SetAutotextFromMemory", leadingBlank, trailingBlank))
			{
				// The null check comes before Locked is raised, so nothing has to be undone on
				// this throw.
				if (documentData == null)
				{
					TxDocumentLog.Trace("TxAutotextArea", "SetAutotextFromMemory", "documentData is null", SmIaErrorLevel.Normal);
					throw new ArgumentNullException("TxAutotextArea, SetAutotextFromMemory: documentData is null");
				}

				txDocument.Locked++;
				try
				{
					SaveEditorContext();

					// The region end is derived from how much the whole document grew. For example,
					// with 120 characters before, 200 after and Start at 40, End becomes 120.
					int oldTxLen = txDocument.TX.Text.Length;
					txDocument.TX.LoadFromMemory(documentData, true);
					int newTxLen = txDocument.TX.Text.Length;

					int diffTxLen = newTxLen-oldTxLen;
					textRange.End = textRange.Start + diffTxLen;
					// textRange already has its new end, so its own Update flag is cleared before the
					// other ranges are told about the inserted span.
					textRange.Update = false;
					txDocument.RC.UpdateRanges(textRange.Start, textRange.End-textRange.Start, 0, true);

					CheckAndRemoveTrailingNewLine();
			
					if (metaData != null && metaData.Length > 0)
					{
						AreaData[] array = null;
						// Each byte becomes one char of the same value in the range 0 to 255, so the
						// metadata is read as a single-byte string and multi-byte encodings are not
						// decoded.
						char[] ch = new char[metaData.Length];
						for(int i = 0; i < ch.Length; i++)
						{
							ch[i] = (char)metaData[i];
						}
						string meta = new string(ch);
						txDocument.LoadAreaDataFromString(meta, out array, true);
						if (array != null)
						{
							SetupAutoTextMetaData(array);
						}
					}
				
					// By now rangesList holds the segments around the new jump points, so the snapshot
					// and the highlighting cover only the fixed text.
					originalRange = GetSnapShot();
					RefreshHighlighting();
					originalBackColor = (int)txDocument.TX.BackColor|(txDocument.VisualisationGuard.AutotextHighlightColor&16777216);

					if (leadingBlank)
					{
						InsertLeadingBlank(textRange);
					}

					int selpos = trailingBlank ? InsertTrailingBlank(textRange) : textRange.End;
			
					RestoreEditorContext();

					if (jumpPointList.Count > 0)
					{
						((TxJumpPointArea)jumpPointList[0]).GoTo();
					}
					else
					{
						txDocument.TX.SelStart = selpos;
						txDocument.TX.SelLength = 0;
					}
				}
				finally
				{
					txDocument.Locked--;
				}
			}
		}
		
		/// <summary>
		/// Loads a file into the region, as TX format when metaData is a non-empty string and as
		/// RTF otherwise. metaData must be a string when non-null, because the cast throws
		/// InvalidCastException otherwise.
		/// </summary>
		public void SetAutotext(string fileName, object metaData, string macroName, bool leadingBlank, bool trailingBlank)
		{
			using(new TxDocumentLog("TxAutotextArea", "SetAutotext", fileName, metaData, macroName, leadingBlank, trailingBlank))
			{
				if (fileName == null)
				{
					TxDocumentLog.Trace("TxAutotextArea", "SetAutotext", "fileName is null", SmIaErrorLevel.Normal);
					throw new ArgumentNullException("TxAutotextArea, SetAutotext: fileName is null");
				}

				txDocument.Locked++;
				SaveEditorContext();
			
				bool isAnArea = false;
				if (metaData != null && ((string)metaData).Length > 0)
				{
					isAnArea = true;
				}

				int oldTxLen = txDocument.TX.Text.Length;
				try
				{	
					if (isAnArea)
					{
						txDocument.TX.Load(fileName, FileType.TX);
					}
					else
					{
						txDocument.TX.Load(fileName, FileType.RTF);
					}
				}
				catch(Exception e)
				{
					txDocument.TX.LockWindowUpdate = false;
					txDocument.Locked--;
					TxDocumentLog.Trace("TxAutotextArea", "SetAutotext", "cannot load document: " + fileName.ToString() + ", " + e.ToString(), SmIaErrorLevel.Normal);
					throw new IaTxException("TxAutotextArea, SetAutotext: cannot load document: " + fileName.ToString() + ", " + e.ToString());
				}
				try
				{
					int newTxLen = txDocument.TX.Text.Length;
			
					int diffTxLen = newTxLen-oldTxLen;
					textRange.End = textRange.Start + diffTxLen;
					textRange.Update = false;
					txDocument.RC.UpdateRanges(textRange.Start, textRange.End-textRange.Start, 0, true);
					CheckAndRemoveTrailingNewLine();

					if (leadingBlank)
					{
						InsertLeadingBlank(textRange);
					}
				
					// Set only when no earlier call has set it, taking the back color that
					// SaveEditorContext has just given the region.
					if (originalBackColor == null)
					{
						originalBackColor = textRange.BackColor;
					}

					if (isAnArea)
					{
						// With metaData given, LoadAreaData reads from that value in place of the
						// loaded file name.
						fileName = (string)metaData;
					}

					AreaData[] areaData = null;
					// Missing metadata is not an error: it is logged at Verbose level and the load
					// continues without jump points.
					if (!txDocument.LoadAreaData(fileName, out areaData, true))
					{
						 TxDocumentLog.Trace("TxDocument", "SetAutotext", "cannot load area data from file: " + fileName.ToString() + " (maybe file has no metadata)", SmIaErrorLevel.Verbose);
					}
				
					if (areaData != null)
					{
						SetupAutoTextMetaData(areaData);
					}
				
					originalRange = GetSnapShot();
					RefreshHighlighting();

					int selpos = trailingBlank ? InsertTrailingBlank(textRange) : textRange.End;
			
					RestoreEditorContext();

					if (jumpPointList.Count > 0)
					{
						((TxJumpPointArea)jumpPointList[0]).GoTo();
					}
					else
					{
						txDocument.TX.SelStart = selpos;
						txDocument.TX.SelLength = 0;
					}
				}
				finally
				{
					txDocument.Locked--;
				}
			}
		}
		
		/// <summary>
		/// Creates one jump point for each JumpPoint entry after sorting the entries; entries of
		/// other types are ignored. Each entry's positions are taken relative to StartPosition plus
		/// offset, which adds up how much earlier insertions grew the document. For example, with
		/// the region at 10, entries 5–8 and 20–25, and a first insertion that adds 2 characters,
		/// the second jump point is created at 32–37. After each jump point, the fixed segment
		/// before it is added to rangesList.
		/// </summary>
		private void SetupAutoTextMetaData(AreaData[] data)
		{
			txDocument.Load = true;
			Array.Sort(data, new AreaDataCompareClass());
			
			TxRange newrange;
			int newTxLen;
			int pos = this.StartPosition;
			int offset = 0;
			
			foreach(AreaData ad in data)
			{
				if (ad.type == AreaType.JumpPoint)
				{
					newrange = txDocument.RC.CreateRange(this.StartPosition + ad.from + offset, this.StartPosition + ad.to + offset);
					newTxLen = txDocument.TX.Text.Length;
					
					//We set the text range of the autotext temporarily to an empty range.
					//Outside the Autotext-Area the jump point would be rejected.
					int restoreEndPosition = this.textRange.End;
					this.textRange.End = this.textRange.Start;
					
					IJumpPointArea jump = (IJumpPointArea)txDocument.InsertAreaAt(AreaType.JumpPoint, newrange, out ISplitInfo splitInfo, out IDeletionInfo delInfo);
					
					this.textRange.End = restoreEndPosition + txDocument.TX.Text.Length - newTxLen;
					
					// The entry's attribute string is parsed into pairs and copied onto the jump
					// point as string keys and values.
					Hashtable att = new Hashtable();
					txDocument.AttribFromString(ad.attributes, att);
					IDictionaryEnumerator en = att.GetEnumerator();
					while (en.MoveNext())
					{
						jump[en.Key.ToString()] = en.Value.ToString();
					}
					offset += (txDocument.TX.Text.Length-newTxLen);
					
					if (ad.type == AreaType.JumpPoint)
					{
						jumpPointList.Add(jump);
						newrange = txDocument.RC.CreateRange(pos, jump.StartPosition);
						pos = jump.EndPosition;
						rangesList.Add(newrange);
					}
				}
			}
			// The last segment runs from the last jump point's end to the region end, and is added
			// only when jump points exist.
			if (jumpPointList.Count > 0)
			{
				newrange = txDocument.RC.CreateRange(pos, this.textRange.End);
				rangesList.Add(newrange);
			}
			txDocument.Load = false;
		}
		
		/// <summary>
		/// Records the formatting, locks window updates, empties the region, deletes its jump
		/// points, clears the segments and calls SetCursorToStart. Each load method calls it before
		/// loading and calls RestoreEditorContext after loading.
		/// </summary>
		private void SaveEditorContext()
		{
			charFormatting.SaveFormatting(txDocument.TX);
			
			txDocument.TX.LockWindowUpdate = true;
			textRange.BackColor = 16777215|(txDocument.VisualisationGuard.AutotextHighlightColor&16777216);
			textRange.SetText("");
	
			//Delete all JumpPoints in the destination area
			foreach(TxJumpPointArea jump in jumpPointList)
			{
				txDocument.DeleteArea(jump.Id, false);
			}
			
			jumpPointList.Clear();
			ClearRangeList();
			SetCursorToStart();
		}
		
		/// <summary>
		/// FormatSelection is forced on while the saved formatting is written back, and is then
		/// returned to its previous value. Window updates are unlocked last.
		/// </summary>
		private void RestoreEditorContext()
		{
			bool formatSelect = txDocument.TX.FormatSelection;
			txDocument.TX.FormatSelection = true;
			charFormatting.RestoreFormatting(txDocument.TX);
			txDocument.TX.FormatSelection = formatSelect;
			txDocument.TX.LockWindowUpdate = false;
		}
		
		/// <summary>
		/// Inserts a space at the range start through a temporary range, colored with
		/// originalBackColor when that is set. The temporary range is needed only for the insertion
		/// and is then marked Delete.
		/// </summary>
		private void InsertLeadingBlank(TxRange insertRange)
		{
			TxRange leadblank = txDocument.RC.CreateRange(insertRange.Start, insertRange.Start);
			leadblank.SetText(" ");
	
			if (originalBackColor != null)
			{
				leadblank.SetBackColor((int)originalBackColor);
			}

			leadblank.Delete = true;
		}
		
		/// <summary>
		/// GetText returns the whole region text, and only its ending is checked. When it ends with
		/// TXParagraphFormat, the last character is cleared. If the document length did not change,
		/// UpdateRanges is called for that one position.
		/// </summary>
		private void CheckAndRemoveTrailingNewLine()
		{
			string lastChar = textRange.GetText();
			
			if (lastChar != null)
			{
				if(lastChar.EndsWith(txDocument.TXParagraphFormat))
				{
					int oldTxLen = txDocument.TX.Text.Length;
					TxRange paraRange = txDocument.RC.CreateRange(textRange.End-1, textRange.End);
					paraRange.SetText("");
					paraRange.Delete = true;
					int newTxLen = txDocument.TX.Text.Length;
					int diff = oldTxLen-newTxLen;
					if (diff == 0)
					{
						txDocument.RC.UpdateRanges(textRange.End-1, 1, 0, true);
					}
				}
			}
		}
		
		/// <summary>
		/// Works like InsertLeadingBlank but at the range end, and returns the end of the blank for
		/// use as the caret position.
		/// </summary>
		private int InsertTrailingBlank(TxRange insertRange)
		{
			int returnValue;
			TxRange trailingBlank = txDocument.RC.CreateRange(insertRange.End, insertRange.End);
			trailingBlank.SetText(" ");
	
			if (originalBackColor != null)
			{
				trailingBlank.SetBackColor((int)originalBackColor);
			}

			returnValue = trailingBlank.End;
			trailingBlank.Delete = true;
	
			return returnValue;
		}
		
		/// <summary>
		/// Rebuilds jumpPointList and rangesList from the document's jump points that lie inside
		/// the region. It then resets the blank color and the snapshot, so HasChanged starts from
		/// the current text.
		/// </summary>
		internal void Renew()
		{
			using (new TxDocumentLog("TxAutotextArea", "Renew"))
			{
				jumpPointList.Clear();
				ClearRangeList();

				IAreaCollection ac = txDocument.GetAreas(AreaType.JumpPoint, true);
				if (ac != null)
				{
					ArrayList list = new ArrayList();
					foreach (TxJumpPointArea jump in ac)
					{
						if (jump.StartPosition >= this.StartPosition && jump.EndPosition <= this.EndPosition)
						{
							bool found = false;
							foreach(TxJumpPointArea compJump in list)
							{
								// A jump point that lies within one already collected is skipped,
								// so it gets no separate segment.
								if (jump.StartPosition >= compJump.StartPosition && jump.EndPosition <= compJump.EndPosition)
								{
									found = true;
									break;
								}
							}
							if (!found)
							{
								list.Add(jump);
							}
						}
					}
					if (list.Count > 0)
					{
						// For example, a region 0–50 with jump points 10–15 and 30–40 gives the
						// segments 0–10, 15–30 and 40–50.
						int newpos = StartPosition;
						TxRange r;
						foreach (TxJumpPointArea jump in list)
						{
							jumpPointList.Add(jump);
							r = txDocument.RC.CreateRange(newpos, jump.StartPosition);
							rangesList.Add(r);
							newpos = jump.EndPosition;
						}
						r = txDocument.RC.CreateRange(newpos, this.EndPosition);
						rangesList.Add(r);
					}
				}

				originalBackColor = (int)txDocument.TX.BackColor|(txDocument.VisualisationGuard.AutotextHighlightColor&16777216);
				originalRange = GetSnapShot();
			}
		}
		
		/// <summary>
		/// Recomputes the segments from the current jump point positions, in list order, after
		/// dropping the jump points that were deleted (their Range is null). With no jump points
		/// the list stays empty, so highlighting and snapshots use the whole region.
		/// </summary>
		public void BuildRangesList()
		{
			ClearRangeList();
			for (int i = jumpPointList.Count - 1; i >= 0; i--)
			{
				if (((TxJumpPointArea)jumpPointList[i]).Range == null)
				{
					jumpPointList.RemoveAt(i);
				}
			}
			if (jumpPointList.Count == 0)
			{
				return;
			}

			int pos = StartPosition;
			foreach(TxJumpPointArea jump in jumpPointList)
			{
				TxRange r = txDocument.RC.CreateRange(pos, jump.StartPosition);
				pos = jump.EndPosition;
				rangesList.Add(r);
			}
			rangesList.Add(txDocument.RC.CreateRange(pos, EndPosition));
		}
		
		/// <summary>
		/// Each segment is marked Delete before the references are dropped.
		/// </summary>
		private void ClearRangeList()
		{
			foreach(TxRange r in rangesList)
			{
				r.Delete = true;
			}
			rangesList.Clear();
		}
		
		/// <summary>
		/// Concatenates the segment texts, so edits inside jump points do not count as changes, and
		/// skips segments whose text is null. Without segments, the whole region's text and length
		/// are used.
		/// </summary>
		private SnapShotRange GetSnapShot()
		{
			using (new TxDocumentLog("TxAutotextArea", "GetSnapShot"))
			{
				SnapShotRange range = new SnapShotRange(0, "");
				if (rangesList.Count > 0)
				{
					foreach(TxRange r in rangesList)
					{
						if (r.GetText() != null)
						{
							range.text += r.GetText();
							range.length += r.GetText().Length;
						}
					}
				}
				else
				{
					range.length = textRange.End - textRange.Start;
					if (textRange.GetText() != null)
					{
						range.text = textRange.GetText();
					}
				}
				return range;
			}
		}
		
		public void RefreshHighlighting()
		{
			RefreshHighlighting(this.txDocument.VisualisationGuard.AutotextHighlightColor);
		}
	
		/// <summary>
		/// Colors the segments, or the whole region when there are none, but only when the 16777216
		/// bit of color is clear; otherwise nothing changes.
		/// </summary>
		public void RefreshHighlighting(int color)
		{
			using (new TxDocumentLog("TxAutotextArea", "RefreshHighlighting", color))
			{
				if ((color & 16777216) == 0)
				{
					if (rangesList.Count > 0)
					{
						foreach(TxRange r in rangesList)
						{
							r.SetBackColor(color);
						}
					}
					else
					{
						textRange.SetBackColor(color);
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the segments of this region and of every nested AutoText child that GetChildren
		/// returns.
		/// </summary>
		private void RestoreAutoTextAreas()
		{
			BuildRangesList();
			
			ArrayList atAreas = txDocument.GetChildren(this, null, true);
			if (atAreas == null || atAreas.Count == 0)
			{
				return;
			}
			
			for(int i = 0; i < atAreas.Count; i++)
			{
				if (((IArea)atAreas[i]).Type == AreaType.AutoText)
				{
					((TxAutotextArea)atAreas[i]).BuildRangesList();
				}
			}
		}
	
		/// <summary>
		/// Showing a hidden region also rebuilds the segments and jumps to the first jump point. A
		/// visible region just passes showArea to the base. A hidden region with showArea false is
		/// left unchanged.
		/// </summary>
		public override void Show(bool showArea)
		{
			using (new TxDocumentLog("TxAutotextArea", "Show", showArea))
			{
				if (showArea && IsHidden())
				{
					base.Show(showArea);
					RestoreAutoTextAreas();
					if (jumpPointList.Count > 0)
					{
						((TxJumpPointArea)jumpPointList[0]).GoTo();
					}
				}
				else if (!IsHidden())
				{
					base.Show(showArea);
				}
			}
		}

		/// <summary>
		/// Keeps the user's selection across the deletion. With bDeleteText, the jump points and
		/// the region text are removed. In either case the color is reset to originalBackColor, the
		/// region range is released and the segments are cleared. After this, textRange is null.
		/// </summary>
		public override void Delete(bool bDeleteText)
		{
			using (new TxDocumentLog("TxAutotextArea", "Delete", bDeleteText))
			{
				TextSelection TextSel = txDocument.GetTextSelection(true);
				
				//Try to delete all contained jump points
				if (bDeleteText)
				{
					foreach (TxJumpPointArea jumpPoint in jumpPointList)
					{
						txDocument.DeleteArea(jumpPoint.Id, bDeleteText);
					}
				}
				if (originalBackColor != null)
				{
					RefreshHighlighting((int)originalBackColor);
				}
				if (bDeleteText)
				{
					textRange.SetText("");
				}
				
				if (textRange != null)
				{
					textRange.Delete = true;
					textRange = null;
				}
				
				ClearRangeList();
				
				TextSel.Restore();
			}
		}

		/// <summary>
		/// Checks the caret (SelStart) against each jump point in list order and returns the first
		/// match. At its start the result is AfterArea, at its end BeforeArea, and strictly inside
		/// InsideArea. For example, a jump point at 10–15 with the caret at 15 gives BeforeArea.
		/// </summary>
		internal IJumpPointArea GetCurrentJumpPoint(ref CursorPosition cursorPosition)
		{
			using (new TxDocumentLog("TxAutotextArea", "GetCurrentJumpPoint", cursorPosition))
			{
				//Default location of cursor
				//User has to select some text before or behind or has to position cursor inside on
				//input area.
				cursorPosition = CursorPosition.Invalid;
				
				//Test if there are any known jump points
				if (jumpPointList.Count == 0)
				{
					return null;
				}

				//Get current selection
				int pos = txDocument.TX.SelStart;
				foreach (TxJumpPointArea jumpPoint in jumpPointList)
				{
					if (jumpPoint.StartPosition == pos)
					{
						cursorPosition = CursorPosition.AfterArea;
						return jumpPoint;
					}
					else if (jumpPoint.EndPosition == pos)
					{
						cursorPosition = CursorPosition.BeforeArea;
						return jumpPoint;
					}
					else if (jumpPoint.StartPosition < pos && jumpPoint.EndPosition > pos)
					{
						cursorPosition = CursorPosition.InsideArea;
						return jumpPoint;
					}
				}
				
				return null;
			}
		}

		public override AreaType Type
		{
			get
			{
				return AreaType.AutoText;
			}
		}

		/// <summary>
		/// False until a snapshot with a non-negative length exists; after that, true when the
		/// current fixed text differs in length or content.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				if (originalRange == null || originalRange.length < 0)
				{
					return false;
				}
				SnapShotRange snap = GetSnapShot();
				return (originalRange.length != snap.length || originalRange.text != snap.text);
			}
		}
	}
}
