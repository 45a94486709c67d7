/*
 * Test helper: a TxDocument initialized on the RichTextBox stand-in, and key presses raised through
 * the RichTextBox's own key events.
 */
using System.Reflection;
using System.Windows.Forms;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;

static class TestDocument
{
	public static TxDocument Create(string text, out RichTextBoxControl control)
	{
		RichTextBoxControl tx = new RichTextBoxControl(new RichTextBox());
		TxDocument doc = new TxDocument(obj => tx);
		Xunit.Assert.True(doc.Initialize(tx.Box, null));
		tx.Text = text;
		tx.SelStart = 0;
		control = tx;
		return doc;
	}

	/// <summary>creates an area of the type over from..to</summary>
	public static TxArea Area(TxDocument doc, AreaType type, int from, int to)
	{
		ISplitInfo split;
		IDeletionInfo deletion;
		return (TxArea)doc.InsertAreaAt(type, doc.RC.CreateRange(from, to), out split, out deletion);
	}

	/// <summary>key down, the text typed over the selection, key up</summary>
	public static void Type(RichTextBoxControl tx, string text)
	{
		Raise(tx.Box, "OnKeyDown", Keys.A);
		tx.Box.SelectedText = text;
		Raise(tx.Box, "OnKeyUp", Keys.A);
	}

	public static void Raise(Control box, string method, Keys key)
	{
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(key) });
	}
}
