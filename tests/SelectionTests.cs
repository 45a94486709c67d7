/*
 * Drives a TxDocument over a RichTextBoxControl built by TestDocument.Create, sets SelStart and
 * SelLength directly, and asserts what the document reports or changes. The tests store, restore
 * and collapse a selection, check how SetActualCursorPosition orders its two ends, search for text
 * forward and backward from the current selection, and find where the cursor stands relative to
 * areas.
 */
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using Xunit;

/// <summary>Selection, cursor, find, and locating areas.</summary>
public class SelectionTests
{
	[Fact]
	public void StoreRestoreAndClearSelection()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		// Characters 6 to 10 are "beta", and the copy stored next is what RestoreSelection later
		// brings back.
		tx.SelStart = 6;
		tx.SelLength = 4;
		Assert.True(doc.IsSelection());
		doc.StoreSelection();
		Assert.False(doc.HasSelectionChanged());
		doc.SetActualCursorPosition(1, 1);
		Assert.True(doc.HasSelectionChanged());
		Assert.False(doc.IsSelection());
		Assert.True(doc.RestoreSelection());
		Assert.Equal("beta", tx.SelText);

		// Direction.Ignore leaves the selection as it is. Forwards collapses it to its end (6 + 4
		// = 10), and after a fresh restore Backward collapses it to its start, 6.
		doc.ClearSelection(Direction.Ignore);
		Assert.Equal(4, tx.SelLength);
		doc.ClearSelection(Direction.Forwards);
		Assert.Equal(new[] { 10, 0 }, new[] { tx.SelStart, tx.SelLength });
		doc.RestoreSelection();
		doc.ClearSelection(Direction.Backward);
		Assert.Equal(new[] { 6, 0 }, new[] { tx.SelStart, tx.SelLength });
	}

	[Fact]
	public void SelectionStartKeepsTheEndOrSwapsPastIt()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("0123456789abcdefghijklmnop", out tx);
		int start, end;
		// On a fresh document the first call is expected to report start 0 with end 15, and only
		// the repeated call reports 10 to 15.
		doc.SetActualCursorPosition(10, 15);
		doc.GetActualCursorPosition(out start, out end);
		Assert.Equal(new[] { 0, 15 }, new[] { start, end });
		doc.SetActualCursorPosition(10, 15);
		doc.GetActualCursorPosition(out start, out end);
		Assert.Equal(new[] { 10, 15 }, new[] { start, end });
		doc.SetActualCursorPosition(12, 15);
		Assert.Equal(new[] { 12, 3 }, new[] { tx.SelStart, tx.SelLength });
		// After 10..15 a start of 20 lies past the end 15, so the selection becomes 15..20 (start
		// 15, length 5). In the same way, start 10 with end 4 gives 4..10.
		doc.SetActualCursorPosition(10, 15);
		doc.SetActualCursorPosition(20, 20);
		Assert.Equal(new[] { 15, 5 }, new[] { tx.SelStart, tx.SelLength });
		doc.SetActualCursorPosition(10, 4);
		Assert.Equal(new[] { 4, 6 }, new[] { tx.SelStart, tx.SelLength });
	}

	[Fact]
	public void FindTextSelectsMatchOrKeepsSelection()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("word one word two word", out tx);
		// Matches of "word" begin at 0, 9 and 18. From cursor 6 the forward search selects the one
		// at 9, and the next forward search starts after that selection and finds 18.
		tx.SelStart = 6;
		Assert.True(doc.FindText("word", Direction.Forward));
		Assert.Equal(new[] { 9, 4 }, new[] { tx.SelStart, tx.SelLength });
		Assert.True(doc.FindText("word", Direction.Forward));
		Assert.Equal(18, tx.SelStart);
		Assert.True(doc.FindText("word", Direction.Backward));
		Assert.Equal(9, tx.SelStart);
		// From a bare cursor at 15 the backward search finds the match at 9, not the one at 18.
		tx.SelStart = 15;
		Assert.True(doc.FindText("word", Direction.Backwards));
		Assert.Equal(new[] { 9, 4 }, new[] { tx.SelStart, tx.SelLength });
		// A failed search returns false and keeps the 9..13 selection, while an empty search text
		// throws.
		Assert.False(doc.FindText("none", Direction.Forward));
		Assert.Equal(new[] { 9, 4 }, new[] { tx.SelStart, tx.SelLength });
		Assert.Throws<IaTxException>(() => doc.FindText("", Direction.Forward));
	}

	[Fact]
	public void FindTextFromTheTextStart()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		Assert.True(doc.FindText("beta", Direction.Forward));
		Assert.Equal(new[] { 6, 4 }, new[] { tx.SelStart, tx.SelLength });
	}

	[Fact]
	public void LocatesAreasAndTextBetweenThem()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma delta", out tx);
		// The areas cover "beta" (6..10) and "delta" (17..22). The cursor positions below hit the
		// start, the inside, the end and the outside of beta.
		TxArea beta = TestDocument.Area(doc, AreaType.Dictation, 6, 10);
		TxArea delta = TestDocument.Area(doc, AreaType.Hybrid, 17, 22);
		CursorPosition cp = CursorPosition.Invalid;
		int[] positions = { 6, 8, 10, 13 };
		CursorPosition[] expected = { CursorPosition.Start, CursorPosition.Middle, CursorPosition.End, CursorPosition.Outside };
		for (int i = 0; i < positions.Length; i++)
		{
			tx.SelStart = positions[i];
			IArea found = doc.GetCurrentArea(ref cp);
			Assert.Equal(expected[i], cp);
			// Position 13 lies in no area, so GetCurrentArea returns null there while
			// GetRelativeCursorPos(beta.Id) still reports Outside.
			Assert.Equal(i < 3 ? beta : null, found);
			Assert.Equal(expected[i], doc.GetRelativeCursorPos(beta.Id));
		}
		// The text between the areas is 10..17 in either argument order. NoArea on both sides
		// yields the whole text, an unknown id yields null, and GetRelativeCursorPos with an
		// unknown id throws.
		Assert.Equal(" gamma ", doc.GetTextBetweenAreas(beta.Id, delta.Id));
		Assert.Equal(" gamma ", doc.GetTextBetweenAreas(delta.Id, beta.Id));
		Assert.Equal(tx.Text, doc.GetTextBetweenAreas(TxDocument.NoArea, TxDocument.NoArea));
		Assert.Null(doc.GetTextBetweenAreas(99, beta.Id));
		Assert.Throws<IaTxException>(() => doc.GetRelativeCursorPos(99));
	}
}
