/*
 * Checks how areas are created and how the area collection orders and filters them. Each test
 * builds a document over a short text, lays areas on character ranges, and compares the
 * collection, printed by Ranges as "Type start-end" in list order, with an expected string.
 * Selection tests set SelStart and SelLength on the control first, so the control's selection is
 * the input. Filtered collections come from GetSlave on the full collection and are read after the
 * full collection changes, and they show those changes.
 */
using System;
using System.Collections;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using TalleRia.InterActive.Internal;
using Xunit;

/// <summary>Creating areas, and the area collection.</summary>
public class AreaTests
{
	/// <summary>
	/// Casts every element to TxArea, so a collection holding another type makes the loop throw; an
	/// empty collection gives an empty string.
	/// </summary>
	static string Ranges(IEnumerable areas)
	{
		ArrayList list = new ArrayList();
		foreach (TxArea a in areas)
		{
			list.Add(a.Type + " " + a.StartPosition + "-" + a.EndPosition);
		}
		return string.Join(", ", (string[])list.ToArray(typeof(string)));
	}

	[Fact]
	public void CreateAreaFromSelectionInsideOneDictationAreaCutsItInThree()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("0123456789abcdefghij", out tx);
		TxArea dictation = TestDocument.Area(doc, AreaType.Dictation, 0, 20);
		// The selection covers 5 to 12, strictly inside the dictation area 0-20, so only one area
		// is split and no right split is expected.
		tx.SelStart = 5;
		tx.SelLength = 7;
		ISplitInfo left, right;
		IHybridArea hybrid = doc.InternalCreateAreaFromSelection(out left, out right);
		Assert.Equal(new[] { 5, 12 }, new[] { hybrid.StartPosition, hybrid.EndPosition });
		Assert.Same(hybrid, doc.GetArea(hybrid.Id));
		Assert.Null(right);
		Assert.Equal(dictation.Id, left.AreaId);
		// Lengths are cut points measured from the split area's start; since this area starts at 0
		// they equal the document positions 5 and 12.
		Assert.Equal(new[] { 5, 12 }, left.Lengths);
		// The three dictation pieces 0-5, 5-12 and 12-20 cover the old area without a gap, and the
		// hybrid sorts before the piece with the same range.
		Assert.Equal("Dictation 0-5, Hybrid 5-12, Dictation 5-12, Dictation 12-20",
			Ranges(doc.GetAreas(AreaType.All, true)));
	}

	[Fact]
	public void CreateAreaFromSelectionSplitsBothBorderAreas()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("0123456789abcdefghij", out tx);
		TestDocument.Area(doc, AreaType.Dictation, 0, 10);
		TestDocument.Area(doc, AreaType.Dictation, 10, 20);
		// The selection 5-15 crosses the border at 10, so each side is cut once: the left area at
		// offset 5, and the right area at offset 5 from its start at 10, which is position 15.
		tx.SelStart = 5;
		tx.SelLength = 10;
		ISplitInfo left, right;
		doc.InternalCreateAreaFromSelection(out left, out right);
		Assert.Equal(new[] { 5 }, left.Lengths);
		Assert.Equal(new[] { 5 }, right.Lengths);
		Assert.Equal("Dictation 0-5, Hybrid 5-15, Dictation 5-10, Dictation 10-15, Dictation 15-20",
			Ranges(doc.GetAreas(AreaType.All, true)));
	}

	[Fact]
	public void FactoryMakesTheFiveAreaTypesAndRejectsOthers()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("text", out tx);
		Factory factory = doc.GetFactory();
		// The arrays are parallel: types[i] is the class expected for areaTypes[i], and the ids 10
		// to 14 check that each area keeps the id it is given.
		Type[] types = { typeof(TxDictationArea), typeof(TxAutotextArea), typeof(TxJumpPointArea), typeof(TxBitmapArea), typeof(TxHybridArea) };
		AreaType[] areaTypes = { AreaType.Dictation, AreaType.Autotext, AreaType.JumpPoint, AreaType.Bitmap, AreaType.Hybrid };
		for (int i = 0; i < types.Length; i++)
		{
			Area area = factory.NewArea(10 + i, areaTypes[i], doc, null);
			Assert.IsType(types[i], area);
			Assert.Equal(10 + i, area.Id);
		}
		// Only the jump point's "[...]" placeholder is added to the text; the other four types add
		// no characters here.
		Assert.Equal("[...]text", tx.Text);
		Assert.Throws<NotSupportedException>(() => factory.NewArea(1, AreaType.All, doc, null));
		Assert.Throws<ArgumentNullException>(() => factory.NewArea(1, AreaType.Hybrid, null, null));
		Assert.Throws<ArgumentNullException>(() => factory.NewAreaCollection(null));

		AreaCollection collection = factory.NewAreaCollection(doc);
		// With a range as info, the new area takes its bounds 0-2 from that range.
		collection.Add(factory.NewArea(20, AreaType.Hybrid, doc, doc.RC.CreateRange(0, 2)));
		Assert.Equal("Hybrid 0-2", Ranges(collection));
		Assert.Same(doc, factory.NewVisualisationGuard(doc).Document);
	}

	[Fact]
	public void CollectionFiltersByTypeSelectionAndDirection()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("aaaa bbbb cccc dddd eeee", out tx);
		TestDocument.Area(doc, AreaType.Dictation, 0, 4);
		TestDocument.Area(doc, AreaType.Hybrid, 5, 9);
		TestDocument.Area(doc, AreaType.Bitmap, 10, 14);
		TestDocument.Area(doc, AreaType.Dictation, 20, 24);
		Assert.Equal("Dictation 0-4, Dictation 20-24", Ranges(doc.GetAreas(AreaType.Dictation, true)));
		Assert.Equal("Hybrid 5-9, Bitmap 10-14", Ranges(doc.GetAreas(AreaType.Hybrid | AreaType.Bitmap, true)));

		// Both the hybrid 5-9 and the bitmap 10-14 only partly overlap the selection 6-12, and
		// both are returned.
		tx.SelStart = 6;
		tx.SelLength = 6;
		Assert.Equal("Hybrid 5-9, Bitmap 10-14", Ranges(doc.GetSelection(AreaType.All)));
		Assert.Equal("Bitmap 10-14", Ranges(doc.GetSelection(AreaType.Bitmap)));

		// With a bare caret at 12, Forwards keeps the areas up to the one holding the caret and
		// Backwards that one and all after it, so the bitmap 10-14 appears in both.
		tx.SelStart = 12;
		tx.SelLength = 0;
		TxAreaCollection all = (TxAreaCollection)doc.GetAreas(AreaType.All, true);
		AreaCollection forwards = all.GetSlave(new AreaCollection.AreaFilterOptions(AreaType.All, true, true, Direction.Forwards, false, null));
		AreaCollection backwards = all.GetSlave(new AreaCollection.AreaFilterOptions(AreaType.All, true, true, Direction.Backwards, false, null));
		Assert.Equal("Dictation 0-4, Hybrid 5-9, Bitmap 10-14", Ranges(forwards));
		Assert.Equal("Bitmap 10-14, Dictation 20-24", Ranges(backwards));
		Assert.Equal("Bitmap 10-14", Ranges(doc.GetSelection(AreaType.All)));

		// an empty area at the cursor counts after the first area too; without RestrictToSelection the direction is ignored
		all.Add(doc.GetFactory().NewArea(doc.GetNextAreaId(), AreaType.Hybrid, doc, doc.RC.CreateRange(20, 20)));
		// At the caret 20, the empty hybrid 20-20 joins the forwards list, while Dictation 20-24,
		// which starts at the caret, stays out.
		tx.SelStart = 20;
		Assert.Equal("Dictation 0-4, Hybrid 5-9, Bitmap 10-14, Hybrid 20-20", Ranges(forwards));
		AreaCollection anywhere = all.GetSlave(new AreaCollection.AreaFilterOptions(AreaType.All, false, true, Direction.Backwards, false, null));
		Assert.Equal("Dictation 0-4, Hybrid 5-9, Bitmap 10-14, Hybrid 20-20, Dictation 20-24", Ranges(anywhere));
	}

	[Fact]
	public void AddAsParentAndInsertKeepTheListSorted()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("aaaa bbbb cccc", out tx);
		TestDocument.Area(doc, AreaType.Dictation, 0, 4);
		TxArea inner = TestDocument.Area(doc, AreaType.Dictation, 5, 9);
		TxAreaCollection all = (TxAreaCollection)doc.GetAreas(AreaType.All, true);
		AreaCollection dictations = all.GetSlave(new AreaCollection.AreaFilterOptions(AreaType.Dictation, false, true, Direction.Ignore, false, null));
		Factory factory = doc.GetFactory();
		// The true flag adds the hybrid so that it sorts before the dictation with the same range
		// 5-9, while the bitmap added without it goes after.
		all.Add(factory.NewArea(doc.GetNextAreaId(), AreaType.Hybrid, doc, doc.RC.CreateRange(5, 9)), true);
		all.Add(factory.NewArea(doc.GetNextAreaId(), AreaType.Bitmap, doc, doc.RC.CreateRange(5, 9)));
		Area late = factory.NewArea(doc.GetNextAreaId(), AreaType.Dictation, doc, doc.RC.CreateRange(2, 3));
		// Insert at index -1 still places the area by position, between 0-4 and 5-9, and registers
		// it so that GetArea finds it by id.
		all.Insert(-1, late);
		Assert.Equal("Dictation 0-4, Dictation 2-3, Hybrid 5-9, Dictation 5-9, Bitmap 5-9", Ranges(all));
		Assert.Equal("Dictation 0-4, Dictation 2-3, Dictation 5-9", Ranges(dictations));
		Assert.Same(late, doc.GetArea(late.Id));
		// Dictation 2-3 lies inside 0-4, which is returned as its parent; around 5-9 there is only
		// the hybrid, which the Dictation type excludes.
		Assert.Equal(0, doc.GetParent(late, AreaType.Dictation).StartPosition);
		Assert.Null(doc.GetParent(inner, AreaType.Dictation));
	}
}
