/*
 * Checks autotext areas, which insert a template text at an area, and jump points, areas shown as
 * a placeholder such as "[...]" that typing fills. Template builds a source document with two jump
 * points. FromMemory saves that document to bytes and loads it into an autotext area of "Hello
 * world", so several tests start from "Hello Dear [...] and [...]. world". The tests then type,
 * delete, hide and show, and read back the text, the jump point ranges listed by JumpPoints and
 * the selection. HasChanged tells edits to the fixed template text apart from filling in a jump
 * point.
 */
using System.IO;
using System.Reflection;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using Xunit;

/// <summary>Autotext areas and jump points.</summary>
public class AutotextTests
{
	/// <summary>a document "Dear [...] and [...]." with two jump points</summary>
	static TxDocument Template(out RichTextBoxControl tx)
	{
		TxDocument doc = TestDocument.Create("Dear  and .", out tx);
		// Position 15 is counted after the first placeholder is in: "Dear [...] and " is 15
		// characters, so the second jump point lands before the full stop.
		TestDocument.Area(doc, AreaType.JumpPoint, 5, 5);
		TestDocument.Area(doc, AreaType.JumpPoint, 15, 15);
		Assert.Equal("Dear [...] and [...].", tx.Text);
		return doc;
	}

	/// <summary>the template loaded from memory into an autotext area in "Hello world"</summary>
	static TxAutotextArea FromMemory(out TxDocument doc, out RichTextBoxControl tx)
	{
		RichTextBoxControl source;
		byte[] data, meta;
		Template(out source).SaveToMemory(out data, out meta);
		doc = TestDocument.Create("Hello world", out tx);
		TxAutotextArea autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 6, 6);
		autotext.SetAutotextFromMemory(data, meta, false, true);
		return autotext;
	}

	static string JumpPoints(TxDocument doc)
	{
		string list = "";
		// Each range is followed by a blank, so two jump points give "a-b c-d " and none give an
		// empty string.
		foreach (TxJumpPointArea jump in doc.GetAreas(AreaType.JumpPoint, true))
		{
			list += jump.StartPosition + "-" + jump.EndPosition + " ";
		}
		return list;
	}

	[Fact]
	public void AutotextFromStringWithBlanksAsAsked()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha omega", out tx);
		TxAutotextArea autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 6, 6);
		// Across these tests the last two flags put a blank before and after the text. Here both
		// are set, so seven characters land at 6 and the caret ends at 13. With both cleared
		// further down, only the five letters land and the caret ends at 11.
		autotext.SetAutotextFromString("fixed", true, true);
		Assert.Equal("alpha  fixed omega", tx.Text);
		Assert.Equal(13, tx.SelStart);
		Assert.False(autotext.HasChanged);

		// Delete(false) drops the area's range but leaves its text in the document.
		autotext.Delete(false);
		Assert.Null(autotext.Range);
		Assert.Equal("alpha  fixed omega", tx.Text);

		doc = TestDocument.Create("alpha omega", out tx);
		autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 6, 6);
		autotext.SetAutotextFromString("fixed", false, false);
		Assert.Equal("alpha fixedomega", tx.Text);
		Assert.Equal(11, tx.SelStart);
	}

	[Fact]
	public void AutotextFromMemoryPlacesTwoJumpPointsAndWatchesOnlyItsFixedText()
	{
		RichTextBoxControl tx;
		TxDocument doc;
		TxAutotextArea autotext = FromMemory(out doc, out tx);
		Assert.Equal("Hello Dear [...] and [...]. world", tx.Text);
		Assert.Equal("11-16 21-26 ", JumpPoints(doc));
		// The positions follow from the text: "Hello Dear " is 11 long, so the placeholders sit at
		// 11-16 and 21-26, and the selection 12-15 covers the first one's dots.
		Assert.Equal(new[] { 12, 3 }, new[] { tx.SelStart, tx.SelLength });
		object[] args = { CursorPosition.Outside };
		// Reflection reaches the non-public GetCurrentJumpPoint; its argument is passed by
		// reference, so the value it writes back is read from args[0].
		object current = typeof(TxAutotextArea).GetMethod("GetCurrentJumpPoint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(autotext, args);
		Assert.Equal(new[] { 11, 16 }, new[] { ((TxArea)current).StartPosition, ((TxArea)current).EndPosition });
		Assert.Equal(CursorPosition.InsideArea, args[0]);

		// Typing into the jump point leaves HasChanged false, but the x typed at 7 inside "Dear"
		// changes the fixed text and sets it.
		TestDocument.Type(tx, "Anna");
		autotext.BuildRangesList();
		autotext.RefreshHighlighting();
		Assert.False(autotext.HasChanged);
		tx.SelStart = 7;
		TestDocument.Type(tx, "x");
		Assert.True(autotext.HasChanged);

		// Unlike Delete(false), Delete(true) removes the inserted text and its jump points with
		// it.
		autotext.Delete(true);
		Assert.Equal("Hello  world", tx.Text);
		Assert.Equal("", JumpPoints(doc));

		RichTextBoxControl source;
		byte[] data, meta;
		Template(out source).SaveToMemory(out data, out meta);
		doc = TestDocument.Create("Hello world", out tx);
		TxAutotextArea broken = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 0, 0);
		// Unreadable data must throw and must still leave the document unlocked.
		Assert.ThrowsAny<System.Exception>(() => broken.SetAutotextFromMemory(new byte[] { 1, 2, 3 }, meta, false, true));
		Assert.Equal(0, doc.Locked);
	}

	[Fact]
	public void TemplateWithAnEmptyJumpPointGrowsTheAutotext()
	{
		RichTextBoxControl source;
		TxDocument template = Template(out source);
		source.SelStart = 5;
		source.SelLength = 5;
		// Typing an empty string over the selected "[...]" empties the first jump point, so the
		// saved text is 16 characters long.
		TestDocument.Type(source, "");
		byte[] data, meta;
		template.SaveToMemory(out data, out meta);
		Assert.Equal("Dear  and [...].", source.Text);

		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("Hello world", out tx);
		TxAutotextArea autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 6, 6);
		autotext.SetAutotextFromMemory(data, meta, false, true);
		Assert.Equal("Hello Dear [...] and [...]. world", tx.Text);
		// On loading, the empty jump point gets its placeholder back, and the autotext covers all
		// 21 characters of "Dear [...] and [...].", from 6 to 27.
		Assert.Equal(new[] { 6, 27 }, new[] { autotext.StartPosition, autotext.EndPosition });
		Assert.Equal("11-16 21-26 ", JumpPoints(doc));
		Assert.Equal(0, doc.Locked);
	}

	[Fact]
	public void AutotextFromTxFileWithMetadataAndFromRtfWithout()
	{
		RichTextBoxControl source;
		string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Template(out source).Save(file + ".tx", file + ".xml");
		RichTextBoxControl plain;
		TestDocument.Create("plain", out plain);
		plain.Save(file + "plain.rtf", FileType.RTF);

		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("ab", out tx);
		TxAutotextArea autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 1, 1);
		autotext.SetAutotext(file + ".tx", file + ".xml", null, false, true);
		// Loaded at 1, the placeholders sit 5 characters in, at 6-11 and 16-21.
		Assert.Equal("aDear [...] and [...]. b", tx.Text);
		Assert.Equal("6-11 16-21 ", JumpPoints(doc));

		TxAutotextArea other = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 0, 0);
		other.SetAutotext(file + "plain.rtf", null, null, false, true);
		Assert.Equal("plain aDear [...] and [...]. b", tx.Text);
		// An RTF file without metadata brings no jump points, and the caret ends behind "plain "
		// at 6.
		Assert.Equal(6, tx.SelStart);
		Assert.Throws<IaTxException>(() => other.SetAutotext(file + ".missing", null, null, false, false));

		doc = TestDocument.Create("ab", out tx);
		other = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 0, 0);
		// The template's metadata does not fit the plain RTF text, and the call must fail without
		// leaving a lock.
		Assert.ThrowsAny<System.Exception>(() => other.SetAutotext(file + "plain.rtf", file + ".xml", null, false, true));
		Assert.Equal(0, doc.Locked);
	}

	[Fact]
	public void HiddenAutotextComesBackAtItsFirstJumpPoint()
	{
		RichTextBoxControl tx;
		TxDocument doc;
		TxAutotextArea autotext = FromMemory(out doc, out tx);

		autotext.Show(false);
		Assert.True(autotext.IsHidden());
		// Hiding can leave a double blank, so doubled blanks are collapsed before comparing with
		// "Hello world".
		Assert.Equal("Hello world", tx.Text.Replace("  ", " "));
		autotext.Show(true);
		Assert.False(autotext.IsHidden());
		Assert.Equal("Hello Dear [...] and [...]. world", tx.Text);
		Assert.Equal(new[] { 12, 3 }, new[] { tx.SelStart, tx.SelLength });
	}

	[Fact]
	public void DeletedJumpPointNoLongerCountsInTheAutotext()
	{
		RichTextBoxControl tx;
		TxDocument doc;
		TxAutotextArea autotext = FromMemory(out doc, out tx);
		TxJumpPointArea second = null;
		// The loop leaves second on the last jump point in list order, the one at 21-26.
		foreach (TxJumpPointArea jump in doc.GetAreas(AreaType.JumpPoint, true))
		{
			second = jump;
		}
		doc.DeleteArea(second.Id, false);
		// Deleting an untouched jump point takes its placeholder with it, and the hide and show
		// below do not bring it back.
		Assert.Equal("Hello Dear [...] and . world", tx.Text);

		autotext.BuildRangesList();
		autotext.Show(false);
		autotext.Show(true);
		Assert.Equal("Hello Dear [...] and . world", tx.Text);
		Assert.Equal(new[] { 12, 3 }, new[] { tx.SelStart, tx.SelLength });
	}

	[Fact]
	public void JumpPointPlaceholderGoToTypingAndUnmasking()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("To: ", out tx);
		TxJumpPointArea jump = (TxJumpPointArea)TestDocument.Area(doc, AreaType.JumpPoint, 4, 4);
		Assert.Equal("[...]", jump.GetText());
		jump["SmIaDisplayName"] = "Name";
		Assert.Equal("To: [Name]", tx.Text);
		jump.GoTo();
		// GoTo selects only the display name inside the brackets: 5 to 9.
		Assert.Equal(new[] { 5, 4 }, new[] { tx.SelStart, tx.SelLength });
		Assert.False(jump.HasChanged);

		tx.SelStart = 5;
		tx.SelLength = 0;
		// With no selection, "Mr " is typed in front of "Name", which changes the jump point.
		TestDocument.Type(tx, "Mr ");
		Assert.True(jump.HasChanged);
		jump.RemoveMask();
		// RemoveMask drops the display name and keeps the typed text, so the caret after GoTo is
		// at 5 + 3 = 8.
		Assert.Equal("[Mr ]", jump.GetText());
		Assert.True(jump.InitialStateChanged);
		jump.GoTo();
		Assert.Equal(8, tx.SelStart);

		doc.DeleteArea(jump.Id, false);
		// A filled jump point is deleted without its brackets, while the typed text stays.
		Assert.Equal("To: Mr ", tx.Text);
		Assert.Null(doc.GetArea(jump.Id));

		// an autotext inside the jump point is not taken for its placeholder
		doc = TestDocument.Create("To: ", out tx);
		jump = (TxJumpPointArea)TestDocument.Area(doc, AreaType.JumpPoint, 4, 4);
		((TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 8, 8)).SetAutotextFromString("a...", false, false);
		Assert.Equal("To: [...a...]", tx.Text);
		jump.RemoveMask();
		Assert.Equal("[a...]", jump.GetText());
	}

	[Fact]
	public void UntouchedJumpPointIsDeletedWithItsText()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("To: ", out tx);
		TxJumpPointArea jump = (TxJumpPointArea)TestDocument.Area(doc, AreaType.JumpPoint, 4, 4);
		doc.DeleteArea(jump.Id, false);
		Assert.Equal("To: ", tx.Text);
		Assert.Null(doc.GetArea(jump.Id));
	}
}
