/*
 * Declares the rich text control contract used by the editor: change and key events, loading and
 * saving in TX or RTF form, selection and font settings, colours, the window handle and text
 * search, plus the delegate types for its events.
 */
using System;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public interface ITXTextControl : IDisposable
	{
		event txChange Change;  
		event txKeyDown KeyDown;
		event txKeyUp KeyUp;

		void Load(System.String path, FileType type);
		Object SaveToMemory(bool save);
		void LoadFromMemory(Object document, bool save);

		bool HideSelection { get; set; }
		bool AllowUndo { get; set; }

		int SelStart { get; set; }
		int SelLength { get; set; }
		bool FormatSelection { get; set; }

		bool LockWindowUpdate { get; set;}

		System.String SelText { get; set; }
		System.String Text { get; set; }

		Int16 BaseLine { get; set; }

		Int16 FontBold { get; set; }
		Int16 FontItalic { get; set; }
		System.String FontName { get; set; }
		Int16 FontSize { get; set; }
		Int16 FontStrikethru { get; set; }
		Int16 FontUnderline { get; set; }
		Int16 FontUnderlineStyle { get; set; }

		UInt32 ForeColor { get; set; }
		UInt32 TextBkColor { get; set; }
		UInt32 BackColor { get; set; }

		int hWnd{get;}

		int ObjectInsertAsChar(String bitmapFile);
		int Save(String fileName, FileType fileType);
		int Find(System.String text, int iStartPos, int p);
	}

	public delegate void CallbackFunc();

	public delegate void txChange ();
	/// <summary>
	/// The key code is passed by reference, so a handler can overwrite it.
	/// </summary>
	public delegate void txKeyUp(ref short keyCode, short Flags);
	public delegate void txKeyDown(ref short keyCode, short Flags);

	/// <summary>
	/// Values are fixed explicitly and passed as file formats to Load and Save.
	/// </summary>
	public enum FileType : int { TX = 3, RTF = 5 }
}
