/*
 * Puts a single image file into an area. It first checks that the file exists, then empties the
 * area, inserts the image as one character at the area start and extends the area end by one so
 * that the image lies inside the area.
 */
using System;
using System.IO;
using TalleRia.InterActive.Editor.Internal;
using TalleRia.InterActive.Editor.TextInterface;
using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public sealed class TxBitmapArea : TxArea, IBitmapArea
	{
		public TxBitmapArea()
		{
			TxDocumentLog.MethodTrace("TxBitmapArea", "TxBitmapArea");
		}

		public void SetBitmap(string bitmapFile)
		{
			using(new TxDocumentLog("TxBitmapArea", "SetBitmap", bitmapFile))
			{
				if (bitmapFile == null || !File.Exists(bitmapFile))
				{
					TxDocumentLog.Trace("TxBitmapArea", "SetBitmap", "file not found: " + (bitmapFile == null ? "(null)" : bitmapFile), SmIaErrorLevel.Normal);
					throw new FileNotFoundException("TxBitmapArea, SetBitmap: file not found: " + (bitmapFile == null ? "(null)" : bitmapFile));
				}

				textRange.SetText("");
			
				// The caret is moved to the start of the emptied area, where the image is
				// inserted.
				txDocument.TX.SelStart = textRange.Start;
			
				// A return value of 0 is treated as failure and raised as IaTxException; by then
				// the area has already been emptied.
				if (txDocument.TX.ObjectInsertAsChar(bitmapFile) == 0)
				{
					TxDocumentLog.Trace("TxBitmapArea", "SetBitmap", "Bitmap insertion failed!", SmIaErrorLevel.Normal);
					throw new IaTxException("TxBitmapArea, SetBitmap: Bitmap insertion failed!");
				}
			
				// The image counts as one character, so the end moves by exactly one before the
				// other ranges are told about the new span.
				textRange.End ++;
				textRange.Update = false;
				txDocument.RC.UpdateRanges(textRange.Start, textRange.End-textRange.Start, 0, true);
			}
		}
	
		public override AreaType Type
		{
			get
			{
				return AreaType.Bitmap;
			}
		}
	}
}
