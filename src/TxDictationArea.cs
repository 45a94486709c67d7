/*
 * Holds dictated text in an editor area. Positions passed in and returned are offsets from the
 * area start, and are converted to document positions by adding textRange.Start. A character with
 * value 1 in the text marks a split point: GetText splits the area there, and ReplaceSelection
 * strips such characters from incoming text. SetTextFromTo covers replacing the whole area,
 * appending at the end and replacing an inner span.
 */
using System;
using System.Configuration;
using TalleRia.InterActive.Editor.Internal;
using TalleRia.InterActive.Editor.TextInterface;

using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public sealed class TxDictationArea : TxArea, IDictationArea
	{
		public TxDictationArea()
		{
			TxDocumentLog.MethodTrace("TxDictationArea", "TxDictationArea", "");
		}
		
		/// <summary>
		/// Removes every character with value 1, one occurrence per pass; null is returned
		/// unchanged.
		/// </summary>
		private string RemoveBinaryCharacters(string text)
		{
			if (text != null)
			{
				int idx = -1;
				while((idx = text.IndexOf('\u0001')) >= 0)
				{
					text = text.Remove(idx, 1);
				}
			}
			return text;
		}

		/// <summary>
		/// When the MarkAreas setting is exactly "1", the text is wrapped in square brackets, with
		/// null treated as empty. Otherwise the text is returned as given, including null.
		/// </summary>
		private string PrepareText(string text)
		{
			using(new TxDocumentLog("TxDictationArea", "PrepareText", text))
			{
				//Test if area should be marked with '[' and ']'
				string setting = ConfigurationSettings.AppSettings.Get("MarkAreas");
				if (setting != null && setting == "1")
				{
					if (text == null)
					{
						return "[]";
					}
					return "[" + text + "]";
				}
					
				return text;
			}
		}
		
		private void SetForeColor()
		{
			TxDocumentLog.MethodTrace("TxDictationArea", "SetForeColor");
			
			// A negative foreColor leaves the text color untouched.
			if (foreColor < 0)
			{
				return;
			}
			
			textRange.ForeColor = foreColor;
		}
	
		//Returns the current split-point of the dictation-area
		// -1  : area contains no split position
		// >-1 : split position
		internal int GetSplitPoint()
		{
			using (new TxDocumentLog("TxDictationArea", "GetSplitPoint"))
			{
				if (textRange == null || textRange.GetText() == null)
				{
					TxDocumentLog.Trace("TxDictationArea", "GetSplitPoint", (textRange == null ? "textRange==null" : "textRange.GetText()==null"), SmIaErrorLevel.Verbose);
					return -1;
				}
				string strText = textRange.GetText();
				// Only the first marker counts. For example, with the area at 40 and the marker at
				// index 3, the result is 43.
				for (int i = 0; i < strText.Length; i++)
				{
					int val = (int)strText[i];
					if (val == 1)
					{
						return StartPosition + i;
					}
				}
				return -1;
			}
		}
	
		/// <summary>
		/// When a split marker exists, the caret is parked at the marker, the area is split there,
		/// and the user's selection is restored afterwards. The returned text is this area's text
		/// after the split.
		/// </summary>
		public string GetText(out ISplitInfo splitInfo)
		{
			using (new TxDocumentLog("TxDictationArea", "GetText"))
			{
				splitInfo = null;
				int index = GetSplitPoint();
				if (index >= 0)
				{
					TxSelection restoreSelection = StoreSelection();
					txDocument.TX.SelStart = index;
					txDocument.TX.SelLength = 0;
					splitInfo = txDocument.SplitArea(this, index, false);
					RestoreSelection(restoreSelection);
				}
				return textRange.GetText();
			}
		}
		
		/// <summary>
		/// Emptiness is checked before writing, because FreeNestedArea is called only for an area
		/// that was empty beforehand.
		/// </summary>
		public void SetText(string text)
		{
			using (new TxDocumentLog("TxDictationArea", "SetText", text))
			{
				bool isEmpty = (textRange.GetText() == null || textRange.GetText() == "");
				
				SetForeColor();
				
				textRange.SetText(PrepareText(text));
			
				if (isEmpty)
				{
					txDocument.FreeNestedArea(this);
				}
			}
		}

		/// <summary>
		/// Replaces the span between two area offsets, swapping them if reversed, and leaves the
		/// caret after the new text. For example, in an area at 100–120, from 5 and to 8 replace
		/// document positions 105–108.
		/// </summary>
		public void SetTextFromTo(string text, int fromPos, int toPos)
		{
			using(new TxDocumentLog("TxDictationArea", "SetTextFromTo", text, fromPos, toPos))
			{
				txDocument.Locked++;
				// Locked is raised first, so each throw below lowers it again before leaving.
				if (text == null)
				{
					txDocument.Locked--;
					TxDocumentLog.Trace("TxDictationArea", "SetTextFromTo", "text is null", SmIaErrorLevel.Normal);
					throw new ArgumentNullException("TxDictationArea, SetTextFromTo: text is null");
				}
				if (fromPos > toPos)
				{
					int helpIdx = toPos;
					toPos = fromPos;
					fromPos = helpIdx;
				}
	
				fromPos = textRange.Start + fromPos;
				toPos = textRange.Start + toPos;
				if (fromPos < textRange.Start || toPos > textRange.End || fromPos > textRange.End || toPos < textRange.Start)
				{
					txDocument.Locked--;
					TxDocumentLog.Trace("TxDictationArea", "SetTextFromTo", "Selection out of area, from < start = " + (fromPos < textRange.Start) + ", to > end = " + (toPos > textRange.End) + ", from > end = " + (fromPos > textRange.End) + ", to < start" + (toPos < textRange.Start), SmIaErrorLevel.Normal);
					throw new IndexOutOfRangeException("Selection out of area");
				}
				if (fromPos == textRange.Start && toPos == textRange.End)
				{
					SetText(text);
					SelectFromTo(textRange.Length, textRange.Length);
				}
				else if (fromPos == textRange.End)
				{
					// A marked area's text already holds its brackets, which SetText adds again.
					string oldText = textRange.GetText();
					if (oldText.Length >= 2 && PrepareText(oldText.Substring(1, oldText.Length - 2)) == oldText)
					{
						oldText = oldText.Substring(1, oldText.Length - 2);
					}
					SetText(oldText + text);
					SelectFromTo(textRange.GetText().Length, textRange.GetText().Length);
				}
				else
				{
					// An inner replacement goes through a temporary range, so only the selected
					// span changes.
					TxRange tempRange = txDocument.RC.CreateRange(fromPos, toPos);
					tempRange.SetText(text, false);
					tempRange.Delete = true;
					int endPos = tempRange.End - textRange.Start;
					SelectFromTo(endPos, endPos);
				}
				SetForeColor();
				txDocument.Locked--;
			}
		}

		public void ReplaceSelection(string text)
		{
			using (new TxDocumentLog("TxDictationArea", "ReplaceSelection", text))
			{
				TxDocumentLog.Trace("TxDictationArea", "ReplaceSelection", "Selection within Range: SelStart-RangeStart: " + (txDocument.TX.SelStart - textRange.Start)
				                                                           
                                                                          + "\tSelStart+SelLength-RangeStart: " + (txDocument.TX.SelStart + txDocument.TX.SelLength - textRange.Start), SmIaErrorLevel.Debug);
				// A selection that reaches outside the area produces offsets that make
				// SetTextFromTo throw.
				SetTextFromTo(RemoveBinaryCharacters(text), txDocument.TX.SelStart - textRange.Start, txDocument.TX.SelStart + txDocument.TX.SelLength - textRange.Start);
			}
		}

		public void SelectFromTo(int fromPos, int toPos)
		{
			using(new TxDocumentLog("TxDictationArea", "SelectFromTo", fromPos, toPos))
			{
				if (fromPos > toPos)
				{
					int helpIdx = toPos;
					toPos = fromPos;
					fromPos = helpIdx;
				}
				// After swapping, both offsets must lie between 0 and Length, or
				// IndexOutOfRangeException is thrown.
				int selStart = textRange.Start + fromPos;
				int selEnd = textRange.Start + toPos;
				if (selStart > textRange.End || selStart < textRange.Start || selEnd > textRange.End || selEnd < textRange.Start)
				{
					TxDocumentLog.Trace("TxDictationArea", "SelectFromTo", "Position out of area", SmIaErrorLevel.Normal);
					throw new IndexOutOfRangeException("Position out of area");
				}
				txDocument.TX.SelStart = selStart;
				txDocument.TX.SelLength = selEnd - selStart;
			}
		}

		public int SelectionStart
		{
			get
			{
				int intersectionStart = 0;
				int intersectionEnd = 0;
				// Returns the start of the overlap between the selection and the area as an
				// offset, or -1 when Helper.Intersection reports a negative result.
				if (Helper.Intersection(textRange.Start, textRange.End, txDocument.TX.SelStart, txDocument.TX.SelStart+txDocument.TX.SelLength, out intersectionStart, out intersectionEnd) >= 0)
				{
					int selStart = intersectionStart - textRange.Start;
					TxDocumentLog.MethodTrace("TxDictationArea", "SelectionStart", string.Format("returns {0}", selStart));
					return selStart;
				}
				TxDocumentLog.MethodTrace("TxDictationArea", "SelectionStart", "returns -1");
				return -1;
			}
		}

		public int SelectionEnd
		{
			get
			{
				int intersectionStart = 0;
				int intersectionEnd = 0;
				// Same overlap test as SelectionStart, but returns the end of the overlap.
				if (Helper.Intersection(textRange.Start, textRange.End, txDocument.TX.SelStart, txDocument.TX.SelStart+txDocument.TX.SelLength, out intersectionStart, out intersectionEnd) >= 0)
				{
					int selEnd = intersectionEnd - textRange.Start;
					TxDocumentLog.MethodTrace("TxDictationArea", "SelectionEnd", string.Format("returns {0}", selEnd));
					return selEnd;
				}
				TxDocumentLog.MethodTrace("TxDictationArea", "SelectionEnd", "returns -1");
				return -1;
			}
		}

		public int Length
		{
			get
			{
				return (textRange.End - textRange.Start);
			}
		}

		public override AreaType Type
		{
			get
			{
				return AreaType.Dictation;
			}
		}
	}
}
