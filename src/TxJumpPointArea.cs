/*
 * Keeps a bracketed placeholder such as "[...]" in the text and decides when the user has filled
 * it in. A snapshot of the placeholder with its tags is taken at construction and again when the
 * display name changes. Comparing that snapshot with the live text drives GoTo and HasChanged.
 * Initialized stays false while the placeholder is untouched; RemoveMask sets it, and so does a
 * differing display name during loading, and RemoveMask also strips the remaining label pieces.
 * CheckTags runs before most operations to restore a lost bracket or to flag an empty area.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TalleRia.InterActive.Editor;
using TalleRia.InterActive.Editor.TextInterface;
using TalleRia.InterActive.Internal;


namespace TalleRia.InterActive.Editor.Internal.Tx
{
    /// <summary>
    /// Represents a jump point area.
    /// </summary>
    public sealed class TxJumpPointArea : TxArea, IJumpPointArea, IJumpPointAreaEx
    {
        /// <summary>
        /// Snapshot of the placeholder as written into the text, tags included. Its length is kept
        /// separately for the quick check in HasChanged.
        /// </summary>
        private struct SnapShotRange
        {
            public int length;
            public string text;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public TxJumpPointArea()
        {
            TxDocumentLog.MethodTrace("TxJumpPointArea", "TxJumpPointArea");
            // Default label "..." with the snapshot "[...]" of length 5.
            this["SmIaDisplayName"] = "...";
            originalRange.text = "[...]";
            originalRange.length = originalRange.text.Length;
        }

        /// <summary>
        /// Gets an indicator, if the Area is initialized with a Template.
        /// </summary>
        public bool InitialStateChanged
        {
            // True once the placeholder counts as filled in, whether RemoveMask set it or a
            // differing display name during loading did.
            get { return Initialized; }
        }

        /// <summary>
        /// This function is called when an attribute of the area has changed
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="val">Value</param>
        public override void OnAttributeChanged(string key, string val)
        {
            // Only a display name change is handled, with the key compared case-insensitively, and
            // only on an area that is bound to a document and still untouched.
            using (new TxDocumentLog("TxJumpPointArea", "OnAttributeChanged", key, val))
            {
                // handle attributes
                if ((txDocument == null)     // no document yet, ignore
                   || (Initialized != false) // not initialized anymore
                   || (String.Compare(key, "SmIaDisplayName", true) != 0)
                   )// not display name -> we don't care
                {
                    return;
                }

                // get current text and delete field
                TxRange range = this.FieldRange; // text without tags
                // The label currently between the brackets, or null when nothing is between them.
                string oldText = range.GetText();
                // FieldRange registers a new tracked range. Setting Delete lets the caretaker drop
                // it on its next update.
                range.Delete = true;

                // check if we are currently loading
                if ((txDocument.Load == true)     // we are in the process of loading
                   && (val != oldText)            // display name has changed in comparison to TX text
                   )
                {
                    // force Initialize transition, because we are loading
                    Initialized = true;
                    // During loading with a label that differs from the new name, the area was
                    // just marked as filled in, and its loaded text is kept as it is.
                    return;
                }

                // from now on only in edit mode
                originalRange.text = String.Format("{0}{1}{2}", startTag, val, endTag);
                // Example: the display name "Date" gives the snapshot "[Date]" with length 6.
                originalRange.length = originalRange.text.Length;

                // now change text
                if (textRange.GetText() != originalRange.text)
                {
                    // The text is rewritten only when it differs, so an unchanged name causes no
                    // edit and no range update.
                    textRange.SetText(originalRange.text);
                }
            }
        }

        //--- from Area ---//

        /// <summary>
        /// Initializes a new instance of the TxJumpPointArea class.
        /// </summary>
        /// <param name="doc">Parent document.</param>
        /// <param name="id">Unique id.</param>
        /// <param name="info">Optionaly object.</param>
        public override void Initialize(TextDocument doc, int id, object info)
        {
            using (new TxDocumentLog("TxJumpPointArea", "Initialize", doc, id, info))
            {
                if (doc == null)
                {
                    TxDocumentLog.Trace("TxJumpPointArea", "Initialize", "TextDocument is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxJumpPointArea, Initialize: TextDocument is null");
                }

                // base.Initialize binds textRange. Afterwards, typing exactly at the area's start
                // goes in front of the area instead of into it, and an empty area receives the
                // placeholder text.
                base.Initialize(doc, id, info);

                // text shouldn't be inserted into the field
                textRange.InsertionAtTheBeginning = false;

                // TxRange.GetText returns null for an empty range, so the null is mapped to ""
                // before the test.
                if (((textRange.GetText() != null) ? textRange.GetText() : "") == "")
                {
                    textRange.SetText(originalRange.text);
                }
            }
        }

        /// <summary>
        /// This function is called, when the area should be deleted.
        /// </summary>
        /// <param name="bDeleteText">deleteoption</param>
        public override void Delete(bool bDeleteText)
        {
            using (new TxDocumentLog("TxJumpPointArea", "Delete", bDeleteText))
            {
                // Runs only when the text is to stay and the area has text; otherwise the base
                // class deletes directly.
                if ((!bDeleteText && textRange != null) && (textRange.GetText() != null))
                {
                    CheckTags(); // re-insert outer tags if necessary

                    string s = FieldRange.GetText(); // text without tags

                    // if the displayed text corresponds to the display name, the JumpPoint has not been masked
                    // and it shall be deleted with its text.
                    if (s != null && s == this["SmIaDisplayName"])
                    {
                        // An untouched placeholder, whose label equals the display name, is
                        // removed together with its text.
                        base.Delete(true);
                        return;
                    }

                    // else the JumpPoint's end maybe is masked. In this case we have to remove the tags and do not remove it
                    RemoveMask();                 
                    
                    // if the ending tag has been removed, the area should not be deleted, but joined with the following one
                    TxRange shorter = txDocument.RC.CreateRange(StartPosition, StartPosition + 1);
                    // After RemoveMask and its closing CheckTags, the area's first and last
                    // characters are the brackets. They are cleared so only the entered text
                    // remains. Both temporary ranges are flagged so the caretaker drops them.
                    shorter.SetText("");
                    shorter.Delete = true;
                    
                    TxRange differenter = txDocument.RC.CreateRange(EndPosition - 1, EndPosition);
                    differenter.SetText("");
                    differenter.Delete = true;
                }

                base.Delete(bDeleteText);
            }
        }

        #region IJumpPointArea members

        /// <summary>
        /// Moves the cursor inside the JumpPoint area.
        /// </summary>
        public void GoTo()
        {
            using (new TxDocumentLog("TxJumpPointArea", "GoTo"))
            {
                CheckTags();

                // put cursor at end of 'enabled' JumpPoint (after endTag). Put cursor inside of masked one (after startTag).
                if (originalRange.text != textRange.GetText()) // jump point is masked
                {
                    // The text differs from the snapshot, so something was typed: the caret goes
                    // just before the closing bracket with no selection.
                    txDocument.TX.SelStart = textRange.End - 1;
                    txDocument.TX.SelLength = 0;
                }
                else // enabled
                {
                    // Untouched placeholder: the label between the brackets is selected so new
                    // input replaces it. Example: "[...]" at 10..15 gives SelStart 11 and
                    // SelLength 3.
                    txDocument.TX.SelStart = textRange.Start + 1;
                    txDocument.TX.SelLength = (textRange.End - 1) - (textRange.Start + 1);
                }
            }
        }

        /// <summary>
        /// Get the text of this TX JumpPoint area
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            using (new TxDocumentLog("TxJumpPointArea", "GetText"))
            {
                string result = this.textRange.GetText();

                // Don't return null, if range is empty
                if (result == null)
                {
                    // An empty range yields null from TxRange.GetText, so callers get "" instead.
                    return "";
                }
                else
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// Get the masked text for JumpPoints, bounding field covered by masked Autotexts, digits and comments
        /// </summary>
        /// <returns>text of the JumpPoint with masked Autotexts, digits and comments</returns>
        private string GetFieldTextForRemoveMask()
        {
            TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "Area Start= " + StartPosition.ToString() + "; End=" + EndPosition.ToString() + "; Id=" + areaId.ToString() + ";", SmIaErrorLevel.Debug);

            string txt = (textRange.GetText() != null) ? textRange.GetText() : "";
            TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "text = \"" + txt + "\"", SmIaErrorLevel.Debug);

            // Without child areas the text is returned as read, less its brackets.
            ArrayList children = txDocument.GetChildren(this, null, false);
            if (children == null || children.Count == 0 )
            {
                return txt.Trim(new char[] { startTag, endTag });
            }

            TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "children.Count = " + children.Count.ToString() + ";", SmIaErrorLevel.Debug);

            StringBuilder result = new StringBuilder();
            int index = 0;

            foreach (TxArea child in children)
            {
                TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "child.Id = " + child.Id.ToString() + "; child.Type = " + child.Type.ToString() + ";" + ((child.Range != null) ? " child.StartPosition = " + child.StartPosition.ToString() + "; child.EndPosition = " + child.EndPosition.ToString() + "; child.Delete = " + child.Range.Delete.ToString() + ";" : "child.Range == null;"), SmIaErrorLevel.Debug);

  
                // Children without a range are skipped and their text stays.
                if (child.Range != null)
                {
                    int childStart = child.StartPosition - this.StartPosition;

                    TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "index = " + index.ToString() + "; child.StartPosition = " + child.StartPosition.ToString() + "; StartPosition = " + StartPosition.ToString() + ";", SmIaErrorLevel.Debug);

                    // Copies the plain text between the previous child and this one. A child
                    // starting before index adds no gap text.
                    if (childStart >= index)
                    {
                        result.Append(txt.Substring(index, childStart - index));
                    }
                    TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "child.EndPosition = " + child.EndPosition.ToString() + ";", SmIaErrorLevel.Debug);

                    // Offsets are relative to this area's start, and each replacement keeps the
                    // child's length, so the result lines up with the area text character for
                    // character.
                    int childLen = (child.EndPosition - child.StartPosition);
                    for (int i = 0; i < childLen; i++)
                    {
                        result.Append('\u0001');
                    }

                    index = childStart + childLen;
                    TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "end index = " + index.ToString() + "; builder = \"" + result.ToString() + "\"", SmIaErrorLevel.Debug);
                }
            }

            if (index < txt.Length)
            {
                TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "final index = " + index.ToString() + "; builder = \"" + result.ToString() + "\"", SmIaErrorLevel.Debug);
                result.Append(txt.Substring(index));
            }

            TxDocumentLog.Trace("TxJumpPointArea", "GetFieldTextForRemoveMask", "Result = \"" + result.ToString() + "\"", SmIaErrorLevel.Debug);

            // Trim removes every leading and trailing bracket, not just one at each end.
            return result.ToString().Trim(new char[] { startTag, endTag });
        }

        /// <summary>
        /// Removes a mask of a masked JumpPoint: deletes the embracing tags.
        /// </summary>
        public void RemoveMask()
        {
            using (new TxDocumentLog("TxJumpPointArea", "RemoveMask"))
            {
                // The area is marked as filled in first, so it stays marked even when no label
                // piece is found below.
                Initialized = true;

                // Example: label "Something" with masked text "SometXYZhing" matches neither end
                // below and is handled by the split loop.
                string jumpPointText = this.GetFieldTextForRemoveMask();
                // remove startTag and endTag
                string jumpPointTextWithoutTags = originalRange.text.Trim(new char[] { startTag, endTag });

                // investigate how much multiple tags were inserted
                if (jumpPointText.EndsWith(jumpPointTextWithoutTags))
                {
                    // endTag was multiplied
                    TxRange shorter = txDocument.RC.CreateRange(FieldRange.Start + (jumpPointText.Length - jumpPointTextWithoutTags.Length), FieldRange.End);
                    // Typed text comes before the label, as in "abcSomething": the trailing label,
                    // from offset 3 to the field end, is cleared.
                    shorter.SetText("");
                    shorter.Delete = true;
                }
                else if (jumpPointText.StartsWith(jumpPointTextWithoutTags))
                {
                    // startTag was multiplied -> probably never happens
                    TxRange shorter = txDocument.RC.CreateRange(FieldRange.Start, FieldRange.Start + jumpPointTextWithoutTags.Length);
                    // The label comes first with typed text after it: the leading label characters
                    // are cleared.
                    shorter.SetText("");
                    shorter.Delete = true;
                }
                else
                {
                    // loop thru text pieces of the jump point label to investigate where the tags should be deleted 
                    int index;
                    // Tries every split of the label, longest head first, to find where the user
                    // typed inside it. index ends at 0 when no split fits.
                    for (index = jumpPointTextWithoutTags.Length - 1; index > 0; index--)
                    {
                        string pieceOfStart = jumpPointTextWithoutTags.Substring(0, index);
                        string pieceOfEnd = jumpPointTextWithoutTags.Substring(index, jumpPointTextWithoutTags.Length - index);
                        if (jumpPointText.StartsWith(pieceOfStart) && jumpPointText.EndsWith(pieceOfEnd))
                        {
                            // for example pieceOfStart = [Somet & pieceOfEnd = hing]
                            int difference = jumpPointText.Length - index;
                            // This is the count of characters typed between head and tail.
                            // Example: "SometXYZhing" against "Something" at index 5 gives 12 - 5
                            // - 4 = 3, so the head covers offsets 0..5 and the tail covers 8..12.
                            difference -= jumpPointTextWithoutTags.Length - index; // for example jumpPointText = [Something!!! - one ! is in empty area

                            // A negative count means head and tail overlap in a text shorter than
                            // the label. Nothing is removed, but index stays above 0, so the caret
                            // is still moved.
                            if (difference < 0)
                            {
                                break;
                            }

                            // Both ranges are created before either is cleared, so their offsets
                            // come from the unchanged text.
                            TxRange start = txDocument.RC.CreateRange(FieldRange.Start, FieldRange.Start + index);
                            TxRange end = txDocument.RC.CreateRange(FieldRange.Start + index + difference, FieldRange.End);

                            // The tail is cleared first. It lies after the head, so the
                            // caretaker's adjustment leaves the head range where it is.
                            end.SetText("");
                            start.SetText("");

                            end.Delete = true;
                            start.Delete = true;
                            break;
                        }
                    }

                    // no matches -> someone avoid the masking, maybe not our problem -> leave masked
                    if (index == 0)
                    {
                        // No split fits: nothing is removed and the caret is left where it is.
                        CheckTags();
                        return;
                    }
                }

                CheckTags();

                // put cursor at end
                txDocument.TX.SelStart = FieldRange.End;
                // The caret goes to the end of the text between the brackets.
                txDocument.TX.SelLength = 0;
            }
        }
        #endregion

        #region own private methods

        /// <summary>
        /// Puts back an opening or closing bracket the user removed, or flags an empty area through
        /// ToDelete. The selection is saved and restored around each rewrite so the caret does not
        /// move with it.
        /// </summary>
        private void CheckTags()
        {
            string jp = textRange.GetText();
            if (jp != null) // we leave the JumpPoint empty, in order to remove the tags it is enough to delete all text
            {
                // Prepending forces TxRange.SetText into a full rewrite, because the new text no
                // longer starts with the old one.
                if (jp[0] != startTag)
                {
                    jp = startTag + jp;
                    txDocument.StoreSelection();
                    textRange.SetText(jp);
                    txDocument.RestoreSelection();
                    TxDocumentLog.Trace("TxJumpPointArea", "CheckTags", "startTag restored. Text=\"" + jp + "\"; Id=" + areaId.ToString() + ";", SmIaErrorLevel.Debug);
                }

                // Appending keeps the old text as a prefix, so SetText normally inserts only the
                // bracket at the end.
                if (jp[jp.Length - 1] != endTag)
                {
                    jp = jp + endTag;
                    txDocument.StoreSelection();
                    textRange.SetText(jp);
                    txDocument.RestoreSelection();
                    TxDocumentLog.Trace("TxJumpPointArea", "CheckTags", "endTag restored. Text=\"" + jp + "\"; Id=" + areaId.ToString() + ";", SmIaErrorLevel.Debug);
                }
            }
            else
            {
                ToDelete = true;
                TxDocumentLog.Trace("TxJumpPointArea", "CheckTags", "Area empty -> delete. Id=" + areaId.ToString() + ";", SmIaErrorLevel.Debug);

            }
        }

        #endregion //own private methods

        /// <summary>
        /// returns true, when the user has changed the initial content. 
        /// </summary>
        public bool HasChanged
        {
            // CheckTags runs first so a lost bracket does not count as a change. A filled-in area
            // reports false. Otherwise a length different from the snapshot is enough, for example
            // 8 characters against the 5 of "[...]", and equal lengths fall back to comparing the
            // text.
            get
            {
                // be sure that the surrounding tags are present
                this.CheckTags();

                // Basically JumpPoint areas shouldn't have changed
                if (Initialized)
                    return false;

                // assume the jump point area has changed if it has not the same length as when masked
                if (originalRange.length != textRange.End - textRange.Start)
                    return true;

                return (originalRange.text != textRange.GetText());
            }
        }

        /// <summary>
        /// Get the type of the Area.
        /// </summary>
        public override AreaType Type
        {
            get { return AreaType.JumpPoint; }
        }

        //--- from AreaImp ---//
        internal TxRange FieldRange
        {
            get
            {
                // Each read registers a new tracked range with the caretaker. Callers flag it
                // Delete when done so it is dropped.
                TxRange tmpRange = textRange.Duplicate();
                // Only a range of at least two characters is shrunk by its brackets. "[]" becomes
                // an empty range between them, while a single character is returned whole.
                if (tmpRange.End > tmpRange.Start && tmpRange.Length > 1)
                {
                    tmpRange.Start++;
                    tmpRange.End--;
                }
                return tmpRange;
            }
        }
        /// <summary>
        /// Set by CheckTags when the area has no text left.
        /// </summary>
        internal bool ToDelete;
        internal bool Masked
        {
            get
            {
                return (Initialized == false);
            }
        }
        internal bool Initialized
        {
            get
            {
                return this.initialized;
            }
            set
            {
                this.initialized = value;
            }
        }
        /// <summary>
        /// False until the placeholder counts as filled in; Masked is its negation.
        /// </summary>
        private bool initialized = false;

        private SnapShotRange originalRange;

        private const char startTag = '[';
        private const char endTag = ']';
    }//TxJumpPoint
}
