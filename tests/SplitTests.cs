/*
 * Builds areas with TestDocument.Area and checks how TxDocument cuts, frees and tidies them, and
 * which text it reports around them. Splits are made at the cursor, at a selection that gets
 * deleted, or by area id and offset. The returned ISplitInfo names the original area, the new one
 * and the lengths. Other tests reach the private area collection through reflection to confirm
 * that CheckAutotextsAndFields keeps its filter, and they measure surroundings in whole words.
 */
using System;
using System.Reflection;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using TalleRia.Interop;
using Xunit;

/// <summary>Split and tidy areas, surroundings.</summary>
public class SplitTests
{
	[Fact]
	public void SplitAreaAtTheCursorAndByIdCutsTheDictationArea()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("0123456789abcdefghij", out tx);
		TxArea area = TestDocument.Area(doc, AreaType.Dictation, 0, 20);
		// The cursor sits at 8 inside the area 0..20 and no range is given, so the split deletes
		// nothing. The first part keeps the area id and length 8, and AreaIds[1] is a new area
		// over 8..20.
		tx.SelStart = 8;
		IDeletionInfo deletion;
		ISplitInfo split = doc.SplitArea(null, out deletion);
		Assert.Null(deletion);
		Assert.Equal(area.Id, split.AreaId);
		Assert.Equal(new[] { 8 }, split.Lengths);
		TxArea second = (TxArea)doc.GetArea(split.AreaIds[1]);
		Assert.NotEqual(area.Id, second.Id);
		Assert.Equal(new[] { 0, 8, 8, 20 }, new[] { area.StartPosition, area.EndPosition, second.StartPosition, second.EndPosition });

		// Splitting by id at offset 4 with true makes the parts meet at 8 + 4 = 12. With false the
		// second part starts one position later, so 12..16 is followed by 17..20.
		split = doc.SplitArea(second.Id, 4, true);
		TxArea third = (TxArea)doc.GetArea(split.AreaIds[1]);
		Assert.Equal(new[] { 8, 12, 12, 20 }, new[] { second.StartPosition, second.EndPosition, third.StartPosition, third.EndPosition });
		split = doc.SplitArea(third.Id, 4, false);
		TxArea fourth = (TxArea)doc.GetArea(split.AreaIds[1]);
		Assert.Equal(new[] { 12, 16, 17, 20 }, new[] { third.StartPosition, third.EndPosition, fourth.StartPosition, fourth.EndPosition });
		// For the three-long area 17..20, offset 3 with false returns null, yet the area is left
		// ending at 19.
		Assert.Null(doc.SplitArea(fourth.Id, 3, false));
		Assert.Equal(new[] { 17, 19 }, new[] { fourth.StartPosition, fourth.EndPosition });
	}

	[Fact]
	public void SplitAreaDeletesTheSelectionAndRefusesBordersAndRanges()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("0123456789abcdefghij", out tx);
		TxArea area = TestDocument.Area(doc, AreaType.Dictation, 0, 20);
		tx.SelStart = 9;
		tx.SelLength = 2;
		IDeletionInfo deletion;
		// The range 9..11 matches the selection "9a". It is deleted, leaving 18 characters, and
		// the split falls at 9.
		ISplitInfo split = doc.SplitArea(doc.RC.CreateRange(9, 11), out deletion);
		Assert.NotNull(deletion);
		Assert.Equal("012345678bcdefghij", tx.Text);
		Assert.Equal(new[] { 9 }, split.Lengths);

		// A cursor at 0 sits on the area's border and gives null. A range of 2..4 that differs
		// from the current selection throws.
		tx.SelStart = 0;
		Assert.Null(doc.SplitArea(null, out deletion));
		Assert.Throws<IaTxException>(() => doc.SplitArea(doc.RC.CreateRange(2, 4), out deletion));
	}

	[Fact]
	public void FreeNestedAreaMovesTheNestedStarts()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create(new string('x', 50), out tx);
		TxArea area = TestDocument.Area(doc, AreaType.Dictation, 10, 30);
		TxArea longer = TestDocument.Area(doc, AreaType.Dictation, 40, 45);
		TxArea shorter = TestDocument.Area(doc, AreaType.Dictation, 45, 48);
		// The positions are overwritten directly so that all three areas start at 10, nested with
		// ends 20, 30 and 40.
		shorter.StartPosition = 10;
		shorter.EndPosition = 20;
		longer.StartPosition = 10;
		longer.EndPosition = 40;
		// Freeing the middle area moves the starts in order of length. The shortest keeps 10..20,
		// the freed area begins at 20, and the longest begins at 30, the freed area's former end.
		doc.FreeNestedArea((TxDictationArea)area);
		Assert.Equal(new[] { 20, 30, 10, 20 }, new[] { area.StartPosition, area.EndPosition, shorter.StartPosition, shorter.EndPosition });
		Assert.Equal(new[] { 30, 40 }, new[] { longer.StartPosition, longer.EndPosition });
		Assert.Throws<ArgumentNullException>(() => doc.FreeNestedArea(null));
	}

	[Fact]
	public void CheckAutotextsAndFieldsDeletesChangedAutotextsAndUnmasksJumpPoints()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha  omega", out tx);
		// The autotext is an empty-range area at 6 filled with "fixed", and the jump point is an
		// empty-range area at 0.
		TxAutotextArea autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 6, 6);
		autotext.SetAutotextFromString("fixed", false, false);
		TxJumpPointArea jump = (TxJumpPointArea)TestDocument.Area(doc, AreaType.JumpPoint, 0, 0);
		// The filter set here must be the one still in place after the check.
		TxAreaCollection areas = (TxAreaCollection)typeof(TextDocument).GetField("areaCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doc);
		AreaCollection.AreaFilterOptions filter = new AreaCollection.AreaFilterOptions(AreaType.Dictation, false, true, Direction.Ignore, false, null);
		areas.FilterOptions = filter;

		tx.SelStart = 4;
		// Typing "x" at 4 goes through key events, and typing "y" one position into the autotext
		// changes the autotext's text.
		TestDocument.Type(tx, "x");
		tx.SelStart = autotext.StartPosition + 1;
		TestDocument.Type(tx, "y");
		doc.CheckAutotextsAndFields();

		Assert.Null(doc.GetArea(autotext.Id));
		Assert.Same(jump, doc.GetArea(jump.Id));
		Assert.True(jump.InitialStateChanged);
		Assert.Equal("[x]", jump.GetText());
		Assert.Equal(filter, areas.FilterOptions);
	}

	[Fact]
	public void SurroundingsGiveTheWordsAroundAnAreaAndTheCursor()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("one two three four five six", out tx);
		TxArea area = TestDocument.Area(doc, AreaType.Dictation, 8, 13);
		string text = null;
		int offset = -1;
		// Two words on each side of "three" (8..13) are joined without the area's own text, and
		// the offset 8 is where the area would sit in that string.
		doc.GetAreaSurroundings(area.Id, 2, 2, ref text, ref offset);
		Assert.Equal("one two  four five", text);
		Assert.Equal(8, offset);

		// The cursor at 19 is the start of "five". One word back, "four " is 5 characters, so the
		// offset is 5.
		tx.SelStart = 19;
		text = null;
		doc.GetCursorSurroundings(1, 1, ref text, ref offset);
		Assert.Equal("four five", text);
		Assert.Equal(5, offset);

		SmIaInternalTI.SSurroundingData[] left, right;
		// At the area's end, the left entry carries the area id with its text and the right entry
		// holds the following word with its leading space. An unknown area id throws.
		doc.GetSurroundings(13, 13, 1, 1, out left, out right);
		Assert.Equal(area.Id, left[0].areaId);
		Assert.Equal("three", left[0].text);
		Assert.Equal(" four", right[0].text);
		Assert.Throws<IaTxException>(() => doc.GetAreaSurroundings(area.Id + 99, 1, 1, ref text, ref offset));
	}
}
