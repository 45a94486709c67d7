/*
 * STAND-IN: a small working replacement for the third-party rich-text ActiveX control behind
 * ITXTextControl, which no registry serves. It does that control's work on a Windows Forms
 * RichTextBox: change and key events, selection, character formatting, search, and loading and
 * saving. TX files and memory blocks are stored as RTF. As with the original control, a document
 * loaded at the selection ends with a paragraph marker, and an image is inserted as one character.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public sealed class RichTextBoxControl : ITXTextControl
	{
		private const string Paragraph = "\n";
		/// <summary>character that stands for an inserted object</summary>
		private const string ObjectChar = "\uFFFC";
		private readonly RichTextBox box;
		private bool formatSelection;
		// a colour set while FormatSelection is on, for the text inserted next
		private Color? insertionColor;
		private bool allowUndo = true;
		private bool lockWindowUpdate;

		public event txChange Change;
		public event txKeyDown KeyDown;
		public event txKeyUp KeyUp;

		public RichTextBoxControl(RichTextBox box)
		{
			this.box = box;
			// Mono's RichTextBox miscounts a selection that ends at a soft line break, so lines
			// are not wrapped.
			box.WordWrap = false;
			box.TextChanged += delegate
			{
				if (Change != null) Change();
			};
			box.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				short keyCode = (short)e.KeyValue;
				if (KeyDown != null) KeyDown(ref keyCode, (short)((int)e.Modifiers >> 16));
			};
			box.KeyUp += delegate(object sender, KeyEventArgs e)
			{
				short keyCode = (short)e.KeyValue;
				if (KeyUp != null) KeyUp(ref keyCode, (short)((int)e.Modifiers >> 16));
			};
		}

		/// <summary>the RichTextBox that holds the document</summary>
		public RichTextBox Box
		{
			get { return box; }
		}

		#region loading and saving
		/// <summary>
		/// Inserts the document from the file at the selection.
		/// </summary>
		public void Load(string path, FileType type)
		{
			InsertAtSelection(File.ReadAllText(path, Encoding.UTF8));
		}

		/// <summary>
		/// Returns the selection (save true) or the whole document as RTF bytes.
		/// </summary>
		public object SaveToMemory(bool save)
		{
			return Encoding.UTF8.GetBytes(save ? box.SelectedRtf : box.Rtf);
		}

		/// <summary>
		/// Inserts the RTF bytes at the selection (save true) or replaces the document with them.
		/// </summary>
		public void LoadFromMemory(object document, bool save)
		{
			string rtf = Encoding.UTF8.GetString((byte[])document);
			if (save)
			{
				InsertAtSelection(rtf);
				return;
			}
			using (RichTextBox source = Parse(rtf))
			{
				box.Rtf = rtf;
				if (box.Text.Length > source.Text.Length)
				{
					box.Select(source.Text.Length, box.Text.Length - source.Text.Length);
					box.SelectedText = "";
				}
			}
			box.Select(0, 0);
		}

		/// <summary>
		/// Writes the document as RTF (also for FileType.TX); returns 1 when written.
		/// </summary>
		public int Save(string fileName, FileType fileType)
		{
			File.WriteAllText(fileName, box.Rtf, Encoding.UTF8);
			return 1;
		}

		/// <summary>
		/// The RichTextBox reads RTF with one paragraph marker more than the document holds; the
		/// returned box holds the document's own text.
		/// </summary>
		private static RichTextBox Parse(string rtf)
		{
			RichTextBox source = new RichTextBox();
			source.Rtf = rtf;
			if (source.Text.EndsWith(Paragraph))
			{
				source.Select(source.Text.Length - 1, 1);
				source.SelectedText = "";
			}
			return source;
		}

		/// <summary>
		/// Inserts the RTF document at the selection, character formatting included, ending with a
		/// paragraph marker, and puts the caret behind it.
		/// </summary>
		private void InsertAtSelection(string rtf)
		{
			using (RichTextBox source = Parse(rtf))
			{
				int pos = box.SelectionStart;
				string text = source.Text;
				box.SelectedText = text.EndsWith(Paragraph) ? text : text + Paragraph;
				int end = box.SelectionStart;
				for (int i = 0; i < text.Length; i++)
				{
					source.Select(i, 1);
					box.Select(pos + i, 1);
					box.SelectionFont = source.SelectionFont;
					box.SelectionColor = source.SelectionColor;
					box.SelectionBackColor = source.SelectionBackColor;
				}
				box.Select(end, 0);
			}
		}
		#endregion

		#region selection and text
		public bool HideSelection
		{
			get { return box.HideSelection; }
			set { box.HideSelection = value; }
		}

		public bool AllowUndo
		{
			get { return allowUndo; }
			set
			{
				allowUndo = value;
				if (!value) box.ClearUndo();
			}
		}

		public int SelStart
		{
			get { return box.SelectionStart; }
			set { box.SelectionStart = value; }
		}

		public int SelLength
		{
			get { return box.SelectionLength; }
			set { box.SelectionLength = value; }
		}

		/// <summary>whether the formatting properties apply to the selection</summary>
		public bool FormatSelection
		{
			get { return formatSelection; }
			set { formatSelection = value; if (!value) insertionColor = null; }
		}

		public bool LockWindowUpdate
		{
			get { return lockWindowUpdate; }
			set
			{
				lockWindowUpdate = value;
				if (value) box.SuspendLayout(); else box.ResumeLayout();
			}
		}

		public string SelText
		{
			get { return box.SelectedText; }
			set
			{
				int start = box.SelectionStart;
				box.SelectedText = value;
				if (insertionColor.HasValue && value.Length > 0)
				{
					box.Select(start, value.Length);
					box.SelectionColor = insertionColor.Value;
					box.Select(start + value.Length, 0);
				}
			}
		}

		public string Text
		{
			get { return box.Text; }
			set { box.Text = value; }
		}

		public int hWnd
		{
			get { return box.Handle.ToInt32(); }
		}

		/// <summary>
		/// Inserts the image file as one character at the cursor; returns 0 when it is no image.
		/// </summary>
		public int ObjectInsertAsChar(string bitmapFile)
		{
			try
			{
				Image.FromFile(bitmapFile).Dispose();
			}
			catch (Exception)
			{
				return 0;
			}
			box.SelectedText = ObjectChar;
			return 1;
		}

		/// <summary>
		/// Selects the next match from iStartPos on, or with bit 1 of p set the last match that ends
		/// before it; returns its position or -1. A negative start counts as the start of the text.
		/// </summary>
		public int Find(string text, int iStartPos, int p)
		{
			int pos;
			if ((p & 1) != 0)
			{
				pos = iStartPos <= 0 ? -1 : box.Text.LastIndexOf(text, Math.Min(iStartPos, box.Text.Length) - 1, StringComparison.Ordinal);
			}
			else
			{
				pos = iStartPos > box.Text.Length ? -1 : box.Text.IndexOf(text, Math.Max(iStartPos, 0), StringComparison.Ordinal);
			}
			if (pos >= 0)
			{
				box.Select(pos, text.Length);
			}
			return pos;
		}

		public void Dispose()
		{
			box.Dispose();
		}
		#endregion

		#region character formatting of the selection
		private Font SelectionFont
		{
			get { return box.SelectionFont ?? box.Font; }
		}

		private short GetStyle(FontStyle style)
		{
			return (short)((SelectionFont.Style & style) != 0 ? 1 : 0);
		}

		private void SetStyle(FontStyle style, short on)
		{
			Font font = SelectionFont;
			box.SelectionFont = new Font(font, on != 0 ? font.Style | style : font.Style & ~style);
		}

		public short BaseLine
		{
			get { return (short)box.SelectionCharOffset; }
			set { box.SelectionCharOffset = value; }
		}

		public short FontBold
		{
			get { return GetStyle(FontStyle.Bold); }
			set { SetStyle(FontStyle.Bold, value); }
		}

		public short FontItalic
		{
			get { return GetStyle(FontStyle.Italic); }
			set { SetStyle(FontStyle.Italic, value); }
		}

		public string FontName
		{
			get { return SelectionFont.Name; }
			set { box.SelectionFont = new Font(value, SelectionFont.Size, SelectionFont.Style); }
		}

		public short FontSize
		{
			get { return (short)Math.Round(SelectionFont.SizeInPoints); }
			set { box.SelectionFont = new Font(SelectionFont.FontFamily, value, SelectionFont.Style); }
		}

		public short FontStrikethru
		{
			get { return GetStyle(FontStyle.Strikeout); }
			set { SetStyle(FontStyle.Strikeout, value); }
		}

		public short FontUnderline
		{
			get { return GetStyle(FontStyle.Underline); }
			set { SetStyle(FontStyle.Underline, value); }
		}

		/// <summary>0 for none, 1 for a single underline, the only style the box draws</summary>
		public short FontUnderlineStyle
		{
			get { return GetStyle(FontStyle.Underline); }
			set { SetStyle(FontStyle.Underline, value); }
		}

		/// <summary>colours are COLORREF values (0x00BBGGRR)</summary>
		public uint ForeColor
		{
			get { return (uint)ColorTranslator.ToWin32(box.SelectionColor); }
			set
			{
				Color colour = ColorTranslator.FromWin32((int)value);
				box.SelectionColor = colour;
				if (formatSelection) insertionColor = colour;
			}
		}

		public uint TextBkColor
		{
			get { return (uint)ColorTranslator.ToWin32(box.SelectionBackColor); }
			set { box.SelectionBackColor = ColorTranslator.FromWin32((int)value); }
		}

		public uint BackColor
		{
			get { return (uint)ColorTranslator.ToWin32(box.BackColor); }
			set { box.BackColor = ColorTranslator.FromWin32((int)value); }
		}
		#endregion
	}
}
