/*
 * Holds one copy of the text control's character formatting. SaveFormatting reads ten properties
 * from the control into fields, and RestoreFormatting writes them back, so a restore always
 * reflects only the most recent save.
 */
using TalleRia.InterActive.Editor.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	internal class TxCharacterFormatting
	{
		private short BaseLine;
		private short FontBold;
		private short FontItalic;
		private string FontName;
		private short FontSize;
		private short FontStrikethru;
		private short FontUnderline;
		private short FontUnderlineStyle;
		private uint ForeColor;
		private uint TextBkColor;

		public void SaveFormatting(ITXTextControl tx)
		{
			using (new TxDocumentLog("TxCharacterFormatting", "SaveFormatting"))
			{
				BaseLine = tx.BaseLine;
				FontBold = tx.FontBold;
				FontItalic = tx.FontItalic;
				FontName = tx.FontName;
				FontSize = tx.FontSize;
				FontStrikethru = tx.FontStrikethru;
				FontUnderline = tx.FontUnderline;
				FontUnderlineStyle = tx.FontUnderlineStyle;
				ForeColor = tx.ForeColor;
				TextBkColor = tx.TextBkColor;
			}
		}
		
		/// <summary>
		/// Calling this before any save writes the field defaults: zero for the numeric properties
		/// and a null font name.
		/// </summary>
		public void RestoreFormatting(ITXTextControl tx)
		{
			using (new TxDocumentLog("TxCharacterFormatting", "RestoreFormatting"))
			{
				tx.BaseLine			= BaseLine;
				tx.FontBold			= FontBold;
				tx.FontItalic		= FontItalic;
				tx.FontName			= FontName;
				tx.FontSize			= FontSize;
				tx.FontStrikethru	= FontStrikethru;
				tx.FontUnderline	= FontUnderline;
				tx.FontUnderlineStyle = FontUnderlineStyle;
				tx.ForeColor		= ForeColor;
				tx.TextBkColor		= TextBkColor;
			}
		}
	}
}
