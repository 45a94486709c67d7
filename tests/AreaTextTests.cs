/*
 * Checks how the text inside areas is written, split, replaced by an image, hidden and shown
 * again. Every result is read back from the control's text, selection and character formatting,
 * and from the ranges of the areas involved. Offsets passed to area methods count from the area's
 * start, while asserted SelStart values are document positions.
 */
using System;
using System.Drawing;
using System.IO;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using Xunit;

/// <summary>Dictation area text, bitmap areas, hide and show.</summary>
public class AreaTextTests
{
	[Fact]
	public void DictationTextIsSetReplacedAndSelectedRelativeToTheArea()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		TxDictationArea area = (TxDictationArea)TestDocument.Area(doc, AreaType.Dictation, 6, 10);
		area.SetText("BETA");
		Assert.Equal("alpha BETA gamma", tx.Text);
		// The offsets 3 and 1 mark "ET" inside "BETA" at 6, which x replaces; the caret ends
		// behind x at 6 + 2 = 8.
		area.SetTextFromTo("x", 3, 1);
		Assert.Equal("alpha BxA gamma", tx.Text);
		Assert.Equal(8, tx.SelStart);
		// The area now spans 6-9, so offset 3 is its end, and "!" is appended there rather than
		// replacing a character.
		area.SetTextFromTo("!", 3, 3);
		Assert.Equal("alpha BxA! gamma", tx.Text);

		area.SelectFromTo(0, 1);
		Assert.Equal(new[] { 6, 1 }, new[] { tx.SelStart, tx.SelLength });
		// Only "y" reaches the text, replacing B, so the area keeps its four characters at 6-10.
		area.ReplaceSelection("y\u0001");
		Assert.Equal("alpha yxA! gamma", tx.Text);
		Assert.Equal(new[] { 6, 10 }, new[] { area.StartPosition, area.EndPosition });

		Assert.Throws<ArgumentNullException>(() => area.SetTextFromTo(null, 0, 1));
		// The area holds four characters, so offset 9 is out of range.
		Assert.Throws<IndexOutOfRangeException>(() => area.SetTextFromTo("z", 0, 9));
		Assert.Throws<IndexOutOfRangeException>(() => area.SelectFromTo(-1, 2));
		// A Locked count of 0 after the throws shows that the failed calls leave no lock behind.
		Assert.Equal(0, doc.Locked);
	}

	[Fact]
	public void DictationGetTextSplitsAtTheMarker()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha  gamma", out tx);
		TxDictationArea area = (TxDictationArea)TestDocument.Area(doc, AreaType.Dictation, 6, 6);
		area.SetText("one\u0001two");
		ISplitInfo split;
		Assert.Equal("one", area.GetText(out split));
		Assert.Equal(new[] { 3 }, split.Lengths);
		TxArea second = (TxArea)doc.GetArea(split.AreaIds[1]);
		// "one" ends at 9 and the second part starts at 10, so one character lies between the two
		// parts.
		Assert.Equal(new[] { 10, 13 }, new[] { second.StartPosition, second.EndPosition });

		Assert.Equal("two", ((TxDictationArea)second).GetText(out split));
		// The second part holds no marker, so it reports no split.
		Assert.Null(split);
	}

	[Fact]
	public void BitmapAreaHoldsTheImageAsOneCharacter()
	{
		string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
		using (Bitmap image = new Bitmap(4, 4))
		{
			image.Save(file);
		}
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha  gamma", out tx);
		TxBitmapArea area = (TxBitmapArea)TestDocument.Area(doc, AreaType.Bitmap, 6, 6);
		TxArea after = TestDocument.Area(doc, AreaType.Dictation, 7, 12);
		area.SetBitmap(file);
		// The image adds one character, taking the text from 12 to 13, so the bitmap spans 6-7 and
		// the dictation behind it moves from 7-12 to 8-13.
		Assert.Equal(13, tx.Text.Length);
		Assert.Equal(new[] { 6, 7, 8, 13 }, new[] { area.StartPosition, area.EndPosition, after.StartPosition, after.EndPosition });
		Assert.Throws<FileNotFoundException>(() => area.SetBitmap(file + ".missing"));
	}

	[Fact]
	public void HiddenAreaComesBackWithItsFormatting()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		TxArea area = TestDocument.Area(doc, AreaType.Hybrid, 6, 10);
		TxArea after = TestDocument.Area(doc, AreaType.Dictation, 11, 16);
		tx.SelStart = 6;
		tx.SelLength = 4;
		tx.FontBold = 1;
		tx.FontItalic = 1;

		area.Show(false);
		Assert.True(area.IsHidden());
		Assert.Equal("alpha  gamma", tx.Text);
		// Hiding removes the four characters of "beta", so the area becomes empty at 6 and the
		// following area shifts back by 4.
		Assert.Equal(new[] { 6, 6, 7, 12 }, new[] { area.StartPosition, area.EndPosition, after.StartPosition, after.EndPosition });

		area.Show(true);
		Assert.False(area.IsHidden());
		Assert.Equal("alpha beta gamma", tx.Text);
		Assert.Equal(new[] { 6, 10, 11, 16 }, new[] { area.StartPosition, area.EndPosition, after.StartPosition, after.EndPosition });
		// Sampling 7-9 inside "beta" and then 12-14 inside "gamma" shows that bold and italic
		// return only on the area's own text.
		tx.SelStart = 7;
		tx.SelLength = 2;
		Assert.Equal(new short[] { 1, 1 }, new[] { tx.FontBold, tx.FontItalic });
		tx.SelStart = 12;
		Assert.Equal(new short[] { 0, 0 }, new[] { tx.FontBold, tx.FontItalic });
	}
}
