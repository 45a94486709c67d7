/*
 * Tracks character spans of the text control so they keep pointing at the same text while it is
 * edited. A TxRange holds a start and end offset, rewrites its text through the control's
 * selection and reports the length change to its TxRangeCaretaker. The caretaker keeps every range
 * made by CreateRange and hooks the control's key and change events. At key down it snapshots
 * caret, selection and text length in a TxDelta; at key up it turns the difference into one
 * UpdateRanges call that shifts, grows, shrinks or collapses each range through AdjustRange.
 * Ranges flagged Delete are dropped from its list during that pass.
 */
using System;
using System.Diagnostics;
using TalleRia.InterActive.Internal;


namespace TalleRia.InterActive.Editor.Internal.Tx
{
    /// <summary>
    /// Represents a TX Text Range.
    /// </summary>
    public sealed class TxRange
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="tx">Instance of the tx.</param>
        /// <param name="rc">Instance of the hashtable.</param>
        public TxRange(ITXTextControl tx, TxRangeCaretaker rc)
        {
            using (new TxDocumentLog("TxRange", "TxRange", tx, rc))
            {
                if (tx == null)
                {
                    TxDocumentLog.Trace("TxRange", "TxRange", "TXTextControl is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxRange, TxRange: TXTextControl is null");
                }
                if (rc == null)
                {
                    TxDocumentLog.Trace("TxRange", "TxRange", "TxRangeCaretaker is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxRange, TxRange: TxRangeCaretaker is null");
                }

                //init var
                this.iBackColor = 0xFFFFFF;
                // -1 means no foreground colour: SetText applies ForeColor only for other values.
                this.iForeColor = -1;
                this.m_bUpdate = true;
                this.m_bInsertionAtTheBeginning = true;
                this.m_bDelete = false;
                this.m_bDrawBackColor = false;
                this.m_bDrawForeColor = false;

                //set tx-refs		
                this.txDocument = tx;
                // Both references are set before the Start and End setters run, because those
                // setters check against the control's text length. The new range starts empty at
                // the caret and is adjusted by the caretaker only if CreateRange put it in the
                // list.
                this.txRangeCare = rc;

                //Range ist by default empty
                this.Start = this.End = this.txDocument.SelStart;
            }//using
        }//TxRange

        #region AreaProperties

        /// <summary>
        /// Starting position of this range inside the body of the document
        /// </summary>
        public int Start
        {
            get
            {
                return this.m_Start;
            }
            set
            {
                // Accepts 0 up to the text length inclusive, so a range may end right after the
                // last character. Start is not checked against End.
                if ((value < 0) || (value > this.txDocument.Text.Length))
                {
                    TxDocumentLog.Trace("TxRange", "Start", "value is out of bounds: " + value.ToString(), SmIaErrorLevel.Error);
                    throw new System.ArgumentOutOfRangeException("TxRange, Start: value is out of bounds");
                }
                else
                {
                    this.m_Start = value;
                }
            }
        }

        /// <summary>
        /// Ending position of this range inside the body of the document
        /// </summary>
        public int End
        {
            get
            {
                return this.m_End;
            }
            set
            {
                // Same bounds as Start. Setting End below Start is allowed, and GetText then
                // returns "".
                if ((value < 0) || (value > this.txDocument.Text.Length))
                {
                    TxDocumentLog.Trace("TxRange", "End", "value is out of bounds: " + value.ToString() + ", " + this.txDocument.Text.Length, SmIaErrorLevel.Error);
                    throw new System.ArgumentOutOfRangeException("TxRange, End: value is out of bounds");
                }
                else
                {
                    this.m_End = value;
                }
            }
        }

        /// <summary>
        /// Lenght of this range inside the body of the document
        /// </summary>
        public int Length
        {
            get
            {
                // Negative while Start is past End.
                return this.m_End - this.m_Start;
            }
        }

        /// <summary>
        /// Foreground color of the range
        /// </summary>
        public int ForeColor
        {
            get
            {
                return this.iForeColor;
            }
            set
            {
                this.iForeColor = value;
            }
        }

        /// <summary>
        /// Background color of the range
        /// </summary>
        public int BackColor
        {
            get
            {
                return this.iBackColor;
            }
            set
            {
                this.iBackColor = value;
            }
        }

        /// <summary>
        /// Flag that indicates whether range has to be deleted or not
        /// </summary>
        public bool Delete
        {
            get
            {
                return this.m_bDelete;
            }
            set
            {
                // Once this is set, the next UpdateRanges stops adjusting the range and removes it
                // from the caretaker's list.
                this.m_bDelete = value;
            }
        }

        /// <summary>
        /// Flag that indicates whether range has to be updated after document's body modification
        /// </summary>
        public bool Update
        {
            get
            {
                return this.m_bUpdate;
            }
            set
            {
                // When false, the next UpdateRanges leaves this range unadjusted once and sets the
                // flag back to true.
                this.m_bUpdate = value;
            }
        }

        /// <summary>
        /// Flag that indicates whether text should be inserted into the range or not
        /// </summary>
        public bool InsertionAtTheBeginning
        {
            get
            {
                return this.m_bInsertionAtTheBeginning;
            }
            set
            {
                // When false, text inserted exactly at Start moves the range forward instead of
                // growing it.
                this.m_bInsertionAtTheBeginning = value;
            }
        }

        #endregion //AreaProperties

        #region AreaMethods

        /// <summary>
        /// Sets the cursor to start of the area.
        /// </summary>
        public void GotoStart()
        {
            TxDocumentLog.MethodTrace("TxRange", "GotoStart");
            this.txDocument.SelStart = this.Start;
            this.txDocument.SelLength = 0;
        }

        /// <summary>
        /// Sets the cursor to end of the area.
        /// </summary>
        public void GotoEnd()
        {
            TxDocumentLog.MethodTrace("TxRange", "GotoEnd");
            this.txDocument.SelStart = this.End;
            this.txDocument.SelLength = 0;
        }

        /// <summary>
        /// Create a duplicate of the current area.
        /// </summary>
        public TxRange Duplicate()
        {
            TxDocumentLog.MethodTrace("TxRange", "Duplicate");
            // The copy is registered with the caretaker and stays tracked until its Delete flag is
            // set.
            return this.txRangeCare.CreateRange(this.Start, this.End);
        }

        /// <summary>
        /// Adjust the foreground color of the range
        /// </summary>
        /// <param name="iColor">foreground color of the range</param>
        public void SetForeColor(int iColor)
        {
            using (new TxDocumentLog("TxRange", "SetForeColor", iColor))
            {
                // The flag sends SetText down the full-rewrite path, so rewriting the same text
                // applies the colour to all of it.
                m_bDrawForeColor = true;
                this.ForeColor = iColor;
                SetText(GetText());
            }
        }

        /// <summary>
        /// Adjust the background color of the range 
        /// </summary>
        /// <param name="iColor">background color of the range</param>
        public void SetBackColor(int iColor)
        {
            using (new TxDocumentLog("TxRange", "SetBackColor", iColor))
            {
                // The flag makes SetText format the whole range with the background colour after
                // writing, once.
                m_bDrawBackColor = true;
                this.BackColor = iColor;
                SetText(GetText());
            }
        }

        /// <summary>
        /// Set text to range and update range's body in the document
        /// </summary>
        /// <param name="sText">text to set</param>
        public void SetText(string sText)
        {
            // Inserts only the added tail when the new text extends the old one.
            SetText(sText, true);
        }

        /// <summary>
        /// Set text to range and update range's body in the document
        /// </summary>
        /// <param name="sText">text to set</param>
        /// <param name="bInsertDifference"> should add difference text</param>
        public void SetText(string sText, bool bInsertDifference)
        {
            // Writes through the control's selection, sets End to Start plus the new length, and
            // restores formatting and selection. It then reports the position and length change to
            // the caretaker. The range's own Update flag is cleared first, so that report adjusts
            // only the other ranges; this range already holds its new End.
            using (new TxDocumentLog("TxRange", "SetText", sText))
            {
                // A null text changes nothing, not even the stored colour requests.
                if (sText == null) return;

                //Store current styles.
                bool bLocalFormatting = txDocument.FormatSelection;
                // Taken before any edit: a caret anywhere from Start to End inclusive is later
                // moved to the new End.
                bool bCaretInText = (txDocument.SelStart >= this.Start) && (txDocument.SelStart <= this.End);

                //Store current selection
                StoreSelection();

                //if ForeColor is set and not depricated, change ForeColor 
                if (this.iForeColor != -1)
                {
                    // With FormatSelection on, the colour set here applies to the text inserted
                    // next.
                    txDocument.FormatSelection = true;
                    txDocument.ForeColor = (uint)this.iForeColor;
                }

                int iPos = txDocument.SelStart;
                // Signed length change. Example: the range "[ab" at 10..13 set to "[ab]" gives
                // iAmount 1, inserts "]" at 13 and makes End 14. Without the cleared Update flag,
                // the caretaker's AdjustRange(13, 1, ...) would push End on to 15.
                int iAmount = sText.Length - (End - Start);
                string s = txDocument.Text.Substring(Start, End - Start);

                //If m_bDrawForeColor is True, REPLACE whole text in textcontrol with new build-up text 
                //to assure a correct coloring.
                //Otherwise no color indication is shown.
                if (bInsertDifference && !m_bDrawForeColor && sText.StartsWith(s))
                {
                    // replace only difference at end of area
                    string sDifference = sText.Substring(s.Length);
                    // An equal text leaves sDifference empty, so nothing is written and iPos keeps
                    // the caret position while iAmount is 0.
                    if (sDifference.Length > 0)
                    {
                        try
                        {
                            // Inserting at End leaves the existing characters and their formatting
                            // untouched.
                            txDocument.SelStart = End;
                            txDocument.SelLength = 0;
                            txDocument.SelText = sDifference;
                            iPos = End;
                        }
                        catch (Exception ex)
                        {
                            // Errors from the control are only logged; the steps below still run.
                            TxDocumentLog.Trace("SmIaTxRange", "SetText (substring)", ex.ToString(), SmIaErrorLevel.Error);
                        }
                    }
                }
                else
                {
                    // replace whole text

                    try
                    {
                        // Selecting the whole range and writing replaces it in one step, so all
                        // new characters take the current format.
                        txDocument.SelStart = Start;
                        txDocument.SelLength = End - Start;
                        txDocument.SelText = sText;
                        iPos = Start;
                    }
                    catch (Exception ex)
                    {
                        TxDocumentLog.Trace("SmIaTxRange", "SetText (fullstring)", ex.ToString(), SmIaErrorLevel.Error);
                    }

                    // Fore-colour drawing is a one-shot request, consumed by this full rewrite.
                    m_bDrawForeColor = false;
                }

                //update range length
                End = Start + sText.Length;
                
                 // color only last added part
                //alternatively "color given text part" can be programmed here
                if (m_bDrawBackColor && ((this.iBackColor & 0x1000000) == 0))
                {
                    // Back-colour drawing is also one-shot and runs only while bit 0x1000000 of
                    // the colour is clear. It changes the selection, which the restore below puts
                    // back.
                    m_bDrawBackColor = false;

                    txDocument.SelStart = Start;
                    txDocument.SelLength = End - Start;
                    txDocument.FormatSelection = true;
                    txDocument.TextBkColor = (uint)this.iBackColor;
                }
               

                //After adding text to a range, that range shouldn't be updated
                //-> reset update flag, because while calling setText via SendMessage the range on which
                //update should be occur isn't know yet.
                m_bUpdate = false;

                //Restore style
                txDocument.FormatSelection = bLocalFormatting;
                //Restore selection
                RestoreSelection(End, iAmount, bCaretInText);

                //update other ranges too;
                txRangeCare.UpdateRanges(iPos, iAmount, 0, bInsertDifference);
            }
        }

        /// <summary>
        /// Get text from range
        /// </summary>
        /// <returns>any text</returns>
        public string GetText()
        {
            using (new TxDocumentLog("TxRange", "GetText"))
            {
                // An empty range yields null rather than "", which CheckTags in jump points uses
                // to detect an empty area.
                if (this.Start == this.End)
                {
                    return null;
                }
                else if (this.Start > this.End)
                {
                    TxDocumentLog.Trace("TxRange", "GetText", "Startposition is bigger than end position (" + this.Start.ToString() + " : " + this.End.ToString() + ")", SmIaErrorLevel.Debug);
                    return "";
                }
                else
                {
                    return txDocument.Text.Substring(Start, End - Start);
                }
            }
        }

        /// <summary>
        /// Selects range inside the body of the document
        /// </summary>
        public void Select()
        {
            TxDocumentLog.MethodTrace("TxRange", "Select");
            txDocument.SelStart = Start;
            txDocument.SelLength = End - Start;
        }

        /// <summary>
        /// Internal Only - Can be called if a document action (delete, insert, cut ... text) is performed. 
        /// Behaviour can be tested very well with an undo-action for example. 
        /// This method will adjust area-text-positions according their position to the changed text
        /// </summary>
        /// <param name="iPos">text-postion inside the document for insertion or deletion. Negative values are legal when text is deleted. Deleting is indicated by parameter  iAmount</param>
        /// <param name="iAmount">amount of chars that were inserted or removed an iPos</param>
        /// <param name="iSelLen">shows if text was "selected" and pressing the "delete-key" was hit. This is te lenght of the selected text</param>
        /// <param name="bNoExtension">if Insertion is done at beginning of an area (other case than normal delehting or input), the area isn't extended</param>
        public void AdjustRange(int iPos, int iAmount, int iSelLen, bool bNoExtension)
        {
            // This branch needs a selection and iAmount >= -iSelLen, as when the selection is
            // overtyped or deleted; iAmount is then the inserted length minus iSelLen. Besides the
            // cases with examples, a selection inside the range moves End by iAmount, and one
            // starting in the range and reaching End or beyond cuts End back to iPos. Larger
            // removals, and changes without a selection, go to the second branch.
            if (iSelLen > 0 && iAmount >= -iSelLen)
            {
                // selected text
                if (iPos <= Start  &&  iPos + iSelLen >= End)
                {
                    // delete range - selected text begins before start or text was removed but something remained (e.g. OBJECT_START field)
                    Delete = true;
                    // The selection covers the whole range, so the range collapses at iPos and is
                    // flagged for removal.
                    Start = iPos;
                    End = iPos;
                }
                else if ((iPos + iSelLen) < Start  ||  ((iPos + iSelLen) == Start  &&  !InsertionAtTheBeginning))
                {
                    // move range - selected text ends after range end and insertion mode doesn't affect range
                    Start += iAmount;
                    // The selection ends before Start, or exactly at Start with insertion at the
                    // beginning off, so the whole range shifts.
                    End += iAmount;
                }
                else if (iPos >= Start  &&  iPos + iSelLen < End)
                {
                    // end of range remains unchanged since selected text doesn't reach it
                    End += iAmount;
                }
                else if (iPos >= Start  &&  iPos <= End  &&  iPos + iSelLen >= End)
                {
                    // end of range remains unchanged but is shortened - selected text starts inside of range but is extending out
                    End = iPos;
                }
                else if (iPos <= Start  &&  iPos + iSelLen >= Start)
                {
                    // end of range extended or shortened - selected text starts outside (or at position) of range but ends inside or at range end
                    Start = iPos;
                    // Example: range 10..20 with the selection 8..12 replaced by one character
                    // (iAmount -3) becomes 8..17, and the new character belongs to the range.
                    End += iAmount;
                }
            }
            else if (iPos < End)
            {
                // not selected text
                if (iAmount > 0)
                {
                    // insert new text
                    if (iPos >= Start)
                    {
                        // insertion somewhere in or behind of the range
                        End += iAmount;
                        // Example: range 10..15 with 3 characters inserted at 10 grows to 10..18.
                        // It shifts to 13..18 instead when bNoExtension is set or
                        // InsertionAtTheBeginning is off. Insertion at End or later fails the
                        // outer test, so typing right after a range does not extend it.
                        if (iPos == Start  &&  (bNoExtension || !InsertionAtTheBeginning))
                        {
                            // if text is inserted via code or "user changeable text before ifEmptyText" is inserted inside of field
                            // shift range to prevent extension
                            Start += iAmount;
                        }
                    }
                    else
                    {
                        // move range - insertion position before range
                        Start += iAmount;
                        End += iAmount;
                    }
                }
                else if (iAmount < 0)
                {
                    // remove text
                    if (iPos + iAmount * -1 <= Start)
                    {
                        // move range - removed text ends before start of range
                        Start += iAmount;
                        // The removed span [iPos, iPos - iAmount) ends at or before Start, so both
                        // ends shift back.
                        End += iAmount;
                    }
                    else if (iPos > Start)
                    {
                        // range is shortened
                        if (iPos + iAmount * -1 <= End)
                        {
                            // end of range remains unchanged since removed text starts inside of range
                            End += iAmount;
                        }
                        else
                        {
                            // end of range shortened - removed text starts inside of range but is extending out
                            End = iPos;
                        }
                    }
                    else if ((iPos + iAmount * -1) < End)
                    {
                        // extend or shortened - no difference
                        // end of range shortened - removed text starts before start of but is extending inside of range
                        Start = iPos;
                        // Example: range 10..20 with 4 characters removed at 8 (span 8..12)
                        // becomes 8..16.
                        End += iAmount;
                    }
                    else
                    {
                        // delete range - range is completely covered by removed text
                        Start = iPos;
                        // The range lies fully inside the removed span, so it collapses at iPos
                        // without Delete being set.
                        End = iPos;
                    }
                }
            }
            //
            // nothing to do - change outside of range
            //
        }
        #endregion //AreaMethods

        #region private methods

        private void StoreSelection()
        {
            iSelStart = txDocument.SelStart;
            iSelLen = txDocument.SelLength;
        }

        private void RestoreSelection()
        {
            txDocument.SelStart = iSelStart;
            txDocument.SelLength = iSelLen;
        }

        private void RestoreSelection(int iPos, int iAmount, bool bCaretInText)
        {
            // The caret was inside the range before the write, so it is placed at iPos, the new
            // End, with no selection.
            if (bCaretInText)
            {
                // caret is inside of text so it's better to set it to end of the added text
                iSelStart = iPos;
                iSelLen = 0;
            }
            else
            {
                // adjust selection start only if insertion or deletion postition is before current selection start
                // (iPos is the new End, iPos - iAmount the old one)
                if (iPos - iAmount < iSelStart)
                {
                    // Example: a caret at 30 and a range ending at 20 that grew by 3 put the caret
                    // at 33. A caret before the range stays where it is, and the stored selection
                    // length is kept.
                    iSelStart += iAmount;
                }
                // otherwise don't touch it, the selection is probably somewhere at a distant place
            }

            RestoreSelection();
        }
        #endregion //private methods

        #region private vars
        /// <summary>
        /// Offsets into the control's Text, kept within 0..Text.Length by the setters.
        /// </summary>
        private int m_Start;
        private int m_End;
        private bool m_bDelete;
        private bool m_bUpdate;
        private bool m_bInsertionAtTheBeginning;
        private bool m_bDrawBackColor;
        private bool m_bDrawForeColor;
        private int iForeColor, iBackColor;
        private ITXTextControl txDocument;
        /// <summary>
        /// The caretaker receives this range's own edits through UpdateRanges and creates its
        /// duplicates.
        /// </summary>
        private TxRangeCaretaker txRangeCare;
        /// <summary>
        /// Selection saved by StoreSelection during SetText.
        /// </summary>
        private int iSelStart;
        private int iSelLen;

        #endregion //private vars
    }//TxRange

    #region TxDelta
    /// <summary>
    /// Class to store current caret position and current text length
    /// </summary>
    public sealed class TxDelta
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <remarks></remarks>
        public TxDelta()
        {
        }

        /// <summary>
        /// Snapshot taken at key down: caret, text length and selection length. A KeyCode of -1
        /// means no key is pending.
        /// </summary>
        public int iCaretPos;
        public int iTextLen;
        public int iSelLen;
        
        /// <summary>A High-Bit indicates Extended Key e.g. for NumPad Arrow Keys</summary>
        /// <remarks>Set by OnKeyUp/DownEventHandler for Key[1] Event (DocState is still empty)</remarks>
        /// <remarks>Used by OnKeyUp/DownEventHandler for Key[2] Event (DocState filled)</remarks>
        public short KeyCode = -1;
    }
    #endregion Class TxDelta

    /// <summary>
    /// Represents a TX range caretaker.
    /// </summary>
    public sealed class TxRangeCaretaker
    {
        #region private vars
        /// <summary>
        /// Every range made by CreateRange, in creation order. Ranges flagged Delete are removed
        /// during UpdateRanges.
        /// </summary>
        private System.Collections.ArrayList m_lstRanges;
        private ITXTextControl txDocument;
        private TxDocument TxTextDocument;
        /// <summary>
        /// m_bKeyDown is true between a handled key down and its key up. m_bChange records a Change
        /// event in that span, so an edit that keeps the text length still updates the ranges.
        /// </summary>
        private bool m_bKeyDown;
        private bool m_bChange;

        /// <summary>
        /// Called once after the next matching key up, then cleared.
        /// </summary>
        private CallbackFunc cbf = null;

        // store infos from key down/up events
        private TxDelta m_oDocState;

        /// <summary>Callback invoked once after the next handled key up.</summary>
        public CallbackFunc KeyUpCallback
        {
            get { return cbf; }
            set { cbf = value; }
        }

        /// <summary>
        /// Gets whether a key is currently held down.
        /// </summary>
        public bool IsKeyDown
        {
            get { return this.m_bKeyDown; }
        }

        /// <remarks>initialized in ctor</remarks>
        private bool m_bTextChanged = true;
        #endregion //private vars

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="tx">Instance of the tx.</param>
        /// <param name="txIADoc">Reference to the IA Tx Document</param>
        public TxRangeCaretaker(ITXTextControl tx, TxDocument txIADoc)
        {
            using (new TxDocumentLog("TxRangeCaretaker", "TxRangeCaretaker", tx))
            {
                if (tx == null)
                {
                    TxDocumentLog.Trace("TxRangeCaretaker", "TxRangeCaretaker", "TxTextControl is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxRangeCaretaker, TxRangeCaretaker: TxTextControl is null");
                }

                if (txIADoc == null)
                {
                    TxDocumentLog.Trace("TxRangeCaretaker", "TxRangeCaretaker", "Tx Document Wrapper is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxRangeCaretaker, TxRangeCaretaker: Tx Document Wrapper is null");
                }

                m_oDocState = new TxDelta();

                //set references
                this.txDocument = tx;
                this.TxTextDocument = txIADoc;

                //register textevents
                this.txDocument.KeyDown += new txKeyDown(this.txDoc_KeyDownEvent);
                // The handlers stay attached until DetachEvents removes them. New delegates of the
                // same method and target match the ones added here.
                this.txDocument.KeyUp += new txKeyUp(this.txDoc_KeyUpEvent);
                this.txDocument.Change += new txChange(this.txDoc_Change);

                //create list containing all the ranges
                this.m_lstRanges = new System.Collections.ArrayList();
            }
        }
        /// <summary>
        /// Detach Document from Events
        /// </summary>
        public void DetachEvents()
        {
            using (new TxDocumentLog("TxRangeCaretaker", "DetachEvents"))
            {
                this.txDocument.KeyDown -= new txKeyDown(this.txDoc_KeyDownEvent);
                this.txDocument.KeyUp -= new txKeyUp(this.txDoc_KeyUpEvent);
                this.txDocument.Change -= new txChange(this.txDoc_Change);
            }
        }
        /// <summary>
        /// Cleanup 
        /// </summary>
        public void CleanUp()
        {
            using (new TxDocumentLog("TxRangeCaretaker", "CleanUp"))
            {
                // Clears only the range list; the event handlers stay attached.
                if (m_lstRanges != null)
                {
                    m_lstRanges.Clear();
                }
            }
        }

        /// <summary>
        /// Updates the state of internal ranges.
        /// </summary>
        /// <param name="iPos">text-postion inside the document for insertion or deletion. Negative values are legal when text is deleted. Deleting is indicated by parameter  iAmount</param>
        /// <param name="iAmount">amount of chars that were inserted or removed an iPos</param>
        /// <param name="iSelLen">shows if text was "selected" and pressing the "delete-key" was hit. This is te lenght of the selected text</param>
        /// <param name="bNoExtension">if Insertion is done at beginning of an area (other case than normal delehting or input), 
        /// the area isn't extended</param>
        public void UpdateRanges(int iPos, int iAmount, int iSelLen, bool bNoExtension)
        {
            using (new TxDocumentLog("TxRangeCaretaker", "UpdateRanges", iPos, iAmount, iSelLen, bNoExtension))
            {
                TxRange tmpRange;
                int i;

                //just for removing ranges
                System.Collections.ArrayList drl = new System.Collections.ArrayList();

                //Correct each Range after the current modification (insertion/deletion)
                for (i = 0; i < m_lstRanges.Count; i++)
                {
                    tmpRange = (TxRange)m_lstRanges[i];

                    // Ranges with Update cleared, such as the range whose SetText reported this
                    // edit, are not adjusted, and neither are ranges already flagged Delete. Both
                    // kinds get Update set back to true.
                    if (tmpRange.Update && !tmpRange.Delete)
                    {
                        tmpRange.AdjustRange(iPos, iAmount, iSelLen, bNoExtension);
                    }
                    else
                    {
                        // range will only be adjusted on collection's change event
                        // because the tx control moves selection to the end of inserted text
                        // while the method SetText(...) is being executed so that the area
                        // is modified in unexpeceted way
                        tmpRange.Update = true;
                    }

                    if (tmpRange.Delete)
                    {
                        // Indices are collected in ascending order by this loop.
                        drl.Add(i);
                    }
                }//for

                //remove area from collection if area has to be removed
                if (drl.Count > 0)
                {
                    int j = 0;
                    foreach (int x in drl)
                    {
                        // Each removal shifts later entries one place left, so the j-th removal
                        // subtracts j. Example: indices 2 and 5 become RemoveAt(2) and then
                        // RemoveAt(4).
                        m_lstRanges.RemoveAt(x - j);
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Get new initialized Range
        /// </summary>
        /// <returns></returns>
        public TxRange CreateRange()
        {
            using (new TxDocumentLog("TxRangeCaretaker", "CreateRange"))
            {
                TxRange oRange = new TxRange(this.txDocument, this);
                // Every range made here is tracked and adjusted until its Delete flag is set.
                m_lstRanges.Add(oRange);

                return oRange;
            }
        }

        /// <summary>
        /// Get new initialized Range
        /// </summary>
        /// <param name="iStart">start position</param>
        /// <param name="iEnd">end position</param>
        /// <returns>initialized range</returns>
        public TxRange CreateRange(int iStart, int iEnd)
        {
            using (new TxDocumentLog("TxRangeCaretaker", "CreateRange", iStart, iEnd))
            {
                TxRange oRange = CreateRange();
                // Start is set before End, and each is checked on its own against the current text
                // length.
                oRange.Start = iStart;
                oRange.End = iEnd;
                return oRange;
            }
        }

        /// <summary>
        /// Force Updating of Ranges after Key-Event is ignored
        /// </summary>
        public void ForceKeyUp()
        {
            // Passes the stored key code, so the key-up handler's match check passes and the
            // pending edit is applied at once.
            txDoc_KeyUpEvent(ref m_oDocState.KeyCode, 0);
        }

        /// <summary>
        /// Get instace of the member.
        /// </summary>
        public bool TextChanged
        {
            get { return this.m_bTextChanged; }
        }

        /// <summary>
        /// Resets the textchanged flag.
        /// </summary>
        public void ResetTextChanged()
        {
            // Only this call clears the flag; Change events set it again.
            m_bTextChanged = false;
        }
        #region private methods

        private void txDoc_Change()
        {
            // Marks a text change for the key-up handler and for TextChanged.
            m_bChange = true;
            m_bTextChanged = true;
        }

        // see PIA.SmIaInternalTI
        // InterOp.TXTextControl.txKeyDown
        private void txDoc_KeyDownEvent(ref System.Int16 keyCode, System.Int16 Flags)
        {
            using (new TxDocumentLog("TxRangeCaretaker", "txDoc_KeyDownEvent", keyCode, Flags))
            {
                // Only the first key down with no key pending takes the snapshot, so repeats or a
                // second key do not overwrite it. Locked is raised here and lowered in the key-up
                // handler's finally block.
                if (m_oDocState.KeyCode == -1)
                {
                    // TX keydown is used to lock TextChanged event, which would 
                    // cause the search class to start after a king key
                    this.TxTextDocument.Locked++;
                    m_oDocState.KeyCode = keyCode;
                    m_bKeyDown = true;
                    m_bChange = false;
                    m_oDocState.iCaretPos = txDocument.SelStart;
                    m_oDocState.iSelLen = txDocument.SelLength;
                    m_oDocState.iTextLen = this.txDocument.Text.Length;
                }
            } // using
        }

        private void txDoc_KeyUpEvent(ref System.Int16 keyCode, System.Int16 Flags)
        {
            using (new TxDocumentLog("TxRangeCaretaker", "txDoc_KeyUpEvent", keyCode, Flags))
            {
                    //check if the released key is the same as the key pressed
                    if (m_oDocState.KeyCode != keyCode)
                    {
                        // Only the release of the key that took the snapshot applies the edit.
                        // Other releases return without touching Locked.
                        return;
                    }

                    try
                    {
                        //If the text has changed, update he ranges
                        if (txDocument.Text.Length != m_oDocState.iTextLen || m_bChange)
                        {
                            // Net length change over the whole key press, repeats included.
                            int iLen = txDocument.Text.Length - m_oDocState.iTextLen;	//text length after minus text length before modification
                            // The caret did not move back, as with typing, Delete or overtyping a
                            // selection, so the edit started at the old caret with the old
                            // selection length. Example: 5 selected characters at 10 overtyped by
                            // "ab" give UpdateRanges(10, -3, 5, false).
                            if (m_oDocState.iCaretPos <= txDocument.SelStart)
                            {
                                UpdateRanges(m_oDocState.iCaretPos, iLen, m_oDocState.iSelLen, false);   //forwards - when deleting
                            }
                            else
                            {
                                // The caret moved back, as with Backspace, so the edit is placed
                                // at the new caret without a selection. Example: Backspace at 20
                                // gives UpdateRanges(19, -1, 0, false).
                                UpdateRanges(txDocument.SelStart, iLen, 0, false); //backwards - when inserting
                            }
                        }

                        if (cbf != null)
                        {
                            // Cleared after the call, so the callback runs for one key press only.
                            cbf();
                            cbf = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        TxDocumentLog.Trace("TxRangeCaretaker", "txDoc_KeyUpEvent", ex.ToString(), SmIaErrorLevel.Error);
                    }
                    finally
                    {

                        // Runs even when an update throws, so the key state is reset and Locked is
                        // lowered.
                        m_bKeyDown = false;
                        m_oDocState.KeyCode = -1;
                        // TX keydown is used to lock TextChanged event, which would 
                        // cause the search class to start after a king key
                        this.TxTextDocument.Locked--;
                    }
            } // using
        }
        #endregion //private methods
    }//class TxRangeCaretaker

}//namespace TalleRia.InterActive.Editor.Internal.Tx
