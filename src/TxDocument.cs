/*
 * Implements the TextDocument operations on top of an ITXTextControl that Initialize obtains
 * through a CreateControl delegate. A TxRangeCaretaker tracks the range of each area, and a
 * TxWindow wraps the control's window handle. Selection state goes through the SelectionStart and
 * SelectionEnd properties down to the control's SelStart and SelLength. The split, surroundings
 * and create-from-selection code find areas through GetAreaAt, which picks the innermost area
 * around a position. Edits such as RemoveSelection and LoadFromMemory raise the Locked counter;
 * the counter switches the visualisation guard on at the first lock and off when it returns to
 * zero. Members that use the control or the caretaker need Initialize to have succeeded first.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TalleRia.InterActive.Internal;
using TalleRia.InterActive.Editor.TextInterface;
using SmIaInternalTI = TalleRia.Interop.SmIaInternalTI;
using TextInterface = TalleRia.InterActive.Editor.TextInterface;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	/// <summary>
	/// This class implements the interface methods for the document object pattern,
	/// using the Tx control object. Also the class functions as a wrapper around the
	/// native Tx control for implementing area macro functionality.
	/// </summary>
	public sealed class TxDocument : TextDocument
	{
		// Documentation see SmIaTextDocument.chm

		#region Private Data
		InternalTxSelection			storedSelection;
		/// <summary>
		/// Created lazily by GetFactory on first use and reused afterwards for every area this
		/// document creates.
		/// </summary>
		TxFactory					factory					= null;
		/// <summary>
		/// Set by Initialize through the createControl delegate and null until then, so members
		/// that read it need Initialize to have succeeded.
		/// </summary>
		ITXTextControl				txDocument				= null;
		/// <summary>
		/// Wraps the control's window handle; Dispose releases that handle.
		/// </summary>
		TxWindow					txWindow;
		/// <summary>
		/// Keeps area ranges aligned with text edits: AlignAreas and RemoveSelection report text
		/// changes to it through UpdateRanges, and each area built here gets its range from
		/// CreateRange.
		/// </summary>
		TxRangeCaretaker			txRangeCare;
		const string				TXParagraph			= "\n";
		/// <summary>
		/// Flag values handed to the control's Find, one per direction; FindText picks the constant
		/// that matches the requested direction.
		/// </summary>
		const int					TXFindForward			= 16;
		const int					TXFindBackward			= 17;
		/// <summary>
		/// Nesting counter behind the Locked property; zero means unlocked.
		/// </summary>
		int							m_iLocked				= 0;
		/// <summary>
		/// Backing field for Load, which Initialize(AreaData[]) sets to true while areas are
		/// rebuilt from metadata and back to false afterwards.
		/// </summary>
		bool						m_bLoad					= false;
		#endregion

		#region internals		
		/// <summary>Internally defined RTF document type</summary>
		internal const int RTF_STORAGE_FORMAT = (int)FileType.RTF;
		/// <summary>Internally defined TX document type</summary>
		internal const int TX_STORAGE_FORMAT = (int)FileType.TX;
		#endregion

		#region Get/Set
		/// <summary>Returns the internally used Tx control (ITXTextControl)</summary>
		public ITXTextControl TX { get { return txDocument; } }
		/// <summary>Returns the internally used range caretaker</summary>
		public TxRangeCaretaker RC{ get { return txRangeCare; } }
		/// <summary>Returns the internally used paragraph format symbol</summary>
		public string TXParagraphFormat {get { return TXParagraph; } }		
		/// <summary>Returns the length of the text in the document.</summary>
		public override int TextLength 
		{ 
			// Returns -1 instead of throwing when the control's text cannot be read, for example
			// before Initialize has created the control.
			get 
			{
				int iRet = -1;
				try
				{
					iRet = txDocument.Text.Length;
				}
				catch(Exception e)
				{
					TxDocumentLog.Trace("TxDocument","TextLength","Retrieving textlength failed. Exception: "+e.Message, SmIaErrorLevel.Minor);
				}
				return iRet;
			} 
		}
		/// <summary>Returns true if the text has changed since it was loaded.</summary>
		public override bool HasTextChanged 
		{ 
			// Read-and-clear: a read that sees the caretaker's flag also resets it, so two reads
			// after one edit give true and then false. Returns false before Initialize has created
			// the caretaker.
			get 
			{
				if(RC != null)
				{
					bool retval = RC.TextChanged;
					RC.ResetTextChanged();
					return retval;
				}
				return false;
			} 
		}
		#endregion

		#region internal delegate
		/// <summary>
		/// Supplied to the constructor and called only by Initialize, which hands it either the raw
		/// object or, for an AxHost, the underlying OCX, and keeps the control it returns.
		/// </summary>
		public delegate ITXTextControl CreateControl(object txDocument);
		CreateControl createControl;
		#endregion

		#region selection properties

		// sets the selection in the underlying tx control
		protected override int SelectionStart 
		{
			// Moves the start while keeping the previous end. With a selection from 10 to 15,
			// setting 12 gives 12..15. Setting 20 puts the start at 20, then the SelectionEnd
			// setter sees 15 <= 20 and turns this into 15..20.
			set 
			{
				int sel = SelectionEnd;

				this.TX.SelStart = value;

				// #1134 we need to reset an existing length after positioning the cursor
				this.SelectionEnd = sel;
			}
			get 
			{
				return this.TX.SelStart;
			}
		}

		protected override int SelectionEnd 
		{
			set 
			{
				// When the new end lies past the start, only the length changes. Otherwise the
				// start moves down to the value and the old start becomes the end, so start 10
				// with value 4 yields SelStart 4 and SelLength 6.
				if (value > this.TX.SelStart) 
				{
					this.TX.SelLength = value - this.TX.SelStart;				
				} 
				else
				{
					int iTemp = this.TX.SelStart;
					this.TX.SelStart = value;
					this.TX.SelLength = iTemp - this.TX.SelStart;
				}
			}
			get 
			{
				return this.TX.SelStart + this.TX.SelLength;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Instantiates a TxDocument.
		/// </summary>
		public TxDocument(CreateControl create)
		{
			// Only stores the delegate; the control, window and caretaker are built later by
			// Initialize. storedSelection is created here so StoreSelection, RestoreSelection and
			// HasSelectionChanged have an object to call from the start.
			TxDocumentLog.MethodTrace("SmIaTxDocument","TxDocument");

			createControl = create;

			txRangeCare				= null;
			txDocument				= null;
			//#1159: preventing NULL-Pointers
			storedSelection			= (InternalTxSelection)GetTextSelection(false);
		}
		#endregion

		#region public methods

		/// <summary>
		/// This method returns an instance of the specialized TextSelection for Tx.
		/// </summary>
		/// <param name="store">If true then the selection is already stored for later reuse inside.</param>
		public override TextSelection GetTextSelection(bool store)
		{
			// A new selection object is created on each call. With store set to true it captures
			// the current selection before it is returned, which FindText relies on to roll back a
			// failed search.
			InternalTxSelection res = new InternalTxSelection(this);
			if (store)
			{
				res.Store();
				return res;
			}
			return res;
		}

		/// <summary>
		/// This method indicates whether this document is in a locked state or not at the moment.
		/// </summary>
		public int Locked 
		{
			get 
			{
				return m_iLocked;
			}
			set 
			{
				// Any value of zero or below clamps to 0 and switches the visualisation guard off.
				// The guard is switched on only on a move from 0 to a positive value, so a nested
				// increment from 1 to 2 leaves it alone, and the matching decrements switch it off
				// only when the count reaches 0.
				if (value <= 0) 
				{
					// no lock anymore
					value = 0;
					TxDocumentLog.Trace("TxDocument","Locked","IsVisGuardRunning = false",SmIaErrorLevel.Information);
					((TxVisualisationGuard)VisualisationGuard).SetVisGuard(false);

				}
				else if (m_iLocked == 0 && value != 0) 
				{
					TxDocumentLog.Trace("TxDocument","Locked","IsVisGuardRunning = true",SmIaErrorLevel.Information);
					((TxVisualisationGuard)VisualisationGuard).SetVisGuard(true);
				}
				
				m_iLocked = value;
			}
		}

		public bool Load 
		{
			get 
			{
				return m_bLoad;
			}
			set 
			{
				m_bLoad = value;
			}
		}

		/// <summary>
		/// releases all resources used by this document
		/// </summary>
		public override void Dispose()
		{
			// Expects Initialize to have succeeded, since the caretaker and the control are used
			// without null checks. Events are detached before the control is disposed, and only a
			// failure to release the window handle is caught and logged.
			using(new TxDocumentLog("TxDocument","Dispose"))
			{
				txRangeCare.DetachEvents();

				txDocument.Dispose();

				try
				{
					txWindow.ReleaseHandle();
				} 
				catch(Exception) 
				{						
					TxDocumentLog.Trace("TxDocument","Dispose","Destroying Tx window handle failed",SmIaErrorLevel.Minor);
				}
			}
		}

		/// <summary>
		/// This method initializes all components needed by this document at startup, or because of
		/// low resources conditions. Initializes the tx control library.
		/// </summary>
		/// <param name="obj">either a handle of the window containing the editor or the AxTXTextControl</param>
		/// <param name="metaData">the name of the file holding the area metadata, or null or empty</param>
		public override bool Initialize(object obj, object metaData)
		{
			using(new TxDocumentLog("TxDocument","Initialize",new object[]{obj,metaData}))
			{
				try 
				{
					// An ActiveX host is unwrapped to its OCX, so the delegate receives the
					// underlying control object rather than the Windows Forms wrapper.
					if (obj is AxHost) 
					{  
						obj = ((AxHost)obj).GetOcx();
					} 

					// Any failure while creating the control is logged and reported as false, and
					// the document is left without a control.
					txDocument = createControl(obj);
				} 
				catch(Exception e)
				{
					TxDocumentLog.Trace("TxDocument","Initialize",e.ToString(),SmIaErrorLevel.Major);
					return false;
				}

				txWindow = new TxWindow(this,(IntPtr)txDocument.hWnd);

				// Keeps the selection highlight visible when the control is not focused, and turns
				// off the control's own undo.
				txDocument.HideSelection = false;

				// disable undo system
				txDocument.AllowUndo = false;

				// Must exist before any metadata is applied below, because rebuilding areas
				// creates their ranges through RC.
				txRangeCare = new TxRangeCaretaker(txDocument,this);

				// set format string
				formatStringTable[(int)TextInterface.Format.Paragraph] = TXParagraphFormat;

				// metaData must be null or a string, since any other type makes the cast throw. An
				// empty string skips loading, a failed load returns false, and a successful load
				// rebuilds the areas.
				if (metaData != null)
				{
					if ((string)metaData != "") 
					{
						AreaData [] areaData = null;						

						if (!LoadMetaData((string)metaData,out areaData)) 
						{
							return false;
						}

						if (areaData != null) 
						{
							Initialize(areaData);
						}
					}
				}
				return true;
			}
		}

		private bool Initialize(AreaData [] data) 
		{
			Load = true;

			// Each stored area is recreated with its saved id, type and a range from its saved
			// start and end. Its serialized attributes are parsed into a Hashtable and copied onto
			// the area as strings through the indexer.
			foreach(AreaData d in data) 
			{
				TxArea newArea = (TxArea)GetFactory().NewArea(d.id, d.type, this, RC.CreateRange(d.from,d.to));
			
				Hashtable h = new Hashtable();
				SmIaTextDocumentBase.AttributesFromString(d.attributes,h);

				foreach(DictionaryEntry de in h) 
				{
					newArea[de.Key.ToString()] = de.Value.ToString();
				}
				areaCollection.Insert(-1,newArea);
			}

			// inform autotext areas that they are un-initialized, System will doe it later on AutotextChanged event
			TextInterface.IAreaCollection autotextAreas = this.GetAreas(TextInterface.AreaType.Autotext,false);
			// Runs after the loop, so every area inserted above exists before any Renew call. The
			// foreach cast requires each returned item to be a TxAutotextArea.
			if(autotextAreas!=null)
			{
				foreach(TxAutotextArea ata in autotextAreas)
				{
					ata.Renew(); 
				}
			}

			Load = false;

			return true;
		}

		/// <summary>
		/// this is a helper method for the document object, who will not 
		/// dispose nested areas, because only the outer is visualized.
		/// </summary>
		public void FreeNestedArea(TxDictationArea area)
		{
			if (area == null) 
			{
				TxDocumentLog.Trace("TxDocument","FreeNestedArea","area is null",SmIaErrorLevel.Major);
				throw new System.ArgumentNullException("TxDocument, FreeNestedArea: area is null");
			}
			using(new TxDocumentLog("TxDocument","FreeNestedArea",new object[]{area.Id}))
			{
				// iterate all areas
				foreach(TxArea a in this.areaCollection.RawAreaArrayList)
				{
					// Looks at every other dictation area that starts where the given one starts
					// and moves whichever start lies further in. With the area at 10-30, a sibling
					// at 10-20 pushes the area to 20-30, while a sibling at 10-40 is moved to
					// 30-40. Because the area's own start can change inside the loop, later
					// siblings are compared with the updated start.
					if(a != area && a.Type == TextInterface.AreaType.Dictation && a.StartPosition == area.StartPosition) 
					{					
						// find nested areas same start different end
						if(a.EndPosition < area.EndPosition) 
						{
							area.StartPosition = a.EndPosition;
						} 
						else 
						{
							a.StartPosition = area.EndPosition;
						}
					} 
				}
			}
		}

		public void CheckAutotextsAndFields() 
		{
			// Does nothing while a lock is held, so it is a no-op during RemoveSelection,
			// LoadFromMemory or any other caller that has raised Locked.
			if (Locked > 0) 
			{
				return;
			}

			using(new TxDocumentLog("TxDocument","CheckAutotextsAndFields"))
			{
				try 
				{
					this.Locked++; // don't let calculateAreaChange throw its own TextChanged events

					// The collection's current filter is copied, and a special filter built around
					// TextHidden is installed for the scan; the copy is put back afterwards so
					// callers see their own filter again.
					AreaCollection.AreaFilterOptions oldFo = new AreaCollection.AreaFilterOptions(((TxAreaCollection)this.areaCollection).FilterOptions);
					AreaCollection.AreaFilterOptions foSpecial = new AreaCollection.AreaFilterOptions(TextInterface.AreaType.TextHidden,false,false,TextInterface.Direction.Ignore,true,null);

					((TxAreaCollection)this.areaCollection).FilterOptions = foSpecial;
					// Ids are collected first and deleted after the loop, because deleting areas
					// while enumerating the collection would change it under the enumerator.
					ArrayList toDelete = new ArrayList();

					foreach (TextInterface.IArea i in this.areaCollection) 
					{
						
						TxDocumentLog.Trace("TxDocument","CheckAutotextsAndFields","area.id: " + i.Id, SmIaErrorLevel.Information);				
						
						// Only visible areas are considered. A changed autotext is queued for
						// deletion. A changed jump point loses its mask if its range still exists,
						// is not marked deleted and is not flagged ToDelete. Any jump point
						// flagged ToDelete is queued for deletion.
						if (((TxArea)i).IsVisible()) 
						{							
							if (i.Type == TextInterface.AreaType.Autotext) 
							{
								if (((TxAutotextArea)i).HasChanged)
								{
									toDelete.Add(i.Id);
								}
							} 
							else if (i.Type == TextInterface.AreaType.JumpPoint
								&& ((TxJumpPointArea)i).Range != null
								&& ((TxJumpPointArea)i).HasChanged
								&& !((TxJumpPointArea)i).Range.Delete
								&& !((TxJumpPointArea)i).ToDelete)
							{
								((TxJumpPointArea)i).RemoveMask();
							}

							if (i.Type == TextInterface.AreaType.JumpPoint && ((TxJumpPointArea)i).ToDelete) 
							{
								toDelete.Add(i.Id);
							}						
						} 
					}
					
					foreach (int id in toDelete) 
					{
						this.DeleteArea(id,false);
					}

					((TxAreaCollection)this.areaCollection).FilterOptions = oldFo;
				} 
				finally 
				{
					// The lock taken at the start is released even when the scan throws.
					this.Locked--;
				}
			}
		}

		/// <summary>
		/// Loads only the attributes of all area-instances in the document from a string and returns them
		/// in an AreaData []. The attributes cannot be applied to the document.
		/// </summary>
		/// <param name="dataString">the string from which the attributes should be loaded</param>
		/// <param name="areaData">an AreaData array containing the loaded attribute data</param>
		/// <param name="bSaveGuids">Specifies whether to reset the guid string and recovery id string after document load or not</param>
		/// <returns>false if there was an error, otherwise true</returns>
		public bool LoadAreaDataFromString(string dataString, out AreaData [] areaData, bool bSaveGuids) 
		{
			using(new TxDocumentLog("TxDocument","LoadAreaDataFromString",new object[]{bSaveGuids}))
			{
				// #691: save and restore Guid & recovery id

				string sTmp, sTmp2;
				// With bSaveGuids, the document's Guid, RecoveryId and area id counter are
				// captured before loading and written back afterwards, so whatever values the load
				// sets for them are discarded; without it the loaded values remain.
				int iTmp = 0;
				sTmp = sTmp2 = "";
				if(bSaveGuids)
				{				
					sTmp = this.Guid;
					sTmp2 = this.RecoveryId;
					iTmp = areaIdCounter;
				}

				bool bRes = LoadMetaDataFromString(dataString,out areaData);

				if(bSaveGuids)
				{
					this.Guid = sTmp;
					this.RecoveryId = sTmp2;
					areaIdCounter = iTmp;
				}

				return bRes;
			}
		}

		/// <summary>
		/// Loads only the attributes of all area-instances in the document from a file and returns them
		/// in an AreaData []. The attributes cannot be applied to the document.
		/// </summary>
		/// <param name="filename">the name of tha file from which the attributes should be loaded</param>
		/// <param name="areaData">an AreaData array containing the loaded attribute data</param>
		/// <param name="bSaveGuids">Specifies whether to reset the guid string and recovery id string after document load or not</param>
		/// <returns>false if there was an error, otherwise true</returns>
		public bool LoadAreaData(string filename, out AreaData [] areaData, bool bSaveGuids) 
		{
			using(new TxDocumentLog("TxDocument","LoadAreaData",new object[]{filename,bSaveGuids}))
			{
				// A null file name throws before anything is captured. After that the same capture
				// and restore of Guid, RecoveryId and area id counter happens as in
				// LoadAreaDataFromString, with the metadata read from a file instead.
				if (filename == null) 
				{
					TxDocumentLog.Trace("TxDocument","LoadAreaData","filename is null",SmIaErrorLevel.Major);
					throw new System.ArgumentNullException("TxDocument, LoadAreaData: filename is null");
				}

				// #691: save and restore Guid & recovery id

				string sTmp, sTmp2;
				int iTmp = 0;
				sTmp = sTmp2 = "";
				if(bSaveGuids)
				{				
					sTmp = this.Guid;
					sTmp2 = this.RecoveryId;
					iTmp = areaIdCounter;
				}

				bool bRes = LoadMetaData(filename, out areaData);

				if(bSaveGuids)
				{
					this.Guid = sTmp;
					this.RecoveryId = sTmp2;
					areaIdCounter = iTmp;
				}

				return bRes;
			}
		}

		/// <summary>
		/// Converts a serialized attribute string into a dictionary, which can containy multiple key-value pairs.
		/// </summary>
		/// <param name="attributes">an attributes-string generated by the AttributesToString() function</param>
		/// <param name="dictionary">a Dictionary containing all key-value pairs</param>
		/// <returns>false if there was an error, otherwise true</returns>
		public bool AttribFromString(string attributes, IDictionary dictionary)
		{
			TxDocumentLog.MethodTrace("TxDocument","AttribFromString");
			return SmIaTextDocumentBase.AttributesFromString(attributes,dictionary);
		}

		/// <summary>
		/// Stores the current selection.
		/// </summary>
		public override void StoreSelection()
		{
			TxDocumentLog.MethodTrace("SmIaTxDocument","StoreSelection");
			// Overwrites the single stored selection, so only the latest StoreSelection call can
			// be restored.
			storedSelection.Store();
		}

		/// <summary>
		/// Restores the last selection stored via StoreSelection().
		/// </summary>
		public override bool RestoreSelection()
		{
			TxDocumentLog.MethodTrace("SmIaTxDocument","RestoreSelection");
			// Reports success in every case; the result does not tell whether a selection had been
			// stored.
			storedSelection.Restore();
			return true;
		}

		/// <summary>
		/// Returns true if the current selection has changed since the last
		/// call to StoreSelection().
		/// </summary>
		public override bool HasSelectionChanged()
		{
			TxDocumentLog.MethodTrace("SmIaTxDocument","HasSelectionChanged");
			return storedSelection.HasSelectionChanged();
		}

		/// <summary>
		/// Cancels an existing selection by setting SelectionEnd = SelectionStart.
		/// </summary>
		/// <param name="dir">Determines whether the cursor is collapsed to the beginning or the end of the previously marked text.</param>
		public override void ClearSelection(TextInterface.Direction dir)
		{
			using(new TxDocumentLog("TxDocument","ClearSelection",new object[]{dir}))
			{
				// Forward collapses onto the selection end and Backward onto its start; any other
				// direction leaves the selection untouched. With SelStart 10 and SelLength 5,
				// Forward leaves the cursor at 15. The length is zeroed before the start is set.
				int pos = 0;
				if (dir == TextInterface.Direction.Forward) 
				{
					pos = txDocument.SelStart + txDocument.SelLength;
				} 
				else if (dir == TextInterface.Direction.Backward) 
				{
					pos = txDocument.SelStart;
				} 
				else 
				{
					return;
				}
				txDocument.SelLength = 0;
				txDocument.SelStart = pos;
			}
		}

		/// <summary>
		/// Returns true if the cursor is in select mode.
		/// </summary>
		public override bool IsSelection()
		{
			TxDocumentLog.MethodTrace("SmIaTxDocument","IsSelection");
			return txDocument.SelLength > 0;
		}

		/// <summary>
		/// Tries to find the specified text starting at the current cursor position in
		/// the specified direction.
		/// </summary>
		/// <param name="text">Text to search for</param>
		/// <param name="direction">enum Direction. Backward: search up in the text. Forward: search down the text.</param>
		public override bool FindText(string text, TextInterface.Direction direction)
		{
			using(new TxDocumentLog("TxDocument","FindText",new object[]{text,direction}))
			{
				if (text == null || text == "") 
				{
					TxDocumentLog.Trace("TxDocument","FindText","no text provided",SmIaErrorLevel.Major);
					throw new IaTxException("Cannot find text: no text provided");				
				}
			
				int pos;

				// Captures the selection before the search moves it, so a failed search can put it
				// back with Restore.
				TextSelection ts = GetTextSelection(true);

				if (direction == TextInterface.Direction.Forward) 
				{
					// Without a selection, a forward search begins at the start of the word that
					// holds the character before the cursor, so a match that begins inside that
					// word is still found. With a selection, it begins after the selection, so the
					// selected text is not matched again.
					if (!this.IsSelection()) 
					{
						pos = TxWordBackward(false,-1);
					} 
					else 
					{
						pos = txDocument.SelStart + txDocument.SelLength;
					}

					// The selection is collapsed before Find is called; a result of -1 means no
					// match, and the method then falls through to restore the saved selection.
					txDocument.SelLength = 0;

					if(txDocument.Find(text,pos,TXFindForward) != -1) 
					{
						return true;
					}
				} 
				else if (direction == TextInterface.Direction.Backward) 
				{
					// Backward searches mirror the forward case: without a selection they start at
					// the end of the word after the cursor, and with one they start at the
					// selection start.
					if (!this.IsSelection()) 
					{
						pos = TxWordForward(false,-1);
					} 
					else 
					{
						pos = txDocument.SelStart;
					}

					txDocument.SelLength = 0;

					if(txDocument.Find(text,pos,TXFindBackward) != -1) 
					{
						return true;
					}
				} 
				else 
				{
					TxDocumentLog.Trace("TxDocument","FindText","invalid direction",SmIaErrorLevel.Major);
					throw new IaTxException("SmIaTxDocument, FindText: invalid direction");
				}

				// no luck: restore the previous selection
				ts.Restore();
				return false;
			}
		}

		/// <summary>
		/// Gets the TxFactory object, which is used to create new areas.
		/// </summary>
		/// <returns></returns>
		public override Factory GetFactory()
		{
			TxDocumentLog.MethodTrace("SmIaTxDocument","GetFactory");
			if(factory == null) 
			{
				factory = new TxFactory();
			}
			return factory;
		}

		/// <summary>
		/// Returns a string containing all text between two areas specified by IDs.
		/// </summary>
		/// <param name="fromId">This area defines the start of the found text range. May be IArea.NoArea.</param>
		/// <param name="toId">This area defines the end of the found text range. May be IArea.NoArea</param>
		public override string GetTextBetweenAreas(int fromId, int toId)
		{
			using(new TxDocumentLog("TxDocument","GetTextBetweenAreas", new object[]{fromId,toId})) 
			{ 
				int startPos, endPos;
				int fromPos, length;
		
				// NoArea as fromId counts as an empty area at 0, and NoArea as toId counts as an
				// empty area at the text end, so passing NoArea for both returns the whole text.
				// An id that does not resolve to an area gives null.
				if (fromId == NoArea) 
				{
					startPos = endPos = 0;
				} 
				else 
				{
					TxArea area = (TxArea)GetArea(fromId);
					if (area == null)
					{
						return null;
					}
					startPos = area.StartPosition;
					endPos   = area.EndPosition;
				}

				if (toId == NoArea) 
				{
					fromPos = length = txDocument.Text.Length;
				} 
				else 
				{
					TxArea area = (TxArea)GetArea(toId);
					if (area == null)
					{
						return null;
					}
					fromPos = area.StartPosition;
					length  = area.EndPosition;
				}

				// Here length still holds the end of the to area, so the text between the two
				// areas is taken in either order. From 5-10 to 20-30 yields Text[10..20] through
				// the first branch. From 20-30 to 5-10 also yields Text[10..20], through the
				// second branch, which starts at the to area's end and stops at the from area's
				// start.
				if (endPos < length) 
				{
					length  = fromPos - endPos;
					fromPos = endPos;
				} 
				else 
				{
					fromPos = length;
					length  = startPos - length;
				}
				return txDocument.Text.Substring(fromPos,length);
			}
		}

	    /// <summary>Returns the position of the cursor relative to the area with the specified id.</summary>
		/// <param name="areaId">The id of the area to compare to.</param>
		public override TextInterface.CursorPosition GetRelativeCursorPos(int areaId)
		{
			using(new TxDocumentLog("TxDocument","GetRelativeCursorPos",new object[]{areaId}))
			{
				TxArea area = (TxArea)GetArea(areaId);

				if (area == null) 
				{
					TxDocumentLog.Trace("TxDocument","GetRelativeCursorPos","area not found",SmIaErrorLevel.Major);
					throw new IaTxException("SmIaTxDocument, GetRelativeCursorPos: area not found");
				}
				
				// Only SelStart is compared, so the length of a selection is ignored. Start is
				// tested before End, so for an empty area a cursor at its position reports Start;
				// Middle needs the cursor strictly between the bounds.
				if(this.txDocument.SelStart == area.StartPosition)
				{
					TxDocumentLog.MethodTrace("TxDocument","GetRelativeCursorPos Exit",new object[]{"Start"}); 
					return TextInterface.CursorPosition.Start;
				}
				else if(this.txDocument.SelStart == area.EndPosition)
				{
					TxDocumentLog.MethodTrace("TxDocument","GetRelativeCursorPos Exit",new object[]{"End"}); 
					return TextInterface.CursorPosition.End;
				}
				else if(this.txDocument.SelStart > area.StartPosition && this.txDocument.SelStart < area.EndPosition)
				{
					TxDocumentLog.MethodTrace("TxDocument","GetRelativeCursorPos Exit",new object[]{"Middle"}); 
					return TextInterface.CursorPosition.Middle;
				}
				else // outside
				{
					TxDocumentLog.MethodTrace("TxDocument","GetRelativeCursorPos Exit",new object[]{"Outside"}); 
					return TextInterface.CursorPosition.Outside;
				}
			}
		}

		/// <summary>
		/// Returns the area containing the position of the text cursor
		/// </summary>
		/// <param name="cursorPosition">in which the cursor position determined as it is returned.</param>
		public override TextInterface.IArea GetCurrentArea(ref TextInterface.CursorPosition cursorPosition)
		{		
			TxDocumentLog.MethodTrace("SmIaTxDocument","GetCurrentArea");

			cursorPosition = TextInterface.CursorPosition.Outside;

			// The lookup uses SelStart only, so with a selection the area is found at the
			// selection's start.
			return GetAreaAt(this.txDocument.SelStart,ref cursorPosition);
		}

		/// <summary>
		/// Returns a string containing the words before and after the area with the specified id
		/// </summary>
		/// <param name="id">the id of the area</param>
		/// <param name="maxWordsBefore">the maximum number of words before the area</param>
		/// <param name="maxWordsAfter">the maximum number of words after the area</param>
		/// <param name="text">the function returns the complete string here</param>
		/// <param name="cursorPositionInText">The function returns the value of the position of the cursor in this string</param>
		public override void GetAreaSurroundings(int id, int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText)
		{
			using(new TxDocumentLog("TxDocument","GetAreaSurroundings",new object[]{id,maxWordsBefore,maxWordsAfter}))
			{
				// get the area specified by id
			
				TxArea area = (TxArea)GetArea(id);
				if (area == null) 
				{
					TxDocumentLog.Trace("TxDocument","GetAreaSurroundings","area not found",SmIaErrorLevel.Major);
					throw new IaTxException("SmIaTxDocument, GetAreaSurroundings: area not found");
				}

				// check parameters

				if (maxWordsBefore < 0) 
				{
					TxDocumentLog.Trace("TxDocument","GetAreaSurroundings","maxWordsBefore < 0",SmIaErrorLevel.Major);				
					throw new IaTxException("SmIaTxDocument, GetAreaSurroundings: maxWordsBefore < 0");
				}

				if (maxWordsAfter < 0) 
				{
					TxDocumentLog.Trace("TxDocument","GetAreaSurroundings","maxWordsAfter < 0",SmIaErrorLevel.Major);				
					throw new IaTxException("SmIaTxDocument, GetAreaSurroundings: maxWordsAfter < 0");
				}

				// seek backwards from the start
				string leftWords = GetWords(1,maxWordsBefore,area.StartPosition);
				// If no words precede the area, text keeps whatever value the caller passed in,
				// and the right-hand words are appended to it.
				if (leftWords != null) 
				{
					text = leftWords;
				}

				// seek forward from the end
				string rightWords = GetWords(0,maxWordsAfter,area.EndPosition);
				if (rightWords != null) 
				{
					text = text + rightWords;
				}
				// The offset is the length of the left part, so it points at the gap where the
				// area's own text is left out. Words before keep their trailing whitespace and
				// words after keep their leading whitespace. For "alpha beta gamma delta" with an
				// area over "gamma" (11-16) and one word per side, text is "beta " + " delta" and
				// the offset is 5.
				cursorPositionInText = (leftWords != null ? leftWords.Length : 0);

				TxDocumentLog.MethodTrace("SmIaTxDocument","TxDocument",new object [] { "GetAreaSurroundings", string.Format("{0},{1}",text,cursorPositionInText) });
			}
		}

		public override void GetSurroundings(int leftPos, int rightPos, int maxWordsBefore, int maxWordsAfter, out SmIaInternalTI.SSurroundingData [] leftData, out SmIaInternalTI.SSurroundingData [] rightData) 
		{		
			using(new TxDocumentLog("TxDocument","GetSurroundings",new object[]{maxWordsBefore,maxWordsAfter}))
			{
				// Both outputs stay null when a side has no words or is skipped. The left side is
				// skipped at position 0 or when maxWordsBefore is not positive; the right side
				// only when maxWordsAfter is not positive.
				leftData	= rightData		= null;

				int pos = leftPos;

				((TxAreaCollection)this.areaCollection).ResetFilterOptions();

				if(pos > 0 && maxWordsBefore > 0) 
				{
					string leftWords = GetWords(1,maxWordsBefore,pos);
					if (leftWords != null)
					{
						// The left range starts leftWords.Length characters before leftPos, so it
						// covers exactly the collected words and ends at leftPos; the right range
						// starts at rightPos and spans the words found there.
						leftData = BuildSurroundingAreaStruct(pos - leftWords.Length,pos);
					}
				}

				pos = rightPos;

				if(maxWordsAfter > 0) 
				{	
					string rightWords = GetWords(0,maxWordsAfter,pos);
					if (rightWords != null) 
					{
						rightData = BuildSurroundingAreaStruct(pos,pos + rightWords.Length);
					}
				}
			}
		}

		public override void GetCursorSurroundings(int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText) 
		{
			using(new TxDocumentLog("TxDocument","GetCursorSurroundings",new object[]{maxWordsBefore,maxWordsAfter}))
			{
				if (maxWordsBefore < 0) 
				{
					TxDocumentLog.Trace("TxDocument","GetCursorSurroundings","maxWordsBefore < 0",SmIaErrorLevel.Major);				
					throw new IaTxException("SmIaTxDocument, GetAreaSurroundings: maxWordsBefore < 0");
				}

				if (maxWordsAfter < 0) 
				{
					TxDocumentLog.Trace("TxDocument","GetCursorSurroundings","maxWordsAfter < 0",SmIaErrorLevel.Major);				
					throw new IaTxException("SmIaTxDocument, GetAreaSurroundings: maxWordsAfter < 0");
				}

				// While a key is held down, the result is empty text with offset 0, and no words
				// are read.
				if(RC.IsKeyDown) // avoid this for background actions (undo etc)
				{
					text = "";
					cursorPositionInText = 0;
					return;
				}

				TextInterface.CursorPosition cp = TextInterface.CursorPosition.Outside;
			
				// in special autotext case the symbols may have changed in text wait until delete occurs to get them
				
				TxJumpPointArea autotext;
				
				// get words before cursor

				int pos = TX.SelStart;
				int selStart = pos;
				// The area at the cursor may be a jump point or sit inside one. If that jump point
				// is unchanged and either masked or the cursor is just after its first character,
				// the left side starts at the jump point's start, which keeps its text out of the
				// left words. cp is filled in but not used.
				TxArea lA = GetAreaAt(pos,ref cp) as TxArea;

				if(lA != null) 
				{
					autotext = lA as TxJumpPointArea;
					if (autotext == null) 
					{
						autotext = this.GetParent(lA, TextInterface.AreaType.JumpPoint) as TxJumpPointArea;
					}
					if (autotext != null && !autotext.HasChanged) 
					{
						if (autotext.Masked || pos == autotext.StartPosition + 1) 
						{
							// autotext symbol is clean or cursor is inside bubble
							pos = autotext.StartPosition;
						}
					}
				}

				string leftWords = GetWords(1,maxWordsBefore,pos);
				if (leftWords != null) 
				{
					text = leftWords;
				}

				// get words after cursor

				pos = selStart;
				// With a selection, the right side starts at its end, so the selected text belongs
				// to neither side. An unchanged jump point at that position moves the start to its
				// end when it is masked or when the position is one before its end.
				if(txDocument.SelLength > 0) // avoid this at cursor (0 width) to calculate richt cursor position
				{
					pos = txDocument.SelStart + txDocument.SelLength;
				}

				TxArea rA = GetAreaAt(pos,ref cp) as TxArea;

				if(rA != null) 
				{
					autotext = rA as TxJumpPointArea;
					if (autotext == null) 
					{
						autotext = this.GetParent(rA, TextInterface.AreaType.JumpPoint) as TxJumpPointArea;
					}
					if (autotext != null && !autotext.HasChanged) 
					{
						if (autotext.Masked || pos == autotext.EndPosition - 1) 
						{
							// autotext symbol is clean or cursor is inside bubble
							pos = autotext.EndPosition;
						}
					}
				}
			
				string rightWords = GetWords(0,maxWordsAfter,pos);
				if (rightWords != null) 
				{
					text = text + rightWords;
				}
				cursorPositionInText = (leftWords != null ? leftWords.Length : 0);

				TxDocumentLog.MethodTrace("SmIaTxDocument","TxDocument",new object [] { "GetCursorSurroundings", string.Format("{0},{1}",text,cursorPositionInText) });
			}
		}

		public override void SaveToMemory(out byte[] documentData, out byte[] metaData)	
		{
			using(new TxDocumentLog("SmIaTxDocument","SaveToMemory"))
			{
				documentData = null;
				metaData = null;
				// The result is cast to byte[]. An empty buffer leaves documentData null;
				// otherwise it is copied element by element into a new array.
				byte[] txdoc = (byte[]) TX.SaveToMemory(false);
				string strMeta;
				if(txdoc.Length != 0)
				{
					documentData = new byte [txdoc.Length];
					for (int i=0; i<txdoc.Length; i++)
					{
						documentData [i] = txdoc [i];
					}
				}

				// The metadata text is stored one byte per character through a byte cast, the
				// reverse of LoadFromMemory, which turns each byte back into a char. Null or empty
				// metadata leaves metaData null.
				this.SaveMetaDataToString(out strMeta);
				if(strMeta != null && strMeta.Length > 0)
				{
					metaData = new byte [strMeta.Length];
					for (int i=0; i<strMeta.Length; i++)
					{
						metaData [i] = (byte) strMeta[i];
					}
				}
			}
		}

		public override void RemoveAdditionalMetaData()
		{
			this.RC.CleanUp();
		}

		public override void LoadFromMemory(ref byte [] documentData, ref byte [] metaData)
		{
			using(new TxDocumentLog("SmIaTxDocument","LoadFromMemory"))
			{
				if(documentData == null || documentData.Length == 0) 
				{
					throw new ArgumentException("documentData must not be null or empty");
				}

				// The lock is held for the whole reload, so CheckAutotextsAndFields returns early
				// while areas are cleaned up, the text is replaced and areas are rebuilt from the
				// metadata.
				Locked++;
				try
				{
					// Bugfix 775
					this.CleanUp(TextInterface.AreaType.All);

					TX.Text = "";

					TX.LoadFromMemory(documentData, false);

					if(metaData != null && metaData.Length != 0)
					{
						AreaData [] areaData = null;
						// Each byte becomes one char, matching the encoding used by SaveToMemory. The
						// result of the metadata load is not checked, and areas are rebuilt only when
						// data came back.
						char [] buffer = new char [metaData.Length];
						for (int i=0; i<buffer.Length; i++) 
						{
							buffer[i] = (char) metaData[i];
						}
					
						string strMeta = new String(buffer);			
						LoadMetaDataFromString(strMeta, out areaData);

						if (areaData != null) 
						{
							Initialize(areaData);
						}
					}
				}
				finally
				{
					Locked--;
				}
			}
		}

		/// <summary>
		/// Saves text and metadata in different ways.
		/// </summary>
		/// <param name="fileName">Path of the text document.</param>
		/// <param name="metaData">if null or empty: Saves text in rtf-format and metadata in separate xml-format.
		/// if file string: Saves text in tx-format and metadata in the file specified by the string.</param>
		public override void Save(string fileName, object metaData)
		{
			using(new TxDocumentLog("TxDocument","Save",new object[]{fileName,metaData}))
			{
				// BeforeSave runs before the null check on fileName, so it also runs for a call
				// that then throws.
				this.BeforeSave();

				if (fileName == null) 
				{
					TxDocumentLog.Trace("TxDocument","Save","fileName is null",SmIaErrorLevel.Major);
					throw new System.ArgumentNullException("SmIaTxDocument, Save: fileName is null");
				}

				bool bMetaFile = false;
				try
				{
					// Any metaData that is not a non-empty string selects the RTF path, including
					// null or another type, whose failing cast or Length is swallowed by the empty
					// catch.
					if (((string) metaData).Length > 0) 
					{
						bMetaFile = true;
					}
				}
				catch
				{
				}

				// A non-empty metadata path saves the text in TX format and the metadata to that
				// path. Otherwise the text is saved as RTF and the metadata is saved under the
				// text's own file name. A save call returning 0 is logged and returns without
				// writing metadata, while an exception from the control is wrapped in
				// IaTxException.
				if (bMetaFile) 
				{
					// save tx format

					try 
					{
						if (txDocument.Save(fileName,FileType.TX) == 0) 
						{				
							TxDocumentLog.Trace("TxDocument","Save","data could not be saved (tx-format)",SmIaErrorLevel.Major);
							return;				
						}
					}    
					catch (Exception ex) 
					{
						TxDocumentLog.Trace("TxDocument","Save","data could not be saved (tx-format):" + ex.ToString(),SmIaErrorLevel.Major);
						throw new IaTxException("TxDocument, Save: data could not be saved (tx-format):" + ex.ToString());
					}

					SaveMetaData((string) metaData);
				} 
				else 
				{
					// save rtf format

					try 
					{
						if (txDocument.Save(fileName,FileType.RTF) == 0) 
						{				
							TxDocumentLog.Trace("TxDocument","Save","data could not be saved (rtf-format)",SmIaErrorLevel.Major);
							return;				
						}
					}    
					catch (Exception ex) 
					{
						TxDocumentLog.Trace("TxDocument","Save","data could not be saved (rtf-format):" + ex.ToString(),SmIaErrorLevel.Major);
						throw new IaTxException("TxDocument, Save: data could not be saved (rtf-format):" + ex.ToString());
					}

					SaveMetaData(fileName);
				}
			}
		}

		/// <summary>
		/// Splits an area (normally dictation) into two parts at the current cursor mark.
		/// </summary>
		/// <param name="pos">The position at which the split should occur</param>
		public override TextInterface.ISplitInfo SplitArea(object pos, out TextInterface.IDeletionInfo deletionInfo)
		{			
			using(new TxDocumentLog("TxDocument","SplitArea",new object[]{pos}))
			{				
				deletionInfo = null;

				// A selection is deleted first. A passed range, with its Update switched off,
				// collapses onto the selection start if it matches the selection exactly. Any
				// other range is adjusted for the removal of selLen characters at selStart.
				if (IsSelection()) 
				{
					int selStart = this.TX.SelStart;
					int selLen   = this.TX.SelLength;
					if (pos != null)
					{
						((TxRange)pos).Update = false;
						if (((TxRange)pos).Start == selStart && ((TxRange)pos).End == (selStart+selLen))
						{
							((TxRange)pos).End = ((TxRange)pos).Start;
						}
						else
						{
							((TxRange)pos).AdjustRange(selStart, selLen * (-1), selLen, false);
						}
					}
					// The deletion details come back through deletionInfo, which the caller
					// receives even when no split follows.
					RemoveSelection(out deletionInfo);
				}

				TextInterface.CursorPosition cp = TextInterface.CursorPosition.Outside;
				TxArea area = null;
				TxRange txRange = null;

				// split at range or at current cursor position:
				if(pos != null)
				{
					txRange = (TxRange)pos;
					area = (TxArea)GetAreaAt(txRange.Start,ref cp);
				}
				else
				{
					area = (TxArea)GetCurrentArea(ref cp);
				}

				// Only a dictation area with the split point strictly inside it is split. At an
				// area border, outside any area, or in another area type, the method returns null.
				if (area == null || cp != TextInterface.CursorPosition.Middle || area.Type != TextInterface.AreaType.Dictation) 
				{
					return null;
				}

				// A passed range must be empty by now, otherwise this throws. The split happens at
				// the range's start, or at the cursor when no range was given, with the split
				// position included.
				if(txRange != null)
				{
					//#1373 only range with length = should be split...
					if(txRange.Start != txRange.End)
					{
						TxDocumentLog.Trace("TxDocument","SplitArea","cannot split at Range with length>0",SmIaErrorLevel.Major);
						throw new IaTxException("SplitArea: cannot split at Range with length>0");
					}
					return SplitArea(area, txRange.Start, true);
				}
				return SplitArea(area, this.txDocument.SelStart, true);
			}
		}

		/// <summary>
		/// activates the visul guarding
		/// </summary>
		/// <param name="cursorPosition">valid cursor position</param>
		/// <param name="textDelta">amount of text changed</param>
		/// <param name="selLength">selectionlength</param>
		public override void AlignAreas(int cursorPosition, int textDelta, int selLength) 
		{
			using(new TxDocumentLog("TxDocument","AlignAreas",new object[]{cursorPosition,textDelta,selLength}))
			{
				// Both bounds are inclusive, so cursorPosition may equal the text length; after
				// validation the change is forwarded to the caretaker's UpdateRanges.
				if (cursorPosition < 0 || cursorPosition > this.TX.Text.Length) 
				{
					TxDocumentLog.Trace("TxDocument","AlignAreas","Parameter cursorPosition is outside of the document boundaries!",SmIaErrorLevel.Major);
					throw new System.ArgumentOutOfRangeException("AlignAreas: Parameter cursorPosition is outside of the document boundaries!");
				}
				if (selLength < 0) 
				{
					TxDocumentLog.Trace("TxDocument","AlignAreas","Parameter selLength can`t be less than zero!",SmIaErrorLevel.Major);
					throw new System.ArgumentOutOfRangeException("AlignAreas: Parameter selLength can`t be less than zero!");
				}

				RC.UpdateRanges(cursorPosition, textDelta, 0, false);
			}
		}

		/// <summary>
		/// Creates a new area using the current selection as its range.
		/// </summary>
		/// <returns>The new area</returns>
		public override TextInterface.IHybridArea InternalCreateAreaFromSelection(
			out TextInterface.ISplitInfo leftSplitInfo, 
			out TextInterface.ISplitInfo rightSplitInfo)
		{		
			using(new TxDocumentLog("TxDocument","CreateAreaFromSelection"))
			{
				// initialize output
				leftSplitInfo = null;
				rightSplitInfo = null;

				// calculate cursor marks
				TextInterface.CursorPosition cp = TextInterface.CursorPosition.Outside;
				// A selection boundary counts only when it falls strictly inside an area; an area
				// touched only at its start or end is dropped, since there is nothing to split
				// there. GetAreaAt resets cp on each call, so reusing it is harmless.
				int selStart = this.SelectionStart;
				int selEnd   = this.SelectionEnd;

				// search area matching left cursor mark
				TxArea leftArea = (TxArea)this.GetAreaAt(selStart, ref cp);
				if (leftArea != null && cp != TextInterface.CursorPosition.Middle)
				{
					leftArea = null;
				}

				// search area matching right cursor mark
				TxArea rightArea = (TxArea)this.GetAreaAt(selEnd, ref cp);
				if (rightArea != null && cp != TextInterface.CursorPosition.Middle)
				{
					rightArea = null;
				}

				// create range
				TxRange txRange = this.RC.CreateRange(this.TX.SelStart,this.TX.SelStart + this.TX.SelLength);

				// create and register new area
				TxHybridArea txArea = (TxHybridArea)this.GetFactory().NewArea(this.GetNextAreaId(), TextInterface.AreaType.Hybrid,this,txRange);
				// The hybrid area is registered before any split and covers exactly the selected
				// text.
				this.areaCollection.Add(txArea, true);

				// split areas if the cursor matches the border of areas
				if (leftArea != rightArea) 
				{
					// Different areas at the two boundaries are each split in two at their own
					// boundary; a single dictation area holding both boundaries is cut in three.
					// Non-dictation areas are not split, and when neither boundary lies inside an
					// area nothing is split.
					if (leftArea != null && leftArea.Type == TextInterface.AreaType.Dictation) 
					{
						leftSplitInfo = SimpleAreaSplit(leftArea,selStart);
					}
					if (rightArea != null && rightArea.Type == TextInterface.AreaType.Dictation) 
					{
						rightSplitInfo = SimpleAreaSplit(rightArea,selEnd);
					}
				} 
				else if (leftArea != null && leftArea.Type == TextInterface.AreaType.Dictation) 
				{
					leftSplitInfo = SimpleAreaSplit(leftArea,selStart,selEnd);
				}

				return txArea;
			}
		}

		/// <summary>
		/// Returns the start and end positions of the current selection.
		/// </summary>
		/// <param name="startPos">The start of the current selection.</param>
		/// <param name="endPos">The end of the current selection.</param>
		public override void GetActualCursorPosition(out int startPos,out int endPos)
		{
			startPos = this.SelectionStart;
			endPos   = this.SelectionEnd;
		}

		/// <summary>
		/// Sets the start and end positions of the current selection.
		/// </summary>
		/// <param name="startPos">The start of the new selection.</param>
		/// <param name="endPos">The end of the new selection.</param>
		public override void SetActualCursorPosition(int startPos,int endPos)
		{
			// Both positions go through the SelectionStart and SelectionEnd setters, so each step
			// follows their end-preserving and swapping rules.
			this.SelectionStart = startPos;
			this.SelectionEnd = endPos;
		}

		#endregion

		#region protected methods

		protected override string DefaultParagraph() 
		{
			return TXParagraph;
		}

		/// <summary>
		/// Splits one area by creating a new sibling directly behind the old one.
		/// </summary>
		/// <param name="areaId">The id of the area to be split</param>
		/// <param name="pos">The position of the split relative to the area.</param>
		/// <param name="includeSplitPosition">Indicates whether the split position should be included in the first or second part of the new area.</param>
		public override TextInterface.ISplitInfo SplitArea(int areaId, int pos, bool includeSplitPosition)
		{
			using(new TxDocumentLog("TxDocument","SplitArea",new object[]{areaId,pos,includeSplitPosition}))
			{
				
				TxArea area = (TxArea)GetArea(areaId);
				// pos is relative to the area, so an area at 10-30 with pos 8 is split at 18.
				return SplitArea(area, area.StartPosition + pos, includeSplitPosition);
			}
		}

		internal TextInterface.ISplitInfo SimpleAreaSplit(TxArea area,int pos) 
		{
			using(new TxDocumentLog("TxDocument","SimpleAreaSplit",new object[]{pos}))
			{
				// do the split
				TxRange r = this.RC.CreateRange(pos, area.EndPosition);
				area.EndPosition = pos;
				Area newArea = this.GetFactory().NewArea(this.GetNextAreaId(), area.Type, this, r);
				this.areaCollection.Add(newArea);

				// return infos
				int[] ids = new int[] {area.Id, newArea.Id};
				int[] lengths = new int[] {(area.EndPosition - area.StartPosition)};
				return new SmIaSplitInfo(area.Id,ids,lengths);
			}
		}

		internal TextInterface.ISplitInfo SimpleAreaSplit(TxArea area,int startPos,int endPos) 
		{
			using(new TxDocumentLog("TxDocument","SimpleAreaSplit",new object[]{startPos,endPos}))
			{
				// The original keeps its id and now ends at startPos; two new areas take
				// startPos..endPos and endPos..oldEnd. Both lengths are measured from the original
				// start, so for an area at 0-20 cut at 5 and 12 the parts are 0-5, 5-12 and 12-20,
				// and the lengths are 5 and 12.
				int oldEnd = area.EndPosition;

				// 1. end old area at startPos
				area.EndPosition = startPos;

				// 2. create new area from startPos to endPos
				TxRange r1 = this.RC.CreateRange(startPos, endPos);
				Area a1 = this.GetFactory().NewArea(this.GetNextAreaId(), area.Type, this, r1);
				this.areaCollection.Add(a1);

				// 3. create new area from endPos to oldEnd
				TxRange r2 = this.RC.CreateRange(endPos,oldEnd);
				Area a2 = this.GetFactory().NewArea(this.GetNextAreaId(), area.Type, this, r2);
				this.areaCollection.Add(a2);

				// return infos
				int[] ids = new int[] {area.Id, a1.Id, a2.Id};
				int[] lengths = new int[] {startPos - area.StartPosition, endPos - area.StartPosition};
				return new SmIaSplitInfo(area.Id,ids,lengths);
			}
		}

		/// <summary>
		/// Splits an area at the desired position.
		/// </summary>
		/// <param name="area">The area to split.</param>
		/// <param name="pos">The split position.</param>
		/// <param name="includeSplitPosition">Determines whether the symbol at the split position should be visible on the left or the right side of the split.</param>
		internal TextInterface.ISplitInfo SplitArea(TxArea area, int pos, bool includeSplitPosition) 
		{
			using(new TxDocumentLog("TxDocument","SplitArea",new object[]{area,pos,includeSplitPosition}))
			{
				if (area == null) 
				{
					TxDocumentLog.Trace("TxDocument","SplitArea","area is null",SmIaErrorLevel.Major);
					throw new System.ArgumentNullException("TxDocument, SplitArea: area is null");
				}
				// pos may equal the text length, which allows a split at the very end of the text.
				if (pos < 0 || pos > this.TX.Text.Length) 
				{
					TxDocumentLog.Trace("TxDocument","SplitArea","pos is out of bounds",SmIaErrorLevel.Major);
					throw new System.ArgumentOutOfRangeException("TxDocument, SplitArea: pos is out of bounds");
				}
				TxDocumentLog.MethodTrace("TxDocument","internal SplitArea",new object[]{string.Format("SplitArea {0},{1}",area.Id,pos)}); 
			
				// Without the split position, a split at either border creates no area. The area
				// just loses the border character (end 30 becomes 29, or start 10 becomes 11), and
				// null is returned.
				if(!includeSplitPosition)
				{
					// handle special cases where one of the areas become 0 length
					if(pos == area.EndPosition)
					{
						area.EndPosition--;
						return null;
					}
					else if (pos == area.StartPosition)
					{
						area.StartPosition++;
						return null;
					}
				}

				// do the split and return infos
				int endOld = area.EndPosition;

				// set end of old area
				area.EndPosition = pos;

				TextInterface.ISplitInfo splitInfo;
				TextInterface.IDeletionInfo deletionInfo;
				TxArea newArea;

				// make new area:

				if (includeSplitPosition) 
				{
					// With the split position included, the new area starts at pos: an area at
					// 10-30 split at 18 gives 10-18 and 18-30 with lengths [8]. Without it, the
					// new area starts at pos+1, so the character at pos belongs to neither. If
					// nothing would remain after pos, null is returned, and the original has
					// already been cut at pos.
					newArea = (TxArea)this.InsertAreaAt(area.Type, this.RC.CreateRange(pos, endOld), out splitInfo, out deletionInfo);
				} 
				else 
				{
					if (endOld > pos + 1) 
					{					
						newArea = (TxArea)this.InsertAreaAt(area.Type, this.RC.CreateRange(pos + 1,endOld), out splitInfo, out deletionInfo);	
					} 
					else 
					{
						return null;
					}
				}

				// insert usually should never cause a split
				if(splitInfo != null)
				{
					TxDocumentLog.Trace("TxDocument","SplitArea","Unexpected split while splitting",SmIaErrorLevel.Major);
					throw new IaException("Unexpected split while splitting");
				}

				
				int[] ids = new int[] {area.Id, newArea.Id};
				int[] lengths = new int[] {area.EndPosition - area.StartPosition};
				return new SmIaSplitInfo(area.Id,ids,lengths);
			}
		}

		/// <summary>
		/// Returns a string containing the text between positions fromPos und toPos.
		/// </summary>
		/// <param name="fromPos">The first character to be included in the string.</param>
		/// <param name="toPos">The position behind the last character to be included in the string.</param>
		protected override string GetRawText(int fromPos, int toPos) 
		{
			using(new TxDocumentLog("TxDocument","GetRawText",new object[]{fromPos,toPos}))
			{				
				// fromPos may equal the text length, toPos is clamped to it, and equal positions
				// yield an empty string. For a 50-character text, (40,100) returns the last 10
				// characters and (50,50) returns "".
				if (fromPos < 0 || fromPos > this.txDocument.Text.Length) 
				{
					TxDocumentLog.Trace("GetRawText","fromPos","value is out of bounds: " + fromPos,SmIaErrorLevel.Major);
					throw new System.ArgumentOutOfRangeException("GetRawText, fromPos: value is out of bounds");
				}
				if (toPos <0) 
				{
					TxDocumentLog.Trace("GetRawText","toPos","value is out of bounds: " + toPos,SmIaErrorLevel.Major);
					throw new System.ArgumentOutOfRangeException("GetRawText, toPos: value is out of bounds");
				}
				if (toPos > this.txDocument.Text.Length) 
				{
					toPos = txDocument.Text.Length;
				}
				if (toPos < fromPos) 
				{
					TxDocumentLog.Trace("GetRawText","toPos < fromPos","toPos must be larger than fromPos",SmIaErrorLevel.Major);
					throw new System.ArgumentException("GetRawText, toPos must be larger than fromPos!");
				}

				return this.txDocument.Text.Substring(fromPos,toPos - fromPos);
			}
		}

		private void RemoveSelection(out TextInterface.IDeletionInfo deletionInfo)
		{
			using(new TxDocumentLog("TxDocument","RemoveSelection"))
			{
				// Deletion records are built before the text is removed, because their offsets and
				// raw text are read from the content as it is before the deletion.
				Locked++;
				try
				{
					deletionInfo = null;

					ArrayList infoList = new ArrayList();
					ArrayList finalDelete = new ArrayList(); // Array holding areas which have to be deleted after selection is deleted here..

					int sel = this.txDocument.SelStart;
					int selPlusLen = this.txDocument.SelStart + this.txDocument.SelLength;

					foreach(TxArea a in (TxAreaCollection)this.GetSelection(TextInterface.AreaType.All))
					{
						// Offsets are relative to each area's own start. For a selection 10..20: an
						// area at 5-30 records 5..15 and ends the scan, since it holds the whole
						// selection. An area at 5-15 records 5..10 with the text 10..15, and one at
						// 15-25 records 0..5 with the text 15..20. An area at 12-18 lies fully inside,
						// so it is only queued for deletion, with no record.
						if(a.EndPosition > sel && a.StartPosition < selPlusLen) // ranges overlap
						{
							SmIaAreaDeletionInfo info = new SmIaAreaDeletionInfo();
							info.AreaId = a.Id;
							info.DeletedFrom = 0;

							if(a.StartPosition <= sel)	// deleting range starts after start of matching area
							{							
								info.DeletedFrom = sel - a.StartPosition;

								if(a.EndPosition >= selPlusLen)
								{
									info.DeletedTo = selPlusLen - a.StartPosition;
									info.RawText = GetRawText(sel, selPlusLen);
									infoList.Add(info);
									break; // don't need to search more areas for deletion!
								}
								else	// deleting range starts after start of matching area and matching area ends before deleting range does
								{
									info.DeletedTo = a.EndPosition - a.StartPosition;
									info.RawText = GetRawText(sel, a.EndPosition);
									infoList.Add(info);
									continue;
								}
							} 
							else if (a.EndPosition >= selPlusLen) 
							{
								info.DeletedTo = selPlusLen - a.StartPosition;
								info.RawText = GetRawText(a.StartPosition, selPlusLen);
								infoList.Add(info);
								continue;
							}
							else // area is entirly inside selection
							{
								info.DeletedFrom = 0;
								info.DeletedTo = a.EndPosition - a.StartPosition;
								info.RawText = GetRawText(a.StartPosition, a.EndPosition);
								finalDelete.Add(a.Id); // Add Id to "final delete array"
								continue;
							}
						}
					}

					// delete the selected region from the document
					txDocument.SelText = "";
			
					// The caretaker learns that selPlusLen-sel characters vanished at sel, given as a
					// negative delta; areas that lay fully inside the selection are deleted only after
					// the ranges have been updated.
					this.RC.UpdateRanges(sel,sel-selPlusLen,selPlusLen-sel,true);

					foreach(int i in finalDelete)
					{
						this.DeleteArea(i,false);
					}

					SmIaAreaDeletionInfo [] areaInfo = (SmIaAreaDeletionInfo [])infoList.ToArray(typeof(SmIaAreaDeletionInfo));
					deletionInfo = new SmIaDeletionInfo(areaInfo);
				}
				finally
				{
					Locked--;
				}
			}
		}

		protected override TextInterface.IArea GetAreaAt(int pos, ref TextInterface.CursorPosition cursorPosition) 
		{
			using(new TxDocumentLog("TxDocument","GetAreaAt",new object[]{pos}))
			{
				// search the first area containing text position pos.

				if (pos < 0 || pos > this.TX.Text.Length) 
				{
					TxDocumentLog.Trace("TxDocument","GetAreaAt","pos is out of bounds",SmIaErrorLevel.Major);
					throw new System.ArgumentOutOfRangeException("TxDocument, GetAreaAt: pos is out of bounds");
				}

				cursorPosition = TextInterface.CursorPosition.Outside;
			
				ArrayList foundAreaList = new ArrayList(); 

				// A candidate is an area whose range exists, is not marked deleted and contains
				// pos with both ends inclusive, so an area ending at pos and one starting at pos
				// both qualify.
				foreach (TxArea txArea in this.areaCollection.RawAreaArrayList) 
				{
					if(txArea.Range != null 
						&& !txArea.Range.Delete 
						&& txArea.StartPosition <= pos 
						&& txArea.EndPosition >= pos) 
					{
						foundAreaList.Add(txArea);
					}
				}

				// this code should return the innermost area (by mapping start/end pos)

				if (foundAreaList.Count > 0) 
				{
					// The starting bounds make the first candidate accepted; a later one replaces
					// it only if it lies within the current best. When candidates do not nest, the
					// list order decides: at pos 10 with areas at 0-10 and 10-20, whichever comes
					// first wins.
					int currSmallestStartPosId = -1;
					int currSmallestEndPosId = (this.TX.Text.Length + 1);
					TxArea foundArea = null;
                
					foreach (TxArea txArea in foundAreaList) 
					{
						if (txArea.StartPosition >= currSmallestStartPosId && txArea.EndPosition <= currSmallestEndPosId) 
						{
							currSmallestStartPosId = txArea.StartPosition;
							currSmallestEndPosId = txArea.EndPosition;
							foundArea = txArea;
						}
					}

					foundAreaList = null;

					// End is tested before Start, so a zero-length area at pos reports End; Middle
					// requires pos strictly inside the area.
					if (foundArea == null) 
					{
						TxDocumentLog.Trace("TxDocument","GetAreaAt","foundArea is null",SmIaErrorLevel.Major);
						throw new System.ArgumentNullException("TxDocument, GetAreaAt: foundArea is null");
					}
					else if (foundArea.EndPosition == pos) 
					{
						cursorPosition = TextInterface.CursorPosition.End;
						return foundArea;
					} 
					else if (foundArea.StartPosition == pos) 
					{
						cursorPosition = TextInterface.CursorPosition.Start;
						return foundArea;
					}
					else if (foundArea.StartPosition < pos && foundArea.EndPosition > pos) 
					{
						cursorPosition = TextInterface.CursorPosition.Middle;
						return foundArea;
					}
					else 
					{
						TxDocumentLog.Trace("TxDocument","GetAreaAt","invalid program branch executed!",SmIaErrorLevel.Major);
						throw new IaTxException("TxDocument, GetAreaAt: invalid program branch executed!");
					}
				} 
				else 
				{
					foundAreaList = null;
					return null;	// no matching area, the text cursor sits outside of any area
				}
			}
		}

		#endregion

		#region private 
		private string GetWords(int iDirection, int iCnt, int startPosition) 
		{
			//set to current pos
			int iBegin = txDocument.SelStart, iEnd = txDocument.SelStart;
			// A negative startPosition means the cursor. iCnt word steps are taken in the chosen
			// direction (0 forward, anything else backward), and the text between the start and
			// the final position is returned; no movement, including iCnt 0, gives null. In "alpha
			// beta gamma", one step backward from 11 yields "beta ", and one step forward from 5
			// yields " beta".
			if (startPosition >= 0) 
			{
				iBegin = startPosition;
				iEnd = startPosition;
			}
			for(int i = 0; i < iCnt;i++) 
			{
				if(iDirection == 0) // Forward			
					iEnd = TxWordForward(false,iEnd);
				else // backward
					iEnd = TxWordBackward(false,iEnd);
			}

			if(iBegin < iEnd) 
			{
				// words after
				if (!(iBegin < 0 || iEnd-iBegin <= 0))
				{
					return txDocument.Text.Substring(iBegin, iEnd - iBegin);
				}		
			} 
			else 
			{
				// words before
				if (!(iEnd < 0 || iBegin-iEnd <= 0))
				{
					return txDocument.Text.Substring(iEnd, iBegin - iEnd);
				}
			}

			return null;
		}

	
		private bool IsWordDelimiter(int iPos)
		{
			// Only space, form feed, tab, vertical tab and line feed separate words; every other
			// character, punctuation included, counts as part of a word. iPos must be a valid
			// index into the text.
			if(this.txDocument.Text[iPos] == ' ' 
				|| this.txDocument.Text[iPos] == '\f' 
				|| this.txDocument.Text[iPos] == '\t' 
				|| this.txDocument.Text[iPos] == '\v' 
				|| this.txDocument.Text[iPos] == '\n' )
			{
				return true;
			}
			return false;
		}

		private int TxWordForward(bool updateUI, int startPosition) 
		{
			int len = this.txDocument.Text.Length;
			// Leading delimiters are skipped, then the word, and the result is the index just
			// after the word: from 5 in "alpha beta" that is 10. If only delimiters remain up to
			// the end, the original position is returned, and a start at or past the end is
			// returned unchanged. With updateUI the cursor is moved there.
			int start = (startPosition >= 0 ? startPosition : this.txDocument.SelStart);

			if(start < len) 
			{
				int iPos = start;

				if(IsWordDelimiter(start))
				{
					for(;start < len && IsWordDelimiter(start);start++);
				}

				if (start == len) 
				{
					return iPos;
				}
			
				while (start < len && !IsWordDelimiter(start)) 
				{
					start++;
				}
				if (updateUI) 
				{
					this.txDocument.SelStart = start;
				}
			}
			return start;
		}

		private int TxWordBackward(bool updateUI, int startPosition) 
		{
			// Looks at the character before the position, skips delimiters backwards, then walks
			// over the word and returns its first index. In "alpha beta gamma", from 11 that gives
			// 6. From 5 it gives 0, because the walk reached the text start, where no +1
			// correction is applied.
			int start = (startPosition >= 0 ? startPosition-1 : this.txDocument.SelStart - 1);
			if(start >= 0) 
			{				
				if(IsWordDelimiter(start))
				{
					while (start > 0 && IsWordDelimiter(start)) 
					{
						start--;
					}

					while(start > 0 && !IsWordDelimiter(start))
					{
						start--;
					}

					if (start > 0) 
					{
						start++;
					}
				} 
				else 
				{
					while(start > 0 && !IsWordDelimiter(start))
					{
						start--;
					}
					if(start > 0)
					{
						start++;
					}
				}

				if (updateUI) 
				{
					this.txDocument.SelStart = start;
				}
			}

			// A startPosition of 0 yields 0; with a negative startPosition and the cursor at 0,
			// the result is -1.
			if (startPosition == 0) 
			{
				return 0;
			}
			return start;
		}
		#endregion
	}
}
